/*
 * Holds an editor-set list of sprite path entries as an asset.
 */
using SocialSimulator.Data;
using UnityEngine;

[CreateAssetMenu(fileName = "SpriteReferencesData", menuName = "ScriptableObjects/SpriteReferencesData", order = 1)]
public class SpriteReferencesData : ScriptableObject {
    public SpritePath[] SpritePaths;
}
