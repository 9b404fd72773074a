/*
 * Describes wild animals as asset data. Each fragment has a type, Start to End time windows,
 * per-season probabilities, group flags, and an item pool with a drop chance. The asset itself
 * keeps shared stay, total and break time bounds, per-season chances, and the location groups the
 * animals use and leave through.
 */
using SocialSimulator.Data;
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "WildAnimalInfo", menuName = "ScriptableObjects/WildAnimalInfo", order = 1)]
public class WildAnimalInfo : ScriptableObject {
    [Serializable]
    public class WildAnimalScheduleFragment {
        public long Start;
        public long End;
    }

    [Serializable]
    public class WildAnimalInfoFragment {
        public string Name;
        public AnimalType Type;
        public WildAnimalScheduleFragment[] Schedule;
        public float[] SeasonProbabilities;
        public bool[] Groups; //Snow and Rain
        public StartingInventory ItemPool;
        public float ItemChance;
    }

    public WildAnimalInfoFragment[] All;
    public long MinStayTime;
    public long MaxStayTime;
    public long MinTotalTime;
    public long MaxTotalTime;
    public long MinBreakTime;
    [Serializable]
    public class WildAnimalSeasonProbability {
        public float[] Chances;
    }
    public WildAnimalSeasonProbability[] SeasonProbabilities;
    public string[] LocationGroups;
    public string[] ExitLocationGroups;
}
