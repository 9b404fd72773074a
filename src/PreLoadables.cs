/*
 * Holds serializable configuration records and Unity ScriptableObject assets for ambient audio,
 * animals, birds, diseases, boats, festivals and other game data, which the ConfigData
 * MonoBehaviour gathers into one object. BirdController holds the only real logic. Its Initialize
 * sorts each bird's destinations into spot groups, and its ClearDay builds that day's random visit
 * schedule per group from BirdInfo and the current month and weather. Initialize must run before
 * ClearDay, since ClearDay indexes the arrays it builds. DiseaseState and DiseaseStateSave convert
 * between live references and a save form that stores a character index and a disease id; loading
 * relies on the static DiseaseById map already being filled.
 */
using FMODUnity;
using SocialSimulator.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using ScriptableObjects;

[Serializable]
public class AmbientTrackInfo {
    public string Track;
    public string[] SectionNameStart;
    public string[] SectionTags;
    public WeatherType[] WeatherTypes;
    public long DayTimeStart;
    public long DayTimeEnd;
    public int MinimumCharactersInScene;
    public bool CrossFade;
    public bool TitleMusic;
    public float FadeTime;
    public float FadeInTime;
    /// <summary>
    /// New entries start with all four season flags combined, so they cover every season until the
    /// set is narrowed in the inspector.
    /// </summary>
    public FLAGGED_SEASON Seasons = FLAGGED_SEASON.SPRING | FLAGGED_SEASON.SUMMER | FLAGGED_SEASON.FALL | FLAGGED_SEASON.WINTER;
    public int CharacterAnimation = -1;
    public bool PlayOncePerDay;
    public float Volume = 1;
    public string Holiday;
    public bool IgnoreSeasonalTime;
    public string[] CutsceneTags;
    public bool Fixed;

    public AmbientTrackInfo()
    {
        // The constructor sets -1 again in addition to the field initializer, so instances built
        // through this constructor also start at -1.
        CharacterAnimation = -1;
    }
}
/// <summary>
/// CreateAssetMenu adds an entry under ScriptableObjects in the editor's Create menu; the same
/// pattern repeats for each asset type below.
/// </summary>
[UnityEngine.CreateAssetMenu(fileName = "AmbientChannel", menuName = "ScriptableObjects/AmbientChannel", order = 1)]
public class AmbientChannel : UnityEngine.ScriptableObject
{
    public AmbientTrackInfo[] Infos;

    /// <summary>
    /// Unity calls Reset in the editor when the asset is created or reset, so a fresh channel
    /// starts with exactly one default track entry instead of a null array.
    /// </summary>
    private void Reset()
    {
        Infos = new AmbientTrackInfo[] { new AmbientTrackInfo() };
    }
}
[Serializable]
public class ItemIdAndAmount {
    public long ItemId;
    public int Amount;
}
[Serializable]
public class AnimalPrefab {
    public AnimalType Type;
    public string Name;
    public UnityEngine.GameObject Prefab;
    public UnityEngine.GameObject ImagePrefab;
    public UnityEngine.GameObject[] Variations;
    public UnityEngine.GameObject[] ImageVariations;
    public UnityEngine.Material[] MaterialVariations;
    public long[] ItemIds;
    public int AdultAge;
    public int OldAge;
    public int OldestAge;
    public float PregnacyChance;
    public long GestationPeriod;
    public UnityEngine.GameObject ChildPrefab;
    public UnityEngine.GameObject ImageChildPrefab;
    public UnityEngine.GameObject[] ChildVariations;
    public UnityEngine.GameObject[] ImageChildVariations;
    public UnityEngine.Material[] ChildMaterialVariations;
    public long[] ChildItemIds;
    public string Description;
    public int HouseType;
    public int ChildCost;
    public int AdultCost;
    public int OldCost;
    public int ButcherCost;
    public ItemIdAndAmount[] ButcherProducts;
    public bool ProductFemaleOnly;
    public UnityEngine.Vector2Int ProductionRange;
    public UnityEngine.Vector2Int OldProductionRange;
    public long ProductItemId;
    public long ProductExtractionId;
    public long ProductInEntity;
    public bool NoButcher;
    public bool BarnAchievement;
    public bool PetAchievement;
    public bool SetVariant;
}
[UnityEngine.CreateAssetMenu(fileName = "AnimalPrefabs", menuName = "ScriptableObjects/AnimalPrefabs", order = 1)]
public class AnimalPrefabs : UnityEngine.ScriptableObject
{
    public AnimalPrefab[] Items;
    public long PetCooldown;
    public long LoveMin;
    /// <summary>
    /// With the defaults, love runs from 0 to 100; petting adds 15, decay is 5, and the silver and
    /// gold thresholds sit at 33 and 66.
    /// </summary>
    public long LoveMax = 100;
    public long LovePerPet = 15;
    public long LoveDecay = 5;
    public long LoveSilver = 33;
    public long LoveGold = 66;
    public int LoveSilverLevel = 1;
    public int LoveGoldLevel = 3;
}
[UnityEngine.CreateAssetMenu(fileName = "AnimalSchedules", menuName = "ScriptableObjects/AnimalSchedules", order = 1)]
public class AnimalSchedules : UnityEngine.ScriptableObject
{
    public AnimalSchedule[] Items;
}
[Serializable]
public class BackerCharacter
{
    public string FirstName;
    public string LastName;
    public string CharacterCode;
    public Gender BackupGender;
    public string[] Traits;
    public string Hobby;
    public string Demeanor;
    public int Row;
}
[UnityEngine.CreateAssetMenu(fileName = "BackerCharacters", menuName = "ScriptableObjects/BackerCharacters", order = 1)]
public class BackerCharacters : UnityEngine.ScriptableObject
{
    /// <summary>
    /// Static and shared by all instances. It holds three exact, case-sensitive keys, so any other
    /// demeanor string is missing: the indexer throws KeyNotFoundException and TryGetValue returns
    /// false.
    /// </summary>
    public static Dictionary<string, string> DemeantorToTrait = new Dictionary<string, string>()
    {
        { "Super Friendly", "Friendly" },
        { "Normal", "Polite" },
        { "Frustrated", "Frustrated" },
    };

    public BackerCharacter[] All;
}
[Serializable]
public class BakeOffStorage
{
    public string[] Tags;
    public StartingInventory Included;
    public StartingInventory Excluded;
    public UnityEngine.Sprite Icon;
    public long EntityId;
    public FreeSoundEffect OpenSound;
    public FreeSoundEffect CloseSound;
}
[UnityEngine.CreateAssetMenu(fileName = "BakeOffInfo", menuName = "ScriptableObjects/BakeOffInfo", order = 1)]
public class BakeOffInfo : UnityEngine.ScriptableObject
{
    public int ToWin;
    public StartingInventory Rewards;
    public int PerDish;
    public int Penalty;
    public StartingInventory Excluded;
    public long SignUpStart;
    public long StartTime;
    public long EndTime;
    public int Viewers;
    public BakeOffStorage[] Storage;
}
[UnityEngine.CreateAssetMenu(fileName = "BaseRelationships", menuName = "ScriptableObjects/BaseRelationships", order = 1)]
public class BaseRelationships : UnityEngine.ScriptableObject
{
    public int[] All;
    public int[] Default;
}
[Serializable]
public class BirdSeasonInfo
{
    /// <summary>
    /// StartTime and EndTime become the single free window that each spot group starts ClearDay
    /// with.
    /// </summary>
    public int StartTime;
    public int EndTime;
    /// <summary>
    /// Indexed by a weather value's position in WeatherType's enum values; ClearDay uses 1 for any
    /// weather whose index is past the end of this array.
    /// </summary>
    public double[] WeatherMultiplier;
}
[Serializable]
public class BirdInfoFragment {
    public string Name;
    /// <summary>
    /// Initialize reads only the first element, so the array must have at least one entry.
    /// </summary>
    public string[] LocationGroups;
    /// <summary>
    /// ClearDay indexes this by the current month rather than by season; if the array has too few
    /// entries, the bird gets no visits that month.
    /// </summary>
    public BirdSeasonInfo[] Seasons;
    /// <summary>
    /// MinFlocks and MaxFlocks are both inclusive bounds of the daily flock roll.
    /// </summary>
    public int MinFlocks;
    public int MaxFlocks;
    public FlyingBird Prefab;
    public UnityEngine.Quaternion PrefabRotation;
}
[UnityEngine.CreateAssetMenu(fileName = "BirdInfo", menuName = "ScriptableObjects/BirdInfo", order = 1)]
public class BirdInfo : UnityEngine.ScriptableObject
{
    public BirdInfoFragment[] All;
    /// <summary>
    /// Stay lengths are rolled between MinStayTime and MaxStayTime; MaxStayTime below MinStayTime
    /// makes Random.Next throw in ClearDay.
    /// </summary>
    public int MinStayTime;
    public int MaxStayTime;
    /// <summary>
    /// Gap kept free before and after each visit in the same spot group when ClearDay splits the
    /// remaining time.
    /// </summary>
    public int MinBreakTime;
    /// <summary>
    /// Multiplies the rolled flock count into the number of visit attempts.
    /// </summary>
    public int SpotsPerDay;
    public int RepopulateTime;
    public float ScatterHuman;
    public float ScatterScatter;
}
/// <summary>
/// Builds and holds per-bird spot groups and the daily visit schedule. Reads its settings from
/// GameData.Instance.ConfigData.BirdInfo.
/// </summary>
public class BirdController
{
    /// <summary>
    /// Indexed [bird][group][spot], with bird in the same order as BirdInfo.All; filled by
    /// Initialize.
    /// </summary>
    public UnityDestination[][][] SubGroups;
    /// <summary>
    /// Indexed [bird][group]; each tuple is (arrival, departure, usedSpots), and usedSpots[i] marks
    /// SubGroups[bird][group][i]. A bird's slot stays null on days ClearDay skips it, so readers
    /// must check for null.
    /// </summary>
    public List<Tuple<int, int, bool[]>>[][] BirdSchedule;
    public long LastBird;

    /// <summary>
    /// Groups destinations whose names share a prefix in the same scene into one spot group, for
    /// every bird in BirdInfo.All.
    /// </summary>
    public void Initialize()
    {
        BirdInfo info = GameData.Instance.ConfigData.BirdInfo;
        SubGroups = new UnityDestination[info.All.Length][][];
        for (int bird = 0; bird < info.All.Length; bird++)
        {
            UnityDestination[] destinations = ScheduleSlot.FindLocationGroupDestinations(info.All[bird].LocationGroups[0]);
            Dictionary<string, List<UnityDestination>> groups = new Dictionary<string, List<UnityDestination>>();
            foreach (UnityDestination destination in destinations)
            {
                string name = destination.Name;
                // A name with no underscore gives -1 here, and Substring(-1) throws
                // ArgumentOutOfRangeException.
                int lastSeparator = name.LastIndexOf("_");
                // Drops the last underscore suffix, or the last two if the final one is the
                // case-sensitive "_Off". For example, "Tree_A_3" gives "Tree_A", and
                // "Tree_A_3_Off" also gives "Tree_A", so both spots land in the same group.
                string key = name.Substring(lastSeparator) == "_Off"
                    ? name.Substring(0, name.Substring(0, lastSeparator).LastIndexOf("_"))
                    : name.Substring(0, lastSeparator);
                // Prefixing the scene keeps same-named spot sets in different scenes as separate
                // groups.
                key = destination.Scene + ":" + key;
                if (!groups.ContainsKey(key))
                {
                    groups[key] = new List<UnityDestination>();
                }
                groups[key].Add(destination);
            }

            // A group's index is its position in the dictionary's enumeration. Each group holds at
            // least one destination, because a key is only created when a destination is added.
            SubGroups[bird] = new UnityDestination[groups.Count][];
            int groupIndex = 0;
            foreach (KeyValuePair<string, List<UnityDestination>> group in groups)
            {
                SubGroups[bird][groupIndex] = group.Value.ToArray();
                groupIndex++;
            }
        }
    }

    /// <summary>
    /// Rebuilds the whole schedule for the day and discards the previous one. Every visit uses the
    /// given Random, so the same seed with the same config, month and weather gives the same
    /// schedule.
    /// </summary>
    public void ClearDay(System.Random random)
    {
        BirdInfo info = GameData.Instance.ConfigData.BirdInfo;
        // Enum.GetValues returns values sorted by value, and that order defines which
        // WeatherMultiplier entry belongs to which weather.
        List<WeatherType> weatherTypes = Enum.GetValues(typeof(WeatherType)).Cast<WeatherType>().ToList();
        BirdSchedule = new List<Tuple<int, int, bool[]>>[info.All.Length][];
        for (int bird = 0; bird < info.All.Length; bird++)
        {
            BirdInfoFragment fragment = info.All[bird];
            if (fragment.Seasons.Length <= GameData.Instance.CurrentSimulation.CurrentTime.GetMonth())
                continue;

            // Next(max - min + 1) yields min through max inclusive. For example, Min 1 and Max 3
            // give Next(3) in 0..2, so 1..3 flocks.
            int flocks = fragment.MinFlocks + random.Next(fragment.MaxFlocks - fragment.MinFlocks + 1);
            BirdSeasonInfo season = fragment.Seasons[GameData.Instance.CurrentSimulation.CurrentTime.GetMonth()];
            int weatherIndex = weatherTypes.IndexOf(GameData.Instance.CurrentSimulation.Weather);
            double multiplier = season.WeatherMultiplier.Length <= weatherIndex ? 1d : season.WeatherMultiplier[weatherIndex];
            // The cast truncates toward zero: 3 flocks at 0.5 give 1, while 1 flock at 0.6 gives 0
            // and the bird is skipped for the day.
            flocks = (int)(flocks * multiplier);
            if (flocks <= 0)
                continue;

            // Every group starts with one free span covering the season's StartTime to EndTime;
            // spans are split as visits are placed.
            List<Tuple<int, int>>[] freeTimes = new List<Tuple<int, int>>[SubGroups[bird].Length];
            BirdSchedule[bird] = new List<Tuple<int, int, bool[]>>[SubGroups[bird].Length];
            for (int group = 0; group < freeTimes.Length; group++)
            {
                BirdSchedule[bird][group] = new List<Tuple<int, int, bool[]>>();
                freeTimes[group] = new List<Tuple<int, int>> { new Tuple<int, int>(season.StartTime, season.EndTime) };
            }

            // For example, 2 flocks with SpotsPerDay 3 allow up to 6 visits; the loop stops early
            // once no span has room.
            flocks *= info.SpotsPerDay;
            for (int visit = 0; visit < flocks; visit++)
            {
                // A group qualifies if any of its free spans is strictly longer than MinStayTime.
                // The break adds each group once, so groups are picked with equal odds regardless
                // of how many spans they have.
                List<int> candidates = new List<int>();
                for (int group = 0; group < freeTimes.Length; group++)
                {
                    foreach (Tuple<int, int> span in freeTimes[group])
                    {
                        if (span.Item2 - span.Item1 > info.MinStayTime)
                        {
                            candidates.Add(group);
                            break;
                        }
                    }
                }
                if (candidates.Count == 0)
                    break;

                int chosenGroup = candidates[random.Next(candidates.Count)];
                List<Tuple<int, int>> groupTimes = freeTimes[chosenGroup];
                // The list is reused to hold span indices within the chosen group; at least one
                // span qualifies, because that is why the group was a candidate.
                candidates.Clear();
                for (int slot = 0; slot < groupTimes.Count; slot++)
                {
                    if (groupTimes[slot].Item2 - groupTimes[slot].Item1 > info.MinStayTime)
                    {
                        candidates.Add(slot);
                    }
                }

                Tuple<int, int> chosenSpan = groupTimes[candidates[random.Next(candidates.Count)]];
                // Stay is MinStayTime + Next(maxStay - MinStayTime), so it lies in [MinStayTime,
                // maxStay - 1], or equals MinStayTime when the two match. For example, a span of
                // 100..400 with MaxStay 120 and MinStay 30 gives a stay of 30..119.
                int maxStay = Math.Min(info.MaxStayTime, chosenSpan.Item2 - chosenSpan.Item1);
                int stay = info.MinStayTime + random.Next(maxStay - info.MinStayTime);
                // The arrival lies in [start, end - stay - 1], so the visit always ends before the
                // span does; the span is longer than the stay because it exceeds MinStayTime.
                int arrival = random.Next(chosenSpan.Item2 - chosenSpan.Item1 - stay) + chosenSpan.Item1;

                bool[] usedSpots = new bool[SubGroups[bird][chosenGroup].Length];
                // Picks between 1 and all spots in the group, then draws that many distinct
                // indices without replacement from remainingSpots.
                int spotCount = random.Next(usedSpots.Length) + 1;
                List<int> remainingSpots = new List<int>();
                for (int spot = 0; spot < usedSpots.Length; spot++)
                {
                    remainingSpots.Add(spot);
                }
                for (int picked = 0; picked < spotCount; picked++)
                {
                    int spot = remainingSpots[random.Next(remainingSpots.Count)];
                    usedSpots[spot] = true;
                    remainingSpots.Remove(spot);
                }

                BirdSchedule[bird][chosenGroup].Add(new Tuple<int, int, bool[]>(arrival, arrival + stay, usedSpots));
                // Replaces the used span with up to two leftover pieces, appended at the end;
                // pieces too short for another stay plus a break are dropped.
                groupTimes.Remove(chosenSpan);
                // Example: span 100..400, arrival 200, stay 50, MinBreakTime 20, MinStayTime 30.
                // The left gap is 100 > 50, giving (100, 179); the right gap is 150 > 50, giving
                // (270, 400).
                if (arrival - chosenSpan.Item1 > info.MinBreakTime + info.MinStayTime)
                {
                    groupTimes.Add(new Tuple<int, int>(chosenSpan.Item1, arrival - info.MinBreakTime - 1));
                }
                if (chosenSpan.Item2 - arrival - stay > info.MinBreakTime + info.MinStayTime)
                {
                    groupTimes.Add(new Tuple<int, int>(arrival + stay + info.MinBreakTime, chosenSpan.Item2));
                }
            }
        }
    }
}
[Serializable]
public class Blessing {
    public string Name;
    public string Description;
    public int Id;
    public bool Curse;
    public UnityEngine.Sprite Image;
    public float Multiplier;
}
[UnityEngine.CreateAssetMenu(fileName = "Blessings", menuName = "ScriptableObjects/Blessings", order = 1)]
public class Blessings : UnityEngine.ScriptableObject
{
    public Blessing[] Infos;
}
[UnityEngine.CreateAssetMenu(fileName = "BloodMoonInfo", menuName = "ScriptableObjects/BloodMoonInfo", order = 1)]
public class BloodMoonInfo : UnityEngine.ScriptableObject
{
    public long StartTime;
    public long EndTime;
    public long TransitionTime;
    public StartingCharacter Captain;
    public int NumGhosts;
    public ProfessionInventory CaptainInventory;
    public ProfessionInventory VisitorInventory;
    public ProceduralQuestInfo LostItemQuest;
    public StartingInventory QuestRewards;
    public int RewardNum;
    public int MinBetween;
    public int MaxBetween;
    public float BackerGhostChance = 0.25f;
}
[UnityEngine.CreateAssetMenu(fileName = "BoatInfo", menuName = "ScriptableObjects/BoatInfo", order = 1)]
public class BoatInfo : UnityEngine.ScriptableObject
{
    public BoatType Type;
    public StartingInventory CaptainInventory;
    public StartingInventory ShipWorkerInventory;
    public StartingCharacter CaptainCharacter;
    public string[] FirstNamesMale;
    public string[] FirstNamesFemale;
    public string[] LastNames;
    public int WorkerNum;
    public int VisitorNum;
    public ProfessionInventory ShipInventory;
}
[Serializable]
public class BoatScheduleFragment {
    public BoatType Type;
    public int FirstDayOfYear;
    public int LastDayOfYear;
}
[UnityEngine.CreateAssetMenu(fileName = "BoatSchedule", menuName = "ScriptableObjects/BoatSchedule", order = 1)]
public class BoatSchedule : UnityEngine.ScriptableObject
{
    public BoatScheduleFragment[] All;
    public ProfessionInventory VisitorInventory;
    public int BoatVisitsNum;
}
[Serializable]
public class ButtonColorFragment
{
    public UnityEngine.UI.ColorBlock Original;
    public UnityEngine.UI.ColorBlock New;
    public UnityEngine.UI.Selectable[] Buttons;
}
[UnityEngine.CreateAssetMenu(fileName = "ButtonColors", menuName = "ScriptableObjects/ButtonColors", order = 1)]
public class ButtonColors : UnityEngine.ScriptableObject
{
    public ButtonColorFragment[] All;
}
[Serializable]
public class CharacterToMapScene
{
    public string Scene;
    public WorldToMap[] Points;
    public TriangleIndicies[] Triangles;
    public SceneAndLocation[] ExtraLocations;
}
[UnityEngine.CreateAssetMenu(fileName = "CharacterToMap", menuName = "ScriptableObjects/CharacterToMap", order = 1)]
public class CharacterToMap : UnityEngine.ScriptableObject
{
    public CharacterToMapScene[] Scenes;
}
/// <summary>
/// MonoBehaviour holding references to every configuration asset; other code reaches it through
/// GameData.Instance.ConfigData, as BirdController does for BirdInfo.
/// </summary>
public class ConfigData : UnityEngine.MonoBehaviour
{
    public StartingInventory StartingInventory;
    public StartingInventory DemoInventory;
    public GroundPatterns GroundPatterns;
    public StartingQuests StartingQuests;
    public StartingCharacters StartingCharacters;
    public StartingCharacters CutsceneCharacters;
    public LocationGroups LocationGroups;
    public StartingInventory StartingChest;
    public WeatherProbabilities WeatherProbabilities;
    public StartingRecipes StartingRecipes;
    public StartingBlueprints StartingBlueprints;
    public StartingInventory PirateItems;
    public ShopHours ShopHours;
    public AnimalPrefabs AnimalPrefabs;
    public AnimalSchedules AnimalSchedules;
    public SceneInfos SceneInfos;
    public EntitiesToPrefab EntitiesToPrefab;
    public RandomScenes RandomScenes;
    public LocationAnimationPresets LocationAnimationPresets;
    public ItemGroups ItemGroups;
    public SocialGroups SocialGroups;
    public QualityStarSprites QualityStarSprites;
    public SkillLevels SkillLevels;
    public FarmJunk FarmJunk;
    public HouseLayout HouseLayout;
    public HouseLayout FarmLayout;
    public int Buffer;
    public StartingInventory BridgeFix;
    public StartingQuests UniqueQuests;
    [UnityEngine.SerializeField]
    public UnityEngine.AddressableAssets.AssetReferenceT<BakedLocations> BakedLocationsReference;
    public ProceduralQuests ProceduralQuests;
    public UserFriendlyItemTags UserFriendlyItemTags;
    public CharacterToMap CharacterToMap;
    public HobbyInfos HobbyInfos;
    public StartingInventory[] Costumes;
    public Holidays Holidays;
    public StartingInventory HalloweenTreats;
    public SocialParameters SocialParameters;
    public HouseData PlayerHouse;
    public HouseData BoatHouse;
    public StartingInventory PlayerAdultClothing;
    public StartingInventory PlayerElderClothing;
    public Profession[] Professions;
    public BoatSchedule BoatSchedule;
    public BoatInfo[] BoatInfo;
    public HouseData[] TavernRooms;
    public DiseaseInfo DiseaseInfo;
    public BirdInfo BirdInfo;
    public FaceStates FaceStates;
    public FishingDayInfo FishingDayInfo;
    public BloodMoonInfo BloodMoonInfo;
    public Witches Witches;
    public Blessings Blessings;
    public WinterGalaInfo WinterGalaInfo;
    public CraftingContestInfo CraftingContestInfo;
    public LanternFestivalInfo LanternFestivalInfo;
    public FallFestivalInfo FallFestivalInfo;
    public BakeOffInfo BakeOffInfo;
    public WildAnimalInfo WildAnimalInfo;
    public StartingInventory DefaultCosmetics;
    public DatesInfo DatesInfo;
    public FollowGhostQuestInfo FollowGhostQuestInfo;
    public PillarInfos PillarInfos;
    public DressUpCodeVersion[] DressUpCodeVersions;
    public TeleportConditions TeleportConditions;
    public BaseRelationships BaseRelationships;
    public LureInfos LureInfos;
    public RedeemCodes RedeemCodes;
    public BackerCharacters BackerTourists;
    public BackerCharacters BackerGhosts;
    public LemonInfo LemonInfo;
    public RickettsInfo RickettsInfo;
    public StormInfo StormInfo;
    public NapoleonInfo NapoleonInfo;
}
[Serializable]
public class CraftedRelations {
    public string Tag;
    public string Dialog;
}
[UnityEngine.CreateAssetMenu(fileName = "CraftingContestInfo", menuName = "ScriptableObjects/CraftingContestInfo", order = 1)]
public class CraftingContestInfo : UnityEngine.ScriptableObject
{
    public CraftedRelations[] CraftedRelations;
    public string CheapDialog;
    public int CheapMax;
    public string MidCostDialog;
    public string ExpensiveDialog;
    public int ExpensiveMin;
    public string SmallDialog;
    public string MediumDialog;
    public string LargeDialog;
    public StartingInventory Winnings;
}
[UnityEngine.CreateAssetMenu(fileName = "CustomProjectSettings", menuName = "ScriptableObjects/CustomProjectSettings", order = 1)]
public class CustomProjectSettings : UnityEngine.ScriptableObject
{
    public string Path = "E:\\screenshots\\";
}
[Serializable]
public class DateInfo
{
    public string Name;
    public long Time;
    public string Scene;
    public string Location;
}
[UnityEngine.CreateAssetMenu(fileName = "DatesInfo", menuName = "ScriptableObjects/DatesInfo", order = 1)]
public class DatesInfo : UnityEngine.ScriptableObject
{
    public DateInfo[] All;
}
[Serializable]
public class Dialog {
    public string Text;
    /// <summary>
    /// Both arrays default to empty instead of null, so new dialogs can be iterated without null
    /// checks.
    /// </summary>
    public string[] Required = new string[] { };
    public DIALOG_TAGS[] Tags = new DIALOG_TAGS[] { };
}
/// <summary>
/// Live disease record tied to a Character object and a DiseaseInfoFragment; DiseaseStateSave is
/// its serializable counterpart.
/// </summary>
public class DiseaseState
{
    public Character Character;
    public DiseaseInfoFragment Disease;
    public int Duration;
    public bool Fatal;
    public bool Known;
    public long LastHealth;
    public bool Bedridden;
    public bool QuestCure;

    /// <summary>
    /// Static map from DiseaseInfoFragment.Id to fragment. It must be filled before any save is
    /// loaded, or the lookup in the save constructor throws KeyNotFoundException.
    /// </summary>
    public static System.Collections.Generic.Dictionary<long, DiseaseInfoFragment> DiseaseById = new System.Collections.Generic.Dictionary<long, DiseaseInfoFragment>();

    public DiseaseState() { }

    /// <summary>
    /// The characters list must be in the same order as when the save was written, because
    /// Character is stored only as an index. A saved index of -1 makes the list indexer throw.
    /// </summary>
    public DiseaseState(DiseaseStateSave save, System.Collections.Generic.List<Character>characters)
    {
        Character = characters[save.Character];
        Disease = DiseaseById[save.DiseaseId];
        Duration = save.Duration;
        Fatal = save.Fatal;
        Known = save.Known;
        LastHealth = save.LastHealth;
        Bedridden = save.Bedridden;
        QuestCure = save.QuestCure;
    }
}
/// <summary>
/// Flattened save form that replaces the character reference with its list index and the disease
/// with its Id.
/// </summary>
public class DiseaseStateSave
{
    public int Character;
    public long DiseaseId;
    public int Duration;
    public bool Fatal;
    public bool Known;
    public long LastHealth;
    public bool Bedridden;
    public bool QuestCure;

    public DiseaseStateSave() { }
    /// <summary>
    /// Linear search with == over characters. If the state's character is not in the list,
    /// Character stays -1; state.Disease must not be null.
    /// </summary>
    public DiseaseStateSave(DiseaseState state, System.Collections.Generic.List<Character>characters)
    {
        Character = -1;
        for(int i = 0; i<characters.Count; i++)
        {
            if(characters[i] == state.Character)
            {
                Character = i;
                break;
            }
        }

        DiseaseId = state.Disease.Id;
        Duration = state.Duration;
        Fatal = state.Fatal;
        Known = state.Known;
        LastHealth = state.LastHealth;
        Bedridden = state.Bedridden;
        QuestCure = state.QuestCure;
    }
}
[Serializable]
public class DiseaseInfoPhase
{
    public string Name;
    public int MinDuration;
    public long[] Conditions;
    public long[] RemoveConditions;
    public int WalkType = -1;
    public int WalkTypePriority = -1;
    public int IdleType = -1;
    public int IdleTypePriority = -1;
}
[Serializable]
public class DiseaseInfoFragment
{
    public string Name;
    public string DisplayName;
    public long Id;
    public int Weight;
    public int BoatWeight;
    public int RandomWeight;
    public int[] SeasonWeight;
    public float Infectious;
    public float NPCHealing;
    public float NPCBed;
    public float NPCElder;
    public int NPCDuration;
    public int NPCDeathDuration;
    public bool NPCDeath;
    public SkinEffect SkinEffect;
    public string Diagnosis;
    public DiseaseInfoPhase[] Phases;
    public long[] Conditions;
    public long[] RemoveConditions;
    public long CureCondition;
    public double CureConditionChance;
    public long CureConditionCooldown;
    public long FatalCondition;
    public double CureChance;
    public int FirstCureDay;
    public bool HideEffectOnSmallpoxNotVisible;
    public int WalkType = -1;
    public int WalkTypePriority = -1;
    public int IdleType = -1;
    public int IdleTypePriority = -1;
}
[UnityEngine.CreateAssetMenu(fileName = "DiseaseInfo", menuName = "ScriptableObjects/DiseaseInfo", order = 1)]
public class DiseaseInfo : UnityEngine.ScriptableObject
{
    public DiseaseInfoFragment[] Diseases;
    public float BoatChance;
    public float RandomChance;
    public int DiagnoseCost;
    public int InnoculateCost;
    public string InnoculateString;
    public int InnoculateId;
    public UnityEngine.Color PoisonColor;
}
[Serializable]
public class ItemIds
{
    public long[] All;
}
[UnityEngine.CreateAssetMenu(fileName = "DressUpCodeVersion", menuName = "ScriptableObjects/DressUpCodeVersion", order = 1)]
public class DressUpCodeVersion : UnityEngine.ScriptableObject
{
    public int Version;
    public ItemIds[] All;
}
[Serializable]
public class EntityToPrefabInfo
{
    /// <summary>
    /// Still serialized, but hidden from the inspector.
    /// </summary>
    [UnityEngine.HideInInspector]
    public string Name;
    public long Id;
    public UnityEngine.GameObject Prefab;
    public UnityEngine.GameObject PreviewPrefab;
    public float Radius;
    public bool SavePrefabOnDestroy;
}
[UnityEngine.CreateAssetMenu(fileName = "EntitiesToPrefab", menuName = "ScriptableObjects/EntitiesToPrefab", order = 1)]
public class EntitiesToPrefab : UnityEngine.ScriptableObject
{
    public EntityToPrefabInfo[] All;
}
[Serializable]
public class FaceState
{
    public string Name;
    public UnityEngine.Sprite EyeFemale;
    public UnityEngine.Sprite EyeMale;
    public UnityEngine.Sprite MouthFront;
    public UnityEngine.Sprite MouthBack;
    public UnityEngine.Sprite MouthFrontKid;
    public UnityEngine.Sprite MouthBackKid;
    public UnityEngine.Sprite MouthFrontOpen;
    public UnityEngine.Sprite MouthBackOpen;
    public bool SuppressBlink = false;
}
[UnityEngine.CreateAssetMenu(fileName = "FaceStates", menuName = "ScriptableObjects/FaceStates", order = 1)]
public class FaceStates : UnityEngine.ScriptableObject
{
    public FaceState[] All;
}
[Serializable]
public class GrangeScalar {
    public string Tag;
    public int Scalar;
}
[UnityEngine.CreateAssetMenu(fileName = "FallFestivalInfo", menuName = "ScriptableObjects/FallFestivalInfo", order = 1)]
public class FallFestivalInfo : UnityEngine.ScriptableObject
{
    public StartingCharacter PumpkinMerchant;
    public ProfessionInventory PumpkinMerchantInventory;
    public long GrangeSignupTimeStart;
    public long GrangeSignupTimeEnd;
    public long GrangeSetupTimeEnd;
    public long GrangeJudgeEnd;
    public StartingInventory GrangeJudgeRewards;
    public GrangeScalar[] GrangeScalar;
    public int GrangeCap;
    public int GrangeRepeatPenalty;
    public int GrangeWin;
    public long AnimalSignupTimeStart;
    public long AnimalSignupTimeEnd;
    public long AnimalJudgeEnd;
    public long AnimalShow;
    public long AnimalReturn;
    public StartingInventory AnimalJudgeRewards;
    public AnimalSchedule[] Animals;
    public float AnimalMinProbability;
    public float AnimalMaxProbability;
    public long AnimalMinLove;
    public long AnimalMaxLove;
    public UnityEngine.AnimationCurve AnimalProbabilityCurve;
}
[Serializable]
public class JunkEntityInfo {
    public long Id;
    public int Weight;
}
[UnityEngine.CreateAssetMenu(fileName = "FarmJunk", menuName = "ScriptableObjects/FarmJunk", order = 1)]
public class FarmJunk : UnityEngine.ScriptableObject
{
    public long Plot;
    public float Chance;
    public JunkEntityInfo[] JunkEntities;
    public int Seed;
}
[UnityEngine.CreateAssetMenu(fileName = "FishingDayInfo", menuName = "ScriptableObjects/FishingDayInfo", order = 1)]
public class FishingDayInfo : UnityEngine.ScriptableObject
{
    public StartingInventory Rewards;
    public int MaxParticipants;
    public string[] LocationGroupsReserve;
    public SceneAndLocation[] LocationReserve;
    public int PartyStartTime;
    public int PartyEndTime;
    public float Multiplier;
    public int MinimumCatch;
    public string[] FishTags;
    public int Visitors = 15;
}
[Serializable]
public class FishingInfoPiece
{
    public long Id;
    public int Weight;
    public long StartTime;
    public long EndTime;
    /// <summary>
    /// Defaults to all four season flags combined, like AmbientTrackInfo.Seasons.
    /// </summary>
    public FLAGGED_SEASON Season = FLAGGED_SEASON.SPRING | FLAGGED_SEASON.SUMMER | FLAGGED_SEASON.FALL | FLAGGED_SEASON.WINTER;
    public bool Rare;
    public bool BloodMoon;
    public bool GhostLemonTalked;
    public bool CollectOnce;
}
[Serializable]
public class FishingInfo
{
    public string Name;
    public int Weight;
    public FishingInfoPiece[] Pieces;
}
[UnityEngine.CreateAssetMenu(fileName = "FishingSpotInfo", menuName = "ScriptableObjects/FishingSpotInfo", order = 1)]
public class FishingSpotInfo : UnityEngine.ScriptableObject
{
    public FishingInfo[] Pieces;
}
[UnityEngine.CreateAssetMenu(fileName = "FollowGhostQuestInfo", menuName = "ScriptableObjects/FollowGhostQuestInfo", order = 1)]
public class FollowGhostQuestInfo : UnityEngine.ScriptableObject
{
    public int FirstDay;
    public string[] Path;
    public string StartLocation;
    public string StartScene;
    public string EndLocation;
    public string EndScene;
    public StartingCharacter Ghost;
    public long DisappearTime;
    public float Distance;
    public float DistanceWalk;
}
[Serializable]
public class Pattern {
    public int[] Types;
    public UnityEngine.Sprite Sprite;
}
[UnityEngine.CreateAssetMenu(fileName = "GroundPatterns", menuName = "ScriptableObjects/GroundPatterns", order = 1)]
public class GroundPatterns : UnityEngine.ScriptableObject
{
    public UnityEngine.Color WetTint;
    public Pattern[] Patterns;
}
