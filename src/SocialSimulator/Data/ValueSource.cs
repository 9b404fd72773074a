/*
 * Two value sources; a default ValueSource is STATIC, at zero.
 */
namespace SocialSimulator.Data
{
    public enum ValueSource
    {
        STATIC = 0,
        VARIABLE,
    }
}
