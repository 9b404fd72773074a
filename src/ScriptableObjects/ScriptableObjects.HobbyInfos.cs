/*
 * Serializable hobby entry with a tag, location groups, a start and end time, a stay range,
 * per-weather chances, an inventory and a display name.
 */
using System;
using UnityEngine;

namespace ScriptableObjects
{
	[Serializable]
	public class HobbyInfo
	{
		public string Tag;

		public string[] LocationGroups;

		public long StartTime;

		public long EndTime;

		public long MinStay;

		public long MaxStay;

		public double[] WeatherChance;

		public ProfessionInventory Inventory;

		public string DisplayName;
	}
}
