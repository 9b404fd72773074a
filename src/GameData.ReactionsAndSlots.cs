/*
 * Handles the social side of play: relationship scores, proposals and adoptions with their
 * weddings and housing, pillar progress counters, cosmetic time, daily schedule slot lookup,
 * mapping cutscene role names to characters, social tags for busy locations, and free animal
 * housing spots. Proposals and adoptions write to the same shared dictionaries (RelationsScore,
 * Weddings, Funerals, TempHousing, Family), and ChangeRelationship feeds IncrementPillar.
 * GetSocialTags builds its location cache at most once per frame. LateUpdate clears that cache so
 * the next frame rebuilds it from fresh character positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Localization.Tables;
using SocialSimulator;
using SocialSimulator.Data;
using ScriptableObjects;
using static SimpleSchedule;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Does nothing if the character has no bubble. During a total cutscene, the bubble is handed
    /// to the cutscene for reuse when the next non-animation piece is speech, and destroyed
    /// otherwise.
    /// </summary>
    internal void RemoveSpeechBubble(Character c)
    {
        if (_speechBubbles.ContainsKey(c))
        {
            if (CutsceneMode == CutsceneMode.TOTAL)
            {
                int i;
                for (i = CurrentCutscene.Line + 1; CutsceneMode == CutsceneMode.TOTAL && i < CurrentCutscene.DialogCutscene.Pieces.Count && CurrentCutscene.DialogCutscene.Pieces[i].Type == DialogCutscenePieceType.ANIMATE; i++); // Do nothing

                // i can run past the last piece when only animations remain, so the bounds test
                // must come before the piece is read.
                if (i < CurrentCutscene.DialogCutscene.Pieces.Count && CurrentCutscene.DialogCutscene.Pieces[i].Type == DialogCutscenePieceType.SPEECH)
                    CurrentCutscene.ReuseBubble = _speechBubbles[c];
                else
                    Destroy(_speechBubbles[c].gameObject);
            }
            else
                Destroy(_speechBubbles[c].gameObject);

            // The entry is removed on both paths. A reused bubble is not destroyed, so from here
            // on only the cutscene holds it.
            _speechBubbles.Remove(c);
            // Time.timeScale is set back to SpeedMultiplier every time a bubble is removed.
            Time.timeScale = SpeedMultiplier;
        }
    }

    /// <summary>
    /// Only positive changes are boosted. They are scaled by multiplier 301 and then by 10% per
    /// Social skill level, and each step is floored. Example: v=10 with multiplier 1.5 gives 15,
    /// and Social level 2 gives floor(15*1.2)=18. Negative values pass through unchanged.
    /// </summary>
    internal void ChangeRelationship(Character c, int v)
    {
        if(c.LivesOff)
            return;

        if (v > 0)
            v = Mathf.FloorToInt(v * GetMultiplier(301));

        if (v > 0)
            v = Mathf.FloorToInt(v * (1 + ConfigData.SkillLevels.GetLevel("Social") * 0.1f));

        // A character with no score yet starts from GetAdditive(303) instead of zero.
        if (RelationsScore.ContainsKey(c))
            v += RelationsScore[c];
        else
            v += GetAdditive(303);

        // The stored score always stays within ±maxRelationshipScore.
        RelationsScore[c] = Mathf.Clamp(v, -maxRelationshipScore, maxRelationshipScore);

        // This check runs on every change. IncrementPillar counts each character only once per
        // requirement, so repeated ally-level changes do not inflate the friends count.
        if (RelationsScore[c] >= ConfigData.SocialParameters.ScoreAlly)
        {
            IncrementPillar(PillarRequirementType.FRIENDS, c);
        }
        else if (RelationsScore[c] <= ConfigData.SocialParameters.ScoreRival)
        {
            GameData.Instance.ClaimAchievement(Achievement.ACH_MAKE_ENEMY);
        }
    }

    /// <summary>
    /// The reaction generators below differ only in the string table they use and the exclusive tag
    /// list they pass on to GenerateDialog.
    /// </summary>
    internal string GenerateFarewell(Character character)
    {
        return GenerateDialog(character, StringTables.AllStringTables.Farewells, exclusive: new List<string> { "Partner", "Kid" , "PumpkinMerchant", "Pirate", "Captain", "BoatWorker", "Mermaid", "Napoleon" });
    }

    internal string GenerateInsultReaction(Character character)
    {
        return GenerateDialog(character, StringTables.AllStringTables.InsultReactions, exclusive: new List<string>{"Partner", "Kid", "Pirate", "Tourist", "MidnightWitch", "GreenWitch", "GhostCaptain", "GhostTourist", "GhostVillager", "Mermaid", "Lemon", "Rickett", "Hecate", "Napoleon" });
    }

    internal string GenerateGiftReaction(Character character, List<string> tags = null, BaseItem gift = null)
    {
        return GenerateDialog(character, StringTables.AllStringTables.GiftReactions, tags, gift, exclusive:new List<string> { "TrickOrTreatGift" });
    }

    internal string GenerateTalkReaction(Character character)
    {
        return GenerateDialog(character, StringTables.AllStringTables.Conversations, exclusive: new List<string> { "Tourist", "Captain", "BoatWorker", "MidnightWitch", "GreenWitch", "GhostCaptain", "GhostTourist", "GhostVillager", "DuringCoven", "Mermaid", "PumpkinMerchant", "Lemon", "Rickett", "Hecate", "Napoleon" });
    }

    /// <summary>
    /// Without a ring item, ringMultiplier stays 0, so an unforced proposal always fails. A given
    /// ring must appear in ProposalRings, because First throws otherwise. An unforced proposal also
    /// needs an existing RelationsScore entry for the character.
    /// </summary>
    internal string GenerateProposeReaction(Character character, StaticItem item, bool forceSuccess = false)
    {
        float ringMultiplier = 0;

        if (item != null)
            ringMultiplier = ConfigData.SocialParameters.ProposalRings.Items.First(ring => ring.Item == item.BaseItem.Id).Weight / 100f;

        float chance = 1f;

        // Mathf.Lerp clamps its t to [0,1], so scores below MinProposal give MinProposalChance.
        // Example with made-up settings: MinProposal 50, max score 100 and score 75 give t=0.5. A
        // range of 0.2–0.8 then gives 0.5, and a ring weight of 80 gives a chance of 0.4.
        if (!forceSuccess)
            chance = ringMultiplier * Mathf.Lerp(ConfigData.SocialParameters.MinProposalChance, ConfigData.SocialParameters.MaxProposalChance, (float)(RelationsScore[character] - ConfigData.SocialParameters.MinProposal) / (maxRelationshipScore - ConfigData.SocialParameters.MinProposal));

        // NextDouble is in [0,1), so a chance of 1 always succeeds and a chance of 0 never does.
        bool success = (r.NextDouble() < chance);

        if (success)
            ChangeRelationship(character, ConfigData.SocialParameters.ProposalSuccessChange);
        else
            ChangeRelationship(character, ConfigData.SocialParameters.ProposalFailureChange);

        // Attempts are counted whether the proposal succeeds or fails.
        if (Proposed.ContainsKey(character))
            Proposed[character]++;
        else
            Proposed[character] = 1;

        // daysLeft is how many days from now the wedding falls, starting at tomorrow. It grows
        // with each holiday skipped below.
        int daysLeft = 1;

        if (success)
        {
            if (item != null)
            {
                // The ring is used up only on success, and the inventory entry is dropped when it
                // reaches zero.
                Instance.PlayerCharacter.Inventory[item]--;
                if (Instance.PlayerCharacter.Inventory[item] == 0)
                    Instance.PlayerCharacter.Inventory.Remove(item);
            }

            // weddingDate is an absolute day index, one day after the current day.
            long weddingDate = (CurrentSimulation.CurrentTime.CurrentTime / FarmTime.TICKS_IN_DAY) + 1;

            // Days for which IsHoliday, queried with the day modulo 84, returns text are skipped.
            // Example: today is day 10 and day 11 is a holiday, so the wedding is set for day 12
            // and daysLeft is 2.
            while (!string.IsNullOrEmpty(IsHoliday(weddingDate % 84)))
            {
                weddingDate++;
                daysLeft++;
            }

            // An existing wedding on that day is moved to the first later day that has no wedding,
            // funeral or holiday. Any temporary housing either partner holds for the day before is
            // extended over each day in between.
            if (Weddings.ContainsKey(weddingDate))
            {
                Character movePersonA = null;
                Character movePersonB = null;
                House moveHouseA = null;
                House moveHouseB = null;

                if (TempHousing.ContainsKey(Weddings[weddingDate].Item1))
                {
                    // FirstOrDefault yields null when no stay ends the day before, and the type
                    // pattern fails on null, so nothing is moved.
                    if (TempHousing[Weddings[weddingDate].Item1].FirstOrDefault(kvp => kvp.Item2 == weddingDate - 1) is Tuple<House, long> temporaryA)
                    {
                        movePersonA = Weddings[weddingDate].Item1;
                        moveHouseA = temporaryA.Item1;
                    }
                }

                if (TempHousing.ContainsKey(Weddings[weddingDate].Item2))
                {
                    if (TempHousing[Weddings[weddingDate].Item2].FirstOrDefault(kvp => kvp.Item2 == weddingDate - 1) is Tuple<House, long> temporaryB)
                    {
                        movePersonB = Weddings[weddingDate].Item2;
                        moveHouseB = temporaryB.Item1;
                    }
                }

                long i;
                // The first pass always runs, because weddingDate is known to be in Weddings. The
                // loop ends on the first free day, so housing is added for every skipped day
                // before it.
                for (i = weddingDate; Weddings.ContainsKey(i) || Funerals.ContainsKey(i) || !string.IsNullOrEmpty(IsHoliday(i % 84)); i++)
                {
                    if (movePersonA != null)
                        TempHousing[movePersonA].Add(new Tuple<House, long>(moveHouseA, i));

                    if (movePersonB != null)
                        TempHousing[movePersonB].Add(new Tuple<House, long>(moveHouseB, i));
                }

                // The moved wedding is copied to the free day. Its old key is overwritten with the
                // player's wedding below.
                Weddings[i] = Weddings[weddingDate];
            }
            else if (Funerals.ContainsKey(weddingDate))
            {
                long i;
                for (i = weddingDate; Weddings.ContainsKey(i) || Funerals.ContainsKey(i) || !string.IsNullOrEmpty(IsHoliday(i % 84)); i++);
                Funerals[i] = Funerals[weddingDate];
                Funerals.Remove(weddingDate);
            }

            // Item1 is always the player and Item2 the partner. The "Partner" cutscene lookup
            // relies on this order.
            Weddings[weddingDate] = new Tuple<Character, Character>(Instance.PlayerCharacter, character);
        }

        string s = success ? "ProposeSuccess" : "ProposeFailure";

        // The character is taken out of Leaving whatever the outcome.
        if (Leaving.ContainsKey(character))
            Leaving.Remove(character);

        if (success)
        {
            string result = GenerateDialog(character, StringTables.AllStringTables.Conversations, new List<string> { s }, null, new List<string> { s, "Tourist", "Captain", "BoatWorker" });
            // A daysLeft of 1 means no holiday was skipped, so the "tomorrow" text is used.
            // Otherwise the later-date text is formatted with the day count.
            if(daysLeft == 1)
                return result + ' ' + GetLocalizedUIString("Wedding Proposal Sucess - Tomorrow");
            return result + ' ' + string.Format(GetLocalizedUIString("Wedding Proposal Sucess - Later Date"), daysLeft);
        }
        else
        {
            return GenerateDialog(character, StringTables.AllStringTables.Conversations, new List<string> { s }, null, new List<string> { s, "Tourist", "Captain", "BoatWorker" });
        }
    }

    /// <summary>
    /// Unforced success needs a score strictly above ScoreAlly, and a missing score counts as 0.
    /// ChangeRelationship's ally check uses &gt;=, so a score exactly at ScoreAlly counts as an
    /// ally but does not allow adoption.
    /// </summary>
    internal string GenerateAdoptionReaction(Character character, StaticItem item, bool forceSuccess = false)
    {
        bool success;
        if (!forceSuccess)
            success = (Instance.RelationsScore.ContainsKey(character) ? Instance.RelationsScore[character] : 0) > ConfigData.SocialParameters.ScoreAlly;
        else
            success = true;

        // Attempts are counted on both success and failure.
        if (AttemptedAdoption.ContainsKey(character))
            AttemptedAdoption[character]++;
        else
            AttemptedAdoption[character] = 1;

        if (success)
        {
            if (item != null)
            {
                Instance.PlayerCharacter.Inventory[item]--;
                if (Instance.PlayerCharacter.Inventory[item] == 0)
                    Instance.PlayerCharacter.Inventory.Remove(item);
            }

            // On success the character is assigned to the player's house and gets a temporary
            // housing entry starting today.
            CharacterToHouses[character] = PlayerHouse;

            if (!TempHousing.ContainsKey(character))
                TempHousing[character] = new List<Tuple<House, long>>();

            TempHousing[character].Add(new Tuple<House, long>(PlayerHouse, CurrentSimulation.CurrentTime.GetTotalDay()));

            // Add parent family connection
            if (!Family.ContainsKey(character))
                Family[character] = new List<Tuple<Character, string>>();

            // Links are added both ways: the character lists the player as "Parent", and the
            // player lists the character as "Child".
            Family[character].Add(new Tuple<Character, string>(PlayerCharacter, "Parent"));

            if (!Family.ContainsKey(PlayerCharacter))
                Family[PlayerCharacter] = new List<Tuple<Character, string>>();

            Family[PlayerCharacter].Add(new Tuple<Character, string>(character, "Child"));

            ClaimAchievement(Achievement.ACH_HAVE_CHILD);
        }

        if (success)
            return GenerateDialog(character, StringTables.AllStringTables.Conversations, new List<string> { "AdoptSuccess" }, null, new List<string> { "AdoptSuccess" });
        else
            return GenerateDialog(character, StringTables.AllStringTables.Conversations, new List<string> { "AdoptFailure" }, null, new List<string> { "AdoptFailure" });
    }

    /// <summary>
    /// Pillar and requirement indexes are read from ConfigData.PillarInfos and applied to
    /// PillarsData, so the two arrays must line up. Every requirement of the given type is updated,
    /// not just the first.
    /// </summary>
    internal void IncrementPillar(PillarRequirementType type, Character c = null)
    {
        for(int i = 0; i < ConfigData.PillarInfos.All.Length; i++)
        {
            for(int j = 0; j < ConfigData.PillarInfos.All[i].Requirements.Length; j++)
            {
                if(ConfigData.PillarInfos.All[i].Requirements[j].Type == type)
                {
                    // Without a character, each call adds one to the amount. With a character, the
                    // amount rises only the first time that character is recorded for the
                    // requirement.
                    if(c == null)
                    {
                        PillarsData.All[i].Requirements[j].Amount++;
                    }
                    else
                    {
                        if (PillarsData.All[i].Requirements[j].Characters == null)
                            PillarsData.All[i].Requirements[j].Characters = new List<Character>();

                        if (!PillarsData.All[i].Requirements[j].Characters.Contains(c))
                        {
                            PillarsData.All[i].Requirements[j].Characters.Add(c);
                            PillarsData.All[i].Requirements[j].Amount++;

                            // Once a requirement's count reaches 50, the befriend-everyone
                            // achievement is claimed again on each later new character.
                            if(PillarsData.All[i].Requirements[j].Amount >= 50)
                                ClaimAchievement(Achievement.ACH_BEFRIEND_EVERYONE);
                        }
                    }
                }
            }
        }
    }

    internal string GenerateQuestReaction(Character character)
    {
        return GenerateDialog(character, StringTables.AllStringTables.QuestReactions);
    }

    /// <summary>
    /// A non-zero OverrideTime wins. With a stop point set, time after the stop runs at
    /// CosmeticTimeMultiplier. Example: stop 1000, real time 1100 and multiplier 0.5 give 1050.
    /// Returns 0 when there is no simulation.
    /// </summary>
    public long GetCosmeticTime()
    {
        if (OverrideTime != 0)
            return (long)OverrideTime;

        if (CurrentSimulation != null)
        {
            if (CosmeticTimeStop != 0)
                return (long)((CurrentSimulation.CurrentTime.CurrentTime - CosmeticTimeStop) * CosmeticTimeMultiplier) + CosmeticTimeStop;

            return CurrentSimulation.CurrentTime.CurrentTime;
        }

        return 0;
    }

    /// <summary>
    /// Solves the GetCosmeticTime formula for the stop point, giving the CosmeticTimeStop at which
    /// cosmetic time right now would equal oldTime. Example: multiplier 0.5, real time 1100,
    /// oldTime 1050 gives (550-1050)/(-0.5)=1000.
    /// </summary>
    public long ReverseCosmeticTime(long oldTime)
    {
        if (CosmeticTimeStop == 0)
            return oldTime;

        return (long)((CosmeticTimeMultiplier * CurrentSimulation.CurrentTime.CurrentTime - oldTime) / (CosmeticTimeMultiplier - 1));
    }

    public long GetCosmeticTimeOfDay()
    {
        return GetCosmeticTime() % FarmTime.TICKS_IN_DAY;
    }

    /// <summary>
    /// Gives a weekday index from 0 to 6, counted from cosmetic day zero.
    /// </summary>
    public long GetCosmeticDay()
    {
        return GetCosmeticTime() / FarmTime.TICKS_IN_DAY % 7;
    }

    /// <summary>
    /// Compares only the time of day against each slot's inclusive start and end and returns the
    /// first match in schedule order. Returns null when no slot covers it. The character must have
    /// an entry in Scheduler.Schedule.
    /// </summary>
    public ScheduleSlot GetCurrentSlot(Character c, long currentTime)
    {
        long time = currentTime % FarmTime.TICKS_IN_DAY;

        foreach (Tuple<long, long, ScheduleSlot> slot in Scheduler.Schedule[c])
        {
            if (slot.Item1 <= time && time <= slot.Item2)
            {
                return slot.Item3;
            }
        }

        return null;
    }

    /// <summary>
    /// Offsets are ticks relative to now, and negative means in the past. Starting at -time
    /// (midnight), it keeps the slot whose end is latest but still before now. Example: time 500
    /// with ends 200 and 400 gives offsets -300 and -100, so the 400 slot wins with -100.
    /// </summary>
    public Tuple<long, ScheduleSlot> GetPreviousSlot(Character c, long currentTime)
    {
        ScheduleSlot lastSlot = null;

        long time = currentTime % FarmTime.TICKS_IN_DAY;
        long lastEnd = -time;
        bool passed = false;

        foreach (Tuple<long, long, ScheduleSlot> slot in Scheduler.Schedule[c])
        {
            if (slot.Item2 - time < 0 && slot.Item2 - time > lastEnd)
            {
                lastSlot = slot.Item3;
                lastEnd = slot.Item2 - time;
                passed = true;
            }
        }

        // With no earlier slot today, a sleep slot for the current day is returned with the offset
        // back to midnight.
        if (!passed)
            lastSlot = new ScheduleSlot(ScheduleSlotType.SLEEP, 0, 0, c, currentTime / FarmTime.TICKS_IN_DAY);

        return new Tuple<long, ScheduleSlot>(lastEnd, lastSlot);
    }

    /// <summary>
    /// The search limit is one tick before tomorrow's wake-up time, measured from now. Example: a
    /// day of 1000 ticks, wake at 300 and time 800 give a limit of 499. A slot starting at 900
    /// (offset 100) is then picked as the nearest later start.
    /// </summary>
    public Tuple<long, ScheduleSlot> GetNextSlot(Character c, long currentTime)
    {
        ScheduleSlot nextSlot = null;

        long time = currentTime % FarmTime.TICKS_IN_DAY;
        long tomorrow = Instance.GetEarlyTime(c, Scheduler.MinWakeupTimeEarly, Scheduler.MinWakeupTime, Scheduler.MinWakeupTimeLate);
        long nextStart = FarmTime.TICKS_IN_DAY + tomorrow - 1 - time;
        bool passed = false;

        foreach (Tuple<long, long, ScheduleSlot> slot in Scheduler.Schedule[c])
        {
            if (slot.Item1 - time > 0 && slot.Item1 - time < nextStart)
            {
                nextSlot = slot.Item3;
                nextStart = slot.Item1 - time;
                passed = true;
            }
        }

        if (!passed)
        {
            nextStart = FarmTime.TICKS_IN_DAY + tomorrow - 1 - time;
            // With no later slot today, the next slot is sleep, dated by the absolute day it starts on.
            nextSlot = new ScheduleSlot(ScheduleSlotType.SLEEP, 0, 0, c, (currentTime + nextStart) / FarmTime.TICKS_IN_DAY);
        }

        return new Tuple<long, ScheduleSlot>(nextStart, nextSlot);
    }

    /// <summary>
    /// Checks role names in a fixed order and returns the first match. If no role matches, it
    /// returns the first non-player character with that given name, or null. One given name also
    /// requires a surname match before falling through.
    /// </summary>
    Character GetCutsceneCharacter(string name)
    {
        if (name == "Player")
            return PlayerCharacter;

        if (name == "Timothy")
        {
            foreach (Character character in CurrentSimulation.AllCharacters)
                if (character.GivenName == name && character.Surname == "Tweed")
                    return character;
        }

        // The day's wedding must exist, or the dictionary lookup throws. Item2 is the partner
        // because proposals store the player as Item1.
        if (name == "Partner")
            return Instance.Weddings[(Instance.CurrentSimulation.CurrentTime.CurrentTime / FarmTime.TICKS_IN_DAY)].Item2;

        // Returns the first character whose current slot, and failing that whose next slot, is at
        // the town hall podium or desk. Among several matches, dictionary order decides.
        if (name == "Officiant")
        {
            foreach(KeyValuePair<Character, Slot> kvp in CurrentSlot)
            {
                if (kvp.Value != null && kvp.Value.Scene == "Section_01_TownHall")
                {
                    if (kvp.Value.Location == "Mayor_Podium" || kvp.Value.Location == "Mayor_Desk")
                    {
                        return kvp.Key;
                    }
                }
            }

            foreach (KeyValuePair<Character, Slot> kvp in NextSlot)
            {
                if (kvp.Value != null && kvp.Value.Scene == "Section_01_TownHall")
                {
                    if (kvp.Value.Location == "Mayor_Podium" || kvp.Value.Location == "Mayor_Desk")
                    {
                        return kvp.Key;
                    }
                }
            }
            return null;
        }

        if (name == "FollowGhost")
            return FollowGhostQuest.Ghost;

        if (name == "Guide")
            return CurrentSimulation.LimboBills[0];

        if (name == "FishingDayDirector")
            return FishingData.Director;

        // When TopScore does not exceed Credits the player is returned, so a tie goes to the
        // player.
        if (name == "FishingDayWinner")
        {
            if (FishingData.TopScore <= FishingData.Credits)
                return PlayerCharacter;
            else
                return FishingData.TopScorer;
        }

        if (name == "CraftingContestHost")
            return CraftingContestData.Host;

        if (name == "CraftingContestWinner")
        {
            // Winner values 0–2 pick that contestant and 4 picks the player. Any other value picks
            // the fourth contestant if the player has not accepted, or the player if they have.
            // Each contestant pick returns null when the array is too short.
            switch (CraftingContestData.Winner)
            {
                case 0:
                    if (CraftingContestData.Contestants.Length == 0)
                        return null;
                    return CraftingContestData.Contestants[0];
                case 1:
                    if (CraftingContestData.Contestants.Length <= 1)
                        return null;
                    return CraftingContestData.Contestants[1];
                case 2:
                    if (CraftingContestData.Contestants.Length <= 2)
                        return null;
                    return CraftingContestData.Contestants[2];
                case 4:
                    return PlayerCharacter;
                default:
                    if (!CraftingContestData.Accepted)
                    {
                        if (CraftingContestData.Contestants.Length <= 3)
                            return null;
                        return CraftingContestData.Contestants[3];
                    }
                    return PlayerCharacter;
            }
        }

        if (name == "CraftingContestant1")
        {
            if (CraftingContestData.Contestants.Length == 0)
                return null;
            return CraftingContestData.Contestants[0];
        }    

        if (name == "CraftingContestant2")
        {
            if (CraftingContestData.Contestants.Length <= 1)
                return null;
            return CraftingContestData.Contestants[1];
        }    

        if (name == "CraftingContestant3")
        {
            if (CraftingContestData.Contestants.Length <= 2)
                return null;
            return CraftingContestData.Contestants[2];
        }    

        if (name == "CraftingContestant4")
        {
            if (CraftingContestData.Contestants.Length <= 3)
                return null;
            return CraftingContestData.Contestants[3];
        }

        // Uses the same rule as the default winner case: the fourth contestant stands in until the
        // player accepts.
        if (name == "PlayerContestant")
        {
            if (!CraftingContestData.Accepted)
            {
                if (CraftingContestData.Contestants.Length <= 3)
                    return null;
                return CraftingContestData.Contestants[3];
            }
            return PlayerCharacter;
        }

        if (name == "Judge1")
        {
            if (CraftingContestData.Judges.Length == 0)
                return null;
            return CraftingContestData.Judges[0];
        }

        if (name == "Judge2")
        {
            if (CraftingContestData.Judges.Length <= 1)
                return null;
            return CraftingContestData.Judges[1];
        }

        if (name == "Judge3")
        {
            if (CraftingContestData.Judges.Length <= 2)
                return null;
            return CraftingContestData.Judges[2];
        }

        if (name == "BakeOffJudge1")
        {
            if (BakeOffData.Judges.Length == 0)
                return null;
            return BakeOffData.Judges[0];
        }

        if (name == "BakeOffJudge2")
        {
            if (BakeOffData.Judges.Length <= 1)
                return null;
            return BakeOffData.Judges[1];
        }

        if (name == "BakeOffJudge3")
        {
            if (BakeOffData.Judges.Length <= 2)
                return null;
            return BakeOffData.Judges[2];
        }

        if (name == "BakeOffWinner")
        {
            // Resolving this name counts a bake-off event every time it is looked up while the
            // player is the winner.
            if (BakeOffData.Winner == PlayerCharacter)
                IncrementEvent(HolidayEvent.BAKE_OFF);
            return BakeOffData.Winner;
        }

        if (name == "BakeOffContestant1")
        {
            if (BakeOffData.Contestants.Length == 0)
                return null;
            return BakeOffData.Contestants[0];
        }

        if (name == "BakeOffContestant2")
        {
            if (BakeOffData.Contestants.Length <= 1)
                return null;
            return BakeOffData.Contestants[1];
        }

        // Viewer numbers in the name start at 1. Example: "BakeOffViewer3" reads Viewers[2], and
        // null is returned when the array is shorter.
        if (name.StartsWith("BakeOffViewer"))
        {
            int viewer;
            int.TryParse(name.Substring("BakeOffViewer".Length), out viewer);
            viewer--;

            if (BakeOffData.Viewers.Length <= viewer)
                return null;
            return BakeOffData.Viewers[viewer];
        }

        foreach (Character character in CurrentSimulation.AllCharacters)
            if (character.GivenName == name && character != PlayerCharacter)
                return character;

        return null;
    }

    /// <summary>
    /// Checks every walking script and returns true if any is playing the given animation id.
    /// </summary>
    public bool CharacterAnimated(int animationId)
    {
        foreach (KeyValuePair<Character, WalkingScript> kvp in _walkingScripts)
            if (kvp.Value.CurrentAnimation == animationId)
                return true;
        
        return false;
    }

    /// <summary>
    /// For each social group in the current scene, all of the group's locations get its tags once
    /// settled characters are found at two or more different group locations. Example: group A,B,C
    /// with one character at A and one at B tags A, B and C. Two characters both at A tag nothing.
    /// </summary>
    public string[] GetSocialTags(UnityLocation location)
    {
        if (!_cacheMade)
        {
            for (int i = 0; i < ConfigData.SocialGroups.All.Length; i++)
            {
                if (ConfigData.SocialGroups.All[i].Scene == _currentScene)
                {
                    // Every location name in the group must exist in the atlas for this scene, or
                    // the lookup below throws.
                    Dictionary<string, UnityDestination> locationsByName = _atlas.DestinationsBySceneAndName[_currentScene];

                    string commonLocation = string.Empty;
                    foreach (KeyValuePair<Character, WalkingScript> kvp in _walkingScripts)
                    {
                        if (!kvp.Key.Location.Traveling && kvp.Key.Location.First != null)
                        {
                            bool contains = false;
                            for (int j = 0; j < ConfigData.SocialGroups.All[i].Locations.Length; j++)
                            {
                                if (kvp.Key.Location.First.Name == ConfigData.SocialGroups.All[i].Locations[j])
                                {
                                    contains = true;
                                    break;
                                }
                            }

                            if (contains)
                            {
                                if (commonLocation != string.Empty && commonLocation != kvp.Key.Location.First.Name)
                                {
                                    foreach (string name in ConfigData.SocialGroups.All[i].Locations)
                                        _socialTagsCache[locationsByName[name]] = ConfigData.SocialGroups.All[i].Tags;
                                    // After a group's locations are tagged, the scan of characters
                                    // stops for that group and moves on to the next.
                                    break;
                                }

                                commonLocation = kvp.Key.Location.First.Name;
                            }
                        }
                    }
                }
            }

            _cacheMade = true;
        }

        // Returns null for travelling characters, characters with no current location, and
        // locations with no tags this frame.
        if (location.Traveling || location.First == null)
            return null;

        if (!_socialTagsCache.ContainsKey(location.First))
            return null;

        return _socialTagsCache[location.First];
    }

    /// <summary>
    /// Builds, for each house type, capacity minus occupants. Type 2 starts at MaxPets. Each
    /// building adds its live, not deleted, count times its HouseSpots, and each player-owned
    /// animal takes one spot from its type. Example: two buildings of 4 spots and 3 owned animals
    /// of that type leave 5.
    /// </summary>
    public Dictionary<int, int> GetAvailableHouseSpots()
    {
        Dictionary<int, int> houseSpotsUsed = new Dictionary<int, int>();

        houseSpotsUsed[2] = MaxPets;

        foreach(KeyValuePair<EntityState, List<Entity>> kvp in Instance.CurrentSimulation.EntitiesByEntityState.Where(kvp => kvp.Key.Base.Values.ContainsKey("HouseType")))
        {
            // HouseType and HouseSpots must parse as integers, because int.Parse throws otherwise.
            int type = int.Parse(kvp.Key.Base.Values["HouseType"]);

            if(!houseSpotsUsed.ContainsKey(type))
                houseSpotsUsed[type] = 0;

            houseSpotsUsed[type] += kvp.Value.Count(kvp2 => !kvp2.MarkedForDelete) * int.Parse(kvp.Key.Base.Values["HouseSpots"]);
        }

        foreach(Character c in CurrentSimulation.Characters)
        {
            if(c.Owner == PlayerCharacter)
            {
                int type = AnimalTypeToInfo[c.Type].HouseType;
                houseSpotsUsed[type]--;
            }
        }

        return houseSpotsUsed;
    }

    /// <summary>
    /// Runs after every Update, so GetSocialTags rebuilds its cache at most once per frame from
    /// that frame's positions.
    /// </summary>
    public void LateUpdate()
    {
        _cacheMade = false;
        _socialTagsCache.Clear();
    }
}
