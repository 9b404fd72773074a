using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SocialSimulator;
using SocialSimulator.Data;
using static SimpleSchedule;

public partial class GameData : MonoBehaviour
{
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
            if (character.Location != null && character.Location.First != null)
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
    /// Queues the move out of the slot that begins at the given time, from the place given (the
    /// character's own when null), as SetNPCsToScheduledAreas queues one: the slot after it from
    /// the schedule as it stands at that time, the walk timed to arrive as that slot starts, and
    /// the place it goes to reserved. With no slot after it, the queued entry only marks when the
    /// slot ends.
    /// </summary>
    void QueueNextMove(Character character, UnityDestination from, long begins)
    {
        // A villager who has lost their home has no table or bed in the day's plan to go on to.
        if (!CharacterToHouses.ContainsKey(character))
        {
            NextSlot.Remove(character);
            return;
        }
        FarmTime now = CurrentSimulation.CurrentTime;
        CurrentSimulation.CurrentTime = new FarmTime(now) { CurrentTime = begins };
        Tuple<Slot, Slot, long> slots = FindPreviousAndNextSlot(character);
        CurrentSimulation.CurrentTime = now;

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
        NextMove[character] = new Tuple<long, UnityDestination, int, float>(begins + slots.Item3 - Math.Max(1, travelTime), moveDestination, nextSlot.WalkOverride, 0);
        ReservedLocations.Add(moveDestination);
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
}
