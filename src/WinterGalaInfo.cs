/*
 * Winter gala settings asset: two tier thresholds, a quest id and end time, and for each of the
 * low, mid and max outcomes a relationship change, a reward inventory and mail.
 */
using UnityEngine;
using SocialSimulator.Data;

[CreateAssetMenu(fileName = "WinterGalaInfo", menuName = "ScriptableObjects/WinterGalaInfo", order = 1)]
public class WinterGalaInfo : ScriptableObject
{
    public int MiddleTier, MaxTier;
    public int QuestId, QuestEndTime, LowRelationshipChange, MidRelationshipChange, MaxRelationshipChange;
    public StartingInventory LowRewards, MidRewards, MaxRewards;
    public string LowMailTitle, MidMailTitle, MaxMailTitle, LowMailMessage, MidMailMessage, MaxMailMessage;

}
