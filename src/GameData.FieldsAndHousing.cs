/*
 * Holds part of the GameData component's state and the routine that rehouses villagers.
 * MoveUpToOneCharacter sorts each eligible house's occupants into family groups and scores other
 * arrangements with CalculateHouseValues. It then commits the single best-scoring arrangement into
 * CharacterToHouses, Houses and TempHousing. Afterwards it prunes empty tavern rooms from Houses
 * and drops Tracking entries for characters who no longer live in PlayerHouse. The one-line
 * helpers turn int-keyed entries back into Character objects by indexing
 * CurrentSimulation.AllCharacters, and the remaining fields hold state keyed by characters,
 * entities, destinations or scenes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SocialSimulator.Data;
using System.Text;
using SocialSimulator;
using System.Linq;
using Debug = UnityEngine.Debug;
using ScriptableObjects;

public partial class GameData : MonoBehaviour
{
    public float SpeedMultiplier = 1f;
    public string HouseScene = "Section_02_Interior_Farmhouse";
    public Dictionary<string, string> HouseValues = new Dictionary<string, string>();
    public int MaxPets = 5;
    public int maxRelationshipScore = 100;
    private int _lastBaby = -1;

    /// <summary>
    /// Marked NonSerialized, so serializers that honor the attribute skip this crafting state.
    /// </summary>
    [NonSerialized]
    public CurrentCraftingData CurrentCraftingData = new CurrentCraftingData();

    public StormData StormData = new StormData();

    public Dictionary<SocialSimulator.Data.Entity, List<UnityDestination>> EntityDestinations = new Dictionary<SocialSimulator.Data.Entity, List<UnityDestination>>();
    public Dictionary<SocialSimulator.Data.Entity, EntitySceneInfo> EntityScenes = new Dictionary<SocialSimulator.Data.Entity, EntitySceneInfo>();
    public Dictionary<SocialSimulator.Data.Character, Tuple<long, UnityDestination, int, float>> NextMove = new Dictionary<SocialSimulator.Data.Character, Tuple<long, UnityDestination, int, float>>();

    public string CurrentGatesScene = string.Empty;
    public List<Tuple<GateInteractable, Vector3, Vector3>> CurrentGates = new List<Tuple<GateInteractable, Vector3, Vector3>>();

    public Dictionary<SocialSimulator.Data.Entity, BuildingInfo> BuildingInfos = new Dictionary<SocialSimulator.Data.Entity, BuildingInfo>();

    public List<Tuple<string, List<Tuple<int, int, int>>>> DialogsChosen = new List<Tuple<string, List<Tuple<int, int, int>>>>();

    private List<ItemDropInfo> _itemDrops = new List<ItemDropInfo>();

    private List<ItemDrop> _sceneItemDrops = new List<ItemDrop>();
    private List<FMODUnity.StudioEventEmitter> _pausedAudio = new List<FMODUnity.StudioEventEmitter>();

    private int _fishingDifficultyOverride = -1;

    public int GenerationsBack = 4;

    private List<SpriteRenderer> _hiddenSprites = new List<SpriteRenderer>();

    private Dictionary<Character, float> _lastFailedTask = new Dictionary<Character, float>();

    /// <summary>
    /// Starts as an empty array rather than null, so length checks and loops over it work before
    /// anything else assigns it.
    /// </summary>
    public List<System.Tuple<StaticItem, int>>[] _oldInventorySlots = new List<System.Tuple<StaticItem, int>>[0];
    public Dictionary<StaticItem, int> _oldPlayerInventory = new Dictionary<StaticItem, int>();
    public List<Item> _oldWorkedInventory = new List<Item>();
    private double CosmeticTimeMultiplier = 1f;
    private Dictionary<UnityDestination, string[]> _socialTagsCache = new Dictionary<UnityDestination, string[]>();
    /// <summary>
    /// The keys are an array and a list, which Dictionary compares by reference, so a cached answer
    /// is found only when the same array and list instances are passed again.
    /// </summary>
    private Dictionary<string[], Dictionary<List<string>, bool>> _tagsMatchCache = new Dictionary<string[], Dictionary<List<string>, bool>>();

    /// <summary>
    /// Will use some creative logic to determine who has empty beds and try to "best arrange" people
    /// </summary>
    /// <returns>True if there was a change in the people who live in the houses</returns>
    private bool MoveUpToOneCharacter(bool needBabies)
    {
        // Occupancy snapshot keyed by house. It includes only characters who don't live off, have
        // Type 0, don't have the Witch profession and lack the Rickett tag, so only these can be
        // moved.
        var charactersToHouses = new Dictionary<House, List<SocialSimulator.Data.Character>>();
        foreach (var kvp in CharacterToHouses)
        {
            if (!kvp.Key.LivesOff && kvp.Key.Type == 0 && (!Professions.ContainsKey(kvp.Key) || Professions[kvp.Key].name != "Witch")
               && (!Tags.ContainsKey(kvp.Key) || !Tags[kvp.Key].Contains("Rickett")))
            {
                if (!charactersToHouses.ContainsKey(kvp.Value))
                    charactersToHouses[kvp.Value] = new List<SocialSimulator.Data.Character>();
                charactersToHouses[kvp.Value].Add(kvp.Key);
            }
        }

        var changeDone = false;
        // Score of the current arrangement. Every candidate below is built from a fresh copy of
        // charactersToHouses rather than from an earlier candidate, and only a strictly higher
        // score replaces the best so far. For example, with a baseline of 10 and candidates
        // scoring 12, 11 and 15, the arrangement scoring 15 is kept.
        var houseValues = CalculateHouseValues(charactersToHouses, needBabies);
        // houseValue tracks the best score found so far, while houseValues keeps the baseline so
        // the end of the method can tell whether anything beat it.
        var houseValue = houseValues;
        Dictionary<House, List<SocialSimulator.Data.Character>> newHouseDict = null;
        foreach (var kvp in charactersToHouses)
        {
            // PlayerHouse is rearranged only when it holds more than 4 eligible occupants, for
            // example 5, and even then the group containing PlayerCharacter is never moved.
            if (kvp.Key != PlayerHouse || kvp.Value.Count > 4)
            {
                var actualGroups = new List<List<SocialSimulator.Data.Character>>();
                var leftOverCharacters = kvp.Value.ToList();
                // Splits the house's occupants into family groups so that relatives move together.
                // Each group is seeded with the first remaining occupant and grows as relatives
                // are found. Because the loop over group re-reads group.Count, relatives of newly
                // added members are pulled in too.
                while (leftOverCharacters.Count > 0)
                {
                    var group = new List<SocialSimulator.Data.Character>(new[] { leftOverCharacters[0] });
                    leftOverCharacters.RemoveAt(0);
                    for (int i = 0; i < group.Count; i++)
                    {
                        if (Family.ContainsKey(group[i]))
                        {
                            var family = Family[group[i]];
                            for (int j = 0; j < leftOverCharacters.Count; j++)
                            {
                                for (int k = 0; k < family.Count; k++)
                                {
                                    if (family[k].Item1 == leftOverCharacters[j])
                                    {
                                        // A spouse always joins. The j-- below compensates for
                                        // RemoveAt shifting later occupants down, and break stops
                                        // checking further relations for the occupant just
                                        // removed.
                                        if (family[k].Item2 == "Spouse")
                                        {
                                            group.Add(leftOverCharacters[j]);
                                            leftOverCharacters.RemoveAt(j);
                                            j--;
                                            break;
                                        }
                                        else if (family[k].Item2 == "Child")
                                        {
                                            // A listed child joins only while still a kid or baby;
                                            // for an adult child, the next family entry for the
                                            // same occupant is checked instead.
                                            if (!family[k].Item1.IsKid() && !family[k].Item1.IsBaby())
                                                continue;
                                            group.Add(leftOverCharacters[j]);
                                            leftOverCharacters.RemoveAt(j);
                                            j--;
                                            break;
                                        }
                                        else if (family[k].Item2 == "Parent")
                                        {
                                            // A parent joins only when the current group member is
                                            // a kid or baby, so adult children don't pull their
                                            // parents along.
                                            if (group[i].IsKid() || group[i].IsBaby())
                                            {
                                                group.Add(leftOverCharacters[j]);
                                                leftOverCharacters.RemoveAt(j);
                                                j--;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    actualGroups.Add(group);
                }

                foreach (var personList in actualGroups)
                {
                    if (!personList.Contains(PlayerCharacter))
                    {
                        // Tries every house except PlayerHouse, BoatHouse, the houses named
                        // WitchHouse and StumpHouse, and the group's current house.
                        foreach (var house in Houses)
                        {
                            if (house != PlayerHouse && house != BoatHouse && house.name != "WitchHouse" && house.name != "StumpHouse" &&  house != kvp.Key)
                            {
                                if (charactersToHouses.ContainsKey(house))
                                {
                                    // First candidate: the group joins the target house's existing
                                    // occupants.
                                    var httc = charactersToHouses.ToDictionary(pair => pair.Key, pair => pair.Value.ToList());
                                    foreach (var person in personList)
                                    {
                                        httc[kvp.Key].Remove(person);
                                    }
                                    httc[house].AddRange(personList);
                                    var newValue = CalculateHouseValues(httc, needBabies);
                                    if (newValue > houseValue)
                                    {
                                        houseValue = newValue;
                                        newHouseDict = httc;
                                    }

                                    // Second candidate: the group and the target house's occupants
                                    // swap houses.
                                    var httcNew = charactersToHouses.ToDictionary(pair => pair.Key, pair => pair.Value.ToList());
                                    foreach (var person in personList)
                                    {
                                        httcNew[kvp.Key].Remove(person);
                                    }
                                    var temp = httcNew[house];
                                    httcNew[house] = personList;
                                    httcNew[kvp.Key].AddRange(temp);
                                    newValue = CalculateHouseValues(httcNew, needBabies);
                                    if (newValue > houseValue)
                                    {
                                        houseValue = newValue;
                                        newHouseDict = httcNew;
                                    }

                                    // Third candidate: the group takes over the target house, and
                                    // its former occupants go to a randomly picked tavern room.
                                    var httcNewTavernOld = charactersToHouses.ToDictionary(pair => pair.Key, pair => pair.Value.ToList());
                                    foreach (var person in personList)
                                    {
                                        httcNewTavernOld[kvp.Key].Remove(person);
                                    }
                                    temp = httcNewTavernOld[house];
                                    httcNewTavernOld[house] = personList;
                                    var tavernRoom = ConfigData.TavernRooms[r.Next(ConfigData.TavernRooms.Length)].ToHouse();
                                    httcNewTavernOld[tavernRoom] = temp;
                                    newValue = CalculateHouseValues(httcNewTavernOld, needBabies);
                                    if (newValue > houseValue)
                                    {
                                        houseValue = newValue;
                                        newHouseDict = httcNewTavernOld;
                                    }
                                }
                                else
                                {
                                    // The target house has no eligible occupants, so the only
                                    // candidate is to move the group into it.
                                    var httc = charactersToHouses.ToDictionary(pair => pair.Key, pair => pair.Value.ToList());
                                    foreach (var person in personList)
                                    {
                                        httc[kvp.Key].Remove(person);
                                    }
                                    httc[house] = personList;
                                    var newValue = CalculateHouseValues(httc, needBabies);
                                    if (newValue > houseValue)
                                    {
                                        houseValue = newValue;
                                        newHouseDict = httc;
                                    }
                                }
                            }
                        }

                        // After all houses have been tried, one more candidate moves the group
                        // alone into a randomly picked tavern room.
                        var httcNewTavern = charactersToHouses.ToDictionary(pair => pair.Key, pair => pair.Value.ToList());
                        foreach (var person in personList)
                        {
                            httcNewTavern[kvp.Key].Remove(person);
                        }
                        var tavernRoomSame = ConfigData.TavernRooms[r.Next(ConfigData.TavernRooms.Length)].ToHouse();
                        httcNewTavern[tavernRoomSame] = personList;
                        var newValue1 = CalculateHouseValues(httcNewTavern, needBabies);
                        if (newValue1 > houseValue)
                        {
                            houseValue = newValue1;
                            newHouseDict = httcNewTavern;
                        }
                    }
                }
            }
        }
        // houseValue rises only when a candidate is also stored in newHouseDict, so newHouseDict
        // is always set whenever this branch runs.
        if (houseValues < houseValue)
        {
            changeDone = true;
            var insult = new StringBuilder();
            // Maps each character who left an original house to that house. Each candidate
            // dictionary was copied from charactersToHouses, so every original house is a key in
            // newHouseDict.
            var pastHouses = new Dictionary<Character, House>();
            foreach (var kvp in charactersToHouses)
            {
                if (newHouseDict.ContainsKey(kvp.Key))
                {
                    foreach (var person in kvp.Value)
                    {
                        if (!newHouseDict[kvp.Key].Contains(person))
                        {
                            pastHouses[person] = kvp.Key;
                        }
                    }
                }
            }
            // For each character who moved, finds the new house and logs the character's
            // profession and move. It then updates CharacterToHouses, adds the house to Houses if
            // it is new (such as a tavern room), and appends the old house with the current total
            // day to TempHousing.
            foreach (var kvp in pastHouses)
            {
                var found = false;
                foreach (var kvp2 in newHouseDict)
                {
                    if (kvp2.Value.Contains(kvp.Key))
                    {
                        var profession = Professions.ContainsKey(kvp.Key) ? Professions[kvp.Key].name : "None";
                        insult.AppendLine(kvp.Key.FullName + " is a " + profession);
                        insult.AppendLine(kvp.Key.FullName + " moved from " + kvp.Value.name + " to " + kvp2.Key.name);
                        found = true;
                        CharacterToHouses[kvp.Key] = kvp2.Key;
                        if (!Houses.Contains(kvp2.Key))
                            Houses.Add(kvp2.Key);
                        if (!TempHousing.ContainsKey(kvp.Key))
                            TempHousing[kvp.Key] = new List<Tuple<House, long>>();
                        TempHousing[kvp.Key].Add(new Tuple<House, long>(kvp.Value, CurrentSimulation.CurrentTime.GetTotalDay()));
                        break;
                    }
                }
                // Logged as an error rather than thrown, so the remaining moves are still applied.
                if (!found)
                    Debug.LogError("Could not find where " + kvp.Key.FullName + " moved");
            }
            Debug.Log(insult);
        }

        // Rebuilt from the updated CharacterToHouses, and now also leaving out PlayerHouse
        // residents, to see which houses are still occupied.
        charactersToHouses = new Dictionary<House, List<SocialSimulator.Data.Character>>();
        foreach (var kvp in CharacterToHouses)
        {
            if (!kvp.Key.LivesOff && kvp.Value != PlayerHouse && kvp.Key.Type == 0 && (!Professions.ContainsKey(kvp.Key) || Professions[kvp.Key].name != "Witch")
                && (!Tags.ContainsKey(kvp.Key) || !Tags[kvp.Key].Contains("Rickett")))
            {
                if (!charactersToHouses.ContainsKey(kvp.Value))
                    charactersToHouses[kvp.Value] = new List<SocialSimulator.Data.Character>();
                charactersToHouses[kvp.Value].Add(kvp.Key);
            }
        }

        // Removes houses from Houses when their name matches the first or second
        // ConfigData.TavernRooms entry and no eligible character lives there. The removals are
        // collected first because a collection can't be modified while it is being enumerated.
        var toRemove = new List<House>();
        foreach (var house in Houses)
        {
            if (!charactersToHouses.ContainsKey(house) || charactersToHouses[house].Count == 0)
            {
                if (house.name == ConfigData.TavernRooms[0].name || house.name == ConfigData.TavernRooms[1].name)
                    toRemove.Add(house);
            }
        }
        foreach (var rem in toRemove)
        {
            Houses.Remove(rem);
        }

        // Tracking keeps only characters currently assigned to PlayerHouse. Characters without a
        // house entry are also dropped, and removal happens after the loop for the same
        // enumeration reason.
        var toRemove2 = new List<Character>();
        foreach (var character in Tracking)
        {
            if (!CharacterToHouses.ContainsKey(character) || CharacterToHouses[character] != PlayerHouse)
                toRemove2.Add(character);
        }
        foreach (var rem in toRemove2)
        {
            Tracking.Remove(rem);
        }
        // True only when a better arrangement was committed; the cleanup above runs either way.
        return changeDone;
    }

    private UnityDestination GetBestLocationFor(Tuple<string, string> kvp) => GetBestLocation(kvp);
    /// <summary>
    /// Each of these helpers resolves the entry's int key through CurrentSimulation.AllCharacters,
    /// so the key must be valid there; the entry's value is ignored.
    /// </summary>
    private SocialSimulator.Data.Character CharacterFromStringArrayEntry(KeyValuePair<int, string[]> kvp) => CurrentSimulation.AllCharacters[kvp.Key];
    private SocialSimulator.Data.Character CharacterFromBoolArrayEntry(KeyValuePair<int, bool[]> kvp) => CurrentSimulation.AllCharacters[kvp.Key];
    private SocialSimulator.Data.Character CharacterFromStringSetEntry(KeyValuePair<int, HashSet<string>> kvp) => CurrentSimulation.AllCharacters[kvp.Key];
    private SocialSimulator.Data.Character CharacterFromLongArrayEntry(KeyValuePair<int, long[]> kvp) => CurrentSimulation.AllCharacters[kvp.Key];
    private SocialSimulator.Data.Character CharacterFromFamilyEntry(KeyValuePair<int, List<Tuple<int, string>>> kvp) => CurrentSimulation.AllCharacters[kvp.Key];
    /// <summary>
    /// Converts each (int, relation) pair in the entry's value into a (Character, relation) pair,
    /// resolving each int through CurrentSimulation.AllCharacters; here the entry's own key is
    /// ignored.
    /// </summary>
    private List<Tuple<SocialSimulator.Data.Character, string>> FamilyFromEntry(KeyValuePair<int, List<Tuple<int, string>>> kvp) => kvp.Value.Select(kvp2 => new Tuple<SocialSimulator.Data.Character, string>(CurrentSimulation.AllCharacters[kvp2.Item1], kvp2.Item2)).ToList();
    private SocialSimulator.Data.Character CharacterFromStringListEntry(KeyValuePair<int, List<string>> kvp) => CurrentSimulation.AllCharacters[kvp.Key];
    private SocialSimulator.Data.Character CharacterFromScheduleEntry(KeyValuePair<int, SimpleSchedule> kvp) => CurrentSimulation.AllCharacters[kvp.Key];
    private SocialSimulator.Data.Character CharacterFromIntEntry(KeyValuePair<int, int> kvp) => CurrentSimulation.AllCharacters[kvp.Key];
    private SocialSimulator.Data.Character CharacterFromIntValueEntry(KeyValuePair<int, int> kvp) => CurrentSimulation.AllCharacters[kvp.Key];
    private SocialSimulator.Data.Character CharacterFromIntArrayEntry(KeyValuePair<int, int[]> kvp) => CurrentSimulation.AllCharacters[kvp.Key];

    private HashSet<string> Attempted = new HashSet<string>();
}
