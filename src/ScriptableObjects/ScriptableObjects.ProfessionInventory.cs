/*
 * Serializable pieces of a profession inventory. Each piece has a name, type, season, holiday and
 * days of week, and holds item lists. Each list combines item infos with a chance, starting and
 * once-collected inventories and item limits. The ProfessionInventory asset holds the pieces and
 * an AllowBlueprints flag.
 */
using System;
using UnityEngine;

namespace ScriptableObjects
{
	[Serializable]
	public class BaseStat
	{
		public string Name;

		public long Value;
	}

	[Serializable]
	public class InventoryItemInfo
	{
		public long Id;

		public bool Seasonal;

		public int Quality;

		public bool NotGold;

		/// <summary>
		/// Chance, Lowest and Highest start as one-element arrays holding 1.0, 1 and 1, and
		/// RandomQuality starts true, so new entries are filled in.
		/// </summary>
		public double[] Chance = new double[] { 1.0 };

		public int[] Lowest = new int[] { 1 };

		public int[] Highest = new int[] { 1 };

		public bool RandomQuality = true;
	}

	[Serializable]
	public class ItemList
	{
		public InventoryItemInfo[] Infos;

		/// <summary>
		/// Starts at 1 on new lists rather than 0.
		/// </summary>
		public int Chance = 1;

		public StartingInventory Items;

		public StartingInventory OnceCollected;

		public int MaxItems;

		public int RepeatItems;
	}

	[Serializable]
	public class ProfessionInventoryPiece
	{
		public string Name;

		public ProfessionInventoryPieceType Type;

		public int Season;

		public string Holiday;

		public ItemList[] List;

		public SocialSimulator.Data.FLAGGED_DAY_OF_WEEK DaysOfWeek;
	}

	[CreateAssetMenuAttribute(fileName = "ProfessionInventory", menuName = "ScriptableObjects/ProfessionInventory", order = 1)]
	public class ProfessionInventory : ScriptableObject
	{
		public ProfessionInventoryPiece[] Pieces;

		public bool AllowBlueprints;
	}
}
