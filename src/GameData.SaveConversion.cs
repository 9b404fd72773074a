/*
 * Turns saved integer indexes and long ids back into live game objects, and handles popup,
 * debug-input and timer callbacks for the game state. Every int character index is resolved
 * through CurrentSimulation.AllCharacters and every long entity id through
 * CurrentSimulation.EntitiesById, so those collections must already be loaded before any converter
 * runs. In several converters -1 means "no character" and becomes null. Some converters pair a
 * range check with a lookup so that out-of-range indexes can be filtered first; the plain lookups
 * do no checking of their own. Two nested JSON helpers handle HashSet round-tripping and trace
 * logging for Newtonsoft.Json.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using FMODUnity;
using Humanizer;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using SocialSimulator;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using ScriptableObjects;
using static SimpleSchedule;
using static SkillLevels;

public partial class GameData : MonoBehaviour
{
	/// <summary>
	/// The dictionary key is the character index. There is no range check here, so a key outside
	/// AllCharacters is not skipped.
	/// </summary>
	private Character CharacterFromIntPairKey1(KeyValuePair<int, int> kvp)
	{
		return this.CurrentSimulation.AllCharacters[kvp.Key];
	}

	private Character CharacterFromHistoryKey(KeyValuePair<int, List<Tuple<int, long>>> kvp)
	{
		return this.CurrentSimulation.AllCharacters[kvp.Key];
	}

	private Character CharacterFromIntPairKey2(KeyValuePair<int, int> kvp)
	{
		return this.CurrentSimulation.AllCharacters[kvp.Key];
	}

	private Character CharacterFromMapKey1(KeyValuePair<int, Dictionary<int, int>> kvp)
	{
		return this.CurrentSimulation.AllCharacters[kvp.Key];
	}

	/// <summary>
	/// Rebuilds a per-character count map by swapping each inner index key for its Character and
	/// keeping the value, e.g. {2: 5, 4: 1} becomes {AllCharacters[2]: 5, AllCharacters[4]: 1}.
	/// Unlike CharacterMapFromSave2, inner keys are not range-checked.
	/// </summary>
	private Dictionary<Character, int> CharacterMapFromSave1(KeyValuePair<int, Dictionary<int, int>> kvp)
	{
		return kvp.Value.ToDictionary((KeyValuePair<int, int> kvp2) => this.CurrentSimulation.AllCharacters[kvp2.Key], (KeyValuePair<int, int> kvp2) => kvp2.Value);
	}

	/// <summary>
	/// The whole character list is passed so the constructor can resolve the saved indexes itself.
	/// </summary>
	private Quest QuestFromSave(QuestSave quest)
	{
		return new Quest(quest, this.CurrentSimulation.AllCharacters);
	}

	private BoardQuest BoardQuestFromSave1(BoardQuestSave quest)
	{
		return new BoardQuest(quest, this.CurrentSimulation.AllCharacters);
	}

	private BoardQuest BoardQuestFromSave2(BoardQuestSave quest)
	{
		return new BoardQuest(quest, this.CurrentSimulation.AllCharacters);
	}

	private Character CharacterFromItemKey(KeyValuePair<int, Tuple<ItemSave, int>> kvp)
	{
		return this.CurrentSimulation.AllCharacters[kvp.Key];
	}

	private Mail MailFromSave(MailSave mail)
	{
		return new Mail(mail, this.CurrentSimulation.AllCharacters);
	}

	/// <summary>
	/// Accepts only indexes in [0, Count). With 10 characters, 0 to 9 pass and -1 or 10 fail, which
	/// keeps CharacterAt1 from indexing outside the list.
	/// </summary>
	private bool IsValidCharacterIndex1(int c)
	{
		return 0 <= c && c < this.CurrentSimulation.AllCharacters.Count;
	}

	private Character CharacterAt1(int c)
	{
		return this.CurrentSimulation.AllCharacters[c];
	}

	private Tuple<Character, Character> CharacterPairFromSave(Tuple<int, int> kvp)
	{
		return new Tuple<Character, Character>(this.CurrentSimulation.AllCharacters[kvp.Item1], this.CurrentSimulation.AllCharacters[kvp.Item2]);
	}

	private Character CharacterFromSlotKey1(KeyValuePair<int, Slot> kvp)
	{
		return this.CurrentSimulation.AllCharacters[kvp.Key];
	}

	private Character CharacterFromSlotKey2(KeyValuePair<int, Slot> kvp)
	{
		return this.CurrentSimulation.AllCharacters[kvp.Key];
	}

	private Character CharacterFromRecordKey(KeyValuePair<int, Tuple<long, string, string, int, float>> kvp)
	{
		return this.CurrentSimulation.AllCharacters[kvp.Key];
	}

	/// <summary>
	/// Here the key is a long id and the character index is the value, so the lookup uses
	/// kvp.Value.
	/// </summary>
	private Character CharacterFromLongKeyValue1(KeyValuePair<long, int> kvp)
	{
		return this.CurrentSimulation.AllCharacters[kvp.Value];
	}

	private Character CharacterFromFlagKey(KeyValuePair<int, bool> kvp)
	{
		return this.CurrentSimulation.AllCharacters[kvp.Key];
	}

	private Character CharacterFromIntPairKey3(KeyValuePair<int, int> kvp)
	{
		return this.CurrentSimulation.AllCharacters[kvp.Key];
	}

	private Character CharacterFromIntPairKey4(KeyValuePair<int, int> kvp)
	{
		return this.CurrentSimulation.AllCharacters[kvp.Key];
	}

	private Character CharacterFromLongValueKey1(KeyValuePair<int, long> kvp)
	{
		return this.CurrentSimulation.AllCharacters[kvp.Key];
	}

	private bool IsValidCharacterIndex2(int c)
	{
		return 0 <= c && c < this.CurrentSimulation.AllCharacters.Count;
	}

	private Character CharacterAt2(int c)
	{
		return this.CurrentSimulation.AllCharacters[c];
	}

	private bool IsValidCharacterIndex3(int c)
	{
		return 0 <= c && c < this.CurrentSimulation.AllCharacters.Count;
	}

	private Character CharacterAt3(int c)
	{
		return this.CurrentSimulation.AllCharacters[c];
	}

	private Character CharacterFromIntPairKey5(KeyValuePair<int, int> kvp)
	{
		return this.CurrentSimulation.AllCharacters[kvp.Key];
	}

	private Character CharacterFromIntPairKey6(KeyValuePair<int, int> kvp)
	{
		return this.CurrentSimulation.AllCharacters[kvp.Key];
	}

	private Character CharacterFromLongKeyValue2(KeyValuePair<long, int> kvp)
	{
		return this.CurrentSimulation.AllCharacters[kvp.Value];
	}

	/// <summary>
	/// Item1 of the value is the character index; Item2 is carried over unchanged.
	/// </summary>
	private Tuple<Character, int> CharacterAndCountFromSave(KeyValuePair<long, Tuple<int, int>> kvp)
	{
		return new Tuple<Character, int>(this.CurrentSimulation.AllCharacters[kvp.Value.Item1], kvp.Value.Item2);
	}

	private Tuple<Character, Character> CharacterPairFromIdSave(KeyValuePair<long, Tuple<int, int>> kvp)
	{
		return new Tuple<Character, Character>(this.CurrentSimulation.AllCharacters[kvp.Value.Item1], this.CurrentSimulation.AllCharacters[kvp.Value.Item2]);
	}

	private Character CharacterFromLongValueKey2(KeyValuePair<int, long> kvp)
	{
		return this.CurrentSimulation.AllCharacters[kvp.Key];
	}

	private DiseaseState DiseaseStateFromSave(DiseaseStateSave disease)
	{
		return new DiseaseState(disease, this.CurrentSimulation.AllCharacters);
	}

	/// <summary>
	/// Checks only the outer key. Inner entries are filtered separately in CharacterMapFromSave2.
	/// </summary>
	private bool HasValidCharacterKey(KeyValuePair<int, Dictionary<int, int>> kvp)
	{
		return 0 <= kvp.Key && kvp.Key < this.CurrentSimulation.AllCharacters.Count;
	}

	private Character CharacterFromMapKey2(KeyValuePair<int, Dictionary<int, int>> kvp)
	{
		return this.CurrentSimulation.AllCharacters[kvp.Key];
	}

	/// <summary>
	/// Drops inner entries whose index is out of range before converting. With 5 characters, {1: 3,
	/// 7: 2} becomes just {AllCharacters[1]: 3}.
	/// </summary>
	private Dictionary<Character, int> CharacterMapFromSave2(KeyValuePair<int, Dictionary<int, int>> kvp)
	{
		return (from a in kvp.Value
		where 0 <= a.Key && a.Key < this.CurrentSimulation.AllCharacters.Count
		select a).ToDictionary((KeyValuePair<int, int> kvp2) => this.CurrentSimulation.AllCharacters[kvp2.Key], (KeyValuePair<int, int> kvp2) => kvp2.Value);
	}

	private bool IsValidCharacterIndex4(int c)
	{
		return 0 <= c && c < this.CurrentSimulation.AllCharacters.Count;
	}

	private Character CharacterAt4(int c)
	{
		return this.CurrentSimulation.AllCharacters[c];
	}

	private bool IsValidCharacterIndex5(int c)
	{
		return 0 <= c && c < this.CurrentSimulation.AllCharacters.Count;
	}

	private Character CharacterAt5(int c)
	{
		return this.CurrentSimulation.AllCharacters[c];
	}

	private bool IsValidCharacterIndex6(int c)
	{
		return 0 <= c && c < this.CurrentSimulation.AllCharacters.Count;
	}

	private Character CharacterAt6(int c)
	{
		return this.CurrentSimulation.AllCharacters[c];
	}

	private bool IsValidCharacterIndex7(int c)
	{
		return 0 <= c && c < this.CurrentSimulation.AllCharacters.Count;
	}

	private Character CharacterAt7(int c)
	{
		return this.CurrentSimulation.AllCharacters[c];
	}

	private bool IsValidCharacterIndex8(int c)
	{
		return 0 <= c && c < this.CurrentSimulation.AllCharacters.Count;
	}

	private Character CharacterAt8(int c)
	{
		return this.CurrentSimulation.AllCharacters[c];
	}

	private bool IsValidCharacterIndex9(int c)
	{
		return 0 <= c && c < this.CurrentSimulation.AllCharacters.Count;
	}

	private Character CharacterAt9(int c)
	{
		return this.CurrentSimulation.AllCharacters[c];
	}

	private bool IsValidCharacterIndex10(int c)
	{
		return 0 <= c && c < this.CurrentSimulation.AllCharacters.Count;
	}

	private Character CharacterAt10(int c)
	{
		return this.CurrentSimulation.AllCharacters[c];
	}

	private bool IsValidCharacterIndex11(int c)
	{
		return 0 <= c && c < this.CurrentSimulation.AllCharacters.Count;
	}

	private Character CharacterAt11(int c)
	{
		return this.CurrentSimulation.AllCharacters[c];
	}

	private bool IsValidCharacterIndex12(int c)
	{
		return 0 <= c && c < this.CurrentSimulation.AllCharacters.Count;
	}

	private Character CharacterAt12(int c)
	{
		return this.CurrentSimulation.AllCharacters[c];
	}

	private bool IsValidCharacterIndex13(int c)
	{
		return 0 <= c && c < this.CurrentSimulation.AllCharacters.Count;
	}

	private Character CharacterAt13(int c)
	{
		return this.CurrentSimulation.AllCharacters[c];
	}

	/// <summary>
	/// Null Requirements stays null. A requirement with null Characters gets an empty list, and -1
	/// entries become null slots, so list order and length match the save.
	/// </summary>
	private PillarData PillarDataFromSave(PillarDataSave data)
	{
		return new PillarData
		{
			Finished = data.Finished,
			Requirements = ((data.Requirements == null) ? null : (from data2 in data.Requirements
			select new PillarRequirementData
			{
				Amount = data2.Amount,
				Characters = ((data2.Characters != null) ? (from c in data2.Characters
				select (c != -1) ? this.CurrentSimulation.AllCharacters[c] : null).ToList<Character>() : new List<Character>())
			}).ToArray<PillarRequirementData>()),
			CutscenePlayed = data.CutscenePlayed
		};
	}

	/// <summary>
	/// -1 marks a blessing with no character; any other value is used directly as an index.
	/// </summary>
	private BlessingData BlessingDataFromSave(BlessingDataSave blessing)
	{
		return new BlessingData
		{
			Character = ((blessing.Character == -1) ? null : this.CurrentSimulation.AllCharacters[blessing.Character]),
			Duration = blessing.Duration,
			Id = blessing.Id
		};
	}

	private Character CharacterAtIndex(int index)
	{
		return this.CurrentSimulation.AllCharacters[index];
	}

	/// <summary>
	/// Item1 is the entity id, looked up in EntitiesById.
	/// </summary>
	private Entity BuildingEntityFromSave(Tuple<long, BuildingInfoSave> kvp)
	{
		return this.CurrentSimulation.EntitiesById[kvp.Item1];
	}

	/// <summary>
	/// A null Animals list stays null, and -1 entries become null so their positions are kept.
	/// </summary>
	private BuildingInfo BuildingInfoFromSave(Tuple<long, BuildingInfoSave> kvp)
	{
		return new BuildingInfo
		{
			Name = kvp.Item2.Name,
			StringTable = kvp.Item2.StringTable,
			IsStringId = kvp.Item2.IsStringId,
			Animals = ((kvp.Item2.Animals == null) ? null : (from id in kvp.Item2.Animals
			select (id != -1) ? this.CurrentSimulation.AllCharacters[id] : null).ToList<Character>())
		};
	}

	private Entity SceneEntityFromSave(KeyValuePair<long, EntitySceneInfoSave> kvp)
	{
		return this.CurrentSimulation.EntitiesById[kvp.Key];
	}

	/// <summary>
	/// Each destination is looked up by scene and then by name in _atlas, with no fallback for
	/// missing entries. Entity entries whose target id is no longer in EntitiesById are dropped,
	/// while keys are kept as saved.
	/// </summary>
	private EntitySceneInfo EntitySceneInfoFromSave(KeyValuePair<long, EntitySceneInfoSave> kvp)
	{
		return new EntitySceneInfo
		{
			Destinations = (from dest in kvp.Value.Destinations
			select this._atlas.DestinationsBySceneAndName[dest.Scene][dest.Name]).ToList<UnityDestination>(),
			Entities = (from kvp2 in kvp.Value.Entities
			where this.CurrentSimulation.EntitiesById.ContainsKey(kvp2.Value)
			select kvp2).ToDictionary((KeyValuePair<long, long> kvp2) => kvp2.Key, (KeyValuePair<long, long> kvp2) => this.CurrentSimulation.EntitiesById[kvp2.Value])
		};
	}

	private Character CharacterFromCattleKey(KeyValuePair<int, CattleState> kvp)
	{
		return this.CurrentSimulation.AllCharacters[kvp.Key];
	}

	private Character CharacterAt14(int c)
	{
		return this.CurrentSimulation.AllCharacters[c];
	}

	/// <summary>
	/// An entry passes only if its key is a valid character index and its value is a known id in
	/// BaseItem.AllItemsById.
	/// </summary>
	private bool IsValidItemEntry(KeyValuePair<int, long> kvp)
	{
		return 0 <= kvp.Key && kvp.Key < this.CurrentSimulation.AllCharacters.Count && BaseItem.AllItemsById.ContainsKey(kvp.Value);
	}

	private Character CharacterFromItemEntry(KeyValuePair<int, long> kvp)
	{
		return this.CurrentSimulation.AllCharacters[kvp.Key];
	}

	/// <summary>
	/// Keeps, in order, only the entries whose house is still in this.Houses.
	/// </summary>
	private List<Tuple<House, long>> FilterExistingHouses(KeyValuePair<Character, List<Tuple<House, long>>> kvp)
	{
		return kvp.Value.Where((Tuple<House, long> kvp2) => this.Houses.Contains(kvp2.Item1)).ToList<Tuple<House, long>>();
	}

	private bool IsNotPlayerProfession(KeyValuePair<Character, ProfessionCharacterData> kvp)
	{
		return kvp.Key != this.PlayerCharacter;
	}

	/// <summary>
	/// A character qualifies only if it does not live off, is not the player, and is of type HUMAN.
	/// </summary>
	private bool IsResidentHuman(Character c)
	{
		return !c.LivesOff && c != this.PlayerCharacter && c.Type == AnimalType.HUMAN;
	}

	/// <summary>
	/// Unlike the other popup handlers, this one clears MenuOpen without restoring Time.timeScale.
	/// </summary>
	private void OnCraftingContestPopupClosed(bool yes, bool cancel)
	{
		this.MenuOpen = false;
	}

	/// <summary>
	/// Closing the popup releases the menu flag and resumes the game at SpeedMultiplier.
	/// </summary>
	private void OnPopupClosed1(bool yes, bool cancel)
	{
		this.MenuOpen = false;
		Time.timeScale = this.SpeedMultiplier;
	}

	private void OnPopupClosed2(bool yes, bool cancel)
	{
		this.MenuOpen = false;
		Time.timeScale = this.SpeedMultiplier;
	}

	private void OnPopupClosed3(bool yes, bool cancel)
	{
		this.MenuOpen = false;
		Time.timeScale = this.SpeedMultiplier;
	}

	/// <summary>
	/// Slot 3 of the contest holds the player's entry. Its categories are compared position by
	/// position with the contest categories. A score of 3 wins outright; otherwise the current
	/// winner is rescored and the player wins only with strictly more matches. For example, a
	/// player score of 2 against a winner score of 1 makes slot 3 the winner, while 2 against 2
	/// keeps the existing winner.
	/// </summary>
	private void OnCraftingContestItemChosen(StaticItem choice)
	{
		if (choice == null)
		{
			// -1 marks that no item was entered. The mayor's reaction placeholder gets the "none"
			// text, and Winner is left untouched.
			this.CraftingContestData.Items[3] = -1L;
			this.CurrentCutscene.ReplaceStrings["{MayorReaction}"] = GameData.GetLocalizedString("CRAFTING_CONTEST_REACTION_NONE", StringTableId.CUTSCENE_DIALOGS);
		}
		else
		{
			this.CraftingContestData.Items[3] = choice.BaseItem.Id;
			int[] craftingContestCategories = this.GetCraftingContestCategories(BaseItem.AllItemsById[this.CraftingContestData.Items[3]]);
			int num = 0;
			for (int i = 0; i < craftingContestCategories.Length; i++)
			{
				if (craftingContestCategories[i] == this.CraftingContestData.Categories[i])
				{
					num++;
				}
			}
			if (num == 3)
			{
				this.CraftingContestData.Winner = 3;
			}
			else
			{
				craftingContestCategories = this.GetCraftingContestCategories(BaseItem.AllItemsById[this.CraftingContestData.Items[this.CraftingContestData.Winner]]);
				int num2 = 0;
				for (int j = 0; j < craftingContestCategories.Length; j++)
				{
					if (craftingContestCategories[j] == this.CraftingContestData.Categories[j])
					{
						num2++;
					}
				}
				if (num > num2)
				{
					this.CraftingContestData.Winner = 3;
				}
			}
		}
		// Set on both paths, whether or not an item was chosen.
		this.CraftingContestData.Selected = true;
	}

	private void OnPopupClosed4(bool yes, bool cancel)
	{
		this.MenuOpen = false;
		Time.timeScale = this.SpeedMultiplier;
	}

	/// <summary>
	/// With empty input, all pillars are switched together. Otherwise each comma-separated index in
	/// range flips one pillar, and bad or out-of-range parts are ignored. "0,2" flips pillars 0 and
	/// 2, while "1,1" flips pillar 1 twice and leaves it unchanged.
	/// </summary>
	private void OnTogglePillarsInput(string input, bool success)
	{
		if (!success)
		{
			return;
		}
		string[] array = input.Split(',', StringSplitOptions.None);
		if (string.IsNullOrEmpty(input))
		{
			// flag is true only when every pillar is already finished. In that case all pillars
			// become unfinished; otherwise all become finished.
			bool flag = !this.PillarsData.All.Any((PillarData pillar) => !pillar.Finished);
			foreach (PillarData pillarData in this.PillarsData.All)
			{
				pillarData.Finished = !flag;
			}
			return;
		}
		if (array.Length == 0)
		{
			return;
		}
		foreach (string text in array)
		{
			int num;
			if (int.TryParse(text, out num) && num >= 0 && num < this.PillarsData.All.Length)
			{
				this.PillarsData.All[num].Finished = !this.PillarsData.All[num].Finished;
			}
		}
	}

	/// <summary>
	/// Adds the chosen item to the player's inventory in a quantity read from the chooser's text
	/// field. int.TryParse writes 0 on failure, so the check below turns unparsable, zero or
	/// negative input into 1. With an existing stack of 3 and input "5", the count becomes 8.
	/// </summary>
	private void OnDebugItemChosen(StaticItem chosenItem)
	{
		Time.timeScale = this.SpeedMultiplier;
		this.MenuOpen = false;
		int num = 1;
		int.TryParse(this.ScrollItemChooser.Field.text, out num);
		if (num <= 0)
		{
			num = 1;
		}
		if (chosenItem != null && this.PlayerCharacter != null)
		{
			StaticItem staticItem = chosenItem;
			if (this.PlayerCharacter.Inventory.ContainsKey(staticItem))
			{
				Character playerCharacter = this.PlayerCharacter;
				int num2 = playerCharacter.Inventory[staticItem];
				playerCharacter.Inventory[staticItem] = num2 + num;
				return;
			}
			this.PlayerCharacter.Inventory[staticItem] = num;
		}
	}

	/// <summary>
	/// The first field is either "KillAll" or an index into ConfigData.DiseaseInfo.Diseases. An
	/// optional second field is trimmed and stored as _infectName; without it the name is cleared.
	/// Input "1" selects disease 1 with an empty name.
	/// </summary>
	private void OnInfectInput(string input, bool success)
	{
		if (!success)
		{
			return;
		}
		string[] array = input.Split(',', StringSplitOptions.None);
		if (array.Length == 0)
		{
			return;
		}
		if (array[0] == "KillAll")
		{
			this._killAll = true;
		}
		int num;
		if (int.TryParse(array[0], out num) && num >= 0 && num < this.ConfigData.DiseaseInfo.Diseases.Length)
		{
			this._infectSomeoneWith = this.ConfigData.DiseaseInfo.Diseases[num];
			if (array.Length > 1)
			{
				this._infectName = array[1].Trim();
				return;
			}
			this._infectName = string.Empty;
		}
	}

	/// <summary>
	/// Input is a day count, optionally prefixed with "d", which sets the last Sleep argument. Days
	/// become seconds at 86400 per day, so "1.5" sleeps 129600 seconds. The NoNeeds and Immortal
	/// conditions are added before the sleep coroutine starts.
	/// </summary>
	private void OnSleepDaysInput(string input, bool success)
	{
		if (success)
		{
			bool flag = false;
			if (input.StartsWith("d"))
			{
				input = input.Substring(1);
				flag = true;
			}
			float num;
			if (!float.TryParse(input, out num))
			{
				return;
			}
			this.PlayerCharacter.AddCondition(new CurrentCondition
			{
				BaseCondition = Condition.NoNeeds
			});
			this.PlayerCharacter.AddCondition(new CurrentCondition
			{
				BaseCondition = Condition.Immortal
			});
			base.StartCoroutine(this.Sleep((long)(num * 86400f), 0f, null, null, false, flag));
		}
	}

	/// <summary>
	/// Keeps the current day and replaces only the time of day, given in hours. At time 200000, the
	/// day start is 200000 / 86400 * 86400 = 172800, and input "6.5" adds 23400 to give 196200.
	/// NPCs are then moved to the areas their schedules give for the new time.
	/// </summary>
	private void OnSetTimeInput(string input, bool success)
	{
		float num;
		if (success && float.TryParse(input, out num))
		{
			this.CurrentSimulation.CurrentTime.CurrentTime = this.CurrentSimulation.CurrentTime.CurrentTime / 86400L * 86400L + (long)(num * 3600f);
			GameData.Instance.SetNPCsToScheduledAreas();
		}
	}

	/// <summary>
	/// Input is "level" or "level,skillIndex". If the second field is missing, unparsable or out of
	/// range, num2 stays -1 and every skill is set to the minimum experience of that level. With a
	/// valid index, only that skill changes, and only when the level is within its
	/// ExperienceToLevel table. "3,0" sets skill 0 to GetMinExp(3).
	/// </summary>
	private void OnSetSkillLevelInput(string input, bool success)
	{
		if (!success)
		{
			return;
		}
		string[] array = input.Split(',', StringSplitOptions.None);
		int num;
		if (array.Length == 0 || !int.TryParse(array[0], out num))
		{
			return;
		}
		int num2 = -1;
		int num3;
		if (array.Length > 1 && int.TryParse(array[1], out num3) && num3 >= 0 && num3 < this.ConfigData.SkillLevels.All.Length)
		{
			num2 = num3;
		}
		for (int i = 0; i < this.ConfigData.SkillLevels.All.Length; i++)
		{
			SkillInfo skillInfo = this.ConfigData.SkillLevels.All[i];
			if (num2 == -1 || (num2 == i && num >= 0 && num < skillInfo.ExperienceToLevel.Length))
			{
				this.PlayerCharacter.SetSkill(skillInfo.Name, skillInfo.GetMinExp(num));
			}
		}
	}

	/// <summary>
	/// Any integer is stored as the override, and unparsable text resets it to -1. A cancelled
	/// dialog leaves the override as it was.
	/// </summary>
	private void OnFishingDifficultyInput(string input, bool success)
	{
		if (success)
		{
			int fishingDifficultyOverride;
			if (int.TryParse(input, out fishingDifficultyOverride))
			{
				this._fishingDifficultyOverride = fishingDifficultyOverride;
				return;
			}
			this._fishingDifficultyOverride = -1;
		}
	}

	/// <summary>
	/// WaitForSecondsRealtime ignores Time.timeScale, so the 7-second delay still runs out while
	/// the game is paused.
	/// </summary>
	private IEnumerator FadeOutAfterDelay()
	{
		yield return new WaitForSecondsRealtime(7f);
		base.StartCoroutine(this.FadeOut());
		yield break;
	}

	/// <summary>
	/// Uses the same unscaled 7-second delay, then sets the game-over text, plays the death sound
	/// and shows the overlay.
	/// </summary>
	private IEnumerator ShowDeathScreenAfterDelay()
	{
		yield return new WaitForSecondsRealtime(7f);
		this.GameOverText.text = GameData.GetLocalizedUIString("Game Over - Death");
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.DEATH);
		this.GameOverOverlay.SetActive(true);
		yield break;
	}

	/// <summary>
	/// Clears the player's Water and Fish stats, detaches the water spot and removes any Lantern
	/// condition. It then calls Run with 300 before clearing Sleeping.
	/// </summary>
	private void ResetAfterWaterSpot()
	{
		this.PlayerCharacter.SetStat("Water", 0L);
		this.PlayerCharacter.SetStat("Fish", 0L);
		this.PlayerWaterSpot = null;
		if (GameData.Instance.PlayerCharacter.HasCondition(Condition.Lantern))
		{
			GameData.Instance.PlayerCharacter.RemoveCondition(Condition.Lantern, false);
		}
		this.Run(300L, true, true, true);
		this.Sleeping = false;
	}

	/// <summary>
	/// Live form of a saved scene entry, produced by EntitySceneInfoFromSave.
	/// </summary>
	public class EntitySceneInfo
	{
		public List<UnityDestination> Destinations;

		public Dictionary<long, Entity> Entities;
	}

	public class FamilyInfo
	{
		public long NextMove;

		public bool Moving;
	}

	/// <summary>
	/// Stores a HashSet as a JSON array. A null array reads back as an empty set rather than null,
	/// and duplicates collapse, so [1,1,2] becomes {1, 2}.
	/// </summary>
	public class HashSetConverter<T> : JsonConverter<HashSet<T>>
	{
		public override HashSet<T> ReadJson(JsonReader reader, Type objectType, HashSet<T> existingValue, bool hasExistingValue, JsonSerializer serializer)
		{
			List<T> list = serializer.Deserialize<List<T>>(reader);
			if (list == null)
			{
				return new HashSet<T>();
			}
			return new HashSet<T>(list);
		}

		public override void WriteJson(JsonWriter writer, HashSet<T> value, JsonSerializer serializer)
		{
			// The array order follows the set's enumeration order.
			serializer.Serialize(writer, new List<T>(value));
		}
	}

	/// <summary>
	/// Sends Json.NET trace messages to the console as "level: message", adding only the
	/// exception's message when there is one. Trace does no level check itself; Json.NET uses
	/// LevelFilter to decide which messages to pass in.
	/// </summary>
	public class MyTraceWriter : ITraceWriter
	{
		public TraceLevel LevelFilter
		{
			get
			{
				return this._levelFilter;
			}
		}

		public MyTraceWriter(TraceLevel level)
		{
			this._levelFilter = level;
		}

		public void Trace(TraceLevel level, string message, Exception ex)
		{
			Console.WriteLine(string.Format("{0}: {1}", level, message));
			if (ex != null)
			{
				Console.WriteLine("Exception: " + ex.Message);
			}
		}

		private TraceLevel _levelFilter;
	}
}
