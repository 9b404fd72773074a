/*
 * Asset listing witches, each a starting character with a profession inventory and version, plus a
 * minimum relationship value and one extra costume character.
 */
using UnityEngine;
using System;
using ScriptableObjects;

[Serializable]
public class WitchInfo {
    public StartingCharacter Witch;
    public ProfessionInventory Inventory;
    public int Version;
}

[CreateAssetMenu(fileName = "Witches", menuName = "ScriptableObjects/Witches", order = 1)]
public class Witches : ScriptableObject {
    public int MinRelationship;
    public WitchInfo[] Infos;
    public StartingCharacter AstraCostume;
}
