/*
 * Recipe definition linking ingredient ids to a product id and a time to make, with static
 * registries kept as a list and a map by id.
 */
using System.Collections.Generic;

namespace SocialSimulator.Data
{
    public class Recipe
    {
        public string Name;
        public long Id;

        public List<long> IngredientIds;
        public long ProductId;
        public long TimeToMake;

        public static List<Recipe> All = new List<Recipe>();
        public static Dictionary<long, Recipe> RecipesById = new Dictionary<long, Recipe>();

        public static Recipe FailedRecipe;

        public static void Add(Recipe newRecipe) 
        {
            All.Add(newRecipe);
            // A duplicate id throws, so RecipesById keeps the first recipe added under each id.
            if (RecipesById.ContainsKey(newRecipe.Id))
            {
                throw new System.Exception("Recipe with that id already exists");
            }
            RecipesById[newRecipe.Id] = newRecipe;
        }
    }
}
