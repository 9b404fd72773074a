/*
 * Lists weighted item entries as an asset; each entry can build a StaticItem for its item id.
 */
using System;
using SocialSimulator.Data;
using UnityEngine;

[CreateAssetMenu(fileName = "StartingInventory", menuName = "ScriptableObjects/StartingInventory", order = 1)]
public class StartingInventory : ScriptableObject {
    [Serializable]
    public class InventoryInfo {
        /// <summary>
        /// The defaults are Item 1, Amount, Weight and Multiplier 1, and Max 5.
        /// </summary>
        public long Item = 1;
        public int Quality;
        public int Amount = 1;
        public int Weight = 1;
        public int Max = 5;
        public int Multiplier = 1;

        /// <summary>
        /// Looks the id up in BaseItem.AllItemsById. For items tagged Variable it copies BaseStats
        /// into a new dictionary and sets Quality there, leaving the shared stats unchanged; other
        /// items get null stats, and Quality is ignored.
        /// </summary>
        public StaticItem GetItem() {
            BaseItem baseItem = BaseItem.AllItemsById[Item];
            if (baseItem.Tags.Contains("Variable")) {
                var stats = new System.Collections.Generic.Dictionary<string, long>(baseItem.BaseStats);
                stats["Quality"] = Quality;
                return new StaticItem(baseItem, stats);
            }
            return new StaticItem(baseItem, null);
        }
    }

    public InventoryInfo[] Items = new InventoryInfo[0];
}
