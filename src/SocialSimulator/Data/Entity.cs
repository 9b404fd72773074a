/*
 * Runtime instances of BaseEntity templates. Their changing data lives in an EntityState that each
 * mutator replaces with a newly built one instead of editing it in place. An entity comes either
 * from a template, drawing a UId from the shared NextId counter and building child entities
 * recursively, or from an EntitySave, where owner and plot are indices into the supplied lists and
 * items resolve through BaseItem.AllItemsById. Update moves status values by per-tick deltas
 * scaled by elapsed time and clamps them to inclusive ranges. ConvertToSaveEntity turns references
 * back into indices and UIds. Both construction paths need BaseEntity.BaseEntityById filled first.
 */
using SocialSimulator;
using SocialSimulator.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SocialSimulator.Data
{
    public class Entity
    {
        public EntityState EntityState;
        public static Dictionary<Character, List<Entity>> OwnersToEntities = new Dictionary<Character, List<Entity>>();
        /// <summary>
        /// Shared counter for UIds handed out by the template constructor; it starts at 1000 and
        /// ResetIds puts it back there.
        /// </summary>
        public static long NextId = 1000;
        /// <summary>
        /// Scratch buffer reused by Update for the summed per-tick rate of each status key; it is
        /// cleared at the start of each pass.
        /// </summary>
        private Dictionary<string, long> _currentDeltas = new Dictionary<string, long>();
        public long UId;
        public bool MarkedForDelete;
        public bool NeedsLocation = false;
        public string SpawnArea;
        public long SpawnerId = 0;
        public UnityDestination Destination;
        public Plot SpawnerPlot = null;
        public const int MAX_ENTITY_ITEMS = 1000;
        /// <summary>
        /// One entity per entry of the template's ChildEntities, in the same order; null when the
        /// template has none.
        /// </summary>
        public Entity[] Children;
        public Entity Parent;
        public long InitializedAs;
        public string Name;

        /// <summary>
        /// Used by Clone, which fills the fields itself without running any template logic.
        /// </summary>
        Entity() { }
        /// <summary>
        /// Status starts as a copy of DefaultStatus, or empty if there is none. The inventory is an
        /// empty slot map only when HasInventory is set, otherwise null. An entityUid of 0 means
        /// draw the next id from NextId.
        /// </summary>
        public Entity(BaseEntity baseEntity, long entityUid = 0, Character owner = null, Plot plot = null, Entity parent = null)
        {
            Parent = parent;
            // DefaultStatus is copied so later status changes never write into the template's
            // shared dictionary.
            EntityState = new EntityState(
                baseEntity,
                baseEntity.DefaultStatus is null ? new Dictionary<string, long>() : baseEntity.DefaultStatus.ToDictionary(kvp => kvp.Key, kvp => kvp.Value),
                baseEntity.HasInventory ? new Dictionary<int, IReadOnlyList<Tuple<StaticItem, int>>>() : null,
                owner,
                plot);
            // 0 means "not given": with NextId at 1000 the first new entity gets 1000 and NextId
            // becomes 1001.
            if (entityUid == 0)
            {
                UId = NextId++;
            }
            else
            {
                UId = entityUid;
            }
            SpawnerPlot = plot;
            // Each child constructor calls MakeChildren again, so nested templates yield a whole
            // tree, and every node takes its own UId from NextId.
            MakeChildren(baseEntity, owner);
        }

        /// <summary>
        /// Wraps one item and count pair in a list and defers to the list overload.
        /// </summary>
        public void UpdateInventory(int slot, Tuple<StaticItem, int> staticItemAndCount)
        {
            UpdateInventory(slot, new List<Tuple<StaticItem, int>> { staticItemAndCount });
        }

        /// <summary>
        /// Replaces one inventory slot and rebuilds the state. It needs a template with
        /// HasInventory, since otherwise the state was given a null inventory.
        /// </summary>
        public void UpdateInventory(int slot, List<Tuple<StaticItem, int>> staticItemAndCount = null)
        {
            // Copies every slot into new lists of new tuples that still point at the same
            // StaticItem objects, so the previous EntityState's inventory is left as it was.
            var newInventory = EntityState.Inventory.ToDictionary(kvp => kvp.Key, kvp => (IReadOnlyList<Tuple<StaticItem, int>>) kvp.Value.Select(item => new Tuple<StaticItem, int>(item.Item1, item.Item2)).ToList());
            // A null list clears the slot; a slot that is not present is simply left absent.
            if (staticItemAndCount is null)
            {
                if (newInventory.ContainsKey(slot))
                {
                    newInventory.Remove(slot);
                }
            }
            else
            {
                // Counts are summed over the whole list, so an empty list or counts that cancel
                // also clear the slot; for example, 3 and -3 remove it.
                var quantity = 0;
                foreach (var item in staticItemAndCount)
                {
                    quantity += item.Item2;
                }
                if (quantity == 0)
                {
                    newInventory.Remove(slot);
                }
                else
                {
                    newInventory[slot] = staticItemAndCount;
                }
            }
            // Status, owner and plot carry over unchanged; only the inventory is new.
            EntityState = new EntityState(EntityState.Base, EntityState.Status, newInventory, EntityState.Owner, EntityState.Plot);
        }

        public static void ResetIds()
        {
            NextId = 1000;
        }

        /// <summary>
        /// Restores an entity from a save. Template default keys missing from the save are first
        /// written into entitySave's own Status dictionary, so those keys get their defaults while
        /// saved values win.
        /// </summary>
        public Entity(EntitySave entitySave, List<Character> allCharacters, List<Plot> plots)
        {
            var baseEntity = BaseEntity.BaseEntityById[entitySave.EntityState.BaseId];
            if (baseEntity.DefaultStatus != null)
            foreach (var status in baseEntity.DefaultStatus)
            {
                if (!entitySave.EntityState.Status.ContainsKey(status.Key))
                {
                    entitySave.EntityState.Status[status.Key] = status.Value;
                }
            }
            // Items whose BaseItemId is not in BaseItem.AllItemsById are dropped, and a missing
            // saved inventory becomes empty. Owner or PlotSpawner of -1 means none; any other
            // value indexes allCharacters or plots. The state's plot is taken from PlotSpawner
            // too.
            EntityState = new EntityState(
                baseEntity,
                entitySave.EntityState.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value),
                baseEntity.HasInventory ? new IReadOnlyDictionary<int, IReadOnlyList<Tuple<StaticItem, int>>>((entitySave.EntityState.Inventory is null ? new Dictionary<int, KeyValuePair<ItemSave, int>[]>() : entitySave.EntityState.Inventory).ToDictionary(kvp => kvp.Key, kvp => (IReadOnlyList<Tuple<StaticItem, int>>) new ReadOnlyList<Tuple<StaticItem, int>>(kvp.Value.Where(item => BaseItem.AllItemsById.ContainsKey(item.Key.BaseItemId)).Select(item => new Tuple<StaticItem, int>(new StaticItem(BaseItem.AllItemsById[item.Key.BaseItemId], item.Key.Status.ToDictionary(kvp2 => kvp2.Key, kvp2 => kvp2.Value)), item.Value)).ToList()))) : null,
                entitySave.EntityState.Owner == -1 ? null : allCharacters[entitySave.EntityState.Owner],
                entitySave.PlotSpawner == -1 ? null : plots[entitySave.PlotSpawner]);
            // Children and Parent are not rebuilt by this constructor; the save holds them only as
            // UIds in ChildEntities and ParentEntity.
            UId = entitySave.UId;
            MarkedForDelete = entitySave.MarkedForDelete;
            NeedsLocation = entitySave.NeedsLocation;
            SpawnArea = entitySave.SpawnArea;
            SpawnerId = entitySave.SpawnerId;
            SpawnerPlot = entitySave.PlotSpawner == -1 ? null : plots[entitySave.PlotSpawner];
            InitializedAs = entitySave.InitializedAs;
            // The lookup runs only when a scene was saved and needs
            // GameData.Instance.CurrentSimulation to be set. An unknown scene or destination name
            // leaves Destination null.
            if (!string.IsNullOrEmpty(entitySave.Scene))
            {
                var atlas = GameData.Instance.CurrentSimulation.Atlas;
                Destination = atlas.DestinationsBySceneAndName.ContainsKey(entitySave.Scene) && atlas.DestinationsBySceneAndName[entitySave.Scene].ContainsKey(entitySave.DestinationName) ?
                    atlas.DestinationsBySceneAndName[entitySave.Scene][entitySave.DestinationName] : null;
            }
            Name = entitySave.Name;
        }

        /// <summary>
        /// Each key in Deltas gets a per-tick rate, the sum of its entries, and moves by rate times
        /// nextEventTime, clamped to StatusRange. All rates and starting values come from the
        /// status as it was before the call, because the new state is only swapped in at the end.
        /// The order of keys therefore never changes the result.
        /// </summary>
        internal void Update(long nextEventTime)
        {
            if (EntityState.Base.Deltas != null && EntityState.Base.Deltas.Count > 0)
            {
                _currentDeltas.Clear();
                foreach (var delta in EntityState.Base.Deltas)
                {
                    var sum = 0L;
                    foreach (var value in delta.Value)
                    {
                        // STATIC entries add a fixed amount. Any other source adds the current
                        // value of the status named by SourceKey, which must exist or the lookup
                        // throws.
                        if (value.Which == ValueSource.STATIC)
                        {
                            sum += value.Value;
                        }
                        else
                        {
                            sum += EntityState.Status[value.SourceKey];
                        }
                    }
                    _currentDeltas[delta.Key] = sum;
                }
                if (_currentDeltas.Count > 0)
                {
                    Dictionary<string, long> updatedStatus = null;
                    foreach (var delta in _currentDeltas)
                    {
                        // A key with no current status counts as 0, so a delta can add a new key
                        // to the status.
                        var currentValue = EntityState.Status.ContainsKey(delta.Key) ? EntityState.Status[delta.Key] : 0;
                        // For example, current 50, rate -2 and nextEventTime 10 give 30; with a
                        // range of (40, 100) the value is raised to 40.
                        long adjustedAmount = currentValue + (delta.Value * nextEventTime);
                        // Bounds are inclusive and apply only to keys listed in StatusRange; other
                        // keys are not limited.
                        if (EntityState.Base.StatusRange != null && EntityState.Base.StatusRange.ContainsKey(delta.Key))
                        {
                            if (adjustedAmount < EntityState.Base.StatusRange[delta.Key].Item1)
                            {
                                adjustedAmount = EntityState.Base.StatusRange[delta.Key].Item1;
                            }
                            else if (adjustedAmount > EntityState.Base.StatusRange[delta.Key].Item2)
                            {
                                adjustedAmount = EntityState.Base.StatusRange[delta.Key].Item2;
                            }
                        }
                        // The status dictionary is copied only at the first real change. If no key
                        // changes, the existing EntityState is kept.
                        if (currentValue != adjustedAmount)
                        {
                            if (updatedStatus is null)
                            {
                                updatedStatus = new Dictionary<string, long>();
                                foreach (var status in EntityState.Status)
                                {
                                    updatedStatus[status.Key] = status.Value;
                                }
                            }
                            updatedStatus[delta.Key] = adjustedAmount;
                        }
                    }
                    if (updatedStatus != null)
                    {
                        EntityState = new EntityState(
                            EntityState.Base,
                            updatedStatus,
                            EntityState.Inventory,
                            EntityState.Owner,
                            EntityState.Plot);
                    }
                }
            }
        }

        /// <summary>
        /// Owner and plot become list indices via EntityState.Save and plots.IndexOf. Parent and
        /// children are stored by UId, with -1 for no parent.
        /// </summary>
        internal EntitySave ConvertToSaveEntity(List<Character> allCharacters, List<Plot> plots)
        {
            long[] childrenUids;
            // A null Children array saves as null, and a null child slot leaves 0 in its place.
            if (Children != null)
            {
                childrenUids = new long[Children.Length];
                for (int i = 0; i < Children.Length; i++)
                {
                    if (Children[i] != null)
                    {
                        childrenUids[i] = Children[i].UId;
                    }
                }
            }
            else
            {
                childrenUids = null;
            }
            // An unset Destination saves an empty scene and name, which the loading constructor
            // treats as no destination.
            return new EntitySave()
            {
                UId = UId,
                MarkedForDelete = MarkedForDelete,
                NeedsLocation = NeedsLocation,
                SpawnArea = SpawnArea,
                SpawnerId = SpawnerId,
                EntityState = EntityState.Save(allCharacters, plots),
                PlotSpawner = SpawnerPlot != null ? plots.IndexOf(SpawnerPlot) : -1,
                ParentEntity = Parent != null ? Parent.UId : -1,
                ChildEntities = childrenUids,
                InitializedAs = InitializedAs,
                Scene = Destination == null ? string.Empty : Destination.Scene,
                DestinationName = Destination == null ? string.Empty : Destination.Name,
                Name = Name,
            };
        }

        /// <summary>
        /// Shallow copy of the listed fields: EntityState and Destination are shared, while
        /// Children, Parent, SpawnerPlot and Name keep their defaults.
        /// </summary>
        public Entity Clone()
        {
            return new Entity()
            {
                EntityState = EntityState,
                Destination = Destination,
                MarkedForDelete = MarkedForDelete,
                NeedsLocation = NeedsLocation,
                SpawnArea = SpawnArea,
                SpawnerId = SpawnerId,
                UId = UId,
                InitializedAs = InitializedAs,
            };
        }

        internal void SetOwner(Character billInLocation)
        {
            EntityState = new EntityState(EntityState.Base, EntityState.Status, EntityState.Inventory, billInLocation, EntityState.Plot);
        }

        /// <summary>
        /// The given dictionary goes into the new state as it is, with no range clamping.
        /// </summary>
        internal void SetStatus(Dictionary<string, long> newStatus)
        {
            EntityState = new EntityState(EntityState.Base, newStatus, EntityState.Inventory, EntityState.Owner, EntityState.Plot);
        }

        /// <summary>
        /// Builds one child per template entry, owned by the same character and with Parent set to
        /// this entity, then applies that entry's status overrides.
        /// </summary>
        private void MakeChildren(BaseEntity baseEntity, Character owner)
        {
            if (baseEntity.ChildEntities != null && baseEntity.ChildEntities.Count > 0)
            {
                Children = new Entity[baseEntity.ChildEntities.Count];
                for (int i = 0; i < Children.Length; i++)
                {
                    var childEntityBaseIdAndStatus = baseEntity.ChildEntities[i];
                    Children[i] = new Entity(BaseEntity.BaseEntityById[childEntityBaseIdAndStatus.Item1], parent: this, owner: owner);
                    // Only keys already in the child's default status are kept, and the first
                    // override with a matching key wins. Overrides for keys the child lacks are
                    // ignored: defaults {A:1, B:2} with overrides [(B,5), (C,9)] give {A:1, B:5}.
                    var status = new Dictionary<string, long>();
                    foreach (var kvp in Children[i].EntityState.Status)
                    {
                        long value = kvp.Value;
                        for (int j = 0; j < childEntityBaseIdAndStatus.Item2.Count; j++)
                        {
                            if (childEntityBaseIdAndStatus.Item2[j].Item1 == kvp.Key)
                            {
                                value = childEntityBaseIdAndStatus.Item2[j].Item2;
                                break;
                            }
                        }
                        status[kvp.Key] = value;
                    }
                    Children[i].SetStatus(status);
                }
            }
        }

        /// <summary>
        /// Switches the entity to another template: old children are marked for delete and dropped,
        /// new ones are built, and status is rebuilt from the new defaults. Returns the new
        /// children, or null when the new template has none.
        /// </summary>
        internal Entity[] SetBase(BaseEntity baseEntity)
        {
            if (Children != null)
            {
                for (int i = 0; i < Children.Length; i++)
                {
                    Children[i].MarkedForDelete = true;
                }
                Children = null;
            }
            MakeChildren(baseEntity, EntityState.Owner);
            // Keys the new template does not define are dropped, and shared keys keep their old
            // value clamped to the new range. Old {A:120, Z:3} with new defaults {A:0, B:5} and
            // range A (0, 100) gives {A:100, B:5}.
            var updatedStatus = baseEntity.DefaultStatus is null ? new Dictionary<string, long>() : baseEntity.DefaultStatus.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            foreach (var kvp in EntityState.Status)
            {
                if (updatedStatus.ContainsKey(kvp.Key))
                {
                    var value = kvp.Value;
                    if (baseEntity.StatusRange.ContainsKey(kvp.Key))
                    {
                        if (baseEntity.StatusRange[kvp.Key].Item1 > value)
                        {
                            value = baseEntity.StatusRange[kvp.Key].Item1;
                        }
                        else if (baseEntity.StatusRange[kvp.Key].Item2 < value)
                        {
                            value = baseEntity.StatusRange[kvp.Key].Item2;
                        }
                    }
                    updatedStatus[kvp.Key] = value;
                }
            }
            // Inventory, owner and plot survive the template change.
            EntityState = new EntityState(baseEntity, updatedStatus, EntityState.Inventory, EntityState.Owner, EntityState.Plot);
            return Children;
        }
    }
}
