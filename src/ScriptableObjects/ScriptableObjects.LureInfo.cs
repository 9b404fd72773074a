/*
 * Maps a lure item id to Fish inventories, each paired with an integer multiplier.
 */
using System;

namespace ScriptableObjects
{
	[Serializable]
	public class LureInfoPiece
	{
		public StartingInventory Fish;

		public int Multiplier;
	}

	[Serializable]
	public class LureInfo
	{
		public long ItemId;

		public LureInfoPiece[] All;
	}
}
