/*
 * Stores an array of blueprint ids as a ScriptableObject asset.
 */
using SocialSimulator.Data;
using UnityEngine;

[CreateAssetMenu(fileName = "StartingBlueprints", menuName = "ScriptableObjects/StartingBlueprints", order = 1)]
public class StartingBlueprints : ScriptableObject {
    public long[] Blueprints;
}
