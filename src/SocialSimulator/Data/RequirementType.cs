/*
 * Has only TIME at zero, which is also the default value.
 */
namespace SocialSimulator.Data
{
    public enum RequirementType
    {
        TIME = 0,
    }
}
