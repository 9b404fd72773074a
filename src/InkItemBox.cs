/*
 * Lets the player view and change the ink on one cosmetic slot of a character. The box shows the
 * ink's item. A click offers the slot's worn item in each ink it supports, through the shared item
 * chooser. It passes a parallel list of ink items so that the chooser hands back an ink rather
 * than the clothing. The choice is then written to, or removed from, the character's CosmeticInks.
 */
using System.Collections.Generic;
using SocialSimulator.Data;
using TMPro;
using UnityEngine.EventSystems;

public class InkItemBox : AbstractItemBox
{
    /// <summary>
    /// Slot whose worn item and ink this box reads and edits.
    /// </summary>
    public CosmeticSlots CosmeticSlot;

    /// <summary>
    /// When left null, every method falls back to GameData's player character.
    /// </summary>
    public Character Character;

    public override void Start()
    {
        base.Start();
        // Inks have no stack count, so the quantity label stays empty.
        QuantityText.text = string.Empty;
    }

    public override BaseItem GetBaseItem()
    {
        Character thisChar = Character == null ? GameData.Instance.PlayerCharacter : Character;
        if (thisChar != null && thisChar.CosmeticInks.ContainsKey(CosmeticSlot))
        {
            if (GameData.InkToItem.ContainsKey(thisChar.CosmeticInks[CosmeticSlot]))
            {
                return GameData.InkToItem[thisChar.CosmeticInks[CosmeticSlot]];
            }
        }
        return null;
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (_enabled && eventData.button == PointerEventData.InputButton.Left)
        {
            OnClick();
        }
    }

    public override void OnClick()
    {
        Character thisChar = Character == null ? GameData.Instance.PlayerCharacter : Character;
        if (thisChar.Cosmetics.ContainsKey(CosmeticSlot))
        {
            BaseItem curClothesItem = thisChar.Cosmetics[CosmeticSlot];
            Dictionary<string, BaseItem> inks = new();
            // Indexes each item tagged Ink by its Ink value; a later item with the same value
            // replaces an earlier one.
            foreach (BaseItem baseItem in BaseItem.AllItemsById.Values)
            {
                if (baseItem.Tags.Contains("Ink"))
                {
                    inks[baseItem.Values["Ink"]] = baseItem;
                }
            }
            List<BaseItem> dyes = new();
            List<StaticItem> baseItems = new();
            // The plain item, with no status, comes first and pairs with the Default ink. An ink
            // item whose Ink value is Default must therefore exist, or this indexer throws.
            dyes.Add(inks["Default"]);
            baseItems.Add(new StaticItem(curClothesItem, null));
            // A Values key on the worn item that starts with Ink plus an ink name adds that ink
            // once. For example, keys InkRed and InkRedTrim both match Red, but the Contains check
            // keeps a single Red entry. dyes and baseItems grow together, so index i in both lists
            // describes the same choice.
            foreach (string key in curClothesItem.Values.Keys)
            {
                foreach (KeyValuePair<string, BaseItem> kv in inks)
                {
                    if (dyes.Contains(kv.Value))
                    {
                        continue;
                    }
                    if (key.StartsWith("Ink" + kv.Key))
                    {
                        dyes.Add(kv.Value);
                        Dictionary<string, long> status = new();
                        if (CosmeticSlot == CosmeticSlots.CLOTHES)
                        {
                            status["Dye"] = kv.Value.Id;
                        }
                        baseItems.Add(new StaticItem(curClothesItem, status));
                    }
                }
            }
            GameData.Instance.ItemChooser.OpenWithItems(baseItems, OnChangeItem, dyes);
        }
    }

    private void OnChangeItem(StaticItem item)
    {
        Character thisChar = Character == null ? GameData.Instance.PlayerCharacter : Character;
        // A chosen item that is not a known ink, or a null from closing the chooser, clears the
        // slot's ink.
        if (item != null && GameData.ItemToInk.ContainsKey(item.BaseItem))
        {
            thisChar.CosmeticInks[CosmeticSlot] = GameData.ItemToInk[item.BaseItem];
        }
        else
        {
            thisChar.CosmeticInks.Remove(CosmeticSlot);
        }
    }
}
