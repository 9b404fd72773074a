/*
 * Keeps each character's schedule for a day and builds shared social meetings into it. AddSlot is
 * the one place here that writes a slot: it records the slot in the calculated schedule and cuts
 * the slot's span out of that character's list of free ScheduleIntervals, so later searches only
 * see the gaps that remain. AddSocialSlot intersects the free intervals of several characters and
 * filters candidate destinations by reservations and travel time. It then picks one meeting with
 * the shared _r random source and commits it through AddSlot, _reservedLocations and _sleepRange.
 * CreateSave and the save-taking constructor turn characters into and back from their positions in
 * a character list, so both sides need the same list order.
 */
using Humanizer;
using SocialSimulator.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ScriptableObjects;

public partial class Scheduler
{
    //Cache
    private long cachedDay = -1;
    /// <summary>
    /// Social events are saved with each character stored as its index in the list given to
    /// CreateSave, and the save-taking constructor turns those indices back into characters.
    /// </summary>
    public List<SocialEvent> SocialEvents = new List<SocialEvent>();
    /// <summary>
    /// Used to recreate the same schedule between clients
    /// </summary>
    public int Seed = -1;
    /// <summary>
    /// Tracks the step of generating the days
    /// </summary>
    private int _step = -1;

    /// <summary>
    /// Travel-distance cache filled by AddSocialSlot. Each atlas result is stored under both (a, b)
    /// and (b, a), so a later lookup in either direction skips the atlas call.
    /// </summary>
    private Dictionary<UnityDestination, Dictionary<UnityDestination, float>> _cachedDistances = new();
    private Dictionary<UnityDestination, Dictionary<LocationGroup, float>> _cachedDistancesOneGroup = new();
    private Dictionary<LocationGroup, Dictionary<LocationGroup, float>> _cachedDistancesTwoGroup = new();
    

    /// <summary>
    /// Leaves every field at its initializer: Seed and cachedDay at -1 and SocialEvents empty.
    /// </summary>
    internal Scheduler()
    {

    }
    /// <summary>
    /// Every character number in the save is a position in AllCharacters, so this list must be in
    /// the same order as the one given to CreateSave, or slots attach to the wrong characters.
    /// </summary>
    internal Scheduler(SchedulerSave schedulerSave, List<Character> AllCharacters)
    {

        this.cachedDay = schedulerSave.CachedDay;
        this.Seed = schedulerSave.Seed;
        // Each saved entry is (start, end, slot save). The slot is rebuilt against AllCharacters
        // so its character index resolves to the same Character object used as the dictionary key.
        Schedule = schedulerSave.Schedule.ToDictionary(kvp => AllCharacters[kvp.Key], kvp => kvp.Value.Select(tuple => new Tuple<long, long, ScheduleSlot>(tuple.Item1, tuple.Item2, new ScheduleSlot(tuple.Item3, AllCharacters))).ToList());
        // A save with no event list gives an empty list rather than null.
        SocialEvents = schedulerSave.SocialEvents == null ? new List<SocialEvent>() : schedulerSave.SocialEvents.Select(kvp => new SocialEvent() { Type = kvp.Type, Characters = kvp.Characters.Select(kvp2 => new Tuple<Character, int>(AllCharacters[kvp2.Item1], kvp2.Item2)).ToList() }).ToList();
        //As long as people wear the items shown on the menu, even if pieces are missing, the schedule should still be generated the same between frames
        NotHalloweenClothing = schedulerSave.NotHalloweenClothing == null ? null : schedulerSave.NotHalloweenClothing.ToDictionary(kvp => AllCharacters[kvp.Key], kvp => kvp.Value.ToDictionary(kvp2 => kvp2.Key, kvp2 => kvp2.Value == -1 ? null : BaseItem.AllItemsById[kvp2.Value]));

    }

    /// <summary>
    /// Writes slot into calculatedSchedule for c and updates c's free intervals so they exclude the
    /// slot's inclusive span [startTime, endTime].
    /// </summary>
    public void AddSlot(Dictionary<Character, List<Tuple<long, long, ScheduleSlot>>> calculatedSchedule, Dictionary<Character, List<ScheduleInterval>> intervals, Character c, long startTime, long endTime, ScheduleSlot slot, bool ignoreOverlap = false)
    {
        // The number is assigned and _n advanced before any check, so a slot that is skipped for
        // overlap, or that throws, still uses up a number.
        slot.N = _n;
        _n++;

        // A zero-length slot (start equal to end) is accepted; only a reversed range throws.
        if (startTime > endTime) throw new System.Exception();


        if (calculatedSchedule.ContainsKey(c))
        {

            foreach (var otherTuple in calculatedSchedule[c])
            {
                // Bounds are inclusive, so ranges that only touch still overlap: an existing
                // 10..20 blocks a new 20..30, which would have to start at 21. The three tests
                // cover the new start inside the old slot, the new end inside it, and the old slot
                // lying inside the new one.
                if (
                    (otherTuple.Item1 <= startTime &&
                    startTime <= otherTuple.Item2) ||
                    (otherTuple.Item1 <= endTime &&
                    endTime <= otherTuple.Item2) ||
                    (startTime <= otherTuple.Item1 &&
                    otherTuple.Item1 <= endTime
                    ))
                {
                    // With ignoreOverlap the call returns without adding the slot or touching
                    // intervals, and the caller is not told.
                    if (ignoreOverlap)
                    {
                        return;
                    }
                    else throw new System.Exception($"Slot times intersect: {c.FullName} has {otherTuple.Item3.Type} from {otherTuple.Item1} to {otherTuple.Item2} and cannot add {slot.Type} from {startTime} to {endTime}.");
                }
            }
        }
        else calculatedSchedule[c] = new List<Tuple<long, long, ScheduleSlot>>();

        // Slots are appended in call order, not sorted by time.
        calculatedSchedule[c].Add(new Tuple<long, long, ScheduleSlot>(startTime, endTime, slot));
        // intervals[c] must already exist, because unlike calculatedSchedule it is not created
        // here. Each free interval is matched against the slot by one of four cases.
        for (int i = 0; i < intervals[c].Count; i++)
        {
            if (startTime <= intervals[c][i].Start && intervals[c][i].End <= endTime)
            {
                // The interval is fully covered, so it is removed, and i steps back so the element
                // that moved into position i is still checked.
                intervals[c].RemoveAt(i);
                i--;
            }
            else if (startTime <= intervals[c][i].Start && intervals[c][i].Start <= endTime)
            {
                // The slot covers the interval's start, so the gap now begins right after the
                // slot. The slot becomes the preceding neighbour (third argument) and the old
                // following slot is kept.
                intervals[c][i] = new ScheduleInterval(endTime + 1, intervals[c][i].End, slot, intervals[c][i].After);
            }
            else if (startTime <= intervals[c][i].End && intervals[c][i].End <= endTime)
            {
                // The slot covers the interval's end, so the gap ends just before the slot, which
                // becomes the following neighbour.
                intervals[c][i] = new ScheduleInterval(intervals[c][i].Start, startTime - 1, intervals[c][i].Before, slot);
            }
            else if (intervals[c][i].Start <= startTime && endTime <= intervals[c][i].End)
            {

                // The slot lies inside the interval. For example, free 0..100 with slot 40..60
                // leaves 0..39, followed by the slot, and 61..100, preceded by the slot.
                ScheduleInterval old = intervals[c][i];
                intervals[c][i] = new ScheduleInterval(old.Start, startTime - 1, old.Before, slot);

                //Splitting old interval into two
                intervals[c].Insert(i + 1, new ScheduleInterval(endTime + 1, old.End, slot, old.After));
                // Steps past the piece just inserted, which starts after endTime and cannot meet
                // the slot.
                i++;

            }
        }
    }

    /// <summary>
    /// Only characters found in AllCharacters keep their schedules, and every other character
    /// reference is written as its IndexOf position. Clothing items are written by Id with -1 for
    /// no item, which is the reverse of what the constructor reads.
    /// </summary>
    public SchedulerSave CreateSave(List<Character> AllCharacters)
    {

        return new SchedulerSave()
        {
            CachedDay = cachedDay,
            Seed = Seed,
            Schedule = Schedule.Where(kvp => AllCharacters.Contains(kvp.Key)).ToDictionary(kvp => AllCharacters.IndexOf(kvp.Key), kvp => kvp.Value.Select(tuple => new Tuple<long, long, ScheduleSlotSave>(tuple.Item1, tuple.Item2, CreateSlotSave(tuple.Item3, AllCharacters))).ToArray()),
            SocialEvents = SocialEvents.Select(item => new SocialEventSave() { Type = item.Type, Characters = item.Characters.Select(kvp => new Tuple<int, int>(AllCharacters.IndexOf(kvp.Item1), kvp.Item2)).ToList() }).ToList(),
            NotHalloweenClothing = NotHalloweenClothing == null ? null : NotHalloweenClothing.ToDictionary(kvp => AllCharacters.IndexOf(kvp.Key), kvp => kvp.Value.ToDictionary(kvp2 => kvp2.Key, kvp2 => kvp2.Value == null ? -1 : kvp2.Value.Id))

        };
    }
    /// <summary>
    /// Copies each slot field as it is, except Character, which becomes its position in
    /// AllCharacters.
    /// </summary>
    private ScheduleSlotSave CreateSlotSave(ScheduleSlot slot, List<Character> AllCharacters)
    {
        return new ScheduleSlotSave()
        {
            Character = AllCharacters.IndexOf(slot.Character),
            Chore = slot.Chore,
            Finish = slot.Finish,
            N = slot.N,
            Slot = slot.Slot,
            Start = slot.Start,
            SubChore = slot.SubChore,
            Type = slot.Type
        };
    }

    /// <summary>
    /// Draws up to n distinct characters from r among the Professions keys that pass condition. If
    /// fewer qualify, all of them come back in random order, and n of zero or less gives an empty
    /// list.
    /// </summary>
    public List<Character> ChooseNCharacters(System.Random r, Func<Character, bool> condition, int n)
    {

        List<Character> options = new List<Character>();
        foreach (var c in GameData.Instance.Professions.Keys)
        {
            if (condition.Invoke(c)) options.Add(c);
        }
        List<Character> retVal = new List<Character>();
        for (int i = 0; i < n && options.Count > 0; i++)
        {
            int index = r.Next(options.Count);
            retVal.Add(options[index]);
            // Removing the chosen entry keeps one character from being picked twice.
            options.RemoveAt(index);
        }
        return retVal;
    }


    /// <summary>
    /// Tries to place one social slot shared by all characters and returns true if it did.
    /// destinations is a flat list read in groups, where entry i * characters.Length + j is
    /// character j's place in option i. destinationInterval can narrow the allowed time at a
    /// destination.
    /// </summary>
    private bool AddSocialSlot(Character[] characters, List<UnityDestination> destinations, Dictionary<UnityDestination, Tuple<long, long>> destinationInterval, long minStayLength, long maxStayLength)
    {

        long maxMaxLength = long.MinValue;
        List<MeetingInformation> meetings = new();

        // Starts from character 0's free intervals. Each entry holds a common window and, per
        // character, the free interval it came from.
        List<Tuple<long, long, ScheduleInterval[]>> intervalsToCheck = new();
        foreach (ScheduleInterval interval in _intervals[characters[0]])
        {
            Tuple<long, long, ScheduleInterval[]> time = new Tuple<long, long, ScheduleInterval[]>(interval.Start, interval.End, new ScheduleInterval[characters.Length]);
            time.Item3[0] = interval;
            intervalsToCheck.Add(time);
        }


        for (int i = 1; i < characters.Length; i++)
        {
            List<Tuple<long, long, ScheduleInterval[]>> list = new List<Tuple<long, long, ScheduleInterval[]>>();
            foreach (Tuple<long, long, ScheduleInterval[]> interval in intervalsToCheck)
            {
                foreach (ScheduleInterval interval2 in _intervals[characters[i]])
                {
                    // Uses the same inclusive overlap test as above. Each overlapping pair gives
                    // the intersection [max start, min end], so k characters with m gaps each can
                    // yield up to m^k windows.
                    if (interval.Item2 >= interval2.Start && interval2.End >= interval.Item1)
                    {
                        ScheduleInterval[] newScheduleIntervals = new ScheduleInterval[i + 1];
                        for (int j = 0; j < i; j++)
                        {
                            newScheduleIntervals[j] = interval.Item3[j];
                        }
                        newScheduleIntervals[i] = interval2;

                        Tuple<long, long, ScheduleInterval[]> newInterval = new Tuple<long, long, ScheduleInterval[]>(Math.Max(interval.Item1, interval2.Start), Math.Min(interval.Item2, interval2.End), newScheduleIntervals);

                        list.Add(newInterval);
                    }
                }
            }
            intervalsToCheck = list;

        }

        // Each common window is tried against every destination option.
        foreach (Tuple<long, long, ScheduleInterval[]> interval in intervalsToCheck)
        {

            ScheduleInterval[] intervals = new ScheduleInterval[characters.Length];//intervals for each character, should have same length as character array
            long len = interval.Item2 - interval.Item1;
            if (maxMaxLength < len) maxMaxLength = len;



            Tuple<UnityDestination[], LocationGroup>[] potentialLocation = new Tuple<UnityDestination[], LocationGroup>[characters.Length];
            Tuple<UnityDestination[], LocationGroup>[] potentialLocation2 = new Tuple<UnityDestination[], LocationGroup>[characters.Length];

            for (int i = 0; i < characters.Length; i++)
            {
                intervals[i] = interval.Item3[i];
                // potentialLocation holds the destinations of the slot before the gap, where the
                // character comes from. potentialLocation2 holds those of the slot after it, where
                // the character goes next. Either is null when the gap has no slot on that side.
                potentialLocation[i] = interval.Item3[i].Before == null ? null : interval.Item3[i].Before.Destinations(characters[i], false);
                potentialLocation2[i] = interval.Item3[i].After == null ? null : interval.Item3[i].After.Destinations(characters[i], false);
            }

            for (int i = 0; i < destinations.Count / 2; i++)
            {
                List<Tuple<long, long>> times = new() { new(interval.Item1, interval.Item2) };
                UnityDestination checkInterval = destinations[0];
                // When destinations[0] has an allowed time range, the window is clipped to its
                // overlap with that range.
                if (destinationInterval != null)
                {
                    if (destinationInterval.ContainsKey(checkInterval))
                    {
                        times = new() { new(Math.Max(destinationInterval[checkInterval].Item1, interval.Item1), Math.Min(interval.Item2, destinationInterval[checkInterval].Item2)) };
                    }
                }

                for (int ci = 0; ci < 2; ci++)
                {
                    Character c = characters[ci];
                    UnityDestination d = destinations[i * 2 + ci];
                    // Times already reserved at this destination by another character's slot are
                    // cut out of the candidate pieces. This uses the same four cases as AddSlot,
                    // so a piece may vanish, shrink or split. Reservations by the same character
                    // are ignored.
                    if (_reservedLocations.ContainsKey(d))
                    {
                        List<ScheduleSlot> times2 = _reservedLocations[d];
                        for (int j = 0; j < times2.Count; j++)
                        {
                            ScheduleSlot time2 = times2[j];

                            if (time2.Character != c)
                            {
                                for (int k = 0; k < times.Count; k++)
                                {
                                    if (time2.Start <= times[k].Item1 && times[k].Item2 <= time2.Finish)
                                    {
                                        times.RemoveAt(k);
                                        k--;
                                    }
                                    else if (time2.Start <= times[k].Item1 && times[k].Item1 <= time2.Finish)
                                    {
                                        times[k] = new(time2.Finish + 1, times[k].Item2);

                                    }
                                    else if (time2.Start <= times[k].Item2 && times[k].Item2 <= time2.Finish)
                                    {
                                        times[k] = new(times[k].Item1, time2.Start - 1);
                                    }
                                    else if (times[k].Item1 <= time2.Start && time2.Finish <= times[k].Item2)
                                    {
                                        Tuple<long, long> old = times[k];
                                        times[k] = new(old.Item1, time2.Start - 1);
                                        //Splitting old interval into two
                                        times.Insert(k + 1, new(time2.Finish + 1, old.Item2));
                                        k++;
                                    }

                                }
                            }
                        }
                    }
                }

                // For this option these hold, per character, the longest distance from the
                // destination to any previous location (dists1) and any next location (dists2),
                // plus both as ticks. found marks characters already measured.
                float[] dists1 = new float[characters.Length];
                float[] dists2 = new float[characters.Length];
                int[] minDists1 = new int[characters.Length];
                int[] minDists2 = new int[characters.Length];
                bool[] found = new bool[characters.Length];

                Tuple<int, int, long, long, ScheduleInterval>[] best = new Tuple<int, int, long, long, ScheduleInterval>[characters.Length];



                for (int t = 0; t < times.Count; t++)
                {
                    int goodMeetings = 0;
                    Tuple<long, long> time = times[t];
                    if (time.Item2 - time.Item1 >= minStayLength)
                        for (int j = 0; j < characters.Length; j++)
                        {

                            Character c = characters[j];
                            ScheduleInterval interval2 = intervals[j];
                            Tuple<UnityDestination[], LocationGroup> someLocation = potentialLocation[j];
                            Tuple<UnityDestination[], LocationGroup> someLocation2 = potentialLocation2[j];
                            UnityDestination location = destinations[i * characters.Length + j];
                            // If a character has no known previous or next location, or its first
                            // one is this very destination, the loop stops. goodMeetings then
                            // stays below the character count and the piece is rejected.
                            if (someLocation == null || someLocation.Item1.Length == 0 || someLocation.Item1[0] == location || someLocation2 == null || someLocation2.Item1.Length == 0 || someLocation2.Item1[0] == location) { break; }

                            if (!found[j])
                            {
                                for (int k = 0; k < someLocation.Item1.Length; k++)
                                {
                                    //Precalculating because the doubly-nested loop time calculations took a long time
                                    float dist; 
                                    if (_cachedDistances.ContainsKey(location) && _cachedDistances[location].ContainsKey(someLocation.Item1[k]))
                                    {
                                        dist = _cachedDistances[location][someLocation.Item1[k]];
                                    }
                                    else
                                    {
                                        dist = GameData.Instance._atlas.Distance(location, someLocation.Item1[k], c.Allowances).Item1;
                                        if (!_cachedDistances.ContainsKey(location)) _cachedDistances[location] = new();
                                        if (!_cachedDistances.ContainsKey(someLocation.Item1[k])) _cachedDistances[someLocation.Item1[k]] = new();
                                        _cachedDistances[location][someLocation.Item1[k]] = dist;
                                        _cachedDistances[someLocation.Item1[k]][location] = dist;
                                    }
                                    // Keeping the largest distance plans for the farthest of the
                                    // possible locations.
                                    if (dist > dists1[j]) dists1[j] = dist;


                                }
                                for (int k = 0; k < someLocation2.Item1.Length; k++)
                                {
                                    //Precalculating because the doubly-nested loop time calculations took a long time
                                    float dist;
                                    if (_cachedDistances.ContainsKey(location) && _cachedDistances[location].ContainsKey(someLocation2.Item1[k]))
                                    {
                                        dist = _cachedDistances[location][someLocation2.Item1[k]];
                                    }
                                    else
                                    {
                                        dist = GameData.Instance._atlas.Distance(location, someLocation2.Item1[k], c.Allowances).Item1;
                                        if (!_cachedDistances.ContainsKey(location)) _cachedDistances[location] = new();
                                        if (!_cachedDistances.ContainsKey(someLocation2.Item1[k])) _cachedDistances[someLocation2.Item1[k]] = new();
                                        _cachedDistances[location][someLocation2.Item1[k]] = dist;
                                        _cachedDistances[someLocation2.Item1[k]][location] = dist;
                                    }


                                    if (dist > dists2[j]) dists2[j] = dist;

                                }
                                // Distance becomes whole ticks rounded up, e.g. 10.5 units at 2
                                // units per tick gives 6 ticks.
                                minDists1[j] = Mathf.CeilToInt(dists1[j] / Character.BaseMoveSpeedPerTick);
                                minDists2[j] = Mathf.CeilToInt(dists2[j] / Character.BaseMoveSpeedPerTick);

                                found[j] = true;
                            }
                            // Time left at the destination after travel both ways. For example,
                            // piece 100..400 with 30 ticks in and 20 out leaves 250, which passes
                            // a minStayLength of 60.
                            long newLen = (int)time.Item2 - time.Item1 - minDists1[j] - minDists2[j];
                            if (minStayLength < newLen)
                            {
                                goodMeetings++;
                                best[j] = new Tuple<int, int, long, long, ScheduleInterval>(minDists1[j], minDists2[j], time.Item1, time.Item2, interval2);
                            }


                        }
                    if (goodMeetings == characters.Length)
                    {
                        // Every best entry here comes from this same piece, so start and finish
                        // equal it. before takes the largest outgoing travel (minDists2) and after
                        // the largest incoming travel (minDists1).
                        long start = best[0].Item3;
                        long finish = best[0].Item4;
                        int before = minDists2[0];
                        int after = minDists1[0];
                        for (int j = 1; j < characters.Length; j++)
                        {
                            start = Math.Max(start, best[j].Item3);
                            finish = Math.Min(finish, best[j].Item4);
                            before = Math.Max(before, minDists2[j]);
                            after = Math.Max(after, minDists1[j]);
                        }
                        if (finish - start - before - after > minStayLength)
                        {
                            UnityDestination[] bestDestinations = new UnityDestination[characters.Length];
                            for (int j = 0; j < characters.Length; j++)
                            {
                                bestDestinations[j] = destinations[i * characters.Length + j];
                            }
                            // From holds each character's travel to the next location, and To
                            // holds each one's travel from the previous location.
                            meetings.Add(new MeetingInformation() { Destinations = bestDestinations, Start = start, Finish = finish, From = minDists2, To = minDists1, Intervals = intervals });
                        }
                    }
                }

            }
        }

        if (meetings.Count > 0)
        {//add to all schedules
            // The choice draws from _r, so the outcome depends on every earlier draw and on the
            // order of scheduling calls.
            MeetingInformation chosenMeeting = meetings[_r.Next(meetings.Count)];
            int from = chosenMeeting.From[0];
            int to = chosenMeeting.To[0];
            for (int i = 1; i < characters.Length; i++)
            {
                from = Math.Max(from, chosenMeeting.From[i]);
                to = Math.Max(to, chosenMeeting.To[i]);
            }
            // Both travel margins use the largest value of any character, and the stay is capped
            // at maxStayLength.
            long socialSlotLen = Math.Min(chosenMeeting.Finish - chosenMeeting.Start - from - to, maxStayLength);


            // The upper bound of Next is exclusive, so length ranges from minStayLength to
            // socialSlotLen - 1.
            int length = _r.Next((int)minStayLength, (int)socialSlotLen);


            long high = chosenMeeting.Finish - length - from;
            // The start leaves to ticks after the window opens for arrival, and the end leaves at
            // least from ticks before it closes. For example, Start 100, Finish 400, to 30, from
            // 20 and maxStayLength 120 give a cap of 120. A length of 90 then gives high 290, and
            // a start of 200 gives slot 200..290.
            int randomStart = _r.Next((int)chosenMeeting.Start + to, (int)high);



            for (int i = 0; i < characters.Length; i++)
            {
                Character c = characters[i];
                UnityDestination destination = chosenMeeting.Destinations[i];
                // Every character gets the same start and end.
                Tuple<long, long> times = new((long)randomStart, (long)(randomStart + length));
                ScheduleSlot slot = new ScheduleSlot(new ProfessionSlot() { LocationType = SlotType.LOCATION, Location = destination.Name, Scene = destination.Scene }, times.Item1, times.Item2, c, _inProgressDay, false, ScheduleSlotType.SOCIAL);
                // ignoreOverlap is false, so an overlap here throws instead of being skipped.
                AddSlot(_calculatedSchedule, _intervals, c, times.Item1, times.Item2, slot);
                if (!_reservedLocations.ContainsKey(destination)) _reservedLocations[destination] = new List<ScheduleSlot>();
                // The reservation makes later social slots for other characters at this
                // destination avoid these ticks.
                _reservedLocations[destination].Add(slot);

                // When the slot reaches into the character's sleep range, sleep starts on the tick
                // after the slot and keeps its end.
                if (_sleepRange.ContainsKey(c) && times.Item2 >= _sleepRange[c].Item1)
                {
                    _sleepRange[c] = new(times.Item2 + 1, _sleepRange[c].Item2);
                }
            }


            return true;

        }



        // No schedule, reservation or sleep range was changed, though distances measured along the
        // way stay cached.
        return false;
    }

}
