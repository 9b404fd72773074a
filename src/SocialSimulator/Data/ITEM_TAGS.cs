/*
 * Gives each tag its own bit, so SPANISH_MALE | FRENCH_PLURAL is 18.
 */
namespace SocialSimulator.Data
{
    public enum ITEM_TAGS
    {
        SPANISH_FEMALE = 1 << 0,
        SPANISH_MALE = 1 << 1,
        FRENCH_FEMALE = 1 << 2,
        FRENCH_MALE = 1 << 3,
        FRENCH_PLURAL = 1 << 4,
    }
}
