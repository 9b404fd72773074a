/*
 * Stores an array of recipe ids as an asset; it starts empty rather than null.
 */
using SocialSimulator.Data;
using UnityEngine;

[CreateAssetMenu(fileName = "StartingRecipes", menuName = "ScriptableObjects/StartingRecipes", order = 1)]
public class StartingRecipes : ScriptableObject {
    public long[] Recipes = new long[0];
}
