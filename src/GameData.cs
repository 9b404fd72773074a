/*
 * Central game-state component that other code reaches through the static Instance. It holds scene
 * and UI references, the player's inventory slots, per-character dictionaries (relations,
 * schedules, professions, housing, quests), and static lookup tables for default clothing, inks,
 * traits and item groups. Those tables are filled during type initialization by indexing
 * BaseItem.AllItemsById. The methods read the equipped inventory slot, resolve scene infos, report
 * character positions, and check whether an entity's rotated footprint fits on a Plot's floor grid
 * or wall row. Apprentice copies one character's profession into another's next-day profession and
 * profession choices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Humanizer;
using Newtonsoft.Json;
using SocialSimulator;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using FMODUnity;
using Object = UnityEngine.Object;
using ScriptableObjects;
using static SimpleSchedule;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Declared with its default value ahead of the _baseDataRead initializer, so static
    /// initialization order within this file means no later initializer here resets whatever
    /// LoadBaseData writes during type initialization.
    /// </summary>
    static bool _baseDataLoaded = false;
    /// <summary>
    /// Static handle to the GameData component; Apprentice reads Professions through it rather than
    /// through this.
    /// </summary>
    public static GameData Instance = null;

    public long StartDifference;

    public long DemoStartDifference;
    public long DemoEndTime;

    public float ExtraTime = 0;

    public Simulation CurrentSimulation;

    /// <summary>
    /// Index into InventorySlots, with -1 meaning nothing is equipped; GetEquippedItem and
    /// GetAllEquippedItem test for -1 before indexing.
    /// </summary>
    public int EquippedItem = -1;

    [HideInInspector]
    public int ItemRotation = 0;

    [HideInInspector]
    StaticItem _oldStatic;

    //Inventory
    //{
    [HideInInspector]
    public bool InventoryFocused = false;

    /// <summary>
    /// One list per slot, each entry pairing a StaticItem with an int; the equipped-item getters
    /// treat the item in the slot's first entry as the slot's item and return null when the list is
    /// empty or that item is null.
    /// </summary>
    public List<Tuple<StaticItem, int>>[] InventorySlots;

    public List<Tuple<StaticItem, int>>[] DisplayInventorySlots;

    public bool[] LockedInventoryRows;

    //End Inventory
    //}

    public int BaseInventorySpace = 8;

    /// <summary>
    /// NonSerialized stops Unity from saving or showing this value, so it starts at the
    /// initializer's 8 on every load instead of keeping an Inspector value.
    /// </summary>
    [NonSerialized]
    public int CurrentInventorySpace = 8;

    public static Dictionary<string, SceneAndPosition> SpawnZoneLocations;

    /// <summary>
    /// InventoryHidden compares item ids against Coin and Mana, so both must be assigned before it
    /// is called or reading their BaseItem throws.
    /// </summary>
    public static StaticItem Coin;
    public static StaticItem Mana;

    public Dictionary<Entity, InteractableData> EntityToInteractable;

    public GameObject GameOverOverlay;

    public GameObject DemoScreenOverlay;

    public TextMeshProUGUI GameOverText;

    public Shop ShopOverlay;

    public bool Unloading = false;
        
    public bool UnloadingScene = false;

    public bool MenuOpen;

    public CurrentShop CurrentShop;

    public CookingScreen2 CookingScreen;
    public CraftingScreen CraftingScreen;
    public CraftingScreen MagicScreen;
    public PillarScreen PillarScreen;

    public Image FadeOverlay;

    public float FadeTime;
    public float BeforeFadeOut;

    public float CutsceneFade;
    public float CharacterCutsceneFade;

    public MainMenu MainMenu;
    public TabbedMenu TabbedMenu;
    public ContentZoom Map;
    public TabbedMenu BuildingMenu;
    public ButcherScreen ButcherMenu;
    public RepairScreen RepairMenu;

    public AnimalChooserOverlay AnimalChooserOverlay;

    public float PlotOffset;

    public bool DebugMode;

    public bool Sleeping = false;

    public Character PlayerCharacter;

    public House PlayerHouse = null;

    public House BoatHouse = null;

    public GameObject NPCPrefab;

    public SpriteReferences SpriteReferences;
    public MeshReferences MeshReferences;
    public PrefabReferences PrefabReferences;
    public MaterialReferences MaterialReferences;

    public GameObject InteractablePrefab;

    public GameObject InteractablePrefabWithCrop;

    public Dictionary<string, SceneInfo> SceneInfos;

    public Dictionary<string, Facing> Facings;

    public ItemChooserPopup ItemChooser;

    public ScrollItemChooserPopup ScrollItemChooser;

    public DebugField DebugField;
    public ItemInfoHover ItemInfoHover;
    public AnimalInfoHover AnimalInfoHover;
    public RecipeInfoHover RecipeInfoHover;
    public SkillPerkHover SkillPerkHover;
    public BlueprintInfoHover BlueprintInfoHover;
    public CharacterInfoHover CharacterInfoHover;

    public float ItemInfoWaitTime = 0;

    public SpawnData SpawnData;

    public ItemDropOverlay ItemDropOverlay;

    public ChestScreen ChestScreen;
    public GrangeScreen GrangeScreen;

    public GameObject Overlay;

    public GameObject Hotbar;

    public ConfigData ConfigData;

    public QuestBoard QuestBoard;

    public QuestBoard CalenderOverlay;

    public FishingBoard FishingBoard;

    public AnimalBoard AnimalBoard;

    public AnimalOverlay AnimalOverlay;
    
    public BuildingChooser BuildingChooser;

    public FishingOverlay FishingOverlay;

    public QuestDescriptionOverlay QuestDescriptionOverlay;

    public MailboxOverlay MailboxOverlay;

    public ShopHoursOverlay ShopHoursOverlay;

    public SleepOverlay SleepOverlay;
    public DateOverlay DateOverlay;

    public int Seed;

    public RectTransform SpeechBubbles;

    public GameObject SpeechBubblePrefab;

    public Camera BackupCamera;

    public Camera UICamera;
    public Camera FishingCamera;

    public Canvas UICanvas;
    public GraphicRaycaster GraphicRaycaster;

    [HideInInspector]
    public AgingMode AgingMode;
    [HideInInspector]
    public bool TaxesOff;
    [HideInInspector]
    public bool PlayerAgingOff = false;
    [HideInInspector]
    public bool HungerOff;
    [HideInInspector]
    public bool EnergyOff;
    [HideInInspector]
    public DiseasesMode DiseasesMode;
    [HideInInspector]
    public int FishingMode;
    [HideInInspector]
    public bool ToolDurabilityOff;
    [HideInInspector]
    public bool ItemDecayOff;
    [HideInInspector]
    public VisiblePregnancy VisiblePregnancy;
    [HideInInspector]
    public bool BackerContent;
    [HideInInspector]
    public bool PetMenu;
    [HideInInspector]
    public bool SmallpoxVisible;

    public long ChestId = 0;

    public GameObject DropPrefab;

    public float SpeechStartMaxDistance;
    public float SpeechStartMaxDistanceMermaid;

    public bool GameOver = false;

    public bool ShowTutorialScreenOnNewGame;

    /// <summary>
    /// Used by GenerateRandomWeather to set the Weather for the first day.
    /// </summary>
    public WeatherType InitialWeather;

    public GameObject[] HUD;

    /// <summary>
    /// Starts at -1; any other default here changes the initial state read by code that uses this
    /// field.
    /// </summary>
    public float OverrideTime = -1;

    public bool PlayCutscenes = true;

    public CharacterCreationOverlay CharacterCreationOverlay;
    public CharacterCreationNameOverlay NameOverlay;

    public YesNoDialog YesNoDialog;
    public YesNoDialog AlertDialog;

    public DeedOverlay DeedOverlay;
    public WeddingDressOverlay WeddingDressOverlay;
    public MoveInOverlay MoveInDialog;
    public MoodletContainer MoodletContainer;
    public Letterbox Letterbox;

    public SkillUpDialog SkillUpDialog;
    bool _babyDialogOpen;
    bool _babyNameOpen;
    public BabyDialog BabyDialog;
    public BirthDialog BirthDialog;
    bool _moveInOpen;
    bool _deathOpen;
    public DeathDialog DeathDialog;

    public SpawnIds SpawnIds;

    public GameObject CharacterRender;
    public CharacterSpriteReferences CharacterRenderSpriteReferences;

    string _newScene;
    bool _skillUpOpen;

    public CollectionOverlay CollectionOverlay;

    public SkillPerkDialog SkillPerkDialog;
    public BlessingDialog BlessingDialog;
    public SpinWheelDialog SpinWheelDialog;
    public TailorScreen TailorScreen;

    public NewYouOverlay NewYouOverlay;

    public CharacterChooser CharacterChooser;

    public DressUpScreen DressUpScreen;

    public RadialMenu RadialMenu;

    public FamilyTreeOverlay FamilyTreeOverlay;

    // The static item tables below index BaseItem.AllItemsById, so the base data is read first.
    static readonly bool _baseDataRead = LoadBaseData();

    /// <summary>
    /// Each entry indexes BaseItem.AllItemsById, so an id missing from the base data throws
    /// KeyNotFoundException while the type initializes. The whole GameData type then fails with
    /// TypeInitializationException. Slots absent from this table have no default item here.
    /// </summary>
    public static Dictionary<CosmeticSlots, BaseItem> DefaultClothing = new Dictionary<CosmeticSlots, BaseItem>
    {
        {CosmeticSlots.SHOES, BaseItem.AllItemsById[34]},
        {CosmeticSlots.HAT, BaseItem.AllItemsById[28]},
        {CosmeticSlots.Legs, BaseItem.AllItemsById[32]},
        {CosmeticSlots.Top, BaseItem.AllItemsById[30]},
        {CosmeticSlots.Bottom, BaseItem.AllItemsById[31]},
        {CosmeticSlots.GLASSES, BaseItem.AllItemsById[29]},
        {CosmeticSlots.Gloves, BaseItem.AllItemsById[33]},
        {CosmeticSlots.Eyes, BaseItem.AllItemsById[19]},
        {CosmeticSlots.NOSE, BaseItem.AllItemsById[20]},
        {CosmeticSlots.Cheeks, BaseItem.AllItemsById[21]},
        {CosmeticSlots.Mouth, BaseItem.AllItemsById[22]},
        {CosmeticSlots.Ears, BaseItem.AllItemsById[23]},
        {CosmeticSlots.HAIR, BaseItem.AllItemsById[25]},

        {CosmeticSlots.Face, BaseItem.AllItemsById[85]},
        {CosmeticSlots.Strobe, BaseItem.AllItemsById[86]},
        {CosmeticSlots.Feature, BaseItem.AllItemsById[87]},
        {CosmeticSlots.Pattern, BaseItem.AllItemsById[88]},
        {CosmeticSlots.Chest, BaseItem.AllItemsById[89]},
        {CosmeticSlots.Belly, BaseItem.AllItemsById[90]},
        {CosmeticSlots.LegLeft, BaseItem.AllItemsById[91]},
        {CosmeticSlots.LegRight, BaseItem.AllItemsById[92]},
        {CosmeticSlots.FootLeft, BaseItem.AllItemsById[93]},
        {CosmeticSlots.FootRight, BaseItem.AllItemsById[94]},
        {CosmeticSlots.TailBase, BaseItem.AllItemsById[95]},
        {CosmeticSlots.TailTip, BaseItem.AllItemsById[96]},
        {CosmeticSlots.FeatureMask, BaseItem.AllItemsById[97]},
        {CosmeticSlots.Skirt, BaseItem.AllItemsById[98]},
        {CosmeticSlots.Teeth, BaseItem.AllItemsById[99]},
        {CosmeticSlots.Tongue, BaseItem.AllItemsById[100]},

    };

    /// <summary>
    /// Static, so textures stored here stay shared across all GameData instances and scene loads
    /// until removed.
    /// </summary>
    public static Dictionary<string, Texture2D> TextureReferences = new Dictionary<string, Texture2D>();
    
    bool _needScheduleCalculate = false;

    AchievementData _achievementData;

    public bool AdoptNextBoat = false;

    public int LastMarriage = 0;

    private string _currentScene;
    private string _newSceneLocation;

    private static BaseTask _placementTask = null;

    #region Loading
    string _playCutsceneOnLoad;

    public UnityAtlas _atlas;

    Dictionary<Character, string> _charactersPreviousScene = new Dictionary<Character, string>();
    Dictionary<Character, GameObject> _charactersPrefab;
    Dictionary<Character, NavMeshAgent> _navAgents;
    Dictionary<Character, WalkingScript> _walkingScripts;

    List<Tuple<int,int, int, FlyingBird>> _birds = new List<Tuple<int, int, int, FlyingBird>>();

    public Dictionary<Character, SpeechBubble2> _speechBubbles = new Dictionary<Character, SpeechBubble2>();

    public Dictionary<string, DestinationAnimations> DestinationAnimationPresets;

    #endregion

    #region Saved Data

    Dictionary<StaticItem, int> _reservedInventory = new Dictionary<StaticItem, int>();
    List<CurrentTask> _removedTasks = new List<CurrentTask>();

    /// <summary>
    /// Random number generator related to the game seed.
    /// 
    /// Do not use this to get unknown information about characters
    /// </summary>
    public System.Random r;
    //Character List
    //{
    static List<string> OccupationStrings = new List<string>()
    {
        "Fisherman",
        "Chef",
        "Angler",
        "Sailor",
        "Pirate",
        "Butcher",
        "Carpenter",
        "Florist",
        "Farmer",
        "Rancher"
    };

    static List<string> MainPersonalityTrait = new List<string>()
    {
        "Hopeless Romantic",
        "Friendly",
        "Country Lover",
        "Adventurous",
        "Hyperactive",
        "Hates Children",
        "Lazy",
        "Loves Children",
        "Wonders About Life",
        "Hard Working",
        "Neat",
        "Jealous",
        "Gets Bored Easily",
        "Penny Pincher",
        "Recluse",
        "City Lover",
        "Sore Loser",
        "Workaholic"
    };

    public Profession Student;
    public Profession Retired;

    /// <summary>
    /// Maps an occupation to the string keys listed for it. The keys are not limited to
    /// OccupationStrings; Knight, Hermit and Animal Keeper appear only here.
    /// </summary>
    static Dictionary<string, string[]> OccupationNeeds = new Dictionary<string, string[]>()
    {
        { "Chef", new string[] {"MealSkill" } },
        { "Carpenter", new string[] {"StumpHouseUnlocked" } },
        { "Pirate", new string[] {"PirateHouseUnlocked", "PirateMapsQuest" } },
        { "Knight", new string[] {"Reputation" } },
        { "Hermit", new string[] {"Mine" } },
        { "Florist", new string[] {"FlowerResearch" } },
        { "Animal Keeper", new string[] {"AnimalPen" } },
    };

    public Dictionary<Character, string[]> Traits;

    public Dictionary<Character, bool[]> KnownTraits = new Dictionary<Character, bool[]>();

    public Dictionary<Character, HashSet<string>> KnownHobbies;

    public Dictionary<Character, BaseItem[]> Favorites;

    public Dictionary<Character, List<Tuple<Character, string>>> Family;

    public Dictionary<Character, List<string>> Tags;

    public Dictionary<Character, SimpleSchedule> Schedules;

    public Dictionary<Character, Profession> Professions;

    public Dictionary<Character, Profession> NextDayProfessions;
    public Dictionary<Character, List<Profession>> NextDayProfessionChoices;

    public Dictionary<Profession, ProfessionData> ProfessionData;
    public Dictionary<Profession, Tuple<int, int>> ExpeditionData;

    //House List
    //{
    public List<House> Houses;
    public Dictionary<Character, House> CharacterToHouses;
    public Dictionary<Character, List<Tuple<House, long>>> TempHousing;
    //}
    //End House List

    public Dictionary<Character, int> RelationsScore;

    public Dictionary<Character, Dictionary<Character, int>> AllRelationsScore;

    public Dictionary<Character, Slot> CurrentSlot;
    public Dictionary<Character, Slot> NextSlot;

    public HashSet<UnityDestination> ReservedLocations;

    public Dictionary<Character, bool> FirstTalk;

    public Dictionary<Character, int> Talked;
    public Dictionary<Character, int> Insulted;
    public Dictionary<Character, long> LastGifted;

    public List<Character> GivenGoodGift;
    public List<Character> GivenBadGift;

    public Dictionary<Character, int> Proposed;
    public Dictionary<Character, int> AttemptedAdoption;
    
    public Dictionary<long, Character> Funerals;
    public Dictionary<long, Tuple<Character, int>> Dates;
    public Dictionary<long, Tuple<Character, Character>> Weddings;

    public Dictionary<Character, long> Leaving;

    public List<DiseaseState> Diseases;
    //A -> [B, day]; 
    public Dictionary<Character, Dictionary<Character, int>> ContactTracing;

    public Dictionary<Character, CattleState> CattleState;

    public List<Character> DeathCakeGifted = new List<Character>();
    public Dictionary<Character, BaseItem> ItemGifted = new Dictionary<Character, BaseItem>();

    //Quests
    //{
    public List<Quest> Quests;
    public List<BoardQuest> BoardQuests;
    public List<BoardQuest> PeopleQuests;
    public Dictionary<Character, Tuple<StaticItem, int>> Gifts;

    public bool BoardNew = false;

    //}
    //End Quests

    //Mail
    //{
    public List<Mail> Mail;
    //}
    //End Mail

    //Collection
    //{
    public HashSet<long> Collected;
    public Dictionary<long, bool[]> DyesUnlocked;
    //}
    //End Collection

    public List<int> SkillPerks = new List<int>();

    public List<string> RedeemedCodes = new List<string>();

    public List<Tuple<Character, Character>> Matchmade;

    /// <summary>
    /// NEGATIVE_TRAITS, POSITIVE_TRAITS and the keys of OPPOSITE_TRAITS are drawn from this list,
    /// so renaming an entry means renaming it in each of those tables too.
    /// </summary>
    static List<string> TRAITS = new List<string>() 
    { 
        "Skeptic", 
        "Ideologue", 
        "Big Imagination",
        "Very Curious",
        "Sick of Summer",
        "Appears Shy At First",
        "Caring",
        "Public Speaker",
        "Miser",
        "Story Teller", 
        "Top Quality",
        "Worldly",
        "Stylish", 
        "Hopeless", 
        "Passionate",
        "Narcissist",
        "Deep",
        "Love of Nature",
        "Bitter",
        "Charming",
        "Risk Taker",
        "Knows Everything",
        "Musical Talent",
        "Secrets",
        "Foodie",
        "Appreciates Art",
        "Loved Only Child",
        "Humble",
        "Truth Teller",
        "Values Appearances",
        "Authentic",
        "Handyman",
        "Darling",
        "Social",
        "Rags to Riches",
        "Animal Lover",
        "Polished Performer",
        "Soul Mate",
        "Prepared",
        "Team Player"
    };

    /// <summary>
    /// Every name here also appears in TRAITS; matching is by exact string.
    /// </summary>
    static List<string> NEGATIVE_TRAITS = new List<string>()
    {
        "Skeptic",
        "Appears Shy At First",
        "Miser",
        "Bitter",
        "Narcissist",
        "Risk Taker",
        "Values Appearances",
        "Rags to Riches",
    };

    /// <summary>
    /// Every name here also appears in TRAITS, and none overlaps NEGATIVE_TRAITS.
    /// </summary>
    static List<string> POSITIVE_TRAITS = new List<string>()
    {
        "Caring",
        "Truth Teller",
        "Deep",
        "Authentic",
        "Hopeless",
        "Soul Mate",
    };

    /// <summary>
    /// Mixes names from TRAITS (Worldly, Passionate, Bitter, Miser) with names from
    /// MainPersonalityTrait (Hopeless Romantic, Hates Children, Loves Children), so it is checked
    /// against both kinds of trait.
    /// </summary>
    static List<string> NON_CHILD_TRAITS = new List<string>()
    {
        "Worldly",
        "Passionate",
        "Bitter",
        "Miser",
        "Hopeless Romantic",
        "Hates Children",
        "Loves Children",
    };

    /// <summary>
    /// Looked up by key, one opposite per trait. The pairs are not all mirrored: Ideologue is not a
    /// key although Skeptic maps to it, several keys share a value (Big Imagination, Charming and
    /// Loved Only Child all map to Truth Teller), and the value Workaholic comes from
    /// MainPersonalityTrait rather than TRAITS.
    /// </summary>
    static Dictionary<string, string> OPPOSITE_TRAITS = new Dictionary<string, string>()
    {
        { "Skeptic", "Ideologue" },
        { "Big Imagination", "Truth Teller" },
        { "Very Curious", "Sick of Summer" },
        { "Appears Shy At First", "Public Speaker" },
        { "Caring", "Narcissist" },
        { "Miser", "Story Teller"},
        { "Top Quality" , "Rags to Riches" },
        { "Worldly" , "Humble" },
        { "Stylish" , "Authentic" },
        {"Hopeless" , "Deep" },
        {"Passionate" , "Bitter" },
        {"Narcissist" , "Caring" },
        { "Deep" , "Hopeless" },
        {"Love of Nature" , "Social" },
        {"Bitter" , "Passionate" },
        {"Charming" , "Truth Teller" },
        {"Risk Taker" ,"Team Player" },
        {"Knows Everything" , "Loved Only Child" },
        {"Musical Talent","Prepared"},
        {"Secrets","Polished Performer" },
        {"Foodie","Worldly"},
        {"Appreciates Art","Animal Lover"},
        {"Loved Only Child","Truth Teller"},
        {"Humble","Knows Everything"},
        {"Truth Teller","Appears Shy At First"},
        {"Values Appearances","Rags to Riches"},
        {"Authentic","Values Appearances"},
        {"Handyman","Passionate"},
        {"Darling","Social"},
        {"Social","Love of Nature"},
        {"Rags to Riches","Top Quality"},
        {"Animal Lover","Musical Talent"},
        {"Polished Performer","Handyman"},
        {"Soul Mate","Skeptic"},
        {"Prepared","Secrets"},
        {"Team Player","Workaholic"}
    };
    #endregion

    #region Items

    /// <summary>
    /// ItemToInk is the exact inverse of this table, so adding or changing an ink means editing
    /// both with the same item id.
    /// </summary>
    public static Dictionary<InkType, BaseItem> InkToItem = new Dictionary<InkType, BaseItem>()
    {
        {InkType.NONE, BaseItem.AllItemsById[2] },
        {InkType.Bunnies, BaseItem.AllItemsById[3] },
        {InkType.Clovers, BaseItem.AllItemsById[4] },
        {InkType.Eggs, BaseItem.AllItemsById[15] },
        {InkType.Hearts, BaseItem.AllItemsById[6] },
        {InkType.PurpleFlowers, BaseItem.AllItemsById[7] },
        {InkType.Carrots, BaseItem.AllItemsById[8] },
        {InkType.Pumpkins, BaseItem.AllItemsById[9] },
        {InkType.BloodyBunnies, BaseItem.AllItemsById[10] },
        {InkType.Bones, BaseItem.AllItemsById[11] },
        {InkType.Ghosts, BaseItem.AllItemsById[12] },
        {InkType.GreenClovers, BaseItem.AllItemsById[13] },
        {InkType.RED, BaseItem.AllItemsById[16000] },
        {InkType.BLUE, BaseItem.AllItemsById[16001] },
        {InkType.GREEN, BaseItem.AllItemsById[16002] },
        {InkType.PURPLE, BaseItem.AllItemsById[16003] },
        {InkType.PINK, BaseItem.AllItemsById[16004] },
        {InkType.BROWN, BaseItem.AllItemsById[16005] },
        {InkType.BLACK, BaseItem.AllItemsById[16006] },
        {InkType.YELLOW, BaseItem.AllItemsById[16007] },
        {InkType.WHITE, BaseItem.AllItemsById[16008] },
        {InkType.GREY, BaseItem.AllItemsById[16009] },
    };

    /// <summary>
    /// Keys are BaseItem objects from AllItemsById, so a lookup only matches the instance stored
    /// there, not another item object with the same id.
    /// </summary>
    public static Dictionary<BaseItem, InkType> ItemToInk = new Dictionary<BaseItem, InkType>()
    {
        {BaseItem.AllItemsById[2],InkType.NONE },
        {BaseItem.AllItemsById[3],InkType.Bunnies },
        {BaseItem.AllItemsById[4],InkType.Clovers },
        {BaseItem.AllItemsById[15],InkType.Eggs },
        {BaseItem.AllItemsById[6],InkType.Hearts },
        {BaseItem.AllItemsById[7],InkType.PurpleFlowers },
        {BaseItem.AllItemsById[8],InkType.Carrots },
        {BaseItem.AllItemsById[9],InkType.Pumpkins },
        {BaseItem.AllItemsById[10],InkType.BloodyBunnies },
        {BaseItem.AllItemsById[11],InkType.Bones },
        {BaseItem.AllItemsById[12],InkType.Ghosts },
        {BaseItem.AllItemsById[13], InkType.GreenClovers },
        {BaseItem.AllItemsById[16000], InkType.RED },
        {BaseItem.AllItemsById[16001], InkType.BLUE },
        {BaseItem.AllItemsById[16002], InkType.GREEN },
        {BaseItem.AllItemsById[16003], InkType.PURPLE },
        {BaseItem.AllItemsById[16004], InkType.PINK },
        {BaseItem.AllItemsById[16005], InkType.BROWN },
        {BaseItem.AllItemsById[16006], InkType.BLACK },
        {BaseItem.AllItemsById[16007], InkType.YELLOW },
        {BaseItem.AllItemsById[16008], InkType.WHITE },
        {BaseItem.AllItemsById[16009], InkType.GREY },
    };

    /// <summary>
    /// Inks that can be applied to items
    /// </summary>
    public static InkType[] CosmeticInks = new InkType[]
    {
        InkType.NONE,
        InkType.Bunnies,
        InkType.Clovers,
        InkType.Eggs,
        InkType.Hearts,
        InkType.PurpleFlowers,
        InkType.Carrots,
        InkType.Pumpkins,
        InkType.BloodyBunnies,
        InkType.Bones,
        InkType.Ghosts,
        InkType.GreenClovers,
    };

    /// <summary>
    /// The ink items' ids (2 to 13, but 15 for Eggs, as 5 is the None item) map in order to
    /// indexes 0 to 11. These indexes must agree with InkToIndex and the order of CosmeticInks.
    /// </summary>
    public static Dictionary<long, int> InkIdToIndex = new Dictionary<long, int>()
    {
        {2,0},
        {3,1},
        {4,2},
        {15,3},
        {6,4},
        {7,5},
        {8,6},
        {9,7},
        {10,8},
        {11,9},
        {12,10},
        {13, 11},
    };
    /// <summary>
    /// Only the twelve CosmeticInks have an index; looking up a colour ink such as RED..GREY with
    /// the indexer throws KeyNotFoundException.
    /// </summary>
    public static Dictionary<InkType, int> InkToIndex = new Dictionary<InkType, int>()
    {
        {InkType.NONE,0},
        {InkType.Bunnies,1},
        {InkType.Clovers,2},
        {InkType.Eggs,3},
        {InkType.Hearts,4},
        {InkType.PurpleFlowers,5},
        {InkType.Carrots,6},
        {InkType.Pumpkins,7},
        {InkType.BloodyBunnies,8},
        {InkType.Bones,9},
        {InkType.Ghosts,10},
        {InkType.GreenClovers, 11},
    };


    #endregion

    /// <summary>
    /// Item 60 is listed in both Basic and Banners, so one item can belong to more than one group,
    /// and a reverse lookup from item to group is not unique.
    /// </summary>
    public static Dictionary<ItemGroup, BaseItem[]> ItemGroups = new Dictionary<ItemGroup, BaseItem[]>()
    {
        { ItemGroup.Basic, new BaseItem[]
        {
                BaseItem.AllItemsById[43],
                BaseItem.AllItemsById[44],
                BaseItem.AllItemsById[45],
                BaseItem.AllItemsById[60],
        } },
        {
            ItemGroup.Banners, new BaseItem[]
            {
                BaseItem.AllItemsById[46],
                BaseItem.AllItemsById[47],
                BaseItem.AllItemsById[48],
                BaseItem.AllItemsById[49],
                BaseItem.AllItemsById[50],
                BaseItem.AllItemsById[51],
                BaseItem.AllItemsById[52],
                BaseItem.AllItemsById[53],
                BaseItem.AllItemsById[54],
                BaseItem.AllItemsById[55],
                BaseItem.AllItemsById[56],
                BaseItem.AllItemsById[57],
                BaseItem.AllItemsById[58],
                BaseItem.AllItemsById[59],
                BaseItem.AllItemsById[60],
                BaseItem.AllItemsById[61],
                BaseItem.AllItemsById[62],
                BaseItem.AllItemsById[63],
                BaseItem.AllItemsById[64],
                BaseItem.AllItemsById[65],
                BaseItem.AllItemsById[66],
                BaseItem.AllItemsById[67],
                BaseItem.AllItemsById[68],
                BaseItem.AllItemsById[69],
                BaseItem.AllItemsById[70],
                BaseItem.AllItemsById[71],
            } },
        { ItemGroup.RosePaths, new BaseItem[]
        {
                BaseItem.AllItemsById[16],
                BaseItem.AllItemsById[17],
                BaseItem.AllItemsById[18],
                BaseItem.AllItemsById[258],
                BaseItem.AllItemsById[259],
                BaseItem.AllItemsById[260]

        } },
        { ItemGroup.Spacers, new BaseItem[]
        {
                BaseItem.AllItemsById[231],
                BaseItem.AllItemsById[232],
                BaseItem.AllItemsById[233],
                BaseItem.AllItemsById[234],
        } },
    };

    #region HolidayData
    [HideInInspector]
    public HalloweenData HalloweenData;
    [HideInInspector]
    public FishingData FishingData;

    [HideInInspector]
    public BloodMoonData BloodMoonData;
    [HideInInspector]
    public WitchCovenData WitchCovenData;
    [HideInInspector]
    public List<BlessingData> Blessings;

    [HideInInspector]
    public WinterGalaData WinterGalaData;

    [HideInInspector]
    public CraftingContestData CraftingContestData;
    [HideInInspector]
    public LanternFestivalData LanternFestivalData;
    [HideInInspector]
    public FallFestivalData FallFestivalData;

    [HideInInspector]
    public BakeOffData BakeOffData;

    [HideInInspector]
    public PillarsData PillarsData;

    [HideInInspector]
    public LemonData LemonData;

    [HideInInspector]
    public RickettsData RickettsData;

    [HideInInspector]
    public NapoleonData NapoleonData;

    #endregion

    [HideInInspector]
    public StaticItem Repairing;

    [HideInInspector]
    public FollowGhostQuest FollowGhostQuest;

    [HideInInspector]
    public List<Character> Tracking;

    #region DEBUG VALUES

    public static bool DEVELOPER_MODE = false;

    public bool BuildingDebugMode;

    public bool ShorterScheduler;

    public bool ShowAllHeads;
    public bool IgnoreShopHours;

    public const double ProbabilityMultiplier = 10;
    #endregion

    public Character NewYouCharacter;

    public bool NeedNewSingles = false;

    public bool StumpHouseOpen = false;

    private GameObject _playerPrefab;

    public Dictionary<AnimalType, AnimalPrefab> AnimalTypeToInfo;

    public Scheduler Scheduler;

    public BirdController BirdController;

    public WildAnimalController WildAnimalController;

    [HideInInspector]
    public WaterSpot PlayerWaterSpot;
    public float SnowAmount = 0;

    private CutsceneMode cutsceneMode;

    private bool _fishing = false;
    private bool _fishingGameDisabled = false;
    private int _fishingRod;
    private int _nextFish;
    float _reactTime;
    bool _catching;
    long _caught;

    bool _killRandomNPC = false;
    bool _marryRandomNPCs = false;
    bool _randomVillagerLeaves = false;
    bool _randomBoatJob = false;

    public CurrentCutscene CurrentCutscene;
    public List<string> PlayedCutscenes;
    public List<string> ScenesAlwaysAllowed;
    public List<bool> ShownDialogs;

    long _lastRender = 0;

    public bool SupressDialogs = false;

    DiseaseInfoFragment _infectSomeoneWith;
    string _infectName;

    string _allDialogs = null;

    /// <summary>
    /// Hashed once when the type initializes so Animator calls can pass the int id instead of
    /// hashing the parameter name on each use.
    /// </summary>
    static readonly int CustomTimeID = Animator.StringToHash("CustomTime");
    bool _forceMoveIn = false;

    public PlacePreviewOnTerrain PlaceablePreview;
    public Dictionary<long, EntityToPrefabInfo> PrefabDictionary;

    bool _killAll = false;
    System.DateTime _last = System.DateTime.Now;
    Entity _bridgeEntity;

    AsyncOperationHandle<Sprite>? _spriteHandle;

    public static readonly bool SAVE_COMPRESSION = true;

    Action<Character> _openCharacterChooserCallback;

    [HideInInspector]
    public Dictionary<Character, FamilyInfo> FamilyInfos;

    bool _wasSpeechBubbleOpen;

    SpawnIds _spawnIds;

    ItemDragHandler _currentDragHandler;

    static string[] TagOrder = {
        "Villager",
        "Merchant",
        "Fisher",
        "Museum",
        "Wizard",
        "Captain",
        "Rancher",
        "Adventuring Fairy",
        "Knight",
        "Pirate",
        "Mermaid",
        "Vendor"
    };

    AllSceneEntities _entityInfos;

    public static Dictionary<Gender, string> GenderString = new Dictionary<Gender, string>()
    {
        { Gender.MALE, "Male" },
        { Gender.FEMALE, "Female" },
    };

    SocialSimulator.Data.WeatherType _prevWeather;

    Action _onLoad;

    public string LoadedLocation;

    public float TimeSinceLoaded = 0;

    public bool Fading = false;

    bool _hoverItemDrop = false;

    private Dictionary<string, int> _previousLevels = new Dictionary<string, int>();

    private long CosmeticTimeStop = -1;

    public StaticItem PreviewItem;

    public string BeforePreviewScene;
    public Vector3 BeforePreviewLocation;
    public bool Placed;

    public bool OpenAfterPlaced = false;
    public int OpenAfterPlacedTab = -1;
    public float OpenAfterPlacedScroll = 0f;

    public Character BeforeTalkedTo;

    public Action<Entity> AfterPlaced;

    float _cutsceneTimeScale;
    bool _cacheMade = false;

    public ItemBox DragBox;
    public List<Tuple<StaticItem,int>> CarriedItems = new List<Tuple<StaticItem, int>>();
    public bool CarriedInInventory;
    int OriginalItemSlot ;
    Entity OriginalItemSlotEntity;
    /// <summary>
    /// Backing store is cutsceneMode; GetEquippedItem switches to PreviewItem when this is
    /// PLACEMENT.
    /// </summary>
    public CutsceneMode CutsceneMode { get => cutsceneMode; set => cutsceneMode = value; }

    /// <summary>
    /// Returns the item shown as equipped: the preview item while placing something, otherwise the
    /// first item in the equipped slot, or null when nothing usable is equipped.
    /// </summary>
    public SocialSimulator.Data.StaticItem GetEquippedItem()
    {
        // During placement the equipped slot is ignored entirely, even if EquippedItem is -1.
        if (CutsceneMode != CutsceneMode.PLACEMENT)
        {
            // Order matters: the -1 test must come first so InventorySlots is never indexed with
            // -1, and the Count test must come before reading element 0 of an empty slot.
            if (EquippedItem == -1 || InventorySlots[EquippedItem].Count <= 0 || InventorySlots[EquippedItem][0].Item1 == null)
            {
                return null;
            }
            return InventorySlots[EquippedItem][0].Item1;
        }

        // May be null if placement mode is entered without a preview item.
        return PreviewItem;
    }

    /// <summary>
    /// Lists every item in the equipped slot, in slot order. Unlike GetEquippedItem it never
    /// consults CutsceneMode or PreviewItem.
    /// </summary>
    public List<StaticItem> GetAllEquippedItem()
    {
        // An empty slot, a missing selection or a null first entry gives null rather than an empty
        // list, so callers must null-check.
        if (EquippedItem == -1 || InventorySlots[EquippedItem].Count <= 0 || InventorySlots[EquippedItem][0].Item1 == null)
        {
            return null;
        }

        // Null items after the first entry are kept in the result; only the first entry is tested.
        return InventorySlots[EquippedItem].Select(kvp => kvp.Item1).ToList();
    }

    /// <summary>
    /// True for items whose base id matches the Coin or Mana item; comparison is by id, so any
    /// StaticItem of those base items counts.
    /// </summary>
    public static bool InventoryHidden(StaticItem item)
    {
        return item.BaseItem.Id == Coin.BaseItem.Id || item.BaseItem.Id == Mana.BaseItem.Id;
    }

    /// <summary>
    /// Same id test as the StaticItem overload, for callers that hold only a BaseItem.
    /// </summary>
    public static bool InventoryHidden(BaseItem item)
    {
        return item.Id == Coin.BaseItem.Id || item.Id == Mana.BaseItem.Id;
    }

    /// <summary>
    /// Resolves a scene key to its SceneInfo, returning null for null or empty input and for names
    /// not in SceneInfos.
    /// </summary>
    public SceneInfo GetSceneInfos(string scene)
    {
        if (string.IsNullOrEmpty(scene))
        {
            return null;
        }

        // A name with a colon is cut to the part before the first colon; for example
        // "Section_02:Door" looks up "Section_02". Text after the colon never affects the lookup.
        if (scene.Contains(":"))
        {
            scene = scene.Split(':')[0];
        }

        // ContainsKey before indexing avoids KeyNotFoundException; SceneInfos itself must be
        // non-null.
        if (SceneInfos.ContainsKey(scene))
        {
            return SceneInfos[scene];
        }

        return null;
    }

    #region Scheduler Helper Functions

    /// <summary>
    /// Read-only view of _needScheduleCalculate; outside code can check but not change it through
    /// this property.
    /// </summary>
    public bool NeedScheduleCalculate
    {
        get
        {
            return _needScheduleCalculate;
        }
    }

    /// <summary>
    /// Counts the entries in _charactersPrefab, which must be non-null or Count throws.
    /// </summary>
    public int GetNumberCharactersInScene()
    {
        return _charactersPrefab.Count();
    }

    /// <summary>
    /// Gives a character's ground-plane position, or null when the character has no prefab in
    /// _charactersPrefab.
    /// </summary>
    public Vector2? FindCharacter(Character c)
    {
        if (_charactersPrefab.ContainsKey(c))
        {
            Vector3 pos = _charactersPrefab[c].transform.position;
            // World x becomes Vector2.x and world z becomes Vector2.y; height is dropped. For
            // example, a prefab at (3, 1.5, -8) gives (3, -8).
            return new Vector2(pos.x, pos.z);
        }
        return null;
    }

    private List<BaseItem> _harvestable;

    #endregion

    /// <summary>
    /// Keeps at most one active drag: the previous handler is told its drag ended before the new
    /// one is stored. Passing null just ends the current drag.
    /// </summary>
    public void SetDragHandler(ItemDragHandler newDragHandler)
    {
        if(_currentDragHandler != null)
        {
            // OnEndDrag receives null event data here, so its implementation must tolerate a null
            // argument.
            _currentDragHandler.OnEndDrag(null);
        }

        _currentDragHandler = newDragHandler;
    }

    private static List<BaseItem> _moddedItems;

    /// <summary>
    /// No range check: the value is used directly to index InventorySlots by the getters, and -1
    /// means nothing equipped.
    /// </summary>
    internal void SetEquippedItem(int inventorySlot)
    {
        EquippedItem = inventorySlot;
    }

    /// <summary>
    /// Checks whether newBase fits where an existing entity sits, converting that entity's UId to
    /// grid coordinates on its spawner plot and delegating to the grid overload.
    /// </summary>
    internal bool CanPlaceable(BaseEntity newBase, Entity entity, int rotation = 0, int wall = -1)
    {
        // Entities without a spawner plot have no grid to test against, so placement is refused.
        var p = entity.SpawnerPlot;

        if (p == null)
        {
            return false;
        }

        // Only the x and z parts of the returned dimension are used as the grid cell.
        var xz = p.GetDimensionFromId(entity.UId);

        return CanPlaceable(newBase, p, xz.x, xz.z, rotation, wall);
    }

    /// <summary>
    /// Tests a rotated footprint at cell (xInt, zInt) of plot p. With wall set, it checks a run of
    /// wall slots on that side; otherwise it checks floor cells. Returns true only when every
    /// occupied cell passes.
    /// </summary>
    internal bool CanPlaceable(BaseEntity entity, Plot p, int xInt, int zInt, int rotation, int wall = -1)
    {

        // Keys are built from the rotation number: rotation 2 reads Rotation2, Rotation2X and
        // Rotation2Z from entity.Values.
        string rotationValueName = (rotation == 0 ? "Rotation0" : $"Rotation{rotation}");
        string rotationValueNameX = (rotation == 0 ? "Rotation0X" : $"Rotation{rotation}X");
        string rotationValueNameZ = (rotation == 0 ? "Rotation0Z" : $"Rotation{rotation}Z");

        // Missing keys give a one-cell footprint "P" of width 1 and height 1. Present size values
        // must parse as integers or int.Parse throws FormatException.
        var entityPlacementString = entity.Values.ContainsKey(rotationValueName) ? entity.Values[rotationValueName] : "P";
        var widthBase = entity.Values.ContainsKey(rotationValueNameX) ? int.Parse(entity.Values[rotationValueNameX]) : 1;
        var heightBase = entity.Values.ContainsKey(rotationValueNameZ) ? int.Parse(entity.Values[rotationValueNameZ]) : 1;

        // Wall-tagged entities may only go on walls; the floor path rejects them further down.
        bool wallEntity = entity.Tags.Contains("Wall");

        // The footprint string is read row by row with widthBase cells per row, and 'P' marks the
        // pivot placed at (xInt, zInt). For example, "XXPX" with width 2 puts P at index 2, giving
        // originalX 0 and originalZ 1. Placed at (4, 4), it covers z 3..4 and x 4..5.
        int originalX = entityPlacementString.IndexOf('P') % widthBase;
        int originalZ = entityPlacementString.IndexOf('P') / widthBase;

        // Wall placement uses only the footprint's width; heightBase and the floor grid are not
        // consulted.
        if (wall != -1)
        {
            // A non-wall entity needs the plot to have a wall array at all.
            if (!wallEntity && p.Walls == null)
            {
                return false;
            }

            // Wide entities occupy several consecutive wall indexes, each of which must pass every
            // check below.
            if (widthBase > 1)
            {
                int wallIndex = p.GetWallIndexFromDimension(wall, xInt, zInt);

                for (int changeX = 0; changeX < widthBase; changeX++)
                {
                    // The span ends originalX cells... counted from the right: with width 3 and
                    // originalX 1 it covers wallIndex-1..wallIndex+1; with originalX 0 it covers
                    // wallIndex-2..wallIndex.
                    int x = wallIndex + changeX - (widthBase - originalX - 1);

                    // Each index must lie inside Walls and must not be one of the base's removed
                    // wall coordinates.
                    if (0 > x || x >= p.Walls.Length || p.Base.RemovedCoordinatesWall.Contains(x))
                    {
                        return false;
                    }

                    if (p.Walls[x] != null)
                    {
                        return false;
                    }

                    // Stops a wide entity from wrapping around a corner onto a wall that faces
                    // another way.
                    if (p.GetWallFacingFromIndex(x) != wall)
                    {
                        return false;
                    }
                }

                return true;
            }
            else
            {
                // A single-width entity needs only an in-range, non-removed, empty slot; no facing
                // check is made.
                int x = p.GetWallIndexFromDimension(wall, xInt, zInt);

                return (0 <= x && x < p.Walls.Length && !p.Base.RemovedCoordinatesWall.Contains(x) && p.Walls[x] == null);
            }
        }

        // Reached only when wall is -1, so wall entities are refused for floor placement.
        if (wallEntity)
        {
            return false;
        }

        bool internalEntity = entity.Tags.Contains("FloorLayer");

        // External entities are refused in scenes tagged Inside, and Internal ones in scene
        // Section_02. SceneInfos must contain _currentScene or the lookup throws.
        if (entity.Tags.Contains("External"))
        {
            if (SceneInfos[_currentScene].Tags.Contains("Inside"))
            {
                return false;
            }
        }
        else if (entity.Tags.Contains("Internal"))
        {
            if (_currentScene == "Section_02")
            {
                return false;
            }
        }

        bool valid = true;

        // NoFloor entities, like FloorLayer ones, need the floor layer under each occupied cell to
        // be empty.
        bool NoFloor = entity.Tags.Contains("NoFloor");

        // The inner break leaves the x loop only; the valid check after it then leaves the z loop,
        // so the first failing cell ends the scan.
        for (int changeZ = 0; changeZ < heightBase; changeZ++)
        {
            for (int changeX = 0; changeX < widthBase; changeX++)
            {
                // Cells marked 'O' are skipped and need not be free or even on the plot.
                if (entityPlacementString[(changeZ * widthBase) + changeX] != 'O')
                {

                    int z = zInt + changeZ - originalZ;

                    // The pivot offset is subtracted so the 'P' cell lands on (xInt, zInt); any
                    // cell falling outside the grid fails.
                    if (z < 0 || z >= p.Entities.Length)
                    {
                        valid = false;
                        break;
                    }

                    int x = xInt + changeX - originalX;

                    // Entities is jagged, so x is checked against the length of row z rather than
                    // one shared width.
                    if (x < 0 || x >= p.Entities[z].Length)
                    {
                        valid = false;
                        break;
                    }

                    // A grid cell with no entity object counts as unusable, not as free.
                    if (p.Entities[z][x] == null)
                    {
                        valid = false;
                        break;
                    }

                    // A cell holding the plot's DefaultEntity counts as free. Any other entity
                    // blocks placement unless the new entity is FloorLayer and the existing one is
                    // not tagged NoFloor.
                    if (p.Entities[z][x].EntityState.Base.Id !=
                        p.Base.DefaultEntity)
                    {
                        if ((!internalEntity || p.Entities[z][x].EntityState.Base.Tags.Contains("NoFloor")))
                        {
                            valid = false;
                            break;
                        }

                    }

                    // For example, a FloorLayer rug over a cell whose Floor entry is already set
                    // is refused even if the entity grid cell is free.
                    if ((internalEntity || NoFloor) && p.Floor[z][x] != null)
                    {

                        valid = false;
                        break;
                    }

                }
            }

            // Propagates the inner break so no further rows are checked once one cell fails.
            if (!valid)
            {
                break;
            }
        }

        return valid;
    }

    /// <summary>
    /// Queues newApprentice to take character's current profession next day, both as the chosen
    /// next-day profession and as one more entry in its profession choices.
    /// </summary>
    internal void Apprentice(Character character, Character newApprentice) {
        // character must have an entry in Instance.Professions, or the lookup throws
        // KeyNotFoundException before anything changes.
        NextDayProfessions[newApprentice] = Instance.Professions[character];

        // The choice list is created on the first apprenticeship for this character and reused
        // afterwards.
        if (!NextDayProfessionChoices.ContainsKey(newApprentice))
        {
            NextDayProfessionChoices[newApprentice] = new List<Profession>();
        }

        // Add does not check for duplicates, so calling again with the same pair appends the same
        // profession a second time.
        NextDayProfessionChoices[newApprentice].Add(Instance.Professions[character]);
    }
}
