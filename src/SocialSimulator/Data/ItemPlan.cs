/*
 * Groups an item, a count, an acquisition time and an id.
 */
namespace SocialSimulator.Data
{
    internal struct ItemPlan
    {
        public StaticItem Item;
        public int Count;
        public FarmTime AcquiredTime;
        public long Id;
    }
}
