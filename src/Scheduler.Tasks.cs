/*
 * Schedules characters into stays at destinations over repeated passes. In each pass, every
 * character still under its fill limit gets candidate windows built from its free intervals, the
 * destinations' allowed windows, other characters' reservations and the walking time to and from
 * neighbouring slots. One candidate is taken at random, or the earliest one, and a stay length and
 * start are drawn inside it. The stay is added through AddSlot, reserved for the destination and
 * moved into the sleep range when it overlaps. Passes repeat until one finds no candidate for
 * anyone, so the reservation and distance maps carry state between characters and passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ScriptableObjects;

public partial class Scheduler
{
    /// <summary>
    /// Working ranges are 4-tuples (outer start, inner start, inner end, outer end). The outer pair
    /// is the free interval, which the walking must fit inside, and the inner pair is where the
    /// stay itself may lie. A maxFills of -1 means no limit per character. fillEarliest,
    /// fillCompletelyIfPossible, alwaysLongest and removeWalkingTime steer which candidate is taken
    /// and how long the stay is. ignoreReservations skips both reading and writing
    /// reservedLocations.
    /// </summary>
    private void CalculateTasks(Random r, List<SocialSimulator.Data.Character> pickedPeople, UnityDestination[] destinations, Dictionary<SocialSimulator.Data.Character, UnityDestination[]> perCharacterDestinations,
        long minStayLength, long maxStayLength,
        Dictionary<SocialSimulator.Data.Character, Tuple<long, long>> pickedInterval,
        Dictionary<UnityDestination, List<Tuple<long, long>>> destinationIntervals,
        Dictionary<SocialSimulator.Data.Character, List<ScheduleInterval>> intervals,
        Dictionary<UnityDestination, List<ScheduleSlot>> reservedLocations,
        Dictionary<UnityDestination, Dictionary<UnityDestination, float>> _cachedDistances,
        Dictionary<SocialSimulator.Data.Character, List<Tuple<long, long, ScheduleSlot>>> calculatedSchedule,
        ScheduleSlotType slotType, int maxFills = -1, bool fillEarliest = false, bool precludeWalking = false, bool fillCompletelyIfPossible = false, bool alwaysLongest = false,
        bool removeWalkingTime = false, bool ignoreReservations = false)
    {
        // For each character, track the number of fills.
        int[] fills = new int[pickedPeople.Count];
        // We were able to make a move on at least one character.
        bool hadValid = true;
        // Each pass gives every eligible character at most one new stay, and the loop ends after a
        // pass in which no character received one.
        while (hadValid)
        {
            hadValid = false;
            for (int i = 0; i < pickedPeople.Count; i++)
            {
                if (maxFills == -1 || fills[i] < maxFills)
                {
                    SocialSimulator.Data.Character c = pickedPeople[i];
                    // Two pass operation. If we use single pass, Earliest will be impossible to implement, unless we do some log n insert stuff, whatever.
                    // In the first step, we calculate the longest time interval available for this fill.
                    long longest = long.MinValue;
                    // Key: destination. Value:Pair of intervals of start time, where walking could apply and time, where leaving could apply.
                    Dictionary<UnityDestination, List<Tuple<int, int, long, long, ScheduleInterval>>> valid = new Dictionary<UnityDestination, List<Tuple<int, int, long, long, ScheduleInterval>>>();
                    // Holds destinations in the order they first got a candidate, giving r.Next a
                    // list to index by position.
                    List<UnityDestination> orderedDestinations = new List<UnityDestination>();

                    if (!_intervals.ContainsKey(c))
                    {
                        _intervals[c] = new List<ScheduleInterval>();
                        // Add one day, if no intervals.
                        _intervals[c].Add(new ScheduleInterval(0, SocialSimulator.Data.FarmTime.TICKS_IN_DAY));
                    }
                    foreach (ScheduleInterval interval in intervals[c])
                    {
                        long length = interval.End - interval.Start;
                        if (length > longest)
                        {
                            longest = length;
                        }

                        // These are the destinations of the slots bordering this free interval:
                        // where the character walks from before the stay and walks to after it. A
                        // missing neighbour leaves the tuple null, and no walking time is added on
                        // that side.
                        Tuple<UnityDestination[], LocationGroup> before = interval.Before?.Destinations(c, false);
                        Tuple<UnityDestination[], LocationGroup> after = interval.After?.Destinations(c, true);

                        // When perCharacterDestinations is given, it must hold an entry for every
                        // picked character.
                        foreach (UnityDestination destination in perCharacterDestinations == null ? destinations : perCharacterDestinations[c])
                        {
                            // If we're choosing someone to go to a location at a specific time, just check if we should select that interval.
                            // If we're choosing someone to go to the point, we need to check as normal.
                            if (pickedInterval == null || (interval.End >= pickedInterval[c].Item1 && interval.Start <= pickedInterval[c].Item2))
                            {
                                // If the destination has specific intervals it's allowed to show up at, only add interval ones.
                                if (destinationIntervals != null && destinationIntervals.ContainsKey(destination))
                                {
                                    // Becomes true when the free interval touches at least one of
                                    // the destination's windows. The overlap test is inclusive, so
                                    // an interval ending exactly where a window starts still
                                    // counts.
                                    bool all = false;
                                    foreach (Tuple<long, long> intn in destinationIntervals[destination])
                                    {
                                        if (interval.End >= intn.Item1 && interval.Start <= intn.Item2)
                                        {
                                            all = true;
                                            break;
                                        }
                                    }
                                    if (!all)
                                    {
                                        continue;
                                    }
                                }


                                // By default the inner bounds equal the free interval, so the stay
                                // may use all of it.
                                List<Tuple<long, long, long, long>> workingRanges = new List<Tuple<long, long, long, long>>() { new Tuple<long, long, long, long>(interval.Start, interval.Start, interval.End, interval.End) };

                                // Handle picked interval vs not.
                                if (pickedInterval != null)
                                {
                                    // The inner pair is clipped to the character's picked window.
                                    // For example, free 0–1000 with a window of 300–600 gives (0,
                                    // 300, 600, 1000), which leaves the outer part available for
                                    // walking.
                                    workingRanges = new List<Tuple<long, long, long, long>>() { new Tuple<long, long, long, long>(interval.Start, Math.Max(pickedInterval[c].Item1, interval.Start), Math.Min(interval.End, pickedInterval[c].Item2), interval.End) };
                                }
                                else if (destinationIntervals != null && destinationIntervals.ContainsKey(destination))
                                {
                                    workingRanges = new List<Tuple<long, long, long, long>>();
                                    foreach (Tuple<long, long> dRange in destinationIntervals[destination])
                                    {
                                        if (interval.End >= dRange.Item1 && interval.Start <= dRange.Item2)
                                        {
                                            // Because of the break, only the first overlapping
                                            // destination window is used, and its clipped bounds
                                            // become the single working range.
                                            workingRanges.Add(new Tuple<long, long, long, long>(interval.Start, Math.Max(interval.Start, dRange.Item1), Math.Min(interval.End, dRange.Item2), interval.End));
                                            break;
                                        }
                                    }
                                }

                                // Longest walking distances before and after the destination.
                                float longestBefore = 0.0f;
                                float longestAfter = 0.0f;
                                int timesForBeforeT = 0;
                                int timesForAfterT = 0;
                                bool gotSecs = false;

                                // Handle reservations.
                                if (!ignoreReservations && reservedLocations.ContainsKey(destination))
                                {
                                    List<ScheduleSlot> possibleReservations = reservedLocations[destination];
                                    for (int pr = 0; pr < possibleReservations.Count; pr++)
                                    {
                                        ScheduleSlot slot = possibleReservations[pr];
                                        // The character's own reservations are skipped, so its
                                        // earlier stays never block it. Every other slot trims the
                                        // inner bounds of each working range.
                                        if (slot.Character != c)
                                        {
                                            long reservedStart = slot.Start;
                                            long reservedEnd = slot.Finish;
                                            for (int workingRangeIndex = 0; workingRangeIndex < workingRanges.Count; workingRangeIndex++)
                                            {
                                                // A reservation covering the whole inner span drops
                                                // the range. A reservation that touches neither end
                                                // and is not inside the span matches no branch, so
                                                // the range is left unchanged.
                                                if (reservedStart <= workingRanges[workingRangeIndex].Item2 && workingRanges[workingRangeIndex].Item3 <= reservedEnd)
                                                {
                                                    workingRanges.RemoveAt(workingRangeIndex);
                                                    // Minus one do ensure we process the new one.
                                                    workingRangeIndex--;
                                                }
                                                else if (reservedStart <= workingRanges[workingRangeIndex].Item2 && workingRanges[workingRangeIndex].Item2 <= reservedEnd)
                                                {
                                                    // Overlap of Working range 'left' end with the reserved range.
                                                    workingRanges[workingRangeIndex] = new Tuple<long, long, long, long>(workingRanges[workingRangeIndex].Item1, reservedEnd + 1, workingRanges[workingRangeIndex].Item3, workingRanges[workingRangeIndex].Item4);
                                                }
                                                else if (reservedStart <= workingRanges[workingRangeIndex].Item3 && workingRanges[workingRangeIndex].Item3 <= reservedEnd)
                                                {
                                                    // Overlap of Working range 'right' end with the reserved range.
                                                    workingRanges[workingRangeIndex] = new Tuple<long, long, long, long>(workingRanges[workingRangeIndex].Item1, workingRanges[workingRangeIndex].Item2, reservedStart - 1, workingRanges[workingRangeIndex].Item4);
                                                }
                                                else if (workingRanges[workingRangeIndex].Item2 <= reservedStart && reservedEnd <= workingRanges[workingRangeIndex].Item3)
                                                {
                                                    // Working range is a superset of the reserved range.
                                                    // Split working range in two.
                                                    // Modify the left one.
                                                    Tuple<long, long, long, long> latter = workingRanges[workingRangeIndex];
                                                    // Example: inner 100–500 with a reservation of
                                                    // 200–300 becomes 100–199 here and 301–500 in the
                                                    // inserted range, and both keep the outer bounds.
                                                    // Stepping past the inserted range is enough, since
                                                    // it starts after the reservation ends.
                                                    workingRanges[workingRangeIndex] = new Tuple<long, long, long, long>(workingRanges[workingRangeIndex].Item1, latter.Item2, reservedStart - 1, workingRanges[workingRangeIndex].Item4);
                                                    // Insert the right one.
                                                    workingRanges.Insert(workingRangeIndex + 1, new Tuple<long, long, long, long>(workingRanges[workingRangeIndex].Item1, reservedEnd + 1, latter.Item3, workingRanges[workingRangeIndex].Item4));
                                                    // Do this to revisit the right side.
                                                    workingRangeIndex += 1;
                                                }
                                            }
                                        }
                                    }
                                }

                                for (int wr = 0; wr < workingRanges.Count; wr++)
                                {
                                    Tuple<long, long, long, long> workingRange = workingRanges[wr];
                                    // Working ranges whose inner span is shorter than
                                    // minStayLength are discarded before any distance lookup.
                                    if (workingRange.Item3 - workingRange.Item2 >= minStayLength)
                                    {
                                        // Walking time depends only on the destination and the
                                        // interval's neighbours, so it is computed once per
                                        // destination and reused for its other working ranges.
                                        if (!gotSecs)
                                        {
                                            // No walking is counted when the previous slot's first
                                            // destination is this destination. Otherwise the
                                            // longest distance to any previous destination is
                                            // used, so the time is enough whichever one the
                                            // character comes from.
                                            if (before != null && before.Item1.Length > 0 && before.Item1[0] != destination)
                                            {
                                                for (int j = 0; j < before.Item1.Length; j++)
                                                {
                                                    float time;
                                                    // Distances are cached under both keys, so a later
                                                    // lookup in either direction skips the atlas query.
                                                    // The movement allowances of whichever character
                                                    // first needed a pair decide its cached value.
                                                    if (_cachedDistances.ContainsKey(destination) && _cachedDistances[destination].ContainsKey(before.Item1[j]))
                                                    {
                                                        time = _cachedDistances[destination][before.Item1[j]];
                                                    }
                                                    else
                                                    {
                                                        time = GameData.Instance._atlas.Distance(destination, before.Item1[j], c.Allowances).Item1;
                                                        if (!_cachedDistances.ContainsKey(destination))
                                                        {
                                                            _cachedDistances[destination] = new Dictionary<UnityDestination, float>();
                                                        }
                                                        if (!_cachedDistances.ContainsKey(before.Item1[j]))
                                                        {
                                                            _cachedDistances[before.Item1[j]] = new Dictionary<UnityDestination, float>();
                                                        }
                                                        _cachedDistances[destination][before.Item1[j]] = time;
                                                        _cachedDistances[before.Item1[j]][destination] = time;
                                                    }
                                                    if (time > longestBefore)
                                                    {
                                                        longestBefore = time;
                                                    }
                                                }
                                            }

                                            // The same rule applies to the destinations the
                                            // character walks to after the stay.
                                            if (after != null && after.Item1.Length > 0 && after.Item1[0] != destination)
                                            {
                                                for (int j = 0; j < after.Item1.Length; j++)
                                                {
                                                    float time;
                                                    if (_cachedDistances.ContainsKey(destination) && _cachedDistances[destination].ContainsKey(after.Item1[j]))
                                                    {
                                                        time = _cachedDistances[destination][after.Item1[j]];
                                                    }
                                                    else
                                                    {
                                                        time = GameData.Instance._atlas.Distance(destination, after.Item1[j], c.Allowances).Item1;
                                                        if (!_cachedDistances.ContainsKey(destination))
                                                        {
                                                            _cachedDistances[destination] = new Dictionary<UnityDestination, float>();
                                                        }
                                                        if (!_cachedDistances.ContainsKey(after.Item1[j]))
                                                        {
                                                            _cachedDistances[after.Item1[j]] = new Dictionary<UnityDestination, float>();
                                                        }
                                                        _cachedDistances[destination][after.Item1[j]] = time;
                                                        _cachedDistances[after.Item1[j]][destination] = time;
                                                    }
                                                    if (time > longestAfter)
                                                    {
                                                        longestAfter = time;
                                                    }
                                                }
                                            }

                                            // Distance is converted to ticks and rounded up; for
                                            // example, distance 250 at 100 per tick gives 3 ticks.
                                            timesForBeforeT = UnityEngine.Mathf.CeilToInt(longestBefore / SocialSimulator.Data.Character.BaseMoveSpeedPerTick);
                                            timesForAfterT = UnityEngine.Mathf.CeilToInt(longestAfter / SocialSimulator.Data.Character.BaseMoveSpeedPerTick);
                                            gotSecs = true;
                                        }
                                        // The second check is so the 'after' condition can cancel, because we can't do the walking INSIDE the destination, we need to subtract.
                                        if (Math.Min(workingRange.Item3, workingRange.Item4 - timesForAfterT) - Math.Max(workingRange.Item1 + timesForBeforeT, workingRange.Item2) > minStayLength)
                                        {
                                            // Reaching this point means the stay fits after
                                            // walking. With outer and inner 0–1000, 30 ticks
                                            // before, 20 after and minStayLength 60, the usable
                                            // span is min(1000, 980) − max(30, 0) = 950. That span
                                            // must exceed minStayLength strictly.
                                            if (!valid.ContainsKey(destination))
                                            {
                                                valid[destination] = new List<Tuple<int, int, long, long, ScheduleInterval>>();
                                                orderedDestinations.Add(destination);
                                            }
                                            // A candidate stores the before ticks, the after
                                            // ticks, the earliest start, and a latest end that
                                            // still includes the walk out, capped at the outer
                                            // end. In the example above, start is 30 and end is
                                            // min(1000 + 20, 1000) = 1000.
                                            valid[destination].Add(new Tuple<int, int, long, long, ScheduleInterval>(timesForBeforeT, timesForAfterT, Math.Max(workingRange.Item1 + timesForBeforeT, workingRange.Item2), Math.Min(workingRange.Item3 + timesForAfterT, workingRange.Item4), interval));

                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Only fill if there are valid destinations for this character this iteration.
                    if (valid.Count != 0)
                    {
                        // Any fill keeps the outer loop alive for another pass.
                        hadValid = true;

                        // Randomly pick a destination to fill.

                        UnityDestination picked = orderedDestinations[r.Next(orderedDestinations.Count)];

                        // If we're filling earliest, choose an interval which starts most early.
                        if (fillEarliest)
                        {
                            // Find the destinations whose intervals start earliest.
                            long earliestStart = long.MaxValue;
                            // Across all candidates, this minimises the start minus walking-in
                            // ticks, unless removeWalkingTime is set. A destination is added to
                            // ties once per tying candidate, so destinations with more tying
                            // candidates are more likely to be picked.
                            List<UnityDestination> ties = new List<UnityDestination>();
                            for (int d = 0; d < orderedDestinations.Count; d++)
                            {
                                for (int t = 0; t < valid[orderedDestinations[d]].Count; t++)
                                {
                                    if (valid[orderedDestinations[d]][t].Item3 - (removeWalkingTime ? 0 : valid[orderedDestinations[d]][t].Item1) < earliestStart)
                                    {
                                        ties.Clear();
                                        ties.Add(orderedDestinations[d]);
                                        earliestStart = valid[orderedDestinations[d]][t].Item3 - (removeWalkingTime ? 0 : valid[orderedDestinations[d]][t].Item1);
                                    }
                                    else if (valid[orderedDestinations[d]][t].Item3 - (removeWalkingTime ? 0 : valid[orderedDestinations[d]][t].Item1) == earliestStart)
                                    {
                                        ties.Add(orderedDestinations[d]);
                                    }
                                }
                            }

                            picked = ties[r.Next(ties.Count)];
                        }

                        // Without fillEarliest, the candidate within the chosen destination is
                        // drawn uniformly at random.
                        Tuple<int, int, long, long, ScheduleInterval> t1 = valid[picked][r.Next(valid[picked].Count)];

                        // If we're filling earliest, pick an interval of the chosen destination.
                        if (fillEarliest)
                        {
                            long earliestStart = long.MaxValue;
                            List<Tuple<int, int, long, long, ScheduleInterval>> ties = new List<Tuple<int, int, long, long, ScheduleInterval>>();
                            // This second search always subtracts the walking-in ticks, whatever
                            // removeWalkingTime is.
                            for (int t1Calc = 0; t1Calc < valid[picked].Count; t1Calc++)
                            {
                                // EarliestStart tracks the smallest start seen so far, and the
                                // entries matching it are kept as ties.
                                if (valid[picked][t1Calc].Item3 - valid[picked][t1Calc].Item1 < earliestStart)
                                {
                                    ties.Clear();
                                    ties.Add(valid[picked][t1Calc]);
                                    earliestStart = valid[picked][t1Calc].Item3 - valid[picked][t1Calc].Item1;
                                }
                                else if (valid[picked][t1Calc].Item3 - valid[picked][t1Calc].Item1 == earliestStart)
                                {
                                    ties.Add(valid[picked][t1Calc]);
                                }
                            }

                            t1 = ties[r.Next(ties.Count)];
                        }

                        // The usable length is end minus start minus walking-out ticks, capped at
                        // maxStayLength. The feasibility check makes that length exceed
                        // minStayLength, so the draw below has a non-empty range whenever
                        // maxStayLength is above minStayLength. Its upper bound is exclusive, so
                        // delta stays below finish.
                        long finish = Math.Min(t1.Item4 - t1.Item3 - t1.Item2, maxStayLength);
                        // Randomly pick a time interval to use within that
                        // Remove the width - we can't walk back.
                        int delta = r.Next((int)minStayLength, (int)finish);
                        // Handle the fill completely.
                        if (fillCompletelyIfPossible && t1.Item4 - t1.Item3 - t1.Item2 < (maxStayLength + minStayLength))
                        {
                            // Example: a usable length of 500 with maxStayLength 400 and
                            // minStayLength 120 gives delta 500. That is longer than
                            // maxStayLength, and the whole candidate is taken in one stay.
                            delta = (int)(t1.Item4 - t1.Item3 - t1.Item2);
                        }

                        else if (alwaysLongest)
                        {
                            // alwaysLongest takes finish, the one value the random draw above
                            // never returns.
                            delta = (int)finish;
                        }

                        // This is the latest start that still leaves delta ticks plus the walk out
                        // before the candidate end. For example, start 30, end 1000, delta 400 and
                        // 20 after give starts drawn from 30 up to 579. With a full fill,
                        // pickfinish equals the start, and r.Next returns that start.
                        long pickfinish = t1.Item4 - delta - t1.Item2;
                        // Ticks are cast to int here, so all times must fit in an int.
                        int pick = r.Next((int)t1.Item3, (int)pickfinish);

                        if (fillEarliest)
                        {
                            // fillEarliest replaces the random start with the candidate's earliest
                            // start.
                            pick = (int)t1.Item3;
                        }

                        Tuple<long, long> actual = new Tuple<long, long>(pick, pick + delta);

                        ProfessionSlot slot = new ProfessionSlot() { LocationType = SlotType.LOCATION, Location = picked.Name, Scene = picked.Scene };

                        ScheduleSlot asScheduleSlot = new ScheduleSlot(slot, actual.Item1, actual.Item2, c, _inProgressDay, false, slotType);

                        // AddSlot receives both calculatedSchedule and intervals, and the next
                        // pass rebuilds this character's candidates from intervals[c].
                        AddSlot(calculatedSchedule, intervals, c, actual.Item1, actual.Item2, asScheduleSlot, false);

                        // Reserve the destination.
                        UnityDestination destinationUDest = asScheduleSlot.Destinations(c, false).Item1[0];
                        // Reservations are keyed by the first destination the new slot resolves
                        // to. Later candidate searches for other characters carve this stay out of
                        // their working ranges.
                        if (!ignoreReservations)
                        {
                            if (!reservedLocations.ContainsKey(destinationUDest))
                            {
                                reservedLocations[destinationUDest] = new List<ScheduleSlot>();
                            }
                            reservedLocations[destinationUDest].Add(asScheduleSlot);
                        }

                        fills[i]++;

                        // Extend sleep range if counts.
                        if (_sleepRange.ContainsKey(c) && actual.Item2 >= _sleepRange[c].Item1)
                        {
                            // A stay ending at or after the sleep start moves sleep to begin one
                            // tick after the stay, keeping the sleep end. For example, sleep from
                            // 80000 and a stay ending at 81000 moves the start to 81001.
                            _sleepRange[c] = new Tuple<long, long>(actual.Item2 + 1, _sleepRange[c].Item2);
                        }
                    }
                }
            }
        }
    }

    public bool CanVisitStore(SocialSimulator.Data.Character c)
    {
        // A character passes only if it is not a baby, not the player character and not bedridden,
        // and it has a Tags entry without Ghost.
        return !c.IsBaby() && GameData.Instance.PlayerCharacter != c && !_bedridden.Contains(c) && GameData.Instance.Tags.ContainsKey(c) && !GameData.Instance.Tags[c].Contains("Ghost");
    }

    public static long HalloweenTrickOrTreatStart = 32400;
    public static long HalloweenTrickOrTreatEnd = 61200;
    /// <summary>
    /// The buffered bounds widen the trick-or-treat window by one hour on each side.
    /// </summary>
    public static long HalloweenTrickOrTreatStartBuffer = Scheduler.HalloweenTrickOrTreatStart - SocialSimulator.Data.FarmTime.TICKS_IN_HOUR;
    public static long HalloweenTrickOrTreatEndBuffer = Scheduler.HalloweenTrickOrTreatEnd + SocialSimulator.Data.FarmTime.TICKS_IN_HOUR;
}
