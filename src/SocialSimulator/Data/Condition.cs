/*
 * Builds a fixed catalog of character conditions once, in the static constructor, as shared static
 * instances that carry an optional stat requirement, per-stat deltas, skill modifiers, a speed
 * modifier and walk or idle type overrides. Each instance is created by an object initializer. The
 * same instances are then gathered into TriggeringConditions, six conditions that all carry a
 * StatRequirement, and into ConditionsById for lookup by numeric Id, and Remedies is created
 * empty. Collections and fields share the same object references, so changing one instance's
 * settable members is seen through every path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace SocialSimulator.Data
{
    /// <summary>
    /// Holds one condition's data; nothing in this class applies it. The properties are plain
    /// get/set wrappers with no checks, so a zero or negative Duration, or a null StatRequirement,
    /// StatDeltas or SkillModifier, passes through unchanged, and callers must test for null before
    /// reading them.
    /// </summary>
    public class Condition
    {
        private string _name;
        /// <summary>
        /// Duration is in game seconds
        /// </summary>
        private long _duration;
        /// <summary>
        /// Id of the condition
        /// </summary>
        private long _id;
        /// <summary>
        /// Left null for every condition below that sets no requirement. Lantern and Pregnant use
        /// GreaterOrEqual with Range false and both bounds at 1; the others that set one use Range
        /// true, with Lower and Ceiling marking a band.
        /// </summary>
        private StatRequirement _statRequirement;

        /// <summary>
        /// Some conditions have stat deltas, and so are triggered from this
        /// </summary>
        private List<Tuple<string, StatDelta>> _statDeltas;

        //Some conditions modify skills, so skill modifier can be applied right away
        public Dictionary<string, int> SkillModifier;

        //Not all conditions modify character speed
        public float SpeedModifier = 1;

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        /// <summary>
        /// Values set below are -1, a multiple of FarmTime.TICKS_IN_HOUR, or the bare 2 on
        /// SleepBeGone; Sick never sets it and keeps the long default of 0.
        /// </summary>
        public long Duration
        {
            get => _duration;
            set => _duration = value;
        }

        /// <summary>
        /// Used as the key when ConditionsById is built, so changing Id afterwards does not move
        /// the entry to a new key.
        /// </summary>
        public long Id
        {
            get => _id;
            set => _id = value;
        }

        /// <summary>
        /// Stays -1 unless a condition sets it; the values set below are 1, 6 and 7.
        /// </summary>
        public int WalkType = -1;
        /// <summary>
        /// Stays -1 unless set; only Dizzy, Nauseated and Drunk set it, each to 5.
        /// </summary>
        public int IdleType = -1;

        /// <summary>
        /// Internal, so only code in the same assembly can read or replace a condition's
        /// requirement.
        /// </summary>
        internal StatRequirement StatRequirement
        {
            get => _statRequirement;
            set => _statRequirement = value;
        }


        /// <summary>
        /// Each tuple names its target stat by string, and the list keeps initializer order. It is
        /// null for conditions that define no deltas, such as Sleepy and Peckish.
        /// </summary>
        internal List<Tuple<string, StatDelta>> StatDeltas
        {
            get => _statDeltas;
            set => _statDeltas = value;
        }

        /// <summary>
        /// Both priorities default to 0. Sleepy and Exhausted set WalkType 7 but leave
        /// WalkTypePriority at 0, Dizzy, Nauseated and Drunk use 1, and Pregnant's 2 is the highest
        /// set here.
        /// </summary>
        public int WalkTypePriority;
        public int IdleTypePriority;
        public static Condition Sleepy;
        public static Condition Exhausted;
        public static Condition Peckish;
        public static Condition Hungry;
        public static Condition Starving;
        public static Condition WellRested;
        public static Condition Sick;
        public static Condition Lantern;
        public static Condition Darkness;
        public static Condition HealthPlus;
        public static Condition CookingBuff;
        public static Condition FarmingBuff;
        public static Condition ForagingBuff;
        public static Condition FishingBuff;
        public static Condition SocialBuff;
        public static Condition CraftingBuff;
        public static Condition Speedy;
        public static Condition DeathImminent;
        public static Condition Dizzy;

        public static Condition NoNeeds;
        public static Condition Lucky;
        public static Condition Nauseated;
        public static Condition SuperLucky;
        public static Condition Pregnant;
        public static Condition Immortal;
        public static Condition Drunk;
        public static Condition DissolveDisease;
        public static Condition InstantCash;
        public static Condition SleepBeGone;
        public static Condition TransportToForest;
        public static Condition HomeSweetHome;
        public static Condition ToLimbo;
        public static Condition DownYouGo;
        public static Condition Soapy;
        public static Condition NoHunger;
        public static Condition NoEnergy;
        public static Condition RequestingRain;
        public static Condition NewYou;

        public static Condition Condition1010;
        public static Condition Condition1011;
        public static Condition Condition1020;
        public static Condition Condition1030;
        public static Condition Condition1031;
        public static Condition Condition1040;
        public static Condition Condition1050;
        public static Condition Condition1060;
        public static Condition Cure2010;
        public static Condition CureTried2011;
        public static Condition Cure2020;
        public static Condition CureTried2021;
        public static Condition Cure2030;
        public static Condition CureTried2031;
        public static Condition Cure2050;
        public static Condition CureTried2051;
        public static Condition Cure2060;
        public static Condition CureTried2061;
        public static Condition CureTried3010;
        public static Condition CureTried3020;
        public static Condition CureTried30;
        public static Condition Death3010;
        public static Condition Death3040;
        public static Condition Death3050;
        public static Condition Death3060;
        public static List<Condition> TriggeringConditions;
        public static Dictionary<long, Condition> ConditionsById;
        public static Dictionary<Condition, BaseItem> Remedies;


        /// <summary>
        /// Runs once, before the first use of any static member of Condition, and reads
        /// Character.FullHunger, FullHealth, FullEnergy and the FarmTime constants at that moment.
        /// An exception thrown here surfaces as a TypeInitializationException and leaves the whole
        /// type unusable.
        /// </summary>
        static Condition()
        {
            // The Energy band 2880001–6480000 starts one above Exhausted's ceiling of 2880000, so
            // the two bands meet without sharing a bound; an Energy above 6480000 falls in neither
            // band.
            Sleepy = new Condition
            {
                Name = "Sleepy", Duration = -1, Id = 0,
                StatRequirement = new StatRequirement
                {
                    Range = true, Lower = 2880001, Ceiling = 6480000,
                    Stat = "Energy"
                },
                SpeedModifier = 0.8f,
                WalkType = 7
            };
            // Same Energy stat and walk type as Sleepy, but with a lower band, a lower speed
            // modifier (0.7 against 0.8) and a Health delta of -100.
            Exhausted = new Condition
            {
                Name = "Exhausted", Duration = -1, Id = 1,
                StatRequirement = new StatRequirement
                {
                    Range = true, Lower = 0, Ceiling = 2880000,
                    Stat = "Energy"
                },
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Health",
                        new StatDelta {Source = new ValueOrSource(-100)})
                },
                SpeedModifier = 0.7f,
                WalkType = 7
            };
            // The three Hunger bands are cut at quarters of Character.FullHunger, and each Lower
            // is one above the next band's Ceiling so no bound is shared. If FullHunger were 1000:
            // Starving is 0–250, Hungry 251–500 and Peckish 501–750, and a value above 750 matches
            // none of them.
            Peckish = new Condition
            {
                Name = "Peckish", Duration = -1, Id = 2,
                StatRequirement = new StatRequirement
                {
                    Range = true, Lower = Character.FullHunger / 2 + 1, Ceiling = Character.FullHunger * 3 / 4,
                    Stat = "Hunger"
                }
            };
            // Lower is FullHunger / 4 + 1, which starts just above Starving's ceiling. It carries
            // two deltas: Health -100 and Hunger +50.
            Hungry = new Condition
            {
                Name = "Hungry", Duration = -1, Id = 3,
                StatRequirement = new StatRequirement
                {
                    Range = true, Lower = Character.FullHunger / 4 + 1, Ceiling = Character.FullHunger / 2,
                    Stat = "Hunger"
                },
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Health",
                        new StatDelta {Source = new ValueOrSource(-100)}),
                    new Tuple<string, StatDelta>("Hunger",
                        new StatDelta {Source = new ValueOrSource(50)})
                }
            };
            // Starving's deltas are larger than Hungry's in both stats (Health -200, Hunger +75),
            // and it also sets a speed modifier of 0.9.
            Starving = new Condition
            {
                Name = "Starving", Duration = -1, Id = 4, SpeedModifier = 0.9f,
                StatRequirement = new StatRequirement
                {
                    Range = true, Lower = 0, Ceiling = Character.FullHunger / 4, Stat = "Hunger"
                },
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Health",
                        new StatDelta {Source = new ValueOrSource(-200)}),
                    new Tuple<string, StatDelta>("Hunger",
                        new StatDelta {Source = new ValueOrSource(75)})
                }
            };
            // Sets only a timed duration of 8 * FarmTime.TICKS_IN_HOUR; it has no deltas,
            // requirement or modifiers.
            WellRested = new Condition {Name = "Well Rested", Duration = 8 * FarmTime.TICKS_IN_HOUR, Id = 5};
            // Duration is not set here, so it keeps the long default of 0, unlike the -1 or
            // positive values on every other condition in this class.
            Sick = new Condition {Name = "Sick", Id = 6, SpeedModifier = 0.8f};
            // Its delta passes the string "106" to ValueOrSource rather than a number, the only
            // string-sourced delta in this class. Its requirement checks the same LampOil stat
            // that the delta targets.
            Lantern = new Condition
            {
                Name = "Lantern", Duration = -1, Id = 7,
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("LampOil",
                        new StatDelta {Source = new ValueOrSource("106")})
                },
                StatRequirement = new StatRequirement
                {
                    GreaterOrEqual = true, Range = false, Lower = 1, Ceiling = 1, Stat = "LampOil"
                }
            };
            // Sets only a speed modifier of 0.8; it has no deltas or requirement.
            Darkness = new Condition {Name = "Darkness", Duration = -1, Id = 8, SpeedModifier = 0.8f};
            // A timed condition of 12 * FarmTime.TICKS_IN_HOUR with a single Health +150 delta.
            HealthPlus = new Condition
            {
                Name = "Health Plus", Duration = 12 * FarmTime.TICKS_IN_HOUR, Id = 9,
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Health",
                        new StatDelta {Source = new ValueOrSource(150)})
                }
            };
            // This and the five buffs after it share one pattern: a 12-hour duration and a
            // SkillModifier holding one skill key set to 3. Conditions that do not set
            // SkillModifier leave it null.
            CookingBuff = new Condition {Name = "Cooking Buff", Duration = 12 * FarmTime.TICKS_IN_HOUR, Id = 10,
                SkillModifier = new Dictionary<string, int>() {{"Cooking", 3}}
            };
            FarmingBuff = new Condition {Name = "Farming Buff", Duration = 12 * FarmTime.TICKS_IN_HOUR, Id = 11,
                SkillModifier = new Dictionary<string, int>() {{"Farming", 3}}
            };
            ForagingBuff = new Condition {Name = "Foraging Buff", Duration = 12 * FarmTime.TICKS_IN_HOUR, Id = 12,
                SkillModifier = new Dictionary<string, int>() {{"Foraging", 3}}
            };
            FishingBuff = new Condition {Name = "Fishing Buff", Duration = 12 * FarmTime.TICKS_IN_HOUR, Id = 13,
                SkillModifier = new Dictionary<string, int>() {{"Fishing", 3}}
            };
            SocialBuff = new Condition {Name = "Social Buff", Duration = 12 * FarmTime.TICKS_IN_HOUR, Id = 14,
                SkillModifier = new Dictionary<string, int>() {{"Social", 3}}
            };
            CraftingBuff = new Condition {Name = "Crafting Buff", Duration = 12 * FarmTime.TICKS_IN_HOUR, Id = 15,
                SkillModifier = new Dictionary<string, int>() {{"Crafting", 3}}
            };
            // The only SpeedModifier above 1 in this class; the values set elsewhere run from 0.7
            // to 0.9, and the rest keep the default of 1.
            Speedy = new Condition {Name = "Speedy", Duration = 12 * FarmTime.TICKS_IN_HOUR, Id = 16, SpeedModifier = 1.5f};
            // Ceiling is FullHealth + 1, so the band covers every Health value from 0 up to one
            // above full. The delta negates FullHealth first and then divides by TICKS_IN_HOUR,
            // and integer division truncates toward zero: if TICKS_IN_HOUR were larger than
            // FullHealth, the delta would come out as 0.
            DeathImminent = new Condition
            {
                Name = "Death Imminent", Duration = -1, Id = 17,
                StatRequirement = new StatRequirement
                {
                    Range = true, Lower = 0, Ceiling = Character.FullHealth + 1, Stat = "Health"
                },
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Health",
                        new StatDelta {Source = new ValueOrSource(-Character.FullHealth / FarmTime.TICKS_IN_HOUR)})
                }
            };
            // Walk type 6 and idle type 5, each at priority 1, the same overrides that Nauseated
            // and Drunk use.
            Dizzy = new Condition
            {
                Name = "Dizzy", Duration = 12 * FarmTime.TICKS_IN_HOUR, Id = 18, SpeedModifier = 0.8f, WalkType = 6,
                WalkTypePriority = 1, IdleType = 5, IdleTypePriority = 1
            };
            // Three deltas applied in list order: Energy +1000, Hunger +1000 and Health -100.
            NoNeeds = new Condition
            {
                Name = "No Needs", Duration = -1, Id = 19,
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Energy",
                        new StatDelta {Source = new ValueOrSource(1000)}),
                    new Tuple<string, StatDelta>("Hunger",
                        new StatDelta {Source = new ValueOrSource(1000)}),
                    new Tuple<string, StatDelta>("Health",
                        new StatDelta {Source = new ValueOrSource(-100)})
                }
            };
            // Gives the six skill keys 1 each; SuperLucky uses the same keys at 3. The keys are
            // spelled the same as in the single-skill buffs, and a misspelled key would be just
            // another dictionary entry.
            Lucky = new Condition {Name = "Lucky", Duration = 12 * FarmTime.TICKS_IN_HOUR, Id = 20,
                SkillModifier = new Dictionary<string, int>()
                {
                    {"Farming", 1},
                    {"Foraging", 1},
                    {"Fishing", 1},
                    {"Social", 1},
                    {"Crafting", 1},
                    {"Cooking", 1}
                }
            };
            // Same walk and idle overrides as Dizzy, with a lower speed modifier of 0.7 and a
            // Vomit +1 delta.
            Nauseated = new Condition
            {
                Name = "Nauseated", Duration = 12 * FarmTime.TICKS_IN_HOUR, Id = 21, SpeedModifier = 0.7f, WalkType = 6,
                WalkTypePriority = 1, IdleType = 5, IdleTypePriority = 1,
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Vomit",
                        new StatDelta {Source = new ValueOrSource(1)})
                }
            };
            SuperLucky = new Condition {Name = "Super Lucky", Duration = 12 * FarmTime.TICKS_IN_HOUR, Id = 22,
                SkillModifier = new Dictionary<string, int>()
                {
                    {"Farming", 3},
                    {"Foraging", 3},
                    {"Fishing", 3},
                    {"Social", 3},
                    {"Crafting", 3},
                    {"Cooking", 3}
                }
            };
            // The only member of TriggeringConditions outside the Energy and Hunger bands. Its
            // requirement checks a stat named "Pregnant" with GreaterOrEqual, and its
            // WalkTypePriority of 2 is the highest in this class.
            Pregnant = new Condition
            {
                Name = "Pregnant", Duration = -1, Id = 23, SpeedModifier = 0.8f, WalkType = 1, WalkTypePriority = 2,
                StatRequirement = new StatRequirement
                {
                    GreaterOrEqual = true, Range = false, Lower = 1, Ceiling = 1, Stat = "Pregnant"
                },
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Hunger",
                        new StatDelta {Source = new ValueOrSource(-25)})
                }
            };
            // A single delta of -1 on the "Age" stat, with no duration limit.
            Immortal = new Condition
            {
                Name = "Immortal", Duration = -1, Id = 24,
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Age",
                        new StatDelta {Source = new ValueOrSource(-1)})
                }
            };
            // Same overrides and Vomit delta as Nauseated, but timed at 2 * FarmTime.TICKS_IN_HOUR
            // and with a speed modifier of 0.9.
            Drunk = new Condition
            {
                Name = "Drunk", Duration = 2 * FarmTime.TICKS_IN_HOUR, Id = 25, SpeedModifier = 0.9f, WalkType = 6,
                WalkTypePriority = 1, IdleType = 5, IdleTypePriority = 1,
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Vomit",
                        new StatDelta {Source = new ValueOrSource(1)})
                }
            };
            // This and the timed conditions that follow it carry only Name, Duration and Id;
            // whatever they do is not defined in this class.
            DissolveDisease = new Condition {Name = "Dissolve Disease", Duration = 2 * FarmTime.TICKS_IN_HOUR, Id = 26};
            InstantCash = new Condition {Name = "Instant Cash", Duration = 2 * FarmTime.TICKS_IN_HOUR, Id = 27};
            // Its Duration is the literal 2, not a multiple of TICKS_IN_HOUR, and it has one
            // Energy delta of 8640000.
            SleepBeGone = new Condition
            {
                Name = "Sleep Be Gone", Duration = 2, Id = 28,
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Energy",
                        new StatDelta {Source = new ValueOrSource(8640000)})
                }
            };
            TransportToForest = new Condition {Name = "Transport To Forest", Duration = 2 * FarmTime.TICKS_IN_HOUR, Id = 29};
            HomeSweetHome = new Condition {Name = "Home Sweet Home", Duration = 2 * FarmTime.TICKS_IN_HOUR, Id = 30};
            ToLimbo = new Condition {Name = "To Limbo", Duration = 2 * FarmTime.TICKS_IN_HOUR, Id = 31};
            DownYouGo = new Condition {Name = "Down You Go", Duration = 2 * FarmTime.TICKS_IN_HOUR, Id = 32};
            // Carries only Name, Duration -1 and Id.
            Soapy = new Condition
            {
                Name = "Soapy", Duration = -1, Id = 33
            };
            // The delta equals Character.FullHunger, read when the static constructor runs;
            // NoEnergy follows the same pattern with FullEnergy.
            NoHunger = new Condition
            {
                Name = "No Hunger", Duration = -1, Id = 34,
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Hunger",
                        new StatDelta {Source = new ValueOrSource(Character.FullHunger)})
                }
            };
            NoEnergy = new Condition
            {
                Name = "No Energy", Duration = -1, Id = 35,
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Energy",
                        new StatDelta {Source = new ValueOrSource(Character.FullEnergy)})
                }
            };
            // RequestingRain and NewYou carry only Name, Duration -1 and Id.
            RequestingRain = new Condition {Name = "Requesting Rain", Duration = -1, Id = 36};
            NewYou = new Condition {Name = "New You", Duration = -1, Id = 37};
            // Ids from 1010 upward sit apart from the 0–37 range. This group pairs Cough, Vomit,
            // Hunger or Energy deltas with, in most cases, Health -100.
            Condition1010 = new Condition
            {
                Name = "Condition1010", Duration = -1, Id = 1010,
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Cough",
                        new StatDelta { Source = new ValueOrSource(1) }),
                    new Tuple<string, StatDelta>("Health",
                        new StatDelta {Source = new ValueOrSource(-100)})
                }
            };
            Condition1011 = new Condition
            {
                Name = "Condition1011", Duration = -1, Id = 1011,
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Cough",
                        new StatDelta { Source = new ValueOrSource(1) })
                }
            };
            Condition1020 = new Condition
            {
                Name = "Condition1020", Duration = -1, Id = 1020,
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Vomit",
                        new StatDelta { Source = new ValueOrSource(1) }),
                    new Tuple<string, StatDelta>("Health",
                        new StatDelta {Source = new ValueOrSource(-100)})
                }
            };
            Condition1030 = new Condition
            {
                Name = "Condition1030", Duration = -1, Id = 1030,
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Hunger",
                        new StatDelta {Source = new ValueOrSource(-100)}),
                    new Tuple<string, StatDelta>("Health",
                        new StatDelta {Source = new ValueOrSource(-100)})
                }
            };
            Condition1031 = new Condition
            {
                Name = "Condition1031", Duration = -1, Id = 1031,
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Vomit",
                        new StatDelta { Source = new ValueOrSource(1) })
                }
            };
            Condition1040 = new Condition
            {
                Name = "Condition1040", Duration = -1, Id = 1040,
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Energy",
                        new StatDelta {Source = new ValueOrSource(-50)}),
                    new Tuple<string, StatDelta>("Health",
                        new StatDelta {Source = new ValueOrSource(-100)})
                }
            };
            // The largest set in this group: three deltas (Cough +1, Energy -100, Health -100)
            // plus a speed modifier of 0.9.
            Condition1050 = new Condition
            {
                Name = "Condition1050", Duration = -1, Id = 1050, SpeedModifier = 0.9f,
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Cough",
                        new StatDelta { Source = new ValueOrSource(1) }),
                    new Tuple<string, StatDelta>("Energy",
                        new StatDelta {Source = new ValueOrSource(-100)}),
                    new Tuple<string, StatDelta>("Health",
                        new StatDelta {Source = new ValueOrSource(-100)})
                }
            };
            Condition1060 = new Condition
            {
                Name = "Condition1060", Duration = -1, Id = 1060, SpeedModifier = 0.9f,
                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Energy",
                        new StatDelta {Source = new ValueOrSource(-50)}),
                    new Tuple<string, StatDelta>("Health",
                        new StatDelta {Source = new ValueOrSource(-100)})
                }
            };
            // The Cure and CureTried entries from here on carry only Name, Duration -1 and Id.
            Cure2010 = new Condition
            {
                Name = "Cure2010", Duration = -1, Id = 2010
            };
            // The Name string is "Cure2011", without "Tried", so code that matches on Name must
            // use the string as written.
            CureTried2011 = new Condition
            {
                Name = "Cure2011", Duration = -1, Id = 2011
            };
            Cure2020 = new Condition
            {
                Name = "Cure2020", Duration = -1, Id = 2020
            };
            CureTried2021 = new Condition
            {
                Name = "CureTried2021", Duration = -1, Id = 2021
            };
            Cure2030 = new Condition
            {
                Name = "Cure2030", Duration = -1, Id = 2030
            };
            CureTried2031 = new Condition
            {
                Name = "CureTried2031", Duration = -1, Id = 2031
            };
            Cure2050 = new Condition
            {
                Name = "Cure2050", Duration = -1, Id = 2050
            };
            CureTried2051 = new Condition
            {
                Name = "CureTried2051", Duration = -1, Id = 2051
            };
            Cure2060 = new Condition
            {
                Name = "Cure2060", Duration = -1, Id = 2060
            };
            CureTried2061 = new Condition
            {
                Name = "CureTried2061", Duration = -1, Id = 2061
            };
            // Carries the same Name and Id as CureTried2061 and is not in ConditionsById, so a
            // lookup of Id 2061 returns CureTried2061, not this object.
            CureTried3010 = new Condition
            {
                Name = "CureTried2061", Duration = -1, Id = 2061
            };            
            // Same Name and Id as CureTried2061, and likewise absent from ConditionsById.
            CureTried3020 = new Condition
            {
                Name = "CureTried2061", Duration = -1, Id = 2061
            };          
            // Same Name and Id as CureTried2061, and likewise absent from ConditionsById.
            CureTried30 = new Condition
            {
                Name = "CureTried2061", Duration = -1, Id = 2061
            };            
            // The parentheses make the divisor 48 * TICKS_IN_HOUR; without them the division would
            // run before the multiply. If FullHealth were 1000000 and TICKS_IN_HOUR 3600, the
            // divisor is 172800 and the delta truncates to -5. Death3060 uses the same formula.
            Death3010 = new Condition
            {
                Name = "Death3010", Duration = -1, Id = 3010,

                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Health",
                        new StatDelta { Source = new ValueOrSource(-Character.FullHealth / (48 * FarmTime.TICKS_IN_HOUR)) })
                }
            };
            // Divides by FarmTime.TICKS_IN_DAY instead; Death3050 is built the same way.
            Death3040 = new Condition
            {
                Name = "Death3040", Duration = -1, Id = 3040,

                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Health",
                        new StatDelta { Source = new ValueOrSource(-Character.FullHealth / FarmTime.TICKS_IN_DAY) })
                }
            };
            Death3050 = new Condition
            {
                Name = "Death3050", Duration = -1, Id = 3050,

                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Health",
                        new StatDelta { Source = new ValueOrSource(-Character.FullHealth / FarmTime.TICKS_IN_DAY) })
                }
            };
            Death3060 = new Condition
            {
                Name = "Death3060", Duration = -1, Id = 3060,

                StatDeltas = new List<Tuple<string, StatDelta>>
                {
                    new Tuple<string, StatDelta>("Health",
                        new StatDelta { Source = new ValueOrSource(-Character.FullHealth / (48 * FarmTime.TICKS_IN_HOUR)) })
                }
            };
            // Holds the Energy and Hunger band conditions plus Pregnant. Lantern and DeathImminent
            // also carry a StatRequirement but are not in this list. Matching on this list is by
            // reference, because Condition does not override Equals.
            TriggeringConditions = new List<Condition>
            {
                Sleepy,
                Exhausted,
                Peckish,
                Hungry,
                Starving,
                Pregnant
            };
            // Built after every field is assigned: a field listed before its assignment would
            // still be null, and c.Id would throw. ToDictionary throws on a repeated key, so each
            // listed Id must be distinct, which is why entries sharing Id 2061 with CureTried2061
            // cannot be added. The list holds sixty of the static conditions.
            ConditionsById = new List<Condition>
                {
                    Sleepy,
                    Exhausted,
                    Peckish,
                    Hungry,
                    Starving,
                    WellRested,
                    Sick,
                    NoNeeds,
                    Lantern,
                    Darkness,
                    HealthPlus,
                    CookingBuff,
                    FarmingBuff,
                    ForagingBuff,
                    FishingBuff,
                    SocialBuff,
                    CraftingBuff,
                    Speedy,
                    DeathImminent,
                    Dizzy,
                    Lucky,
                    Nauseated,
                    SuperLucky,
                    Pregnant,
                    Immortal,
                    Drunk,
                    DissolveDisease,
                    InstantCash,
                    SleepBeGone,
                    TransportToForest,
                    HomeSweetHome,
                    ToLimbo,
                    DownYouGo,
                    RequestingRain,
                    NewYou,
                    Condition1010,
                    Condition1011,
                    Condition1020,
                    Condition1030,
                    Condition1031,
                    Condition1040,
                    Condition1050,
                    Condition1060,
                    Cure2010,
                    CureTried2011,
                    Cure2020,
                    CureTried2021,
                    Cure2030,
                    CureTried2031,
                    Cure2050,
                    CureTried2051,
                    Cure2060,
                    CureTried2061,
                    Death3010,
                    Death3040,
                    Death3050,
                    Death3060,
                    Soapy,
                    NoEnergy,
                    NoHunger
                }
                .ToDictionary(c => c.Id, c => c);
            // Starts empty, and nothing in this class adds entries. Keys compare by reference
            // because Condition does not override Equals or GetHashCode, so a lookup needs the
            // shared static instance; a new Condition with the same Id will not match.
            Remedies = new Dictionary<Condition, BaseItem>();
        }
    }
}
