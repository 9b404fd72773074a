using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SocialSimulator;
using SocialSimulator.Data;
using static SimpleSchedule;

public partial class GameData : MonoBehaviour
{
    // The frame in which the skip key ended a cutscene: that key (F, the pad's Y) also opens a tab
    // (Family, Quests), and ReadInput spends the press on the skip alone.
    int _skippedFrame = -1;

    /// <summary>
    /// Plays the dialog cutscene that StartCutscene set up, one piece a line. A SPEECH piece shows
    /// its line over the speaker and holds until the bubble is closed; an ANIMATE piece sets the
    /// character's cutscene animation, which WalkingScript reads, and goes straight on; a TIME_SKIP
    /// piece holds for its Time in the game's (scaled) seconds. Time is the time spent on the
    /// current line. Past the last piece (where SkipCutscene also puts the
    /// line) the cutscene ends. Nothing runs while a menu is open or the screen fades.
    /// </summary>
    void UpdateCutscene()
    {
        if (CutsceneMode != CutsceneMode.TOTAL || MenuOpen || Fading)
        {
            return;
        }
        // The festival's lanterns go up as its cutscene plays: its start is their hour, nine, from
        // which the participants' release times count.
        if (CurrentCutscene.LanternTime == 0 && CurrentCutscene.DialogCutscene.name == "LanternFestival")
        {
            CurrentCutscene.LanternTime = Time.time;
        }
        // The skip key is held down; an unskippable cutscene ignores it.
        if (GameInputManager.SkipCutsceneDown && !CurrentCutscene.Unskippable)
        {
            SkipCutscene();
            _skippedFrame = Time.frameCount;
        }

        List<DialogCutscenePiece> pieces = CurrentCutscene.DialogCutscene.Pieces;
        while (CurrentCutscene.Line < pieces.Count)
        {
            DialogCutscenePiece piece = pieces[CurrentCutscene.Line];
            // A role is resolved once for its piece, as some roles count an event when resolved.
            if (piece.Type == DialogCutscenePieceType.SPEECH)
            {
                if (CurrentCutscene.SpeechBubble != CurrentCutscene.Line)
                {
                    CurrentCutscene.SpeechBubble = CurrentCutscene.Line;
                    Character character = GetCutsceneCharacter(piece.Character);
                    string text = GetLocalizedString(piece.Dialog, StringTableId.CUTSCENE_DIALOGS);
                    foreach (KeyValuePair<string, string> replace in CurrentCutscene.ReplaceStrings)
                    {
                        text = text.Replace(replace.Key, replace.Value);
                    }
                    // A speaker who is not in the section gets no bubble, and the line passes.
                    if (character != null)
                    {
                        AddSpeechBubble(character, text);
                    }
                    // The bubble kept from the line before is now either in use or not needed.
                    if (CurrentCutscene.ReuseBubble != null && !_speechBubbles.ContainsValue(CurrentCutscene.ReuseBubble))
                    {
                        Destroy(CurrentCutscene.ReuseBubble.gameObject);
                    }
                    CurrentCutscene.ReuseBubble = null;
                }
                // The line holds while its bubble shows (AddSpeechBubble keeps only the newest).
                if (_speechBubbles.Count > 0)
                {
                    CurrentCutscene.Time += Time.unscaledDeltaTime;
                    return;
                }
            }
            else if (piece.Type == DialogCutscenePieceType.ANIMATE)
            {
                Character character = GetCutsceneCharacter(piece.Character);
                if (character != null)
                {
                    CurrentCutscene.Animation[character] = piece.AnimationType;
                }
            }
            else if (piece.Type == DialogCutscenePieceType.TIME_SKIP && CurrentCutscene.Time < piece.Time)
            {
                CurrentCutscene.Time += Time.deltaTime;
                return;
            }
            CurrentCutscene.Line++;
            CurrentCutscene.Time = 0;
        }
        EndCutscene();
    }

    /// <summary>
    /// Puts back what the cutscene moved, hid or took out, records it as played and returns to
    /// plain play at the game's speed.
    /// </summary>
    void EndCutscene()
    {
        foreach (Character c in _speechBubbles.Keys.ToList())
        {
            RemoveSpeechBubble(c);
        }
        if (CurrentCutscene.ReuseBubble != null)
        {
            Destroy(CurrentCutscene.ReuseBubble.gameObject);
            CurrentCutscene.ReuseBubble = null;
        }

        foreach (KeyValuePair<Transform, Vector3> position in CurrentCutscene.OriginalPositions)
        {
            position.Key.position = position.Value;
        }
        foreach (KeyValuePair<Transform, Quaternion> rotation in CurrentCutscene.OriginalRotations)
        {
            rotation.Key.rotation = rotation.Value;
        }
        CurrentCutscene.CameraMagnet.MagnetLocation.localPosition = CurrentCutscene.OriginalMagnetLocation;

        foreach (Tuple<Character, UnityDestination> removed in CurrentCutscene.RemovedCharacters)
        {
            removed.Item1.Location = new UnityLocation()
            {
                Scene = removed.Item2.Scene,
                First = removed.Item2,
                LastKnownLocation = new SerializableVector3(removed.Item2.Position)
            };
        }
        CurrentCutscene.RemovedCharacters.Clear();

        // Credits roll over a hidden HUD, unless the cutscene asks for it back.
        if (!CurrentCutscene.ShowCredits || CurrentCutscene.ShowHudAfterCutscene)
        {
            foreach (GameObject hudItem in HUD)
            {
                hudItem.SetActive(true);
            }
        }

        if (!PlayedCutscenes.Contains(_currentScene))
        {
            PlayedCutscenes.Add(_currentScene);
        }
        string name = CurrentCutscene.DialogCutscene.name;
        if (name == "FishingDayEnd" && FishingData != null)
        {
            FishingData.CutscenePlayed = true;
        }
        else if (name == "BakeOff" && BakeOffData != null)
        {
            BakeOffData.CutscenePlayed = true;
        }
        else if (name == "LanternFestival" && LanternFestivalData != null)
        {
            LanternFestivalData.CutscenePlayed = true;
        }
        else if (_currentScene == "Section_03_TentInterior" && CraftingContestData != null && IsHoliday() == "CraftingContest")
        {
            CraftingContestData.CutscenePlayed = true;
        }
        // The wedding ends with its hours: the clock goes on from their end, and the villagers
        // are where their day puts them then.
        if (name == "Wedding")
        {
            CurrentSimulation.CurrentTime.CurrentTime = (long)CurrentSimulation.CurrentTime.GetTotalDay() * SECONDS_IN_A_DAY + ConfigData.SocialParameters.WeddingEndTime;
            SetNPCsToScheduledAreas();
        }
        if (CurrentCutscene.Pillar != -1)
        {
            PillarsData.All[CurrentCutscene.Pillar].CutscenePlayed = true;
        }
        // The lanterns' release time belongs to this cutscene alone.
        CurrentCutscene.LanternTime = 0;

        CutsceneMode = CutsceneMode.NONE;
        Time.timeScale = SpeedMultiplier;
    }

    /// <summary>
    /// Starts each character's queued move once its time has come, in plain play. A move with a
    /// destination starts the walk there, as SetNPCsToScheduledAreas starts one that is due at
    /// once (a speed of 0 walks at the base speed); one without ends the slot where the character
    /// is. Either way the place left is free again, the next slot becomes the current one and the
    /// move after it is queued.
    /// </summary>
    void UpdateNextMoves()
    {
        if (Sleeping || UnloadingScene || CutsceneMode != CutsceneMode.NONE)
        {
            return;
        }
        long now = CurrentSimulation.CurrentTime.CurrentTime;
        // A character who is nowhere yet (one the game made during the year, the blood moon's
        // ghosts before their hours, Limbo's) appears where the day books them once their hours
        // have come, and goes on through the day from there as the placed villagers do.
        foreach (Character character in CurrentSimulation.Characters.Where(c => c.Location == null && c != PlayerCharacter && !c.IsBaby() && Scheduler.Schedule.ContainsKey(c)).ToList())
        {
            ScheduleSlot hours = GetCurrentSlot(character, now);
            Slot slot = hours != null ? ScheduledSlotToSlot(hours, character, now) : null;
            UnityDestination place = slot != null ? PlaceOf(slot) : null;
            if (place != null)
            {
                character.Location = new UnityLocation() { Scene = place.Scene, First = place, LastKnownLocation = new SerializableVector3(place.Position) };
                ReservedLocations.Add(place);
                CurrentSlot[character] = slot;
                QueueNextMove(character, null, now);
            }
        }
        UpdateCharactersInSection();
        foreach (KeyValuePair<Character, Tuple<long, UnityDestination, int, float>> move in NextMove.Where(kvp => kvp.Value.Item1 <= now).ToList())
        {
            Character character = move.Key;
            UnityDestination destination = move.Value.Item2;
            NextMove.Remove(character);
            long begins = now;
            // The place left stays reserved while another queued move still goes there.
            if (character.Location != null && character.Location.First != null && !NextMove.Values.Any(other => other.Item2 == character.Location.First))
            {
                ReservedLocations.Remove(character.Location.First);
            }
            // A villager somewhere with no way to the place (taken to the coven's venue) stays.
            if (destination != null && character.Location != null && !float.IsInfinity(_atlas.Distance(character.Location, destination, character.Allowances).Item1))
            {
                begins += Math.Max(1, (long)(_atlas.Distance(character.Location, destination, character.Allowances).Item1 / Character.BaseMoveSpeedPerTick));
                character.SetStat("WalkTypeOverride", move.Value.Item3);
                character.CurrentTask = new CurrentTask()
                {
                    BaseTask = BaseTask.Move,
                    Destination = destination,
                    Status = new Dictionary<string, string>(),
                    TargetEntity = null,
                    Targets = new Dictionary<int, Item>()
                };
                character.CharacterSpeed = move.Value.Item4 > 0 ? move.Value.Item4 : Character.BaseMoveSpeedPerTick;
                _atlas.StartTravel(character.Location, destination, character.Allowances);
            }

            Slot slot = NextSlot.ContainsKey(character) ? NextSlot[character] : null;
            NextSlot.Remove(character);
            if (slot == null)
            {
                CurrentSlot.Remove(character);
                continue;
            }
            CurrentSlot[character] = slot;
            QueueNextMove(character, destination, begins);
        }
    }

    /// <summary>
    /// Once the day's plan is made, the moves queued from the plan before it are queued again
    /// from the new one: from where each villager is now, or from the end of their walk under way.
    /// The boat's people, set at the berth as the day brings them, have their first move queued
    /// so too.
    /// </summary>
    void QueueMovesAgain()
    {
        IEnumerable<Character> ashore = CurrentSimulation.PirateBills.Where(c => !NextMove.ContainsKey(c) && Scheduler.Schedule.ContainsKey(c));
        foreach (Character character in NextMove.Keys.Concat(ashore).Where(c => c.Location != null).ToList())
        {
            UnityDestination queued = NextMove.ContainsKey(character) ? NextMove[character].Item2 : null;
            UnityDestination to = OnTheirWay(character) ? character.CurrentTask.Destination : null;
            if (queued != null && character.Location.First != queued && to != queued && NextMove.Values.Count(move => move.Item2 == queued) == 1)
            {
                ReservedLocations.Remove(queued);
            }
            QueueNextMove(character, to, CurrentSimulation.CurrentTime.CurrentTime + (to != null ? (long)(_atlas.Distance(character.Location, to, character.Allowances).Item1 / Character.BaseMoveSpeedPerTick) : 0));
        }
    }

    /// <summary>
    /// Queues the move out of the slot that begins at the given time, from the place given (the
    /// character's own when null), as SetNPCsToScheduledAreas queues one: the slot after it from
    /// the schedule as it stands at that time, the walk timed to arrive as that slot starts, and
    /// the place it goes to reserved. With no slot after it, the queued entry only marks when the
    /// slot ends.
    /// </summary>
    void QueueNextMove(Character character, UnityDestination from, long begins)
    {
        // A villager who has lost their home has no table or bed in the day's plan to go on to; a
        // wild animal's day has none in it, and it goes on through its stays and off again.
        if (!CharacterToHouses.ContainsKey(character) && (WildAnimalController?.Animals == null || !WildAnimalController.Animals.Contains(character)))
        {
            NextSlot.Remove(character);
            return;
        }
        FarmTime now = CurrentSimulation.CurrentTime;
        CurrentSimulation.CurrentTime = new FarmTime(now) { CurrentTime = begins };
        Tuple<Slot, Slot, long> slots = FindPreviousAndNextSlot(character);
        CurrentSimulation.CurrentTime = now;

        // A slot of the day's plan already begun by then, other than the one arrived at (the day's
        // plan made anew, or a late arrival), is gone to first, at once; so is one at a place the
        // villager has left and is not on the way back to (a walk of their own, begun before the
        // night's roll kept them in bed, takes them elsewhere).
        Slot begun = Scheduler.Schedule.ContainsKey(character) && GetCurrentSlot(character, begins) != null ? slots.Item1 : null;
        Slot arrived = CurrentSlot.ContainsKey(character) ? CurrentSlot[character] : null;
        bool late = begun != null && arrived != null && (begun.Type != arrived.Type || begun.Scene != arrived.Scene || begun.Location != arrived.Location || begun.Group != arrived.Group || from == null && arrived.Type == SlotType.LOCATION && (character.Location.First != PlaceOf(arrived) || character.CurrentTask != null && character.CurrentTask.BaseTask == BaseTask.Move));
        if (late)
        {
            slots = new Tuple<Slot, Slot, long>(arrived, begun, 0);
        }
        Slot nextSlot = slots.Item2;
        NextSlot[character] = nextSlot;
        UnityDestination moveDestination = nextSlot != null ? PlaceOf(nextSlot) : null;

        if (moveDestination == null)
        {
            NextMove[character] = new Tuple<long, UnityDestination, int, float>(begins + slots.Item3, null, -1, 0);
            return;
        }
        long travelTime = from == null
            ? (long)(_atlas.Distance(character.Location, moveDestination, character.Allowances).Item1 / Character.BaseMoveSpeedPerTick)
            : (long)(_atlas.Distance(from, moveDestination, character.Allowances).Item1 / Character.BaseMoveSpeedPerTick);
        // The walk leaves to arrive as the next slot starts, but not before a gathering's hours end.
        ScheduleSlot hours = Scheduler.Schedule.ContainsKey(character) && !late ? Gathering(GetCurrentSlot(character, begins)) : null;
        NextMove[character] = new Tuple<long, UnityDestination, int, float>(Math.Max(begins + slots.Item3 - Math.Max(1, travelTime), hours != null ? begins - begins % FarmTime.TICKS_IN_DAY + hours.Finish : 0), moveDestination, nextSlot.WalkOverride, 0);
        ReservedLocations.Add(moveDestination);
    }

    /// <summary>
    /// Whether the day books the villager where others gather (a meeting, a festival, a funeral,
    /// a wedding) for its hours now, or for its next ones when it has none now, or for a shop visit
    /// or a hobby now: it keeps to them and takes up nothing else.
    /// </summary>
    internal bool Booked(Character character, long time)
    {
        if (Scheduler?.Schedule == null || !Scheduler.Schedule.ContainsKey(character))
            return false;
        ScheduleSlot now = GetCurrentSlot(character, time);
        return Gathering(now ?? GetNextSlot(character, time).Item2) != null || now != null && (now.Type == ScheduleSlotType.VISIT_STORE || now.Type == ScheduleSlotType.HOBBY);
    }

    /// <summary>
    /// Whether the villager walks to the place of their current slot (a queued move under way): a
    /// block of the simulation's own tasks does not replace the walk.
    /// </summary>
    internal bool OnTheirWay(Character character)
    {
        Slot slot = CurrentSlot.ContainsKey(character) ? CurrentSlot[character] : null;
        return slot != null && character.CurrentTask != null && character.CurrentTask.BaseTask == BaseTask.Move && (slot.Type == SlotType.LOCATION_GROUP
            ? ConfigData.LocationGroups.Groups.First(g => g.Name == slot.Group).Locations.Contains(character.CurrentTask.Destination?.Name)
            : PlaceOf(slot) == character.CurrentTask.Destination);
    }

    /// <summary>
    /// The hours, where they book the villager with others (a meeting, a festival, a funeral, a
    /// wedding); null for other hours.
    /// </summary>
    internal ScheduleSlot Gathering(ScheduleSlot hours)
    {
        return hours != null && (hours.Type == ScheduleSlotType.SOCIAL || hours.Type == ScheduleSlotType.FUNERAL || hours.Type == ScheduleSlotType.WEDDING) ? hours : null;
    }

    /// <summary>
    /// The place a slot goes to, as SetNPCsToScheduledAreas finds it: a location's own, or a free
    /// spot of a group (any spot of it when every one is reserved); null for other slots.
    /// </summary>
    UnityDestination PlaceOf(Slot slot)
    {
        if (slot.Type == SlotType.LOCATION)
        {
            return _atlas.DestinationsBySceneAndName[slot.Scene][slot.Location];
        }
        if (slot.Type != SlotType.LOCATION_GROUP)
        {
            return null;
        }
        var group = ConfigData.LocationGroups.Groups.First(g => g.Name == slot.Group);
        List<UnityDestination> destinations = new List<UnityDestination>();
        for (int i = 0; i < group.Scenes.Length; i++)
        {
            var destination = _atlas.DestinationsBySceneAndName[group.Scenes[i]][group.Locations[i]];
            if (!ReservedLocations.Contains(destination))
                destinations.Add(destination);
        }
        if (destinations.Count > 0)
        {
            return destinations[r.Next(destinations.Count)];
        }
        int rIndex = r.Next(group.Scenes.Length);
        return _atlas.DestinationsBySceneAndName[group.Scenes[rIndex]][group.Locations[rIndex]];
    }

    /// <summary>
    /// Keeps the loaded section's characters as a scene load gives them (SceneLoaded): one whose
    /// place has come to be this section (docked, walked in, made or booked here) gets its object
    /// there, and one whose place has left it loses its object.
    /// </summary>
    void UpdateCharactersInSection()
    {
        foreach (Character c in CurrentSimulation.AllCharacters.Where(c => c != PlayerCharacter && c.Location != null && c.Location.First != null && c.Location.Scene == _currentScene && !c.IsBaby() && !_walkingScripts.ContainsKey(c) && (CurrentSimulation.Characters.Contains(c) || CurrentSimulation.CutsceneCharacters.Contains(c))).ToList())
        {
            CreateNPCInScene(c, c.Location);
        }
        foreach (Character c in _charactersPrefab.Keys.Where(c => c.Location == null || c.Location.Scene != _currentScene).ToList())
        {
            Destroy(_charactersPrefab[c]);
            _charactersPrefab.Remove(c);
            _walkingScripts.Remove(c);
            _navAgents.Remove(c);
        }
    }

    /// <summary>
    /// The farm work that each farm helper was last set to (a walk, or a task on a tile).
    /// </summary>
    readonly Dictionary<Character, CurrentTask> _farmWork = new Dictionary<Character, CurrentTask>();

    /// <summary>
    /// A farm helper works the player's farm in its profession's hours, from when its day's plan
    /// has it at the profession's place until the move out of there: each farm task that the
    /// family tab leaves on (its "Farmhand:" stat; one never switched counts as on, as the tab
    /// first shows it) is done with the game's own task on the player's tiles that it matches,
    /// one tile at a time: the helper walks to the tile and works it as the player would. What the
    /// task needs (its items, and the farm task's tool) comes from the helper's bag, or else from
    /// the worker chest (the day's step puts the bag back there, with what was harvested). Other
    /// work (a villager's chore, a walk of the day's plan, a task the helper's mind picks) gives
    /// way; what befalls the helper (death, fainting, sickness) goes on.
    /// </summary>
    void UpdateFarmhands()
    {
        if (Sleeping || UnloadingScene || CutsceneMode != CutsceneMode.NONE)
        {
            return;
        }
        long now = CurrentSimulation.CurrentTime.CurrentTime;
        foreach (Character helper in CurrentSimulation.Characters)
        {
            if (!Professions.ContainsKey(helper) || Professions[helper].ProfessionName != "Farm Helper" || helper.Location == null || !Scheduler.Schedule.ContainsKey(helper) || !CurrentSlot.ContainsKey(helper))
            {
                continue;
            }
            ScheduleSlot hours = GetCurrentSlot(helper, now);
            Slot place = CurrentSlot[helper];
            if (hours == null || hours.Type != ScheduleSlotType.PROFESSION || hours.Slot == null
                || (hours.Slot.LocationType == SlotType.LOCATION_GROUP ? place.Group != hours.Slot.LocationGroup : place.Scene != hours.Slot.Scene || place.Location != hours.Slot.Location))
            {
                continue;
            }
            CurrentTask current = helper.CurrentTask;
            if (current != null && ((_farmWork.ContainsKey(helper) && _farmWork[helper] == current) || !BaseTask.PossibleTasks.Contains(current.BaseTask)))
            {
                continue;
            }
            List<Entity> workerChests = FindWorkerChest();
            Entity chest = workerChests != null ? workerChests[0] : null;
            foreach (SocialParameters.FarmhandTask farmTask in ConfigData.SocialParameters.FarmhandTasks.Where(task => helper.GetStat("Farmhand:" + task.Name, 1L) > 0))
            {
                if (WorkTheFarm(helper, farmTask, chest))
                {
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Sets the helper to its next step of this farm task, if one of the player's tiles needs it
    /// and what it needs is at hand: the walk to the tile, or the task on it.
    /// </summary>
    bool WorkTheFarm(Character helper, SocialParameters.FarmhandTask farmTask, Entity chest)
    {
        foreach (long taskId in farmTask.TaskIds)
        {
            BaseTask baseTask = BaseTask.AllTasksById[taskId];
            Entity tile = PlayerCharacter.OwnedEntities.FirstOrDefault(entity => entity.Destination != null && !entity.MarkedForDelete && FarmTileMatches(farmTask, entity.EntityState)
                && helper.EntityMatchesTask(baseTask, entity.EntityState, true) && !CurrentSimulation.Characters.Any(c => c != helper && c.CurrentTask != null && c.CurrentTask.TargetEntity == entity));
            if (tile == null || !FarmItemsAtHand(helper, farmTask, baseTask, chest, false))
            {
                continue;
            }
            float distance = _atlas.Distance(helper.Location, tile.Destination, helper.Allowances).Item1;
            if (float.IsInfinity(distance))
            {
                continue;
            }
            helper.CancelTask();
            if (distance > .1f)
            {
                helper.CurrentTask = new CurrentTask()
                {
                    BaseTask = BaseTask.Move,
                    Destination = tile.Destination,
                    Status = new Dictionary<string, string>(),
                    TargetEntity = null,
                    Targets = new Dictionary<int, Item>()
                };
                _atlas.StartTravel(helper.Location, tile.Destination, helper.Allowances);
            }
            else
            {
                // At the tile: the items go from the bag into the task, as the player's do.
                FarmItemsAtHand(helper, farmTask, baseTask, chest, true);
                Dictionary<int, Item> targets = new Dictionary<int, Item>();
                foreach (KeyValuePair<int, List<StaticItem>> candidates in helper.TaskItems(baseTask, CurrentSimulation.CurrentTime.GetMonth()))
                {
                    StaticItem item = candidates.Value.First(candidate => FarmItemMatches(farmTask, candidate));
                    helper.Inventory[item]--;
                    if (helper.Inventory[item] == 0)
                    {
                        helper.Inventory.Remove(item);
                    }
                    targets[candidates.Key] = new Item() { BaseItem = item.BaseItem, Status = item.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value) };
                    helper.WorkedInventory.Add(targets[candidates.Key]);
                }
                helper.CurrentTask = new CurrentTask()
                {
                    BaseTask = baseTask,
                    TargetEntity = tile,
                    Targets = targets,
                    Status = new Dictionary<string, string>()
                };
                helper.TaskTime = baseTask.Length.HasValue ? baseTask.Length.Value : 0;
            }
            _farmWork[helper] = helper.CurrentTask;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Whether a farm task works this entity: one of its entity ids (if it names any), all its
    /// entity tags, and each status it asks for, as the task's entity requirement reads one.
    /// </summary>
    static bool FarmTileMatches(SocialParameters.FarmhandTask farmTask, EntityState entity)
    {
        return (farmTask.EntityIds == null || farmTask.EntityIds.Length == 0 || farmTask.EntityIds.Contains(entity.Base.Id))
            && (farmTask.EntityTags == null || farmTask.EntityTags.All(tag => entity.Base.Tags != null && entity.Base.Tags.Contains(tag)))
            && StatusMatches(farmTask.EntityStatus, entity.Status);
    }

    /// <summary>
    /// Whether an item has each status that a farm task asks of the items it uses.
    /// </summary>
    static bool FarmItemMatches(SocialParameters.FarmhandTask farmTask, StaticItem item)
    {
        return StatusMatches(farmTask.ItemStatus, item.Status);
    }

    static bool StatusMatches(SocialParameters.EntityStatusRequirement[] requirements, IEnumerable<KeyValuePair<string, long>> status)
    {
        return requirements == null || requirements.All(requirement => status != null && status.Any(kvp => kvp.Key == requirement.Name && (kvp.Value <= requirement.Value) == requirement.LessThanOrEqual));
    }

    /// <summary>
    /// Whether the helper's bag, or else the worker chest, holds what the task needs: each of its
    /// item requirements, and the farm task's tool. With take, what the bag lacks is moved into it
    /// from the chest.
    /// </summary>
    bool FarmItemsAtHand(Character helper, SocialParameters.FarmhandTask farmTask, BaseTask baseTask, Entity chest, bool take)
    {
        List<ItemRequirement> needs = baseTask.Requirements != null && baseTask.Requirements.ItemRequirements != null ? baseTask.Requirements.ItemRequirements.ToList() : new List<ItemRequirement>();
        if (!string.IsNullOrEmpty(farmTask.ToolTag) && !needs.Any(need => need.Tag == farmTask.ToolTag))
        {
            needs.Add(new ItemRequirement() { Tag = farmTask.ToolTag, Quantity = 1 });
        }
        foreach (ItemRequirement need in needs)
        {
            Func<StaticItem, bool> fits = item => (string.IsNullOrEmpty(need.Tag) ? item.BaseItem.Id == need.Id : item.BaseItem.Tags.Contains(need.Tag)) && FarmItemMatches(farmTask, item);
            int missing = need.Quantity - helper.Inventory.Where(kvp => fits(kvp.Key)).Sum(kvp => kvp.Value);
            if (missing <= 0)
            {
                continue;
            }
            if (chest == null || chest.EntityState.Inventory.Sum(slot => slot.Value.Where(stack => fits(stack.Item1)).Sum(stack => stack.Item2)) < missing)
            {
                return false;
            }
            foreach (int slot in take ? chest.EntityState.Inventory.Where(slot => slot.Value.Any(stack => fits(stack.Item1))).Select(slot => slot.Key).ToList() : new List<int>())
            {
                List<Tuple<StaticItem, int>> stacks = chest.EntityState.Inventory[slot].ToList();
                for (int i = 0; i < stacks.Count && missing > 0; i++)
                {
                    if (fits(stacks[i].Item1))
                    {
                        int taken = Math.Min(missing, stacks[i].Item2);
                        missing -= taken;
                        helper.Inventory[stacks[i].Item1] = (helper.Inventory.ContainsKey(stacks[i].Item1) ? helper.Inventory[stacks[i].Item1] : 0) + taken;
                        stacks[i] = new Tuple<StaticItem, int>(stacks[i].Item1, stacks[i].Item2 - taken);
                    }
                }
                // The simulation is told of the chest's new state, as AddToChest tells it.
                EntityState state = chest.EntityState;
                chest.UpdateInventory(slot, stacks.Where(stack => stack.Item2 > 0).ToList());
                if (!state.Equals(chest.EntityState))
                {
                    CurrentSimulation.SetSingleEntityState(state, chest);
                }
            }
        }
        return true;
    }
}
