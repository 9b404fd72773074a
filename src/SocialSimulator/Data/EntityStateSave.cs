/*
 * Saved entity state. Owner is an index into the character list, -1 for none, and Inventory maps
 * each slot to saved items with counts.
 */
using System.Collections.Generic;

namespace SocialSimulator.Data
{
    public class EntityStateSave
    {
        public long BaseId;
        public Dictionary<string, long> Status;
        public Dictionary<int, KeyValuePair<ItemSave, int>[]> Inventory;
        public int Owner;
        public int Plot;
    }
}
