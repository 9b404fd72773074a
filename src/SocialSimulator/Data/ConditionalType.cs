/*
 * Lists nine kinds of condition, numbered zero to eight starting at STATUS.
 */
namespace SocialSimulator.Data
{
    public enum ConditionalType
    {
        STATUS = 0,
        TIME,
        WEATHER,
        SEASON,
        RANDOM,
        PERK,
        PERK_RANDOM,
        BLESSING,
        BLESSING_RANDOM,
    }
}
