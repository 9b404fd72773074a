/*
 * Holds one timed activity for a character on a given day: its type, start and finish, and either
 * a profession slot or a chore. It can be built from ScheduleSlotSave data or from the kind of
 * activity. GetCharacterHouse resolves the character's house from GameData's default houses, with
 * per-day temporary houses taking precedence, and prunes stale temporary entries as it goes.
 * Destinations turns the slot into atlas destinations, looked up by scene and location name. The
 * first non-null answer is cached on the instance, so later calls return the same array.
 */
using System;
using SocialSimulator.Data;
using System.Collections.Generic;
using ScriptableObjects;

public class ScheduleSlot
{
    public Character Character;
    public long Start, Finish;
    public ScheduleSlotType Type;

    public ProfessionSlot Slot = null;
    public ChoreSlot Chore = null;
    /// <summary>
    /// If we're doing a group chore, we go to one of the locations of the group
    /// </summary>
    public int SubChore;
    /// <summary>
    /// 0-indexed count of the slot, i.e. The n-th appearance.
    /// </summary>
    public int N;
    /// <summary>
    /// When set and the character has a temporary house for the previous day, GetCharacterHouse
    /// returns that house instead of today's.
    /// </summary>
    public bool Early;
    public long Day;

    /// <summary>
    /// Rebuilds a slot from save data. The character is stored as an index into AllCharacters and
    /// must be in range.
    /// </summary>
    public ScheduleSlot(ScheduleSlotSave save, List<Character> AllCharacters)
    {
        Character = AllCharacters[save.Character];
        Start = save.Start;
        Finish = save.Finish;
        Type = save.Type;
        Slot = save.Slot;
        Chore = save.Chore;
        SubChore = save.SubChore;
        N = save.N;
        Early = save.Early;
        Day = save.Day;
    }

    /// <summary>
    /// Leaves Slot and Chore null and SubChore and N at zero. Destinations reads Slot or Chore for
    /// chore and profession-like types, so this form only works with types that need neither.
    /// </summary>
    public ScheduleSlot(ScheduleSlotType type, long start, long finish, Character character, long day, bool early = false)
    {
        Start = start;
        Finish = finish;
        Type = type;
        Character = character;
        Day = day;
        Early = early;
    }

    /// <summary>
    /// The type defaults to PROFESSION, but it can be any type that Destinations resolves through
    /// Slot, such as HOBBY, SOCIAL or WEDDING.
    /// </summary>
    public ScheduleSlot(ProfessionSlot slot, long start, long finish, Character character, long day, bool early = false, ScheduleSlotType slotType = ScheduleSlotType.PROFESSION)
    {
        Start = start;
        Finish = finish;
        Type = slotType;
        Slot = slot;
        Character = character;
        Day = day;
        Early = early;
    }

    /// <summary>
    /// The type is always CHORES; sub picks the location within a single-member chore group.
    /// </summary>
    public ScheduleSlot(ChoreSlot chore, int sub, long start, long finish, Character character, long day, bool early = false)
    {
        Start = start;
        Finish = finish;
        Type = ScheduleSlotType.CHORES;
        Chore = chore;
        SubChore = sub;
        Character = character;
        Day = day;
        Early = early;
    }

    /// <summary>
    /// Retrieves the character's default house
    /// </summary>
    public House GetCharacterHouse()
    {
        return GetCharacterHouse(Character, Day, Early);
    }

    /// <summary>
    /// Retrieves the character's default house
    /// </summary>
    public static House GetCharacterHouse(Character c, long day, bool early = false)
    {
        if (!GameData.Instance.CharacterToHouses.ContainsKey(c))
        {
            return null;
        }

        House home = GameData.Instance.CharacterToHouses[c];

        // Check for temporary houses (i.e. characters moving to another house)
        if (GameData.Instance.TempHousing.ContainsKey(c))
        {
            var tempHomes = GameData.Instance.TempHousing[c];
            House today = null, last = null;
            // Entries are (house, day) pairs. For day 10, entries for day 8 are removed, day 9
            // becomes last, day 10 becomes today, and day 11 is kept. If several entries share a
            // day, the later one wins.
            for (int i = 0; i < tempHomes.Count; ++i)
            {
                if (tempHomes[i].Item2 < day - 1) // No longer needed, day is in the past
                {
                    tempHomes.RemoveAt(i);
                    // Steps back so the entry that shifted into this index is also checked.
                    --i;
                }
                else if (tempHomes[i].Item2 == day - 1)
                {
                    last = tempHomes[i].Item1;
                }
                else if (tempHomes[i].Item2 == day)
                {
                    today = tempHomes[i].Item1;
                }
            }

            if (tempHomes.Count == 0)
            {
                // Drops the character's key once no entries remain.
                GameData.Instance.TempHousing.Remove(c);
            }

            if (last != null && early)
            {
                return last;
            }
            else if (today != null)
            {
                return today;
            }
        }

        return home;
    }

    /// <summary>
    /// Resolves where this slot takes place and whether the place is a location group. The cache is
    /// returned first, whatever SuppressNone is. Empty results for unsupported location types are
    /// not cached, and a null cache (a sleep slot with no house) is recomputed on the next call.
    /// </summary>
    public Tuple<UnityDestination[], LocationGroup> Destinations(Character c, bool SuppressNone = false)
    {
        if (DestinationsCache != null)
            return DestinationsCache;

        switch (Type)
        {
            case ScheduleSlotType.CHORES:
                {
                    // A single named location gives one destination and no group.
                    if (Chore.LocationType == SlotType.LOCATION)
                    {
                        DestinationsCache = new Tuple<UnityDestination[], LocationGroup>(new UnityDestination[] { GameData.Instance._atlas.DestinationsBySceneAndName[Chore.Scene][Chore.Location] }, null);
                        return DestinationsCache;
                    }
                    else if (Chore.LocationType == SlotType.LOCATION_GROUP)
                    {
                        // A whole group gives every destination of the group, and the group itself
                        // is returned alongside.
                        var group =  FindLocationGroup(Chore.LocationGroup);
                        DestinationsCache = new Tuple<UnityDestination[], LocationGroup>(FindLocationGroupDestinations(group), group);
                        return DestinationsCache;
                    }
                    else if (Chore.LocationType == SlotType.LOCATION_GROUP_SINGLE)
                    {
                        // One member of a group: only the SubChore-th destination, with no group
                        // returned.
                        DestinationsCache = new Tuple<UnityDestination[], LocationGroup>(new UnityDestination[] { FindLocationGroupDestinations(Chore.LocationGroup)[SubChore] }, null);
                        return DestinationsCache;
                    }
                    else
                    {
                        if (SuppressNone)
                        {
                            return new Tuple<UnityDestination[], LocationGroup>(new UnityDestination[0], null);
                        }
                        throw new NotImplementedException();
                    }
                }

            case ScheduleSlotType.FOOD:
                {
                    // Food takes place at the house's food location, in the house's food scene.
                    var home = GetCharacterHouse();
                    DestinationsCache = new Tuple<UnityDestination[], LocationGroup>(new UnityDestination[] { GameData.Instance._atlas.DestinationsBySceneAndName[home.FoodScene][home.FoodLocation] }, null);
                    return DestinationsCache;
                }

            case ScheduleSlotType.SLEEP:
                {
                    var home = GetCharacterHouse();
                    if (home == null)
                    {
                        DestinationsCache = null;
                    }
                    else
                    {
                        DestinationsCache = new Tuple<UnityDestination[], LocationGroup>(new UnityDestination[] { GameData.Instance._atlas.DestinationsBySceneAndName[home.BedScene][home.BedLocation] }, null);
                    }
                    return DestinationsCache;
                }

            case ScheduleSlotType.BABY:
                {
                    var home = GetCharacterHouse();
                    // A baby in the player's house uses the crib if one exists, and
                    // the bed otherwise. Other houses use their baby location.
                    if (home == GameData.Instance.PlayerHouse)
                    {
                        if(GameData.Instance.FindCrib(false) == null)
                        {
                            DestinationsCache = new Tuple<UnityDestination[], LocationGroup>(new UnityDestination[] { GameData.Instance._atlas.DestinationsBySceneAndName[home.BedScene][home.BedLocation] }, null);
                        }
                        else
                        {
                            DestinationsCache = new Tuple<UnityDestination[], LocationGroup>(new UnityDestination[] { GameData.Instance.FindCrib(false).Destination }, null);
                        }
                    }
                    else
                    {
                        DestinationsCache = new Tuple<UnityDestination[], LocationGroup>(new UnityDestination[] { GameData.Instance._atlas.DestinationsBySceneAndName[home.BabyScene][home.BabyLocation] }, null);
                    }
                    return DestinationsCache;
                }

            case ScheduleSlotType.PROFESSION:
            case ScheduleSlotType.HOBBY:
            case ScheduleSlotType.SOCIAL:
            case ScheduleSlotType.VISIT_STORE:
            case ScheduleSlotType.FUNERAL:
            case ScheduleSlotType.WEDDING:
                {
                    if (Slot.LocationType == SlotType.LOCATION)
                    {
                        DestinationsCache = new Tuple<UnityDestination[], LocationGroup>(new UnityDestination[] { GameData.Instance._atlas.DestinationsBySceneAndName[Slot.Scene][Slot.Location] }, null);
                        return DestinationsCache;
                    }
                    else if (Slot.LocationType == SlotType.LOCATION_GROUP)
                    {
                        var group = FindLocationGroup(Slot.LocationGroup);
                        DestinationsCache = new Tuple<UnityDestination[], LocationGroup>(FindLocationGroupDestinations(group), group);
                        return DestinationsCache;
                    }
                    else if (Slot.LocationType == SlotType.LOCATION_GROUP_SINGLE)
                    {
                        // Profession-like slots also use SubChore as the index into a group.
                        DestinationsCache = new Tuple<UnityDestination[], LocationGroup>(new UnityDestination[] { FindLocationGroupDestinations(Slot.LocationGroup)[SubChore] }, null);
                        return DestinationsCache;
                    }
                    else
                    {
                        if (SuppressNone)
                        {
                            return new Tuple<UnityDestination[], LocationGroup>(new UnityDestination[0], null);
                        }

                        throw new NotImplementedException();
                    }
                }

            default:
                {
                    // This happens for Nothing and Sick... neither of which we want to require destinations for
                    if (SuppressNone)
                    {
                        return new Tuple<UnityDestination[], LocationGroup>(new UnityDestination[0], null);
                    }

                    throw new NotImplementedException();
                }
        }
    }

    /// <summary>
    /// Linear search by exact name in the configured location groups; throws when no group matches.
    /// </summary>
    public static LocationGroup FindLocationGroup(string groupName)
    {
        var groups = GameData.Instance.ConfigData.LocationGroups.Groups;
        for (int i = 0; i < groups.Length; ++i)
        {
            if (groups[i].Name == groupName)
            {
                return groups[i];
            }
        }
        throw new Exception("Could not find location group " + groupName);
    }

    /// <summary>
    /// Scenes and Locations are parallel arrays, and entry i is atlas[scene i][location i]. For
    /// example, scenes {Farm, Town} with locations {Well, Square} give two destinations. Locations
    /// must be at least as long as Scenes.
    /// </summary>
    public static UnityDestination[] FindLocationGroupDestinations(LocationGroup locationGroup)
    {
        var scenes = locationGroup.Scenes;
        var locations = locationGroup.Locations;
        var destinations = new UnityDestination[scenes.Length];
        for (int i = 0; i < scenes.Length; ++i)
        {
            destinations[i] = GameData.Instance._atlas.DestinationsBySceneAndName[scenes[i]][locations[i]];
        }
        return destinations;
    }

    /// <summary>
    /// Same search and mapping as the two methods above combined, taking the group's name and
    /// throwing the same error when it is missing.
    /// </summary>
    public static UnityDestination[] FindLocationGroupDestinations(string groupName)
    {
        var groups = GameData.Instance.ConfigData.LocationGroups.Groups;
        for (int i = 0; i < groups.Length; ++i)
        {
            if (groups[i].Name == groupName)
            {
                var scenes = groups[i].Scenes;
                var locations = groups[i].Locations;
                var destinations = new UnityDestination[scenes.Length];
                for (int j = 0; j < scenes.Length; ++j)
                {
                    destinations[j] = GameData.Instance._atlas.DestinationsBySceneAndName[scenes[j]][locations[j]];
                }
                return destinations;
            }
        }
        throw new Exception("Could not find location group " + groupName);
    }

    // Cache which destination is being used, to ensure their daily consistency
    Tuple<UnityDestination[], LocationGroup> DestinationsCache = null;
}
