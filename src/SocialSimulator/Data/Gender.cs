/*
 * Lists three genders; a default Gender value is FEMALE, at zero.
 */
namespace SocialSimulator.Data
{
    public enum Gender
    {
        FEMALE = 0,
        MALE,
        NB,
    }
}
