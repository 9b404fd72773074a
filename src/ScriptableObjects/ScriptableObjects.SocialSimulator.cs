/*
 * Holiday hour spans with Start and End, and a list of spans tied to a holiday name.
 */
using System;

namespace ScriptableObjects
{
	[Serializable]
	public class HolidayHoursFragment
	{
		public long Start;

		public long End;
	}

	[Serializable]
	public class HolidayHours
	{
		public string Holiday;

		public HolidayHoursFragment[] Frag;
	}
}
