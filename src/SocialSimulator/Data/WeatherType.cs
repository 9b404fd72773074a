/*
 * Six weather kinds numbered zero to five; the default is CLEAR_SKIES.
 */
namespace SocialSimulator.Data
{
    public enum WeatherType
    {
        CLEAR_SKIES = 0,
        PARTIALLY_CLOUDY,
        CLOUDY,
        RAIN,
        FOGGY,
        STORMY
    }
}
