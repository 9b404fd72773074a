/*
 * Handles the end of an item drag in the UI and decides what to do from which screen is open and
 * where the pointer lies: trash the stack, drop it into the world, move it, merge it, split one
 * unit off, or swap two boxes. Player slots live in GameData.Instance.InventorySlots as lists of
 * (StaticItem, count) stacks. Chest and grange boxes that belong to an Entity are read through
 * GetBox, which copies them, and written back through SetBox, which pushes changes into the entity
 * and the simulation. Compatible stacks merge up to 99 units, with perishable stacks kept ordered
 * by Freshness; boxes that cannot merge are usually swapped. EquippedItem follows its contents
 * when they move between slot indices below 10 and is reset to -1 when they leave the inventory.
 * After chest and grange moves, PlayerCharacter.Inventory is rebuilt from the slots, while trash
 * and world drops subtract from it directly.
 */
using System.Collections.Generic;
using FMODUnity;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Unity's EventSystem calls OnDrop on this component when a drag is released over its object, and
/// eventData.pointerDrag is the dragged ItemBox.
/// </summary>
public class ItemDropHandler : MonoBehaviour, IDropHandler
{
    /// <summary>
    /// Its rect decides whether a drop with no menu, chest or grange screen open lands on the
    /// hotbar; its child ItemBoxes are the candidate targets there.
    /// </summary>
    public GameObject HotBar;
    /// <summary>
    /// Checked first in OnDrop: while this canvas is active, drops are handled as Items tab actions
    /// and the chest, grange and hotbar branches are not reached.
    /// </summary>
    public GameObject TabbedMenuCanvas;
    /// <summary>
    /// Item rearranging only happens while this tab is active, and its child ItemBoxes are the drop
    /// targets searched under the pointer.
    /// </summary>
    public GameObject ItemsTab;
    /// <summary>
    /// A drop outside both this rect and the trash icon, while the Items tab is open, throws the
    /// dragged stack into the world.
    /// </summary>
    public RectTransform TabbedMenuBackground;
    /// <summary>
    /// A drop whose pointer position lies inside this rect destroys the dragged stack, after a
    /// confirmation dialog when its first stack is tagged Important.
    /// </summary>
    public RectTransform TrashIcon;

    /// <summary>
    /// Writes a list of stacks into a box: a player slot gets the list reference itself, an entity
    /// slot goes through the entity so the simulation sees the change.
    /// </summary>
    private void SetBox(ItemBox box, List<System.Tuple<StaticItem, int>> items)
    {
        // A null Entity means the box is one of the player's own slots, indexed by InventorySlot
        // in GameData.
        if (box.Entity == null)
        {
            GameData.Instance.InventorySlots[box.InventorySlot] = items;
        }
        else
        {
            // Entities whose base Id is 35 are left unchanged, so any write to such a box has no
            // effect.
            if (box.Entity.EntityState.Base.Id != 35)
            {
                // The state is captured before UpdateInventory so that a changed state can be
                // reported to the simulation together with the previous one.
                EntityState oldState = box.Entity.EntityState;
                box.Entity.UpdateInventory(box.InventorySlot, items);
                // SetSingleEntityState is only called when Equals says the entity's state differs
                // after the update; an unchanged state triggers no simulation update.
                if (!oldState.Equals(box.Entity.EntityState))
                {
                    GameData.Instance.CurrentSimulation.SetSingleEntityState(oldState, box.Entity);
                }
            }
        }
    }

    /// <summary>
    /// Reads a box's stacks. For a player slot the live list in GameData is returned, so edits to
    /// it change the slot at once; for an entity box a new list copied from the entity's inventory
    /// is returned, so edits only stick after SetBox.
    /// </summary>
    private List<System.Tuple<StaticItem, int>> GetBox(ItemBox box)
    {
        // The player slot may itself be null, and callers check for null before using the result.
        if (box.Entity == null)
        {
            return GameData.Instance.InventorySlots[box.InventorySlot];
            
        }
        else
        {
            List<System.Tuple<StaticItem, int>> items = new List<System.Tuple<StaticItem, int>>();
            // A slot key that is missing, or that maps to null, is read as an empty inventory, so
            // the copy below yields an empty list rather than null.
            IReadOnlyList<System.Tuple<StaticItem, int>> inventory = box.Entity.EntityState.Inventory.ContainsKey(box.InventorySlot) && box.Entity.EntityState.Inventory[box.InventorySlot] != null ? box.Entity.EntityState.Inventory[box.InventorySlot] : new ReadOnlyList<System.Tuple<StaticItem, int>>();
            // Copying element by element turns the read-only view into a mutable list that callers
            // can merge into and then pass back through SetBox.
            for (int i = 0; i < inventory.Count; i++)
            {
                items.Add(inventory[i]);
            }
            return items;
        }
    }

    /// <summary>
    /// Screens are tested in a fixed order: tabbed menu, chest screen, grange screen, then the
    /// hotbar rect, and a drop matching none of them goes into the world. Only the first matching
    /// branch runs.
    /// </summary>
    void IDropHandler.OnDrop(PointerEventData eventData)
    {
        // With the tabbed menu open but a tab other than Items active, the drop does nothing at
        // all.
        if (TabbedMenuCanvas.activeInHierarchy)
        {
            if (ItemsTab.activeInHierarchy)
            {
                // A drag of an object without an ItemBox, such as another UI element, is ignored.
                ItemBox originalItem = eventData.pointerDrag.GetComponent<ItemBox>();

                if (originalItem == null)
                {
                    return;
                }

                GameData gameData = GameData.Instance;
                // The mouse's screen position is tested against the trash icon rect through the UI
                // camera, which the canvas is rendered with.
                if (RectTransformUtility.RectangleContainsScreenPoint(TrashIcon, Mouse.current.position.ReadValue(), GameData.Instance.UICamera))
                {
                    // Only the first stack's BaseItem tags are checked for Important; the Count
                    // guard keeps an empty slot from being indexed at [0].
                    if (gameData.InventorySlots[originalItem.InventorySlot].Count > 0 && gameData.InventorySlots[originalItem.InventorySlot][0].Item1.BaseItem.Tags.Contains("Important"))
                    {
                        // The removal runs later inside the dialog callback, only when the player
                        // picks yes; the slot is read again at that point through
                        // originalItem.InventorySlot.
                        gameData.OpenYesNoDialog(string.Format(GameData.GetLocalizedUIString("Destroy Alert - Important"), gameData.InventorySlots[originalItem.InventorySlot][0].Item1.BaseItem.GetDisplayName()), delegate (bool choice, bool cancel)
                        {
                            if (choice)
                            {
                                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.TRASH);

                                // Trashing the equipped slot leaves nothing equipped, marked by
                                // -1.
                                if (gameData.EquippedItem == originalItem.InventorySlot)
                                {
                                    gameData.EquippedItem = -1;
                                }

                                // Each stack's count is taken off the matching entry in
                                // PlayerCharacter.Inventory, keeping that total in line with what
                                // the slots hold.
                                for (int i = 0; i < gameData.InventorySlots[originalItem.InventorySlot].Count; i++)
                                {
                                    // Example: the inventory records 10 of an item and this slot's
                                    // stack holds 4, so the entry drops to 6.
                                    gameData.PlayerCharacter.Inventory[gameData.InventorySlots[originalItem.InventorySlot][i].Item1] -= gameData.InventorySlots[originalItem.InventorySlot][i].Item2;

                                    // An entry that reaches exactly 0 is removed, so emptied items
                                    // do not linger as zero-count keys.
                                    if (gameData.PlayerCharacter.Inventory[gameData.InventorySlots[originalItem.InventorySlot][i].Item1] == 0)
                                    {
                                        gameData.PlayerCharacter.Inventory.Remove(gameData.InventorySlots[originalItem.InventorySlot][i].Item1);
                                    }
                                }

                                // The slot list is emptied in place after the counts have been
                                // subtracted; subtracting first matters because the loop above
                                // reads the stacks.
                                gameData.InventorySlots[originalItem.InventorySlot].Clear();
                            }
                        });
                    }
                    else
                    {
                        // Same removal as the confirmed dialog path, run at once for stacks whose
                        // first item is not tagged Important.
                        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.TRASH);

                        if (gameData.EquippedItem == originalItem.InventorySlot)
                        {
                            gameData.EquippedItem = -1;
                        }

                        for (int i = 0; i < gameData.InventorySlots[originalItem.InventorySlot].Count; i++)
                        {
                            gameData.PlayerCharacter.Inventory[gameData.InventorySlots[originalItem.InventorySlot][i].Item1] -= gameData.InventorySlots[originalItem.InventorySlot][i].Item2;

                            if (gameData.PlayerCharacter.Inventory[gameData.InventorySlots[originalItem.InventorySlot][i].Item1] == 0)
                            {
                                gameData.PlayerCharacter.Inventory.Remove(gameData.InventorySlots[originalItem.InventorySlot][i].Item1);
                            }
                        }

                        gameData.InventorySlots[originalItem.InventorySlot].Clear();
                    }
                }
                else if (!RectTransformUtility.RectangleContainsScreenPoint(TrashIcon, Mouse.current.position.ReadValue(), GameData.Instance.UICamera) && !RectTransformUtility.RectangleContainsScreenPoint(TabbedMenuBackground, Mouse.current.position.ReadValue(), GameData.Instance.UICamera))
                {
                    // Drop outside the trash icon and outside the menu background: the whole slot
                    // becomes a world drop, and an equipped slot is unequipped first.
                    if (gameData.EquippedItem == originalItem.InventorySlot)
                    {
                        gameData.EquippedItem = -1;
                    }

                    // CreateDrop receives the slot's current list before anything is subtracted,
                    // so the drop is built from the full stack contents.
                    ItemDrop drop = gameData.CreateDrop(gameData.InventorySlots[originalItem.InventorySlot]);
                    // The drop is stamped with the simulation's total day count and given
                    // FreezeTime 3 and WaitForClose before the slot is emptied.
                    drop.DayCreated = gameData.CurrentSimulation.CurrentTime.GetTotalDay();
                    drop.FreezeTime = 3f;
                    drop.WaitForClose = true;

                    // Subtracts each dropped stack from PlayerCharacter.Inventory and removes
                    // entries that reach 0, the same bookkeeping as trashing.
                    for (int i = 0; i < gameData.InventorySlots[originalItem.InventorySlot].Count; i++)
                    {
                        gameData.PlayerCharacter.Inventory[gameData.InventorySlots[originalItem.InventorySlot][i].Item1] -= gameData.InventorySlots[originalItem.InventorySlot][i].Item2;

                        if (gameData.PlayerCharacter.Inventory[gameData.InventorySlots[originalItem.InventorySlot][i].Item1] == 0)
                        {
                            gameData.PlayerCharacter.Inventory.Remove(gameData.InventorySlots[originalItem.InventorySlot][i].Item1);
                        }
                    }

                    // The slot gets a new empty list instead of Clear, so the list object handed
                    // to CreateDrop is left unchanged by this method.
                    gameData.InventorySlots[originalItem.InventorySlot] = new List<System.Tuple<StaticItem, int>>();
                }
                else
                {
                    // Drop inside the menu background: the target is found by testing every
                    // ItemBox under the Items tab against the pointer position.
                    ItemBox[] itemBoxes = ItemsTab.GetComponentsInChildren<ItemBox>();
                    ItemBox button = null;
                    // Later matches overwrite earlier ones, so if boxes overlap the last one found
                    // in the hierarchy order becomes the target.
                    foreach (ItemBox item in itemBoxes)
                    {
                        if (RectTransformUtility.RectangleContainsScreenPoint(item.transform as RectTransform, Mouse.current.position.ReadValue(), GameData.Instance.UICamera))
                        {
                            button = item;
                        }
                    }
                    // Dropping on the background between boxes leaves everything as it was.
                    if (button == null || originalItem == null)
                    {
                        return;
                    }
                    // Dropping a box onto its own slot is a no-op.
                    if (originalItem.InventorySlot != button.InventorySlot)
                    {
                        // EquippedItem holds a slot index. If the target was equipped, the equip
                        // moves to the source slot, which will receive the target's contents, but
                        // only for source indices below 10; otherwise it stays on the target
                        // index. Example: equipped 2, drag slot 4 onto 2, so equipped becomes 4.
                        if (gameData.EquippedItem == button.InventorySlot)
                        {
                            if (originalItem.InventorySlot < 10)
                            {
                                gameData.EquippedItem = originalItem.InventorySlot;
                            }
                        }
                        else if (gameData.EquippedItem == originalItem.InventorySlot && button.InventorySlot < 10)
                        {
                            gameData.EquippedItem = button.InventorySlot;
                        }

                        // An empty or null source slot moves nothing, and the equip changes above
                        // are the only effect.
                        if (gameData.InventorySlots[originalItem.InventorySlot] != null && gameData.InventorySlots[originalItem.InventorySlot].Count != 0)
                        {
                            // Target holds stacks: try to merge into it, and fall back to swapping
                            // the two lists when the items are not compatible.
                            if (gameData.InventorySlots[button.InventorySlot] != null && gameData.InventorySlots[button.InventorySlot].Count > 0)
                            {
                                // Merging requires all of: the item is not tagged Individual, both
                                // boxes share the same BaseItem, Variable items have equal Quality
                                // status, and IsInkEqual holds. Only the target's first stack is
                                // compared.
                                BaseItem originalItemBase = originalItem.GetBaseItem();
                                if (!originalItemBase.Tags.Contains("Individual") && gameData.InventorySlots[button.InventorySlot][0].Item1.BaseItem == originalItem.GetBaseItem())
                                {
                                    if (!originalItemBase.Tags.Contains("Variable") || (gameData.InventorySlots[button.InventorySlot][0].Item1.Status["Quality"] == originalItem.GetStaticItem().Status["Quality"]))
                                    {
                                        // When any of these checks fails, control falls out to the
                                        // swap after these nested blocks.
                                        if (gameData.InventorySlots[button.InventorySlot][0].Item1.IsInkEqual(originalItem.GetStaticItem()))
                                        {
                                            // Sums counts over every stack in the target, because
                                            // perishable targets can hold several stacks that
                                            // differ in Freshness.
                                            int total = 0;
                                            for (int i = 0; i < gameData.InventorySlots[button.InventorySlot].Count; i++)
                                            {
                                                total += gameData.InventorySlots[button.InventorySlot][i].Item2;
                                            }
                                            // A target that already holds 99 or more units cannot
                                            // take any more, so the two slots simply exchange
                                            // their lists.
                                            if (total >= 99)
                                            {
                                                // Only the list references are exchanged; no stack
                                                // is copied or changed.
                                                List<System.Tuple<StaticItem, int>> old = gameData.InventorySlots[button.InventorySlot];
                                                gameData.InventorySlots[button.InventorySlot] = gameData.InventorySlots[originalItem.InventorySlot];
                                                gameData.InventorySlots[originalItem.InventorySlot] = old;
                                            }
                                            else if (originalItemBase.Tags.Contains("Perishable"))
                                            {
                                                // Perishable merge: each source stack is moved into
                                                // the target, which is kept ordered by ascending
                                                // Freshness, until the target reaches 99 units.
                                                for (int i = 0; i < gameData.InventorySlots[originalItem.InventorySlot].Count; i++)
                                                {
                                                    // inside is true when the whole stack fits under the
                                                    // 99 cap; otherwise only the remainder up to 99
                                                    // moves. Example: total 95, stacks of 3 then 4: the
                                                    // 3 moves fully (total 98), then 1 of the 4 moves
                                                    // (total 99) and 3 stay in the source.
                                                    bool inside = total + gameData.InventorySlots[originalItem.InventorySlot][i].Item2 <= 99;
                                                    int moving = inside ? gameData.InventorySlots[originalItem.InventorySlot][i].Item2 : 99 - total;
                                                    total += moving;
                                                    bool changed = false;
                                                    // Scans target stacks in order for the first one
                                                    // with equal Freshness to join, or with higher
                                                    // Freshness to insert in front of.
                                                    for (int j = 0; j < gameData.InventorySlots[button.InventorySlot].Count; j++)
                                                    {
                                                        // Equal Freshness: the units join that existing
                                                        // target stack instead of forming a new one.
                                                        if (gameData.InventorySlots[originalItem.InventorySlot][i].Item1.Status["Freshness"] == gameData.InventorySlots[button.InventorySlot][j].Item1.Status["Freshness"])
                                                        {
                                                            changed = true;

                                                            if (inside)
                                                            {
                                                                gameData.InventorySlots[button.InventorySlot][j] = new System.Tuple<StaticItem, int>(gameData.InventorySlots[button.InventorySlot][j].Item1, gameData.InventorySlots[button.InventorySlot][j].Item2 + moving);
                                                                // After RemoveAt the next source stack shifts into
                                                                // index i, so i is stepped back to visit it on the
                                                                // next pass.
                                                                gameData.InventorySlots[originalItem.InventorySlot].RemoveAt(i);
                                                                i--;
                                                            }
                                                            else
                                                            {
                                                                // Partial move: the merged target stack is rebuilt
                                                                // with the source stack's StaticItem and the added
                                                                // count, and the source stack keeps what did not
                                                                // fit.
                                                                gameData.InventorySlots[button.InventorySlot][j] = new System.Tuple<StaticItem, int>(gameData.InventorySlots[originalItem.InventorySlot][i].Item1, gameData.InventorySlots[button.InventorySlot][j].Item2 + moving);
                                                                gameData.InventorySlots[originalItem.InventorySlot][i] = new System.Tuple<StaticItem, int>(gameData.InventorySlots[originalItem.InventorySlot][i].Item1, gameData.InventorySlots[originalItem.InventorySlot][i].Item2 - moving);
                                                            }

                                                            break;
                                                        }
                                                        else if (gameData.InventorySlots[originalItem.InventorySlot][i].Item1.Status["Freshness"] < gameData.InventorySlots[button.InventorySlot][j].Item1.Status["Freshness"])
                                                        {
                                                            // A target stack with higher Freshness exists, so
                                                            // inserting at j keeps the target sorted by
                                                            // ascending Freshness.
                                                            changed = true;

                                                            if (inside)
                                                            {
                                                                // The whole source stack goes in front of index j;
                                                                // later target stacks shift up by one.
                                                                gameData.InventorySlots[button.InventorySlot].Insert(j, new System.Tuple<StaticItem, int>(gameData.InventorySlots[originalItem.InventorySlot][i].Item1, gameData.InventorySlots[originalItem.InventorySlot][i].Item2));
                                                                gameData.InventorySlots[originalItem.InventorySlot].RemoveAt(i);
                                                                i--;
                                                            }
                                                            else
                                                            {
                                                                gameData.InventorySlots[button.InventorySlot].Insert(j, new System.Tuple<StaticItem, int>(gameData.InventorySlots[originalItem.InventorySlot][i].Item1, moving));
                                                                gameData.InventorySlots[originalItem.InventorySlot][i] = new System.Tuple<StaticItem, int>(gameData.InventorySlots[originalItem.InventorySlot][i].Item1, gameData.InventorySlots[originalItem.InventorySlot][i].Item2 - moving);
                                                            }

                                                            break;
                                                        }
                                                    }
                                                    // No target stack has equal or higher Freshness, so
                                                    // the units are appended at the end, which still
                                                    // keeps the ascending order.
                                                    if (!changed)
                                                    {
                                                        // Whole stack fits: append it and remove it from the
                                                        // source.
                                                        if (inside)
                                                        {
                                                            gameData.InventorySlots[button.InventorySlot].Add(new System.Tuple<StaticItem, int>(gameData.InventorySlots[originalItem.InventorySlot][i].Item1, gameData.InventorySlots[originalItem.InventorySlot][i].Item2));
                                                            gameData.InventorySlots[originalItem.InventorySlot].RemoveAt(i);
                                                        }
                                                        else
                                                        {
                                                            gameData.InventorySlots[button.InventorySlot].Add(new System.Tuple<StaticItem, int>(gameData.InventorySlots[originalItem.InventorySlot][i].Item1, moving));
                                                            gameData.InventorySlots[originalItem.InventorySlot][i] = new System.Tuple<StaticItem, int>(gameData.InventorySlots[originalItem.InventorySlot][i].Item1, gameData.InventorySlots[originalItem.InventorySlot][i].Item2 - moving);
                                                        }
                                                        // Steps back for the RemoveAt above; on a partial
                                                        // move total has reached 99, so the break below ends
                                                        // the loop before the decremented index is used.
                                                        i--;
                                                    }

                                                    // Once the target holds 99 units no further source
                                                    // stacks are moved; whatever is left stays in the
                                                    // source slot.
                                                    if (total >= 99)
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                            else if (total + gameData.InventorySlots[originalItem.InventorySlot][0].Item2 > 99)
                                            {
                                                // Non-perishable overflow: the target's first stack
                                                // is filled to 99 and the source's first stack keeps
                                                // the rest. Example: total 80, source 30: moving is
                                                // 19, the target becomes 99 and the source 11.
                                                int moving = 99 - total;
                                                gameData.InventorySlots[button.InventorySlot][0] = new System.Tuple<StaticItem, int>(gameData.InventorySlots[button.InventorySlot][0].Item1, 99);
                                                gameData.InventorySlots[originalItem.InventorySlot][0] = new System.Tuple<StaticItem, int>(gameData.InventorySlots[originalItem.InventorySlot][0].Item1, gameData.InventorySlots[originalItem.InventorySlot][0].Item2 - moving);
                                            }
                                            else
                                            {
                                                // Everything fits: the target's first stack becomes
                                                // the target total plus the source's first stack,
                                                // for example 40 + 5 = 45, and the emptied source
                                                // stack is removed.
                                                gameData.InventorySlots[button.InventorySlot][0] = new System.Tuple<StaticItem, int>(gameData.InventorySlots[button.InventorySlot][0].Item1, total + gameData.InventorySlots[originalItem.InventorySlot][0].Item2);
                                                gameData.InventorySlots[originalItem.InventorySlot].RemoveAt(0);
                                            }

                                            // Returning here skips the swap fallback below.
                                            // PlayerCharacter.Inventory needs no update because
                                            // moves between player slots keep every item's total.
                                            return;
                                        }
                                    }
                                }
                                
                                // Fallback for incompatible items: the slots exchange their lists
                                // as they are.
                                List<System.Tuple<StaticItem, int>> old2 = gameData.InventorySlots[button.InventorySlot];
                                gameData.InventorySlots[button.InventorySlot] = gameData.InventorySlots[originalItem.InventorySlot];
                                gameData.InventorySlots[originalItem.InventorySlot] = old2;
                            }
                            else if (eventData.button == PointerEventData.InputButton.Right)
                            {
                                // Target slot is empty and the drag used the right mouse button,
                                // so a single unit is split off. The test passes when there is
                                // more than one stack or the first stack has a positive count.
                                if (gameData.InventorySlots[originalItem.InventorySlot].Count > 1 || gameData.InventorySlots[originalItem.InventorySlot][0].Item2 > 0)
                                {
                                    // A stack of exactly one unit moves as it is; a larger stack
                                    // gives a new one-unit tuple to the target and keeps one unit
                                    // less.
                                    if (gameData.InventorySlots[originalItem.InventorySlot][0].Item2 == 1)
                                    {
                                        gameData.InventorySlots[button.InventorySlot].Add(gameData.InventorySlots[originalItem.InventorySlot][0]);
                                        gameData.InventorySlots[originalItem.InventorySlot].RemoveAt(0);
                                    }
                                    else
                                    {
                                        gameData.InventorySlots[button.InventorySlot].Add(new System.Tuple<StaticItem, int>(gameData.InventorySlots[originalItem.InventorySlot][0].Item1, 1));
                                        gameData.InventorySlots[originalItem.InventorySlot][0] = new System.Tuple<StaticItem, int>(gameData.InventorySlots[originalItem.InventorySlot][0].Item1, gameData.InventorySlots[originalItem.InventorySlot][0].Item2 - 1);
                                    }
                                }
                                else
                                {
                                    // The first stack has no units to split off, so the whole list
                                    // moves and the source gets a new empty list.
                                    gameData.InventorySlots[button.InventorySlot] = gameData.InventorySlots[originalItem.InventorySlot];
                                    gameData.InventorySlots[originalItem.InventorySlot] = new List<System.Tuple<StaticItem, int>>();
                                }
                            }
                            else
                            {
                                // Any other button on an empty target moves the whole list, and
                                // the source gets a new empty list so the two slots never share
                                // one list.
                                gameData.InventorySlots[button.InventorySlot] = gameData.InventorySlots[originalItem.InventorySlot];
                                gameData.InventorySlots[originalItem.InventorySlot] = new List<System.Tuple<StaticItem, int>>();
                            }
                        }
                    }
                }
            }
        }
        else if (GameData.Instance.ChestScreen.gameObject.activeInHierarchy)
        {
            // Chest screen: boxes may belong to the player (Entity null) or to a chest entity, so
            // contents are read and written through GetBox and SetBox.
            ItemBox originalItem = eventData.pointerDrag.GetComponent<ItemBox>();

            if(originalItem == null)
            {
                return;
            }

            GameData gameData = GameData.Instance;
            // The last ItemBox on the chest screen under the pointer becomes the target, as in the
            // Items tab search.
            ItemBox[] itemBoxes = GameData.Instance.ChestScreen.GetComponentsInChildren<ItemBox>();
            ItemBox button = null;
            foreach (ItemBox item in itemBoxes)
            {
                if (RectTransformUtility.RectangleContainsScreenPoint(item.transform as RectTransform, Mouse.current.position.ReadValue(), GameData.Instance.UICamera))
                {
                    button = item;
                }
            }

            // Disabled buttons and boxes marked DisableDrag refuse drops, and nothing changes.
            if (button == null || !button.ThisButton.enabled || button.DisableDrag)
            {
                return;
            }

            // A chest slot and a player slot can share an index, so boxes count as different when
            // either the slot or the owning entity differs.
            if (originalItem.InventorySlot != button.InventorySlot || originalItem.Entity != button.Entity)
            {
                // Equip tracking only applies to player boxes: the equip moves between player slot
                // indices below 10 and is never given to a chest slot.
                if (gameData.EquippedItem == button.InventorySlot && button.Entity == null)
                {
                    if (originalItem.Entity == null && originalItem.InventorySlot < 10)
                    {
                        gameData.EquippedItem = originalItem.InventorySlot;
                    }
                }
                else if (gameData.EquippedItem == originalItem.InventorySlot && originalItem.Entity == null && button.Entity == null && button.InventorySlot < 10)
                {
                    gameData.EquippedItem = button.InventorySlot;
                }

                // originalBox holds the target's contents and oldBox the source's. For entity
                // boxes these are copies, so the edits below only take effect through the SetBox
                // calls that follow.
                List<System.Tuple<StaticItem, int>> originalBox = GetBox(button);
                List<System.Tuple<StaticItem, int>> oldBox = GetBox(originalItem);

                // An empty source moves nothing, and control falls through to the inventory
                // rebuild at end.
                if (oldBox != null && oldBox.Count != 0)
                {
                    // Non-empty target: merge when compatible, otherwise swap; an empty target
                    // takes the whole source list.
                    if (originalBox != null && originalBox.Count > 0)
                    {
                        // Same four merge checks as in the Items tab, applied to the target's
                        // first stack.
                        BaseItem originalItemBase = originalItem.GetBaseItem();
                        if (!originalItemBase.Tags.Contains("Individual") && originalBox[0].Item1.BaseItem == originalItem.GetBaseItem())
                        {
                            if (!originalItemBase.Tags.Contains("Variable") || (originalItem.GetStaticItem().Status["Quality"] == originalBox[0].Item1.Status["Quality"]))
                            {
                                if (originalBox[0].Item1.IsInkEqual(originalItem.GetStaticItem()))
                                {
                                    // Sums units over all target stacks to find how many more fit
                                    // under 99.
                                    int total = 0;
                                    for (int i = 0; i < originalBox.Count; i++)
                                    {
                                        total += originalBox[i].Item2;
                                    }

                                    // A full target swaps contents with the source, written target
                                    // first and then source.
                                    if (total >= 99)
                                    {
                                        SetBox(button, oldBox);
                                        SetBox(originalItem, originalBox);
                                    }
                                    else if (originalItemBase.Tags.Contains("Perishable"))
                                    {
                                        // The loop also stops as soon as total reaches 99, so a
                                        // partial move ends it even though i is stepped back
                                        // below.
                                        for (int i = 0; i < oldBox.Count && total < 99; i++)
                                        {
                                            // Same Freshness-ordered merge as in the Items tab,
                                            // working on the two lists fetched above.
                                            bool inside = total + oldBox[i].Item2 <= 99;
                                            int moving = inside ? oldBox[i].Item2 : 99 - total;
                                            total += moving;
                                            bool changed = false;
                                            for (int j = 0; j < originalBox.Count; j++)
                                            {
                                                // Equal Freshness joins the existing target stack; a
                                                // full move removes the source stack and steps i
                                                // back for the stack that shifts down.
                                                if (oldBox[i].Item1.Status["Freshness"] == originalBox[j].Item1.Status["Freshness"])
                                                {
                                                    changed = true;

                                                    if (inside)
                                                    {
                                                        originalBox[j] = new System.Tuple<StaticItem, int>(originalBox[j].Item1, originalBox[j].Item2 + moving);
                                                        oldBox.RemoveAt(i);
                                                        i--;
                                                    }
                                                    else
                                                    {
                                                        // The merged stack takes the source stack's
                                                        // StaticItem and the combined count, and the source
                                                        // keeps the units that did not fit.
                                                        originalBox[j] = new System.Tuple<StaticItem, int>(oldBox[i].Item1, originalBox[j].Item2 + moving);
                                                        oldBox[i] = new System.Tuple<StaticItem, int>(oldBox[i].Item1, oldBox[i].Item2 - moving);
                                                    }

                                                    break;
                                                }
                                                else if (oldBox[i].Item1.Status["Freshness"] < originalBox[j].Item1.Status["Freshness"])
                                                {
                                                    changed = true;

                                                    if (inside)
                                                    {
                                                        originalBox.Insert(j, new System.Tuple<StaticItem, int>(oldBox[i].Item1, oldBox[i].Item2));
                                                        oldBox.RemoveAt(i);
                                                        i--;
                                                    }
                                                    else
                                                    {
                                                        originalBox.Insert(j, new System.Tuple<StaticItem, int>(oldBox[i].Item1, moving));
                                                        oldBox[i] = new System.Tuple<StaticItem, int>(oldBox[i].Item1, oldBox[i].Item2 - moving);
                                                    }

                                                    break;
                                                }
                                            }
                                            // No target stack has equal or higher Freshness, so
                                            // the moved units are appended, keeping ascending
                                            // Freshness.
                                            if (!changed)
                                            {
                                                if (inside)
                                                {
                                                    originalBox.Add(new System.Tuple<StaticItem, int>(oldBox[i].Item1, oldBox[i].Item2));
                                                    oldBox.RemoveAt(i);
                                                }
                                                else
                                                {
                                                    originalBox.Add(new System.Tuple<StaticItem, int>(oldBox[i].Item1, moving));
                                                    oldBox[i] = new System.Tuple<StaticItem, int>(oldBox[i].Item1, oldBox[i].Item2 - moving);
                                                }
                                                // Compensates for RemoveAt; after a partial move the
                                                // loop condition total < 99 is already false.
                                                i--;
                                            }
                                        }

                                        // Both boxes are written back, target first, so entity
                                        // boxes see the merged copies; for a player box this
                                        // reassigns the same live list.
                                        SetBox(button, originalBox);
                                        SetBox(originalItem, oldBox);
                                    }
                                    else if (total + oldBox[0].Item2 > 99)
                                    {
                                        // Non-perishable overflow: target stack 0 is capped at 99
                                        // and the source's first stack loses 99 - total. Example:
                                        // total 70, source 40, so 29 move and the source keeps 11.
                                        int moving = 99 - total;
                                        originalBox[0] = new System.Tuple<StaticItem, int>(originalBox[0].Item1, 99);
                                        oldBox[0] = new System.Tuple<StaticItem, int>(oldBox[0].Item1, oldBox[0].Item2 - moving);

                                        SetBox(button, originalBox);
                                        SetBox(originalItem, oldBox);
                                    }
                                    else
                                    {
                                        // Everything fits into target stack 0, for example 20 + 15
                                        // = 35; the source box is then set to a new empty list.
                                        originalBox[0] = new System.Tuple<StaticItem, int>(originalBox[0].Item1, total + oldBox[0].Item2);

                                        SetBox(button, originalBox);
                                        SetBox(originalItem, new List<System.Tuple<StaticItem, int>>());
                                    }

                                    // Jumps past the swap fallback to the inventory rebuild, which
                                    // runs after every chest drop that reaches this point.
                                    goto end;
                                }
                            }
                        }
                        
                        // GetBox is called again here, so an entity box yields a new copy of its
                        // current contents for the swap.
                        List<System.Tuple<StaticItem, int>> old = GetBox(button);
                        SetBox(button, GetBox(originalItem));
                        SetBox(originalItem, old);
                    }
                    else
                    {
                        // Empty target: the source contents move over and the source box becomes
                        // empty.
                        SetBox(button, oldBox);
                        SetBox(originalItem, new List<System.Tuple<StaticItem, int>>());
                    }
                }
            }
        // Reached after every chest drop that gets past the early returns, whether or not anything
        // moved.
        end:
            {
                // Coin and Mana are read before Clear and written back afterwards, since the
                // rebuild below only counts what the slots hold. Both keys exist afterwards, even
                // with a count of 0.
                int coin = GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] : 0;
                int mana = GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Mana) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Mana] : 0;
                // The inventory is rebuilt from scratch because items may have moved into or out
                // of player slots from a chest.
                GameData.Instance.PlayerCharacter.Inventory.Clear();
                // Sums every stack in every player slot per StaticItem key. Example: two stacks of
                // one item holding 3 and 4 give an entry of 7.
                for (int item = 0; item < GameData.Instance.InventorySlots.Length; item++)
                {
                    for (int stack = 0; stack < GameData.Instance.InventorySlots[item].Count; stack++)
                    {
                        if (!GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Instance.InventorySlots[item][stack].Item1))
                        {
                            GameData.Instance.PlayerCharacter.Inventory[GameData.Instance.InventorySlots[item][stack].Item1] = 0;
                        }
                        GameData.Instance.PlayerCharacter.Inventory[GameData.Instance.InventorySlots[item][stack].Item1] += GameData.Instance.InventorySlots[item][stack].Item2;
                    }
                }
                // Written after the loop, so Coin and Mana keep their saved values even if a slot
                // contained stacks under those keys.
                GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] = coin;
                GameData.Instance.PlayerCharacter.Inventory[GameData.Mana] = mana;
            }
        }
        else if (GameData.Instance.GrangeScreen.gameObject.activeInHierarchy)
        {
            // Grange screen: the same target search and drop refusal as the chest screen, followed
            // by rules that depend on which side belongs to an entity.
            ItemBox originalItem = eventData.pointerDrag.GetComponent<ItemBox>();

            if (originalItem == null)
            {
                return;
            }

            GameData gameData = GameData.Instance;
            // The last ItemBox on the grange screen under the pointer becomes the target.
            ItemBox[] itemBoxes = GameData.Instance.GrangeScreen.GetComponentsInChildren<ItemBox>();
            ItemBox button = null;
            foreach (ItemBox item in itemBoxes)
            {
                if (RectTransformUtility.RectangleContainsScreenPoint(item.transform as RectTransform, Mouse.current.position.ReadValue(), GameData.Instance.UICamera))
                {
                    button = item;
                }
            }

            // Disabled or DisableDrag targets refuse the drop, which also skips the inventory
            // rebuild.
            if (button == null || !button.ThisButton.enabled || button.DisableDrag)
            {
                return;
            }

            // Different boxes are told apart by slot index or by owning entity, as on the chest
            // screen.
            if (originalItem.InventorySlot != button.InventorySlot || originalItem.Entity != button.Entity)
            {
                if (gameData.EquippedItem == button.InventorySlot && button.Entity == null)
                {
                    if (originalItem.Entity == null && originalItem.InventorySlot < 10)
                    {
                        gameData.EquippedItem = originalItem.InventorySlot;
                    }
                }
                else if (gameData.EquippedItem == originalItem.InventorySlot && originalItem.Entity == null && button.Entity == null && button.InventorySlot < 10)
                {
                    gameData.EquippedItem = button.InventorySlot;
                }

                // originalBox is the target's contents and oldBox the source's; entity boxes come
                // back as copies, player boxes as the live slot list.
                List<System.Tuple<StaticItem, int>> originalBox = GetBox(button);
                List<System.Tuple<StaticItem, int>> oldBox = GetBox(originalItem);

                // The four cases below are chosen by which side belongs to an entity: player to
                // player, entity to entity, entity to player, and player to entity.
                bool originIsEntity = originalItem.Entity != null;
                bool destinationIsEntity = button.Entity != null;
                // originalTotal counts units in the source (oldBox) and oldTotal counts units in
                // the target (originalBox); the later branches compare these totals.
                int originalTotal = 0;
                for (int i = 0; i < oldBox.Count; i++)
                {
                    originalTotal += oldBox[i].Item2;
                }
                int oldTotal = 0;
                for (int i = 0; i < originalBox.Count; i++)
                {
                    oldTotal += originalBox[i].Item2;
                }

                // Player to player: merge when compatible, otherwise swap, without the separate
                // full-target swap that the chest branch makes.
                if (!originIsEntity && !destinationIsEntity)
                {
                    if (oldBox != null && oldBox.Count != 0)
                    {
                        if (originalBox != null && originalBox.Count > 0)
                        {
                            BaseItem originalItemBase = originalItem.GetBaseItem();
                            if (!originalItemBase.Tags.Contains("Individual") && originalBox[0].Item1.BaseItem == originalItem.GetBaseItem())
                            {
                                if (!originalItemBase.Tags.Contains("Variable") || (originalItem.GetStaticItem().Status["Quality"] == originalBox[0].Item1.Status["Quality"]))
                                {
                                    // Same four compatibility checks as elsewhere, with IsInkEqual
                                    // called on the source item here.
                                    if (originalItem.GetStaticItem().IsInkEqual(originalBox[0].Item1))
                                    {
                                        // Perishable merge driven by oldTotal, the target's unit
                                        // count; a target already at 99 makes the loop run zero
                                        // times, so both boxes are written back unchanged.
                                        if (originalItemBase.Tags.Contains("Perishable"))
                                        {
                                            for (int i = 0; i < oldBox.Count && oldTotal < 99; i++)
                                            {
                                                // Whether the stack fits whole under 99 given the
                                                // target's running total; otherwise only 99 -
                                                // oldTotal units move.
                                                bool inside = oldTotal + oldBox[i].Item2 <= 99;
                                                int moving = inside ? oldBox[i].Item2 : 99 - oldTotal;
                                                oldTotal += moving;
                                                bool changed = false;
                                                for (int j = 0; j < originalBox.Count; j++)
                                                {
                                                    if (oldBox[i].Item1.Status["Freshness"] == originalBox[j].Item1.Status["Freshness"])
                                                    {
                                                        changed = true;

                                                        if (inside)
                                                        {
                                                            originalBox[j] = new System.Tuple<StaticItem, int>(originalBox[j].Item1, originalBox[j].Item2 + moving);
                                                            oldBox.RemoveAt(i);
                                                            i--;
                                                        }
                                                        else
                                                        {
                                                            originalBox[j] = new System.Tuple<StaticItem, int>(oldBox[i].Item1, originalBox[j].Item2 + moving);
                                                            oldBox[i] = new System.Tuple<StaticItem, int>(oldBox[i].Item1, oldBox[i].Item2 - moving);
                                                        }

                                                        break;
                                                    }
                                                    else if (oldBox[i].Item1.Status["Freshness"] < originalBox[j].Item1.Status["Freshness"])
                                                    {
                                                        changed = true;

                                                        if (inside)
                                                        {
                                                            originalBox.Insert(j, new System.Tuple<StaticItem, int>(oldBox[i].Item1, oldBox[i].Item2));
                                                            oldBox.RemoveAt(i);
                                                            i--;
                                                        }
                                                        else
                                                        {
                                                            originalBox.Insert(j, new System.Tuple<StaticItem, int>(oldBox[i].Item1, moving));
                                                            oldBox[i] = new System.Tuple<StaticItem, int>(oldBox[i].Item1, oldBox[i].Item2 - moving);
                                                        }

                                                        break;
                                                    }
                                                }
                                                if (!changed)
                                                {
                                                    if (inside)
                                                    {
                                                        originalBox.Add(new System.Tuple<StaticItem, int>(oldBox[i].Item1, oldBox[i].Item2));
                                                        oldBox.RemoveAt(i);
                                                    }
                                                    else
                                                    {
                                                        originalBox.Add(new System.Tuple<StaticItem, int>(oldBox[i].Item1, moving));
                                                        oldBox[i] = new System.Tuple<StaticItem, int>(oldBox[i].Item1, oldBox[i].Item2 - moving);
                                                    }
                                                    i--;
                                                }
                                            }

                                            // Writes the merged target first, then the reduced
                                            // source.
                                            SetBox(button, originalBox);
                                            SetBox(originalItem, oldBox);
                                        }
                                        else if (oldTotal + oldBox[0].Item2 > 99)
                                        {
                                            // Fill to 99 when the combined count would exceed it.
                                            // Example: target 95, source 10: moving is 4, the
                                            // target becomes 99 and the source keeps 6.
                                            int moving = 99 - oldTotal;
                                            originalBox[0] = new System.Tuple<StaticItem, int>(originalBox[0].Item1, 99);
                                            oldBox[0] = new System.Tuple<StaticItem, int>(oldBox[0].Item1, oldBox[0].Item2 - moving);

                                            SetBox(button, originalBox);
                                            SetBox(originalItem, oldBox);
                                        }
                                        else
                                        {
                                            // Fits entirely: target stack 0 receives the target
                                            // total plus the source's first stack, and the source
                                            // box is emptied.
                                            originalBox[0] = new System.Tuple<StaticItem, int>(originalBox[0].Item1, oldTotal + oldBox[0].Item2);

                                            SetBox(button, originalBox);
                                            SetBox(originalItem, new List<System.Tuple<StaticItem, int>>());
                                        }

                                        // Skips the swap fallback and goes to the inventory
                                        // rebuild.
                                        goto end;
                                    }
                                }
                            }

                            // Incompatible items: contents are re-read and exchanged between the
                            // two boxes.
                            List<System.Tuple<StaticItem, int>> old = GetBox(button);
                            SetBox(button, GetBox(originalItem));
                            SetBox(originalItem, old);
                        }
                        else
                        {
                            // Empty target: the source contents move over whole.
                            SetBox(button, oldBox);
                            SetBox(originalItem, new List<System.Tuple<StaticItem, int>>());
                        }
                    }
                }
                else if (originIsEntity && destinationIsEntity)
                {
                    // Entity to entity: no merging at all; a non-empty target swaps with the
                    // source, and an empty target takes the source contents.
                    if (oldBox != null && oldBox.Count != 0)
                    {
                        if (originalBox != null && originalBox.Count > 0)
                        {
                            SetBox(button, oldBox);
                            SetBox(originalItem, originalBox);
                        }
                        else
                        {
                            SetBox(button, oldBox);
                            SetBox(originalItem, new List<System.Tuple<StaticItem, int>>());
                        }
                    }
                }
                else if (originIsEntity)
                {
                    // Entity to player: an empty target takes the entity box contents whole.
                    if (oldTotal == 0)
                    {
                        SetBox(button, oldBox);
                        SetBox(originalItem, new List<System.Tuple<StaticItem, int>>());
                    }
                    else if (oldTotal == 1)
                    {
                        // A target with exactly one unit swaps contents with the entity box.
                        SetBox(button, oldBox);
                        SetBox(originalItem, originalBox);
                    }
                    else
                    {
                        // A target with two or more units merges only when the items are
                        // compatible by the same four checks.
                        BaseItem originalItemBase = originalItem.GetBaseItem();
                        if (!originalItemBase.Tags.Contains("Individual") && originalBox[0].Item1.BaseItem == originalItem.GetBaseItem())
                        {
                            if (!originalItemBase.Tags.Contains("Variable") || (originalItem.GetStaticItem().Status["Quality"] == originalBox[0].Item1.Status["Quality"]))
                            {
                                if (originalBox[0].Item1.IsInkEqual(originalItem.GetStaticItem()))
                                {
                                    // A target with 99 or more units takes nothing, yet still goes
                                    // to the rebuild through the goto below.
                                    if (oldTotal < 99)
                                    {
                                        // Same Freshness-ordered merge with oldTotal as the
                                        // running target count.
                                        if (originalItemBase.Tags.Contains("Perishable"))
                                        {
                                            for (int i = 0; i < oldBox.Count && oldTotal < 99; i++)
                                            {
                                                bool inside = oldTotal + oldBox[i].Item2 <= 99;
                                                int moving = inside ? oldBox[i].Item2 : 99 - oldTotal;
                                                oldTotal += moving;
                                                bool changed = false;
                                                for (int j = 0; j < originalBox.Count; j++)
                                                {
                                                    if (oldBox[i].Item1.Status["Freshness"] == originalBox[j].Item1.Status["Freshness"])
                                                    {
                                                        changed = true;

                                                        if (inside)
                                                        {
                                                            originalBox[j] = new System.Tuple<StaticItem, int>(originalBox[j].Item1, originalBox[j].Item2 + moving);
                                                            oldBox.RemoveAt(i);
                                                            i--;
                                                        }
                                                        else
                                                        {
                                                            originalBox[j] = new System.Tuple<StaticItem, int>(oldBox[i].Item1, originalBox[j].Item2 + moving);
                                                            oldBox[i] = new System.Tuple<StaticItem, int>(oldBox[i].Item1, oldBox[i].Item2 - moving);
                                                        }

                                                        break;
                                                    }
                                                    else if (oldBox[i].Item1.Status["Freshness"] < originalBox[j].Item1.Status["Freshness"])
                                                    {
                                                        changed = true;

                                                        if (inside)
                                                        {
                                                            originalBox.Insert(j, new System.Tuple<StaticItem, int>(oldBox[i].Item1, oldBox[i].Item2));
                                                            oldBox.RemoveAt(i);
                                                            i--;
                                                        }
                                                        else
                                                        {
                                                            originalBox.Insert(j, new System.Tuple<StaticItem, int>(oldBox[i].Item1, moving));
                                                            oldBox[i] = new System.Tuple<StaticItem, int>(oldBox[i].Item1, oldBox[i].Item2 - moving);
                                                        }

                                                        break;
                                                    }
                                                }
                                                if (!changed)
                                                {
                                                    if (inside)
                                                    {
                                                        originalBox.Add(new System.Tuple<StaticItem, int>(oldBox[i].Item1, oldBox[i].Item2));
                                                        oldBox.RemoveAt(i);
                                                    }
                                                    else
                                                    {
                                                        originalBox.Add(new System.Tuple<StaticItem, int>(oldBox[i].Item1, moving));
                                                        oldBox[i] = new System.Tuple<StaticItem, int>(oldBox[i].Item1, oldBox[i].Item2 - moving);
                                                    }
                                                    i--;
                                                }
                                            }

                                            SetBox(button, originalBox);
                                            SetBox(originalItem, oldBox);
                                        }
                                        else
                                        {
                                            // Non-perishable: target stack 0 becomes the target
                                            // total plus the source's first stack, for example 30
                                            // + 12 = 42, and the entity box is emptied.
                                            originalBox[0] = new System.Tuple<StaticItem, int>(originalBox[0].Item1, oldTotal + oldBox[0].Item2);

                                            SetBox(button, originalBox);
                                            SetBox(originalItem, new List<System.Tuple<StaticItem, int>>());
                                        }
                                    }
                                    // Every compatible case leaves through here, so the CanAddAll
                                    // call below is only reached for incompatible items.
                                    goto end;
                                }
                            }
                        }

                        // Incompatible items: the source contents are passed to
                        // GameData.CanAddAll, and neither box is changed in this method on this
                        // path.
                        gameData.CanAddAll(oldBox);
                    }
                }
                else if (originalTotal == 1)
                {
                    // Player to entity with exactly one unit in the player box: it moves into an
                    // empty entity box, or swaps with an entity box holding one unit. Entity boxes
                    // holding more are left alone.
                    if (oldTotal == 0)
                    {
                        SetBox(button, oldBox);
                        SetBox(originalItem, new List<System.Tuple<StaticItem, int>>());
                    }
                    else if (oldTotal == 1)
                    {
                        SetBox(button, oldBox);
                        SetBox(originalItem, originalBox);
                    }
                }
                else if (originalTotal > 1)
                {
                    // Player to entity with several units: an empty entity box receives exactly
                    // one unit split off the player's first stack.
                    if (oldTotal == 0)
                    {
                        // The entity box gets a new list holding a single one-unit stack of the
                        // source's first item.
                        ItemBox originalBoxInv = button;
                        List<System.Tuple<StaticItem, int>> originalItemInv = new List<System.Tuple<StaticItem, int>>();
                        originalItemInv.Add(new System.Tuple<StaticItem, int>(oldBox[0].Item1, 1));
                        SetBox(originalBoxInv, originalItemInv);
                        // oldBox is the live player slot list here, so removing or decrementing it
                        // changes the player slot directly with no SetBox. Example: a stack of 5
                        // leaves 4 in the slot.
                        if(oldBox[0].Item2 == 1)
                        {
                            oldBox.RemoveAt(0);
                        }
                        else
                        {
                            oldBox[0] = new System.Tuple<StaticItem, int>(oldBox[0].Item1, oldBox[0].Item2 - 1);
                        }
                    }
                    else if (oldTotal == 1)
                    {
                        // An entity box already holding one unit receives nothing; the player's
                        // stacks are passed to GameData.CanAddAll instead.
                        gameData.CanAddAll(oldBox);
                    }
                }
            }
        // Same rebuild of PlayerCharacter.Inventory from the player slots as after a chest drop,
        // with Coin and Mana kept.
        end:
            {
                // Coin and Mana are saved before the Clear below and written back after the slot
                // totals.
                int coin = GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] : 0;
                int mana = GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Mana) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Mana] : 0;
                // Cleared and rebuilt because grange moves can add items to player slots or take
                // them away.
                GameData.Instance.PlayerCharacter.Inventory.Clear();
                for (int item = 0; item < GameData.Instance.InventorySlots.Length; item++)
                {
                    for (int stack = 0; stack < GameData.Instance.InventorySlots[item].Count; stack++)
                    {
                        if (!GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Instance.InventorySlots[item][stack].Item1))
                        {
                            GameData.Instance.PlayerCharacter.Inventory[GameData.Instance.InventorySlots[item][stack].Item1] = 0;
                        }
                        GameData.Instance.PlayerCharacter.Inventory[GameData.Instance.InventorySlots[item][stack].Item1] += GameData.Instance.InventorySlots[item][stack].Item2;
                    }
                }
                GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] = coin;
                GameData.Instance.PlayerCharacter.Inventory[GameData.Mana] = mana;
            }
        }
        else if (RectTransformUtility.RectangleContainsScreenPoint(HotBar.transform as RectTransform, Mouse.current.position.ReadValue(), GameData.Instance.UICamera))
        {
            // No menu, chest or grange screen is open and the pointer is over the hotbar: hotbar
            // slots are rearranged by swap or move only, with no merging.
            ItemBox[] itemBoxes = HotBar.GetComponentsInChildren<ItemBox>();
            ItemBox button = null;
            foreach (ItemBox item in itemBoxes)
            {
                // The last hotbar box containing the pointer is the target.
                if (RectTransformUtility.RectangleContainsScreenPoint(item.transform as RectTransform, Mouse.current.position.ReadValue(), GameData.Instance.UICamera))
                {
                    button = item;
                }
            }
            // A drop on the hotbar outside any box does nothing.
            if (button == null)
            {
                return;
            }

            ItemBox originalItem = eventData.pointerDrag.GetComponent<ItemBox>();
            // Requires a dragged ItemBox, a different slot and an existing GameData instance.
            if (originalItem != null && originalItem.InventorySlot != button.InventorySlot && GameData.Instance != null)
            {
                GameData gameData = GameData.Instance;
                // The same equip-following rule as in the Items tab, limited to slot indices below
                // 10.
                if (gameData.EquippedItem == button.InventorySlot)
                {
                    if (originalItem.InventorySlot < 10)
                    {
                        gameData.EquippedItem = originalItem.InventorySlot;
                    }
                }
                else if (gameData.EquippedItem == originalItem.InventorySlot && button.InventorySlot < 10)
                {
                    gameData.EquippedItem = button.InventorySlot;
                }

                // An empty source moves nothing.
                if (gameData.InventorySlots[originalItem.InventorySlot].Count != 0)
                {
                    // Both slots hold items: their lists are exchanged.
                    if (gameData.InventorySlots[button.InventorySlot].Count > 0)
                    {
                        List<System.Tuple<StaticItem, int>> old = gameData.InventorySlots[button.InventorySlot];
                        gameData.InventorySlots[button.InventorySlot] = gameData.InventorySlots[originalItem.InventorySlot];
                        gameData.InventorySlots[originalItem.InventorySlot] = old;
                    }
                    else
                    {
                        // Empty target: the list moves over and the source gets a new empty list.
                        gameData.InventorySlots[button.InventorySlot] = gameData.InventorySlots[originalItem.InventorySlot];
                        gameData.InventorySlots[originalItem.InventorySlot] = new List<System.Tuple<StaticItem, int>>();
                    }
                }
            }
        }
        else
        {
            // The drop landed outside the hotbar with no menu, chest or grange screen open, so the
            // dragged slot becomes a world drop.
            ItemBox originalItem = eventData.pointerDrag.GetComponent<ItemBox>();

            if(originalItem == null)
            {
                return;
            }

            GameData gameData = GameData.Instance;
            // Dropping the equipped slot unequips it, marked by -1.
            if (gameData.EquippedItem == originalItem.InventorySlot)
            {
                gameData.EquippedItem = -1;
            }

            // The drop is created from the slot's list, stamped with the current simulation day,
            // and given FreezeTime 3 and WaitForClose.
            ItemDrop drop = gameData.CreateDrop(gameData.InventorySlots[originalItem.InventorySlot]);
            drop.DayCreated = gameData.CurrentSimulation.CurrentTime.GetTotalDay();
            drop.FreezeTime = 3f;
            drop.WaitForClose = true;

            // Each stack's count is subtracted from PlayerCharacter.Inventory, and entries
            // reaching 0 are removed.
            for (int i = 0; i < gameData.InventorySlots[originalItem.InventorySlot].Count; i++)
            {
                gameData.PlayerCharacter.Inventory[gameData.InventorySlots[originalItem.InventorySlot][i].Item1] -= gameData.InventorySlots[originalItem.InventorySlot][i].Item2;

                if (gameData.PlayerCharacter.Inventory[gameData.InventorySlots[originalItem.InventorySlot][i].Item1] == 0)
                {
                    gameData.PlayerCharacter.Inventory.Remove(gameData.InventorySlots[originalItem.InventorySlot][i].Item1);
                }
            }

            // A new list replaces the slot, so the list given to CreateDrop is not emptied by this
            // method.
            gameData.InventorySlots[originalItem.InventorySlot] = new List<System.Tuple<StaticItem, int>>();
        }
    }
}
