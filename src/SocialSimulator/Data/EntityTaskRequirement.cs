/*
 * Pairs a task Id with the item and status requirements listed for it.
 */
using System;
using System.Collections.Generic;

namespace SocialSimulator.Data
{
    public class EntityTaskRequirement
    {
        public List<EntityItemRequirement> ItemRequirements;
        public Dictionary<string, Tuple<bool, long>> StatusRequirements;
        public long TaskId;
    }
}
