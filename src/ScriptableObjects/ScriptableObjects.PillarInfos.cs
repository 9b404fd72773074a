/*
 * Defines pillar requirements: a type, an IsId flag with an Id and Tags, a total, a description, a
 * ratio and a gold-quality flag. A pillar groups requirements with an entity id, title and
 * achievement. The PillarInfos asset holds all pillars, a mana reward and ghost settings: a
 * special ghost, starting and per-day counts, visit and total time ranges, start and end times and
 * a backer chance.
 */
using System;
using UnityEngine;

namespace ScriptableObjects
{
	[Serializable]
	public class PillarRequirement
	{
		public PillarRequirementType Type;

		public bool IsId;

		public long Id;

		public string[] Tags;

		public int Total;

		public string Description;

		public float Ratio;

		public bool GoldQuality;
	}

	[Serializable]
	public class PillarInfo
	{
		public PillarRequirement[] Requirements;

		public long EntityId;

		public string Title;

		public Achievement Achievement;
	}

	[CreateAssetMenuAttribute(fileName = "PillarInfos", menuName = "ScriptableObjects/PillarInfos", order = 1)]
	public class PillarInfos : ScriptableObject
	{
		public PillarInfo[] All;

		public int ManaReward;

		public StartingCharacter SpecialGhost;

		public int StartingGhosts;

		public int GhostsPerDay;

		public long GhostVisitTimeMin;

		public long GhostVisitTimeMax;

		public long GhostTotalTimeMin;

		public long GhostTotalTimeMax;

		public long GhostStartTime;

		public long GhostEndTime;

		/// <summary>
		/// New assets start at 0.25f instead of zero.
		/// </summary>
		public float BackerGhostChance = 0.25f;
	}
}
