/*
 * Scores proposed housing layouts, places a mermaid quest item, strips characters out of shared
 * per-character tables, and builds the single active speech bubble, and it also looks up holidays
 * and picks gendered words. AddSpeechBubble is the main path. It registers the meeting, pauses
 * time for talk bubbles, swaps in one bubble, and then, only when no text was supplied, advances
 * MEET quest requirements. It then lets festival, contest and bake-off judges and pending gifts
 * override the text before falling back to a generated greeting. The holiday checks turn the
 * simulation clock into a day-of-year index and match it against the configured holidays.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Reflection.Emit;
using SocialSimulator;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Tables;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = System.Random;
using ScriptableObjects;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// True when the character has a positive Soapy stat or, through the gift table, holds item
    /// 4709 or an item tagged Soap. The ContainsKey test runs first so the ItemGifted lookups are
    /// reached only for gifted characters.
    /// </summary>
    private bool HasGeneralImmunity(Character c)
    {
        return (c.GetStat("Soapy", 0) > 0) || (ItemGifted.ContainsKey(c) && (ItemGifted[c].Id == 4709 || (ItemGifted[c].Tags != null && ItemGifted[c].Tags.Contains("Soap"))));
    }

    /// <summary>
    /// Returns one total for every house in the proposed layout, not a per-house value. Each house
    /// adds family-pair bonuses, bonuses for residents who work at that house, and a quadratic
    /// overcrowding penalty.
    /// </summary>
    private int CalculateHouseValues(Dictionary<House, List<Character>> houseToCharacters, bool makeRoomForChildren)
    {
        int scored = 0;
        foreach (var house in houseToCharacters)
        {
            // Set only when two adults in the house are spouses. It is then used when the capacity
            // is computed below.
            var extraChild = false;  // if this house has space for an extra child we let a child join
            // gives benefit to housing spouses/parents with children, penalty to overcrowding
            for (var firstIndex = 0; firstIndex < house.Value.Count - 1; firstIndex++)
            {
                // this could be written nicer probably at the cost of storing other values
                var character = house.Value[firstIndex];
                // Pairs are visited once each (second index above first), and the relation is
                // looked up only in the earlier resident's Family list. A link recorded only on
                // the later resident is not counted.
                if (Family.ContainsKey(character))
                {
                    for (var index = firstIndex + 1; index < house.Value.Count; index++)
                    {
                        // Every family entry is scanned rather than stopping at the first match,
                        // so repeated entries for the same relative each add their score.
                        for (var familyIndex = 0; familyIndex < Family[character].Count; familyIndex++)
                        {
                            if (Family[character][familyIndex].Item1 == house.Value[index])
                            {
                                if (Family[character][familyIndex].Item2 == "Spouse")
                                {
                                    scored += 200;  // spouses are valuable
                                    if (character.IsAdult() && house.Value[index].IsAdult())
                                    {
                                        extraChild = true;  // enough room for an extra child
                                    }
                                }
                                else if (Family[character][familyIndex].Item2 is "Child" or "Parent")
                                {
                                    // The younger member of the pair is scored. For a "Child"
                                    // entry that is the relative; for a "Parent" entry it is the
                                    // resident whose list is being read.
                                    Character child;
                                    if (Family[character][familyIndex].Item2 == "Child")
                                    {
                                        child = Family[character][familyIndex].Item1;
                                    }
                                    else
                                    {
                                        child = character;
                                    }

                                    // children are valuable, esp those requiring more looking after
                                    if (child.IsBaby())
                                    {
                                        // Babies and student kids score 200, non-student kids 15,
                                        // and any older child 10.
                                        scored += 200;
                                    }
                                    else if (child.IsKid())
                                    {
                                        // kids that want to work do not want to be sat kicking their heels at home
                                        if (!Professions.ContainsKey(child) || Professions[child] != Student)
                                        {
                                            // Only the kid is checked for a Student
                                            // profession. A kid who is not a student gets 15 and a
                                            // student kid gets 200.
                                            scored += 15;
                                        }
                                        else
                                        {
                                            scored += 200;
                                        }
                                    }
                                    else
                                    {
                                        scored += 10;
                                    }
                                }
                                else
                                {
                                    // Any relation label other than Spouse, Child or Parent lands
                                    // here.
                                    scored += 5; // siblings are raising points but not that valuable by themselves
                                }
                            }
                        }
                    }
                }
            }

            // Job bonus: a resident whose profession belongs to this house scores by rank. Houses
            // are matched by name rather than by reference.
            for (var index = 0; index < house.Value.Count; index++)
            {
                var character = house.Value[index];
                if (Professions.ContainsKey(character))
                {
                    // prevent stealing your own job
                    var profession = Professions[character];
                    if (profession.House != null && profession.House.name == house.Key.name)
                    {
                        // Indexing here assumes the profession has a ProfessionData entry holding
                        // this character.
                        switch (ProfessionData[profession].CharacterData[character].Ranking)
                        {
                            case ProfessionRanking.APPRENTICE:
                                scored += 10;
                                break;
                            case ProfessionRanking.WORKER:
                                scored += 20;
                                break;
                            case ProfessionRanking.HEAD:
                            default:
                                // Head and any unlisted rank score 50 scaled by the head
                                // multiplier and then truncated, e.g. a multiplier of 0.5 gives
                                // (int)(50 * 1.5) = 75.
                                scored += (int)(50 * (1 + profession.HeadMultiplier));
                                break;
                        }
                    }
                }
            }

            // With makeRoomForChildren and an adult spouse pair, the allowed count is one below
            // MaxPeople, so one slot is held back.
            var maximum = house.Key.MaxPeople + (makeRoomForChildren ? (extraChild ? -1 : 0) : 0);
            if (house.Value.Count > maximum)
            {
                // Penalty grows with the square of the excess, e.g. MaxPeople 4 reduced to 3, with
                // 5 residents: excess 2, so -50 * 2 * 2 = -200.
                scored += -50 * (house.Value.Count - maximum) * (house.Value.Count - maximum); // strongly penalise overcrowding
            }
        }

        return scored;
    }

    /// <summary>
    /// Looks for any instance of the base item id, checking profession inventories, then character
    /// inventories, then drops. It returns on the first hit.
    /// </summary>
    private bool AnyCopiesOf(long item)
    {
        foreach (var job in Instance.ProfessionData)
        {
            if (job.Value.Inventory.Any(inv => inv.Key.BaseItem.Id == item))
            {
                return true;
            }
        }

        foreach (var character in Instance.CurrentSimulation.Characters)
        {
            if (character.Inventory.Any(inv => inv.Key.BaseItem.Id == item))
            {
                return true;
            }
        }

        if (Instance.CheckAllDrops(item))
        {
            return true;
        }

        return false;
    }

    public void GiveMermaidQuestItem()
    {
        // Only acts while a quest with base id 20 is active and no copy of item 2716 exists
        // anywhere, so at most one copy is handed out at a time.
        if (!Quests.Any(quest => quest.BaseId == 20 && quest.Status == QuestStatus.ACTIVE) ||
            AnyCopiesOf(2716))
        {
            return;
        }

        // should not be ridiculous to create a list of each time
        var mermaids = 0;
        // The mermaids are stored in list order. The two slots and the fallback pick of index 0 or
        // 1 rely on the simulation holding exactly two mermaids.
        var atl = new Character[2];
        var candidates = new List<Character>();
        for (var index = 0; index < CurrentSimulation.Characters.Count; index++)
        {
            if (CurrentSimulation.Characters[index].Type == AnimalType.MERMAID)
            {
                atl[mermaids] = CurrentSimulation.Characters[index];
                mermaids++;
                // Only mermaids already in Section_06 become candidates.
                if (CurrentSimulation.Characters[index].Location.Scene == "Section_06")
                {
                    candidates.Add(CurrentSimulation.Characters[index]);
                }
            }
        }

        if (candidates.Count == 0)
        {
            // danger! nobody in town! Let's drop one.
            var pick = r.Next(2);
            candidates.Add(atl[pick]);
            // The chosen mermaid is moved to the spot matching its slot, e.g. pick 1 goes to
            // Mermaid_Spot2 in Section_06, so the item holder can be found there.
            atl[pick].Location = new UnityLocation
            {
                First = _atlas.DestinationsBySceneAndName["Section_06"][$"Mermaid_Spot{1 + pick}"],
                Scene = "Section_06"
            };
        }

        // One unit of the quest item goes to a random candidate.
        candidates[r.Next(candidates.Count)].Inventory.Add(new StaticItem(BaseItem.AllItemsById[2716], null), 1);
    }


    /// <summary>
    /// Drops the character's entry from its current profession's CharacterData but leaves
    /// Professions[c] as it is. Each lookup is guarded, so a character with no job or no entry is
    /// left untouched.
    /// </summary>
    private void RemoveOldJob(Character c)
    {
        // remove any child character references for the old job
        if (Professions.ContainsKey(c))
        {
            var old = Professions[c];
            if (ProfessionData.ContainsKey(old))
            {
                if (ProfessionData[old].CharacterData.ContainsKey(c))
                {
                    ProfessionData[old].CharacterData.Remove(c);
                }
            }
        }
    }

    /// <summary>
    /// removes this character from the boat - use this when killing a boat character.
    /// </summary>
    /// <param name="c"></param>
    public void RemoveBoatCharacter(Character c)
    {
        // The character is removed from every per-character table listed here so nothing keeps a
        // reference to it.
        CurrentSimulation.Characters.Remove(c);
        CurrentSimulation.AllCharacters.Remove(c);
        CurrentSimulation.PirateBills.Remove(c);
        CurrentSimulation.GhostBills.Remove(c);
        Tags.Remove(c);
        Traits.Remove(c);
        Favorites.Remove(c);
        CharacterToHouses.Remove(c);
        Family.Remove(c);
        Schedules.Remove(c);
        CurrentSlot.Remove(c);
        NextSlot.Remove(c);
        FirstTalk.Remove(c);
        Talked.Remove(c);
        Scheduler.Schedule.Remove(c);
        GivenGoodGift.Remove(c);
        GivenBadGift.Remove(c);

        // The character's own opinions row goes first. The loop then removes its entry from every
        // other character's row.
        CurrentSimulation.Relationships.Remove(c);
        foreach (var relationship in CurrentSimulation.Relationships)
        {
            // remove the other characters opinion of this character
            relationship.Value.Remove(c);
        }
    }


    // try to add a new speech bubble. THIS IS THE PLACE TO PUT QUEST STUFF FOR THE MOMENT
    public void AddSpeechBubble(Character c, string dialogOverride = "", SpeechBubbleType type = SpeechBubbleType.TALK)
    {
        // are you a thing? (the player has no spawned object, only its nav agent)
        if (!_charactersPrefab.ContainsKey(c) && !_navAgents.ContainsKey(c) || _speechBubbles.ContainsKey(c))
        {
            // no thanks
            return;
        }

        // The first bubble with a character records the meeting; later bubbles leave the list
        // unchanged.
        if (!CurrentSimulation.MeetCharacters.Contains(c))
        {
            CurrentSimulation.MeetCharacters.Add(c);
        }

        // Only TALK bubbles freeze time; other bubble types leave the clock running.
        if (type == SpeechBubbleType.TALK)
        {
            // pause the game
            Time.timeScale = 0;
        }

        // where's my speech bubble?
        SpeechBubble2 realSpeech;
        // A cutscene may provide a bubble to reuse instead of instantiating a new one.
        if (CurrentCutscene != null && CurrentCutscene.ReuseBubble != null)
        {
            realSpeech = CurrentCutscene.ReuseBubble;
        }
        else
        {
            // make a thing
            realSpeech = Instantiate(SpeechBubblePrefab, SpeechBubbles).GetComponent<SpeechBubble2>();
        }

        realSpeech.Type = type;
        realSpeech.Character = c;

        // so only one speech bubble remains and we can pick up who we are talking to with little calculations
        // I can imagine speech bubbles looking awful because they don't fade fast enough, but this system is substantially
        // lighter weight for the gpu
        foreach (var old in _speechBubbles)
        {
            // Every previously shown bubble is destroyed, so after this step the dictionary holds
            // only this character's bubble.
            Destroy(old.Value.gameObject);
        }

        _speechBubbles.Clear();
        _speechBubbles[c] = realSpeech;

        // Supplied text skips every step below, including quest progress and gifts, and goes
        // straight to the bubble.
        if (string.IsNullOrWhiteSpace(dialogOverride))
        {
            // any quest updates
            foreach (var quest in Quests)
            {
                if (quest.Status == QuestStatus.ACTIVE)
                {
                    foreach (var req in quest.Requirements)
                    {
                        if (req.Type == QuestRequirementType.MEET)
                        {
                            // TalkedTo makes each character count at most once per requirement.
                            if (!req.TalkedTo.Contains(c))
                            {
                                // Named characters always count when first talked to.
                                if (req.Characters.Contains(c))
                                {
                                    req.CurrentAmount++;
                                    req.TalkedTo.Add(c);
                                }
                                else if (req.Amount - req.CurrentAmount - req.Characters.Count + req.Characters.Intersect(req.TalkedTo).Count() > 0)
                                {
                                    // find anyone with the right tags
                                    // valid candidate!
                                    var passed = true;
                                    // To get here, open slots must remain after reserving one for
                                    // each named character not yet met. E.g. Amount 5,
                                    // CurrentAmount 2, two named characters with one met: 5 - 2 -
                                    // 2 + 1 = 2, so a tag match may still fill a slot.
                                    foreach (var candidate in req.Tags)
                                    {
                                        // A leading "!" makes the tag a must-not-have. The XOR
                                        // passes when the presence of the tag differs from the
                                        // negation, e.g. "!Child" fails for a character tagged
                                        // Child. A character without a Tags entry counts as having
                                        // no tags, and an empty tag list passes anyone.
                                        var not = candidate.StartsWith("!");
                                        var can = not ? candidate[1..] : candidate;
                                        if (!((Instance.Tags.ContainsKey(c) && Instance.Tags[c].Contains(can)) ^ not))
                                        {
                                            passed = false;
                                            break;
                                        }
                                    }

                                    if (passed)
                                    {
                                        req.CurrentAmount++;
                                        req.TalkedTo.Add(c);
                                        // no return because the player is supposed to talk to everyone.  Unlesss dun dun dun
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // fall festival might intercept the dialog
            if (FallFestivalData != null && FallFestivalData.GrangeJudge == c && FallFestivalData.GrangeAccepted &&
                !FallFestivalData.GrangeReward && ConfigData.FallFestivalInfo.GrangeJudgeEnd <= Instance.CurrentSimulation.CurrentTime.GetTimeOfDay()
                && IsHoliday() == "FallFestival")
            {
                // The flag is set before scoring, so the grange result is given only once per
                // festival.
                Instance.FallFestivalData.GrangeReward = true;
                var score = 0;
                // so get the grange test results
                var entries = new SocialSimulator.Data.IReadOnlyDictionary<int, IReadOnlyList<Tuple<StaticItem, int>>>();
                foreach (var entity in CurrentSimulation.Entities)
                {
                    // don't need to check scene or it getting deleted
                    if (entity.EntityState.Base.Id == 33)
                    {
                        entries = entity.EntityState.Inventory;
                        break;
                    }
                }

                var repeats = new Dictionary<long, int>();
                foreach (var entry in entries)
                {
                    // Only the first stack in each non-empty slot is scored.
                    if (entry.Value.Count > 0)
                    {
                        var item = entry.Value[0].Item1.BaseItem;
                        if (!repeats.ContainsKey(item.Id))
                        {
                            repeats[item.Id] = 0;
                        }

                        repeats[item.Id]++;
                        // The item's multiplier is the largest configured scalar among its tags,
                        // or 0 when none match, which makes the item worth 0.
                        var largest = 0;
                        foreach (var tag in item.Tags)
                        {
                            var start = ConfigData.FallFestivalInfo.GrangeScalar.FirstOrDefault(kvp2 => kvp2.Tag == tag);
                            if (start != null)
                            {
                                if (start.Scalar > largest)
                                {
                                    largest = start.Scalar;
                                }
                            }
                        }

                        // Each entry adds price times multiplier, capped, e.g. price 30 with
                        // scalar 3 gives 90, cut to 60 if the cap is 60.
                        score += Math.Min(Shop.UnscaledBuyPrice(new ItemOrAnimal(entry.Value[0].Item1)) * largest,
                            ConfigData.FallFestivalInfo.GrangeCap);
                    }
                }

                foreach (var repeat in repeats)
                {
                    // Duplicates add (count - 1) squared times the configured value, e.g. three of
                    // one item add 4 times it. The score drops only if that value is negative.
                    score += (repeat.Value - 1) * (repeat.Value - 1) * ConfigData.FallFestivalInfo.GrangeRepeatPenalty;
                }

                // a tie is not enough sadly
                if (score > ConfigData.FallFestivalInfo.GrangeWin)
                {
                    IncrementEvent(HolidayEvent.GRANGE_CONTEST);
                    dialogOverride = GetLocalizedUIString("Dialogue - Fall Festival Win");
                    SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.QUEST_TURN_IN);
                    var lol = Instance.PlayerCharacter.Inventory;
                    // Each reward is merged into the player's inventory, increasing an existing
                    // count or creating a new one, and is shown in the drop overlay.
                    foreach (var item in ConfigData.FallFestivalInfo.GrangeJudgeRewards.Items)
                    {
                        var got = item.GetItem();
                        if (lol.ContainsKey(got))
                        {
                            lol[got] += item.Amount;
                        }
                        else
                        {
                            lol[got] = item.Amount;
                        }

                        ItemDropOverlay.AddItem(got, item.Amount);
                    }
                }
                else
                {
                    dialogOverride = GetLocalizedUIString("Dialogue - Fall Festival Loss");
                }
            }

            if (FallFestivalData != null && FallFestivalData.AnimalJudge == c && FallFestivalData.AnimalChosen != null &&
                !FallFestivalData.AnimalResults &&
                ConfigData.FallFestivalInfo.AnimalJudgeEnd <= Instance.CurrentSimulation.CurrentTime.GetTimeOfDay()
                && IsHoliday() == "FallFestival")
            {
                // Set before the roll so the animal contest is decided once per festival.
                Instance.FallFestivalData.AnimalResults = true;
                // so, chance = probability of winning with 0 love
                var probability = ConfigData.FallFestivalInfo.AnimalMinProbability;
                // A chosen animal with no Love stat is treated as having the configured minimum
                // love.
                var love = FallFestivalData.AnimalChosen.GetStat("Love", ConfigData.AnimalPrefabs.LoveMin);
                if (love >= ConfigData.FallFestivalInfo.AnimalMaxLove)
                {
                    probability = ConfigData.FallFestivalInfo.AnimalMaxProbability;
                }
                else
                {
                    // Love is normalised so MinLove maps to 0 and MaxLove to 1, run through the
                    // curve, then scaled into the probability range. E.g. love 50 with limits 0
                    // and 100 gives 0.5; a curve value of 0.5 with probabilities 0.1 to 0.9 gives
                    // 0.5 * 0.8 + 0.1 = 0.5.
                    probability =
                        ConfigData.FallFestivalInfo.AnimalProbabilityCurve.Evaluate(
                            (float)(love - ConfigData.FallFestivalInfo.AnimalMinLove) /
                            (ConfigData.FallFestivalInfo.AnimalMaxLove - ConfigData.FallFestivalInfo.AnimalMinLove)) *
                        (ConfigData.FallFestivalInfo.AnimalMaxProbability - ConfigData.FallFestivalInfo.AnimalMinProbability) +
                        ConfigData.FallFestivalInfo.AnimalMinProbability;
                }

                // NextDouble is below 1, so a probability of 1 always wins and 0 never does.
                if (r.NextDouble() < probability)
                {
                    // win
                    IncrementEvent(HolidayEvent.ANIMAL_CONTEST);
                    dialogOverride = GetLocalizedUIString("Dialogue - Fall Festival Win");
                    SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.QUEST_TURN_IN);
                    var lol = Instance.PlayerCharacter.Inventory;
                    foreach (var item in ConfigData.FallFestivalInfo.AnimalJudgeRewards.Items)
                    {
                        var got = item.GetItem();
                        if (lol.ContainsKey(got))
                        {
                            lol[got] += item.Amount;
                        }
                        else
                        {
                            lol[got] = item.Amount;
                        }

                        ItemDropOverlay.AddItem(got, item.Amount);
                    }
                }
                else
                {
                    dialogOverride = GetLocalizedUIString("Dialogue - Fall Festival Loss");
                }
            }

            // Crafting judges override the dialog only before hour 15. With no break, the last
            // matching judge slot decides the text.
            if (CraftingContestData != null && IsHoliday() == "CraftingContest" && CurrentSimulation.CurrentTime.GetHour() < 15)
            {
                for (var index = 0; index < CraftingContestData.Judges.Length; index++)
                {
                    if (CraftingContestData.Judges[index] == c)
                    {
                        dialogOverride = CraftingContestData.JudgeDialogs[index];
                    }
                }
            }

            // if a judge was specified, target that to this BaseItem
            if (BakeOffData is { Running: true })
            {
                // JudgeItems is read in parallel with Judges. This block runs after the crafting
                // one, so a bake-off judge's greeting replaces any earlier text.
                for (var index = 0; index < BakeOffData.Judges.Length; index++)
                {
                    if (BakeOffData.Judges[index] == c)
                    {
                        dialogOverride = string.Format(GetLocalizedUIString("Bake Off - Greeting"),
                            BaseItem.AllItemsById[BakeOffData.JudgeItems[index]].GetDisplayName());
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(dialogOverride))
            {
                Tuple<StaticItem, int> gift = null;
                // Gifts are held back while a bake-off runs or while the giver is
                // trick-or-treating. The gift then stays queued for a later bubble.
                if (Instance.BakeOffData == null || !Instance.BakeOffData.Running)
                {
                    gift = Gifts.ContainsKey(c) && !IsHolidayTrickOrTreat(c) ? Gifts[c] : null;
                    if (gift != null)
                    {
                        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.ITEM_DROP);
                        var lol = Instance.PlayerCharacter.Inventory;
                        if (lol.ContainsKey(gift.Item1))
                        {
                            lol[gift.Item1] += gift.Item2;
                        }
                        else
                        {
                            lol[gift.Item1] = gift.Item2;
                        }

                        ItemDropOverlay.AddItem(gift.Item1, gift.Item2);
                        Instance.UpdatePlayerInventory(false);
                        // Removing the entry means each queued gift is handed over once.
                        Gifts.Remove(c);
                    }
                }

                // The Gift key is passed only when a gift was actually given, together with its
                // base item, so the greeting can mention it.
                dialogOverride = GenerateDialog(c, StringTables.AllStringTables.Greetings, gift == null ? null : new List<string> { "Gift" },
                    gift?.Item1.BaseItem, new List<string>
                    {
                        "Gift",
                        "TrickOrTreat",
                        "Partner",
                        "Kid",
                        "First",
                        "Tourist",
                        "Captain",
                        "BoatWorker",
                        "MidnightWitch",
                        "GreenWitch",
                        "GhostCaptain",
                        "GhostTourist",
                        "PumpkinMerchant",
                        "GhostVillager",
                        "Lemon",
                        "Rickett",
                        "Hecate",
                        "Napoleon"
                    });
            }
        }

        // At this point the dictionary holds only this character's bubble, so this sets the text
        // on realSpeech.
        _speechBubbles[c].SetTextWithName(dialogOverride);
    }

    public string IsHoliday()
    {
        // The modulo runs before the division, giving a zero-based day within the year. E.g. with
        // 1000 ticks a day and 100000 a year, tick 250500 gives 50500 / 1000 = 50.
        return IsHoliday(CurrentSimulation.CurrentTime.CurrentTime % FarmTime.TICKS_IN_YEAR / FarmTime.TICKS_IN_DAY);
    }

    public string IsHolidayOffset(long offset)
    {
        // The offset is in ticks and wraps into the next year. A negative total leaves a negative
        // remainder, which matches no holiday.
        return IsHoliday((CurrentSimulation.CurrentTime.CurrentTime + offset) % FarmTime.TICKS_IN_YEAR / FarmTime.TICKS_IN_DAY);
    }

    /// <summary>
    /// Returns the name of the first configured holiday on that day, or an empty string when none
    /// matches. Callers compare the result against names such as "FallFestival".
    /// </summary>
    public string IsHoliday(long day)
    {
        for (var index = 0; index < ConfigData.Holidays.All.Length; index++)
        {
            if (ConfigData.Holidays.All[index].DayOfYear == day)
            {
                return ConfigData.Holidays.All[index].Name;
            }
        }

        return "";
    }

    /// <summary>
    /// Same search as IsHoliday(long) but returns the holiday entry, or null when the day has none.
    /// </summary>
    public Holiday HolidayInfo(long day)
    {
        for (var index = 0; index < ConfigData.Holidays.All.Length; index++)
        {
            if (ConfigData.Holidays.All[index].DayOfYear == day)
            {
                return ConfigData.Holidays.All[index];
            }
        }

        return null;
    }

    /// <summary>
    /// True only on Halloween, for characters tagged Child, while the time of day lies within the
    /// scheduler's trick-or-treat window, both ends included.
    /// </summary>
    public bool IsHolidayTrickOrTreat(Character c)
    {
        if (IsHoliday() != "Halloween")
        {
            return false;
        }

        if (!Tags.ContainsKey(c) || !Tags[c].Contains("Child"))
        {
            return false;
        }

        var time = CurrentSimulation.CurrentTime.GetTimeOfDay();
        return Scheduler.HalloweenTrickOrTreatStartBuffer <= time && time <= Scheduler.HalloweenTrickOrTreatEndBuffer;
    }

    private string GenderedStringLocalized(Gender gender, string female, string male, string nb)
    {
        // Picks the raw token by gender, then resolves it through the common-token localisation.
        return GetLocalizedCommonToken(GenderedString(gender, female, male, nb));
    }

    public static string GenderedString(Gender gender, string female, string male, string nb)
    {
        // Any gender other than FEMALE or MALE gets the nb string.
        return gender switch
        {
            Gender.FEMALE => female,
            Gender.MALE => male,
            _ => nb
        };
    }

    private string GenderedItemStringLocalized(ItemGender gender, string female, string male, string plural = null,
        string vowel = null)
    {
        return GetLocalizedCommonToken(GenderedItemString(gender, female, male, plural, vowel));
    }

    /// <summary>
    /// Flags are checked in priority order: plural, then vowel, then female, with male as the
    /// default. Plural and vowel apply only when their string is non-blank, e.g. PLURAL|FEMALE with
    /// no plural string returns female.
    /// </summary>
    public static string GenderedItemString(ItemGender gender, string female, string male, string plural, string vowel)
    {
        if (!string.IsNullOrWhiteSpace(plural) && (gender & ItemGender.PLURAL) == ItemGender.PLURAL)
        {
            return plural;
        }

        if (!string.IsNullOrWhiteSpace(vowel) && (gender & ItemGender.VOWEL) == ItemGender.VOWEL)
        {
            return vowel;
        }

        if ((gender & ItemGender.FEMALE) == ItemGender.FEMALE)
        {
            return female;
        }

        return male;
    }
}
