/*
 * Extends GameData with the game's placement, scheduling and shop-hours logic. It keeps the
 * follow-ghost NPC just ahead of the player on a navmesh path. It turns schedule entries into
 * concrete destination slots and finds a character's previous and next slots in the weekly
 * schedule. It decides whether a shop scene is open from configured hours and holidays, and moves
 * collected drops from reserved inventory into the player's inventory. Entering building
 * placement, the tailor or the new-you screen saves the player's position and scene, hides the HUD
 * and loads a dedicated scene. It also drives the character chooser and shifts work start and end
 * times by trait combinations.
 */
using FMODUnity;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.AddressableAssets;
using UnityEngine.Playables;
using System.IO;
using ScriptableObjects;
using static ShopHours;
using static SimpleSchedule;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Moves or spawns the follow-ghost so it stays ahead of the player in the current scene. The
    /// ghost is placed on a navmesh path between the first and last waypoints of its route in this
    /// scene, at the point whose x is ConfigData.FollowGhostQuestInfo.Distance past the player's x.
    /// It is only ever moved toward larger x, so it never falls back toward the player. Does
    /// nothing when there is no ghost.
    /// </summary>
    private void PlaceFollowGhostWhereNeeded()
    {
        if (FollowGhostQuest.Ghost != null)
        {
            // The route across scenes is computed once from the configured start and end
            // destinations and cached in TravelingTo, so later calls reuse it.
            if (FollowGhostQuest.TravelingTo == null)
            {
                var path = _atlas.Distance(_atlas.DestinationsBySceneAndName[ConfigData.FollowGhostQuestInfo.StartScene][ConfigData.FollowGhostQuestInfo.StartLocation], _atlas.DestinationsBySceneAndName[ConfigData.FollowGhostQuestInfo.EndScene][ConfigData.FollowGhostQuestInfo.EndLocation], FLAGGED_LOCATION_ALLOWANCES.ALL);
                FollowGhostQuest.TravelingTo = path.Item2;
            }
            // The configured scene path is walked in order. isOnPath ends up true only if the
            // current scene appears at or before the ghost's scene, because the loop stops at the
            // ghost's scene. The flag is set before the break, so being in the ghost's own scene
            // counts as on the path.
            var isOnPath = false;
            foreach (var p in ConfigData.FollowGhostQuestInfo.Path)
            {
                if (p == _currentScene)
                {
                    isOnPath = true;
                }
                if (p == FollowGhostQuest.Ghost.Location.Scene)
                {
                    break;
                }
            }



            // The player is ahead of the ghost or off the configured path, so the ghost is snapped
            // to the first route waypoint in the current scene. If the route never enters this
            // scene, the ghost keeps its old location.
            if (!isOnPath)
            {
                for (var i = 0; i < FollowGhostQuest.TravelingTo.Count; i++)
                {
                    if (FollowGhostQuest.TravelingTo[i].Scene == _currentScene)
                    {
                        FollowGhostQuest.Ghost.Location.Scene = _currentScene;
                        FollowGhostQuest.Ghost.Location.First = FollowGhostQuest.TravelingTo[i];
                        FollowGhostQuest.Ghost.Location.LastKnownLocation = new SerializableVector3(FollowGhostQuest.TravelingTo[i].Position);
                        break;
                    }
                }
            }

            if (FollowGhostQuest.Ghost.Location.Scene == _currentScene)
            {
                var firstIndex = -1;
                // lastIndex is only set by a second matching waypoint, so a scene with a single
                // route waypoint gives no navmesh path and the ghost is not placed.
                var lastIndex = -1;
                for (var i = 0; i < FollowGhostQuest.TravelingTo.Count; i++)
                {
                    if (FollowGhostQuest.TravelingTo[i].Scene == _currentScene)
                    {
                        if (firstIndex == -1)
                        {
                            firstIndex = i;
                        }
                        else
                        {
                            lastIndex = i;
                        }
                    }
                }

                if (firstIndex != -1 && lastIndex != -1)
                {
                    var path = new NavMeshPath();
                    // The area mask of -1 lets the path use every navmesh area.
                    var foundPath = NavMesh.CalculatePath(FollowGhostQuest.TravelingTo[firstIndex].Position, FollowGhostQuest.TravelingTo[lastIndex].Position, -1, path);

                    if (_playerPrefab == null)
                    {
                        _playerPrefab = GameObject.Find("Player");
                    }

                    if (foundPath)
                    {
                        var idx = -1;
                        // Finds the first path segment whose end corner lies beyond the target x,
                        // which is the player's x plus the configured distance. If no corner
                        // reaches that far, idx stays -1 and nothing is placed.
                        for (var i = 0; i < path.corners.Length - 1; i++)
                        {
                            if (path.corners[i + 1].x > _playerPrefab.transform.position.x + ConfigData.FollowGhostQuestInfo.Distance)
                            {
                                idx = i;
                                break;
                            }
                        }

                        if (idx != -1)
                        {
                            var finalPosition = Vector3.zero;
                            // If the segment's start corner is already past the target x, the
                            // ghost goes there. Otherwise the point is interpolated along the
                            // segment.
                            if (path.corners[idx].x - _playerPrefab.transform.position.x > ConfigData.FollowGhostQuestInfo.Distance)
                            {
                                finalPosition = path.corners[idx];
                            }
                            else if (path.corners[idx + 1].x - _playerPrefab.transform.position.x < ConfigData.FollowGhostQuestInfo.Distance)
                            {
                                finalPosition = path.corners[idx + 1];
                            }
                            else
                            {
                                // Linear interpolation on x only, applied to the full 3D segment.
                                // For example, with player x 10, distance 5 and corners at x 12
                                // and 20, percent is (15 - 12) / 8 = 0.375, giving a point 37.5%
                                // of the way along the segment.
                                var percent = (_playerPrefab.transform.position.x + ConfigData.FollowGhostQuestInfo.Distance - path.corners[idx].x) / (path.corners[idx + 1].x - path.corners[idx].x);
                                finalPosition = path.corners[idx] + (path.corners[idx + 1] - path.corners[idx]) * percent;
                            }

                            // The ghost is only repositioned when it has no remembered position or
                            // the new point is further along x. This keeps it moving one way as
                            // the player advances.
                            if (FollowGhostQuest.Ghost.Location.LastKnownLocation == null || FollowGhostQuest.Ghost.Location.LastKnownLocation.x < finalPosition.x)
                            {
                                // Without an existing scene object, the target point is stored as
                                // the ghost's last known location before spawning, so the new NPC
                                // appears there.
                                if (!_charactersPrefab.ContainsKey(FollowGhostQuest.Ghost))
                                {
                                    FollowGhostQuest.Ghost.Location.LastKnownLocation = new SerializableVector3(finalPosition);
                                    CreateNPCInScene(FollowGhostQuest.Ghost, FollowGhostQuest.Ghost.Location, true);
                                }
                                else
                                {
                                    // The NavMeshAgent is disabled while the transform is moved
                                    // and then re-enabled, so the agent takes up the new position
                                    // on the navmesh instead of holding its old one.
                                    _navAgents[FollowGhostQuest.Ghost].enabled = false;
                                    _navAgents[FollowGhostQuest.Ghost].transform.position = finalPosition;
                                    _navAgents[FollowGhostQuest.Ghost].enabled = true;
                                }
                            }
                            else
                            {
                                // The new point is not further along, so the ghost is created at
                                // its stored location instead of the computed point.
                                CreateNPCInScene(FollowGhostQuest.Ghost, FollowGhostQuest.Ghost.Location, true);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Translates a schedule entry into a concrete Slot holding a scene and a location, or a
    /// location group, depending on ScheduleSlotType. Houses come from slot.GetCharacterHouse().
    /// Returns null when a HOME or WANDER_FOOD entry cannot be resolved. Throws on an unknown
    /// schedule type or an unknown chore location type.
    /// </summary>
    public Slot ScheduledSlotToSlot(ScheduleSlot slot, SocialSimulator.Data.Character c, long currentTime)
    {
        if (slot.Type == ScheduleSlotType.HOME)
        {
            // A HOME entry for a character with no house entry in CharacterToHouses falls through
            // to the null return at the end.
            if (CharacterToHouses.ContainsKey(c))
            {
                var foundHouse = slot.GetCharacterHouse();
                return new Slot
                {
                    Type = SlotType.LOCATION,
                    Scene = foundHouse.BedScene,
                    Location = foundHouse.BedLocation
                };
            }
        }
        else if (slot.Type == ScheduleSlotType.FOOD)
        {
            var foundHouse = slot.GetCharacterHouse();
            return new Slot
            {
                Type = SlotType.LOCATION,
                Scene = foundHouse.FoodScene,
                Location = foundHouse.FoodLocation
            };
        }
        else if (slot.Type == ScheduleSlotType.BABY)
        {
            var foundHouse = slot.GetCharacterHouse();

            // For the player's house, the baby slot goes to a crib found by FindCrib(false) when
            // one exists. Otherwise it falls back to the house's first chore slot, which requires
            // ChoreSlots to be non-empty.
            if (foundHouse == Instance.PlayerHouse)
            {
                SocialSimulator.Data.Entity c2;
                if ((c2 = FindCrib(false)) != null)
                {
                    var findDest = c2.Destination;

                    return new Slot
                    {
                        Type = SlotType.LOCATION,
                        Scene = findDest.Scene,
                        Location = findDest.Name
                    };
                }

                // Location is set to the first chore slot's destination name.
                return new Slot
                {
                    Type = SlotType.LOCATION,
                    Scene = foundHouse.ChoreSlots[0].Scene,
                    Location = foundHouse.ChoreSlots[0].Location
                };
            }
            else
            {
                return new Slot
                {
                    Type = SlotType.LOCATION,
                    Scene = foundHouse.BabyScene,
                    Location = foundHouse.BabyLocation
                };
            }
        }
        else if (slot.Type == ScheduleSlotType.CHORES)
        {
            if (slot.Chore.LocationType == SlotType.LOCATION)
            {
                return new Slot
                {
                    Type = SlotType.LOCATION,
                    Scene = slot.Chore.Scene,
                    Location = slot.Chore.Location
                };
            }
            else if (slot.Chore.LocationType == SlotType.LOCATION_GROUP)
            {
                // A group chore keeps the whole location group, with its minimum and maximum stay
                // as the range between moves within the group.
                return new Slot
                {
                    Type = SlotType.LOCATION_GROUP,
                    Group = slot.Chore.LocationGroup,
                    MinTimeBetweenMoves = slot.Chore.MinStay,
                    MaxTimeBetweenMoves = slot.Chore.MaxStay
                };
            }
            else if (slot.Chore.LocationType == SlotType.LOCATION_GROUP_SINGLE)
            {
                // A single-destination group chore takes the SubChore-th destination of the group,
                // so SubChore must be a valid index into that list.
                var destinations = ScheduleSlot.FindLocationGroupDestinations(slot.Chore.LocationGroup);
                var subJob = destinations[slot.SubChore];
                return new Slot
                {
                    Type = SlotType.LOCATION,
                    Scene = subJob.Scene,
                    Location = subJob.Name
                };
            }
            else
            {
                throw new NotImplementedException();
            }
        }
        else if (slot.Type == ScheduleSlotType.PROFESSION || slot.Type == ScheduleSlotType.VISIT_STORE || slot.Type == ScheduleSlotType.HOBBY || slot.Type == ScheduleSlotType.SOCIAL || slot.Type == ScheduleSlotType.FUNERAL || slot.Type == ScheduleSlotType.WEDDING)
        {
            // These types copy their location data straight from the embedded slot. The resulting
            // Slot type follows the slot's own LocationType, so it may be a single location or a
            // group.
            var slotted = slot.Slot;
            return new Slot
            {
                Type = slotted.LocationType,
                MinTimeBetweenMoves = slotted.MinStay,
                MaxTimeBetweenMoves = slotted.MaxStay,
                Group = slotted.LocationGroup,
                Scene = slotted.Scene,
                Location = slotted.Location
            };
        }
        else if (slot.Type == ScheduleSlotType.WANDER_FOOD)
        {
            // Characters with a house wander around its food location. Homeless characters wander
            // in their current scene, but only while they have a current location and GetNextSlot
            // finds an upcoming slot.
            if (CharacterToHouses.ContainsKey(c))
            {
                var house = CharacterToHouses[c];
                return new Slot
                {
                    Type = SlotType.WANDER,
                    Scene = house.FoodScene,
                    Location = house.FoodLocation
                };
            }
            else
            {
                if (c.Location != null)
                {
                    // The location is the character's current destination name if known. Otherwise
                    // it is the first destination the atlas lists for that scene, or an empty
                    // string when the atlas has no entry for the scene.
                    if (GetNextSlot(c, currentTime) != null)
                        return new Slot
                        {
                            Type = SlotType.WANDER,
                            Scene = c.Location.Scene,
                            Location = c.Location.First != null ? c.Location.First.Name : _atlas.DestinationsBySceneAndName.ContainsKey(c.Location.Scene) ? _atlas.DestinationsBySceneAndName[c.Location.Scene].First().Key : string.Empty
                        };
                }
            }
        }
        else
        {
            throw new Exception("Unknown slot type");
        }

        // Reached only by HOME and WANDER_FOOD entries that could not be resolved.
        return null;
    }

    /// <summary>
    /// Returns the slot a character is in or last started, the slot it will start next, and the
    /// time in ticks until that next slot. Dynamic schedule entries from Scheduler are considered
    /// first. Then the character's fixed weekly schedule in Schedules may replace either result
    /// with a closer weekly occurrence.
    /// </summary>
    public Tuple<Slot, Slot, long> FindPreviousAndNextSlot(SocialSimulator.Data.Character c)
    {
        var currentTime = CurrentSimulation.CurrentTime.CurrentTime;
        var prev = long.MinValue;
        var next = long.MaxValue;

        // The position within the week, using a week of 7 × 24 × 60 × 60 = 604800 time units. The
        // fixed schedule repeats weekly, so all comparisons use this offset.
        var currentWeekTime = currentTime % (24L * 60 * 60 * 7);

        Slot prevSlot = null;
        Slot nextSlot = null;

        if (this.Scheduler.Schedule.ContainsKey(c))
        {
            var currentSlot = GetCurrentSlot(c, currentTime);
            if (currentSlot != null)
            {
                prevSlot = ScheduledSlotToSlot(currentSlot, c, currentTime);
                // Setting prev to long.MaxValue makes the current dynamic slot win outright,
                // because no weekly candidate can compare greater.
                prev = long.MaxValue;
            }

            var nextScheduleSlot = GetNextSlot(c, currentTime);
            if (nextScheduleSlot != null && nextScheduleSlot.Item2 != null)
            {
                // GetNextSlot's first item is an offset from now. Adding currentTime gives
                // ScheduledSlotToSlot the absolute time when the slot starts.
                nextSlot = ScheduledSlotToSlot(nextScheduleSlot.Item2, c, nextScheduleSlot.Item1 + currentTime);
                next = nextScheduleSlot.Item1;
            }
        }

        if (Schedules.ContainsKey(c))
        {
            foreach (var slot in Schedules[c].Slots)
            {
                var c2 = 0;
                // c2 is the position of day in FlaggedDaysOfWeek, used as the day offset into the
                // week. It advances for every flag, whether or not the slot runs on that day.
                foreach (var day in SocialSimulator.Data.FarmTime.FlaggedDaysOfWeek)
                {
                    if ((slot.DaysOfWeek & day) == day)
                    {
                        // The signed distance from now to this weekly occurrence. For example, an
                        // occurrence 3600 ahead of currentWeekTime gives rTime 3600: 3600 is the
                        // next candidate and 3600 - 604800 the previous one.
                        var rTime = slot.Time + (c2 * SocialSimulator.Data.FarmTime.TICKS_IN_DAY) - currentWeekTime;

                        // Negative distances wrap forward a week for the next candidate, and
                        // positive ones wrap back a week for the previous one. An occurrence
                        // exactly at now (0) counts as both next and previous.
                        var potentialNextSlotTime = rTime < 0 ? rTime + 7 * 24 * 60 * 60 : rTime;
                        var potentialPrevSlotTime = rTime > 0 ? rTime - 7 * 24 * 60 * 60 : rTime;

                        if (potentialNextSlotTime < next)
                        {
                            nextSlot = slot;
                            next = potentialNextSlotTime;
                        }

                        if (potentialPrevSlotTime > prev)
                        {
                            prevSlot = slot;
                            prev = potentialPrevSlotTime;
                        }
                    }
                    c2++;
                }
            }
        }

        // next is still long.MaxValue when no slot was found, and either slot may be null.
        return new Tuple<Slot, Slot, long>(prevSlot, nextSlot, next);
    }

    /// <summary>
    /// Plays the drop sound, shows the item in the drop overlay, then moves num items from reserved
    /// inventory into the player's inventory. The item must already be reserved. The sound and
    /// overlay entry come before that check, so they still happen when it throws.
    /// </summary>
    public void CollectItemDrop(SocialSimulator.Data.StaticItem item, int num = 1)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.ITEM_DROP);
        this.ItemDropOverlay.AddItem(item, num);

        // The reservation is reduced by num and removed only when it reaches exactly zero. A count
        // taken below zero stays in the dictionary.
        if (this._reservedInventory.ContainsKey(item))
        {
            this._reservedInventory[item] -= num;
            if (this._reservedInventory[item] == 0)
            {
                this._reservedInventory.Remove(item);
            }

            if (PlayerCharacter.Inventory.ContainsKey(item))
            {
                PlayerCharacter.Inventory[item] += num;
            }
            else
            {
                PlayerCharacter.Inventory[item] = num;
            }
        }
        else
        {
            throw new Exception("ReservedInventory doesn't have item trying to be removed");
        }
    }

    /// <summary>
    /// Returns whether a scene is open and the matching ShopHoursInfo. Hours are only enforced in
    /// demo mode or outside cutscenes, and never when IgnoreShopHours is set or the scene is in
    /// ScenesAlwaysAllowed. In those cases the scene is reported open. The first matching entry
    /// that is player-facing or kicking decides the result. Other matching entries only supply the
    /// returned info.
    /// </summary>
    private Tuple<bool, ShopHoursInfo> IsSceneOpen(string scene)
    {
        ShopHoursInfo InfoForCurentScene = null;
        // Boolean value is whether a scene is open

        if (FarmSceneManager.Singleton.DemoMode || CutsceneMode == CutsceneMode.NONE)
        {
            if (!IgnoreShopHours && !ScenesAlwaysAllowed.Contains(scene))
            {
                foreach (var hours in ConfigData.ShopHours.All)
                {
                    if (scene == hours.Scene)
                    {
                        // Entries that kick in demo mode or always kick report the scene closed
                        // without checking any time. Player-facing entries are checked against
                        // their hours.
                        if (FarmSceneManager.Singleton.DemoMode && hours.DemoAlwaysKicks || hours.PlayerFacing || hours.AlwaysKicks)
                        {
                            bool result = false;
                            if (FarmSceneManager.Singleton.DemoMode && hours.DemoAlwaysKicks)
                            {
                                return new Tuple<bool, ShopHoursInfo>(false, hours);
                            }
                            else if (hours.AlwaysKicks)
                            {
                                return new Tuple<bool, ShopHoursInfo>(false, hours);
                            }
                            else
                            {
                                if (ScenesAlwaysAllowed.Contains(scene))
                                    return new Tuple<bool, ShopHoursInfo>(true, hours);
                                var holiday = Instance.IsHoliday();

                                HolidayHours BHours = null;

                                // If several holiday entries match the current holiday, the last
                                // one wins because the loop does not stop.
                                foreach (var Hours in hours.HolidayHours)
                                {
                                    if (Hours.Holiday == holiday)
                                    {
                                        BHours = Hours;
                                    }
                                }

                                if (BHours != null)
                                {
                                    foreach (var segment in BHours.Frag)
                                    {
                                        var now = CurrentSimulation.CurrentTime.CurrentTime % SocialSimulator.Data.FarmTime.TICKS_IN_DAY;
                                        var day = CurrentSimulation.CurrentTime.GetDay();

                                        // Holiday fragments ignore days of the week. The day loop
                                        // only checks that today's index falls within the length
                                        // of FlaggedDaysOfWeek, so a same-day window opens when
                                        // start <= time of day < end.
                                        if (segment.Start < segment.End)
                                        {
                                            var i = 0;
                                            foreach (var d in SocialSimulator.Data.FarmTime.FlaggedDaysOfWeek)
                                            {
                                                if (day == i && segment.Start <= now && now < segment.End)
                                                {
                                                    result = true;
                                                    break;
                                                }
                                                i++;
                                            }
                                        }
                                        else
                                        {
                                            // A fragment with start >= end spans midnight. The
                                            // part from start to midnight opens it on the day it
                                            // begins.
                                            if (segment.Start <= now)
                                            {
                                                var i = 0;
                                                foreach (var d in SocialSimulator.Data.FarmTime.FlaggedDaysOfWeek)
                                                {
                                                    if (day == i && segment.Start <= now)
                                                    {
                                                        result = true;
                                                        break;
                                                    }
                                                    i++;
                                                }
                                            }
                                            if (now < segment.End)
                                            {
                                                // The after-midnight part starts counting at 1 and
                                                // wraps at 7, so today's index is paired with the
                                                // previous day's flag. In the holiday branch this
                                                // only matters for the index range.
                                                var i = 1;
                                                foreach (var d in SocialSimulator.Data.FarmTime.FlaggedDaysOfWeek)
                                                {
                                                    if (day == i && now < segment.End)
                                                    {
                                                        result = true;
                                                        break;
                                                    }
                                                    i++;
                                                    i %= 7;
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (hours.OpenOnHoliday || string.IsNullOrEmpty(holiday) || holiday == hours.Holiday)
                                {
                                    // Regular hours apply when there is no holiday, the shop opens
                                    // on holidays, or the holiday is the shop's own. Otherwise
                                    // result stays false and the scene is closed.
                                    foreach (var segment in hours.Fragments)
                                    {
                                        var now = CurrentSimulation.CurrentTime.CurrentTime % SocialSimulator.Data.FarmTime.TICKS_IN_DAY;
                                        var day = CurrentSimulation.CurrentTime.GetDay();

                                        if (segment.Start < segment.End)
                                        {
                                            var i = 0;
                                            foreach (var d in SocialSimulator.Data.FarmTime.FlaggedDaysOfWeek)
                                            {
                                                // A same-day fragment is open when today's day flag
                                                // is in segment.Days and the time of day lies in
                                                // [Start, End).
                                                if (day == i && (segment.Days & d) == d && segment.Start <= now && now < segment.End)
                                                {
                                                    result = true;
                                                    break;
                                                }
                                                i++;
                                            }
                                        }
                                        else
                                        {
                                            if (segment.Start <= now)
                                            {
                                                var i = 0;
                                                foreach (var d in SocialSimulator.Data.FarmTime.FlaggedDaysOfWeek)
                                                {
                                                    if (day == i && (segment.Days & d) == d && segment.Start <= now)
                                                    {
                                                        result = true;
                                                        break;
                                                    }
                                                    i++;
                                                }
                                            }

                                            if (now < segment.End)
                                            {
                                                var i = 1;
                                                // Pairs day index i with the flag of the previous
                                                // day, so early-morning hours belong to the day the
                                                // fragment started. For example, a 22:00–02:00
                                                // fragment flagged only for the day at index 0 is
                                                // open at 01:00 on day index 1.
                                                foreach (var d in SocialSimulator.Data.FarmTime.FlaggedDaysOfWeek)
                                                {
                                                    if (day == i && (segment.Days & d) == d && now < segment.End)
                                                    {
                                                        result = true;
                                                        break;
                                                    }
                                                    i++;
                                                    i %= 7;
                                                }
                                            }
                                        }
                                    }
                                }

                                if (result)
                                {
                                    return new Tuple<bool, ShopHoursInfo>(true, hours);
                                }
                                else
                                {
                                    return new Tuple<bool, ShopHoursInfo>(false, hours);
                                }
                            }
                        }
                    }

                    // Entries that neither kick nor face the player only record info, and the last
                    // such match is returned. Any player-facing or kicking match has already
                    // returned above.
                    if (scene == hours.Scene)
                    {
                        InfoForCurentScene = hours;
                    }
                }
            }
        }

        // Reached when hours are not enforced or no deciding entry matched. The scene counts as
        // open, and the info may be null.
        return new Tuple<bool, ShopHoursInfo>(true, InfoForCurentScene);
    }

    /// <summary>
    /// Starts building placement by entering PLACEMENT mode. Calls are ignored unless no cutscene
    /// is active. The preview item, the player's position and scene, the completion callback and
    /// whether to open the building afterwards are stored, and Placed is reset before the placement
    /// scene is shown.
    /// </summary>
    public void PlaceBuilding(SocialSimulator.Data.BaseItem buildingItem, Action<SocialSimulator.Data.Entity> onComplete, bool openAfterPlaced)
    {
        if (CutsceneMode == CutsceneMode.NONE)
        {
            // Remembers the first character with an open speech bubble so the conversation can be
            // tied back after the mode ends.
            if (_speechBubbles.Count > 0)
            {
                this.BeforeTalkedTo = _speechBubbles.First().Key;
            }

            CutsceneMode = CutsceneMode.PLACEMENT;

            PreviewItem = new SocialSimulator.Data.StaticItem(buildingItem);

            foreach (var obj in HUD)
            {
                obj.SetActive(false);
            }

            var player = GameObject.Find("Player");

            BeforePreviewLocation = player.transform.position;
            BeforePreviewScene = _currentScene;
            OpenAfterPlaced = openAfterPlaced;
            AfterPlaced = onComplete;
            Placed = false;

            // If the player is already in the placement scene, the player's visible sprites are
            // hidden in place instead of reloading. Only sprites that were enabled are recorded in
            // _hiddenSprites.
            if (_currentScene == "Section_02")
            {
                foreach (var r in player.GetComponentsInChildren<SpriteRenderer>())
                {
                    if (r.enabled)
                    {
                        r.enabled = false;
                        _hiddenSprites.Add(r);
                    }
                }
            }
            else
            {
                LoadScene("Section_02");
            }
        }
    }

    /// <summary>
    /// Enters TAILOR mode and loads the tailor scene, storing the player's position and scene so
    /// they can be returned to. Calls are ignored unless no cutscene is active.
    /// </summary>
    public void OpenTailorScreen()
    {
        if (CutsceneMode == CutsceneMode.NONE)
        {
            if (_speechBubbles.Count > 0)
            {
                BeforeTalkedTo = _speechBubbles.First().Key;
            }

            // Clears any animation left on the current cutscene before switching modes.
            if (CurrentCutscene != null && CurrentCutscene.Animation != null)
            {
                CurrentCutscene.Animation.Clear();
            }

            CutsceneMode = CutsceneMode.TAILOR;

            foreach (var obj in HUD)
            {
                obj.SetActive(false);
            }

            var player = GameObject.Find("Player");

            BeforePreviewLocation = player.transform.position;
            BeforePreviewScene = _currentScene;

            LoadScene("TailorShop");
        }
    }

    /// <summary>
    /// Opens the new-you screen for a character using the same TAILOR cutscene mode as the tailor,
    /// but loads a different scene.
    /// </summary>
    public void OpenNewYouScreen(SocialSimulator.Data.Character c)
    {
        // NewYouCharacter is assigned even when a cutscene is active and the screen does not open.
        NewYouCharacter = c;
        if (CutsceneMode == CutsceneMode.NONE)
        {
            if (_speechBubbles.Count > 0)
            {
                BeforeTalkedTo = _speechBubbles.First().Key;
            }

            if (CurrentCutscene != null && CurrentCutscene.Animation != null)
            {
                CurrentCutscene.Animation.Clear();
            }

            this.CutsceneMode = CutsceneMode.TAILOR;

            foreach (var obj in HUD)
            {
                obj.SetActive(false);
            }

            var player = GameObject.Find("Player");

            this.BeforePreviewLocation = player.transform.position;
            this.BeforePreviewScene = _currentScene;

            LoadScene("NewYou");
        }
    }

    /// <summary>
    /// Shows the character chooser with the given characters and stores the callback that
    /// CloseCharacterChooser will invoke. The chooser's grandparent object is what gets shown and
    /// hidden.
    /// </summary>
    public void OpenCharacterChooser(List<SocialSimulator.Data.Character> characters, Action<SocialSimulator.Data.Character> callback)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        CharacterChooser.Initialize(characters);
        CharacterChooser.transform.parent.parent.gameObject.SetActive(true);
        _openCharacterChooserCallback = callback;
        MenuOpen = true;
    }

    /// <summary>
    /// Closes the chooser and reports the choice to the stored callback. A null character means the
    /// menu was closed without a pick and plays the close sound instead of the select sound.
    /// OpenCharacterChooser must have run first so the callback is set.
    /// </summary>
    public void CloseCharacterChooser(SocialSimulator.Data.Character c = null)
    {
        if (c == null)
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
        }
        else
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        }
        CharacterChooser.transform.parent.parent.gameObject.SetActive(false);
        // The callback runs before MenuOpen is cleared, so it still sees the menu as open.
        _openCharacterChooserCallback(c);
        MenuOpen = false;
    }

    /// <summary>
    /// Start time of a profession slot, shifted by GetEarlyTime's trait rules.
    /// </summary>
    public long GetStartTime(SocialSimulator.Data.Character c, ProfessionSlot s)
    {
        return GetEarlyTime(c, s.StartTimeEarly, s.StartTime, s.StartTimeLate);
    }

    /// <summary>
    /// End time of a profession slot, shifted by GetLateTime's trait rules, which use different
    /// trait pairs than the start time.
    /// </summary>
    public long GetEndTime(SocialSimulator.Data.Character c, ProfessionSlot s)
    {
        return GetLateTime(c, s.EndTimeEarly, s.EndTime, s.EndTimeLate);
    }

    /// <summary>
    /// Chooses among three times by trait pairs that must appear without the opposing traits.
    /// Diligent with Early Bird selects early. Lazy with Insomniac selects late. Every other
    /// combination, and characters with no traits entry, get normal. A zero early or late value
    /// means no alternative and falls back to normal.
    /// </summary>
    public long GetEarlyTime(SocialSimulator.Data.Character c, long early, long normal, long late)
    {
        if (Traits.ContainsKey(c))
        {
            var traits = Traits[c];
            var hasLazy = traits.Contains("Lazy");
            var hasDiligent = traits.Contains("Diligent");
            var hasEarlyBird = traits.Contains("Early Bird");
            var hasInsomniac = traits.Contains("Insomniac");

            if (Traits.ContainsKey(c))
            {
                // Each combination requires exactly its two traits and neither of the other two,
                // so a character with Diligent, Early Bird and Lazy gets the normal time.
                var earlyBirds = hasDiligent && hasEarlyBird && !hasLazy && !hasInsomniac;
                var insomniacs = hasLazy && hasInsomniac && !hasDiligent && !hasEarlyBird;
                if (early != 0 && earlyBirds)
                {
                    return early;
                }
                else if (late != 0 && insomniacs)
                {
                    return late;
                }
            }
        }

        return normal;
    }

    /// <summary>
    /// Counterpart of GetEarlyTime for end times. Diligent with Insomniac selects early, Lazy with
    /// Early Bird selects late, otherwise normal. For example, a Lazy Early Bird starts at the
    /// normal start time but ends at EndTimeLate when that value is non-zero.
    /// </summary>
    public long GetLateTime(SocialSimulator.Data.Character c, long early, long normal, long late)
    {
        if (Traits.ContainsKey(c))
        {
            var traits = Traits[c];
            var hasLazy = traits.Contains("Lazy");
            var hasDiligent = traits.Contains("Diligent");
            var hasEarlyBird = traits.Contains("Early Bird");
            var hasInsomniac = traits.Contains("Insomniac");

            if (Traits.ContainsKey(c))
            {
                // Early is chosen only with Diligent and Insomniac and late only with Lazy and
                // Early Bird, each without the other two traits. Zero values again fall back to
                // normal.
                var diligentInsomniacs = hasDiligent && hasInsomniac && !hasEarlyBird && !hasLazy;
                var lazyEarlyBirds = hasLazy && hasEarlyBird && !hasDiligent && !hasInsomniac;
                if (early != 0 && diligentInsomniacs)
                {
                    return early;
                }
                else if (late != 0 && lazyEarlyBirds)
                {
                    return late;
                }
            }
        }

        return normal;
    }
}
