/*
 * Defines a schedule asset as a list of slots, each tying a slot type to a scene, location or
 * group, a time and a flagged set of weekdays.
 */
using UnityEngine;
using System;
using SocialSimulator.Data;

[CreateAssetMenu(fileName = "SimpleSchedule", menuName = "ScriptableObjects/SimpleSchedule", order = 1)]
public class SimpleSchedule : ScriptableObject {
    [Serializable]
    public class Slot {
        public SlotType Type;
        public string Scene;
        public string Location;
        public string Group;
        public long Time;
        public FLAGGED_DAY_OF_WEEK DaysOfWeek;
        /// <summary>
        /// The move-interval bounds and WalkOverride start at -1, not 0, in a new slot.
        /// </summary>
        public long MinTimeBetweenMoves = -1;
        public long MaxTimeBetweenMoves = -1;
        public int WalkOverride = -1;
    }

    public Slot[] Slots;
}
