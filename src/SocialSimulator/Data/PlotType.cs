/*
 * ANY is zero and is the default value; the other members are single bits.
 */
namespace SocialSimulator.Data
{
    public enum PlotType
    {
        ANY = 0,
        NONE = 1 << 0,
        DEFAULT = 1 << 1,
        OTHER = 1 << 2,
    }
}
