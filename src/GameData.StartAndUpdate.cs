using System;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.AddressableAssets;
using ScriptableObjects;
using static SimpleSchedule;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// The shared lookups are static, so they are filled once for the whole run, the first time a
    /// game scene starts.
    /// </summary>
    void Awake()
    {
        Instance = this;
        // The bag's slots stand empty until Start loads the save, so the hotbar's boxes, enabled
        // with the scene, draw nothing before then.
        InventorySlots = new List<Tuple<StaticItem, int>>[BaseInventorySpace];
        if (!_baseDataLoaded)
        {
            foreach (DiseaseInfoFragment disease in ConfigData.DiseaseInfo.Diseases)
            {
                DiseaseState.DiseaseById[disease.Id] = disease;
            }
            SpawnZoneLocations = SpawnIds.Infos.ToDictionary(info => info.Name, info => new SceneAndPosition { Scene = info.Scene, Position = new SerializableVector3(info.Position) });
            // Found by name, as the simulation finds its coin.
            Coin = new StaticItem(BaseItem.AllItemsById.Values.First(item => item.Name == "Coin"));
            Mana = new StaticItem(BaseItem.AllItemsById.Values.First(item => item.Name == "Mana"));
            _baseDataLoaded = true;
        }
    }

    /// <summary>
    /// Builds the game that FarmSceneManager asked for: a new game is read from the new-game save
    /// (the demo save for dress-up), a loaded game from its save. Both go through the same restore,
    /// which is the inverse of SaveGame. Game.LoadScene then calls SceneLoaded on this state.
    /// </summary>
    void Start()
    {
        SaveDescription description = FarmSceneManager.Singleton.SaveDescription;
        bool isNew = description == null || description.IsNew;
        SaveData save = isNew ? Load(description != null && description.IsDressUp ? FarmSceneManager.Singleton.DemoGameSave : FarmSceneManager.Singleton.NewGameSave) : description.SaveData;

        r = new System.Random(Seed);
        SceneInfos = ConfigData.SceneInfos.All.ToDictionary(info => info.Scene);
        Facings = Enum.GetValues(typeof(Facing)).Cast<Facing>().ToDictionary(facing => facing.ToString());
        DestinationAnimationPresets = ConfigData.LocationAnimationPresets.All.ToDictionary(preset => preset.Name, preset => preset.Info);
        PrefabDictionary = ConfigData.EntitiesToPrefab.All.ToDictionary(info => info.Id);
        AnimalTypeToInfo = ConfigData.AnimalPrefabs.Items.ToDictionary(info => info.Type);
        Student = ConfigData.Professions.FirstOrDefault(profession => profession.name == "Student");
        Retired = ConfigData.Professions.FirstOrDefault(profession => profession.name == "Retired");
        EntityToInteractable = new Dictionary<Entity, InteractableData>();
        _navAgents = new Dictionary<Character, UnityEngine.AI.NavMeshAgent>();
        _charactersPrefab = new Dictionary<Character, GameObject>();
        _walkingScripts = new Dictionary<Character, WalkingScript>();

        Dictionary<UnityDestination, long[]> spawnLocations = LoadAtlas(Addressables.LoadAssetAsync<BakedLocations>(ConfigData.BakedLocationsReference).WaitForCompletion());
        // Locations and interiors of built entities are made at run time, so the save holds them
        // whole. They go into the atlas before the simulation loads, since entities and the lists
        // below look their destinations up there.
        foreach (UnityDestinationSave destination in save.EntityDestinations.Values.SelectMany(list => list).Concat(save.EntityScenes.Values.SelectMany(info => info.Destinations)))
        {
            if (!_atlas.DestinationsBySceneAndName.ContainsKey(destination.Scene))
            {
                _atlas.DestinationsBySceneAndName[destination.Scene] = new Dictionary<string, UnityDestination>();
            }
            if (!_atlas.DestinationsBySceneAndName[destination.Scene].ContainsKey(destination.Name))
            {
                // With its distances to its scene's places, as UpdateEntities gave them.
                UnityDestination made = new UnityDestination(destination);
                _atlas.LocalDistances[made] = new Dictionary<UnityDestination, float>();
                foreach (UnityDestination other in _atlas.DestinationsBySceneAndName[destination.Scene].Values)
                {
                    _atlas.LocalDistances[made][other] = _atlas.LocalDistances[other][made] = Vector3.Distance(made.Position, other.Position);
                }
                _atlas.DestinationsBySceneAndName[destination.Scene][destination.Name] = made;
            }
        }

        // SpawnTypes is set before the load, because setting it resets the saved spawn counters.
        CurrentSimulation = new Simulation
        {
            Atlas = _atlas,
            SpawnTypes = SpawnData.SpawnTypes,
            SpawnLocations = spawnLocations,
            WeatherOverrides = ConfigData.WeatherProbabilities.Overrides
        };
        CurrentSimulation.LoadFromSaveFileData(save.SimulationSave);
        LoadSave(save);
        // The whole bag takes items; locked rows are only filled last (AddToPlayerInventory).
        CurrentInventorySpace = BaseInventorySpace;

        if (isNew)
        {
            // The player's farm plots are laid out once, when the game begins, unless the new-game
            // save holds them with what stands on them.
            if (CurrentSimulation.Plots.Count == 0)
            {
                CurrentSimulation.InitializePlots(PlayerCharacter);
            }
            // The recipes and blueprints the player knows from the start.
            CurrentSimulation.KnownRecipes.AddRange(ConfigData.StartingRecipes.Recipes);
            CurrentSimulation.KnownBlueprints.AddRange(ConfigData.StartingBlueprints.Blueprints);
            if (description == null || !description.IsDressUp)
            {
                TakeNewGameRules(FarmSceneManager.PlayerConfig);
            }
            ClearDay(true);
        }
        else
        {
            ShowTutorialScreenOnNewGame = false;
        }
        AddMods();
        ValidatePillars();
        if (FarmSceneManager.Singleton.RecalculateSchedule)
        {
            Scheduler.RecalculateCachedDay();
        }
        // The day's schedule is worked out before play starts; FadeIn waits for it.
        if (Scheduler.GetCachedDay() != CurrentSimulation.CurrentTime.GetTotalDay())
        {
            _needScheduleCalculate = true;
        }
    }

    /// <summary>
    /// A new game takes the rules chosen in the title's gameplay options (kept in the player's
    /// config), as the options apply them to a game in play when they close.
    /// </summary>
    void TakeNewGameRules(PlayerConfig config)
    {
        FishingMode = config.FishingMode;
        UpdateAging(config.Aging);
        UpdateTaxes(config.TaxesOff);
        UpdatePlayerAging(config.PlayerAgingOff);
        UpdateHunger(config.HungerOff);
        UpdateEnergy(config.EnergyOff);
        UpdateDiseaseMode(config.DiseasesMode);
        UpdateToolDurability(config.ToolDurabilityOff);
        UpdateItemDecay(config.ItemDecayOff);
        UpdateVisiblePregnancy(config.VisiblePregnancy);
        UpdatePetMenu(config.PetMenu);
        UpdateBackerContent(config.BackerContent);
        UpdateSmallpoxVisible(config.SmallpoxVisible);
    }

    /// <summary>
    /// Runs the game clock at 60 simulation seconds per second of scaled time (the rate
    /// WalkingScript and FastTravel convert with), so a paused game (time scale 0) stands still.
    /// </summary>
    void Update()
    {
        // Until Game.LoadScene has loaded the first section there is nothing to run, nor once the
        // game is quitting (Unload) while its scenes are unloaded.
        if (Unloading || CurrentSimulation == null || string.IsNullOrEmpty(_currentScene))
        {
            return;
        }
        if (_needScheduleCalculate)
        {
            // The schedule is built a few steps per frame; Sleep and FadeIn wait for it.
            if (Scheduler.CalculateSchedule(CurrentSimulation.CurrentTime.CurrentTime))
            {
                _needScheduleCalculate = false;
                QueueMovesAgain();
            }
            return;
        }

        // Run keeps the weather it started with, so a change to rain during the last run shows
        // here and waters the crops once.
        if (_prevWeather != CurrentSimulation.Weather)
        {
            _prevWeather = CurrentSimulation.Weather;
            if (CurrentSimulation.Weather == WeatherType.RAIN || CurrentSimulation.Weather == WeatherType.STORMY)
            {
                WaterCrops();
            }
        }

        // The player's sleep passes at once behind a fade: Run takes the whole sleep, and cuts one
        // that goes past midnight there (where the follow-the-ghost quest begins).
        if (!Sleeping && !GameOver && !UnloadingScene && CutsceneMode == CutsceneMode.NONE && PlayerCharacter.CurrentTask != null && PlayerCharacter.CurrentTask.BaseTask == BaseTask.Sleep)
        {
            StartCoroutine(Sleep(PlayerCharacter.TaskTime, 0));
        }
        else if (!Sleeping && !GameOver && !UnloadingScene && CutsceneMode == CutsceneMode.NONE)
        {
            ExtraTime += Time.deltaTime * 60f;
            long ticks = (long)ExtraTime;
            if (ticks > 0)
            {
                ExtraTime -= ticks;
                Run(ticks);
            }
            // A task that replaced a plot's tile (a decoration placed or taken away) leaves the old
            // entity marked for deletion and the new one waiting for its place: the scene follows.
            if (CurrentSimulation.Entities.Any(entity => entity.MarkedForDelete || entity.NeedsLocation))
            {
                UpdateEntities();
            }
        }
        // The festivals' turns come before the cutscene's step, so that a contest's entry is
        // chosen as its cutscene begins.
        UpdateFestivals();
        UpdateCutscene();
        UpdateNextMoves();
        UpdateFarmhands();

        UpdateQuests(true);
        UpdateFishing();
        UpdateLantern();
        UpdateWedding();
        UpdateItemChange();
        // A stack carried from the bag is still counted in the inventory while its box stands
        // empty, so the bag is laid out again only once ItemBoxClick has put it down.
        if (!CarriedInInventory || CarriedItems.Count == 0)
        {
            UpdatePlayerInventory();
        }
        OpenFlaggedDialogs();
        ReadInput();
    }

    /// <summary>
    /// Builds the atlas from the baked scenes: one destination per baked location, the baked
    /// distances between locations of the same scene, and the entity ids that spawn at each
    /// location, which are returned for the simulation.
    /// </summary>
    Dictionary<UnityDestination, long[]> LoadAtlas(BakedLocations baked)
    {
        _atlas = new UnityAtlas
        {
            BakedLocationsScenes = baked,
            PoolDistances = new Dictionary<UnityDestination, Dictionary<UnityDestination, Tuple<float, UnityDestination[]>>>()
        };
        Dictionary<UnityDestination, long[]> spawnLocations = new Dictionary<UnityDestination, long[]>();
        foreach (BakedScene bakedScene in baked.BakedScenes)
        {
            UnityDestination[] destinations = bakedScene.Locations.Select(location => new UnityDestination
            {
                Name = location.Name,
                Scene = location.Scene,
                Position = location.Position,
                OffGrid = location.OffGrid,
                Facing = location.Facing,
                Allowances = location.Allowances,
                IdleMinTime = location.IdleMinTime,
                IdleMaxTime = location.IdleMaxTime,
                IdleAnimation = location.IdleAnimation,
                IdleTypeOverride = location.IdleTypeOverride,
                IdleItemId = location.IdleItemId,
                IdleItemGroup = location.IdleItemGroup,
                IdleItemId2 = location.IdleItemId2,
                IdleItemGroup2 = location.IdleItemGroup2,
                AlternateIdles = location.AlternateIdles,
                Animations = location.Animations,
                IsTransition = location.Transition,
                TransitionName = location.TransitionName,
                TransitionScene = location.TransitionScene,
                Tags = location.Tags
            }).ToArray();
            _atlas.DestinationsBySceneAndName[bakedScene.Scene] = new Dictionary<string, UnityDestination>();
            for (int i = 0; i < destinations.Length; i++)
            {
                BakedLocation location = bakedScene.Locations[i];
                _atlas.DestinationsBySceneAndName[bakedScene.Scene][destinations[i].Name] = destinations[i];
                // DestinationIds index the other locations of the same baked scene.
                _atlas.LocalDistances[destinations[i]] = new Dictionary<UnityDestination, float>();
                // The pool distances (what the night's contact tracing measures people apart by)
                // are these same baked distances, a location being 0 from itself.
                _atlas.PoolDistances[destinations[i]] = new Dictionary<UnityDestination, Tuple<float, UnityDestination[]>> { { destinations[i], new Tuple<float, UnityDestination[]>(0f, new UnityDestination[0]) } };
                for (int j = 0; location.DestinationIds != null && j < location.DestinationIds.Length; j++)
                {
                    _atlas.LocalDistances[destinations[i]][destinations[location.DestinationIds[j]]] = location.Distances[j];
                    _atlas.PoolDistances[destinations[i]][destinations[location.DestinationIds[j]]] = new Tuple<float, UnityDestination[]>(location.Distances[j], new[] { destinations[location.DestinationIds[j]] });
                }
                if (location.EntityIds != null && location.EntityIds.Length > 0)
                {
                    spawnLocations[destinations[i]] = location.EntityIds;
                }
            }
        }
        return spawnLocations;
    }

    /// <summary>
    /// Restores every field SaveGame writes. Characters, houses and professions are stored by
    /// their index in AllCharacters, Houses and ConfigData.Professions; -1 stands for none.
    /// </summary>
    void LoadSave(SaveData save)
    {
        List<Character> characters = CurrentSimulation.AllCharacters;
        Character CharacterOrNull(int index) => index == -1 ? null : characters[index];
        Profession[] professions = ConfigData.Professions;

        Entity.NextId = save.NextId;
        PlayerCharacter = characters[save.CurrentPlayer];
        InventorySlots = save.ItemSlots.Select(items => items.Select(kvp => new Tuple<StaticItem, int>(StaticItem.Create(kvp.Item1), kvp.Item2)).ToList()).ToArray();
        DisplayInventorySlots = InventorySlots.ToArray();
        LockedInventoryRows = save.LockedInventoryRows;

        Traits = save.Traits.ToDictionary(CharacterFromStringArrayEntry, kvp => kvp.Value);
        KnownTraits = save.KnownTraits.ToDictionary(CharacterFromBoolArrayEntry, kvp => kvp.Value);
        KnownHobbies = save.KnownHobbies.ToDictionary(CharacterFromStringSetEntry, kvp => kvp.Value);
        Favorites = save.Favorites.ToDictionary(CharacterFromLongArrayEntry, kvp => kvp.Value.Select(id => BaseItem.AllItemsById[id]).ToArray());
        Family = save.Family.ToDictionary(CharacterFromFamilyEntry, FamilyFromEntry);
        Tags = save.Tags.ToDictionary(CharacterFromStringListEntry, kvp => kvp.Value);
        Schedules = save.Schedules.ToDictionary(CharacterFromScheduleEntry, kvp => kvp.Value);
        Professions = save.ProfessionsDictionary.ToDictionary(CharacterFromIntEntry, kvp => professions[kvp.Value]);
        NextDayProfessions = save.NextDayProfessionsDictionary.ToDictionary(CharacterFromIntValueEntry, kvp => professions[kvp.Value]);
        NextDayProfessionChoices = save.NextDayProfessionChoicesDictionary.ToDictionary(CharacterFromIntArrayEntry, kvp => kvp.Value.Select(index => professions[index]).ToList());
        ProfessionData = save.ProfessionData.ToDictionary(kvp => professions[kvp.Key], kvp => new ProfessionData(kvp.Value, characters));
        foreach (ProfessionData data in ProfessionData.Values)
        {
            data.CharacterData = data.CharacterData.Where(IsNotPlayerProfession).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        }
        ExpeditionData = save.ExpeditionData.ToDictionary(kvp => professions[kvp.Key], kvp => kvp.Value);

        Houses = save.Houses.ToList();
        PlayerHouse = save.PlayerHouse == -1 ? null : Houses[save.PlayerHouse];
        BoatHouse = save.BoatHouse == -1 ? null : Houses[save.BoatHouse];
        CharacterToHouses = save.HousesDictionary.ToDictionary(CharacterFromIntPairKey1, kvp => Houses[kvp.Value]);
        // A house that left Houses was saved as -1; those records are dropped.
        TempHousing = save.TempHousing.ToDictionary(CharacterFromHistoryKey, kvp => kvp.Value.Select(house => new Tuple<House, long>(house.Item1 == -1 ? null : Houses[house.Item1], house.Item2)).ToList());
        TempHousing = TempHousing.ToDictionary(kvp => kvp.Key, FilterExistingHouses);

        RelationsScore = save.RelationsScore.ToDictionary(CharacterFromIntPairKey2, kvp => kvp.Value);
        AllRelationsScore = save.AllRelationsScore.ToDictionary(CharacterFromMapKey1, CharacterMapFromSave1);
        Quests = save.Quests.Select(QuestFromSave).ToList();
        BoardQuests = save.BoardQuests.Select(BoardQuestFromSave1).ToList();
        PeopleQuests = save.PeopleQuests.Select(BoardQuestFromSave2).ToList();
        Gifts = save.Gifts.ToDictionary(CharacterFromItemKey, kvp => new Tuple<StaticItem, int>(StaticItem.Create(kvp.Value.Item1), kvp.Value.Item2));
        BoardNew = save.BoardNew;
        Mail = save.Mail.Select(MailFromSave).ToList();
        Tracking = save.Tracking.Where(IsValidCharacterIndex1).Select(CharacterAt1).ToList();
        Collected = new HashSet<long>(save.Collected);
        SkillPerks = save.SkillPerks;
        RedeemedCodes = save.RedeemedCodes;
        Matchmade = save.Matchmade.Select(CharacterPairFromSave).ToList();
        ReservedLocations = new HashSet<UnityDestination>(save.ReservedLocations.Select(GetBestLocationFor));
        CurrentSlot = save.CurrentSlot.ToDictionary(CharacterFromSlotKey1, kvp => kvp.Value);
        NextSlot = save.NextSlot.ToDictionary(CharacterFromSlotKey2, kvp => kvp.Value);
        // A move without a destination was saved with an empty scene and name.
        NextMove = save.NextMove.ToDictionary(CharacterFromRecordKey, kvp => new Tuple<long, UnityDestination, int, float>(kvp.Value.Item1, string.IsNullOrEmpty(kvp.Value.Item2) ? null : GetBestLocation(new Tuple<string, string>(kvp.Value.Item2, kvp.Value.Item3)), kvp.Value.Item4, kvp.Value.Item5));

        FirstTalk = save.FirstTalk.ToDictionary(CharacterFromFlagKey, kvp => kvp.Value);
        Talked = save.Talked.ToDictionary(CharacterFromIntPairKey3, kvp => kvp.Value);
        Insulted = save.Insulted.ToDictionary(CharacterFromIntPairKey4, kvp => kvp.Value);
        LastGifted = save.LastGifted.ToDictionary(CharacterFromLongValueKey1, kvp => kvp.Value);
        GivenGoodGift = save.GivenGoodGift.Where(IsValidCharacterIndex2).Select(CharacterAt2).ToList();
        GivenBadGift = save.GivenBadGift.Where(IsValidCharacterIndex3).Select(CharacterAt3).ToList();
        Proposed = save.Proposed.ToDictionary(CharacterFromIntPairKey5, kvp => kvp.Value);
        AttemptedAdoption = save.AttemptedAdoption.ToDictionary(CharacterFromIntPairKey6, kvp => kvp.Value);
        Funerals = save.Funerals.ToDictionary(kvp => kvp.Key, CharacterFromLongKeyValue2);
        Dates = save.Dates.ToDictionary(kvp => kvp.Key, CharacterAndCountFromSave);
        Weddings = save.Weddings.ToDictionary(kvp => kvp.Key, CharacterPairFromIdSave);
        Leaving = save.Leaving.ToDictionary(CharacterFromLongValueKey2, kvp => kvp.Value);
        Diseases = save.Diseases.Select(DiseaseStateFromSave).ToList();
        ContactTracing = save.ContactTracing.Where(HasValidCharacterKey).ToDictionary(CharacterFromMapKey2, CharacterMapFromSave2);

        PlayedCutscenes = save.PlayedCutscenes;
        NeedNewSingles = save.NeedNewSingles;
        StumpHouseOpen = save.StumpHouseOpen;
        ScenesAlwaysAllowed = save.ScenesAlwaysAllowed;
        ShownDialogs = save.ShownDialogs;
        Scheduler = save.SchedulerSave == null ? new Scheduler() : new Scheduler(save.SchedulerSave, characters);
        _itemDrops = save.ItemDrops.Select(drop => drop.Create()).ToList();
        SnowAmount = save.SnowAmount;
        DialogsChosen = save.DialogsChosen;
        HalloweenData = save.HalloweenData;
        FishingData = new FishingData
        {
            Accepted = save.FishingData.Accepted,
            Credits = save.FishingData.Credits,
            Director = CharacterOrNull(save.FishingData.Director),
            HideSignup = save.FishingData.HideSignup,
            HideTokens = save.FishingData.HideTokens,
            Participants = save.FishingData.Participants == null ? null : save.FishingData.Participants.Where(IsValidCharacterIndex4).Select(CharacterAt4).ToList(),
            Teleported = save.FishingData.Teleported,
            CutscenePlayed = save.FishingData.CutscenePlayed,
            TopScorer = CharacterOrNull(save.FishingData.TopScorer),
            TopScore = save.FishingData.TopScore,
            SoundStart = save.FishingData.SoundStart,
            SoundTick = save.FishingData.SoundTick,
            SoundEnd = save.FishingData.SoundEnd
        };
        WinterGalaData = save.WinterGalaData == null ? null : new WinterGalaData
        {
            Accepted = save.WinterGalaData.Accepted,
            PastDue = save.WinterGalaData.PastDue,
            Quest = save.WinterGalaData.Quest == -1 ? null : Quests[save.WinterGalaData.Quest],
            Total = save.WinterGalaData.Total
        };
        CraftingContestData = save.CraftingContestData == null ? null : new CraftingContestData
        {
            Contestants = save.CraftingContestData.Contestants.Where(IsValidCharacterIndex5).Select(CharacterAt5).ToArray(),
            Host = CharacterOrNull(save.CraftingContestData.Host),
            Judges = save.CraftingContestData.Judges.Where(IsValidCharacterIndex6).Select(CharacterAt6).ToArray(),
            JudgeDialogs = save.CraftingContestData.JudgeDialogs,
            Accepted = save.CraftingContestData.Accepted,
            Teleported = save.CraftingContestData.Teleported,
            Selected = save.CraftingContestData.Selected,
            CutscenePlayed = save.CraftingContestData.CutscenePlayed,
            Items = save.CraftingContestData.Items,
            Categories = save.CraftingContestData.Categories,
            Winner = save.CraftingContestData.Winner,
            SoundStart = save.CraftingContestData.SoundStart,
            SoundTick = save.CraftingContestData.SoundTick,
            SoundEnd = save.CraftingContestData.SoundEnd
        };
        LanternFestivalData = save.LanternFestivalData == null ? null : new LanternFestivalData
        {
            Host = CharacterOrNull(save.LanternFestivalData.Host),
            Participants = save.LanternFestivalData.Participants.Where(IsValidCharacterIndex7).Select(CharacterAt7).ToArray(),
            ReleaseTime = save.LanternFestivalData.ReleaseTime,
            CutscenePlayed = save.LanternFestivalData.CutscenePlayed,
            Accepted = save.LanternFestivalData.Accepted,
            PlayerReleased = save.LanternFestivalData.PlayerReleased,
            ItemId = save.LanternFestivalData.ItemId
        };
        FallFestivalData = save.FallFestivalData == null ? null : new FallFestivalData
        {
            GrangeJudge = CharacterOrNull(save.FallFestivalData.GrangeJudge),
            GrangeAccepted = save.FallFestivalData.GrangeAccepted,
            GrangeReward = save.FallFestivalData.GrangeReward,
            GrangeContestants = save.FallFestivalData.GrangeContestants.Where(IsValidCharacterIndex8).Select(CharacterAt8).ToArray(),
            AnimalJudge = CharacterOrNull(save.FallFestivalData.AnimalJudge),
            AnimalChosen = CharacterOrNull(save.FallFestivalData.AnimalChosen),
            AnimalResults = save.FallFestivalData.AnimalResults,
            AnimalContestants = save.FallFestivalData.AnimalContestants.Where(IsValidCharacterIndex9).Select(CharacterAt9).ToArray(),
            Animals = save.FallFestivalData.Animals.Where(IsValidCharacterIndex10).Select(CharacterAt10).ToArray(),
            ShowAnimals = save.FallFestivalData.ShowAnimals,
            ReturnedAnimals = save.FallFestivalData.ReturnedAnimals,
            WitchWorker = CharacterOrNull(save.FallFestivalData.WitchWorker),
            FoodWorker = CharacterOrNull(save.FallFestivalData.FoodWorker),
            FarmWorker = CharacterOrNull(save.FallFestivalData.FarmWorker)
        };
        BakeOffData = save.BakeOffData == null ? null : new BakeOffData
        {
            Judges = save.BakeOffData.Judges.Where(IsValidCharacterIndex11).Select(CharacterAt11).ToArray(),
            Contestants = save.BakeOffData.Contestants.Where(IsValidCharacterIndex12).Select(CharacterAt12).ToArray(),
            Viewers = save.BakeOffData.Viewers.Where(IsValidCharacterIndex13).Select(CharacterAt13).ToArray(),
            JudgeItems = save.BakeOffData.JudgeItems,
            TotalScore = save.BakeOffData.TotalScore,
            Accepted = save.BakeOffData.Accepted,
            Teleported = save.BakeOffData.Teleported,
            Running = save.BakeOffData.Running,
            Finished = save.BakeOffData.Finished,
            CutscenePlayed = save.BakeOffData.CutscenePlayed,
            ItemSlots = save.BakeOffData.ItemSlots == null ? null : save.BakeOffData.ItemSlots.Select(items => items.Select(kvp => new Tuple<StaticItem, int>(StaticItem.Create(kvp.Item1), kvp.Item2)).ToList()).ToArray(),
            Inventory = save.BakeOffData.Inventory == null ? null : save.BakeOffData.Inventory.ToDictionary(kvp => StaticItem.Create(kvp.Key), kvp => kvp.Value),
            ItemDrops = save.BakeOffData.ItemDrops == null ? null : save.BakeOffData.ItemDrops.Select(drop => drop.Create()).ToList(),
            SoundStart = save.BakeOffData.SoundStart,
            SoundTick = save.BakeOffData.SoundTick,
            SoundEnd = save.BakeOffData.SoundEnd
        };
        Repairing = save.Repairing == null ? null : StaticItem.Create(save.Repairing);
        PillarsData = new PillarsData
        {
            All = save.PillarsData.All.Select(PillarDataFromSave).ToArray(),
            PlayedCutscene = save.PillarsData.PlayedCutscene
        };
        LemonData = save.LemonData;
        RickettsData = save.RickettsData;
        Blessings = save.Blessings.Select(BlessingDataFromSave).ToList();
        BloodMoonData = save.BloodMoonData;
        WitchCovenData = save.WitchCovenData;
        FollowGhostQuest = new FollowGhostQuest
        {
            CutscenePlayed = save.FollowGhostQuest.CutscenePlayed,
            Ghost = CharacterOrNull(save.FollowGhostQuest.Ghost),
            Quest = save.FollowGhostQuest.Quest == -1 ? null : Quests[save.FollowGhostQuest.Quest],
            AlertShown = save.FollowGhostQuest.AlertShown
        };
        _needScheduleCalculate = save.NeedScheduleCalculate;
        AdoptNextBoat = save.AdoptNextBoat;
        // SubGroups come from the atlas; the saved schedule indexes them.
        BirdController = new BirdController { BirdSchedule = save.BirdSchedule };
        BirdController.Initialize();
        WildAnimalController = new WildAnimalController
        {
            Schedule = save.WildAnimalSchedule,
            Animals = save.WildAnimals.Select(CharacterAtIndex).ToList()
        };
        _babyNameOpen = save.BabyNameOpen;
        HouseScene = save.HouseScene;
        HouseValues = save.HouseValues;
        BuildingInfos = save.BuildingInfos.ToDictionary(BuildingEntityFromSave, BuildingInfoFromSave);
        EntityDestinations = save.EntityDestinations.ToDictionary(kvp => CurrentSimulation.EntitiesById[kvp.Key], kvp => kvp.Value.Select(destination => _atlas.DestinationsBySceneAndName[destination.Scene][destination.Name]).ToList());
        EntityScenes = save.EntityScenes.ToDictionary(SceneEntityFromSave, EntitySceneInfoFromSave);
        CattleState = save.CattleState.ToDictionary(CharacterFromCattleKey, kvp => kvp.Value);
        DeathCakeGifted = save.DeathCakeGifted.Select(CharacterAt14).ToList();
        ItemGifted = save.ItemGifted.Where(IsValidItemEntry).ToDictionary(CharacterFromItemEntry, kvp => BaseItem.AllItemsById[kvp.Value]);
        _previousLevels = save.PreviousLevels;
        LastMarriage = save.LastMarriage;
        FishingMode = save.FishingMode;
        DiseasesMode = save.DiseasesMode;
        AgingMode = save.AgingMode;
        TaxesOff = save.TaxesOff;
        PlayerAgingOff = save.PlayerAgingOff;
        HungerOff = save.HungerOff;
        EnergyOff = save.EnergyOff;
        ToolDurabilityOff = save.ToolDurabilityOff;
        ItemDecayOff = save.ItemDecayOff;
        VisiblePregnancy = save.VisiblePregnancy;
        BackerContent = save.BackerContent;
        PetMenu = save.PetMenu;
        SmallpoxVisible = save.SmallpoxVisible;
        _babyDialogOpen = save.BabyDialogOpen;
        _moveInOpen = save.MoveInOpen;
        _deathOpen = save.DeathOpen;
        _skillUpOpen = save.SkillUpOpen;
        _achievementData = save.AchievementData;
        _lastBaby = save.LastBaby;
        _infectSomeoneWith = save.InfectSomeoneWith == -1 ? null : DiseaseState.DiseaseById[save.InfectSomeoneWith];
        _infectName = save.InfectName;
        // SaveData also holds these, though SaveGame does not write them.
        DyesUnlocked = save.DyesUnlocked ?? new Dictionary<long, bool[]>();
        NapoleonData = save.NapoleonData ?? new NapoleonData();
    }

    /// <summary>
    /// Opens the dialogs that the day's code (or the save) flagged, one at a time and only in
    /// plain play. Each dialog's Close clears its flag, except the skill-up one, which is cleared
    /// here once no skill level is left unshown.
    /// </summary>
    void OpenFlaggedDialogs()
    {
        if (MenuOpen || Sleeping || Fading || GameOver || CutsceneMode != CutsceneMode.NONE
            || DeathDialog.gameObject.activeSelf || BirthDialog.gameObject.activeSelf || BabyDialog.gameObject.activeSelf
            || MoveInDialog.gameObject.activeSelf || SkillUpDialog.gameObject.activeSelf)
        {
            return;
        }
        if (_deathOpen)
        {
            // CloseDeathDialog gives the time back.
            Time.timeScale = 0;
            OpenDeathDialog();
        }
        else if (_babyNameOpen)
        {
            OpenBirthDialog();
        }
        else if (_babyDialogOpen)
        {
            OpenBabyDialog();
        }
        else if (_moveInOpen)
        {
            OpenMoveInDialog();
        }
        else if (_skillUpOpen)
        {
            // Same test as ClearDay: a level that differs from the one last seen.
            _skillUpOpen = false;
            for (int i = 0; i < ConfigData.SkillLevels.All.Length; i++)
            {
                string skill = ConfigData.SkillLevels.All[i].Name;
                int level = ConfigData.SkillLevels.GetLevel(i);
                if (level != 0 && (!_previousLevels.ContainsKey(skill) || _previousLevels[skill] != level))
                {
                    _previousLevels[skill] = level;
                    _skillUpOpen = true;
                    OpenSkillUpDialog(i, level);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Closes the screen on top as its own close does (a dialog as a click on its background, the
    /// pause menu's windows as ResetMenuOnEsc does, the other screens as their close or cancel
    /// button does, the makeover, which has none, as the tailor's cancel does; the chooser or
    /// overlay over another screen first) and says whether one was open. The blessing dialog
    /// waits for its choice over the altar, and both stay.
    /// </summary>
    bool CloseOpenScreen()
    {
        YesNoDialog dialog = Shown(YesNoDialog) ? YesNoDialog : AlertDialog;
        if (Shown(dialog))
            dialog.BackgroundButton.onClick.Invoke();
        else if (Shown(MainMenu) && (Shown(MainMenu.OptionsMenu) || MainMenu.SaveWindow.activeInHierarchy || MainMenu.LoadWindow.activeInHierarchy))
            MainMenu.Reset();
        else if (Shown(ItemChooser))
            ItemChooser.Close();
        else if (Shown(AnimalChooserOverlay))
            CloseAnimalChooser(false);
        else if (Shown(CharacterChooser))
            CloseCharacterChooser();
        else if (Shown(SkillPerkDialog))
            SkillPerkDialog.BackgroundButton.onClick.Invoke();
        else if (Shown(FamilyTreeOverlay))
            CloseFamilyTreeOverlay();
        else if (Shown(CalenderOverlay))
            CloseCalendarOverlay();
        else if (Shown(BlessingDialog))
            return true;
        else if (Shown(MainMenu) || Shown(CookingScreen) || Shown(CraftingScreen) || Shown(MagicScreen) || Shown(PillarScreen))
            CloseMenu();
        else if (Shown(ChestScreen))
            CloseChestMenu();
        else if (Shown(ShopOverlay))
            CloseShopMenu();
        else if (Shown(TabbedMenu) || Shown(BuildingMenu))
            (Shown(TabbedMenu) ? TabbedMenu : BuildingMenu).Close();
        else if (Shown(SleepOverlay))
            CloseSleepOverlay(true);
        else if (Shown(ShopHoursOverlay))
            CloseShopHoursOverlay();
        else if (Shown(RepairMenu))
            RepairMenu.CloseButtons[0].onClick.Invoke();
        else if (Shown(ButcherMenu))
            CloseButcherMenu();
        else if (Shown(AnimalOverlay))
            CloseAnimalOverlay();
        else if (Shown(AnimalBoard))
            CloseAnimalBoard();
        else if (Shown(MailboxOverlay))
            CloseMailOverlay();
        else if (Shown(QuestBoard))
            CloseQuestBoard();
        else if (Shown(QuestDescriptionOverlay))
            CloseQuestDescriptionOverlay();
        else if (Shown(FishingBoard))
            CloseFishingBoard();
        else if (Shown(GrangeScreen))
            CloseGrangeMenu();
        else if (Shown(RadialMenu))
            CloseRadialMenu();
        else if (Shown(FishingOverlay))
            FishingOverlay.CloseButtons[0].onClick.Invoke();
        else if (Shown(DressUpScreen))
            (DressUpScreen.ItemChooserTab.activeInHierarchy ? DressUpScreen.ItemChooserClose : DressUpScreen.MenuButton).onClick.Invoke();
        else if (Shown(TailorScreen))
            (TailorScreen.ItemChooserTab.activeInHierarchy ? TailorScreen.ItemChooserClose : TailorScreen.CancelButton).onClick.Invoke();
        else if (Shown(NewYouOverlay) && NewYouOverlay.TailorPage.ItemChooserTab.activeInHierarchy)
            NewYouOverlay.TailorPage.ItemChooserClose.onClick.Invoke();
        else if (Shown(NewYouOverlay))
        {
            NewYouOverlay.gameObject.SetActive(false);
            LoadScene(BeforePreviewScene, null, null, NewYouOverlay.TailorPage.Revert);
        }
        else if (Shown(NameOverlay))
            NameOverlay.BackButton.onClick.Invoke();
        else
            return false;
        return true;
    }

    static bool Shown(Component screen)
    {
        return screen && screen.gameObject.activeInHierarchy;
    }

    /// <summary>
    /// Acts on the input flags GameInputManager sets for one frame. The tab keys also switch or
    /// close the tabbed menu when it is the open menu (OpenTab closes on its own tab).
    /// </summary>
    void ReadInput()
    {
        // Where the selected object took Esc or B as the UI's cancel, it closed its own screen.
        if (GameInputManager.CloseOverride)
        {
            return;
        }
        // Otherwise Esc or B (CloseMenu) and the menu key (Esc, Start) close the screen on top and
        // only that; with nothing open the menu key opens the pause menu, and B goes on to open the
        // inventory (its glyph's button).
        bool closed = (GameInputManager.MainMenuPressed || CloseMenuPressed()) && CloseOpenScreen();
        if (GameInputManager.MainMenuPressed || closed)
        {
            if (!closed && !MenuOpen)
                OpenMainMenu();
            return;
        }
        if (GameOver || Fading || Sleeping || UnloadingScene || CutsceneMode != CutsceneMode.NONE || _skippedFrame == Time.frameCount)
        {
            return;
        }
        if (!MenuOpen || TabbedMenu.gameObject.activeInHierarchy)
        {
            if (GameInputManager.InventoryPressed)
            {
                OpenTabbedMenu(0);
            }
            else if (GameInputManager.FamilyPressed)
            {
                OpenTabbedMenu(1);
            }
            else if (GameInputManager.VillagerTab)
            {
                OpenTabbedMenu(3);
            }
            else if (GameInputManager.TutorialTab)
            {
                OpenTabbedMenu(5);
            }
            else if (GameInputManager.MapPressed)
            {
                OpenTabbedMenu(4);
            }
            else if (GameInputManager.OpenTabbedMenuPressed)
            {
                OpenTabbedMenu(TabbedMenu.ActivateTabIndex);
            }
            else if (GameInputManager.QuestPressed)
            {
                OpenQuestScreen();
            }
        }
        if (MenuOpen)
        {
            return;
        }

        if (GameInputManager.EmoteWheelPressed)
        {
            // The opening half of CloseRadialMenuFull.
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
            MenuOpen = true;
            Time.timeScale = 0;
            Overlay.SetActive(false);
            RadialMenu.gameObject.SetActive(true);
            RadialMenu.Initialize(0);
            return;
        }
        if (GameInputManager.CycleInventoryDown)
        {
            CycleInventoryDown();
        }
        else if (GameInputManager.CycleInventoryUp)
        {
            CycleInventoryUp();
        }

        // Keys 1-9 then 0 pick hotbar slots 0-9, as a click on the slot does (ItemBox.OnClick).
        bool[] numberKeys = new bool[]
        {
            GameInputManager.Alpha1, GameInputManager.Alpha2, GameInputManager.Alpha3, GameInputManager.Alpha4, GameInputManager.Alpha5,
            GameInputManager.Alpha6, GameInputManager.Alpha7, GameInputManager.Alpha8, GameInputManager.Alpha9, GameInputManager.Alpha0
        };
        int slot = Array.IndexOf(numberKeys, true);
        if (slot != -1 && slot < InventorySlots.Length && InventorySlots[slot] != null && InventorySlots[slot].Count > 0)
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            SetEquippedItem(EquippedItem == slot ? -1 : slot);
        }

        // The Rotate key turns the item being placed a quarter turn (its Rotation0-3 values).
        if (GameInputManager.RotatePressed)
        {
            ItemRotation = (ItemRotation + 1) % 4;
        }

        if (DEVELOPER_MODE)
        {
            if (GameInputManager.DebugPillars)
            {
                ActivateDebugField("Pillars to toggle (comma separated, empty for all)", OnTogglePillarsInput);
            }
            else if (GameInputManager.DebugGainSkills)
            {
                ActivateDebugField("Skill level[,skill index]", OnSetSkillLevelInput);
            }
            else if (GameInputManager.DebugSetFishing)
            {
                ActivateDebugField("Fishing difficulty", OnFishingDifficultyInput);
            }
            if (GameInputManager.DebugCopySchedule)
            {
                CopyScheduleToClipboard();
            }
            if (GameInputManager.DebugRecalculateSchedule)
            {
                Scheduler.RecalculateCachedDay();
            }
        }
    }
}
