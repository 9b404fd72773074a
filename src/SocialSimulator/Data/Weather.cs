/*
 * Maps weather types to display names; the static constructor fills the table once, before Weather
 * is first used.
 */
using System.Collections.Generic;

namespace SocialSimulator.Data
{
    public class Weather
    {
        public static Dictionary<WeatherType, string> WeatherNames;

        static Weather() 
        {
            // A WeatherType not listed here throws KeyNotFoundException on an indexer lookup.
            WeatherNames = new Dictionary<WeatherType, string>() {
                { WeatherType.CLEAR_SKIES, "Clear Skies" },
                { WeatherType.PARTIALLY_CLOUDY, "Partially Cloudy" },
                { WeatherType.CLOUDY, "Cloudy" },
                { WeatherType.RAIN, "Rain" },
                { WeatherType.FOGGY, "Fog" },
                { WeatherType.STORMY, "Stormy" } };
        }
    }
}
