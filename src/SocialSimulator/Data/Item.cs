/*
 * Models items as a shared BaseItem definition plus a per-instance map of named stat values. Item
 * is the mutable form whose Status can be edited after creation, while StaticItem exposes its
 * Status read-only, compares by value and hashes consistently with that comparison, so it can
 * serve as a dictionary key. BaseItem holds the definition data and a static registry by Id, which
 * must be filled through AddItem before a StaticItem is built from an ItemSave. Display text and
 * grammatical gender are resolved through GameData lookups keyed by values from the definition.
 */
using Newtonsoft.Json;

using System;
using System.Collections.Generic;

using System.Linq;
using UnityEngine;

namespace SocialSimulator.Data
{
    public class Item
    {
        /// <summary>
        /// Reference to <c>BaseItem</c> of this item.
        /// </summary>
        public BaseItem BaseItem;

        /// <summary>
        /// Collection of modifiers to the base stats.
        /// </summary>
        public Dictionary<string, long> Status = new Dictionary<string, long>();

        /// <summary>
        /// Copy of this Item.
        /// </summary>
        internal Item Clone()
        {
            // The Status dictionary is rebuilt entry by entry so edits to the copy do not reach
            // the original, while BaseItem stays the same shared reference.
            return new Item() {
                BaseItem = BaseItem,
                Status = Status.ToDictionary(
                    entry => entry.Key,
                    entry => entry.Value
                )
            };
        }

        public override bool Equals(object obj)
        {
            if (!(obj is Item)) return false;
            Item item = (Item)obj;
            // BaseItem is compared by reference. Equal counts plus every entry of the other item
            // being found here with the same value means the two maps hold exactly the same pairs.
            if (item.BaseItem != BaseItem) return false;
            if (item.Status.Count != Status.Count) return false;
            foreach (KeyValuePair<string, long> keyValuePair in item.Status)
            {
                if (!Status.ContainsKey(keyValuePair.Key) || Status[keyValuePair.Key] != keyValuePair.Value) return false;
            }
            return true;
        }
    }

    public class StaticItem
    {
        /// <summary>
        /// Reference to the base <c>Item</c> of this item.
        /// </summary>
        public BaseItem BaseItem { get; private set; }

        /// <summary>
        /// Status of the item.
        /// i.e. "Vanilla Ice Cream", which is the BaseItem, would have a Status variable that is (<c>{"flavor": 1, "size": 2}</c>).
        /// </summary>
        public IReadOnlyDictionary<string, long> Status { get; private set; }

        /// <summary>
        /// Creates a new <c>StaticItem</c> and populates its dictionary based on BaseItem's BaseStats.
        /// </summary>
        /// <param name="baseItem">The BaseItem this StaticItem is based off of.</param>
        public StaticItem(BaseItem baseItem, Dictionary<string, long> status = null)
        {
            BaseItem = baseItem;
            // With no status given, the item starts from the definition's BaseStats; a non-null
            // status, even an empty one, replaces them entirely.
            if (status == null)
            {
                if (baseItem.BaseStats == null || baseItem.BaseStats.Count == 0)
                    Status = new IReadOnlyDictionary<string, long>();
                else
                    Status = new IReadOnlyDictionary<string, long>(baseItem.BaseStats);
            }
            else
            {
                Status = new IReadOnlyDictionary<string, long>(status);
            }
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException if the saved BaseItemId was never
        /// registered through AddItem.
        /// </summary>
        public StaticItem(ItemSave itemSave) :
            this(BaseItem.AllItemsById[itemSave.BaseItemId],
                 itemSave.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value)) { }

        internal StaticItem Clone()
        {
            return new StaticItem(BaseItem, Status.ToDictionary(entry => entry.Key, entry => entry.Value));
        }

        public override string ToString()
        {
            // Renders the name followed by the stats in braces, separated by spaces, in dictionary
            // enumeration order; a name Cream with flavor 1 and size 2 gives Cream{flavor: 1 size:
            // 2}, and with no stats just Cream.
            string output = BaseItem.Name;
            if (Status.Count > 0) {
                bool first = true;
                output += "{";
                foreach (KeyValuePair<string, long> keyValuePair in Status)
                {
                    if (!first) {
                        output += " ";
                    }
                    first = false;
                    output += keyValuePair.Key + ": " + keyValuePair.Value.ToString();
                }
                output += "}";
            }
            return output;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is StaticItem)) return false;
            return Equals((StaticItem)obj);
        }
        public bool Equals(StaticItem second)
        {
            if (ReferenceEquals(this, second)) return true;
            if (second == null) return false;
            if (BaseItem != second.BaseItem) return false;
            if (Status.Count != second.Status.Count) return false;
            foreach (KeyValuePair<string, long> keyValuePair in second.Status)
            {
                if (!Status.ContainsKey(keyValuePair.Key) || Status[keyValuePair.Key] != keyValuePair.Value) return false;
            }
            return true;
        }

        public bool IsInkEqual(StaticItem second)
        {
            // Only this item's tags are checked: if it is not tagged Clothes, any second item
            // matches. For clothes a missing Dye counts as 0, so an undyed item equals one with
            // Dye 0.
            if (!BaseItem.Tags.Contains("Clothes"))
                return true;
            return (Status.ContainsKey("Dye") ? Status["Dye"] : 0) ==
                (second.Status.ContainsKey("Dye") ? second.Status["Dye"] : 0);
        }

        internal static StaticItem Create(ItemSave item)
        {
            // A null save yields a null item instead of an exception.
            if (item == null)
                return null;
            return new StaticItem(item);
        }

        public override int GetHashCode()
        {
            int varthashcode = 0;
            // Each key hash and value hash are combined and the results summed, so the total does
            // not depend on enumeration order and items equal under Equals get equal hashes; int
            // overflow wraps silently in the default unchecked context.
            foreach (KeyValuePair<string, long> keyValuePair in Status)
            {
                varthashcode += keyValuePair.Key.GetHashCode() | keyValuePair.Value.GetHashCode();
            }
            return BaseItem.GetHashCode() + varthashcode;
        }
    }

    public class BaseItem
    {
        /// <summary>
        /// Contains every single base item by ID.
        /// </summary>
        public static Dictionary<long, BaseItem> AllItemsById;

        public string Name;
        public long Id;
        public List<string> Tags;

        /// <summary>
        /// List of Values for item.
        /// </summary>
        public Dictionary<string, string> Values;

        /// <summary>
        /// List of default modifiers to Status for item.
        /// </summary>
        public Dictionary<string, long> BaseStats;

        public static long NoneId = 5;

        /// <summary>
        /// The registry is created on first use; Dictionary.Add throws ArgumentException if an item
        /// with the same Id is already registered.
        /// </summary>
        public static void AddItem(BaseItem baseItem)
        {
            if (AllItemsById == null)
            {
                AllItemsById = new Dictionary<long, BaseItem>();
            }
            AllItemsById.Add(baseItem.Id, baseItem);
        }

        public override string ToString()
        {
            return Name;
        }

        public string[] GetFormatStrings(string prefix)
        {
            int numStrings = 0;
            // Counts consecutive keys prefix0, prefix1 and so on, stopping at the first gap; with
            // Format0 and Format1 present but no Format2, two strings are returned and a Format3
            // would be ignored.
            while (Values.ContainsKey($"{prefix}{numStrings}"))
            {
                numStrings++;
            }
            string[] output = new string[numStrings];
            for (int i = 0; i < output.Length; i++)
            {
                output[i] = GameData.GetLocalizedItemString(Values[$"{prefix}{i}"]);
            }
            return output;
        }

        public string GetDisplayName()
        {
            if (Values.ContainsKey("DisplayName"))
            {
                string outputString = GameData.GetLocalizedItemString(Values["DisplayName"]);
                // Formatting happens only when the first argument key exists, so a display name
                // without Format0 is returned with any placeholders untouched.
                if (Values.ContainsKey("DisplayNameFormat0"))
                {
                    outputString = string.Format(outputString, GetFormatStrings("DisplayNameFormat"));
                }
                return outputString;
            }
            else
            {
                // Without a DisplayName value, the item's Name itself is used as the localization
                // key.
                return GameData.GetLocalizedItemString(Name);
            }
        }

        public ItemGender GetDisplayGender()
        {
            if (Values.ContainsKey("DisplayName"))
            {
                return GameData.GetLocalizedItemGender(Values["DisplayName"]);
            }
            return GameData.GetLocalizedItemGender(Name);
        }

        public string GetDescription()
        {
            // Items without a Description value get an empty description rather than a looked-up
            // one.
            if (Values.ContainsKey("Description"))
            {
                string outputString = GameData.GetLocalizedItemString(Values["Description"]);
                if (Values.ContainsKey("DescriptionFormat0"))
                {
                    outputString = string.Format(outputString, GetFormatStrings("DescriptionFormat"));
                }
                return outputString;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Various names of cosmetics.
        /// </summary>
        public static Dictionary<CosmeticSlots, string> CosmeticNames = new Dictionary<CosmeticSlots, string>()
            {
                {CosmeticSlots.AGE, "Age"},
                {CosmeticSlots.BEARD, "Beard"},
                {CosmeticSlots.CLOTHES, "Clothes"},
                {CosmeticSlots.HAIR, "Hair"},
                {CosmeticSlots.HAT, "Hat"},
                {CosmeticSlots.HEAD, "Head"},
                {CosmeticSlots.SHOES, "Shoes"},
                {CosmeticSlots.SKIN, "Skin"},
                {CosmeticSlots.GLASSES, "Glasses"},
                {CosmeticSlots.NOSE, "Nose"},
                {CosmeticSlots.EARRINGS, "Earrings"},
                {CosmeticSlots.NECKLACE, "Necklace"},
            };
    }
}
