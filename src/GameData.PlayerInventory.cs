/*
 * Rebuilds the player's slot layout from the character's stacked and worked inventories. It counts
 * every visible item, reconciles those counts against what the slots already hold, collects the
 * surplus into loose stacks of at most 99, and can re-sort and re-merge those stacks. It then
 * places them into free slots, or drops them when no slot is free. Slot contents persist between
 * calls, so items already sitting in a slot keep that slot while their counts are trimmed or
 * topped up in place. Along the way it records newly seen item ids and unlocked dyes, points
 * DisplayInventorySlots at the same slot lists, clears an equipped index whose slot ended up
 * empty, and caches the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SocialSimulator;
using SocialSimulator.Data;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// clearInventory forces the rebuild and empties every slot outside a locked row. A non-null
    /// comparer triggers the flatten, sort and re-merge of loose stacks. separateIfNotFull keeps
    /// loose stacks with differing Freshness apart, and skips the re-merge while the unlocked slots
    /// can hold every sorted entry.
    /// </summary>
    public void UpdatePlayerInventory(bool clearInventory = false, Comparison<List<KeyValuePair<StaticItem, int>>> comparer = null, bool separateIfNotFull = false)
    {
        // Without a forced clear, nothing is rebuilt unless PlayerInventoryNeedsUpdate reports a
        // change.
        if (!clearInventory && !PlayerInventoryNeedsUpdate())
        {
            return;
        }
        
        for(int i = 0; i < InventorySlots.Length; i++)
        {
            // Slots form rows of ten, so i / 10 is the row index; slot 23, for example, belongs to
            // row 2. A locked row keeps its contents even when clearing.
            if (clearInventory && !LockedInventoryRows[i / 10])
            {
                InventorySlots[i].Clear();
            }
            else if (InventorySlots[i].Count > 0 && InventorySlots[i][0].Item1.BaseItem.Tags.Contains("Variable"))
            {
                // A slot holding a Variable item must contain a single Quality, taken from its
                // first entry. Entries of any other Quality are removed here, so their counts are
                // re-derived below and they end up as loose stacks.
                var quality = InventorySlots[i][0].Item1.Status["Quality"];
                for(int j = 1; j < InventorySlots[i].Count; j++)
                {
                    if (InventorySlots[i][j].Item1.Status["Quality"] != quality)
                    {
                        InventorySlots[i].RemoveAt(j);
                        // Step back because RemoveAt shifted the following entry into index j.
                        j--;
                    }
                }
            }
        }
        
        // first, count items already in items sorted in their slots
        var existingItemCounts = new Dictionary<StaticItem, int>(ItemComparer.Singleton);
        foreach(var singleSlot in InventorySlots)
        {
            if (singleSlot != null)
            {
                for (int i = 0; i < singleSlot.Count; i++)
                {
                    // Each item already in a slot is seeded with 0, so an item that has left the
                    // inventory is still visited below and its slot entries get zeroed and
                    // removed. Key equality follows ItemComparer.Singleton.
                    existingItemCounts[singleSlot[i].Item1] = 0;
                }
            }
        }

        // Stacked inventory counts add onto any seed. Items for which InventoryHidden is true
        // never reach the slots.
        foreach (var invEntry in PlayerCharacter.Inventory)
        {
            if (InventoryHidden(invEntry.Key))
                continue;
            if (existingItemCounts.ContainsKey(invEntry.Key))
            {
                existingItemCounts[invEntry.Key] += invEntry.Value;
            }
            else
            {
                existingItemCounts[invEntry.Key] = invEntry.Value;
            }
        }

        // Each worked item counts as one unit under a StaticItem built from its base item and
        // status, so worked items comparing equal share one count.
        foreach (var worked in PlayerCharacter.WorkedInventory)
        {
            if (InventoryHidden(worked.BaseItem))
                continue;
            var si = new StaticItem(worked.BaseItem, worked.Status);
            if (existingItemCounts.ContainsKey(si))
            {
                existingItemCounts[si]++;
            }
            else
            {
                existingItemCounts[si] = 1;
            }
        }

        // then, content of the slots that aren't 0 are "forced" to be there
        // second, items not in slots get put in a list
        var looseItems = new List<List<KeyValuePair<StaticItem, int>>>();
        
        BaseItem equippedItem = null;

        // Each distinct item is handled once: bookkeeping first, then placement by tag
        // (Individual, Variable or other), with any count that does not fit in its existing slots
        // going to looseItems.
        foreach (var itemKVP in existingItemCounts)
        {  
            // check if item is potentially seen for the first time
            if (Instance.BakeOffData == null || !Instance.BakeOffData.Running)
            {
                // Outside a running bake-off, the first sighting of a base item id is recorded in
                // Collected.
                if (!Collected.Contains(itemKVP.Key.BaseItem.Id))
                {
                    Collected.Add(itemKVP.Key.BaseItem.Id);
                }
            }
            if (itemKVP.Key.BaseItem.Tags.Contains("Clothes"))
            {
                // Clothes get one unlock flag per cosmetic ink. The item's Dye status is mapped
                // through InkIdToIndex, and index 0 is marked when it has no Dye.
                if (!DyesUnlocked.ContainsKey(itemKVP.Key.BaseItem.Id))
                    DyesUnlocked[itemKVP.Key.BaseItem.Id] = new bool[CosmeticInks.Length];
                if (itemKVP.Key.Status.ContainsKey("Dye"))
                    DyesUnlocked[itemKVP.Key.BaseItem.Id][InkIdToIndex[itemKVP.Key.Status["Dye"]]] = true;
                else
                    DyesUnlocked[itemKVP.Key.BaseItem.Id][0] = true;
            }

            // Each copy of an Individual item takes a whole slot with a count of 1, so placement
            // counts matching slots instead of summing counts.
            if (itemKVP.Key.BaseItem.Tags.Contains("Individual"))
            {
                // handling individual items - theoretically, they're not stackable,
                // I wouldn't look at the additional data to merge slots,
                // but that would be a waste to throw away what was the previous structure

                var countSeen = 0;
                var seenInEquip = false;
                // Counts slots whose first entry equals this item. The equipped slot is only
                // noted, and matching slots beyond the needed count are emptied.
                for (int i = 0; i < InventorySlots.Length; i++)
                {
                    if (InventorySlots[i] != null && InventorySlots[i].Count > 0 && InventorySlots[i][0].Item1.Equals(itemKVP.Key))
                    {
                        if (i == EquippedItem)
                        {
                            seenInEquip = true;
                        }
                        else if(countSeen == itemKVP.Value)
                        {
                            // Surplus copy: the slot is replaced by an empty list, which frees it
                            // for the loose placement below.
                            InventorySlots[i] = new List<Tuple<StaticItem, int>>();
                            continue;
                        }
                        else
                        {
                            countSeen++;
                        }
                    }
                }

                // The equipped slot counts as one copy unless other slots already cover the whole
                // count. In that case it is emptied and its base item remembered, so a loose stack
                // with that base item is put back into the equipped slot during placement.
                if (seenInEquip)
                {
                    if (countSeen == itemKVP.Value)
                    {
                        InventorySlots[EquippedItem] = new List<Tuple<StaticItem, int>>();
                        equippedItem = itemKVP.Key.BaseItem;
                    }
                    else
                    {
                        countSeen++;
                    }
                }

                // Copies not found in any slot become single-unit loose stacks. For example, a
                // count of 3 with one plain slot and the equipped slot matching gives countSeen 2
                // and one loose stack.
                for(int i = 0; i < itemKVP.Value - countSeen; i ++)
                {
                    looseItems.Add(new List<KeyValuePair<StaticItem, int>>(){new KeyValuePair<StaticItem, int>(itemKVP.Key, 1)});
                }
            }
            else if (itemKVP.Key.BaseItem.Tags.Contains("Variable"))
            {
                // Variable items match a slot by base item and Quality. The first pass walks
                // compatible entries in slot order, keeping each one whole while the total lasts,
                // trimming the entry where the total runs out, and zeroing the rest.
                var toPlaceTotal = itemKVP.Value;
                for (int a = 0; a < InventorySlots.Length; a++)
                {
                    if (InventorySlots[a] != null && InventorySlots[a].Count > 0 && InventorySlots[a][0].Item1.BaseItem == itemKVP.Key.BaseItem && InventorySlots[a][0].Item1.Status["Quality"] == itemKVP.Key.Status["Quality"])
                    {
                        for (int b = 0; b < InventorySlots[a].Count; b++)
                        {
                            // An entry without Freshness, or with the same Freshness as this item,
                            // is compatible. Any other entry in the slot is left untouched.
                            if (!InventorySlots[a][b].Item1.Status.ContainsKey("Freshness") || InventorySlots[a][b].Item1.Status["Freshness"] == itemKVP.Key.Status["Freshness"])
                            {
                                if (toPlaceTotal == 0)
                                {
                                    // A count of 0 marks the entry for removal in the cleanup loop
                                    // after placement.
                                    InventorySlots[a][b] = new Tuple<StaticItem, int>(itemKVP.Key, 0);
                                }
                                else if (toPlaceTotal < InventorySlots[a][b].Item2)
                                {
                                    // Example: a total of 40 meeting an entry of 99 shrinks that
                                    // entry to 40, and every later compatible entry is zeroed.
                                    InventorySlots[a][b] = new Tuple<StaticItem, int>(itemKVP.Key, toPlaceTotal);
                                    toPlaceTotal = 0;
                                }
                                else
                                {
                                    toPlaceTotal -= InventorySlots[a][b].Item2;
                                }
                            }
                        }
                    }
                }
                // Anything left after the first pass tops matching slots up to 99 units each,
                // counting every entry in the slot. Example: slots holding 99 and 30 with 150 to
                // place leave 21 after the first pass, and the second slot grows to 51.
                if (toPlaceTotal > 0)
                {
                    for (int a = 0; a < InventorySlots.Length; a++)
                    {
                        if (InventorySlots[a] != null && InventorySlots[a].Count > 0 && InventorySlots[a][0].Item1.BaseItem == itemKVP.Key.BaseItem && InventorySlots[a][0].Item1.Status["Quality"] == itemKVP.Key.Status["Quality"])
                        {
                            var placeBackInd = -1;
                            var occupiedPlaces = 0;
                            for (int b = 0; b < InventorySlots[a].Count; b++)
                            {
                                occupiedPlaces += InventorySlots[a][b].Item2;
                                if (!InventorySlots[a][b].Item1.Status.ContainsKey("Freshness") || InventorySlots[a][b].Item1.Status["Freshness"] == itemKVP.Key.Status["Freshness"])
                                {
                                    // The last compatible entry receives the added units. A new
                                    // entry is appended when the slot has none.
                                    placeBackInd = b;
                                }
                            }
                            if (occupiedPlaces < 99)
                            {
                                var toPlace = 99 - occupiedPlaces;
                                if (toPlace > toPlaceTotal)
                                {
                                    toPlace = toPlaceTotal;
                                }
                                toPlaceTotal -= toPlace;
                                if (placeBackInd == -1)InventorySlots[a].Add(new Tuple<StaticItem, int>(itemKVP.Key, toPlace));
                                else InventorySlots[a][placeBackInd] = new Tuple<StaticItem, int>(itemKVP.Key, toPlace + InventorySlots[a][placeBackInd].Item2);
                                
                            }
                        }
                    }
                    int j;
                    // Remaining units next fill existing loose stacks of the same base item and
                    // Quality, up to 99 units per stack.
                    for(j = 0; (j < looseItems.Count) && toPlaceTotal > 0; j++)
                    {
                        if (looseItems[j][0].Key.BaseItem == itemKVP.Key.BaseItem && looseItems[j][0].Key.Status["Quality"] == itemKVP.Key.Status["Quality"])
                        {
                            // With separateIfNotFull, a loose stack whose first entry has a
                            // different Freshness is skipped, so differing freshness stays in
                            // separate stacks.
                            if (separateIfNotFull && looseItems[j][0].Key.Status.ContainsKey("Freshness") && looseItems[j][0].Key.Status["Freshness"] != itemKVP.Key.Status["Freshness"])
                            {
                            }
                            else
                            {
                                int placeBack = -1;
                                var occupiedPlaces = 0;
                                for (int b = 0; b < looseItems[j].Count; b ++)
                                {
                                    occupiedPlaces += looseItems[j][b].Value;
                                    if (looseItems[j][b].Key.Status.ContainsKey("Freshness") && looseItems[j][b].Key.Status["Freshness"] != itemKVP.Key.Status["Freshness"])
                                    {
                                        continue;
                                    }
                                    placeBack = b;
                                }
                                if (occupiedPlaces < 99)
                                {
                                    // If everything fits below 99 it all goes in. Otherwise the
                                    // stack is filled to exactly 99 and the rest carries on to the
                                    // next stack.
                                    if (occupiedPlaces + toPlaceTotal < 99)
                                    {
                                        if (placeBack == -1)looseItems[j].Add(new KeyValuePair<StaticItem, int>(itemKVP.Key, toPlaceTotal));
                                        else looseItems[j][placeBack] = new KeyValuePair<StaticItem, int>(itemKVP.Key, toPlaceTotal + looseItems[j][placeBack].Value);
                                        toPlaceTotal = 0;
                                    }
                                    else
                                    {
                                        if (placeBack == -1)looseItems[j].Add(new KeyValuePair<StaticItem, int>(itemKVP.Key, 99 - occupiedPlaces));
                                        else looseItems[j][placeBack] = new KeyValuePair<StaticItem, int>(itemKVP.Key, looseItems[j][placeBack].Value + (99 - occupiedPlaces));
                                        toPlaceTotal -= (99 - occupiedPlaces);
                                    }
                                }
                            }
                        }
                    }

                    
                    // Leftovers become new loose stacks of 99 plus one remainder; for example, 250
                    // units make stacks of 99, 99 and 52.
                    while(toPlaceTotal > 99)
                    {
                        looseItems.Add(new List<KeyValuePair<StaticItem, int>>{new KeyValuePair<StaticItem, int>(itemKVP.Key, 99)});
                        toPlaceTotal -= 99;
                    }
                    if (toPlaceTotal > 0)
                    {
                        looseItems.Add(new List<KeyValuePair<StaticItem, int>>{new KeyValuePair<StaticItem, int>(itemKVP.Key, toPlaceTotal)});
                        toPlaceTotal = 0;
                    }
                }
            }
            else
            {
                // Items that are neither Individual nor Variable follow the same passes. Here a
                // slot matches by base item and IsInkEqual instead of Quality, and
                // separateIfNotFull has no effect.
                var toPlaceTotal = itemKVP.Value;
                for (int a = 0; a < InventorySlots.Length; a++)
                {
                    if (InventorySlots[a] != null && InventorySlots[a].Count > 0 && InventorySlots[a][0].Item1.BaseItem == itemKVP.Key.BaseItem && InventorySlots[a][0].Item1.IsInkEqual(itemKVP.Key))
                    {
                        for (int b = 0; b < InventorySlots[a].Count; b++)
                        {
                            if (!InventorySlots[a][b].Item1.Status.ContainsKey("Freshness") || InventorySlots[a][b].Item1.Status["Freshness"] == itemKVP.Key.Status["Freshness"])
                            {
                                if (toPlaceTotal == 0)
                                {
                                    InventorySlots[a][b] = new Tuple<StaticItem, int>(itemKVP.Key, 0);
                                }
                                else if (toPlaceTotal < InventorySlots[a][b].Item2)
                                {
                                    InventorySlots[a][b] = new Tuple<StaticItem, int>(itemKVP.Key, toPlaceTotal);
                                    toPlaceTotal = 0;
                                }
                                else
                                {
                                    toPlaceTotal -= InventorySlots[a][b].Item2;
                                }
                            }
                        }
                    }
                }
                if (toPlaceTotal > 0)
                {
                    for (int a = 0; a < InventorySlots.Length; a++)
                    {
                        if (InventorySlots[a] != null && InventorySlots[a].Count > 0 && InventorySlots[a][0].Item1.BaseItem == itemKVP.Key.BaseItem && InventorySlots[a][0].Item1.IsInkEqual(itemKVP.Key))
                        {
                            var placeBackInd = -1;
                            var occupiedPlaces = 0;
                            for (int b = 0; b < InventorySlots[a].Count; b++)
                            {
                                occupiedPlaces += InventorySlots[a][b].Item2;
                                if (!InventorySlots[a][b].Item1.Status.ContainsKey("Freshness") || InventorySlots[a][b].Item1.Status["Freshness"] == itemKVP.Key.Status["Freshness"])
                                {
                                    placeBackInd = b;
                                }
                            }
                            if (occupiedPlaces < 99)
                            {
                                var toPlace = 99 - occupiedPlaces;
                                if (toPlace > toPlaceTotal)
                                {
                                    toPlace = toPlaceTotal;
                                }
                                toPlaceTotal -= toPlace;
                                if (placeBackInd == -1)InventorySlots[a].Add(new Tuple<StaticItem, int>(itemKVP.Key, toPlace));
                                else InventorySlots[a][placeBackInd] = new Tuple<StaticItem, int>(itemKVP.Key, toPlace + InventorySlots[a][placeBackInd].Item2);
                                
                            }
                        }
                    }
                    int j;
                    for(j = 0; (j < looseItems.Count) && toPlaceTotal > 0; j++)
                    {
                        if (looseItems[j][0].Key.BaseItem == itemKVP.Key.BaseItem && looseItems[j][0].Key.IsInkEqual(itemKVP.Key))
                        {
                            int placeBack = -1;
                            var occupiedPlaces = 0;
                            for (int b = 0; b < looseItems[j].Count; b ++)
                            {
                                occupiedPlaces += looseItems[j][b].Value;
                                if (looseItems[j][b].Key.Status.ContainsKey("Freshness") && looseItems[j][b].Key.Status["Freshness"] != itemKVP.Key.Status["Freshness"])
                                {
                                    continue;
                                }
                                placeBack = b;
                            }
                            if (occupiedPlaces < 99)
                            {
                                if (occupiedPlaces + toPlaceTotal < 99)
                                {
                                    if (placeBack == -1)looseItems[j].Add(new KeyValuePair<StaticItem, int>(itemKVP.Key, toPlaceTotal));
                                    else looseItems[j][placeBack] = new KeyValuePair<StaticItem, int>(itemKVP.Key, toPlaceTotal + looseItems[j][placeBack].Value);
                                    toPlaceTotal = 0;
                                }
                                else
                                {
                                    if (placeBack == -1)looseItems[j].Add(new KeyValuePair<StaticItem, int>(itemKVP.Key, 99 - occupiedPlaces));
                                    else looseItems[j][placeBack] = new KeyValuePair<StaticItem, int>(itemKVP.Key, looseItems[j][placeBack].Value + (99 - occupiedPlaces));
                                    toPlaceTotal -= (99 - occupiedPlaces);
                                }
                            }
                        }
                    }
                    
                    while(toPlaceTotal > 99)
                    {
                        looseItems.Add(new List<KeyValuePair<StaticItem, int>>{new KeyValuePair<StaticItem, int>(itemKVP.Key, 99)});
                        toPlaceTotal -= 99;
                    }
                    if (toPlaceTotal > 0)
                    {
                        looseItems.Add(new List<KeyValuePair<StaticItem, int>>{new KeyValuePair<StaticItem, int>(itemKVP.Key, toPlaceTotal)});
                        toPlaceTotal = 0;
                    }
                }
            }
        }

        // clean out the slots
        if(CutsceneMode == CutsceneMode.NONE)
        {
            // Outside a cutscene, the currently equipped item is also recorded as collected.
            AddCurrentlyEquippedToCollected();
        }
        for (int a = 0; a < InventorySlots.Length; a++)
        {
            if (InventorySlots[a] != null)
            {
                for (int b = 0; b < InventorySlots[a].Count; b++)
                {
                    // Drops the entries zeroed during reconciliation. The b-- keeps the index on
                    // the entry shifted into place by RemoveAt.
                    if (InventorySlots[a][b].Item2 == 0)
                    {
                        InventorySlots[a].RemoveAt(b);
                        b--;
                    }
                }
            }
        }

        // With a comparer, every loose entry is first split into its own single-entry stack, so
        // the sort orders individual entries and the re-merge can combine stacks from different
        // items.
        if (comparer != null)
        {
            // confusing. First, unstack items that were stacked before so that the newly loaded ones can be merged
            var unstackInventory = new List<List<KeyValuePair<StaticItem, int>>>();
            foreach (var singleLooseList in looseItems)
            {
                foreach (var singleLooseItem in singleLooseList)
                {
                    unstackInventory.Add(new List<KeyValuePair<StaticItem, int>> { singleLooseItem });
                }
            }
            looseItems = unstackInventory;
            looseItems.Sort(comparer);
            var lockCount = 0;
            foreach (var lockpos in LockedInventoryRows)
            {
                if (lockpos)
                    lockCount++;
            }
            // The re-merge runs unless separateIfNotFull is set and enough unlocked slots remain.
            // Example: 40 slots with one locked row leave 30, so re-merging starts when 31 or more
            // sorted entries exist.
            if (!separateIfNotFull || looseItems.Count > InventorySlots.Length - lockCount * 10)
            {
                unstackInventory = new List<List<KeyValuePair<StaticItem, int>>>();
                for (int a = 0; a < looseItems.Count; a++)
                {
                    // Carries the entry's count through the merge. Each sorted stack holds exactly
                    // one entry at this point.
                    var countLeft = looseItems[a][0].Value;
                    if (looseItems[a].Count > 0 && !looseItems[a][0].Key.BaseItem.Tags.Contains(
                            "Individual"))
                    {
                        for (var semiL = 0; semiL < unstackInventory.Count; semiL++)
                        {
                            // Stacks are merged by base item. A Quality difference only blocks the
                            // merge when both entries carry a Quality. Freshness is not compared,
                            // so one stack may hold several freshness entries.
                            if (unstackInventory[semiL].Count > 0 && looseItems[a][0].Key.BaseItem == unstackInventory[semiL][0].Key.BaseItem &&
                                ((looseItems[a][0].Key.Status.ContainsKey("Quality") &&
                                  unstackInventory[semiL][0].Key.Status.ContainsKey("Quality") &&  
                                  looseItems[a][0].Key.Status["Quality"] !=
                                  unstackInventory[semiL][0].Key.Status["Quality"]) == false))
                            {
                                // inside loop, check if they would all fit:
                                int countAlreadyIn = 0; // find count already in it:
                                for (int ur = 0; ur < unstackInventory[semiL].Count; ur++)
                                {
                                    countAlreadyIn += unstackInventory[semiL][ur].Value;
                                }

                                // Example: an existing stack of 60 receiving 50 gets a 39-unit
                                // entry, reaching 99, and the remaining 11 moves on to later
                                // stacks or starts a new stack.
                                if (countAlreadyIn + countLeft <= 99)
                                {
                                    // simple case, all of these could be placed
                                    // place all of these
                                    unstackInventory[semiL].Add(new KeyValuePair<StaticItem, int>(
                                        looseItems[a][0].Key, countLeft));
                                    countLeft = 0;
                                    // Stop scanning once everything is placed. countLeft is 0, so
                                    // the loops below add nothing.
                                    break;
                                }
                                else
                                {
                                    if (countAlreadyIn < 99)
                                    {
                                        var countToPlace = 99 - countAlreadyIn;
                                        unstackInventory[semiL].Add(new KeyValuePair<StaticItem, int>(
                                            looseItems[a][0].Key, countToPlace));
                                        countLeft -= countToPlace;
                                    }
                                }

                            }
                        }

                        while (countLeft > 99)
                        {
                            unstackInventory.Add(new List<KeyValuePair<StaticItem, int>>
                                { new KeyValuePair<StaticItem, int>(looseItems[a][0].Key, 99) });
                            countLeft -= 99;
                        }

                        if (countLeft > 0)
                        {
                            unstackInventory.Add(new List<KeyValuePair<StaticItem, int>>
                                { new KeyValuePair<StaticItem, int>(looseItems[a][0].Key, countLeft) });
                            countLeft = 0;
                        }
                    }
                    else
                    {
                        // Individual entries are never merged into existing stacks; their count is
                        // only split into stacks of at most 99.
                        while (countLeft > 99)
                        {
                            unstackInventory.Add(new List<KeyValuePair<StaticItem, int>>
                                { new KeyValuePair<StaticItem, int>(looseItems[a][0].Key, 99) });
                            countLeft -= 99;
                        }

                        if (countLeft > 0)
                        {
                            unstackInventory.Add(new List<KeyValuePair<StaticItem, int>>
                                { new KeyValuePair<StaticItem, int>(looseItems[a][0].Key, countLeft) });
                        }
                    }
                }

                looseItems = unstackInventory;
            }
        }

        for (int itemInd=0; itemInd<looseItems.Count; itemInd++)
        {
            var item = looseItems[itemInd];
            // A stack whose base item matches the remembered equipped item goes back into the
            // equipped slot. Only its first entry is used there, and only the first such stack.
            if (item[0].Key.BaseItem == equippedItem)
            {
                InventorySlots[EquippedItem] = new List<Tuple<StaticItem, int>> { new Tuple<StaticItem,int>(item[0].Key, item[0].Value)};
                equippedItem = null;
                continue;
            }
            int ind = 0;
            // Looks below CurrentInventorySpace for the first empty slot outside a locked row.
            while(ind != CurrentInventorySpace && ((InventorySlots[ind] != null && InventorySlots[ind].Count > 0) || LockedInventoryRows[ind / 10]))
            {
                ind++;
            }
            // With no free unlocked slot, a second search accepts any empty slot, including those
            // in locked rows.
            if (ind >= CurrentInventorySpace)
            {
                ind = 0;
                while (ind != CurrentInventorySpace && (InventorySlots[ind] != null && InventorySlots[ind].Count > 0))
                {
                    ind++;
                }
            }
            

            if (ind >= CurrentInventorySpace)
            {
                // drop item, only if there's an existing player prefab
                if (_playerPrefab)
                {
                    // The dropped units leave the character's inventory first, so the next rebuild
                    // does not count them again. A stacked count reaching 0 is removed from the
                    // dictionary.
                    for (int entInd = 0; entInd < item.Count; entInd++)
                    {
                        // A worked item is counted from WorkedInventory, not Inventory.
                        if (!PlayerCharacter.Inventory.ContainsKey(item[entInd].Key))
                        {
                            // This removes every worked item equal to the entry's key, whatever
                            // the entry's count.
                            PlayerCharacter.WorkedInventory.RemoveAll(worked => new StaticItem(worked.BaseItem, worked.Status).Equals(item[entInd].Key));
                            continue;
                        }
                        PlayerCharacter.Inventory[item[entInd].Key] -= item[entInd].Value;
                        if (PlayerCharacter.Inventory[item[entInd].Key] == 0)
                        {
                            PlayerCharacter.Inventory.Remove(item[entInd].Key);
                        }
                    }
                    // The dropped stack is stamped with the current simulation day, a 3-second
                    // freeze time and WaitForClose.
                    var drop = CreateDrop(item);
                    drop.DayCreated = CurrentSimulation.CurrentTime.GetTotalDay();
                    drop.FreezeTime = 3.0f;
                    drop.WaitForClose = true;
                }
            }
            else
            {
                // Slots store Tuple entries, while loose stacks use KeyValuePair, so each entry is
                // converted when placed.
                InventorySlots[ind] = item.Select(kvp => new Tuple<StaticItem, int>(kvp.Key, kvp.Value)).ToList();
            }
        }

        for (int i = 0; i < InventorySlots.Length; i ++)
        {
            // The display array receives the same list objects, so later changes to a slot's list
            // show in both arrays.
            DisplayInventorySlots[i] = InventorySlots[i];
        }

        // An equipped index whose slot ended up empty is reset through SetEquippedItem(-1).
        if (EquippedItem != -1 && (InventorySlots[EquippedItem] == null || InventorySlots[EquippedItem].Count == 0))
        {
            SetEquippedItem(-1);
        }

        // Caching runs last, after slots, drops and the equipped index are final.
        CachePlayerInventory();
    }
}
