/*
 * Represents one quest at runtime and holds the code that creates, checks, turns in and rewards
 * quests, with the GameData.Instance singleton as the shared state that all of it reads and
 * changes. A quest comes from one of three places: a save record (constructor), a configured
 * QuestInfo (CreateQuest(QuestInfo) via AddQuest, AddBoardQuest, AddPeopleQuest or AddMailQuest),
 * or a weighted random procedural template (AddBoardOrPeopleQuests calling
 * CreateQuest(ProceduralQuestInfo)). Once a quest is live, CheckQuestComplete tests one
 * requirement set or several. TurnInQuest then removes the required items and calls
 * CollectNonItemRewards, which applies every reward and marks the quest COMPLETED.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ScriptableObjects;
using static StartingInventory;
using static StartingQuests;

/// <summary>
/// Fields are public and assigned directly through object initializers; there is no validation, so
/// every list can be null unless the creating path filled it.
/// </summary>
public class Quest
{
	/// <summary>
	/// Procedural creation sets ACTIVE, configured quests copy the status from their QuestInfo, and
	/// CollectNonItemRewards sets COMPLETED.
	/// </summary>
	public QuestStatus Status;

	public string Title;

	public string Description;

	/// <summary>
	/// Procedural creation adds a STRING marker each time it appends a text to Tags, and a
	/// CHARACTER_NAME marker with no matching text, so the two lists do not line up index for
	/// index.
	/// </summary>
	public List<QuestTags> QuestTags;

	public List<string> Tags;

	/// <summary>
	/// Expiry in simulation ticks; the quest-reward path in CollectNonItemRewards shifts it by the
	/// ticks elapsed since FarmTime.InitialTime.
	/// </summary>
	public long TimeUntilExpires;

	/// <summary>
	/// The main requirement set, which CheckQuestComplete and TurnInQuest address as index 0.
	/// </summary>
	public List<QuestRequirement> Requirements;

	/// <summary>
	/// Alternate set k is addressed as index k+1 by CheckQuestComplete, TurnInQuest and
	/// CollectNonItemRewards.
	/// </summary>
	public List<QuestRequirements> AlternateRequirements;

	public List<QuestReward> Rewards;

	/// <summary>
	/// Indexed by rewardNum - 1 in CollectNonItemRewards, so alternate reward list k pairs with
	/// alternate requirement set k.
	/// </summary>
	public List<QuestReward>[] AlternateRewards;

	/// <summary>
	/// Receives RELATIONSHIP and STATUS rewards; the save constructor leaves it null when the
	/// stored index is out of range.
	/// </summary>
	public SocialSimulator.Data.Character QuestGiver;

	/// <summary>
	/// Both creation paths fill this with one false per main reward.
	/// </summary>
	public List<bool> RewardCollected;

	public bool GameOverOnFailure;

	public bool AutoComplete;

	public bool Read;

	public List<UniqueSoldItem> UniqueSoldItems;

	public UniqueCollectable Collectable;

	/// <summary>
	/// Id of the QuestInfo a configured quest came from; procedural quests never set it, so it
	/// stays 0. It is used for the non-repeat check and for the id-specific steps in TurnInQuest.
	/// </summary>
	public long BaseId;

	public string TurnInText;

	public string TurnInDialog;

	/// <summary>
	/// Set by TurnInQuest to the requirement set index that was turned in (0 = main).
	/// </summary>
	public int RequirementSatisfied;

	public bool HideRewards;

	public bool DiseaseQuest;

	/// <summary>
	/// Used by the object initializers in the CreateQuest overloads.
	/// </summary>
	public Quest()
	{
	}

	/// <summary>
	/// Rebuilds a quest from its save record; characters are resolved against allCharacters, with
	/// the quest giver stored in the save as an index into that list.
	/// </summary>
	public Quest(QuestSave quest, List<SocialSimulator.Data.Character> allCharacters)
	{
		Status = quest.Status;
		Title = quest.Title;
		Description = quest.Description;
		// The tag lists are copied; RewardCollected and UniqueSoldItems further down are assigned
		// by reference and share their list with the save object.
		QuestTags = quest.QuestTags.ToList();
		Tags = quest.Tags.ToList();
		TimeUntilExpires = quest.TimeUntilExpires;
		// Each saved requirement is rebuilt through QuestRequirement's constructor, which receives
		// the character list so that it can resolve stored character references.
		Requirements = (from requirement in quest.Requirements
			select new QuestRequirement(requirement, allCharacters)).ToList();
		// Both alternate lists stay null when the save has no AlternateRewards; CheckQuestComplete
		// checks AlternateRequirements for null before using it.
		AlternateRequirements = ((quest.AlternateRewards != null) ? (from alternateRequirement in quest.AlternateRequirements
			select new QuestRequirements(alternateRequirement, allCharacters)).ToList() : null);
		Rewards = (from reward in quest.Rewards
			select new QuestReward(reward)).ToList();
		AlternateRewards = ((quest.AlternateRewards != null) ? (from alternateReward in quest.AlternateRewards
			select (from reward in alternateReward
				select new QuestReward(reward)).ToList()).ToArray() : null);
		// A stored index of -1, or any index past the end of allCharacters, gives a null quest
		// giver instead of throwing.
		QuestGiver = ((0 <= quest.QuestGiver && quest.QuestGiver < allCharacters.Count) ? allCharacters[quest.QuestGiver] : null);
		RewardCollected = quest.RewardCollected;
		GameOverOnFailure = quest.GameOverOnFailure;
		AutoComplete = quest.AutoComplete;
		Read = quest.Read;
		BaseId = quest.BaseId;
		UniqueSoldItems = quest.UniqueSoldItems;
		TurnInText = quest.TurnInText;
		TurnInDialog = quest.TurnInDialog;
		RequirementSatisfied = quest.RequirementSatisfied;
		HideRewards = quest.HideRewards;
		DiseaseQuest = quest.DiseaseQuest;
	}

	/// <summary>
	/// rewardNum 0 applies Rewards, and n &gt; 0 applies AlternateRewards[n-1] when that many
	/// alternates exist, otherwise it falls back to Rewards. For example, rewardNum 2 needs
	/// AlternateRewards.Length &gt;= 2 to use AlternateRewards[1]. Despite the name, ITEM rewards
	/// are also added to the inventory here.
	/// </summary>
	public void CollectNonItemRewards(int rewardNum = 0)
	{
		List<QuestReward> rewards = Rewards;
		if (rewardNum > 0 && AlternateRewards.Length > rewardNum - 1)
		{
			rewards = AlternateRewards[rewardNum - 1];
		}
		foreach (QuestReward reward in rewards)
		{
			if (reward.Type == QuestRewardType.RELATIONSHIP)
			{
				// Changes the player's relationship with the quest giver by the reward amount.
				GameData.Instance.ChangeRelationship(QuestGiver, reward.Amount);
			}
			else if (reward.Type == QuestRewardType.EXP)
			{
				// An EXP reward with no skill name trains the "Social" skill.
				if (string.IsNullOrWhiteSpace(reward.TrainSkill))
				{
					GameData.Instance.PlayerCharacter.AddSkill("Social", reward.Amount);
				}
				else
				{
					GameData.Instance.PlayerCharacter.AddSkill(reward.TrainSkill, reward.Amount);
				}
			}
			else if (reward.Type == QuestRewardType.STATUS)
			{
				// STATUS rewards reuse TrainSkill as the stat name and set that stat on the quest
				// giver to Amount.
				QuestGiver.SetStat(reward.TrainSkill, reward.Amount);
			}
			else if (reward.Type == QuestRewardType.QUEST)
			{
				// A reward that grants quest id 8 is skipped while GameData.TaxesOff is set.
				if (reward.QuestId != 8 || !GameData.Instance.TaxesOff)
				{
					QuestInfo rewardQuestInfo = null;
					QuestInfo[] quests = GameData.Instance.ConfigData.UniqueQuests.Quests;
					// The scan does not stop at the first hit, so when ids repeat the last
					// matching QuestInfo wins.
					foreach (QuestInfo candidate in quests)
					{
						if (candidate.Id == reward.QuestId)
						{
							rewardQuestInfo = candidate;
						}
					}
					if (rewardQuestInfo == null)
					{
						Debug.LogWarning($"Could not find quest with id: {reward.QuestId}");
					}
					else
					{
						Quest newQuest = null;
						SocialSimulator.Data.Character requirementCharacter = null;
						// When the granted quest has no fixed character, the first character of
						// this quest's first requirement becomes its giver. Only the plain
						// AddQuest branch below passes that character on.
						if ((UnityEngine.Object)rewardQuestInfo.Character == (UnityEngine.Object)null && Requirements.Count > 0 && Requirements[0].Characters != null && Requirements[0].Characters.Count > 0)
						{
							requirementCharacter = Requirements[0].Characters[0];
						}
						// Board and people quests go into offer lists rather than straight into
						// the active quests, and do not get the expiry shift below.
						if (rewardQuestInfo.BoardQuest)
						{
							newQuest = AddBoardQuest(rewardQuestInfo);
						}
						else if (rewardQuestInfo.PeopleQuest)
						{
							newQuest = AddPeopleQuest(rewardQuestInfo);
						}
						else
						{
							if (rewardQuestInfo.FindNapoleon)
							{
								// Picks the first character with LivesOff set whose tags include
								// "Napoleon"; if there is none, no quest is created and the
								// warning below is logged.
								SocialSimulator.Data.Character napoleon = GameData.Instance.CurrentSimulation.Characters.Where((SocialSimulator.Data.Character c) => c.LivesOff && GameData.Instance.Tags.ContainsKey(c) && GameData.Instance.Tags[c].Contains("Napoleon")).FirstOrDefault();
								if (napoleon != null)
								{
									newQuest = AddQuest(rewardQuestInfo, napoleon);
								}
							}
							else
							{
								newQuest = AddQuest(rewardQuestInfo, requirementCharacter);
							}
							// The configured expiry is moved forward by the ticks elapsed since
							// the start. For example, a configured 1000 with current time 5000
							// ticks past InitialTime becomes 6000.
							if (rewardQuestInfo.TimeUntilExpires != 0 && newQuest != null)
							{
								newQuest.TimeUntilExpires += GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime - SocialSimulator.Data.FarmTime.InitialTime.CurrentTime;
							}
						}
						if (newQuest == null)
						{
							Debug.LogWarning($"Could not create reward quest with id: {reward.QuestId}");
						}
						// Quest id 1 gets its expiry overwritten to exactly one week from now, as
						// an offset from InitialTime. This runs for every branch, board and people
						// quests included.
						if (rewardQuestInfo.Id == 1 && newQuest != null)
						{
							newQuest.TimeUntilExpires = GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime + SocialSimulator.Data.FarmTime.TICKS_IN_WEEK - SocialSimulator.Data.FarmTime.InitialTime.CurrentTime;
						}
					}
				}
			}
			else if (reward.Type == QuestRewardType.ITEM)
			{
				// Adds to an existing stack or creates a new one, shows the drop overlay, and
				// refreshes the inventory display.
				if (GameData.Instance.PlayerCharacter.Inventory.ContainsKey(reward.Item))
				{
					GameData.Instance.PlayerCharacter.Inventory[reward.Item] += reward.Amount;
				}
				else
				{
					GameData.Instance.PlayerCharacter.Inventory[reward.Item] = reward.Amount;
				}
				GameData.Instance.ItemDropOverlay.AddItem(reward.Item, reward.Amount);
				GameData.Instance.UpdatePlayerInventory();
			}
			else if (reward.Type == QuestRewardType.CUTSCENE)
			{
				// TrainSkill holds a scene name, optionally followed by ":" and a second value.
				// For example, "X:Y" loads scene X with "Y" as the last argument. Any part after a
				// second colon is ignored.
				string[] sceneParts = reward.TrainSkill.Split(":");
				if (sceneParts.Length > 1)
				{
					GameData.Instance.LoadScene(sceneParts[0], null, null, null, sceneParts[1]);
				}
				else
				{
					GameData.Instance.LoadScene(sceneParts[0], null, null, null, "");
				}
			}
			else if (reward.Type == QuestRewardType.ALLOWSCENE)
			{
				// Adds the scene named in TrainSkill to ScenesAlwaysAllowed.
				GameData.Instance.ScenesAlwaysAllowed.Add(reward.TrainSkill);
			}
		}
		// Runs after every reward has been applied, including rewards that only logged a warning.
		Status = QuestStatus.COMPLETED;
	}

	/// <summary>
	/// Sums the counts of all inventory stacks that share the requirement's base item, whatever
	/// their quality or freshness. For example, stacks of 3 and 2 give 5, and no matching stack
	/// gives 0.
	/// </summary>
	public int CheckItemRequirement(QuestRequirement requirement)
	{
		int count = 0;
		foreach (KeyValuePair<SocialSimulator.Data.StaticItem, int> entry in GameData.Instance.PlayerCharacter.Inventory)
		{
			if (entry.Key.BaseItem == requirement.Item.BaseItem)
			{
				count += entry.Value;
			}
		}
		return count;
	}

	/// <summary>
	/// Checks requirement set `requirements`. With any=true it also checks each later alternate set
	/// up to AlternateRequirements.Count. For example, start 0 with two alternates checks 0, 1 and
	/// 2, and it returns true at the first set that is fully satisfied. A set with no requirements
	/// counts as satisfied.
	/// </summary>
	public bool CheckQuestComplete(int requirements = 0, bool any = false)
	{
		for (int i = requirements; i == requirements || (AlternateRequirements != null && any && i <= AlternateRequirements.Count); i++)
		{
			bool satisfied = true;
			List<QuestRequirement> requirementList = Requirements;
			if (i > 0)
			{
				requirementList = AlternateRequirements[i - 1].Requirements;
			}
			for (int j = 0; j < requirementList.Count; j++)
			{
				QuestRequirement requirement = requirementList[j];
				// An Unlimited ITEM requirement needs at least one matching item; any other ITEM
				// requirement needs the full Amount.
				if (requirement.Type == QuestRequirementType.ITEM && ((!requirement.Unlimited && CheckItemRequirement(requirement) < requirement.Amount) || (requirement.Unlimited && CheckItemRequirement(requirement) < 1)))
				{
					satisfied = false;
					break;
				}
				// Progress-counted types (TALK, INSULT, GIFT, MEET, PLACE) pass only when
				// CurrentAmount equals Amount exactly, not when it exceeds it.
				if (requirement.Type == QuestRequirementType.TALK)
				{
					if (requirement.Amount == requirement.CurrentAmount)
					{
						continue;
					}
					satisfied = false;
					break;
				}
				if (requirement.Type == QuestRequirementType.INSULT)
				{
					if (requirement.Amount == requirement.CurrentAmount)
					{
						continue;
					}
					satisfied = false;
					break;
				}
				if (requirement.Type == QuestRequirementType.GIFT)
				{
					if (requirement.Amount == requirement.CurrentAmount)
					{
						continue;
					}
					satisfied = false;
					break;
				}
				if (requirement.Type == QuestRequirementType.MEET)
				{
					if (requirement.Amount == requirement.CurrentAmount)
					{
						continue;
					}
					satisfied = false;
					break;
				}
				if (requirement.Type == QuestRequirementType.PLACE)
				{
					if (requirement.Amount == requirement.CurrentAmount)
					{
						continue;
					}
					satisfied = false;
					break;
				}
				if (requirement.Type == QuestRequirementType.RELATIONSHIP)
				{
					// Compares the player's relationship score with the first target character
					// against Amount, treating a missing score as 0; the requirement must have at
					// least one character.
					if ((GameData.Instance.RelationsScore.ContainsKey(requirement.Characters[0]) ? GameData.Instance.RelationsScore[requirement.Characters[0]] : 0) >= requirement.Amount)
					{
						continue;
					}
					satisfied = false;
					break;
				}
				// STATUS requirements treat Tags[0] as a stat name, and the player's value must
				// equal Amount exactly. Types not tested in this loop, such as TURN_IN, never
				// block completion.
				if (requirement.Type == QuestRequirementType.STATUS && GameData.Instance.PlayerCharacter.GetStat(requirement.Tags[0]) != requirement.Amount)
				{
					satisfied = false;
					break;
				}
			}
			if (satisfied)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Does not re-check requirements itself. Each non-Unlimited ITEM requirement needs at least
	/// Amount matching items in the inventory, which CheckQuestComplete tests for the same set;
	/// with fewer, matchingItems runs empty while items are still owed.
	/// </summary>
	public void TurnInQuest(bool supressSoundEffect = false, int requirements = 0)
	{
		bool completed = true;
		List<QuestRequirement> requirementList = Requirements;
		if (requirements > 0)
		{
			requirementList = AlternateRequirements[requirements - 1].Requirements;
		}
		foreach (QuestRequirement requirement in requirementList)
		{
			if (requirement.Type != QuestRequirementType.ITEM)
			{
				continue;
			}
			List<SocialSimulator.Data.StaticItem> matchingItems = new List<SocialSimulator.Data.StaticItem>();
			foreach (KeyValuePair<SocialSimulator.Data.StaticItem, int> entry in GameData.Instance.PlayerCharacter.Inventory)
			{
				if (entry.Key.BaseItem == requirement.Item.BaseItem)
				{
					matchingItems.Add(entry.Key);
				}
			}
			// After sorting, items are taken from the end of the list, so whatever the comparer
			// orders last is consumed first.
			matchingItems.Sort(SocialSimulator.Data.QualityAndFreshnessComparer.Singleton);
			// An Unlimited requirement takes every matching stack, adds the count to CurrentAmount
			// and sets completed to false. Rewards are then withheld and the quest stays open for
			// further deliveries.
			if (requirement.Unlimited)
			{
				completed = false;
				while (matchingItems.Count > 0)
				{
					requirement.CurrentAmount += GameData.Instance.PlayerCharacter.Inventory[matchingItems[matchingItems.Count - 1]];
					GameData.Instance.PlayerCharacter.Inventory.Remove(matchingItems[matchingItems.Count - 1]);
					matchingItems.RemoveAt(matchingItems.Count - 1);
				}
				continue;
			}
			// Consumes whole stacks from the end and splits the last one. For example, Amount 5
			// with the last stack at 3 and the next at 4 removes the 3 and leaves the 4 as 2.
			int remaining = requirement.Amount;
			while (remaining > 0)
			{
				if (remaining >= GameData.Instance.PlayerCharacter.Inventory[matchingItems[matchingItems.Count - 1]])
				{
					remaining -= GameData.Instance.PlayerCharacter.Inventory[matchingItems[matchingItems.Count - 1]];
					GameData.Instance.PlayerCharacter.Inventory.Remove(matchingItems[matchingItems.Count - 1]);
				}
				else
				{
					GameData.Instance.PlayerCharacter.Inventory[matchingItems[matchingItems.Count - 1]] -= remaining;
					remaining = 0;
				}
				matchingItems.RemoveAt(matchingItems.Count - 1);
			}
		}
		// Runs only when no Unlimited requirement was in the set.
		if (completed)
		{
			if (BaseId == 8)
			{
				GameData.Instance.ClaimAchievement(Achievement.ACH_PAY_TAXES);
			}
			if (BaseId == 23)
			{
				GameData.Instance.NapoleonData.QuestChainComplete = true;
			}
			// Recorded before collecting rewards, with the same index that chose the requirement
			// set, so the matching alternate rewards are paid.
			RequirementSatisfied = requirements;
			CollectNonItemRewards(requirements);
			GameData.Instance.IncrementPillar(PillarRequirementType.QUESTS);
			if (!supressSoundEffect)
			{
				SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.QUEST_TURN_IN);
			}
			if (DiseaseQuest)
			{
				// On a disease quest, the quest giver's disease state is flagged as cured by
				// quest, if one exists.
				DiseaseState diseaseState = GameData.Instance.Diseases.FirstOrDefault((DiseaseState info) => info.Character == QuestGiver);
				if (diseaseState != null)
				{
					diseaseState.QuestCure = true;
				}
			}
		}
	}

	/// <summary>
	/// Four passes fill the offers: board, people, mail, then ghost. The ghost pass has isBoard and
	/// isMail false, so its quests also go into PeopleQuests.
	/// </summary>
	internal static void AddBoardAndPeopleQuests()
	{
		AddBoardOrPeopleQuests(isBoard: true, isMail: false);
		AddBoardOrPeopleQuests(isBoard: false, isMail: false);
		AddBoardOrPeopleQuests(isBoard: false, isMail: true);
		AddBoardOrPeopleQuests(isBoard: false, isMail: false, isGhost: true);
	}

	/// <summary>
	/// A character counts as busy when they give an ACTIVE quest or any board or people offer; the
	/// offers are matched by giver only, not by status.
	/// </summary>
	internal static bool HasQuest(SocialSimulator.Data.Character c)
	{
		for (int i = 0; i < GameData.Instance.Quests.Count; i++)
		{
			if (GameData.Instance.Quests[i].Status == QuestStatus.ACTIVE && GameData.Instance.Quests[i].QuestGiver == c)
			{
				return true;
			}
		}
		for (int j = 0; j < GameData.Instance.BoardQuests.Count; j++)
		{
			if (GameData.Instance.BoardQuests[j].Quest.QuestGiver == c)
			{
				return true;
			}
		}
		for (int k = 0; k < GameData.Instance.PeopleQuests.Count; k++)
		{
			if (GameData.Instance.PeopleQuests[k].Quest.QuestGiver == c)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Generates a random number of procedural offers for one channel. Each failed attempt
	/// decrements i so the slot is retried, and attemptsLeft caps the failures at 100 for the whole
	/// call.
	/// </summary>
	internal static void AddBoardOrPeopleQuests(bool isBoard, bool isMail, bool isGhost = false)
	{
		System.Random r = GameData.Instance.r;
		ConfigData configData = GameData.Instance.ConfigData;
		List<Quest> quests = GameData.Instance.Quests;
		// Ghost takes precedence over mail, and mail over board, in choosing the count range.
		// Next(max - min + 1) + min is inclusive: Min 2 and Max 4 give 2, 3 or 4.
		int questCount = ((!isGhost) ? ((!isMail) ? ((!isBoard) ? (r.Next(configData.ProceduralQuests.MaxPeopleQuests - configData.ProceduralQuests.MinPeopleQuests + 1) + configData.ProceduralQuests.MinPeopleQuests) : (r.Next(configData.ProceduralQuests.MaxBoardQuests - configData.ProceduralQuests.MinBoardQuests + 1) + configData.ProceduralQuests.MinBoardQuests)) : (r.Next(configData.ProceduralQuests.MaxMailQuests - configData.ProceduralQuests.MinMailQuests + 1) + configData.ProceduralQuests.MinMailQuests)) : (r.Next(configData.ProceduralQuests.MaxGhostQuests - configData.ProceduralQuests.MinGhostQuests + 1) + configData.ProceduralQuests.MinGhostQuests));
		int attemptsLeft = 100;
		for (int i = 0; i < questCount && attemptsLeft > 0; i++)
		{
			// The first template is the fallback when no template is eligible.
			ProceduralQuestInfo proceduralQuestInfo = configData.ProceduralQuests.Quests[0];
			bool[] eligible = new bool[configData.ProceduralQuests.Quests.Length];
			int totalWeight = 0;
			for (int j = 0; j < configData.ProceduralQuests.Quests.Length; j++)
			{
				// The ghost pass uses only CanGhost templates, while the other passes skip
				// CanGhost templates entirely, whatever their other flags.
				if (isGhost || configData.ProceduralQuests.Quests[j].CanGhost)
				{
					if (isGhost && configData.ProceduralQuests.Quests[j].CanGhost)
					{
						totalWeight += configData.ProceduralQuests.Quests[j].Weight;
						eligible[j] = true;
					}
				}
				else if ((isMail && configData.ProceduralQuests.Quests[j].CanMail) || (!isMail && isBoard && configData.ProceduralQuests.Quests[j].CanBoard) || (!isMail && !isBoard && configData.ProceduralQuests.Quests[j].CanPerson))
				{
					totalWeight += configData.ProceduralQuests.Quests[j].Weight;
					eligible[j] = true;
				}
			}
			// Weighted pick: subtract the weight of each eligible template from a roll in [0,
			// total) until it goes negative. With weights 5, 3, 2 and roll 6, 6-5=1 keeps going
			// and 1-3=-2 stops, so the second template is chosen.
			int roll = r.Next(totalWeight);
			for (int k = 0; k < configData.ProceduralQuests.Quests.Length && roll >= 0; k++)
			{
				if (eligible[k])
				{
					roll -= configData.ProceduralQuests.Quests[k].Weight;
					proceduralQuestInfo = configData.ProceduralQuests.Quests[k];
				}
			}
			// UNIQUE templates refer by Id to a configured QuestInfo instead of generating
			// content.
			if (proceduralQuestInfo.Type == ProceduralQuestType.UNIQUE)
			{
				QuestInfo questInfo = null;
				for (int l = 0; l < configData.UniqueQuests.Quests.Length; l++)
				{
					if (configData.UniqueQuests.Quests[l].Id == proceduralQuestInfo.Id)
					{
						questInfo = configData.UniqueQuests.Quests[l];
					}
				}
				// A non-repeating unique quest is rejected when any active quest, board offer or
				// people offer already has its Id as BaseId.
				if (!proceduralQuestInfo.Repeats)
				{
					bool alreadyExists = false;
					for (int m = 0; m < quests.Count; m++)
					{
						if (quests[m].BaseId == proceduralQuestInfo.Id)
						{
							alreadyExists = true;
							break;
						}
					}
					if (!alreadyExists)
					{
						for (int n = 0; n < GameData.Instance.BoardQuests.Count; n++)
						{
							if (GameData.Instance.BoardQuests[n].Quest.BaseId == proceduralQuestInfo.Id)
							{
								alreadyExists = true;
								break;
							}
						}
					}
					if (!alreadyExists)
					{
						for (int p = 0; p < GameData.Instance.PeopleQuests.Count; p++)
						{
							if (GameData.Instance.PeopleQuests[p].Quest.BaseId == proceduralQuestInfo.Id)
							{
								alreadyExists = true;
								break;
							}
						}
					}
					if (alreadyExists)
					{
						attemptsLeft--;
						i--;
						continue;
					}
				}
				// The QuestInfo's own character must exist and be free of quests, or the attempt
				// fails.
				SocialSimulator.Data.Character character = ((questInfo == null) ? null : GameData.Instance.FindCharacter(questInfo.Character));
				if (questInfo == null || character == null || HasQuest(character))
				{
					Debug.LogWarning($"Could not find quest with id {proceduralQuestInfo.Id}");
					attemptsLeft--;
					i--;
					continue;
				}
				Quest quest = null;
				// Mail, board or people routing by pass; the ghost pass ends in AddPeopleQuest. A
				// null result is a failed attempt, and success falls through to the continue.
				quest = ((!isMail) ? (isBoard ? AddBoardQuest(questInfo, character) : AddPeopleQuest(questInfo, character)) : AddMailQuest(questInfo, character));
				if (quest == null)
				{
					attemptsLeft--;
					i--;
				}
				continue;
			}
			// For SICK templates a valid patient is chosen here; if none qualifies, sickCharacter
			// stays null and CreateQuest picks a giver with its normal filters.
			SocialSimulator.Data.Character sickCharacter = null;
			if (proceduralQuestInfo.Type == ProceduralQuestType.SICK)
			{
				List<SocialSimulator.Data.Character> candidates = new List<SocialSimulator.Data.Character>();
				foreach (DiseaseState disease in GameData.Instance.Diseases)
				{
					// Sick candidates must have a curable disease, be a living adult non-player,
					// have tags without "Apothecary" (the doctors' profession), have a family entry with no doctor in it, and
					// have no quest already.
					if (disease.Disease.CureCondition != 0 && disease.Character != null && disease.Character != GameData.Instance.PlayerCharacter && !disease.Character.LivesOff && !disease.Character.IsBaby() && !disease.Character.IsKid() && GameData.Instance.Tags.ContainsKey(disease.Character) && !GameData.Instance.Tags[disease.Character].Contains("Apothecary") && GameData.Instance.Family.ContainsKey(disease.Character) && !GameData.Instance.Family[disease.Character].Any((Tuple<SocialSimulator.Data.Character, string> c2) => GameData.Instance.Tags.ContainsKey(c2.Item1) && GameData.Instance.Tags[c2.Item1].Contains("Apothecary")) && !HasQuest(disease.Character))
					{
						candidates.Add(disease.Character);
					}
				}
				if (candidates.Count > 0)
				{
					sickCharacter = candidates[r.Next(candidates.Count)];
				}
			}
			// isPerson is true for the people and ghost passes, which lets CreateQuest match pools
			// tagged for person quests.
			Tuple<Quest, string> created = CreateQuest(proceduralQuestInfo, r, sickCharacter, !isMail && !isBoard);
			if (created == null)
			{
				attemptsLeft--;
				i--;
			}
			else if (isMail)
			{
				// Mail wraps the same BoardQuest record. QuestLength is a whole number of days in
				// ticks (MinDays 2 and MaxDays 4 give 2 to 4 days), and mail uses the board stay
				// range for DaysLeft.
				GameData.Instance.Mail.Add(new Mail
				{
					Quest = new BoardQuest
					{
						Quest = created.Item1,
						CannotReject = false,
						QuestLength = (proceduralQuestInfo.MinDays + r.Next(proceduralQuestInfo.MaxDays - proceduralQuestInfo.MinDays + 1)) * SocialSimulator.Data.FarmTime.TICKS_IN_DAY,
						DaysLeft = configData.ProceduralQuests.MinBoardStay + r.Next(configData.ProceduralQuests.MaxBoardStay - configData.ProceduralQuests.MinBoardStay + 1),
						LocationGroup = created.Item2
					}
				});
			}
			else if (isBoard)
			{
				// Set so that the board is flagged as having new offers.
				GameData.Instance.BoardNew = true;
				GameData.Instance.BoardQuests.Add(new BoardQuest
				{
					Quest = created.Item1,
					CannotReject = false,
					QuestLength = (proceduralQuestInfo.MinDays + r.Next(proceduralQuestInfo.MaxDays - proceduralQuestInfo.MinDays + 1)) * SocialSimulator.Data.FarmTime.TICKS_IN_DAY,
					DaysLeft = configData.ProceduralQuests.MinBoardStay + r.Next(configData.ProceduralQuests.MaxBoardStay - configData.ProceduralQuests.MinBoardStay + 1),
					LocationGroup = created.Item2
				});
			}
			else
			{
				// People offers use their own stay range, MinPeopleStay to MaxPeopleStay.
				GameData.Instance.PeopleQuests.Add(new BoardQuest
				{
					Quest = created.Item1,
					CannotReject = false,
					QuestLength = (proceduralQuestInfo.MinDays + r.Next(proceduralQuestInfo.MaxDays - proceduralQuestInfo.MinDays + 1)) * SocialSimulator.Data.FarmTime.TICKS_IN_DAY,
					DaysLeft = configData.ProceduralQuests.MinPeopleStay + r.Next(configData.ProceduralQuests.MaxPeopleStay - configData.ProceduralQuests.MinPeopleStay + 1),
					LocationGroup = created.Item2
				});
			}
		}
	}

	/// <summary>
	/// Builds a procedural quest from a template and returns it with the chosen location group
	/// (empty unless LOST_ITEM), or null when no giver, pool, item, target or reward can be found.
	/// </summary>
	public static Tuple<Quest, string> CreateQuest(ProceduralQuestInfo randomQuest, System.Random r, SocialSimulator.Data.Character randomCharacter = null, bool isPerson = false)
	{
		if (randomCharacter == null)
		{
			List<SocialSimulator.Data.Character> candidates = new List<SocialSimulator.Data.Character>();
			for (int i = 0; i < GameData.Instance.CurrentSimulation.Characters.Count; i++)
			{
				SocialSimulator.Data.Character candidate = GameData.Instance.CurrentSimulation.Characters[i];
				// A giver must not be a baby, be in PirateBills or be the player, must be human
				// and free of quests, and must match the template's tags. A LivesOff character
				// qualifies only for CanGhost templates while in LimboBills, and MinRelationship 0
				// disables the relationship test.
				if (!candidate.IsBaby() && !GameData.Instance.CurrentSimulation.PirateBills.Contains(candidate) && candidate != GameData.Instance.PlayerCharacter && candidate.Type == SocialSimulator.Data.AnimalType.HUMAN && !HasQuest(candidate) && GameData.TagsMatch(randomQuest.CharacterTags, GameData.Instance.Tags[candidate]) && (!candidate.LivesOff || (randomQuest.CanGhost && GameData.Instance.CurrentSimulation.LimboBills.Contains(candidate))) && (randomQuest.MinRelationship == 0 || (GameData.Instance.RelationsScore.ContainsKey(candidate) && GameData.Instance.RelationsScore[candidate] >= randomQuest.MinRelationship)))
				{
					candidates.Add(candidate);
				}
			}
			if (candidates.Count == 0)
			{
				return null;
			}
			randomCharacter = candidates[r.Next(candidates.Count)];
		}
		List<ItemPool> pools = new List<ItemPool>();
		for (int j = 0; j < randomQuest.Pools.Length; j++)
		{
			// The tags are copied with ToList, so adding "PersonQuest" affects only this pool
			// match and not GameData's tags.
			List<string> characterTags = GameData.Instance.Tags[randomCharacter].ToList();
			if (isPerson)
			{
				characterTags.Add("PersonQuest");
			}
			if (GameData.TagsMatch(randomQuest.Pools[j].CharacterTags, characterTags))
			{
				pools.Add(randomQuest.Pools[j]);
			}
		}
		// Social types build their single requirement below and do not use item pools.
		bool isSocialQuest = randomQuest.Type == ProceduralQuestType.GIFT || randomQuest.Type == ProceduralQuestType.INSULT || randomQuest.Type == ProceduralQuestType.SICK;
		// The requirement count grows with elapsed weeks and is capped by a random roll. With 1.5
		// weeks elapsed, integer division gives 1, plus 1 makes 2; a roll of 3 then yields 2.
		long requirementCount = Math.Min((GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime - SocialSimulator.Data.FarmTime.InitialTime.CurrentTime) / SocialSimulator.Data.FarmTime.TICKS_IN_WEEK + 1, randomQuest.MinRequirements + r.Next(randomQuest.MaxRequirements - randomQuest.MinRequirements + 1));
		float difficulty = 1f;
		List<QuestRequirement> requirements = new List<QuestRequirement>();
		List<QuestTags> questTags = new List<QuestTags>();
		if (!isSocialQuest)
		{
			if (pools.Count == 0)
			{
				return null;
			}
			// itemKinds is 1, so this loop settles on exactly one distinct required item, with up
			// to 10 retries.
			int itemKinds = 1;
			List<InventoryInfo> requiredItems = new List<InventoryInfo>();
			int retries = 10;
			for (int attempt = 0; attempt < itemKinds && retries > 0; attempt++)
			{
				ItemPool pool = pools[0];
				int poolWeight = 0;
				for (int k = 0; k < pools.Count; k++)
				{
					poolWeight += pools[k].Weight;
				}
				// Weighted pool pick that assigns before subtracting. With weights 4 and 6, roll 5
				// ends on the second pool and roll 2 stops at the first.
				int poolRoll = r.Next(poolWeight);
				for (int l = 0; l < pools.Count; l++)
				{
					if (poolRoll < 0)
					{
						break;
					}
					pool = pools[l];
					poolRoll -= pools[l].Weight;
				}
				List<StartingInventory> inventories = new List<StartingInventory>();
				int itemCount = 0;
				if (pool.Items != null && pool.Items.Items != null)
				{
					inventories.Add(pool.Items);
					itemCount = pool.Items.Items.Length;
				}
				// The pool for the current month, if present, is appended to the base items.
				if (pool.SeasonalItems != null && pool.SeasonalItems.Length > GameData.Instance.CurrentSimulation.CurrentTime.GetMonth() && pool.SeasonalItems[GameData.Instance.CurrentSimulation.CurrentTime.GetMonth()] != null && pool.SeasonalItems[GameData.Instance.CurrentSimulation.CurrentTime.GetMonth()].Items != null)
				{
					StartingInventory seasonal = pool.SeasonalItems[GameData.Instance.CurrentSimulation.CurrentTime.GetMonth()];
					inventories.Add(seasonal);
					itemCount += seasonal.Items.Length;
				}
				InventoryInfo[] poolItems = new InventoryInfo[itemCount];
				int fillIndex = 0;
				for (int m = 0; m < inventories.Count; m++)
				{
					InventoryInfo[] items = inventories[m].Items;
					foreach (InventoryInfo info in items)
					{
						poolItems[fillIndex] = info;
						fillIndex++;
					}
				}
				InventoryInfo chosen = ((poolItems.Length != 0) ? poolItems[0] : null);
				if (poolItems != null)
				{
					bool[] eligible = new bool[poolItems.Length];
					int eligibleWeight = 0;
					for (int n = 0; n < poolItems.Length; n++)
					{
						// CREATE templates may only require items the player can make, meaning the
						// product of a known recipe or blueprint; other types accept any pool
						// item.
						if (randomQuest.Type != ProceduralQuestType.CREATE)
						{
							eligible[n] = true;
							eligibleWeight += poolItems[n].Weight;
							continue;
						}
						bool known = false;
						for (int p = 0; p < GameData.Instance.CurrentSimulation.KnownRecipes.Count; p++)
						{
							if (SocialSimulator.Data.Recipe.RecipesById[GameData.Instance.CurrentSimulation.KnownRecipes[p]].ProductId == poolItems[n].Item)
							{
								known = true;
								break;
							}
						}
						if (!known)
						{
							for (int q = 0; q < GameData.Instance.CurrentSimulation.KnownBlueprints.Count; q++)
							{
								if (SocialSimulator.Data.Blueprint.BlueprintsById[GameData.Instance.CurrentSimulation.KnownBlueprints[q]].ProductId == poolItems[n].Item)
								{
									known = true;
									break;
								}
							}
						}
						if (known)
						{
							eligible[n] = true;
							eligibleWeight += poolItems[n].Weight;
						}
					}
					int itemRoll = r.Next(eligibleWeight);
					for (int s = 0; s < poolItems.Length && itemRoll >= 0; s++)
					{
						if (eligible[s])
						{
							chosen = poolItems[s];
							itemRoll -= poolItems[s].Weight;
						}
					}
				}
				// A null or repeated item costs one retry and does not advance the loop.
				if (chosen == null || requiredItems.Contains(chosen))
				{
					retries--;
					attempt--;
					continue;
				}
				requiredItems.Add(chosen);
				// Each chosen item scales the difficulty by its Multiplier and caps the count at
				// its Max.
				difficulty *= chosen.Multiplier;
				requirementCount = Math.Min(chosen.Max, requirementCount);
			}
			if (requiredItems.Count == 0)
			{
				return null;
			}
			// Each required item starts at one multiple, and the rest of requirementCount is
			// spread at random. With one item, requirementCount 3 and an item Amount of 2, the
			// requirement becomes 6.
			List<int> multiples = new List<int>();
			for (int t = 0; t < requiredItems.Count; t++)
			{
				multiples.Add(1);
			}
			for (int u = 0; u < requirementCount - multiples.Count; u++)
			{
				multiples[r.Next(requiredItems.Count)]++;
			}
			for (int v = 0; v < requiredItems.Count; v++)
			{
				requirements.Add(new QuestRequirement
				{
					Item = new SocialSimulator.Data.StaticItem(SocialSimulator.Data.BaseItem.AllItemsById[requiredItems[v].Item]),
					Type = QuestRequirementType.ITEM,
					Amount = requiredItems[v].Amount * multiples[v]
				});
			}
		}
		else if (randomQuest.Type == ProceduralQuestType.GIFT)
		{
			// Gift target: among characters the giver has relationship scores with, adult humans
			// that are not family are ranked by score from highest. The family list serves only to
			// exclude family, and if no one qualifies any adult human other than the giver is
			// used.
			List<SocialSimulator.Data.Character> targets = new List<SocialSimulator.Data.Character>();
			List<SocialSimulator.Data.Character> family = (from c in GameData.Instance.Family[randomCharacter]
				where !c.Item1.IsBaby() && !c.Item1.LivesOff && c.Item1 != GameData.Instance.PlayerCharacter && c.Item1.Type == SocialSimulator.Data.AnimalType.HUMAN
				select c into kvp
				select kvp.Item1).ToList();
			if (targets.Count == 0 && GameData.Instance.AllRelationsScore.ContainsKey(randomCharacter))
			{
				targets = (from kvp in GameData.Instance.AllRelationsScore[randomCharacter]
					where kvp.Key != randomCharacter && !kvp.Key.IsBaby() && !kvp.Key.IsKid() && !kvp.Key.LivesOff && kvp.Key != GameData.Instance.PlayerCharacter && kvp.Key.Type == SocialSimulator.Data.AnimalType.HUMAN && !family.Contains(kvp.Key)
					orderby kvp.Value descending
					select kvp into kvp
					select kvp.Key).ToList();
			}
			if (targets.Count == 0)
			{
				targets = (from c in GameData.Instance.CurrentSimulation.Characters
					where c != randomCharacter && !c.IsBaby() && !c.IsKid() && !c.LivesOff && c != GameData.Instance.PlayerCharacter && c.Type == SocialSimulator.Data.AnimalType.HUMAN
					select c).ToList();
			}
			if (targets.Count == 0)
			{
				return null;
			}
			// Picks at random among the first three targets, which are the top-ranked ones when
			// scores were available.
			SocialSimulator.Data.Character target = targets[r.Next(Math.Min(targets.Count, 3))];
			requirements.Add(new QuestRequirement
			{
				Type = QuestRequirementType.GIFT,
				Characters = new List<SocialSimulator.Data.Character> { target },
				Amount = 1,
				Description = "PROC_10_REQUIREMENT_0"
			});
			// Social quests fix the count at 1 and set their own difficulty in place of the item
			// multipliers.
			requirementCount = 1L;
			difficulty = 3f;
			questTags.Add(global::QuestTags.CHARACTER_NAME);
		}
		else if (randomQuest.Type == ProceduralQuestType.INSULT)
		{
			List<SocialSimulator.Data.Character> targets = new List<SocialSimulator.Data.Character>();
			List<SocialSimulator.Data.Character> family = (from c in GameData.Instance.Family[randomCharacter]
				where !c.Item1.IsBaby() && !c.Item1.LivesOff && c.Item1 != GameData.Instance.PlayerCharacter && c.Item1.Type == SocialSimulator.Data.AnimalType.HUMAN
				select c into kvp
				select kvp.Item1).ToList();
			if (targets.Count == 0 && GameData.Instance.AllRelationsScore.ContainsKey(randomCharacter))
			{
				// Ordering by -Value descending is ascending by Value, so insult targets are the
				// giver's lowest-scored relations.
				targets = (from kvp in GameData.Instance.AllRelationsScore[randomCharacter]
					where kvp.Key != randomCharacter && !kvp.Key.IsBaby() && !kvp.Key.IsKid() && !kvp.Key.LivesOff && kvp.Key != GameData.Instance.PlayerCharacter && kvp.Key.Type == SocialSimulator.Data.AnimalType.HUMAN && !family.Contains(kvp.Key)
					orderby -kvp.Value descending
					select kvp into kvp
					select kvp.Key).ToList();
			}
			if (targets.Count == 0)
			{
				targets = (from c in GameData.Instance.CurrentSimulation.Characters
					where c != randomCharacter && !c.IsBaby() && !c.IsKid() && !c.LivesOff && c != GameData.Instance.PlayerCharacter && c.Type == SocialSimulator.Data.AnimalType.HUMAN
					select c).ToList();
			}
			if (targets.Count == 0)
			{
				return null;
			}
			SocialSimulator.Data.Character target = targets[r.Next(Math.Min(targets.Count, 3))];
			requirements.Add(new QuestRequirement
			{
				Type = QuestRequirementType.INSULT,
				Characters = new List<SocialSimulator.Data.Character> { target },
				Amount = 2,
				Description = "PROC_11_REQUIREMENT_0"
			});
			requirementCount = 1L;
			difficulty = 2f;
			questTags.Add(global::QuestTags.CHARACTER_NAME);
		}
		else if (randomQuest.Type == ProceduralQuestType.SICK)
		{
			// The giver must have a disease state. The cure item is the first item whose
			// "ConditionId" value parses to the disease's CureCondition; long.Parse throws on a
			// non-numeric value.
			DiseaseState disease = GameData.Instance.Diseases.FirstOrDefault((DiseaseState info) => info.Character == randomCharacter);
			if (disease == null)
			{
				return null;
			}
			SocialSimulator.Data.BaseItem cureItem = SocialSimulator.Data.BaseItem.AllItemsById.FirstOrDefault((KeyValuePair<long, SocialSimulator.Data.BaseItem> item) => item.Value.Values != null && item.Value.Values.ContainsKey("ConditionId") && long.Parse(item.Value.Values["ConditionId"]) == disease.Disease.CureCondition).Value;
			if (cureItem == null)
			{
				return null;
			}
			requirements.Add(new QuestRequirement
			{
				Type = QuestRequirementType.ITEM,
				Amount = 1,
				Item = new SocialSimulator.Data.StaticItem(cureItem)
			});
			requirementCount = 1L;
			difficulty = 8f;
		}
		// Reward pools are matched against the giver's own tags, without the "PersonQuest" tag.
		List<ItemPool> rewardPools = new List<ItemPool>();
		for (int w = 0; w < randomQuest.Rewards.Length; w++)
		{
			if (GameData.TagsMatch(randomQuest.Rewards[w].CharacterTags, GameData.Instance.Tags[randomCharacter]))
			{
				rewardPools.Add(randomQuest.Rewards[w]);
			}
		}
		if (rewardPools.Count == 0)
		{
			return null;
		}
		// Reward budget. For example, count 2 with RewardMultiplier 1.5 and difficulty 2 gives 6;
		// item Multipliers and BlueprintCost are spent from it.
		int rewardValue = Mathf.RoundToInt((float)requirementCount * randomQuest.RewardMultiplier * difficulty);
		int maxUniqueRewards = Math.Min(rewardValue, randomQuest.MaxUniqueRewards);
		List<InventoryInfo> rewardItems = new List<InventoryInfo>();
		int rewardRetries = 10;
		int spentValue = 0;
		List<int> rewardCosts = new List<int>();
		// Chooses up to maxUniqueRewards distinct reward items, stopping when the budget is spent
		// or 10 retries are used up.
		for (int rewardIndex = 0; rewardIndex < Math.Min(rewardValue, maxUniqueRewards); rewardIndex++)
		{
			if (rewardRetries <= 0 || !((float)rewardValue > (float)spentValue))
			{
				break;
			}
			// A uniformly chosen pool is overwritten by the weighted pick below; a roll of 0
			// breaks before any assignment and keeps that uniform choice.
			ItemPool rewardPool = rewardPools[r.Next(rewardPools.Count)];
			int rewardPoolWeight = 0;
			for (int k = 0; k < rewardPools.Count; k++)
			{
				rewardPoolWeight += rewardPools[k].Weight;
			}
			int rewardPoolRoll = r.Next(rewardPoolWeight);
			for (int l = 0; l < rewardPools.Count; l++)
			{
				if (rewardPoolRoll <= 0)
				{
					break;
				}
				rewardPool = rewardPools[l];
				rewardPoolRoll -= rewardPools[l].Weight;
			}
			List<StartingInventory> rewardInventories = new List<StartingInventory>();
			int rewardItemCount = 0;
			if (rewardPool.Items != null)
			{
				rewardInventories.Add(rewardPool.Items);
				rewardItemCount += rewardPool.Items.Items.Length;
			}
			if (rewardPool.SeasonalItems != null && rewardPool.SeasonalItems.Length > GameData.Instance.CurrentSimulation.CurrentTime.GetMonth() && rewardPool.SeasonalItems[GameData.Instance.CurrentSimulation.CurrentTime.GetMonth()] != null)
			{
				rewardInventories.Add(rewardPool.SeasonalItems[GameData.Instance.CurrentSimulation.CurrentTime.GetMonth()]);
				rewardItemCount += rewardInventories[rewardInventories.Count - 1].Items.Length;
			}
			InventoryInfo[] rewardCandidates = new InventoryInfo[rewardItemCount];
			int fillIndex = 0;
			for (int m = 0; m < rewardInventories.Count; m++)
			{
				InventoryInfo[] items = rewardInventories[m].Items;
				foreach (InventoryInfo info in items)
				{
					rewardCandidates[fillIndex] = info;
					fillIndex++;
				}
			}
			// Recipe and blueprint items go into unknownPlans only if the player does not know
			// them yet. Other items are kept only if their Multiplier fits the remaining budget
			// and they are not a required item.
			List<InventoryInfo> unknownPlans = new List<InventoryInfo>();
			List<InventoryInfo> regularItems = new List<InventoryInfo>();
			for (int n = 0; n < rewardCandidates.Length; n++)
			{
				SocialSimulator.Data.BaseItem candidateItem = SocialSimulator.Data.BaseItem.AllItemsById[rewardCandidates[n].Item];
				if (candidateItem.Tags.Contains("Recipe"))
				{
					if (!GameData.Instance.CurrentSimulation.KnownRecipes.Contains(long.Parse(candidateItem.Values["Recipe"])))
					{
						unknownPlans.Add(rewardCandidates[n]);
					}
				}
				else if (candidateItem.Tags.Contains("Blueprint"))
				{
					if (!GameData.Instance.CurrentSimulation.KnownBlueprints.Contains(long.Parse(candidateItem.Values["Blueprint"])))
					{
						unknownPlans.Add(rewardCandidates[n]);
					}
				}
				else
				{
					if ((float)rewardCandidates[n].Multiplier > (float)rewardValue - (float)spentValue)
					{
						continue;
					}
					bool isRequired = false;
					for (int p = 0; p < requirements.Count; p++)
					{
						if (requirements[p].Type == QuestRequirementType.ITEM && requirements[p].Item.BaseItem.Id == candidateItem.Id)
						{
							isRequired = true;
							break;
						}
					}
					if (!isRequired)
					{
						regularItems.Add(rewardCandidates[n]);
					}
				}
			}
			// A plan needs BlueprintCost of budget left; when both kinds are available,
			// BlueprintChance decides between them.
			bool canAffordPlan = unknownPlans.Count != 0 && (float)rewardValue >= (float)spentValue + (float)GameData.Instance.ConfigData.ProceduralQuests.BlueprintCost;
			bool hasRegular = regularItems.Count != 0;
			if (!canAffordPlan && !hasRegular)
			{
				rewardRetries--;
				rewardIndex--;
				continue;
			}
			List<InventoryInfo> source;
			if (!canAffordPlan)
			{
				source = regularItems;
			}
			else if (!hasRegular)
			{
				source = unknownPlans;
			}
			else if (r.NextDouble() < GameData.Instance.ConfigData.ProceduralQuests.BlueprintChance)
			{
				source = unknownPlans;
			}
			else
			{
				source = regularItems;
			}
			InventoryInfo reward = source[0];
			int sourceWeight = 0;
			for (int q = 0; q < source.Count; q++)
			{
				sourceWeight += source[q].Weight;
			}
			// Weighted pick that stops once the roll is no longer positive. With weights 2 and 3,
			// roll 3 picks the second entry and rolls 0 to 2 keep the first.
			int sourceRoll = r.Next(sourceWeight);
			for (int s = 0; s < source.Count && sourceRoll > 0; s++)
			{
				reward = source[s];
				sourceRoll -= source[s].Weight;
			}
			// Rejects a reward already chosen, whether it is the same entry or another entry with
			// the same item id; each rejection costs a retry.
			if (rewardItems.Contains(reward))
			{
				rewardRetries--;
				rewardIndex--;
				continue;
			}
			bool duplicate = false;
			for (int t = 0; t < rewardItems.Count; t++)
			{
				if (rewardItems[t].Item == reward.Item)
				{
					duplicate = true;
					break;
				}
			}
			if (duplicate)
			{
				rewardRetries--;
				rewardIndex--;
				continue;
			}
			rewardItems.Add(reward);
			// rewardCosts stays index-aligned with rewardItems so that the multiplier pass can
			// charge the right cost per item.
			if (source == regularItems)
			{
				rewardCosts.Add(reward.Multiplier);
				spentValue += reward.Multiplier;
			}
			else
			{
				rewardCosts.Add(GameData.Instance.ConfigData.ProceduralQuests.BlueprintCost);
				spentValue += GameData.Instance.ConfigData.ProceduralQuests.BlueprintCost;
			}
		}
		if (rewardItems.Count == 0)
		{
			return null;
		}
		// Plans are moved out so that they are never multiplied. The matching cost is removed at
		// the same index, and x is decremented to recheck the slot that shifted down.
		List<InventoryInfo> plans = new List<InventoryInfo>();
		for (int x = 0; x < rewardItems.Count; x++)
		{
			SocialSimulator.Data.BaseItem rewardBaseItem = SocialSimulator.Data.BaseItem.AllItemsById[rewardItems[x].Item];
			if (rewardBaseItem.Tags.Contains("Blueprint") || rewardBaseItem.Tags.Contains("Recipe"))
			{
				plans.Add(rewardItems[x]);
				rewardItems.RemoveAt(x);
				rewardCosts.RemoveAt(x);
				x--;
			}
		}
		List<int> rewardMultiples = new List<int>();
		for (int y = 0; y < rewardItems.Count; y++)
		{
			rewardMultiples.Add(1);
		}
		if (rewardItems.Count > 0)
		{
			// Spends leftover budget on extra copies of affordable items. For example, budget 6
			// with one item of cost 2 already spent 2 adds two copies, reaching 6 and a multiple
			// of 3, then stops when nothing is affordable.
			for (int z = 0; z < rewardValue - rewardMultiples.Count - plans.Count; z++)
			{
				List<int> affordable = new List<int>();
				for (int k = 0; k < rewardCosts.Count; k++)
				{
					if ((float)spentValue + (float)rewardCosts[k] <= (float)rewardValue)
					{
						affordable.Add(k);
					}
				}
				if (affordable.Count == 0)
				{
					break;
				}
				int index = affordable[r.Next(affordable.Count)];
				rewardMultiples[index]++;
				spentValue += rewardCosts[index];
			}
		}
		// Plans are appended after the regular items with a multiple of 1.
		for (int k = 0; k < plans.Count; k++)
		{
			rewardItems.Add(plans[k]);
			rewardMultiples.Add(1);
		}
		List<QuestReward> questRewards = new List<QuestReward>();
		List<bool> rewardCollected = new List<bool>();
		// Each reward's amount is its base amount times its multiple, and each gets an uncollected
		// flag.
		for (int k = 0; k < rewardItems.Count; k++)
		{
			questRewards.Add(new QuestReward
			{
				Item = new SocialSimulator.Data.StaticItem(SocialSimulator.Data.BaseItem.AllItemsById[rewardItems[k].Item]),
				Type = QuestRewardType.ITEM,
				Amount = rewardItems[k].Amount * rewardMultiples[k]
			});
			rewardCollected.Add(item: false);
		}
		string locationGroup = string.Empty;
		// Only LOST_ITEM quests get a location group; the caller stores it on the offer.
		if (randomQuest.Type == ProceduralQuestType.LOST_ITEM)
		{
			locationGroup = randomQuest.LocationGroup[r.Next(randomQuest.LocationGroup.Length)];
		}
		// Fallback texts are used when the template has no titles or descriptions.
		string title = "Collect stuff";
		if (randomQuest.Titles.Length != 0)
		{
			title = randomQuest.Titles[r.Next(randomQuest.Titles.Length)];
		}
		string description = "Help me find some things!";
		if (randomQuest.Descriptions.Length != 0)
		{
			description = randomQuest.Descriptions[r.Next(randomQuest.Descriptions.Length)];
		}
		List<string> tags = new List<string>();
		// For each condition table, the first matching row adds a STRING marker and its text.
		// QUEST_ITEM matches the first requirement's item name, which needs at least one
		// requirement, and LOCATION_GROUP matches the chosen group.
		if (randomQuest.ConditionToText.Length != 0)
		{
			for (int k = 0; k < randomQuest.ConditionToText.Length; k++)
			{
				ConditionToText conditionToText = randomQuest.ConditionToText[k];
				if (conditionToText.Type == TextCondition.QUEST_ITEM)
				{
					string itemName = requirements[0].Item.BaseItem.Name;
					int l = 0;
					while (l < conditionToText.Conditions.Length)
					{
						if (itemName == conditionToText.Conditions[l].Condition)
						{
							questTags.Add(global::QuestTags.STRING);
							tags.Add(conditionToText.Conditions[l].Text);
							break;
						}
						l++;
					}
				}
				else
				{
					if (conditionToText.Type != TextCondition.LOCATION_GROUP)
					{
						continue;
					}
					for (int m = 0; m < conditionToText.Conditions.Length; m++)
					{
						if (locationGroup == conditionToText.Conditions[m].Condition)
						{
							questTags.Add(global::QuestTags.STRING);
							tags.Add(conditionToText.Conditions[m].Text);
							break;
						}
					}
				}
			}
		}
		// BaseId is not set here, so procedural quests keep 0 and never match a unique quest's
		// non-repeat check.
		return new Tuple<Quest, string>(new Quest
		{
			AutoComplete = false,
			Description = description,
			QuestGiver = randomCharacter,
			GameOverOnFailure = false,
			QuestTags = questTags,
			Tags = tags,
			Read = false,
			Requirements = requirements,
			Status = QuestStatus.ACTIVE,
			RewardCollected = rewardCollected,
			Title = title,
			Rewards = questRewards,
			HideRewards = randomQuest.HideRewards,
			TurnInDialog = randomQuest.TurnInDialog,
			DiseaseQuest = (randomQuest.Type == ProceduralQuestType.SICK)
		}, locationGroup);
	}

	/// <summary>
	/// Resolves the giver in order: the character passed in, then the QuestInfo's fixed character,
	/// then a random non-player character that fits CharacterTags. Returns null only when that last
	/// pool is empty.
	/// </summary>
	internal static Quest CreateQuest(QuestInfo quest, SocialSimulator.Data.Character character = null)
	{
		if (character == null)
		{
			character = (((UnityEngine.Object)quest.Character == (UnityEngine.Object)null) ? null : GameData.Instance.FindCharacter(quest.Character));
		}
		if (character == null)
		{
			List<SocialSimulator.Data.Character> candidates = (from c in GameData.Instance.CurrentSimulation.Characters
				where c != GameData.Instance.PlayerCharacter
				select c).ToList();
			string[] characterTags = quest.CharacterTags;
			foreach (string tag in characterTags)
			{
				bool reverse = tag.StartsWith("!");
				string clippedTag = (reverse ? tag.Substring(1) : tag);
				// A plain tag keeps characters that have it, and a "!" tag keeps those that lack
				// it. Characters with no tag entry survive only negated tags.
				candidates = (from taggedCharacter in candidates
					where GameData.Instance.Tags.ContainsKey(taggedCharacter) ? ((GameData.Instance.Tags[taggedCharacter].Contains(clippedTag) ^ reverse) ? true : false) : reverse
					select taggedCharacter).ToList();
			}
			if (candidates.Count > 0)
			{
				character = candidates[GameData.Instance.r.Next(candidates.Count)];
			}
			else
			{
				return null;
			}
		}
		List<QuestRequirement> requirements = new List<QuestRequirement>();
		// InfoRequirement returns null for types it does not handle, and those are silently
		// dropped.
		foreach (QuestRequirementInfo requirementInfo in quest.Requirements)
		{
			QuestRequirement requirement = InfoRequirement(requirementInfo, character);
			if (requirement != null)
			{
				requirements.Add(requirement);
			}
		}
		// Each alternate set carries its own turn-in text and dialog with it.
		List<QuestRequirements> alternateRequirements = new List<QuestRequirements>();
		for (int i = 0; i < quest.AlternateRequirements.Length; i++)
		{
			List<QuestRequirement> alternateList = new List<QuestRequirement>();
			foreach (QuestRequirementInfo info in quest.AlternateRequirements[i].Infos)
			{
				QuestRequirement alternateRequirement = InfoRequirement(info, character);
				if (alternateRequirement != null)
				{
					alternateList.Add(alternateRequirement);
				}
			}
			alternateRequirements.Add(new QuestRequirements
			{
				TurnInText = quest.AlternateRequirements[i].TurnInText,
				TurnInDialog = quest.AlternateRequirements[i].TurnInDialog,
				Requirements = alternateList
			});
		}
		// RewardCollected gets one false per main reward, and BaseId records the config Id for the
		// non-repeat checks.
		return new Quest
		{
			Title = quest.Title,
			Description = quest.Description,
			QuestTags = quest.QuestTags.ToList(),
			Tags = new List<string>(),
			Requirements = requirements,
			AlternateRequirements = alternateRequirements,
			Rewards = (from reward in quest.Rewards
				select new QuestReward(reward)).ToList(),
			AlternateRewards = (from alternate in quest.AlternateRewards
				select (from reward in alternate.Rewards
					select new QuestReward(reward)).ToList()).ToArray(),
			UniqueSoldItems = quest.UniqueSoldItems.ToList(),
			Status = quest.Status,
			TimeUntilExpires = quest.TimeUntilExpires,
			QuestGiver = character,
			RewardCollected = (from reward in quest.Rewards
				select false).ToList(),
			GameOverOnFailure = quest.GameOverOnFailure,
			AutoComplete = quest.AutoComplete,
			TurnInText = quest.TurnInText,
			TurnInDialog = quest.TurnInDialog,
			HideRewards = quest.HideRewards,
			BaseId = quest.Id
		};
	}

	/// <summary>
	/// Turns one configured requirement into a runtime requirement for the given quest giver,
	/// choosing targets and starting progress by type; any type not listed returns null.
	/// </summary>
	private static QuestRequirement InfoRequirement(QuestRequirementInfo requirementInfo, SocialSimulator.Data.Character character)
	{
		if (requirementInfo.Type == QuestRequirementType.ITEM)
		{
			// An ItemId missing from AllItemsById leaves Item null.
			return new QuestRequirement
			{
				Type = requirementInfo.Type,
				Amount = requirementInfo.Amount,
				Item = (SocialSimulator.Data.BaseItem.AllItemsById.ContainsKey(requirementInfo.ItemId) ? new SocialSimulator.Data.StaticItem(SocialSimulator.Data.BaseItem.AllItemsById[requirementInfo.ItemId]) : null),
				Unlimited = requirementInfo.Unlimited
			};
		}
		// Talk, insult and gift progress starts at 0, with targets from the configured characters
		// that exist.
		if (requirementInfo.Type == QuestRequirementType.TALK || requirementInfo.Type == QuestRequirementType.INSULT || requirementInfo.Type == QuestRequirementType.GIFT)
		{
			List<SocialSimulator.Data.Character> characters = new List<SocialSimulator.Data.Character>();
			foreach (StartingCharacter characterInfo in requirementInfo.Characters)
			{
				// Each configured character that exists is added to the target list.
				SocialSimulator.Data.Character found = GameData.Instance.FindCharacter(characterInfo);
				if (found != null)
				{
					characters.Add(found);
				}
			}
			return new QuestRequirement
			{
				Type = requirementInfo.Type,
				Characters = characters,
				Tags = requirementInfo.CharacterTags,
				Amount = requirementInfo.Amount,
				CurrentAmount = 0,
				Description = requirementInfo.Description,
				Dialogs = requirementInfo.Dialogs,
				TalkedTo = new List<SocialSimulator.Data.Character>(),
				Scene = requirementInfo.Scene
			};
		}
		// MEET counts characters the player has already met, so progress carries over. Named
		// characters always count, and other met characters count only if their tags match and
		// slots remain after reserving one for each named character not yet met.
		if (requirementInfo.Type == QuestRequirementType.MEET)
		{
			List<SocialSimulator.Data.Character> characters = new List<SocialSimulator.Data.Character>();
			foreach (StartingCharacter characterInfo in requirementInfo.Characters)
			{
				SocialSimulator.Data.Character found = GameData.Instance.FindCharacter(characterInfo);
				if (found != null)
				{
					characters.Add(found);
				}
			}
			List<SocialSimulator.Data.Character> metCharacters = new List<SocialSimulator.Data.Character>();
			int metCount = 0;
			for (int i = 0; i < GameData.Instance.CurrentSimulation.MeetCharacters.Count; i++)
			{
				SocialSimulator.Data.Character met = GameData.Instance.CurrentSimulation.MeetCharacters[i];
				if (characters.Contains(met))
				{
					metCount++;
					metCharacters.Add(met);
				}
				else
				{
					// Open slots = Amount - metCount - named characters not yet met. For example,
					// Amount 3 with two named characters, none met, and metCount 0 leaves 1 slot
					// for a tag-matched stranger.
					if (requirementInfo.Amount - metCount - characters.Count + characters.Intersect(metCharacters).Count() <= 0)
					{
						continue;
					}
					bool matches = true;
					string[] characterTags = requirementInfo.CharacterTags;
					foreach (string tag in characterTags)
					{
						bool negated = tag.StartsWith("!");
						string clippedTag = (negated ? tag.Substring(1) : tag);
						// For a character with a tag entry, a plain tag must be present and a "!"
						// tag absent, or the character is not counted.
						if (!(GameData.Instance.Tags.ContainsKey(met) ? ((GameData.Instance.Tags[met].Contains(clippedTag) ^ !negated) ? true : false) : negated))
						{
							continue;
						}
						matches = false;
						break;
					}
					if (matches)
					{
						metCount++;
						metCharacters.Add(met);
					}
				}
			}
			return new QuestRequirement
			{
				Type = requirementInfo.Type,
				Tags = requirementInfo.CharacterTags,
				Amount = requirementInfo.Amount,
				Description = requirementInfo.Description,
				CurrentAmount = metCount,
				TalkedTo = metCharacters,
				Characters = characters,
				Scene = requirementInfo.Scene
			};
		}
		if (requirementInfo.Type == QuestRequirementType.PLACE)
		{
			return new QuestRequirement
			{
				Type = requirementInfo.Type,
				Tags = requirementInfo.CharacterTags,
				Amount = requirementInfo.Amount,
				Description = requirementInfo.Description,
				CurrentAmount = 0,
				TalkedTo = new List<SocialSimulator.Data.Character>(),
				Scene = requirementInfo.Scene
			};
		}
		// Target choice: a random eligible family member of the giver, otherwise their
		// highest-scored eligible relation, otherwise any eligible character. Targets stays empty
		// if none exist.
		if (requirementInfo.Type == QuestRequirementType.RELATIONSHIP)
		{
			List<SocialSimulator.Data.Character> targets = new List<SocialSimulator.Data.Character>();
			if (GameData.Instance.Family.ContainsKey(character))
			{
				List<Tuple<SocialSimulator.Data.Character, string>> family = (from c in GameData.Instance.Family[character]
					where !c.Item1.IsBaby() && !c.Item1.LivesOff && c.Item1 != GameData.Instance.PlayerCharacter && c.Item1.Type == SocialSimulator.Data.AnimalType.HUMAN
					select c).ToList();
				if (family.Count > 0)
				{
					SocialSimulator.Data.Character relative = family[GameData.Instance.r.Next(family.Count)].Item1;
					targets.Add(relative);
				}
			}
			if (targets.Count == 0 && GameData.Instance.AllRelationsScore.ContainsKey(character))
			{
				IEnumerable<KeyValuePair<SocialSimulator.Data.Character, int>> source = GameData.Instance.AllRelationsScore[character].Where((KeyValuePair<SocialSimulator.Data.Character, int> kvp) => kvp.Key != character && !kvp.Key.IsBaby() && !kvp.Key.LivesOff && kvp.Key != GameData.Instance.PlayerCharacter && kvp.Key.Type == SocialSimulator.Data.AnimalType.HUMAN);
				if (source.Count() > 0)
				{
					IOrderedEnumerable<KeyValuePair<SocialSimulator.Data.Character, int>> ordered = source.OrderByDescending((KeyValuePair<SocialSimulator.Data.Character, int> kvp) => kvp.Value);
					targets.Add(ordered.FirstOrDefault().Key);
				}
			}
			if (targets.Count == 0)
			{
				List<SocialSimulator.Data.Character> others = (from c in GameData.Instance.CurrentSimulation.Characters
					where c != character && !c.IsBaby() && !c.LivesOff && c != GameData.Instance.PlayerCharacter && c.Type == SocialSimulator.Data.AnimalType.HUMAN
					select c).ToList();
				if (others.Count > 0)
				{
					SocialSimulator.Data.Character other = others[GameData.Instance.r.Next(others.Count)];
					targets.Add(other);
				}
			}
			return new QuestRequirement
			{
				Type = requirementInfo.Type,
				Tags = requirementInfo.CharacterTags,
				Amount = requirementInfo.Amount,
				Description = requirementInfo.Description,
				CurrentAmount = 0,
				Characters = targets,
				Scene = requirementInfo.Scene
			};
		}
		if (requirementInfo.Type == QuestRequirementType.TURN_IN)
		{
			return new QuestRequirement
			{
				Type = requirementInfo.Type,
				Tags = requirementInfo.CharacterTags,
				Amount = requirementInfo.Amount,
				Description = requirementInfo.Description,
				CurrentAmount = 0,
				TalkedTo = new List<SocialSimulator.Data.Character>(),
				Scene = requirementInfo.Scene
			};
		}
		// STATUS stores the stat name in Tags, and CheckQuestComplete reads it as Tags[0].
		if (requirementInfo.Type == QuestRequirementType.STATUS)
		{
			return new QuestRequirement
			{
				Type = requirementInfo.Type,
				Tags = requirementInfo.CharacterTags,
				Amount = requirementInfo.Amount,
				Description = requirementInfo.Description,
				CurrentAmount = 0,
				Scene = requirementInfo.Scene
			};
		}
		return null;
	}

	internal static void AddQuest(Quest quest)
	{
		GameData.Instance.Quests.Add(quest);
		AddQuestItems(quest);
	}

	/// <summary>
	/// For each unique sold item, only the first character whose tags match is used. If that
	/// character has a profession, one unit is added to the profession's shop inventory; the search
	/// stops at that character either way.
	/// </summary>
	internal static void AddQuestItems(Quest quest)
	{
		if (quest.UniqueSoldItems != null && quest.UniqueSoldItems.Count > 0)
		{
			for (int i = 0; i < quest.UniqueSoldItems.Count; i++)
			{
				for (int j = 0; j < GameData.Instance.CurrentSimulation.Characters.Count; j++)
				{
					SocialSimulator.Data.Character character = GameData.Instance.CurrentSimulation.Characters[j];
					if (!GameData.Instance.Tags.ContainsKey(character) || !GameData.TagsMatch(quest.UniqueSoldItems[i].Tags, GameData.Instance.Tags[character]))
					{
						continue;
					}
					if (GameData.Instance.Professions.ContainsKey(character))
					{
						Dictionary<SocialSimulator.Data.StaticItem, int> inventory = GameData.Instance.ProfessionData[GameData.Instance.Professions[character]].Inventory;
						SocialSimulator.Data.StaticItem soldItem = new SocialSimulator.Data.StaticItem(SocialSimulator.Data.BaseItem.AllItemsById[quest.UniqueSoldItems[i].Item]);
						if (!inventory.ContainsKey(soldItem))
						{
							inventory[soldItem] = 0;
						}
						inventory[soldItem]++;
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// Creates the quest and activates it. A LocationGroup spawns a fixed base entity at a random
	/// destination of that group, carrying the first requirement's ItemId as "CollectItem", and
	/// quest id 20 also calls GiveMermaidQuestItem.
	/// </summary>
	internal static Quest AddQuest(QuestInfo quest, SocialSimulator.Data.Character c = null)
	{
		Quest created = CreateQuest(quest, c);
		if (created == null)
		{
			return null;
		}
		AddQuest(created);
		if (!string.IsNullOrEmpty(quest.LocationGroup))
		{
			UnityDestination[] destinations = ScheduleSlot.FindLocationGroupDestinations(quest.LocationGroup);
			UnityDestination destination = destinations[new System.Random().Next(destinations.Length)];
			GameData.Instance.CurrentSimulation.AddEntity(new SocialSimulator.Data.Entity(SocialSimulator.Data.BaseEntity.BaseEntityById[8010L])
			{
				Destination = destination,
				EntityState = new SocialSimulator.Data.EntityState(SocialSimulator.Data.BaseEntity.BaseEntityById[8010L], new Dictionary<string, long> { 
				{
					"CollectItem",
					quest.Requirements[0].ItemId
				} }, null, GameData.Instance.PlayerCharacter)
			});
		}
		if (quest.Id == 20)
		{
			GameData.Instance.GiveMermaidQuestItem();
		}
		return created;
	}

	/// <summary>
	/// Sends the quest by mail as an offer. QuestLength comes from the configured expiry and
	/// DaysLeft is drawn from the board stay range.
	/// </summary>
	internal static Quest AddMailQuest(QuestInfo quest, SocialSimulator.Data.Character c = null)
	{
		Quest created = CreateQuest(quest, c);
		if (created == null)
		{
			return null;
		}
		GameData.Instance.Mail.Add(new Mail
		{
			Quest = new BoardQuest
			{
				Quest = created,
				CannotReject = quest.CannotReject,
				LocationGroup = quest.LocationGroup,
				QuestLength = quest.TimeUntilExpires,
				DaysLeft = GameData.Instance.ConfigData.ProceduralQuests.MinBoardStay + GameData.Instance.r.Next(GameData.Instance.ConfigData.ProceduralQuests.MaxBoardStay - GameData.Instance.ConfigData.ProceduralQuests.MinBoardStay + 1)
			}
		});
		return created;
	}

	/// <summary>
	/// Unlike procedural board offers, this offer sets no DaysLeft and keeps the default.
	/// </summary>
	internal static Quest AddBoardQuest(QuestInfo quest, SocialSimulator.Data.Character c = null)
	{
		Quest created = CreateQuest(quest, c);
		if (created == null)
		{
			return null;
		}
		GameData.Instance.BoardQuests.Add(new BoardQuest
		{
			Quest = created,
			CannotReject = quest.CannotReject,
			LocationGroup = quest.LocationGroup,
			QuestLength = quest.TimeUntilExpires
		});
		GameData.Instance.BoardNew = true;
		return created;
	}

	/// <summary>
	/// Adds the quest as a people offer, with no DaysLeft set and without raising BoardNew.
	/// </summary>
	internal static Quest AddPeopleQuest(QuestInfo quest, SocialSimulator.Data.Character c = null)
	{
		Quest created = CreateQuest(quest, c);
		if (created == null)
		{
			return null;
		}
		GameData.Instance.PeopleQuests.Add(new BoardQuest
		{
			Quest = created,
			CannotReject = quest.CannotReject,
			LocationGroup = quest.LocationGroup,
			QuestLength = quest.TimeUntilExpires
		});
		return created;
	}

	/// <summary>
	/// Activates every quest listed in ConfigData.StartingQuests through AddQuest(QuestInfo); a
	/// quest whose giver cannot be resolved is skipped.
	/// </summary>
	internal static void AddQuests(QuestInfo[] quests)
	{
		QuestInfo[] startingQuests = GameData.Instance.ConfigData.StartingQuests.Quests;
		foreach (QuestInfo quest in startingQuests)
		{
			AddQuest(quest);
		}
	}
}
