/*
 * Moves a whole slot, or one unit of its first entry, between the player's InventorySlots and
 * another entity's inventory, filling matching stacks before it uses empty slots. The entity
 * argument sets the direction: null makes the player's slot the source and ChestScreen.ChestEntity
 * the target, and any other entity becomes the source with the player's slots as the target. A
 * working list, to, holds the units still to place and shrinks as they land, while from holds what
 * the source slot keeps. When all passes are done, the leftovers and the kept remainder are
 * written back into the source slot.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using SocialSimulator.Data;
using UnityEngine.Events;
using UnityEngine.Audio;
using System.Linq;
using Newtonsoft.Json;
using static UnityEngine.EventSystems.EventTrigger;
using Random = UnityEngine.Random;
public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// inventorySlot indexes the source slot, which is InventorySlots when entity is null and
    /// entity.EntityState.Inventory otherwise. moveAll moves every entry of that slot; without it,
    /// one unit of the first entry moves. An entity whose Base.Id is 35 is handled apart: as a
    /// source it yields one unit and its slot is not written back here, and as ChestEntity it only
    /// takes units out of the player's totals. When noTransfersToEmptyLockedSpaces is false, a last
    /// pass may place items in locked rows. The source slot must hold at least one entry, because
    /// its [0] is read.
    /// </summary>
    public void MoveItemsToOrFromChest(int inventorySlot, bool moveAll, Entity entity, bool noTransfersToEmptyLockedSpaces)
    {
        // from collects what the source slot keeps after the move. It stays empty when the whole
        // slot moves or the source has Id 35, and the merge-back step near the end runs only when
        // from is non-empty.
        List<Tuple<StaticItem, int>> from = new List<Tuple<StaticItem, int>>();
        // to holds the units still waiting for a place, as (item, count) entries. Each placement
        // removes or shrinks its front entry. Whatever is left when all passes are done becomes
        // part of the source slot again.
        List<Tuple<StaticItem, int>> to = new List<Tuple<StaticItem, int>>();
        if (moveAll)
        {
            if (entity == null)
            {
                // In this case to is the player's slot list itself and not a copy. RemoveAt and
                // index writes on to therefore change InventorySlots[inventorySlot] directly until
                // to is replaced by a new list.
                to = InventorySlots[inventorySlot];
            }
            else if (entity.EntityState.Base.Id == 35)
            { //save jar
                // Even with moveAll, only one unit of the first entry is taken from an Id 35
                // entity, and from stays empty.
                List<Tuple<StaticItem, int>> singularList = new List<Tuple<StaticItem, int>>();
                singularList.Add(new Tuple<StaticItem, int>(entity.EntityState.Inventory[inventorySlot][0].Item1, 1));
                to = singularList;
            }
            else
            {
                // ToList makes a copy, so the entity's slot stays unchanged until
                // UpdateEntityWithInventory writes the leftovers back at the end.
                to = entity.EntityState.Inventory[inventorySlot].ToList();
            }
        }
        else
        {
            if (entity == null)
            {
                // A single move splits the first entry: to gets one unit of it, and from gets the
                // rest of the slot. Example: slot [(A,5),(B,2)] gives to [(A,1)] and from
                // [(A,4),(B,2)]. Slot [(A,1),(B,2)] gives from [(B,2)], because the entry that
                // becomes empty is dropped.
                List<Tuple<StaticItem, int>> singularList = new List<Tuple<StaticItem, int>>();
                singularList.Add(new Tuple<StaticItem, int>(InventorySlots[inventorySlot][0].Item1, 1));
                to = singularList;
                from = InventorySlots[inventorySlot].ToList();
                if (from[0].Item2 == 1)
                {
                    from.RemoveAt(0);
                }
                else
                {
                    // Tuple is immutable, so the decremented count is stored by replacing the
                    // entry with a new tuple.
                    from[0] = new Tuple<StaticItem, int>(from[0].Item1, from[0].Item2 - 1);
                }

            }
            else if (entity.EntityState.Base.Id == 35)
            { //save jar
                // The one-unit pick is the same as in the moveAll case for Id 35, and from again
                // stays empty.
                List<Tuple<StaticItem, int>> singularList = new List<Tuple<StaticItem, int>>();
                singularList.Add(new Tuple<StaticItem, int>(entity.EntityState.Inventory[inventorySlot][0].Item1, 1));
                to = singularList;
            }
            else
            {
                // This is the same split as on the player side, applied to a copy of the entity's
                // slot.
                List<Tuple<StaticItem, int>> singularList = new List<Tuple<StaticItem, int>>();
                singularList.Add(new Tuple<StaticItem, int>(entity.EntityState.Inventory[inventorySlot][0].Item1, 1));
                to = singularList;
                from = entity.EntityState.Inventory[inventorySlot].ToList();
                if (from[0].Item2 == 1)
                {
                    from.RemoveAt(0);
                }
                else
                {
                    from[0] = new Tuple<StaticItem, int>(from[0].Item1, from[0].Item2 - 1);
                }

            }
        }
        // The tags are read only from the first entry of to. Every later decision about merging,
        // freshness ordering and empty slots follows from them.
        BaseItem itemToTransfer = to[0].Item1.BaseItem;
        // Individual items never merge into a stack that is already there; they go only to empty
        // slots. Perishable items keep one entry per Freshness value inside a slot instead of a
        // single combined count.
        bool transferIndividual = itemToTransfer.Tags.Contains("Individual");
        bool transferPerishable = itemToTransfer.Tags.Contains("Perishable");
        
        // The chest's slot count comes from the Values of its base. Without a ChestSize key it is
        // -1, so both chest loops below do nothing, and unless the chest has Id 35 all of to goes
        // back to the source slot. Int32.Parse throws if the value is not a number.
        int chestSize = ChestScreen.ChestEntity.EntityState.Base.Values.ContainsKey("ChestSize") ? Int32.Parse(ChestScreen.ChestEntity.EntityState.Base.Values["ChestSize"]) : -1;
        // totalItemsLeft tracks the sum of the counts in to and is lowered with every placement.
        // The perishable loops stop on it rather than on to.Count. Example: to [(A,3),(A,4)]
        // starts it at 7.
        int totalItemsLeft = 0;
        for (int i = 0; i < to.Count; i++)
        {
            totalItemsLeft += to[i].Item2;
        }
        // In this direction, moved amounts leave the player through RemoveFromPlayerInventory and
        // enter the chest through UpdateEntityWithInventory.
        if (entity == null)
        {
            //scroll through whats in the chest, try to combine items

            if(ChestScreen.ChestEntity.EntityState.Base.Id == 35){ //save jar
                // An Id 35 chest gets no slot changes here. The units are only removed from the
                // player, and to is emptied, so nothing is left to return to the source slot.
                RemoveFromPlayerInventory(to);
                to = new List<Tuple<StaticItem, int>>();
            }
            else
            {
                // The first pass only tops up chest stacks that already hold the same item, so
                // units merge before any empty slot is used. The loop stops early once to is
                // empty.
                for (int i = 0; i < chestSize && to.Count > 0; i++)
                {

                    // A chest slot matches when it is non-empty, holds the same BaseItem, and the
                    // item is not Individual. For Variable items the Quality status must also
                    // match, and the inks must be equal. A Quality or Freshness status key that is
                    // missing would throw on lookup.
                    if (!transferIndividual && ChestScreen.ChestEntity.EntityState.Inventory.ContainsKey(i) && ChestScreen.ChestEntity.EntityState.Inventory[i].Count > 0 && ChestScreen.ChestEntity.EntityState.Inventory[i][0].Item1.BaseItem == itemToTransfer)
                    {
                        //if item is same type, not individual, has same quality
                        if (!itemToTransfer.Tags.Contains("Variable") || (ChestScreen.ChestEntity.EntityState.Inventory[i][0].Item1.Status["Quality"] == to[0].Item1.Status["Quality"]))
                        {
                            //if items have same inks
                            if (ChestScreen.ChestEntity.EntityState.Inventory[i][0].Item1.IsInkEqual(to[0].Item1))
                            {

                                // A slot can hold several entries, such as perishables with
                                // different freshness. Its fill level is therefore the sum of all
                                // their counts, checked against a cap of 99 per slot.
                                int chestStackTotal = 0;
                                for (int j = 0; j < ChestScreen.ChestEntity.EntityState.Inventory[i].Count; j++)
                                {
                                    chestStackTotal += ChestScreen.ChestEntity.EntityState.Inventory[i][j].Item2;
                                }
                                // A slot at 99 is skipped entirely. The cap applies to the whole
                                // slot, not to each entry in it.
                                if (chestStackTotal < 99)
                                {
                                    // The edits go to a copy of the chest slot, which is committed
                                    // once with UpdateEntityWithInventory after all merges and
                                    // inserts.
                                    List<Tuple<StaticItem, int>> slot = ChestScreen.ChestEntity.EntityState.Inventory[i].ToList();
                                    // Perishable entries in a slot stay ordered by rising
                                    // Freshness. An equal value merges into the existing entry,
                                    // and a new entry goes in front of the first entry whose
                                    // Freshness is larger.
                                    if (transferPerishable)
                                    {
                                        // Each step takes units from to[0]. After to.RemoveAt(0)
                                        // the next entry of to becomes to[0], and the
                                        // totalItemsLeft guard ends the loop before to[0] is read
                                        // from an empty list. Entries with lower Freshness than
                                        // to[0] are passed over.
                                        for (int j = 0; j < slot.Count && chestStackTotal < 99 && totalItemsLeft > 0; j++)
                                        {
                                            if (slot[j].Item1.Status["Freshness"] == to[0].Item1.Status["Freshness"])
                                            {
                                                if (chestStackTotal + to[0].Item2 <= 99)
                                                {
                                                    // The merged entry takes the incoming StaticItem
                                                    // with the summed count. Example: entry 30, slot
                                                    // total 40 and to[0] of 20 give an entry of 50 and a
                                                    // slot total of 60.
                                                    slot[j] = new Tuple<StaticItem, int>(to[0].Item1, slot[j].Item2 + to[0].Item2);
                                                    RemoveFromPlayerInventory(to[0]);
                                                    // The totals read to[0].Item2, so they must be
                                                    // updated before RemoveAt drops that entry.
                                                    chestStackTotal += to[0].Item2;
                                                    totalItemsLeft -= to[0].Item2;
                                                    to.RemoveAt(0);
                                                    //if this stack is okay, move on to the next stack
                                                    continue;
                                                }
                                                else
                                                {
                                                    // This is a partial fill. Example: slot total 90 and
                                                    // to[0] of 15 put 9 units in, the slot reaches 99,
                                                    // and to[0] keeps 6.
                                                    int remainingSpace = 99 - chestStackTotal;
                                                    slot[j] = new Tuple<StaticItem, int>(to[0].Item1, slot[j].Item2 + remainingSpace);
                                                    RemoveFromPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                    chestStackTotal += remainingSpace;
                                                    totalItemsLeft -= remainingSpace;
                                                    to[0] = new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2 - remainingSpace);
                                                    //if this stack is full, we know this item stack is used up, so can we break out of the for loop and check the next possible inventory slot off.
                                                    break;
                                                }
                                            }
                                            else if (slot[j].Item1.Status["Freshness"] > to[0].Item1.Status["Freshness"])
                                            {
                                                //if this stack is not okay, insert new thing in the middle
                                                if (chestStackTotal + to[0].Item2 <= 99)
                                                {
                                                    // Inserting at j moves the entry with larger
                                                    // Freshness to j+1. The next iteration compares the
                                                    // next entry of to against it, which keeps the
                                                    // order.
                                                    slot.Insert(j, new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2));
                                                    RemoveFromPlayerInventory(to[0]);
                                                    chestStackTotal += to[0].Item2;
                                                    totalItemsLeft -= to[0].Item2;
                                                    to.RemoveAt(0);
                                                }
                                                else
                                                {
                                                    // Example: slot total 95 and to[0] of 10 insert an
                                                    // entry of 4 and leave 6 in to[0]. The break hands
                                                    // those 6 to the next slot.
                                                    int remainingSpace = 99 - chestStackTotal;
                                                    slot.Insert(j, new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                    RemoveFromPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                    chestStackTotal += remainingSpace;
                                                    totalItemsLeft -= remainingSpace;
                                                    to[0] = new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2 - remainingSpace);
                                                    break;
                                                }

                                            }
                                        }
                                        //if we reached the end of the stack, and this stack still isn't full, add stuff to the end
                                        while (chestStackTotal < 99 && totalItemsLeft > 0)
                                        {
                                            // Units whose Freshness is above every entry in the
                                            // slot are appended at the end, still only up to 99.
                                            if (chestStackTotal + to[0].Item2 <= 99)
                                            {
                                                slot.Add(new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2));
                                                RemoveFromPlayerInventory(to[0]);
                                                chestStackTotal += to[0].Item2;
                                                totalItemsLeft -= to[0].Item2;
                                                to.RemoveAt(0);
                                            }
                                            else
                                            {
                                                // Appending stops at the cap, and the break leaves
                                                // the rest in to for a later slot.
                                                int remainingSpace = 99 - chestStackTotal;
                                                slot.Add(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                RemoveFromPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                chestStackTotal += remainingSpace;
                                                totalItemsLeft -= remainingSpace;
                                                to[0] = new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2 - remainingSpace);
                                                break;

                                            }

                                        }
                                        // The rebuilt copy replaces chest slot i in one write.
                                        UpdateEntityWithInventory(ChestScreen.ChestEntity, i, slot);

                                    }
                                    else
                                    {
                                        // A non-perishable stack collapses to one entry that holds
                                        // the chest's existing StaticItem with the combined count.
                                        // Example: chest 90 plus 20 incoming is above 99, so the
                                        // slot becomes 99, 9 units leave the player, and to loses
                                        // 9 units.
                                        if (chestStackTotal + totalItemsLeft > 99)
                                        {
                                            UpdateEntityWithInventory(ChestScreen.ChestEntity, i, new List<Tuple<StaticItem, int>>() { new Tuple<StaticItem, int>(ChestScreen.ChestEntity.EntityState.Inventory[i][0].Item1, 99) });
                                            int remainingSpace = 99 - chestStackTotal;
                                            RemoveFromPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                            totalItemsLeft -= remainingSpace;
                                            // The 9 units taken are subtracted from the entries of
                                            // to in order. An entry bigger than the space left
                                            // shrinks; a smaller one is dropped and the rest of
                                            // the space carries on. Example: to [(A,4),(A,10)]
                                            // with 9 becomes [(A,5)].
                                            while (remainingSpace > 0)
                                            {
                                                if (to[0].Item2 > remainingSpace)
                                                {
                                                    to[0] = new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2 - remainingSpace);
                                                    remainingSpace = 0;
                                                }
                                                else
                                                {
                                                    remainingSpace -= to[0].Item2;
                                                    to.RemoveAt(0);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Everything fits. Example: chest 40 plus 20 gives a
                                            // slot of 60, all of to leaves the player, and the
                                            // break ends the pass because nothing is left.
                                            UpdateEntityWithInventory(ChestScreen.ChestEntity, i, new List<Tuple<StaticItem, int>>() { new Tuple<StaticItem, int>(ChestScreen.ChestEntity.EntityState.Inventory[i][0].Item1, chestStackTotal + totalItemsLeft) });
                                            // RemoveFromPlayerInventory has to see to before to is
                                            // replaced by an empty list.
                                            RemoveFromPlayerInventory(to);
                                            to = new List<Tuple<StaticItem, int>>();
                                            break;
                                        }

                                    }
                                }


                            }
                        }
                    }

                }
                //if its not in the inventory, create a new slot
                for (int i = 0; i < chestSize && to.Count > 0; i++)
                {
                    // The second pass gives all of to to the first empty chest slot, either one
                    // with no key or one with an empty list, and the 99 cap is not applied there.
                    // Matching stacks met before that slot get the same top-up as in the first
                    // pass.
                    if (!ChestScreen.ChestEntity.EntityState.Inventory.ContainsKey(i) || ChestScreen.ChestEntity.EntityState.Inventory[i].Count == 0)
                    {
                        // The slot receives the list to itself. to is then replaced with a new
                        // list, so later edits do not reach the chest slot.
                        UpdateEntityWithInventory(ChestScreen.ChestEntity, i, to);
                        RemoveFromPlayerInventory(to);
                        to = new List<Tuple<StaticItem, int>>();
                        break;
                    }
                    else if (!transferIndividual && ChestScreen.ChestEntity.EntityState.Inventory[i][0].Item1.BaseItem == itemToTransfer)
                    {
                        //if item is same type, not individual, has same quality
                        if (!itemToTransfer.Tags.Contains("Variable") || (ChestScreen.ChestEntity.EntityState.Inventory[i][0].Item1.Status["Quality"] == to[0].Item1.Status["Quality"]))
                        {
                            //if items have same inks
                            if (ChestScreen.ChestEntity.EntityState.Inventory[i][0].Item1.IsInkEqual(to[0].Item1))
                            {
                                // The fill level is computed as in the first pass, from all
                                // entries of the slot.
                                int chestStackTotal = 0;
                                for (int j = 0; j < ChestScreen.ChestEntity.EntityState.Inventory[i].Count; j++)
                                {
                                    chestStackTotal += ChestScreen.ChestEntity.EntityState.Inventory[i][j].Item2;
                                }
                                if (chestStackTotal < 99)
                                {
                                    List<Tuple<StaticItem, int>> slot = ChestScreen.ChestEntity.EntityState.Inventory[i].ToList();
                                    // Perishables follow the same freshness-ordered merge as in
                                    // the first pass, on a copy that is committed afterwards.
                                    if (transferPerishable)
                                    {
                                        for (int j = 0; j < slot.Count && chestStackTotal < 99 && totalItemsLeft > 0; j++)
                                        {
                                            if (slot[j].Item1.Status["Freshness"] == to[0].Item1.Status["Freshness"])
                                            {
                                                if (chestStackTotal + to[0].Item2 <= 99)
                                                {
                                                    // An equal Freshness merges into the entry and the
                                                    // loop moves on to the next entry of to.
                                                    slot[j] = new Tuple<StaticItem, int>(to[0].Item1, slot[j].Item2 + to[0].Item2);
                                                    RemoveFromPlayerInventory(to[0]);
                                                    chestStackTotal += to[0].Item2;
                                                    totalItemsLeft -= to[0].Item2;
                                                    to.RemoveAt(0);
                                                    //if this stack is okay, move on to the next stack
                                                    continue;
                                                }
                                                else
                                                {
                                                    // Example: slot total 92 and to[0] of 12 put 7 units
                                                    // in, and to[0] keeps 5.
                                                    int remainingSpace = 99 - chestStackTotal;
                                                    slot[j] = new Tuple<StaticItem, int>(to[0].Item1, slot[j].Item2 + remainingSpace);
                                                    RemoveFromPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                    chestStackTotal += remainingSpace;
                                                    totalItemsLeft -= remainingSpace;
                                                    to[0] = new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2 - remainingSpace);
                                                    //if this stack is full, we know this item stack is used up, so can we break out of the for loop and check the next possible inventory slot off.
                                                    break;
                                                }
                                            }
                                            else if (slot[j].Item1.Status["Freshness"] > to[0].Item1.Status["Freshness"])
                                            {
                                                //if this stack is not okay, insert new thing in the middle
                                                if (chestStackTotal + to[0].Item2 <= 99)
                                                {
                                                    // A new entry goes in front of the first entry with
                                                    // larger Freshness.
                                                    slot.Insert(j, new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2));
                                                    RemoveFromPlayerInventory(to[0]);
                                                    chestStackTotal += to[0].Item2;
                                                    totalItemsLeft -= to[0].Item2;
                                                    to.RemoveAt(0);
                                                }
                                                else
                                                {
                                                    int remainingSpace = 99 - chestStackTotal;
                                                    slot.Insert(j, new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                    RemoveFromPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                    chestStackTotal += remainingSpace;
                                                    totalItemsLeft -= remainingSpace;
                                                    to[0] = new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2 - remainingSpace);
                                                    break;
                                                }

                                            }
                                        }
                                        //if we reached the end of the stack, and this stack still isn't full, add stuff to the end
                                        while (chestStackTotal < 99 && totalItemsLeft > 0)
                                        {
                                            // Leftovers with the highest Freshness are appended
                                            // until the slot reaches 99.
                                            if (chestStackTotal + to[0].Item2 <= 99)
                                            {
                                                slot.Add(new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2));
                                                RemoveFromPlayerInventory(to[0]);
                                                chestStackTotal += to[0].Item2;
                                                totalItemsLeft -= to[0].Item2;
                                                to.RemoveAt(0);
                                            }
                                            else
                                            {
                                                int remainingSpace = 99 - chestStackTotal;
                                                slot.Add(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                RemoveFromPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                chestStackTotal += remainingSpace;
                                                totalItemsLeft -= remainingSpace;
                                                to[0] = new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2 - remainingSpace);
                                                break;

                                            }

                                        }
                                        // The rebuilt slot is written back in one call.
                                        UpdateEntityWithInventory(ChestScreen.ChestEntity, i, slot);

                                    }
                                    else
                                    {
                                        // On overflow only to[0] is rewritten here, set to the
                                        // whole remainder. Example: chest 95 plus 10 gives a slot
                                        // of 99, 4 units are removed from the player, and to[0]
                                        // becomes 6.
                                        if (chestStackTotal + totalItemsLeft > 99)
                                        {
                                            UpdateEntityWithInventory(ChestScreen.ChestEntity, i, new List<Tuple<StaticItem, int>>() { new Tuple<StaticItem, int>(ChestScreen.ChestEntity.EntityState.Inventory[i][0].Item1, 99) });
                                            RemoveFromPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, 99 - chestStackTotal));
                                            to[0] = new Tuple<StaticItem, int>(to[0].Item1, chestStackTotal + totalItemsLeft - 99);
                                            // totalItemsLeft drops by the units placed, 10 - 4 = 6
                                            // in the example.
                                            totalItemsLeft -= (99 - chestStackTotal);
                                        }
                                        else
                                        {
                                            // Everything fits, so the slot takes the combined
                                            // count, to empties, and the pass ends.
                                            UpdateEntityWithInventory(ChestScreen.ChestEntity, i, new List<Tuple<StaticItem, int>>() { new Tuple<StaticItem, int>(ChestScreen.ChestEntity.EntityState.Inventory[i][0].Item1, chestStackTotal + totalItemsLeft) });
                                            RemoveFromPlayerInventory(to);
                                            to = new List<Tuple<StaticItem, int>>();
                                            break;
                                        }

                                    }
                                }


                            }

                        }
                    }
                }
            }
            
            

        }
        else
        { //if the container is not the chest
            
            //scroll through whats in the inventory, try to combine items
            for (int i = 0; i < InventorySlots.Length && to.Count > 0; i++)
            {
                // This is the entity-to-player direction. The first pass tops up player slots that
                // already hold the same item, with the same matching rules as on the chest side.
                // This pass does not check LockedInventoryRows.
                if (!transferIndividual && InventorySlots[i].Count > 0 && InventorySlots[i][0].Item1.BaseItem == itemToTransfer)
                {
                    //if item is same type, not individual, has same quality
                    if (!itemToTransfer.Tags.Contains("Variable") || (to[0].Item1.Status["Quality"] == InventorySlots[i][0].Item1.Status["Quality"]))
                    {
                        //if items have same inks
                        if (to[0].Item1.IsInkEqual(InventorySlots[i][0].Item1))
                        {
                            
                            // chestStackTotal here is the fill level of the player slot. The
                            // player side edits InventorySlots[i] in place instead of through a
                            // copy.
                            int chestStackTotal = 0;
                            for (int j = 0; j < InventorySlots[i].Count; j++)
                            {
                                chestStackTotal += InventorySlots[i][j].Item2;
                            }
                            if (chestStackTotal < 99)
                            {
                                if (transferPerishable)
                                {
                                    // The freshness-ordered merge works directly on the live
                                    // player slot list.
                                    for (int j = 0; j < InventorySlots[i].Count && chestStackTotal < 99 && totalItemsLeft > 0; j++)
                                    {
                                        if (InventorySlots[i][j].Item1.Status["Freshness"] == to[0].Item1.Status["Freshness"])
                                        {
                                            if (chestStackTotal + to[0].Item2 <= 99)
                                            {
                                                // Each edit to a player slot also assigns the same
                                                // list to DisplayInventorySlots[i].
                                                // AddToPlayerInventory is called with exactly the
                                                // amount placed.
                                                InventorySlots[i][j] = new Tuple<StaticItem, int>(to[0].Item1, InventorySlots[i][j].Item2 + to[0].Item2);
                                                DisplayInventorySlots[i] = InventorySlots[i];
                                                AddToPlayerInventory(to[0]);
                                                chestStackTotal += to[0].Item2;
                                                totalItemsLeft -= to[0].Item2;
                                                to.RemoveAt(0);
                                                //if this stack is okay, move on to the next stack
                                                continue;
                                            }
                                            else
                                            {
                                                // Example: player slot 85 and to[0] of 20 take 14,
                                                // the slot reaches 99, and to[0] keeps 6.
                                                int remainingSpace = 99 - chestStackTotal;
                                                InventorySlots[i][j] = new Tuple<StaticItem, int>(to[0].Item1, InventorySlots[i][j].Item2 + remainingSpace);
                                                DisplayInventorySlots[i] = InventorySlots[i];
                                                AddToPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                chestStackTotal += remainingSpace;
                                                totalItemsLeft -= remainingSpace;
                                                to[0] = new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2 - remainingSpace);
                                                //if this stack is full, we know this item stack is used up, so can we break out of the for loop and check the next possible inventory slot off.
                                                break;
                                            }
                                        }
                                        else if (InventorySlots[i][j].Item1.Status["Freshness"] > to[0].Item1.Status["Freshness"])
                                        {
                                            //if this stack is not okay, insert new thing in the middle
                                            if (chestStackTotal + to[0].Item2 <= 99)
                                            {
                                                // Inserting before the first entry with larger
                                                // Freshness keeps the player slot ordered.
                                                InventorySlots[i].Insert(j, new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2));
                                                DisplayInventorySlots[i] = InventorySlots[i];
                                                AddToPlayerInventory(to[0]);
                                                chestStackTotal += to[0].Item2;
                                                totalItemsLeft -= to[0].Item2;
                                                to.RemoveAt(0);
                                            }
                                            else
                                            {
                                                int remainingSpace = 99 - chestStackTotal;
                                                InventorySlots[i].Insert(j, new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                DisplayInventorySlots[i] = InventorySlots[i];
                                                AddToPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                chestStackTotal += remainingSpace;
                                                totalItemsLeft -= remainingSpace;
                                                to[0] = new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2 - remainingSpace);
                                                break;
                                            }
                                        }
                                    }
                                    //if we reached the end of the stack, and this stack still isn't full, add stuff to the end
                                    while (chestStackTotal < 99 && totalItemsLeft > 0)
                                    {
                                        // Units with higher Freshness than every entry are
                                        // appended while the slot is below 99.
                                        if (chestStackTotal + to[0].Item2 <= 99)
                                        {
                                            InventorySlots[i].Add(new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2));
                                            DisplayInventorySlots[i] = InventorySlots[i];
                                            AddToPlayerInventory(to[0]);
                                            chestStackTotal += to[0].Item2;
                                            totalItemsLeft -= to[0].Item2;
                                            to.RemoveAt(0);
                                        }
                                        else
                                        {
                                            // Appending stops at 99, and the break leaves the rest
                                            // in to.
                                            int remainingSpace = 99 - chestStackTotal;
                                            InventorySlots[i].Add(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                            DisplayInventorySlots[i] = InventorySlots[i];
                                            AddToPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                            chestStackTotal += remainingSpace;
                                            totalItemsLeft -= remainingSpace;
                                            to[0] = new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2 - remainingSpace);
                                            break;

                                        }

                                    }

                                }
                                else
                                {
                                    // On overflow the player slot collapses to one 99 entry built
                                    // from the incoming StaticItem, and the remainder goes into
                                    // to[0]. Example: player 80 plus 30 adds 19, to[0] becomes 11,
                                    // and totalItemsLeft becomes 11.
                                    if (chestStackTotal + totalItemsLeft > 99)
                                    {
                                        InventorySlots[i] = new List<Tuple<StaticItem, int>>() { new Tuple<StaticItem, int>(to[0].Item1, 99) };
                                        DisplayInventorySlots[i] = InventorySlots[i];
                                        AddToPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, 99 - chestStackTotal));
                                        to[0] = new Tuple<StaticItem, int>(to[0].Item1, chestStackTotal + totalItemsLeft - 99);
                                        totalItemsLeft -= 99 - chestStackTotal;
                                    }
                                    else
                                    {
                                        // Everything fits, and the slot keeps its existing
                                        // StaticItem with the combined count.
                                        InventorySlots[i] = new List<Tuple<StaticItem, int>>() { new Tuple<StaticItem, int>(InventorySlots[i][0].Item1, chestStackTotal + totalItemsLeft) };
                                        DisplayInventorySlots[i] = InventorySlots[i];
                                        AddToPlayerInventory(to);
                                        to = new List<Tuple<StaticItem, int>>();
                                        break;
                                    }

                                }
                            }


                        }
                    }
                }

            }
            //if its not in the inventory, create a new slot
            for (int i = 0; i < InventorySlots.Length && to.Count > 0; i++)
            {
                // The second pass skips slots in locked rows. A row is ten slots wide, so slot 23
                // checks LockedInventoryRows[2].
                if (!LockedInventoryRows[i / 10])
                {
                    // An empty slot gets at most 99 units. When more are left, entries of to are
                    // taken in order until the slot holds exactly 99.
                    if (InventorySlots[i].Count == 0)
                    {
                        if (totalItemsLeft > 99)
                        {
                            // Example: to [(A,60),(A,90)] puts (A,60) in, leaving 39 space, then
                            // (A,39), and to becomes [(A,51)] with 51 units left.
                            int remainingSpace = 99;
                            totalItemsLeft -= 99;
                            InventorySlots[i] = new List<Tuple<StaticItem, int>>();
                            while (remainingSpace > 0)
                            {
                                if (to[0].Item2 > remainingSpace)
                                {
                                    InventorySlots[i].Add(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                    AddToPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                    to[0] = new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2 - remainingSpace);
                                    remainingSpace = 0;
                                }
                                else
                                {
                                    remainingSpace -= to[0].Item2;
                                    InventorySlots[i].Add(to[0]);
                                    AddToPlayerInventory(to[0]);
                                    to.RemoveAt(0);
                                }
                            }
                            DisplayInventorySlots[i] = InventorySlots[i];
                        }
                        else
                        {
                            // With 99 or fewer units the slot takes the list to itself. to is
                            // replaced, so the loop condition ends the pass.
                            InventorySlots[i] = to;
                            DisplayInventorySlots[i] = InventorySlots[i];
                            AddToPlayerInventory(to);
                            to = new List<Tuple<StaticItem, int>>();
                        }
                    }
                    else if (!transferIndividual && InventorySlots[i][0].Item1.BaseItem == itemToTransfer)
                    {
                        //if item is same type, not individual, has same quality
                        if (!itemToTransfer.Tags.Contains("Variable") || (to[0].Item1.Status["Quality"] == InventorySlots[i][0].Item1.Status["Quality"]))
                        {
                            //if items have same inks
                            if (to[0].Item1.IsInkEqual(InventorySlots[i][0].Item1))
                            {
                                // Matching stacks in unlocked rows get the same top-up rules as in
                                // the first pass.
                                int chestStackTotal = 0;
                                for (int j = 0; j < InventorySlots[i].Count; j++)
                                {
                                    chestStackTotal += InventorySlots[i][j].Item2;
                                }
                                if (chestStackTotal < 99)
                                {
                                    if (transferPerishable)
                                    {
                                        // The freshness-ordered merge works on the live player
                                        // slot.
                                        for (int j = 0; j < InventorySlots[i].Count && chestStackTotal < 99 && totalItemsLeft > 0; j++)
                                        {
                                            if (InventorySlots[i][j].Item1.Status["Freshness"] == to[0].Item1.Status["Freshness"])
                                            {
                                                if (chestStackTotal + to[0].Item2 <= 99)
                                                {
                                                    InventorySlots[i][j] = new Tuple<StaticItem, int>(to[0].Item1, InventorySlots[i][j].Item2 + to[0].Item2);
                                                    DisplayInventorySlots[i] = InventorySlots[i];
                                                    AddToPlayerInventory(to[0]);
                                                    chestStackTotal += to[0].Item2;
                                                    totalItemsLeft -= to[0].Item2;
                                                    to.RemoveAt(0);
                                                    //if this stack is okay, move on to the next stack
                                                    continue;
                                                }
                                                else
                                                {
                                                    // Partial fill: the slot reaches 99 and to[0] keeps
                                                    // the rest for a later slot.
                                                    int remainingSpace = 99 - chestStackTotal;
                                                    InventorySlots[i][j] = new Tuple<StaticItem, int>(to[0].Item1, InventorySlots[i][j].Item2 + remainingSpace);
                                                    DisplayInventorySlots[i] = InventorySlots[i];
                                                    AddToPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                    chestStackTotal += remainingSpace;
                                                    totalItemsLeft -= remainingSpace;
                                                    to[0] = new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2 - remainingSpace);
                                                    //if this stack is full, we know this item stack is used up, so can we break out of the for loop and check the next possible inventory slot off.
                                                    break;
                                                }
                                            }
                                            else if (InventorySlots[i][j].Item1.Status["Freshness"] > to[0].Item1.Status["Freshness"])
                                            {
                                                //if this stack is not okay, insert new thing in the middle
                                                if (chestStackTotal + to[0].Item2 <= 99)
                                                {
                                                    // This insert in front of the first entry with
                                                    // larger Freshness keeps the order.
                                                    InventorySlots[i].Insert(j, new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2));
                                                    DisplayInventorySlots[i] = InventorySlots[i];
                                                    AddToPlayerInventory(to[0]);
                                                    chestStackTotal += to[0].Item2;
                                                    totalItemsLeft -= to[0].Item2;
                                                    to.RemoveAt(0);
                                                }
                                                else
                                                {
                                                    int remainingSpace = 99 - chestStackTotal;
                                                    InventorySlots[i].Insert(j, new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                    DisplayInventorySlots[i] = InventorySlots[i];
                                                    AddToPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                    chestStackTotal += remainingSpace;
                                                    totalItemsLeft -= remainingSpace;
                                                    to[0] = new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2 - remainingSpace);
                                                    break;
                                                }

                                            }
                                        }
                                        //if we reached the end of the stack, and this stack still isn't full, add stuff to the end
                                        while (chestStackTotal < 99 && totalItemsLeft > 0)
                                        {
                                            // Units are appended at the end while the slot is
                                            // below 99.
                                            if (chestStackTotal + to[0].Item2 <= 99)
                                            {
                                                InventorySlots[i].Add(new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2));
                                                DisplayInventorySlots[i] = InventorySlots[i];
                                                AddToPlayerInventory(to[0]);
                                                chestStackTotal += to[0].Item2;
                                                totalItemsLeft -= to[0].Item2;
                                                to.RemoveAt(0);
                                            }
                                            else
                                            {
                                                int remainingSpace = 99 - chestStackTotal;
                                                InventorySlots[i].Add(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                DisplayInventorySlots[i] = InventorySlots[i];
                                                AddToPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                chestStackTotal += remainingSpace;
                                                totalItemsLeft -= remainingSpace;
                                                to[0] = new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2 - remainingSpace);
                                                break;

                                            }

                                        }

                                    }
                                    else
                                    {
                                        // On overflow the slot collapses to 99 of the incoming
                                        // StaticItem, and the remainder moves to to[0].
                                        if (chestStackTotal + totalItemsLeft > 99)
                                        {
                                            InventorySlots[i] = new List<Tuple<StaticItem, int>>() { new Tuple<StaticItem, int>(to[0].Item1, 99) };
                                            DisplayInventorySlots[i] = InventorySlots[i];
                                            AddToPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, 99 - chestStackTotal));
                                            to[0] = new Tuple<StaticItem, int>(to[0].Item1, chestStackTotal + totalItemsLeft - 99);
                                            totalItemsLeft -= 99 - chestStackTotal;
                                        }
                                        else
                                        {
                                            // Everything fits, so the existing StaticItem keeps
                                            // the combined count and the pass stops.
                                            InventorySlots[i] = new List<Tuple<StaticItem, int>>() { new Tuple<StaticItem, int>(InventorySlots[i][0].Item1, chestStackTotal + totalItemsLeft) };
                                            DisplayInventorySlots[i] = InventorySlots[i];
                                            AddToPlayerInventory(to);
                                            to = new List<Tuple<StaticItem, int>>();
                                            break;
                                        }

                                    }
                                }


                            }

                        }
                    }
                }

            }
            // When noTransfersToEmptyLockedSpaces is false, a third pass repeats the second one
            // without the locked-row check, so leftovers may land in locked rows. When it is true,
            // anything still in to goes back to the source slot.
            if (!noTransfersToEmptyLockedSpaces)
            {
                for (int i = 0; i < InventorySlots.Length && to.Count > 0; i++)
                {
                    // Empty slots are filled as in the second pass, but now at any index.
                    if (InventorySlots[i].Count == 0)
                    {
                        if (totalItemsLeft > 99)
                        {
                            // This uses the same 99-unit split over the entries of to as in the
                            // second pass.
                            int remainingSpace = 99;
                            totalItemsLeft -= 99;
                            InventorySlots[i] = new List<Tuple<StaticItem, int>>();
                            while (remainingSpace > 0)
                            {
                                if (to[0].Item2 > remainingSpace)
                                {
                                    InventorySlots[i].Add(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                    AddToPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                    to[0] = new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2 - remainingSpace);
                                    remainingSpace = 0;
                                }
                                else
                                {
                                    remainingSpace -= to[0].Item2;
                                    InventorySlots[i].Add(to[0]);
                                    AddToPlayerInventory(to[0]);
                                    to.RemoveAt(0);
                                }
                            }
                            DisplayInventorySlots[i] = InventorySlots[i];
                        }
                        else
                        {
                            // The slot takes the list to itself, then to is replaced so the pass
                            // ends.
                            InventorySlots[i] = to;
                            DisplayInventorySlots[i] = InventorySlots[i];
                            AddToPlayerInventory(to);
                            to = new List<Tuple<StaticItem, int>>();
                        }
                    }
                    else if (!transferIndividual && InventorySlots[i][0].Item1.BaseItem == itemToTransfer)
                    {
                        //if item is same type, not individual, has same quality
                        if (!itemToTransfer.Tags.Contains("Variable") || (to[0].Item1.Status["Quality"] == InventorySlots[i][0].Item1.Status["Quality"]))
                        {
                            //if items have same inks
                            if (to[0].Item1.IsInkEqual(InventorySlots[i][0].Item1))
                            {
                                // Matching stacks are topped up again, now including those in
                                // locked rows.
                                int chestStackTotal = 0;
                                for (int j = 0; j < InventorySlots[i].Count; j++)
                                {
                                    chestStackTotal += InventorySlots[i][j].Item2;
                                }
                                if (chestStackTotal < 99)
                                {
                                    if (transferPerishable)
                                    {
                                        // The freshness-ordered merge works on the live slot list.
                                        for (int j = 0; j < InventorySlots[i].Count && chestStackTotal < 99 && totalItemsLeft > 0; j++)
                                        {
                                            if (InventorySlots[i][j].Item1.Status["Freshness"] == to[0].Item1.Status["Freshness"])
                                            {
                                                if (chestStackTotal + to[0].Item2 <= 99)
                                                {
                                                    InventorySlots[i][j] = new Tuple<StaticItem, int>(to[0].Item1, InventorySlots[i][j].Item2 + to[0].Item2);
                                                    DisplayInventorySlots[i] = InventorySlots[i];
                                                    AddToPlayerInventory(to[0]);
                                                    chestStackTotal += to[0].Item2;
                                                    totalItemsLeft -= to[0].Item2;
                                                    to.RemoveAt(0);
                                                    //if this stack is okay, move on to the next stack
                                                    continue;
                                                }
                                                else
                                                {
                                                    // Partial fill up to 99, with the rest kept in
                                                    // to[0].
                                                    int remainingSpace = 99 - chestStackTotal;
                                                    InventorySlots[i][j] = new Tuple<StaticItem, int>(to[0].Item1, InventorySlots[i][j].Item2 + remainingSpace);
                                                    DisplayInventorySlots[i] = InventorySlots[i];
                                                    AddToPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                    chestStackTotal += remainingSpace;
                                                    totalItemsLeft -= remainingSpace;
                                                    to[0] = new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2 - remainingSpace);
                                                    //if this stack is full, we know this item stack is used up, so can we break out of the for loop and check the next possible inventory slot off.
                                                    break;
                                                }
                                            }
                                            else if (InventorySlots[i][j].Item1.Status["Freshness"] > to[0].Item1.Status["Freshness"])
                                            {
                                                //if this stack is not okay, insert new thing in the middle
                                                if (chestStackTotal + to[0].Item2 <= 99)
                                                {
                                                    // This insert in front of the first entry with
                                                    // larger Freshness keeps the order.
                                                    InventorySlots[i].Insert(j, new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2));
                                                    DisplayInventorySlots[i] = InventorySlots[i];
                                                    AddToPlayerInventory(to[0]);
                                                    chestStackTotal += to[0].Item2;
                                                    totalItemsLeft -= to[0].Item2;
                                                    to.RemoveAt(0);
                                                }
                                                else
                                                {
                                                    int remainingSpace = 99 - chestStackTotal;
                                                    InventorySlots[i].Insert(j, new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                    DisplayInventorySlots[i] = InventorySlots[i];
                                                    AddToPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                    chestStackTotal += remainingSpace;
                                                    totalItemsLeft -= remainingSpace;
                                                    to[0] = new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2 - remainingSpace);
                                                    break;
                                                }

                                            }
                                        }
                                        //if we reached the end of the stack, and this stack still isn't full, add stuff to the end
                                        while (chestStackTotal < 99 && totalItemsLeft > 0)
                                        {
                                            // Units are appended at the end while the slot is
                                            // below 99.
                                            if (chestStackTotal + to[0].Item2 <= 99)
                                            {
                                                InventorySlots[i].Add(new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2));
                                                DisplayInventorySlots[i] = InventorySlots[i];
                                                AddToPlayerInventory(to[0]);
                                                chestStackTotal += to[0].Item2;
                                                totalItemsLeft -= to[0].Item2;
                                                to.RemoveAt(0);
                                            }
                                            else
                                            {
                                                int remainingSpace = 99 - chestStackTotal;
                                                InventorySlots[i].Add(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                DisplayInventorySlots[i] = InventorySlots[i];
                                                AddToPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, remainingSpace));
                                                chestStackTotal += remainingSpace;
                                                totalItemsLeft -= remainingSpace;
                                                to[0] = new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2 - remainingSpace);
                                                break;

                                            }

                                        }

                                    }
                                    else
                                    {
                                        // On overflow the slot is set to 99, and to[0] holds the
                                        // remainder.
                                        if (chestStackTotal + totalItemsLeft > 99)
                                        {
                                            InventorySlots[i] = new List<Tuple<StaticItem, int>>() { new Tuple<StaticItem, int>(to[0].Item1, 99) };
                                            DisplayInventorySlots[i] = InventorySlots[i];
                                            AddToPlayerInventory(new Tuple<StaticItem, int>(to[0].Item1, 99 - chestStackTotal));
                                            to[0] = new Tuple<StaticItem, int>(to[0].Item1, chestStackTotal + totalItemsLeft - 99);
                                            totalItemsLeft -= 99 - chestStackTotal;
                                        }
                                        else
                                        {
                                            // Everything fits, so the slot takes the combined
                                            // count and to empties.
                                            InventorySlots[i] = new List<Tuple<StaticItem, int>>() { new Tuple<StaticItem, int>(InventorySlots[i][0].Item1, chestStackTotal + totalItemsLeft) };
                                            DisplayInventorySlots[i] = InventorySlots[i];
                                            AddToPlayerInventory(to);
                                            to = new List<Tuple<StaticItem, int>>();
                                            break;
                                        }

                                    }
                                }


                            }

                        }
                    }
                }
            }
            

        }
        // from is non-empty only after a single-unit move that left something in the source slot.
        // It is combined with any unit that could not be placed, so the source slot can be
        // rebuilt.
        if (from.Count > 0)
        {
            if (to.Count > 0)
            {
                if (transferPerishable)
                {
                    // An unplaced perishable unit is the last entry of to. If its Freshness equals
                    // that of from's first entry, the two merge back into one entry; otherwise the
                    // entries of from are appended. Example: [(f1,1)] plus [(f1,4)] gives
                    // [(f1,5)], and [(f1,1)] plus [(f2,3)] gives both.
                    if (to[to.Count - 1].Item1.Status["Freshness"] == from[0].Item1.Status["Freshness"])
                    {
                        to[to.Count - 1] = new Tuple<StaticItem, int>(to[to.Count - 1].Item1, to[to.Count - 1].Item2 + from[0].Item2);
                        from.RemoveAt(0);
                    }
                    to.AddRange(from);
                }
                else
                {
                    // A non-perishable unit that was not placed folds back into one entry.
                    // Example: to [(A,1)] plus from [(A,4)] gives [(A,5)].
                    to[0] = new Tuple<StaticItem, int>(to[0].Item1, to[0].Item2 + from[0].Item2);
                }
            }
            else
            {
                // The unit was placed, so the source slot becomes only the remainder. Example:
                // [(A,4)].
                to = from;
            }
        }
        // The source slot is written last with whatever to now holds, and an empty to clears the
        // slot.
        if (entity == null) {
            InventorySlots[inventorySlot] = to;
            // The display array is given the same list as the slot, like every other player-side
            // edit.
            DisplayInventorySlots[inventorySlot] = InventorySlots[inventorySlot];

        }
        else
        {
            // An Id 35 source is not rewritten here, so its slot keeps the unit that was read.
            if(entity.EntityState.Base.Id != 35) //save jar
                UpdateEntityWithInventory(entity, inventorySlot, to);
        }

    }
}
