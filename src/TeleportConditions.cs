/*
 * Maps condition ids to a scene and location as asset data, with one TeleportCondition per mapping
 * in All.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "TeleportConditions", menuName = "ScriptableObjects/TeleportConditions", order = 1)]
public class TeleportConditions : ScriptableObject {
    [Serializable]
    public class TeleportCondition {
        public long ConditionId;
        public string Scene;
        public string Location;
    }

    public TeleportCondition[] All;
}
