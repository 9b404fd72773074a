/*
 * Rebuilds where every scheduled character stands, and what it does next, whenever the scene or
 * time is reset; it also closes the building menu and resumes the dialogue. Placement first clears
 * the shared slot, move and reservation tables and destroys the spawned character objects. For
 * each scheduled character it then finds the current and next schedule slots and picks a spawn
 * point, reserving it so later characters in the same pass avoid it. The character is then either
 * put partway along a walk already under way or given a queued departure in NextMove. Birds are
 * then respawned for the time of day, and the follow-ghost quest's ghost is created before the
 * loop and placed after it; the atlas Simulating flag is forced on throughout and restored at the
 * end.
 */
using Humanizer;
using Newtonsoft.Json;

using SocialSimulator;
using SocialSimulator.Data;

using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using TMPro;

using KeyValuePair = System.Collections.Generic.KeyValuePair<string, System.Collections.Generic.Dictionary<string, UnityDestination>>;
using static SimpleSchedule;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Hides the menu and, when the overlay stays up, returns the conversation to the character
    /// spoken to: a confirmation if the build or upgrade went through, otherwise the follow-up
    /// prompt.
    /// </summary>
    public void CloseBuildingMenu(bool showOverlay = true, bool actionCompleted = false)
    {
        MenuOpen = false;
        BuildingMenu.gameObject.SetActive(false);
        Overlay.SetActive(showOverlay);
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);

        // With showOverlay false the dialogue is left as it is and BeforeTalkedTo is kept for a
        // later close.
        if (showOverlay)
        {
            // An open bubble is reused and its text replaced rather than adding a second one; its
            // key supplies the name tags for the confirmation text.
            if (_speechBubbles.Count > 0)
            {
                if (actionCompleted)
                {
                    _speechBubbles.First().Value.UpdateButtons();
                    _speechBubbles.First().Value.SetTextWithName(GetLocalizedUIStringWithTags("Dialogue - Build or Upgrade Building Confirmation", _speechBubbles.First().Key));
                }
                else
                {
                    _speechBubbles.First().Value.SetTextWithName(GetLocalizedUIString("Dialogue - Anything Else"));
                }

                // Cleared so a later close does not speak for the same character again.
                BeforeTalkedTo = null;
            }
            else if (BeforeTalkedTo != null)
            {
                // No bubble is open, so a new talk bubble is raised over the character remembered
                // from before the menu opened.
                if (actionCompleted)
                {
                    AddSpeechBubble(BeforeTalkedTo, GetLocalizedUIStringWithTags("Dialogue - Build or Upgrade Building Confirmation", BeforeTalkedTo), SpeechBubbleType.TALK);
                }
                else
                {
                    AddSpeechBubble(BeforeTalkedTo, GetLocalizedUIString("Dialogue - Anything Else"), SpeechBubbleType.TALK);
                }

                BeforeTalkedTo = null;
            }
        }
    }
    /// <summary>
    /// Places every scheduled character from scratch for the current time: it picks a spawn point
    /// from the current slot and sets up either an in-progress walk or a timed NextMove toward the
    /// next slot. It also respawns birds and the quest ghost. Calling it again discards all earlier
    /// placement, because every table it fills is cleared first.
    /// </summary>
    public void SetNPCsToScheduledAreas()
    {
        // The ghost is only made while its quest is open, before its disappear time of day, and
        // when none exists yet, so repeated calls never make a second one.
        if (FollowGhostQuest.Quest != null && FollowGhostQuest.Quest.Status != QuestStatus.COMPLETED && CurrentSimulation.CurrentTime.GetTimeOfDay() < ConfigData.FollowGhostQuestInfo.DisappearTime && FollowGhostQuest.Ghost == null)
        {
            Character newCharacter = CreateFromStartingCharacter(ConfigData.FollowGhostQuestInfo.Ghost);
            // Dropping the ghost from both schedule tables keeps the placement loop below from
            // moving it, unless the scheduler or the pirate list still holds it.
            CurrentSimulation.SimpleScheduleBills.Remove(newCharacter);
            Schedules.Remove(newCharacter);
            Tags[newCharacter].Add("Ghost");
            newCharacter.LivesOff = true;
            newCharacter.Location = new UnityLocation()
            { 
                First = _atlas.DestinationsBySceneAndName[ConfigData.FollowGhostQuestInfo.StartScene][ConfigData.FollowGhostQuestInfo.StartLocation], 
                Scene = ConfigData.FollowGhostQuestInfo.StartScene 
            };
            // The traits are copied into a fresh array of the configured length instead of sharing
            // the configured array.
            Traits[newCharacter] = new string[ConfigData.FollowGhostQuestInfo.Ghost.Traits.Length];
            for(int i = 0; i < Traits[newCharacter].Length && i < ConfigData.FollowGhostQuestInfo.Ghost.Traits.Length; i++)
            {
                Traits[newCharacter][i] = ConfigData.FollowGhostQuestInfo.Ghost.Traits[i];
            }

            FollowGhostQuest.Ghost = newCharacter;
        }

        // The previous Simulating value is saved so that the flag can be forced on for the
        // placement work and put back at the end.
        bool simulating = false;
        if (_atlas != null)
        {
            simulating = _atlas.Simulating;
            if (!_atlas.Simulating)
                _atlas.Simulating = true;
        }

        // Reservations only cover this pass, so a spot reserved by an earlier call does not block
        // anyone now.
        ReservedLocations.Clear();
        CurrentSlot.Clear();
        NextSlot.Clear();
        NextMove.Clear();

        if (_charactersPreviousScene != null)
            _charactersPreviousScene.Clear();
        else
            _charactersPreviousScene = new Dictionary<Character, string>();

        // Tasks are cleared before the objects are destroyed, so no character keeps a task tied to
        // a removed object.
        foreach (KeyValuePair<Character, GameObject> characterPrefabPair in _charactersPrefab)
        {
            characterPrefabPair.Key.CurrentTask = null;
            Destroy(characterPrefabPair.Value);
        }
        _charactersPrefab.Clear();
        _walkingScripts.Clear();

        // The player's nav agent survives the reset; every other character's agent is dropped.
        var keepNavAgent = _navAgents.ContainsKey(PlayerCharacter) ? _navAgents[PlayerCharacter] : null;
        _navAgents.Clear();
        if (keepNavAgent != null)
            _navAgents[PlayerCharacter] = keepNavAgent;

        foreach (var character in CurrentSimulation.Characters)
        {
            // Characters with no simple schedule, no scheduler entry and no pirate entry are left
            // where they are.
            if (!Schedules.ContainsKey(character) && (Scheduler == null || !Scheduler.Schedule.ContainsKey(character)) && !CurrentSimulation.PirateBills.Contains(character))
                continue;

            var currentTime2 = CurrentSimulation.CurrentTime;
            // The scheduler is created on first need and recalculated for the current time on each
            // pass of the loop.
            if (Scheduler == null)
                Scheduler = new Scheduler();
            Scheduler.CalculateSchedule(currentTime2.CurrentTime);
            character.CancelTask();
            // Item1 is the slot in effect now and Item2 the one after. Item3 is used below as an
            // offset that is added to the current time to give when the next slot starts.
            var slots = FindPreviousAndNextSlot(character);

            UnityDestination spawn;
            int walkTypeOverride = -1;
            Slot currentSlot = slots.Item1;
            Slot nextSlot = slots.Item2;

            // With no current slot the character starts in its house's bed; a character without a
            // house gets no location.
            if (currentSlot == null)
            {
                if (CharacterToHouses.ContainsKey(character))
                {
                    var house = CharacterToHouses[character];
                    spawn = _atlas.DestinationsBySceneAndName[house.BedScene][house.BedLocation];
                }
                else
                {
                    spawn = null;
                }
            }
            else if (currentSlot.Type == SlotType.LOCATION || currentSlot.Type == SlotType.WANDER)
            {
                // First throws if the scene or location name is missing from the atlas, so a bad
                // slot name stops the whole placement.
                var scene = _atlas.DestinationsBySceneAndName.First(sceneName => sceneName.Key == currentSlot.Scene);
                var location = scene.Value.First(locationName => locationName.Key == currentSlot.Location);
                spawn = _atlas.DestinationsBySceneAndName[scene.Key][location.Key];
            }
            else if (currentSlot.Type == SlotType.LOCATION_GROUP)
            {
                // A group slot spreads characters over the group's spots, preferring spots no one
                // has reserved in this pass.
                var firstGroup = ConfigData.LocationGroups.Groups.First(group => group.Name == currentSlot.Group);
                if (firstGroup == null)
                    throw new Exception("Could not find location group: " + currentSlot.Group);
                List<UnityDestination> destinations = new List<UnityDestination>();
                // Scenes and Locations are read as parallel arrays, so entry i of one pairs with
                // entry i of the other.
                for (int sceneIndex = 0; sceneIndex < firstGroup.Scenes.Length; sceneIndex++)
                {
                    var scene = _atlas.DestinationsBySceneAndName.First(sceneName => sceneName.Key == firstGroup.Scenes[sceneIndex]);
                    var location = scene.Value.First(locationName => locationName.Key == firstGroup.Locations[sceneIndex]);
                    var destination = _atlas.DestinationsBySceneAndName[scene.Key][location.Key];
                    if (!ReservedLocations.Contains(destination))
                        destinations.Add(destination);
                }
                // For example, a group of three spots with two reserved leaves one candidate, and
                // that spot is the one chosen.
                if (destinations.Count > 0)
                {
                    var t = r.Next(destinations.Count);
                    spawn = destinations[t];
                }
                else
                {
                    // When every spot is taken, one is chosen from the whole group, so two
                    // characters can share a spot.
                    Debug.LogWarning("Could not find open space in: " + firstGroup.Name);
                    var rIndex = r.Next(firstGroup.Scenes.Length);
                    var scene = _atlas.DestinationsBySceneAndName.First(sceneName => sceneName.Key == firstGroup.Scenes[rIndex]);
                    var location = scene.Value.First(locationName => locationName.Key == firstGroup.Locations[rIndex]);
                    spawn = _atlas.DestinationsBySceneAndName[scene.Key][location.Key];

                }
            }
            else
            {
                throw new Exception("SlotType unknown");
            }


            UnityLocation unityLocation = null;
            // A null spawn leaves the character with a null Location, which takes it out of the
            // world for now.
            if (spawn != null)
            {
                unityLocation = new UnityLocation()
                {
                    Scene = spawn.Scene,
                    First = spawn,
                    LastKnownLocation = new SerializableVector3(spawn.Position)
                };
                // Reserving the spawn steers later characters in this loop away from the same
                // spot.
                ReservedLocations.Add(spawn);
            }

            character.Location = unityLocation;

            // Characters with no current slot skip this block; CurrentSlot and NextSlot get no
            // entry for them.
            if (currentSlot != null)
            {
                CurrentSlot[character] = currentSlot;
                NextSlot[character] = nextSlot;
                if (nextSlot != null)
                {
                    UnityDestination moveDestination = null;
                    // Every queued move to the next slot carries that slot's walk override.
                    walkTypeOverride = nextSlot.WalkOverride;

                    // nextSoonness is only set for a wander next slot and stays 0 for every other
                    // type.
                    long nextSoonness = 0;
                    try
                    {
                        if (nextSlot.Type == SlotType.LOCATION)
                        {
                            var scene = _atlas.DestinationsBySceneAndName.First(sceneName => sceneName.Key == nextSlot.Scene);
                            var location = scene.Value.First(locationName => locationName.Key == nextSlot.Location);
                            moveDestination = _atlas.DestinationsBySceneAndName[scene.Key][location.Key];
                        }
                        else if (nextSlot.Type == SlotType.LOCATION_GROUP)
                        {
                            var firstGroup = ConfigData.LocationGroups.Groups.First(group => group.Name == nextSlot.Group);
                            if (firstGroup == null)
                                throw new Exception("Could not find location group: " + nextSlot.Group);
                            List<UnityDestination> destinations = new List<UnityDestination>();
                            for (int sceneIndex = 0; sceneIndex < firstGroup.Scenes.Length; sceneIndex++)
                            {
                                var scene = _atlas.DestinationsBySceneAndName.First(sceneName => sceneName.Key == firstGroup.Scenes[sceneIndex]);
                                var location = scene.Value.First(locationName => locationName.Key == firstGroup.Locations[sceneIndex]);
                                var destination = _atlas.DestinationsBySceneAndName[scene.Key][location.Key];
                                if (!ReservedLocations.Contains(destination))
                                    destinations.Add(destination);
                            }
                            if (destinations.Count > 0)
                            {
                                var t = r.Next(destinations.Count);
                                moveDestination = destinations[t];
                            }
                            else
                            {
                                Debug.LogWarning("Could not find open space in: " + firstGroup.Name);
                                var rIndex = r.Next(firstGroup.Scenes.Length);
                                var scene = _atlas.DestinationsBySceneAndName.First(sceneName => sceneName.Key == firstGroup.Scenes[rIndex]);
                                var location = scene.Value.First(locationName => locationName.Key == firstGroup.Locations[rIndex]);
                                moveDestination = _atlas.DestinationsBySceneAndName[scene.Key][location.Key];

                            }
                        }
                        else if (nextSlot.Type == SlotType.WANDER)
                        {
                            // For a wander slot the walk target comes from the slot after it, and
                            // nextSoonness is the length of the next slot, measured as Finish
                            // minus Start.
                            var scene = _atlas.DestinationsBySceneAndName.First(sceneName => sceneName.Key == nextSlot.Scene);
                            var location = scene.Value.First(locationName => locationName.Key == nextSlot.Location);
                            var nextNextSlot = GetNextSlot(character, currentTime2.CurrentTime);
                            var destinations = GetNextSlot(character, slots.Item3 + CurrentSimulation.CurrentTime.CurrentTime).Item2.Destinations(character);
                            moveDestination = destinations != null && destinations.Item1 != null && destinations.Item1.Length > 0 ? destinations.Item1[0] : null;
                            nextSoonness = nextNextSlot.Item2.Finish - nextNextSlot.Item2.Start;
                        }
                        else
                        {
                            throw new Exception("SlotType unknown");
                        }
                    }
                    catch (Exception e)
                    {
                        // The failing slot's scene and location are logged, then the exception is
                        // thrown again, so placement still stops.
                        Debug.LogWarning("Could not find location " + nextSlot.Scene + ", " + nextSlot.Location);
                        throw e;
                    }


                    // Wandering on either side means the walk is timed against the neighbouring
                    // fixed slots rather than against this pair alone.
                    if (currentSlot.Type == SlotType.WANDER || nextSlot.Type == SlotType.WANDER)
                    {
                        // When the character is wandering now, the current slot itself serves as
                        // the leg, with zero time until it starts; otherwise the leg is the
                        // upcoming slot.
                        var next = currentSlot.Type == SlotType.WANDER ? new Tuple<long, ScheduleSlot>(0, GetCurrentSlot(character, currentTime2.CurrentTime)) : GetNextSlot(character, currentTime2.CurrentTime);
                        var nextNext = currentSlot.Type == SlotType.WANDER ? GetNextSlot(character, currentTime2.CurrentTime) : GetNextSlot(character, slots.Item3 + CurrentSimulation.CurrentTime.CurrentTime);
                        // when is the time until the slot after the leg, counted from now; Item3
                        // is added when that slot lies beyond the next one.
                        var when = nextNext.Item1;
                        if (currentSlot.Type != SlotType.WANDER)
                            when += slots.Item3;
                        var destinations = nextNext.Item2.Destinations(character);
                        UnityDestination whereNext = destinations != null && destinations.Item1 != null && destinations.Item1.Length > 0 ? nextNext.Item2.Destinations(character).Item1[0] : null;
                        var last = GetPreviousSlot(character, currentTime2.CurrentTime);
                        // A wandering character sets out from the first destination of the
                        // previous slot, or from its spawn if that slot has none.
                        UnityDestination whereNow = currentSlot.Type == SlotType.WANDER ? last.Item2.Destinations(character) != null ? last.Item2.Destinations(character).Item1[0] : spawn : spawn;
                        if (whereNext == null)
                        {
                            // Wandering with nowhere to go next, the character is taken out of the
                            // world instead of being placed.
                            if (currentSlot.Type == SlotType.WANDER)
                            {
                                character.CancelTask();
                                character.Location = null;
                            }
                        }
                        else
                        {
                            // Path distance is divided by the base speed to give travel time in
                            // ticks.
                            var distance = (long)(_atlas.Distance(whereNow, whereNext, character.Allowances).Item1 / Character.BaseMoveSpeedPerTick);
                            // The walk counts as under way when wandering now, or when the trip
                            // takes longer than the time left before the leg starts.
                            if (currentSlot.Type == SlotType.WANDER || distance > next.Item1)
                            {
                                // duration is how far into the walk the character should already
                                // be, made of the travel time plus the leg's length minus when.
                                var duration = distance + next.Item2.Finish - next.Item2.Start - when;
                                UnityLocation location = new UnityLocation()
                                {
                                    Scene = whereNow.Scene,
                                    First = whereNow,
                                    LastKnownLocation = new SerializableVector3(whereNow.Position)
                                };
                                character.Location = location;
                                character.SetStat("WalkTypeOverride", nextSlot.WalkOverride);
                                character.CurrentTask = new CurrentTask()
                                {
                                    BaseTask = BaseTask.Move,
                                    Destination = moveDestination,
                                    Status = new Dictionary<string, string>(),
                                    TargetEntity = null,
                                    Targets = new Dictionary<int, Item>()
                                };
                                _atlas.StartTravel(location, moveDestination, character.Allowances);
                                // The walk is stretched over the leg's length. For example, a
                                // 100-tick trip with a 300-tick slot gives 100 / 400, so a quarter
                                // of the base speed.
                                character.CharacterSpeed = (float)distance / (distance + next.Item2.Finish - next.Item2.Start) * Character.BaseMoveSpeedPerTick;
                                // Move advances the character along the path by the ground already
                                // covered, so it appears mid-walk.
                                _atlas.Move(location, moveDestination, duration * character.CharacterSpeed, character.Allowances);
                            }
                            else
                            {
                                // There is time left, so a departure is queued that arrives as the
                                // next slot begins.
                                NextSlot[character] = nextSlot;
                                var toSpawnTravelTime = (long)(_atlas.Distance(character.Location, moveDestination, character.Allowances).Item1 / Character.BaseMoveSpeedPerTick);
                                var whenTo = slots.Item3;
                                // A zero travel time is raised to 1, so the speed fraction stays
                                // defined. With nextSoonness 0 it becomes 1 / 1, which is the full
                                // base speed.
                                if (toSpawnTravelTime == 0)
                                    toSpawnTravelTime = 1;
                                NextMove[character] = new Tuple<long, UnityDestination, int, float>
                                    (whenTo - toSpawnTravelTime + CurrentSimulation.CurrentTime.CurrentTime, moveDestination, walkTypeOverride, (float)toSpawnTravelTime / (toSpawnTravelTime + nextSoonness) * Character.BaseMoveSpeedPerTick);
                                ReservedLocations.Add(moveDestination);
                            }
                        }
                    }
                    else
                    {
                        // Both slots are fixed places, so only the trip from the spawn to the next
                        // slot's spot matters.
                        var toSpawnTravelTime = (long)(_atlas.Distance(character.Location, moveDestination, character.Allowances).Item1 / Character.BaseMoveSpeedPerTick);

                        var next = slots.Item3;
                        // A negative margin means the character should have left already and is
                        // placed on the road.
                        if (next - toSpawnTravelTime < 0)
                        {
                            // For example, a 50-tick trip with the next slot 20 ticks away means
                            // 30 ticks of walking already done at base speed.
                            var duration = toSpawnTravelTime - next;
                            character.SetStat("WalkTypeOverride", nextSlot.WalkOverride);
                            character.CurrentTask = new CurrentTask()
                            {
                                BaseTask = BaseTask.Move,
                                Destination = moveDestination,
                                Status = new Dictionary<string, string>(),
                                TargetEntity = null,
                                Targets = new Dictionary<int, Item>()
                            };
                            character.CharacterSpeed = Character.BaseMoveSpeedPerTick;
                            // The move starts from the spawn location, not from a destination
                            // chosen later.
                            _atlas.StartTravel(unityLocation, moveDestination, character.Allowances);
                            _atlas.Move(unityLocation, moveDestination, duration * Character.BaseMoveSpeedPerTick, character.Allowances);
                            // The slot walked to is the current one, as for a queued move under
                            // way, and the move after it is queued from the arrival.
                            CurrentSlot[character] = nextSlot;
                            QueueNextMove(character, moveDestination, CurrentSimulation.CurrentTime.CurrentTime + next);
                        }
                        else
                        {
                            // The character stays at its spawn until its departure, so that spot
                            // stays reserved.
                            ReservedLocations.Add(spawn);
                            // A group slot with a minimum time between moves may first hop to
                            // another spot in the same group before it leaves for the next slot.
                            if (CurrentSlot[character].Type == SlotType.LOCATION_GROUP && CurrentSlot[character].MinTimeBetweenMoves != -1)
                            {
                                // The wait is at least MinTimeBetweenMoves and can reach up toward
                                // MaxTimeBetweenMoves.
                                var timeBetweenMoves = CurrentSlot[character].MinTimeBetweenMoves + r.Next((int)(CurrentSlot[character].MaxTimeBetweenMoves - CurrentSlot[character].MinTimeBetweenMoves));
                                var group = ConfigData.LocationGroups.Groups.First(group => group.Name == CurrentSlot[character].Group);
                                UnityDestination insideDestination;
                                List<UnityDestination> destinations = new List<UnityDestination>();
                                for (int i = 0; i < group.Scenes.Length; i++)
                                {
                                    // Unlike the lookups above, this reads the atlas by index
                                    // directly, so a missing name throws KeyNotFoundException.
                                    var destination = _atlas.DestinationsBySceneAndName[group.Scenes[i]][group.Locations[i]];
                                    if (!ReservedLocations.Contains(destination))
                                        destinations.Add(destination);
                                }
                                if (destinations.Count > 0)
                                {
                                    var t = r.Next(destinations.Count);
                                    insideDestination = destinations[t];
                                }
                                else
                                {
                                    Debug.LogWarning("Could not find open space in: " + group.Name);
                                    var rIndex = r.Next(group.Scenes.Length);
                                    insideDestination = _atlas.DestinationsBySceneAndName[group.Scenes[rIndex]][group.Locations[rIndex]];
                                }

                                var offToInsideTime = (long)(_atlas.Distance(character.Location, insideDestination, character.Allowances).Item1 / Character.BaseMoveSpeedPerTick);
                                var insideToNextLocationTime = (long)(_atlas.Distance(insideDestination, moveDestination, character.Allowances).Item1 / Character.BaseMoveSpeedPerTick);
                                // The hop is only taken if the walk in, the wait and the walk on
                                // all fit before the next slot. For example, 40 + 60 + 300 against
                                // 600 ticks leaves 200, so the hop is queued.
                                if (next - (offToInsideTime + insideToNextLocationTime + timeBetweenMoves) > 0)
                                {
                                    NextMove[character] = new Tuple<long, UnityDestination, int, float>(timeBetweenMoves + CurrentSimulation.CurrentTime.CurrentTime, insideDestination, CurrentSlot[character].WalkOverride, 0);
                                    // Keeping the current slot as the next one means arriving at
                                    // the inside spot starts another round of the same slot.
                                    NextSlot[character] = currentSlot;
                                    ReservedLocations.Add(insideDestination);
                                }
                                else
                                {
                                    NextSlot[character] = nextSlot;
                                    // With no room for a hop, the departure is timed so the
                                    // character arrives just as the next slot starts.
                                    NextMove[character] = new Tuple<long, UnityDestination, int, float>(next - toSpawnTravelTime + CurrentSimulation.CurrentTime.CurrentTime, moveDestination, walkTypeOverride, 0);
                                    ReservedLocations.Add(moveDestination);
                                }
                            }
                            else
                            {
                                NextSlot[character] = nextSlot;
                                // The walk leaves no earlier than the end of the gathering it leaves.
                                ScheduleSlot hours = Scheduler.Schedule.ContainsKey(character) ? Gathering(GetCurrentSlot(character, CurrentSimulation.CurrentTime.CurrentTime)) : null;
                                // For example, a next slot 100 ticks away with a 30-tick trip
                                // gives 70. A gathering that finishes at time of day 600 when it
                                // is now 550 gives 50, so the walk leaves in 70 ticks.
                                NextMove[character] = new Tuple<long, UnityDestination, int, float>(Math.Max(next - toSpawnTravelTime, hours != null ? hours.Finish - CurrentSimulation.CurrentTime.GetTimeOfDay() : 0) + CurrentSimulation.CurrentTime.CurrentTime, moveDestination, walkTypeOverride, 0);
                                ReservedLocations.Add(moveDestination);
                            }
                        }
                    }

                }
                else
                {
                    // The last slot of the schedule only records when it ends, with no destination
                    // to walk to.
                    NextSlot[character] = nextSlot;
                    NextMove[character] = new Tuple<long, UnityDestination, int, float>(slots.Item3 + CurrentSimulation.CurrentTime.CurrentTime, null, walkTypeOverride, 0);
                }
            }
            // A character between two slots (up before the day's first) sets off from home for
            // the next one as a queued move does.
            else if (nextSlot != null && spawn != null)
            {
                // The departure is queued from the current time, with no starting destination.
                QueueNextMove(character, null, CurrentSimulation.CurrentTime.CurrentTime);
            }
        }

        // Restores the Simulating flag saved before the loop, whether or not the method set it.
        if (_atlas != null)
            _atlas.Simulating = simulating;

        // Unity objects that are already destroyed test as false, so only live birds are
        // destroyed.
        foreach (Tuple<int, int, int, FlyingBird> tuple in _birds)
        {
            if (tuple.Item4)
            {
                DestroyImmediate(tuple.Item4.gameObject);
            }
        }
        _birds.Clear();
        // While the scene unloads, no new birds are spawned and LastBird keeps its old value.
        if (!UnloadingScene)
        {
            int time = CurrentSimulation.CurrentTime.GetTimeOfDay();
            // Recording the time of day as the last bird time lets the bird controller carry on
            // from this moment.
            BirdController.LastBird = time;
            for (int i = 0; i < BirdController.BirdSchedule.Length; ++i)
            {
                var iSchedule = BirdController.BirdSchedule[i];
                // The loops stop at the shorter of the bird schedule and the subgroup arrays, so a
                // schedule entry without a matching subgroup is ignored.
                for (int j = 0; iSchedule != null && j < iSchedule.Length && i < BirdController.SubGroups.Length && j < BirdController.SubGroups[i].Length; ++j)
                {
                    // A subgroup is tied to the scene of its first perch; subgroups in other
                    // scenes are skipped.
                    if (BirdController.SubGroups[i][j][0].Scene != _currentScene)
                        continue;
                    var jSchedule = iSchedule[j];
                    foreach (var slot in jSchedule)
                    {
                        // Both ends of a slot are excluded, so a bird whose slot starts exactly
                        // now is not spawned.
                        if (slot.Item1 < time && time < slot.Item2)
                        {
                            for (int k = 0; k < slot.Item3.Length; ++k)
                            {
                                // Only perches flagged for this slot get a bird.
                                if(slot.Item3[k])
                                {
                                    bool scared = false;
                                    // A perch closer than ScatterHuman to any nav agent in the
                                    // table stays empty.
                                    foreach(var navAgent in _navAgents)
                                    {
                                        if (navAgent.Value && Vector3.Distance(BirdController.SubGroups[i][j][k].Position, navAgent.Value.transform.position) < ConfigData.BirdInfo.ScatterHuman)
                                        {
                                            scared = true;
                                            break;
                                        }
                                    }
                                    if (!scared)
                                    {
                                        // The bird uses the prefab and rotation of its type i and
                                        // is stored with its indices so that later resets can find
                                        // it and destroy it.
                                        FlyingBird fb = Instantiate(ConfigData.BirdInfo.All[i].Prefab, BirdController.SubGroups[i][j][k].Position, ConfigData.BirdInfo.All[i].PrefabRotation);
                                        _birds.Add(new Tuple<int, int, int, FlyingBird>(i, j, k, fb));
                                        fb.Initialize(false, BirdController.SubGroups[i][j][k].Position, r.Next(2) == 0, 0f);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        // The ghost is placed last, after the placement loop, which can leave it untouched.
        PlaceFollowGhostWhereNeeded();
    }
}
