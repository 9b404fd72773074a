namespace SocialSimulator.Data
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Blueprint for how to produce a resource.
    /// </summary>
    public class Blueprint
    {
        // List of all blueprints
        public static List<Blueprint> All;
        // Dictionary of blueprints by Id
        public static Dictionary<long, Blueprint> BlueprintsById;

        // name of blueprint
        public string Name;
        // id of blueprint
        public long Id;
        // ingredients to use
        public List<Tuple<long, int>> IngredientIdAndAmounts;
        // amount of the resource to create
        public int ProductAmount = 1;
        // product to create
        public long ProductId;
        // time it takes to create
        public long TimeToMake;

        /// <summary>
        /// Adds a blueprint to the list of blueprints
        /// </summary>
        /// <param name="newBlueprint">The blueprint to add</param>
        public static void Add(Blueprint newBlueprint)
        {
            // Both collections are created lazily on the first Add, so they stay null until a
            // blueprint is added.
            if (All == null)
            {
                All = new List<Blueprint>();
            }
            if (BlueprintsById == null)
            {
                BlueprintsById = new Dictionary<long, Blueprint>();
            }

            All.Add(newBlueprint);
            // Ids must be unique. A repeated id throws instead of replacing the stored blueprint.
            if (BlueprintsById.ContainsKey(newBlueprint.Id))
            {
                throw new System.Exception("Blueprint with that id already exists");
            }
            // Lookup by id goes through this dictionary, keyed by the blueprint's Id.
            BlueprintsById[newBlueprint.Id] = newBlueprint;
        }
    }
}
