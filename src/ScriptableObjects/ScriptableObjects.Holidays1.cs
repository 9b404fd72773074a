/*
 * Asset listing all Holiday entries. Market days, weddings and funerals are not Holiday entries;
 * each has its own title, hours text, description, icon and hour fragments. It also holds one icon
 * for dates.
 */
using UnityEngine;

namespace ScriptableObjects
{
	[CreateAssetMenuAttribute(fileName = "Holidays", menuName = "ScriptableObjects/Holidays", order = 1)]
	public class Holidays : ScriptableObject
	{
		public Holiday[] All;

		public string MarketDayTitle;

		public string MarketDayHours;

		public string MarketDayDescription;

		public Sprite MarketDayIcon;

		public HolidayHoursFragment[] MarketDayHoursValue;

		public string WeddingTitle;

		public string WeddingHours;

		public string WeddingDescription;

		public Sprite WeddingIcon;

		public HolidayHoursFragment[] WeddingHoursValue;

		public string FuneralTitle;

		public string FuneralHours;

		public string FuneralDescription;

		public Sprite FuneralIcon;

		public HolidayHoursFragment[] FuneralHoursValue;

		public Sprite DateIcon;
	}
}
