/*
 * Gives item gender fixed bit values, so FEMALE | VOWEL is 9.
 */
namespace SocialSimulator.Data
{
    public enum ItemGender
    {
        NONE = 0,
        FEMALE = 1,
        MALE = 2,
        PLURAL = 4,
        VOWEL = 8,
    }
}
