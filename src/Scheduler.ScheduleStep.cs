using System;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using ScriptableObjects;

public partial class Scheduler
{
    /// <summary>
    /// Takes one step of building the day set up by CalculateSchedule; _step counts the steps taken
    /// and _done is set after the last one. The fixed parts of the day come first and the free
    /// ones fill what is left: the day's funeral, the blood moon's ghosts, Limbo's, the wild
    /// animals' and work, sleep and babies, meals, house chores, store visits, hobbies, meetings,
    /// and last the evening sleep, which the earlier steps may have pushed later. Times are
    /// seconds of the day, and every random choice comes from _r, so a seed rebuilds the day.
    /// </summary>
    private void ScheduleStep()
    {
        // A random time between a and b, both included; b before a gives a.
        long Between(long a, long b)
        {
            return b <= a ? a : a + _r.Next((int)(b - a + 1));
        }

        GameData gameData = GameData.Instance;
        SocialParameters socialParameters = gameData.ConfigData.SocialParameters;
        List<Character> characters = _intervals.Keys.Where(c => c != gameData.PlayerCharacter).ToList();

        switch (_step)
        {
            case 0:
            {
                // Today's funeral comes before work: the mourners stand at the graveyard through
                // its hours, and a work shift they would miss is dropped. They, and a wedding's
                // guests, are of those who may go out, none of them from Limbo.
                List<Character> goers = characters.Where(c => CanVisitStore(c) && !_limbos.Contains(c)).ToList();
                if (gameData.Funerals.ContainsKey(_inProgressDay) && socialParameters.FuneralInfos != null && socialParameters.FuneralInfos.Length > 0)
                {
                    BookFuneral(gameData.Funerals[_inProgressDay], socialParameters.FuneralInfos[_r.Next(socialParameters.FuneralInfos.Length)], goers, (int)Between(socialParameters.MinFuneral, socialParameters.MaxFuneral));
                }

                // Today's wedding, in the same way: the couple and the guests stand at the town
                // hall through its hours.
                if (gameData.Weddings.ContainsKey(_inProgressDay))
                {
                    BookWedding(gameData.Weddings[_inProgressDay], goers, (int)Between(socialParameters.WeddingMin, socialParameters.WeddingMax));
                }

                // The Lantern Festival's participants, chosen with the day, stand at the release
                // spot through the festival's hours (20:00 to 22:00), where they let their
                // lanterns go from nine.
                if (gameData.IsHoliday() == "LanternFestival" && gameData.LanternFestivalData != null)
                {
                    ProfessionSlot spot = new ProfessionSlot() { LocationType = SlotType.LOCATION, Scene = "Section_01", Location = "Release_Spot_01" };
                    foreach (Character c in gameData.LanternFestivalData.Participants.Where(c => characters.Contains(c) && CanVisitStore(c)))
                    {
                        AddSlot(_calculatedSchedule, _intervals, c, 20 * FarmTime.TICKS_IN_HOUR, 22 * FarmTime.TICKS_IN_HOUR, new ScheduleSlot(spot, 20 * FarmTime.TICKS_IN_HOUR, 22 * FarmTime.TICKS_IN_HOUR, c, _inProgressDay, false, ScheduleSlotType.SOCIAL), true);
                    }
                }

                // The blood moon's ghosts stand through their hours at the boat's berth, where no
                // boat docks on a blood moon or the day after; their hours that run past midnight
                // end with the day.
                foreach (Character ghost in _ghosts)
                {
                    foreach (ScheduleInterval hours in _intervals[ghost].ToList())
                    {
                        ProfessionSlot berth = new ProfessionSlot() { LocationType = SlotType.LOCATION, Scene = gameData.BoatHouse.BedScene, Location = gameData.BoatHouse.BedLocation };
                        long end = Math.Min(hours.End, FarmTime.TICKS_IN_DAY);
                        AddSlot(_calculatedSchedule, _intervals, ghost, hours.Start, end, new ScheduleSlot(berth, hours.Start, end, ghost, _inProgressDay), true);
                    }
                }

                // Limbo's characters stand the whole day at their place down in Limbo.
                foreach (Character limbo in _limbos.Where(c => c != gameData.PlayerCharacter))
                {
                    ProfessionSlot place = new ProfessionSlot() { LocationType = SlotType.LOCATION, Scene = "Section_08_Limbo", Location = "Limbo_Ghosts" };
                    AddSlot(_calculatedSchedule, _intervals, limbo, 0, FarmTime.TICKS_IN_DAY, new ScheduleSlot(place, 0, FarmTime.TICKS_IN_DAY, limbo, _inProgressDay), true);
                }

                // The day's wild animals come in the hours that WildAnimalController drew for them:
                // stay after stay (each of MinStayTime to MaxStayTime) at places of their groups,
                // and then they go off to a place of the exit groups. They take no other part in
                // the day, so their hours are kept apart from the villagers'.
                WildAnimalInfo wild = gameData.ConfigData.WildAnimalInfo;
                WildAnimalController visits = gameData.WildAnimalController;
                UnityDestination[] wildPlaces = (wild.LocationGroups ?? new string[0]).SelectMany(group => ScheduleSlot.FindLocationGroupDestinations(group)).ToArray();
                UnityDestination[] wildExits = (wild.ExitLocationGroups ?? new string[0]).SelectMany(group => ScheduleSlot.FindLocationGroupDestinations(group)).ToArray();
                for (int i = 0; visits != null && visits.Animals != null && visits.Schedule != null && i < Math.Min(visits.Animals.Count, visits.Schedule.Count) && wildPlaces.Length > 0; i++)
                {
                    Character animal = visits.Animals[i];
                    Dictionary<Character, List<ScheduleInterval>> wildHours = new Dictionary<Character, List<ScheduleInterval>>() { { animal, new List<ScheduleInterval>() { new ScheduleInterval(0, FarmTime.TICKS_IN_DAY) } } };
                    ProfessionSlot PlaceAt(UnityDestination place) => new ProfessionSlot() { LocationType = SlotType.LOCATION, Scene = place.Scene, Location = place.Name };
                    long end = Math.Min(visits.Schedule[i].Item2, FarmTime.TICKS_IN_DAY);
                    for (long start = visits.Schedule[i].Item1; start <= end; )
                    {
                        long stayEnd = Math.Min(end, start + Between(wild.MinStayTime, wild.MaxStayTime));
                        AddSlot(_calculatedSchedule, wildHours, animal, start, stayEnd, new ScheduleSlot(PlaceAt(wildPlaces[_r.Next(wildPlaces.Length)]), start, stayEnd, animal, _inProgressDay), true);
                        start = stayEnd + 1;
                    }
                    if (wildExits.Length > 0 && end < FarmTime.TICKS_IN_DAY)
                    {
                        AddSlot(_calculatedSchedule, wildHours, animal, end + 1, FarmTime.TICKS_IN_DAY, new ScheduleSlot(PlaceAt(wildExits[_r.Next(wildExits.Length)]), end + 1, FarmTime.TICKS_IN_DAY, animal, _inProgressDay), true);
                    }
                }

                // Fishing Day's party gathers its director and the day's participants at its
                // places (in turn) through its hours, a work shift they would miss dropped, and
                // after work up to its number of visitors who are free then.
                bool fishingDay = gameData.IsHoliday() == "FishingDay" && gameData.FishingData != null;
                FishingDayInfo party = gameData.ConfigData.FishingDayInfo;
                List<Character> guests = new List<Character>();
                void Gather(IEnumerable<Character> joining)
                {
                    List<ProfessionSlot> places = party.LocationReserve.Select(place => new ProfessionSlot() { LocationType = SlotType.LOCATION, Scene = place.Scene, Location = place.Location })
                        .Concat(party.LocationGroupsReserve.Select(group => new ProfessionSlot() { LocationType = SlotType.LOCATION_GROUP, LocationGroup = group })).ToList();
                    foreach (Character c in joining.ToList())
                    {
                        // A visitor whose work ends as the party starts (a slot's end is its last
                        // second) joins it the second after.
                        long start = _calculatedSchedule.ContainsKey(c) && _calculatedSchedule[c].Any(slot => slot.Item2 == party.PartyStartTime) ? party.PartyStartTime + 1 : party.PartyStartTime;
                        AddSlot(_calculatedSchedule, _intervals, c, start, party.PartyEndTime, new ScheduleSlot(places[guests.Count % places.Count], start, party.PartyEndTime, c, _inProgressDay, false, ScheduleSlotType.SOCIAL), true);
                        guests.Add(c);
                    }
                }
                if (fishingDay)
                {
                    Gather(new[] { gameData.FishingData.Director }.Concat(gameData.FishingData.Participants ?? new List<Character>()).Where(c => characters.Contains(c) && CanVisitStore(c)));
                }

                // Work. Higher priority shifts are placed first and an overlapping lower one is
                // dropped. Apprentices work the apprentice shifts, a profession on an expedition
                // goes there instead of its shifts of no higher priority, and sawmill workers work
                // at the construction site.
                foreach (KeyValuePair<Character, Profession> kvp in gameData.Professions)
                {
                    Character c = kvp.Key;
                    Profession profession = kvp.Value;
                    if (c == gameData.PlayerCharacter || c.IsBaby() || _bedridden.Contains(c) || !_intervals.ContainsKey(c))
                    {
                        continue;
                    }

                    ProfessionSlot[] slots = profession.ProfessionSlots;
                    if (profession.ApprenticeSlots != null && profession.ApprenticeSlots.Length > 0
                        && gameData.ProfessionData.ContainsKey(profession)
                        && gameData.ProfessionData[profession].CharacterData != null
                        && gameData.ProfessionData[profession].CharacterData.ContainsKey(c)
                        && gameData.ProfessionData[profession].CharacterData[c].Ranking == ProfessionRanking.APPRENTICE)
                    {
                        slots = profession.ApprenticeSlots;
                    }

                    int expeditionPriority = int.MinValue;
                    if (profession.HasExpedition && gameData.ExpeditionData.ContainsKey(profession)
                        && gameData.ExpeditionData[profession].Item1 <= 0 && gameData.ExpeditionData[profession].Item2 >= 0
                        && profession.Expedition.StartTime <= profession.Expedition.EndTime)
                    {
                        Expedition expedition = profession.Expedition;
                        ProfessionSlot away = new ProfessionSlot() { LocationType = SlotType.LOCATION, Scene = expedition.Scene, Location = expedition.Location };
                        AddSlot(_calculatedSchedule, _intervals, c, expedition.StartTime, expedition.EndTime, new ScheduleSlot(away, expedition.StartTime, expedition.EndTime, c, _inProgressDay), true);
                        expeditionPriority = expedition.Priority;
                    }

                    if (slots == null)
                    {
                        continue;
                    }

                    foreach (ProfessionSlot slot in slots.Where(s => (s.DaysOfWeek & _dayOfWeek) == _dayOfWeek && s.Priority > expeditionPriority).OrderByDescending(s => s.Priority))
                    {
                        long start = gameData.GetStartTime(c, slot);
                        long end = Math.Min(gameData.GetEndTime(c, slot), FarmTime.TICKS_IN_DAY);
                        if (start > end)
                        {
                            continue;
                        }

                        ProfessionSlot workSlot = slot;
                        if (_sawmills.Contains(c) && _buildingDestinations != null && _buildingDestinations.Count > 0)
                        {
                            UnityDestination site = _buildingDestinations[_r.Next(_buildingDestinations.Count)];
                            workSlot = new ProfessionSlot() { LocationType = SlotType.LOCATION, Scene = site.Scene, Location = site.Name };
                        }
                        AddSlot(_calculatedSchedule, _intervals, c, start, end, new ScheduleSlot(workSlot, start, end, c, _inProgressDay), true);
                    }
                }
                if (fishingDay)
                {
                    Gather(characters.Where(c => !guests.Contains(c) && CanVisitStore(c) && (!_calculatedSchedule.ContainsKey(c) || _calculatedSchedule[c].All(slot => slot.Item2 <= party.PartyStartTime || party.PartyEndTime < slot.Item1))).OrderBy(c => _r.Next()).Take(party.Visitors));
                }
                break;
            }
            case 1:
            {
                // Sleep. The night's sleep, in last night's house, lasts until the wake-up time or
                // the first booked slot; the evening sleep starts at bed time or after the last
                // booked slot and is only booked in the last step. Bedridden characters stay in bed
                // and babies spend the waking day at their baby spot.
                foreach (Character c in characters)
                {
                    if (ScheduleSlot.GetCharacterHouse(c, _inProgressDay, true) == null)
                    {
                        continue;
                    }

                    if (_bedridden.Contains(c))
                    {
                        AddSlot(_calculatedSchedule, _intervals, c, 0, FarmTime.TICKS_IN_DAY, new ScheduleSlot(ScheduleSlotType.SLEEP, 0, FarmTime.TICKS_IN_DAY, c, _inProgressDay, true), true);
                        continue;
                    }

                    long wake = Between(gameData.GetEarlyTime(c, MinWakeupTimeEarly, MinWakeupTime, MinWakeupTimeLate), gameData.GetEarlyTime(c, MaxWakeupTimeEarly, MaxWakeupTime, MaxWakeupTimeLate));
                    long bed = Between(gameData.GetEarlyTime(c, MinBedTimeEarly, MinBedTime, MinBedTimeLate), gameData.GetEarlyTime(c, MaxBedTimeEarly, MaxBedTime, MaxBedTimeLate));
                    if (_calculatedSchedule.ContainsKey(c) && _calculatedSchedule[c].Count > 0)
                    {
                        wake = Math.Min(wake, _calculatedSchedule[c].Min(slot => slot.Item1));
                        bed = Math.Max(bed, _calculatedSchedule[c].Max(slot => slot.Item2) + 1);
                    }

                    if (wake > 0)
                    {
                        AddSlot(_calculatedSchedule, _intervals, c, 0, wake - 1, new ScheduleSlot(ScheduleSlotType.SLEEP, 0, wake - 1, c, _inProgressDay, true), true);
                    }
                    _sleepRange[c] = new Tuple<long, long>(bed, FarmTime.TICKS_IN_DAY);

                    if (c.IsBaby() && wake < bed)
                    {
                        AddSlot(_calculatedSchedule, _intervals, c, wake, bed - 1, new ScheduleSlot(ScheduleSlotType.BABY, wake, bed - 1, c, _inProgressDay), true);
                    }
                }
                break;
            }
            case 2:
            {
                // Meals at the house's table, one in each meal window. Members of a house share the
                // table, so it is not reserved.
                foreach (Character c in characters)
                {
                    if (c.IsBaby() || _bedridden.Contains(c) || !_sleepRange.ContainsKey(c))
                    {
                        continue;
                    }

                    House house = ScheduleSlot.GetCharacterHouse(c, _inProgressDay, false);
                    if (house == null || house.NoMeals)
                    {
                        continue;
                    }

                    UnityDestination[] table = { gameData._atlas.DestinationsBySceneAndName[house.FoodScene][house.FoodLocation] };
                    List<Character> eater = new List<Character>() { c };
                    foreach (Tuple<long, long> window in new[] { new Tuple<long, long>(MinFirstMealTime, MaxFirstMealTime), new Tuple<long, long>(MinSecondMealTime, MaxSecondMealTime) })
                    {
                        Dictionary<Character, Tuple<long, long>> pickedInterval = new Dictionary<Character, Tuple<long, long>>() { { c, window } };
                        CalculateTasks(_r, eater, table, null, MealTime, MealTime, pickedInterval, null, _intervals, _reservedLocations, _cachedDistances, _calculatedSchedule,
                            ScheduleSlotType.FOOD, maxFills: 1, ignoreReservations: true);
                    }
                }
                break;
            }
            case 3:
            {
                // House chores: each chore slot of a house goes to one resident, in a free
                // stretch between two booked slots that is long enough for it.
                foreach (KeyValuePair<House, List<Character>> kvp in _houseToCharacters)
                {
                    if (kvp.Key == null || kvp.Key.ChoreSlots == null)
                    {
                        continue;
                    }

                    List<Character> residents = kvp.Value.Where(c => characters.Contains(c) && !c.IsBaby() && !_bedridden.Contains(c)).ToList();
                    foreach (ChoreSlot chore in kvp.Key.ChoreSlots)
                    {
                        if (residents.Count == 0)
                        {
                            break;
                        }

                        Character c = residents[_r.Next(residents.Count)];
                        List<ScheduleInterval> free = _intervals[c].Where(interval => interval.Before != null && interval.After != null && interval.End - interval.Start >= chore.MinLength).ToList();
                        if (free.Count == 0)
                        {
                            continue;
                        }

                        ScheduleInterval picked = free[_r.Next(free.Count)];
                        long length = Between(chore.MinLength, Math.Min(chore.MaxLength, picked.End - picked.Start));
                        long start = Between(picked.Start, picked.End - length);
                        int sub = chore.LocationType == SlotType.LOCATION_GROUP_SINGLE ? _r.Next(ScheduleSlot.FindLocationGroupDestinations(chore.LocationGroup).Length) : 0;
                        AddSlot(_calculatedSchedule, _intervals, c, start, start + length, new ScheduleSlot(chore, sub, start, start + length, c, _inProgressDay));
                    }
                }
                break;
            }
            case 4:
            {
                // Store visits: each profession names the shops its people visit, with weights
                // against no visit at all. Boat visitors go round the open shops. A shop is only
                // visited in today's opening hours.
                ShopHours.ShopHoursInfo[] shops = gameData.ConfigData.ShopHours.All;
                Dictionary<UnityDestination, List<Tuple<long, long>>> openHours = new Dictionary<UnityDestination, List<Tuple<long, long>>>();
                List<UnityDestination>[] spots = new List<UnityDestination>[shops.Length];
                for (int i = 0; i < shops.Length; i++)
                {
                    spots[i] = new List<UnityDestination>();
                    List<Tuple<long, long>> hours = (shops[i].Fragments ?? new ShopHoursFragment[0])
                        .Where(fragment => (fragment.Days & _dayOfWeek) == _dayOfWeek)
                        .Select(fragment => new Tuple<long, long>(fragment.Start, fragment.End)).ToList();
                    if (hours.Count == 0 || shops[i].ShopVisitSpots == null)
                    {
                        continue;
                    }
                    foreach (ShopVisitSpot spot in shops[i].ShopVisitSpots)
                    {
                        UnityDestination destination = gameData._atlas.DestinationsBySceneAndName[spot.VisitScene][spot.VisitLocation];
                        spots[i].Add(destination);
                        openHours[destination] = hours;
                    }
                }

                foreach (KeyValuePair<Character, Profession> kvp in gameData.Professions)
                {
                    Character c = kvp.Key;
                    ProfessionStoreVisitInfo[] visitInfos = kvp.Value.VisitInfos;
                    if (visitInfos == null || visitInfos.Length == 0 || !_intervals.ContainsKey(c) || !CanVisitStore(c))
                    {
                        continue;
                    }

                    int roll = _r.Next(kvp.Value.NoVisitWeight + visitInfos.Sum(info => info.Weight)) - kvp.Value.NoVisitWeight;
                    if (roll < 0)
                    {
                        continue;
                    }
                    ProfessionStoreVisitInfo visit = visitInfos[0];
                    foreach (ProfessionStoreVisitInfo info in visitInfos)
                    {
                        visit = info;
                        roll -= info.Weight;
                        if (roll < 0)
                        {
                            break;
                        }
                    }

                    if (visit.Index >= 0 && visit.Index < spots.Length && spots[visit.Index].Count > 0)
                    {
                        CalculateTasks(_r, new List<Character>() { c }, spots[visit.Index].ToArray(), null, socialParameters.MinSocialStay, socialParameters.MaxSocialStay, null, openHours,
                            _intervals, _reservedLocations, _cachedDistances, _calculatedSchedule, ScheduleSlotType.VISIT_STORE, maxFills: 1);
                    }
                }

                UnityDestination[] allSpots = spots.SelectMany(list => list).ToArray();
                if (_pirates.Count > 0 && allSpots.Length > 0)
                {
                    CalculateTasks(_r, _pirates, allSpots, null, socialParameters.MinSocialStay, socialParameters.MaxSocialStay, null, openHours,
                        _intervals, _reservedLocations, _cachedDistances, _calculatedSchedule, ScheduleSlotType.VISIT_STORE, maxFills: gameData.ConfigData.BoatSchedule.BoatVisitsNum);
                }
                break;
            }
            case 5:
            {
                // Hobbies: a character whose tags hold a hobby's tag may spend one stay at one of
                // its places, in its hours, if today's weather allows.
                foreach (HobbyInfo hobby in gameData.ConfigData.HobbyInfos.All)
                {
                    double chance = hobby.WeatherChance != null && (int)gameData.CurrentSimulation.Weather < hobby.WeatherChance.Length ? hobby.WeatherChance[(int)gameData.CurrentSimulation.Weather] : 1;
                    List<Character> people = characters.Where(c => CanVisitStore(c) && gameData.Tags[c].Contains(hobby.Tag) && _r.NextDouble() < chance).ToList();
                    if (people.Count == 0 || hobby.LocationGroups == null)
                    {
                        continue;
                    }

                    UnityDestination[] places = hobby.LocationGroups.SelectMany(group => ScheduleSlot.FindLocationGroupDestinations(group)).ToArray();
                    Dictionary<UnityDestination, List<Tuple<long, long>>> hours = new Dictionary<UnityDestination, List<Tuple<long, long>>>();
                    foreach (UnityDestination place in places)
                    {
                        hours[place] = new List<Tuple<long, long>>() { new Tuple<long, long>(hobby.StartTime, hobby.EndTime) };
                    }
                    CalculateTasks(_r, people, places, null, hobby.MinStay, hobby.MaxStay, null, hours,
                        _intervals, _reservedLocations, _cachedDistances, _calculatedSchedule, ScheduleSlotType.HOBBY, maxFills: 1);
                }
                break;
            }
            case 6:
            {
                // Meetings: with the chance and the number of tries for the character's
                // temperament, two characters meet at a pair of places of a social location group.
                // A meeting becomes today's social event of the kind their compatibility allows.
                SocialParameters.SocialLocationGroupInfo[] groups = socialParameters.SocialLocationGroups;
                if (groups == null || groups.Length == 0)
                {
                    break;
                }

                foreach (Character c in characters)
                {
                    if (!CanVisitStore(c))
                    {
                        continue;
                    }

                    List<string> traits = gameData.Traits.ContainsKey(c) ? gameData.Traits[c].ToList() : new List<string>();
                    int tries = traits.Contains("Social") ? socialParameters.MaxSocialVisitsSocial : traits.Contains("Shy") ? socialParameters.MaxSocialVisitsShy : socialParameters.MaxSocialVisits;
                    float chance = traits.Contains("Social") ? socialParameters.SocialChanceSocial : traits.Contains("Shy") ? socialParameters.SocialChanceShy : socialParameters.SocialChance;
                    for (int i = 0; i < tries; i++)
                    {
                        if (_r.NextDouble() >= chance)
                        {
                            continue;
                        }

                        Character partner = ChooseNCharacters(_r, other => other != c && characters.Contains(other) && CanVisitStore(other), 1).FirstOrDefault();
                        SocialParameters.SocialLocationGroupInfo group = groups[_r.Next(groups.Length)];
                        double weatherChance = group.WeatherChance != null && (int)gameData.CurrentSimulation.Weather < group.WeatherChance.Length ? group.WeatherChance[(int)gameData.CurrentSimulation.Weather] : 1;
                        if (partner == null || _r.NextDouble() >= weatherChance)
                        {
                            continue;
                        }

                        List<UnityDestination> places = ScheduleSlot.FindLocationGroupDestinations(group.LocationGroup).ToList();
                        if (places.Count < 2)
                        {
                            continue;
                        }
                        Dictionary<UnityDestination, Tuple<long, long>> hours = new Dictionary<UnityDestination, Tuple<long, long>>() { { places[0], new Tuple<long, long>(group.StartTime, group.EndTime) } };
                        if (AddSocialSlot(new Character[] { c, partner }, places, hours, socialParameters.MinSocialStay, socialParameters.MaxSocialStay))
                        {
                            int compatibility = gameData.CalculateCompatibility(c, partner);
                            List<SocialParameters.NPCSocialInteraction> kinds = socialParameters.NPCSocialInteractions
                                .Where(kind => kind.MinCompatibility <= compatibility && compatibility <= kind.MaxCompatibility).ToList();
                            if (kinds.Count > 0)
                            {
                                SocialEvents.Add(new SocialEvent()
                                {
                                    Type = kinds[_r.Next(kinds.Count)].Type,
                                    Characters = new List<Tuple<Character, int>>() { new Tuple<Character, int>(c, 0), new Tuple<Character, int>(partner, 1) }
                                });
                            }
                        }
                    }
                }
                break;
            }
            default:
            {
                // The evening sleep, from the bed time, or later where a stay ran past it.
                foreach (KeyValuePair<Character, Tuple<long, long>> kvp in _sleepRange)
                {
                    if (kvp.Value.Item1 <= kvp.Value.Item2)
                    {
                        AddSlot(_calculatedSchedule, _intervals, kvp.Key, kvp.Value.Item1, kvp.Value.Item2, new ScheduleSlot(ScheduleSlotType.SLEEP, kvp.Value.Item1, kvp.Value.Item2, kvp.Key, _inProgressDay), true);
                    }
                }
                _done = true;
                break;
            }
        }
        _step++;
    }

    /// <summary>
    /// Books the funeral of the dead for up to count mourners: the dead's family first, then
    /// their friends and their enemies (each up to the funeral's cap), then others at random. The
    /// first mourner speaks from the speaker's place, the others stand at the places of the
    /// funeral's location group, from the funeral's start to its end.
    /// </summary>
    private void BookFuneral(Character dead, SocialParameters.FuneralInfo funeral, List<Character> candidates, int count)
    {
        GameData gameData = GameData.Instance;
        SocialParameters socialParameters = gameData.ConfigData.SocialParameters;
        int Score(Character c)
        {
            return gameData.AllRelationsScore.ContainsKey(c) && gameData.AllRelationsScore[c].ContainsKey(dead) ? gameData.AllRelationsScore[c][dead] : 0;
        }

        List<Character> mourners = candidates.Where(c => gameData.Family.ContainsKey(dead) && gameData.Family[dead].Any(relation => relation.Item1 == c)).ToList();
        mourners.AddRange(candidates.Where(c => !mourners.Contains(c) && Score(c) >= socialParameters.ScoreFriend).Take(socialParameters.FuneralMaxFriends));
        mourners.AddRange(candidates.Where(c => !mourners.Contains(c) && Score(c) <= socialParameters.ScoreDislike).Take(socialParameters.FuneralMaxEnemies));
        mourners.AddRange(candidates.Where(c => !mourners.Contains(c)).OrderBy(c => _r.Next()).ToList());

        UnityDestination[] places = ScheduleSlot.FindLocationGroupDestinations(ScheduleSlot.FindLocationGroup(funeral.LocationGroup));
        long start = socialParameters.FuneralStartTime;
        long end = socialParameters.FuneralEndTime;
        for (int i = 0; i < Math.Min(count, mourners.Count); i++)
        {
            ProfessionSlot place = i == 0
                ? new ProfessionSlot() { LocationType = SlotType.LOCATION, Scene = funeral.SpeakerScene, Location = funeral.SpeakerLocation }
                : new ProfessionSlot() { LocationType = SlotType.LOCATION, Scene = places[(i - 1) % places.Length].Scene, Location = places[(i - 1) % places.Length].Name };
            AddSlot(_calculatedSchedule, _intervals, mourners[i], start, end, new ScheduleSlot(place, start, end, mourners[i], _inProgressDay, false, ScheduleSlotType.FUNERAL), true);
        }
    }

    /// <summary>
    /// Books the wedding of the couple: each of them who is not the player stands at the town
    /// hall, the first at the player's place and the second at the partner's, and up to count
    /// guests (the couple's family first, then their friends up to the wedding's cap, then others
    /// at random) at the places of the guests' location group, from the wedding's start to its end.
    /// </summary>
    private void BookWedding(Tuple<Character, Character> couple, List<Character> candidates, int count)
    {
        GameData gameData = GameData.Instance;
        SocialParameters socialParameters = gameData.ConfigData.SocialParameters;
        Character[] pair = { couple.Item1, couple.Item2 };
        int Score(Character c)
        {
            return gameData.AllRelationsScore.ContainsKey(c) ? pair.Max(p => gameData.AllRelationsScore[c].ContainsKey(p) ? gameData.AllRelationsScore[c][p] : 0) : 0;
        }

        List<Character> guests = candidates.Where(c => !pair.Contains(c) && pair.Any(p => gameData.Family.ContainsKey(p) && gameData.Family[p].Any(relation => relation.Item1 == c))).ToList();
        guests.AddRange(candidates.Where(c => !pair.Contains(c) && !guests.Contains(c) && Score(c) >= socialParameters.ScoreFriend).Take(socialParameters.WeddingMaxFriends));
        guests.AddRange(candidates.Where(c => !pair.Contains(c) && !guests.Contains(c)).OrderBy(c => _r.Next()).ToList());

        UnityDestination[] places = ScheduleSlot.FindLocationGroupDestinations(ScheduleSlot.FindLocationGroup("Wedding_Guests"));
        long start = socialParameters.WeddingStartTime;
        long end = socialParameters.WeddingEndTime;
        for (int i = 0; i < 2 + Math.Min(count, guests.Count); i++)
        {
            Character c = i < 2 ? pair[i] : guests[i - 2];
            ProfessionSlot place = i < 2
                ? new ProfessionSlot() { LocationType = SlotType.LOCATION, Scene = "Section_01_TownHall", Location = i == 0 ? "Wedding_Player" : "Wedding_Partner" }
                : new ProfessionSlot() { LocationType = SlotType.LOCATION, Scene = places[(i - 2) % places.Length].Scene, Location = places[(i - 2) % places.Length].Name };
            if (candidates.Contains(c))
            {
                AddSlot(_calculatedSchedule, _intervals, c, start, end, new ScheduleSlot(place, start, end, c, _inProgressDay, false, ScheduleSlotType.WEDDING), true);
            }
        }
    }
}
