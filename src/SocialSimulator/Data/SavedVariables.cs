/*
 * Defines the data that describes simulated tasks and entity snapshots: task templates with their
 * requirements, per-step stat deltas and finishing rewards, the CurrentTask wrapper for a task in
 * progress, and EntityState. ValueOrSource carries numbers that are either fixed or read from a
 * keyed variable, and most deltas and rewards reuse it. BaseTask holds a fixed set of built-in
 * task templates as static instances and gathers them into PossibleTasks and an id lookup.
 * EntityState receives its status and inventory only through its constructors, caches its hash on
 * first use, compares field by field, and saves owner and plot as list indexes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace SocialSimulator.Data
{
    // A type that can be either a number or a reference to a source to get a number from that stat's value
    public class ValueOrSource
    {
        /// <summary>
        /// Selects which of the two payload fields is meaningful: Value when STATIC, SourceKey when
        /// VARIABLE; the other field keeps its default.
        /// </summary>
        public ValueSource Which;
        public long Value;
        public string SourceKey;

        /// <summary>
        /// Leaves every field at its default so object initializers, including Clone, can set them
        /// directly.
        /// </summary>
        public ValueOrSource()
        {
        }

        // Provide as long
        public ValueOrSource(long value)
        {
            Value = value;
            Which = ValueSource.STATIC;
        }

        // Provide as a variable key
        public ValueOrSource(string key)
        {
            SourceKey = key;
            Which = ValueSource.VARIABLE;
        }

        // deep copy
        public ValueOrSource Clone()
        {
            // Every field is an enum, a long or a string, so copying them field by field gives a
            // copy that shares nothing mutable with the original.
            var newSource = new ValueOrSource
            {
                Which = Which,
                Value = Value,
                SourceKey = SourceKey,
            };

            return newSource;
        }
    }

    // Desceribes a change to a entity's stat
    public class StatDelta
    {
        /// <summary>
        /// The built-in tasks below never set Target, so their deltas keep the default 0.
        /// </summary>
        public int Target;
        public ValueOrSource Source;
    }

    // Requirements for a task to be able to be started by a character
    public class StatRequirement
    {
        public string Stat; // Which stat minimum applies to
        public long Lower; // How low is allowed
        public long Ceiling;
        public bool Range;
        public bool GreaterOrEqual;
    }

    public class DeltaRequirement
    {
        public RequirementType RequirementType;
        public int Floor;
        public int Ceiling;
    }

    // Requirements for a task to be able to be started by a character
    public class SkillRequirement
    {
        public string Skill; // Which skill minimum applies to
        public int Lower; // Above what amount is allowed
    }

    public class TaskRequirements
    {
        public List<StatRequirement> StatRequirements;
        public List<ItemRequirement> ItemRequirements;
        public List<SkillRequirement> SkillRequirements;
        public EntityRequirement? EntityRequirement;
    }

    public class FinishingRewards
    {
        public List<DeltaRequirement> Requirement;
        public List<StatReward> StatRewards; // List of rewards to get after the task is done, if non-null
        public List<ItemReward> ItemRewards;
        public List<ConditionReward> ConditionRewards;
        public List<EntityReward> EntityRewards;
        public List<RecipeReward> RecipeRewards;
        public List<BlueprintReward> BlueprintRewards;
    }

    // A reward given to a character if a task finishes uninterrupted
    public class StatReward
    {
        public string Name; // Which stat this reward adjusts
        public ValueOrSource Quantity; // How much this reward adjusts it by
        public ChangeType ChangeType;
    }

    public class ItemReward
    {
        /// <summary>
        /// Requirements and StatusChange start as empty collections, so a freshly built ItemReward
        /// never has them null, unlike EntityReward.StatusChange, which stays null unless assigned.
        /// </summary>
        public List<Conditional> Requirements = new List<Conditional>();
        public string EntityLookup;
        public long Id;
        public Dictionary<string, Tuple<ChangeType, long>> StatusChange = new Dictionary<string, Tuple<ChangeType, long>>();
        public ValueOrSource Quantity; // How many of this item to give
        public int Target;
    }

    public class ConditionReward
    {
        public ValueOrSource Id; // WHich condition you're getting
        public ValueOrSource Duration; // In game seconds
    }

    public class EntityReward
    {
        public bool Delete;
        /// <summary>
        /// Not initialized, so it is null unless a caller assigns it.
        /// </summary>
        public Dictionary<string, Tuple<ChangeType, long>> StatusChange;
        public ValueOrSource Convert;
        public List<Conditional> Requirements = new List<Conditional>();
    }

    public class RecipeReward
    {
        public ValueOrSource Id;
    }

    public class BlueprintReward
    {
        public ValueOrSource Id;
    }

    public class ItemDelta
    {
        public int Target;
        public string Property;
        public ValueOrSource DefaultValue;
        public ValueSource Source;
        public Int32 Modifier;
        public string ValueKey;

        public ItemDelta Clone()
        {
            // DefaultValue is deep-copied through ValueOrSource.Clone, so it must be non-null or
            // the call throws NullReferenceException; the strings and value fields are copied as
            // they are.
            return new ItemDelta
            {
                Target = Target,
                Property = Property,
                DefaultValue = DefaultValue.Clone(),
                Source = Source,
                Modifier = Modifier,
                ValueKey = ValueKey
        };
        }
    }

    public class EndingCondition
    {
        public int Target;
        public string Property;
        public int Value;
        public bool GreaterOrEqual;
    }

    public class BaseTask
    {
        public string Name;
        public long Id;
        public int Priority;
        /// <summary>
        /// Nullable; the built-in tasks use both positive lengths and -1.
        /// </summary>
        public int? Length;
        public long? NextTask;
        public TaskRequirements Requirements;
        public FinishingRewards FinishingRewards;
        public List<ItemDelta> ItemDeltas;
        public List<EndingCondition> EndingConditions;
        public List<string> Tags;
        /// <summary>
        /// Kept as a list of pairs rather than a dictionary, so one stat name can appear more than
        /// once, as Relax does with two "Joy" entries.
        /// </summary>
        public List<KeyValuePair<string, StatDelta>> Delta;
        public List<DeltaRequirement> DeltaRequirements;

        /// <summary>
        /// These static templates are single shared instances: anything that mutates one changes it
        /// for every holder, including the PossibleTasks and AllTasksById collections below, which
        /// reference the same objects. Fields it does not set, such as Delta and FinishingRewards,
        /// stay null.
        /// </summary>
        public static BaseTask Death = new BaseTask
        {
            Name = "Death",
            Priority = 0,
            Id = 1,
            Length = -1
        };

        /// <summary>
        /// 0x1C20 is 7200, a quarter of Sleep's 28800 length.
        /// </summary>
        public static BaseTask Unconscious = new BaseTask
        {
            Id = 2,
            Name = "Unconscious",
            Priority = 1,
            Length = 0x1C20,
            Delta = new List<KeyValuePair<string, StatDelta>>
            {
                new KeyValuePair<string, StatDelta>("Energy",
                    new StatDelta
                    {
                        Source = new ValueOrSource(200)
                    })
            },
            Tags = new List<string> { "Sleep" }
        };

        public static BaseTask Sleep = new BaseTask
        {
            Id = 3,
            Name = "Sleep",
            Priority = 1,
            Length = 28800,
            Tags = new List<string> { "Sleep" },
            Delta = new List<KeyValuePair<string, StatDelta>>
            {
                new KeyValuePair<string, StatDelta>("Energy",
                    new StatDelta
                    {
                        Source = new ValueOrSource(300)
                    })
            },
            DeltaRequirements = new List<DeltaRequirement>
            {
                null,
                new DeltaRequirement
                {
                    RequirementType = RequirementType.TIME,
                    Floor = 20 * 60 * 60,
                    Ceiling = 8 * 60 * 60,
                }
            },
            FinishingRewards = new FinishingRewards
            {
                Requirement = new List<DeltaRequirement>
                {
                    new DeltaRequirement
                    {
                        // The window runs from 0 to 12 * 60 * 60 = 43200.
                        RequirementType = RequirementType.TIME,
                        Floor = 0,
                        Ceiling = 12 * 60 * 60,
                    }
                },
                ConditionRewards = new List<ConditionReward>
                {
                    new ConditionReward
                    {
                        // 28800 is 8 * 60 * 60, which matches Sleep's own Length.
                        Duration = new ValueOrSource(28800),
                        Id = new ValueOrSource(5)
                    }
                }
            }
        };

        public static BaseTask Vomit = new BaseTask
        {
            Id = 7,
            Name = "Vomit",
            Priority = 1,
            Length = 600,
            Tags = new List<string> { },
            Delta = new List<KeyValuePair<string, StatDelta>>
            {
                new KeyValuePair<string, StatDelta>("Hunger",
                    new StatDelta
                    {
                        Source = new ValueOrSource(-300)
                    })
            },
            FinishingRewards = new FinishingRewards
            {
                StatRewards = new List<StatReward>
                        {
                            new StatReward
                            {
                                // Both Vomit and Cough finish by lowering a stat that shares the
                                // task's name by 2500; ChangeType is left at its default.
                                Name = "Vomit",
                                Quantity = new ValueOrSource(-2500)
                            }
                        }
            }
        };

        public static BaseTask Cough = new BaseTask
        {
            Id = 8,
            Name = "Cough",
            Priority = 1,
            Length = 120,
            Tags = new List<string> { },
            Delta = new List<KeyValuePair<string, StatDelta>> { },
            FinishingRewards = new FinishingRewards
            {
                StatRewards = new List<StatReward>
                        {
                            new StatReward
                            {
                                Name = "Cough",
                                Quantity = new ValueOrSource(-2500)
                            }
                        }
            }
        };

        /// <summary>
        /// Relax leaves Requirements, ItemDeltas, EndingConditions and FinishingRewards null, so
        /// code reading a template has to handle both null and empty lists.
        /// </summary>
        public static BaseTask Relax = new BaseTask
        {
            Id = 5,
            Name = "Relax",
            Priority = 2,
            Length = 10 * 60,
            Delta = new List<KeyValuePair<string, StatDelta>>
            {
                new KeyValuePair<string, StatDelta>("Joy",
                    new StatDelta
                    {
                        Source = new ValueOrSource(200)
                    }),
                new KeyValuePair<string, StatDelta>("Joy",
                    new StatDelta
                    {
                        Source = new ValueOrSource(600)
                    })
            },
            DeltaRequirements = new List<DeltaRequirement>
            {
                null,
                new DeltaRequirement
                {
                    RequirementType = RequirementType.TIME,
                    Floor = 19 * 60 * 60,
                    Ceiling = 22 * 60 * 60,
                }
            }
        };

        public static BaseTask EatFood = new BaseTask
        {
            Id = 4,
            Name = "Eat",
            Priority = 2,
            Length = 80,
            Tags = new List<string> {"ShowStatChange"},
            Requirements = new TaskRequirements
                {
                    ItemRequirements = new List<ItemRequirement>
                    {
                        new ItemRequirement
                        {
                            // The requirement uses target index 1, the same index the ItemReward
                            // below uses with a static quantity of -1.
                            Tag = "Food",
                            Target = 1,
                            Quantity = 1
                        }
                    }
                },
            Delta = new List<KeyValuePair<string, StatDelta>>(),
            DeltaRequirements = new List<DeltaRequirement>(),
            ItemDeltas = new List<ItemDelta>(),
            EndingConditions = new List<EndingCondition>(),
            FinishingRewards = new FinishingRewards
                {
                    ItemRewards = new List<ItemReward>
                    {
                        new ItemReward
                        {
                            // Target 1 ties this reward to the item matched by the Food
                            // requirement above.
                            Target = 1,
                            Quantity = new ValueOrSource(-1)
                        }
                    },
                    // Hack for now to reward actual amount done:
                    StatRewards = new List<StatReward>
                    {
                        new StatReward
                        {
                            // Built with the string constructor, so this quantity is VARIABLE with
                            // key "Hunger" and not a fixed number; the same applies to both
                            // condition reward fields below.
                            Name = "Hunger",
                            Quantity = new ValueOrSource("Hunger")
                        }
                    },
                    ConditionRewards = new List<ConditionReward>
                    {
                        new ConditionReward
                        {
                            Id = new ValueOrSource("ConditionId"),
                            Duration = new ValueOrSource("Duration")
                        }
                    }
                }
        };

        public static BaseTask Move = new BaseTask
        {
            Id = 6,
            Name = "Move",
            Priority = 2,
            Length = -1,
            Requirements = new TaskRequirements(),
            Delta = new List<KeyValuePair<string, StatDelta>>(),
            DeltaRequirements = new List<DeltaRequirement>(),
            ItemDeltas = new List<ItemDelta>(),
            EndingConditions = new List<EndingCondition>(),
            FinishingRewards = new FinishingRewards()
        };

        /// <summary>
        /// Static fields initialize in textual order, so these collections must stay below the task
        /// fields they reference; moved above, they would capture nulls. This list holds four of
        /// the eight templates: Death, Unconscious, Vomit and Cough are absent.
        /// </summary>
        public static List<BaseTask> PossibleTasks = new List<BaseTask>
        {
            Sleep,
            EatFood,
            Relax,
            Move
        };

        /// <summary>
        /// The indexer form of the initializer overwrites on a repeated key instead of throwing, so
        /// two templates sharing an Id would leave only the later one here; the current ids 1 to 8
        /// are distinct.
        /// </summary>
        public static Dictionary<long, BaseTask> AllTasksById = new Dictionary<long, BaseTask>
        {
            [Death.Id] = Death,
            [Unconscious.Id] = Unconscious,
            [Sleep.Id] = Sleep,
            [EatFood.Id] = EatFood,
            [Relax.Id] = Relax,
            [Move.Id] = Move,
            [Vomit.Id] = Vomit,
            [Cough.Id] = Cough
        };

        /// <summary>
        /// Returns Name, which is null for a BaseTask built without one.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    public class CurrentTask
    {
        public BaseTask BaseTask;
        public Dictionary<string, string> Status;
        public Dictionary<int, Item> Targets;
        public Entity TargetEntity;
        public UnityDestination Destination;

        /// <summary>
        /// Status gets a new dictionary whose string entries are shared, and each target Item is
        /// cloned unless newTargets is supplied, in which case that dictionary is used as it is.
        /// BaseTask, Destination and TargetEntity are shared references in the clone.
        /// </summary>
        public CurrentTask Clone(Dictionary<int, Item> newTargets = null)
        {
            var clone = new CurrentTask
            {
                BaseTask = BaseTask,
                Status = Status == null ? null : new Dictionary<string, string>(Status),
                Targets = newTargets != null ? newTargets : Targets == null ? null : Targets.ToDictionary(entry => entry.Key, entry => entry.Value.Clone()),
                Destination = Destination,
                TargetEntity = TargetEntity
            };
            return clone;
        }
    }

    public class EntityState
    {
        /// <summary>
        /// The cache stays valid because every property has a private setter assigned only in the
        /// constructors.
        /// </summary>
        private bool _hashCalculated;
        private int _cachedHash;

        /// <summary>
        /// There are four overloads so callers can pass either mutable or read-only dictionaries
        /// for status and inventory. Mutable ones are copied into an IReadOnlyDictionary, so later
        /// edits to the caller's dictionary don't show through.
        /// </summary>
        public EntityState(BaseEntity baseEntity, IReadOnlyDictionary<string, long> dictionary1, IReadOnlyDictionary<int, IReadOnlyList<Tuple<StaticItem, int>>> dictionary2, Character owner, Plot plot)
        {
            Base = baseEntity;
            Status = dictionary1;
            Inventory = dictionary2;
            Owner = owner;
            Plot = plot;
        }

        public EntityState(BaseEntity baseEntity, IReadOnlyDictionary<string, long> dictionary1, Dictionary<int, IReadOnlyList<Tuple<StaticItem, int>>> dictionary2, Character owner, Plot plot)
        {
            Base = baseEntity;
            Status = dictionary1;
            Inventory = dictionary2 == null ? null : new IReadOnlyDictionary<int, IReadOnlyList<Tuple<StaticItem, int>>>(dictionary2);
            Owner = owner;
            Plot = plot;
        }

        public EntityState(BaseEntity baseEntity, Dictionary<string, long> status, IReadOnlyDictionary<int, IReadOnlyList<Tuple<StaticItem, int>>> inventory, Character owner, Plot plot)
        {
            Base = baseEntity;
            Status = new IReadOnlyDictionary<string, long>(status);
            Inventory = inventory;
            Owner = owner;
            Plot = plot;
        }

        public EntityState(BaseEntity baseEntity, Dictionary<string, long> dictionary1, Dictionary<int, IReadOnlyList<Tuple<StaticItem, int>>> dictionary2 = null, Character owner = null, Plot plot = null)
        {
            Base = baseEntity;
            Status = new IReadOnlyDictionary<string, long>(dictionary1);
            Inventory = dictionary2 == null ? null : new IReadOnlyDictionary<int, IReadOnlyList<Tuple<StaticItem, int>>>(dictionary2);
            Owner = owner;
            Plot = plot;
        }

        public BaseEntity Base { get; private set; }
        public IReadOnlyDictionary<string, long> Status { get; private set; }
        public IReadOnlyDictionary<int, IReadOnlyList<Tuple<StaticItem, int>>> Inventory { get; private set; }
        public Character Owner { get; private set; }
        public Plot Plot { get; private set; }

        public EntityStateSave Save(List<Character> allCharacters, List<Plot> plots)
        {
            // Owner and Plot are stored as positions in the supplied lists, so a null or unlisted
            // owner or plot becomes -1. Inventory is written only when Base.HasInventory, and each
            // item is converted with ItemSave.Create; Status is copied into a new dictionary.
            return new EntityStateSave
            {
                BaseId = Base.Id,
                Inventory = Base.HasInventory ? Inventory.ToDictionary(kvp => kvp.Key, kvp => kvp.Value.Select(item => new KeyValuePair<ItemSave, int>(ItemSave.Create(item.Item1), item.Item2)).ToArray()) : null,
                Status = Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value),
                Owner = allCharacters.IndexOf(Owner),
                Plot = plots.IndexOf(Plot),
            };
        }

        public override int GetHashCode()
        {
            if (_hashCalculated)
                return _cachedHash;

            // Arithmetic here runs in the default unchecked context, so the products may overflow
            // and wrap. Worked case: no owner, base hash B, empty status, no inventory and no plot
            // give hash = B, then 31 * B, which is the result.
            var hash = Owner == null ? 0 : (Owner.GetHashCode() * 31);
            hash += Base.GetHashCode();

            hash *= 31;
            // Each status term is added independently, so dictionary enumeration order does not
            // change the sum.
            foreach (var kvp in Status)
                hash += (kvp.Key.GetHashCode() * 31 + kvp.Value.GetHashCode()) * 31;

            if (Inventory != null)
            {
                // Like status, each inventory slot's term is only added, so the dictionary's
                // enumeration order does not affect the result.
                hash *= 31;
                foreach (var itemKVP in Inventory)
                {
                    var entryHash = itemKVP.Key.GetHashCode() * 31;
                    foreach (var item in itemKVP.Value)
                        entryHash += (item.Item1.GetHashCode() * 31 + item.Item2.GetHashCode()) * 31;
                    hash += entryHash * 31;
                }
            }

            // A null plot skips the extra multiply, so states with and without a plot generally
            // hash differently.
            if (Plot != null)
            {
                hash *= 31;
                hash += Plot.GetHashCode();
            }
            _hashCalculated = true;
            _cachedHash = hash;
            return _cachedHash;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is EntityState))
                return false;

            return Equals((EntityState)obj);
        }

        public bool Equals(EntityState second)
        {
            if (ReferenceEquals(this, second))
                return true;

            // The hash check comes first as a cheap rejection; equal states always produce equal
            // hashes because both methods read the same fields.
            if (GetHashCode() != second.GetHashCode())
                return false;

            // Base, Owner and Plot are compared by reference, not by value.
            if (!ReferenceEquals(Base, second.Base))
                return false;

            if (!ReferenceEquals(Owner, second.Owner))
                return false;

            if (Inventory != null)
            {
                if (Inventory.Count != second.Inventory.Count)
                    return false;

                foreach (var kvp in Inventory)
                {
                    if (!second.Inventory.ContainsKey(kvp.Key))
                        return false;
                    var secondItems = second.Inventory[kvp.Key];
                    if (kvp.Value.Count != secondItems.Count)
                        return false;

                    // Items within a slot are compared position by position, so the same items in
                    // another order are unequal here even though the slot's hash sums them without
                    // regard to order.
                    for (var i = 0; i < kvp.Value.Count; i ++)
                        if (!secondItems[i].Item1.Equals(kvp.Value[i].Item1) || secondItems[i].Item2 != kvp.Value[i].Item2)
                            return false;
                }
            }

            // Status must have the same keys with the same values; the count check together with
            // the key lookups rules out extra keys on either side.
            if (Status.Count != second.Status.Count)
                return false;
            foreach (var kvp in Status)
                if (!second.Status.ContainsKey(kvp.Key) || second.Status[kvp.Key] != kvp.Value)
                    return false;

            return ReferenceEquals(Plot, second.Plot);
        }

        /// <summary>
        /// Classifies this entity against its plot: DEFAULT means it is the plot's default entity,
        /// OTHER that it sits on a plot without being that default, NONE that it has no plot, and
        /// ANY accepts everything. For example, an entity with Base.Id 3 on a plot whose
        /// DefaultEntity is 3 matches DEFAULT and fails OTHER.
        /// </summary>
        public bool EntityMatchesPlotType(PlotType plotType)
        {
            switch (plotType)
            {
                case PlotType.ANY:
                    return true;
                case PlotType.DEFAULT:
                    if (Plot == null)
                        return false;
                    if (Plot.Base.DefaultEntity != Base.Id)
                        return false;
                    return true;
                case PlotType.OTHER:
                    if (Plot == null)
                        return false;
                    if (Plot.Base.DefaultEntity == Base.Id)
                        return false;
                    return true;
                case PlotType.NONE:
                    if (Plot != null)
                        return false;
                    return true;
                default:
                    // Any PlotType value not handled above throws instead of returning false.
                    throw new Exception("Unknown plotType");
            }
        }
    }
}
