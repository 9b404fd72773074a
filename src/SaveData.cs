/*
 * A plain container for the whole persisted game state, with no behaviour of its own. It holds
 * simulation and scheduler saves, the player's location and inventory, relationship, quest, mail,
 * disease and event data, game-mode switches and open-dialog flags. Most per-subject data lives in
 * dictionaries keyed by int or long, and several fields pack values into tuples or jagged arrays.
 * A few fields have initializers, so a freshly constructed instance is not all defaults.
 */
using System;
using System.Collections.Generic;
using SocialSimulator.Data;
using static SocialSimulator.Simulation;
using ScriptableObjects;
using static SimpleSchedule;

public class SaveData
{
    /// <summary>
    /// Save version number; SaveDataVersion carries a field of the same name and type.
    /// </summary>
    public long Version;
    
    public SceneAndPosition PlayerLocation;
    public SaveFile SimulationSave;

    public int CurrentPlayer;

    public long NextId;

    /// <summary>
    /// Jagged array: the outer index picks a row, the inner index a slot, and each slot pairs an
    /// ItemSave with an int.
    /// </summary>
    public Tuple<ItemSave, int>[][] ItemSlots;
    public bool[] LockedInventoryRows;

    public Dictionary<int, string[]> Traits;
    
    public Dictionary<int, bool[]> KnownTraits;
    public Dictionary<int, HashSet<string>> KnownHobbies;

    public Dictionary<int, long[]> Favorites;

    public Dictionary<int, List<Tuple<int, string>>> Family;

    public Dictionary<int, List<string>> Tags;

    public Dictionary<int, SimpleSchedule> Schedules;
    
    public Dictionary<int, int> ProfessionsDictionary;
    public Dictionary<int, int> NextDayProfessionsDictionary;
    public Dictionary<int, int[]> NextDayProfessionChoicesDictionary;
    public Dictionary<int, ProfessionDataSave> ProfessionData;

    public Dictionary<int, Tuple<int, int>> ExpeditionData;

    public Dictionary<int, int> HousesDictionary;
    public Dictionary<int, List<Tuple<int, long>>> TempHousing;
    public House[] Houses;
    /// <summary>
    /// These houses start at -1 rather than 0 in a new instance.
    /// </summary>
    public int PlayerHouse = -1;
    public int BoatHouse = -1;

    public Dictionary<int, List<KeyValuePair<ItemSave, int>>> DailyInventories;

    public Dictionary<long, int[]> MarketPrices;

    public Dictionary<int, int> RelationsScore;
    /// <summary>
    /// Nested dictionaries: for each outer int key, a map from an int key to an int score.
    /// </summary>
    public Dictionary<int, Dictionary<int, int>> AllRelationsScore;

    public List<QuestSave> Quests;
    public List<BoardQuestSave> BoardQuests;
    public List<BoardQuestSave> PeopleQuests;
    public Dictionary<int, Tuple<ItemSave, int>> Gifts;

    public bool BoardNew;
    
    public List<MailSave> Mail;

    public List<int> Tracking;

    public List<long> Collected;

    /// <summary>
    /// Starts as an empty list, so code reading a new instance finds no drops rather than null.
    /// </summary>
    public List<ItemDropInfoSave> ItemDrops = new List<ItemDropInfoSave>();

    public Dictionary<long, bool[]> DyesUnlocked;

    public List<int> SkillPerks;

    public List<string> RedeemedCodes;

    public List<Tuple<int, int>> Matchmade;

    public Dictionary<int, bool> FirstTalk;
    public Dictionary<int, int> Talked;
    public Dictionary<int, int> Insulted;
    public Dictionary<int, long> LastGifted;
    public List<int> GivenGoodGift;
    public List<int> GivenBadGift;
    public Dictionary<int, int> Proposed;
    public Dictionary<int, int> AttemptedAdoption;

    public Dictionary<long, int> Funerals;
    public Dictionary<long, Tuple<int, int>> Dates;
    public Dictionary<long, Tuple<int, int>> Weddings;

    public Dictionary<int, long> Leaving;

    public List<DiseaseStateSave> Diseases;
    public Dictionary<int, Dictionary<int, int>> ContactTracing;
    public Dictionary<int, Slot> CurrentSlot;
    public Dictionary<int, Slot> NextSlot;
    /// <summary>
    /// Each entry packs five values into one tuple: a long, two strings, an int and a float.
    /// </summary>
    public Dictionary<int, Tuple<long, string, string, int, float>> NextMove;
    public List<Tuple<string, string>> ReservedLocations;
    public List<string> PlayedCutscenes;

    public bool NeedNewSingles;
    public bool StumpHouseOpen;

    public List<string> ScenesAlwaysAllowed;

    public SchedulerSave SchedulerSave;
    
    public float SnowAmount;

    public List<Tuple<string, List<Tuple<int, int, int>>>> DialogsChosen;
    public List<bool> ShownDialogs;

    public HalloweenData HalloweenData;
    public FishingDataSave FishingData;
    /// <summary>
    /// BackerContent and PetMenu default to true in a new instance.
    /// </summary>
    public bool BackerContent = true;
    public bool PetMenu = true;
    public BloodMoonData BloodMoonData;
    public WitchCovenData WitchCovenData;

    public FollowGhostQuestSave FollowGhostQuest;
    
    public BlessingDataSave[] Blessings;
    public WinterGalaDataSave WinterGalaData;

    public CraftingContestDataSave CraftingContestData;
    public LanternFestivalDataSave LanternFestivalData;
    public FallFestivalDataSave FallFestivalData;
    public BakeOffDataSave BakeOffData;
    public PillarsDataSave PillarsData;
    public LemonData LemonData;
    public RickettsData RickettsData;
    public NapoleonData NapoleonData;

    public ItemSave Repairing;

    public bool NeedScheduleCalculate;

    public bool AdoptNextBoat;

    /// <summary>
    /// Jagged array of lists; each entry holds two ints and a bool array.
    /// </summary>
    public List<Tuple<int, int, bool[]>>[][] BirdSchedule;
    public List<Tuple<long, long>> WildAnimalSchedule;
    public List<int> WildAnimals;
    
    public bool BabyNameOpen;

    public string HouseScene;
    public Dictionary<string, string> HouseValues;

    public Tuple<long, BuildingInfoSave>[] BuildingInfos;

    public Dictionary<long, List<UnityDestinationSave>> EntityDestinations;
    public Dictionary<long, EntitySceneInfoSave> EntityScenes;

    public Dictionary<int, CattleState> CattleState;
    
    public List<int> DeathCakeGifted;

    public Dictionary<int, long> ItemGifted;

    public Dictionary<string, int> PreviousLevels;

    public int FishingMode;
    public AgingMode AgingMode;
    public bool TaxesOff;
    public bool PlayerAgingOff;
    public bool HungerOff;
    public bool EnergyOff;
    public DiseasesMode DiseasesMode;
    public bool ToolDurabilityOff;
    public bool ItemDecayOff;
    /// <summary>
    /// Defaults to true, unlike the other mode switches around it, which default to false or to
    /// their enum's default.
    /// </summary>
    public bool SmallpoxVisible = true;

    public int LastMarriage;
    public VisiblePregnancy VisiblePregnancy;
    /// <summary>
    /// LastBaby and InfectSomeoneWith start at -1 rather than 0.
    /// </summary>
    public int LastBaby = -1;
    public long InfectSomeoneWith = -1;

    public bool BabyDialogOpen;
    public bool MoveInOpen;
    public bool DeathOpen;
    public bool SkillUpOpen;
    
    public AchievementData AchievementData;
    public string InfectName;
}
