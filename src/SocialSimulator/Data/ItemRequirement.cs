/*
 * Describes one required item by tag or id, with quantity, target and extra conditions.
 */
using System.Collections.Generic;

namespace SocialSimulator.Data
{
    public struct ItemRequirement
    {
        public string Tag;
        public long Id;
        public int Quantity;
        public int Target;
        public List<Conditional> Requirements;
    }
}
