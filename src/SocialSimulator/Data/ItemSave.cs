/*
 * Captures an item's base id and status entries for saving, from either a StaticItem or an Item
 * through Create, and both paths copy the same two parts.
 */
using System.Collections.Generic;
using System.Linq;

namespace SocialSimulator.Data
{
    public class ItemSave
    {
        public long BaseItemId;
        public List<KeyValuePair<string, long>> Status;

        /// <summary>
        /// Leaves BaseItemId at 0 and Status null, and only the private constructors fill them.
        /// </summary>
        public ItemSave()
        {
        }

        private ItemSave(StaticItem staticItem)
        {
            this.BaseItemId = staticItem.BaseItem.Id;
            // Select with ToList builds a new list, so later edits to the source status do not
            // alter this save.
            this.Status = staticItem.Status.Select(kvp2 => new KeyValuePair<string, long>(kvp2.Key, kvp2.Value)).ToList();
        }

        private ItemSave(Item item)
        {
            this.BaseItemId = item.BaseItem.Id;
            this.Status = item.Status.Select(kvp2 => new KeyValuePair<string, long>(kvp2.Key, kvp2.Value)).ToList();
        }

        public static ItemSave Create(StaticItem item)
        {
            // Null input returns null instead of throwing.
            if (item == null)
            {
                return null;
            }
            return new ItemSave(item);
        }

        public static ItemSave Create(Item item)
        {
            if (item == null)
            {
                return null;
            }
            return new ItemSave(item);
        }
    }
}
