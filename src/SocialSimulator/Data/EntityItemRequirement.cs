/*
 * Names one required item by its item Id.
 */
namespace SocialSimulator.Data
{
    public class EntityItemRequirement
    {
        public long ItemId;
    }
}
