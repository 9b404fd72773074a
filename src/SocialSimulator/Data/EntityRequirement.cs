/*
 * Describes what an entity must match: tags, a type, status entries and a plot type; default
 * collections are null.
 */
using System.Collections.Generic;

namespace SocialSimulator.Data
{
    public struct EntityRequirement
    {
        public List<string> EntityTags;
        public long EntityType;
        public Dictionary<string, System.Tuple<bool, long>> EntityStatus;
        public PlotType PlotType;
    }
}
