/*
 * Part of GameData that prepares play and moves it forward in time. It links the farmhouse door
 * between the outdoor section and the house scene, sets up state for a dialog cutscene, and
 * decides whether a family member can become pregnant. Run is the time step: it first shortens the
 * requested span so that a player wedding, the evening stop of an accepted fishing or crafting
 * contest, or the start of the ghost-following quest falls exactly on the step's end. It then
 * advances the simulation in pieces that each end at or before day end. During sleep runs it adds
 * up in ContactTracing how long infectious characters share space with others, using the
 * scheduler's slots; it shares state with the rest of the class through fields such as
 * CurrentCutscene, SnowAmount and _needScheduleCalculate.
 */
using UnityEngine;
using SocialSimulator;
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.AI;
using SocialSimulator.Data;
using static StartingQuests;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Links the farmhouse door in Section_02 with its counterpart in the house scene so each names
    /// the other as its transition target. The first match in each scene's enumeration wins; if
    /// either side has no match, neither destination is changed.
    /// </summary>
    void SetUpHouseTransition()
    {
        UnityDestination outside = null;
        foreach (var kv in _atlas.DestinationsBySceneAndName["Section_02"])
        {
            if (kv.Value.IsTransition && kv.Value.Name == "FarmHouseEntrance")
            {
                outside = kv.Value;
                break;
            }
        }

        UnityDestination inside = null;
        // The inside door is found by its target scene rather than by its name, so the first house
        // transition leading to Section_02 is taken.
        foreach (var kv in _atlas.DestinationsBySceneAndName[HouseScene])
        {
            if (kv.Value.IsTransition && kv.Value.TransitionScene == "Section_02")
            {
                inside = kv.Value;
                break;
            }
        }

        if (outside != null && inside != null)
        {
            // Both directions are written so travel works either way: the outside door leads to
            // the inside door's scene and name, and back again.
            outside.TransitionName = inside.Name;
            inside.TransitionName = outside.Name;
            outside.TransitionScene = inside.Scene;
            inside.TransitionScene = outside.Scene;
        }
    }

    /// <summary>
    /// Resets CurrentCutscene for a new dialog cutscene and halts the world around it. An existing
    /// cutscene object is reused: ReplaceStrings is only created the first time, so its entries
    /// carry over between cutscenes, while the animation and loop tables are emptied and the other
    /// per-run fields are reassigned below.
    /// </summary>
    void StartCutscene(DialogCutscene dialogCutscene)
    {
        if (PlayerCharacter.Location != null)
        {
            // Stops the player's travel in progress so movement does not go on under the cutscene.
            PlayerCharacter.Location.Traveling = false;
        }

        Time.timeScale = SpeedMultiplier;

        if (CurrentCutscene == null)
        {
            CurrentCutscene = new CurrentCutscene();
            CurrentCutscene.ReplaceStrings = new Dictionary<string, string>();
        }

        if (CurrentCutscene.Animation == null)
        {
            CurrentCutscene.Animation = new Dictionary<Character, CutsceneAnimation>();
        }
        else
        {
            CurrentCutscene.Animation.Clear();
        }

        if (CurrentCutscene.LoopInfo == null)
        {
            CurrentCutscene.LoopInfo = new Dictionary<Character, CutsceneLoopInfo>();
        }
        else
        {
            CurrentCutscene.LoopInfo.Clear();
        }

        // Positions and rotations are captured before anything moves, so the listed entities can
        // be put back afterwards; a transform listed twice keeps one entry.
        CurrentCutscene.OriginalPositions = new Dictionary<Transform, Vector3>();
        foreach (var entity in dialogCutscene.ToReset)
        {
            CurrentCutscene.OriginalPositions[entity.transform] = entity.transform.position;
        }

        CurrentCutscene.OriginalRotations = new Dictionary<Transform, Quaternion>();
        foreach (var entity in dialogCutscene.ToResetRotation)
        {
            CurrentCutscene.OriginalRotations[entity.transform] = entity.transform.rotation;
        }

        // The line index and timers start at zero, and fresh move, rotate and ghost-fade tables
        // mean nothing from an earlier cutscene is still being animated.
        CutsceneMode = CutsceneMode.TOTAL;
        CurrentCutscene.Unskippable = false;
        CurrentCutscene.DialogCutscene = dialogCutscene;
        CurrentCutscene.Line = 0;
        CurrentCutscene.Time = 0;
        CurrentCutscene.SpeechBubble = -1;
        CurrentCutscene.CameraMagnets = new List<Character>();
        CurrentCutscene.MoveInfo = new Dictionary<GameObject, CutsceneMoveInfo>();
        CurrentCutscene.RotateInfo = new Dictionary<GameObject, CutsceneMoveInfo>();
        CurrentCutscene.CameraTotalTime = 0;
        CurrentCutscene.OverrideTimeTotalTime = 0;
        CurrentCutscene.GhostFades = new Dictionary<Character, GhostFadeInfo>();
        CurrentCutscene.CameraShake = null;
        CurrentCutscene.Pillar = -1;
        CurrentCutscene.ShowCredits = false;
        // FindObjectOfType returns the first active CameraMagnet; the next two lines read from it,
        // so one must be in the scene, and its magnet's local position is stored with the other
        // originals.
        CurrentCutscene.CameraMagnet = FindObjectOfType<CameraMagnet>();
        CurrentCutscene.CameraMagnet.Camera = CurrentCutscene.CameraMagnet.GetComponent<Camera>();
        CurrentCutscene.OriginalMagnetLocation = CurrentCutscene.CameraMagnet.MagnetLocation.localPosition;
        CurrentCutscene.RemovedCharacters = new List<Tuple<Character, UnityDestination>>();
        // Every HUD object is hidden for the duration of the cutscene.
        foreach (var kv in HUD)
        {
            kv.SetActive(false);
        }

        // Every simulated character's task is cancelled so that characters do not keep acting
        // during the cutscene; a walk to the place of one's slot is kept, to go on after it.
        foreach (var c in CurrentSimulation.Characters.Where(character => !OnTheirWay(character)))
        {
            c.CancelTask();
        }

        // Each moving loop whose character GetCutsceneCharacter resolves gets fresh loop state at
        // index 0 with the loop's initial stay; loops for characters that do not resolve are
        // skipped.
        foreach (var loop in dialogCutscene.MovingLoops)
        {
            var c = GetCutsceneCharacter(loop.Character);
            if (c != null)
            {
                CurrentCutscene.LoopInfo[c] = new CutsceneLoopInfo()
                {
                    TimeToStay = loop.InitialStay,
                    LoopIndex = 0,
                    MovingLoop = loop
                };
                // Cancelling here also covers characters that were on their way to a slot and
                // therefore kept their task in the loop above.
                c.CancelTask();
                // A looping character is placed at the first location of its loop, and its nav
                // agent is moved there when it has one; one not yet in the loaded section is
                // brought into it there. If the scene or location is unknown, the character keeps
                // its current location.
                string scene = loop.Locations[0].Scene;
                if (_atlas.DestinationsBySceneAndName.ContainsKey(scene))
                {
                    var dest = _atlas.DestinationsBySceneAndName[scene];
                    string loc = loop.Locations[0].Location;
                    if (dest.ContainsKey(loc))
                    {
                        c.Location = new UnityLocation()
                        {
                            Scene = scene,
                            First = dest[loc],
                            LastKnownLocation = new SerializableVector3(dest[loc].Position)
                        };
                        if (_navAgents.ContainsKey(c))
                        {
                            // A character that already has a nav agent only has the agent's
                            // transform moved; no new agent is created.
                            _navAgents[c].transform.position = c.Location.First.Position;
                        }
                        else if (scene == _currentScene)
                        {
                            CreateNPCInScene(c, c.Location);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when c is in Family, is not the player, has an Age of at least AdultAge and more than
    /// three days' worth of ticks below OldAge, has no Pregnant stat yet, and appears in no disease
    /// state. A missing Age stat is read as 0.
    /// </summary>
    public bool CanPregnant(Character c)
    {
        var Age = c.GetStat("Age", 0);
        return Family.ContainsKey(c) && c != PlayerCharacter && Age >= Character.AdultAge && Age < Character.OldAge - 3 * FarmTime.TICKS_IN_DAY && !c.HasStat("Pregnant") && !Diseases.Any((state) => state.Character == c);
    }

    /// <summary>
    /// Advances the simulation by ticks. isSleep marks a sleep run, which may cross midnight and
    /// counts disease contacts; moving sends an infected player through the schedule-based contact
    /// check instead of the nav-agent position check; scheduleSkipped makes each new day recompute
    /// the schedule at once.
    /// </summary>
    void Run(long ticks, bool isSleep = false, bool moving = false, bool scheduleSkipped = false)
    {
        // Records the weather as it was before any time passes in this run.
        _prevWeather = CurrentSimulation.Weather;
        int prevDay = CurrentSimulation.CurrentTime.GetDay();
        int prevWeek = CurrentSimulation.CurrentTime.GetWeek();
        var prevToday = prevDay;
        // nextTick is the span still to run; the checks below can replace it with a shorter span
        // that ends at a fixed time of day.
        var nextTick = ticks;
        bool newWeek = false;
        bool newDay = false;

        // The day index is the absolute time divided by ticks per day and is used as the Weddings
        // key. This only triggers when that day's wedding has the player as its first party and
        // the time of day is inside the wedding window.
        if (Weddings.ContainsKey(CurrentSimulation.CurrentTime.CurrentTime / FarmTime.TICKS_IN_DAY) && Weddings[CurrentSimulation.CurrentTime.CurrentTime / FarmTime.TICKS_IN_DAY].Item1 == PlayerCharacter && ConfigData.SocialParameters.WeddingStartTime <= CurrentSimulation.CurrentTime.GetTimeOfDay() && CurrentSimulation.CurrentTime.GetTimeOfDay() < ConfigData.SocialParameters.WeddingEndTime)
        {
            // The time of day is already at or past WeddingStartTime here, so the result is zero
            // or negative: the while loop below does not run and no time passes, and a longer
            // sleep is cut to the same value.
            nextTick = ConfigData.SocialParameters.WeddingStartTime - CurrentSimulation.CurrentTime.GetTimeOfDay();
            if (PlayerCharacter.CurrentTask != null && PlayerCharacter.CurrentTask.BaseTask.Tags != null && PlayerCharacter.CurrentTask.BaseTask.Tags.Contains("Sleep") && PlayerCharacter.TaskTime > nextTick)
            {
                PlayerCharacter.TaskTime = nextTick;
            }
        }

        // stop the fishing quest
        if (FishingData != null && FishingData.Accepted && !FishingData.Teleported && (PlayerCharacter.CurrentTask == null || PlayerCharacter.CurrentTask.BaseTask != BaseTask.Death) && CurrentSimulation.CurrentTime.GetTimeOfDay() + ticks > FarmTime.TICKS_IN_DAY - 28800)
        {
            // With T ticks in a day, at time of day T-28900 and ticks 500, nextTick becomes
            // T-28800-(T-28900) = 100. A sleep that would last longer is cut so it ends at the
            // same point.
            nextTick = FarmTime.TICKS_IN_DAY - 28800 - CurrentSimulation.CurrentTime.GetTimeOfDay();
            if (PlayerCharacter.CurrentTask != null && PlayerCharacter.CurrentTask.BaseTask.Tags != null && PlayerCharacter.CurrentTask.BaseTask.Tags.Contains("Sleep") && PlayerCharacter.TaskTime > nextTick)
            {
                PlayerCharacter.TaskTime = nextTick;
            }
        }

        // stop the crafting quest
        if (CraftingContestData != null && CraftingContestData.Accepted && !CraftingContestData.Teleported && (PlayerCharacter.CurrentTask == null || PlayerCharacter.CurrentTask.BaseTask != BaseTask.Death) && CurrentSimulation.CurrentTime.GetTimeOfDay() + ticks > FarmTime.TICKS_IN_DAY - 32400)
        {
            // This is an assignment, not a minimum, so when both contest checks match, this later
            // one decides nextTick.
            nextTick = FarmTime.TICKS_IN_DAY - 32400 - CurrentSimulation.CurrentTime.GetTimeOfDay();
            if (PlayerCharacter.CurrentTask != null && PlayerCharacter.CurrentTask.BaseTask.Tags != null && PlayerCharacter.CurrentTask.BaseTask.Tags.Contains("Sleep") && PlayerCharacter.TaskTime > nextTick)
            {
                PlayerCharacter.TaskTime = nextTick;
            }
        }

        // ghost quest
        if (PlayerCharacter.CurrentTask != null && PlayerCharacter.CurrentTask.BaseTask == BaseTask.Sleep && !FarmSceneManager.Singleton.DemoMode && !FollowGhostQuest.CutscenePlayed && FollowGhostQuest.Quest == null && CurrentSimulation.CurrentTime.CurrentTime / FarmTime.TICKS_IN_DAY >= (SocialSimulator.Data.FarmTime.InitialTime.CurrentTime + StartDifference) / FarmTime.TICKS_IN_DAY + ConfigData.FollowGhostQuestInfo.FirstDay && ticks >= PlayerCharacter.TaskTime && PlayerCharacter.TaskTime > FarmTime.TICKS_IN_DAY - CurrentSimulation.CurrentTime.GetTimeOfDay())
        {
            // The conditions above require that the player is asleep, that this run covers the
            // rest of the sleep, and that the sleep lasts past midnight. The step and the sleep
            // are both cut to end exactly at day end, where the ghost quest starts.
            nextTick = FarmTime.TICKS_IN_DAY - CurrentSimulation.CurrentTime.GetTimeOfDay();
            PlayerCharacter.TaskTime = nextTick;
            QuestInfo questInfo = null;
            // The loop keeps the last quest with Id 19, not the first. If none exists, no quest is
            // made, but the step stays shortened.
            for (int i = 0; i < ConfigData.UniqueQuests.Quests.Length; i++)
            {
                if (ConfigData.UniqueQuests.Quests[i].Id == 19)
                {
                    questInfo = ConfigData.UniqueQuests.Quests[i];
                }
            }

            if (questInfo != null)
            {
                var quest = Quest.CreateQuest(questInfo, PlayerCharacter);
                // The quest's configured requirements are replaced by one PLACE requirement, and
                // TimeUntilExpires is set to 0.
                quest.TimeUntilExpires = 0;
                quest.Requirements = new List<QuestRequirement>()
                {
                    new QuestRequirement()
                    {
                        Description = "QUEST_18_DESCRIPTION",
                        Amount = 0,
                        Characters = null,
                        CurrentAmount = 0,
                        Dialogs = null,
                        Item = null,
                        Scene = null,
                        Tags = null,
                        TalkedTo = null,
                        Type = QuestRequirementType.PLACE,
                        Unlimited = false
                    },
                };
                Quests.Add(quest);
                // Setting FollowGhostQuest.Quest makes the condition above false on later runs, so
                // the quest is created only once.
                FollowGhostQuest.Quest = quest;
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.FOLLOW_GHOST_START);
            }
        }

        // Each pass runs at most up to the next day end, so the day-change handling at the bottom
        // sees each day separately.
        while (nextTick > 0)
        {
            //account for sleeping

            if (isSleep)
            {
                // Contacts are traced only when the scheduler's cached day is the current day;
                // otherwise this pass records none.
                if (Scheduler.GetCachedDay() == CurrentSimulation.CurrentTime.CurrentTime / FarmTime.TICKS_IN_DAY)
                {
                    foreach (var diseaseState in Diseases)
                    {
                        // Only diseases with Infectious above zero count, and an infected
                        // character with the Soapy condition records no contacts.
                        if (diseaseState.Disease.Infectious > 0.0f)
                        {
                            var c = diseaseState.Character;
                            if (!c.HasCondition(Condition.Soapy))
                            {
                                // An infected player who is not moving is checked by the actual
                                // nav-agent position. Any scheduled character c2 whose slot
                                // overlaps this pass and who has a destination in the loaded scene
                                // within 10 units of the player adds contact time.
                                if (c == PlayerCharacter && !moving)
                                {
                                    if (_navAgents.ContainsKey(c))
                                    {
                                        var playerPos = _navAgents[PlayerCharacter].transform.position;
                                        foreach (var slot in Scheduler.Schedule)
                                        {
                                            var c2 = slot.Key;
                                            foreach (var entry in slot.Value)
                                            {
                                                // A slot counts when its span from Item1 to Item2,
                                                // both times of day, overlaps the window from now to
                                                // now plus nextTick.
                                                if (CurrentSimulation.CurrentTime.GetTimeOfDay() < entry.Item2 && CurrentSimulation.CurrentTime.GetTimeOfDay() + nextTick > entry.Item1)
                                                {
                                                    foreach (var a in entry.Item3.Destinations(c2).Item1)
                                                    {
                                                        if (a.Scene == _currentScene && Vector3.Distance(a.Position, playerPos) < 10.0f)
                                                        {
                                                            if (!ContactTracing.ContainsKey(c))
                                                            {
                                                                ContactTracing[c] = new Dictionary<Character, int>();
                                                            }
                                                            if (!ContactTracing[c].ContainsKey(c2))
                                                            {
                                                                ContactTracing[c][c2] = 0;
                                                            }
                                                            // Adds the overlap of slot and window. For a slot
                                                            // from 100 to 300, at time of day 200 with nextTick
                                                            // 500: min(300, 700) - max(100, 200) = 100. The
                                                            // break stops at the first close destination, so
                                                            // each slot counts once.
                                                            ContactTracing[c][c2] += Mathf.Min((int)entry.Item2, (int)CurrentSimulation.CurrentTime.GetTimeOfDay() + (int)nextTick) - Mathf.Max((int)entry.Item1, (int)CurrentSimulation.CurrentTime.GetTimeOfDay());
                                                            break;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // An infected NPC, or the player while moving, is traced
                                    // through its own schedule slots against every other scheduled
                                    // character.
                                    if (Scheduler.Schedule.ContainsKey(diseaseState.Character))
                                    {
                                        foreach (var entry in Scheduler.Schedule[diseaseState.Character])
                                        {
                                            if (CurrentSimulation.CurrentTime.GetTimeOfDay() < entry.Item2 && CurrentSimulation.CurrentTime.GetTimeOfDay() + nextTick > entry.Item1)
                                            {
                                                foreach (var slot in Scheduler.Schedule)
                                                {
                                                    var c2 = slot.Key;
                                                    if (c2 != c)
                                                    {
                                                        if (c2 == PlayerCharacter)
                                                        {
                                                            if (_navAgents.ContainsKey(PlayerCharacter))
                                                            {
                                                                var playerPos = _navAgents[PlayerCharacter].transform.position;
                                                                // A scheduled player is compared by current
                                                                // nav-agent position with the infected character's
                                                                // slot destinations; destinations missing from
                                                                // PoolDistances are skipped.
                                                                foreach (var a in entry.Item3.Destinations(c).Item1)
                                                                {
                                                                    if (_atlas.PoolDistances.ContainsKey(a) && a.Scene == _currentScene && Vector3.Distance(a.Position, playerPos) < 10.0f)
                                                                    {
                                                                        if (!ContactTracing.ContainsKey(c))
                                                                        {
                                                                            ContactTracing[c] = new Dictionary<Character, int>();
                                                                        }
                                                                        if (!ContactTracing[c].ContainsKey(c2))
                                                                        {
                                                                            ContactTracing[c][c2] = 0;
                                                                        }
                                                                        ContactTracing[c][c2] += Math.Min((int)entry.Item2, (int)CurrentSimulation.CurrentTime.GetTimeOfDay() + (int)nextTick) - Mathf.Max((int)entry.Item1, (int)CurrentSimulation.CurrentTime.GetTimeOfDay());
                                                                        break;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            foreach (var entry2 in slot.Value)
                                                            {
                                                                // Other characters count only for slots that overlap
                                                                // both the infected character's slot and the current
                                                                // window.
                                                                if (entry2.Item1 < entry.Item2 && entry.Item1 < entry2.Item2 && CurrentSimulation.CurrentTime.GetTimeOfDay() < entry2.Item2 && CurrentSimulation.CurrentTime.GetTimeOfDay() + nextTick > entry2.Item1)
                                                                {
                                                                    foreach (var a in entry.Item3.Destinations(c).Item1)
                                                                    {
                                                                        // there's some terrain stuff in pool distances
                                                                        if (_atlas.PoolDistances.ContainsKey(a))
                                                                        {
                                                                            var distances = _atlas.PoolDistances[a];
                                                                            foreach (var a2 in entry2.Item3.Destinations(c2).Item1)
                                                                            {
                                                                                // A pair is close when both destinations are in the
                                                                                // same scene and their stored pool distance is under
                                                                                // 10.
                                                                                if (a.Scene == a2.Scene && distances.ContainsKey(a2) && distances[a2].Item1 < 10.0f)
                                                                                {
                                                                                    if (!ContactTracing.ContainsKey(c))
                                                                                    {
                                                                                        ContactTracing[c] = new Dictionary<Character, int>();
                                                                                    }
                                                                                    if (!ContactTracing[c].ContainsKey(c2))
                                                                                    {
                                                                                        ContactTracing[c][c2] = 0;
                                                                                    }
                                                                                    // Adds the overlap of all three intervals. For slots
                                                                                    // from 100 to 400 and from 200 to 500, at time of
                                                                                    // day 150 with nextTick 1000: min(400, 500, 1150) -
                                                                                    // max(100, 200, 150) = 200. There is no break, so
                                                                                    // each close destination pair adds the overlap
                                                                                    // again.
                                                                                    ContactTracing[c][c2] += Math.Min(Math.Min((int)entry.Item2, (int)entry2.Item2), (int)CurrentSimulation.CurrentTime.GetTimeOfDay() + (int)nextTick) - Math.Max(Math.Max((int)entry.Item1, (int)entry2.Item1), (int)CurrentSimulation.CurrentTime.GetTimeOfDay());
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            var tillNextDay = FarmTime.TICKS_IN_DAY - CurrentSimulation.CurrentTime.GetTimeOfDay();
            var tod = CurrentSimulation.CurrentTime.GetTimeOfDay();

            // Outside sleep, a run that reaches day end cancels a player task of priority 2 or
            // more and starts the Sleep coroutine with tillNextDay + 1. The return drops the
            // remaining ticks and skips the schedule flag and the per-day steps after the loop.
            if (tillNextDay <= nextTick && !isSleep)
            {
                if(PlayerCharacter.CurrentTask != null && PlayerCharacter.CurrentTask.BaseTask.Priority >= 2)
                {
                    PlayerCharacter.CancelTask();
                }
                StartCoroutine(Sleep(tillNextDay + 1, 0));
                return;
            }

            // In a sleep run this caps each piece at day end, so a sleep that spans midnight runs
            // as two passes.
            long toRun = Math.Min(tillNextDay, nextTick);

            // Snow builds only in month 3, at the current weather's SnowBuildup rate per 86400
            // ticks: a rate of 0.5 over 43200 ticks adds 0.25. The amount stays within 0 to 1, and
            // any other month clears it.
            if (CurrentSimulation.CurrentTime.GetMonth() == 3)
            {
                SnowAmount += toRun * ConfigData.WeatherProbabilities.SnowBuildup[(int)CurrentSimulation.Weather] / 86400f;
                SnowAmount = Mathf.Clamp(SnowAmount, 0f, 1f);
            }
            else
            {
                SnowAmount = 0;
            }

            CurrentSimulation.Run(toRun, r);
            // Crafting progress and the player death check follow every piece, so both see each
            // day's time separately.
            UpdateCrafting(toRun);
            nextTick -= toRun;
            CheckPlayerDeath();

            // newWeek is set on every day change, so UpdateEntities and AutoSave below run after
            // any run that crosses into a new day.
            if (prevDay != CurrentSimulation.CurrentTime.GetDay())
            {
                ClearDay();
                newDay = true;
                prevDay = CurrentSimulation.CurrentTime.GetDay();
                newWeek = true;
                // When scheduling was skipped, the new day's schedule is computed right away so
                // the remaining pieces run against it.
                if (scheduleSkipped)
                {
                    Scheduler.CalculateSchedule(CurrentSimulation.CurrentTime.CurrentTime);
                }
            }
        }

        // Sleep runs and day changes only set a flag so the schedule is recalculated later rather
        // than here.
        if (isSleep || newDay)
        {
            _needScheduleCalculate = true;
        }

        if (newWeek)
        {
            UpdateEntities();
            AutoSave();
        }
    }
}
