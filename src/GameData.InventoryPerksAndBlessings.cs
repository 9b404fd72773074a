/*
 * Adds GameData behaviour for the player's inventory, carried items, perks and blessings, along
 * with several game helpers. Carried items are dropped in the trash or tossed box, which updates
 * `PlayerCharacter.Inventory` and `CarriedItems` together: while `CarriedInInventory` is set, the
 * carried counts are still included in the inventory, so discarding them also subtracts them.
 * Other helpers evaluate tag expressions with a cache, format tick times, dump the schedule to the
 * clipboard, replace or find grid entities on plots, look up boats on an 84-day cycle, and scale
 * values by owned perks and blessings. The blood moon, coven and bake-off code drive scene loads
 * and `Sleep` coroutines.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using SocialSimulator.Data;
using System.Text;
using System.Linq;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Adds `item.Item2` units of `item.Item1`, creating the entry when it is absent. A stack keyed
    /// by an existing `StaticItem` grows instead of being duplicated.
    /// </summary>
    public void AddToPlayerInventory(Tuple<StaticItem, int> item)
    {
        // Seeds a zero count so the `+=` below can read the entry when the key is new.
        if (!PlayerCharacter.Inventory.ContainsKey(item.Item1))
            PlayerCharacter.Inventory[item.Item1] = 0;

        PlayerCharacter.Inventory[item.Item1] += item.Item2;
    }

    /// <summary>
    /// Applies each tuple in list order. Repeated items in the list add up on the same key.
    /// </summary>
    public void AddToPlayerInventory(List<Tuple<StaticItem, int>> items)
    {
        for (int i = 0; i < items.Count; i++)
            AddToPlayerInventory(items[i]);
    }

    /// <summary>
    /// Removes each tuple in list order, with the same rules as the single-item overload.
    /// </summary>
    public void RemoveFromPlayerInventory(List<Tuple<StaticItem, int>> items)
    {
        for (int i = 0; i < items.Count; i++)
            RemoveFromPlayerInventory(items[i]);
    }

    /// <summary>
    /// Subtracts `item.Item2` from an entry that must already exist in the inventory.
    /// </summary>
    public void RemoveFromPlayerInventory(Tuple<StaticItem, int> item)
    {
        PlayerCharacter.Inventory[item.Item1] -= item.Item2;

        // The entry is dropped only when the count lands exactly on zero. Any other result stays
        // stored.
        if (PlayerCharacter.Inventory[item.Item1] == 0)
            PlayerCharacter.Inventory.Remove(item.Item1);
    }

    /// <summary>
    /// Only the left button counts as a left click. Right, middle and any other button take the
    /// one-unit path of `TrashBoxClick(bool)`.
    /// </summary>
    internal void TrashBoxClick(PointerEventData.InputButton inputButton)
    {
        TrashBoxClick(inputButton == PointerEventData.InputButton.Left);
    }

    /// <summary>
    /// Does nothing when nothing is carried. Otherwise it trashes directly, or first asks for
    /// confirmation when the first carried stack is tagged "Important".
    /// </summary>
    internal void TrashBoxClick(bool leftClick = true)
    {
        if (CarriedItems != null && CarriedItems.Count > 0)
        {
            // Only the first carried stack is checked for the tag, even on a left click that
            // discards every stack.
            if (CarriedItems[0].Item1.BaseItem.Tags.Contains("Important"))
            {
                // The localized text is formatted with the item's display name. The callback
                // trashes only when the dialog answers yes; a no or cancel leaves the carried
                // items untouched.
                OpenYesNoDialog(string.Format(GetLocalizedUIString("Throw Away - Important"), CarriedItems[0].Item1.BaseItem.GetDisplayName()), (yes, cancel) => { if (yes) TrashBoxClickYes(leftClick); });
            }
            else
                TrashBoxClickYes(leftClick);
        }
    }

    /// <summary>
    /// A left click discards every carried stack, and a right click discards one unit of the first
    /// stack. The trash sound plays in both cases.
    /// </summary>
    internal void TrashBoxClickYes(bool leftClick)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.TRASH);
        if (leftClick)
        {
            // Carried items taken from the inventory are still counted there, so their full counts
            // are subtracted before the carried list is replaced with an empty one.
            if (CarriedInInventory)
                RemoveFromPlayerInventory(CarriedItems);

            CarriedItems = new List<Tuple<StaticItem, int>>();
        }
        else
        {
            // Takes one unit of the first stack from the inventory, removing the entry when its
            // count is 1. The `ContainsKey` check skips this step when the item is no longer
            // listed.
            if (CarriedInInventory && PlayerCharacter.Inventory.ContainsKey(CarriedItems[0].Item1))
            {
                if (PlayerCharacter.Inventory[CarriedItems[0].Item1] == 1)
                    PlayerCharacter.Inventory.Remove(CarriedItems[0].Item1);
                else
                    PlayerCharacter.Inventory[CarriedItems[0].Item1]--;
            }

            // Shrinks the carried stack by one, or removes it when one unit was left. For example,
            // a stack of 3 becomes a new tuple holding 2.
            if (CarriedItems[0].Item2 == 1)
                CarriedItems.RemoveAt(0);
            else
                CarriedItems[0] = new Tuple<StaticItem, int>(CarriedItems[0].Item1, CarriedItems[0].Item2 - 1);
        }
    }

    /// <summary>
    /// With items carried, a left click drops all of them on the ground and a right click drops one
    /// unit of the first stack. Other buttons do nothing. With nothing carried, the click closes an
    /// open menu instead.
    /// </summary>
    internal void TossBoxClick(PointerEventData.InputButton button)
    {
        if (CarriedItems != null && CarriedItems.Count > 0)
        {
            if (button == PointerEventData.InputButton.Left)
            {
                // The drop records the current total day, a `FreezeTime` of 3 and `WaitForClose`.
                // The carried list is then cleared after any inventory counts are subtracted.
                ItemDrop itemDrop = CreateDrop(CarriedItems);
                itemDrop.DayCreated = CurrentSimulation.CurrentTime.GetTotalDay();
                itemDrop.FreezeTime = 3;
                itemDrop.WaitForClose = true;

                if (CarriedInInventory)
                    RemoveFromPlayerInventory(CarriedItems);

                CarriedItems = new List<Tuple<StaticItem, int>>();
            }
            else if (button == PointerEventData.InputButton.Right)
            {
                // Drops a single unit of the first stack, then decrements the inventory and the
                // carried stack in the same way as the trash right-click.
                ItemDrop itemDrop = CreateDrop(CarriedItems[0].Item1, 1);
                itemDrop.DayCreated = CurrentSimulation.CurrentTime.GetTotalDay();
                itemDrop.FreezeTime = 3;
                itemDrop.WaitForClose = true;

                if (CarriedInInventory && PlayerCharacter.Inventory.ContainsKey(CarriedItems[0].Item1))
                {
                    if (PlayerCharacter.Inventory[CarriedItems[0].Item1] == 1)
                        PlayerCharacter.Inventory.Remove(CarriedItems[0].Item1);
                    else
                        PlayerCharacter.Inventory[CarriedItems[0].Item1]--;
                }

                if (CarriedItems[0].Item2 == 1)
                    CarriedItems.RemoveAt(0);
                else
                    CarriedItems[0] = new Tuple<StaticItem, int>(CarriedItems[0].Item1, CarriedItems[0].Item2 - 1);
            }
        }
        else
        {
            // Closes at most one menu per click, checked in this order: chest, calendar, tabbed
            // menu, grange.
            if (ChestScreen.gameObject.activeInHierarchy)
                CloseChestMenu();
            else if (CalenderOverlay.gameObject.activeInHierarchy)
                CloseCalendarOverlay();
            else if (TabbedMenu.gameObject.activeInHierarchy)
                CloseTabbedMenu();
            else if (GrangeScreen.gameObject.activeInHierarchy)
                CloseGrangeMenu();
        }
    }

    /// <summary>
    /// Memoizes `TagsMatch` in two dictionary levels, keyed first by the tag array and then by the
    /// character tag list.
    /// </summary>
    public bool TagsMatchCache(string[] tags, List<string> characterTags)
    {
        if (!_tagsMatchCache.ContainsKey(tags))
            _tagsMatchCache[tags] = new Dictionary<List<string>, bool>();

        var sub = _tagsMatchCache[tags];
        // The inner dictionary uses the default comparer, so lists are matched by reference. A
        // list whose contents change later keeps returning its first cached result.
        if (!sub.ContainsKey(characterTags))
            sub[characterTags] = TagsMatch(tags, characterTags);

        return sub[characterTags];
    }

    /// <summary>
    /// Each array element is an AND term, and `|` separates OR alternatives inside a term. A
    /// leading `!` negates an alternative. For example, `{"Farmer|Baker", "!Child"}` against
    /// `["Baker","Adult"]` gives true: "Baker" satisfies the first term and "Child" is absent for
    /// the second. An empty array always matches.
    /// </summary>
    public static bool TagsMatch(string[] tags, List<string> characterTags)
    {
        for (int i = 0; i < tags.Length; i++)
        {
            string[] orTags = tags[i].Split('|');
            bool orTagMatch = false;
            for (int j = 0; j < orTags.Length; j++)
            {
                // Trimming happens before the `!` test, and the remainder is not trimmed again, so
                // `"! Child"` compares against `" Child"`. Each alternative must be non-empty
                // after trimming, because its first character is read.
                var tag = orTags[j].Trim();
                bool not = false;
                if (tag[0] == '!')
                {
                    tag = tag.Substring(1);
                    not = true;
                }

                // Despite its name, `fail` ends up true when this alternative is satisfied. A
                // negated tag starts true and turns false if the tag is found; a plain tag starts
                // false and turns true if found.
                bool fail = not;
                for (int k = 0; k < characterTags.Count; k++)
                {
                    if (not)
                    {
                        if (tag == characterTags[k])
                        {
                            fail = false;
                            break;
                        }
                    }
                    else
                    {
                        if (tag == characterTags[k])
                        {
                            fail = true;
                            break;
                        }
                    }
                }

                if (fail)
                {
                    orTagMatch = true;
                    break;
                }
            }

            // A term with no satisfied alternative fails the whole expression at once, and later
            // terms are not evaluated.
            if (!orTagMatch)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Wraps the value into one day, then splits it into hours of `TICKS_IN_HOUR` ticks, with
    /// minutes and seconds of 60 ticks each.
    /// </summary>
    public static string TimeToString(long stringTime)
    {
        int hours = (int)(stringTime % FarmTime.TICKS_IN_DAY / FarmTime.TICKS_IN_HOUR);
        int minutes = (int)(stringTime % FarmTime.TICKS_IN_HOUR / 60);
        int seconds = (int)(stringTime % 60);
        // The fixed date only carries the time for formatting. Its year, month and day are never
        // shown.
        var time = new DateTime(1900, 1, 1, hours, minutes, seconds);
        // "Next Day" is prefixed, with no separator, only when the value is strictly greater than
        // `TICKS_IN_DAY`. A value of exactly `TICKS_IN_DAY` shows as 00:00:00 with no prefix.
        return (stringTime > FarmTime.TICKS_IN_DAY ? "Next Day" : string.Empty) + time.ToString("HH:mm:ss");
    }

    /// <summary>
    /// Same arithmetic as `TimeToString`, but formatted as unpadded hours and minutes with no
    /// seconds.
    /// </summary>
    public static string TimeToStringShort(long stringTime)
    {
        int hours = (int)(stringTime % FarmTime.TICKS_IN_DAY / FarmTime.TICKS_IN_HOUR);
        int minutes = (int)(stringTime % FarmTime.TICKS_IN_HOUR / 60);
        int seconds = (int)(stringTime % 60);
        var time = new DateTime(1900, 1, 1, hours, minutes, seconds);
        return (stringTime > FarmTime.TICKS_IN_DAY ? "Next Day" : string.Empty) + time.ToString("H:mm");
    }

    /// <summary>
    /// Builds a plain-text report and puts it on the system clipboard. The report covers the
    /// scheduler seed, each character's slots, expedition countdowns, gifts and bird schedules.
    /// </summary>
    public void CopyScheduleToClipboard()
    {
        // When there is no instance or scheduler, or the schedule still needs recalculating, the
        // clipboard gets a notice instead of the report.
        if (Instance == null || Instance.Scheduler == null || Instance.NeedScheduleCalculate)
        {
            GUIUtility.systemCopyBuffer = "Make sure the game is running";
            return;
        }

        var sb = new StringBuilder();

        sb.AppendLine(string.Format("Seed: {0}", Instance.Scheduler.Seed));
        foreach (var f in Instance.Scheduler.Schedule)
        {
            sb.AppendLine(f.Key.FullName);
            // Slots are listed by start tick. Each line shows the formatted start and end times, a
            // location description and `N`.
            foreach (var slot in f.Value.OrderBy(slot => slot.Item1))
            {
                string location = string.Empty;
                if (slot.Item3.Type == ScheduleSlotType.CHORES)
                {
                    if (slot.Item3.Chore.LocationType == SlotType.LOCATION_GROUP_SINGLE)
                    {
                        // For a single-location-group chore, `SubChore` indexes the group's
                        // destinations, which supplies the destination name.
                        var destinations = ScheduleSlot.FindLocationGroupDestinations(slot.Item3.Chore.LocationGroup);

                        location = "CHORES [" + slot.Item3.Chore.Name + "][" + destinations[slot.Item3.SubChore].Name + "]";
                    }
                    else
                        location = "CHORES [" + slot.Item3.Chore.Name + "]";
                }
                else if (slot.Item3.Type == ScheduleSlotType.PROFESSION || slot.Item3.Type == ScheduleSlotType.VISIT_STORE || slot.Item3.Type == ScheduleSlotType.HOBBY ||
                    slot.Item3.Type == ScheduleSlotType.SOCIAL || slot.Item3.Type == ScheduleSlotType.FUNERAL || slot.Item3.Type == ScheduleSlotType.WEDDING)
                {
                    if (slot.Item3.Slot.LocationType == SlotType.LOCATION)
                        location = string.Format("{0} - {1}, {2}", slot.Item3.Type, slot.Item3.Slot.Scene, slot.Item3.Slot.Location);
                    else
                        location = slot.Item3.Type.ToString();
                }
                else
                    location = slot.Item3.Type.ToString();

                sb.AppendLine(string.Format("{0} - {1}, {2}, {3}", TimeToString(slot.Item1), TimeToString(slot.Item2), location, slot.Item3.N));
            }

            sb.AppendLine();
        }

        // `Item1` is the number of days until the expedition starts and `Item2` the number until
        // it ends. Positive means it has not started and zero means it starts today. Negative
        // means it is ongoing, and it ends today when `Item2` is zero.
        foreach (var expedition in ExpeditionData)
        {
            if (expedition.Value.Item1 > 0)
                sb.AppendLine(string.Format("{0} - Next Expedition starts in {1} day(s), ends in {2} day(s).", expedition.Key.name, expedition.Value.Item1, expedition.Value.Item2));
            else if (expedition.Value.Item1 == 0)
                sb.AppendLine(string.Format("{0} - Next Expedition starts today, ends in {1} day(s).", expedition.Key.name, expedition.Value.Item2));
            else if (expedition.Value.Item2 == 0)
                sb.AppendLine(expedition.Key.name + " - Expedition ongoing. Ends today.");
            else if (expedition.Value.Item1 < 0)
                sb.AppendLine(string.Format("{0} - Expedition ongoing. Ends in {1} day(s).", expedition.Key.name, expedition.Value.Item2));
        }

        foreach (var gift in Gifts)
            sb.AppendLine(string.Format("Gift: {0} - {1} {2}", gift.Key.FullName, gift.Value.Item2, gift.Value.Item1));

        // Bird info at index i is assumed to line up with `BirdSchedule[i]` and `SubGroups[i]`.
        // Null groups print only the bird name.
        for (int i = 0; i < Instance.BirdController.BirdSchedule.Length; i++)
        {
            sb.AppendLine(Instance.ConfigData.BirdInfo.All[i].Name + ":");
            var group = Instance.BirdController.BirdSchedule[i];
            for (int j = 0; group != null && j < group.Length; j++)
            {
                for (int k = 0; k < group[j].Count; k++)
                {
                    sb.AppendLine(TimeToString(group[j][k].Item1) + "-" + TimeToString(group[j][k].Item2));
                    // `Item3` is a flag per subgroup of group j. Every set flag prints that
                    // subgroup's name under the time range.
                    for (int l = 0; l < group[j][k].Item3.Length; l++)
                        if (group[j][k].Item3[l])
                            sb.AppendLine(Instance.BirdController.SubGroups[i][j][l].Name);

                    sb.AppendLine();
                }
            }
        }

        GUIUtility.systemCopyBuffer = sb.ToString();
    }

    /// <summary>
    /// Each grid cell whose entity has this UId is replaced by a new default entity of the plot,
    /// which is registered with the simulation. Each floor cell with the UId is cleared. The whole
    /// grid is scanned, so an entity covering several cells is replaced in every one.
    /// </summary>
    public void RemoveEntity(Plot plot, Entity entity)
    {
        for (int x = 0; x < plot.Entities.Length; x++)
        {
            for (int y = 0; y < plot.Entities[x].Length; y++)
            {
                if (plot.Entities[x][y] != null && plot.Entities[x][y].UId == entity.UId)
                {
                    // The plot's id helper takes the column index first, `(y, x)`, while the grid
                    // is indexed `[x][y]`.
                    var id = plot.GetIdFromDimension(y, x);

                    Entity replace = new Entity(BaseEntity.BaseEntityById[plot.Base.DefaultEntity], id, entity.EntityState.Owner, plot)
                    {
                        NeedsLocation = true,
                        SpawnerId = plot.Base.Id,
                        SpawnArea = plot.Base.Name,
                        SpawnerPlot = plot
                    };

                    plot.Entities[x][y] = replace;
                    CurrentSimulation.AddEntity(replace, true, 0, false);
                }
                else if (plot.Floor[x][y] != null && plot.Floor[x][y].UId == entity.UId)
                {
                    // Floor cells are checked only when the entity cell at the same position does
                    // not match.
                    plot.Floor[x][y] = null;
                }
            }
        }

        // The entity is marked for deletion even if no cell held it.
        entity.MarkedForDelete = true;
    }

    /// <summary>
    /// Returns the first entity with base id 27, searching plots in order and then grid cells. It
    /// returns null when none exists. With `delete`, only that first match is swapped for a default
    /// entity built with its UId and marked for deletion, and it is still returned.
    /// </summary>
    public Entity FindCrib(bool delete = false)
    {
        foreach (var plot in CurrentSimulation.Plots)
            for (int x = 0; x < plot.Entities.Length; x++)
                for (int y = 0; y < plot.Entities[x].Length; y++)
                    if (plot.Entities[x][y] != null && plot.Entities[x][y].EntityState.Base.Id == 27)
                    {
                        var found = plot.Entities[x][y];
                        if (delete)
                        {
                            Entity replace = new Entity(BaseEntity.BaseEntityById[plot.Base.DefaultEntity], found.UId, found.EntityState.Owner, plot)
                            {
                                NeedsLocation = true,
                                SpawnerId = plot.Base.Id,
                                SpawnArea = plot.Base.Name,
                                SpawnerPlot = plot
                            };
                            CurrentSimulation.AddEntity(replace, true, 0, false);
                            plot.Entities[x][y] = replace;
                            found.MarkedForDelete = true;
                        }
                        return found;
                    }
        return null;
    }

    /// <summary>
    /// Returns the first entity with base id 27's counterpart rule but for base id 21, in the same
    /// plot and cell order, or null when none exists.
    /// </summary>
    public Entity FindChest()
    {
        foreach (var plot in CurrentSimulation.Plots)
            for (int x = 0; x < plot.Entities.Length; x++)
                for (int y = 0; y < plot.Entities[x].Length; y++)
                    if (plot.Entities[x][y] != null && plot.Entities[x][y].EntityState.Base.Id == 21)
                        return plot.Entities[x][y];
        return null;
    }

    /// <summary>
    /// Collects every entity with base id 10330 across all plots. It returns null, not an empty
    /// list, when there are none.
    /// </summary>
    public List<Entity> FindWorkerChest()
    {
        List<Entity> found = null;
        foreach (var plot in CurrentSimulation.Plots)
            for (int x = 0; x < plot.Entities.Length; x++)
                for (int y = 0; y < plot.Entities[x].Length; y++)
                    if (plot.Entities[x][y] != null && plot.Entities[x][y].EntityState.Base.Id == 10330)
                    {
                        if (found == null)
                            found = new List<Entity>();

                        found.Add(plot.Entities[x][y]);
                    }
        return found;
    }

    /// <summary>
    /// Stores the current day index in `_lastRender` and uses it to look up `Funerals`. The render
    /// is given the funeral character for that day, or null.
    /// </summary>
    public void UpdateCharacterRender()
    {
        _lastRender = CurrentSimulation.CurrentTime.CurrentTime / FarmTime.TICKS_IN_DAY;
        Character character = null;
        if (Funerals.ContainsKey(_lastRender))
            character = Funerals[_lastRender];

        CharacterRenderSpriteReferences.Character = character;
        // `Start` is called directly so the render re-reads the character just assigned.
        CharacterRenderSpriteReferences.Start();
        StartCoroutine(ShowCharacterRenderForOneFrame());
    }

    /// <summary>
    /// Enables the render object, waits one frame, then disables it again.
    /// </summary>
    System.Collections.IEnumerator ShowCharacterRenderForOneFrame()
    {
        CharacterRender.SetActive(true);
        // Yielding any value suspends the coroutine until the next frame.
        yield return 0;
        CharacterRender.SetActive(false);
    }

    /// <summary>
    /// Month 1 uses `SummerCurveInverse` and month 3 uses `WinterCurveInverse`; other months return
    /// the input unchanged. The time is turned into a day fraction and mapped back. For example,
    /// 43200 gives 0.5, and a curve value of 0.55 yields 47520.
    /// </summary>
    public long AdjustTimeForSeason(long timeOfDay)
    {
        var month = CurrentSimulation.CurrentTime.GetMonth();
        long adjusted = timeOfDay;
        if (month == 1)
            adjusted = (long)(ConfigData.WeatherProbabilities.SummerCurveInverse.Evaluate(timeOfDay / (24f * 60 * 60)) * (24 * 60 * 60));
        else if (month == 3)
            adjusted = (long)(ConfigData.WeatherProbabilities.WinterCurveInverse.Evaluate(timeOfDay / (24f * 60 * 60)) * (24 * 60 * 60));

        return adjusted;
    }

    /// <summary>
    /// Returns the first schedule fragment whose inclusive `FirstDayOfYear`..`LastDayOfYear` range
    /// contains today's day in the 84-day cycle, or null.
    /// </summary>
    internal BoatScheduleFragment GetCurrentBoat()
    {
        // The day of the cycle is the tick time modulo 84 days of 86400 ticks, divided by one day.
        // For example, day 85 plus ten hours gives 1.
        var currentDay = (CurrentSimulation.CurrentTime.CurrentTime % (84 * 24 * 60 * 60) / (24 * 60 * 60));

        var boat = ConfigData.BoatSchedule;
        for (int i = 0; i < boat.All.Length; i++)
        {
            if (boat.All[i].FirstDayOfYear <= currentDay && currentDay <= boat.All[i].LastDayOfYear)
                return boat.All[i];
        }
        return null;
    }

    /// <summary>
    /// Same lookup for an absolute day number. Scaling to ticks and back gives `day % 84`, so day
    /// 170 maps to 2.
    /// </summary>
    internal BoatScheduleFragment GetCurrentBoat(long day)
    {
        var currentDay = (day * (24 * 60 * 60) % (84 * 24 * 60 * 60) / (24 * 60 * 60));

        var boat = ConfigData.BoatSchedule;
        for (int i = 0; i < boat.All.Length; i++)
        {
            if (boat.All[i].FirstDayOfYear <= currentDay && currentDay <= boat.All[i].LastDayOfYear)
                return boat.All[i];
        }
        return null;
    }

    /// <summary>
    /// Picks the fragment whose start day comes soonest after today, shifted by `increment` days
    /// and wrapped into 84. It returns null when the schedule is empty.
    /// </summary>
    internal BoatScheduleFragment GetNextBoat(long increment = 0)
    {
        var currentDay = ((CurrentSimulation.CurrentTime.CurrentTime % (84 * 24 * 60 * 60) / (24 * 60 * 60)) + increment) % 84;

        var boat = ConfigData.BoatSchedule;
        var lowestDiff = long.MaxValue;
        BoatScheduleFragment nextBoat = null;
        for (int i = 0; i < boat.All.Length; i++)
        {
            var diff = boat.All[i].FirstDayOfYear - currentDay;
            // A boat starting today or earlier counts as the next cycle. For example, with today
            // at 80, starts at 5 and 40 give 9 and 44, so the boat starting at 5 is chosen.
            if (diff <= 0)
                diff += 84;

            // The strict comparison keeps the earlier array entry when two fragments are equally
            // near.
            if (diff < lowestDiff)
            {
                lowestDiff = diff;
                nextBoat = boat.All[i];
            }
        }

        return nextBoat;
    }

    /// <summary>
    /// Same distance search as `GetNextBoat`, but it returns the day count. That count is from 1 to
    /// 84, or `long.MaxValue` when the schedule is empty.
    /// </summary>
    internal long GetDaysUntilNextBoat(long increment = 0)
    {
        var currentDay = ((CurrentSimulation.CurrentTime.CurrentTime % (84 * 24 * 60 * 60) / (24 * 60 * 60)) + increment) % 84;

        var boat = ConfigData.BoatSchedule;
        var lowestDiff = long.MaxValue;
        for (int i = 0; i < boat.All.Length; i++)
        {
            var diff = boat.All[i].FirstDayOfYear - currentDay;
            if (diff <= 0)
                diff += 84;

            if (diff < lowestDiff)
            {
                lowestDiff = diff;
            }
        }

        return lowestDiff;
    }

    /// <summary>
    /// Linear search of the owned perk ids.
    /// </summary>
    public bool HasPerk(int perkId)
    {
        for (int i = 0; i < SkillPerks.Count; i++)
            if (SkillPerks[i] == perkId)
                return true;
        return false;
    }

    /// <summary>
    /// Level L of a skill spans `2&lt;&lt;L` ids from `skill*100 + (2&lt;&lt;L) - 1`. For skill 3,
    /// level 0 spans 301–302, level 1 spans 303–306 and level 2 spans 307–314. The first owned id
    /// in the span is returned, or -1.
    /// </summary>
    public int GetPerkId(int skill, int level)
    {
        int idMin = skill * 100 + (2 << level) - 1;
        int idMax = idMin + (2 << level);

        for (int i = 0; i < SkillPerks.Count; i++)
            if (idMin <= SkillPerks[i] && SkillPerks[i] < idMax)
                return SkillPerks[i];

        return -1;
    }

    /// <summary>
    /// The hundreds of the id select the skill and the remainder minus one selects the perk, so 305
    /// reads `Perks[4]` of skill 3. An unowned perk yields 1, which leaves a product unchanged.
    /// </summary>
    public float GetMultiplier(int perkId)
    {
        if (HasPerk(perkId))
            return ConfigData.SkillLevels.All[perkId / 100].Perks[perkId % 100 - 1].Multiplier;

        return 1;
    }

    /// <summary>
    /// Floors the same `Multiplier` field for use as a flat bonus, so 2.7 gives 2. An unowned perk
    /// yields 0.
    /// </summary>
    public int GetAdditive(int perkId)
    {
        if (HasPerk(perkId))
            return Mathf.FloorToInt(ConfigData.SkillLevels.All[perkId / 100].Perks[perkId % 100 - 1].Multiplier);

        return 0;
    }

    /// <summary>
    /// Scales `value` by an owned perk's multiplier and keeps the integer part. For example, 5 ×
    /// 1.3 = 6.5 gives 6, then 7 if the check below passes. An unowned perk returns `value`
    /// unchanged.
    /// </summary>
    public int PerkMultiplyAndRandomRound(int perkId, int value)
    {
        if (HasPerk(perkId))
        {
            var multiplied = value * ConfigData.SkillLevels.All[perkId / 100].Perks[perkId % 100 - 1].Multiplier;
            value = Mathf.FloorToInt(multiplied);
            var diff = multiplied - value;
            // One is added when `r.NextDouble()` falls below the fractional part left after
            // flooring.
            if (r.NextDouble() < diff)
                value++;
        }

        return value;
    }

    /// <summary>
    /// Checks the owned `Blessings` list by id.
    /// </summary>
    public bool HasBlessing(int blessingId)
    {
        for (int i = 0; i < Blessings.Count; i++)
            if (Blessings[i].Id == blessingId)
                return true;
        return false;
    }

    /// <summary>
    /// Returns the owned blessing record itself, or null when it is not owned.
    /// </summary>
    public BlessingData GetBlessing(int blessingId)
    {
        for (int i = 0; i < Blessings.Count; i++)
            if (Blessings[i].Id == blessingId)
                return Blessings[i];
        return null;
    }

    /// <summary>
    /// Looks up a blessing's config entry by id, which is separate from whether it is owned.
    /// </summary>
    public Blessing GetBlessingInfo(int blessingId)
    {
        for (int i = 0; i < ConfigData.Blessings.Infos.Length; i++)
            if (ConfigData.Blessings.Infos[i].Id == blessingId)
                return ConfigData.Blessings.Infos[i];

        return null;
    }

    /// <summary>
    /// The argument is a blessing id. An unowned blessing yields 1; an owned one yields the
    /// `Multiplier` from its config entry.
    /// </summary>
    public float GetBlessingMultiplier(int perkId)
    {
        if (HasBlessing(perkId))
            return GetBlessingInfo(perkId).Multiplier;

        return 1;
    }

    /// <summary>
    /// Floors an owned blessing's `Multiplier` for use as a flat bonus. An unowned blessing yields
    /// 0.
    /// </summary>
    public int GetBlessingAdditive(int perkId)
    {
        if (HasBlessing(perkId))
            return Mathf.FloorToInt(GetBlessingInfo(perkId).Multiplier);

        return 0;
    }

    /// <summary>
    /// Same floor-then-compare rounding as `PerkMultiplyAndRandomRound`, using the blessing's
    /// config `Multiplier`.
    /// </summary>
    public int BlessingMultiplyAndRandomRound(int perkId, int value)
    {
        if (HasBlessing(perkId))
        {
            var multiplied = value * GetBlessingInfo(perkId).Multiplier;
            value = Mathf.FloorToInt(multiplied);
            var diff = multiplied - value;
            if (r.NextDouble() < diff)
                value++;
        }

        return value;
    }

    /// <summary>
    /// In demo mode, plays the select sound and shows the demo-over overlay. Otherwise it quits to
    /// the main menu through the scene's `Game` object.
    /// </summary>
    public void OpenDemoOverIfDemoOtherwiseMainMenu()
    {
        if (FarmSceneManager.Singleton.DemoMode)
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            OpenDemoOverOverlay();
        }
        else
        {
            FindObjectOfType<Game>().QuitToMainMenu();
        }
    }

    public void OpenDemoOverOverlay()
    {
        GameOver = true;
        // A time scale of zero stops Unity's scaled time, freezing time-based updates behind the
        // overlay.
        Time.timeScale = 0;
        DemoScreenOverlay.SetActive(true);
    }

    /// <summary>
    /// Returns a blood moon intensity from 0 to 1. It ramps up over `TransitionTime` after
    /// `StartTime` when `Today` is set, and ramps down toward `EndTime` when `Yesterday` is set.
    /// For example, a transition of 600 at 150 ticks past start gives 0.25.
    /// </summary>
    public float BloodMoonTransition()
    {
        var timeOfDay = CurrentSimulation.CurrentTime.GetTimeOfDay();

        if (BloodMoonData.Today && ConfigData.BloodMoonInfo.StartTime <= timeOfDay)
        {
            var timeFromStart = timeOfDay - ConfigData.BloodMoonInfo.StartTime;
            if (timeFromStart > ConfigData.BloodMoonInfo.TransitionTime)
                return 1;
            else
                return (float)timeFromStart / ConfigData.BloodMoonInfo.TransitionTime;
        }
        else if (BloodMoonData.Yesterday && timeOfDay <= ConfigData.BloodMoonInfo.EndTime)
        {
            // Reached only when the `Today` branch did not apply. The value falls linearly as
            // `EndTime` approaches and holds at 1 while the end is more than one transition away.
            var timeToEnd = ConfigData.BloodMoonInfo.EndTime - timeOfDay;
            if (timeToEnd > ConfigData.BloodMoonInfo.TransitionTime)
                return 1;
            else
                return (float)timeToEnd / ConfigData.BloodMoonInfo.TransitionTime;
        }

        return 0;
    }

    /// <summary>
    /// Uses the same time windows as `BloodMoonTransition`, but returns false when there is no
    /// blood moon data.
    /// </summary>
    public bool BloodMoonActive()
    {
        if (BloodMoonData != null)
        {
            if (BloodMoonData.Today && ConfigData.BloodMoonInfo.StartTime <= CurrentSimulation.CurrentTime.GetTimeOfDay())
            {
                // The achievement is claimed on every call that finds the blood moon active.
                GameData.Instance.ClaimAchievement(Achievement.ACH_BLOOD_MOON);
                return true;
            }
            else if (BloodMoonData.Yesterday && CurrentSimulation.CurrentTime.GetTimeOfDay() <= ConfigData.BloodMoonInfo.EndTime)
            {
                GameData.Instance.ClaimAchievement(Achievement.ACH_BLOOD_MOON);
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Records the coven visit on the player and loads a coven scene. It then arranges for the
    /// player to sleep until the next day boundary while character `c` is placed at the witch spot.
    /// </summary>
    public void GoToCovenScene(Character c)
    {
        Action setLocationAfter;

        bool supressFade = false;
        // The player's tag list gets the entry on every call, so repeat visits add it again.
        Tags[PlayerCharacter].Add("AttendedWitchCoven");

        // The first visit loads the middle scene and suppresses the fade. Later visits load the
        // regular coven scene at its entrance spots.
        if (!Instance.PlayedCutscenes.Contains("Section_04_WitchCoven_Middle"))
        {
            supressFade = true;
            Instance.LoadScene("Section_04_WitchCoven_Middle", "PlayerStart");
            setLocationAfter = () =>
            {
                c.Location = new UnityLocation()
                {
                    First = _atlas.DestinationsBySceneAndName["Section_04_WitchCoven_Middle"]["WitchStart"],
                    Scene = "Section_04_WitchCoven_Middle",
                    LastKnownLocation = new SerializableVector3(_atlas.DestinationsBySceneAndName["Section_04_WitchCoven_Middle"]["WitchStart"].Position),
                };
            };
        }
        else
        {
            Instance.LoadScene("Section_04_WitchCoven", "Your_Entrance_Spot");
            setLocationAfter = () =>
            {
                c.Location = new UnityLocation()
                {
                    First = _atlas.DestinationsBySceneAndName["Section_04_WitchCoven"]["Witch_Entrance_Spot"],
                    Scene = "Section_04_WitchCoven",
                    LastKnownLocation = new SerializableVector3(_atlas.DestinationsBySceneAndName["Section_04_WitchCoven"]["Witch_Entrance_Spot"].Position),
                };
            };
        }

        // The sleep length is a full day minus the ticks elapsed today. For example, a quarter-day
        // in sleeps three quarters. `setLocationAfter` is passed along so the character is moved
        // as part of that sleep.
        _onLoad = () =>
        {
            StartCoroutine(Sleep(FarmTime.TICKS_IN_DAY - (CurrentSimulation.CurrentTime.CurrentTime % FarmTime.TICKS_IN_DAY), 0, null, setLocationAfter, supressFade, false));
        };
    }

    /// <summary>
    /// Sleeps until the contest start time, then loads the contest scene. Once the scene is loaded,
    /// the contest state is set up.
    /// </summary>
    public void EnterBakeOff()
    {
        BakeOffData.Accepted = true;

        // The sleep length is `StartTime` minus the current time of day.
        StartCoroutine(Sleep((long)(ConfigData.BakeOffInfo.StartTime - CurrentSimulation.CurrentTime.GetTimeOfDay()), 0, null, () =>
        {
            Instance.LoadScene("Section_04_ForestField", "02_Contestant_Counter_01", null, () =>
            {
                BakeOffData.Running = true;
                BakeOffData.Teleported = true;
                // Three judge slots are allocated, one requested product per judge.
                BakeOffData.JudgeItems = new long[3];

                // Candidate recipes exclude products already in `JudgeItems` and products on the
                // config exclusion list.
                var recipes = new List<Recipe>();
                foreach (var item in Recipe.All)
                {
                    bool foundMatch = false;

                    if (BakeOffData.JudgeItems != null)
                        foreach (var ji in BakeOffData.JudgeItems)
                            if (ji == item.ProductId)
                            {
                                foundMatch = true;
                                break;
                            }

                    if (!foundMatch && ConfigData.BakeOffInfo.Excluded != null)
                        foreach (var excluded in ConfigData.BakeOffInfo.Excluded.Items)
                            if (excluded.Item == item.ProductId)
                            {
                                foundMatch = true;
                                break;
                            }

                    if (!foundMatch)
                        recipes.Add(item);
                }

                // Each pick is removed from the candidates, so the three products are distinct. At
                // least three candidates must exist.
                for (int i = 0; i < BakeOffData.JudgeItems.Length; i++)
                {
                    var index = r.Next(recipes.Count);
                    BakeOffData.JudgeItems[i] = recipes[index].ProductId;
                    recipes.RemoveAt(index);
                }

                // The inventory is copied into a new dictionary and then cleared, so the contest
                // starts with an empty inventory.
                BakeOffData.Inventory = PlayerCharacter.Inventory.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                PlayerCharacter.Inventory.Clear();

                // The old slot lists are kept in the copied array, and new empty lists of
                // `BaseInventorySpace` length replace them.
                BakeOffData.ItemSlots = InventorySlots.ToArray();
                InventorySlots = new List<Tuple<StaticItem, int>>[BaseInventorySpace];
                for (int y = 0; y < InventorySlots.Length; y++)
                    InventorySlots[y] = new List<Tuple<StaticItem, int>>();

                BakeOffData.ItemDrops = new List<ItemDropInfo>();
                // Every drop in the scene is recorded with its items, day, position and scene,
                // then destroyed and removed until the list is empty.
                while (_sceneItemDrops.Count > 0)
                {
                    var drop = _sceneItemDrops[0];

                    BakeOffData.ItemDrops.Add(new ItemDropInfo()
                    {
                        Items = drop.Items,
                        DayCreated = drop.DayCreated,
                        Location = drop.LastPosition,
                        Scene = _currentScene,
                    });

                    Destroy(drop.gameObject);
                    _sceneItemDrops.RemoveAt(0);
                }
            }, "");
        }, true, false));
    }

    /// <summary>
    /// Scores one dish for judge `c` and consumes the player's best matching item. Then it rotates
    /// the judges.
    /// </summary>
    public void BakeOffGive(Character c)
    {
        int judgeId = -1;
        for (int i = 0; i < BakeOffData.Judges.Length; i++)
            if (BakeOffData.Judges[i] == c)
            {
                judgeId = i;
                break;
            }

        // `c` must be one of the judges, because its index selects the requested product.
        var item = BaseItem.AllItemsById[BakeOffData.JudgeItems[judgeId]];

        StaticItem itemFound = null;
        long highestQuality = -1;

        // Only items with the "Variable" tag qualify. Among stacks of that base item, the highest
        // "Quality" wins, and the first seen wins on equal quality. The player must hold one.
        foreach (var kvp in PlayerCharacter.Inventory)
        {
            if (kvp.Key.BaseItem == item && item.Tags.Contains("Variable"))
            {
                var quality = kvp.Key.Status["Quality"];
                if (quality > highestQuality)
                {
                    itemFound = kvp.Key;
                    highestQuality = quality;
                }
            }
        }

        // Adds the per-dish score, then removes one unit of the chosen stack.
        BakeOffData.TotalScore += ConfigData.BakeOffInfo.PerDish;
        RemoveFromPlayerInventory(new Tuple<StaticItem, int>(itemFound, 1));

        BakeOffRotate(c);
    }

    /// <summary>
    /// Subtracts the configured penalty instead of scoring, then rotates the same way as a
    /// successful give.
    /// </summary>
    public void BakeOffPenaltyThenRotate(Character c)
    {
        BakeOffData.TotalScore -= ConfigData.BakeOffInfo.Penalty;
        BakeOffRotate(c);
    }
}
