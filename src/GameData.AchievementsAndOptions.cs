/*
 * Tracks achievement progress, applies game-option changes and provides lure, housing, dialog and
 * clothing-ink helpers on the GameData singleton. Each achievement method first records progress
 * in _achievementData and then calls ClaimAchievement, which sets the Steam achievement if the
 * stats API reports it as not yet stored. Each Update* option method applies its side effects
 * (player conditions, diseases, quests, names, rescaled ages) before storing the new flag.
 * UpdateAging rescales stored ages when the mode changes, and the ScaleAge helpers convert values
 * by the current mode's factor, so the two must use the same factors.
 */
using FMODUnity;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SocialSimulator;
using SocialSimulator.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ScriptableObjects;

public partial class GameData : MonoBehaviour
{
	/// <summary>
	/// Pads ShownDialogs with false entries so any non-negative index can be read; e.g. with Count
	/// 3 and index 5, three entries are added, Count becomes 6 and false is returned.
	/// </summary>
	private bool GetDialogShown(int index)
	{
		if (ShownDialogs.Count <= index)
			ShownDialogs.AddRange(new bool[index - ShownDialogs.Count + 1]);
		return ShownDialogs[index];
	}

	/// <summary>
	/// Clears the drag handler so no drag continues under the menu. The overlay is shown only
	/// outside cutscenes.
	/// </summary>
	public void OpenMainMenu()
	{
		SetDragHandler(null);
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
		MenuOpen = true;
		MainMenu.gameObject.SetActive(true);
		MainMenu.Reset();
		Overlay.SetActive(CutsceneMode == CutsceneMode.NONE);
		// The current time scale must be saved before it is set to zero, otherwise the saved value
		// would be 0.
		_cutsceneTimeScale = UnityEngine.Time.timeScale;
		UnityEngine.Time.timeScale = 0f;
		_pausedAudio.Clear();
		SoundEffectManager.Instance.PauseAll();
	}

	/// <summary>
	/// Returns the InkIdToIndex slot of the ink a clothing item uses by default, or -1 for
	/// non-clothes or when no single ink can be identified.
	/// </summary>
	public static int DefaultClothesInk(BaseItem item)
	{
		if (!item.Tags.Contains("Clothes"))
			return -1;

		if (item.Tags.Contains("Clothes"))
		{
			// An explicit DefaultInk value is compared with the InkType names in InkToItem; if
			// nothing matches, the result is -1.
			if (item.Values.ContainsKey("DefaultInk"))
			{
				foreach (KeyValuePair<InkType, BaseItem> kvp in InkToItem)
				{
					if (item.Values["DefaultInk"] == kvp.Key.ToString())
						return InkIdToIndex[kvp.Value.Id];
				}

				return -1;
			}
			else
			{
				// Without DefaultInk, the ink is inferred from which ink prefixes appear among the
				// item's value keys. The array has one extra slot, and the scan below reads from
				// index 1 up.
				bool[] matches = new bool[InkToItem.Count + 1];
				foreach (KeyValuePair<InkType, BaseItem> kvp in InkToItem)
				{
					// An ink counts as present if any value key starts with "Ink" followed by that
					// ink's own "Ink" value.
					string prefix = "Ink" + kvp.Value.Values["Ink"];
					foreach (KeyValuePair<string, string> kvp2 in item.Values)
					{
						if (kvp2.Key.StartsWith(prefix))
						{
							matches[InkIdToIndex[kvp.Value.Id]] = true;
							break;
						}
					}
				}

				int numMatch = matches.Where(kvp => kvp).Count();
				// When exactly one ink is absent, that ink is the default. E.g. with 4 inks and
				// keys for 3 of them, numMatch is 3 and the first unset slot from 1 is returned.
				if (numMatch == InkToItem.Count - 1)
				{
					for (int i = 1; i < matches.Length; ++i)
					{
						if (!matches[i])
							return i;
					}
				}
				else if (numMatch == InkToItem.Count)
				{
					// When every ink is present, the default is the one whose Texture0 and
					// Texture1 keys all point at the None palette asset. If zero or several inks
					// qualify, the method falls through to -1.
					bool[] noPattern = new bool[InkToItem.Count + 1];
					foreach (KeyValuePair<InkType, BaseItem> kvp in InkToItem)
					{
						bool added = true;
						string prefix = "Ink" + kvp.Value.Values["Ink"];
						foreach (KeyValuePair<string, string> kvp2 in item.Values)
						{
							if (kvp2.Key.StartsWith(prefix))
							{
								if (kvp2.Key.EndsWith("Texture0") || kvp2.Key.EndsWith("Texture1"))
								{
									if (kvp2.Value != "Character/Textures/Palettes/Linear/None.asset")
									{
										added = false;
										break;
									}
								}
							}
						}

						noPattern[InkIdToIndex[kvp.Value.Id]] = added;
					}

					if (noPattern.Where(kvp => kvp).Count() == 1)
					{
						// Exactly one slot is true here, so IndexOf gives that ink's slot.
						return noPattern.ToList().IndexOf(true);
					}
				}
			}
		}

		return -1;
	}

	/// <summary>
	/// Assigns adult a house in CharacterToHouses. If the profession names a house that no mapped
	/// character uses, that house is taken. Otherwise, or without a profession house, the first
	/// unoccupied house other than Boat and House of Spells is used. If none is left, a tavern room
	/// is used.
	/// </summary>
	public void FindHouse(Character adult, Profession profession = null)
	{
		bool canRaid = false;
		if (profession != null && profession.House != null)
		{
			foreach (var kvp in CharacterToHouses)
			{
				if (kvp.Value.name == profession.House.name)
				{
					canRaid = true;
					break;
				}
			}
		}
		else
		{
			canRaid = true;
		}

		if (!canRaid)
		{
			var newHouse = Houses.FirstOrDefault(house => profession.House != null && house.name == profession.House.name);
			if (newHouse != null)
			{
				CharacterToHouses[adult] = newHouse;
			}
			else
			{
				canRaid = true;
			}
		}

		if (canRaid)
		{
			House newHouse = null;
			for (int j = 0; j < Houses.Count; ++j)
			{
				if (Houses[j].HouseName == "Boat")
					continue;
				if (Houses[j].HouseName == "House of Spells")
					continue;

				var hasCharacter = false;
				foreach (var kvp in CharacterToHouses)
				{
					if (kvp.Value == Houses[j])
					{
						hasCharacter = true;
						break;
					}
				}

				if (!hasCharacter)
				{
					newHouse = Houses[j];
					break;
				}
			}

			if (newHouse != null)
			{
				CharacterToHouses[adult] = newHouse;
			}
			else
			{
				// The tavern room is turned into a House and appended to Houses, so later searches
				// treat it as occupied.
				var newHomeless = ConfigData.TavernRooms[r.Next(ConfigData.TavernRooms.Length)].ToHouse();
				CharacterToHouses[adult] = newHomeless;
				Houses.Add(newHomeless);
			}
		}
	}

	/// <summary>
	/// Swaps the equipped lure; a Lure stat of 0 means none. The old lure goes back to the
	/// inventory as a new item carrying its remaining LureDurability. A null item only unequips and
	/// leaves LureDurability as it was.
	/// </summary>
	internal void EquipLure(StaticItem item)
	{
		var currentLure = Instance.PlayerCharacter.GetStat("Lure");
		if (currentLure != 0)
		{
			var oldLure = new StaticItem(BaseItem.AllItemsById[currentLure],
				new Dictionary<string, long> { { "Durability", Instance.PlayerCharacter.GetStat("LureDurability") } });
			Instance.AddToPlayerInventory(new Tuple<StaticItem, int>(oldLure, 1));
		}

		if (item != null)
		{
			Instance.RemoveFromPlayerInventory(new Tuple<StaticItem, int>(item, 1));
			Instance.PlayerCharacter.SetStat("Lure", item.BaseItem.Id);
			Instance.PlayerCharacter.SetStat("LureDurability", item.Status["Durability"]);
		}
		else
		{
			Instance.PlayerCharacter.SetStat("Lure", 0);
		}
	}

	/// <summary>
	/// Soap is consumed only when the player is not already Soapy, so repeated use does not waste
	/// items.
	/// </summary>
	internal void UseSoap(StaticItem item)
	{
		if (item != null && !PlayerCharacter.HasCondition(Condition.Soapy))
		{
			PlayerCharacter.AddCondition(Condition.Soapy);
			Instance.RemoveFromPlayerInventory(new Tuple<StaticItem, int>(item, 1));
		}
	}

	/// <summary>
	/// Each call costs 10 durability and is skipped when tool durability is off. Below 10, the lure
	/// breaks: e.g. 25 becomes 15, then 5, and the next call clears Lure and plays the break sound.
	/// </summary>
	private void ReduceLure()
	{
		if (Instance.PlayerCharacter.GetStat("Lure") == 0)
			return;

		if (ToolDurabilityOff)
			return;

		long lureDurability = Instance.PlayerCharacter.GetStat("LureDurability");
		if (lureDurability < 10)
		{
			Instance.PlayerCharacter.SetStat("Lure", 0);
			SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.ITEM_BREAK);
		}
		else
		{
			Instance.PlayerCharacter.SetStat("LureDurability", lureDurability - 10);
		}
	}

	/// <summary>
	/// Returns the multiplier of the first tier of the equipped lure's LureInfos entry whose fish
	/// list contains fishId. Only the first entry with a matching ItemId is searched, and any miss
	/// returns 1.
	/// </summary>
	internal int GetFishWeight(long fishId)
	{
		var currentLure = Instance.PlayerCharacter.GetStat("Lure");

		if (currentLure == 0)
			return 1;

		for (int i = 0; i < ConfigData.LureInfos.All.Length; ++i)
		{
			if (ConfigData.LureInfos.All[i].ItemId == currentLure)
			{
				for (int j = 0; j < ConfigData.LureInfos.All[i].All.Length; ++j)
				{
					if (ConfigData.LureInfos.All[i].All[j].Fish)
					{
						foreach (var info in ConfigData.LureInfos.All[i].All[j].Fish.Items)
						{
							if (info.Item == fishId)
							{
								return ConfigData.LureInfos.All[i].All[j].Multiplier;
							}
						}
					}
				}
				return 1;
			}
		}
		return 1;
	}

	/// <summary>
	/// True when c is mapped to PlayerHouse and its profession is not Retired.
	/// </summary>
	internal bool PlayerHouseNotLookingForJob(Character c)
	{
		if (CharacterToHouses.ContainsKey(c) && CharacterToHouses[c] == PlayerHouse
			&& Professions[c] != Retired)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// False for characters without a profession, and for retired characters and students.
	/// Otherwise the method finds c in its profession's CharacterData and checks for the HEAD
	/// ranking.
	/// </summary>
	internal bool IsJobHead(Character c)
	{
		if (Professions.ContainsKey(c))
		{
			if (Professions[c] == Retired || Professions[c] == Student)
				return false;

			foreach (var kvp in ProfessionData[Professions[c]].CharacterData)
			{
				if (kvp.Key == c)
				{
					return kvp.Value.Ranking == ProfessionRanking.HEAD;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Caches the player's WalkingScript. On a cache miss it looks for the object named Player,
	/// keeps that object in _playerPrefab, and stores its component. If the object is not found, it
	/// returns null and tries again on the next call.
	/// </summary>
	public WalkingScript GetPlayerWalkingScript()
	{
		WalkingScript walkingScript = _walkingScripts.ContainsKey(PlayerCharacter) ? _walkingScripts[PlayerCharacter] : null;
		if (walkingScript == null)
		{
			if (_playerPrefab == null)
				_playerPrefab = GameObject.Find("Player");

			if (_playerPrefab != null)
				_walkingScripts[PlayerCharacter] = walkingScript = _playerPrefab.GetComponent<WalkingScript>();
		}

		return walkingScript;
	}

	/// <summary>
	/// The enum value's name is used as the achievement's API name.
	/// </summary>
	public void ClaimAchievement(Achievement achivement) => ClaimAchievement(achivement.ToString());

	/// <summary>
	/// Does nothing unless SteamManager is initialized, while local progress in _achievementData
	/// still grows. The stored flag is read first, so setting and StoreStats happen only for
	/// achievements not yet recorded.
	/// </summary>
	public void ClaimAchievement(string s)
	{
		if (SteamManager.Initialized)
		{
			bool stored;
			Steamworks.SteamUserStats.GetAchievement(s, out stored);
			if (!stored)
			{
				Steamworks.SteamUserStats.SetAchievement(s);
				Steamworks.SteamUserStats.StoreStats();
			}
		}
	}

	public void IncrementBarnAchievement(AnimalType type)
	{
		// The achievement is claimed once every animal prefab flagged BarnAchievement has its type
		// in FarmAnimals. Each call rechecks all prefabs.
		_achievementData.FarmAnimals.Add(type);

		bool res = true;
		for (int i = 0; i < ConfigData.AnimalPrefabs.Items.Length; ++i)
		{
			if (ConfigData.AnimalPrefabs.Items[i].BarnAchievement && !_achievementData.FarmAnimals.Contains(ConfigData.AnimalPrefabs.Items[i].Type))
			{
				res = false;
			}
		}

		if (res)
		{
			ClaimAchievement(Achievement.ACH_ALL_BARNANIMALS);
		}
	}

	public void IncrementPetAchievement(AnimalType type)
	{
		// Uses the same check as the barn achievement, with prefabs flagged PetAchievement and the
		// AnimalsPet collection.
		_achievementData.AnimalsPet.Add(type);

		bool res = true;
		for (int i = 0; i < ConfigData.AnimalPrefabs.Items.Length; ++i)
		{
			if (ConfigData.AnimalPrefabs.Items[i].PetAchievement && !_achievementData.AnimalsPet.Contains(ConfigData.AnimalPrefabs.Items[i].Type))
			{
				res = false;
			}
		}

		if (res)
		{
			ClaimAchievement(Achievement.ACH_PET_ANIMALS);
		}
	}

	public void IncrementDyeAchievement()
	{
		// Counts calls, not distinct items. From the fifth call on, each call reclaims, which
		// ClaimAchievement turns into a no-op.
		_achievementData.Dye++;
		if (_achievementData.Dye >= 5)
		{
			ClaimAchievement(Achievement.ACH_DYE_5_CLOTHES);
		}
	}

	public void CheckBlueprintsAchievement()
	{
		if (CurrentSimulation.KnownBlueprints.Count >= 30)
		{
			ClaimAchievement(Achievement.ACH_GET_30_BLUEPRINTS);
		}
	}

	public void IncrementFishAchievement(long item)
	{
		// Unknown item ids are ignored. Only items matching the tags of collection category 2 are
		// counted.
		if (!BaseItem.AllItemsById.ContainsKey(item))
			return;

		var baseItem = BaseItem.AllItemsById[item];

		var fishInfo = CollectionOverlay.CategoryInfo[2];
		if (global::CollectionOverlay.MatchesTags(baseItem, fishInfo.Tags))
		{
			_achievementData.FishCaught.Add(item);
			if (_achievementData.FishCaught.Count >= 10)
			{
				ClaimAchievement(Achievement.ACH_FISH_10);
			}

			// The total is recounted over all items on every call, so fish added to the item data
			// raise the target.
			var total = 0;
			foreach (var kvp in BaseItem.AllItemsById)
			{
				if (global::CollectionOverlay.MatchesTags(kvp.Value, fishInfo.Tags))
				{
					total++;
				}
			}

			if (_achievementData.FishCaught.Count >= total)
				ClaimAchievement(Achievement.ACH_GET_ALLFISH);
		}
	}

	public void IncrementCookingAchievement(BaseItem item)
	{
		_achievementData.Cooked.Add(item.Id);
		// The threshold of 111 is fixed here and is not derived from the item data.
		if (_achievementData.Cooked.Count >= 111)
		{
			ClaimAchievement(Achievement.ACH_COOK_ALL);
		}
	}

	public void IncrementEvent(HolidayEvent holidayEvent)
	{
		// A bake-off win also claims its own achievement at once, before being added to EventsWon.
		if (holidayEvent == HolidayEvent.BAKE_OFF)
		{
			ClaimAchievement(Achievement.ACH_WIN_BAKEOFF);
		}

		_achievementData.EventsWon.Add(holidayEvent);
		if (_achievementData.EventsWon.Count >= 7)
		{
			ClaimAchievement(Achievement.ACH_WIN_ALL_EVENTS);
		}
	}

	public void IncrementEarnAchievement(int amount)
	{
		// Amounts accumulate across calls; e.g. 60000 and then 40000 reach 100000 and claim the
		// achievement.
		_achievementData.CoinsSold += amount;
		if (_achievementData.CoinsSold >= 100000)
		{
			ClaimAchievement(Achievement.ACH_EARN_100K);
		}
	}

	public void IncrementDye(BaseItem item)
	{
		_achievementData.DyesProduced.Add(item.Id);
		if (_achievementData.DyesProduced.Count >= 10)
		{
			ClaimAchievement(Achievement.ACH_LEARN_ALL_DYES);
		}
	}

	public void IncrementDairy(BaseItem item)
	{
		_achievementData.DairyProduced.Add(item.Id);
		if (_achievementData.DairyProduced.Count >= 3)
		{
			ClaimAchievement(Achievement.ACH_ALL_DAIRY);
		}
	}

	public void IncrementHarvest(BaseItem item)
	{
		// The crop list is built lazily from every item tagged Crop on the first call and then
		// kept. Items outside it are ignored, and the achievement is claimed when the Harvested
		// count reaches the list's size.
		if (_harvestable == null)
		{
			_harvestable = new List<BaseItem>();
			foreach (var kvp in BaseItem.AllItemsById)
			{
				if (kvp.Value.Tags.Contains("Crop"))
					_harvestable.Add(kvp.Value);
			}
		}

		if (_harvestable.Contains(item))
		{
			_achievementData.Harvested.Add(item.Id);
			if (_achievementData.Harvested.Count >= _harvestable.Count)
			{
				ClaimAchievement(Achievement.ACH_GROW_ALL);
			}
		}
	}

	internal void OpenBoulderPopup()
	{
		// The answer is ignored. Closing the dialog unblocks the menu and restores the time scale
		// to SpeedMultiplier.
		OpenAlertDialog(GetLocalizedUIString("Boulder Popup"), (yes, cancel) =>
		{
			MenuOpen = false;
			UnityEngine.Time.timeScale = SpeedMultiplier;
		}, false);
	}

	internal void OpenAlertDialogNormal(string dialog)
	{
		// Time is paused before the dialog opens. On close it resumes at SpeedMultiplier, not at
		// any earlier scale.
		UnityEngine.Time.timeScale = 0;
		OpenAlertDialog(dialog, (yes, cancel) =>
		{
			MenuOpen = false;
			UnityEngine.Time.timeScale = SpeedMultiplier;
		}, true);
	}

	internal void UpdateTaxes(bool taxesOff)
	{
		// Turning taxes off cancels active quests with base id 8 and expires the active starting
		// quest at once. Turning taxes on only stores the flag and does not restore those quests.
		if (taxesOff)
		{
			foreach (var quest in Quests)
			{
				if (quest.Status == QuestStatus.ACTIVE)
				{
					if (quest.BaseId == 8)
					{
						quest.Status = QuestStatus.CANCELLED;
					}
					else if (quest.Title == "STARTING_QUEST_0_TITLE")
					{
						quest.TimeUntilExpires = 0;
					}
				}
			}
		}
		TaxesOff = taxesOff;
	}

	internal void UpdatePlayerAging(bool playingAgingOff)
	{
		// The player is immortal while player aging is off or the aging mode is OFF. HasCondition
		// checks keep the condition from being added twice.
		if (playingAgingOff || AgingMode == AgingMode.OFF)
		{
			if (!PlayerCharacter.HasCondition(Condition.Immortal))
				PlayerCharacter.AddCondition(new CurrentCondition() { BaseCondition = Condition.Immortal });
		}
		else
		{
			if (PlayerCharacter.HasCondition(Condition.Immortal))
				PlayerCharacter.RemoveCondition(Condition.Immortal);
		}

		PlayerAgingOff = playingAgingOff;
	}

	internal void UpdateHunger(bool hungerOff)
	{
		// The NoHunger condition follows the flag, added or removed only when its presence
		// differs.
		if (hungerOff)
		{
			if (!PlayerCharacter.HasCondition(Condition.NoHunger))
				PlayerCharacter.AddCondition(new CurrentCondition() { BaseCondition = Condition.NoHunger });
		}
		else
		{
			if (PlayerCharacter.HasCondition(Condition.NoHunger))
				PlayerCharacter.RemoveCondition(Condition.NoHunger);
		}

		HungerOff = hungerOff;
	}

	internal void UpdateEnergy(bool energyOff)
	{
		// The NoEnergy condition follows the flag in the same way as NoHunger.
		if (energyOff)
		{
			if (!PlayerCharacter.HasCondition(Condition.NoEnergy))
				PlayerCharacter.AddCondition(new CurrentCondition() { BaseCondition = Condition.NoEnergy });
		}
		else
		{
			if (PlayerCharacter.HasCondition(Condition.NoEnergy))
				PlayerCharacter.RemoveCondition(Condition.NoEnergy);
		}

		EnergyOff = energyOff;
	}

	internal void UpdateDiseaseMode(DiseasesMode diseasesMode)
	{
		// Diseases to remove are collected first, so Diseases is not changed while it is being
		// enumerated. OFF removes all of them, NPC_ONLY removes only the player's, and ON removes
		// none.
		var removeLst = new List<DiseaseState>();
		if (diseasesMode == DiseasesMode.OFF)
		{
			removeLst.AddRange(Diseases);
		}
		else if (diseasesMode == DiseasesMode.NPC_ONLY)
		{
			foreach (var disease in Diseases)
			{
				if (disease.Character == PlayerCharacter)
				{
					removeLst.Add(disease);
				}
			}
		}

		foreach (var disease in removeLst)
		{
			Diseases.Remove(disease);
			RemoveDiseaseConditions(disease);
		}

		// In any mode except ON, the player's DeathImminent condition is also cleared.
		if (diseasesMode != DiseasesMode.ON)
		{
			if (PlayerCharacter.HasCondition(Condition.DeathImminent))
				PlayerCharacter.RemoveCondition(Condition.DeathImminent);
		}

		DiseasesMode = diseasesMode;
	}

	/// <summary>
	/// These setters only store flags; e.g. ReduceLure reads ToolDurabilityOff.
	/// </summary>
	internal void UpdateToolDurability(bool toolDurabilityOff)
	{
		ToolDurabilityOff = toolDurabilityOff;
	}

	internal void UpdateItemDecay(bool itemDecayOff)
	{
		ItemDecayOff = itemDecayOff;
	}

	internal void UpdateVisiblePregnancy(VisiblePregnancy visiblePregnancy)
	{
		VisiblePregnancy = visiblePregnancy;
	}

	internal void UpdatePetMenu(bool petMenu)
	{
		PetMenu = petMenu;
	}

	internal void UpdateBackerContent(bool backerContent)
	{
		// Turning backer content off gives every character with a nonzero BackerCharacter a
		// freshly generated first and last name. Turning it back on does not restore the old
		// names.
		if (!backerContent)
		{
			foreach (var c in CurrentSimulation.AllCharacters)
			{
				if (c.BackerCharacter != 0)
				{
					c.BackerCharacter = 0;
					c.SetFirstName(string.Empty);
					c.SetSurname(string.Empty);

					// NB characters get 0 or 1 from r.Next(0, 2). The value 0 selects the female
					// name list and table 18, and any other value selects the male list and table
					// 19.
					int g = c.Gender == Gender.NB
						? (r.Next(0, 2) == 0 ? 0 : 1) : (int)c.Gender;

					var name = g == 0
						? Names.GetFemaleName(Instance.r)
						: Names.GetMaleName(Instance.r);

					var sTable = (StringTableId)(g == 0 ? 18 : 19);
					c.FirstNameTable = sTable;
					c.FirstNameToken = name;

					var lName = Names.GetLastName(r);
					c.LastNameTable = StringTableId.LAST_NAMES;
					c.LastNameToken = lName;

					c.UpdateFullName();
				}
			}
		}

		BackerContent = backerContent;
	}

	internal void UpdateSmallpoxVisible(bool smallpoxVisible)
	{
		SmallpoxVisible = smallpoxVisible;
	}

	/// <summary>
	/// Stored Age, DeathAge and _lastBaby are kept in the current mode's units (FAST halves, SLOW
	/// doubles), so a mode change rescales them by the ratio. Only humans without the Witch, Ghost
	/// or Rickett tag are rescaled. Switching between NORMAL and OFF changes nothing. Integer
	/// division truncates: Age 41 going from SLOW to FAST becomes 41/4 = 10.
	/// </summary>
	internal void UpdateAging(AgingMode newAgingMode)
	{
		if (newAgingMode != AgingMode)
		{
			//Going to standard or off
			if (newAgingMode == AgingMode.NORMAL || newAgingMode == AgingMode.OFF)
			{
				if (AgingMode == AgingMode.SLOW)
				{
					foreach (var c in CurrentSimulation.Characters)
					{
						if (c.Type == AnimalType.HUMAN && !Tags[c].Contains("Witch") && !Tags[c].Contains("Ghost") && !Tags[c].Contains("Rickett"))
						{
							c.SetStat("Age", c.GetStat("Age") / 2);
							if (c.HasStat("DeathAge"))
								c.SetStat("DeathAge", c.GetStat("DeathAge") / 2);
						}
					}
					_lastBaby /= 2;
				}
				else if (AgingMode == AgingMode.FAST)
				{
					foreach (var c in CurrentSimulation.Characters)
					{
						if (c.Type == AnimalType.HUMAN && !Tags[c].Contains("Witch") && !Tags[c].Contains("Ghost") && !Tags[c].Contains("Rickett"))
						{
							c.SetStat("Age", c.GetStat("Age") * 2);
							if (c.HasStat("DeathAge"))
								c.SetStat("DeathAge", c.GetStat("DeathAge") * 2);
						}
					}
					_lastBaby *= 2;
				}
			}
			else if (newAgingMode == AgingMode.FAST)
			{
				if (AgingMode == AgingMode.SLOW)
				{
					foreach (var c in CurrentSimulation.Characters)
					{
						if (c.Type == AnimalType.HUMAN && !Tags[c].Contains("Witch") && !Tags[c].Contains("Ghost") && !Tags[c].Contains("Rickett"))
						{
							c.SetStat("Age", c.GetStat("Age") / 4);
							if (c.HasStat("DeathAge"))
								c.SetStat("DeathAge", c.GetStat("DeathAge") / 4);
						}
					}
					_lastBaby /= 4;
				}
				else
				{
					foreach (var c in CurrentSimulation.Characters)
					{
						if (c.Type == AnimalType.HUMAN && !Tags[c].Contains("Witch") && !Tags[c].Contains("Ghost") && !Tags[c].Contains("Rickett"))
						{
							c.SetStat("Age", c.GetStat("Age") / 2);
							if (c.HasStat("DeathAge"))
								c.SetStat("DeathAge", c.GetStat("DeathAge") / 2);
						}
					}
					_lastBaby /= 2;
				}
			}
			else if (newAgingMode == AgingMode.SLOW)
			{
				if (AgingMode == AgingMode.FAST)
				{
					foreach (var c in CurrentSimulation.Characters)
					{
						if (c.Type == AnimalType.HUMAN && !Tags[c].Contains("Witch") && !Tags[c].Contains("Ghost") && !Tags[c].Contains("Rickett"))
						{
							c.SetStat("Age", c.GetStat("Age") * 4);
							if (c.HasStat("DeathAge"))
								c.SetStat("DeathAge", c.GetStat("DeathAge") * 4);
						}
					}
					_lastBaby *= 4;
				}
				else
				{
					foreach (var c in CurrentSimulation.Characters)
					{
						if (c.Type == AnimalType.HUMAN && !Tags[c].Contains("Witch") && !Tags[c].Contains("Ghost") && !Tags[c].Contains("Rickett"))
						{
							c.SetStat("Age", c.GetStat("Age") * 2);
							if (c.HasStat("DeathAge"))
								c.SetStat("DeathAge", c.GetStat("DeathAge") * 2);
						}
					}
					_lastBaby *= 2;
				}
			}

			AgingMode = newAgingMode;
		}

		// Runs even when the mode is unchanged, so the Immortal condition always reflects the
		// current AgingMode.
		UpdatePlayerAging(PlayerAgingOff);
	}

	/// <summary>
	/// Converts a normal-mode age into the current mode's units: FAST halves it (60 becomes 30) and
	/// SLOW doubles it. Without an Instance the age is returned unchanged.
	/// </summary>
	internal static long ScaleAge(long age)
	{
		if (Instance != null)
		{
			if (Instance.AgingMode == AgingMode.FAST)
				return age / 2;
			if (Instance.AgingMode == AgingMode.SLOW)
				return age * 2;
		}

		return age;
	}

	/// <summary>
	/// Same as the long overload, and integer division truncates odd ages under FAST.
	/// </summary>
	internal static int ScaleAge(int age)
	{
		if (Instance != null)
		{
			if (Instance.AgingMode == AgingMode.FAST)
				return age / 2;
			if (Instance.AgingMode == AgingMode.SLOW)
				return age * 2;
		}

		return age;
	}

	/// <summary>
	/// Returns the factor itself, matching the two overloads above.
	/// </summary>
	internal static float ScaleAge()
	{
		if (Instance != null)
		{
			if (Instance.AgingMode == AgingMode.FAST)
				return 0.5f;
			if (Instance.AgingMode == AgingMode.SLOW)
				return 2f;
		}

		return 1f;
	}

	/// <summary>
	/// Returns false when there are no modded items. Hair and beard items are only marked as
	/// collected, and every other item is added to the inventory once with a null status.
	/// </summary>
	internal bool GiveModdedItems()
	{
		if (_moddedItems == null || _moddedItems.Count == 0)
			return false;

		foreach (var m in _moddedItems)
		{
			if (m.Tags.Contains("Beard") || m.Tags.Contains("Hair"))
			{
				Collected.Add(m.Id);
			}
			else
			{
				AddToPlayerInventory(new Tuple<StaticItem, int>(new StaticItem(m, null), 1));
			}
		}

		return true;
	}
}
