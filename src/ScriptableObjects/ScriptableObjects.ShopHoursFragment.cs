/*
 * A set of days with a Start and End time for shop hours.
 */
using System;

namespace ScriptableObjects
{
	[Serializable]
	public class ShopHoursFragment
	{
		public SocialSimulator.Data.FLAGGED_DAY_OF_WEEK Days;

		public long Start;

		public long End;
	}
}
