/*
 * Lists nine ways to apply a change, numbered zero to eight from ADD.
 */
namespace SocialSimulator.Data
{
    public enum ChangeType
    {
        ADD = 0,
        SET,
        RANDOM,
        PERK_ADD_RANDOM,
        PERK_MULTIPLY_RANDOM,
        BLESSING_ADD_RANDOM,
        BLESSING_MULTIPLY_RANDOM,
        RESET,
        PERCENT_MULTIPLY_RANDOM,
    }
}
