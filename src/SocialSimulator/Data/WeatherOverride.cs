/*
 * Serializable pairing of a flagged set of weekdays with a weather type.
 */
using System;

namespace SocialSimulator.Data
{
    [Serializable]
    public class WeatherOverride
    {
        public FLAGGED_DAY_OF_WEEK DaysOfWeek;
        public WeatherType Weather;
    }
}
