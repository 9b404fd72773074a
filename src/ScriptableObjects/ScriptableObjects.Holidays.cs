/*
 * Serializable holiday entry keyed by day of year, with title, hours text, description, icon and
 * hour fragments.
 */
using System;
using UnityEngine;

namespace ScriptableObjects
{
	[Serializable]
	public class Holiday
	{
		public string Name;

		public int DayOfYear;

		public string Title;

		public string Hours;

		public string Description;

		public Sprite Icon;

		public HolidayHoursFragment[] HoursValue;
	}
}
