/*
 * Runs the player's fishing loop and keeps a snapshot and sort order for the player's inventory.
 * UpdateFishing is a state machine driven by the _fishing and _catching flags. While the player's
 * task is 503 it times a random wait, raises a bite alert, and opens a reaction window. A press
 * during that window swaps the task for 504 or 506 and chooses the fish. When that task ends, the
 * fish is dropped beside the player, the skill is trained and the lure is reduced.
 * PlayerInventoryNeedsUpdate compares against the copies that CachePlayerInventory stores, and the
 * comparers order slot groups through chains of tie-breakers.
 */
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Collections.Generic;
using SocialSimulator;
using SocialSimulator.Data;
using TMPro;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using Steamworks;
using FMODUnity;
using System.Linq;
using UnityEngine.Localization.Settings;
using Humanizer;

#pragma warning disable 0162

public partial class GameData : MonoBehaviour {

    /// <summary>
    /// Has two paths selected by _fishingGameDisabled. The disabled path catches straight away on a
    /// press. The other path shows an alert object and either catches at once (FishingMode 2) or
    /// opens the fishing overlay minigame. Both paths share _fishing (waiting for a bite),
    /// _catching (a fish is chosen and awaits its drop), _nextFish and _reactTime.
    /// </summary>
    private void UpdateFishing() {
        if (_fishingGameDisabled) {
            if (PlayerCharacter != null && PlayerCharacter.CurrentTask != null && PlayerCharacter.CurrentTask.BaseTask.Id == 503) {
                if (!_fishing) {
                    _fishing = true;
                    // r.Next(480) yields 0 to 479, so the base wait is 240 to 719 before the two
                    // multipliers. For example, 300 * 1.0 * 0.5 floors to 150. The bite comes once
                    // TaskTime falls below -150.
                    _nextFish = (int) Math.Floor((r.Next(480) + 240) * GetMultiplier(202) * GetMultiplier(206));
                    _reactTime = 0f;
                    return;
                }
                else if (_reactTime <= 0f) {
                    // On this path TaskTime is not reset when the wait starts, so the wait is
                    // measured from wherever the task's timer already stood.
                    if (PlayerCharacter.TaskTime < -_nextFish) {
                        // Opens a two-second window in which a press counts as a catch; _reactTime
                        // is counted down by Time.deltaTime on later calls.
                        _reactTime = 2f;
                        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.FISH_ALERT);
                        return;
                    }
                }
                else {
                    _reactTime -= Time.deltaTime;
                    if (GameInputManager.ItemInteractPressed) {
                        // Clearing _reactTime first means a press at a spot with no fish pieces
                        // only ends the window, and _fishing stays true.
                        _reactTime = 0f;
                        if (PlayerWaterSpot != null && PlayerWaterSpot.FishingSpotInfo != null && PlayerWaterSpot.FishingSpotInfo.Pieces.Length > 0) {
                            _fishing = false;
                            _catching = true;
                            _caught = RandomFish(PlayerWaterSpot);
                            // The targets are read before CancelTask so they are still at hand
                            // after the task is cancelled.
                            var targets = PlayerCharacter.CurrentTask.Targets;
                            PlayerCharacter.CancelTask();
                            var hookItems = new Dictionary<int, Item>();
                            // Each targeted item leaves Inventory one unit at a time. The entry is
                            // removed at zero and counting below zero throws. A copy with a fresh
                            // status dictionary goes into WorkedInventory and becomes a target of
                            // the catch task.
                            foreach (var k in targets) {
                                var i = new KeyValuePair<int, StaticItem>(k.Key, new StaticItem(k.Value.BaseItem, k.Value.Status));
                                Instance.PlayerCharacter.Inventory[i.Value]--;
                                if (Instance.PlayerCharacter.Inventory[i.Value] < 0) throw new Exception("Targetting item character does not have");
                                if (Instance.PlayerCharacter.Inventory[i.Value] == 0) Instance.PlayerCharacter.Inventory.Remove(i.Value);
                                hookItems[i.Key] = new Item {
                                    BaseItem = i.Value.BaseItem,
                                    Status = i.Value.Status.ToDictionary(kvp2 => kvp2.Key, kvp2 => kvp2.Value)
                                };
                                Instance.PlayerCharacter.WorkedInventory.Add(hookItems[i.Key]);
                            }

                            var task = BaseTask.AllTasksById[504];
                            var currentTask = new CurrentTask {
                                BaseTask = task,
                                Targets = hookItems
                            };
                            Instance.PlayerCharacter.CurrentTask = currentTask;
                            Instance.PlayerCharacter.TaskTime = 0;
                            // TaskTime stays 0 when task 504 has no Length.
                            if (task.Length != null) Instance.PlayerCharacter.TaskTime = task.Length.Value;
                        }
                    }
                }
            }
            else if (_catching) {
                // The drop waits until the catch task has finished and left CurrentTask empty.
                if (PlayerCharacter != null && PlayerCharacter.CurrentTask == null) {
                    var caughtItem = BaseItem.AllItemsById[_caught];
                    // Only fish with both TrainSkill and TrainExp get a generated quality, a
                    // perk-scaled count and skill experience.
                    if (caughtItem.Values.ContainsKey("TrainSkill") && caughtItem.Values.ContainsKey("TrainExp")) {
                        var quality = Instance.ConfigData.SkillLevels.GenerateQuality(caughtItem.Values["TrainSkill"], caughtItem, 0);
                        // Copies BaseStats, replacing only the Quality entry with the generated
                        // quality.
                        var baseStats = new Dictionary<string, long>();
                        foreach (var kvp in caughtItem.BaseStats) {
                            if (kvp.Key == "Quality") baseStats[kvp.Key] = quality;
                            else baseStats[kvp.Key] = kvp.Value;
                        }

                        int num = 1;
                        // Perk 201 turns its multiplier into a whole count plus a chance of one
                        // more. With a multiplier of 2.3 the count is 2, and a third fish drops
                        // when NextDouble is below 0.3.
                        if (HasPerk(201)) {
                            float value = num * GetMultiplier(201);
                            num = Mathf.FloorToInt(value);
                            value -= num;
                            if ((r.NextDouble() < value)) num++;
                        }

                        var playerScript = _walkingScripts.ContainsKey(PlayerCharacter) ? _walkingScripts[PlayerCharacter] : null;
                        Vector3? pos = null;
                        // Drops 5 units to the left when the front sprite is flipped, otherwise 5
                        // units to the right. Without a walking script pos stays null and goes to
                        // CreateDrop as null.
                        if (playerScript != null) pos = playerScript.transform.position + (playerScript.FrontCharacterScale.flip ? Vector3.left * 5 : Vector3.right * 5);
                        Debug.Log(pos);
                        CreateDrop(new StaticItem(caughtItem, baseStats), num, pos);
                        PlayerCharacter.AddSkill(caughtItem.Values["TrainSkill"], long.Parse(caughtItem.Values["TrainExp"]));
                    }
                    else {
                        // Fish without training values drop as a single item with null status, and
                        // the perk count is not applied.
                        CreateDrop(new StaticItem(caughtItem, null), 1);
                    }
                    _catching = false;
                    ReduceLure();
                }
            }
            else {
                // Neither waiting nor catching, so the rod state resets to -1.
                _fishing = false;
                _fishingRod = -1;
            }
        }
        else if (PlayerCharacter != null && PlayerCharacter.CurrentTask != null && PlayerCharacter.CurrentTask.BaseTask.Id == 503) {
            // Waiting pauses while the fishing cutscene is active, so no new bite is timed while
            // the overlay is open.
            if (cutsceneMode != CutsceneMode.FISHING) {
                if (!_fishing) {
                    _reactTime = 0f;
                    _fishing = true;
                    _nextFish = (int) Math.Floor((r.Next(480) + 240) * GetMultiplier(202) * GetMultiplier(206));
                    // A difficulty override cuts the wait to 1, so the bite comes almost at once.
                    if (_fishingDifficultyOverride != -1) {
                        _nextFish = 1;
                    }
                    // Unlike the disabled path, TaskTime restarts at 0 so the wait is measured
                    // from now.
                    PlayerCharacter.TaskTime = 0;
                } else {
                    if (_reactTime <= 0f) {
                        if (PlayerCharacter.TaskTime < -_nextFish) {
                            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.FISH_ALERT);
                            _reactTime = 2f;
                            // The alert object is destroyed after _reactTime seconds, so it lasts
                            // exactly as long as the reaction window.
                            Destroy(FishingOverlay.CreateAlert(_playerPrefab.transform), _reactTime);
                            // The next wait is rolled and TaskTime reset at the alert. If the
                            // window runs out with no press, the following alert comes after this
                            // new wait.
                            _nextFish = (int) Math.Floor((r.Next(480) + 240) * GetMultiplier(202) * GetMultiplier(206));
                            if (_fishingDifficultyOverride != -1) {
                                _nextFish = 1;
                            }
                            PlayerCharacter.TaskTime = 0;
                        }
                    } else {
                        _reactTime -= Time.deltaTime;
                        if (GameInputManager.ItemInteractPressed) {
                            // FishingMode 2 skips the minigame: the fish is chosen, the
                            // achievement is counted and targets move to task 504 straight away.
                            if (FishingMode == 2) {
                                _fishing = false;
                                _catching = true;
                                _caught = RandomFish(PlayerWaterSpot);
                                IncrementFishAchievement(_caught);

                                TransferTargets(504);
                                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.FISH_SUCCESS);
                            } else {
                                _reactTime = 0f;
                                // A press at a spot with no fish pieces only ends the window, and
                                // waiting goes on.
                                if (PlayerWaterSpot != null 
                                    && PlayerWaterSpot.FishingSpotInfo != null 
                                    && PlayerWaterSpot.FishingSpotInfo.Pieces.Length > 0) {
                                    TransferTargets(506);
                                    _fishing = false;
                                    _catching = true;
                                    _caught = RandomFish(PlayerWaterSpot);
                                    BaseItem caughtBaseItem = BaseItem.AllItemsById[_caught];
                                    int difficulty = 0;
                                    // Difficulty comes from the fish's Difficulty value and
                                    // defaults to 0; a set override replaces it in every case.
                                    if (caughtBaseItem.Values.ContainsKey("Difficulty")) {
                                        difficulty = int.Parse(caughtBaseItem.Values["Difficulty"]);
                                    }
                                    if (_fishingDifficultyOverride != -1) {
                                        difficulty = _fishingDifficultyOverride;
                                    }
                                    OpenFishingOverlay(difficulty);
                                }
                            } 
                        }
                    }
                }
            }
        }
        else if (_catching) {
            // The catch is resolved only once no cutscene is active, so it waits for the overlay
            // to close.
            if (CutsceneMode == CutsceneMode.NONE) {
                if (PlayerCharacter != null && PlayerCharacter.CurrentTask == null) {
                    // When _caught is 0 no drop, credit, skill or lure change happens, yet
                    // _catching is still cleared below.
                    if (_caught != 0) {
                        int num = 1;
                        if (HasPerk(201)) {
                            float value = num * GetMultiplier(201);
                            num = Mathf.FloorToInt(value);
                            value -= num;
                            if ((r.NextDouble() < value)) num++;
                        }

                        var playerScript = _walkingScripts.ContainsKey(PlayerCharacter) ? _walkingScripts[PlayerCharacter] : null;
                        // Falls back to the GameObject named Player and caches it in _playerPrefab
                        // for later catches.
                        if(playerScript == null) {
                            if (_playerPrefab == null) _playerPrefab = GameObject.Find("Player");
                            if (_playerPrefab != null) playerScript = _playerPrefab.GetComponent<WalkingScript>();
                        }

                        Vector3? pos = null;
                        // Offsets by 2 units, to the right when flipped and otherwise to the left.
                        if (playerScript != null) pos = playerScript.transform.position + ((playerScript.FrontCharacterScale.flip ? (Vector3.right * 2) : (Vector3.left * 2)));

                        var caughtBaseItem = BaseItem.AllItemsById[_caught];
                        var tags = new Dictionary<string, long>();
                        if (caughtBaseItem.Values.ContainsKey("TrainSkill") && caughtBaseItem.Values.ContainsKey("TrainExp")) {
                            var quality = Instance.ConfigData.SkillLevels.GenerateQuality(caughtBaseItem.Values["TrainSkill"], caughtBaseItem, 0);
                            foreach (var kvp in caughtBaseItem.BaseStats) {
                                if (kvp.Key == "Quality") tags[kvp.Key] = quality;
                                else tags[kvp.Key] = kvp.Value;
                            }

                            var caughtStaticItem = new StaticItem(caughtBaseItem, tags);

                            CreateDrop(caughtStaticItem, num, pos);
                            var caughtExp = long.Parse(caughtBaseItem.Values["TrainExp"]);
                            // Fish matching the fishing day's tags earn credits of floor(unscaled
                            // buy price * Multiplier), raised to MinimumCatch. For example, price
                            // 40 at 1.5 gives 60, and with a minimum of 100 the award is 100.
                            if(TagsMatch(ConfigData.FishingDayInfo.FishTags, caughtBaseItem.Tags)) {
                                this.FishingData.Credits += Math.Max(Mathf.FloorToInt(Shop.UnscaledBuyPrice(new(caughtStaticItem)) * ConfigData.FishingDayInfo.Multiplier), ConfigData.FishingDayInfo.MinimumCatch);
                            }
                            PlayerCharacter.AddSkill(caughtBaseItem.Values["TrainSkill"], caughtExp);
                        }
                        else {
                            // Here fish without training values get an empty status dictionary and
                            // the perk-scaled count.
                            CreateDrop(new StaticItem(caughtBaseItem, tags), num, pos);
                        }
                        // The lure is reduced once per resolved catch, however many fish drop.
                        ReduceLure();
                    }
                    _catching = false;
                }
            }
        }
        else {
            // Leaving the fishing task with nothing to resolve closes the overlay and ends
            // waiting.
            CloseFishingOverlay(false);
            _fishing = false;
        }
    }

    /// <summary>
    /// Decides whether a fish piece can be caught now; every condition must pass.
    /// </summary>
    private bool CheckFishingSpot(FishingInfoPiece fishingInfoPiece) {
        var currMonth = CurrentSimulation.CurrentTime.GetMonth();
        // Months 0 to 3 map to spring, summer, fall and winter. Any other month value skips the
        // season check.
        if (currMonth == 0 && (fishingInfoPiece.Season & FLAGGED_SEASON.SPRING) != FLAGGED_SEASON.SPRING) return false;
        if (currMonth == 1 && (fishingInfoPiece.Season & FLAGGED_SEASON.SUMMER) != FLAGGED_SEASON.SUMMER) return false;
        if (currMonth == 2 && (fishingInfoPiece.Season & FLAGGED_SEASON.FALL) != FLAGGED_SEASON.FALL) return false;
        if (currMonth == 3 && (fishingInfoPiece.Season & FLAGGED_SEASON.WINTER) != FLAGGED_SEASON.WINTER) return false;
        if (fishingInfoPiece.BloodMoon && !Instance.BloodMoonActive()) return false;
        if (fishingInfoPiece.GhostLemonTalked && !LemonData.SpokenDead) return false;
        if (fishingInfoPiece.CollectOnce && Collected.Contains(fishingInfoPiece.Id)) return false;
        // Equal start and end times mean no time limit.
        if (fishingInfoPiece.StartTime != fishingInfoPiece.EndTime) {
            var hours = CurrentSimulation.CurrentTime.GetTimeOfDay();
            // When start is before end the allowed hours are the inclusive range between them.
            // Otherwise the range wraps past midnight: with start 20 and end 4, hours 22 and 2
            // pass and hour 10 fails.
            if (fishingInfoPiece.StartTime < fishingInfoPiece.EndTime) {
                if (hours < fishingInfoPiece.StartTime || fishingInfoPiece.EndTime < hours) { return false; }
            } else if (!(hours >= fishingInfoPiece.StartTime || hours <= fishingInfoPiece.EndTime)) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Reports whether the slots, Inventory or WorkedInventory differ from the last
    /// CachePlayerInventory copy. It returns false until all three copies exist.
    /// </summary>
    public bool PlayerInventoryNeedsUpdate() {
        if(_oldInventorySlots != null && _oldPlayerInventory != null && _oldWorkedInventory != null) {
            if(_oldInventorySlots.Length != InventorySlots.Length) return true;
            else {
                for(int i = 0; i < _oldInventorySlots.Length; i++) {
                    // A slot that was null in the copy is not compared, even if it now holds
                    // items.
                    if(_oldInventorySlots[i] != null) {
                        if(_oldInventorySlots[i].Count != InventorySlots[i].Count) return true;
                        else {
                            for(int j = 0; j < _oldInventorySlots[i].Count; j++) {
                                // Slot entries must match item by Equals and count, in the same
                                // order.
                                if(!_oldInventorySlots[i][j].Item1.Equals(InventorySlots[i][j].Item1) || _oldInventorySlots[i][j].Item2 != InventorySlots[i][j].Item2) return true;
                            }
                        }
                    }
                }
            }
            if(_oldPlayerInventory.Count != PlayerCharacter.Inventory.Count) return true;
            else {
                foreach(var kvp in PlayerCharacter.Inventory) {
                    // Inventory entries must hold the same counts under the same keys; order does
                    // not matter.
                    if(!_oldPlayerInventory.ContainsKey(kvp.Key) || _oldPlayerInventory[kvp.Key] != kvp.Value) return true; 
                }
            }
            if(_oldWorkedInventory.Count != PlayerCharacter.WorkedInventory.Count) return true;
            else {
                for(int i = 0; i < _oldWorkedInventory.Count; i++) {
                    // WorkedInventory is compared position by position, so a reordering also
                    // counts as a change.
                    if(!_oldWorkedInventory[i].Equals(PlayerCharacter.WorkedInventory[i])) return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Expects the three copy fields to exist already, since the slot array length and the two
    /// collections are used without null checks.
    /// </summary>
    public void CachePlayerInventory() {
        if(_oldInventorySlots.Length != InventorySlots.Length) {
            // The copy array is rebuilt only when the slot count changes; otherwise the existing
            // lists are cleared and reused.
            _oldInventorySlots = new List<Tuple<StaticItem, int>>[InventorySlots.Length];
            for(int i = 0; i < InventorySlots.Length; i++) {
                if(InventorySlots[i] != null) {
                    _oldInventorySlots[i] = new List<Tuple<StaticItem, int>>();
                    // The tuples themselves are shared with the live slots, and each slot's list
                    // is copied.
                    for(int j = 0; j < InventorySlots[i].Count; j++) _oldInventorySlots[i].Add(InventorySlots[i][j]);
                }
                else _oldInventorySlots[i] = null;
            }
        } else {
            for(int i = 0; i < _oldInventorySlots.Length; i++) {
                if(InventorySlots[i] != null) {
                    if(_oldInventorySlots[i] == null) _oldInventorySlots[i] = new List<Tuple<StaticItem, int>>();
                    else _oldInventorySlots[i].Clear();
                    for(int j = 0; j < InventorySlots[i].Count; j++) _oldInventorySlots[i].Add(InventorySlots[i][j]);
                }
                else _oldInventorySlots[i] = null;
            }
        }
        _oldPlayerInventory.Clear();
        foreach(var kvp in PlayerCharacter.Inventory) _oldPlayerInventory[kvp.Key] = kvp.Value;
        _oldWorkedInventory.Clear();
        for(int i = 0; i < PlayerCharacter.WorkedInventory.Count; i++) _oldWorkedInventory.Add(PlayerCharacter.WorkedInventory[i]);
    }

    /// <summary>
    /// Walks TagOrder and returns at the first tag held by only one item, putting the holder first.
    /// For example, with TagOrder [Fish, Tool], a fish sorts before a tool, and items holding the
    /// same tags tie.
    /// </summary>
    private int CompareTags(BaseItem item0, BaseItem item1) {
        for (int i = 0; i < TagOrder.Length; i++) {
            var item0Contains = item0.Tags.Contains(TagOrder[i]);
            var item1Contains = item1.Tags.Contains(TagOrder[i]);
            if (item0Contains && !item1Contains) return -1;
            if (!item0Contains && item1Contains) return 1;
        }
        return 0;
    }
    private int CompareId(BaseItem item0, BaseItem item1) {
        return item0.Id.CompareTo(item1.Id);
    }
    private int CompareFreshness(StaticItem item0, StaticItem item1) {
        // Non-perishable items, and items with no Freshness status, count as long.MaxValue, so
        // lower freshness sorts first and such items sort last.
        var item0Freshness = item0.BaseItem.Tags.Contains("Perishable") && item0.Status.ContainsKey("Freshness") ? item0.Status["Freshness"] : long.MaxValue;
        var item1Freshness = item1.BaseItem.Tags.Contains("Perishable") && item1.Status.ContainsKey("Freshness") ? item1.Status["Freshness"] : long.MaxValue;
        return item0Freshness.CompareTo(item1Freshness);
    }
    private int CompareQuality(StaticItem item0, StaticItem item1) {
        // Ascending by Quality; items without a Quality value sort last.
        var item0Quality = item0.Status.ContainsKey("Quality") ? item0.Status["Quality"] : long.MaxValue;
        var item1Quality = item1.Status.ContainsKey("Quality") ? item1.Status["Quality"] : long.MaxValue;
        return item0Quality.CompareTo(item1Quality);
    }
    private int CompareDurability(StaticItem item0, StaticItem item1) {
        // Ascending by Durability; items without a Durability value sort last.
        var item0Durability = item0.Status.ContainsKey("Durability") ? item0.Status["Durability"] : long.MaxValue;
        var item1Durability = item1.Status.ContainsKey("Durability") ? item1.Status["Durability"] : long.MaxValue;
        return item0Durability.CompareTo(item1Durability);
    }
    private int CompareAlpha(BaseItem item0, BaseItem item1) {
        var name0 = item0.GetDisplayName();
        var name1 = item1.GetDisplayName();
        // Compares display names with string.CompareTo, which uses the current culture.
        return name0.CompareTo(name1);
    }
    /// <summary>
    /// Each group is represented by its first non-null item. Groups with no item sort after those
    /// with one, and ties break by tags, then id, freshness, quality and durability.
    /// </summary>
    public int TagComparer(List<KeyValuePair<StaticItem, int>> c0, List<KeyValuePair<StaticItem, int>> c1) {
        var item0 = c0.FirstOrDefault(kvp => kvp.Key != null).Key;
        var item1 = c1.FirstOrDefault(kvp => kvp.Key != null).Key;
        if (item0 != null && item1 != null) {
            var result = CompareTags(item0.BaseItem, item1.BaseItem);
            if (result != 0) return result;
            result = CompareId(item0.BaseItem, item1.BaseItem);
            if (result != 0) return result;
            result = CompareFreshness(item0, item1);
            if (result != 0) return result;
            result = CompareQuality(item0, item1);
            if (result != 0) return result;
            return CompareDurability(item0, item1);
        }
        else if (item0 == null) return 1;
        return -1;
    }
    /// <summary>
    /// Same as TagComparer, with freshness moved to the front of the chain.
    /// </summary>
    public int FreshnessComparer(List<KeyValuePair<StaticItem, int>> c0, List<KeyValuePair<StaticItem, int>> c1) {
        var item0 = c0.FirstOrDefault(kvp => kvp.Key != null).Key;
        var item1 = c1.FirstOrDefault(kvp => kvp.Key != null).Key;
        if (item0 != null && item1 != null) {
            var result = CompareFreshness(item0, item1);
            if (result != 0) return result;
            result = CompareTags(item0.BaseItem, item1.BaseItem);
            if (result != 0) return result;
            result = CompareId(item0.BaseItem, item1.BaseItem);
            if (result != 0) return result;
            result = CompareQuality(item0, item1);
            if (result != 0) return result;
            return CompareDurability(item0, item1);
        }
        else if (item0 == null) return 1;
        return -1;
    }
    /// <summary>
    /// Orders by display name first, then id, freshness, quality and durability.
    /// </summary>
    public int AlphaComparer(List<KeyValuePair<StaticItem, int>> c0, List<KeyValuePair<StaticItem, int>> c1) {
        var item0 = c0.FirstOrDefault(kvp => kvp.Key != null).Key;
        var item1 = c1.FirstOrDefault(kvp => kvp.Key != null).Key;
        if (item0 != null && item1 != null) {
            var result = CompareAlpha(item0.BaseItem, item1.BaseItem);
            if (result != 0) return result;
            result = CompareId(item0.BaseItem, item1.BaseItem);
            if (result != 0) return result;
            result = CompareFreshness(item0, item1);
            if (result != 0) return result;
            result = CompareQuality(item0, item1);
            if (result != 0) return result;
            return CompareDurability(item0, item1);
        }
        else if (item0 == null) return 1;
        return -1;
    }
    /// <summary>
    /// Orders by id first, then freshness, quality and durability; tags are not used.
    /// </summary>
    public int IdComparer(List<KeyValuePair<StaticItem, int>> c0, List<KeyValuePair<StaticItem, int>> c1) {
        var item0 = c0.FirstOrDefault(kvp => kvp.Key != null).Key;
        var item1 = c1.FirstOrDefault(kvp => kvp.Key != null).Key;
        if (item0 != null && item1 != null) {
            var result = CompareId(item0.BaseItem, item1.BaseItem);
            if (result != 0) return result;
            result = CompareFreshness(item0, item1);
            if (result != 0) return result;
            result = CompareQuality(item0, item1);
            if (result != 0) return result;
            return CompareDurability(item0, item1);
        }
        else if (item0 == null) return 1;
        return -1;
    }
}
