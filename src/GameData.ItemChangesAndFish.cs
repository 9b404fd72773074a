/*
 * Inventory, chest, condition, quest and fishing routines that run against the shared game state
 * held by GameData. The player's item slots are kept in three arrays, InventorySlots,
 * DisplayInventorySlots and LockedInventoryRows, which are rotated together so they stay aligned.
 * UpdateItemChange drains PlayerCharacter.ItemChange, and it uses _removedTasks and
 * _reservedInventory to hold back rewards from tasks tagged to delay them. Fishing runs in a fixed
 * order: RandomFish picks a fish id with two weighted draws, and CatchFish or LoseFish then ends
 * the attempt. CatchFish swaps the player's task through TransferTargets, which also records the
 * rod slot in _fishingRod. AddToChest and WaterCrops change entity states and then keep the
 * simulation's grouping of entities by shared EntityState consistent.
 */
#define PRINT_LOGS
#define RELEASE
#undef DEBUG

using System.Collections.Generic;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using UnityEngine.UI;
using TMPro;
using SocialSimulator.Data;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Rotates the slots the opposite way to CycleInventoryUp. The locked-row shift in
    /// CycleInventory moves one row per call, whatever the size of the offset.
    /// </summary>
    void CycleInventoryDown()
    {
        CycleInventory(-10);
    }

    void CycleInventoryUp()
    {
        CycleInventory(10);
    }

    /// <summary>
    /// Moves every slot by offset positions, wrapping around the end of the array. Both the item
    /// lists and their display twins are moved, so index i still refers to the same stack in each.
    /// The rows are then rotated one step in the direction of the offset's sign.
    /// </summary>
    void CycleInventory(int offset)
    {
        List<Tuple<StaticItem, int>>[] _newInventorySlots = new List<Tuple<StaticItem, int>>[InventorySlots.Length];
        List<Tuple<StaticItem, int>>[] _newDisplayInventorySlots = new List<Tuple<StaticItem, int>>[InventorySlots.Length];

        for (int i = 0; i < InventorySlots.Length; i++)
        {
            // Adding InventorySlots.Length keeps the dividend non-negative for offsets down to
            // minus the length. With 50 slots and offset -10, slot 0 goes to (50 + 0 - 10) % 50 =
            // 40, and slot 10 goes to 0.
            int j = (InventorySlots.Length + i + offset) % InventorySlots.Length;

            // Only list references are moved into the new arrays. The stacks themselves are not
            // copied.
            _newInventorySlots[j] = InventorySlots[i];
            _newDisplayInventorySlots[j] = DisplayInventorySlots[i];
        }

        InventorySlots = _newInventorySlots;
        DisplayInventorySlots = _newDisplayInventorySlots;

        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

        bool[] _newLockedInventoryRows = new bool[5];

        for (int i = 0; i < LockedInventoryRows.Length; i++)
        {
            // The row flags shift by one in the same direction as the slots. With offset 10 the
            // sign is 1, so new row i takes old row i - 1, and row 0 takes the last row.
            _newLockedInventoryRows[i] = LockedInventoryRows[(i + LockedInventoryRows.Length - Math.Sign(offset)) % LockedInventoryRows.Length];
        }

        LockedInventoryRows = _newLockedInventoryRows;
    }

    bool CloseMenuPressed()
    {
        return GameInputManager.CloseMenuPressed;
    }

    /// <summary>
    /// Pairs outfit.CosmeticItems[i] and outfit.CosmeticInks[i] with the i-th value that
    /// Enum.GetValues returns for CosmeticSlots. The arrays must therefore follow that enum order,
    /// and CosmeticInks must be at least as long as CosmeticItems. Enum slots beyond the item
    /// array's length are left untouched.
    /// </summary>
    void DressUp(Character c, StartingCharacter outfit)
    {
        Array values = Enum.GetValues(typeof(CosmeticSlots));

        int i = 0;
        foreach (CosmeticSlots slot in values)
        {
            if (i < outfit.CosmeticItems.Length)
            {
                long itemId = outfit.CosmeticItems[i];

                BaseItem item = null;
                
                // An id of zero means the outfit has no item for this slot. The character's
                // existing cosmetic for that slot is kept, and item stays null.
                if (itemId != 0)
                {
                    item = BaseItem.AllItemsById[itemId];
                    c.Cosmetics[slot] = item;
                }

                if (slot == CosmeticSlots.HAIR)
                {
                    // A hair slot with no ink in the outfit falls back to the item's "DefaultInk"
                    // value. If there is no item or no such value, only a warning is logged and
                    // the ink is not set.
                    if(outfit.CosmeticInks[i] == InkType.NONE)
                    {
                        if(item == null)
                        {
                            Debug.LogWarning(c.FullName + "'s hair was default?");
                        }
                        else if (item.Values.ContainsKey("DefaultInk"))
                        {
                            InkType type = InkType.NONE;

                            // Finds the ink by comparing each enum name to the stored string, so
                            // the value must match a member name exactly, including case.
                            foreach (InkType t in Enum.GetValues(typeof(InkType)))
                            {
                                if (t.ToString() == item.Values["DefaultInk"])
                                {
                                    type = t;
                                    break;
                                }
                            }

                            // An unmatched name is still written as InkType.NONE after the
                            // warning.
                            if (type == InkType.NONE)
                            {
                                Debug.LogWarning(string.Format("Item {0} {1} does not have default ink even though {2} does not have a ink for their hair", item.Id, item.Name, c.FullName));
                            }

                            c.CosmeticInks[slot] = type;
                        }
                        else
                        {
                            Debug.LogWarning(c.FullName + "'s hair does not have an associated ink");
                        }
                    }
                    else
                    {
                        c.CosmeticInks[slot] = outfit.CosmeticInks[i];
                    }
                }
                else
                {
                    c.CosmeticInks[slot] = outfit.CosmeticInks[i];
                }
                // The index only advances inside the length check. Once the item array runs out,
                // no later slot is touched.
                i++;
            }
        }
    }

    /// <summary>
    /// Stacks an item into a chest's numbered slots. Items tagged "Individual" always take a new
    /// slot. Other items first fill matching slots up to a total count of 99 each. Any remainder
    /// goes into one new slot at the lowest unused key.
    /// </summary>
    public void AddToChest(Entity chest, StaticItem key, int value, bool separateFreshness = false, bool separateToMax = false)
    {
        // Captures the state before any update so the change can be detected and reported at the
        // end.
        EntityState state = chest.EntityState;

        if (key.BaseItem.Tags.Contains("Individual"))
        {
            // Picks the smallest free key. With keys 0, 1 and 3 in use, this gives 2.
            int keySlot = 0;

            while (chest.EntityState.Inventory.ContainsKey(keySlot))
            {
                keySlot++;
            }

            chest.UpdateInventory(keySlot, new Tuple<StaticItem, int>(key, value));
        }
        else
        {
            // A slot matches when its first entry has the same base item id and equal ink. Quality
            // must also match for "Variable" items. Freshness must match only when
            // separateFreshness is set and the item is "Perishable". Otherwise a slot may hold
            // entries that differ in freshness.
            List<KeyValuePair<int, IReadOnlyList<Tuple<StaticItem, int>>>> targetInventories = chest.EntityState.Inventory.Where(kvp => kvp.Value.Count > 0 && kvp.Value.First().Item1.BaseItem.Id == key.BaseItem.Id && (!key.BaseItem.Tags.Contains("Variable") || kvp.Value.First().Item1.Status["Quality"] == key.Status["Quality"]) && (!separateFreshness || !key.BaseItem.Tags.Contains("Perishable") || kvp.Value.First().Item1.Status["Freshness"] == key.Status["Freshness"]) && key.IsInkEqual(kvp.Value.First().Item1)).ToList();

            if (targetInventories == null || targetInventories.Count == 0)
            {
                int keySlot = 0;

                while (chest.EntityState.Inventory.ContainsKey(keySlot))
                {
                    keySlot++;
                }

                chest.UpdateInventory(keySlot, new Tuple<StaticItem, int>(key, value));
            }
            else
            {
                int unassigned = value;

                for (int i = 0; i < targetInventories.Count && unassigned > 0; i++)
                {
                    int currentValue = 0;

                    // A slot may hold several entries, so its fill level is the sum of all their
                    // counts, not just the first entry's count.
                    for (int j = 0; j < targetInventories[i].Value.Count; j++)
                    {
                        currentValue += targetInventories[i].Value[j].Item2;
                    }

                    if (currentValue < 99)
                    {
                        // Example: a slot holding 90 receiving 15 gets diff 9. It is topped up to
                        // 99, and 6 carry on to the next matching slot. A slot already at 99 or
                        // more is skipped.
                        if (currentValue + unassigned >= 99)
                        {
                            int diff = 99 - currentValue;

                            unassigned -= diff;

                            List<Tuple<StaticItem, int>> newVal = targetInventories[i].Value.ToList();

                            bool foundSame = false;
                            int k = 0;
                            // Looks for an entry equal to key in every status field. If one
                            // exists, its count grows; if not, a new entry is appended to the
                            // slot.
                            for (; k < chest.EntityState.Inventory[targetInventories[i].Key].Count; k++)
                            {
                                if (chest.EntityState.Inventory[targetInventories[i].Key][k].Item1.Equals(key))
                                {
                                    foundSame = true;
                                    break;
                                }
                            }

                            if (foundSame)
                            {
                                newVal[k] = new Tuple<StaticItem, int>(key, (diff + chest.EntityState.Inventory[targetInventories[i].Key][k].Item2));
                            }
                            else
                            {
                                newVal.Add(new Tuple<StaticItem, int>(key, diff));
                            }

                            chest.UpdateInventory(targetInventories[i].Key, newVal);
                        }
                        else
                        {
                            // The whole remaining amount fits under 99, so it all goes here and
                            // the loop ends.
                            int added = unassigned;

                            unassigned = 0;

                            List<Tuple<StaticItem, int>> newVal = targetInventories[i].Value.ToList();

                            bool foundSame = false;
                            int k = 0;
                            for (; k < chest.EntityState.Inventory[targetInventories[i].Key].Count; k++)
                            {
                                if (chest.EntityState.Inventory[targetInventories[i].Key][k].Item1.Equals(key))
                                {
                                    foundSame = true;
                                    break;
                                }
                            }

                            if (foundSame)
                            {
                                newVal[k] = new Tuple<StaticItem, int>(key, (added + chest.EntityState.Inventory[targetInventories[i].Key][k].Item2));
                            }
                            else
                            {
                                newVal.Add(new Tuple<StaticItem, int>(key, added));
                            }

                            chest.UpdateInventory(targetInventories[i].Key, newVal);
                        }
                    }
                }

                // Whatever could not fit under 99 in any matching slot goes into a single new
                // slot.
                if (unassigned > 0)
                {
                    int keySlot = 0;

                    while (chest.EntityState.Inventory.ContainsKey(keySlot))
                    {
                        keySlot++;
                    }

                    chest.UpdateInventory(keySlot, new Tuple<StaticItem, int>(key, unassigned));
                }
            }
        }

        // The simulation is only notified when the updates actually changed the chest's state. It
        // receives the state captured before the changes, together with the chest.
        if (!state.Equals(chest.EntityState))
            Instance.CurrentSimulation.SetSingleEntityState(state, chest);
    }

    /// <summary>
    /// Removes the disease's own conditions, the conditions of phases whose MinDuration is at most
    /// the current duration, and the cure cooldown condition. Each removal is checked with
    /// HasCondition first, and ids missing from ConditionsById throw.
    /// </summary>
    public void RemoveDiseaseConditions(DiseaseState disease)
    {
        foreach (long conditionId in disease.Disease.Conditions)
        {
            if(disease.Character.HasCondition(Condition.ConditionsById[conditionId]))
            {
                disease.Character.RemoveCondition(Condition.ConditionsById[conditionId], false);
            }
        }
        
        foreach(DiseaseInfoPhase phase in disease.Disease.Phases)
        {
            // A phase counts as reached when its MinDuration is at or below the disease's current
            // duration. With duration 5 and phases starting at 0, 3 and 8, the conditions of the
            // first two phases are removed.
            if (phase.MinDuration <= disease.Duration)
            {
                foreach (long conditionId in phase.Conditions)
                {
                    if (disease.Character.HasCondition(Condition.ConditionsById[conditionId]))
                    {
                        disease.Character.RemoveCondition(Condition.ConditionsById[conditionId], false);
                    }
                }
            }
        }

        // A cooldown id of zero or less means the disease has none, so the lookup is skipped.
        if(disease.Disease.CureConditionCooldown > 0 && disease.Character.HasCondition(Condition.ConditionsById[disease.Disease.CureConditionCooldown]))
        {
            disease.Character.RemoveCondition(Condition.ConditionsById[disease.Disease.CureConditionCooldown], false);
        }
    }

    /// <summary>
    /// Sets the "Water" status to 1000 on every entity that has one. It works per group of entities
    /// that share one EntityState. Only the group's first entity calls SetStatus, and the rest of
    /// the group is pointed at that entity's resulting state. The simulation's state-to-entities
    /// map is then rebuilt under the new keys.
    /// </summary>
    void WaterCrops()
    {
        CurrentSimulation.UpdateEntities(r, 0, true);

        Dictionary<EntityState, EntityState> newToOld = new Dictionary<EntityState, EntityState>();
        
        // entity with same state all watered
        foreach(KeyValuePair<EntityState, List<Entity>> f in CurrentSimulation.EntitiesByEntityState)
        {
            // First() throws on an empty group, so every group in EntitiesByEntityState is
            // expected to hold at least one entity.
            Entity single = f.Value.First();

            if (single != null && single.EntityState.Status.ContainsKey("Water"))
            {
                Dictionary<string, long> newStatus = single.EntityState.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

                newStatus["Water"] = 1000;

                single.SetStatus(newStatus);

                // When the state already equals the watered one, nothing changes and the group
                // keeps its key.
                if(!f.Key.Equals(single.EntityState))
                {
                    EntityState newState = single.EntityState;

                    // Starts at 1 because entity 0 already carries the new state from SetStatus.
                    for (int i = 1; i < CurrentSimulation.EntitiesByEntityState[f.Key].Count; i++)
                    {
                        CurrentSimulation.EntitiesByEntityState[f.Key][i].EntityState = newState;
                    }

                    // The map goes from the group's old key to its new state, despite its name.
                    newToOld[f.Key] = single.EntityState;
                }
            }
        }

        if (newToOld.Count > 0)
        {
            // The map is rebuilt because its keys changed. Groups that end up with equal states
            // are joined. For example, two groups that differed only in Water both become Water
            // 1000 and merge into one list.
            Dictionary<EntityState, List<Entity>> newEntitiesByState = new Dictionary<EntityState, List<Entity>>();

            foreach (KeyValuePair<EntityState, List<Entity>> kvp in CurrentSimulation.EntitiesByEntityState)
            {
                if (newToOld.ContainsKey(kvp.Key))
                {
                    if (newEntitiesByState.ContainsKey(newToOld[kvp.Key]))
                    {
                        newEntitiesByState[newToOld[kvp.Key]] = newEntitiesByState[newToOld[kvp.Key]].Concat(kvp.Value).ToList();
                    }
                    else
                    {
                        newEntitiesByState[newToOld[kvp.Key]] = kvp.Value;
                    }
                }
                else
                {
                    if (newEntitiesByState.ContainsKey(kvp.Key))
                    {
                        newEntitiesByState[kvp.Key] = newEntitiesByState[kvp.Key].Concat(kvp.Value).ToList();
                    }
                    else
                    {
                        newEntitiesByState[kvp.Key] = kvp.Value;
                    }
                }
            }

            // The map is replaced only when at least one group changed.
            CurrentSimulation.EntitiesByEntityState = newEntitiesByState;
        }
    }

    /// <summary>
    /// Handles each active quest. A quest that has expired is marked failed and may end the game. A
    /// quest that is still open gets its place requirements checked against the current scene.
    /// </summary>
    void UpdateQuests(bool gameOverOnFail)
    {
        for (int i = 0; i < Quests.Count; i++)
        {
            Quest q = Quests[i];

            if (q.Status == QuestStatus.ACTIVE)
            {
                // A TimeUntilExpires of zero means the quest never expires. The deadline is
                // counted from FarmTime.InitialTime, not from when the quest began. With initial
                // time T and 100 as the limit, the quest fails once the current time exceeds T +
                // 100.
                if(q.TimeUntilExpires != 0 && CurrentSimulation.CurrentTime.CurrentTime > FarmTime.InitialTime.CurrentTime + q.TimeUntilExpires)
                {
                    q.Status = QuestStatus.FAILED;

                    // Game over requires all of these: the quest's own flag, the caller's flag,
                    // the player lacking the NoNeeds condition, and TaxesOff being false.
                    if (q.GameOverOnFailure && gameOverOnFail && !PlayerCharacter.HasCondition(Condition.NoNeeds) && !TaxesOff)
                    {
                        GameOverText.text = GetLocalizedUIString("Game Over - Taxes");
                        GameOver = true;
                    }
                }
                else
                {
                    foreach (QuestRequirement r in q.Requirements)
                    {
                        // Being in the required scene is enough to satisfy a place requirement, so
                        // its amount is set to 1.
                        if (r.Type == QuestRequirementType.PLACE && _currentScene == r.Scene)
                        {
                            r.CurrentAmount = 1;
                            if (q.AutoComplete && q.CheckQuestComplete(0, false))
                            {
                                q.TurnInQuest(true, 0);

                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Consumes the pending item changes each task has recorded on the player. There are three
    /// cases. Tasks tagged "DelayItemRewardNotification" move their gains into _reservedInventory
    /// and stay in ItemChange. Tasks tagged "DropItems" take the items back out of the inventory
    /// and drop them in the world. All other tasks show gains in the overlay and take losses from
    /// the equipped slot. Entries in the last two cases are removed after the loop, since the
    /// dictionary cannot change while it is being enumerated.
    /// </summary>
    void UpdateItemChange()
    {
        if (PlayerCharacter.ItemChange.Count > 0)
        {
            List<CurrentTask> removing = new List<CurrentTask>();

            foreach (KeyValuePair<CurrentTask, Dictionary<StaticItem, int>> kvp in PlayerCharacter.ItemChange)
            {
                // A delayed task is listed in _removedTasks once processed. Its entry is skipped
                // on later calls, so its items are reserved only once.
                if (!_removedTasks.Contains(kvp.Key))
                {
                    if(kvp.Key.BaseTask.Tags.Contains("DelayItemRewardNotification"))
                    {
                        _removedTasks.Add(kvp.Key);

                        foreach (KeyValuePair<StaticItem, int> kvp2 in kvp.Value)
                        {
                            if (kvp2.Value > 0)
                            {
                                // Reserved amounts add up across tasks that share the same item.
                                if(_reservedInventory.ContainsKey(kvp2.Key))
                                {
                                    _reservedInventory[kvp2.Key] += kvp2.Value;
                                }
                                else
                                {
                                    _reservedInventory[kvp2.Key] = kvp2.Value;
                                }

                                
                                if (PlayerCharacter.Inventory.ContainsKey(kvp2.Key))
                                {
                                    // any inventory should be booked when given workflow then removed
                                    // either dropped or consumed when task finishes

                                    PlayerCharacter.Inventory[kvp2.Key] -= kvp2.Value;

                                    // A count of zero removes the key. A negative count means the
                                    // inventory held fewer than the task gained, and this throws.
                                    if (PlayerCharacter.Inventory[kvp2.Key] == 0)
                                    {
                                        PlayerCharacter.Inventory.Remove(kvp2.Key);
                                    }
                                    else if (PlayerCharacter.Inventory[kvp2.Key] < 0)
                                    {
                                        throw new Exception("Trying to remove inventory that doesn't exist");
                                    }
                                }
                                else
                                {
                                    throw new Exception("Trying to remove inventory that doesn't exist");
                                }

                            }
                        }
                    }
                    else if (kvp.Key.BaseTask.Tags.Contains("DropItems"))
                    {
                        foreach (KeyValuePair<StaticItem, int> kvp2 in kvp.Value)
                        {
                            if (kvp2.Value > 0)
                            {
                                if (PlayerCharacter.Inventory.ContainsKey(kvp2.Key))
                                {
                                    // any inventory should be booked when given workflow then removed
                                    // either dropped or consumed when task finishes

                                    PlayerCharacter.Inventory[kvp2.Key] -= kvp2.Value;

                                    if (PlayerCharacter.Inventory[kvp2.Key] == 0)
                                    {
                                        PlayerCharacter.Inventory.Remove(kvp2.Key);
                                    }
                                    else if (PlayerCharacter.Inventory[kvp2.Key] < 0)
                                    {
                                        throw new Exception("Trying to remove inventory that doesn't exist");
                                    }
                                }
                                else
                                {
                                    throw new Exception("Trying to remove inventory that doesn't exist");
                                }


                            }
                        }

                        // Without a PlayerScript in the scene, there is nowhere to spawn drops, so
                        // every entry goes straight to the overlay.
                        PlayerScript targetPos = FindObjectOfType<PlayerScript>();

                        if(targetPos == null)
                        {
                            foreach (KeyValuePair<StaticItem, int> kvp2 in kvp.Value)
                            {
                                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.ITEM_PICKUP);

                                ItemDropOverlay.AddItem(kvp2.Key, kvp2.Value);
                            }
                        }
                        else
                        {
                            Vector3 targetDrop = Vector3.zero;

                            // Drops appear 0.4 units above the task's target entity when that
                            // entity has an interactable in the scene. Otherwise they appear at
                            // the player's position.
                            if (EntityToInteractable.ContainsKey(kvp.Key.TargetEntity))
                            {
                                targetDrop = EntityToInteractable[kvp.Key.TargetEntity].transform.position + 0.4f * Vector3.up;
                            }
                            else
                            {
                                targetDrop = targetPos.transform.position;
                            }

                            foreach (KeyValuePair<StaticItem, int> kvp2 in kvp.Value)
                            {
                                if(kvp2.Key.BaseItem.Values.ContainsKey("Image"))
                                {
                                    
                                    // Each unit becomes its own drop of count 1, stamped with the
                                    // current total day. Items with an "Image" value whose sprite
                                    // does not load go to the overlay instead. Items with no
                                    // "Image" value are neither dropped nor shown.
                                    if (CharacterSpriteReferences.LoadSprite(kvp2.Key.BaseItem.Values["Image"]) != null)
                                    {
                                        for (int i = 0; i < kvp2.Value; i++)
                                        {
                                            CreateDrop(kvp2.Key, 1, targetDrop).DayCreated = CurrentSimulation.CurrentTime.GetTotalDay();
                                        }
                                    }
                                    else
                                    {
                                        // if no sprite, just play item pickup and give to player
                                        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.ITEM_PICKUP);
                                        ItemDropOverlay.AddItem(kvp2.Key, kvp2.Value);
                                    }
                                }
                            }
                        }

                        removing.Add(kvp.Key);
                    }
                    else
                    {
                        foreach (KeyValuePair<StaticItem, int> kvp2 in kvp.Value)
                        {
                            if (kvp2.Value > 0)
                            {
                                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.ITEM_PICKUP);

                                ItemDropOverlay.AddItem(kvp2.Key, kvp2.Value);
                            }
                            else if (kvp2.Value < 0 && EquippedItem >= 0 && kvp2.Key.Equals(GetEquippedItem()))
                            {
                                int toRemove = -kvp2.Value;

                                // Takes the amount from matching entries in order. Example: with
                                // entries of 3 and 5 and a loss of 5, the first entry is removed,
                                // 2 are still owed, and the second entry drops to 3.
                                for (int i = 0; i < InventorySlots[EquippedItem].Count; i++)
                                {
                                    if (InventorySlots[EquippedItem][i].Item1.Equals(kvp2.Key))
                                    {
                                        if (InventorySlots[EquippedItem][i].Item2 <= toRemove)
                                        {
                                            toRemove -= InventorySlots[EquippedItem][i].Item2;

                                            InventorySlots[EquippedItem].RemoveAt(i);

                                            // Steps back after RemoveAt so the entry that moved
                                            // into index i is not skipped.
                                            i--;
                                        }
                                        else
                                        {
                                            InventorySlots[EquippedItem][i] = new Tuple<StaticItem, int>(InventorySlots[EquippedItem][i].Item1, InventorySlots[EquippedItem][i].Item2 - toRemove);

                                            toRemove = 0;
                                        }

                                        if (toRemove == 0)
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        removing.Add(kvp.Key);
                    }
                }
            }

            foreach (CurrentTask task in removing)
            {
                PlayerCharacter.ItemChange.Remove(task);
            }
        }
    }

    /// <summary>
    /// Keeps the lantern and darkness conditions in step with the scene and the inventory. While
    /// the player has a lantern, darkness is cleared. The lantern condition itself is dropped once
    /// no item tagged "Light" remains. Without a lantern, darkness is added or removed according to
    /// LanternRequired.
    /// </summary>
    void UpdateLantern()
    {
        if (PlayerCharacter != null && PlayerCharacter.HasCondition(Condition.Lantern))
        {
            if (PlayerCharacter.HasCondition(Condition.Darkness))
                PlayerCharacter.RemoveCondition(Condition.Darkness, false);

            bool light = false;

            foreach (KeyValuePair<StaticItem, int> kvp in Instance.PlayerCharacter.Inventory)
            {
                if (kvp.Key.BaseItem.Tags.Contains("Light"))
                {
                    light = true;
                    break;
                }
            }

            // The lantern is removed here, but darkness is only reapplied on a later call, through
            // the LanternRequired branch.
            if (!light)
            {
                PlayerCharacter.RemoveCondition(Condition.Lantern, false);
            }
        }
        else if (LanternRequired())
        {
            if (!PlayerCharacter.HasCondition(Condition.Darkness))
            {
                PlayerCharacter.AddCondition(new CurrentCondition() { BaseCondition = Condition.Darkness });
            }
        }
        else if (PlayerCharacter.HasCondition(Condition.Darkness))
        {
            PlayerCharacter.RemoveCondition(Condition.Darkness, false);
        }
    }

    /// <summary> Checks if the <see cref="Character"/>  who is playing the game needs to have a light source equipped in the current <see cref="UnityEngine.SceneManagement.Scene"/>.</summary>
    /// <returns> Boolean indicating whether equipping a light source is necessary in the current <see cref="UnityEngine.SceneManagement.Scene"/>. </returns>
    public bool LanternRequired()
    {
        // A scene is dark if it is tagged "Dark", or if it is tagged "DarkAtNight" and the time of
        // day lies outside the two bounds. The bounds are 5 * 60 * 60 and 19 * 60 * 60 (18000 and
        // 68400), each passed through AdjustTimeForSeason. Times equal to either bound count as
        // light.
        return _currentScene != null && SceneInfos.ContainsKey(_currentScene) && (SceneInfos[_currentScene].Tags.Contains("Dark") || ((CurrentSimulation.CurrentTime.GetTimeOfDay() < AdjustTimeForSeason(5 * 60 * 60) || AdjustTimeForSeason(19 * 60 * 60) < CurrentSimulation.CurrentTime.GetTimeOfDay()) && SceneInfos[_currentScene].Tags.Contains("DarkAtNight")));
    }

    /// <summary>
    /// Picks a fish id in two weighted draws, both based on PlayerWaterSpot. The first draw picks a
    /// category from FishingSpotInfo.Pieces. The second picks a fish within that category. Each
    /// draw falls back to a uniform pick when no entry has weight.
    /// </summary>
    public long RandomFish(WaterSpot waterSpot)
    {
        // A category is eligible when at least one of its fish passes CheckFishingSpot.
        bool[] baits = new bool[PlayerWaterSpot.FishingSpotInfo.Pieces.Length];

        for (int i = 0; i < PlayerWaterSpot.FishingSpotInfo.Pieces.Length; i++)
        {
            for (int j = 0; j < PlayerWaterSpot.FishingSpotInfo.Pieces[i].Pieces.Length; j++)
            {
                if (CheckFishingSpot(PlayerWaterSpot.FishingSpotInfo.Pieces[i].Pieces[j]))
                {
                    baits[i] = true;
                    break;
                }
            }
        }

        int skillLevel = ConfigData.SkillLevels.GetIncrease("Fishing", null);

        int totalWeight = 0;
        for (int i = 0; i < PlayerWaterSpot.FishingSpotInfo.Pieces.Length; i++)
        {
            int uncommonAmt = 0;

            // Every category except index 0 gets a bonus from NotJunkLevels at the player's
            // fishing level, clamped to the last entry. Higher levels therefore shift the odds
            // away from category 0.
            if (i != 0)
            {
                if (skillLevel >= ConfigData.LureInfos.NotJunkLevels.Length)
                {
                    uncommonAmt = ConfigData.LureInfos.NotJunkLevels[ConfigData.LureInfos.NotJunkLevels.Length - 1];
                }
                else
                {
                    uncommonAmt = ConfigData.LureInfos.NotJunkLevels[skillLevel];
                }
            }

            if (baits[i])
            {
                totalWeight += PlayerWaterSpot.FishingSpotInfo.Pieces[i].Weight + uncommonAmt;
            }
        }

        FishingInfo type = PlayerWaterSpot.FishingSpotInfo.Pieces[0];

        // With no eligible category, the pick is uniform over all categories, including ones that
        // failed the check.
        if (totalWeight == 0)
        {
            type = PlayerWaterSpot.FishingSpotInfo.Pieces[r.Next(PlayerWaterSpot.FishingSpotInfo.Pieces.Length)];
        }
        else
        {
            // The draw is a cumulative walk. Example: weights 50, 40 and 30 (bonus included) give
            // a total of 120. A roll of 95 leaves 45 after the first category and 5 after the
            // second, then -25, so the third category is chosen. The second loop must compute the
            // same weights as the first, or the walk may end without a pick and Pieces[0] is kept.
            int randFish = r.Next(totalWeight);

            for (int j = 0; j < PlayerWaterSpot.FishingSpotInfo.Pieces.Length; j++)
            {
                int uncommonAmt = 0;

                if (j != 0)
                {
                    if (skillLevel >= ConfigData.LureInfos.NotJunkLevels.Length)
                    {
                        uncommonAmt = ConfigData.LureInfos.NotJunkLevels[ConfigData.LureInfos.NotJunkLevels.Length - 1];
                    }
                    else
                    {
                        uncommonAmt = ConfigData.LureInfos.NotJunkLevels[skillLevel];
                    }
                }

                if (baits[j])
                {
                    randFish -= PlayerWaterSpot.FishingSpotInfo.Pieces[j].Weight + uncommonAmt;

                    if (randFish < 0)
                    {
                        type = PlayerWaterSpot.FishingSpotInfo.Pieces[j];
                        break;
                    }
                }
            }
        }

        totalWeight = 0;
        for (int i = 0; i < type.Pieces.Length; i++)
        {
            // A fish's weight is its base weight times GetFishWeight for its id, times
            // GetMultiplier(205) if it is rare, rounded down. A product below 1 therefore adds
            // nothing.
            if (CheckFishingSpot(type.Pieces[i]))
                totalWeight += Mathf.FloorToInt(type.Pieces[i].Weight * GetFishWeight(type.Pieces[i].Id) * (type.Pieces[i].Rare ? GetMultiplier(205) : 1f));
        }

        FishingInfoPiece fish = type.Pieces[0];

        if (totalWeight == 0)
        {
            fish = type.Pieces[r.Next(type.Pieces.Length)];
        }
        else
        {
            // The same cumulative walk as the category draw. Fish that fail CheckFishingSpot are
            // skipped in both passes, so the totals match.
            int randFish = r.Next(totalWeight);

            for (int i = 0; i < type.Pieces.Length; i++)
            {
                if (CheckFishingSpot(type.Pieces[i]))
                {
                    randFish -= Mathf.FloorToInt(type.Pieces[i].Weight * GetFishWeight(type.Pieces[i].Id) * (type.Pieces[i].Rare ? GetMultiplier(205) : 1f));

                    if (randFish < 0)
                    {
                        fish = type.Pieces[i];
                        break;
                    }
                }
            }
        }

        return fish.Id;
    }

    /// <summary>
    /// Cancels the player's current task and starts the task with the given id on the same targets.
    /// Each target is taken out of the inventory and moved into WorkedInventory. The new task's
    /// TaskTime comes from the base task's length.
    /// </summary>
    public void TransferTargets(long id)
    {
        // The targets are read before CancelTask, so they survive the cancellation.
        Dictionary<int, Item> oldTargets = PlayerCharacter.CurrentTask.Targets;
        PlayerCharacter.CancelTask();

        Dictionary<int, Item> newTargets = new Dictionary<int, Item>();

        foreach (KeyValuePair<int, Item> targ in oldTargets)
        {
            // Each target keeps its key, so every target moves to newTargets and is deducted and
            // added to WorkedInventory.
            KeyValuePair<int, StaticItem> kvp = new KeyValuePair<int, StaticItem>(targ.Key, new StaticItem(targ.Value.BaseItem, targ.Value.Status));

            // Takes one unit per target. This throws if the count goes below zero and drops the
            // key at zero.
            Instance.PlayerCharacter.Inventory[kvp.Value]--;
            if (Instance.PlayerCharacter.Inventory[kvp.Value] < 0)
            {
                throw new Exception("Targetting item character does not have");
            }
            if (Instance.PlayerCharacter.Inventory[kvp.Value] == 0)
            {
                Instance.PlayerCharacter.Inventory.Remove(kvp.Value);
            }

            // The rod slot is the equipped slot when its first stack is the target. Otherwise
            // every slot is scanned, and the last slot whose first stack matches wins, since the
            // loop does not break.
            if (EquippedItem > 0 && EquippedItem < InventorySlots.Length && InventorySlots[EquippedItem].Count > 0 && InventorySlots[EquippedItem][0].Item1.Equals(kvp.Value))
            {
                _fishingRod = EquippedItem;
            }
            else
            {
                for (int i = 0; i < InventorySlots.Length; i++)
                {
                    if (InventorySlots[i].Count > 0 && InventorySlots[i][0].Item1.Equals(kvp.Value))
                    {
                        _fishingRod = i;
                    }
                }
            }

            // The new target gets its own copy of the status dictionary, separate from the
            // StaticItem's.
            newTargets[kvp.Key] = new Item() { BaseItem = kvp.Value.BaseItem, Status = kvp.Value.Status.ToDictionary(kvp2 => kvp2.Key, kvp2 => kvp2.Value) };

            Instance.PlayerCharacter.WorkedInventory.Add(newTargets[kvp.Key]);
        }

        BaseTask bt = BaseTask.AllTasksById[id];
        CurrentTask ct = new CurrentTask() { BaseTask = bt, Targets = newTargets };

        Instance.PlayerCharacter.CurrentTask = ct;

        Instance.PlayerCharacter.TaskTime = 0;

        // TaskTime stays 0 when the base task has no length.
        if (bt.Length != null)
        {
            Instance.PlayerCharacter.TaskTime = (long)bt.Length;
        }
    }

    /// <summary>
    /// Moves the targets to task 504 first, then records the catch count, then closes the overlay
    /// without sound.
    /// </summary>
    public void CatchFish()
    {
        TransferTargets(504);

        IncrementFishAchievement(_caught);

        CloseFishingOverlay(false);
    }

    /// <summary>
    /// _caught is cleared before the overlay closes, so no catch count remains from this attempt.
    /// </summary>
    public void LoseFish(bool playSound)
    {
        _caught = 0;

        CloseFishingOverlay(playSound);
    }

    /// <summary>
    /// True only while the player's task is 503, the _fishing flag is set and _reactTime is above
    /// zero.
    /// </summary>
    public bool IsFishingSuprised()
    {
        return PlayerCharacter != null && PlayerCharacter.CurrentTask != null && PlayerCharacter.CurrentTask.BaseTask.Id == 503 && _fishing && _reactTime > 0;
    }
}
