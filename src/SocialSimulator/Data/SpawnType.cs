/*
 * Plain serializable data pairing an entity id with chance values, min and max, season flags, and
 * holiday and scene strings; no logic here.
 */
using System;


namespace SocialSimulator.Data
{
    [Serializable]
    public class SpawnType
    {
        public string Name;
        public long EntityId;
        public float Chance;
        public float AdditionalChance;
        public bool Cascade;
        public int Min;
        public int Max;
        public bool[] Seasons;
        public string Holiday;
        public string IgnoreScene;
    }
}
