using SocialSimulator.Data;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Needs access to a lot of hashing structures and such that make it infeasible to remain in Scheduler
/// </summary>
public class SchedulerSave
{
    public long CachedDay = 0;
    /// <summary>StartTime, EndTime, Slot List</summary>
    public Dictionary<int, Tuple<long, long, ScheduleSlotSave>[]> Schedule; // This is a set of runs of consecutive schedule slots
    public int Seed;

    public List<SocialEventSave> SocialEvents;

    public Dictionary<int, Dictionary<CosmeticSlots, long>> NotHalloweenClothing;
}
