/*
 * Describes one change to an entity as a value type; a default instance leaves all three
 * collections null and TypeChange zero.
 */
using System.Collections.Generic;

namespace SocialSimulator.Data
{
    public struct EntityChange
    {
        public Dictionary<string, System.Tuple<ChangeType, ValueOrSource>> StatusChange;
        /// <summary>
        /// A list of pairs rather than a dictionary, so the same int key may appear more than once.
        /// </summary>
        public List<KeyValuePair<int, ValueOrSource>> InventoryChange;
        public List<ValueOrSource> RecipeLearned;
        public long TypeChange;
        public bool InventoryTribute;
    }
}
