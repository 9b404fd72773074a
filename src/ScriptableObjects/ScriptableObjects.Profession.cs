/*
 * Holds profession configuration and the runtime state that goes with it. The expedition,
 * store-visit, skill-gain, chore and slot classes are serializable parts of the Profession asset,
 * which also names the store, inventory, salary and house. ProfessionData is the live state: a
 * ranking per Character plus item counts for inventory and sold items, keyed by StaticItem.
 * ProfessionDataSave is its saved form, replacing each Character with its index in a character
 * list and each item with an ItemSave. The two constructors convert between the forms and need the
 * same list, in the same order, on both sides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ScriptableObjects
{
	[Serializable]
	public class Expedition
	{
		public string Scene;

		public string Location;

		public long StartTime;

		public long EndTime;

		public int MinLength;

		public int MaxLength;

		public int MinDaysBetween;

		public int MaxDaysBetween;

		public int Priority;
	}

	[Serializable]
	public class ProfessionStoreVisitInfo
	{
		public int Index;

		public string Name;

		public int Weight = 1;
	}

	[Serializable]
	public class ProfessionSkillGain
	{
		public string Skill;

		public int Exp;
	}

	[Serializable]
	public class ProfessionChoreInfo
	{
		public string Name;

		public int Weight;

		public int Limit;

		public long StartTime;

		public long EndTime;

		public string LocationGroup;

		public long MinStay;

		public long MaxStay;
	}

	[Serializable]
	public class ProfessionSlot
	{
		public SlotType LocationType;

		public string Scene;

		public string Location;

		public string LocationGroup;

		public long MinStay;

		public long MaxStay;

		public SocialSimulator.Data.FLAGGED_DAY_OF_WEEK DaysOfWeek;

		public long StartTimeEarly;

		public long StartTime;

		public long StartTimeLate;

		public long EndTimeEarly;

		public long EndTime;

		public long EndTimeLate;

		public int Priority;
	}

	[Serializable]
	public class ProfessionCharacterData
	{
		public ProfessionRanking Ranking;
	}

	[Serializable]
	public class ProfessionData
	{
		/// <summary>
		/// Leaves CharacterData, Inventory and SoldItems null; ProfessionDataSave's constructor
		/// reads all three, so they must be assigned first.
		/// </summary>
		public ProfessionData()
		{
		}

		/// <summary>
		/// Rebuilds live state from a save, using the same character list, in the same order, that
		/// produced it.
		/// </summary>
		public ProfessionData(ProfessionDataSave save, List<SocialSimulator.Data.Character> characters)
		{
			// Each saved index selects characters[index]: with characters [A, B, C], key 2 gives
			// C, and an index outside the list throws.
			this.CharacterData = save.CharacterData.ToDictionary((System.Collections.Generic.KeyValuePair<int, ProfessionCharacterData> kvp) => characters[kvp.Key], (System.Collections.Generic.KeyValuePair<int, ProfessionCharacterData> kvp) => kvp.Value);
			// Each ItemSave becomes a StaticItem built from BaseItem.AllItemsById[BaseItemId] and
			// a fresh copy of its Status entries. ItemComparer.Singleton decides key equality, and
			// two saved entries it treats as equal make ToDictionary throw.
			this.Inventory = save.Inventory.ToDictionary((Tuple<SocialSimulator.Data.ItemSave, int> kvp) => new SocialSimulator.Data.StaticItem(SocialSimulator.Data.BaseItem.AllItemsById[kvp.Item1.BaseItemId], kvp.Item1.Status.ToDictionary((System.Collections.Generic.KeyValuePair<string, long> kvp2) => kvp2.Key, (System.Collections.Generic.KeyValuePair<string, long> kvp2) => kvp2.Value)), (Tuple<SocialSimulator.Data.ItemSave, int> kvp) => kvp.Item2, SocialSimulator.Data.ItemComparer.Singleton);
			// A null SoldItems list yields an empty dictionary, whereas a null CharacterData or
			// Inventory throws.
			this.SoldItems = ((save.SoldItems != null) ? save.SoldItems.ToDictionary((Tuple<SocialSimulator.Data.ItemSave, int> kvp) => new SocialSimulator.Data.StaticItem(SocialSimulator.Data.BaseItem.AllItemsById[kvp.Item1.BaseItemId], kvp.Item1.Status.ToDictionary((System.Collections.Generic.KeyValuePair<string, long> kvp2) => kvp2.Key, (System.Collections.Generic.KeyValuePair<string, long> kvp2) => kvp2.Value)), (Tuple<SocialSimulator.Data.ItemSave, int> kvp) => kvp.Item2, SocialSimulator.Data.ItemComparer.Singleton) : new System.Collections.Generic.Dictionary<SocialSimulator.Data.StaticItem, int>());
		}

		public System.Collections.Generic.Dictionary<SocialSimulator.Data.Character, ProfessionCharacterData> CharacterData;

		public System.Collections.Generic.Dictionary<SocialSimulator.Data.StaticItem, int> Inventory;

		public System.Collections.Generic.Dictionary<SocialSimulator.Data.StaticItem, int> SoldItems;
	}

	[Serializable]
	public class ProfessionDataSave
	{
		public ProfessionDataSave()
		{
		}

		/// <summary>
		/// Converts live state to its saved form; characters must be the same list later passed to
		/// the loading constructor.
		/// </summary>
		public ProfessionDataSave(ProfessionData data, List<SocialSimulator.Data.Character> characters)
		{
			// Each Character key becomes characters.IndexOf(key), so with [A, B, C] a ranking for
			// C is saved under 2; a character absent from the list gives -1.
			this.CharacterData = data.CharacterData.ToDictionary((System.Collections.Generic.KeyValuePair<SocialSimulator.Data.Character, ProfessionCharacterData> kvp) => characters.IndexOf(kvp.Key), (System.Collections.Generic.KeyValuePair<SocialSimulator.Data.Character, ProfessionCharacterData> kvp) => kvp.Value);
			// Dictionary entries become (ItemSave.Create(item), count) tuples in enumeration
			// order; unlike loading, a null SoldItems here throws.
			this.Inventory = data.Inventory.Select((System.Collections.Generic.KeyValuePair<SocialSimulator.Data.StaticItem, int> kvp) => new Tuple<SocialSimulator.Data.ItemSave, int>(SocialSimulator.Data.ItemSave.Create(kvp.Key), kvp.Value)).ToList<Tuple<SocialSimulator.Data.ItemSave, int>>();
			this.SoldItems = data.SoldItems.Select((System.Collections.Generic.KeyValuePair<SocialSimulator.Data.StaticItem, int> kvp) => new Tuple<SocialSimulator.Data.ItemSave, int>(SocialSimulator.Data.ItemSave.Create(kvp.Key), kvp.Value)).ToList<Tuple<SocialSimulator.Data.ItemSave, int>>();
		}

		/// <summary>
		/// Keys are positions in the character list given to the constructors.
		/// </summary>
		public System.Collections.Generic.Dictionary<int, ProfessionCharacterData> CharacterData;

		public System.Collections.Generic.List<Tuple<SocialSimulator.Data.ItemSave, int>> Inventory;

		public System.Collections.Generic.List<Tuple<SocialSimulator.Data.ItemSave, int>> SoldItems;
	}

	[CreateAssetMenuAttribute(fileName = "Profession", menuName = "ScriptableObjects/Profession", order = 1)]
	public class Profession : ScriptableObject
	{
		public ProfessionSlot[] ProfessionSlots;

		public ProfessionSlot[] ApprenticeSlots;

		public ProfessionInventory Inventory;

		public string StoreName;

		public string ProfessionName;

		public string DisplayName;

		public bool HasExpedition;

		public Expedition Expedition;

		public int MaxPeople;

		public ProfessionStoreVisitInfo[] VisitInfos;

		public int NoVisitWeight = 1;

		public ProfessionChoreInfo[] ChoreInfos;

		public int NoChoreWeight = 1;

		public ProfessionSalary Salary;

		public HouseData House;

		public float HeadMultiplier;

		public bool SeparateInventory;

		public ProfessionSkillGain[] SkillGains;
	}
}
