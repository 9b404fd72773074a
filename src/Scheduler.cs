/*
 * Builds a per-character schedule for one farm day, either all in one call or spread across
 * several calls. CalculateSchedule first sets up per-day state when a new day begins: a seeded
 * random generator, house groupings, pirates, ghost and limbo intervals, construction
 * destinations, sawmill workers, bedridden characters and Halloween costumes. It then calls
 * ScheduleStep repeatedly until _done is set. When it finishes, the result is published in
 * Schedule, cachedDay records the day, and the working collections are cleared.
 * RecalculateCachedDay resets both day markers so the same day is rebuilt synchronously.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using FMOD.Studio;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.AI;
using ScriptableObjects;

public partial class Scheduler
{
    /// <summary>
    /// Published result for cachedDay, keyed by character. It holds tuples of two longs and a
    /// ScheduleSlot. When a day completes, the whole dictionary is replaced by the
    /// _calculatedSchedule instance rather than copied.
    /// </summary>
    public Dictionary<Character, List<Tuple<long, long, ScheduleSlot>>> Schedule;
    /// <summary>
    /// Time constants are expressed in FarmTime ticks, mostly as whole-hour multiples of
    /// TICKS_IN_HOUR.
    /// </summary>
    public const long MinSleepTime = 6 * FarmTime.TICKS_IN_HOUR;
    public const long MaxSleepTime = 8 * FarmTime.TICKS_IN_HOUR;
    public const long MinBedTimeEarly = 19 * FarmTime.TICKS_IN_HOUR;
    public const long MinBedTime = 20 * FarmTime.TICKS_IN_HOUR;
    public const long MinBedTimeLate = 23 * FarmTime.TICKS_IN_HOUR;
    public const long MaxBedTimeEarly = 22 * FarmTime.TICKS_IN_HOUR;
    public const long MaxBedTime = 23 * FarmTime.TICKS_IN_HOUR + 50 * 60;
    public const long MaxBedTimeLate = 23 * FarmTime.TICKS_IN_HOUR + 50 * 60;
    public const long MinWakeupTimeEarly = 4 * FarmTime.TICKS_IN_HOUR;
    public const long MinWakeupTime = 5 * FarmTime.TICKS_IN_HOUR;
    public const long MinWakeupTimeLate = 7 * FarmTime.TICKS_IN_HOUR;
    public const long MaxWakeupTimeEarly = 8 * FarmTime.TICKS_IN_HOUR;
    public const long MaxWakeupTime = 8 * FarmTime.TICKS_IN_HOUR;
    public const long MaxWakeupTimeLate = 9 * FarmTime.TICKS_IN_HOUR;
    public const long MinFirstMealTime = 6 * FarmTime.TICKS_IN_HOUR;
    public const long MaxFirstMealTime = 10 * FarmTime.TICKS_IN_HOUR;
    public const long MinSecondMealTime = 18 * FarmTime.TICKS_IN_HOUR;
    public const long MaxSecondMealTime = 22 * FarmTime.TICKS_IN_HOUR;
    /// <summary>
    /// The 0.5f product is computed as a float and then truncated to whole ticks by the long cast.
    /// </summary>
    public const long MealTime = (long)(0.5f * FarmTime.TICKS_IN_HOUR);
    public const long MealTimeLonger = 1 * FarmTime.TICKS_IN_HOUR;
    
    public const long MinBabyTime = 2 * FarmTime.TICKS_IN_HOUR;
    public const long MinBabyInterval = 1800;
    public const long MaxBabyInterval = FarmTime.TICKS_IN_HOUR;

    private int _n;
    /// <summary>
    /// The day currently being computed across stepwise calls. A value of -1 means none, which
    /// forces the setup block to run on the next call.
    /// </summary>
    private long _inProgressDay;
    private Dictionary<House, List<Character>> _houseToCharacters;

    private System.Random _r;
    private List<Character> _pirates;
    private List<Character> _ghosts;
    private List<Character> _limbos;
    /// <summary>
    /// Built up while a day is being computed. It becomes Schedule only once _done is true.
    /// </summary>
    private Dictionary<Character, List<Tuple<long, long, ScheduleSlot>>> _calculatedSchedule;
    private Dictionary<Character, Tuple<long,long>> _sleepRange;
    private FLAGGED_DAY_OF_WEEK _dayOfWeek, _nextDay;
    private Dictionary<Character, List<ScheduleInterval>> _intervals;
    private List<Character> _bedridden;
    private Dictionary<UnityDestination, List<ScheduleSlot>> _reservedLocations;
    private Entity _buildingEntity;
    private List<UnityDestination> _buildingDestinations;
    private List<Character> _sawmills;
    /// <summary>
    /// Only ScheduleStep's progress ends the loops in CalculateSchedule. When it is true, the
    /// computed day is published.
    /// </summary>
    private bool _done;
    /// <summary>
    /// Outfit each costumed child wore before Halloween, per cosmetic slot. A null value records an
    /// empty slot. The whole field is null when nothing is saved.
    /// </summary>
    private Dictionary<Character, Dictionary<CosmeticSlots, BaseItem>> NotHalloweenClothing;

    /// <summary>
    /// Gets the schedule's cached day number.
    /// </summary>
    /// <returns>
    /// The cached day.
    /// </returns>
    public long GetCachedDay()
    {
        // Holds -1 after RecalculateCachedDay until a new calculation completes.
        return cachedDay;
    }

    /// <summary>
    /// Recalculates the current day's schedule.
    /// </summary>
    public void RecalculateCachedDay(int? seed = null)
    {
        // Kept before the reset because cachedDay is overwritten with -1 below.
        long recalculateDay = cachedDay;
        Schedule.Clear();
        SocialEvents.Clear();
        
        // Resetting both markers makes CalculateSchedule skip its early return. It also skips the
        // check for a day already in progress, so setup runs again with the given seed.
        cachedDay = -1;
        _inProgressDay = -1;
        // Adding 2 ticks still lands inside recalculateDay: for day 3,
        // (3*TICKS_IN_DAY+2)/TICKS_IN_DAY is 3. Passing stepwise false finishes the whole day in
        // this call.
        CalculateSchedule(recalculateDay * FarmTime.TICKS_IN_DAY + 2, seed, false);
    }
    
    /// <summary>
    /// Calculates the schedule for the day of the given time.
    /// </summary>
    /// <param name="time">
    /// The time.
    /// </param>
    /// <returns>
    /// True if the schedule was completed.
    /// </returns>
    public bool CalculateSchedule(long time, int? seed = null, bool stepwise = true)
    {
        long day = time / FarmTime.TICKS_IN_DAY;
        // A day already published needs no work, so the call reports completion immediately.
        if (day == cachedDay)
        {
            return true;
        }
        // Setup runs only on the first call for a day. Later stepwise calls for the same day skip
        // straight to stepping.
        if (_inProgressDay != day)
        {
            Debug.LogWarning($"Schedule seed: {seed}");
            _done = false;
            _inProgressDay = day;
            // The previous day's schedule stays usable until its replacement is published, unless
            // more than one day has passed. For example, with cachedDay 5 and day 7, the old
            // schedule is cleared now.
            if (day - cachedDay > 1)
            {
                if (Schedule is not null)
                {
                    Schedule.Clear();
                    SocialEvents.Clear();
                }
            }
            _step = -1;
            _n = 0;
            // When no seed is given, a random one is drawn. Storing it in Seed and building _r
            // from it means the same seed reproduces the same random choices for the day.
            if (seed is null)
            {
                seed = new System.Random().Next();
            }
            Seed = seed.Value;
            _r = new System.Random(seed.Value);
            _houseToCharacters = new Dictionary<House, List<Character>>();
            foreach (KeyValuePair<Character, House> kvp in GameData.Instance.CharacterToHouses)
            {
                // Characters are grouped by the house ScheduleSlot resolves for this day, not by
                // the stored mapping value.
                House house = ScheduleSlot.GetCharacterHouse(kvp.Key, day);
                if (!_houseToCharacters.ContainsKey(house))
                {
                    _houseToCharacters[house] = new List<Character>();
                }
                _houseToCharacters[house].Add(kvp.Key);
            }
            _pirates = new List<Character>();
            BoatScheduleFragment boat = GameData.Instance.GetCurrentBoat();
            if (boat != null)
            {
                foreach (var pirate in GameData.Instance.CurrentSimulation.PirateBills)
                {
                    // Only pirates tagged with the formatted name of the current boat's type are
                    // scheduled, and only when a boat exists.
                    if (GameData.Instance.Tags[pirate].Contains(Names.FormatName(boat.Type.ToString())))
                    {
                        _pirates.Add(pirate);
                    }
                }
            }

            _calculatedSchedule = new Dictionary<Character, List<Tuple<long, long, ScheduleSlot>>>();
            _sleepRange = new Dictionary<Character, Tuple<long, long>>();
            // Day-of-week flags cycle every 7 days. Day 9 maps to index 2 and its next day to
            // index 3.
            _dayOfWeek = FarmTime.DaysOfWeek[day % 7];
            _nextDay = FarmTime.DaysOfWeek[(day + 1) % 7];
            _intervals = new Dictionary<Character, List<ScheduleInterval>>();
            _bedridden = new List<Character>();
            
            _ghosts = new List<Character>();
            foreach (var ghost in GameData.Instance.CurrentSimulation.GhostBills)
            {
                _ghosts.Add(ghost);
                _intervals[ghost] = new List<ScheduleInterval>();
                // During a blood moon, ghosts are active from the end of the opening transition to
                // 26 hours, which runs past midnight. The day after, they are active from 0 until
                // the closing transition starts. Otherwise their interval list is left empty.
                if (GameData.Instance.BloodMoonData.Today)
                {
                    _intervals[ghost]
                        .Add(new ScheduleInterval(
                            GameData.Instance.ConfigData.BloodMoonInfo.StartTime +
                            GameData.Instance.ConfigData.BloodMoonInfo.TransitionTime, FarmTime.TICKS_IN_HOUR * 26));
                }
                else if (GameData.Instance.BloodMoonData.Yesterday)
                {
                    _intervals[ghost].Add(
                        new ScheduleInterval(0, GameData.Instance.ConfigData.BloodMoonInfo.EndTime - GameData
                            .Instance.ConfigData.BloodMoonInfo.TransitionTime));
                }
            }
            
            _limbos = new List<Character>();
            foreach (var limbo in GameData.Instance.CurrentSimulation.LimboBills)
            {
                _limbos.Add(limbo);
                // Limbo characters get a single interval covering the whole day.
                _intervals[limbo] = new List<ScheduleInterval>() { new ScheduleInterval(0, FarmTime.TICKS_IN_DAY) };
            }
            
            _reservedLocations = new Dictionary<UnityDestination, List<ScheduleSlot>>();
            // Only the first entity state tagged "Construction" is used, and only the first entity
            // in that state.
            var buildingEntityKVP = GameData.Instance.CurrentSimulation.EntitiesByEntityState.FirstOrDefault(kvp2 => kvp2.Key.Base.Tags.Contains("Construction"));
            _buildingEntity = buildingEntityKVP.Key is not null ? buildingEntityKVP.Value[0] : null;
            // The destination list is copied, so the filtering below does not alter GameData's
            // list.
            _buildingDestinations = (_buildingEntity is not null && GameData.Instance.EntityDestinations.ContainsKey(_buildingEntity)) ? new List<UnityDestination>(GameData.Instance.EntityDestinations[_buildingEntity]) : null;
            if (_buildingDestinations is not null)
            {
                // Sometimes entity destinations get more than construction destinations - for example, when an object is placed inside a boat
                bool found = false;
                foreach (var dest in _buildingDestinations)
                {
                    if (dest.Tags is not null && dest.Tags.Contains("Construction"))
                    {
                        found = true;
                    }
                }

                // Untagged destinations are dropped only if at least one construction-tagged
                // destination exists. Otherwise all destinations are kept.
                if (found)
                {
                    for (int i = 0; i < _buildingDestinations.Count; i++)
                    {
                        if (_buildingDestinations[i].Tags is null || !_buildingDestinations[i].Tags.Contains("Construction"))
                        {
                            _buildingDestinations.RemoveAt(i);
                            // Stepping back after RemoveAt keeps the element that shifted into
                            // index i from being skipped.
                            i--;
                        }
                    }
                }
            }

            _sawmills = new List<Character>();
            // Sawmill workers are gathered only while something is under construction.
            if (_buildingEntity is not null)
            {
                foreach (var kvp in GameData.Instance.Professions)
                {
                    if (kvp.Value.name == "Sawmill")
                    {
                        _sawmills.Add(kvp.Key);
                    }
                }
            }

            foreach (var kvp in GameData.Instance.Professions)
            {
                var c = kvp.Key;
                _intervals[c] = new List<ScheduleInterval>();
                // Every character with a profession gets one whole-day interval. This replaces any
                // ghost or limbo interval set above for the same character.
                _intervals[c].Add(new ScheduleInterval(0, 24 * 60 * 60));
            }

            var characterDiseases = new Dictionary<Character, DiseaseState>();
            foreach (var disease in GameData.Instance.Diseases)
            {
                // If a character has several disease entries, the last one in GameData.Diseases
                // wins.
                characterDiseases[disease.Character] = disease;
            }
            foreach (var kvp in GameData.Instance.Professions)
            {
                if (characterDiseases.ContainsKey(kvp.Key) && characterDiseases[kvp.Key].Bedridden)
                {
                    _bedridden.Add(kvp.Key);
                }
            }

            if (GameData.Instance.IsHoliday() == "Halloween")
            {
                NotHalloweenClothing ??= new Dictionary<Character, Dictionary<CosmeticSlots, BaseItem>>();
                var costumes = GameData.Instance.ConfigData.Costumes;
                foreach (var kvp in GameData.Instance.Professions)
                {
                    // Only children who are not bedridden are put in costume.
                    if (kvp.Key.IsKid() && !_bedridden.Contains(kvp.Key))
                    {
                        // random choice
                        var costume = costumes[_r.Next(costumes.Length)];
                        // put on the costume, save the current outfit (null if none)
                        foreach (var itemKVP in costume.Items)
                        {
                            var baseItem = BaseItem.AllItemsById[itemKVP.Item];
                            var slot = CosmeticSlots.HEAD;
                            foreach (var slotKVP in BaseItem.CosmeticNames)
                            {
                                if (baseItem.Tags.Contains(slotKVP.Value))
                                {
                                    slot = slotKVP.Key;
                                    break;
                                }
                            }

                            if (!NotHalloweenClothing.ContainsKey(kvp.Key))
                            {
                                NotHalloweenClothing[kvp.Key] = new Dictionary<CosmeticSlots, BaseItem>();
                            }

                            // Only the first saved item per slot is kept. Recalculating a
                            // Halloween day therefore does not overwrite the real outfit with a
                            // costume piece.
                            if (!NotHalloweenClothing[kvp.Key].ContainsKey(slot))
                            {
                                NotHalloweenClothing[kvp.Key][slot] = kvp.Key.Cosmetics.ContainsKey(slot) ? kvp.Key.Cosmetics[slot] : null;
                            }
                            kvp.Key.Cosmetics[slot] = baseItem;
                        }
                    }
                }
            }
            else if (NotHalloweenClothing is not null)
            {
                // This restore uses an unseeded generator, so it is not reproducible from Seed.
                System.Random r = new System.Random();
                foreach (var kvp in NotHalloweenClothing)
                {
                    // ChildKeepHalloweenCostume acts as the chance of keeping the costume. At 0.3,
                    // about 70% of non-adults get their saved items back.
                    if (!kvp.Key.IsAdult() && r.NextDouble() > GameData.Instance.ConfigData.SocialParameters.ChildKeepHalloweenCostume)
                    {
                        foreach (var kvp2 in kvp.Value)
                        {
                            kvp.Key.Cosmetics[kvp2.Key] = kvp2.Value;
                        }
                    }
                }
                // The saved outfits are discarded even for children who kept their costume, so
                // that costume stays on.
                NotHalloweenClothing = null;
            }
        }

        if (stepwise)
        {
            // On the first stepwise call of a day only setup happens, and the method returns
            // false. Stepping starts on the next call.
            if (_step == -1)
            {
                _step = 0;
            }
            else
            {
                // At least one step runs per call. Steps then continue while the time elapsed
                // since the start of the current frame is under about 16 milliseconds.
                do
                {
                    ScheduleStep();
                    if (_done)
                    {
                        break;
                    }    
                }
                while (Time.realtimeSinceStartup - Time.unscaledTime < 0.016f);
            }
        }
        else
        {
            _step = 0;
            // The non-stepwise path blocks until ScheduleStep sets _done.
            while (!_done)
            {
                ScheduleStep();       
            }
        }
        if (_done)
        {
            cachedDay = day;
            Schedule = _calculatedSchedule;
            // Only working collections are cleared. _calculatedSchedule is not cleared, because it
            // is now the published Schedule.
            _reservedLocations.Clear();
            _intervals.Clear();
            _sleepRange.Clear();
            _houseToCharacters.Clear();
            return true;
        }
        // False means the day is still in progress and the caller must call again with a time in
        // the same day.
        return false;
    }
}
