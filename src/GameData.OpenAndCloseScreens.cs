/*
 * Builds the daily stock of profession shops and opens and closes the game's menus, dialogs and
 * overlays. Stock comes from weighted item lists and per-item chance rolls, and animal items in a
 * profession's stock become animal characters owned by that profession's head. ValidatePillars
 * pads saved pillar data to the size of the pillar config. Many open methods set MenuOpen, pause
 * with Time.timeScale = 0 and hide Overlay, and their close methods undo this by restoring
 * SpeedMultiplier. OpenBridgeDialog stores the target entity in _bridgeEntity, which
 * FixBridgeClick later reads when the yes/no dialog calls it back, so the dialog must be opened
 * first.
 */
using UnityEngine;
using TMPro;
using System.Collections.Generic;
using SocialSimulator;
using UnityEngine.UI;
using System.Linq;
using SocialSimulator.Data;
using FMODUnity;
using Newtonsoft.Json;
using System;
using ScriptableObjects;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Adds stock counts to inventory, keyed by StaticItem. Each piece that passes the season,
    /// holiday and weekday checks picks one ItemList. That list adds unique items drawn from Items
    /// and then independent chance rolls from Infos. suppressClear lets callers add several
    /// inventories into one dictionary.
    /// </summary>
    private void CreateDailyInventory(ProfessionInventory professionInventoryData, Dictionary<StaticItem, int> inventory, bool suppressClear = false, bool allowBluprints = false)
    {
        // Without suppressClear, the previous day's stock is dropped, so the result holds only
        // what this call adds.
        if (!suppressClear) inventory.Clear();
        if (professionInventoryData != null && professionInventoryData.Pieces != null)
        {
            for (int j = 0; j < professionInventoryData.Pieces.Length; j++)
            {
                ProfessionInventoryPiece targetedPiece = professionInventoryData.Pieces[j];
                // Seasonal pieces count only in their Season month, and holiday pieces only when
                // IsHoliday() equals their Holiday value. Pieces of any other type pass both
                // checks.
                if (targetedPiece.Type != ProfessionInventoryPieceType.SEASONAL || CurrentSimulation.CurrentTime.GetMonth() == targetedPiece.Season)
                    if (targetedPiece.Type != ProfessionInventoryPieceType.HOLIDAY || IsHoliday() == targetedPiece.Holiday)
                {
                    if (targetedPiece.Type == ProfessionInventoryPieceType.DAILY)
                    {
                        // The current day's flag must lie wholly inside the piece's DaysOfWeek
                        // mask. When the day is a single flag, the piece is skipped unless that
                        // flag is set.
                        FLAGGED_DAY_OF_WEEK day = FarmTime.FlaggedDaysOfWeek[CurrentSimulation.CurrentTime.GetDay()];
                        if ((day & targetedPiece.DaysOfWeek) != day)
                            continue;
                    }
                    // List must hold at least one entry, or indexing here throws. A single entry
                    // is used without any random pick.
                    ItemList updatedList = targetedPiece.List[0];
                    if (targetedPiece.List.Length > 1)
                    {
                        // Weighted pick. With chances 1 and 3 the total is 4, so chanceIndex is
                        // 0..3. A value of 0 drops below zero at index 0 (1 in 4). Values 1 to 3
                        // drop below zero at index 1 (3 in 4).
                        int totalChance = 0;
                        for (int i = 0; i < targetedPiece.List.Length; i++)
                            totalChance += targetedPiece.List[i].Chance;
                        int updatedListIndex;
                        // If every Chance is zero, the lists are equally likely, and r.Next(0) is
                        // never called.
                        if (totalChance == 0)
                            updatedListIndex = r.Next(targetedPiece.List.Length);
                        else
                        {
                            int chanceIndex = r.Next(totalChance);
                            updatedListIndex = 0;
                            for (; updatedListIndex < targetedPiece.List.Length; updatedListIndex++)
                            {
                                chanceIndex -= targetedPiece.List[updatedListIndex].Chance;
                                if (chanceIndex < 0)
                                    break;
                            }
                        }
                        updatedList = targetedPiece.List[updatedListIndex];
                    }
                    if (updatedList.Items != null)
                    {
                        // Items tagged Child are never stocked. Items the player has not collected
                        // go to one pool. Collected items go to a second pool for repeats, unless
                        // they are tagged Beard or Hair.
                        List<long> collected = new List<long>();
                        List<long> uncollected = new List<long>();
                        foreach (var item in updatedList.Items.Items)
                        {
                            if (!BaseItem.AllItemsById[item.Item].Tags.Contains("Child"))
                            {
                                if (!Instance.Collected.Contains(item.Item))
                                {
                                    uncollected.Add(item.Item);
                                }
                                else
                                {
                                    if (!BaseItem.AllItemsById[item.Item].Tags.Contains("Beard") && !BaseItem.AllItemsById[item.Item].Tags.Contains("Hair"))
                                    {
                                        collected.Add(item.Item);
                                    }
                                }
                            }
                        }
                        // OnceCollected items join only the repeat pool, and only after the player
                        // has collected them, so they are never offered as new.
                        if (updatedList.OnceCollected != null)
                        {
                            foreach (var item in updatedList.OnceCollected.Items)
                            {
                                if (Instance.Collected.Contains(item.Item))
                                {
                                    collected.Add(item.Item);
                                }
                            }
                        }
                        // Repeats make up any shortfall of new items on top of RepeatItems,
                        // limited by the repeat pool size. Example: MaxItems 5, 2 uncollected,
                        // RepeatItems 1 and 10 collected gives min(1 + 3, 10) = 4 repeats, so 6
                        // items in all.
                        int repeatCollectedNumber = Math.Min(updatedList.RepeatItems + (updatedList.MaxItems > uncollected.Count ? updatedList.MaxItems - uncollected.Count : 0), collected.Count);
                        List<long> actualItems = new List<long>();
                        // Draws without replacement, so an item appears at most once per pool. The
                        // loop stops early when the uncollected pool runs out.
                        for (int i = 0; i < updatedList.MaxItems; i++)
                        {
                            if (uncollected.Count <= 0) break;
                            int removeIndex = r.Next(uncollected.Count);
                            actualItems.Add(uncollected[removeIndex]);
                            uncollected.RemoveAt(removeIndex);
                        }
                        for (int i = 0; i < repeatCollectedNumber; i++)
                        {
                            if (collected.Count <= 0) break;
                            int removeIndex = r.Next(collected.Count);
                            actualItems.Add(collected[removeIndex]);
                            collected.RemoveAt(removeIndex);
                        }
                        // Each drawn item adds 1 to its key. An existing entry is reused when the
                        // dictionary finds an equal StaticItem.
                        foreach (long actualItem in actualItems)
                        {
                            StaticItem staticItem = new StaticItem(BaseItem.AllItemsById[actualItem]);
                            if (!inventory.ContainsKey(staticItem))
                            {
                                inventory[staticItem] = 0;
                            }
                            inventory[staticItem]++;
                        }
                    }
                    // Infos is read even when Items is null, so it must be non-null. Each info
                    // rolls on its own, so several can hit on the same day.
                    for (int k = 0; k < updatedList.Infos.Length; k++)
                    {
                        var currentInfo = updatedList.Infos[k];
                        int seasonIndex = 0;
                        // Seasonal infos index their Chance, Lowest and Highest arrays by month,
                        // so those arrays need an entry for every month value. Non-seasonal infos
                        // use entry 0.
                        if (currentInfo.Seasonal) seasonIndex = CurrentSimulation.CurrentTime.GetMonth();
                        if (r.NextDouble() < currentInfo.Chance[seasonIndex])
                        {
                            // A fixed amount is used when Lowest equals Highest. Otherwise the
                            // amount comes from r.Next over the two bounds.
                            int amount = currentInfo.Lowest[seasonIndex] == currentInfo.Highest[seasonIndex] ? currentInfo.Lowest[seasonIndex] : r.Next(currentInfo.Lowest[seasonIndex], currentInfo.Highest[seasonIndex]);
                            BaseItem baseItem = BaseItem.AllItemsById[currentInfo.Id];
                            //Cannot give an item again if we have already collected it and it is supposed to only be given once
                            if (baseItem.Tags.Contains("Blueprint") && (!allowBluprints && !professionInventoryData.AllowBlueprints || baseItem.Values != null && baseItem.Values.ContainsKey("Blueprint") && CurrentSimulation.KnownBlueprints.Contains(long.Parse(baseItem.Values["Blueprint"]))))
                                continue;
                            // The rolled amount is scaled by the perk helper with perk 305. A
                            // result of zero or less adds nothing.
                            amount = PerkMultiplyAndRandomRound(305, amount);
                            (StaticItem, int)[] items = null;
                            if (amount > 0)
                            {
                                Dictionary<string, long> updatedStats = null;
                                // Variable items get their own stat dictionary copied from
                                // BaseStats, with Quality replaced by the info's Quality.
                                if (baseItem.Tags.Contains("Variable"))
                                {
                                    updatedStats = new Dictionary<string, long>();
                                    foreach (var variable in baseItem.BaseStats)
                                    {
                                        if (variable.Key == "Quality")
                                        {
                                            updatedStats[variable.Key] = currentInfo.Quality;
                                            continue;
                                        }
                                        updatedStats[variable.Key] = variable.Value;
                                    }
                                    // Random quality splits the amount into buckets indexed by
                                    // quality. The array of 3 assumes GenerateQuality returns 0, 1
                                    // or 2. NotGold turns any 2 into 1.
                                    if (updatedList.Infos[k].RandomQuality)
                                    {
                                        items = new (StaticItem, int)[3];
                                        for (int itemIndex = 0; itemIndex < amount; itemIndex++)
                                        {
                                            int quality = ConfigData.SkillLevels.GenerateQuality(0);
                                            if (updatedList.Infos[k].NotGold && quality == 2)
                                            {
                                                quality = 1;
                                            }
                                            // A StaticItem is created only the first time a
                                            // quality is rolled. Later rolls of that quality just
                                            // raise its count.
                                            if (items[quality].Item1 == null)
                                            {
                                                updatedStats["Quality"] = quality;
                                                items[quality].Item1 = new StaticItem(baseItem, updatedStats);
                                            }
                                            items[quality].Item2 += 1;
                                        }
                                    }
                                }
                                // A fixed-quality or non-variable item becomes one entry holding
                                // the whole amount. For non-variable items updatedStats is still
                                // null here.
                                if (items == null)
                                {
                                    items = new (StaticItem, int)[] { (new StaticItem(baseItem, updatedStats), amount) };
                                }
                                for (int itemIndex = 0; itemIndex < items.Length; itemIndex++)
                                {
                                    // Empty quality slots, those never rolled, are skipped.
                                    if (items[itemIndex].Item1 != null)
                                    {
                                        StaticItem item = items[itemIndex].Item1;
                                        if (!inventory.ContainsKey(item))
                                        {
                                            inventory[item] = 0;
                                        }
                                        inventory[item] += items[itemIndex].Item2;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds one profession's stock from its configured inventory and clears its sold-items
    /// record. It then turns every stocked animal item into an animal character and takes that item
    /// out of the stock.
    /// </summary>
    private void CreateDailyInventory(Profession profession)
    {
        CreateDailyInventory(profession.Inventory, ProfessionData[profession].Inventory);
        ProfessionData[profession].SoldItems.Clear();
        // FirstOrDefault on a dictionary returns a default pair whose Key is null when no
        // character ranks HEAD. In that case no animals are made, but the animal items are still
        // removed.
        var headData = ProfessionData[profession].CharacterData.FirstOrDefault(kvp => kvp.Value.Ranking == ProfessionRanking.HEAD);
        // Keys are gathered and removed after the loop, because removing from a Dictionary while
        // enumerating it throws.
        var collectedRemove =  new List<StaticItem>();
        // Only one animal is made per stock entry, whatever its count.
        foreach (var inventoryItem in ProfessionData[profession].Inventory)
        {
            foreach (var animalPrefab in ConfigData.AnimalPrefabs.Items)
            {
                foreach (var itemId in animalPrefab.ItemIds)
                {
                    if (itemId == inventoryItem.Key.BaseItem.Id)
                    {
                        if (headData.Key != null)
                        {
                            // Each animal gets a localized name from the prefab and the fixed
                            // surname "Bill", a coin-flip gender, an AI that does nothing, and the
                            // NoNeeds condition.
                            var newAnimal = new Character(GetLocalizedAnimalString(animalPrefab.Name), "Bill", r.Next(2) == 0 ? Gender.MALE : Gender.FEMALE, new BlankArtificialIntellegence());
                            newAnimal.FirstNameToken = animalPrefab.Name;
                            newAnimal.FirstNameTable = StringTableId.ANIMAL_STRINGS;
                            newAnimal.Type = animalPrefab.Type;
                            newAnimal.AddCondition(new CurrentCondition() { BaseCondition = Condition.NoNeeds });
                            newAnimal.Owner = headData.Key;
                            // Adult items make animals already at AdultAge, converted from days to
                            // ticks. With AdultAge 3 the Age stat is 3 * TICKS_IN_DAY.
                            newAnimal.SetStat("Age", animalPrefab.AdultAge * FarmTime.TICKS_IN_DAY);
                            // With SetVariant, the position of the matched id in ItemIds picks the
                            // variant, so each item id maps to one look. Otherwise the variant is
                            // random over Variations.
                            int variation = animalPrefab.ItemIds.ToList().IndexOf(itemId);
                            if (animalPrefab.SetVariant && variation != -1)
                            {
                                newAnimal.SetStat("Variation", variation);
                            }
                            else if (!newAnimal.HasStat("Variation"))
                            {
                                newAnimal.SetStat("Variation", r.Next(animalPrefab.Variations.Length));
                            }
                            // The death age is OldAge plus a random offset below OldestAge -
                            // OldAge.
                            newAnimal.SetStat("DeathAge", animalPrefab.OldAge + r.Next(animalPrefab.OldestAge - animalPrefab.OldAge));
                            CurrentSimulation.AllCharacters.Add(newAnimal);
                            CurrentSimulation.Characters.Add(newAnimal);
                        }
                        // The key is removed even when no head exists. An id found in several
                        // prefabs adds the key more than once, which is harmless because Remove on
                        // a missing key returns false.
                        collectedRemove.Add(inventoryItem.Key);
                    }
                }
                // Child item ids make newborn animals with Age 0 and a random variant. SetVariant
                // is not used for them.
                foreach (var itemId in animalPrefab.ChildItemIds)
                {
                    if (itemId == inventoryItem.Key.BaseItem.Id)
                    {
                        if (headData.Key != null)
                        {
                            var newAnimal = new Character(GetLocalizedAnimalString(animalPrefab.Name), "Bill", r.Next(2) == 0 ? Gender.MALE : Gender.FEMALE, new BlankArtificialIntellegence());
                            newAnimal.FirstNameToken = animalPrefab.Name;
                            newAnimal.FirstNameTable = StringTableId.ANIMAL_STRINGS;
                            newAnimal.Type = animalPrefab.Type;
                            newAnimal.AddCondition(new CurrentCondition() { BaseCondition = Condition.NoNeeds });
                            newAnimal.Owner = headData.Key;
                            newAnimal.SetStat("Age", 0);
                            if (!newAnimal.HasStat("Variation"))
                            {
                                newAnimal.SetStat("Variation", r.Next(animalPrefab.Variations.Length));
                            }
                            newAnimal.SetStat("DeathAge", animalPrefab.OldAge + r.Next(animalPrefab.OldestAge - animalPrefab.OldAge));
                            CurrentSimulation.AllCharacters.Add(newAnimal);
                            CurrentSimulation.Characters.Add(newAnimal);
                        }
                        collectedRemove.Add(inventoryItem.Key);
                    }
                }
            }
        }
        foreach (var item in collectedRemove)
        {
            ProfessionData[profession].Inventory.Remove(item);
        }
    }

    /// <summary>
    /// Reshapes saved pillar data to match ConfigData.PillarInfos. Arrays are padded, never shrunk,
    /// and null entries are filled, so older saves load against newer config. Saved entries beyond
    /// the config size are left as they are.
    /// </summary>
    public void ValidatePillars()
    {
        if (PillarsData == null)
            PillarsData = new PillarsData();
        // A null array is created at full config length. Its null slots are filled by the loop
        // below.
        if (PillarsData.All == null)
            PillarsData.All = new PillarData[ConfigData.PillarInfos.All.Length];
        if (PillarsData.All.Length < ConfigData.PillarInfos.All.Length)
        {
            var updatedList = PillarsData.All.ToList();
            updatedList.AddRange(new PillarData[ConfigData.PillarInfos.All.Length - PillarsData.All.Length]);
            PillarsData.All = updatedList.ToArray();
        }
        // After padding, the saved length is at least the config length, so this loop visits
        // exactly the configured pillars.
        for (int i = 0; i < Math.Min(PillarsData.All.Length, ConfigData.PillarInfos.All.Length); i++)
        {
            if (PillarsData.All[i] == null)
                PillarsData.All[i] = new PillarData { Requirements = new PillarRequirementData[ConfigData.PillarInfos.All[i].Requirements.Length] };
            if (PillarsData.All[i].Requirements == null)
                PillarsData.All[i].Requirements = new PillarRequirementData[ConfigData.PillarInfos.All[i].Requirements.Length];
            if (PillarsData.All[i].Requirements.Length < ConfigData.PillarInfos.All[i].Requirements.Length)
            {
                var updatedList = PillarsData.All[i].Requirements.ToList();
                updatedList.AddRange(new PillarRequirementData[ConfigData.PillarInfos.All[i].Requirements.Length - PillarsData.All[i].Requirements.Length]);
                PillarsData.All[i].Requirements = updatedList.ToArray();
            }
            for (int j = 0; j < PillarsData.All[i].Requirements.Length; j++)
            {
                if (PillarsData.All[i].Requirements[j] == null)
                {
                    PillarsData.All[i].Requirements[j] = new PillarRequirementData();
                }
            }
        }
    }

    /// <summary>
    /// Yes/no callback for the bridge dialog, and it relies on _bridgeEntity from OpenBridgeDialog.
    /// MenuOpen is cleared on every answer, but the bridge changes only on yes.
    /// </summary>
    internal void FixBridgeClick(bool clickYes, bool cancel)
    {
        if (clickYes)
        {
            // The sound instance is created now. It is started in the first action passed to
            // Sleep, then stopped with fade-out and released in the second, so it is freed once
            // the coroutine runs.
            var instance = SoundEffectManager.Instance.CreateFreeSoundInstance(FreeSoundEffect.FIX_BRIDGE);
            StartCoroutine(Sleep(1, 2f, () =>
            {
                instance.start();
                var previousState = _bridgeEntity.EntityState;
                // The state is replaced with one holding Constructed = 1, keeping the old base,
                // owner and plot. The old state goes to SetSingleEntityState along with the
                // entity.
                _bridgeEntity.EntityState = new EntityState(_bridgeEntity.EntityState.Base, new Dictionary<string, long> { { "Constructed", 1 } }, owner: _bridgeEntity.EntityState.Owner, plot: _bridgeEntity.EntityState.Plot);
                CurrentSimulation.SetSingleEntityState(previousState, _bridgeEntity);
                // Costs are paid per configured material. Several inventory stacks can share one
                // base item id, so all matching stacks are gathered first.
                for (int i = 0; i < ConfigData.BridgeFix.Items.Length; i++)
                {
                    int amountToSubtract = 0;
                    List<StaticItem> collectedRemove = new List<StaticItem>();
                    foreach (var item in PlayerCharacter.Inventory)
                    {
                        if (item.Key.BaseItem.Id == ConfigData.BridgeFix.Items[i].Item)
                        {
                            amountToSubtract += item.Value;
                            collectedRemove.Add(item.Key);
                        }
                        // Gathering stops once the stacks found hold strictly more than needed.
                        if (amountToSubtract > ConfigData.BridgeFix.Items[i].Amount)
                            break;
                    }
                    // Reset from the gathered total to the required amount, which the next loop
                    // takes from the gathered stacks in order.
                    amountToSubtract = ConfigData.BridgeFix.Items[i].Amount;
                    for (int j = 0; j < collectedRemove.Count; j++)
                    {
                        // A stack bigger than what is still owed is reduced, and the loop ends. A
                        // stack equal to or smaller than it is removed whole. Example: owing 5
                        // over stacks 3 and 4 removes the 3-stack and leaves 2 in the other.
                        if (amountToSubtract < PlayerCharacter.Inventory[collectedRemove[j]])
                        {
                            PlayerCharacter.Inventory[collectedRemove[j]] -= amountToSubtract;
                            break;
                        }
                        else
                        {
                            amountToSubtract -= PlayerCharacter.Inventory[collectedRemove[j]];
                            PlayerCharacter.Inventory.Remove(collectedRemove[j]);
                        }
                    }
                }
            }, () =>
            {
                instance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                instance.release();
            }));
        }
        MenuOpen = false;
    }

    /// <summary>
    /// Yes loads the named scene, while any answer clears MenuOpen.
    /// </summary>
    internal void ExitCovenClick(bool clickYes, bool cancel)
    {
        if(clickYes)
        {
            LoadScene("Section_04", "Hunter_Hole");
        }
        MenuOpen = false;
    }

    /// <summary>
    /// Shows one "name have/need" line per bridge material below the alert text. Yes stays disabled
    /// while any material is short.
    /// </summary>
    internal void OpenBridgeDialog(Entity entity)
    {
        _bridgeEntity = entity;
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.AppendLine(GetLocalizedUIString("Bridge Alert"));
        bool canFix = true;
        for (int i = 0; i < ConfigData.BridgeFix.Items.Length; i++)
        {
            int amount = 0;
            // Counts are summed over all stacks with the material's base id, matching how
            // FixBridgeClick takes them.
            foreach (var inventoryItem in PlayerCharacter.Inventory)
            {
                if (inventoryItem.Key.BaseItem.Id == ConfigData.BridgeFix.Items[i].Item)
                {
                    amount += inventoryItem.Value;
                }
            }
            if (amount < ConfigData.BridgeFix.Items[i].Amount)
                canFix = false;
            stringBuilder.AppendLine($"{BaseItem.AllItemsById[ConfigData.BridgeFix.Items[i].Item].GetDisplayName()} {amount}/{ConfigData.BridgeFix.Items[i].Amount}");
        }
        OpenYesNoDialog(stringBuilder.ToString(), FixBridgeClick, canFix);
    }

    internal void OpenCovenExitDialog(Entity entity)
    {
        // Also sets _bridgeEntity, though ExitCovenClick does not read it.
        _bridgeEntity = entity;
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        stringBuilder.AppendLine(GetLocalizedUIString("Coven Leave Alert"));
        OpenYesNoDialog(stringBuilder.ToString(), ExitCovenClick);
    }

    /// <summary>
    /// Empty yes or no labels fall back to localized defaults.
    /// </summary>
    internal void OpenYesNoDialog(string dialog, Action<bool, bool> onClose, bool canClickYes = true, string yes = "", string no = "")
    {
        if (string.IsNullOrEmpty(yes))
            yes = GetLocalizedUIString("Yes Button");
        if (string.IsNullOrEmpty(no))
            no = GetLocalizedUIString("No Button");
        MenuOpen = true;
        // The dialog object is reused, so interactable is set on every open. Otherwise a Yes
        // disabled by an earlier dialog would stay disabled.
        YesNoDialog.YesButton.interactable = canClickYes;
        YesNoDialog.ShowDialog(dialog, onClose, yes, no);
    }

    internal void OpenAlertDialog(string dialog, Action<bool, bool> onClose = null, bool ignoreBackgroundClick = false)
    {
        MenuOpen = true;
        string okButton = GetLocalizedUIString("Ok Button");
        // ignoreBackgroundClick also disables the Ok button, and the flag is passed on to
        // ShowDialog.
        AlertDialog.YesButton.interactable = !ignoreBackgroundClick;
        AlertDialog.ShowDialog(dialog, onClose, okButton, ignoreBackgroundClick: ignoreBackgroundClick);
    }

    /// <summary>
    /// Undoes OpenChestScreen, then picks a close sound using the same base-id checks as the open
    /// path.
    /// </summary>
    internal void CloseChestMenu()
    {
        MenuOpen = false;
        ChestScreen.gameObject.SetActive(false);
        Time.timeScale = SpeedMultiplier;
        Overlay.SetActive(true);
        FreeSoundEffect freeSound = FreeSoundEffect.CHEST_CLOSE;
        if (ChestScreen.ChestEntity.EntityState.Base.Id == 35)
        {
            //Bakeoff
            foreach (var item in ConfigData.BakeOffInfo.Storage)
            {
                // Bake-off storage entries are matched by the chest entity's UId to find that
                // storage's own close sound. If none matches, the chest sound is kept.
                if (item.EntityId == ChestScreen.ChestEntity.UId)
                {
                    freeSound = item.CloseSound;
                    break;
                }
            }
        }
        else if (ChestScreen.ChestEntity.EntityState.Base.Id == 29 ||
            ChestScreen.ChestEntity.EntityState.Base.Id == 30 ||
            ChestScreen.ChestEntity.EntityState.Base.Id == 26525 ||
            ChestScreen.ChestEntity.EntityState.Base.Id == 26526 ||
            ChestScreen.ChestEntity.EntityState.Base.Id == 26527 ||
            ChestScreen.ChestEntity.EntityState.Base.Id == 26528)
        {
            //Drawer
            freeSound = FreeSoundEffect.DRAWER_CLOSE;
        }
        SoundEffectManager.Instance.PlayFreeSound(freeSound);
    }

    internal void CloseGrangeMenu()
    {
        MenuOpen = false;
        GrangeScreen.gameObject.SetActive(false);
        Time.timeScale = SpeedMultiplier;
        Overlay.SetActive(true);
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
    }

    /// <summary>
    /// The board is hidden, time resumed and MenuOpen cleared only when CloseOneLayer returns true.
    /// Otherwise nothing else changes here.
    /// </summary>
    internal void CloseQuestBoard()
    {
        if(QuestBoard.CloseOneLayer())
        {
            MenuOpen = false;
            QuestBoard.gameObject.SetActive(false);
            Time.timeScale = SpeedMultiplier;
            Overlay.SetActive(true);
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
        }
    }

    internal void CloseFishingBoard()
    {
        MenuOpen = false;
        FishingBoard.gameObject.SetActive(false);
        Time.timeScale = SpeedMultiplier;
        Overlay.SetActive(true);
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
    }

    internal void CloseAnimalBoard()
    {
        MenuOpen = false;
        AnimalBoard.gameObject.SetActive(false);
        Time.timeScale = SpeedMultiplier;
        Overlay.SetActive(true);
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
    }

    internal void CloseAnimalOverlay()
    {
        MenuOpen = false;
        AnimalOverlay.gameObject.SetActive(false);
        Time.timeScale = SpeedMultiplier;
        Overlay.SetActive(true);
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
    }

    /// <summary>
    /// Leaves MenuOpen and the time scale unchanged, unlike the other closers.
    /// </summary>
    internal void CloseBuildingChooser()
    {
        BuildingChooser.gameObject.SetActive(false);
        Overlay.SetActive(true);
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
    }

    internal void CloseFishingOverlay(bool playSound)
    {
        // The active check makes repeat calls do nothing, so the player's task is cancelled at
        // most once.
        if (FishingOverlay.gameObject.activeInHierarchy)
        {
            MenuOpen = false;
            FishingOverlay.gameObject.SetActive(false);
            if (playSound)
            {
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
            }
            if (PlayerCharacter != null && PlayerCharacter.CurrentTask != null && PlayerCharacter.CurrentTask.BaseTask.Id == 503)
            {
                //If we are running the fishing task
                PlayerCharacter.CancelTask();
            }
            Time.timeScale = SpeedMultiplier;
            // The cutscene mode is reset together with the time scale, so play returns to normal
            // control.
            CutsceneMode = CutsceneMode.NONE;
            Overlay.SetActive(true);
        }
    }

    internal void CloseMailOverlay()
    {
        MenuOpen = false;
        MailboxOverlay.gameObject.SetActive(false);
        Time.timeScale = SpeedMultiplier;
        Overlay.SetActive(true);
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MAILBOX_CLOSE);
    }

    internal void CloseQuestDescriptionOverlay(bool suppressSound = false)
    {
        // Time stays paused while speech bubbles remain, so closing this overlay does not resume
        // play during a conversation.
        if (Instance._speechBubbles.Count <= 0)
            Time.timeScale = SpeedMultiplier;
        MenuOpen = false;
        QuestDescriptionOverlay.gameObject.SetActive(false);
        Overlay.SetActive(true);
        if (!suppressSound)
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
        }
    }

    internal void CloseShopHoursOverlay()
    {
        // Pending interact input is cleared before closing. This overlay hid the Hotbar, not the
        // Overlay, and did not pause time, so only the Hotbar is restored.
        GameInputManager.Instance.ClearInteract();
        MenuOpen = false;
        ShopHoursOverlay.gameObject.SetActive(false);
        Hotbar.SetActive(true);
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
    }

    /// <summary>
    /// MenuOpen is cleared and time resumed, but Overlay is not touched, matching OpenSleepOverlay.
    /// </summary>
    internal void CloseSleepOverlay(bool playSound = true)
    {
        MenuOpen = false;
        SleepOverlay.gameObject.SetActive(false);
        Time.timeScale = SpeedMultiplier;
        if(playSound)
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
    }

    /// <summary>
    /// Touches no menu flag or time scale, matching OpenDateOverlay.
    /// </summary>
    public void CloseDateOverlay(bool playSound = true)
    {
        DateOverlay.gameObject.SetActive(false);
        if (playSound)
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
    }

    internal void OpenSleepOverlay()
    {
        // The guard keeps a second call from pausing again or replaying the sound. Update runs
        // before activation so the overlay shows fresh content when it appears.
        if(!SleepOverlay.gameObject.activeInHierarchy)
        {
            MenuOpen = true;
            SleepOverlay.Update();
            SleepOverlay.gameObject.SetActive(true);
            Time.timeScale = 0;
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        }
    }

    internal void OpenDateOverlay(Character c)
    {
        // The overlay is filled for the character before it becomes active.
        DateOverlay.Initialize(c);
        DateOverlay.gameObject.SetActive(true);
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
    }

    internal void OpenShopHoursOverlay(string ShopName, string ShopHours)
    {
        // Sets MenuOpen but does not pause time. The Hotbar is hidden instead of the Overlay.
        MenuOpen = true;
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        ShopHoursOverlay.ShopName.text = ShopName;
        ShopHoursOverlay.ShopHours.text = ShopHours;
        ShopHoursOverlay.gameObject.SetActive(true);
        Hotbar.SetActive(false);
    }

    /// <summary>
    /// Pauses time and fills the chest screen with the entity before showing it. The sound follows
    /// the same base-id and bake-off UId rules as CloseChestMenu.
    /// </summary>
    internal void OpenChestScreen(Interactable interactable)
    {
        MenuOpen = true;
        Time.timeScale = 0;
        ChestScreen.Initialize(interactable.Data.Entity);
        ChestScreen.gameObject.SetActive(true);
        Overlay.SetActive(false);
        FreeSoundEffect freeSound = FreeSoundEffect.CHEST_OPEN;
        if (interactable.Data.Entity.EntityState.Base.Id == 35)
        {
            //Bakeoff
            foreach (var item in ConfigData.BakeOffInfo.Storage)
            {
                if (item.EntityId == interactable.Data.Entity.UId)
                {
                    freeSound = item.OpenSound;
                    break;
                }
            }
        }else if(interactable.Data.Entity.EntityState.Base.Id == 29 ||
            interactable.Data.Entity.EntityState.Base.Id == 30 ||
            interactable.Data.Entity.EntityState.Base.Id == 26525 ||
            interactable.Data.Entity.EntityState.Base.Id == 26526 ||
            interactable.Data.Entity.EntityState.Base.Id == 26527 ||
            interactable.Data.Entity.EntityState.Base.Id == 26528)
        {
            //Drawer
            freeSound = FreeSoundEffect.DRAWER_OPEN;
        }
        SoundEffectManager.Instance.PlayFreeSound(freeSound);
    }

    /// <summary>
    /// Pauses time but leaves Overlay visible. CloseGrangeMenu still shows Overlay again.
    /// </summary>
    internal void OpenGrangeScreen(Interactable interactable)
    {
        MenuOpen = true;
        Time.timeScale = 0;
        GrangeScreen.Initialize(interactable.Data.Entity);
        GrangeScreen.gameObject.SetActive(true);
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
    }

    /// <summary>
    /// Sets MenuOpen and hides Overlay without pausing time.
    /// </summary>
    internal void OpenCookingScreen(Interactable interactable)
    {
        MenuOpen = true;
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        CookingScreen.Initialize(interactable.Data.Entity);
        CookingScreen.gameObject.SetActive(true);
        Overlay.SetActive(false);
    }

    /// <summary>
    /// Pauses time and hides Overlay. The Interactable is assigned after the screen is made active.
    /// </summary>
    internal void OpenCraftingScreen(Interactable interactable)
    {
        MenuOpen = true;
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        Time.timeScale = 0;
        CraftingScreen.gameObject.SetActive(true);
        CraftingScreen.Interactable = interactable;
        Overlay.SetActive(false);
    }

    internal void OpenMagicScreen(Interactable interactable)
    {
        MenuOpen = true;
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        Time.timeScale = 0;
        MagicScreen.gameObject.SetActive(true);
        MagicScreen.Interactable = interactable;
        Overlay.SetActive(false);
        // The state reference is read before SetStatus, and SetSingleEntityState receives it as
        // the earlier state, as in FixBridgeClick. Status is copied into a new dictionary before
        // NoClick is set to 0.
        var updatedEntity = interactable.Data.Entity.EntityState;
        var status = new Dictionary<string, long>(interactable.Data.Entity.EntityState.Status);
        status["NoClick"] = 0;
        interactable.Data.Entity.SetStatus(status);
        Instance.CurrentSimulation.SetSingleEntityState(updatedEntity, interactable.Data.Entity);
    }

    /// <summary>
    /// Same sequence as OpenMagicScreen, except the Interactable is set before activation. The
    /// entity's NoClick status is also reset to 0 here.
    /// </summary>
    internal void OpenPillarScreen(Interactable interactable)
    {
        MenuOpen = true;
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        Time.timeScale = 0;
        PillarScreen.Interactable = interactable;
        PillarScreen.gameObject.SetActive(true);
        Overlay.SetActive(false);
        var updatedEntity = interactable.Data.Entity.EntityState;
        var status = new Dictionary<string, long>(interactable.Data.Entity.EntityState.Status);
        status["NoClick"] = 0;
        interactable.Data.Entity.SetStatus(status);
        Instance.CurrentSimulation.SetSingleEntityState(updatedEntity, interactable.Data.Entity);
    }

    /// <summary>
    /// Ignored while another menu is open. Otherwise the tabbed menu opens on tab index 2.
    /// </summary>
    public void OpenQuestScreen()
    {
        if (!MenuOpen)
        {
            OpenTabbedMenu(2);
        }
    }

    /// <summary>
    /// Only toggles the collection overlay and plays a sound. MenuOpen and the time scale are left
    /// unchanged.
    /// </summary>
    public void OpenCollectionScreen()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        CollectionOverlay.gameObject.SetActive(true);
    }

    public void CloseCollectionScreen()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
        CollectionOverlay.gameObject.SetActive(false);
    }

    /// <summary>
    /// The tree is filled for the character before the overlay is shown. Like the collection
    /// overlay, it leaves MenuOpen and time alone.
    /// </summary>
    public void OpenFamilyTreeOverlay(Character c)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        FamilyTreeOverlay.Initialize(c);
        FamilyTreeOverlay.gameObject.SetActive(true);
    }

    public void CloseFamilyTreeOverlay()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
        FamilyTreeOverlay.gameObject.SetActive(false);
    }
}
