/*
 * Steps a game world of characters, entities, plots, relationships and weather through time. Run
 * repeatedly finds the shortest wait until something is due (a character update, the next schedule
 * block, a predicted entity change, midnight or the end of the requested step) and advances
 * characters and entities by exactly that much. At midnight it ages stored goods, feeds and breeds
 * animals, collects animal products and spawns entities, then rolls the next day's weather.
 * Entities with equal EntityState share one group that is updated once, with next and last update
 * times cached per group; every method that moves entities between groups keeps those caches in
 * step. Save and Load go through JSON and name characters by their AllCharacters index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;
using Random = System.Random;

namespace SocialSimulator
{
    /// <summary>
    /// One instance owns the world state, but its methods also read and write the GameData.Instance
    /// singleton, so that part of the state is shared by every instance. The constructor calls the
    /// static Entity.ResetIds each time an instance is built, and the instance built by Load is no
    /// exception.
    /// </summary>
    public class Simulation
    {
        // PUBLIC VARIABLES //
        #region Public Variables
        /// <summary>
        /// A list of all the Characters this Simulation knows about
        /// </summary>
        private List<Character> _allCharacters;
        /// <summary>
        /// Master list whose positions serve as character ids in save files: CreateSaveFileData
        /// writes every other character reference as an index into this list, and a character
        /// absent from it is written as -1. On load, only LimboBills and MeetCharacters skip such
        /// entries, so a character placed in any other list or map must also be added here.
        /// </summary>
        public List<Character> AllCharacters { get { return _allCharacters; } set { _allCharacters = value; } }

        /// <summary>
        /// A list of the Characters that are currently in the game
        /// </summary>
        private List<Character> _characters;
        /// <summary>
        /// The characters that are actually simulated: Run updates only these, Initialize builds
        /// the relationship table from them, and dead characters are removed from here at the end
        /// of a step while staying in AllCharacters, so saved references to them still resolve.
        /// </summary>
        public List<Character> Characters { get { return _characters; } set { _characters = value; } }

        /// <summary>
        /// A list of the Characters that are currently in a cutscene
        /// </summary>
        private List<Character> _cutsceneCharacters;
        /// <summary>
        /// Saved and restored by AllCharacters index like the other character groups, so each entry
        /// must also be in AllCharacters.
        /// </summary>
        public List<Character> CutsceneCharacters { get { return _cutsceneCharacters; } set { _cutsceneCharacters = value; } }

        /// <summary>
        /// A list of the Characters whose Artificial Intelligence type is Pirate
        /// </summary>
        private List<Character> _pirateBills;
        public List<Character> PirateBills { get { return _pirateBills; } set { _pirateBills = value; } }

        private List<Character> _simpleScheduleBills;
        /// <summary>
        /// Saved and loaded by AllCharacters index; on load this list must be present in the file,
        /// since it is read without the null check that GhostBills and LimboBills get.
        /// </summary>
        public List<Character> SimpleScheduleBills { get { return _simpleScheduleBills; } set { _simpleScheduleBills = value; } }

        /// <summary>
        /// A list of the Characters whose Artificial Intelligence type is Dummy
        /// </summary>
        private List<Character> _dummyBills;
        /// <summary>
        /// Run reprograms these characters when the schedule block changes or when they are idle,
        /// choosing tasks tagged Dummy that share a tag with the block, and can send them ahead to
        /// the next block's task through Preschedule. Their Mind must be a
        /// ProgrammableArtificialIntelligence, because Run casts it to that type.
        /// </summary>
        public List<Character> DummyBills { get { return _dummyBills; } set { _dummyBills = value; } }

        /// <summary>
        /// A list of the Characters whose Artificial Intelligence type is Walkaround
        /// </summary>
        private List<Character> _walkaroundBills;
        /// <summary>
        /// In Run, each of these with no current task is given a Move to a random destination in
        /// the atlas scene named Section_01, so the atlas must contain that scene.
        /// </summary>
        public List<Character> WalkaroundBills { get { return _walkaroundBills; } set { _walkaroundBills = value; } }

        /// <summary>
        /// A list of the Characters whose Artificial Intelligence type is Child
        /// </summary>
        private List<Character> _childBills;
        public List<Character> ChildBills { get { return _childBills; } set { _childBills = value; } }

        /// <summary>
        /// A list of the Characters whose Artificial Intelligence type is Ghost
        /// </summary>
        private List<Character> _ghostBills;
        /// <summary>
        /// May be missing from a save file; Load then starts it as an empty list.
        /// </summary>
        public List<Character> GhostBills { get { return _ghostBills; } set { _ghostBills = value; } }

        /// <summary>
        /// A list of the Characters whose Artificial Intelligence type is Limbo
        /// </summary>
        private List<Character> _limboBills;
        /// <summary>
        /// May be missing from a save file; on load, entries of -1 are skipped and a missing list
        /// starts empty.
        /// </summary>
        public List<Character> LimboBills { get { return _limboBills; } set { _limboBills = value; } }

        /// <summary>
        /// A list of all the entities that exist in the game
        /// </summary>
        private List<Entity> _entities;
        /// <summary>
        /// Flat list of every entity. AddEntity with ignoreExisting can leave two entries with the
        /// same UId here, the old one marked for deletion only when deleteOld is set, while
        /// EntitiesById points at the newest; LoadFromSaveFileData reduces such duplicates to one
        /// before rebuilding the id map.
        /// </summary>
        internal List<Entity> Entities { get { return _entities; } set { _entities = value; } }

        /// <summary>
        /// A dictionary of all the entities that exist in the game. Each entity can be accessed by its unique ID
        /// </summary>
        private Dictionary<Int64, Entity> _entitiesById;
        /// <summary>
        /// Id lookup where the entity added last wins when two share a UId. RemoveEntity only drops
        /// a key when it still points to the entity being removed.
        /// </summary>
        public Dictionary<Int64, Entity> EntitiesById {get { return _entitiesById; } set { _entitiesById = value; } }

        /// <summary>
        /// Groups entities whose EntityState values compare equal as dictionary keys, so
        /// UpdateSingleState can simulate one member and hand its new state to the rest.
        /// UpdateEntities and UpdateOnlySingleState replace the whole dictionary after state
        /// changes, so a reference to it must not be held across those calls.
        /// </summary>
        private Dictionary<EntityState, List<Entity>> _entitiesByEntityState;
        /// <summary>
        /// Absolute clock time at which a group's next conditional change is predicted, or -1 when
        /// none can arrive by time alone. A missing key means no prediction yet; Run computes one,
        /// and UpdateSingleState drops it whenever the group is brought current.
        /// </summary>
        private Dictionary<EntityState, Int64> _nextUpdateByEntityState;
        /// <summary>
        /// Clock time up to which a group was last brought current. When the group is next updated,
        /// now minus this value is added to the elapsed time so members make up every sub-step they
        /// skipped; it is written and removed together with the next-update entry.
        /// </summary>
        private Dictionary<EntityState, Int64> _lastUpdateByEntityState;

        /// <summary>
        /// The unique relationship points for any two Characters that have a relationship.
        /// </summary>
        private Dictionary<Character, Dictionary<Character, int>> _relationships;
        /// <summary>
        /// Initialize stores a 0 score for each ordered pair of distinct characters without
        /// LivesOff, so A's score for B and B's score for A are separate entries.
        /// </summary>
        public Dictionary<Character, Dictionary<Character, int>> Relationships { get { return _relationships; } set { _relationships = value; } }

        /// <summary>
        /// Maps each Characters who is married to the Character they are married to
        /// </summary>
        private Dictionary<Character, Character> _married;
        public Dictionary<Character, Character> Married { get { return _married; } set { _married = value; } }

        /// <summary>
        /// Maps each Character to a list of their children
        /// </summary>
        private Dictionary<Character, List<Character>> _children;
        public Dictionary<Character, List<Character>> Children { get { return _children; } set { _children = value; } }

        /// <summary>
        /// The current time in the game
        /// </summary>
        private FarmTime _currentTime;
        /// <summary>
        /// Advanced only at the end of each Run sub-step; every time in the two group caches is an
        /// absolute value of this clock.
        /// </summary>
        public FarmTime CurrentTime { get { return _currentTime; } set { _currentTime = value; } }

        private List<Tuple<Character, Character, FarmTime>> _currentRelaxTasks;
        private List<Plot> _plots;
        /// <summary>
        /// Maps a spawn destination to the entity ids allowed to spawn there. The midnight pass
        /// places a spawn type only at destinations whose array contains its EntityId, or at any
        /// destination on a matching holiday, and marks leftover unowned entities standing on these
        /// destinations for deletion.
        /// </summary>
        private Dictionary<UnityDestination, long[]> _spawnLocations;
        private SpawnType[] _spawnTypes;
        /// <summary>
        /// One counter per SpawnTypes entry, by position: reset to 0 on a night that type spawns
        /// and increased on nights it does not, raising its spawn chance by AdditionalChance for
        /// each counted night.
        /// </summary>
        private int[] _daysSinceSpawn;
        /// <summary>
        /// Every plot built by InitializePlots or loaded; cell ids in each follow first id + x + z
        /// × DimensionX.
        /// </summary>
        internal List<Plot> Plots { get { return _plots; } set { _plots = value; } }

        /// <summary>
        /// Supplies destination lookups, distances and travel for walkaround and dummy characters;
        /// Run uses it without a null check, so it must be set before Run.
        /// </summary>
        private UnityAtlas _atlas;
        /// <summary>
        /// Static, so the lookup by the name Coin in Initialize is shared by every instance; it
        /// stays null, and is tried again on each Initialize, while no item has that name.
        /// </summary>
        private static BaseItem _coin;

        /// <summary>
        /// Sink for debug messages from Run, such as births, pregnancies, deaths and weather
        /// warnings; the constructor installs one that writes to the console and returns true.
        /// </summary>
        public Func<string, bool> WriteDebugText { get { return _writeDebugText; } set { _writeDebugText = value; } }

        public Dictionary<UnityDestination, long[]> SpawnLocations { get { return _spawnLocations; } set { _spawnLocations = value; } }

        /// <summary>
        /// Setting this replaces the spawn counters with a zeroed array of the new length, so
        /// setting it after a load discards the counters restored from the save.
        /// </summary>
        public SpawnType[] SpawnTypes { get { return _spawnTypes; } set { _spawnTypes = value; _daysSinceSpawn = new int[_spawnTypes.Length]; } }
        #endregion
        // - - - - - - - - - - //


        // PUBLIC METHODS //
        #region Public Methods
        public Simulation()
        {
            // WeatherToString is static and built only by the first instance; it holds each
            // WeatherType's enum name so weather conditions, which store a name, can be compared
            // as strings.
            if (WeatherToString == null)
            {
                WeatherToString = new Dictionary<WeatherType, string>();
                foreach (WeatherType weatherType in Enum.GetValues(typeof(WeatherType)))
                {
                    WeatherToString[weatherType] = weatherType.ToString();
                }
            }
            _allCharacters = new List<Character>();
            _characters = new List<Character>();
            _cutsceneCharacters = new List<Character>();
            _pirateBills = new List<Character>();
            _simpleScheduleBills = new List<Character>();
            _walkaroundBills = new List<Character>();
            _dummyBills = new List<Character>();
            _childBills = new List<Character>();
            _ghostBills = new List<Character>();
            _limboBills = new List<Character>();
            _relationships = new Dictionary<Character, Dictionary<Character, int>>();
            _married = new Dictionary<Character, Character>();
            _children = new Dictionary<Character, List<Character>>();
            _currentRelaxTasks = new List<Tuple<Character, Character, FarmTime>>();
            MeetCharacters = new List<Character>();
            _entities = new List<Entity>();
            _entitiesById = new Dictionary<long, Entity>();
            _entitiesByEntityState = new Dictionary<EntityState, List<Entity>>();
            _nextUpdateByEntityState = new Dictionary<EntityState, long>();
            _lastUpdateByEntityState = new Dictionary<EntityState, long>();
            _currentTime = new FarmTime();
            _plots = new List<Plot>();
            _spawnLocations = new Dictionary<UnityDestination, long[]>();
            _spawnTypes = new SpawnType[0];
            _writeDebugText = s =>
            {
                Console.WriteLine(s);
                return true;
            };
            _daysSinceSpawn = new int[0];
            KnownRecipes = new List<long>();
            KnownBlueprints = new List<long>();
            Entity.ResetIds();
        }

        /// <summary>
        /// Call once, after Characters is filled: Dictionary.Add throws for a character that
        /// already has a row, so a second call fails, and characters added later get no
        /// relationship row.
        /// </summary>
        public void Initialize(Random r)
        {
            if (_coin == null)
            {
                _coin = BaseItem.AllItemsById.Values.FirstOrDefault(item => item.Name == "Coin");
            }
            foreach (var character in _characters)
            {
                if (!character.LivesOff)
                {
                    // Characters with LivesOff get no row of their own and are left out as columns
                    // in every other row.
                    _relationships.Add(character, new Dictionary<Character, int>());
                    foreach (var other in _characters)
                    {
                        if (!other.LivesOff && character != other)
                        {
                            _relationships[character][other] = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds an entity to the flat list, the id map and its state group. A UId already present
        /// throws unless ignoreExisting is set; then the old entity stays listed and grouped, is
        /// marked for deletion when deleteOld is set, and the id map points at the new one.
        /// </summary>
        public void AddEntity(Entity entity, bool ignoreExisting = false, long nextEventTime = 0, bool deleteOld = false)
        {
            if (_entitiesById.ContainsKey(entity.UId))
            {
                if (!ignoreExisting)
                {
                    throw new Exception("Trying to add entity that already exists");
                }
                else
                {
                    if(deleteOld)
                    {
                        _entitiesById[entity.UId].MarkedForDelete = true;
                    }
                }
            }
            _entities.Add(entity);
            _entitiesById[entity.UId] = entity;

            // A group whose last update lies behind the clock still owes elapsed time to its
            // members; catching it up first keeps the newcomer, which is already current, from
            // also receiving that owed time when the group is next updated.
            if(_entitiesByEntityState.ContainsKey(entity.EntityState) && _lastUpdateByEntityState.ContainsKey(entity.EntityState) && _lastUpdateByEntityState[entity.EntityState] < CurrentTime.CurrentTime)
            {
                // Updates the entities this one is being added to
                UpdateOnlySingleState(entity.EntityState);
            }

            // The catch-up can replace the group dictionary or move the group to a different key,
            // so the entity's group is looked up again here instead of reusing the earlier check.
            if (_entitiesByEntityState.ContainsKey(entity.EntityState))
            {
                _entitiesByEntityState[entity.EntityState].Add(entity);
            }
            else
            {
                _entitiesByEntityState[entity.EntityState] = new List<Entity>() { entity };
            }
        }
        /// <summary>
        /// Precondition: the entity's UId must be in EntitiesById, since the indexer throws
        /// otherwise. The id key is dropped only when it still maps to this entity, so removing a
        /// superseded duplicate leaves the newer one reachable.
        /// </summary>
        public void RemoveEntity(Entity entity)
        {
            _entities.Remove(entity);
            if(_entitiesById[entity.UId] == entity)
            {
                _entitiesById.Remove(entity.UId);
            }
            if(_entitiesByEntityState.ContainsKey(entity.EntityState) && _entitiesByEntityState[entity.EntityState].Contains(entity))
            {
                _entitiesByEntityState[entity.EntityState].Remove(entity);
                // An emptied group loses its key and both cached times, so a later group with an
                // equal state starts without an old prediction.
                if(_entitiesByEntityState[entity.EntityState].Count == 0)
                {
                    _entitiesByEntityState.Remove(entity.EntityState);
                    _nextUpdateByEntityState.Remove(entity.EntityState);
                    _lastUpdateByEntityState.Remove(entity.EntityState);
                }
            }
        }
        #endregion
        // - - - - - - - - - - //


        // INTERNAL  VARIABLES//
        #region Internal Variables
        public Dictionary<EntityState, List<Entity>> EntitiesByEntityState
        {
            get { return _entitiesByEntityState; }
            set { _entitiesByEntityState = value; }
        }

        public UnityAtlas Atlas { get { return _atlas; } set { _atlas = value; } }

        public WeatherType Weather { get => weather; set => weather = value; }
        #endregion
        // - - - - - - - - - - //


        // INTERNAL METHODS //
        #region Internal Methods
        internal void RemoveAllEntities(Func<object,object> entityFilter)
        {
            _entities.Clear();
            _entitiesById.Clear();
            _entitiesByEntityState.Clear();
            _nextUpdateByEntityState.Clear();
            _lastUpdateByEntityState.Clear();
        }

        /// <summary>
        /// Moves an entity between groups after its EntityState has already been replaced: oldState
        /// is the state it had before, and the entity itself supplies the new one. The old group
        /// must exist, since the indexer throws otherwise, and must contain the entity, or
        /// NotImplementedException is thrown. Callers therefore capture the old state before
        /// calling SetStatus, UpdateInventory or assigning EntityState, as Run does.
        /// </summary>
        internal void SetSingleEntityState(EntityState oldState, Entity targetEntity)
        {
            var index = _entitiesByEntityState[oldState].IndexOf(targetEntity);
            if (index != -1)
            {
                _entitiesByEntityState[oldState].RemoveAt(index);
                // Same cleanup as in RemoveEntity, so predicted times never outlive their group.
                if(_entitiesByEntityState[oldState].Count == 0)
                {
                    _entitiesByEntityState.Remove(oldState);
                    _nextUpdateByEntityState.Remove(oldState);
                    _lastUpdateByEntityState.Remove(oldState);
                }
                // Catches up the destination group before joining it, for the same reason as in
                // AddEntity: otherwise the arriving entity would be handed the time that group
                // still owes.
                if(_entitiesByEntityState.ContainsKey(targetEntity.EntityState) && _lastUpdateByEntityState.ContainsKey(targetEntity.EntityState) && _lastUpdateByEntityState[targetEntity.EntityState] < CurrentTime.CurrentTime)
                {
                    UpdateOnlySingleState(targetEntity.EntityState);
                }
                if (!_entitiesByEntityState.ContainsKey(targetEntity.EntityState))
                {
                    _entitiesByEntityState[targetEntity.EntityState] = new List<Entity>() { targetEntity };
                }
                else
                {
                    _entitiesByEntityState[targetEntity.EntityState].Add(targetEntity);
                }
            }
            else
            {
                throw (new NotImplementedException("Could not find entity"));
            }
        }

        /// <summary>
        /// Builds one Plot per BasePlot with each cell holding a new entity of the plot's default
        /// type, owned by c unless the plot has an NPC owner, and adds every cell entity through
        /// AddEntity. Each base plot needs a SpawnIds entry whose FirstSpawnId equals its FirstId,
        /// because the cell positions read that entry's Position and Scene. Calling this twice
        /// throws, as the same cell ids would be added again.
        /// </summary>
        internal void InitializePlots(Character c)
        {
            foreach(var plot in BasePlot.BasePlotsById.Values)
            {
                SpawnerInfo plotInfo = null;
                foreach (var info in GameData.Instance.SpawnIds.Infos)
                {
                    if (info.FirstSpawnId == plot.FirstId)
                    {
                        plotInfo = info;
                        break;
                    }
                }
                Plot p = new Plot(plot);
                // Cell ids are consecutive from the plot's first id in row order, z outer and x
                // inner; UpdateSingleState and LoadFromSaveFileData rely on cell (x, z) having id
                // first + x + z × DimensionX.
                long id = p.GetFirstId();
                BaseEntity dirt = BaseEntity.BaseEntityById[p.Base.DefaultEntity];
                p.Entities = new Entity[p.Base.DimensionZ][];
                p.Destinations = new UnityDestination[p.Base.DimensionZ][];
                p.Floor = new Entity[p.Base.DimensionZ][];
                // Wall slots number DimensionZ + DimensionX + DimensionZ, so a plot 4 wide and 3
                // deep gets 10; LoadFromSaveFileData sizes walls the same way.
                p.Walls = new Entity[p.Base.DimensionZ + p.Base.DimensionX + p.Base.DimensionZ];
                Dictionary<string, long>  defaultStatus = null;
                // A null owner keeps cells of NPC-owned plots out of c's OwnedEntities.
                var owner = (p.Base.NPCOwner ? null : c);
                for (int z = 0; z < p.Base.DimensionZ; z++)
                {
                    p.Destinations[z] = new UnityDestination[p.Base.DimensionX];
                    p.Entities[z] = new Entity[p.Base.DimensionX];
                    p.Floor[z] = new Entity[p.Base.DimensionX];
                    for (int x = 0; x < p.Base.DimensionX; x++)
                    {
                        if (plot.RemovedCoordinates.Contains(new Tuple<int, int>(x, z)))
                        {
                            // A removed cell still consumes its id so numbering stays aligned:
                            // with first id 1000 and DimensionX 5, cell (2, 1) gets 1007 even when
                            // cell (0, 0) was removed.
                            id++;
                            continue;
                        }
                        var entity = new Entity(dirt, id, owner, p, null) { NeedsLocation = true, SpawnArea = p.Base.Name, SpawnerId = p.Base.Id, SpawnerPlot = p };
                        if(owner != null)
                        {
                            owner.OwnedEntities.Add(entity);
                        }
                        // The plot's status overlay is built once, from the first placed cell's
                        // status with the plot's DefaultStatus entries written over it, and then
                        // applied to every later cell of the same plot. When DefaultStatus is
                        // empty no cell gets SetStatus.
                        if(p.Base.DefaultStatus.Count > 0 && defaultStatus == null)
                        {
                            defaultStatus = entity.EntityState.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                            foreach (var kvp in p.Base.DefaultStatus)
                            {
                                defaultStatus[kvp.Key] = kvp.Value;
                            }
                            entity.SetStatus(defaultStatus);
                        }
                        else if(defaultStatus != null)
                        {
                            entity.SetStatus(defaultStatus);
                        }
                        p.Entities[z][x] = entity;
                        // Destinations are not saved; LoadFromSaveFileData rebuilds them with the
                        // same name pattern and centre position. The cell centre is
                        // plotInfo.Position plus ((x + 0.5) × PlotOffset, 0, (z + 0.5) ×
                        // PlotOffset): with PlotOffset 2, cell x 0, z 1 sits at offset (1, 0, 3).
                        var d = new UnityDestination()
                        {
                            Allowances = FLAGGED_LOCATION_ALLOWANCES.NONE,
                            AlternateIdles = new AlternateIdle[]{ },
                            Animations = new DestinationAnimations[] { },
                            Facing = Facing.EITHER,
                            IdleAnimation = -1,
                            IdleItemGroup = ItemGroup.NONE,
                            IdleItemGroup2 = ItemGroup.NONE,
                            IdleItemId = -1,
                            IdleItemId2 = -1,
                            IdleMaxTime = 0,
                            IdleMinTime = 0,
                            IdleTypeOverride = -1,
                            IsTransition = false,
                            Name = string.Format("Plot{0}:{1},{2}", p.Base.Id, z,x),
                            OffGrid = false,
                            Position = plotInfo.Position + new UnityEngine.Vector3((x + .5f) * GameData.Instance.PlotOffset, 0, (z + .5f) * GameData.Instance.PlotOffset),
                            Scene = plotInfo.Scene,
                            Tags = null,
                            TransitionScene = string.Empty,
                            OnPlot = true
                        };
                        p.Destinations[z][x] = d;
                        entity.Destination = p.Destinations[z][x];
                        // Plain AddEntity, so an id already used by another entity throws here.
                        AddEntity(entity);
                        id++;
                    }
                }
                _plots.Add(p);
            }
        }

        /// <summary>
        /// Advances the clock by step seconds through a loop of variable sub-steps. Each sub-step
        /// is capped at the time still owed to step, so the clock never passes oldTime + step;
        /// within one sub-step, schedule work, character updates, entity updates, the midnight
        /// pass, deaths and the daily weather roll happen in that order. r drives the random
        /// choices except catch-up updates, which create their own Random.
        /// </summary>
        public void Run(Int64 step, Random r)
        {
            Int64 oldTime = _currentTime.CurrentTime;
            while (_currentTime.CurrentTime - oldTime < step)
            {
                // A weather change made at the end of the previous sub-step, or by a caller, is
                // noticed here; the flag forces every entity group to update this sub-step so
                // weather conditions are checked again.
                bool weatherChanged = false;
                if(_oldWeather != Weather)
                {
                    weatherChanged = true;
                    _oldWeather = Weather;
                }
                bool scheduleChanged = false;
                // Finds the schedule block containing the time of day. A block with start below
                // end is a plain range; one with start above end wraps past midnight, as Sleep
                // from 22:00 to 06:00 does, so 23:00 (82800 s) and 05:00 (18000 s) both fall in
                // Sleep. scheduleChanged is set only when the block index differs from
                // lastSchedule.
                int time = _currentTime.GetTimeOfDay();
                for (int i = 0; i < schedule.Count; i++ )
                {
                    var scheduleItem = schedule[i];
                    if((scheduleItem.Item2 < scheduleItem.Item3 && time >= scheduleItem.Item2 && time < scheduleItem.Item3) ||
                        (scheduleItem.Item2 > scheduleItem.Item3 && (time >= scheduleItem.Item2 || time < scheduleItem.Item3)))
                    {
                        if(lastSchedule == i)
                        {
                            break;
                        }
                        scheduleChanged = true;
                        lastSchedule = i;
                        break;
                    }
                }
                // The first sub-step of a new simulation always counts as a block change so
                // dummies are programmed at once; first is then cleared, and it is saved so a
                // loaded game does not repeat this.
                if(first)
                {
                    first = scheduleChanged = true;
                    first = false;
                }

                int timeOfDay = _currentTime.GetTimeOfDay();

                // Collects the current block's tag, the following block's tag, its start as a time
                // of day in timeLeft, and its index. At 12:00 this gives Work, then Eat starting
                // at 64800 with index 3. When the current block is the last entry, the following
                // one wraps to the first: at 20:00 Relax gives Sleep starting at 79200, index 0,
                // and notLast becomes true.
                List<string> nowTags = new List<string>();
                List<string> postTags = new List<string>();
                long timeLeft = 0;

                int priorScheduleIndex = 0;
                bool start = false;
                bool notLast = false;
                foreach (var scheduleItem in schedule)
                {
                    if (start)
                    {
                        postTags.Add(scheduleItem.Item1);
                        timeLeft = scheduleItem.Item2;
                        priorScheduleIndex = schedule.IndexOf(scheduleItem);
                        start = false;
                    }
                    else if (scheduleItem.Item2 < scheduleItem.Item3)
                    {
                        if (scheduleItem.Item2 <= timeOfDay && timeOfDay < scheduleItem.Item3)
                        {
                            nowTags.Add(scheduleItem.Item1);
                            start = true;
                        }
                    }
                    else if (scheduleItem.Item2 <= timeOfDay || timeOfDay < scheduleItem.Item3)
                    {
                        nowTags.Add(scheduleItem.Item1);
                        start = true;
                    }
                }
                if (start)
                {
                    postTags.Add(schedule[0].Item1);
                    timeLeft = schedule[0].Item2;
                    notLast = true;
                }
                // On a block change, dummies stop following a block they had switched to early, so
                // they take the new block's tags.
                if (scheduleChanged)
                {
                    foreach (var bill in _dummyBills)
                    {
                        if (CurrentSchedule.ContainsKey(bill))
                        {
                            CurrentSchedule.Remove(bill);
                        }
                    }
                }
                var moveDestinations = new Dictionary<Character, UnityDestination>();
                // tagsToUse starts as the current block's tags; a dummy uses the next block's tags
                // instead once its Preschedule time has passed or it already switched earlier.
                foreach (var bill in _dummyBills)
                {
                    var tagsToUse = nowTags;
                    bool forceStart = false;
                    // Preschedule holds the absolute time a dummy must leave to reach its
                    // next-block task on time. Once that time has passed, with an extra comparison
                    // against the last block's start when the current block is the last entry, the
                    // dummy enters CurrentSchedule, is forced to reprogram and gets the next
                    // block's tags; the entry is removed so this happens once.
                    if (Preschedule.ContainsKey(bill))
                    {
                        if ((notLast && Preschedule[bill] < CurrentTime.CurrentTime && CurrentTime.CurrentTime < schedule[schedule.Count-1].Item2) ||
                            (!notLast && Preschedule[bill] < CurrentTime.CurrentTime))
                        {
                            CurrentSchedule[bill] = priorScheduleIndex;
                            Preschedule.Remove(bill);
                            forceStart = true;
                            tagsToUse = postTags;
                        }
                    }
                    // A dummy that already switched keeps the next block's tags until the block
                    // actually changes and CurrentSchedule is cleared.
                    if(CurrentSchedule.ContainsKey(bill))
                    {
                        tagsToUse = postTags;
                    }
                    // Only active characters are reprogrammed: those that are idle, those whose
                    // block changed, or those forced into the next block; one on a queued walk to
                    // its slot's place gets there first, the player's household keeps to its
                    // day's plan (what they own lies at their old homes), and so does one an
                    // illness keeps in bed.
                    if (_characters.Contains(bill) && (bill.CurrentTask == null || scheduleChanged || forceStart) && !GameData.Instance.OnTheirWay(bill) && !(GameData.Instance.CharacterToHouses.ContainsKey(bill) && GameData.Instance.CharacterToHouses[bill] == GameData.Instance.PlayerHouse) && !GameData.Instance.Diseases.Any(d => d.Character == bill && d.Bedridden))
                    {
                        // The running task is cancelled before a new program replaces it, and
                        // stays cancelled even when no qualifying task is found.
                        bill.CancelTask();
                        List<BaseTask> tasksToUse = new List<BaseTask>();
                        var possibilities = bill.TasksWithRequirementsMet(this);
                        // A task qualifies when it carries the Dummy tag, shares a tag with
                        // tagsToUse and some owned entity matches it. It is added once per
                        // matching entity, which weights the random pick: a task matching three
                        // owned entities is chosen three times as often as one matching a single
                        // entity.
                        foreach (var task in possibilities)
                        {
                            if (task.Tags != null && tagsToUse.Intersect(task.Tags).Any() && task.Tags.Contains("Dummy"))
                            {
                                foreach (var entity in bill.OwnedEntities)
                                {
                                    if (bill.EntityMatchesTask(task, entity.EntityState))
                                    {
                                        tasksToUse.Add(task);
                                    }
                                }
                            }
                        }
                        if (tasksToUse.Count == 0)
                        {
                            bill.TasksWithRequirementsMet(this);
                        }
                        if (tasksToUse.Count > 0)
                        {
                            var task = tasksToUse[r.Next(tasksToUse.Count)];
                            var programs = new List<Tuple<BaseTask, Dictionary<int, StaticItem>, Entity, UnityDestination>>();
                            // TaskItems maps each item slot to its candidate items for the current
                            // month; one candidate per slot is picked uniformly, so every
                            // candidate list must be non-empty.
                            var taskItems = bill.TaskItems(task, _currentTime.GetMonth());
                            var targets = new Dictionary<int, StaticItem>();
                            foreach (var kvp in taskItems)
                            {
                                targets[kvp.Key] = kvp.Value[r.Next(kvp.Value.Count)];
                            }
                            // Only tasks with an entity requirement produce programs; for any
                            // other task ProgramNextTasks receives an empty list after the
                            // cancellation above.
                            if (task.Requirements != null && task.Requirements.EntityRequirement != null)
                            {
                                List<Entity> possibleEntities = new List<Entity>();
                                foreach (var entity in bill.OwnedEntities)
                                {
                                    if (bill.EntityMatchesTask(task, entity.EntityState))
                                    {
                                        possibleEntities.Add(entity);
                                    }
                                }
                                // The qualifying filter above already found a matching owned
                                // entity, so this list is not empty; one is targeted at random.
                                var requiredEntity = possibleEntities[r.Next(possibleEntities.Count)];
                                var location = bill.Location;
                                // When the dummy is farther than 0.1 from the target, a Move is
                                // queued first and the target remembered in moveDestinations,
                                // which the look-ahead below uses as the walk's end point.
                                if (_atlas.Distance(location, requiredEntity.Destination, bill.Allowances).Item1 > .1f)
                                {
                                    moveDestinations[bill] = requiredEntity.Destination;
                                    programs.Add(new Tuple<BaseTask, Dictionary<int, StaticItem>, Entity, UnityDestination>(BaseTask.Move, new Dictionary<int, StaticItem>(), null, requiredEntity.Destination));
                                }
                                programs.Add(new Tuple<BaseTask, Dictionary<int, StaticItem>, Entity, UnityDestination>(task, targets, requiredEntity, null));
                            }
                            ((ProgrammableArtificialIntelligence)bill.Mind).ProgramNextTasks(programs);
                        }
                    }
                }

                // Walkaround characters wander: an idle one gets a Move to a random destination of
                // the Section_01 scene, set directly as its CurrentTask, and travel is started in
                // the atlas. The scene must exist, since indexing an empty pick throws.
                foreach (var bill in _walkaroundBills)
                {
                    if(bill.CurrentTask == null)
                    {
                        var locKey = _atlas.DestinationsBySceneAndName.Keys;
                        var locKeyStrings = locKey.Where(name => name == "Section_01").ToArray();
                        var locKeyString = locKeyStrings[r.Next(locKeyStrings.Length)];
                        var locDict = _atlas.DestinationsBySceneAndName[locKeyString].Values;
                        var locDestArray = locDict.ToArray();
                        var locDest = locDestArray[r.Next(locDestArray.Length)];
                        bill.CurrentTask = new CurrentTask()
                        {
                            BaseTask = BaseTask.Move,
                            Destination = locDest,
                            Status = new Dictionary<string,string>(),
                            TargetEntity = null,
                            Targets = new Dictionary<int,Item>()
                        };
                        _atlas.StartTravel(bill.Location, locDest, bill.Allowances);
                    }
                }

                // Look-ahead for dummies sent walking during this block change: a random
                // next-block task is chosen only to find where its entity stands, and the travel
                // time from the walk's end to there decides how early the dummy must leave. The
                // task itself is not programmed here.
                if (scheduleChanged)
                {
                    foreach (var bill in _dummyBills)
                    {
                        if (CurrentSchedule.ContainsKey(bill))
                        {
                            CurrentSchedule.Remove(bill);
                        }
                        if (moveDestinations.ContainsKey(bill))
                        {
                            var tasksToUse = new List<BaseTask>();
                            foreach (var task in bill.TasksWithRequirementsMet(this))
                            {
                                if (task.Tags != null && postTags.Intersect(task.Tags).Any() && task.Tags.Contains("Dummy"))
                                {
                                    foreach (var entity in bill.OwnedEntities)
                                    {
                                        if (bill.EntityMatchesTask(task, entity.EntityState))
                                        {
                                            tasksToUse.Add(task);
                                        }
                                    }
                                }
                            }
                            if (tasksToUse.Count > 0)
                            {
                                var task = tasksToUse[r.Next(tasksToUse.Count)];
                                var taskItems = bill.TaskItems(task, _currentTime.GetMonth());
                                var targets = new Dictionary<int, StaticItem>();
                                foreach (var kvp in taskItems)
                                {
                                    targets[kvp.Key] = kvp.Value[r.Next(kvp.Value.Count)];
                                }
                                if (task.Requirements != null && task.Requirements.EntityRequirement != null)
                                {
                                    List<Entity> possibleEntities = new List<Entity>();
                                    foreach (var entity in bill.OwnedEntities)
                                    {
                                        if (bill.EntityMatchesTask(task, entity.EntityState))
                                        {
                                            possibleEntities.Add(entity);
                                        }
                                    }
                                    var requiredEntity = possibleEntities[r.Next(possibleEntities.Count)];
                                    var location = moveDestinations[bill];
                                    var distance = _atlas.Distance(location, requiredEntity.Destination, bill.Allowances).Item1;
                                    if (distance > .1f)
                                    {
                                        // Leaving time = start of today (now minus time of day) +
                                        // the next block's start − travel time (distance /
                                        // CharacterSpeed). Example: next block at 64800, distance
                                        // 300, speed 2: the dummy leaves at 64650 seconds into
                                        // today.
                                        Preschedule[bill] = CurrentTime.CurrentTime - timeOfDay + timeLeft - (long)(distance / bill.CharacterSpeed);
                                    }
                                    else
                                    {
                                        // Within 0.1 there is no travel, so any earlier leaving
                                        // time is dropped.
                                        if(Preschedule.ContainsKey(bill))
                                        {
                                            Preschedule.Remove(bill);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Starts as the time still owed to step: with step 600 and 250 already run, 350.
                // Every later cap can only lower it.
                Int64 minTimeLeft = Math.Max(0,oldTime - _currentTime.CurrentTime + step);
                // Each character reports how long until it next needs an update; the shortest such
                // wait bounds the sub-step.
                for (var i = 0; i < _characters.Count; i++)
                {
                    var timeCheck = _characters[i].NextUpdate(_currentTime, true);
                    if (minTimeLeft > timeCheck)
                    {
                        minTimeLeft = timeCheck;
                    }
                }
                // Seconds until the next block starts, wrapped into one day: at 20:00 (72000) with
                // the next block at 22:00 (79200), (79200 − 72000 + 86400) mod 86400 = 7200.
                // Capping here makes a sub-step end exactly on a block boundary.
                Int64 untilNextBlock = (timeLeft - timeOfDay + 24 * 60 * 60) % (24 * 60 * 60);
                if (timeLeft > 0 && minTimeLeft > untilNextBlock)
                {
                    minTimeLeft = untilNextBlock;
                }
                // A group with a cached next time bounds the sub-step by its distance from now,
                // unless the cache is -1. A group with no cache gets a prediction computed and
                // cached, but only when its base has both ConditionalChanges and Deltas; other
                // groups stay uncached and are looked at again next sub-step.
                foreach (var nextUpdateKvp in _entitiesByEntityState)
                {
                    if (_nextUpdateByEntityState.ContainsKey(nextUpdateKvp.Key))
                    {
                        var tempTime = _nextUpdateByEntityState[nextUpdateKvp.Key];
                        if(tempTime != -1 && tempTime - _currentTime.CurrentTime <= minTimeLeft)
                        {
                            minTimeLeft = tempTime - _currentTime.CurrentTime;
                        }
                    }
                    else
                    {
                        var tempKey = nextUpdateKvp.Key;
                        Int64 nextTime = -1;
                        if (nextUpdateKvp.Value.Count > 0 && tempKey.Base.ConditionalChanges != null && tempKey.Base.Deltas != null)
                        {
                            // Per-second rate of each status that has a delta: literal values
                            // (Which 0) plus current status values named by SourceKey. Unlike
                            // condition targets, these sources are read from Status, not from the
                            // base's ValuesLong.
                            var tempStatus = new Dictionary<string,Int64>();
                            foreach(var eventDelta in tempKey.Base.Deltas)
                            {
                                Int64 perSecond = 0;
                                foreach(var valueOrSource in eventDelta.Value)
                                {
                                    if(valueOrSource.Which == 0)
                                        perSecond += valueOrSource.Value;
                                    else
                                        perSecond += tempKey.Status[valueOrSource.SourceKey];
                                }
                                tempStatus[eventDelta.Key] = perSecond;
                            }
                            // A conditional change fires only when all its conditions hold, so its
                            // wait is the longest wait among its conditions; -1 means it cannot be
                            // reached by time alone and ends the scan of that change. The group's
                            // next time is the shortest wait among its changes.
                            foreach (var eventChange in tempKey.Base.ConditionalChanges)
                            {
                                Int64 tempConditionalTime = 0;
                                foreach(var cond in eventChange.Key)
                                {
                                    if(cond.Type == ConditionalType.STATUS)
                                    {
                                        // A status missing from the state falls back to the base's
                                        // DefaultStatus; missing from both throws.
                                        Int64 targetValue;
                                        if (!tempKey.Status.ContainsKey(cond.StatusName))
                                        {
                                            if (tempKey.Base.DefaultStatus.ContainsKey(cond.StatusName))
                                            {
                                                targetValue = tempKey.Base.DefaultStatus[cond.StatusName];
                                            }
                                            else
                                            {
                                                throw new Exception("Entity " + tempKey.Base.Name + " does not have status " + cond.StatusName);
                                            }
                                        }
                                        else
                                        {
                                            targetValue = tempKey.Status[cond.StatusName];
                                        }

                                        Int64 target;
                                        if(cond.ValueOrSource.Which == 0)
                                        {
                                            target = cond.ValueOrSource.Value;
                                        }
                                        else
                                        {
                                            target = tempKey.Base.ValuesLong[cond.ValueOrSource.SourceKey];
                                        }
                                        // An unmet status condition: LessThanOrEqual needs value ≤
                                        // target, otherwise value > target, hence the extra 1.
                                        // Example: value 10, target 50, not LessThanOrEqual, rate
                                        // 4: needed is 41 and the wait is
                                        // Character.DivideRoundUp(41, 4). A wait of zero or less,
                                        // or no rate for that status, is treated as unreachable
                                        // (-1).
                                        if ((cond.LessThanOrEqual && targetValue > target) || (!cond.LessThanOrEqual && targetValue <= target))
                                        {
                                            if (tempStatus.ContainsKey(cond.StatusName) && tempStatus[cond.StatusName] != 0)
                                            {
                                                var needed = target - targetValue;
                                                if (!cond.LessThanOrEqual)
                                                    needed++;
                                                Int64 add = Character.DivideRoundUp(needed , tempStatus[cond.StatusName]);

                                                if(add > 0)
                                                {
                                                    tempConditionalTime = tempConditionalTime > add ? tempConditionalTime : add;
                                                }
                                                else
                                                {
                                                    tempConditionalTime = -1;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                tempConditionalTime = -1;
                                                break;
                                            }
                                        }
                                    }
                                    else if(cond.Type == ConditionalType.TIME)
                                    {
                                        // A LessThanOrEqual time condition holds at every second
                                        // except the target (see UpdateSingleState), so the wait
                                        // is one second when the clock sits exactly on it.
                                        if (cond.LessThanOrEqual)
                                        {
                                            Int64 targetTime;
                                            if(cond.ValueOrSource.Which == 0)
                                            {
                                                targetTime = cond.ValueOrSource.Value;
                                            }
                                            else
                                            {
                                                targetTime = tempKey.Base.ValuesLong[cond.ValueOrSource.SourceKey];
                                            }
                                            var diff = targetTime == time ? 1 : 0;
                                            if (diff > 0)
                                            {
                                                tempConditionalTime = tempConditionalTime > diff ? tempConditionalTime : diff;
                                            }
                                        }
                                        else
                                        {
                                            // The other kind holds only at the exact target
                                            // second, so the wait is the seconds until that time
                                            // of day, wrapping past midnight: at 06:00 (21600)
                                            // with target 05:00 (18000), −3600 + 86400 = 82800. A
                                            // wait of 0 means it holds now.
                                            Int64 targetTime;
                                            if (cond.ValueOrSource.Which == 0)
                                            {
                                                targetTime = cond.ValueOrSource.Value;
                                            }
                                            else
                                            {
                                                targetTime = tempKey.Base.ValuesLong[cond.ValueOrSource.SourceKey];
                                            }
                                            var diff = targetTime - time;
                                            if (diff < 0)
                                            {
                                                diff += 24 * 60 * 60;
                                            }
                                            if(diff > 0)
                                            {
                                                tempConditionalTime = tempConditionalTime > diff ? tempConditionalTime : diff;
                                            }
                                        }
                                    }
                                    else if(cond.Type == ConditionalType.WEATHER)
                                    {
                                        // A weather condition not met now is treated as
                                        // unreachable; after a weather change the forced update
                                        // checks it again. A RAIN condition is also met by STORMY
                                        // weather.
                                        if (cond.StatusName != WeatherToString[Weather] && (cond.StatusName != WeatherToString[WeatherType.RAIN] || Weather != WeatherType.STORMY))
                                        {
                                            tempConditionalTime = -1;
                                            break;
                                        }
                                    }
                                    else if(cond.Type == ConditionalType.SEASON)
                                    {
                                        Int64 season = 0;
                                        if(cond.ValueOrSource.Which == 0)
                                        {
                                            season = cond.ValueOrSource.Value;
                                        }
                                        else
                                        {
                                            season = tempKey.Base.ValuesLong[cond.ValueOrSource.SourceKey];
                                        }
                                        // == binds tighter than ^, so this reads (season == month)
                                        // XOR LessThanOrEqual: a plain season condition holds in
                                        // its month, a LessThanOrEqual one in any other month, and
                                        // a holding condition moves on to the next.
                                        if(season == _currentTime.GetMonth() ^ cond.LessThanOrEqual)
                                        {
                                            continue;
                                        }
                                        // These waits count months as 21-day spans of an 84-day
                                        // cycle. A LessThanOrEqual condition becomes true when the
                                        // current month ends; otherwise the wait runs to the start
                                        // of the target month: at day 10 of the cycle with season
                                        // 2, 42 − 10 = 32 days, wrapping by 84 days if already
                                        // past. The break skips this change's remaining
                                        // conditions.
                                        if (cond.LessThanOrEqual)
                                        {
                                            var currentTime = 21 * 24 * 60 * 60 - _currentTime.CurrentTime % (21 * 24 * 60 * 60);
                                            tempConditionalTime = tempConditionalTime > currentTime ? tempConditionalTime : currentTime;
                                        }
                                        else
                                        {
                                            var currentTime = _currentTime.CurrentTime % (84 * 24 * 60 * 60);
                                            var targetTime = 21 * 24 * 60 * 60 * season - currentTime;
                                            if(targetTime < 0)
                                            {
                                                targetTime += 84 * 24 * 60 * 60;
                                            }
                                            tempConditionalTime = tempConditionalTime > targetTime ? tempConditionalTime : targetTime;
                                        }
                                        break;
                                    }
                                    else if (cond.Type == ConditionalType.PERK)
                                    {
                                        Int64 perk = 0;
                                        if (cond.ValueOrSource.Which == 0)
                                        {
                                            perk = cond.ValueOrSource.Value;
                                        }
                                        else
                                        {
                                            perk = tempKey.Base.ValuesLong[cond.ValueOrSource.SourceKey];
                                        }
                                        // An unmet perk or blessing condition is treated as
                                        // unreachable (-1), so the change gets no predicted time.
                                        if(!GameData.Instance.HasPerk((int)perk))
                                        {
                                            tempConditionalTime = -1;
                                            break;
                                        }
                                    }
                                    else if (cond.Type == ConditionalType.BLESSING)
                                    {
                                        Int64 blessing = 0;
                                        if (cond.ValueOrSource.Which == 0)
                                        {
                                            blessing = cond.ValueOrSource.Value;
                                        }
                                        else
                                        {
                                            blessing = tempKey.Base.ValuesLong[cond.ValueOrSource.SourceKey];
                                        }
                                        if(!GameData.Instance.HasBlessing((int)blessing))
                                        {
                                            tempConditionalTime = -1;
                                            break;
                                        }
                                    }
                                }
                                // A wait of 0 means the change can fire now, which makes this
                                // sub-step zero-length so the entity update applies it right away.
                                if (tempConditionalTime != -1 && minTimeLeft > tempConditionalTime)
                                {
                                    minTimeLeft = tempConditionalTime;
                                }
                                if(tempConditionalTime != -1)
                                {
                                    if (nextTime == -1)
                                    {
                                        nextTime = tempConditionalTime;
                                    }
                                    else if (tempConditionalTime < nextTime)
                                    {
                                        nextTime = tempConditionalTime;
                                    }
                                }
                            }
                            // Caches the prediction as an absolute time, or -1, and marks the
                            // group current, so UpdateSingleState later adds only the time elapsed
                            // from now.
                            if (nextTime == -1)
                            {
                                _nextUpdateByEntityState[nextUpdateKvp.Key] = -1;
                                _lastUpdateByEntityState[nextUpdateKvp.Key] = _currentTime.CurrentTime;
                            }
                            else
                            {
                                _nextUpdateByEntityState[nextUpdateKvp.Key] = _currentTime.CurrentTime + nextTime;
                                _lastUpdateByEntityState[nextUpdateKvp.Key] = _currentTime.CurrentTime;
                            }
                        }
                    }
                }
                // Seconds left in the day; capping here lands a sub-step on midnight, which the
                // midnight pass detects as midnightTime == minTimeLeft. At 23:30 (84600) it is
                // 1800.
                Int64 midnightTime = 24 * 60 * 60 - time;
                if(midnightTime < minTimeLeft)
                {
                    minTimeLeft = midnightTime;
                }
                minTimeLeft = Math.Max(minTimeLeft, 0);
                List<Character> deathCharacters = new List<Character>();
                List<Entity> tempChildren = new List<Entity>();
                for (var i = 0; i < _characters.Count; i++)
                {
                    tempChildren.Clear();
                    // Characters are updated by the sub-step length; any whose current task ends
                    // as Death is queued for the death handling after the midnight pass.
                    _characters[i].Update(_currentTime, minTimeLeft, r, this);
                    if (tempChildren.Count > 0)
                    {
                        foreach (var child in tempChildren)
                        {
                            AddEntity(child, true);
                        }
                    }
                    if (_characters[i].CurrentTask != null && (_characters[i].CurrentTask.BaseTask == BaseTask.Death))
                    {
                        deathCharacters.Add(_characters[i]);
                    }
                }

                // Entities advance by the same sub-step length; a weather change forces every
                // group to update rather than only those due.
                UpdateEntities(r, minTimeLeft, weatherChanged);
                // The midnight pass runs when this sub-step ends at midnight, and once on the very
                // first sub-step (_firstSpawn) so initial spawns appear. On that first pass
                // inventory aging, animal feeding, breeding and production are skipped, while
                // animal aging, the death checks and spawning still run.
                if(_firstSpawn || midnightTime == minTimeLeft)
                {
                    if(!_firstSpawn && !GameData.Instance.ItemDecayOff)
                    {
                        for (int i = 0; i < Characters.Count; i++)
                        {
                            Characters[i].AgeInventory();
                        }
                        for (int i = 0; i < Entities.Count; i++)
                        {
                            // Containers tagged AgeContents and Icebox with Ice above 0 spend one
                            // Ice per night instead of aging their contents. The old state is
                            // captured before SetStatus so SetSingleEntityState can move the
                            // entity to its new group.
                            if (Entities[i].EntityState.Base.HasInventory && Entities[i].EntityState.Base.Tags.Contains("AgeContents") && Entities[i].EntityState.Base.Tags.Contains("Icebox") && Entities[i].EntityState.Status.ContainsKey("Ice") && Entities[i].EntityState.Status["Ice"] > 0)
                            {
                                EntityState oldState = Entities[i].EntityState;
                                var newStatus = new Dictionary<string, Int64>(oldState.Status);
                                newStatus["Ice"]--;
                                Entities[i].SetStatus(newStatus);
                                SetSingleEntityState(oldState, Entities[i]);
                            }
                            else if (Entities[i].EntityState.Base.HasInventory && Entities[i].EntityState.Base.Tags.Contains("AgeContents"))
                            {
                                // MaxAmount from the base's Values caps each slot's stack during
                                // the repacking below, and it must parse as an integer.
                                var maxAmount = Int32.Parse(Entities[i].EntityState.Base.Values["MaxAmount"]);
                                var newInventory = new Dictionary<int, List<Tuple<StaticItem, int>>>();
                                // Rotten contents turn into this item, built from a fixed base
                                // item id.
                                var mold = new StaticItem(BaseItem.AllItemsById[24061], null);
                                int totalMold = 0;
                                foreach(var kvpInv in Entities[i].EntityState.Inventory)
                                {
                                    for (int j = 0; j < kvpInv.Value.Count; j++)
                                    {
                                        // Perishable entries age one night: any Freshness other
                                        // than 1 drops by one with the other stats kept. At
                                        // Freshness 1 an item with Quality 0 rots into mold unless
                                        // tagged NoRot, and an item with higher Quality is rebuilt
                                        // from its BaseStats with Quality one lower, so its other
                                        // stats return to their base values. Example: Freshness 1,
                                        // Quality 3 becomes an item of Quality 2 with base
                                        // Freshness.
                                        if(kvpInv.Value[j].Item1.BaseItem.Tags.Contains("Perishable"))
                                        {
                                            if (kvpInv.Value[j].Item1.Status["Freshness"] == 1)
                                            {
                                                if(kvpInv.Value[j].Item1.Status["Quality"] == 0)
                                                {
                                                    if (!kvpInv.Value[j].Item1.BaseItem.Tags.Contains("NoRot"))
                                                    {
                                                        totalMold += kvpInv.Value[j].Item2;
                                                    }
                                                }
                                                else
                                                {
                                                    var status = new Dictionary<string, Int64>(kvpInv.Value[j].Item1.BaseItem.BaseStats);
                                                    status["Quality"] = kvpInv.Value[j].Item1.Status["Quality"] - 1;
                                                    var si = new StaticItem(kvpInv.Value[j].Item1.BaseItem, status);

                                                    if(!newInventory.ContainsKey(kvpInv.Key))
                                                        newInventory[kvpInv.Key] = new List<Tuple<StaticItem, int>>();
                                                    newInventory[kvpInv.Key].Add(new Tuple<StaticItem, int>(si, kvpInv.Value[j].Item2));
                                                }
                                            }
                                            else
                                            {
                                                var status = new Dictionary<string, Int64>();
                                                foreach(var statusKvp in kvpInv.Value[j].Item1.Status)
                                                {
                                                    if(statusKvp.Key == "Freshness")
                                                    {
                                                        status[statusKvp.Key] = statusKvp.Value - 1;
                                                    }
                                                    else
                                                    {
                                                        status[statusKvp.Key] = statusKvp.Value;
                                                    }
                                                }
                                                var si = new StaticItem(kvpInv.Value[j].Item1.BaseItem, status);
                                                if (!newInventory.ContainsKey(kvpInv.Key))
                                                    newInventory[kvpInv.Key] = new List<Tuple<StaticItem, int>>();
                                                newInventory[kvpInv.Key].Add(new Tuple<StaticItem, int>(si, kvpInv.Value[j].Item2));
                                            }
                                        }
                                        else
                                        {
                                            if (!newInventory.ContainsKey(kvpInv.Key))
                                                newInventory[kvpInv.Key] = new List<Tuple<StaticItem, int>>();
                                            newInventory[kvpInv.Key].Add(kvpInv.Value[j]);
                                        }
                                    }
                                }
                                // Mold fills slots from 0 upward: an existing mold stack, judged
                                // by its first entry, is topped up to MaxAmount, an empty slot
                                // takes up to MaxAmount, and other slots are skipped. With
                                // MaxAmount 10 and 13 mold: slot 0 holding 8 mold takes 2, slot 1
                                // holding another item is skipped, empty slot 2 takes 10 and slot
                                // 3 the last 1.
                                int init = 0;
                                while (totalMold > 0)
                                {
                                    if (newInventory.ContainsKey(init) && newInventory[init][0].Item1.BaseItem.Id == mold.BaseItem.Id)
                                    {
                                        var tempAddition = newInventory[init][0].Item2 + totalMold > maxAmount ? maxAmount - newInventory[init][0].Item2 : totalMold;
                                        newInventory[init][0] = new Tuple<StaticItem, int>(mold, newInventory[init][0].Item2 + tempAddition);
                                        totalMold -= tempAddition;
                                    }
                                    else if(!newInventory.ContainsKey(init))
                                    {
                                        var tempAddition = Math.Min(totalMold, maxAmount);
                                        newInventory[init] = new List<Tuple<StaticItem, int>>() { new Tuple<StaticItem, int>(mold, tempAddition) };
                                        totalMold -= tempAddition;
                                    }
                                    init++;
                                }

                                // A slot whose first item is tagged Variable must hold a single
                                // quality; after the quality drops above, entries differing from
                                // the first entry's quality are lifted out, with j-- keeping the
                                // index on the entry that moved into place after RemoveAt, and
                                // placed again below.
                                var mismatched = new List<Tuple<StaticItem, int>>();
                                foreach (var slotKvp in newInventory)
                                {
                                    if (slotKvp.Value.Count > 1 && slotKvp.Value[0].Item1.BaseItem.Tags.Contains("Variable"))
                                    {
                                        var firstQuality = slotKvp.Value[0].Item1.Status["Quality"];
                                        for (int j = 1; j < slotKvp.Value.Count; j++)
                                        {
                                            if (slotKvp.Value[j].Item1.Status["Quality"] != firstQuality)
                                            {
                                                mismatched.Add(slotKvp.Value[j]);
                                                slotKvp.Value.RemoveAt(j);
                                                j--;
                                            }
                                        }
                                    }
                                }
                                // Each lifted stack goes to the lowest slot whose first entry has
                                // the same item and Quality and whose total is under MaxAmount,
                                // merging into an equal entry or appending, or else to the lowest
                                // empty slot, spilling over until all units are placed. With
                                // MaxAmount 10, 7 units meeting a matching slot that holds 6 add 4
                                // there, and the other 3 go to the next matching or empty slot.
                                foreach (var stray in mismatched)
                                {
                                    int remaining = stray.Item2;
                                    var strayQuality = stray.Item1.Status["Quality"];
                                    int slot = 0;
                                    while (remaining > 0)
                                    {
                                        if (newInventory.ContainsKey(slot) && newInventory[slot][0].Item1.BaseItem.Id == stray.Item1.BaseItem.Id && newInventory[slot][0].Item1.Status["Quality"] == strayQuality)
                                        {
                                            int stackTotal = 0;
                                            for (int k = 0; k < newInventory[slot].Count; k++)
                                            {
                                                stackTotal += newInventory[slot][k].Item2;
                                            }
                                            if (stackTotal < maxAmount)
                                            {
                                                if (stackTotal + remaining > maxAmount)
                                                {
                                                    int added = maxAmount - stackTotal;
                                                    remaining -= added;
                                                    bool merged = false;
                                                    for (int k = 0; k < newInventory[slot].Count; k++)
                                                    {
                                                        if (newInventory[slot][k].Item1.Equals(stray.Item1))
                                                        {
                                                            newInventory[slot][k] = new Tuple<StaticItem, int>(newInventory[slot][k].Item1, newInventory[slot][k].Item2 + added);
                                                            merged = true;
                                                            break;
                                                        }
                                                    }
                                                    if (!merged)
                                                    {
                                                        newInventory[slot].Add(new Tuple<StaticItem, int>(stray.Item1, added));
                                                    }
                                                }
                                                else
                                                {
                                                    bool merged = false;
                                                    if (newInventory[slot].Count > 0 && newInventory[slot][0].Item1.Equals(stray.Item1))
                                                    {
                                                        newInventory[slot][0] = new Tuple<StaticItem, int>(newInventory[slot][0].Item1, newInventory[slot][0].Item2 + remaining);
                                                        merged = true;
                                                    }
                                                    if (!merged)
                                                    {
                                                        newInventory[slot].Add(new Tuple<StaticItem, int>(stray.Item1, remaining));
                                                    }
                                                    remaining = 0;
                                                }
                                            }
                                        }
                                        else if (!newInventory.ContainsKey(slot))
                                        {
                                            int added = Math.Min(remaining, maxAmount);
                                            newInventory[slot] = new List<Tuple<StaticItem, int>>() { new Tuple<StaticItem, int>(stray.Item1, added) };
                                            remaining -= added;
                                        }
                                        slot++;
                                    }
                                }

                                // The rebuilt inventory goes into a new EntityState keeping base,
                                // status, owner and plot, each slot wrapped read-only; the entity
                                // is then regrouped from its captured old state.
                                var oldState = Entities[i].EntityState;
                                var newState = new EntityState(Entities[i].EntityState.Base, Entities[i].EntityState.Status, newInventory.ToDictionary(kvp => kvp.Key, kvp => (IReadOnlyList<Tuple<StaticItem, int>>)new ReadOnlyList<Tuple<StaticItem, int>>(kvp.Value)), Entities[i].EntityState.Owner, Entities[i].EntityState.Plot);
                                Entities[i].EntityState = newState;
                                SetSingleEntityState(oldState, Entities[i]);
                            }
                        }
                        
                    }
                    // Daily feeding for each building with animals: units of one fixed item, found
                    // in that building's entities of one fixed base id, are eaten one per animal,
                    // and null animal slots are ignored.
                    if(!_firstSpawn)
                    {
                        foreach(var kvp in GameData.Instance.BuildingInfos)
                        {
                            if (kvp.Value.Animals != null && kvp.Value.Animals.Count > 0)
                            {
                                List<Character> froggy = new List<Character>(kvp.Value.Animals.Where(kvp2 => kvp2 != null));
                                List<Character> takeLunch = new List<Character>();
                                List<Tuple<Entity, int, int>> places = new List<Tuple<Entity, int, int>>();
                                int numFrogLunch = 0;
                                foreach(var entityKvp in GameData.Instance.EntityScenes[kvp.Key].Entities)
                                {
                                    if(entityKvp.Value.EntityState.Base.Id == 24)
                                    {
                                        foreach(var stackKvp in entityKvp.Value.EntityState.Inventory)
                                        {
                                            if(stackKvp.Value.Count > 0 && stackKvp.Value[0].Item1.BaseItem.Id == 3319)
                                            {
                                                for (int s = 0; s < stackKvp.Value.Count; s++)
                                                {
                                                    numFrogLunch += stackKvp.Value[s].Item2;
                                                    places.Add(new Tuple<Entity, int, int>(entityKvp.Value, stackKvp.Key, s));
                                                }
                                            }
                                        }
                                    }
                                }
                                // At most one unit per animal is taken. With 5 animals and 3
                                // units, 3 animals picked at random eat and 2 go hungry; with at
                                // least as many units as animals, all eat and the surplus stays.
                                numFrogLunch = Math.Min(numFrogLunch, froggy.Count);
                                if(froggy.Count <= numFrogLunch)
                                {
                                    takeLunch = froggy;
                                    froggy = new List<Character>();
                                }
                                else
                                {
                                    for (int i = 0; i < numFrogLunch; i++)
                                    {
                                        var rmv = r.Next(froggy.Count);
                                        takeLunch.Add(froggy[rmv]);
                                        froggy.RemoveAt(rmv);
                                    }
                                }
                                
                                // Stacks are consumed in FreshnessComparer order across every
                                // place found.
                                places.Sort((x, y) =>
                                {
                                    return FreshnessComparer.Singleton.Compare(x.Item1.EntityState.Inventory[x.Item2][x.Item3].Item1, y.Item1.EntityState.Inventory[y.Item2][y.Item3].Item1);
                                });

                                // Consumption walks the sorted places: a stack larger than what is
                                // still to be eaten is reduced by that amount; otherwise
                                // UpdateInventory is called with null for its slot and the count
                                // carries on. Each change is followed by regrouping from the
                                // captured old state.
                                for (int i = 0; i < places.Count && numFrogLunch > 0; i++)
                                {
                                    var oldState = places[i].Item1.EntityState;
                                    var newState = places[i].Item1.EntityState.Inventory[places[i].Item2][places[i].Item3];
                                    if (newState.Item2 > numFrogLunch)
                                    {
                                        places[i].Item1.UpdateInventory(places[i].Item2, new Tuple<StaticItem, int>(newState.Item1, newState.Item2 - numFrogLunch));
                                        numFrogLunch = 0;
                                    }
                                    else
                                    {
                                        numFrogLunch -= newState.Item2;
                                        places[i].Item1.UpdateInventory(places[i].Item2, (List<Tuple<StaticItem, int>>)null);
                                    }
                                    SetSingleEntityState(oldState, places[i].Item1);
                                }

                                // Hungry animals lose a quarter of the third value of the Hunger
                                // range, which the fed branch uses as the Hunger cap, and an
                                // eighth of the third value of the Health range.
                                for (int i = 0; i < froggy.Count; i++)
                                {
                                    froggy[i].ChangeStat("Hunger", -Character.GetStatRange("Hunger").Item3/4);
                                    froggy[i].ChangeStat("Health", -Character.GetStatRange("Health").Item3/8);
                                }
                                // A fed animal gains an eighth of the Hunger cap; past the cap,
                                // Hunger is set to the cap and the overflow turns into Health in
                                // proportion. Example: cap 800 and Hunger 760: 760 + 100 exceeds
                                // 800 by 60, so with a Health third value of 400 the animal gains
                                // 400 × 60 / 800 = 30 Health and Hunger becomes 800.
                                for (int i = 0; i < takeLunch.Count; i++)
                                {
                                    if(takeLunch[i].GetStat("Hunger") + Character.GetStatRange("Hunger").Item3 / 8 >= Character.GetStatRange("Hunger").Item3)
                                    {
                                        takeLunch[i].ChangeStat("Health", (Character.GetStatRange("Health").Item3 )*(takeLunch[i].GetStat("Hunger") + Character.GetStatRange("Hunger").Item3 / 8 - Character.GetStatRange("Hunger").Item3)/ Character.GetStatRange("Hunger").Item3);

                                        takeLunch[i].SetStat("Hunger", Character.GetStatRange("Hunger").Item3);
                                    }
                                    else
                                    {
                                        takeLunch[i].ChangeStat("Hunger", Character.GetStatRange("Hunger").Item3 / 8);
                                    }
                                }

                                // Every animal in the building loses LoveDecay Love each night,
                                // clamped to LoveMin..LoveMax; an animal with no Love stat is read
                                // as LoveMin.
                                for (int i = 0; i < kvp.Value.Animals.Count; i++)
                                {
                                    if (kvp.Value.Animals[i] != null)
                                    {
                                        var loveTemp = kvp.Value.Animals[i].GetStat("Love", GameData.Instance.ConfigData.AnimalPrefabs.LoveMin);
                                        kvp.Value.Animals[i].SetStat("Love", Math.Clamp(loveTemp - GameData.Instance.ConfigData.AnimalPrefabs.LoveDecay, GameData.Instance.ConfigData.AnimalPrefabs.LoveMin, GameData.Instance.ConfigData.AnimalPrefabs.LoveMax));
                                    }
                                }
                            }
                        }
                    }
                    // Player-owned characters with a non-zero Type are handled as animals: each
                    // midnight pass, the first included, adds one day of seconds to Age and queues
                    // death when Age reaches DeathAge days or Hunger or Health is 0 or less.
                    // AnimalTypeToInfo must resolve the Type.
                    for (int c = 0; c < Characters.Count; c++)
                    {
                        if (Characters[c].Type != 0 && Characters[c].Owner == GameData.Instance.PlayerCharacter)
                        {
                            Characters[c].ChangeStat("Age", 24 * 60 * 60);
                            var animalPrefab = GameData.Instance.AnimalTypeToInfo[Characters[c].Type];
                            if (Characters[c].GetStat("Age") >= Characters[c].GetStat("DeathAge") * 24 * 60 * 60
                                || Characters[c].GetStat("Hunger") <= 0 || Characters[c].GetStat("Health") <= 0)
                            {
                                deathCharacters.Add(Characters[c]);
                            }
                            // Breeding happens only between AdultAge and OldAge days and never on
                            // the first pass. Pregnant counts down once per night; at 1 a baby is
                            // born when a house spot of the prefab's HouseType is open, otherwise
                            // the birth waits for a later night with Pregnant left at 1.
                            if(Characters[c].GetStat("Age") >= animalPrefab.AdultAge*24*60*60 && Characters[c].GetStat("Age") < animalPrefab.OldAge * 24 * 60 * 60 && !_firstSpawn)
                            {
                                if (Characters[c].HasStat("Pregnant"))
                                {
                                    if (Characters[c].GetStat("Pregnant") > 1)
                                    {
                                        Characters[c].ChangeStat("Pregnant", -1);
                                    }
                                    else
                                    {
                                        var opens = GameData.Instance.GetAvailableHouseSpots();
                                        if (Characters[c].Owner != GameData.Instance.PlayerCharacter || opens[animalPrefab.HouseType] > 0)
                                        {
                                            Character baby = new Character(GameData.GetLocalizedAnimalString(animalPrefab.Name)
                                                    , "Bill"
                                                    , r.Next(2) == 0 ? Gender.FEMALE : Gender.MALE
                                                    , new BlankArtificialIntellegence()){
                                                    FirstNameToken = animalPrefab.Name,
                                                    FirstNameTable = StringTableId.ANIMAL_STRINGS, 
                                                    Type = animalPrefab.Type
                                                       };
                                            baby.AddCondition(Condition.NoNeeds);

                                            baby.Owner = Characters[c].Owner;
                                            if(!baby.HasStat("Variation"))
                                                baby.SetStat("Variation", r.Next(animalPrefab.Variations.Length));
                                            // DeathAge is in days and falls in [OldAge,
                                            // OldestAge): OldAge 10 and OldestAge 14 give 10 to
                                            // 13, and r.Next needs OldestAge ≥ OldAge.
                                            baby.SetStat("DeathAge", animalPrefab.OldAge + r.Next(animalPrefab.OldestAge - animalPrefab.OldAge));
                                            // The baby joins AllCharacters and Characters but gets
                                            // no relationship row and no AI group list;
                                            // AddAnimalSpot then registers it with the mother
                                            // passed along.
                                            AllCharacters.Add(baby);
                                            Characters.Add(baby);
                                            Characters[c].RemoveStat("Pregnant");
                                            WriteDebugText(Characters[c].GivenName + " gave birth!");
                                            GameData.Instance.AddAnimalSpot(baby, Characters[c]);
                                        }
                                    }
                                }
                                else
                                {
                                    // Any other character with the same owner and Type counts as a
                                    // mate; the nightly chance is PregnacyChance scaled by
                                    // GameData.GetMultiplier(5), and a hit sets Pregnant to
                                    // GestationPeriod nights.
                                    bool potentialMate = false;
                                    for (int o = 0; o < Characters.Count; o++)
                                    {
                                        if (c != o && Characters[o].Owner == Characters[c].Owner && Characters[o].Type == Characters[c].Type)
                                        {
                                            potentialMate = true;
                                            break;
                                        }
                                    }
                                    if (potentialMate)
                                    {
                                        float percentChance = animalPrefab.PregnacyChance;
                                        percentChance *= GameData.Instance.GetMultiplier(5);
                                        if (r.NextDouble() < percentChance)
                                        {
                                            WriteDebugText(Characters[c].GivenName + " is pregnant.");
                                            Characters[c].SetStat("Pregnant", animalPrefab.GestationPeriod);
                                        }
                                    }
                                }
                            }
                            // Adult producers gain a random Product amount each night from
                            // ProductionRange, or from OldProductionRange from OldAge on; r.Next(y
                            // − x) + x gives x to y − 1, so a range of (300, 500) adds 300 to 499.
                            // Gains stop at 1000; then, when the prefab names a ProductInEntity,
                            // one batch goes into that entity in the animal's building and Product
                            // resets to 0.
                            if (animalPrefab.ProductItemId > 0 && Characters[c].GetStat("Age") >= animalPrefab.AdultAge * 24 * 60 * 60 && !_firstSpawn)
                            {
                                if (!Characters[c].HasStat("Product"))
                                {
                                    Characters[c].SetStat("Product", 0);
                                }
                                if(Characters[c].GetStat("Product") < 1000)
                                {
                                    Vector2Int tempProductRange = Characters[c].GetStat("Age") < animalPrefab.OldAge * 24 * 60 * 60 ?  animalPrefab.ProductionRange : animalPrefab.OldProductionRange;
                                    int newProduct = r.Next(tempProductRange.y - tempProductRange.x) + tempProductRange.x;
                                    Characters[c].ChangeStat("Product", newProduct);
                                }
                                if(Characters[c].GetStat("Product") >= 1000 && animalPrefab.ProductInEntity > 0)
                                {
                                    foreach(var kvp in GameData.Instance.BuildingInfos)
                                    {
                                        if (kvp.Value.Animals != null && kvp.Value.Animals.Contains(Characters[c]))
                                        {
                                            foreach(var kvp2 in GameData.Instance.EntityScenes[kvp.Key].Entities)
                                            {
                                                if (kvp2.Value.EntityState.Base.Id == animalPrefab.ProductInEntity)
                                                {
                                                    // Love at or above LoveSilver gives the silver
                                                    // quality level, at or above LoveGold the gold
                                                    // level; below silver the bonus is 0.
                                                    var tempLove = Characters[c].GetStat("Love", 0);
                                                    int movingUp = 0;
                                                    if(tempLove >= GameData.Instance.ConfigData.AnimalPrefabs.LoveSilver)
                                                    {
                                                        if (tempLove < GameData.Instance.ConfigData.AnimalPrefabs.LoveGold)
                                                        {
                                                            movingUp = GameData.Instance.ConfigData.AnimalPrefabs.LoveSilverLevel;
                                                        }
                                                        else
                                                        {
                                                            movingUp = GameData.Instance.ConfigData.AnimalPrefabs.LoveGoldLevel;
                                                        }
                                                    }
                                                    BaseItem baseItem = BaseItem.AllItemsById[animalPrefab.ProductItemId];
                                                    var baseStats = new Dictionary<string, Int64>();
                                                    StaticItem item;
                                                    // Products with both TrainSkill and TrainExp get a
                                                    // quality generated with the love bonus and award
                                                    // the player TrainExp in that skill; others are
                                                    // built with empty stats.
                                                    if (baseItem.Values.ContainsKey("TrainSkill") && baseItem.Values.ContainsKey("TrainExp"))
                                                    {
                                                        var tempQuality = GameData.Instance.ConfigData.SkillLevels.GenerateQuality(baseItem.Values["TrainSkill"], baseItem, movingUp);
                                                        foreach (var kvp3 in baseItem.BaseStats)
                                                        {
                                                            if (kvp3.Key == "Quality")
                                                            {
                                                                baseStats[kvp3.Key] = tempQuality;
                                                            }
                                                            else
                                                            {
                                                                baseStats[kvp3.Key] = kvp3.Value;
                                                            }
                                                        }
                                                        item = new StaticItem(baseItem, baseStats);
                                                        Int64 newExp = Int64.Parse(baseItem.Values["TrainExp"]);
                                                        GameData.Instance.PlayerCharacter.AddSkill(baseItem.Values["TrainSkill"], newExp);
                                                    }
                                                    else
                                                    {
                                                        item = new StaticItem(baseItem, baseStats);
                                                    }
                                                    // index ends as the last slot whose first item has
                                                    // the same id and Quality, or -1 when none does.
                                                    int index = -1;
                                                    foreach (var invKvp in kvp2.Value.EntityState.Inventory)
                                                    {
                                                        foreach (var kvpBase in baseItem.BaseStats)
                                                        {
                                                            if (invKvp.Value[0].Item1.BaseItem.Id == item.BaseItem.Id && invKvp.Value[0].Item1.Status["Quality"] == item.Status["Quality"])
                                                            {
                                                                index = invKvp.Key;
                                                            }
                                                        }
                                                    }
                                                    var quantity = GameData.Instance.PerkMultiplyAndRandomRound(2, 1);
                                                    var oldState = kvp2.Value.EntityState;
                                                    // A matching slot gets the batch merged into an
                                                    // entry equal under == or appended to it; otherwise
                                                    // the lowest free slot index receives a new stack,
                                                    // and the container is regrouped from its old state.
                                                    if (index != -1)
                                                    {
                                                        var si = item;
                                                        var list = kvp2.Value.EntityState.Inventory[index].ToList();
                                                        bool found = false;
                                                        for (int i = 0; i < list.Count; i++)
                                                        {
                                                            if(list[i].Item1 == si)
                                                            {
                                                                list[i] = new Tuple<StaticItem, int>(list[i].Item1, list[i].Item2 + quantity);
                                                                found = true;
                                                                break;
                                                            }
                                                        }
                                                        if (!found)
                                                        {
                                                            list.Add(new Tuple<StaticItem, int>(item, quantity));
                                                        }
                                                        kvp2.Value.UpdateInventory(index, list);
                                                    }
                                                    else
                                                    {
                                                        int tempIndex = 0;
                                                        while(kvp2.Value.EntityState.Inventory.ContainsKey(tempIndex))
                                                        {
                                                            tempIndex++;
                                                        }
                                                        kvp2.Value.UpdateInventory(tempIndex, new List<Tuple<StaticItem, int>>() { new Tuple<StaticItem, int>(item, quantity) });
                                                    }
                                                    SetSingleEntityState(oldState, kvp2.Value);
                                                    Characters[c].SetStat("Product", 0);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // Cleared before spawning, so the first pass still spawns while every later
                    // pass runs the full routine.
                    _firstSpawn = false;
                    // Unowned entities still standing on a spawn destination from an earlier night
                    // are marked for deletion before new ones are placed.
                    foreach(var entity in Entities)
                    {
                        if(entity.Destination != null && entity.EntityState.Owner == null && SpawnLocations.ContainsKey(entity.Destination))
                        {
                            entity.MarkedForDelete = true;
                        }
                    }
                    var usedLocations = new List<UnityDestination>();
                    // Season index 0 to 3 for the time this sub-step ends at, so the new day
                    // counts: an 84-day cycle split into 21-day seasons, where day 42 of the cycle
                    // gives 2.
                    var season = (_currentTime.CurrentTime + minTimeLeft) % (21 * 24 * 60 * 60 * 4) / (21 * 24 * 60 * 60);
                    // Grows the counters to the length of SpawnTypes while keeping existing
                    // counts, for when a loaded counter array is shorter.
                    if(_daysSinceSpawn.Length < SpawnTypes.Length)
                    {
                        var tempSpawn = new int[SpawnTypes.Length];
                        for (int i = 0; i < _daysSinceSpawn.Length; i++)
                        {
                            tempSpawn[i] = _daysSinceSpawn[i];
                        }
                        _daysSinceSpawn = tempSpawn;
                    }
                    for (int i = 0; i < SpawnTypes.Length; i++)
                    {
                        bool isHoliday = false;
                        // A spawn type whose Holiday matches GameData.IsHolidayOffset for this
                        // sub-step ignores its season mask and may use any spawn destination;
                        // otherwise it is skipped in seasons its Seasons mask excludes, and a mask
                        // too short to cover the season index allows it.
                        if (!string.IsNullOrWhiteSpace(SpawnTypes[i].Holiday) && SpawnTypes[i].Holiday == GameData.Instance.IsHolidayOffset(minTimeLeft)){
                            isHoliday = true;
                        }
                        else if(SpawnTypes[i].Seasons.Length > season && !SpawnTypes[i].Seasons[season])
                        {
                            continue;
                        }
                        var spawnType = SpawnTypes[i];
                        // The count starts at Min; one extra comes with chance Chance + counted
                        // nights × AdditionalChance, so Chance 0.5 and AdditionalChance 0.1 after
                        // 2 empty nights give 0.7. With Cascade, each further extra needs another
                        // roll under Chance, up to Max in total.
                        int numToSpawn = spawnType.Min;
                        if (_daysSinceSpawn[i] * spawnType.AdditionalChance + spawnType.Chance > r.NextDouble())
                        {
                            numToSpawn++;
                            if(spawnType.Cascade)
                            {
                                for (int j = 1; j < spawnType.Max - spawnType.Min; j++)
                                {
                                    if (spawnType.Chance <= r.NextDouble())
                                    {
                                        break;
                                    }
                                    numToSpawn++;
                                }
                            }
                        }

                        if (numToSpawn > 0)
                        {
                            // Scaled by GameData.GetMultiplier(101) and rounded, then limited to
                            // the eligible destinations not already used tonight by an earlier
                            // spawn type.
                            numToSpawn = Mathf.RoundToInt(numToSpawn * GameData.Instance.GetMultiplier(101));
                            var locations = SpawnLocations.Where(kvp => (isHoliday || kvp.Value.Contains(spawnType.EntityId)) && !usedLocations.Contains(kvp.Key));
                            if(!string.IsNullOrWhiteSpace(spawnType.IgnoreScene))
                            {
                                locations = locations.Where(kvp => kvp.Key.Scene != spawnType.IgnoreScene);
                            }
                            int locationCount = locations.Count();
                            // No eligible destination counts as a missed night, so the chance
                            // keeps growing.
                            if (locationCount == 0)
                                _daysSinceSpawn[i]++;
                            else
                            {
                                if (numToSpawn > locationCount)
                                {
                                    numToSpawn = locationCount;
                                }
                                // Destinations are shuffled with r and the first numToSpawn each
                                // get a new unowned entity of the type; any spawn resets the
                                // counter to 0.
                                var locationsChosen = locations.OrderBy(location => r.Next()).ToList();
                                for (int j = 0; j < numToSpawn; j++)
                                {
                                    usedLocations.Add(locationsChosen[j].Key);
                                    AddEntity(new Entity(BaseEntity.BaseEntityById[spawnType.EntityId], 0, null, null, null) { NeedsLocation = true, Destination = locationsChosen[j].Key });
                                    _daysSinceSpawn[i] = 0;
                                }
                            }
                        }
                        else
                            _daysSinceSpawn[i]++;
                    }
                }
                // Deaths are handled after the midnight pass. Died records the time; when no
                // DeathReason exists the first match sets it: 2 for DeathImminent, 1 with
                // DeathDisease for a disease (the last one listed for that character), 3 for
                // Hunger at or below 0, 4 for Health at or below 0. The character also leaves
                // CattleState and every building's Animals list.
                foreach (var deathCharacter in deathCharacters)
                {
                    WriteDebugText(deathCharacter.FullName + " died!");
                    deathCharacter.SetStat("Died", _currentTime.CurrentTime);
                    if (!deathCharacter.HasStat("DeathReason"))
                    {
                        DiseaseState disease = null;
                        foreach (var diseaseState in GameData.Instance.Diseases)
                        {
                            if (diseaseState.Character == deathCharacter)
                            {
                                disease = diseaseState;
                            }
                        }
                        if (deathCharacter.HasCondition(Condition.DeathImminent))
                        {
                            deathCharacter.SetStat("DeathReason", 2);
                        }
                        else if (disease != null)
                        {
                            deathCharacter.SetStat("DeathReason", 1);
                            deathCharacter.SetStat("DeathDisease", disease.Disease.Id);
                        }
                        else if (deathCharacter.GetStat("Hunger", 0) <= 0)
                        {
                            deathCharacter.SetStat("DeathReason", 3);
                        }
                        else if (deathCharacter.GetStat("Health", 0) <= 0)
                        {
                            deathCharacter.SetStat("DeathReason", 4);
                        }
                    }
                    if(GameData.Instance.CattleState.ContainsKey(deathCharacter))
                    {
                        GameData.Instance.CattleState.Remove(deathCharacter);
                    }
                    foreach (var kvp in GameData.Instance.BuildingInfos)
                    {
                        if (kvp.Value.Animals != null && kvp.Value.Animals.Contains(deathCharacter))
                        {
                            kvp.Value.Animals.Remove(deathCharacter);
                        }
                    }
                }
                // Dead characters leave Characters but stay in AllCharacters, so saved indices and
                // references still resolve.
                _characters.RemoveAll(c => deathCharacters.Contains(c));
                // The clock moves only here, after characters and entities were all advanced by
                // the same minTimeLeft.
                _currentTime += minTimeLeft;
                // A sub-step landing on midnight starts a new day and rolls its weather; the
                // minTimeLeft check keeps a zero-length sub-step at midnight from rolling again.
                if(_currentTime.GetTimeOfDay() == 0 && minTimeLeft > 0)
                {
                    bool hasWeatherOverride = false;
                    var weatherOverride = WeatherType.CLEAR_SKIES;
                    if(this.WeatherOverrides != null)
                    {
                        // The first override whose DaysOfWeek mask contains today's day flag
                        // decides the weather.
                        var currentTiming = FarmTime.FlaggedDaysOfWeek[_currentTime.GetDay()];
                        for (int i = 0; i < WeatherOverrides.Length; i++)
                        {
                            var weather = WeatherOverrides[i];
                            if((currentTiming & weather.DaysOfWeek) == currentTiming)
                            {
                                hasWeatherOverride = true;
                                weatherOverride = weather.Weather;
                                break;
                            }
                        }
                    }

                    int month = _currentTime.GetMonth();
                    if (!hasWeatherOverride)
                    {
                        // Without a Markov table, the weather is picked uniformly from the keys of
                        // Weather.WeatherNames.
                        if (WeatherMarkov == null)
                        {
                            Weather = Data.Weather.WeatherNames.Keys.ElementAt(r.Next(Data.Weather.WeatherNames.Keys.Count));
                        }
                        else
                        {
                            // Roulette pick from the row for this month and the current weather:
                            // value is spread over the row's sum and weights are subtracted until
                            // value falls inside one. Weights [0.5, 0.3, 0.2] with value 0.65 skip
                            // the first, leaving 0.15, and pick index 1; rounding that runs past
                            // the end picks the last entry and writes a debug message.
                            var value = (float)r.NextDouble();
                            var keys = Data.Weather.WeatherNames.Keys.ToList();
                            var weatherValues = WeatherMarkov[month][Data.Weather.WeatherNames.Keys.ToList().IndexOf(Weather)];
                            float sum = 0;
                            for (int i = 0; i < keys.Count; i++)
                            {
                                sum += weatherValues[i];
                            }
                            value *= sum;
                            int j = 0;
                            for (; j < keys.Count; j++)
                            {
                                if (value < weatherValues[j])
                                {
                                    break;
                                }
                                value -= weatherValues[j];
                            }
                            if (j == keys.Count)
                            {
                                WriteDebugText("Weather probabilities are not enough");
                                j--;
                            }
                            Weather = keys[j];
                        }
                    }
                    else
                    {
                        Weather = weatherOverride;
                    }
                    // Tags are rolled again for the new weather and month.
                    UpdateWeatherTags(r, month);
                }
            }
        }

        /// <summary>
        /// Updates every group, all of them when forceUpdate is set and otherwise only those due
        /// within nextEventTime, follows the states groups moved into, regroups, and finally adds
        /// children created by type changes with ignoreExisting. nextEventTime is the sub-step
        /// length added to each updated group's owed time.
        /// </summary>
        public void UpdateEntities(Random r, Int64 nextEventTime, bool forceUpdate = false)
        {
            var diffPerState = new Dictionary<EntityState, Dictionary<EntityState, List<Entity>>>();
            var allChildren = new List<Entity>();
            var keysChanged = new List<EntityState>();
            foreach (var entityStateKvp in _entitiesByEntityState)
            {
                if(UpdateSingleState(diffPerState, allChildren, r, entityStateKvp, nextEventTime, forceUpdate))
                {
                    // Records the new states this group moved to, so they are checked below.
                    keysChanged.AddRange(diffPerState[entityStateKvp.Key].Keys);
                }
            }
            // keysChanged grows inside the loop, so chains of state changes are followed to the
            // end. A new state that already has a cached group is updated first, forced, so the
            // group receiving arrivals is current before they join; if that group changes too, its
            // new states are appended.
            for (int i = 0; i < keysChanged.Count; i++)
            {
                if(_lastUpdateByEntityState.ContainsKey(keysChanged[i]))
                {
                    if(UpdateSingleState(diffPerState, allChildren, r, new KeyValuePair<EntityState, List<Entity>>(keysChanged[i], _entitiesByEntityState[keysChanged[i]]), nextEventTime, true))
                        {
                            keysChanged.AddRange(diffPerState[keysChanged[i]].Keys.Where(key => !keysChanged.Contains(key)).ToList());
                        }
                }
            }
            // Rebuilds the group map: an old group with one recorded new state moves whole under
            // it, one with several has each recorded sub-list filed under its own state, and
            // untouched groups keep their key. Lists landing on a key already present are
            // concatenated, merging groups that reached equal states.
            if(diffPerState.Count > 0)
            {
                var newDict = new Dictionary<EntityState, List<Entity>>();
                foreach(var kvp in _entitiesByEntityState)
                {
                    if(diffPerState.ContainsKey(kvp.Key))
                    {
                        if (diffPerState[kvp.Key].Count == 1)
                        {
                            var temp = diffPerState[kvp.Key].First();
                            if (newDict.ContainsKey(temp.Key))
                            {
                                newDict[temp.Key] = newDict[temp.Key].Concat(kvp.Value).ToList();
                            }
                            else
                            {
                                newDict[temp.Key] = kvp.Value;
                            }
                        }
                        else
                        {
                            foreach (var kvp2 in diffPerState[kvp.Key])
                            {
                                if (newDict.ContainsKey(kvp2.Key))
                                {
                                    newDict[kvp2.Key] = newDict[kvp2.Key].Concat(kvp2.Value).ToList();
                                }
                                else
                                {
                                    newDict[kvp2.Key] = kvp2.Value;
                                }
                            }
                        }
                    }
                    else if (newDict.ContainsKey(kvp.Key))
                    {
                        newDict[kvp.Key] = newDict[kvp.Key].Concat(kvp.Value).ToList();
                    }
                    else
                    {
                        newDict[kvp.Key] = kvp.Value;
                    }
                }
                _entitiesByEntityState = newDict;
            }
            // Children enter after regrouping so AddEntity sees the final map; an id already
            // present has its mapping replaced.
            foreach(var child in allChildren)
            {
                AddEntity(child, true, nextEventTime);
            }
        }

        /// <summary>
        /// Brings one group current with zero extra time, following chains of state changes like
        /// UpdateEntities. The group must exist, since the indexer throws otherwise. It creates its
        /// own Random, so its outcomes do not come from the Random passed to Run.
        /// </summary>
        public void UpdateOnlySingleState(EntityState entityState)
        {
            var r = new Random();
            var diffPerState = new Dictionary<EntityState, Dictionary<EntityState, List<Entity>>>();
            var allChildren = new List<Entity>();
            var keysChanged = new List<EntityState>();

            if (UpdateSingleState(diffPerState, allChildren, r, new KeyValuePair<EntityState, List<Entity>>(entityState, _entitiesByEntityState[entityState]), 0, true))
            {
                keysChanged.AddRange(diffPerState[entityState].Keys);
            }
            for (int i = 0; i < keysChanged.Count; i++)
            {
                if (_lastUpdateByEntityState.ContainsKey(keysChanged[i]))
                {
                    if (UpdateSingleState(diffPerState, allChildren, r, new KeyValuePair<EntityState, List<Entity>>(keysChanged[i], _entitiesByEntityState[keysChanged[i]]), 0, true))
                        {
                            keysChanged.AddRange(diffPerState[keysChanged[i]].Keys.Where(key => !keysChanged.Contains(key)).ToList());
                        }
                }
            }
            if (diffPerState.Count > 0)
            {
                var newDict = new Dictionary<EntityState, List<Entity>>();
                foreach (var kvp in _entitiesByEntityState)
                {
                    if (diffPerState.ContainsKey(kvp.Key))
                    {
                        if (diffPerState[kvp.Key].Count == 1)
                        {
                            var temp = diffPerState[kvp.Key].First();
                            if (newDict.ContainsKey(temp.Key))
                            {
                                newDict[temp.Key] = newDict[temp.Key].Concat(kvp.Value).ToList();
                            }
                            else
                            {
                                newDict[temp.Key] = kvp.Value;
                            }
                        }
                        else
                        {
                            foreach (var kvp2 in diffPerState[kvp.Key])
                            {
                                if (newDict.ContainsKey(kvp2.Key))
                                {
                                    newDict[kvp2.Key] = newDict[kvp2.Key].Concat(kvp2.Value).ToList();
                                }
                                else
                                {
                                    newDict[kvp2.Key] = kvp2.Value;
                                }
                            }
                        }
                    }
                    else if (newDict.ContainsKey(kvp.Key))
                    {
                        newDict[kvp.Key] = newDict[kvp.Key].Concat(kvp.Value).ToList();
                    }
                    else
                    {
                        newDict[kvp.Key] = kvp.Value;
                    }
                }
                _entitiesByEntityState = newDict;
            }
            foreach (var child in allChildren)
            {
                AddEntity(child, true, 0);
            }
        }

        /// <summary>
        /// Updates one group and reports whether its state changed, recording stateChanges[key] as
        /// new state → entities, where a null list means the whole group moved. The elapsed time is
        /// nextEventTime plus now minus the group's last update, so skipped sub-steps are made up:
        /// last update 1000, now 1600 and a step of 300 give 900.
        /// </summary>
        public bool UpdateSingleState(Dictionary<EntityState, Dictionary<EntityState, List<Entity>>> stateChanges, List<Entity> allChildren, Random r, KeyValuePair<EntityState, List<Entity>> entityStateKvp, Int64 nextEventTime, bool forceUpdate = false)
        {
            if (entityStateKvp.Value.Count == 0)
            {
                return false;
            }
            bool someSucceeded = false;
            bool entityChanged = false;
            var changedChildren = new Dictionary<EntityState, List<Entity>>();
            var keyInQuestion = entityStateKvp.Key;
            var nextEventTimeLocal = nextEventTime;
            if (forceUpdate)
            {
                if (_lastUpdateByEntityState.ContainsKey(keyInQuestion))
                {
                    // Forced updates drop both caches; Run predicts the group again later.
                    nextEventTimeLocal = nextEventTime + _currentTime.CurrentTime - _lastUpdateByEntityState[keyInQuestion];
                }
                _lastUpdateByEntityState.Remove(keyInQuestion);
                _nextUpdateByEntityState.Remove(keyInQuestion);
            }
            else if (_nextUpdateByEntityState.ContainsKey(keyInQuestion))
            {
                // Unforced, a group predicted never to change, or due later than nextEventTime
                // from now, is skipped and keeps its last-update time, so it catches up on a later
                // update.
                var tempTime = _nextUpdateByEntityState[keyInQuestion];
                if (tempTime == -1)
                {
                    return false;
                }
                if (tempTime - _currentTime.CurrentTime > nextEventTime)
                {
                    return false;
                }
                else
                {
                    nextEventTimeLocal = nextEventTime + _currentTime.CurrentTime - _lastUpdateByEntityState[keyInQuestion];
                    _lastUpdateByEntityState.Remove(keyInQuestion);
                    _nextUpdateByEntityState.Remove(keyInQuestion);
                }
            }
            // Only the first member is simulated unless a random change occurred (entityChanged);
            // then every member runs on its own, since random outcomes differ per entity.
            for (int i = 0; i == 0 || (entityChanged && i < entityStateKvp.Value.Count); i++)
            {
                var entity = entityStateKvp.Value[i];

                entity.Update(nextEventTimeLocal);
                Int64 typeChange = 0;
                if (entity.EntityState.Base.ConditionalChanges != null)
                {
                    bool changedConditions;
                    // Passes over all conditional changes repeat until a pass fires none, so a
                    // change that enables another applies in the same update; each change must
                    // therefore make its own conditions false, or the passes go on.
                    do
                    {
                        changedConditions = false;
                        for (int j = 0; j < entity.EntityState.Base.ConditionalChanges.Count; j++)
                        {
                            var conditionalChange = entity.EntityState.Base.ConditionalChanges[j];
                            var success = true;
                            for (int k = 0; k < conditionalChange.Key.Count; k++)
                            {
                                var condition = conditionalChange.Key[k];
                                Int64 value;
                                // Condition values are literal (Which 0) or read from the base's
                                // ValuesLong.
                                if (condition.ValueOrSource.Which == 0)
                                {
                                    value = condition.ValueOrSource.Value;
                                }
                                else
                                {
                                    value = entity.EntityState.Base.ValuesLong[condition.ValueOrSource.SourceKey];
                                }
                                if (condition.Type == ConditionalType.STATUS)
                                {
                                    var v = entity.EntityState.Status[condition.StatusName];
                                    if ((condition.LessThanOrEqual && v > value) || (!condition.LessThanOrEqual && v <= value))
                                    {
                                        success = false;
                                        break;
                                    }
                                }
                                else if (condition.Type == ConditionalType.TIME)
                                {
                                    // Time conditions compare whole seconds of day:
                                    // LessThanOrEqual holds at every other second and the other
                                    // kind only at exactly value, which Run's prediction lands a
                                    // sub-step on.
                                    if ((condition.LessThanOrEqual && _currentTime.GetTimeOfDay() == value) || (!condition.LessThanOrEqual && _currentTime.GetTimeOfDay() != value))
                                    {
                                        success = false;
                                        break;
                                    }
                                }
                                else if (condition.Type == ConditionalType.WEATHER)
                                {
                                    if (condition.StatusName != WeatherToString[Weather] && (condition.StatusName != WeatherToString[WeatherType.RAIN] || Weather != WeatherType.STORMY))
                                    {
                                        success = false;
                                        break;
                                    }
                                }
                                else if (condition.Type == ConditionalType.SEASON)
                                {
                                    // Reads (value != month) XOR LessThanOrEqual: a plain season
                                    // condition fails outside its month and a LessThanOrEqual one
                                    // fails inside it, matching Run's prediction.
                                    if (value != _currentTime.GetMonth() ^ condition.LessThanOrEqual)
                                    {
                                        success = false;
                                        break;
                                    }
                                }
                                else if (condition.Type == ConditionalType.PERK)
                                {
                                    if (!GameData.Instance.HasPerk((int)value))
                                    {
                                        success = false;
                                        break;
                                    }
                                }
                                else if (condition.Type == ConditionalType.BLESSING)
                                {
                                    if (!GameData.Instance.HasBlessing((int)value))
                                    {
                                        success = false;
                                        break;
                                    }
                                }
                            }
                            if (success)
                            {
                                changedConditions = true;
                                if(conditionalChange.Value.StatusChange != null && conditionalChange.Value.StatusChange.Count > 0)
                                {
                                    // Changes are built on a copy and applied at once with
                                    // SetStatus; source values are read from the status as it was
                                    // before this change.
                                    var newSt = entity.EntityState.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                                    foreach (var kvp in conditionalChange.Value.StatusChange)
                                    {
                                        Int64 tempVal = 0;
                                        if(kvp.Value.Item2.Which == 0)
                                        {
                                            tempVal = kvp.Value.Item2.Value;
                                        }
                                        else
                                        {
                                            tempVal = entity.EntityState.Status[kvp.Value.Item2.SourceKey];
                                        }
                                        switch (kvp.Value.Item1)
                                        {
                                            // ADD clamps to StatusRange, with Item1 as minimum and
                                            // Item2 as maximum, when the status has a range; SET
                                            // is not clamped.
                                            case ChangeType.ADD:
                                                if(entity.EntityState.Base.StatusRange.ContainsKey(kvp.Key))
                                                {
                                                    var tuple = entity.EntityState.Base.StatusRange[kvp.Key];
                                                    var val = newSt[kvp.Key] + tempVal;
                                                    if (val < tuple.Item1)
                                                    {
                                                        val = tuple.Item1;
                                                    }
                                                    else if (val > tuple.Item2)
                                                    {
                                                        val = tuple.Item2;
                                                    }
                                                    newSt[kvp.Key] = val;
                                                }
                                                else
                                                {
                                                    newSt[kvp.Key] += tempVal;
                                                }
                                                break;
                                            case ChangeType.SET:
                                                newSt[kvp.Key] = tempVal;
                                                break;
                                            // RANDOM adds 0 to tempVal − 1 and marks the group as
                                            // diverging per entity.
                                            case ChangeType.RANDOM:
                                                newSt[kvp.Key] += r.Next((int)tempVal);
                                                entityChanged = true;
                                                break;
                                            // The random-rounding cases keep fractions on average:
                                            // status 5 plus a multiplier of 1.3 is 6.3, stored as
                                            // 6 and raised to 7 with probability 0.3; 5 × 1.3 is
                                            // 6.5, giving 6 or 7 with even odds. Each marks the
                                            // group as diverging and clamps to StatusRange.
                                            case ChangeType.PERK_ADD_RANDOM:
                                                var fTemp = newSt[kvp.Key] + GameData.Instance.GetMultiplier((int)tempVal);
                                                newSt[kvp.Key] = (Int64)Mathf.FloorToInt(fTemp);
                                                var temprio = fTemp - Mathf.FloorToInt(fTemp);
                                                if (r.NextDouble() < temprio)
                                                {
                                                    newSt[kvp.Key] += 1;
                                                }
                                                entityChanged = true;
                                                if (entity.EntityState.Base.StatusRange.ContainsKey(kvp.Key))
                                                {
                                                    if (newSt[kvp.Key] < entity.EntityState.Base.StatusRange[kvp.Key].Item1)
                                                    {
                                                        newSt[kvp.Key] = entity.EntityState.Base.StatusRange[kvp.Key].Item1;
                                                    }
                                                    else if (newSt[kvp.Key] > entity.EntityState.Base.StatusRange[kvp.Key].Item2)
                                                    {
                                                        newSt[kvp.Key] = entity.EntityState.Base.StatusRange[kvp.Key].Item2;
                                                    }
                                                }
                                                break;
                                            case ChangeType.PERK_MULTIPLY_RANDOM:
                                                var fTemp2 = newSt[kvp.Key] * GameData.Instance.GetMultiplier((int)tempVal);
                                                newSt[kvp.Key] = (Int64)Mathf.FloorToInt(fTemp2);
                                                var temprio2 = fTemp2 - Mathf.FloorToInt(fTemp2);
                                                if (r.NextDouble() < temprio2)
                                                {
                                                    newSt[kvp.Key] += 1;
                                                }
                                                entityChanged = true;
                                                if (entity.EntityState.Base.StatusRange.ContainsKey(kvp.Key))
                                                {
                                                    if (newSt[kvp.Key] < entity.EntityState.Base.StatusRange[kvp.Key].Item1)
                                                    {
                                                        newSt[kvp.Key] = entity.EntityState.Base.StatusRange[kvp.Key].Item1;
                                                    }
                                                    else if (newSt[kvp.Key] > entity.EntityState.Base.StatusRange[kvp.Key].Item2)
                                                    {
                                                        newSt[kvp.Key] = entity.EntityState.Base.StatusRange[kvp.Key].Item2;
                                                    }
                                                }
                                                break;
                                            case ChangeType.BLESSING_ADD_RANDOM:
                                                var fTemp3 = newSt[kvp.Key] + GameData.Instance.GetBlessingMultiplier((int)tempVal);
                                                newSt[kvp.Key] = (Int64)Mathf.FloorToInt(fTemp3);
                                                var temprio3 = fTemp3 - Mathf.FloorToInt(fTemp3);
                                                if (r.NextDouble() < temprio3)
                                                {
                                                    newSt[kvp.Key] += 1;
                                                }
                                                entityChanged = true;
                                                if (entity.EntityState.Base.StatusRange.ContainsKey(kvp.Key))
                                                {
                                                    if (newSt[kvp.Key] < entity.EntityState.Base.StatusRange[kvp.Key].Item1)
                                                    {
                                                        newSt[kvp.Key] = entity.EntityState.Base.StatusRange[kvp.Key].Item1;
                                                    }
                                                    else if (newSt[kvp.Key] > entity.EntityState.Base.StatusRange[kvp.Key].Item2)
                                                    {
                                                        newSt[kvp.Key] = entity.EntityState.Base.StatusRange[kvp.Key].Item2;
                                                    }
                                                }
                                                break;
                                            case ChangeType.BLESSING_MULTIPLY_RANDOM:
                                                var fTemp4 = newSt[kvp.Key] * GameData.Instance.GetBlessingMultiplier((int)tempVal);
                                                newSt[kvp.Key] = (Int64)Mathf.FloorToInt(fTemp4);
                                                var temprio4 = fTemp4 - Mathf.FloorToInt(fTemp4);
                                                if (r.NextDouble() < temprio4)
                                                {
                                                    newSt[kvp.Key] += 1;
                                                }
                                                entityChanged = true;
                                                if (entity.EntityState.Base.StatusRange.ContainsKey(kvp.Key))
                                                {
                                                    if (newSt[kvp.Key] < entity.EntityState.Base.StatusRange[kvp.Key].Item1)
                                                    {
                                                        newSt[kvp.Key] = entity.EntityState.Base.StatusRange[kvp.Key].Item1;
                                                    }
                                                    else if (newSt[kvp.Key] > entity.EntityState.Base.StatusRange[kvp.Key].Item2)
                                                    {
                                                        newSt[kvp.Key] = entity.EntityState.Base.StatusRange[kvp.Key].Item2;
                                                    }
                                                }
                                                break;
                                            // PERCENT_MULTIPLY_RANDOM scales by tempVal percent: 5
                                            // at 150 gives 7.5, so 7 or 8 with even odds.
                                            case ChangeType.PERCENT_MULTIPLY_RANDOM:
                                                var fTemp5 = newSt[kvp.Key] * tempVal / 100.0f;
                                                newSt[kvp.Key] = (Int64)Mathf.FloorToInt(fTemp5);
                                                var temprio5 = fTemp5 - Mathf.FloorToInt(fTemp5);
                                                if (r.NextDouble() < temprio5)
                                                {
                                                    newSt[kvp.Key] += 1;
                                                }
                                                entityChanged = true;
                                                if (entity.EntityState.Base.StatusRange.ContainsKey(kvp.Key))
                                                {
                                                    if (newSt[kvp.Key] < entity.EntityState.Base.StatusRange[kvp.Key].Item1)
                                                    {
                                                        newSt[kvp.Key] = entity.EntityState.Base.StatusRange[kvp.Key].Item1;
                                                    }
                                                    else if (newSt[kvp.Key] > entity.EntityState.Base.StatusRange[kvp.Key].Item2)
                                                    {
                                                        newSt[kvp.Key] = entity.EntityState.Base.StatusRange[kvp.Key].Item2;
                                                    }
                                                }
                                                break;
                                        }
                                    }
                                    
                                    entity.SetStatus(newSt);
                                }
                                // Inventory changes: each entry names a slot and a value, literal
                                // or read from Status; a value of 0 empties that slot when it
                                // exists, and any other value is the id of an item put there as a
                                // single unit.
                                if(conditionalChange.Value.InventoryChange != null && conditionalChange.Value.InventoryChange.Count > 0)
                                {
                                    foreach (var kvp in conditionalChange.Value.InventoryChange)
                                    {
                                        Int64 tempVal = 0;
                                        if (kvp.Value.Which == 0)
                                        {
                                            tempVal = kvp.Value.Value;
                                        }
                                        else
                                        {
                                            tempVal = entity.EntityState.Status[kvp.Value.SourceKey];
                                        }
                                        if(tempVal == 0)
                                        {
                                            if (entity.EntityState.Inventory.ContainsKey(kvp.Key))
                                            {
                                                entity.UpdateInventory(kvp.Key, (List<Tuple<StaticItem, int>>)null);
                                            }
                                        }
                                        else
                                        {
                                            var baseItem = BaseItem.AllItemsById[tempVal];
                                            StaticItem tempItem;
                                            // Variable items get a generated quality. With
                                            // InventoryTribute, the qualities of Variable items in
                                            // slots this change empties feed the generation as a
                                            // bonus; a slot counts only while it still holds its
                                            // item when this entry is processed.
                                            if (baseItem.Tags.Contains("Variable"))
                                            {
                                                int totalQuality = 0;
                                                long quality;
                                                if (conditionalChange.Value.InventoryTribute)
                                                {
                                                    foreach (var kvp2 in conditionalChange.Value.InventoryChange)
                                                    {
                                                        Int64 tempVal2 = 0;
                                                        if (kvp2.Value.Which == 0)
                                                        {
                                                            tempVal2 = kvp2.Value.Value;
                                                        }
                                                        else
                                                        {
                                                            tempVal2 = entity.EntityState.Status[kvp2.Value.SourceKey];
                                                        }
                                                        if (tempVal2 == 0)
                                                        {
                                                            if (entity.EntityState.Inventory.ContainsKey(kvp2.Key) && entity.EntityState.Inventory[kvp2.Key][0].Item1.BaseItem.Tags.Contains("Variable"))
                                                            {
                                                                totalQuality += (int)entity.EntityState.Inventory[kvp2.Key][0].Item1.Status["Quality"];
                                                            }
                                                        }
                                                    }
                                                }
                                                quality = 0;
                                                if (baseItem.Values.ContainsKey("TrainSkill"))
                                                {
                                                    quality = GameData.Instance.ConfigData.SkillLevels.GenerateQuality(baseItem.Values["TrainSkill"], baseItem, totalQuality);
                                                }
                                                else
                                                {
                                                    // Without TrainSkill the quality comes from
                                                    // GenerateQuality(0) and a warning is logged.
                                                    Debug.LogWarning("Unknown variable item skill");
                                                    quality = GameData.Instance.ConfigData.SkillLevels.GenerateQuality(0);
                                                }
                                                var newQuality = new Dictionary<string, Int64>();
                                                foreach(var stat in baseItem.BaseStats)
                                                {
                                                    if (stat.Key == "Quality")
                                                    {
                                                        newQuality[stat.Key] = quality;
                                                    }
                                                    else
                                                    {
                                                        newQuality[stat.Key] = stat.Value;
                                                    }
                                                }
                                                tempItem = new StaticItem(baseItem, newQuality);
                                            }
                                            else
                                            {
                                                tempItem = new StaticItem(baseItem, null);
                                            }
                                            // Slot -1 means the lowest free slot, searched up to
                                            // index 1000.
                                            if (kvp.Key != -1)
                                            {
                                                entity.UpdateInventory(kvp.Key, new List<Tuple<StaticItem, int>>() { new Tuple<StaticItem, int>(tempItem, 1) });
                                            }
                                            else
                                            {
                                                int o = 0;
                                                while (entity.EntityState.Inventory.ContainsKey(o) && o < 1000)
                                                {
                                                    o++;
                                                }
                                                entity.UpdateInventory(o, new List<Tuple<StaticItem, int>>() { new Tuple<StaticItem, int>(tempItem, 1) });
                                            }
                                        }
                                    }
                                }
                                // Learned recipe ids are added to KnownRecipes once; 0 is ignored.
                                if (conditionalChange.Value.RecipeLearned != null)
                                {
                                    foreach (var cond in conditionalChange.Value.RecipeLearned)
                                    {
                                        Int64 tempVal = 0;
                                        if (cond.Which == 0)
                                        {
                                            tempVal = cond.Value;
                                        }
                                        else
                                        {
                                            tempVal = entity.EntityState.Status[cond.SourceKey];
                                        }
                                        if (tempVal != 0 && !KnownRecipes.Contains(tempVal))
                                            KnownRecipes.Add(tempVal);
                                    }
                                }
                                // The last fired change with a TypeChange wins and is applied
                                // after all passes end.
                                if (conditionalChange.Value.TypeChange != 0)
                                {
                                    typeChange = conditionalChange.Value.TypeChange;
                                }
                            }
                        }
                    } while (changedConditions);
                }
                if (typeChange != 0)
                {
                    // SetBase's returned entities are collected as children for AddEntity. When it
                    // returns a list, the other members are switched to the same base too and
                    // their children collected.
                    var changedEntities = entity.SetBase(BaseEntity.BaseEntityById[typeChange]);
                    if (changedEntities != null)
                    {
                        allChildren.AddRange(changedEntities);
                        for (int k = 1; k < entityStateKvp.Value.Count; k++)
                        {
                            changedEntities = entityStateKvp.Value[k].SetBase(BaseEntity.BaseEntityById[typeChange]);
                            allChildren.AddRange(changedEntities);
                        }
                    }
                    // When a plot cell entity reverts to the plot's default type, every other cell
                    // it covered gets a fresh default entity with that cell's id, first + k + l ×
                    // DimensionX. Example: entity 501 covering cells 1 and 2 of row 0 in a plot
                    // starting at 500 keeps cell 1, and cell 2 gets new entity 502.
                    if (entity.EntityState.Plot != null)
                    {
                        var plot = entity.EntityState.Plot;
                        if (typeChange == plot.Base.DefaultEntity)
                        {
                            for (int l = 0; l < plot.Entities.Length; l++)
                            {
                                for (int k = 0; k < plot.Entities[l].Length; k++)
                                {
                                    long id = plot.GetFirstId() + k + l * plot.Base.DimensionX;
                                    if (plot.Entities[l][k] == entity)
                                    {
                                        if (id != entity.UId)
                                        {
                                            plot.Entities[l][k] = new Entity(BaseEntity.BaseEntityById[plot.Base.DefaultEntity],
                                                id,
                                                entity.EntityState.Owner,
                                                plot,
                                                null)
                                            {
                                                NeedsLocation = true,
                                                SpawnerId = plot.Base.Id,
                                                SpawnArea = plot.Base.Name,
                                                SpawnerPlot = plot
                                            };
                                            allChildren.Add(plot.Entities[l][k]);
                                            plot.Entities[l][k].Destination = plot.Destinations[l][k];
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // A changed state is recorded: without randomness every other member takes the
                // same new state object and the group moves whole; with randomness each entity is
                // filed under its own new state.
                if (!keyInQuestion.Equals(entity.EntityState))
                {
                    var newKey = entity.EntityState;
                    if (!entityChanged)
                    {
                        for (int k = 1; k < entityStateKvp.Value.Count; k++)
                        {
                            entityStateKvp.Value[k].EntityState = newKey;
                        }
                        changedChildren[newKey] = null;
                    }
                    else
                    {
                        if(changedChildren.ContainsKey(newKey))
                        {
                            changedChildren[newKey].Add(entity);
                        }
                        else
                        {
                            changedChildren[newKey] = new List<Entity> { entity };
                        }
                    }
                    stateChanges[keyInQuestion] = changedChildren;
                    someSucceeded = true;
                }
            }
            return someSucceeded;
        }

        /// <summary>
        /// Replaces WeatherTags only when a tag table exists; each tag in the row for this month
        /// and weather is kept with its own probability, independently of the others.
        /// </summary>
        public void UpdateWeatherTags(Random r, int month)
        {
            if(WeatherTagChances != null)
            {
                var thisWeatherProb = WeatherTagChances[month][Data.Weather.WeatherNames.Keys.ToList().IndexOf(Weather)];
                WeatherTags = new List<string>();
                for (int weatherI = 0; weatherI < thisWeatherProb.Length; weatherI++)
                {
                    if(r.NextDouble() < thisWeatherProb[weatherI].Item1)
                    {
                        WeatherTags.Add(thisWeatherProb[weatherI].Item2);
                    }
                }
            }
        }

        /// <summary>
        /// Serializable snapshot: characters are positions in AllCharacters (-1 when missing),
        /// entities and parents are UIds, plots are PlotSave values. The atlas, spawn locations,
        /// spawn types, weather tables and overrides are not part of it and must be set again after
        /// a load.
        /// </summary>
        public class SaveFile
        {
            public List<CharacterSave> AllCharacters;
            public List<int> Characters;
            public List<int> ChildBills;
            public List<int> GhostBills;
            public List<int> LimboBills;
            public List<int> PirateBills;
            public List<int> SimpleScheduleBills;
            public List<int> DummyBills;
            public List<int> CutsceneCharacters;
            public List<int> MeetCharacters;
            public List<EntitySave> Entities;
            public Dictionary<int, Dictionary<int, int>> Relationships;
            public Dictionary<int, int> Married;
            public Dictionary<int, List<int>> Children;
            public List<Int64> KnownRecipes;
            public List<long> KnownBlueprints;

            public List<PlotSave> Plots;
            public WeatherType Weather;
            public List<string> WeatherTags;
            public List<int> DaysSinceSpawn;

            public List<KeyValuePair<int, long>> Preschedule;
            public List<KeyValuePair<int, int>> CurrentSchedule;
            public bool first;
            public int lastSchedule;

            public Int64 CurrentTime;
            public bool FirstSpawn;
        }

        /// <summary>
        /// Reads JSON into a SaveFile and fills a new Simulation; the constructor runs first, so
        /// Entity.ResetIds is called before any entity is rebuilt.
        /// </summary>
        public static Simulation Load(string fileName)
        {
            SaveFile saveFile;
            JsonSerializer serializer = new JsonSerializer();
            using (StreamReader sw = new StreamReader(fileName))
            using (JsonReader writer = new JsonTextReader(sw))
            {
                saveFile = serializer.Deserialize<SaveFile>(writer);
            }
            Simulation simulation = new Simulation();
            simulation.LoadFromSaveFileData(saveFile);
            return simulation;
        }

        /// <summary>
        /// Rebuilds state in dependency order: characters first so indices resolve, then plots and
        /// entities, duplicate ids, parent and child links, plot grids, destinations, groups, and
        /// last the character links to entities. On a new instance the time caches start empty, so
        /// groups are predicted afresh on the next Run.
        /// </summary>
        public void LoadFromSaveFileData(SaveFile data)
        {
            List<Character> characters;
            characters = data.AllCharacters.Select(item => new Character(item)).ToList();
            _allCharacters = characters;
            
            // Indices must lie within AllCharacters, and Characters, CutsceneCharacters,
            // ChildBills, PirateBills, SimpleScheduleBills and DummyBills must be present in the
            // file.
            _characters = data.Characters.Select((index) => _allCharacters[index]).ToList();
            _cutsceneCharacters = data.CutsceneCharacters.Select((index) => _allCharacters[index]).ToList();
            _childBills = data.ChildBills.Select((index) => _allCharacters[index]).ToList();
            _ghostBills = data.GhostBills != null ? data.GhostBills.Select((index) => _allCharacters[index]).ToList() : new List<Character>();
            _limboBills = data.LimboBills != null ? data.LimboBills.Where(index => index != -1).Select((index) => _allCharacters[index]).ToList(): new List<Character>();
            _pirateBills = data.PirateBills.Select((index) => _allCharacters[index]).ToList();
            _simpleScheduleBills = data.SimpleScheduleBills.Select((index) => _allCharacters[index]).ToList();
            _dummyBills = data.DummyBills.Select((index) => _allCharacters[index]).ToList();
            _children = data.Children.ToDictionary(kvp => _allCharacters[kvp.Key], kvp => kvp.Value.Select((index) => _allCharacters[index]).ToList());
            _married = data.Married.ToDictionary(kvp => _allCharacters[kvp.Key], kvp => _allCharacters[kvp.Value]);
            _relationships = data.Relationships.ToDictionary(kvp => _allCharacters[kvp.Key], kvp => kvp.Value.ToDictionary(kvp2 => _allCharacters[kvp2.Key], kvp2 => kvp2.Value));
            _currentTime = FarmTime.CreateExactFarmTime(data.CurrentTime);
            // ToPlot receives the id map before entities are loaded; the plot grids are filled
            // from saved ids further down.
            _plots = data.Plots.Select(plot => plot.ToPlot(_entitiesById)).ToList();

            _entities = data.Entities.Select(entity => new Entity(entity, _allCharacters, _plots)).ToList();

            // Entities sharing a UId are reduced to one, the first with a Destination or else the
            // first; this must happen before the id map is built, because ToDictionary throws on a
            // duplicate key.
            var idToEntity = new Dictionary<long, List<Entity>>();
            foreach (var temEn in _entities)
            {
                if (!idToEntity.ContainsKey(temEn.UId))
                {
                    idToEntity[temEn.UId] = new List<Entity>();
                }
                idToEntity[temEn.UId].Add(temEn);
            }
            foreach (var kvp in idToEntity)
            {
                if (kvp.Value.Count > 1)
                {
                    // need to clean up
                    Entity keep = null;
                    // search for exception
                    foreach(var toMaybeKeepEntity in kvp.Value)
                    {
                        if(toMaybeKeepEntity.Destination != null)
                        {
                            keep = toMaybeKeepEntity;
                            break;
                        }
                    }
                    if(keep == null)
                    {
                        keep = kvp.Value[0];
                    }
                    // remove non-exceptions from Entities
                    foreach (var toRemoveEntity in kvp.Value)
                    {
                        if(toRemoveEntity != keep)
                        {
                            _entities.Remove(toRemoveEntity);
                        }
                    }
                }
            }

            // Built from the reduced list, so each UId maps to one entity; cells created further
            // down are added to it directly.
            _entitiesById = _entities.ToDictionary(entity => entity.UId, entity => entity);
            MeetCharacters = data.MeetCharacters.Where(index => index >= 0 && index < _allCharacters.Count).Select((index) => _allCharacters[index]).ToList();

            // Parent links: each pass scans every saved entity and links those whose parent id is
            // known; passes repeat while the previous pass left any unresolved, at most 1000
            // times.
            var lostKids = data.Entities;
            List<EntitySave> stillLostKids = null;
            int overwatchCount;
            for (overwatchCount = 0;
                lostKids.Count > 0 && overwatchCount < 1000;
                overwatchCount++, lostKids = stillLostKids)
            {
                stillLostKids = new List<EntitySave>();
                foreach (var entity in data.Entities)
                {
                    if(entity.ParentEntity != -1)
                    {
                        if (_entitiesById.ContainsKey(entity.ParentEntity))
                        {
                            _entitiesById[entity.UId].Parent = _entitiesById[entity.ParentEntity];
                        }
                        else
                        {
                            stillLostKids.Add(entity);
                        }
                    }
                }
            }
            
            // Child arrays keep the saved length; ids not found stay null.
            foreach (var entity in data.Entities)
            {
                if(entity.ChildEntities != null)
                {
                    _entitiesById[entity.UId].Children = new Entity[entity.ChildEntities.Length];
                    for (int i = 0; i < entity.ChildEntities.Length; i++)
                    {
                        if (_entitiesById.ContainsKey(entity.ChildEntities[i]))
                        {
                            _entitiesById[entity.UId].Children[i] = _entitiesById[entity.ChildEntities[i]];
                        }
                    }
                }
            }

            for (int i = 0; i < _plots.Count; i++)
            {

                // owner ends as the owner of the last owned cell or floor entity found and is
                // given to cells rebuilt below.
                Character owner = null;
                _plots[i].Entities = new Entity[data.Plots[i].EntityIds.Length][];
                _plots[i].Floor = new Entity[data.Plots[i].EntityIds.Length][];
                for (int l = 0; l < _plots[i].Entities.Length; l++)
                {
                    _plots[i].Entities[l] = new Entity[data.Plots[i].EntityIds[l].Length];
                    _plots[i].Floor[l] = new Entity[data.Plots[i].EntityIds[l].Length];
                    for (int k = 0; k < _plots[i].Entities[l].Length; k++)
                    {

                        if (data.Plots[i].EntityIds[l][k] != -1 && _entitiesById.ContainsKey(data.Plots[i].EntityIds[l][k]))
                        {
                            _plots[i].Entities[l][k] = _entitiesById[data.Plots[i].EntityIds[l][k]];
                            if (_entitiesById[data.Plots[i].EntityIds[l][k]].EntityState.Owner != null)
                            {
                                owner = _entitiesById[data.Plots[i].EntityIds[l][k]].EntityState.Owner;
                            }
                        }
                        if (data.Plots[i].FloorIds != null && data.Plots[i].FloorIds[l][k] != -1 && _entitiesById.ContainsKey(data.Plots[i].FloorIds[l][k]))
                        {
                            _plots[i].Floor[l][k] = _entitiesById[data.Plots[i].FloorIds[l][k]];
                            if(_entitiesById[data.Plots[i].FloorIds[l][k]].EntityState.Owner != null)
                            {
                                owner = _entitiesById[data.Plots[i].FloorIds[l][k]].EntityState.Owner;
                            }
                        }
                    }
                }
                //mainly for Entity ids
                for (int l = 0; l < _plots[i].Entities.Length; l++)
                {
                    for (int k = 0; k < _plots[i].Entities[l].Length; k++)
                    {
                        // Cells are indexed (x, z) as (k, l). Every kept cell needs an entity for
                        // the destination pass below, so a missing one is rebuilt as a default
                        // entity with id first + k + l × DimensionX and added to the list and id
                        // map; groups are built later from the list.
                        if (!_plots[i].Base.RemovedCoordinates.Contains(new Tuple<int, int>(k, l)))
                        {
                            if (_entitiesById.ContainsKey(data.Plots[i].EntityIds[l][k]))
                            {
                                _plots[i].Entities[l][k] = _entitiesById[data.Plots[i].EntityIds[l][k]];
                            }
                            else
                            {
                                var id = _plots[i].GetFirstId() + k + l * _plots[i].Base.DimensionX;
                                _plots[i].Entities[l][k] = new Entity(BaseEntity.BaseEntityById[_plots[i].Base.DefaultEntity],
                                    id,
                                    owner,
                                    _plots[i],
                                    null)
                                {
                                    NeedsLocation = true,
                                    SpawnerId = _plots[i].Base.Id,
                                    SpawnArea = _plots[i].Base.Name,
                                    SpawnerPlot = _plots[i]
                                };
                                _entities.Add(_plots[i].Entities[l][k]);
                                _entitiesById[_plots[i].Entities[l][k].UId] = _plots[i].Entities[l][k];
                            }
                            if(data.Plots[i].FloorIds != null && data.Plots[i].FloorIds[l][k] != -1 && _entitiesById.ContainsKey(data.Plots[i].FloorIds[l][k]))
                            {
                                _plots[i].Floor[l][k] = _entitiesById[data.Plots[i].FloorIds[l][k]];
                            }
                        }
                    }
                }
                // Walls use the same DimensionZ + DimensionX + DimensionZ slots as
                // InitializePlots; missing ids stay null.
                if(_plots[i].Base.HasWalls)
                {
                    int length = _plots[i].Base.DimensionZ + _plots[i].Base.DimensionX + _plots[i].Base.DimensionZ;
                    _plots[i].Walls = new Entity[length];
                    for (int k = 0; k < length; k++)
                    {
                        if(data.Plots[i].WallIds != null && data.Plots[i].WallIds[k] != -1 && _entitiesById.ContainsKey(data.Plots[i].WallIds[k]))
                        {
                            _plots[i].Walls[k] = _entitiesById[data.Plots[i].WallIds[k]];
                        }
                    }
                }
                // A plot inside an entity needs that entity loaded, since the indexer throws
                // otherwise.
                if(data.Plots[i].ParentEntity != -1)
                {
                    _plots[i].ParentEntity = _entitiesById[data.Plots[i].ParentEntity];
                }
            }
            // Destinations are not saved and are rebuilt here, one per kept cell. Unlike
            // InitializePlots, they use the configured house animations and idle times and front
            // facing, and a plot inside an entity uses its scene name followed by a colon and the
            // parent's UId.
            foreach(var plot in _plots)
            {
                var basePlot = plot.Base;
                SpawnerInfo plotInfo = null;
                foreach (var info in GameData.Instance.SpawnIds.Infos)
                {
                    if (info.FirstSpawnId == basePlot.FirstId)
                    {
                        plotInfo = info;
                        break;
                    }
                }
                plot.Destinations = new UnityDestination[plot.Base.DimensionZ][];
                for (int z = 0; z < basePlot.DimensionZ; z++)
                {
                    plot.Destinations[z] = new UnityDestination[plot.Base.DimensionX];
                    for (int x = 0; x < basePlot.DimensionX; x++)
                    {
                        if (basePlot.RemovedCoordinates.Contains(new Tuple<int, int>(x, z)))
                        {
                            continue;
                        }
                        var sceneUsed = (plot.ParentEntity == null ? plotInfo.Scene : string.Format("{0}:{1}", plotInfo.Scene, plot.ParentEntity.UId));
                        var d = new UnityDestination()
                        {
                            Allowances = FLAGGED_LOCATION_ALLOWANCES.NONE,
                                AlternateIdles = new AlternateIdle[] { },
                                Animations = GameData.Instance.ConfigData.SocialParameters.HouseAnimations,
                                Facing = Facing.FRONT,
                                IdleAnimation = -1,
                                IdleItemGroup = ItemGroup.NONE,
                                IdleItemGroup2 = ItemGroup.NONE,
                                IdleItemId = -1,
                                IdleItemId2 = -1,
                                IdleMaxTime = GameData.Instance.ConfigData.SocialParameters.HouseAnimationIdleMax,
                                IdleMinTime = GameData.Instance.ConfigData.SocialParameters.HouseAnimationIdleMin,
                                IdleTypeOverride = -1,
                                IsTransition = false,
                                Name = string.Format("Plot{0}:{1},{2}", plot.Base.Id, z, x),
                                OffGrid = false,
                                Position = plotInfo.Position + new UnityEngine.Vector3((x + .5f) * GameData.Instance.PlotOffset, 0, (z + .5f) * GameData.Instance.PlotOffset),
                                Scene = sceneUsed,
                                Tags = null,
                                TransitionScene = string.Empty,
                                OnPlot = true
                        };
                        plot.Destinations[z][x] = d;
                        plot.Entities[z][x].Destination = plot.Destinations[z][x];
                        if(plot.Floor[z][x] != null)
                        {
                            // A floor entity gets this cell's destination only when its own id
                            // maps to this cell, so it ends with one destination.
                            var tempd = plot.GetDimensionFromIdFloor(plot.Floor[z][x].UId);
                            if (tempd.x == x && tempd.z == z)
                            {
                                plot.Floor[z][x].Destination = plot.Destinations[z][x];
                            }
                        }
                    }
                }
                if (plot.Base.HasWalls)
                {
                    for (int k = 0; k < plot.Walls.Length; k++)
                    {
                        if(plot.Walls[k] != null)
                        {
                            var dim = plot.GetDimensionFromIdWall(plot.Walls[k].UId);
                            // Wall ids that map to a negative cell get no destination.
                            if (dim.x >= 0 && dim.z >= 0)
                            {
                                plot.Walls[k].Destination = plot.Destinations[dim.z][dim.x];
                            }
                        }
                    }
                }
            }

            // Groups and owners' OwnedEntities lists are rebuilt from each entity's state.
            foreach (var entity in _entities)
            {
                if (_entitiesByEntityState.ContainsKey(entity.EntityState))
                {
                    _entitiesByEntityState[entity.EntityState].Add(entity);
                }
                else
                {
                    _entitiesByEntityState[entity.EntityState] = new List<Entity>() { entity };
                }
                if(entity.EntityState.Owner != null)
                {
                    entity.EntityState.Owner.OwnedEntities.Add(entity);
                }
            }

            // Consistency pass: a default entity standing in more than one cell of a plot is
            // replaced in every cell whose id differs from its own, as UpdateSingleState does.
            // Plot first 500, DimensionX 4, entity 501 in cells (1, 0) and (2, 0): cell (2, 0)
            // gets new entity 502. New ones take the owner of the entity whose plot was being
            // scanned and join through AddEntity after the scan.
            var plotsUsed = new List<Plot>();
            var plotedEntities = new List<Entity>();
            foreach (var entity in _entities)
            {
                var plot = entity.EntityState.Plot;
                if (plot == null)
                    continue;
                if (!plotsUsed.Contains(plot))
                {
                    plotsUsed.Add(plot);
                    var dict = new Dictionary<Entity, int>();
                    for (int z = 0; z < plot.Entities.Length; z++)
                    {
                        for (int x = 0; x < plot.Entities[z].Length; x++)
                        {
                            var e = plot.Entities[z][x];
                            if(e != null && e.EntityState.Base.Id == plot.Base.DefaultEntity)
                            {
                                if (!dict.ContainsKey(plot.Entities[z][x]))
                                {
                                    dict[plot.Entities[z][x]] = 0;
                                }
                                dict[plot.Entities[z][x]]++;
                            }
                        }
                    }
                    foreach (var kvp in dict)
                    {
                        if (kvp.Value > 1)
                        {
                            var badEntity = kvp.Key;
                            for (int z = 0; z < plot.Entities.Length; z++)
                            {
                                for (int x = 0; x < plot.Entities[z].Length; x++)
                                {
                                    long id = plot.GetFirstId() + x + z * plot.Base.DimensionX;
                                    if (plot.Entities[z][x] == badEntity && id != badEntity.UId)
                                    {
                                        plot.Entities[z][x] = new Entity(BaseEntity.BaseEntityById[plot.Base.DefaultEntity],
                                                id,
                                                entity.EntityState.Owner,
                                                plot,
                                                null)
                                        {
                                            NeedsLocation = true,
                                            SpawnerId = plot.Base.Id,
                                            SpawnArea = plot.Base.Name,
                                            SpawnerPlot = plot
                                        };
                                        plot.Entities[z][x].Destination = plot.Destinations[z][x];
                                        plotedEntities.Add(plot.Entities[z][x]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            foreach (var entity in plotedEntities)
            {
                AddEntity(entity);
            }

            KnownRecipes = data.KnownRecipes.ToList();
            KnownBlueprints = data.KnownBlueprints.ToList();
            _firstSpawn = data.FirstSpawn;
            Weather = data.Weather;
            // Counters come back as saved; setting SpawnTypes afterwards replaces them with zeros.
            _daysSinceSpawn = data.DaysSinceSpawn.ToArray();
            WeatherTags = data.WeatherTags ?? new List<string>();
            // Schedule look-ahead state maps back from character indices, so every saved index
            // must be within AllCharacters.
            Preschedule = data.Preschedule.ToDictionary(kvp => _allCharacters[kvp.Key], kvp => kvp.Value);
            CurrentSchedule = data.CurrentSchedule.ToDictionary(kvp => _allCharacters[kvp.Key], kvp => kvp.Value);
            first = data.first;
            lastSchedule = data.lastSchedule;
            // Task targets are stored as entity ids and owners as character indices, -1 meaning
            // none; both resolve only now that all entities and characters exist.
            for(int i = 0; i < data.AllCharacters.Count; i++)
            {
                if(data.AllCharacters[i].CurrentTask != null && EntitiesById.ContainsKey(data.AllCharacters[i].CurrentTask.TargetEntity))
                {
                    characters[i].CurrentTask.TargetEntity = EntitiesById[data.AllCharacters[i].CurrentTask.TargetEntity];
                }
                characters[i].Owner = data.AllCharacters[i].Owner >= 0 ? characters[data.AllCharacters[i].Owner] : null;
            }
        }

        /// <summary>
        /// Brings every group current first, forced with zero extra time, so saved states include
        /// the time they still owed and no cache has to be saved; saving therefore changes the live
        /// simulation. Character references become AllCharacters indices.
        /// </summary>
        public SaveFile CreateSaveFileData()
        {
            UpdateEntities(new Random(), 0, true);
            var result = new SaveFile()
            {
                AllCharacters = _allCharacters.Select((character) => character.ConvertToCharacterSave(_allCharacters)).ToList(),
                Characters = _characters.Select((character) => _allCharacters.IndexOf(character)).ToList(),
                ChildBills = _childBills.Select((character) => _allCharacters.IndexOf(character)).ToList(),
                PirateBills = _pirateBills.Select((character) => _allCharacters.IndexOf(character)).ToList(),
                GhostBills = _ghostBills.Select((character) => _allCharacters.IndexOf(character)).ToList(),
                LimboBills = _limboBills.Select((character) => _allCharacters.IndexOf(character)).ToList(),
                SimpleScheduleBills = _simpleScheduleBills.Select((character) => _allCharacters.IndexOf(character)).ToList(),
                DummyBills = _dummyBills.Select((character) => _allCharacters.IndexOf(character)).ToList(),
                CutsceneCharacters = _cutsceneCharacters.Select((character) => _allCharacters.IndexOf(character)).ToList(),
                MeetCharacters = MeetCharacters.Where(character => _allCharacters.Contains(character)).Select((character) => _allCharacters.IndexOf(character)).ToList(),
                Weather = Weather,
                WeatherTags = WeatherTags,
                DaysSinceSpawn = _daysSinceSpawn.ToList(),

                Preschedule = Preschedule.Select(kvp => new KeyValuePair<int, Int64>(_allCharacters.IndexOf(kvp.Key), kvp.Value)).ToList(),
                CurrentSchedule = CurrentSchedule.Select(kvp => new KeyValuePair<int, int>(_allCharacters.IndexOf(kvp.Key), kvp.Value)).ToList(),
                first = first,
                lastSchedule = lastSchedule,

                Relationships = _relationships.ToDictionary(kvp => _allCharacters.IndexOf(kvp.Key), kvp => kvp.Value.ToDictionary(kvp2 => _allCharacters.IndexOf(kvp2.Key), kvp2 => kvp2.Value)),
                Married = _married.ToDictionary(kvp => _allCharacters.IndexOf(kvp.Key), kvp => _allCharacters.IndexOf(kvp.Value)),
                Children = _children.ToDictionary(kvp => _allCharacters.IndexOf(kvp.Key), kvp => kvp.Value.Select(character => _allCharacters.IndexOf(character)).ToList()),
                CurrentTime = _currentTime.CurrentTime,
                Entities = _entities.Select(entity => entity.ConvertToSaveEntity(_allCharacters, _plots)).ToList(),
                KnownRecipes = KnownRecipes.ToList(),
                KnownBlueprints = KnownBlueprints.ToList(),
                Plots = _plots.Select(plot => plot.ToPlotSave()).ToList(),
                FirstSpawn = _firstSpawn
            };
            return result;
        }

        /// <summary>
        /// Writes indented JSON, replacing any existing file at that path.
        /// </summary>
        public void Save(string fileName)
        {
            JsonSerializer serializer = new JsonSerializer();
            serializer.Formatting = Formatting.Indented;
            using (StreamWriter sw = new StreamWriter(fileName))
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                serializer.Serialize(writer, CreateSaveFileData());
            }
        }
        #endregion
        // - - - - - - - - - - //

        // PRIVATE VARIABLES //
        #region Private Variables

        #region Items
        private Dictionary<KeyValuePair<BaseItem, int>, int> exports = new Dictionary<KeyValuePair<BaseItem, int>, int>();

        private Dictionary<KeyValuePair<BaseItem, int>, int> imports = new Dictionary<KeyValuePair<BaseItem, int>, int>();
        #endregion
        private WeatherType weather;
        /// <summary>
        /// Indexed [month][position of the current weather in WeatherNames][position of the next
        /// weather]; the weights are normalized by their row sum, so a row need not add up to 1.
        /// </summary>
        public float[][][] WeatherMarkov;
        /// <summary>
        /// Indexed [month][position of the current weather in WeatherNames]; each pair is a
        /// probability and the tag it adds.
        /// </summary>
        public Tuple<float, string>[][][] WeatherTagChances;
        /// <summary>
        /// Checked at the start of each day; the first whose day mask contains today decides the
        /// weather.
        /// </summary>
        public WeatherOverride[] WeatherOverrides;

        /// <summary>
        /// True until the first midnight pass has run; saved with the game.
        /// </summary>
        private bool _firstSpawn = true;
        public List<long> KnownRecipes;
        public List<long> KnownBlueprints;
        private Func<string, bool> _writeDebugText;
        /// <summary>
        /// Absolute time at which a dummy must leave for its next-block task; removed once it
        /// switches or when no travel is needed.
        /// </summary>
        private Dictionary<Character, Int64> Preschedule = new Dictionary<Character, Int64>();
        /// <summary>
        /// Dummies already following the next block, with that block's index; cleared at every
        /// block change.
        /// </summary>
        private Dictionary<Character, int> CurrentSchedule = new Dictionary<Character, int>();
        private bool first = true;
        /// <summary>
        /// Index of the block entered last; a different index means a block change.
        /// </summary>
        private int lastSchedule;

        public List<Character> MeetCharacters;
        public List<string> WeatherTags = new List<string>();
        /// <summary>
        /// Daily blocks as tag, start and end in seconds of day; together they cover the whole day,
        /// and Sleep wraps past midnight.
        /// </summary>
        private List<Tuple<string, long, long, int>> schedule = new List<Tuple<string, long, long, int>>()
        {
            new Tuple<string, long, long, int>("Sleep", 22 * 60 * 60, 6 * 60 * 60, 1),
            new Tuple<string, long, long, int>("Eat", 6 * 60 * 60, 7 * 60 * 60, 1),
            new Tuple<string, long, long, int>("Work", 7 * 60 * 60, 18 * 60 * 60, -1),
            new Tuple<string, long, long, int>("Eat", 18 * 60 * 60, 19 * 60 * 60, 1),
            new Tuple<string, long, long, int>("Relax", 19 * 60 * 60, 22 * 60 * 60, -1)
        };
        private static Dictionary<WeatherType, string> WeatherToString;
        /// <summary>
        /// Weather seen by the previous sub-step; compared with Weather at the start of each
        /// sub-step to detect a change.
        /// </summary>
        private WeatherType _oldWeather;

        private static Dictionary<BaseItem, List<KeyValuePair<BaseTask, int>>> SavedCreateTasksWithAmounts = new Dictionary<BaseItem, List<KeyValuePair<BaseTask, int>>>();

        //class used for program access
        public struct ProcessPath
        {
            public Int64 TimeCost;
            public List<KeyValuePair<BaseItem, int>> Requirements;
            public List<KeyValuePair<BaseItem, int>> Products;
            public List<SkillRequirement> SkillRequirements;
            public List<BaseTask> BaseTasks;
            public ItemDelta ReducedBy;
        }
        #endregion
        // - - - - - - - - - - //

        // PRIVATE METHODS //
        #region Private Methods
        private static Int32[] ListSum(List<Int32> currentList, List<KeyValuePair<ProcessPath, Int32>> processes, Dictionary<BaseItem, Int32> itemsToIndex)
        {
            Int32[] movement = new Int32[itemsToIndex.Count];
            foreach (Int32 index in currentList)
            {
                KeyValuePair<ProcessPath, Int32> process = processes[index];
                foreach (KeyValuePair<BaseItem, Int32> product in process.Key.Products)
                {
                    if (itemsToIndex.ContainsKey(product.Key))
                    {
                        movement[itemsToIndex[product.Key]] += product.Value;
                    }
                }
            }
            return movement;
        }

        /// <summary>
        /// For each possible task that passes its stat and skill checks and has item requirements,
        /// checks the character's inventory; only a task failing that check adds its dictionary of
        /// shortfalls, keyed Id or Tag with the missing quantity, and passing tasks leave no entry.
        /// </summary>
        public List<Dictionary<string, List<Tuple<string, int>>>> TasksWithItemRequirementsMet(Character c)
        {
            var reasonsItPassed = new List<Dictionary<string, List<Tuple<string, int>>>>();
            foreach (var task in BaseTask.PossibleTasks)
            {
                if (task.Requirements != null)
                {
                    if (task.Requirements.StatRequirements != null)
                    {
                        bool temp = true;
                        foreach (var statReq in task.Requirements.StatRequirements)
                        {
                            var stat = c.GetStat(statReq.Stat, 0);
                            // Range requires Lower ≤ stat ≤ Ceiling; otherwise GreaterOrEqual
                            // requires stat ≥ Lower and the rest require stat below Lower. A
                            // missing stat reads as 0, so with Lower 50 and neither flag, 0 and 49
                            // pass and 50 fails.
                            if (statReq.Range ? (stat < statReq.Lower || stat > statReq.Ceiling) :
                                statReq.GreaterOrEqual ? stat < statReq.Lower : stat >= statReq.Lower)
                            {
                                temp = false;
                                break;
                            }
                        }
                        if (!temp)
                        {
                            continue;
                        }
                    }
                    if (task.Requirements.SkillRequirements != null)
                    {
                        bool temp = true;
                        foreach (var skillReq in task.Requirements.SkillRequirements)
                        {
                            if (c.GetSkill(skillReq.Skill, 0) < skillReq.Lower)
                            {
                                temp = false;
                                break;
                            }
                        }
                        if (!temp)
                        {
                            continue;
                        }
                    }
                    if (task.Requirements.ItemRequirements != null)
                    {
                        Dictionary<string, List<Tuple<string, int>>> dict = new Dictionary<string, List<Tuple<string, int>>>();

                        bool temp = true;
                        foreach (var itemRequirement in task.Requirements.ItemRequirements)
                        {
                            bool priorTemp = temp;

                            IEnumerable<KeyValuePair<StaticItem, int>> itemsUsed;
                            if (string.IsNullOrEmpty(itemRequirement.Tag))
                            {
                                itemsUsed = c.Inventory.Where(item => item.Key.BaseItem.Id == itemRequirement.Id);
                                // Amounts add every inventory entry with the id; holding 3 against
                                // a Quantity of 8 records a shortfall of 5.
                                var amount = itemsUsed.Sum(kvp => kvp.Value);
                                if (amount < itemRequirement.Quantity)
                                {
                                    if (!dict.ContainsKey("Id"))
                                    {
                                        dict["Id"] = new List<Tuple<string, int>>();
                                    }
                                    dict["Id"].Add(new Tuple<string, int>("" + itemRequirement.Id, itemRequirement.Quantity - amount));
                                    temp = false;
                                }
                            }
                            else
                            {
                                itemsUsed = c.Inventory.Where(item => item.Key.BaseItem.Tags.Contains(itemRequirement.Tag));
                                var amount = itemsUsed.Sum(kvp => kvp.Value);
                                if (amount < itemRequirement.Quantity)
                                {
                                    if (!dict.ContainsKey("Tag"))
                                    {
                                        dict["Tag"] = new List<Tuple<string, int>>();
                                    }
                                    dict["Tag"].Add(new Tuple<string, int>("" + itemRequirement.Tag, itemRequirement.Quantity - amount));
                                    temp = false;
                                }
                            }
                            // When the check has failed so far and this requirement carries
                            // conditions, the result becomes false unless some counted item meets
                            // all of them, in which case it returns to its value before this
                            // requirement. The shortfall entry stays in dict either way.
                            if (!temp && itemRequirement.Requirements != null)
                            {
                                temp = false;
                                foreach (var item in itemsUsed)
                                {
                                    var legalItem = true;
                                    foreach (var cond in itemRequirement.Requirements)
                                    {
                                        // Only status, season, perk and blessing conditions are
                                        // checked for items; other condition types pass.
                                        if (cond.Type == ConditionalType.STATUS)
                                        {
                                            if (item.Key.Status.ContainsKey(cond.StatusName))
                                            {
                                                var value = item.Key.Status[cond.StatusName];
                                                Int64 target;
                                                if(cond.ValueOrSource.Which == 0)
                                                {
                                                    target = cond.ValueOrSource.Value;
                                                }
                                                else
                                                {
                                                    // A source of BaseStatMinusOne: followed by a stat
                                                    // name targets the item's base value of that stat
                                                    // minus one, so base Freshness 5 gives 4; other
                                                    // sources parse the base item's Values entry.
                                                    if(cond.ValueOrSource.SourceKey.StartsWith("BaseStatMinusOne:"))
                                                    {
                                                        target = item.Key.BaseItem.BaseStats[cond.ValueOrSource.SourceKey.Substring("BaseStatMinusOne:".Length)] - 1;
                                                    }
                                                    else
                                                    {
                                                        target = Int64.Parse(item.Key.BaseItem.Values[cond.ValueOrSource.SourceKey]);
                                                    }
                                                }
                                                if ((cond.LessThanOrEqual && value > target) || (!cond.LessThanOrEqual && value <= target))
                                                {
                                                    legalItem = false;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                legalItem = false;
                                                break;
                                            }
                                        }
                                        else if (cond.Type == ConditionalType.SEASON)
                                        {
                                            Int64 target;
                                            if (cond.ValueOrSource.Which == 0)
                                            {
                                                target = cond.ValueOrSource.Value;
                                            }
                                            else
                                            {
                                                target = Int64.Parse(item.Key.BaseItem.Values[cond.ValueOrSource.SourceKey]);
                                            }
                                            if (target != _currentTime.GetMonth() ^ cond.LessThanOrEqual)
                                            {
                                                legalItem = false;
                                                break;
                                            }
                                        }
                                        else if (cond.Type == ConditionalType.PERK)
                                        {
                                            Int64 target;
                                            if (cond.ValueOrSource.Which == 0)
                                            {
                                                target = cond.ValueOrSource.Value;
                                            }
                                            else
                                            {
                                                target = Int64.Parse(item.Key.BaseItem.Values[cond.ValueOrSource.SourceKey]);
                                            }
                                            if (!GameData.Instance.HasPerk((int)target))
                                            {
                                                legalItem = false;
                                                break;
                                            }
                                        }
                                        else if (cond.Type == ConditionalType.BLESSING)
                                        {
                                            Int64 target;
                                            if (cond.ValueOrSource.Which == 0)
                                            {
                                                target = cond.ValueOrSource.Value;
                                            }
                                            else
                                            {
                                                target = Int64.Parse(item.Key.BaseItem.Values[cond.ValueOrSource.SourceKey]);
                                            }
                                            if (!GameData.Instance.HasBlessing((int)target))
                                            {
                                                legalItem = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (legalItem)
                                    {
                                        temp = priorTemp;
                                        break;
                                    }
                                }
                            }
                        }
                        if(!temp)
                        {
                            reasonsItPassed.Add(dict);
                        }
                    }
                }
            }
            return reasonsItPassed;
        }
        #endregion
        // - - - - - - - - - - //
    }
}
