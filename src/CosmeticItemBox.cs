/*
 * Lets the player pick which item a character wears in one cosmetic slot, and moves items between
 * that slot and the player's inventory. The character is the assigned Character, or
 * GameData.Instance.PlayerCharacter when none is set. A click opens an item chooser. In developer
 * mode the chooser lists every item tagged for the slot, and the pick is equipped for free.
 * Otherwise it lists matching inventory items, and OnChangeItem swaps the pick with the worn item.
 * Clothes ink is read from the character's CosmeticInks and carried on items as a "Dye" status.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using SocialSimulator.Data;

public class CosmeticItemBox : AbstractItemBox
{
    /// <summary>
    /// Slot this box edits; also the key into BaseItem.CosmeticNames, which supplies the tag that
    /// items must carry to be listed.
    /// </summary>
    public CosmeticSlots CosmeticSlot;
    /// <summary>
    /// When true, choosing null in the chooser empties the slot, and the worn item is offered in
    /// the list; when false, a null choice is ignored.
    /// </summary>
    public bool RemoveOnNone;
    /// <summary>
    /// Optional target; every method falls back to the player character when this is null.
    /// </summary>
    public Character Character;

    public override void Start()
    {
        base.Start();
        // Cosmetic slots hold a single item, so the quantity label is blanked once at start.
        QuantityText.text = string.Empty;
    }

    public override BaseItem GetBaseItem()
    {
        // Returns null when there is no character or the slot key is absent, rather than throwing
        // on a missing dictionary key.
        var c = Character == null ? GameData.Instance.PlayerCharacter : Character;
        return c == null ? null :
            c.Cosmetics.ContainsKey(CosmeticSlot) ?
            c.Cosmetics[CosmeticSlot] :
            null;
    }

    public override StaticItem GetStaticItem()
    {
        var baseItem = GetBaseItem();
        var character = Character == null ? GameData.Instance.PlayerCharacter : Character;
        // Only the CLOTHES slot shows ink, and only when the character has a non-NONE ink stored
        // for it; other slots and unset ink give a status-free item.
        if(
            baseItem != null &&
            CosmeticSlot == CosmeticSlots.CLOTHES &&
            character.CosmeticInks.ContainsKey(CosmeticSlots.CLOTHES) &&
            character.CosmeticInks[CosmeticSlots.CLOTHES] != InkType.NONE
        )
        {
            // The status maps "Ink" to the Id of the item that GameData.InkToItem pairs with the
            // stored ink.
            return new StaticItem(
                baseItem,
                new Dictionary<string, long>
                {
                    { "Ink", GameData.InkToItem[character.CosmeticInks[CosmeticSlots.CLOTHES]].Id }
                }
            );
        }
        else
            return new StaticItem(baseItem, null);
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if(_enabled && eventData.button == PointerEventData.InputButton.Left)
        {
            OnClick();
        }
    }

    public override void OnClick() 
    {
        // A disabled box or a non-interactable button ignores clicks, including calls from
        // OnPointerClick.
        if(!_enabled || !ThisButton.interactable)
        {
            return;
        }

        var args = new List<string>();
        var character = Character == null ? GameData.Instance.PlayerCharacter : Character;

        // Each entry in args is a tag that listed items must also carry, so a kid character sees
        // only items tagged "Child".
        if(character.IsKid())
        {
            args.Add("Child");
        }

        var itemList = new List<StaticItem>();
        // Developer mode outside beta ignores the inventory and the Child filter, and opens the
        // scroll chooser with every item tagged for the slot.
        if(GameData.DEVELOPER_MODE && !FarmSceneManager.Singleton.BetaMode)
        {
            foreach(var item in BaseItem.AllItemsById.Values)
            {
                if(!item.Tags.Contains(BaseItem.CosmeticNames[CosmeticSlot]))
                {
                    continue;
                }

                itemList.Add(new StaticItem(item, null));
            }

            GameData.Instance.ScrollItemChooser.OpenWithItems(itemList, OnChangeItemDeveloper);
        }
        else
        {
            // The worn item goes first in the list so it can be picked; it is added without ink
            // status.
            if(RemoveOnNone && character.Cosmetics.ContainsKey(CosmeticSlot))
            {
                itemList.Add(new StaticItem(character.Cosmetics[CosmeticSlot], null));
            }
            // Candidates always come from the player's inventory, even when a different Character
            // is being dressed.
            foreach(var item in GameData.Instance.PlayerCharacter.Inventory.Keys)
            {
                if(!item.BaseItem.Tags.Contains(BaseItem.CosmeticNames[CosmeticSlot]))
                {
                    continue;
                }

                // An item is listed only if it has the slot tag and every tag in args; with args
                // empty, the slot tag alone is enough.
                var isValid = true;
                for(int i = 0; i < args.Count; i++)
                {
                    if(!item.BaseItem.Tags.Contains(args[i]))
                    {
                        isValid = false;
                        break;
                    }
                }
                if(isValid)
                {
                    itemList.Add(item);
                }
            }

            GameData.Instance.ItemChooser.OpenWithItems(itemList, OnChangeItem);
        }
    }

    private void OnChangeItem(StaticItem item)
    {
        // Without RemoveOnNone, a null choice leaves everything unchanged.
        if(!RemoveOnNone && item == null)
        {
            return;
        }

        BaseItem prevItem = null;
        var prevItemInk = InkType.NONE;
        var character = Character == null ? GameData.Instance.PlayerCharacter : Character;
        if(character.Cosmetics.ContainsKey(CosmeticSlot))
        {
            prevItem = character.Cosmetics[CosmeticSlot];
            if(character.CosmeticInks.ContainsKey(CosmeticSlot))
            {
                prevItemInk = character.CosmeticInks[CosmeticSlot];
            }
        }
        // Emptying the slot hands the previous item back to the player's inventory as a plain
        // StaticItem with no status. A missing key is created at 0 and then incremented to 1.
        if(item == null)
        {
            character.Cosmetics.Remove(CosmeticSlot);
            if(prevItem != null)
            {
                StaticItem newItem = new StaticItem(prevItem, null);
                if(!GameData.Instance.PlayerCharacter.Inventory.ContainsKey(newItem))
                {
                    GameData.Instance.PlayerCharacter.Inventory[newItem] = 0;                    
                }
                GameData.Instance.PlayerCharacter.Inventory[newItem]++;
            }
        }
        else if(GameData.Instance.PlayerCharacter.Inventory.ContainsKey(item))
        {
            // Equipping needs the chosen item to be a key in the player's inventory; otherwise
            // nothing changes.
            character.Cosmetics[CosmeticSlot] = item.BaseItem;
            if(item.Status != null && item.Status.ContainsKey("Dye"))
            {
                // A "Dye" status value is turned into an ink through InkIdToIndex and
                // CosmeticInks; an item without one clears any stored ink for the slot.
                character.CosmeticInks[CosmeticSlot] = GameData.CosmeticInks[GameData.InkIdToIndex[item.Status["Dye"]]];
            }
            else if(character.CosmeticInks.ContainsKey(CosmeticSlot))
            {
                character.CosmeticInks.Remove(CosmeticSlot);
            }

            // One unit is consumed, and the key is dropped when its count reaches 0, so empty
            // stacks do not linger.
            GameData.Instance.PlayerCharacter.Inventory[item]--;
            if(GameData.Instance.PlayerCharacter.Inventory[item] == 0)
            {
                GameData.Instance.PlayerCharacter.Inventory.Remove(item);
            }
            if(prevItem != null)
            {
                StaticItem newItem;
                // The replaced item returns to the inventory with a "Dye" status built from its
                // old ink, so its ink survives the swap.
                if(prevItemInk != InkType.NONE)
                {
                    newItem = new StaticItem(
                        prevItem,
                        new Dictionary<string, long>
                        {
                            { "Dye", GameData.InkToItem[prevItemInk].Id }
                        }
                    );
                }
                else
                {
                    newItem = new StaticItem(prevItem, null);
                }
                if(!GameData.Instance.PlayerCharacter.Inventory.ContainsKey(newItem))
                {
                    GameData.Instance.PlayerCharacter.Inventory[newItem] = 0;
                }
                GameData.Instance.PlayerCharacter.Inventory[newItem]++;
            }
        }
    }

    private void OnChangeItemDeveloper(StaticItem item)
    {
        // The developer path equips or removes directly and never touches the inventory or
        // CosmeticInks.
        if(RemoveOnNone || item != null)
        {            
            var character = Character == null ? GameData.Instance.PlayerCharacter : Character;
            if(item == null)
            {
                character.Cosmetics.Remove(CosmeticSlot);
            }
            else
            {
                character.Cosmetics[CosmeticSlot] = item.BaseItem;
            }
        }
    }
}
