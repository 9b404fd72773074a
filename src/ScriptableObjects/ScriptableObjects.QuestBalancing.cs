/*
 * Quest balancing data: each QuestBalance pairs a QuestNum with requirement and reward tiers. Each
 * tier sets UpperCost, Max, NumPer, Multiplier and the ChangeNumPer options. The asset links the
 * balances to a ProceduralQuests asset.
 */
using System;
using UnityEngine;

namespace ScriptableObjects
{
	[Serializable]
	public class QuestBalanceTier
	{
		public int UpperCost;

		public int Max;

		public int NumPer;

		public int Multiplier;

		public bool ChangeNumPer;

		public int MaxNumPer;

		public bool ChangeNumPerByMax;
	}

	[Serializable]
	public class QuestBalance
	{
		public int QuestNum;

		public QuestBalanceTier[] Requirements;

		public QuestBalanceTier[] Rewards;
	}

	[CreateAssetMenuAttribute(fileName = "QuestBalancing", menuName = "ScriptableObjects/QuestBalancing", order = 1)]
	public class QuestBalancing : ScriptableObject
	{
		public ProceduralQuests Quests;

		public QuestBalance[] Balances;
	}
}
