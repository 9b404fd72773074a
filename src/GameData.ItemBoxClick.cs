/*
 * Handles a click on one item box, in either the player's own slots (entity null) or the slots of
 * another entity, and moves stacks between those boxes and a carried hand held in CarriedItems.
 * With an empty hand a click either transfers the box's contents straight across (grange screen,
 * chest screen, or a shift-move between the first ten player slots and the rest) or picks up the
 * whole stack or half of it. With a full hand a click drops, merges or swaps the held stack,
 * capping every merged stack at 99 units and, for items tagged Perishable, keeping the pairs of a
 * stack ordered by Freshness. OriginalItemSlot, OriginalItemSlotEntity and CarriedInInventory
 * record where the hand's contents came from, and they decide whether a drop calls
 * AddToPlayerInventory or RemoveFromPlayerInventory, or adjusts PlayerCharacter.Inventory
 * directly. A slot is a list of (StaticItem, count) pairs, and the stack size used throughout is
 * the sum of the counts over all of its pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using UnityEngine;

public partial class GameData {
    /// <summary>
    /// inventorySlot indexes InventorySlots when entity is null and entity.EntityState.Inventory
    /// otherwise. leftClick picks between whole-stack moves and half-stack or single-unit moves.
    /// The method first branches on whether the hand is empty, then on the active screen or on
    /// entity, and then on the click button. Player slot lists are edited in place or replaced in
    /// the InventorySlots array, while entity slots are always read out and then written back
    /// through UpdateEntityWithInventory.
    /// </summary>
    internal void ItemBoxClick(int inventorySlot, bool leftClick, Entity entity) {
        DeactivateItemInfoHover();
        DeactivateAnimalInfoHover();
        EntityState entityState = entity?.EntityState;

        // A null or empty CarriedItems means nothing is held. In that case the click takes items
        // from the clicked box rather than placing items into it.
        if (CarriedItems == null || CarriedItems.Count == 0) {
            // Clicking an empty box with an empty hand does nothing. For an entity, a slot key
            // that is missing counts as empty, so the indexer further down only runs once the key
            // is known to exist.
            if ((entity == null && InventorySlots[inventorySlot].Count == 0) || (entity != null && (!entity.EntityState.Inventory.ContainsKey(inventorySlot) || entity.EntityState.Inventory[inventorySlot].Count == 0)))
                return;

            // The grange screen path transfers items at once without using the hand. A player slot
            // sends a single unit to the chest entity, and an entity slot sends its contents back
            // into the player's slots.
            if (GrangeScreen.gameObject.activeInHierarchy) {
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

                // For the player, allItems becomes the slot list itself, so edits to allItems also
                // change InventorySlots[inventorySlot]. For an entity it is a ToList copy, which
                // must be written back at the end.
                var allItems = new List<Tuple<StaticItem, int>>();
                if (entity == null) {
                    allItems = InventorySlots[inventorySlot];
                } else {
                    allItems = entity.EntityState.Inventory[inventorySlot].ToList();
                }
                // The first pair stands for the whole stack: its BaseItem tags decide stacking,
                // because every pair in one slot shares a base item.
                BaseItem selectedBaseItem = allItems[0].Item1.BaseItem;
                bool individual = selectedBaseItem.Tags.Contains("Individual");
                bool perishable = selectedBaseItem.Tags.Contains("Perishable");
                // ChestSize is stored as text in the chest's base values and parsed with
                // int.Parse, which throws on text that is not a number. A missing key gives -1, so
                // the chest loop below never runs and nothing moves.
                int chestSize = GrangeScreen.ChestEntity.EntityState.Base.Values.ContainsKey("ChestSize") ? int.Parse(GrangeScreen.ChestEntity.EntityState.Base.Values["ChestSize"]) : -1;

                // selectedItemCount is the total number of units in the stack. For [(a,3),(b,4)]
                // it is 7, and the perishable merge later counts it down as units are placed.
                int selectedItemCount = 0;
                for (int i = 0; i < allItems.Count; i++) {
                    selectedItemCount += allItems[i].Item2;
                }

                if (entity == null) {
                    // Only one unit goes to the chest on each click: the first empty chest slot
                    // below chestSize receives (item, 1), and both branches break. For example, a
                    // player slot of (apple, 5) leaves 4 apples behind and puts 1 in the chest. If
                    // every chest slot is occupied, nothing moves.
                    for (int j = 0; j < chestSize && allItems.Count > 0; j++) {
                        if (!GrangeScreen.ChestEntity.EntityState.Inventory.ContainsKey(j) || GrangeScreen.ChestEntity.EntityState.Inventory[j].Count == 0) {
                            var tmpSlot = new List<Tuple<StaticItem, int>>() { new Tuple<StaticItem,int>(allItems[0].Item1, 1)};
                            UpdateEntityWithInventory(GrangeScreen.ChestEntity, j, tmpSlot);
                            RemoveFromPlayerInventory(tmpSlot);

                            // The last unit of the front pair removes that pair. Otherwise its
                            // count drops by one. Because allItems aliases the player slot, the
                            // slot shrinks along with it.
                            if (allItems[0].Item2 == 1) {
                                allItems.RemoveAt(0);
                                break;
                            } else {
                                allItems[0] = new Tuple<StaticItem, int>(allItems[0].Item1, allItems[0].Item2 - 1);
                                break;
                            }
                        }
                    }
                } else {
                    // Entity contents go to the player's slots in index order. The first slot that
                    // is either empty or holds a compatible stack under 99 wins. An empty slot
                    // takes everything and ends the loop, while a partial merge lets the loop
                    // carry the remainder on to later slots.
                    for (int i = 0; i < InventorySlots.Length && allItems.Count > 0; i++) {
                        if (InventorySlots[i].Count == 0) {
                            // The whole list moves into the empty slot, and allItems is then
                            // replaced with a fresh empty list. Writing that empty list back at
                            // the end clears the entity's slot.
                            InventorySlots[i] = allItems;
                            DisplayInventorySlots[i] = InventorySlots[i];
                            AddToPlayerInventory(allItems);
                            allItems = new List<Tuple<StaticItem, int>>();
                            break;
                        }
                        else if (!individual && InventorySlots[i][0].Item1.BaseItem == selectedBaseItem) {
                            if (!selectedBaseItem.Tags.Contains("Variable") || (allItems[0].Item1.Status["Quality"] == InventorySlots[i][0].Item1.Status["Quality"])) {
                                if (allItems[0].Item1.IsInkEqual(InventorySlots[i][0].Item1)) {
                                    // count is the current size of the target stack, summed over
                                    // its pairs. A stack already at 99 or more is skipped with
                                    // continue.
                                    int count = 0;

                                    for (int j = 0; j < InventorySlots[i].Count; j++) {
                                        count += InventorySlots[i][j].Item2;
                                    }

                                    if (count >= 99)
                                        continue;

                                    // A perishable stack holds one pair per Freshness value, kept
                                    // in ascending Freshness order. Each incoming pair is merged
                                    // into the pair with equal freshness, or inserted before the
                                    // first pair with greater freshness. The while loop after it
                                    // appends whatever is fresher than everything already in the
                                    // slot.
                                    if (perishable) {

                                        // The walk stops once the target reaches 99 or every
                                        // selected unit has been placed. Because entries can be
                                        // inserted during the walk, j keeps moving past the newly
                                        // inserted pair.
                                        for (int j = 0; j < InventorySlots[i].Count && count < 99 && selectedItemCount > 0; j++) {
                                            if (InventorySlots[i][j].Item1.Status["Freshness"] == allItems[0].Item1.Status["Freshness"]) {
                                                // The whole front pair fits, so its units are added
                                                // to the matching pair, the front pair is dropped,
                                                // and the walk continues with the next incoming
                                                // pair.
                                                if (count + allItems[0].Item2 <= 99) {
                                                    InventorySlots[i][j] = new Tuple<StaticItem, int>(allItems[0].Item1, InventorySlots[i][j].Item2 + allItems[0].Item2);
                                                    DisplayInventorySlots[i] = InventorySlots[i];
                                                    AddToPlayerInventory(allItems[0]);
                                                    count += allItems[0].Item2;
                                                    selectedItemCount -= allItems[0].Item2;
                                                    allItems.RemoveAt(0);
                                                    continue;
                                                } else {
                                                    // Only enough units to reach 99 are added. For
                                                    // example, with count 95 and an incoming pair of 10,
                                                    // remainder is 4: the target pair gains 4, the
                                                    // incoming pair keeps 6, and the walk ends because
                                                    // the slot is full.
                                                    int remainder = 99 - count;
                                                    InventorySlots[i][j] = new Tuple<StaticItem, int>(allItems[0].Item1, InventorySlots[i][j].Item2 + remainder);
                                                    DisplayInventorySlots[i] = InventorySlots[i];
                                                    AddToPlayerInventory(new Tuple<StaticItem, int>(allItems[0].Item1, remainder));
                                                    count += remainder;
                                                    selectedItemCount -= remainder;
                                                    allItems[0] = new Tuple<StaticItem, int>(allItems[0].Item1, (allItems[0].Item2 - remainder));
                                                    break;
                                                }
                                            } else if (InventorySlots[i][j].Item1.Status["Freshness"] > allItems[0].Item1.Status["Freshness"]) {
                                                if (count + allItems[0].Item2 <= 99) {
                                                    InventorySlots[i].Insert(j, new Tuple<StaticItem, int>(allItems[0].Item1, allItems[0].Item2));
                                                    DisplayInventorySlots[i] = InventorySlots[i];
                                                    AddToPlayerInventory(allItems[0]);
                                                    count += allItems[0].Item2;
                                                    selectedItemCount -= allItems[0].Item2;
                                                    allItems.RemoveAt(0);
                                                    continue;
                                                } else {
                                                    // The inserted pair is cut to the space that is
                                                    // left. The rest of the front pair stays in allItems
                                                    // so the next player slot can take it.
                                                    int remainder = 99 - count;
                                                    InventorySlots[i].Insert(j, new Tuple<StaticItem, int>(allItems[0].Item1, remainder));
                                                    DisplayInventorySlots[i] = InventorySlots[i];
                                                    AddToPlayerInventory(new Tuple<StaticItem, int>(allItems[0].Item1, remainder));
                                                    count += remainder;
                                                    selectedItemCount -= remainder;
                                                    allItems[0] = new Tuple<StaticItem, int>(allItems[0].Item1, (allItems[0].Item2 - remainder));
                                                    break;
                                                }
                                            }
                                        }

                                        // Pairs that are fresher than everything in the target are
                                        // appended at the end. The loop stops when the slot
                                        // reaches 99 or selectedItemCount reaches 0. If the slot
                                        // fills first, the outer loop carries the leftover on to
                                        // the next slot.
                                        while (count < 99) {
                                            if (selectedItemCount <= 0) {
                                                break;
                                            }

                                            if (count + allItems[0].Item2 <= 99) {
                                                InventorySlots[i].Add(new Tuple<StaticItem, int>(allItems[0].Item1, allItems[0].Item2));
                                                DisplayInventorySlots[i] = InventorySlots[i];
                                                AddToPlayerInventory(allItems[0]);
                                                count += allItems[0].Item2;
                                                selectedItemCount -= allItems[0].Item2;
                                                allItems.RemoveAt(0);
                                            } else {
                                                int remainder = 99 - count;
                                                InventorySlots[i].Add(new Tuple<StaticItem, int>(allItems[0].Item1, remainder));
                                                DisplayInventorySlots[i] = InventorySlots[i];
                                                AddToPlayerInventory(new Tuple<StaticItem, int>(allItems[0].Item1, remainder));
                                                count += remainder;
                                                selectedItemCount -= remainder;
                                                allItems[0] = new Tuple<StaticItem, int>(allItems[0].Item1, (allItems[0].Item2 - remainder));
                                                continue;
                                            }
                                        }
                                    } else {
                                        
                                        // A non-perishable stack is kept as a single pair. For
                                        // example, with count 90 and 20 selected, the slot becomes
                                        // 99, 9 units are passed to AddToPlayerInventory, and the
                                        // front pair keeps 11 for the next slot. The loop does not
                                        // break here.
                                        if (count + selectedItemCount > 99) {
                                            InventorySlots[i] = new List<Tuple<StaticItem, int>> { new Tuple<StaticItem, int>(allItems[0].Item1, 99) };
                                            DisplayInventorySlots[i] = InventorySlots[i];
                                            AddToPlayerInventory(new Tuple<StaticItem, int>(allItems[0].Item1, 99 - count));
                                            allItems[0] = new Tuple<StaticItem, int>(allItems[0].Item1, count + selectedItemCount - 99);
                                            selectedItemCount -= (99 - count);
                                        } else {
                                            // Everything fits, so the slot becomes one pair
                                            // holding the combined total. The selected list is
                                            // passed to AddToPlayerInventory and then emptied,
                                            // which ends the transfer.
                                            InventorySlots[i] = new List<Tuple<StaticItem, int>> { new Tuple<StaticItem, int>(InventorySlots[i][0].Item1, count + selectedItemCount) };
                                            DisplayInventorySlots[i] = InventorySlots[i];
                                            AddToPlayerInventory(allItems);
                                            allItems = new List<Tuple<StaticItem, int>>();
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Whatever could not be placed goes back to the clicked box. For the player this
                // reassigns the slot, and for an entity UpdateEntityWithInventory writes back the
                // leftover, possibly an empty list.
                if (entity == null) {
                    InventorySlots[inventorySlot] = allItems;
                } else {
                    UpdateEntityWithInventory(entity, inventorySlot, allItems);
                }
            } else if (ChestScreen.gameObject.activeInHierarchy && !GameInputManager.Shift && !GameInputManager.InventoryModifier) {
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
                MoveItemsToOrFromChest(inventorySlot, leftClick, entity, false);
            } else {
                // Shift or the inventory modifier on the inventory tab moves the stack across the
                // boundary at index 10. Slots 0 to 9 swap with the first empty slot from 10
                // upward, and higher slots swap with the first empty slot among 0 to 9. The swap
                // exchanges list references, so the empty list ends up in the clicked slot.
                if (TabbedMenu.Tabs[(int)TabState.INVENTORY].activeInHierarchy && (GameInputManager.Shift || GameInputManager.InventoryModifier)) {
                    if (inventorySlot < 10) {
                        for (int i = 10; i < InventorySlots.Length; i++) {
                            if (InventorySlots[i].Count == 0) {
                                var tmp = InventorySlots[i];
                                InventorySlots[i] = InventorySlots[inventorySlot];
                                InventorySlots[inventorySlot] = tmp;
                                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
                                return;
                            }
                        }
                    } else {
                        for (int i = 0; i < 10; i++) {
                            if (InventorySlots[i].Count == 0) {
                                var tmp = InventorySlots[i];
                                InventorySlots[i] = InventorySlots[inventorySlot];
                                InventorySlots[inventorySlot] = tmp;
                                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
                                return;
                            }
                        }
                    }
                    // If the other range has no empty slot, the click ends here with no sound and
                    // no pickup.
                    return;
                }

                // This is the pickup path. It records the origin slot and entity, and sets
                // CarriedInInventory to true only when the stack came from the player's own slots,
                // which later decides how the player's inventory is updated on a drop.
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
                OriginalItemSlot = inventorySlot;
                OriginalItemSlotEntity = entity;
                CarriedInInventory = entity == null;
                List<Tuple<StaticItem, int>> allItems = new List<Tuple<StaticItem, int>>();
                if (entity == null) {
                    allItems = InventorySlots[OriginalItemSlot];
                } else {
                    allItems = entity.EntityState.Inventory[OriginalItemSlot].ToList();
                }

                if (leftClick) {
                    // A left click takes the entire stack. The player slot is given a new empty
                    // list, so CarriedItems keeps the original list object. For an entity,
                    // allItems is emptied so that the write-back after the branch clears its slot.
                    CarriedItems = allItems;
                    if (entity == null) {
                        InventorySlots[OriginalItemSlot] = new List<Tuple<StaticItem, int>>();
                    } else {
                        allItems = new List<Tuple<StaticItem, int>>();
                    }
                } else {
                    CarriedItems = new List<Tuple<StaticItem, int>>();
                    int count = 0;

                    for (int i = 0; i < allItems.Count; i++) {
                        count += allItems[i].Item2;
                    }

                    // A right click takes half the stack, rounded up, with a minimum of one. For
                    // example, count 7 gives 3 + 1 = 4 held and 3 left, while count 1 gives 1 held
                    // and 0 left.
                    int toHold = Mathf.Max((count / 2) + (count % 2), 1);

                    // Units are taken from the front pairs first, which for a perishable stack are
                    // the lowest freshness. For example, [(a,2),(b,5)] with toHold 4 carries (a,2)
                    // and (b,2) and leaves (b,3) in the slot.
                    for (int i = 0; (i < allItems.Count) && (toHold > 0); i++) {
                        // A pair larger than the remaining amount is split: the hand gets exactly
                        // toHold units, the pair keeps the rest, and the loop ends.
                        if (allItems[i].Item2 > toHold) {
                            CarriedItems.Add(new Tuple<StaticItem, int>(allItems[i].Item1, toHold));
                            allItems[i] = new Tuple<StaticItem, int>(allItems[i].Item1, allItems[i].Item2 - toHold);
                            toHold = 0;
                        } else {
                            toHold -= allItems[i].Item2;
                            CarriedItems.Add(allItems[i]);
                            // i is stepped back after RemoveAt, so the pair that shifts into
                            // index i is taken next.
                            allItems.RemoveAt(i);
                            i--;
                        }
                    }
                }

                // Only entity slots need this write-back. For the player, allItems is the slot
                // list itself and was edited in place.
                if (entity != null) {
                    UpdateEntityWithInventory(entity, OriginalItemSlot, allItems);
                }
            }
        } else if (CarriedItems != null) {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

            if (entity == null) {
                // Dropping into the player's own slots. Whenever the held items did not originate
                // there (CarriedInInventory false), each move also passes the placed amount to
                // AddToPlayerInventory or adds it to PlayerCharacter.Inventory.
                if (leftClick) {
                    BaseItem carriedItem = CarriedItems[0].Item1.BaseItem;
                    // An empty slot takes the whole held list, and the hand is reset to a new
                    // empty list.
                    if (InventorySlots[inventorySlot].Count == 0) {
                        InventorySlots[inventorySlot] = CarriedItems;
                        if (!CarriedInInventory) {
                            AddToPlayerInventory(CarriedItems);
                        }
                        CarriedItems = new List<Tuple<StaticItem, int>>();
                    } else if (!carriedItem.Tags.Contains("Individual") && carriedItem == InventorySlots[inventorySlot][0].Item1.BaseItem) {
                        if (!carriedItem.Tags.Contains("Variable") || CarriedItems[0].Item1.Status["Quality"] == InventorySlots[inventorySlot][0].Item1.Status["Quality"]) {
                            if (CarriedItems[0].Item1.IsInkEqual(InventorySlots[inventorySlot][0].Item1)) {
                                int count = 0;
                                for (int i = 0; i < InventorySlots[inventorySlot].Count; i++) {
                                    count += InventorySlots[inventorySlot][i].Item2;
                                }

                                // If the target is already full, the hand and the slot exchange
                                // contents and the origin moves to this slot, so a later drop
                                // swaps relative to here.
                                if (count >= 99) {
                                    if (!CarriedInInventory) {
                                        AddToPlayerInventory(CarriedItems);
                                    }
                                    var tmp = InventorySlots[inventorySlot];
                                    InventorySlots[inventorySlot] = CarriedItems;
                                    CarriedItems = tmp;
                                    OriginalItemSlot = inventorySlot;
                                    OriginalItemSlotEntity = entity;
                                    CarriedInInventory = entity == null;
                                    return;
                                }

                                // Each held pair is merged by Freshness, just as in the grange
                                // path. toAdd is all of the pair when it fits, otherwise only 99 -
                                // count. count is advanced before the pair is placed, so the check
                                // after placement sees the new total.
                                if (carriedItem.Tags.Contains("Perishable")) {
                                    for (int i = 0; i < CarriedItems.Count; i++) {
                                        // For example, with count 95 and a held pair of 6,
                                        // fitsCompletely is false and toAdd is 4. The slot pair
                                        // gains 4, the held pair drops to 2, and the check below
                                        // stops the loop at 99.
                                        bool fitsCompletely = count + CarriedItems[i].Item2 <= 99;
                                        int toAdd = fitsCompletely ? CarriedItems[i].Item2 : 99 - count;

                                        count += toAdd;

                                        bool used = false;

                                        for (int j = 0; j < InventorySlots[inventorySlot].Count; j++) {
                                            if (CarriedItems[i].Item1.Status["Freshness"] == InventorySlots[inventorySlot][j].Item1.Status["Freshness"]) {
                                                used = true;
                                                if (fitsCompletely) {
                                                    InventorySlots[inventorySlot][j] = new Tuple<StaticItem, int>(InventorySlots[inventorySlot][j].Item1, InventorySlots[inventorySlot][j].Item2 + toAdd);
                                                    if (!CarriedInInventory) {
                                                        // On this path the tally is raised directly in
                                                        // PlayerCharacter.Inventory by exactly the number of
                                                        // units placed. The ContainsKey guard used on the
                                                        // insert paths below is not present here.
                                                        PlayerCharacter.Inventory[CarriedItems[i].Item1] += toAdd;
                                                    }
                                                    // After RemoveAt(i), the next pair shifts into index
                                                    // i, so i is stepped back to process it next.
                                                    CarriedItems.RemoveAt(i);
                                                    --i;
                                                    break;
                                                } else {
                                                    InventorySlots[inventorySlot][j] = new Tuple<StaticItem, int>(CarriedItems[i].Item1, InventorySlots[inventorySlot][j].Item2 + toAdd);
                                                    if (!CarriedInInventory) {
                                                        PlayerCharacter.Inventory[CarriedItems[i].Item1] += toAdd;
                                                    }
                                                    CarriedItems[i] = new Tuple<StaticItem, int>(CarriedItems[i].Item1, CarriedItems[i].Item2 - toAdd);
                                                    break;
                                                }
                                            } else if (CarriedItems[i].Item1.Status["Freshness"] < InventorySlots[inventorySlot][j].Item1.Status["Freshness"]) {
                                                used = true;
                                                if (fitsCompletely) {
                                                    InventorySlots[inventorySlot].Insert(j, new Tuple<StaticItem, int>(CarriedItems[i].Item1, CarriedItems[i].Item2));
                                                    if (!CarriedInInventory) {
                                                        if (!PlayerCharacter.Inventory.ContainsKey(CarriedItems[i].Item1)) {
                                                            PlayerCharacter.Inventory[CarriedItems[i].Item1] = 0;
                                                        }
                                                        PlayerCharacter.Inventory[CarriedItems[i].Item1] += CarriedItems[i].Item2;
                                                    }
                                                    CarriedItems.RemoveAt(i);
                                                    --i;
                                                    break;
                                                } else {
                                                    InventorySlots[inventorySlot].Insert(j, new Tuple<StaticItem, int>(CarriedItems[i].Item1, toAdd));
                                                    if (!CarriedInInventory) {
                                                        if (!PlayerCharacter.Inventory.ContainsKey(CarriedItems[i].Item1)) {
                                                            PlayerCharacter.Inventory[CarriedItems[i].Item1] = 0;
                                                        }
                                                        PlayerCharacter.Inventory[CarriedItems[i].Item1] += toAdd;
                                                    }
                                                    CarriedItems[i] = new Tuple<StaticItem, int>(CarriedItems[i].Item1, CarriedItems[i].Item2 - toAdd);
                                                    break;
                                                }
                                            }
                                        }

                                        // No slot pair had equal or greater freshness, so the held
                                        // units go to the end of the slot as its freshest pair.
                                        if (!used) {
                                            if (fitsCompletely) {
                                                InventorySlots[inventorySlot].Add(new Tuple<StaticItem, int>(CarriedItems[i].Item1, CarriedItems[i].Item2));
                                                if (!CarriedInInventory) {
                                                    if (!PlayerCharacter.Inventory.ContainsKey(CarriedItems[i].Item1)) {
                                                        PlayerCharacter.Inventory[CarriedItems[i].Item1] = 0;
                                                    }
                                                    PlayerCharacter.Inventory[CarriedItems[i].Item1] += CarriedItems[i].Item2;
                                                }
                                                CarriedItems.RemoveAt(i);
                                            } else {
                                                InventorySlots[inventorySlot].Add(new Tuple<StaticItem, int>(CarriedItems[i].Item1, toAdd));
                                                if (!CarriedInInventory) {
                                                    if (!PlayerCharacter.Inventory.ContainsKey(CarriedItems[i].Item1)) {
                                                        PlayerCharacter.Inventory[CarriedItems[i].Item1] = 0;
                                                    }
                                                    PlayerCharacter.Inventory[CarriedItems[i].Item1] += toAdd;
                                                }
                                                CarriedItems[i] = new Tuple<StaticItem, int>(CarriedItems[i].Item1, CarriedItems[i].Item2 - toAdd);
                                            }
                                            // As on the other paths, i is decremented, so after a
                                            // removal the pair that moves into index i is
                                            // processed next.
                                            --i;
                                        }

                                        // Once the slot is full, the remaining held pairs stay in
                                        // the hand.
                                        if (count >= 99) {
                                            break;
                                        }
                                    }
                                } else {
                                    // In a non-perishable slot the single pair is topped up to 99
                                    // and only the added units are counted. For example, with
                                    // count 95 and 10 held, the slot becomes 99, 4 units are
                                    // counted, and 6 stay held.
                                    if(count + CarriedItems[0].Item2 > 99) {
                                        int added = 99 - count;
                                        InventorySlots[inventorySlot][0] = new Tuple<StaticItem, int>(CarriedItems[0].Item1, 99);
                                        if (!CarriedInInventory) {
                                            PlayerCharacter.Inventory[CarriedItems[0].Item1] += added;
                                        }
                                        CarriedItems[0] = new Tuple<StaticItem, int>(CarriedItems[0].Item1, CarriedItems[0].Item2 - added);
                                    } else {
                                        // The entire held pair fits. It is merged into the single
                                        // slot pair and removed from the hand, which leaves the
                                        // hand empty if that was its only pair.
                                        InventorySlots[inventorySlot][0] = new Tuple<StaticItem, int>(CarriedItems[0].Item1, count + CarriedItems[0].Item2);
                                        if (!CarriedInInventory) {
                                            AddToPlayerInventory(CarriedItems);
                                        }
                                        CarriedItems.RemoveAt(0);
                                    }
                                }
                            } else {
                                // The items are the same but their ink differs, so they are
                                // swapped. If the player slot at OriginalItemSlot is now empty,
                                // the displaced stack goes there and the hand empties. Otherwise
                                // the hand holds the displaced stack, and the origin becomes the
                                // clicked slot.
                                if (!CarriedInInventory) {
                                    AddToPlayerInventory(CarriedItems);
                                }
                                var tmp = InventorySlots[inventorySlot];
                                InventorySlots[inventorySlot] = CarriedItems;
                                if (InventorySlots[OriginalItemSlot].Count == 0) {
                                    InventorySlots[OriginalItemSlot] = tmp;
                                    CarriedItems = new List<Tuple<StaticItem, int>>();
                                } else {
                                    CarriedItems = tmp;
                                }
                                OriginalItemSlot = inventorySlot;
                                OriginalItemSlotEntity = entity;
                                CarriedInInventory = entity == null;
                            }
                        } else {
                            // The Quality differs for a Variable item, so the same swap is used as
                            // for a different item.
                            if (!CarriedInInventory) {
                                AddToPlayerInventory(CarriedItems);
                            }
                            var tmp = InventorySlots[inventorySlot];
                            InventorySlots[inventorySlot] = CarriedItems;
                            if (InventorySlots[OriginalItemSlot].Count == 0) {
                                InventorySlots[OriginalItemSlot] = tmp;
                                CarriedItems = new List<Tuple<StaticItem, int>>();
                            } else {
                                CarriedItems = tmp;
                            }
                            OriginalItemSlot = inventorySlot;
                            OriginalItemSlotEntity = entity;
                            CarriedInInventory = entity == null;
                        }
                    } else {
                        // A different base item, or an item tagged Individual, can't merge, so the
                        // held stack and the slot swap using the same origin-slot rule.
                        if (!CarriedInInventory) {
                            AddToPlayerInventory(CarriedItems);
                        }
                        var tmp = InventorySlots[inventorySlot];
                        InventorySlots[inventorySlot] = CarriedItems;
                        if (InventorySlots[OriginalItemSlot].Count == 0) {
                            InventorySlots[OriginalItemSlot] = tmp;
                            CarriedItems = new List<Tuple<StaticItem, int>>();
                        } else {
                            CarriedItems = tmp;
                        }
                        OriginalItemSlot = inventorySlot;
                        OriginalItemSlotEntity = entity;
                        CarriedInInventory = entity == null;
                    }
                } else if (!leftClick) {
                    BaseItem carriedItem = CarriedItems[0].Item1.BaseItem;
                    // An empty slot receives one unit as a new single-pair list, and the method
                    // returns.
                    if (InventorySlots[inventorySlot].Count == 0) {
                        InventorySlots[inventorySlot] = new List<Tuple<StaticItem, int>> { new Tuple<StaticItem, int>(CarriedItems[0].Item1, 1) };
                        if (!CarriedInInventory) {
                            AddToPlayerInventory(new Tuple<StaticItem, int>(CarriedItems[0].Item1, 1));
                        }
                        if (CarriedItems[0].Item2 == 1) {
                            CarriedItems.RemoveAt(0);
                        } else {
                            CarriedItems[0] = new Tuple<StaticItem, int>(CarriedItems[0].Item1, CarriedItems[0].Item2 - 1);
                        }
                        return;
                    } else if (!carriedItem.Tags.Contains("Individual") && carriedItem == InventorySlots[inventorySlot][0].Item1.BaseItem) {
                        if (!carriedItem.Tags.Contains("Variable") || CarriedItems[0].Item1.Status["Quality"] == InventorySlots[inventorySlot][0].Item1.Status["Quality"]) {
                            if (CarriedItems[0].Item1.IsInkEqual(InventorySlots[inventorySlot][0].Item1)) {
                                int count = 0;
                                for (int i = 0; i < InventorySlots[inventorySlot].Count; i++) {
                                    count += InventorySlots[inventorySlot][i].Item2;
                                }

                                // A full compatible stack takes nothing on a right click. There is
                                // no swap.
                                if (count >= 99)
                                    return;

                                if (carriedItem.Tags.Contains("Perishable")) {
                                    bool used = false;
                                    // The single perishable unit either adds to the pair with
                                    // equal Freshness or is inserted before the first pair that is
                                    // fresher, so the ascending order is kept.
                                    for (int i = 0; i < InventorySlots[inventorySlot].Count; i++) {
                                        if (CarriedItems[0].Item1.Status["Freshness"] == InventorySlots[inventorySlot][i].Item1.Status["Freshness"]) {
                                            used = true;

                                            InventorySlots[inventorySlot][i] = new Tuple<StaticItem, int>(InventorySlots[inventorySlot][i].Item1, InventorySlots[inventorySlot][i].Item2 + 1);
                                            if (!CarriedInInventory) {
                                                AddToPlayerInventory(new Tuple<StaticItem, int>(CarriedItems[0].Item1, 1));
                                            }
                                            if (CarriedItems[0].Item2 == 1) {
                                                CarriedItems.RemoveAt(0);
                                            } else {
                                                CarriedItems[0] = new Tuple<StaticItem, int>(CarriedItems[0].Item1, CarriedItems[0].Item2 - 1);
                                            }
                                            break;
                                        } else if (CarriedItems[0].Item1.Status["Freshness"] < InventorySlots[inventorySlot][i].Item1.Status["Freshness"]) {
                                            used = true;
                                            InventorySlots[inventorySlot].Insert(i, new Tuple<StaticItem, int>(CarriedItems[0].Item1, 1));
                                            if (!CarriedInInventory) {
                                                AddToPlayerInventory(new Tuple<StaticItem, int>(CarriedItems[0].Item1, 1));
                                            }
                                            if (CarriedItems[0].Item2 == 1) {
                                                CarriedItems.RemoveAt(0);
                                            } else {
                                                CarriedItems[0] = new Tuple<StaticItem, int>(CarriedItems[0].Item1, CarriedItems[0].Item2 - 1);
                                            }
                                            break;
                                        }
                                    }

                                    // The unit is fresher than every pair in the slot, so it is
                                    // appended at the end.
                                    if (!used) {
                                        InventorySlots[inventorySlot].Add(new Tuple<StaticItem, int>(CarriedItems[0].Item1, 1));
                                        if (!CarriedInInventory) {
                                            AddToPlayerInventory(new Tuple<StaticItem, int>(CarriedItems[0].Item1, 1));
                                        }
                                        if (CarriedItems[0].Item2 == 1) {
                                            CarriedItems.RemoveAt(0);
                                            return;
                                        } else {
                                            CarriedItems[0] = new Tuple<StaticItem, int>(CarriedItems[0].Item1, CarriedItems[0].Item2 - 1);
                                        }
                                    }
                                } else {
                                    // A non-perishable stack is a single pair, so it is replaced
                                    // with its count plus one.
                                    InventorySlots[inventorySlot][0] = new Tuple<StaticItem, int>(CarriedItems[0].Item1, count + 1);
                                    if (!CarriedInInventory) {
                                        AddToPlayerInventory(new Tuple<StaticItem, int>(CarriedItems[0].Item1, 1));
                                    }
                                    if (CarriedItems[0].Item2 == 1) {
                                        CarriedItems.RemoveAt(0);
                                    } else {
                                        CarriedItems[0] = new Tuple<StaticItem, int>(CarriedItems[0].Item1, CarriedItems[0].Item2 - 1);
                                    }
                                }
                                return;
                            }
                        }
                    }

                    // A right click on an incompatible slot swaps only when the hand and the slot
                    // each hold exactly one unit in a single pair. In every other case the click
                    // leaves both unchanged. This swap updates CarriedInInventory but not
                    // OriginalItemSlot.
                    if (CarriedItems.Count == 1 && CarriedItems[0].Item2 == 1 && InventorySlots[inventorySlot].Count == 1 && InventorySlots[inventorySlot][0].Item2 == 1) {
                        if (!CarriedInInventory) {
                            AddToPlayerInventory(new Tuple<StaticItem, int>(CarriedItems[0].Item1, 1));
                        }
                        var tmp = InventorySlots[inventorySlot];
                        InventorySlots[inventorySlot] = CarriedItems;
                        CarriedItems = tmp;
                        CarriedInInventory = entity == null;
                    }
                }
            } else {
                // Dropping into another entity's slot mirrors the player branch, with the
                // bookkeeping reversed. When the held items came from the player's slots, units
                // that leave the hand are passed to RemoveFromPlayerInventory or subtracted from
                // PlayerCharacter.Inventory.
                if (leftClick) {
                    BaseItem carriedItem = CarriedItems[0].Item1.BaseItem;
                    // A missing or empty entity slot takes the whole held list through
                    // UpdateEntityWithInventory, and the hand is reset.
                    if (!entity.EntityState.Inventory.ContainsKey(inventorySlot) || entity.EntityState.Inventory[inventorySlot].Count == 0) {
                        UpdateEntityWithInventory(entity, inventorySlot, CarriedItems);
                        if (CarriedInInventory) {
                            RemoveFromPlayerInventory(CarriedItems);
                        }
                        CarriedItems = new List<Tuple<StaticItem, int>>();
                    } else if (!carriedItem.Tags.Contains("Individual") && carriedItem == entity.EntityState.Inventory[inventorySlot][0].Item1.BaseItem) {
                        if (!carriedItem.Tags.Contains("Variable") || CarriedItems[0].Item1.Status["Quality"] == entity.EntityState.Inventory[inventorySlot][0].Item1.Status["Quality"]) {
                            if (CarriedItems[0].Item1.IsInkEqual(entity.EntityState.Inventory[inventorySlot][0].Item1)) {
                                int count = 0;
                                for (int i = 0; i < entity.EntityState.Inventory[inventorySlot].Count; i++) {
                                    count += entity.EntityState.Inventory[inventorySlot][i].Item2;
                                }

                                // For a full entity stack the contents are swapped. The previous
                                // slot list is read first and then copied with ToList, which
                                // becomes the new hand.
                                if (count >= 99) {
                                    if (CarriedInInventory) {
                                        RemoveFromPlayerInventory(CarriedItems);
                                    }
                                    var tmp = entity.EntityState.Inventory[inventorySlot];
                                    UpdateEntityWithInventory(entity, inventorySlot, CarriedItems);
                                    CarriedItems = tmp.ToList();
                                    OriginalItemSlot = inventorySlot;
                                    OriginalItemSlotEntity = entity;
                                    CarriedInInventory = entity == null;
                                    return;
                                }

                                bool perishable = carriedItem.Tags.Contains("Perishable");
                                // The entity slot is edited as a ToList copy, which is then passed
                                // back through UpdateEntityWithInventory once the merge is done.
                                var allItems = entity.EntityState.Inventory[inventorySlot].ToList();
                                if (perishable) {
                                    // Unlike the player branch, the count < 99 test sits in the
                                    // loop condition, so the leftover held pairs stop being
                                    // processed as soon as the slot fills.
                                    for (int i = 0; i < CarriedItems.Count && count < 99; i++) {
                                        bool fitsCompletely = count + CarriedItems[i].Item2 <= 99;
                                        int toAdd = fitsCompletely ? CarriedItems[i].Item2 : 99 - count;

                                        count += toAdd;

                                        bool used = false;

                                        for (int j = 0; j < allItems.Count; j++) {
                                            if (CarriedItems[i].Item1.Status["Freshness"] == allItems[j].Item1.Status["Freshness"]) {
                                                used = true;
                                                if (fitsCompletely) {
                                                    allItems[j] = new Tuple<StaticItem, int>(allItems[j].Item1, allItems[j].Item2 + toAdd);
                                                    if (CarriedInInventory) {
                                                        // When the player's count for an item drops to 0,
                                                        // the entry is removed from
                                                        // PlayerCharacter.Inventory rather than being left
                                                        // with a value of zero.
                                                        PlayerCharacter.Inventory[CarriedItems[i].Item1] -= toAdd;
                                                        if (PlayerCharacter.Inventory[CarriedItems[i].Item1] == 0)
                                                            PlayerCharacter.Inventory.Remove(CarriedItems[i].Item1);
                                                    }
                                                    CarriedItems.RemoveAt(i);
                                                    --i;
                                                    break;
                                                } else {
                                                    allItems[j] = new Tuple<StaticItem, int>(CarriedItems[i].Item1, allItems[j].Item2 + toAdd);
                                                    if (CarriedInInventory) {
                                                        PlayerCharacter.Inventory[CarriedItems[i].Item1] -= toAdd;
                                                        if (PlayerCharacter.Inventory[CarriedItems[i].Item1] == 0)
                                                            PlayerCharacter.Inventory.Remove(CarriedItems[i].Item1);
                                                    }
                                                    CarriedItems[i] = new Tuple<StaticItem, int>(CarriedItems[i].Item1, CarriedItems[i].Item2 - toAdd);
                                                    break;
                                                }
                                            } else if (CarriedItems[i].Item1.Status["Freshness"] < allItems[j].Item1.Status["Freshness"]) {
                                                used = true;
                                                if (fitsCompletely) {
                                                    allItems.Insert(j, new Tuple<StaticItem, int>(CarriedItems[i].Item1, CarriedItems[i].Item2));
                                                    if (CarriedInInventory) {
                                                        PlayerCharacter.Inventory[CarriedItems[i].Item1] -= CarriedItems[i].Item2;
                                                        if (PlayerCharacter.Inventory[CarriedItems[i].Item1] == 0)
                                                            PlayerCharacter.Inventory.Remove(CarriedItems[i].Item1);
                                                    }
                                                    CarriedItems.RemoveAt(i);
                                                    --i;
                                                    break;
                                                } else {
                                                    allItems.Insert(j, new Tuple<StaticItem, int>(CarriedItems[i].Item1, toAdd));
                                                    if (CarriedInInventory) {
                                                        PlayerCharacter.Inventory[CarriedItems[i].Item1] -= toAdd;
                                                        if (PlayerCharacter.Inventory[CarriedItems[i].Item1] == 0)
                                                            PlayerCharacter.Inventory.Remove(CarriedItems[i].Item1);
                                                    }
                                                    CarriedItems[i] = new Tuple<StaticItem, int>(CarriedItems[i].Item1, CarriedItems[i].Item2 - toAdd);
                                                    break;
                                                }
                                            }
                                        }

                                        // No fresher pair was found, so the held units are
                                        // appended. i is stepped back so that the pair which
                                        // shifts into index i after a removal is handled next.
                                        if (!used) {
                                            if (fitsCompletely) {
                                                allItems.Add(new Tuple<StaticItem, int>(CarriedItems[i].Item1, CarriedItems[i].Item2));
                                                if (CarriedInInventory) {
                                                    PlayerCharacter.Inventory[CarriedItems[i].Item1] -= CarriedItems[i].Item2;
                                                    if (PlayerCharacter.Inventory[CarriedItems[i].Item1] == 0)
                                                        PlayerCharacter.Inventory.Remove(CarriedItems[i].Item1);
                                                }
                                                CarriedItems.RemoveAt(i);
                                            } else {
                                                allItems.Add(new Tuple<StaticItem, int>(CarriedItems[i].Item1, toAdd));
                                                if (CarriedInInventory) {
                                                    PlayerCharacter.Inventory[CarriedItems[i].Item1] -= toAdd;
                                                    if (PlayerCharacter.Inventory[CarriedItems[i].Item1] == 0)
                                                        PlayerCharacter.Inventory.Remove(CarriedItems[i].Item1);
                                                }
                                                CarriedItems[i] = new Tuple<StaticItem, int>(CarriedItems[i].Item1, CarriedItems[i].Item2 - toAdd);
                                            }
                                            --i;
                                        }
                                    }
                                } else {
                                    // A non-perishable entity stack is topped up to 99. For
                                    // example, with count 97 and 5 held, 2 units are removed from
                                    // the player's count and 3 stay in the hand.
                                    if (count + CarriedItems[0].Item2 > 99) {
                                        int added = 99 - count;
                                        allItems[0] = new Tuple<StaticItem, int>(CarriedItems[0].Item1, 99);
                                        if (CarriedInInventory) {
                                            PlayerCharacter.Inventory[CarriedItems[0].Item1] -= added;
                                            if (PlayerCharacter.Inventory[CarriedItems[0].Item1] == 0)
                                                PlayerCharacter.Inventory.Remove(CarriedItems[0].Item1);
                                        }
                                        CarriedItems[0] = new Tuple<StaticItem, int>(CarriedItems[0].Item1, CarriedItems[0].Item2 - added);
                                    } else {
                                        allItems[0] = new Tuple<StaticItem, int>(CarriedItems[0].Item1, count + CarriedItems[0].Item2);
                                        if (CarriedInInventory) {
                                            RemoveFromPlayerInventory(CarriedItems);
                                        }
                                        CarriedItems.RemoveAt(0);
                                    }
                                }

                                // The merged copy is written to the entity slot regardless of
                                // whether it changed.
                                UpdateEntityWithInventory(entity, inventorySlot, allItems);
                            } else {
                                // The ink does not match, so the held stack and the entity slot
                                // swap. The hand receives a ToList copy of the slot's previous
                                // contents, and the origin becomes this slot.
                                if (CarriedInInventory) {
                                    RemoveFromPlayerInventory(CarriedItems);
                                }
                                var tmp = entity.EntityState.Inventory[inventorySlot];
                                UpdateEntityWithInventory(entity, inventorySlot, CarriedItems);
                                CarriedItems = tmp.ToList();


                                OriginalItemSlot = inventorySlot;
                                OriginalItemSlotEntity = entity;
                                CarriedInInventory = entity == null;
                            }
                        } else {
                            // The Quality differs for a Variable item, so the stacks swap as
                            // above.
                            if (CarriedInInventory) {
                                RemoveFromPlayerInventory(CarriedItems);
                            }
                            var tmp = entity.EntityState.Inventory[inventorySlot];
                            UpdateEntityWithInventory(entity, inventorySlot, CarriedItems);
                            CarriedItems = tmp.ToList();
 

                            OriginalItemSlot = inventorySlot;
                            OriginalItemSlotEntity = entity;
                            CarriedInInventory = entity == null;
                        }
                    } else {
                        // A different or Individual item swaps with the entity slot in the same
                        // way.
                        if (CarriedInInventory) {
                            RemoveFromPlayerInventory(CarriedItems);
                        }
                        var tmp = entity.EntityState.Inventory[inventorySlot];
                        UpdateEntityWithInventory(entity, inventorySlot, CarriedItems);
                        CarriedItems = tmp.ToList();


                        OriginalItemSlot = inventorySlot;
                        OriginalItemSlotEntity = entity;
                        CarriedInInventory = entity == null;
                    }
                } else if (!leftClick) {
                    BaseItem carriedItem = CarriedItems[0].Item1.BaseItem;
                    var allItems = entity.EntityState.Inventory.ContainsKey(inventorySlot) ? entity.EntityState.Inventory[inventorySlot].ToList() : new List<Tuple<StaticItem, int>>();
                    // An empty entity slot gains a single pair of one unit taken from the hand.
                    if (allItems.Count == 0) {
                        allItems.Add(new Tuple<StaticItem, int>(CarriedItems[0].Item1, 1));
                        if (CarriedInInventory) {
                            RemoveFromPlayerInventory(new Tuple<StaticItem, int>(CarriedItems[0].Item1, 1));
                        }
                        if (CarriedItems[0].Item2 == 1) {
                            CarriedItems.RemoveAt(0);
                        } else {
                            CarriedItems[0] = new Tuple<StaticItem, int>(CarriedItems[0].Item1, CarriedItems[0].Item2 - 1);
                        }
                    } else {
                        if (!carriedItem.Tags.Contains("Individual") && carriedItem == allItems[0].Item1.BaseItem) {
                            if (!carriedItem.Tags.Contains("Variable") || CarriedItems[0].Item1.Status["Quality"] == allItems[0].Item1.Status["Quality"]) {
                                if (CarriedItems[0].Item1.IsInkEqual(allItems[0].Item1)) {
                                    int count = 0;
                                    for (int i = 0; i < allItems.Count; i++) {
                                        count += allItems[i].Item2;
                                    }

                                    // A full stack of 99 or more takes nothing. The code still
                                    // falls through to the single-unit swap check and the
                                    // write-back.
                                    if (count < 99) {
                                        if (carriedItem.Tags.Contains("Perishable")) {
                                            bool used = false;
                                            // The single unit either adds to the pair with equal
                                            // freshness or is inserted before the first fresher
                                            // pair.
                                            for (int i = 0; i < allItems.Count; i++) {
                                                if (CarriedItems[0].Item1.Status["Freshness"] == allItems[i].Item1.Status["Freshness"]) {
                                                    used = true;

                                                    allItems[i] = new Tuple<StaticItem, int>(allItems[i].Item1, allItems[i].Item2 + 1);
                                                    if (CarriedInInventory) {
                                                        RemoveFromPlayerInventory(new Tuple<StaticItem, int>(CarriedItems[0].Item1, 1));
                                                    }
                                                    if (CarriedItems[0].Item2 == 1) {
                                                        CarriedItems.RemoveAt(0);
                                                    } else {
                                                        CarriedItems[0] = new Tuple<StaticItem, int>(CarriedItems[0].Item1, CarriedItems[0].Item2 - 1);
                                                    }
                                                    break;
                                                } else if (CarriedItems[0].Item1.Status["Freshness"] < allItems[i].Item1.Status["Freshness"]) {
                                                    used = true;
                                                    allItems.Insert(i, new Tuple<StaticItem, int>(CarriedItems[0].Item1, 1));
                                                    if (CarriedInInventory) {
                                                        RemoveFromPlayerInventory(new Tuple<StaticItem, int>(CarriedItems[0].Item1, 1));
                                                    }
                                                    if (CarriedItems[0].Item2 == 1) {
                                                        CarriedItems.RemoveAt(0);
                                                    } else {
                                                        CarriedItems[0] = new Tuple<StaticItem, int>(CarriedItems[0].Item1, CarriedItems[0].Item2 - 1);
                                                    }
                                                    break;
                                                }
                                            }

                                            // Every pair in the slot is less fresh, so the unit is
                                            // appended at the end.
                                            if (!used) {
                                                allItems.Add(new Tuple<StaticItem, int>(CarriedItems[0].Item1, 1));
                                                if (CarriedInInventory) {
                                                    RemoveFromPlayerInventory(new Tuple<StaticItem, int>(CarriedItems[0].Item1, 1));
                                                }
                                                if (CarriedItems[0].Item2 == 1) {
                                                    CarriedItems.RemoveAt(0);
                                                } else {
                                                    CarriedItems[0] = new Tuple<StaticItem, int>(CarriedItems[0].Item1, CarriedItems[0].Item2 - 1);
                                                }
                                            }
                                        } else {
                                            // The single pair of a non-perishable stack grows by
                                            // one.
                                            allItems[0] = new Tuple<StaticItem, int>(CarriedItems[0].Item1, count + 1);
                                            if (CarriedInInventory) {
                                                RemoveFromPlayerInventory(new Tuple<StaticItem, int>(CarriedItems[0].Item1, 1));
                                            }
                                            if (CarriedItems[0].Item2 == 1) {
                                                CarriedItems.RemoveAt(0);
                                            } else {
                                                CarriedItems[0] = new Tuple<StaticItem, int>(CarriedItems[0].Item1, CarriedItems[0].Item2 - 1);
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        // The swap test runs after any merge above. If the merge used up the
                        // hand's last unit, CarriedItems is empty and the count check prevents any
                        // swap.
                        if (CarriedItems.Count == 1 && CarriedItems[0].Item2 == 1 && allItems.Count == 1 && allItems[0].Item2 == 1) {
                            if (CarriedInInventory) {
                                RemoveFromPlayerInventory(new Tuple<StaticItem, int>(CarriedItems[0].Item1, 1));
                            }
                            // The hand and the copied slot list trade places. The write-back below
                            // then stores the former hand in the entity slot.
                            var tmp = allItems;
                            allItems = CarriedItems;
                            CarriedItems = tmp;
                            CarriedInInventory = entity == null;
                        }
                    }

                    // Every right-click path into an entity ends here, so the slot is always
                    // rewritten even when nothing was placed.
                    UpdateEntityWithInventory(entity, inventorySlot, allItems);
                }
            }
        }
    }
}
