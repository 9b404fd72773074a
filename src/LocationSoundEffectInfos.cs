/*
 * Defines location sound effect entries that can be edited in the Unity inspector, and an asset
 * that stores a list of them.
 */
using System;
using SocialSimulator.Data;
using UnityEngine;

[Serializable]
public class LocationSoundEffectInfo : SoundEffectInfo
{
    public LocationSoundEffect Type;
    /// <summary>
    /// Defaults to all four season flags combined, so a new entry starts out covering every season.
    /// </summary>
    public FLAGGED_SEASON Season = FLAGGED_SEASON.SPRING | FLAGGED_SEASON.SUMMER | FLAGGED_SEASON.FALL | FLAGGED_SEASON.WINTER;
    public string[] LocationTags;
    public long[] Entities;
    public string[] SceneTags;
    public string[] Tags;
    public float PlayerVolume;
    public float NPCVolume;
    public bool Loop;
    public bool StopOnTaskChange;
    public float StopOnTaskChangedBefore;
}

[CreateAssetMenu(fileName = "LocationSoundEffectInfos", menuName = "ScriptableObjects/LocationSoundEffectInfos", order = 1)]
public class LocationSoundEffectInfos : ScriptableObject
{
    public LocationSoundEffectInfo[] All;
}
