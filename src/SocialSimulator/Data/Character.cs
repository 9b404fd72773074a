/*
 * Models one simulated character: stats and skills stored as name/value tuples, an inventory of
 * stacked items, worked items held by the current task, conditions that add per-tick stat changes,
 * and the task being performed. NextUpdate reports how many ticks may pass before one of the
 * checks in Update would change its outcome. Update then applies an interval: it moves stats and
 * item statuses, ends tasks, grants finishing rewards, and either chains to NextTask or asks the
 * Mind for a new task. Both methods read the per-tick deltas cached by UpdateStatDeltas, and
 * switching task or changing conditions clears that cache. Most stat, condition and trigger logic
 * runs only for GameData.Instance.PlayerCharacter. The class also filters tasks and candidate
 * items by their requirements, and converts to and from CharacterSave.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using System;
using System.Text;
using System.Globalization;
using UnityEngine.Localization;



namespace SocialSimulator.Data {
    public class Character {
		#region Static
		/// <summary>
		/// Distance covered per tick while moving. It seeds CharacterSpeed, which Update multiplies
		/// by the interval and NextUpdate divides into the remaining distance.
		/// </summary>
		public static float BaseMoveSpeedPerTick = 0.04f;
        /// <summary>
        /// Only these five names feed StatIndecies; a character's Stats list can hold more, such as
        /// LampOil, Vomit and Cough from StartingStats.
        /// </summary>
        public static List<string> StatNames = new List<string> { "Age", "Energy", "Hunger", "Joy", "Health" };
		/// <summary>
		/// Maps a stat name to the text shown for it; only Hunger has an entry.
		/// </summary>
		public static Dictionary<string, string> TextFriendlyNames = new Dictionary<string, string> {
			["Hunger"] = "Food"
		};
		/// <summary>
		/// Static fields initialize in declaration order, so these full values must stay above
		/// StartingStats and StatRange, which read them; declared below, they would still read 0.
		/// FullHunger is 17,280,000, so BaseDelta's Hunger change of -100 per tick empties it in
		/// 172,800 ticks.
		/// </summary>
		public static long FullHunger = 1440 * 12000;
		public static long FullHealth = 1440 * 42000;
		public static long FullEnergy = 1440 * 9000;
		/// <summary>
		/// Initial value of each stat a new character gets; the constructor copies this list. Every
		/// stat named in TriggeringStats appears here, which matters because NextUpdate and Update
		/// read those stats with GetStat without a default, and that overload throws for a missing
		/// stat.
		/// </summary>
		public static List<Tuple<string, long>> StartingStats = new List<Tuple<string, long>> {
			new Tuple<string, long>("Age", 0),
			new Tuple<string, long>("Energy", FullEnergy),
			new Tuple<string, long>("Hunger", FullHunger),
			new Tuple<string, long>("Joy", 1440 * 42000),
			new Tuple<string, long>("Health", FullHealth),
			new Tuple<string, long>("LampOil", 1440 * 200),
			new Tuple<string, long>("Vomit", 0),
			new Tuple<string, long>("Cough", 0),
		};
		/// <summary>
		/// Inclusive clamp bounds used by ChangeStat and SetStat. A stat with no entry here is
		/// clamped only to the full long range through _baseRange. Each upper bound equals the
		/// StartingStats value, so a new character starts Energy, Hunger, Joy, Health and LampOil
		/// at their maximum.
		/// </summary>
		public static List<Tuple<string, long, long>> StatRange = new List<Tuple<string, long, long>> {
			new Tuple<string, long, long>("Age", 0, 1440 * 50400),
			new Tuple<string, long, long>("Energy", 0, 1440 * 9000),
			new Tuple<string, long, long>("Hunger", 0, 1440 * 12000),
			new Tuple<string, long, long>("Joy", 0, 1440 * 42000),
			new Tuple<string, long, long>("Health", 0, 1440 * 42000),
			new Tuple<string, long, long>("LampOil", 0, 1440 * 200),
			new Tuple<string, long, long>("Vomit", 0, 1500),
			new Tuple<string, long, long>("Cough", 0, 2000),
		};
		/// <summary>
		/// Linear search by name. Unlike ChangeStat and SetStat, which fall back to _baseRange,
		/// this throws when the stat has no range entry.
		/// </summary>
		public static Tuple<string, long, long> GetStatRange(string statName) {
			for (int a = 0; a < StatRange.Count; ++a) {
				if (StatRange[a].Item1 == statName) {
					return StatRange[a];
				}
			}
			throw new Exception($"{statName} does not have base range.");
		}

		/// <summary>
		/// Per-tick change that UpdateStatDeltas starts from before adding condition and task
		/// deltas. Energy at 12,960,000 falls to 0 after 129,600 ticks at -100, which meets the
		/// Energy entry of TriggeringStats and forces BaseTask.Unconscious.
		/// </summary>
		public static List<Tuple<string, long>> BaseDelta = new List<Tuple<string, long>> {
			new Tuple<string, long>("Age", 1),
            new Tuple<string, long>("Energy", -100),
            new Tuple<string, long>("Hunger", -100),
            new Tuple<string, long>("Joy", -100),
			new Tuple<string, long>("Health", 100),
		};
		public static List<string> SkillNames = new List<string> {
		};
		/// <summary>
		/// Stat thresholds that force a task. GreaterOrEqual true fires when the stat is at or
		/// above Number, false when at or below it. Update switches to NewTask only when there is
		/// no task or the current task's Priority is greater than NewTask's, so a lower Priority
		/// value wins; NextUpdate uses the same test to predict when one fires.
		/// </summary>
		public static List<Requirement> TriggeringStats = new List<Requirement> {
			new Requirement {
				Name = "Death by old age",
				Stat = "Age",
				Number = 1440 * 50400,
				GreaterOrEqual = true,
				NewTask = BaseTask.Death,
			},
			new Requirement {
				Name = "Knocked unconscious",
				Stat = "Energy",
				Number = 0,
				GreaterOrEqual = false,
				NewTask = BaseTask.Unconscious,
			},
			new Requirement {
				Name = "Death by starvation",
				Stat = "Hunger",
				Number = 0,
				GreaterOrEqual = false,
				NewTask = BaseTask.Death,
			},
			new Requirement {
				Name = "Death by low health",
				Stat = "Health",
				Number = 0,
				GreaterOrEqual = false,
				NewTask = BaseTask.Death,
			},
			new Requirement {
				Name = "Puking",
				Stat = "Vomit",
				Number = 1500,
				GreaterOrEqual = true,
				NewTask = BaseTask.Vomit,
			},
			new Requirement {
				Name = "Coughing",
				Stat = "Cough",
				Number = 2000,
				GreaterOrEqual = true,
				NewTask = BaseTask.Cough,
			},
		};
		/// <summary>
		/// Maps each name in StatNames to its position, so Age gives 0 and Health gives 4; it must
		/// stay below StatNames so that list already exists when this initializer runs.
		/// </summary>
		public static Dictionary<string, int> StatIndecies = Enumerable.Range(0, StatNames.Count).ToDictionary(x => StatNames[x]);

		/// <summary>
		/// IsKid and IsBaby compare the item in the AGE cosmetic slot against this id and
		/// BabyItemId.
		/// </summary>
		public static long KidItemId = 14001;

		public static long BabyItemId = 14002;

        /// <summary>
        /// Each age threshold is a whole number of FarmTime.TICKS_IN_DAY passed through
        /// GameData.ScaleAge, recomputed on every read rather than stored.
        /// </summary>
        public static long KidAge {
			get {
				return GameData.ScaleAge(FarmTime.TICKS_IN_DAY * 3);
			}
		}
		public static long ApprenticeAge {
			get {
				return GameData.ScaleAge(FarmTime.TICKS_IN_DAY * 21);
			}
		}
		public static long AdultAge {
			get {
				return GameData.ScaleAge(FarmTime.TICKS_IN_DAY * 42);
			}
		}
		public static long OldAge {
			get {
				return GameData.ScaleAge(FarmTime.TICKS_IN_DAY * 126);
			}
		}
		/// <summary>
		/// DeathRangeMin and DeathRangeMax bound a span of days measured the same way as the
		/// thresholds above.
		/// </summary>
		public static long DeathRangeMin {
			get {
				return GameData.ScaleAge(FarmTime.TICKS_IN_DAY * 161);
			}
		}
		public static long DeathRangeMax {
			get {
				return GameData.ScaleAge(FarmTime.TICKS_IN_DAY * 175);
			}
		}
		#endregion
		#region Data
		#region Data You Actually Want
		string _givenName;
		string _surname;
		/// <summary>
		/// A non-empty token makes DisplayFirstName look up localized text in FirstNameTable
		/// instead of showing _givenName; LastNameToken and LastNameTable work the same way for the
		/// surname.
		/// </summary>
		public string FirstNameToken = null;
		public string LastNameToken = null;
		public StringTableId FirstNameTable = StringTableId.UNIQUE_NAMES;
		public StringTableId LastNameTable = StringTableId.UNIQUE_NAMES;
		/// <summary>
		/// Name/value pairs searched linearly by name. A Tuple cannot be edited, so every write
		/// replaces the entry at its index rather than changing it.
		/// </summary>
		public List<Tuple<string, long>> Stats;
		public List<Tuple<string, long>> Skills;
		CurrentTask _currentTask;
		UnityLocation _location;
		/// <summary>
		/// Ticks left on the current task. Update subtracts each interval; -1 marks a task started
		/// with no length.
		/// </summary>
		long _taskTime;
		/// <summary>
		/// Items taken out of Inventory for the current task. CurrentTask.Targets maps target slots
		/// to entries of this list, Clone remaps targets by index into it, and saves store targets
		/// as indices into it.
		/// </summary>
		List<Item> _workedInventory;
		/// <summary>
		/// Stacks keyed by base item plus status under ItemComparer, so entries with the same base
		/// item and equal status values share one count instead of sitting side by side.
		/// </summary>
		Dictionary<StaticItem, int> _inventory;
		public Dictionary<StaticItem, int> ResellerInventory;
		/// <summary>
		/// Equality for StaticItem keys: the same BaseItem reference and the same status keys
		/// holding equal values. The hash uses only the base item id; that agrees with Equals
		/// because equal items always share a base item, and items that differ only in status share
		/// a bucket and are told apart by Equals.
		/// </summary>
		class ItemComparer : IEqualityComparer<StaticItem> {
			public bool Equals(StaticItem x, StaticItem y) {
				// With equal counts, finding every key of x in y with the same value proves the
				// two status sets are identical, so no reverse pass over y is needed.
				if(x.BaseItem == y.BaseItem && x.Status.Count == y.Status.Count) {
					bool retVal = true;
					foreach(KeyValuePair<string, long> kvp in x.Status) {
						retVal = retVal && y.Status.ContainsKey(kvp.Key) && y.Status[kvp.Key] == kvp.Value;
					}
					return retVal;
				}
				else {
					return false;
				}
			}
			public int GetHashCode(StaticItem item) {
				if(item == null) {
					return 0;
				}
				return item.BaseItem.Id.GetHashCode();
			}
			/// <summary>
			/// One shared instance handed to every inventory dictionary in this class, so lookups
			/// compare status values instead of object references.
			/// </summary>
			public static ItemComparer Singleton = new ItemComparer();
		}
		Dictionary<CosmeticSlots, BaseItem> _cosmetics;
		Dictionary<CosmeticSlots, InkType> _cosmeticInks;
		ArtificialIntellegence _mind;
		/// <summary>
		/// Active conditions. The AddCondition overloads replace or keep an existing entry with the
		/// same base condition instead of adding a second one.
		/// </summary>
		internal List<CurrentCondition> Conditions;
		Gender _gender;
        
		/// <summary>
		/// Locale that _cachedFullName was built for. FullName rebuilds the name when the selected
		/// locale no longer matches this one.
		/// </summary>
		Locale _cachedLanguage;

		string _cachedFullName = string.Empty;
		#endregion
		#region Debug Data

		public float CharacterSpeed = BaseMoveSpeedPerTick;
		#endregion
		#region Transient Data
		List<Entity> _ownedEntities;
		public AnimalType Type;
		public Character Owner;
		public FLAGGED_LOCATION_ALLOWANCES Allowances;
		public bool LivesOff;
		public int BackerCharacter;
		Tuple<float, long> DistanceAndTime;
		#endregion
		#endregion
		#region Properties
		public string GivenName {
			get {
				return _givenName;
			}
		}
		public string DisplayFirstName {
			get {
				// A null or empty token falls back to the stored name; SetFirstName sets the token
				// to an empty string to force this path.
				if (!string.IsNullOrEmpty(FirstNameToken)) {
					return GameData.GetLocalizedString(FirstNameToken, FirstNameTable);
				}
				return _givenName;
			}
		}
		public string Surname {
			get {
				return _surname;
			}
		}
		public string DisplayLastName {
			get {
				if (!string.IsNullOrEmpty(LastNameToken)) {
					return GameData.GetLocalizedString(LastNameToken, LastNameTable);
				}
				return _surname;
			}
		}
		public bool IsBaby() {
			// Babies and kids are marked by a specific item in the AGE cosmetic slot, not by the
			// Age stat.
			return Cosmetics.ContainsKey(CosmeticSlots.AGE) && Cosmetics[CosmeticSlots.AGE].Id == BabyItemId;
		}
		public bool IsKid() {
			return Cosmetics.ContainsKey(CosmeticSlots.AGE) && Cosmetics[CosmeticSlots.AGE].Id == KidItemId;
		}
		public bool IsAdult() {
			// Any item in the AGE slot rules out adulthood; otherwise an Age below OldAge counts
			// as adult, with a missing Age read as 0.
			if (Cosmetics.ContainsKey(CosmeticSlots.AGE)) {
				return false;
			}
			return GetStat("Age", 0) < OldAge;
		}
		public bool IsElder() {
			// Reads only the Age stat, so a character with an AGE cosmetic can still count as an
			// elder.
			return GetStat("Age", 0) >= OldAge;
		}
		public CurrentTask CurrentTask {
			get {
				return _currentTask;
			}
			// Assigning a task first cancels the old one, which moves every worked item back into
			// Inventory. Code that wants to keep items for the new task, as Update does when
			// chaining to NextTask, must take them out of WorkedInventory and call CancelTask
			// itself before this assignment.
			set {
				if (_currentTask != null) {
					CancelTask();
				}
				// The task is recorded in AllTasks only when the character has a location in the
				// atlas's current scene. The save constructor assigns the task before it sets the
				// location, so a restored task is not recorded here.
				if (value != null && Location != null && GameData.Instance != null && GameData.Instance._atlas != null && Location.Scene == GameData.Instance._atlas.CurrentScene) {
					AllTasks.Add(value);
				}
				_currentTask = value;
			}
		}
		public UnityLocation Location {
			get {
				return _location;
			}
			set {
				_location = value;
			}
		}
		public long TaskTime {
			get {
				return _taskTime;
			}
			set {
				_taskTime = value;
			}
		}
		public List<Item> WorkedInventory {
			get {
				return _workedInventory;
			}
		}
		public Dictionary<StaticItem, int> Inventory {
			get {
				return _inventory;
			}
		}
		public Dictionary<CosmeticSlots, BaseItem> Cosmetics {
			get {
				return _cosmetics;
			}
		}
		public Dictionary<CosmeticSlots, InkType> CosmeticInks {
			get {
				return _cosmeticInks;
			}
		}
		public ArtificialIntellegence Mind {
			get {
				return _mind;
			}
			set {
				_mind = value;
			}
		}
		public Gender Gender {
			get {
				return _gender;
			}
			set {
				_gender = value;
			}
		}
		public string FullName {
			get {
				// Compares the cached locale by reference with the locale selected now; a change
				// of language rebuilds the name on the next read.
				if (_cachedLanguage != UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale) {
					UpdateFullName();
				}
				return _cachedFullName;
			}
		}
		public List<Entity> OwnedEntities {
			get {
				return _ownedEntities;
			}
		}
		#endregion
		#region Functions
		#region Constructors
		Dictionary<string, long> _test = new Dictionary<string, long>();
		/// <summary>
		/// Every task assigned while the character is in the current scene, in assignment order;
		/// nothing in this class removes entries.
		/// </summary>
		public List<CurrentTask> AllTasks = new List<CurrentTask>();
		/// <summary>
		/// Per task, the item counts gained (positive) or used (negative) by its finishing rewards.
		/// Entries are assigned, so a later reward of the same item in the same task replaces the
		/// earlier count.
		/// </summary>
		public Dictionary<CurrentTask, Dictionary<StaticItem, int>> ItemChange = new Dictionary<CurrentTask, Dictionary<StaticItem, int>>();
		/// <summary>
		/// Per task, the running total of each stat reward, summed across rewards with the same
		/// stat name.
		/// </summary>
		public Dictionary<CurrentTask, Dictionary<string, long>> StatusChange = new Dictionary<CurrentTask, Dictionary<string, long>>();
		// Used to construct the dummy character
		private Character() {
		}
		/// <summary>
		/// Delegates to the full constructor with a fixed surname and Gender.MALE.
		/// </summary>
		public Character(string name, ArtificialIntellegence newMind) : this (name, "Bill", Gender.MALE, newMind) {
		}
		/// <summary>
		/// Builds a fresh character at StartingStats with empty inventories, no task and no
		/// conditions; both item dictionaries use ItemComparer.Singleton so stacks merge by status.
		/// </summary>
		public Character(string givenName, string surname, Gender gender, ArtificialIntellegence newMind) {
			_givenName = givenName;
			_surname = surname;
			UpdateFullName();
			_gender = gender;
            
			Stats = new List<Tuple<string, long>>();
			// A new list holding the same tuples. Every write replaces a tuple instead of editing
			// it, so later changes never reach StartingStats.
			for (int a = 0; a < StartingStats.Count; ++a) {
				Stats.Add(StartingStats[a]);
			}
			Skills = new List<Tuple<string, long>>();
            
			_workedInventory = new List<Item>();
			_inventory = new Dictionary<StaticItem, int>(ItemComparer.Singleton);
			ResellerInventory = new Dictionary<StaticItem, int>(ItemComparer.Singleton);
			_cosmetics = new Dictionary<CosmeticSlots, BaseItem>();
			_cosmeticInks = new Dictionary<CosmeticSlots, InkType>();
			Conditions = new List<CurrentCondition>();
            
			_currentTask = null;

			_mind = newMind;

			_ownedEntities = new List<Entity>();
		}
		/// <summary>
		/// Copies the character through each member's own Clone, with new dictionaries for
		/// inventories and cosmetics, while the Mind and the cosmetic BaseItem values stay shared
		/// references. Each current-task target must be an item in _workedInventory, because
		/// targets are remapped through their index there; a target not in the list gives IndexOf
		/// -1 and the indexer throws. AllTasks, ItemChange and StatusChange start empty in the
		/// copy.
		/// </summary>
		public Character Clone() {
			// First, clone the worked inventory.
			var newWorkedInventory = _workedInventory.ConvertAll(item => item.Clone());

			// Next, in the Current Task, replace the targets with references to items in the cloned worked inventory.
			Dictionary<int, Item> upperValueToNewLower = null;
			if(_currentTask != null && _currentTask.Targets != null) {
				// Key is the target slot; value is the cloned item at the same index as the
				// original target, so the copied task points into the copied worked inventory.
				upperValueToNewLower = _currentTask.Targets.ToDictionary(kvp => kvp.Key, kvp => (newWorkedInventory[_workedInventory.IndexOf(kvp.Value)]));
			}

			return new Character {
				_givenName = _givenName,
				_surname = _surname,
				FirstNameToken = FirstNameToken,
				LastNameToken = LastNameToken,
				FirstNameTable = FirstNameTable,
				LastNameTable = LastNameTable,
				_cachedFullName = _cachedFullName,
				_gender = _gender,
				Conditions = Conditions.Select(entry => entry.Clone()).ToList(), // This copies the conditions too.
				_currentTask = (_currentTask == null ? null : _currentTask.Clone(upperValueToNewLower)), // This copies the current task too, including targets substituting in the updated copies.
				_inventory = _inventory.ToDictionary(
					kvp => kvp.Key.Clone(),
					kvp => kvp.Value,
					ItemComparer.Singleton),
				ResellerInventory = ResellerInventory.ToDictionary(
					kvp => kvp.Key.Clone(),
					kvp => kvp.Value,
					ItemComparer.Singleton),
				_cosmetics = _cosmetics.ToDictionary(
					kvp => kvp.Key,
					kvp => kvp.Value),
				_cosmeticInks = _cosmeticInks.ToDictionary(
					kvp => kvp.Key,
					kvp => kvp.Value),
				_workedInventory = newWorkedInventory, // Replacing worked inventory with a new list of cloned items.
				_mind = _mind,
				Skills = Skills.Select(entry => new Tuple<string, long>(entry.Item1, entry.Item2)).ToList(),
				Stats = Stats.Select(entry => new Tuple<string, long>(entry.Item1, entry.Item2)).ToList(),
				_taskTime = _taskTime,

				_ownedEntities = _ownedEntities.Select(entity => entity.Clone()).ToList(),

				_location = (_location != null ? _location.Clone() : null),
				LivesOff = LivesOff,
				BackerCharacter = BackerCharacter,
			};
		}
		#endregion

		#region Stats
		/// <summary>
		/// Fallback bounds for stats with no StatRange entry; with long.MinValue and long.MaxValue
		/// it leaves values effectively unclamped.
		/// </summary>
		static Tuple<string, long, long> _baseRange = new Tuple<string, long, long> (string.Empty, long.MinValue, long.MaxValue);

		/// <summary>
		/// Adds amount to a stat and clamps the sum into its StatRange. Example: Energy 100 changed
		/// by -250 gives -150, raised to the range floor 0. A stat not yet present is created
		/// holding the clamped amount, as if it had been 0. The tuple is replaced only when the
		/// clamped value differs from the stored one.
		/// </summary>
		public void ChangeStat(string statName, long amount) {
			Tuple<string, long, long> range = _baseRange;
			int a;
			for (a = 0; a < StatRange.Count; ++a) {
				if (StatRange[a].Item1 == statName) {
					range = StatRange[a];
					break;
				}
			}
			for (a = 0; a < Stats.Count; ++a) {
				if (Stats[a].Item1 == statName) {
					long unlimited = Stats[a].Item2;
					long value = Math.Min(Math.Max(unlimited + amount, range.Item2), range.Item3);
					if (unlimited != value) {
						Stats[a] = new Tuple<string, long> (statName, value);
					}
					return;
				}
			}
			long newValue = Math.Min (Math.Max (amount, range.Item2), range.Item3);
			Stats.Add(new Tuple<string, long> (statName, newValue));
		}
		/// <summary>
		/// Like ChangeStat, but stores the clamped amount itself, replacing the entry even when the
		/// value is unchanged and appending it when the stat is missing.
		/// </summary>
		public void SetStat(string statName, long amount) {
			Tuple<string, long, long> range = _baseRange;
			int a;
			for (a = 0; a < StatRange.Count; ++a) {
				if (StatRange[a].Item1 == statName) {
					range = StatRange[a];
					break;
				}
			}
			for (a = 0; a < Stats.Count; ++a) {
				if (Stats[a].Item1 == statName) {
					Stats[a] = new Tuple<string, long>(statName, Math.Min(Math.Max(amount, range.Item2), range.Item3));
					return;
				}
			}
			Stats.Add(new Tuple<string, long>(statName, Math.Min(Math.Max(amount, range.Item2), range.Item3)));
		}

		/// <summary>
		/// Returns the per-tick delta cached by the last UpdateStatDeltas call, or defaultAmount
		/// when no deltas were ever cached or the stat has none.
		/// </summary>
		public long GetStatDelta(string statName, long defaultAmount) {
			// Calling this function before calling nextUpdate/update will almost definitely be a mistake.
			// Use UpdateStatDeltas instead (which is what Update calls).
			if (_statDeltas != null) {
				for (int a = 0; a < _statDeltas.Count; ++a) {
					if (_statDeltas[a].Item1 == statName) {
						return _statDeltas[a].Item2;
					}
				}
			}
			return defaultAmount;
		}
		// The character does not have that stat and a default was not provided.
		public long GetStat(string statName) {
			for (int a = 0; a < Stats.Count; ++a) {
				if (Stats[a].Item1 == statName) {
					return Stats[a].Item2;
				}
			}
			throw new System.Exception($"Could not find stat {statName}");
		}

		/// <summary>
		/// Returns the first match; ChangeStat and SetStat update an existing entry rather than
		/// appending, so a name normally appears once.
		/// </summary>
		public long GetStat(string statName,long defaultAmount) {
			for (int a = 0; a < Stats.Count; ++a) {
				if (Stats[a].Item1 == statName) {
					return Stats[a].Item2;
				}
			}
			return defaultAmount;
		}

		public bool HasStat(string statName) {
			for (int a = 0; a < Stats.Count; ++a) {
				if (Stats[a].Item1 == statName) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Removes the first entry with this name; an absent name is ignored without error.
		/// </summary>
		public void RemoveStat(string statName) {
			for (int a = 0; a < Stats.Count; ++a) {
				if (Stats[a].Item1 == statName) {
					Stats.RemoveAt(a);
					return;
				}
			}
		}

		/// <summary>
		/// Unlike stats, skills have no range: the amount is added without clamping, and a skill
		/// not yet present starts at the amount.
		/// </summary>
		public void AddSkill(string skillName, long amount) {
			for (int a = 0; a < Skills.Count; ++a) {
				if (Skills[a].Item1 == skillName) {
					Skills[a] = new Tuple<string, long> (skillName, Skills[a].Item2 + amount);
					return;
				}
			}
			Skills.Add(new Tuple<string, long> (skillName, amount));
		}

		public void SetSkill(string skillName, long amount) {
			for (int a = 0; a < Skills.Count; ++a) {
				if (Skills[a].Item1 == skillName) {
					Skills[a] = new Tuple<string, long> (skillName, amount);
					return;
				}
			}
			Skills.Add(new Tuple<string, long> (skillName, amount));
		}

		public long GetSkill(string skillName) {
			for (int a = 0; a < Skills.Count; ++a) {
				if (Skills[a].Item1 == skillName) {
					return Skills[a].Item2;
				}
			}
			throw new Exception("Could not find skill " + skillName);
		}

		/// <summary>
		/// The int default is widened to long; TasksWithRequirementsMet passes 0, so a missing
		/// skill fails any positive lower bound.
		/// </summary>
		public long GetSkill(string skillName, int defaultValue) {
			for (int a = 0; a < Skills.Count; ++a) {
				if (Skills[a].Item1 == skillName) {
					return Skills[a].Item2;
				}
			}
			return defaultValue;
		}

		public bool HasSkill(string skillName) {
			for (int a = 0; a < Skills.Count; ++a) {
				if (Skills[a].Item1 == skillName) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// BaseCondition is compared by reference, so only the same Condition object counts as a
		/// match.
		/// </summary>
		public bool HasCondition(Condition condition) {
			for (int a = 0; a < Conditions.Count; ++a) {
				if (Conditions[a].BaseCondition == condition) {
					return true;
				}
			}
			return false;
		}

		public CurrentCondition GetCondition(Condition condition) {
			for (int a = 0; a < Conditions.Count; ++a) {
				if (Conditions[a].BaseCondition == condition) {
					return Conditions[a];
				}
			}
			return null;
		}

		/// <summary>
		/// A duplicate base condition is never added twice: the existing entry is replaced by a
		/// fresh full-duration one only when its remaining Duration is shorter than the base
		/// Duration. Example: 50 remaining against a base Duration of 120 resets it to 120, while
		/// 200 remaining is kept. Clearing deltasCached first makes the next UpdateStatDeltas
		/// include this condition's stat deltas.
		/// </summary>
		public void AddCondition(Condition newCondition) {
			deltasCached = false;
			for (int a = 0; a < Conditions.Count; ++a) {
				if (Conditions[a].BaseCondition == newCondition) {
					if(Conditions[a].Duration < newCondition.Duration) {
						Conditions[a] = new CurrentCondition { BaseCondition = newCondition, Duration = newCondition.Duration };
					}
					return;
				}
			}
			Conditions.Add(new CurrentCondition { BaseCondition = newCondition, Duration = newCondition.Duration });
		}
		/// <summary>
		/// Same merge rule for a ready-made instance, which is stored as given rather than copied.
		/// </summary>
		public void AddCondition(CurrentCondition newCondition) {
			deltasCached = false;
			for (int a = 0; a < Conditions.Count; ++a) {
				if (Conditions[a].BaseCondition == newCondition.BaseCondition) {
					if (Conditions[a].Duration < newCondition.Duration) {
						Conditions[a] = newCondition;
					}
					return;
				}
			}
			Conditions.Add(newCondition);
		}

		/// <summary>
		/// Removes the first match and clears the delta cache; when nothing matches it throws,
		/// unless ignoreNotFound is set.
		/// </summary>
		public void RemoveCondition(Condition condition, bool ignoreNotFound = false) {
			deltasCached = false;
			for (int a = 0; a < Conditions.Count; ++a) {
				if (Conditions[a].BaseCondition == condition) {
					Conditions.RemoveAt(a);
					return;
				}
			}
			if (!ignoreNotFound) {
				throw new Exception("Could not find condition " + condition.Name);
			}
		}
		#endregion

		// Much more efficient than integer division for rate calculation for TimeUntilNext.
		public static long DivideRoundUp(long a, long b) {
			// Ceiling division for any signs. With matching signs and a remainder, truncation
			// dropped a fraction, so 1 is added: 7/2 gives 3 + 1 = 4, and -7/-2 gives 3 + 1 = 4.
			// With differing signs, truncation toward zero already equals the ceiling: -7/2 gives
			// -3. A zero b throws, so callers check that the delta is non-zero first.
			return a / b + ((a % b == 0 || (a > 0) != (b > 0)) ? 0 : 1);
		}

		#region Task
		/// <summary>
		/// Summed per-tick change of each stat from BaseDelta, active conditions and the current
		/// task, rebuilt only when deltasCached is false.
		/// </summary>
		List<Tuple<string, long>> _statDeltas;
		/// <summary>
		/// Rebuilds _statDeltas when the task object has changed since the last build or a
		/// condition was added or removed. Passing time alone does not trigger a rebuild, so the
		/// TIME windows below are judged at the moment of the rebuild, and oldTime records that
		/// moment.
		/// </summary>
		public void UpdateStatDeltas(FarmTime time) {
			if (oldTask != _currentTask) {
				oldTask = _currentTask;
				deltasCached = false;
			}
			if (!deltasCached) {
				oldTime = time;
				_statDeltas = new List<Tuple<string, long>>();
				for(int a = 0; a < BaseDelta.Count; ++a) {
					_statDeltas.Add(BaseDelta[a]);
					// With perk 506 the base Hunger delta is scaled and floored: a multiplier of
					// 0.75 turns -100 into -75, and 0.755 gives -75.5, floored to -76.
					if(BaseDelta[a].Item1 == "Hunger" && GameData.Instance.HasPerk(506)) {
						_statDeltas[a] = new Tuple<string, long>("Hunger", (long) (Mathf.FloorToInt(_statDeltas[a].Item2 * GameData.Instance.GetMultiplier(506))));
					}
				}
				for (int a = 0; a < Conditions.Count; ++a) {
					CurrentCondition condition = Conditions[a];
					if (condition.BaseCondition.StatDeltas != null) {
						for(int b = 0; b < condition.BaseCondition.StatDeltas.Count; ++b) {
							Tuple<string, StatDelta> currentBaseCondition = condition.BaseCondition.StatDeltas[b];
							long amount;
							// A condition delta is either a static amount or, for source key
							// "106", a computed one; any other source key throws
							// NotImplementedException.
							if (currentBaseCondition.Item2.Source.Which == ValueSource.STATIC) {
								amount = currentBaseCondition.Item2.Source.Value;
							}
							else if(currentBaseCondition.Item2.Source.SourceKey == "106") {
								// The multiplier from GetMultiplier(106) is scaled by the smallest
								// LampDiscount among Light-tagged inventory items, then -10 times
								// the result is rounded. Example: multiplier 2 with discounts 0.5
								// and 0.8 gives 2 × 0.5 = 1 and an amount of -10. Starting the
								// discount at 1 means only discounts below 1 have any effect.
								float multiplier = GameData.Instance.GetMultiplier(106);

								// This value's not expected to go below 1
								float lampDiscount = 1;
								foreach (KeyValuePair<StaticItem, int> kvp in Inventory) {
									if (kvp.Key.BaseItem.Tags.Contains("Light")) {
										if (kvp.Key.BaseItem.Values.ContainsKey("LampDiscount")) {
											// Parsed with the invariant culture so a decimal point
											// reads the same under any system locale; a value that
											// is not a number throws FormatException.
											float parsedFloat = float.Parse(
												kvp.Key.BaseItem.Values["LampDiscount"],
												NumberStyles.Float,
												System.Globalization.CultureInfo.InvariantCulture
											);
											if (parsedFloat < lampDiscount) {
												lampDiscount = parsedFloat;
											}
										}
									}
								}
								multiplier *= lampDiscount;

								amount = Mathf.RoundToInt(-10 * multiplier);
							}
							else {
								throw new NotImplementedException("Unknown stat delta key");
							}
							// Amounts for the same stat add up, so several conditions touching
							// Hunger sum into the single Hunger entry seeded from BaseDelta.
							bool statDeltasContainsCurrent = false;
							for (int c = 0; c < _statDeltas.Count; ++c) {
								if (_statDeltas[c].Item1 == currentBaseCondition.Item1) {
									_statDeltas[c] = new Tuple<string, long>(currentBaseCondition.Item1, _statDeltas[c].Item2 + amount);
									statDeltasContainsCurrent = true;
									break;
								}
							}
							if (!statDeltasContainsCurrent) {
								_statDeltas.Add(new Tuple<string, long>(currentBaseCondition.Item1, amount));
							}
						}
					}
				}
				// Delta and DeltaRequirements are parallel lists matched by index, so a
				// requirement governs the delta at the same position.
				if (_currentTask != null && _currentTask.BaseTask.Delta != null) {
					for(int a = 0; a < _currentTask.BaseTask.Delta.Count; ++a) {
						KeyValuePair<string, StatDelta> currentStat = _currentTask.BaseTask.Delta[a];
						// A delta with a requirement of any type other than TIME is left
						// out. A delta with no requirement always applies.
						if (_currentTask.BaseTask.DeltaRequirements != null && _currentTask.BaseTask.DeltaRequirements.Count > a && _currentTask.BaseTask.DeltaRequirements[a] != null) {
							DeltaRequirement deltaRequirement = _currentTask.BaseTask.DeltaRequirements[a];
							if(deltaRequirement.RequirementType != RequirementType.TIME) {
								continue;
							}
							// A window with Floor below Ceiling applies for Floor <= time <=
							// Ceiling. Otherwise it wraps around the day and applies when time >=
							// Floor or time <= Ceiling: with Floor 1200 and Ceiling 300, time 100
							// applies and time 600 is skipped.
							if (deltaRequirement.Floor < deltaRequirement.Ceiling) {
								if(time.GetTimeOfDay() < deltaRequirement.Floor) {
									continue;
								}
								else if(time.GetTimeOfDay() <= deltaRequirement.Ceiling) {
									// good
								}
								else {
									continue;
								}
							}
							else if(time.GetTimeOfDay() < deltaRequirement.Floor && time.GetTimeOfDay() > deltaRequirement.Ceiling) {
								continue;
							}
						}
						// The amount is static or parsed as a long from the Values of the task
						// target named by the delta's Target; a missing target or key throws.
						long amount = (currentStat.Value.Source.Which == ValueSource.STATIC ? currentStat.Value.Source.Value : long.Parse(_currentTask.Targets[currentStat.Value.Target].BaseItem.Values[currentStat.Value.Source.SourceKey]));
						bool statDeltasContainsCurrent = false;
						for (int c = 0; c < _statDeltas.Count; ++c) {
							if (_statDeltas[c].Item1 == currentStat.Key) {
								_statDeltas[c] = new Tuple<string, long>(currentStat.Key, _statDeltas[c].Item2 + amount);
								statDeltasContainsCurrent = true;
								break;
							}
						}
						if (!statDeltasContainsCurrent) {
							_statDeltas.Add(new Tuple<string, long>(currentStat.Key, amount));
						}
					}
				}
				// Set only after a complete rebuild, so an exception part way through leaves the
				// cache marked stale and the next call starts over.
				deltasCached = true;
			}
		}
		bool deltasCached = false;
		FarmTime oldTime;

		CurrentTask oldTask = null;
		/// <summary>
		/// Whole ticks until Energy reaches 0 at the current Energy delta, using truncating
		/// division: Energy 12,960,000 at -100 gives 129,600. A positive Energy delta gives a
		/// negative result, and no non-zero Energy delta gives long.MaxValue. GetStat without a
		/// default throws when Energy is missing.
		/// </summary>
		public long TimeUntilFaint(FarmTime time) {
			UpdateStatDeltas(time);
			for (int a = 0; a < _statDeltas.Count; ++a) {
				if (_statDeltas[a].Item1 == "Energy" && _statDeltas[a].Item2 != 0) {
					return GetStat("Energy") / (-_statDeltas[a].Item2);
				}
			}
			return long.MaxValue;
		}

		/// <summary>
		/// Returns the number of ticks Update may advance before a check changes outcome, starting
		/// at long.MaxValue and keeping the smallest limit found; zero means a change is due at
		/// once. Time windows and travel limit every character, while all remaining checks run only
		/// for the player character. Filling in missing item statuses with defaults also changes
		/// target items as a side effect.
		/// </summary>
		public long NextUpdate(FarmTime time, bool ignoreNoTask = false, Simulation simulation = null, bool simulated = false) {
			long dt = long.MaxValue;
			#region Current Task
			if (_currentTask != null) {
				#region World Time Limits
				// Each TIME requirement limits dt to the ticks until its window next opens or
				// closes, the moments at which the task's deltas switch on or off.
				if (_currentTask.BaseTask.Delta != null && _currentTask.BaseTask.DeltaRequirements != null) {
					for(int a = 0; a < _currentTask.BaseTask.DeltaRequirements.Count; ++a) {
						DeltaRequirement deltaRequirement = _currentTask.BaseTask.DeltaRequirements[a];
						if(deltaRequirement == null) {
							continue;
						}
						if(deltaRequirement.RequirementType != RequirementType.TIME) {
							continue;
						}

						int floor = deltaRequirement.Floor;
						int ceiling = deltaRequirement.Ceiling;
						int timeOfDay = time.GetTimeOfDay();
						
						// if it's currently in range
						if (floor < ceiling ? floor <= timeOfDay && timeOfDay < ceiling : ceiling >= timeOfDay || timeOfDay > floor) {
							// if it's going to go past the time span it's in
							if (timeOfDay < ceiling) {
								if(dt > ceiling - timeOfDay) {
									dt = ceiling - timeOfDay;
								}
							}
							else {
								// Inside a wrapping window after Floor, the window closes at
								// Ceiling on the next day.
								if (dt > FarmTime.TICKS_IN_DAY + ceiling - timeOfDay) {
									dt = FarmTime.TICKS_IN_DAY + ceiling - timeOfDay;
								}
							}
						}
						// or if it's not and won't be
						else {
							// if it is a time span that begins after now
							if (timeOfDay < floor) {
								if (dt > floor - timeOfDay) {
									dt = floor - timeOfDay;
								}
							}
							// if it is a time span that begins tomorrow
							else {
								if (dt > FarmTime.TICKS_IN_DAY + floor - timeOfDay) {
									dt = FarmTime.TICKS_IN_DAY + floor - timeOfDay;
								}
							}
						}
					}
				}
				#endregion
				#region Move distance limits
				// Only in simulated runs with a simulation given: travel time is the rounded-up
				// path distance over CharacterSpeed, at least 1 tick. Example: distance 9.2 rounds
				// to 10, and 10 / 0.04 gives 250 ticks.
				if (_currentTask.BaseTask == BaseTask.Move && _currentTask.Destination != null && simulation != null && simulated) {
					double distance = Math.Ceiling(simulation.Atlas.Distance(Location, _currentTask.Destination, Allowances).Item1);
					long calculatedTravelTime = (long) Math.Max(1.0, distance / CharacterSpeed);
					if(dt > calculatedTravelTime) {
						dt = calculatedTravelTime;
					}
				}
				#endregion
			}
			#endregion
			// Other characters skip everything in this block, so their dt comes only from time
			// windows and travel.
			if (this == GameData.Instance.PlayerCharacter) {
				#region Stat limit condition checks
				// Each check below reads _statDeltas, so the cached deltas are brought up to date
				// first.
				UpdateStatDeltas(time);
				// Stat Limit Checks
				for (int a = 0; a < Conditions.Count; ++a) {
					CurrentCondition condition = Conditions[a];

					// A condition tied to a stat requirement is dropped by Update once the stat
					// leaves the required range. If it has already left, dt is 0; otherwise dt is
					// limited to the ticks until it leaves, and CalculatedDuration is set to that
					// count.
					if (condition.BaseCondition.StatRequirement != null) {
						// If we have a stat requirement.
						StatRequirement statReq = condition.BaseCondition.StatRequirement;

						// A missing stat counts as 0 for this test.
						long currentStat = (HasStat(statReq.Stat) ? GetStat(statReq.Stat) : 0);
						// Range means Lower <= stat <= Ceiling; otherwise GreaterOrEqual means
						// stat >= Lower, and its absence means stat <= Lower.
						if (!(statReq.Range ? currentStat >= statReq.Lower && currentStat <= statReq.Ceiling : statReq.GreaterOrEqual ? currentStat >= statReq.Lower : currentStat <= statReq.Lower)) {
							dt = 0;
						} else {
							long statDelta = 0;
							for(int c = 0; c < _statDeltas.Count; ++c) {
								if(_statDeltas[c].Item1 == statReq.Stat) {
									statDelta = _statDeltas[c].Item2;
									break;
								}
							}

							if (statDelta != 0) {
								if (statReq.Range) {
									// Ticks until the stat drops below Lower, i.e. reaches Lower -
									// 1; the result is positive only for a negative delta.
									// Example: stat 500, Lower 300, delta -10 gives ceil(-201 /
									// -10) = 21. The next step computes the climb past Ceiling,
									// positive only for a positive delta, so at most one of the
									// two sets CalculatedDuration.
									long statChange = DivideRoundUp(statReq.Lower - 1 - GetStat(statReq.Stat), statDelta);
									if (statChange > 0) {
										condition.CalculatedDuration = statChange;
										if (dt > statChange) {
											dt = statChange;
										}
									}
									statChange = DivideRoundUp(statReq.Ceiling + 1 - GetStat(statReq.Stat), statDelta);
									if (statChange > 0) {
										condition.CalculatedDuration = statChange;
										if (dt > statChange) {
											dt = statChange;
										}
									}
								}
								else if (statReq.GreaterOrEqual) {
									long statChange = DivideRoundUp(statReq.Lower - 1 - GetStat(statReq.Stat), statDelta);
									if (statChange > 0) {
										condition.CalculatedDuration = statChange;
										if (dt > statChange) {
											dt = statChange;
										}
									}
								}
								else {
									// For an upper-bound requirement the exit is at Lower + 1:
									// stat 100, Lower 200 and delta 5 give ceil(101 / 5) = 21
									// ticks, after which the stat is 205.
									long statChange = DivideRoundUp(statReq.Lower + 1 - GetStat(statReq.Stat), statDelta);
									if (statChange > 0) {
										condition.CalculatedDuration = statChange;
										if (dt > statChange) {
											dt = statChange;
										}
									}
								}
							}
						}
					}
					// A timed condition also limits dt to its remaining Duration; a base Duration
					// of -1 marks a condition that never runs out.
					if(condition.BaseCondition.Duration != -1 && condition.Duration > -1 && dt > condition.Duration) {
						dt = condition.Duration;
					}
				}
				// A TriggeringStats threshold that is already met and able to take over the task
				// makes dt 0. Otherwise dt is limited to the ticks until the stat reaches Number,
				// counted only when the delta moves toward it. Example: Hunger 17,280,000 heading
				// to Number 0 at -100 gives relevantDt -17,280,000 and DivideRoundUp 172,800.
				for(int a = 0; a < TriggeringStats.Count; ++a) {
					Requirement limit = TriggeringStats[a];
					if (limit.GreaterOrEqual ? GetStat(limit.Stat) >= limit.Number : GetStat(limit.Stat) <= limit.Number) {
						// Priority is compared as in Update: the forced task takes over only when
						// no task runs or the current one has a greater Priority value.
						if(limit.NewTask != null && (_currentTask == null || _currentTask.BaseTask.Priority > limit.NewTask.Priority)) {
							dt = 0;
						}
					} else {
						if (limit.NewTask != null) {
							if(_currentTask == null || _currentTask.BaseTask.Priority > limit.NewTask.Priority) {
								long statDelta = 0;
								for(int b = 0; b < _statDeltas.Count; ++b) {
									if(_statDeltas[b].Item1 == limit.Stat) {
										statDelta = _statDeltas[b].Item2;
										break;
									}
								}
								if(statDelta != 0) {
									if(limit.GreaterOrEqual) {
										long relevantDt = limit.Number - GetStat(limit.Stat);
										// A gap and a delta of the same sign mean the stat is
										// moving toward the threshold; a delta moving away never
										// reaches it and sets no limit.
										if ((relevantDt > 0 && statDelta > 0) || (relevantDt < 0 && statDelta < 0)) {
											long statChange = DivideRoundUp(relevantDt, statDelta);
											if (statChange > -1) {
												if (dt > statChange) {
													dt = statChange;
												}
											}
										}
									}
									else {
										long relevantDt = limit.Number - GetStat(limit.Stat);
										if((relevantDt > 0  && statDelta > 0) || (relevantDt < 0 && statDelta < 0)) {
											long statChange = DivideRoundUp(relevantDt, statDelta);
											if (statChange > -1) {
												if (dt > statChange) {
													dt = statChange;
												}
											}
										}
									}
								}
							}
						}
					}
				}
				// Triggering conditions apply only to characters whose Type is the default
				// AnimalType. For one not yet held, a requirement already met makes dt 0 so Update
				// can add it; otherwise dt is limited to the ticks until the stat reaches the
				// bound.
				if (Type == default(AnimalType)) {
					for (int a = 0; a < Condition.TriggeringConditions.Count; ++a) {
						Condition limit = Condition.TriggeringConditions[a];
						StatRequirement statReq = limit.StatRequirement;
						if (!HasCondition(limit)) {
							long currentStat = (HasStat(statReq.Stat) ? GetStat(statReq.Stat) : 0);
							if (statReq.Range ? currentStat >= statReq.Lower && currentStat <= statReq.Ceiling : statReq.GreaterOrEqual ? currentStat >= statReq.Lower : currentStat <= statReq.Lower) {
								dt = 0;
							} else {
								long statDelta = 0;
								for(int b = 0; b < _statDeltas.Count; ++b) {
									if(_statDeltas[b].Item1 == statReq.Stat) {
										statDelta = _statDeltas[b].Item2;
										break;
									}
								}

								if (statDelta != 0) {
									if (statReq.Range) {
										// Below the range the target is Lower; above it, Ceiling.
										// A count of 0 or less means the stat is moving away and
										// sets no limit.
										if (GetStat(statReq.Stat) < statReq.Lower) {
											long statChange = DivideRoundUp(statReq.Lower - GetStat(statReq.Stat), statDelta);
											if (statChange > 0) {
												if (dt > statChange) {
													dt = statChange;
												}
											}
										}
										else {
											long statChange = DivideRoundUp(statReq.Ceiling - GetStat(statReq.Stat), statDelta);
											if (statChange > 0) {
												if (dt > statChange) {
													dt = statChange;
												}
											}
										}
									} else if (statReq.GreaterOrEqual) {
										long statChange = DivideRoundUp(statReq.Lower - GetStat(statReq.Stat), statDelta);
										if (statChange > 0) {
											if (dt > statChange) {
												dt = statChange;
											}
										}
									} else {
										long statChange = DivideRoundUp(statReq.Lower - GetStat(statReq.Stat), statDelta);
										if (statChange > 0) {
											if (dt > statChange) {
												dt = statChange;
											}
										}
									}
								}
							}
						}
					}
				}
				#endregion
				#region Task timer and Task check
				// With no task, dt is 0 so Update can pick one at once, unless the caller passes
				// ignoreNoTask.
				if (!ignoreNoTask && _currentTask == null) {
					dt = 0;
				} else if (_currentTask != null) {
					// Per-tick change of each status property of each target item, keyed by target
					// slot and then by property name.
					Dictionary<int, Dictionary<string, long>> itemDeltas = new Dictionary<int, Dictionary<string, long>>();
					if (_currentTask.BaseTask.ItemDeltas != null) {
						foreach (ItemDelta itemDelta in _currentTask.BaseTask.ItemDeltas) {
							Item item = _currentTask.Targets[itemDelta.Target];
							// A property the item does not yet have gets its default written now,
							// so NextUpdate changes the item's status instead of only reading it.
							if (!item.Status.ContainsKey(itemDelta.Property)) {
								if (itemDelta.DefaultValue.Which == ValueSource.STATIC) {
									item.Status[itemDelta.Property] = itemDelta.DefaultValue.Value;
								}
								else {
									item.Status[itemDelta.Property] = int.Parse(item.BaseItem.Values[itemDelta.DefaultValue.SourceKey]);
								}
							}

							long delta = (itemDelta.Source == ValueSource.STATIC ? itemDelta.Modifier : int.Parse(item.BaseItem.Values[itemDelta.ValueKey]));
							// A task may change a given target property only once; a second item
							// delta for the same target and property throws.
							if (itemDeltas.ContainsKey(itemDelta.Target)) {
								if (itemDeltas[itemDelta.Target].ContainsKey(itemDelta.Property)) {
									throw new Exception("We shouldn't have two item deltas from the same task");
								}
								else {
									itemDeltas[itemDelta.Target][itemDelta.Property] = delta;
								}
							}
							else {
								itemDeltas[itemDelta.Target] = new Dictionary<string, long> { { itemDelta.Property, delta } };
							}
						}
					}

					// An ending condition already met gives dt 0. Otherwise dt is limited to
					// ceil((Value - actual) / rate): Value 100, actual 40 and rate 7 give 9 ticks.
					// A rate moving away gives a negative count, which the > -1 test drops.
					if (_currentTask.BaseTask.EndingConditions != null) {
						foreach (EndingCondition endingCondition in _currentTask.BaseTask.EndingConditions) {
							long actualValue = _currentTask.Targets[endingCondition.Target].Status[endingCondition.Property];
							if ((endingCondition.GreaterOrEqual && actualValue >= endingCondition.Value) || ((!endingCondition.GreaterOrEqual) && actualValue <= endingCondition.Value)) {
								dt = 0;
							}
							if (itemDeltas.ContainsKey(endingCondition.Target) && itemDeltas[endingCondition.Target].ContainsKey(endingCondition.Property) && itemDeltas[endingCondition.Target][endingCondition.Property] != 0) {
								if (endingCondition.GreaterOrEqual) {
									long statChange = DivideRoundUp(endingCondition.Value - actualValue, itemDeltas[endingCondition.Target][endingCondition.Property]);
									if (statChange > -1) {
										if (dt > statChange) {
											dt = statChange;
										}
									}
								}
								else {
									long statChange = DivideRoundUp(endingCondition.Value - actualValue, itemDeltas[endingCondition.Target][endingCondition.Property]);
									if (statChange > -1) {
										if (dt > statChange) {
											dt = statChange;
										}
									}
								}
							}
						}
					}
				}
				// The task's own timer limits dt only while it is positive, so a task whose time
				// is -1 is never ended by time.
				if (_currentTask != null && _taskTime > 0 && dt > _taskTime) {
					dt = _taskTime;
				}
				#endregion
			}
			return dt;
		}

		/// <summary>
		/// Advances the character by interval ticks. For the player, stats move by delta times
		/// interval, conditions expire or trigger, and TriggeringStats may force a task. Then the
		/// current task's item deltas, ending conditions, travel and timer are applied; when the
		/// task ends, its finishing rewards are granted and either NextTask starts or the worked
		/// items return to Inventory. With no task and the character not booked, Mind.PickTask
		/// chooses one.
		/// </summary>
		public void Update(FarmTime currentTime, long interval, System.Random r, Simulation simulation = null, bool simulated = false) {
			if (this == GameData.Instance.PlayerCharacter) {
				UpdateStatDeltas(currentTime);
				for (int a = 0; a < _statDeltas.Count; ++a) {
					Tuple<string, long> statDelta = _statDeltas[a];
					long amount = statDelta.Item2;
					if (amount != 0) {
						// Deltas are per tick, so the change is delta times interval, then clamped
						// by ChangeStat: Hunger at -100 over 30 ticks loses 3,000.
						ChangeStat(statDelta.Item1, amount * interval);
					}
				}
			}
			if (this == GameData.Instance.PlayerCharacter) {
				#region Condition updates
				// Conditions to drop are collected first and removed after the loop, because
				// RemoveCondition edits the list being walked.
				List<Condition> conditionsToRemove = null;
				for (int a = 0; a < Conditions.Count; ++a) {
					CurrentCondition condition = Conditions[a];
					bool remove = false;
					if (condition.BaseCondition.StatRequirement != null) {
						StatRequirement statReq = condition.BaseCondition.StatRequirement;
						long currentStat = (HasStat(statReq.Stat) ? GetStat(statReq.Stat) : 0);
						// A condition whose stat requirement no longer holds is dropped at once,
						// without counting down its Duration.
						if (!(statReq.Range ? currentStat >= statReq.Lower && currentStat <= statReq.Ceiling : statReq.GreaterOrEqual ? currentStat >= statReq.Lower : currentStat <= statReq.Lower)) {
							remove = true;
						}
					}
					// Timed conditions count down by the interval and end at 0 or below; a base
					// Duration of -1 marks an untimed condition.
					if (!remove && condition.BaseCondition.Duration != -1) {
						condition.Duration -= interval;
						if (condition.Duration <= 0) {
							remove = true;
						}
					}
					if (remove) {
						if (conditionsToRemove == null) {
							conditionsToRemove = new List<Condition>();
						}
						conditionsToRemove.Add(condition.BaseCondition);
					}
				}
				if (conditionsToRemove != null) {
					for (int a = 0; a < conditionsToRemove.Count; ++a) {
						// Every collected condition is still in the list, so passing false cannot
						// throw here.
						RemoveCondition(conditionsToRemove[a], false);
					}
				}
				// Adds each triggering condition that the character lacks and whose stat
				// requirement now holds; AddCondition also clears the delta cache so its stat
				// deltas count from the next rebuild.
				if (Type == default(AnimalType)) {
					for (int a = 0; a < Condition.TriggeringConditions.Count; ++a) {
						Condition limit = Condition.TriggeringConditions[a];
						StatRequirement statReq = limit.StatRequirement;
						long currentStat = (HasStat(statReq.Stat) ? GetStat(statReq.Stat) : 0);
						if (!HasCondition(limit)) {
							if (statReq.Range ? currentStat >= statReq.Lower && currentStat <= statReq.Ceiling : statReq.GreaterOrEqual ? currentStat >= statReq.Lower : currentStat <= statReq.Lower) {
								AddCondition(limit);
							}
						}
					}
				}
				// Each met threshold whose task outranks the current one cancels it and starts
				// NewTask. Entries are taken in list order, and each compares against the task
				// just set, so a later entry replaces an earlier one only with a smaller Priority
				// value.
				for (int a = 0; a < TriggeringStats.Count; ++a) {
					Requirement limit = TriggeringStats[a];
					if (limit.GreaterOrEqual ? GetStat(limit.Stat) >= limit.Number : GetStat(limit.Stat) <= limit.Number) {
						if (limit.NewTask != null) {
							if (_currentTask == null || _currentTask.BaseTask.Priority > limit.NewTask.Priority) {
								// CancelTask returns worked items and nulls the task first, so the
								// setter on the next step finds nothing left to cancel.
								CancelTask();
								BaseTask newTask = limit.NewTask;
								CurrentTask = new CurrentTask { BaseTask = newTask };
								// Length is nullable; a task without a length starts with a timer
								// of -1.
								_taskTime = (newTask.Length == null ? -1 : (long)newTask.Length);
							}
						}
					}
				}
				#endregion
			}
			if (_currentTask != null) {
				if (_currentTask.BaseTask.ItemDeltas != null) {
					// Adds each item delta times interval to the target item, first writing a
					// default when the property is missing, as NextUpdate does.
					foreach (ItemDelta itemDelta in _currentTask.BaseTask.ItemDeltas) {
						Item item = _currentTask.Targets[itemDelta.Target];
						if (!item.Status.ContainsKey(itemDelta.Property)) {
							if (itemDelta.DefaultValue.Which == ValueSource.STATIC) {
								item.Status[itemDelta.Property] = itemDelta.DefaultValue.Value;
							}
							else {
								item.Status[itemDelta.Property] = int.Parse(item.BaseItem.Values[itemDelta.DefaultValue.SourceKey]);
							}
						}
						item.Status[itemDelta.Property] += (itemDelta.Source == ValueSource.STATIC ? itemDelta.Modifier : int.Parse(item.BaseItem.Values[itemDelta.ValueKey])) * interval;
					}
				}

				bool endTask = false;

				// Any one met ending condition is enough to end the task.
				if (_currentTask.BaseTask.EndingConditions != null) {
					foreach (EndingCondition endingCondition in _currentTask.BaseTask.EndingConditions) {
						long actualValue = _currentTask.Targets[endingCondition.Target].Status[endingCondition.Property];
						if ((endingCondition.GreaterOrEqual && actualValue >= endingCondition.Value) || ((!endingCondition.GreaterOrEqual) && actualValue <= endingCondition.Value)) {
							endTask = true;
						}
					}
				}

				// If we have a move task and are at our destination, end it
				// Where these checks are set up determine priority between tasks ending because of ending conditions and a move task finishing.
				if (_currentTask.Destination != null && simulation != null && simulation.Atlas != null) {
					// An empty travel list counts as arrival. Otherwise the location advances by
					// interval × CharacterSpeed, and a remaining distance of exactly 0 completes
					// the travel and ends the task.
					if (Location.TravelingTo == null) {
						endTask = true;
						DistanceAndTime = null;
					} else {
						simulation.Atlas.Move(Location, _currentTask.Destination, interval * CharacterSpeed, Allowances);
						if(simulation.Atlas.JustDistance(Location, _currentTask.Destination, Allowances) == 0) {
							simulation.Atlas.CompleteTravel(Location, _currentTask.Destination, Allowances);
							endTask = true;
						}
					}
				}

				// The timer counts down even on a step where the task continues.
				_taskTime -= interval;
				// The task continues unless an ending condition or arrival fired or the timer ran
				// out. Length -1 keeps a task going until an ending condition or arrival; a null
				// Length starts the timer at -1 and fails the Length test, so such a task
				// completes on its first Update.
				if (!endTask && (_currentTask.BaseTask.Length == -1 || _taskTime > 0)) {
					return;
				}
				// Task completed
				Dictionary<int, Item> newWorkedInventory = new Dictionary<int, Item>();
				// newWorkedInventory collects reward items that become NextTask's targets, keyed
				// by target slot. The alert opens only for a target entity with this one fixed
				// UId.
				if(_currentTask.TargetEntity != null && _currentTask.TargetEntity.UId == 8000029) {
					GameData.Instance.OpenAlertDialogNormal(GameData.GetLocalizedUIString("Pickup Alert"));
				}
				if (_currentTask.BaseTask.FinishingRewards != null) {
					// Finishing requirements are judged at the time after this step, currentTime +
					// interval, with both window ends inclusive; a Floor not below Ceiling wraps
					// around the day.
					FarmTime next = currentTime + interval;
					bool send = true;
					if (_currentTask.BaseTask.FinishingRewards.Requirement != null) {
						foreach (DeltaRequirement deltaRequirement in _currentTask.BaseTask.FinishingRewards.Requirement) {
							if (deltaRequirement.RequirementType == RequirementType.TIME) {
								if (deltaRequirement.Floor < deltaRequirement.Ceiling) {
									if (!(next.GetTimeOfDay() >= deltaRequirement.Floor && next.GetTimeOfDay() <= deltaRequirement.Ceiling)) {
										send = false;
										break;
									}
								} else {
									if (!(next.GetTimeOfDay() >= deltaRequirement.Floor || next.GetTimeOfDay() <= deltaRequirement.Ceiling)) {
										send = false;
										break;
									}
								}
							} else {
								// Any finishing requirement type other than TIME blocks all
								// finishing rewards.
								send = false;
								break;
							}
						}
					}
					if (send) {
						if (_currentTask.BaseTask.FinishingRewards.ItemRewards != null) {
							for (int a = 0; a < _currentTask.BaseTask.FinishingRewards.ItemRewards.Count; ++a) {
								ItemReward itemReward = _currentTask.BaseTask.FinishingRewards.ItemRewards[a];
								// Every requirement of an item reward must pass, or that reward
								// alone is skipped; a conditional type with no branch below
								// passes.
								if (itemReward.Requirements.Count > 0) {
									bool checkFailed = false;
									foreach (Conditional conditional in itemReward.Requirements) {
										if (conditional.Type == ConditionalType.STATUS) {
											// An "Entity:" prefix reads the named status from the
											// target entity instead of the target item; a missing
											// entity or status fails the check.
											if (conditional.StatusName.StartsWith("Entity:")) {
												if (_currentTask.TargetEntity == null) {
													checkFailed = true;
													break;
												}
												IReadOnlyDictionary<string, long> status = _currentTask.TargetEntity.EntityState.Status;
												string statusName = conditional.StatusName.Substring("Entity:".Length);
												if (status.ContainsKey(statusName)) {
													long statusValue = status[statusName];
													long valueOrSourceAsLong;
													if(conditional.ValueOrSource.Which == ValueSource.STATIC) {
														valueOrSourceAsLong = conditional.ValueOrSource.Value;
													}
													else {
														valueOrSourceAsLong = long.Parse(_currentTask.TargetEntity.EntityState.Base.Values[conditional.ValueOrSource.SourceKey]);
													}
													// LessThanOrEqual passes when status <= value;
													// otherwise the status must be above the value.
													if (!(conditional.LessThanOrEqual ? statusValue <= valueOrSourceAsLong : statusValue > valueOrSourceAsLong)) {
														checkFailed = true;
														break;
													}
												} else {
													checkFailed = true;
													break;
												}
											} else {
												if (_currentTask.Targets[itemReward.Target].Status.ContainsKey(conditional.StatusName)) {
													long statusValue = _currentTask.Targets[itemReward.Target].Status[conditional.StatusName];
													long valueOrSourceAsLong;
													if (conditional.ValueOrSource.Which == ValueSource.STATIC) {
														valueOrSourceAsLong = conditional.ValueOrSource.Value;
													} else {
														valueOrSourceAsLong = long.Parse(_currentTask.TargetEntity.EntityState.Base.Values[conditional.ValueOrSource.SourceKey]);
													}
													if (!(conditional.LessThanOrEqual ? statusValue <= valueOrSourceAsLong : statusValue > valueOrSourceAsLong)) {
														checkFailed = true;
														break;
													}
												} else {
													checkFailed = true;
													break;
												}
											}
										} else if(conditional.Type == ConditionalType.RANDOM) {
											long valueOrSourceAsLong;
											if (conditional.ValueOrSource.Which == ValueSource.STATIC) {
												valueOrSourceAsLong = conditional.ValueOrSource.Value;
											}
											else {
												valueOrSourceAsLong = long.Parse(_currentTask.TargetEntity.EntityState.Base.Values[conditional.ValueOrSource.SourceKey]);
											}
											// StatusName holds N, and r.Next(N) rolls 0 to N-1.
											// Example: N 100 with value 24 and LessThanOrEqual
											// passes on 25 of the 100 outcomes.
											int randomSelection = int.Parse(conditional.StatusName);
											int randomThrow = r.Next(randomSelection);
											if (!(conditional.LessThanOrEqual ? randomThrow <= valueOrSourceAsLong : randomThrow > valueOrSourceAsLong)) {
												checkFailed = true;
												break;
											}
										} else if (conditional.Type == ConditionalType.PERK) {
											long valueOrSourceAsLong;
											if (conditional.ValueOrSource.Which == ValueSource.STATIC) {
												valueOrSourceAsLong = conditional.ValueOrSource.Value;
											}
											else {
												valueOrSourceAsLong = long.Parse(_currentTask.TargetEntity.EntityState.Base.Values[conditional.ValueOrSource.SourceKey]);
											}
											if (!GameData.Instance.HasPerk((int) valueOrSourceAsLong)) {
												checkFailed = true;
												break;
											}
										} else if(conditional.Type == ConditionalType.PERK_RANDOM) {
											long valueOrSourceAsLong;
											if (conditional.ValueOrSource.Which == ValueSource.STATIC) {
												valueOrSourceAsLong = conditional.ValueOrSource.Value;
											}
											else {
												valueOrSourceAsLong = long.Parse(_currentTask.TargetEntity.EntityState.Base.Values[conditional.ValueOrSource.SourceKey]);
											}
											// Passes only with the perk and a roll in [0, 1) at or
											// below its multiplier, so a multiplier of 0.3 passes
											// about 30% of the time and one of 1 or more always
											// passes.
											double randomThrow = r.NextDouble();
											if (GameData.Instance.HasPerk((int) valueOrSourceAsLong)) {
												if (randomThrow > GameData.Instance.GetMultiplier((int) valueOrSourceAsLong)) {
													checkFailed = true;
													break;
												}
											} else {
												checkFailed = true;
												break;
											}
										} else if (conditional.Type == ConditionalType.BLESSING) {
											long valueOrSourceAsLong;
											if (conditional.ValueOrSource.Which == ValueSource.STATIC) {
												valueOrSourceAsLong = conditional.ValueOrSource.Value;
											}
											else {
												valueOrSourceAsLong = long.Parse(_currentTask.TargetEntity.EntityState.Base.Values[conditional.ValueOrSource.SourceKey]);
											}
											if (!GameData.Instance.HasBlessing((int) valueOrSourceAsLong)) {
												checkFailed = true;
												break;
											}
										} else if(conditional.Type == ConditionalType.BLESSING_RANDOM) {
											long valueOrSourceAsLong;
											if (conditional.ValueOrSource.Which == ValueSource.STATIC) {
												valueOrSourceAsLong = conditional.ValueOrSource.Value;
											}
											else {
												valueOrSourceAsLong = long.Parse(_currentTask.TargetEntity.EntityState.Base.Values[conditional.ValueOrSource.SourceKey]);
											}
											// Same rule using the blessing and its blessing
											// multiplier.
											double randomThrow = r.NextDouble();
											if (GameData.Instance.HasBlessing((int) valueOrSourceAsLong)) {
												if (randomThrow > GameData.Instance.GetBlessingMultiplier((int) valueOrSourceAsLong)) {
													checkFailed = true;
													break;
												}
											}
											else {
												checkFailed = true;
												break;
											}
										}
									}
									if (checkFailed) {
										continue;
									}
								}

								long quantity;
								{
									// A non-static quantity is read from the target entity's
									// status, so it needs a target entity and throws without one.
									ValueOrSource vos = itemReward.Quantity;
									if(vos.Which == ValueSource.STATIC) {
										quantity = (int) vos.Value;
									}
									else {
										if (_currentTask.TargetEntity != null) {
											quantity = (int) _currentTask.TargetEntity.EntityState.Status[vos.SourceKey];
										}
										else {
											throw new Exception("rewardType is not static but has no targetEntity");
										}
									}
								}
								if (itemReward.StatusChange.Count > 0) {
									Item targetItem = _currentTask.Targets[itemReward.Target];
									// Status changes apply only to a worked target item, never to
									// Target 0. With ToolDurabilityOff, Durability changes are
									// skipped except on items tagged WateringCan.
									if (itemReward.Target != 0) {
										foreach (KeyValuePair<string, Tuple<ChangeType, long>> statusNewValue in itemReward.StatusChange) {
											if (!GameData.Instance.ToolDurabilityOff || statusNewValue.Key != "Durability" || targetItem.BaseItem.Tags.Contains("WateringCan")) {
												if (statusNewValue.Value.Item1 == ChangeType.SET) {
													targetItem.Status[statusNewValue.Key] = statusNewValue.Value.Item2;
												}
												else if (statusNewValue.Value.Item1 == ChangeType.ADD) {
													targetItem.Status[statusNewValue.Key] = (targetItem.Status.ContainsKey(statusNewValue.Key) ? targetItem.Status[statusNewValue.Key] : 0) + statusNewValue.Value.Item2;
												}
												else if (statusNewValue.Value.Item1 == ChangeType.RANDOM) {
													// RANDOM sets the status to r.Next(n), a value from
													// 0 to n-1, replacing what was there.
													targetItem.Status[statusNewValue.Key] = r.Next((int) statusNewValue.Value.Item2);
												}
												else if (statusNewValue.Value.Item1 == ChangeType.PERK_ADD_RANDOM) {
													if (GameData.Instance.HasPerk((int) statusNewValue.Value.Item2)) {
														// Adds the perk multiplier and keeps the fraction as
														// a chance: status 3 plus 1.25 gives 4.25, stored as
														// 4 and raised to 5 with probability 0.25. The
														// MULTIPLY and BLESSING variants below round the
														// same way. The status must already exist, since the
														// indexer read throws otherwise.
														float floatValue = targetItem.Status[statusNewValue.Key] + GameData.Instance.GetMultiplier((int) statusNewValue.Value.Item2);
														targetItem.Status[statusNewValue.Key] = Mathf.FloorToInt(floatValue);
														float remainder = floatValue - Mathf.FloorToInt(floatValue);
														if (r.NextDouble() < remainder) {
															targetItem.Status[statusNewValue.Key] += 1;
														}
													}
												}
												else if (statusNewValue.Value.Item1 == ChangeType.PERK_MULTIPLY_RANDOM) {
													if (GameData.Instance.HasPerk((int) statusNewValue.Value.Item2)) {
														float floatValue = targetItem.Status[statusNewValue.Key] * GameData.Instance.GetMultiplier((int) statusNewValue.Value.Item2);
														targetItem.Status[statusNewValue.Key] = Mathf.FloorToInt(floatValue);
														float remainder = floatValue - Mathf.FloorToInt(floatValue);
														if (r.NextDouble() < remainder) {
															targetItem.Status[statusNewValue.Key] += 1;
														}
													}
												}
												else if (statusNewValue.Value.Item1 == ChangeType.BLESSING_ADD_RANDOM) {
													if (GameData.Instance.HasBlessing((int) statusNewValue.Value.Item2)) {
														float floatValue = targetItem.Status[statusNewValue.Key] + GameData.Instance.GetBlessingMultiplier((int) statusNewValue.Value.Item2);
														targetItem.Status[statusNewValue.Key] = Mathf.FloorToInt(floatValue);
														float remainder = floatValue - Mathf.FloorToInt(floatValue);
														if (r.NextDouble() < remainder) {
															targetItem.Status[statusNewValue.Key] += 1;
														}
													}
												}
												else if (statusNewValue.Value.Item1 == ChangeType.BLESSING_MULTIPLY_RANDOM) {
													if (GameData.Instance.HasBlessing((int) statusNewValue.Value.Item2)) {
														float floatValue = targetItem.Status[statusNewValue.Key] * GameData.Instance.GetBlessingMultiplier((int) statusNewValue.Value.Item2);
														targetItem.Status[statusNewValue.Key] = Mathf.FloorToInt(floatValue);
														float remainder = floatValue - Mathf.FloorToInt(floatValue);
														if (r.NextDouble() < remainder) {
															targetItem.Status[statusNewValue.Key] += 1;
														}
													}
												}
												else if(statusNewValue.Value.Item1 == ChangeType.RESET) {
													// RESET copies the base item's starting value for
													// that key back into the status.
													targetItem.Status[statusNewValue.Key] = targetItem.BaseItem.BaseStats[statusNewValue.Key];
												}
												else if(statusNewValue.Value.Item1 == ChangeType.PERCENT_MULTIPLY_RANDOM) {
													// Item2 is a percentage: status 7 at 150 gives 10.5,
													// stored as 10 with a 0.5 chance of becoming 11.
													float floatValue = targetItem.Status[statusNewValue.Key] * (int) statusNewValue.Value.Item2 / 100f;
													targetItem.Status[statusNewValue.Key] = Mathf.FloorToInt(floatValue);
													float remainder = floatValue - Mathf.FloorToInt(floatValue);
													if (r.NextDouble() < remainder) {
														targetItem.Status[statusNewValue.Key] += 1;
													}
												}
											}
										}
									}
								}
								// A negative quantity consumes. A worked target is taken out of
								// WorkedInventory, so CancelTask will not return it to Inventory.
								// Target 0 adds the negative amount to the Inventory stack of that
								// id with no status, which += must be able to read first.
								if (quantity < 0) {
									StaticItem currentItemInfo;
									if (itemReward.Target != 0) {
										currentItemInfo = new StaticItem(_currentTask.Targets[itemReward.Target].BaseItem, _currentTask.Targets[itemReward.Target].Status);
										WorkedInventory.Remove(_currentTask.Targets[itemReward.Target]);
										if(_currentTask.BaseTask.Tags.Contains("CanBreak") && this == GameData.Instance.PlayerCharacter) {
											SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.ITEM_BREAK);
										}
									}
									else {
										Inventory[new StaticItem(BaseItem.AllItemsById[itemReward.Id], null)] += (int) quantity;
										currentItemInfo = new StaticItem(BaseItem.AllItemsById[itemReward.Id], null);
									}
									// The change is recorded under the current task; being an
									// assignment, a second reward of the same item in one task
									// replaces the first count.
									if (!ItemChange.ContainsKey(CurrentTask)) {
										ItemChange.Add(CurrentTask, new Dictionary<StaticItem, int> {
											[currentItemInfo] = (int) quantity,
										});
									} else {
										ItemChange[CurrentTask][currentItemInfo] = (int) quantity;
									}
								} else if (quantity > 0) {
									// itemId stays 0 when a lookup finds nothing, and a Target 0
									// reward then grants nothing. rollMultiplier stays 0 except
									// for GatherAnimal.
									long itemId = 0;
									int rollMultiplier = 0;
									if (!string.IsNullOrEmpty(itemReward.EntityLookup)) {
										if (itemReward.EntityLookup == "Inventory") {
											// Takes the lowest occupied slot key from 0 to 999 in
											// the entity's inventory, reads the item id of the
											// first stack there, and empties that slot.
											for (int rewardKey = 0; rewardKey < 1000; ++rewardKey) {
												if (_currentTask.TargetEntity.EntityState.Inventory.ContainsKey(rewardKey)) {
													EntityState oldEntity = _currentTask.TargetEntity.EntityState;
													itemId = _currentTask.TargetEntity.EntityState.Inventory[rewardKey][0].Item1.BaseItem.Id;
													_currentTask.TargetEntity.UpdateInventory(rewardKey, (List<Tuple<StaticItem, int>>) null);
													// Outside simulation, the entity's new state is
													// pushed to the simulation when it differs from the
													// state captured before the change.
													if (!simulated && !oldEntity.Equals(_currentTask.TargetEntity.EntityState)) {
														simulation.SetSingleEntityState(oldEntity, _currentTask.TargetEntity);
													}
													break;
												}
											}
										}
										else if (itemReward.EntityLookup.StartsWith("Inventory:Status:")) {
											// The slot number comes from the task status under the
											// key after the prefix; a missing or unparsable value
											// leaves itemId at 0.
											string innerStatusKey = itemReward.EntityLookup.Substring("Inventory:Status:".Length);
											if (_currentTask.Status != null && _currentTask.Status.ContainsKey(innerStatusKey) && int.TryParse(_currentTask.Status[innerStatusKey], out int parsedStatusValue)) {
												if (_currentTask.TargetEntity.EntityState.Inventory.ContainsKey(parsedStatusValue)) {
													EntityState oldEntity = _currentTask.TargetEntity.EntityState;
													itemId = _currentTask.TargetEntity.EntityState.Inventory[parsedStatusValue][0].Item1.BaseItem.Id;
													_currentTask.TargetEntity.UpdateInventory(parsedStatusValue, (List<Tuple<StaticItem, int>>) null);
													if (!simulated && !oldEntity.Equals(_currentTask.TargetEntity.EntityState)) {
														simulation.SetSingleEntityState(oldEntity, _currentTask.TargetEntity);
													}
												}
											}
										} else if (itemReward.EntityLookup.StartsWith("StatusPrefix:")) {
											// The key is split as "StatusPrefix:A:B": A, up to the
											// next colon, is the entity status prefix, and B,
											// after the last colon, names the task status holding
											// a number. With task status B = "3", the entity
											// status "A3" holds the item id and is then removed.
											string statusPrefix = itemReward.EntityLookup.Substring(
												"StatusPrefix:".Length,
												itemReward.EntityLookup.Substring(
													"StatusPrefix:".Length
												).IndexOf(":")
											);
											string entityLookupGlobalStatus = itemReward.EntityLookup.Substring(itemReward.EntityLookup.LastIndexOf(":") + 1);

											if(_currentTask.Status != null && _currentTask.Status.ContainsKey(entityLookupGlobalStatus) && int.TryParse(_currentTask.Status[entityLookupGlobalStatus], out int parsedStatusValue) && _currentTask.TargetEntity.EntityState.Status.ContainsKey(statusPrefix + parsedStatusValue.ToString())) {
												EntityState oldEntity = _currentTask.TargetEntity.EntityState;

												itemId = _currentTask.TargetEntity.EntityState.Status[statusPrefix + parsedStatusValue.ToString()];

												Dictionary<string, long> newStatus = _currentTask.TargetEntity.EntityState.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
												newStatus.Remove(statusPrefix + parsedStatusValue.ToString());
												_currentTask.TargetEntity.SetStatus(newStatus);
												if (!simulated && !oldEntity.Equals(_currentTask.TargetEntity.EntityState)) {
													simulation.SetSingleEntityState(oldEntity, _currentTask.TargetEntity);
												}
											}
										} else if(itemReward.EntityLookup == "Character") {
											// The task status Character is an index into
											// simulation.AllCharacters; that character's PetItem
											// stat, 0 when absent, is the item id, and the stat is
											// removed.
											if (_currentTask.Status.ContainsKey("Character")) {
												Character relevantCharacter = simulation.AllCharacters[int.Parse(_currentTask.Status["Character"])];
												itemId = relevantCharacter.GetStat("PetItem", 0);
												relevantCharacter.RemoveStat("PetItem");
											}
										} else if(itemReward.EntityLookup == "GatherAnimal") {
											// Collects an animal's product: resets its Product
											// stat, passes quantity through
											// PerkMultiplyAndRandomRound for perk 2, and takes the
											// item from the animal type. Love at or above
											// LoveSilver but below LoveGold gives LoveSilverLevel
											// as rollMultiplier, and LoveGold or above gives
											// LoveGoldLevel.
											Character relevantCharacter = simulation.AllCharacters[int.Parse(_currentTask.Status["Character"])];
											relevantCharacter.SetStat("Product", 0);
											quantity = GameData.Instance.PerkMultiplyAndRandomRound(2, (int) quantity);
											itemId = GameData.Instance.AnimalTypeToInfo[relevantCharacter.Type].ProductItemId;

											long animalLove = relevantCharacter.GetStat("Love", 0);
											if(animalLove >= GameData.Instance.ConfigData.AnimalPrefabs.LoveSilver) {
												if(animalLove < GameData.Instance.ConfigData.AnimalPrefabs.LoveGold) {
													rollMultiplier = GameData.Instance.ConfigData.AnimalPrefabs.LoveSilverLevel;
												}
												else {
													rollMultiplier = GameData.Instance.ConfigData.AnimalPrefabs.LoveGoldLevel;
												}
											}

										} else {
											// Any other lookup name is read first from the
											// entity's base Values, parsed as a long, then from
											// its status.
											if (_currentTask.TargetEntity.EntityState.Base.Values.ContainsKey(itemReward.EntityLookup)) {
												itemId = long.Parse(_currentTask.TargetEntity.EntityState.Base.Values[itemReward.EntityLookup]);
											}else if (_currentTask.TargetEntity.EntityState.Status.ContainsKey(itemReward.EntityLookup)) {
												itemId = (long) _currentTask.TargetEntity.EntityState.Status[itemReward.EntityLookup];
											}
										}
									}
									else {
										itemId = itemReward.Id;
									}

									// A non-zero Target creates one new worked Item whatever the
									// quantity and slots it into newWorkedInventory for NextTask.
									if (itemReward.Target != 0) {
										Item newItem = new Item { BaseItem = BaseItem.AllItemsById[itemId] };
										newWorkedInventory[itemReward.Target] = newItem;
										WorkedInventory.Add(newItem);
									}
									else if (itemId != 0) {
										BaseItem gainedItem = BaseItem.AllItemsById[itemId];
										// Special incrementor cases based off of tasks.
										if(_currentTask.BaseTask.Id == 5201 && gainedItem.Tags.Contains("Jewel")) {
											GameData.Instance.ClaimAchievement(Achievement.ACH_FIND_JEWEL);
										}
										if(_currentTask.BaseTask.Id == 6101 && gainedItem.Tags.Contains("Ink")) {
											GameData.Instance.IncrementDye(gainedItem);
										}
										if(_currentTask.BaseTask.Id == 6101 && gainedItem.Id == 3504) {
											GameData.Instance.IncrementDairy(gainedItem);
										}
										if(_currentTask.BaseTask.Id == 6101 && gainedItem.Id == 3510) {
											GameData.Instance.IncrementDairy(gainedItem);
										}
										if(_currentTask.BaseTask.Id == 7004 && gainedItem.Id == 3507) {
											GameData.Instance.IncrementDairy(gainedItem);
										}

										// Items from an entity owned by the player count toward
										// the harvest tally.
										if(_currentTask.TargetEntity != null &&  _currentTask.TargetEntity.EntityState != null && _currentTask.TargetEntity.EntityState.Owner == GameData.Instance.PlayerCharacter) {
											GameData.Instance.IncrementHarvest(gainedItem);
										}

										// Items tagged Train add TrainExp to the skill named by
										// TrainSkill, unless the task carries the NoTrain tag.
										if (gainedItem.Tags.Contains("Train")) {
											if(_currentTask == null || _currentTask.BaseTask == null || _currentTask.BaseTask.Tags == null || !_currentTask.BaseTask.Tags.Contains("NoTrain")) {
												string trainSkill = gainedItem.Values["TrainSkill"];
												AddSkill(trainSkill, long.Parse(gainedItem.Values["TrainExp"]));
											}
										}
										// A Variable item gets a quality rolled per unit, and each
										// quality index must be 0, 1 or 2 because it indexes a
										// three-slot tally. Example: 5 units rolling 0, 2, 2, 1, 2
										// give tallies [1, 1, 3], which become three stacks whose
										// Quality status is 0, 1 and 2, each merged into
										// Inventory.
										if (gainedItem.Tags.Contains("Variable")) {
											if(quantity > 1) {
												int[] outputs = new int[3];
												long qualityIndex = 0;

												for(int result = 0; result < quantity; ++result) {
													if (gainedItem.Values.ContainsKey("TrainSkill")) {
														qualityIndex = GameData.Instance.ConfigData.SkillLevels.GenerateQuality(
															gainedItem.Values["TrainSkill"],
															gainedItem,
															rollMultiplier
														);
													}
													else {
														// Without TrainSkill the quality comes from
														// GenerateQuality(0), and a warning is logged.
														Debug.LogWarning("Unknown variable item skill");
														qualityIndex = GameData.Instance.ConfigData.SkillLevels.GenerateQuality(0);
													}

													outputs[qualityIndex]++;
												}
												for(int b = 0; b < 3; ++b) {
													if (outputs[b] > 0) {
														// The new status copies BaseStats, with Quality
														// replaced by the tally index.
														Dictionary<string, long> newStatuses = new Dictionary<string, long>();
														foreach (KeyValuePair<string, long> kvp in gainedItem.BaseStats) {
															if (kvp.Key == "Quality") {
																newStatuses[kvp.Key] = b;
															}
															else {
																newStatuses[kvp.Key] = kvp.Value;
															}
														}

														var gainedStaticItem = new StaticItem(gainedItem, newStatuses);

														if (Inventory.ContainsKey(gainedStaticItem)) {
															Inventory[gainedStaticItem] += outputs[b];
														}
														else {
															Inventory[gainedStaticItem] = outputs[b];
														}

														if (!ItemChange.ContainsKey(CurrentTask)) {
															ItemChange.Add(CurrentTask, new Dictionary<StaticItem, int> {
																[gainedStaticItem] = (int) outputs[b],
															});
														} else {
															ItemChange[CurrentTask][gainedStaticItem] = (int) outputs[b];
														}
													}
												}
											}
											else {
												// A single unit rolls once, and its Quality replaces
												// the base value in a copy of BaseStats.
												long qualityIndex = 0;
												
												if (gainedItem.Values.ContainsKey("TrainSkill")) {
													qualityIndex = GameData.Instance.ConfigData.SkillLevels.GenerateQuality(
															gainedItem.Values["TrainSkill"],
														gainedItem,
														rollMultiplier
													);
												}
												else {
													Debug.LogWarning("Unknown variable item skill");
													qualityIndex = GameData.Instance.ConfigData.SkillLevels.GenerateQuality(0);
												}
												Dictionary<string, long> newStatuses = new Dictionary<string, long>();
												foreach (KeyValuePair<string, long> kvp in gainedItem.BaseStats) {
													if (kvp.Key == "Quality") {
														newStatuses[kvp.Key] = qualityIndex;
													}
													else {
														newStatuses[kvp.Key] = kvp.Value;
													}
												}


												var gainedStaticItem = new StaticItem(gainedItem, newStatuses);

												if (Inventory.ContainsKey(gainedStaticItem)) {
													Inventory[gainedStaticItem] += (int)quantity;
												}
												else {
													Inventory[gainedStaticItem] = (int)quantity;
												}

												if (!ItemChange.ContainsKey(CurrentTask)) {
													ItemChange.Add(CurrentTask, new Dictionary<StaticItem, int> {
														[gainedStaticItem] = (int) quantity,
													});
												} else {
													ItemChange[CurrentTask][gainedStaticItem] = (int) quantity;
												}
											}
										} else {
											// Other items stack with no status.
											var gainedStaticItem = new StaticItem(gainedItem, null);

											if (Inventory.ContainsKey(gainedStaticItem)) {
												Inventory[gainedStaticItem] += (int)quantity;
											}
											else {
												Inventory[gainedStaticItem] = (int)quantity;
											}

											if (!ItemChange.ContainsKey(CurrentTask)) {
												ItemChange.Add(CurrentTask, new Dictionary<StaticItem, int> {
													[gainedStaticItem] = (int) quantity,
												});
											} else {
												ItemChange[CurrentTask][gainedStaticItem] = (int) quantity;
											}
										}
									}
								}
							}
						}
						// Stat rewards: the quantity is static, the target entity's UId for
						// "EntityUId", or parsed from target 1's Values, and stays 0 when that key
						// is missing.
						if (_currentTask.BaseTask.FinishingRewards.StatRewards != null) {
							foreach (StatReward statReward in _currentTask.BaseTask.FinishingRewards.StatRewards) {
								long quantity = 0;
								if (statReward.Quantity.Which == ValueSource.STATIC) {
									quantity = statReward.Quantity.Value;
								} else {
									if(statReward.Quantity.SourceKey == "EntityUId") {
										quantity = _currentTask.TargetEntity.UId;
									}
									else if (_currentTask.Targets[1].BaseItem.Values.ContainsKey(statReward.Quantity.SourceKey)) {
										quantity = long.Parse(_currentTask.Targets[1].BaseItem.Values[statReward.Quantity.SourceKey]);
									}
								}
								// ADD goes through ChangeStat and SET through SetStat, so both are
								// clamped to StatRange; any other change type throws.
								if (statReward.ChangeType == ChangeType.ADD) {
									ChangeStat(statReward.Name, quantity);
								} else if(statReward.ChangeType == ChangeType.SET) {
									SetStat(statReward.Name, quantity);
								} else {
									throw new Exception("Stat change type not implemented");
								}

								// StatusChange keeps a running total per stat for this task.
								if(!StatusChange.ContainsKey(_currentTask)) {
									StatusChange[_currentTask] = new Dictionary<string, long> {
										[statReward.Name] = quantity
									};
								}
								else if(!StatusChange[_currentTask].ContainsKey(statReward.Name)) {
									StatusChange[_currentTask][statReward.Name] = quantity;
								}
								else {
									StatusChange[_currentTask][statReward.Name] += quantity;
								}
							}
						}
						// Condition rewards: the id is static or parsed from target 1's Values,
						// and stays -1 when neither supplies one, which skips the reward.
						if (_currentTask.BaseTask.FinishingRewards.ConditionRewards != null) {
							foreach (ConditionReward conditionReward in _currentTask.BaseTask.FinishingRewards.ConditionRewards) {
								long id = -1;
								if (conditionReward.Id.Which == ValueSource.STATIC) {
									id = conditionReward.Id.Value;
								} else {
									if (_currentTask.Targets.ContainsKey(1) && _currentTask.Targets[1].BaseItem.Values.ContainsKey(conditionReward.Id.SourceKey)) {
										long.TryParse(_currentTask.Targets[1].BaseItem.Values[conditionReward.Id.SourceKey], out id);
									}
								}
								if (id != -1) {
									Condition condition = Condition.ConditionsById[id];
									// A static duration other than -1 wins; otherwise target 1's
									// Values are tried, and the condition's base Duration stays
									// when they give nothing.
									long conditionTime = condition.Duration;
									if (conditionReward.Duration.Which == ValueSource.STATIC && conditionReward.Duration.Value != -1) {
										conditionTime = conditionReward.Duration.Value;
									} else {
										if (_currentTask.Targets.ContainsKey(1) && _currentTask.Targets[1].BaseItem.Values.ContainsKey(conditionReward.Duration.SourceKey)) {
											long.TryParse(_currentTask.Targets[1].BaseItem.Values[conditionReward.Duration.SourceKey], out conditionTime);
										}
									}
									// Conditions granted by EatFood have their duration scaled by
									// perk 505's multiplier and floored.
									if(_currentTask.BaseTask == BaseTask.EatFood) {
										conditionTime = Mathf.FloorToInt(conditionTime * GameData.Instance.GetMultiplier(505));
									}
									// An existing instance is removed and replaced by one lasting
									// the longer of the two, so old 300 and new 200 keep 300.
									// Removing it first lets AddCondition append instead of
									// applying its own shorter-than rule.
									int oldConditionIndex = -1;
									long oldConditionDuration = -1;
									for(int a = 0; a < Conditions.Count; ++a) {
										CurrentCondition entry = Conditions[a];
										if(entry.BaseCondition == condition) {
											oldConditionIndex = a;
											oldConditionDuration = entry.Duration;
											break;
										}
									}
									if(oldConditionIndex != -1) {
										Conditions.RemoveAt(oldConditionIndex);
									}
									AddCondition(new CurrentCondition {
										BaseCondition = condition,
										Duration = Math.Max(conditionTime, oldConditionDuration),
									});
								}
							}
						}
						if (_currentTask.BaseTask.FinishingRewards.EntityRewards != null) {
							foreach (EntityReward entityReward in _currentTask.BaseTask.FinishingRewards.EntityRewards) {
								// Entity reward requirements follow the item reward rules, except
								// that STATUS always reads the target entity's status.
								if (entityReward.Requirements.Count > 0) {
									bool checkFailed = false;
									foreach (Conditional conditional in entityReward.Requirements) {
										if (conditional.Type == ConditionalType.STATUS) {
											if (_currentTask.TargetEntity.EntityState.Status.ContainsKey(conditional.StatusName)) {
												long valueOrSourceAsLong;
												if (conditional.ValueOrSource.Which == ValueSource.STATIC) {
													valueOrSourceAsLong = conditional.ValueOrSource.Value;
												}
												else {
													valueOrSourceAsLong = long.Parse(_currentTask.TargetEntity.EntityState.Base.Values[conditional.ValueOrSource.SourceKey]);
												}
												long statusValue = _currentTask.TargetEntity.EntityState.Status[conditional.StatusName];
												if (!(conditional.LessThanOrEqual ? statusValue <= valueOrSourceAsLong : statusValue > valueOrSourceAsLong)) {
													checkFailed = true;
													break;
												}
											} else {
												checkFailed = true;
												break;
											}
										} else if(conditional.Type == ConditionalType.RANDOM) {
											long valueOrSourceAsLong;
											if (conditional.ValueOrSource.Which == ValueSource.STATIC) {
												valueOrSourceAsLong = conditional.ValueOrSource.Value;
											}
											else {
												valueOrSourceAsLong = long.Parse(_currentTask.TargetEntity.EntityState.Base.Values[conditional.ValueOrSource.SourceKey]);
											}
											int randomSelection = int.Parse(conditional.StatusName);
											int randomThrow = r.Next(randomSelection);
											if (!(conditional.LessThanOrEqual ? randomThrow <= valueOrSourceAsLong : randomThrow > valueOrSourceAsLong)) {
												checkFailed = true;
												break;
											}
										} else if (conditional.Type == ConditionalType.PERK) {
											long valueOrSourceAsLong;
											if (conditional.ValueOrSource.Which == ValueSource.STATIC) {
												valueOrSourceAsLong = conditional.ValueOrSource.Value;
											}
											else {
												valueOrSourceAsLong = long.Parse(_currentTask.TargetEntity.EntityState.Base.Values[conditional.ValueOrSource.SourceKey]);
											}
											if (!GameData.Instance.HasPerk((int) valueOrSourceAsLong)) {
												checkFailed = true;
												break;
											}
										} else if(conditional.Type == ConditionalType.PERK_RANDOM) {
											long valueOrSourceAsLong;
											if (conditional.ValueOrSource.Which == ValueSource.STATIC) {
												valueOrSourceAsLong = conditional.ValueOrSource.Value;
											}
											else {
												valueOrSourceAsLong = long.Parse(_currentTask.TargetEntity.EntityState.Base.Values[conditional.ValueOrSource.SourceKey]);
											}
											double randomThrow = r.NextDouble();
											if (GameData.Instance.HasPerk((int) valueOrSourceAsLong)) {
												if (randomThrow > GameData.Instance.GetMultiplier((int) valueOrSourceAsLong)) {
													checkFailed = true;
													break;
												}
											} else {
												checkFailed = true;
												break;
											}
										} else if (conditional.Type == ConditionalType.BLESSING) {
											long valueOrSourceAsLong;
											if (conditional.ValueOrSource.Which == ValueSource.STATIC) {
												valueOrSourceAsLong = conditional.ValueOrSource.Value;
											}
											else {
												valueOrSourceAsLong = long.Parse(_currentTask.TargetEntity.EntityState.Base.Values[conditional.ValueOrSource.SourceKey]);
											}
											if (!GameData.Instance.HasBlessing((int) valueOrSourceAsLong)) {
												checkFailed = true;
												break;
											}
										} else if(conditional.Type == ConditionalType.BLESSING_RANDOM) {
											long valueOrSourceAsLong;
											if (conditional.ValueOrSource.Which == ValueSource.STATIC) {
												valueOrSourceAsLong = conditional.ValueOrSource.Value;
											}
											else {
												valueOrSourceAsLong = long.Parse(_currentTask.TargetEntity.EntityState.Base.Values[conditional.ValueOrSource.SourceKey]);
											}
											double randomThrow = r.NextDouble();
											if (GameData.Instance.HasBlessing((int) valueOrSourceAsLong)) {
												if (randomThrow > GameData.Instance.GetBlessingMultiplier((int) valueOrSourceAsLong)) {
													checkFailed = true;
													break;
												}
											}
											else {
												checkFailed = true;
												break;
											}
										}
									}
									if (checkFailed) {
										continue;
									}
								}
								// original is true when the task's entity requirement targets a
								// DEFAULT or OTHER plot, or for two fixed task ids; with a
								// non-zero convert such tasks replace the entity on its plot
								// instead of changing it in place.
								bool original = _currentTask.BaseTask.Requirements.EntityRequirement != null && (_currentTask.BaseTask.Requirements.EntityRequirement.Value.PlotType == PlotType.DEFAULT || _currentTask.BaseTask.Requirements.EntityRequirement.Value.PlotType == PlotType.OTHER || _currentTask.BaseTask.Id == 3000 || _currentTask.BaseTask.Id == 3008);

								// convert is the id of the base entity to turn into, static or
								// parsed from target 1's Values; 0 means no conversion.
								long convert = 0;
								if (entityReward.Convert != null) {
									if (entityReward.Convert.Which == ValueSource.STATIC) {
										convert = entityReward.Convert.Value;
									}
									else {
										convert = long.Parse(_currentTask.Targets[1].BaseItem.Values[entityReward.Convert.SourceKey]);
									}
								}

								if (convert != 0 && original) {
									Plot plot = _currentTask.TargetEntity.SpawnerPlot;
									// Making the OTHER plot type show it's entity for digging things up.
									if(_currentTask.BaseTask.Requirements.EntityRequirement.Value.PlotType == PlotType.OTHER) {
										// Scans the plot grid by row a and column b. Where the
										// target stands, a new entity of the plot's DefaultEntity
										// takes its tile; where it is the floor, the floor tile is
										// cleared; otherwise a wall slot holding it on the side
										// named by the task's Wall status is cleared. The target
										// is marked for delete afterwards.
										for (int a = 0; a < plot.Entities.Length; ++a) {
											for (int b = 0; b < plot.Entities[a].Length; ++b) {
												if (plot.Entities[a][b] == _currentTask.TargetEntity) {
													long newEntityId = plot.GetIdFromDimension(b, a);
													Entity replacementEntity = new Entity(BaseEntity.BaseEntityById[plot.Base.DefaultEntity], newEntityId, this, plot) {
														NeedsLocation = true,
														SpawnerId = plot.Base.Id,
														SpawnArea = plot.Base.Name,
														SpawnerPlot = plot,
													};
													// Status is carried over only when the new id equals
													// the target's UId: keys the new entity already has
													// take the target's values, then the reward's
													// changes apply, then values are clamped to the
													// target's ranges and then to the new entity's
													// ranges.
													if(newEntityId == _currentTask.TargetEntity.UId) {
														Dictionary<string, long> newStatus = replacementEntity.EntityState.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
														List<Tuple<string, long>> temporaries = new List<Tuple<string, long>>();
														foreach (KeyValuePair<string, long> KVP in newStatus) {
															if (_currentTask.TargetEntity.EntityState.Status.ContainsKey(KVP.Key)) {
																temporaries.Add(new Tuple<string, long>(KVP.Key, _currentTask.TargetEntity.EntityState.Status[KVP.Key]));
															}
														}
														for(int c = 0; c < temporaries.Count; ++c) {
															newStatus[temporaries[c].Item1] = temporaries[c].Item2;
														}

														foreach (KeyValuePair<string, Tuple<ChangeType, long>> currentStatus in entityReward.StatusChange) {
															ChangeType eRChangeType = currentStatus.Value.Item1;
															switch (eRChangeType) {
																case ChangeType.ADD:
																	if (newStatus.ContainsKey(currentStatus.Key)) {
																		newStatus[currentStatus.Key] += currentStatus.Value.Item2;
																	} else {
																		newStatus[currentStatus.Key] = currentStatus.Value.Item2;
																	}
																	break;
																case ChangeType.SET:
																	newStatus[currentStatus.Key] = currentStatus.Value.Item2;
																	break;
																case ChangeType.RANDOM:
																	// RANDOM here adds r.Next(n) to the existing value,
																	// unlike item rewards where it replaces the value;
																	// the key must already exist.
																	newStatus[currentStatus.Key] += r.Next((int)currentStatus.Value.Item2);
																	break;
																case ChangeType.PERK_ADD_RANDOM:
																	if (GameData.Instance.HasPerk((int)currentStatus.Value.Item2)) {
																		float floatValue = newStatus[currentStatus.Key] + GameData.Instance.GetMultiplier((int)currentStatus.Value.Item2);
																		newStatus[currentStatus.Key] = Mathf.FloorToInt(floatValue);
																		float remainder = floatValue - Mathf.FloorToInt(floatValue);
																		if (r.NextDouble() < remainder) {
																			newStatus[currentStatus.Key] += 1;
																		}
																	}
																	break;
																case ChangeType.PERK_MULTIPLY_RANDOM:
																	if (GameData.Instance.HasPerk((int)currentStatus.Value.Item2)) {
																		float floatValue = newStatus[currentStatus.Key] * GameData.Instance.GetMultiplier((int)currentStatus.Value.Item2);
																		newStatus[currentStatus.Key] = Mathf.FloorToInt(floatValue);
																		float remainder = floatValue - Mathf.FloorToInt(floatValue);
																		if (r.NextDouble() < remainder) {
																			newStatus[currentStatus.Key] += 1;
																		}
																	}
																	break;
																case ChangeType.BLESSING_ADD_RANDOM:
																	if (GameData.Instance.HasBlessing((int)currentStatus.Value.Item2)) {
																		float floatValue = newStatus[currentStatus.Key] + GameData.Instance.GetBlessingMultiplier((int)currentStatus.Value.Item2);
																		newStatus[currentStatus.Key] = Mathf.FloorToInt(floatValue);
																		float remainder = floatValue - Mathf.FloorToInt(floatValue);
																		if (r.NextDouble() < remainder) {
																			newStatus[currentStatus.Key] += 1;
																		}
																	}
																	break;
																case ChangeType.BLESSING_MULTIPLY_RANDOM:
																	if (GameData.Instance.HasBlessing((int)currentStatus.Value.Item2)) {
																		float floatValue = newStatus[currentStatus.Key] * GameData.Instance.GetBlessingMultiplier((int)currentStatus.Value.Item2);
																		newStatus[currentStatus.Key] = Mathf.FloorToInt(floatValue);
																		float remainder = floatValue - Mathf.FloorToInt(floatValue);
																		if (r.NextDouble() < remainder) {
																			newStatus[currentStatus.Key] += 1;
																		}
																	}
																	break;
																case ChangeType.PERCENT_MULTIPLY_RANDOM:
																	{
																		float floatValue = newStatus[currentStatus.Key] * currentStatus.Value.Item2 / 100f;
																		newStatus[currentStatus.Key] = Mathf.FloorToInt(floatValue);
																		float remainder = floatValue - Mathf.FloorToInt(floatValue);
																		if (r.NextDouble() < remainder) {
																			newStatus[currentStatus.Key] += 1;
																		}
																		break;
																	}
															}
															// Each changed key is clamped to the target entity's
															// StatusRange when that range has the key.
															if (_currentTask.TargetEntity.EntityState.Base.StatusRange != null && _currentTask.TargetEntity.EntityState.Base.StatusRange.ContainsKey(currentStatus.Key)) {
																long value = newStatus[currentStatus.Key];
																if (value < _currentTask.TargetEntity.EntityState.Base.StatusRange[currentStatus.Key].Item1) {
																	newStatus[currentStatus.Key] = _currentTask.TargetEntity.EntityState.Base.StatusRange[currentStatus.Key].Item1;
																} else if(value > _currentTask.TargetEntity.EntityState.Base.StatusRange[currentStatus.Key].Item2) {
																	newStatus[currentStatus.Key] = _currentTask.TargetEntity.EntityState.Base.StatusRange[currentStatus.Key].Item2;
																}
															}
														}
														foreach(KeyValuePair<string, Tuple<long, long>> statusRange in replacementEntity.EntityState.Base.StatusRange) {
															if (newStatus.ContainsKey(statusRange.Key)) {
																long value = newStatus[statusRange.Key];
																if (value < statusRange.Value.Item1) {
																	newStatus[statusRange.Key] = statusRange.Value.Item1;
																}
																else if (value > statusRange.Value.Item2) {
																	newStatus[statusRange.Key] = statusRange.Value.Item2;
																}
															}
														}
														replacementEntity.SetStatus(newStatus);
													}
													simulation.AddEntity(replacementEntity, true);
													replacementEntity.Destination = plot.Destinations[a][b];
													plot.Entities[a][b] = replacementEntity;

												} else if(plot.Floor[a][b] == _currentTask.TargetEntity) {
													plot.Floor[a][b] = null;
												} else if(_currentTask.Status != null && _currentTask.Status.ContainsKey("Wall")){
													int wallDirection = -1;
													if(int.TryParse(_currentTask.Status["Wall"], out wallDirection)) {
														int wallIndex = plot.GetWallIndexFromDimension(wallDirection, b, a);
														if (plot.Walls[wallIndex] == _currentTask.TargetEntity) {
															plot.Walls[wallIndex] = null;
														}
													}
												}
											}
										}
										_currentTask.TargetEntity.MarkedForDelete = true;
									} else {
										// DEFAULT plots and the fixed task ids create an entity of
										// the convert base. For a floor-layer or wall entity with
										// a PlotTile status, the new id is the tile of the
										// target's pattern that PlotTile names, offset so the
										// pattern's 'P' tile sits on the target.
										int wallDirectionOrMinusOne = (_currentTask.Status != null && _currentTask.Status.ContainsKey("Wall") ? int.Parse(_currentTask.Status["Wall"]) : -1);
										BaseItem targetItem = _currentTask.Targets[1].BaseItem;
										BaseEntity baseEntity = BaseEntity.BaseEntityById[convert];
										bool floorLayer = baseEntity.Tags.Contains("FloorLayer");
										long entityId = _currentTask.TargetEntity.UId;
										if(_currentTask.TargetEntity.SpawnerPlot != null && floorLayer && _currentTask.Status.ContainsKey("PlotTile")) {
											// Find the plot tile relative to the pattern of the entity beneath.
											Entity currentEntity = _currentTask.TargetEntity;
											BaseEntity currentBaseEntity = _currentTask.TargetEntity.EntityState.Base;
											int plotTile = int.Parse(_currentTask.Status["PlotTile"]);
											long rotation = (currentEntity.EntityState.Status.ContainsKey("Rotation") ? currentEntity.EntityState.Status["Rotation"] : 0);
											string rotationName = (rotation == 0 ? "Rotation0" : "Rotation" + rotation);
											string rotationNameX = (rotation == 0 ? "Rotation0X" : "Rotation" + rotation + "X");
											int rotationX = currentBaseEntity.Values.ContainsKey(rotationNameX) ? int.Parse(currentBaseEntity.Values[rotationNameX]) : 1;
											Dim2 tuiles = _currentTask.TargetEntity.SpawnerPlot.GetDimensionFromId(entityId);
											// PlotTile steps through the pattern RotationNX tiles
											// at a time: with width 3 and PlotTile 4, tuileY and
											// tuileX are both 1. A pattern "OPO..." puts 'P' at
											// index 1, giving offsets 1 and 0, so the id is taken
											// at (x - 1 + 1, z - 0 + 1).
											int tuileY = plotTile % rotationX;
											int tuileX = plotTile / rotationX;
											string pattern = currentBaseEntity.Values.ContainsKey(rotationName) ? currentBaseEntity.Values[rotationName] : "P";
											// Center the pattern on its 'P' tile.
											int patternOffsetX = pattern.IndexOf('P') % rotationX;
											int patternOffsetY = pattern.IndexOf('P') / rotationX;
											entityId = _currentTask.TargetEntity.SpawnerPlot.GetIdFromDimensionFloor(tuiles.x - patternOffsetX + tuileX, tuiles.z - patternOffsetY + tuileY);
										}
										else if(_currentTask.TargetEntity.SpawnerPlot != null && wallDirectionOrMinusOne != -1 && _currentTask.Status.ContainsKey("PlotTile")) {
											// Find the plot tile relative to the pattern of the entity beneath.
											Entity currentEntity = _currentTask.TargetEntity;
											BaseEntity currentBaseEntity = _currentTask.TargetEntity.EntityState.Base;
											int plotTile = int.Parse(_currentTask.Status["PlotTile"]);
											long rotation = (currentEntity.EntityState.Status.ContainsKey("Rotation") ? currentEntity.EntityState.Status["Rotation"] : 0);
											string rotationName = (rotation == 0 ? "Rotation0" : "Rotation" + rotation);
											string rotationNameX = (rotation == 0 ? "Rotation0X" : "Rotation" + rotation + "X");
											int rotationX = currentBaseEntity.Values.ContainsKey(rotationNameX) ? int.Parse(currentBaseEntity.Values[rotationNameX]) : 1;
											Dim2 tuiles = _currentTask.TargetEntity.SpawnerPlot.GetDimensionFromId(entityId);
											int tuileY = plotTile % rotationX;
											int tuileX = plotTile / rotationX;
											string pattern = currentBaseEntity.Values.ContainsKey(rotationName) ? currentBaseEntity.Values[rotationName] : "P";
											// Center the pattern on its 'P' tile.
											int patternOffsetX = pattern.IndexOf('P') % rotationX;
											int patternOffsetY = pattern.IndexOf('P') / rotationX;
											entityId = _currentTask.TargetEntity.SpawnerPlot.GetIdFromDimensionWall(wallDirectionOrMinusOne, tuiles.x - patternOffsetX + tuileX, tuiles.z - patternOffsetY + tuileY);
										}
										// The new entity is owned by this character and placed on
										// the target's spawner plot.
										Entity newEntity = new Entity(baseEntity, entityId, this, plot) {
											NeedsLocation = true,
											SpawnerId = plot.Base.Id,
											SpawnArea = plot.Base.Name,
											SpawnerPlot = plot
										};
										// Carries over target status keys the new entity already
										// has, then applies the reward's changes and both clamps,
										// as in the default-entity replacement above.
										Dictionary<string, long> newStatus = newEntity.EntityState.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
										List<Tuple<string, long>> temporaries = new List<Tuple<string, long>>();
										foreach (KeyValuePair<string, long> KVP in newStatus) {
											if (_currentTask.TargetEntity.EntityState.Status.ContainsKey(KVP.Key)) {
												temporaries.Add(new Tuple<string, long>(KVP.Key, _currentTask.TargetEntity.EntityState.Status[KVP.Key]));
											}
										}
										for(int a = 0; a < temporaries.Count; ++a) {
											newStatus[temporaries[a].Item1] = temporaries[a].Item2;
										}
										foreach (var currentStatus in entityReward.StatusChange) {
											ChangeType eRChangeType = currentStatus.Value.Item1;
											switch (eRChangeType) {
												case ChangeType.ADD:
													if (newStatus.ContainsKey(currentStatus.Key)) {
														newStatus[currentStatus.Key] += currentStatus.Value.Item2;
													} else {
														newStatus[currentStatus.Key] = currentStatus.Value.Item2;
													}
													break;
												case ChangeType.SET:
													newStatus[currentStatus.Key] = currentStatus.Value.Item2;
													break;
												case ChangeType.RANDOM:
													newStatus[currentStatus.Key] += r.Next((int)currentStatus.Value.Item2);
													break;
												case ChangeType.PERK_ADD_RANDOM:
													if (GameData.Instance.HasPerk((int)currentStatus.Value.Item2)) {
														float floatValue = newStatus[currentStatus.Key] + GameData.Instance.GetMultiplier((int)currentStatus.Value.Item2);
														newStatus[currentStatus.Key] = Mathf.FloorToInt(floatValue);
														float remainder = floatValue - Mathf.FloorToInt(floatValue);
														if (r.NextDouble() < remainder) {
															newStatus[currentStatus.Key] += 1;
														}
													}
													break;
												case ChangeType.PERK_MULTIPLY_RANDOM:
													if (GameData.Instance.HasPerk((int)currentStatus.Value.Item2)) {
														float floatValue = newStatus[currentStatus.Key] * GameData.Instance.GetMultiplier((int)currentStatus.Value.Item2);
														newStatus[currentStatus.Key] = Mathf.FloorToInt(floatValue);
														float remainder = floatValue - Mathf.FloorToInt(floatValue);
														if (r.NextDouble() < remainder) {
															newStatus[currentStatus.Key] += 1;
														}
													}
													break;
												case ChangeType.BLESSING_ADD_RANDOM:
													if (GameData.Instance.HasBlessing((int)currentStatus.Value.Item2)) {
														float floatValue = newStatus[currentStatus.Key] + GameData.Instance.GetBlessingMultiplier((int)currentStatus.Value.Item2);
														newStatus[currentStatus.Key] = Mathf.FloorToInt(floatValue);
														float remainder = floatValue - Mathf.FloorToInt(floatValue);
														if (r.NextDouble() < remainder) {
															newStatus[currentStatus.Key] += 1;
														}
													}
													break;
												case ChangeType.BLESSING_MULTIPLY_RANDOM:
													if (GameData.Instance.HasBlessing((int)currentStatus.Value.Item2)) {
														float floatValue = newStatus[currentStatus.Key] * GameData.Instance.GetBlessingMultiplier((int)currentStatus.Value.Item2);
														newStatus[currentStatus.Key] = Mathf.FloorToInt(floatValue);
														float remainder = floatValue - Mathf.FloorToInt(floatValue);
														if (r.NextDouble() < remainder) {
															newStatus[currentStatus.Key] += 1;
														}
													}
													break;
												case ChangeType.PERCENT_MULTIPLY_RANDOM:
													{
														float floatValue = newStatus[currentStatus.Key] * currentStatus.Value.Item2 / 100f;
														newStatus[currentStatus.Key] = Mathf.FloorToInt(floatValue);
														float remainder = floatValue - Mathf.FloorToInt(floatValue);
														if (r.NextDouble() < remainder) {
															newStatus[currentStatus.Key] += 1;
														}
														break;
													}
											}
											if (_currentTask.TargetEntity.EntityState.Base.StatusRange != null && _currentTask.TargetEntity.EntityState.Base.StatusRange.ContainsKey(currentStatus.Key)) {
												var value = newStatus[currentStatus.Key];
												if (value < _currentTask.TargetEntity.EntityState.Base.StatusRange[currentStatus.Key].Item1) {
													newStatus[currentStatus.Key] = _currentTask.TargetEntity.EntityState.Base.StatusRange[currentStatus.Key].Item1;
												} else if(value > _currentTask.TargetEntity.EntityState.Base.StatusRange[currentStatus.Key].Item2) {
													newStatus[currentStatus.Key] = _currentTask.TargetEntity.EntityState.Base.StatusRange[currentStatus.Key].Item2;
												}
											}
										}
										foreach(KeyValuePair<string, Tuple<long, long>> statusRange in newEntity.EntityState.Base.StatusRange) {
											if (newStatus.ContainsKey(statusRange.Key)) {
												long value = newStatus[statusRange.Key];
												if (value < statusRange.Value.Item1) {
													newStatus[statusRange.Key] = statusRange.Value.Item1;
												} else if (value > statusRange.Value.Item2) {
													newStatus[statusRange.Key] = statusRange.Value.Item2;
												}
											}
										}
										// A non-zero Rotation from the task status is stored on
										// the new entity and picks which RotationN pattern is laid
										// out.
										int plotRotation = (_currentTask.Status != null && _currentTask.Status.ContainsKey("Rotation") ? int.Parse(_currentTask.Status["Rotation"]) : 0);
										if(plotRotation != 0) {
											newStatus["Rotation"] = plotRotation;
										}
										newEntity.SetStatus(newStatus);
										simulation.AddEntity(newEntity, true);
										{
											// The pattern is a row-major string of
											// patternCoordinatorX by patternCoordinatorZ
											// characters: 'O' marks a free tile, any other
											// character an occupied one, and 'P' the tile that
											// gives the entity its Destination. The pattern's
											// origin is shifted so 'P' lands on the chosen tile.
											string pattern;
											string patternRotationNameX, patternRotationNameZ;
											if (plotRotation == 0) {
												pattern = baseEntity.Values.ContainsKey("Rotation0") ? baseEntity.Values["Rotation0"] : "P";
												patternRotationNameX = "Rotation0X";
												patternRotationNameZ = "Rotation0Z";
											}
											else {
												pattern = baseEntity.Values.ContainsKey("Rotation" + plotRotation) ? baseEntity.Values["Rotation" + plotRotation] : "P";
												patternRotationNameX = "Rotation" + plotRotation + "X";
												patternRotationNameZ = "Rotation" + plotRotation + "Z";
											}
											// Center the pattern on its 'P' tile.
											int patternCoordinatorX = baseEntity.Values.ContainsKey(patternRotationNameX) ? int.Parse(baseEntity.Values[patternRotationNameX]) : 1;
											int patternCoordinatorZ = baseEntity.Values.ContainsKey(patternRotationNameZ) ? int.Parse(baseEntity.Values[patternRotationNameZ]) : 1;
											int patternOffsetX = pattern.IndexOf('P') % patternCoordinatorX;
											int patternOffsetZ = pattern.IndexOf('P') / patternCoordinatorX;
											// Either a custom status value or the current entity's location.
											long topEntityCoordinatorZ = (_currentTask.Status != null && _currentTask.Status.ContainsKey("Z") ? int.Parse(_currentTask.Status["Z"]) : (_currentTask.TargetEntity.UId - plot.GetFirstId()) / plot.Base.DimensionX);
											long topEntityCoordinatorX = (_currentTask.Status != null && _currentTask.Status.ContainsKey("X") ? int.Parse(_currentTask.Status["X"]) : (_currentTask.TargetEntity.UId - plot.GetFirstId()) % plot.Base.DimensionX);

											for(int z = 0; z < patternCoordinatorZ; ++z) {
												for(int x = 0; x < patternCoordinatorX; ++x) {
													char isPart = pattern[z * patternCoordinatorX + x];
													if(isPart != 'O') {
														long calculatedZ = topEntityCoordinatorZ + z - patternOffsetZ;
														long calculatedX = topEntityCoordinatorX + x - patternOffsetX;
														if (wallDirectionOrMinusOne != -1) {
															int wallIndex = plot.GetWallIndexFromDimension(wallDirectionOrMinusOne, (int)calculatedX, (int)calculatedZ);
															if (isPart == 'P') {
																// On a wall, the 'P' tile claims patternCoordinatorX
																// consecutive wall slots ending at wallIndex +
																// patternOffsetX, marking any other entity found in
																// them for delete.
																for(int initials = 0; initials < patternCoordinatorX; ++initials) {
																	if (plot.Walls[wallIndex - initials + patternOffsetX] != null && plot.Walls[wallIndex - initials + patternOffsetX] != newEntity) {
																		plot.Walls[wallIndex - initials + patternOffsetX].MarkedForDelete = true;
																	}
																	plot.Walls[wallIndex - initials + patternOffsetX] = newEntity;
																}
																newEntity.Destination = plot.Destinations[calculatedZ][calculatedX];
															}
														} else if (floorLayer) {
															// Each occupied floor tile's previous entity is
															// marked for delete and replaced by the new entity.
															if(plot.Floor[calculatedZ][calculatedX] != null) {
																plot.Floor[calculatedZ][calculatedX].MarkedForDelete = true;
															}
															plot.Floor[calculatedZ][calculatedX] = newEntity;
															if (isPart == 'P') {
																newEntity.Destination = plot.Destinations[calculatedZ][calculatedX];
															}
														} else {
															// On the entity layer every occupied tile is read as
															// holding an entity, which is marked for delete and
															// replaced.
															plot.Entities[calculatedZ][calculatedX].MarkedForDelete = true;
															plot.Entities[calculatedZ][calculatedX] = newEntity;
															if (isPart == 'P') {
																newEntity.Destination = plot.Destinations[calculatedZ][calculatedX];
															}
														}
													}
												}
											}
										}
									}
								} else {
									// Without in-place replacement the reward edits the target
									// entity: Delete marks it, status changes apply to a copy of
									// its status, and convert swaps its base.
									if (entityReward.Delete && _currentTask.TargetEntity != null) {
										_currentTask.TargetEntity.MarkedForDelete = true;
									}
									// State before the changes, compared at the end to decide
									// whether the new state must be pushed.
									EntityState oldEntity = _currentTask.TargetEntity.EntityState;
									if (entityReward.StatusChange != null) {
										Dictionary<string, long> newStatus = _currentTask.TargetEntity.EntityState.Status.ToDictionary(
											kvp => kvp.Key,
											kvp => kvp.Value
										);
										foreach (KeyValuePair<string, Tuple<ChangeType, long>> currentStatus in entityReward.StatusChange) {
											// An "Inventory:Status:<key>" change places the task
											// target numbered by Item2 into the entity inventory
											// slot named by that task status, and records
											// RotationPlaced<slot> when the task has a Rotation.
											if(currentStatus.Key.StartsWith("Inventory:Status:")) {
												string innerStatusKey = currentStatus.Key.Substring("Inventory:Status:".Length);
												if (_currentTask.Status != null && _currentTask.Status.ContainsKey(innerStatusKey) && int.TryParse(_currentTask.Status[innerStatusKey], out int parsedStatusValue)) {
													if(_currentTask.Status.ContainsKey("Rotation")) {
														newStatus[string.Format("RotationPlaced{0}", parsedStatusValue)] = int.Parse(_currentTask.Status["Rotation"]);
													}
													_currentTask.TargetEntity.UpdateInventory(parsedStatusValue, new Tuple<StaticItem, int>(new StaticItem(_currentTask.Targets[(int) currentStatus.Value.Item2].BaseItem, _currentTask.Targets[(int) currentStatus.Value.Item2].Status), 1));
												}
											}
											else if(currentStatus.Key.StartsWith("StatusPrefix:")) {
												// A "StatusPrefix:A:B" change stores the base id of
												// the target numbered by Item2 in entity status
												// A<n>, where n is the number held in task status B.
												string statusPrefix = currentStatus.Key.Substring(
													"StatusPrefix:".Length,
													currentStatus.Key.Substring(
														"StatusPrefix:".Length
													).IndexOf(":")
												);
												string entityLookupGlobalStatus = currentStatus.Key.Substring(currentStatus.Key.LastIndexOf(":") + 1);
												if(_currentTask.Status != null && _currentTask.Status.ContainsKey(entityLookupGlobalStatus) && int.TryParse(_currentTask.Status[entityLookupGlobalStatus], out int parsedStatusValue)) {
													if (_currentTask.Status.ContainsKey("Rotation")) {
														newStatus[string.Format("RotationPlaced{0}", parsedStatusValue)] = int.Parse(_currentTask.Status["Rotation"]);
													}
													newStatus[statusPrefix + parsedStatusValue.ToString()] = _currentTask.Targets[(int) currentStatus.Value.Item2].BaseItem.Id;
												}
											}
											else {
												// Only these five change types act on the target
												// entity here; any other type leaves the value as it
												// was before the clamp.
												ChangeType eRChangeType = currentStatus.Value.Item1;
												switch (eRChangeType) {
													case ChangeType.ADD:
														if (newStatus.ContainsKey(currentStatus.Key)) {
															newStatus[currentStatus.Key] += currentStatus.Value.Item2;
														} else {
															newStatus[currentStatus.Key] = currentStatus.Value.Item2;
														}
														break;
													case ChangeType.SET:
														newStatus[currentStatus.Key] = currentStatus.Value.Item2;
														break;
													case ChangeType.RANDOM:
														newStatus[currentStatus.Key] += r.Next((int)currentStatus.Value.Item2);
														break;
													case ChangeType.PERK_ADD_RANDOM:
														if (GameData.Instance.HasPerk((int)currentStatus.Value.Item2)) {
															float floatValue = newStatus[currentStatus.Key] + GameData.Instance.GetMultiplier((int)currentStatus.Value.Item2);
															newStatus[currentStatus.Key] = Mathf.FloorToInt(floatValue);
															float remainder = floatValue - Mathf.FloorToInt(floatValue);
															if (r.NextDouble() < remainder) {
																newStatus[currentStatus.Key] += 1;
															}
														}
														break;
													case ChangeType.PERK_MULTIPLY_RANDOM:
														if (GameData.Instance.HasPerk((int)currentStatus.Value.Item2)) {
															float floatValue = newStatus[currentStatus.Key] * GameData.Instance.GetMultiplier((int)currentStatus.Value.Item2);
															newStatus[currentStatus.Key] = Mathf.FloorToInt(floatValue);
															float remainder = floatValue - Mathf.FloorToInt(floatValue);
															if (r.NextDouble() < remainder) {
																newStatus[currentStatus.Key] += 1;
															}
														}
														break;
												}
												if (_currentTask.TargetEntity.EntityState.Base.StatusRange != null && _currentTask.TargetEntity.EntityState.Base.StatusRange.ContainsKey(currentStatus.Key)) {
													var value = newStatus[currentStatus.Key];
													if (value < _currentTask.TargetEntity.EntityState.Base.StatusRange[currentStatus.Key].Item1) {
														newStatus[currentStatus.Key] = _currentTask.TargetEntity.EntityState.Base.StatusRange[currentStatus.Key].Item1;
													} else if (value > _currentTask.TargetEntity.EntityState.Base.StatusRange[currentStatus.Key].Item2) {
														newStatus[currentStatus.Key] = _currentTask.TargetEntity.EntityState.Base.StatusRange[currentStatus.Key].Item2;
													}
												}
											}
										}
										_currentTask.TargetEntity.SetStatus(newStatus);
									}

									if (convert != 0) {
										BaseEntity convertEntity = BaseEntity.BaseEntityById[convert];
										// SetBase may return extra entities, which are added to
										// the simulation.
										Entity[] otherEntities = _currentTask.TargetEntity.SetBase(convertEntity);
										if (otherEntities != null) {
											for(int a = 0; a < otherEntities.Length; ++a) {
												Entity entity = otherEntities[a];
												simulation.AddEntity(entity, false);
											}
										}
									}
									// Only needed outside of simulation.
									if(!simulated && !oldEntity.Equals(_currentTask.TargetEntity.EntityState)) {
										simulation.SetSingleEntityState(oldEntity, _currentTask.TargetEntity);
									}
								}
							}
						}

						// A single sound plays when any recipe or blueprint was new.
						bool newRecipes = false;
						if (_currentTask.BaseTask.FinishingRewards.RecipeRewards != null) {
							foreach (RecipeReward recipeReward in _currentTask.BaseTask.FinishingRewards.RecipeRewards) {
								long id = 0;
								if (recipeReward.Id.Which == ValueSource.STATIC) {
									id = recipeReward.Id.Value;
								} else {
									id = long.Parse(_currentTask.Targets[1].BaseItem.Values[recipeReward.Id.SourceKey]);
								}
								// An id of 0, or one already known, is skipped.
								if (id != 0 && !simulation.KnownRecipes.Contains(id)) {
									simulation.KnownRecipes.Add(id);
									newRecipes = true;
								}
							}
						}
						if (_currentTask.BaseTask.FinishingRewards.BlueprintRewards != null) {
							foreach (BlueprintReward blueprintReward in _currentTask.BaseTask.FinishingRewards.BlueprintRewards) {
								long id = 0;
								if (blueprintReward.Id.Which == ValueSource.STATIC) {
									id = blueprintReward.Id.Value;
								} else {
									id = long.Parse(_currentTask.Targets[1].BaseItem.Values[blueprintReward.Id.SourceKey]);
								}
								if (id != 0 && !simulation.KnownBlueprints.Contains(id)) {
									simulation.KnownBlueprints.Add(id);
									GameData.Instance.CheckBlueprintsAchievement();
									newRecipes = true;
								}
							}
						}
						if (newRecipes) {
							SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.RECIPE_LEARNED);
						}
					}
				}
				// A task with no NextTask ends here, and CancelTask returns the worked items to
				// Inventory.
				if (_currentTask.BaseTask.NextTask == null) {
					CancelTask();
				} else {
					// The NextTask id must exist in AllTasksById, since the indexer throws
					// otherwise.
					BaseTask nextBaseTask = BaseTask.AllTasksById[(long) _currentTask.BaseTask.NextTask];
					// The finished task is cancelled first with the reward items kept back, then the
					// next task starts with the reward items as its targets.
					foreach (Item rewardItem in newWorkedInventory.Values) {
						WorkedInventory.Remove(rewardItem);
					}
					CancelTask();
					WorkedInventory.AddRange(newWorkedInventory.Values);
					// Setting CurrentTask after CancelTask means the setter finds no task to
					// cancel, so the re-added reward items stay worked and become the new targets.
					CurrentTask = new CurrentTask { BaseTask = nextBaseTask, Targets = newWorkedInventory };
					_taskTime = (nextBaseTask.Length == null ? -1 : (long)nextBaseTask.Length);
				}
			}
			#region No current task so pick a new one
			else if (!GameData.Instance.Booked(this, currentTime.CurrentTime)) {
				// PickTask may return null, leaving the character idle until a later Update.
				TaskChoice nextTaskChoice = Mind.PickTask(this, currentTime, simulation);
				if (nextTaskChoice != null) {
					Dictionary<int, Item> newWorkedInventory = new Dictionary<int, Item>();
					foreach (KeyValuePair<int, StaticItem> kvp in nextTaskChoice.Items) {
						// Each chosen item leaves its Inventory stack, which is removed at 0. A
						// stack that goes negative throws, and a missing stack throws from the
						// indexer.
						Inventory[kvp.Value]--;
						if (Inventory[kvp.Value] < 0) {
							throw new Exception("Targetting item character does not have");
						}
						if (Inventory[kvp.Value] == 0) {
							Inventory.Remove(kvp.Value);
						}
						// The worked Item gets its own copy of the status, so item deltas change
						// it without touching a key of Inventory.
						newWorkedInventory[kvp.Key] = new Item {
							BaseItem = kvp.Value.BaseItem,
							Status = kvp.Value.Status.ToDictionary(kvp2 => kvp2.Key, kvp2 => kvp2.Value),
						};
						WorkedInventory.Add(newWorkedInventory[kvp.Key]);
					}
					BaseTask baseTask = nextTaskChoice.BaseTask;
					CurrentTask = new CurrentTask { BaseTask = nextTaskChoice.BaseTask, Targets = newWorkedInventory, TargetEntity = nextTaskChoice.Entity, Destination = nextTaskChoice.Destination };
					// A Move task starts travel now; Update then advances it each step until
					// TravelingTo is null.
					if (CurrentTask.BaseTask == BaseTask.Move && nextTaskChoice.Destination != null) {
						simulation.Atlas.StartTravel(Location, nextTaskChoice.Destination, Allowances);
					}
					// The choice's own task time wins, then the base task's Length, then -1 for a
					// task with neither.
					_taskTime = (nextTaskChoice.TaskTime != null ? (long)nextTaskChoice.TaskTime : (baseTask.Length == null ? -1 : (long)baseTask.Length));
				}
			}
			#endregion
		}

		/// <summary>
		/// Drops the task and returns every worked item to Inventory as a StaticItem with its
		/// current status, merging with an equal stack. Items removed from WorkedInventory
		/// beforehand, such as consumed targets or rewards kept for NextTask, are not returned.
		/// </summary>
		public void CancelTask() {
			_currentTask = null;
			foreach (var workedItem in _workedInventory) {
				StaticItem inventoryItem = new StaticItem(workedItem.BaseItem, workedItem.Status);
				if (Inventory.ContainsKey(inventoryItem)) {
					Inventory[inventoryItem]++;
				} else {
					Inventory[inventoryItem] = 1;
				}
			}
			_workedInventory.Clear();
		}
		#endregion
		#region Update Tasks Check
		/// <summary>
		/// Returns every PossibleTask whose requirements this character meets now. With an entity
		/// given, only tasks whose entity requirement that entity satisfies are kept; without one,
		/// any entity in the simulation may satisfy it. Items, stats, skills and the NoFloor tag
		/// are then checked, and a task with no Requirements is always included.
		/// </summary>
		public List<BaseTask> TasksWithRequirementsMet(Simulation simulation, Entity entity = null, Dictionary<string, string> status = null) {
			List<BaseTask> retVal = new List<BaseTask>();
			foreach (BaseTask baseTask in BaseTask.PossibleTasks) {
				if (baseTask.Requirements != null) {
					if (baseTask.Requirements.EntityRequirement != null) {
						bool check = false;
						if (entity == null) {
							foreach (EntityState currentEntity in simulation.EntitiesByEntityState.Keys) {
								if (EntityMatchesTask(baseTask, currentEntity, status: status)) {
									check = true;
									break;
								}
							}
						}
						else {
							if (EntityMatchesTask(baseTask, entity.EntityState, status: status)) {
								check = true;
							}
						}
						if (!check) {
							continue;
						}
					}
					else if (entity != null) {
						continue;
					}
					if (baseTask.Requirements.ItemRequirements != null && baseTask.Requirements.ItemRequirements.Count > 0) {
						bool passed = true;
						foreach (ItemRequirement itemRequirement in baseTask.Requirements.ItemRequirements) {
							List<KeyValuePair<StaticItem, int>> relevantInventoryItems;

							int itemQuantity;

							if (string.IsNullOrEmpty(itemRequirement.Tag)) {
								// Count of matching items: Inventory stack sizes plus one per
								// worked item. Each worked item also joins the list as a count-1
								// entry so its status can be checked.
								relevantInventoryItems = Inventory.Where(item => item.Key.BaseItem.Id == itemRequirement.Id).ToList();
								itemQuantity = relevantInventoryItems.Sum(kvp => kvp.Value);
								itemQuantity += WorkedInventory.Sum(item => (item.BaseItem.Id == itemRequirement.Id ? 1 : 0));
								relevantInventoryItems.AddRange(WorkedInventory.Where(item => item.BaseItem.Id == itemRequirement.Id).Select(item => new KeyValuePair<StaticItem, int>(new StaticItem(item.BaseItem, item.Status), 1)));
							}
							else {
								relevantInventoryItems = Inventory.Where(item => item.Key.BaseItem.Tags.Contains(itemRequirement.Tag)).ToList();
								itemQuantity = relevantInventoryItems.Sum(kvp => kvp.Value);
								itemQuantity += WorkedInventory.Sum(item => (item.BaseItem.Tags.Contains(itemRequirement.Tag) ? 1 : 0));
								relevantInventoryItems.AddRange(WorkedInventory.Where(item => item.BaseItem.Tags.Contains(itemRequirement.Tag)).Select(item => new KeyValuePair<StaticItem, int>(new StaticItem(item.BaseItem, item.Status), 1)));
							}
							// Items failing any conditional are subtracted from the count.
							// Example: 3 Inventory items with status X = 2 and one worked item
							// with X = 0, under X > 0 and Quantity 2, count 4 - 1 = 3 and pass.
							if (itemRequirement.Requirements != null) {
								for (int a = 0; a < relevantInventoryItems.Count; ++a) {
									bool currentItemWorks = true;
									for (int b = 0; b < itemRequirement.Requirements.Count; ++b) {
										Conditional designatedRequirement = itemRequirement.Requirements[b];
										if (designatedRequirement.Type == ConditionalType.STATUS) {
											if (relevantInventoryItems[a].Key.Status.ContainsKey(designatedRequirement.StatusName)) {
												long statusValue = relevantInventoryItems[a].Key.Status[designatedRequirement.StatusName];
												long valueOrSourceAsLong;
												if (designatedRequirement.ValueOrSource.Which == ValueSource.STATIC) {
													valueOrSourceAsLong = designatedRequirement.ValueOrSource.Value;
												}
												else if(designatedRequirement.ValueOrSource.SourceKey.StartsWith("BaseStatMinusOne:")) {
													valueOrSourceAsLong = relevantInventoryItems[a].Key.BaseItem.BaseStats[designatedRequirement.ValueOrSource.SourceKey.Substring("BaseStatMinusOne:".Length)] - 1;
												}
												else {
													valueOrSourceAsLong = long.Parse(relevantInventoryItems[a].Key.BaseItem.Values[designatedRequirement.ValueOrSource.SourceKey]);
												}
												if (designatedRequirement.LessThanOrEqual && statusValue > valueOrSourceAsLong) {
													currentItemWorks = false;
													break;
												} else if(!designatedRequirement.LessThanOrEqual && statusValue <= valueOrSourceAsLong) {
													currentItemWorks = false;
													break;
												}
											} else {
												currentItemWorks = false;
												break;
											}
										} else if(designatedRequirement.Type == ConditionalType.SEASON) {
											long valueOrSourceAsLong;
											if (designatedRequirement.ValueOrSource.Which == ValueSource.STATIC) {
												valueOrSourceAsLong = designatedRequirement.ValueOrSource.Value;
											}
											else {
												valueOrSourceAsLong = long.Parse(relevantInventoryItems[a].Key.BaseItem.Values[designatedRequirement.ValueOrSource.SourceKey]);
											}
											// == binds tighter than ^, so this is (value == month)
											// XOR LessThanOrEqual: the item passes in the named
											// month, or, with LessThanOrEqual set, in any other
											// month.
											if(valueOrSourceAsLong == simulation.CurrentTime.GetMonth() ^ designatedRequirement.LessThanOrEqual) {
												// Do nothing and continue
											}
											else {
												currentItemWorks = false;
												break;
											}
										} else if(designatedRequirement.Type == ConditionalType.PERK) {
											long valueOrSourceAsLong;
											if (designatedRequirement.ValueOrSource.Which == ValueSource.STATIC) {
												valueOrSourceAsLong = designatedRequirement.ValueOrSource.Value;
											}
											else {
												valueOrSourceAsLong = long.Parse(relevantInventoryItems[a].Key.BaseItem.Values[designatedRequirement.ValueOrSource.SourceKey]);
											}
											if (!GameData.Instance.HasPerk((int) valueOrSourceAsLong)) {
												currentItemWorks = false;
												break;
											}
										} else if(designatedRequirement.Type == ConditionalType.BLESSING) {
											long valueOrSourceAsLong;
											if (designatedRequirement.ValueOrSource.Which == ValueSource.STATIC) {
												valueOrSourceAsLong = designatedRequirement.ValueOrSource.Value;
											}
											else {
												valueOrSourceAsLong = long.Parse(relevantInventoryItems[a].Key.BaseItem.Values[designatedRequirement.ValueOrSource.SourceKey]);
											}
											if (!GameData.Instance.HasBlessing((int) valueOrSourceAsLong)) {
												currentItemWorks = false;
												break;
											}
										}
									}
									if (!currentItemWorks) {
										itemQuantity -= relevantInventoryItems[a].Value;
									}
								}
							}
							
							if (itemQuantity < itemRequirement.Quantity) {
								passed = false;
								break;
							}
						}
						if (!passed) {
							continue;
						}
					}
					// A missing stat counts as 0. Range is inclusive; GreaterOrEqual needs stat >=
					// Lower, and otherwise the stat must be strictly below Lower.
					if (baseTask.Requirements.StatRequirements != null) {
						bool passed = true;
						for (int a = 0; a < baseTask.Requirements.StatRequirements.Count; ++a) {
							StatRequirement statRequirement = baseTask.Requirements.StatRequirements[a];
							long value = GetStat(statRequirement.Stat, 0);
							if (statRequirement.Range) {
								if(value < statRequirement.Lower || value > statRequirement.Ceiling) {
									passed = false;
									break;
								}
							}
							else if(statRequirement.GreaterOrEqual) {
								if(value < statRequirement.Lower) {
									passed = false;
									break;
								}
							}
							else {
								if(value >= statRequirement.Lower) {
									passed = false;
									break;
								}
							}
						}
						if (!passed) {
							continue;
						}
					}
					if (baseTask.Requirements.SkillRequirements != null) {
						bool passed = true;
						foreach(SkillRequirement skillRequirement in baseTask.Requirements.SkillRequirements) {
							// A missing skill counts as 0 and must still reach Lower.
							if (GetSkill(skillRequirement.Skill, 0) < skillRequirement.Lower) {
								passed = false;
								break;
							}
						}
						if (!passed) {
							continue;
						}
					}
					// NoFloor tasks are left out when the entity's tile already holds a floor
					// entity.
					if(entity != null && entity.SpawnerPlot != null && entity.SpawnerPlot.Floor != null && baseTask.Tags != null && baseTask.Tags.Contains("NoFloor")) {
						Dim2 dim = entity.SpawnerPlot.GetDimensionFromId(entity.UId);
						if(entity.SpawnerPlot.Floor[dim.z][dim.x] != null) {
							continue;
						}
					}
				}
				retVal.Add(baseTask);
			}
			return retVal;
		}
		#endregion
		#region Task Specific Entity Check
		/// <summary>
		/// Checks one entity state against a task's entity requirement and returns false at the
		/// first rule that fails. The task must have a non-null EntityRequirement, because its
		/// Value is read without a check. The rules run in order: owner, base type, plot type,
		/// tags, statuses, then the ChestEmpty emptiness rules.
		/// </summary>
		public bool EntityMatchesTask(BaseTask baseTask, EntityState entity, bool ignoreOwner = false, Dictionary<string, string> status = null) {
			// Replacements
			if ((!ignoreOwner) && entity.Owner != null && entity.Owner != this) {
				return false;
			}
			// EntityType 0 matches any base entity.
			if (baseTask.Requirements.EntityRequirement.Value.EntityType != 0 && baseTask.Requirements.EntityRequirement.Value.EntityType != entity.Base.Id) {
				return false;
			}
			if (!entity.EntityMatchesPlotType(baseTask.Requirements.EntityRequirement.Value.PlotType)) {
				return false;
			}
			// DEFAULT needs the plot's default entity, NONE needs no plot, and OTHER needs a plot
			// entity that is not the default.
			switch (baseTask.Requirements.EntityRequirement.Value.PlotType) {
				case PlotType.DEFAULT:
					if (entity.Plot == null || entity.Plot.Base.DefaultEntity != entity.Base.Id) {
						return false;
					}
					break;
				case PlotType.NONE:
					if (entity.Plot != null) {
						return false;
					}
					break;
				case PlotType.OTHER:
					if (entity.Plot == null || entity.Plot.Base.DefaultEntity == entity.Base.Id) {
						return false;
					}
					break;
			}
			if (baseTask.Requirements.EntityRequirement.Value.EntityTags != null) {
				if (entity.Base.Tags == null) {
					return false;
				}
				foreach (string requirementTag in baseTask.Requirements.EntityRequirement.Value.EntityTags) {
					// A tag starting with "!" must be absent; any other tag must be present.
					if (requirementTag.StartsWith("!")) {
						string negatedRequirementTag = requirementTag.Substring(1);
						if (entity.Base.Tags.Contains(negatedRequirementTag)) {
							return false;
						}
					}
					else {
						if (!entity.Base.Tags.Contains(requirementTag)) {
							return false;
						}
					}
				}
			}
			if (baseTask.Requirements.EntityRequirement.Value.EntityStatus != null) {
				bool containsStatus = true;
				foreach (KeyValuePair<string, Tuple<bool, long>> immutableStatus in baseTask.Requirements.EntityRequirement.Value.EntityStatus) {
					// This key needs a PlotTile status whose number is an occupied inventory slot
					// of the entity.
					if(immutableStatus.Key == "Inventory:Status:PlotTile") {
						if(status == null || entity == null || !status.ContainsKey("PlotTile")) {
							return false;
						}
						int parsedInteger = int.Parse(status["PlotTile"]);
						if (entity.Inventory.ContainsKey(parsedInteger)) {
							continue;
						}
						else {
							return false;
						}
					}
					else if(immutableStatus.Key.StartsWith("StatusPrefix:")) {
						// A StatusPrefix key fails with no status dictionary. Otherwise it passes
						// when the task status lacks a parsable number or when the entity holds
						// the prefix+number status, and fails only when that status is missing.
						if(status == null || entity == null) {
							containsStatus = false;
							break;
						}
						string statusPrefix = immutableStatus.Key.Substring(
							"StatusPrefix:".Length,
							immutableStatus.Key.Substring(
								"StatusPrefix:".Length
							).IndexOf(":")
						);
						string entityLookupGlobalStatus = immutableStatus.Key.Substring(immutableStatus.Key.LastIndexOf(":") + 1);
						if(!status.ContainsKey(entityLookupGlobalStatus) || !int.TryParse(status[entityLookupGlobalStatus], out int parsedStatusValue) || entity.Status.ContainsKey(statusPrefix + parsedStatusValue.ToString())) {
							continue;
						}
						else {
							containsStatus = false;
							break;
						}
					}
					else if (!entity.Status.ContainsKey(immutableStatus.Key) || entity.Status[immutableStatus.Key] <= immutableStatus.Value.Item2 != immutableStatus.Value.Item1) {
						containsStatus = false;
						break;
					}
				}
				if (!containsStatus) {
					return false;
				}
			}
			// ChestEmpty tasks need a chest with no stack above 0 and a Surface entity with no
			// status key starting with "Surface".
			if (baseTask.Tags.Contains("ChestEmpty")) {
				if (entity.Base.HasInventory && entity.Base.Tags.Contains("Chest")) {
					foreach (KeyValuePair<int, IReadOnlyList<Tuple<StaticItem, int>>> keyAndStaticItem in entity.Inventory) {
						for (int a = 0; a < keyAndStaticItem.Value.Count; ++a) {
							Tuple<StaticItem, int> staticItem = keyAndStaticItem.Value[a];
							if (staticItem.Item2 > 0) {
								return false;
							}
						}
					}
				}
				if (entity.Base.Tags.Contains("Surface")) {
					foreach (KeyValuePair<string, long> keyAndStatus in entity.Status) {
						if (keyAndStatus.Key.StartsWith("Surface")) {
							return false;
						}
					}
				}
			}
			return true;
		}
		#endregion
		#region Validation Helpers
		/// <summary>
		/// For each item requirement with a non-zero Target, lists the candidate items for that
		/// slot: matching worked items first, then Inventory stacks with a positive count, minus
		/// those failing the conditionals. The same rules as TasksWithRequirementsMet apply, with
		/// the month passed in instead of read from the simulation.
		/// </summary>
		public Dictionary<int, List<StaticItem>> TaskItems(BaseTask baseTask, long month) {
			Dictionary<int, List<StaticItem>> retVal = new Dictionary<int, List<StaticItem>>();
			if(baseTask.Requirements != null && baseTask.Requirements.ItemRequirements != null) {
				foreach(ItemRequirement itemRequirement in baseTask.Requirements.ItemRequirements) {
					if(itemRequirement.Target != 0) {
						if (string.IsNullOrEmpty(itemRequirement.Tag)) {
							retVal[itemRequirement.Target] = WorkedInventory.Where(item => item.BaseItem.Id == itemRequirement.Id).Select(item => new StaticItem(item.BaseItem, item.Status)).ToList();
							retVal[itemRequirement.Target].AddRange(Inventory.Where(item => item.Key.BaseItem.Id == itemRequirement.Id && item.Value > 0).Select(kvp => kvp.Key).ToList());
						}
						else {
							retVal[itemRequirement.Target] = WorkedInventory.Where(item => item.BaseItem.Tags.Contains(itemRequirement.Tag)).Select(item => new StaticItem(item.BaseItem, item.Status)).ToList();
							retVal[itemRequirement.Target].AddRange(Inventory.Where(item => item.Key.BaseItem.Tags.Contains(itemRequirement.Tag) && item.Value > 0).Select(kvp => kvp.Key).ToList());
						}
						if (itemRequirement.Requirements != null) {
							for (int a = 0; a < retVal[itemRequirement.Target].Count; ++a) {
								for (int b = 0; b < itemRequirement.Requirements.Count; ++b) {
									Conditional designatedRequirement = itemRequirement.Requirements[b];
									if (designatedRequirement.Type == ConditionalType.STATUS) {
										if (retVal[itemRequirement.Target][a].Status.ContainsKey(designatedRequirement.StatusName)) {
											long statusValue = retVal[itemRequirement.Target][a].Status[designatedRequirement.StatusName];
											long ValueOrSourceAsLong;
											if (designatedRequirement.ValueOrSource.Which == ValueSource.STATIC) {
												ValueOrSourceAsLong = designatedRequirement.ValueOrSource.Value;
											}
											else if(designatedRequirement.ValueOrSource.SourceKey.StartsWith("BaseStatMinusOne:")) {
												ValueOrSourceAsLong = retVal[itemRequirement.Target][a].BaseItem.BaseStats[designatedRequirement.ValueOrSource.SourceKey.Substring("BaseStatMinusOne:".Length)] - 1;
											}
											else {
												ValueOrSourceAsLong = long.Parse(retVal[itemRequirement.Target][a].BaseItem.Values[designatedRequirement.ValueOrSource.SourceKey]);
											}
											if (designatedRequirement.LessThanOrEqual && statusValue > ValueOrSourceAsLong) {
												// After a removal, a is stepped back so the item
												// that moved into this index is checked next, and
												// the break leaves the conditional loop for the
												// removed item.
												retVal[itemRequirement.Target].RemoveAt(a);
												--a;
												break;
											}
											else if(!designatedRequirement.LessThanOrEqual && statusValue <= ValueOrSourceAsLong) {
												retVal[itemRequirement.Target].RemoveAt(a);
												--a;
												break;
											}
										} else {
											retVal[itemRequirement.Target].RemoveAt(a);
											--a;
											break;
										}
									} else if(designatedRequirement.Type == ConditionalType.SEASON) {
										long ValueOrSourceAsLong;
										if (designatedRequirement.ValueOrSource.Which == ValueSource.STATIC) {
											ValueOrSourceAsLong = designatedRequirement.ValueOrSource.Value;
										}
										else {
											ValueOrSourceAsLong = long.Parse(retVal[itemRequirement.Target][a].BaseItem.Values[designatedRequirement.ValueOrSource.SourceKey]);
										}
										if (((ValueOrSourceAsLong == month) ^ designatedRequirement.LessThanOrEqual)) {
											// Do nothing and continue
										} else {
											retVal[itemRequirement.Target].RemoveAt(a);
											--a;
											break;
										}
									} else if(designatedRequirement.Type == ConditionalType.PERK) {
										long ValueOrSourceAsLong;
										if (designatedRequirement.ValueOrSource.Which == ValueSource.STATIC) {
											ValueOrSourceAsLong = designatedRequirement.ValueOrSource.Value;
										}
										else {
											ValueOrSourceAsLong = long.Parse(retVal[itemRequirement.Target][a].BaseItem.Values[designatedRequirement.ValueOrSource.SourceKey]);
										}
										if (!GameData.Instance.HasPerk((int) ValueOrSourceAsLong)) {
											retVal[itemRequirement.Target].RemoveAt(a);
											--a;
											break;
										}
									} else if(designatedRequirement.Type == ConditionalType.BLESSING) {
										long ValueOrSourceAsLong;
										if (designatedRequirement.ValueOrSource.Which == ValueSource.STATIC) {
											ValueOrSourceAsLong = designatedRequirement.ValueOrSource.Value;
										}
										else {
											ValueOrSourceAsLong = long.Parse(retVal[itemRequirement.Target][a].BaseItem.Values[designatedRequirement.ValueOrSource.SourceKey]);
										}
										if (!GameData.Instance.HasBlessing((int) ValueOrSourceAsLong)) {
											retVal[itemRequirement.Target].RemoveAt(a);
											--a;
											break;
										}
									}
								}
							}
						}
					}
				}
			}
			return retVal;
		}
		#endregion

		/// <summary>
		/// FEMALE and MALE map to themselves. Any other gender picks one from a Random seeded by
		/// the full name's hash plus the current total day, so the choice stays the same for a
		/// whole day; without GameData the day part is 0.
		/// </summary>
		public Gender GetOutfit() {
			switch(this.Gender) {
				case Gender.FEMALE:
					return Gender.FEMALE;
				case Gender.MALE:
					return Gender.MALE;
				default:
					if (new System.Random(FullName.GetHashCode() + (GameData.Instance == null ? 0 : GameData.Instance.CurrentSimulation.CurrentTime.GetTotalDay())).Next(2) == 1) {
						return Gender.MALE;
					}
					else {
						return Gender.FEMALE;
					}
			}
		}

		#region Utility
		/// <summary>
		/// Multi-line debug text listing name, stats, Inventory stacks with a positive count (with
		/// " xN" when N &gt; 1), worked items, skills, the task or Idle, and conditions.
		/// </summary>
		public override string ToString() {
			StringBuilder retVal = new StringBuilder();
			retVal.Append("Name: ");
			retVal.Append(_cachedFullName);
			retVal.AppendLine();
			retVal.Append("Stats: ");
			retVal.AppendLine();
			foreach (Tuple<string, long> stat in Stats) {
				retVal.Append(stat.Item1);
				retVal.Append(": ");
				retVal.Append(stat.Item2);
				retVal.AppendLine();
			}
			retVal.Append("Items: ");
			retVal.AppendLine();
			foreach (KeyValuePair<StaticItem, int> entry in Inventory) {
				if (entry.Value > 0) {
					retVal.Append(entry.Key.BaseItem.Name);
					retVal.Append(": ");
					retVal.Append(string.Join(";", entry.Key.Status.Select(x => x.Key + "=" + x.Value).ToArray()));
					if (entry.Value > 1) {
						retVal.Append(" x");
						retVal.Append(entry.Value);
                        
					}
					retVal.AppendLine();
				}
			}
			retVal.Append("Worked Items: ");
			retVal.AppendLine();
			foreach (var item in WorkedInventory) {
				retVal.Append(item.BaseItem.Name);
				retVal.Append(": ");
				retVal.Append(string.Join(";", item.Status.Select(x => x.Key + "=" + x.Value).ToArray()));
				retVal.AppendLine();
			}
			retVal.Append("Skills: ");
			retVal.AppendLine();
			foreach (Tuple<string, long> skill in Skills) {
				retVal.Append(skill.Item1);
				retVal.Append(": ");
				retVal.Append(skill.Item2);
				retVal.AppendLine();
			}
			retVal.Append("Task: ");
			if (_currentTask == null) {
				retVal.Append("Idle");
			}
			else {
				retVal.Append(_currentTask.BaseTask.Name);
			}
			retVal.AppendLine();
			retVal.Append("Conditions: ");
			retVal.Append(string.Join(", ", Conditions.Select(x => x.BaseCondition.Name).ToArray()));
			return retVal.ToString();
		}

		internal void SetFirstName(string newFirstName) {
			// Only a different name clears the token and rebuilds the full name.
			if (_givenName != newFirstName) {
				_givenName = newFirstName;
				FirstNameToken = string.Empty;
				UpdateFullName();
			}
		}

		internal void SetSurname(string newSurname) {
			// Unlike SetFirstName, this runs even when the surname is unchanged.
			_surname = newSurname;
			// A set surname clears the token so it is shown, as a first name does (it was kept,
			// and the localized surname was shown in its place).
			LastNameToken = string.Empty;
			UpdateFullName();
		}

		/// <summary>
		/// Records the current locale for FullName's cache check. A blank last name leaves just the
		/// first name, a blank first name leaves just the last name, and otherwise the localized
		/// "Full Name Format" receives the first name as {0} and the last name as {1}.
		/// </summary>
		internal void UpdateFullName() {
			_cachedLanguage = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale;
			if(string.IsNullOrWhiteSpace(DisplayLastName)) {
				_cachedFullName = DisplayFirstName;
				return;
			}
			else if(string.IsNullOrWhiteSpace(DisplayFirstName)) {
				_cachedFullName = DisplayLastName;
				return;
			}
			_cachedFullName = string.Format(GameData.GetLocalizedUIString("Full Name Format"), DisplayFirstName, DisplayLastName);
		}

		/// <summary>
		/// Ages the inventory one step into a new dictionary. A Perishable item whose Freshness is
		/// not 1 loses 1 Freshness. At Freshness 1 with Quality above 0 it drops one Quality and
		/// its other statuses reset to BaseStats, so Freshness returns to the base value: Freshness
		/// 1, Quality 2 becomes Quality 1 at base Freshness. At Quality 0 it becomes rottenItem, or
		/// vanishes if tagged NoRot. Stacks that become equal merge.
		/// </summary>
		public void AgeInventory() {
			// This ensures we're indeed establishing a new dictionary to avoid reference errors
			Dictionary<StaticItem, int> newInventory = new Dictionary<StaticItem, int>(ItemComparer.Singleton);
			StaticItem rottenItem = new StaticItem(BaseItem.AllItemsById[24061], null);
			bool rotFound = false;
			foreach (KeyValuePair<StaticItem, int> entry in _inventory) {
				if (entry.Key.BaseItem.Tags.Contains("Perishable")) {
					// Perishable items must carry Freshness, and at Freshness 1 also Quality, in
					// their status, since these indexer reads throw otherwise.
					if (entry.Key.Status["Freshness"] == 1) {
						if (entry.Key.Status["Quality"] == 0) {
							if (!entry.Key.BaseItem.Tags.Contains("NoRot")) {
								if (!newInventory.ContainsKey(rottenItem)) {
									newInventory[rottenItem] = 0;
								}
								newInventory[rottenItem] += entry.Value;
							}
							// The rot sound plays once per call, and only for the player.
							if(!rotFound && this == GameData.Instance.PlayerCharacter) {
								SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.ITEM_ROT);
								rotFound = true;
							}
						}
						else {
							Dictionary<string, long> replacementStats = new Dictionary<string, long>(entry.Key.BaseItem.BaseStats);
							replacementStats["Quality"] = entry.Key.Status["Quality"] - 1;
							StaticItem itemToReplace = new StaticItem(entry.Key.BaseItem, replacementStats);
							if (!newInventory.ContainsKey(itemToReplace)) {
								newInventory[itemToReplace] = 0;
							}
							newInventory[itemToReplace] += entry.Value;
						}
					}
					else {
						Dictionary<string, long> replacementStatus = new Dictionary<string, long>();
						foreach (KeyValuePair<string, long> stat in entry.Key.Status) {
							if (stat.Key == "Freshness") {
								replacementStatus[stat.Key] = stat.Value - 1;
							}
							else {
								replacementStatus[stat.Key] = stat.Value;
							}
						}
						StaticItem itemToReplace = new StaticItem(entry.Key.BaseItem, replacementStatus);
						if (!newInventory.ContainsKey(itemToReplace)) {
							newInventory[itemToReplace] = 0;
						}
						newInventory[itemToReplace] += entry.Value;
					}
				}
				else {
					if (!newInventory.ContainsKey(entry.Key)) {
						newInventory[entry.Key] = 0;
					}
					newInventory[entry.Key] += entry.Value;
				}
			}
			_inventory = newInventory;
		}

		#endregion
		#region Serialization
		/// <summary>
		/// Rebuilds a character from a save and needs GameData.Instance.CurrentSimulation.Atlas to
		/// resolve destinations. Stats and Skills reuse the save's own lists. Inventory entries
		/// with unknown item ids are dropped, and unknown cosmetic ids become null slots.
		/// </summary>
		public Character(CharacterSave savedCharacter) {
			UnityAtlas atlas = GameData.Instance.CurrentSimulation.Atlas;
			_gender = savedCharacter.Gender;
			_givenName = savedCharacter.GivenName;
			_surname = savedCharacter.Surname;
			FirstNameToken = savedCharacter.FirstNameToken;
			LastNameToken = savedCharacter.LastNameToken;
			FirstNameTable = savedCharacter.FirstNameTable;
			LastNameTable = savedCharacter.LastNameTable;
			UpdateFullName();
			Stats = savedCharacter.Stats;
			Skills = savedCharacter.Skills;
			_taskTime = savedCharacter.TaskTime;
			_inventory = savedCharacter.Inventory.Where(kvp => BaseItem.AllItemsById.ContainsKey(kvp.Key.BaseItemId)).ToDictionary(kvp => new StaticItem(BaseItem.AllItemsById[kvp.Key.BaseItemId], kvp.Key.Status.ToDictionary(kvp2 => kvp2.Key, kvp2 => kvp2.Value)), kvp => kvp.Value, ItemComparer.Singleton);
			// The discard expression exists only to run one of its two assignments: an empty
			// reseller inventory when none was saved, otherwise the saved one converted.
			_=(savedCharacter.ResellerInventory == null ? ResellerInventory = new Dictionary<StaticItem, int>(ItemComparer.Singleton) : ResellerInventory = savedCharacter.ResellerInventory.ToDictionary(kvp => new StaticItem(BaseItem.AllItemsById[kvp.Key.BaseItemId], kvp.Key.Status.ToDictionary(kvp2 => kvp2.Key, kvp2 => kvp2.Value)), kvp => kvp.Value, ItemComparer.Singleton));
			_cosmetics = savedCharacter.Cosmetics.ToDictionary(kvp => kvp.Key, kvp => (!BaseItem.AllItemsById.ContainsKey(kvp.Value) ? null : BaseItem.AllItemsById[kvp.Value]));
			_cosmeticInks = savedCharacter.CosmeticInks.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
			// Built before CurrentTask, because saved targets are indices into this list.
			_workedInventory = savedCharacter.WorkedInventory.Select(item => new Item { BaseItem = BaseItem.AllItemsById[item.BaseItemId], Status = item.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value) }).ToList();
			// _currentTask is still null, so the setter has nothing to cancel.
			CurrentTask = (savedCharacter.CurrentTask == null ? null : new CurrentTask {
				BaseTask = BaseTask.AllTasksById[savedCharacter.CurrentTask.BaseTaskId],
				Status = (savedCharacter.CurrentTask.Status == null ? null : savedCharacter.CurrentTask.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value)),
				Targets = (savedCharacter.CurrentTask.Targets == null ? null : savedCharacter.CurrentTask.Targets.ToDictionary(kvp => kvp.Key, kvp => _workedInventory[kvp.Value])),
				Destination = FindDestination(atlas, savedCharacter.CurrentTask.Destination),
			});
			// Saved programmed actions restore a ProgrammableArtificialIntelligence with their
			// tasks and items and no entity or destination; otherwise the mind is a
			// BlankArtificialIntellegence.
			if (savedCharacter.ProgrammedActions != null) {
				ProgrammableArtificialIntelligence ai = new ProgrammableArtificialIntelligence();
				ai.ProgramNextTasks(savedCharacter.ProgrammedActions.Select(
					programmedTask => new Tuple<BaseTask, Dictionary<int, StaticItem>, Entity, UnityDestination>(
						BaseTask.AllTasksById[programmedTask.Item1],
						programmedTask.Item2.ToDictionary(
							kvp => kvp.Key,
							kvp => new StaticItem(
								BaseItem.AllItemsById[kvp.Value.BaseItemId],
								kvp.Value.Status.ToDictionary(
									kvp2 => kvp2.Key,
									kvp2 => kvp2.Value
								)
							)
						),
						null,
						(UnityDestination) null
					)
				).ToList());
				_mind = ai;
			} else {
				_mind = new BlankArtificialIntellegence();
			}
			// Conditions keep their remaining Duration; the delta cache starts stale, so it is
			// built on first use.
			Conditions = savedCharacter.Conditions.Select(kvp => new CurrentCondition { BaseCondition = Condition.ConditionsById[kvp.ConditionId], Duration = kvp.Duration }).ToList();
			_ownedEntities = new List<Entity>();
			Type = savedCharacter.Type;
			LivesOff = savedCharacter.LivesOff;
			BackerCharacter = savedCharacter.BackerCharacter;
			// The inverse of the location written by ConvertToCharacterSave: destinations are
			// found in the atlas by scene and name.
			UnityLocationSave location = savedCharacter.Location;
			_location = (location == null ? null : new UnityLocation {
				Scene = location.Scene,
				LastKnownLocation = location.LastKnownLocation,
				First = FindDestination(atlas, location.First),
				Second = FindDestination(atlas, location.Second),
				DistanceFromFirst = location.DistanceFromFirst,
				Traveling = location.Traveling,
				PathIndex = location.PathIndex,
				TravelingTo = (location.TravelingTo == null ? null : location.TravelingTo.Select(destination => FindDestination(atlas, destination)).ToList()),
				Distances = location.Distances,
				DistanceToNextPoint = location.DistanceToNextPoint,
			});
		}

		/// <summary>
		/// A saved (scene, name) destination, or null when it is not saved or not in the atlas.
		/// </summary>
		static UnityDestination FindDestination(UnityAtlas atlas, Tuple<string, string> saved) {
			// Both the scene and the name must be present in the atlas for a destination to be
			// found.
			if (saved == null || !atlas.DestinationsBySceneAndName.ContainsKey(saved.Item1) || !atlas.DestinationsBySceneAndName[saved.Item1].ContainsKey(saved.Item2)) {
				return null;
			}
			return atlas.DestinationsBySceneAndName[saved.Item1][saved.Item2];
		}

		/// <summary>
		/// Writes this character to a CharacterSave that the save constructor reverses: items as
		/// ItemSave, task targets as indices into WorkedInventory, destinations as (scene, name)
		/// pairs, conditions by id, and Owner as its index in allCharacters, which is -1 when
		/// absent.
		/// </summary>
		public CharacterSave ConvertToCharacterSave(List<Character> allCharacters) {
			UnityLocation location = Location;
			// Stats and Skills are handed over as the live lists, not copies.
			CharacterSave retVal = new CharacterSave() {
				Gender = Gender,
				GivenName = GivenName,
				Surname = Surname,
				FirstNameToken = FirstNameToken,
				LastNameToken = LastNameToken,
				FirstNameTable = FirstNameTable,
				LastNameTable = LastNameTable,
				Stats = Stats,
				Skills = Skills,
				Inventory = Inventory.Select(kvp => new KeyValuePair<ItemSave, int>(ItemSave.Create(kvp.Key), kvp.Value)).ToList(),
				ResellerInventory = ResellerInventory.Select(kvp => new KeyValuePair<ItemSave, int>(ItemSave.Create(kvp.Key), kvp.Value)).ToList(),
				WorkedInventory = WorkedInventory.Select(item => ItemSave.Create(item)).ToList(),
				TaskTime = TaskTime,
				CurrentTask = (CurrentTask == null ? null : new TaskSave {
					BaseTaskId = CurrentTask.BaseTask.Id,
					Status = (CurrentTask.Status == null ? null : CurrentTask.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value)),
					Targets = (CurrentTask.Targets == null ? null : CurrentTask.Targets.ToDictionary(kvp => kvp.Key, kvp => WorkedInventory.IndexOf(kvp.Value))),
					TargetEntity = (CurrentTask.TargetEntity == null ? -1 : CurrentTask.TargetEntity.UId),
					Destination = (CurrentTask.Destination == null ? null : new Tuple<string, string>(CurrentTask.Destination.Scene, CurrentTask.Destination.Name)),
				}),
				ProgrammedActions = (Mind != null && Mind is ProgrammableArtificialIntelligence ? (Mind as ProgrammableArtificialIntelligence).NextTasksAndItems.Select(nextTasks => new Tuple<long, Dictionary<int, ItemSave>>(
						nextTasks.Item1.Id,
						nextTasks.Item2.ToDictionary(kvp => kvp.Key, kvp => ItemSave.Create(kvp.Value))
					)).ToList() : null),
				Conditions = Conditions.Select(kvp => new CurrentConditionSave { ConditionId = kvp.BaseCondition.Id, Duration = kvp.Duration }).ToList(),
				Cosmetics = (_cosmetics == null ? null : _cosmetics.Select(kvp => new KeyValuePair<CosmeticSlots, long>(kvp.Key, (kvp.Value == null ? -1 : kvp.Value.Id))).ToList()),
				CosmeticInks = (_cosmeticInks == null ? null : _cosmeticInks.Select(kvp => new KeyValuePair<CosmeticSlots, InkType>(kvp.Key, kvp.Value)).ToList()),
				Type = Type,
				LivesOff = LivesOff,
				BackerCharacter = BackerCharacter,
				Owner = allCharacters.IndexOf(Owner),
			};
			// Null path destinations are written as null and come back as null through
			// FindDestination.
			retVal.Location = (location == null ? null : new UnityLocationSave {
				DistanceFromFirst = location.DistanceFromFirst,
				Distances = location.Distances,
				DistanceToNextPoint = location.DistanceToNextPoint,
				First = (location.First == null ? null : new Tuple<string, string>(location.First.Scene, location.First.Name)),
				LastKnownLocation = location.LastKnownLocation,
				PathIndex = location.PathIndex,
				Second = (location.Second == null ? null : new Tuple<string, string>(location.Second.Scene, location.Second.Name)),
				Scene = location.Scene,
				Traveling = location.Traveling,
				TravelingTo = (location.TravelingTo == null ? null : location.TravelingTo.Select(destination => (destination == null ? null : new Tuple<string, string>(destination.Scene, destination.Name))).ToArray()),
			});
			return retVal;
		}
		#endregion
		#endregion
	}
}
