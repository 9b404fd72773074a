/*
 * Equality and ordering rules for StaticItem, each available as a shared Singleton instance.
 * Equality needs the same BaseItem and identical status entries. Both orderings group items by
 * base item Id ascending. Within a group, one puts fresher items first; the other puts higher
 * quality first and breaks ties on freshness. A missing status counts as 0.
 */
using System.Collections.Generic;
using System.Linq;

namespace SocialSimulator.Data
{
    public class ItemComparer : IEqualityComparer<StaticItem>
    {
        public static ItemComparer Singleton = new ItemComparer();

        /// <summary>
        /// Adds one hash per status entry, so entry order does not matter and items that Equals
        /// accepts hash alike.
        /// </summary>
        public int GetHashCode(StaticItem i)
        {
            var statusHash = 0;
            foreach (var status in i.Status)
            {
                statusHash += status.Key.GetHashCode() | status.Value.GetHashCode();
            }
            return i.BaseItem.GetHashCode() + statusHash;
        }

        public bool Equals(StaticItem x, StaticItem y)
        {
            if (x == y) return true;

            // Equal counts plus no entry of x missing from y means both hold the same key and
            // value pairs.
            return x.BaseItem == y.BaseItem && x.Status.Count == y.Status.Count && !x.Status.Except(y.Status).Any();
        }
    }

    public class FreshnessComparer : IComparer<StaticItem>
    {
        public static FreshnessComparer Singleton = new FreshnessComparer();

        public int Compare(StaticItem x, StaticItem y)
        {
            if (x.BaseItem.Id != y.BaseItem.Id)
            {
                return x.BaseItem.Id.CompareTo(y.BaseItem.Id);
            }
            var xFreshness = x.Status.ContainsKey("Freshness") ? x.Status["Freshness"] : 0;
            var yFreshness = y.Status.ContainsKey("Freshness") ? y.Status["Freshness"] : 0;
            // Negated so that higher freshness sorts first: freshness 5 against 3 yields a
            // negative result, putting x first.
            return -xFreshness.CompareTo(yFreshness);
        }
    }

    public class QualityAndFreshnessComparer : IComparer<StaticItem>
    {
        public static QualityAndFreshnessComparer Singleton = new QualityAndFreshnessComparer();
        public int Compare(StaticItem x, StaticItem y)
        {
            if (x.BaseItem.Id != y.BaseItem.Id)
            {
                return x.BaseItem.Id.CompareTo(y.BaseItem.Id);
            }

            var xQuality = x.Status.ContainsKey("Quality") ? x.Status["Quality"] : 0;
            var yQuality = y.Status.ContainsKey("Quality") ? y.Status["Quality"] : 0;
            // Freshness decides only when quality is equal: quality 2 and 2 with freshness 7 and 4
            // puts the first item first.
            if (xQuality == yQuality)
            {
                xQuality = x.Status.ContainsKey("Freshness") ? x.Status["Freshness"] : 0;
                yQuality = y.Status.ContainsKey("Freshness") ? y.Status["Freshness"] : 0;
            }
            return -xQuality.CompareTo(yQuality);
        }
    }
}
