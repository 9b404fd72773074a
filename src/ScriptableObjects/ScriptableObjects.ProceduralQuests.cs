/*
 * Describes procedural quest templates and the asset that sets how many are offered. ItemPool
 * groups an inventory, seasonal inventories, character tags and a weight. ProceduralQuestInfo
 * combines item pools (Pools and Rewards) with titles, descriptions, condition-dependent texts,
 * flags for mail, board, person and ghost delivery, and day and relationship limits.
 * ProceduralQuests holds all templates, min and max counts and stays for board, people, mail and
 * ghost quests, and a blueprint chance and cost.
 */
using System;
using UnityEngine;

namespace ScriptableObjects
{
	[Serializable]
	public class ItemPool
	{
		/// <summary>
		/// Returns the Items asset's name, or the default type name when Items is null, so a pool
		/// without an inventory still prints.
		/// </summary>
		public override string ToString()
		{
			if (!(this.Items != null))
			{
				return base.ToString();
			}
			return this.Items.name;
		}

		public string[] CharacterTags;

		public StartingInventory Items;

		public StartingInventory[] SeasonalItems;

		public int Weight;
	}

	[Serializable]
	public class ConditionToText
	{
		/// <summary>
		/// Selects which TextCondition this group of condition and text pairs applies to.
		/// </summary>
		public TextCondition Type;

		public ConditionText[] Conditions;
	}

	[Serializable]
	public class ConditionText
	{
		public string Condition;

		[TextArea(15, 20)]
		public string Text;
	}

	[Serializable]
	public class ProceduralQuestInfo
	{
		public string Name;

		public string LocId;

		public ProceduralQuestType Type;

		public int Weight;

		public bool CanMail;

		public bool CanBoard;

		public bool CanPerson;

		public bool CanGhost;

		public string[] Titles;

		public string[] Descriptions;

		public ConditionToText[] ConditionToText;

		public bool Repeats;

		public long Id;

		public string[] CharacterTags;

		public int MinRequirements;

		public int MaxRequirements;

		public ItemPool[] Pools;

		public bool HideRewards;

		public int MinUniqueRewards;

		public int MaxUniqueRewards;

		public ItemPool[] Rewards;

		/// <summary>
		/// Starts at 1f on new entries rather than 0.
		/// </summary>
		public float RewardMultiplier = 1f;

		public int MinDays;

		public int MaxDays;

		public string[] LocationGroup;

		public string TurnInDialog;

		public int MinRelationship;
	}

	[CreateAssetMenuAttribute(fileName = "ProceduralQuests", menuName = "ScriptableObjects/ProceduralQuests", order = 1)]
	[Serializable]
	public class ProceduralQuests : ScriptableObject
	{
		public int MinBoardQuests;

		public int MaxBoardQuests;

		public int MinPeopleQuests;

		public int MaxPeopleQuests;

		public int MinBoardStay;

		public int MaxBoardStay;

		public int MinPeopleStay;

		public int MaxPeopleStay;

		public ProceduralQuestInfo[] Quests;

		public int MinMailQuests;

		public int MaxMailQuests;

		public int MinMailStay;

		public int MaxMailStay;

		public int MinOtherMail;

		public int MaxOtherMail;

		public int MinGhostQuests;

		public int MaxGhostQuests;

		public float BlueprintChance;

		public int BlueprintCost;
	}
}
