/*
 * Runs the nightly rollover of the village as one long GameData method that reads and rewrites the
 * shared dictionaries of this partial class (Tags, Professions, ProfessionData, CharacterToHouses,
 * Family, Diseases, Mail and the quest boards) in a fixed sequence. First it swaps boat visitors
 * in or out. Diseases then spread through the day's contact counts and move toward cure or death,
 * and pregnancies, births, aging and old-age deaths advance. Changes that would disturb a
 * collection being walked are staged in local lists such as toKill, newDiseases, newlySickened and
 * reincarnations, then applied in a later pass. After that come funerals and weddings, holiday and
 * blood-moon setup, item freshness, mail and quest countdowns, daily restocking, friend gifts and
 * the filling of leaderless professions. Later steps reuse values settled earlier in the same
 * call; for example, the bedridden list chosen after disease progress decides who can take
 * festival roles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using Newtonsoft.Json;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.Localization.Tables;
using Humanizer;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using FMOD.Studio;
using Steamworks;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = System.Random;
using ScriptableObjects;
using static SimpleSchedule;
using static SocialParameters;
using static StartingInventory;
using static StartingQuests;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Advances the whole village by one day. The order of steps matters: diseases are settled
    /// before births and aging, deaths are processed before marriages, and job reassignment runs
    /// last so it sees the final list of who is alive. On the first day the method returns early,
    /// after the inoculation and limbo setup.
    /// </summary>
    public void ClearDay(bool firstDay = false)
    {
        // Bird and wild-animal daily updates run before any villager logic. They are handed the
        // same r object that the rest of this method calls Next and NextDouble on.
        BirdController.ClearDay(r);
        WildAnimalController.ClearDay(r);
        // Null when no boat is docked today. The null case selects the visitor-departure branch
        // below. The arrival-day disease roll, the crew refresh and the later crafting contest,
        // bake-off and fall festival sections all read this same local rather than asking
        // GetCurrentBoat again.
        BoatScheduleFragment boat = GetCurrentBoat();
        // Only a blessing with id 0 in the loop below can set this. The random-infection step
        // further down consumes it and forces it as the victim if they pass every eligibility
        // filter. Because it is a local, it is lost if that step does not run tonight.
        Character infectTarget = null;
        // The repaired item is mailed back the day after and the pending repair is cleared, so
        // each repair produces exactly one letter.
        StaticItem repairTemp = Repairing;
        if (repairTemp != null)
        {
            // The finished repair goes back to the player as a letter with one attached item,
            // built from the fields set on the next lines.
            Mail temp = new Mail();
            temp.Title = "LETTERS_REPAIR_TITLE";
            temp.Message = "LETTERS_REPAIR_TEXT";
            // The letter is signed by whichever character HighestSeniority picks for a profession
            // list holding only Blacksmith.
            temp.Sender = HighestSeniority(new [] {"Blacksmith"});
            temp.Items = new []
            {
                new Tuple<StaticItem, int, bool>(new StaticItem(repairTemp.BaseItem, null), 1, false)
            };
            temp.Date = CurrentSimulation.CurrentTime.CurrentTime;
            temp.MailType = MailType.REPAIR;
            // Mail is appended to throughout this method. Entries that carry a Quest are counted
            // down near the end, once per death and once per night.
            Mail.Add(temp);
            // Clearing Repairing right after the letter is queued stops the next rollover from
            // mailing the same item again.
            Repairing = null;
        }
        // Expired blessings are collected first and removed after the loop, because removing from
        // Blessings while iterating it would throw.
        List<BlessingData> toRemove = new List<BlessingData>();
        foreach (BlessingData blessing in Blessings)
        {
            // Every blessing loses a day before its expiry test. A blessing with Duration 1 is
            // removed tonight, and one with Duration 3 survives two more rollovers.
            blessing.Duration--;
            if (blessing.Duration <= 0)
            {
                toRemove.Add(blessing);
            }

            // Blessing id 0 is a one-shot that picks a disease by index (its Multiplier rounded)
            // and marks a target to infect later today. It is always removed, whatever Duration
            // remains.
            if (blessing.Id == 0)
            {
                _infectSomeoneWith = ConfigData.DiseaseInfo.Diseases[Mathf.RoundToInt(GetBlessingInfo(blessing.Id).Multiplier)];
                // If several id-0 blessings exist, the last one in Blessings decides both the
                // disease in _infectSomeoneWith and the target.
                infectTarget = blessing.Character;
                toRemove.Add(blessing);
            }
        }

        foreach (BlessingData td in toRemove)
        {
            Blessings.Remove(td);
        }

        // The keys are copied out before the loop because ExpeditionData is reassigned inside it,
        // and assigning to a dictionary while enumerating it throws.
        KeyValuePair<Profession, Tuple<int, int>>[] expeditions = ExpeditionData.ToArray();
        for (int i = 0; i < expeditions.Length; i++)
        {
            // Each profession with an expedition entry is handled on its own. Its pair is
            // rewritten at the end of every iteration, whether or not a new trip was planned.
            Profession profession = expeditions[i].Key;
            Tuple<int,int> time = ExpeditionData[profession];
            // Item1 counts down the days until the expedition starts and Item2 the days until it
            // ends. Both are clamped at -1, so -1/-1 means "nothing scheduled" and triggers a
            // reschedule.
            ExpeditionData[profession] = new Tuple<int, int>(Math.Max(time.Item1-1, -1), Math.Max(time.Item2-1, -1));
            // The pair is re-read after the write so the reschedule test sees the decremented
            // values. For example, (0, 2) becomes (-1, 1) and is left alone; two nights later it
            // reaches (-1, -1) and a new trip is planned.
            time = ExpeditionData[profession];
            
            // The test needs both countdowns at -1. A trip that has started but not ended keeps
            // counting down its end without being replanned.
            if (time.Item1 <= -1 && time.Item2 <= -1)
            {
                // valid[j] marks day offset j from today as usable: it is not a holiday and no
                // higher-priority shift of this profession is working on that weekday. Offsets
                // below MinDaysBetween stay false.
                bool[] valid = new bool[profession.Expedition.MaxDaysBetween+profession.Expedition.MaxLength];
                // Offsets below MinDaysBetween are skipped, so they keep the default false. They
                // can neither be chosen as a start nor counted as part of a stay.
                for (int j = profession.Expedition.MinDaysBetween; j < profession.Expedition.MaxDaysBetween+profession.Expedition.MaxLength; j++)
                {
                    // The candidate day is GetDay plus the offset. It is taken modulo 7 to index
                    // FarmTime.DaysOfWeek and modulo DAYS_IN_YEAR for the holiday lookup.
                    int day = CurrentSimulation.CurrentTime.GetDay()+j;
                    FLAGGED_DAY_OF_WEEK weekDay = FarmTime.DaysOfWeek[day%7];

                    // IsHoliday returns a null or empty string for an ordinary day, so only
                    // non-holiday days go on to the shift check.
                    if (string.IsNullOrEmpty(IsHoliday(day%FarmTime.DAYS_IN_YEAR)))
                    {
                        bool shopOpen = false;
                        
                        foreach (ProfessionSlot professionSlot in profession.ProfessionSlots)
                        {
                            // FLAGGED_DAY_OF_WEEK is used as a bit set: the AND keeps only the
                            // candidate's weekday bit, so a slot whose flags include that bit
                            // matches. Only shifts with a Priority above the expedition's own
                            // block the day; equal priority does not.
                            if (professionSlot.Priority > profession.Expedition.Priority &&
                                (professionSlot.DaysOfWeek & weekDay) == weekDay)
                            {
                                shopOpen = true;
                                break;
                            }
                        }

                        if (!shopOpen)
                        {
                            valid[j] = true;
                        }
                    }
                    
                }

                // numDays counts the start offsets that survive the run-length filter. The later
                // pick uses it as the range of its draw.
                int numDays = 0;
                // Only start offsets below MaxDaysBetween count, and a start needs MinLength
                // consecutive valid days. For example, with MinLength 2 and valid = [F,T,T,F],
                // only offset 1 qualifies.
                for (int j = 0; j < profession.Expedition.MaxDaysBetween; j++)
                {
                    // Clearing valid[j] below only touches the current offset. The run test reads
                    // later slots the filter has not reached yet, so each start is measured
                    // against raw availability. The index j + k stays inside the array as long as
                    // MinLength does not exceed MaxLength.
                    if (valid[j])
                    {
                        for (int k = 0; k < profession.Expedition.MinLength; k++)
                        {
                            if (!valid[j + k])
                            {
                                valid[j] = false;
                                break;
                            }
                        }
                        
                        if (valid[j])
                        {
                            numDays++;
                        }
                    }
                }

                // No qualifying start leaves time at the decremented (-1, -1). That value is
                // written back below, so the same search runs again on the next rollover.
                if (numDays == 0)
                {
                    Debug.LogWarning("Could not find expedition time");
                }
                else
                {
                    // Picks the random-th qualifying start, then extends the stay for as long as
                    // the days remain valid, up to MaxLength.
                    int random = r.Next(numDays);
                    // Offsets from MaxDaysBetween upward may still be true here. The draw is below
                    // numDays, though, and the first numDays true entries in index order all lie
                    // below MaxDaysBetween, so the countdown always stops on a filtered start.
                    for (int j = 0; j < valid.Length; j++)
                    {
                        if (valid[j])
                        {
                            if (random == 0)
                            {
                                // The stay is extended upward from MinLength. Slots still below
                                // MaxDaysBetween hold the filtered flags from the previous loop,
                                // so extension can stop on a day that is free but could not start
                                // a run. Example: MinLength 2, MaxLength 4, start 1, valid[3] true
                                // and valid[4] false end at lastAdded 2, giving (1, 3). If no slot
                                // fails, lastAdded finishes at MaxLength.
                                int lastAdded = profession.Expedition.MinLength;
                                for (; lastAdded < profession.Expedition.MaxLength; lastAdded++)
                                {
                                    if (!valid[j + lastAdded])
                                    {
                                        // The loop stops on the first invalid day, so it steps
                                        // back one to land on the last day that was valid.
                                        lastAdded -= 1;
                                        break;
                                    }
                                }
                                // The result of this call is discarded. It only advances the
                                // random sequence.
                                r.Next(Math.Max(0, lastAdded-profession.Expedition.MinLength));
                                // Item1 is the start offset and Item2 the end offset, both in days
                                // from today. From the next rollover on they feed the countdown at
                                // the top of this loop.
                                time = new Tuple<int, int>(j, j+lastAdded);
                                break;
                            }

                            // Each true slot passed before the chosen one uses up one step of the
                            // draw, so a draw of 2 lands on the third qualifying start.
                            random -= 1;
                        }
                    }    
                }
            }
                
            // Written back every iteration so that the decremented countdown is kept even when no
            // reschedule happened.
            ExpeditionData[profession] = time;
        }
        
        // The special character is found by tag. If the character is absent, it is created once
        // from the starting-character data with an empty family.
        KeyValuePair<Character,List<string>> rickett = Tags.FirstOrDefault(kvp => kvp.Value.Contains("Rickett"));
        // FirstOrDefault on a dictionary yields a default KeyValuePair with a null Key when no
        // character carries the tag. A null Key is how absence is detected here.
        if (rickett.Key == null)
        {
            // If no starting-character entry carries the tag either, nothing is created and the
            // method carries on with no such character.
            StartingCharacter ric = ConfigData.StartingCharacters.All.FirstOrDefault(data => data.Tags.Contains("Rickett"));

            if (ric != null)
            {
                Character rChar = CreateFromStartingCharacter(ric);
                // Tags[rChar] is indexed without a check, so CreateFromStartingCharacter must
                // leave the new character with a tag list. The same holds for every newly created
                // character tagged later in this method.
                Tags[rChar].Add("Starting");
                // The empty family list lets later loops, such as the pregnancy scan, index Family
                // for this character without a key check.
                Family[rChar] = new List<Tuple<Character, string>>();
            }
        }
        else
        {
            // The relationship letter is sent at most once. LetterSent is set before the mail is
            // queued.
            if (!RickettsData.LetterSent && RelationsScore.ContainsKey(rickett.Key) && RelationsScore[rickett.Key] >= ConfigData.RickettsInfo.RelationshipLetter)
            {
                RickettsData.LetterSent = true;

                Mail temp = new Mail();
                temp.MailType = MailType.RICKETT;
                temp.Title = "LETTERS_3_TITLE";
                temp.Sender = rickett.Key;
                temp.Items = new []
                {
                    new Tuple<StaticItem, int, bool>(new StaticItem(BaseItem.AllItemsById[1000000114], null), 1, false)
                };
                temp.Date = CurrentSimulation.CurrentTime.CurrentTime;
                Mail.Add(temp);
            }
            
            // Once TimeUntilDead has passed since the first conversation, the character is tagged
            // Ghost. The tag is added only once.
            if (RickettsData.TimeSpoken > 0 && rickett.Key != null &&  !rickett.Value.Contains("Ghost") && RickettsData.TimeSpoken+ConfigData.RickettsInfo.TimeUntilDead < CurrentSimulation.CurrentTime.CurrentTime)
            {
                rickett.Value.Add("Ghost");
            }
        }
        
        // The lookup is repeated because the character may have just been created. Traits gets an
        // empty entry so later Traits[...] lookups do not throw.
        rickett = Tags.FirstOrDefault(kvp => kvp.Value.Contains("Rickett"));
        if (!Traits.ContainsKey(rickett.Key))
            Traits[rickett.Key] = new string[0];

        // Each witch of the coven is created once, where she is absent.
        foreach (WitchInfo info in ConfigData.Witches.Infos)
        {
            // The check compares GivenName with the witch's FirstName across AllCharacters. Anyone
            // in the full roster with that given name, whether in Characters or not, stops the
            // witch from being created.
            if (!CurrentSimulation.AllCharacters.Any(c => c.GivenName == info.Witch.FirstName))
            {
                CreateWitch(info);
            }
        }

        // today is the whole-day index since time zero; a CurrentTime worth three and a half days
        // of ticks gives 3. It keys the Weddings lookups below and ages the item drops near the
        // end.
        long today = (long) (CurrentSimulation.CurrentTime.CurrentTime/FarmTime.TICKS_IN_DAY);
        DiseaseInfoFragment boatDisease = null;
        // A boat can bring a disease only on its arrival day, only when diseases are enabled, and
        // only after the BoatChance roll succeeds.
        if (boat != null && boat.FirstDayOfYear == CurrentSimulation.CurrentTime.GetDayOfYear() && DiseasesMode != global::DiseasesMode.OFF && r.NextDouble() < ConfigData.DiseaseInfo.BoatChance)
        {
            // Each eligible disease becomes a (disease, weight) pair. sum collects the weights so
            // the later draw can be scaled to their total.
            List<System.Tuple<DiseaseInfoFragment, double>> chances = new List<Tuple<DiseaseInfoFragment, double>>();
            double sum = 0;
            foreach (DiseaseInfoFragment disease in Instance.ConfigData.DiseaseInfo.Diseases)
            {
                // A disease with a zero RandomWeight stays out of the boat pool even if its
                // BoatWeight is positive, because both weights must be above zero.
                if (disease.RandomWeight > 0 && disease.Weight > 0)
                {
                    int seasonSum = 0;
                    // seasonSum totals the whole SeasonWeight array. It is the denominator for
                    // this month's share.
                    foreach (int season in disease.SeasonWeight)
                    {
                        seasonSum += season;
                    }

                    // A disease's boat weight is its Weight times the boat share
                    // BoatWeight/(RandomWeight+BoatWeight), times this month's share of its season
                    // weights. For example, Weight 10, Random 1, Boat 3, season weights [2,1,1,0]
                    // in month 0 gives 10*3/4*2/4 = 3.75.
                    double chance = (double) (disease.Weight*disease.BoatWeight) / (disease.RandomWeight+disease.BoatWeight) * disease.SeasonWeight[CurrentSimulation.CurrentTime.GetMonth()] / (seasonSum);
                    sum += chance;
                    chances.Add(new Tuple<DiseaseInfoFragment, double>(disease, chance));
                }
            }

            if (chances.Count > 0)
            {
                // Roulette selection: walk the cumulative weights until the random value falls
                // inside one of them.
                double diseaseRandom = r.NextDouble() * sum;
                // Roulette example: weights [3.75, 1.25] with sum 5 and a scaled draw of 4.0.
                // Since 4.0 exceeds 3.75, 0.25 is carried to index 1, which it does not exceed, so
                // the second disease is chosen. A value exactly on a boundary stays on the current
                // entry because the test is strict.
                int length = 0;
                while (diseaseRandom > chances[length].Item2)
                {
                    diseaseRandom -= chances[length].Item2;
                    length++;
                }
                boatDisease = chances[length].Item1;
            }
        }
        
        // Set only when the Napoleon tourist arrives in the boat branch below. After bedridden
        // states are settled, it becomes the giver of the kid-target quest.
        Character rickCharacter = null;
        // Despite its name, newDiseases gathers records to take out of Diseases: cures, deaths,
        // departures and ghosts all add to it. One pass near the end removes each entry and calls
        // RemoveDiseaseConditions on it.
        List<DiseaseState> newDiseases = new List<DiseaseState>();
        // On days with no boat, the sick visitors' disease records are queued for removal, and
        // tourists and the pumpkin merchant are sent away.
        if (boat == null)
        {
            List<Character> leavingPirates = new List<Character>();
            foreach (Character pirate in CurrentSimulation.PirateBills)
            {
                // The break means only the first record found for each visitor is queued. On
                // boatless days captains and boat workers stay in PirateBills, and only their
                // disease records are dropped.
                foreach (DiseaseState diseaseState in Diseases)
                {
                    if (diseaseState.Character == pirate)
                    {
                        newDiseases.Add(diseaseState);
                        break;
                    }
                }
                
                if (Tags.ContainsKey(pirate))
                {
                    // Only visitors tagged Tourist or PumpkinMerchant are listed. Removal is
                    // deferred to the loop below, so whatever RemoveBoatCharacter does to the
                    // visitor lists cannot disturb this enumeration.
                    if (Tags[pirate].Contains("Tourist") || Tags[pirate].Contains("PumpkinMerchant"))
                    {
                        leavingPirates.Add(pirate);
                    }
                }
            }

            foreach (Character pirate in leavingPirates)
            {
                RemoveBoatCharacter(pirate);
            }
        }
        else
        {
            BoatInfo temp = null;
            // When several boat configurations share a type, the last match wins.
            foreach (BoatInfo info in ConfigData.BoatInfo)
            {
                if (info.Type == boat.Type)
                {
                    temp = info;
                }
            }

            if (temp != null)
            {
                List<Character> newPirates = new List<Character>();
                // Crew are tagged with this formatted boat-type name, so the string ties existing
                // visitors to this particular boat.
                string boatType = Names.FormatName(boat.Type.ToString());
                List<Character> newWorkers = new List<Character>();
                Character newCaptain = null;
                foreach (Character pirate in CurrentSimulation.PirateBills)
                {
                    // Visitors are tagged with the formatted boat type, so only this boat's
                    // existing crew is reused.
                    if (Tags.ContainsKey(pirate) && Tags[pirate].Contains(boatType))
                    {
                        // A character tagged both Captain and BoatWorker is treated as the
                        // captain. If more than one matching captain is walked, the last one wins.
                        if (Tags[pirate].Contains("Captain"))
                        {
                            newCaptain = pirate;
                        }
                        else if (Tags[pirate].Contains("BoatWorker"))
                        {
                            newWorkers.Add(pirate);
                        }
                    }
                }

                // Only a boat that had no captain gets its first one; a retired captain's
                // replacement is not the first.
                bool firstCaptain = newCaptain == null;
                // Elderly crew are retired and replaced, so a captain never stays on into old age.
                if (newCaptain != null && newCaptain.IsElder())
                {
                    RemoveBoatCharacter(newCaptain);
                    newCaptain = null;
                }

                if (newCaptain == null)
                {
                    // CreateCaptain is told whether this boat had no captain before. A replacement
                    // for a captain retired for age passes false, even though newCaptain is null
                    // here.
                    newCaptain = CreateCaptain(temp, firstCaptain);
                }
                // newPirates collects the arrivals that can carry the boat disease: the captain,
                // reused or new, plus workers and tourists created tonight.
                newPirates.Add(newCaptain);

                List<Character> newToRemove = new List<Character>();
                foreach (Character worker in newWorkers)
                {
                    // Elderly workers are sent away in this loop and taken off the reuse list in
                    // the next one, so newWorkers is not changed while it is enumerated.
                    if (worker.IsElder())
                    {
                        RemoveBoatCharacter(worker);
                        newToRemove.Add(worker);
                    }
                }
                
                foreach (Character worker in newToRemove)
                {
                    newWorkers.Remove(worker);
                }
                
                // Only new workers are added to newPirates. Reused workers are never candidates
                // for carrying the boat disease.
                for (int i = newWorkers.Count; i < temp.WorkerNum; i++)
                {
                    // Example: WorkerNum 3 with one surviving reused worker creates two new
                    // workers. If more workers are reused than WorkerNum, none are created and
                    // none are sent away.
                    newPirates.Add(CreateWorker(temp));
                }

                // Visitors, special tourists and the captain's stock are generated only on the
                // boat's arrival day, not on every day it stays docked.
                if (boat.FirstDayOfYear == CurrentSimulation.CurrentTime.GetDayOfYear())
                {
                    // The Lemon tourist roll happens only on arrival days of the configured boat
                    // type. Once LemonData.SpokenAlive is set it stops for good.
                    if (!LemonData.SpokenAlive && boat.Type == ConfigData.LemonInfo.BoatType)
                    {
                        // The chance rises by ChancePerRoll for each earlier failed roll.
                        // TimesRolled is incremented even on success, and the roll stops only once
                        // SpokenAlive is set.
                        if (r.NextDouble() < ConfigData.LemonInfo.ChanceToBoat + LemonData.TimesRolled * ConfigData.LemonInfo.ChancePerRoll)
                        {
                            // Rising chance example: ChanceToBoat 0.1 and ChancePerRoll 0.05 give
                            // 0.1 on the first arrival, 0.15 on the second and 0.2 on the third.
                            Character newTourist = CreateFromStartingCharacter(ConfigData.LemonInfo.Tourist);
                            Tags[newTourist].Add("Tourist");

                            // The tourist is set up from the same BoatInfo the crew was matched
                            // to.
                            SetBasicBoatInfo(newTourist, temp);

                            CreateDailyInventory(ConfigData.LemonInfo.Inventory, newTourist.Inventory, false, false);
                            // The special tourist is taken off the simple schedule list so it does
                            // not get the generic daily inventory.
                            CurrentSimulation.SimpleScheduleBills.Remove(newTourist);
                        }

                        LemonData.TimesRolled += 1;
                    }

                    // No spoken flag guards this roll, so the Napoleon tourist can be rolled on
                    // every arrival of its boat type.
                    if (boat.Type == ConfigData.NapoleonInfo.BoatType)
                    {
                        // Unlike the roll above, the counter resets on success, so the chance
                        // returns to its base value after each visit.
                        if (r.NextDouble() < ConfigData.NapoleonInfo.ChanceToBoat + NapoleonData.TimesRolled * ConfigData.NapoleonInfo.ChancePerRoll)
                        {
                            Character newTourist = CreateFromStartingCharacter(ConfigData.NapoleonInfo.Tourist);
                            Tags[newTourist].Add("Tourist");

                            SetBasicBoatInfo(newTourist, temp);

                            CreateDailyInventory(ConfigData.NapoleonInfo.Inventory, newTourist.Inventory, false, false);
                            CurrentSimulation.SimpleScheduleBills.Remove(newTourist);
                            NapoleonData.TimesRolled = 0;
                            // Remembered so that, after diseases and bedridden states are settled,
                            // a quest targeting a village kid can be posted with this tourist as
                            // giver.
                            rickCharacter = newTourist;

                            // FirstTalk for the tourist is written only when MeetOnce is set.
                            // Otherwise this code leaves any existing entry untouched.
                            if (NapoleonData.MeetOnce)
                            {
                                FirstTalk[newTourist] = true;
                            }
                        }
                        else
                        {
                            NapoleonData.TimesRolled += 1;
                        }
                    }
                    
                    // VisitorNum generic visitors are created on every arrival day. Earlier
                    // tourists leave through the boatless-day branch above.
                    for (int i = 0; i < temp.VisitorNum; i++)
                    {
                        Character newTourist = null;
                        // A backer tourist is chosen only from backers who don't yet exist among
                        // all characters, so no backer ever appears twice. The code falls back to
                        // a random adult.
                        if (Instance.BackerContent && r.NextDouble() < ConfigData.SocialParameters.BackerTouristChance)
                        {
                            List<BackerCharacter> possibleTourists = new List<BackerCharacter>();
                            for (int j = 0; j < ConfigData.BackerTourists.All.Length; j++)
                            {
                                bool spawned = false;
                                foreach (Character backer in CurrentSimulation.AllCharacters)
                                {
                                    // A backer counts as present if anyone in AllCharacters, not
                                    // just the current Characters list, has a matching
                                    // BackerCharacter row.
                                    if (backer.BackerCharacter == ConfigData.BackerTourists.All[j].Row)
                                    {
                                        spawned = true;
                                        break;
                                    }
                                }

                                if (!spawned)
                                {
                                    possibleTourists.Add(ConfigData.BackerTourists.All[j]);
                                }
                            }
                            
                            if (possibleTourists.Count > 0)
                            {
                                BackerCharacter info = possibleTourists[r.Next(possibleTourists.Count)];
                                // If BackerContent is on and the chance passes but every backer
                                // has already been used, possibleTourists is empty, and the
                                // visitor falls through to a plain CreateAdult below.
                                newTourist = CreateAdult(info);
                            }
                        }
                        
                        if (newTourist == null)
                        {
                            newTourist = CreateAdult();
                        }

                        // Tourist is the tag the boatless-day branch uses to send visitors away,
                        // and the one the festival sections use to pull in extra participants.
                        Tags[newTourist].Add("Tourist");
                        SetBasicBoatInfo(newTourist, temp);

                        // Visitors get the shared BoatSchedule.VisitorInventory. The captain gets
                        // the boat-specific ShipInventory.
                        CreateDailyInventory(ConfigData.BoatSchedule.VisitorInventory, newTourist.Inventory, false, false);
                        newPirates.Add(newTourist);
                    }

                    // The captain's resale stock is cleared each arrival, so items the player sold
                    // last visit are gone.
                    CreateDailyInventory(temp.ShipInventory, newCaptain.Inventory, false, true);
                    newCaptain.ResellerInventory.Clear();
                }

                // boatDisease can only be set on an arrival day, and newPirates holds at least the
                // captain, so the index draw below never gets an empty range.
                if (boatDisease != null)
                {
                    // The boat disease goes to a random member of the new arrivals (captain, new
                    // workers, tourists). The Napoleon tourist is not in this list.
                    Character sicko = newPirates[r.Next(newPirates.Count)];
                    // LastHealth starts at the current Health stat. The player's nightly check
                    // measures health loss from it to scale the cure chance.
                    Diseases.Add(new DiseaseState
                    {
                        Character = sicko,
                        Disease = boatDisease,
                        LastHealth = sicko.GetStat("Health")
                    });
                    // With DEVELOPER_MODE on, a plain-text debug letter reports each disease,
                    // birth, death, wedding and staffing event in this method.
                    if (DEVELOPER_MODE)
                    {
                        Mail.Add(new Mail
                        {
                            Title = $"Debug: Boat Disease",
                            Message = $"{sicko.FullName} arrived with {boatDisease.Name}",
                            Sender = sicko,
                            Date = CurrentSimulation.CurrentTime.CurrentTime
                        });
                    }
                }
            }
        }
        
        // Inoculation runs on the first day and on the first day of each season. CurrentTime
        // modulo a season, divided by a day, gives the day within the season, and 0 means the
        // first day.
        if (firstDay || CurrentSimulation.CurrentTime.CurrentTime % FarmTime.TICKS_IN_MONTH / FarmTime.TICKS_IN_DAY == 0)
        {
            foreach (House house in Houses)
            {
                // Everyone in a house that contains an apothecary is immunized against the
                // inoculation disease. Other villagers rely on their traits for a chance roll.
                bool doctor = false;
                // The scan does not stop at the first apothecary; doctor just stays true once any
                // resident matches. It walks the whole CharacterToHouses map for every house.
                foreach (KeyValuePair<Character,House> kvp in CharacterToHouses)
                {
                    if (kvp.Value == house && Professions.ContainsKey(kvp.Key) &&
                        Professions[kvp.Key].name == "Apothecary")
                    {
                        doctor = true;
                    }
                }

                foreach (KeyValuePair<Character,House> kvp in CharacterToHouses)
                {
                    if (kvp.Value == house)
                    {
                        // The branches are tested in order. An apothecary household wins over
                        // traits, and a villager with both Curious and Superstitious uses only the
                        // Curious rate. Existing immunity is not checked, so a success just sets
                        // the stat to 1 again.
                        if (doctor)
                        {
                            // Immunity is the stat Immune{id}. The contact-spread and
                            // random-infection filters treat a value of 1 as immune to that
                            // disease.
                            kvp.Key.SetStat($"Immune{Instance.ConfigData.DiseaseInfo.InnoculateId}", 1);
                        }
                        else if (Traits.ContainsKey(kvp.Key) && Traits[kvp.Key].Contains("Curious"))
                        {
                            if (r.NextDouble() < ConfigData.SocialParameters.InoculateRateCurious)
                            {
                                kvp.Key.SetStat($"Immune{Instance.ConfigData.DiseaseInfo.InnoculateId}", 1);
                            }
                        }
                        else if (Traits.ContainsKey(kvp.Key) && Traits[kvp.Key].Contains("Superstitious"))
                        {
                            if (r.NextDouble() < ConfigData.SocialParameters.InoculateRateSuperstitious)
                            {
                                kvp.Key.SetStat($"Immune{Instance.ConfigData.DiseaseInfo.InnoculateId}", 1);
                            }
                        }
                        else if (r.NextDouble() < ConfigData.SocialParameters.InoculateRate)
                        {
                            kvp.Key.SetStat($"Immune{Instance.ConfigData.DiseaseInfo.InnoculateId}", 1);
                        }
                    }
                }
            }
        }
        
        List<Character> studentKids = new List<Character>();
        foreach (KeyValuePair<Character,Profession> pair in Instance.Professions)
        {
            // Retired characters still wearing the kid age cosmetic are moved into the Student
            // profession as its head.
            if (pair.Value == Instance.Retired && pair.Key.Cosmetics.ContainsKey(CosmeticSlots.AGE) && pair.Key.Cosmetics[CosmeticSlots.AGE].Id == Character.KidItemId)
            {
                // The AGE slot is checked with ContainsKey before its Id is read, so characters
                // without an age cosmetic are skipped.
                studentKids.Add(pair.Key);
            }
        }

        for (int i = 0; i < studentKids.Count; i++)
        {
            Profession past = Instance.Professions[studentKids[i]];
            // Every kid collected here has past == Retired, so this check always passes.
            if (past != Instance.Student)
            {
                if (past != null && Instance.ProfessionData[past].CharacterData.ContainsKey(studentKids[i]))
                {
                    Instance.ProfessionData[past].CharacterData.Remove(studentKids[i]);
                }
                // The profession name is mirrored as a tag, so the tag and the Professions entry
                // change together here and in every later job change.
                Tags[studentKids[i]].Remove(past.name);
                Tags[studentKids[i]].Add(Student.name);
                Instance.Professions[studentKids[i]] = Instance.Student;
                // Student's ProfessionData is created on demand. Its item dictionaries compare
                // through ItemComparer.Singleton, like the other profession entries created in
                // this method.
                if (!Instance.ProfessionData.ContainsKey(Instance.Student))
                {
                    Instance.ProfessionData[Instance.Student] = new ProfessionData
                    {
                        CharacterData = new Dictionary<Character, ProfessionCharacterData>(),
                        Inventory = new Dictionary<StaticItem, int>(ItemComparer.Singleton),
                        SoldItems = new Dictionary<StaticItem, int>(ItemComparer.Singleton),
                    };
                }
                // Each student is recorded as HEAD of Student, the ranking that Retired entries
                // and kids from dissolved jobs also get elsewhere in this method.
                Instance.ProfessionData[Instance.Student].CharacterData[studentKids[i]] = new ProfessionCharacterData
                {
                    Ranking = ProfessionRanking.HEAD
                };
            }
        }

        // Limbo is seeded once: a special ghost followed by random ghosts until StartingGhosts is
        // reached.
        if (CurrentSimulation.LimboBills == null)
        {
            // A null LimboBills is replaced by an empty list, so the count test and the Add calls
            // below cannot fail.
            CurrentSimulation.LimboBills = new List<Character>();
        }

        if (CurrentSimulation.LimboBills.Count <= 0)
        {
            // The special ghost comes from PillarInfos. Unlike the generic ghosts, it is not
            // explicitly added to AllCharacters or Characters here. It is taken off
            // SimpleScheduleBills and given an empty SimpleSchedule.
            Character rat = CreateFromStartingCharacter(ConfigData.PillarInfos.SpecialGhost);
            CurrentSimulation.SimpleScheduleBills.Remove(rat);
            CurrentSimulation.LimboBills.Add(rat);
            rat.LivesOff = true;
            Schedules[rat] = new SimpleSchedule
            {
                Slots = new Slot[0]
            };
            // The special ghost counts toward StartingGhosts. With StartingGhosts 5 the loop adds
            // four more; with 1 or less it adds none.
            while (CurrentSimulation.LimboBills.Count < ConfigData.PillarInfos.StartingGhosts)
            {
                bool spawnedBacker = false;
                // Backer ghosts are chosen only from backers not already in limbo, so a backer
                // never appears twice.
                if (Instance.BackerContent && r.NextDouble() < ConfigData.PillarInfos.BackerGhostChance)
                {
                    List<BackerCharacter> possibleGhosts = new List<BackerCharacter>();
                    for (int j = 0; j < ConfigData.BackerGhosts.All.Length; j++)
                    {
                        bool spawned = false;
                        // Unlike the boat tourists, backer ghosts are checked only against
                        // LimboBills, not AllCharacters.
                        foreach (Character backer in CurrentSimulation.LimboBills)
                        {
                            if (backer.BackerCharacter == ConfigData.BackerGhosts.All[j].Row)
                            {
                                spawned = true;
                                break;
                            }
                        }

                        if (!spawned)
                        {
                            possibleGhosts.Add(ConfigData.BackerGhosts.All[j]);
                        }
                    }
                    
                    if (possibleGhosts.Count > 0)
                    {
                        BackerCharacter info = possibleGhosts[r.Next(possibleGhosts.Count)];
                        // The second argument true is passed only when creating ghosts, both here
                        // and for the blood moon.
                        Character backer = CreateAdult(info, true);
                        // Ghost villagers go into both AllCharacters and Characters, are marked
                        // LivesOff and are tagged Ghost, Limbo and GhostVillager, the same set the
                        // dead receive later in this method.
                        CurrentSimulation.AllCharacters.Add(backer);
                        CurrentSimulation.Characters.Add(backer);
                        CurrentSimulation.LimboBills.Add(backer);
                        backer.LivesOff = true;
                        Tags[backer].Add("Ghost");
                        Tags[backer].Add("Limbo");
                        Tags[backer].Add("GhostVillager");
                        spawnedBacker = true;
                    }
                }

                // A plain CreateAdult fills the slot when backer content is off, the chance failed
                // or every backer ghost is already in limbo.
                if (!spawnedBacker)
                {
                    Character ghost = CreateAdult();
                    CurrentSimulation.AllCharacters.Add(ghost);
                    CurrentSimulation.Characters.Add(ghost);
                    CurrentSimulation.LimboBills.Add(ghost);
                    ghost.LivesOff = true;
                    Tags[ghost].Add("Ghost");
                    Tags[ghost].Add("Limbo");
                    Tags[ghost].Add("GhostVillager");
                }
            }
        }
        
        // The first day only sets up the world. Salaries, disease progress, births, deaths and so
        // on start from the second day.
        if (firstDay)
        {
            // DemoMode posts board and people quests on the first day. On later days
            // AddBoardAndPeopleQuests is reached near the end of the method instead.
            if (FarmSceneManager.Singleton.DemoMode)
            {
                Quest.AddBoardAndPeopleQuests();
            }
            return;
        }
        
        // Salary and skill gain are per-character nightly increments over the current Characters
        // list.
        foreach (Character character in CurrentSimulation.Characters)
        {
            // Salary builds up only for player-household members with a real job. Retired, Student
            // and Farmhand are excluded.
            if (CharacterToHouses.ContainsKey(character) && PlayerHouse == CharacterToHouses[character] && Professions.ContainsKey(character) && Professions[character] != Retired && Professions[character] != Student && Professions[character] != Instance.ConfigData.SocialParameters.Farmhand)
            {
                // The base pay comes from the rank, and HEAD falls through to the default branch.
                // It is then scaled by the profession's salary band. A band not listed leaves the
                // base pay as it is.
                ProfessionRanking rank = ProfessionData[Professions[character]].CharacterData[character].Ranking;
                // rank, read just above, comes from indexing CharacterData[character] without a
                // check, so every salaried character must have an entry in its profession's data.
                float salary;
                switch (rank)
                {
                    case ProfessionRanking.APPRENTICE:
                        salary = ConfigData.SocialParameters.ApprenticeGold;
                        break;
                    case ProfessionRanking.WORKER:
                        salary = ConfigData.SocialParameters.WorkerGold;
                        break;
                    default:
                        salary = ConfigData.SocialParameters.HeadGold;
                        break;
                }

                // Example: WorkerGold 10 with a HIGH multiplier of 1.25 gives 12.5.
                // Mathf.RoundToInt sends an exact half to the even integer, so 12 is added.
                switch (Professions[character].Salary)
                {
                    case ProfessionSalary.MAYOR:
                        salary *= ConfigData.SocialParameters.SalaryMultiplierMayor;
                        break;
                    case ProfessionSalary.HIGH:
                        salary *= ConfigData.SocialParameters.SalaryMultiplierHigh;
                        break;
                    case ProfessionSalary.MIDDLE:
                        salary *= ConfigData.SocialParameters.SalaryMultiplierMiddle;
                        break;
                    case ProfessionSalary.LOW:
                        salary *= ConfigData.SocialParameters.SalaryMultiplierLow;
                        break;
                }
                // The stat is an integer, so the fractional result is rounded once per day.
                character.SetStat("Salary", character.GetStat("Salary", 0) + Mathf.RoundToInt(salary));
            }

            // Unlike salary, skill gains apply to everyone in Characters whose profession has
            // SkillGains, whatever their household, Retired and Student included.
            if (Professions.ContainsKey(character) && Professions[character].SkillGains != null)
            {
                foreach (ProfessionSkillGain gain in Professions[character].SkillGains)
                {
                    character.AddSkill(gain.Skill, gain.Exp);
                }
            }
        }
        
        // With no scheduler, a null list or no events, relationship scoring is skipped and nothing
        // is cleared.
        if (Scheduler != null && Scheduler.SocialEvents != null && Scheduler.SocialEvents.Count > 0)
        {
            // Only awake, non-player humans who are present today take part in relationship
            // changes.
            List<Character> charactersForTheDay =
                CurrentSimulation.Characters.Where(c => !c.LivesOff && c != PlayerCharacter && c.Type == AnimalType.HUMAN).ToList();
            foreach (SocialEvent socialEvent in Scheduler.SocialEvents)
            {
                NPCSocialInteraction socialInteraction = null;
                // When several interactions share a type, the last one wins.
                foreach (NPCSocialInteraction interaction in ConfigData.SocialParameters.NPCSocialInteractions)
                {
                    if (interaction.Type == socialEvent.Type)
                    {
                        socialInteraction = interaction;
                    }
                }

                if (socialInteraction != null)
                {
                    // Every ordered pair (i, j) with i ≠ j is scored on its own, so each side of a
                    // relationship changes independently.
                    for (int i = 0; i < socialEvent.Characters.Count; i++)
                    {
                        for (int j = 0; j < socialEvent.Characters.Count; j++)
                        {
                            // Both characters must be in today's filtered list. A pair involving
                            // the player, a LivesOff character or a non-human is skipped and no
                            // score changes.
                            if (i != j && charactersForTheDay.Contains(socialEvent.Characters[i].Item1) && charactersForTheDay.Contains(socialEvent.Characters[j].Item1))
                            {
                                // The pair starts from FailureChange and switches to SuccessChange
                                // only when the draw falls below the interpolated chance.
                                int change = socialInteraction.FailureChange;
                                // CalculateCompatibility runs once per ordered pair, so (a, b) and
                                // (b, a) are evaluated separately.
                                int compatibility = CalculateCompatibility(socialEvent.Characters[i].Item1, socialEvent.Characters[j].Item1);
                                // This is half the width of the range, not its midpoint. With a
                                // range from 0 to 100 it is 50, so the two match only when the
                                // minimum is 0.
                                float midCompatibility = (socialInteraction.MaxCompatibility-socialInteraction.MinCompatibility)/2f;
                                float chance = socialInteraction.SuccessBase;
                                // When compatibility equals the half-range value exactly, no
                                // interpolation happens and chance stays at SuccessBase.
                                if (compatibility != midCompatibility)
                                {
                                    if (compatibility > (socialInteraction.MaxCompatibility-socialInteraction.MinCompatibility)/2)
                                    {
                                        // Above the middle, the chance slides from SuccessBase
                                        // toward SuccessMax. For example, with a range of 0–100
                                        // and compatibility 75, the lerp is 0.5, giving the
                                        // average of Base and Max. Compatibility above the maximum
                                        // is capped.
                                        float compatLerp = (Mathf.Min(socialInteraction.MaxCompatibility, compatibility)-midCompatibility) /
                                                         (socialInteraction.MaxCompatibility-midCompatibility);
                                        chance = compatLerp *
                                                 socialInteraction.SuccessMax + (1-compatLerp) * socialInteraction.SuccessBase;
                                    }
                                    else
                                    {
                                        // Below the middle, the chance slides toward SuccessMin.
                                        // The divisor is negative, and so is the numerator, so the
                                        // lerp stays positive.
                                        float compatLerp = (Mathf.Max(socialInteraction.MinCompatibility, compatibility)-midCompatibility) /
                                                         (socialInteraction.MinCompatibility-midCompatibility);
                                        chance = compatLerp *
                                                 socialInteraction.SuccessMin + (1-compatLerp) * socialInteraction.SuccessBase;
                                    }
                                }

                                Debug.Log($"{compatibility} -> {chance}");
                                // Example: a chance of 0.6 applies SuccessChange on draws below
                                // 0.6. A chance at or below 0 applies FailureChange every time.
                                if ((float) r.NextDouble() < chance)
                                {
                                    change = socialInteraction.SuccessChange;
                                }

                                // AllRelationsScore is directional: only i's score toward j
                                // changes here. Missing outer or inner entries are created at 0
                                // first.
                                if (!AllRelationsScore.ContainsKey(socialEvent.Characters[i].Item1))
                                {
                                    AllRelationsScore[socialEvent.Characters[i].Item1] = new Dictionary<Character, int>();
                                }

                                if (!AllRelationsScore[socialEvent.Characters[i].Item1]
                                    .ContainsKey(socialEvent.Characters[j].Item1))
                                {
                                    AllRelationsScore[socialEvent.Characters[i].Item1][socialEvent.Characters[j].Item1] = 0;
                                }
                                AllRelationsScore[socialEvent.Characters[i].Item1][socialEvent.Characters[j].Item1] +=
                                    change;

                                Debug.Log(
                                    $"{socialEvent.Characters[i].Item1.GivenName} -> {socialEvent.Characters[j].Item1.GivenName} {socialInteraction.Type} and -> relationship changed by {change}");
                            }
                        }
                    }
                }
            }

            // The events are consumed, so they are applied only once.
            Scheduler.SocialEvents.Clear();
        }

        // True during the first week after the game starts, offset by StartDifference. During this
        // window the mayor is protected from infection and from old age.
        bool atStart = CurrentSimulation.CurrentTime.CurrentTime-FarmTime.InitialTime.CurrentTime-StartDifference < FarmTime.TICKS_IN_DAY*FarmTime.DAYS_IN_WEEK;

        // The list starts with everyone already sick and grows as new infections happen, so nobody
        // catches two diseases on the same day.
        List<Character> diseasedCharacters = new List<Character>();
        foreach (DiseaseState diseaseState in Diseases)
        {
            diseasedCharacters.Add(diseaseState.Character);
        }

        // toKill collects tonight's deaths from disease, the debug switches, the death cake and
        // old age. Funerals, ghosting and cleanup are applied to all of them together later.
        List<Character> toKill = new List<Character>();
        // Deaths from the debug switches get no entry here, so those characters end up without
        // DeathReason and DeathDisease stats.
        Dictionary<Character, Tuple<DeathReason,long>> toKillReasons = new Dictionary<Character, Tuple<DeathReason, long>>();
        // Infections caught from contact wait here until the Diseases loop ends, and are then
        // filtered by DiseasesMode.
        List<DiseaseState> newlySickened = new List<DiseaseState>();
        foreach (DiseaseState disease in Diseases)
        {
            // Spread runs through today's contact list. A carrier with general immunity does not
            // infect anyone.
            if (ContactTracing.ContainsKey(disease.Character) && !HasGeneralImmunity(disease.Character))
            {
                // Each entry maps a contact to an integer count with this carrier. That count
                // feeds the per-contact term of the infection chance.
                foreach (KeyValuePair<Character, int> kvp in ContactTracing[disease.Character])
                {
                    Character contact = kvp.Key;

                    // Babies, LivesOff characters and non-humans are not infected by contact.
                    if (!contact.IsBaby() &&
                        !contact.LivesOff && contact.Type == AnimalType.HUMAN)
                    {
                        if (Professions.ContainsKey(contact) && Professions[contact].name == "Witch")
                        {
                            continue;
                        }
                        if (diseasedCharacters.Contains(contact))
                        {
                            continue;
                        }

                        if (contact.GetStat($"Immune{disease.Disease.Id}", 0) == 1)
                        {
                            continue;
                        }
                        
                        if (atStart &&
                            Professions.ContainsKey(contact) && Professions[contact].name == "Mayor")
                        {
                            continue;
                        }

                        if (contact.HasCondition(Condition.Soapy))
                        {
                            continue;
                        }
                        if (HasGeneralImmunity(contact))
                        {
                            continue;
                        }

                        if (Tags.ContainsKey(kvp.Key) && Tags[kvp.Key].Contains("Rickett"))
                        {
                            continue;
                        }
                        
                        double chance = 0.1;
                        double perTouching = 0.001;
                        // The chance is Infectious × min(0.1 + 0.001 × contacts, 1). For example,
                        // 100 contacts with Infectious 0.5 gives 0.5 × 0.2 = 0.1. Strong halves it
                        // and Weak doubles it.
                        double infection = disease.Disease.Infectious * Math.Min(kvp.Value*perTouching+chance, 1);

                        // The contact factor reaches its cap of 1 at 900 contacts, where 0.9 plus
                        // 0.1 equals 1. Strong is tested first, so a contact tagged both is only
                        // halved. Doubling can push the value past 1, which then infects whatever
                        // the draw.
                        if (Tags.ContainsKey(contact))
                        {
                            if (Tags[contact].Contains("Strong"))
                            {
                                infection /= 2;
                            }
                            else if (Tags[contact].Contains("Weak"))
                            {
                                infection *= 2;
                            }
                        }
                        
                        if (infection > r.NextDouble())
                        {
                            // New infections are only staged here. They join Diseases after the
                            // loop, because adding to a list while enumerating it throws.
                            newlySickened.Add(new DiseaseState
                            {
                                Character = contact,
                                Disease = disease.Disease, 
                                LastHealth = contact.GetStat("Health")
                            });
                            // Marking the contact at once means a carrier walked later tonight
                            // skips them, so one person gets at most one new record per night.
                            diseasedCharacters.Add(contact);
                            if (DEVELOPER_MODE)
                            {
                                Mail.Add(new Mail
                                {
                                    Title = $"Debug: Disease Spread",
                                    Message = $"{contact.FullName} got {disease.Disease.Name} from {disease.Character.FullName}",
                                    Sender = contact,
                                    Date = CurrentSimulation.CurrentTime.CurrentTime
                                });
                            }
                        }
                    }
                }
            }
            
            // Carriers who are no longer in the current character list have their disease dropped.
            if (!CurrentSimulation.Characters.Contains(disease.Character))
            {
                // A carrier who is no longer in Characters has the record queued for removal but
                // gets no immunity.
                newDiseases.Add(disease);
            }
            else
            {
                // Duration counts nights spent in Characters while sick. It is incremented before
                // any cure or death test, so each day-based limit compares against the new value.
                disease.Duration++;
                
                if (disease.Character == PlayerCharacter)
                {
                    // A fatal player disease only makes sure the fatal condition is present. This
                    // code does not put the player in toKill.
                    if (disease.Fatal)
                    {
                        if (!PlayerCharacter.HasCondition(Condition.ConditionsById[disease.Disease.FatalCondition]))
                        {
                            PlayerCharacter.AddCondition(Condition.ConditionsById[disease.Disease.FatalCondition]);
                        }
                    }
                    else
                    {

                        // LastHealth minus current Health measures how much health was lost since
                        // yesterday. The greater the loss, the lower the cure chance, reaching
                        // zero at 300 days' worth of seconds.
                        long maxStamina = PlayerCharacter.GetStat("Health");
                        
                        // Cure rolls begin once Duration exceeds FirstCureDay; with FirstCureDay
                        // 2, the first roll happens when Duration reaches 3.
                        if (disease.Duration > disease.Disease.FirstCureDay)
                        {
                            // A rise in health since last night makes this negative.
                            long trainingDays = disease.LastHealth-maxStamina;
                            // Mathf.Lerp clamps its factor to 0..1. A health gain gives the full
                            // CureChance, and a loss worth 150 day units halves it.
                            bool cure = r.NextDouble() < Mathf.Lerp(1, 0, trainingDays/FarmTime.TICKS_IN_DAY/300f) * disease.Disease.CureChance;
                            // Once the NPC duration has passed without a cure, the disease turns
                            // fatal if it is deadly, otherwise it ends.
                            if (!cure && disease.Duration > disease.Disease.NPCDuration)
                            {
                                // If the cure fails after NPCDuration, a deadly disease turns
                                // fatal and adds its fatal condition immediately. The next night
                                // the check at the top of this branch finds the condition already
                                // present.
                                if (disease.Disease.NPCDeath)
                                {
                                    disease.Fatal = true;
                                    PlayerCharacter.AddCondition(Condition.ConditionsById[disease.Disease.FatalCondition]);
                                }
                                else
                                {
                                    cure = true;
                                }
                            }

                            // A cured player gets the immunity stat, and the record is queued for
                            // removal with the others.
                            if (cure)
                            {
                                PlayerCharacter.SetStat($"Immune{disease.Disease.Id}", 1);
                                newDiseases.Add(disease);
                            }
                        }

                        // The cooldown condition is removed on every night the disease is
                        // non-fatal, whether or not it was cured tonight.
                        if (disease.Disease.CureConditionCooldown > 0 &&
                            PlayerCharacter.HasCondition(Condition.ConditionsById[
                                disease.Disease.CureConditionCooldown]))
                        {
                            PlayerCharacter.RemoveCondition(
                                Condition.ConditionsById[disease.Disease.CureConditionCooldown]);
                        }

                        // Today's health is stored as the reference point for tomorrow's
                        // comparison.
                        disease.LastHealth = maxStamina;
                    }
                }
                else if (!disease.Character.LivesOff)
                {
                    // An open disease quest from this NPC stops both healing and death until it is
                    // resolved. A natural cure is held as QuestCure instead.
                    bool hasQuest = Quests.Any(q => q.Status == QuestStatus.ACTIVE && q.QuestGiver == disease.Character && q.DiseaseQuest);
                    // hasQuest is true while an active quest from this NPC is flagged
                    // DiseaseQuest. A heal held back as QuestCure is applied on the first night no
                    // such quest is open.
                    if (!hasQuest && disease.QuestCure)
                    {
                        newDiseases.Add(disease);
                        disease.Character.SetStat($"Immune{disease.Disease.Id}", 1);
                    } 
                    else if (ItemGifted.ContainsKey(disease.Character) && ItemGifted[disease.Character].Id == 4709)
                    {
                        newDiseases.Add(disease);
                        disease.Character.SetStat($"Immune{disease.Disease.Id}", 1);
                    }
                    else
                    {
                        if (disease.Fatal)
                        {
                            // A fatal NPC dies after NPCDuration + NPCDeathDuration days, unless a
                            // quest is pending.
                            if (!hasQuest && disease.Duration >=
                                disease.Disease.NPCDuration + disease.Disease.NPCDeathDuration)
                            {
                                // Example: NPCDuration 5 and NPCDeathDuration 3. A failed last-day
                                // heal makes the disease fatal on night 5, and the NPC dies on
                                // night 8, unless a disease quest from them is open that night.
                                toKill.Add(disease.Character);
                                toKillReasons[disease.Character] = new Tuple<DeathReason, long>(DeathReason.DISEASE, disease.Disease.Id);
                                newDiseases.Add(disease);
                            }
                        }
                        else if (disease.Duration <= disease.Disease.NPCDuration)
                        {
                            bool cured = false;
                            // A gift carrying the matching ConditionId value can cure the NPC,
                            // with probability CureConditionChance.
                            if (disease.Disease.CureCondition > 0 && ItemGifted.ContainsKey(disease.Character) &&
                                ItemGifted[disease.Character].Values != null &&
                                ItemGifted[disease.Character].Values.ContainsKey("ConditionId") &&
                                ParseOrDefault(ItemGifted[disease.Character].Values["ConditionId"], -1) ==
                                disease.Disease.CureCondition &&
                                r.NextDouble() < disease.Disease.CureConditionChance)
                            {
                                // The gift must store ConditionId as a value that parses to
                                // CureCondition. An unparsable value becomes -1, which never
                                // matches a positive CureCondition.
                                newDiseases.Add(disease);
                                disease.Character.SetStat($"Immune{disease.Disease.Id}", 1);
                                cured = true;
                            }
                            
                            if (!cured)
                            {
                                // Example: NPCHealing 0.2 and NPCElder 0.5 give elders 0.1 per
                                // night and everyone else 0.2.
                                float healChance = disease.Disease.NPCHealing *
                                                   (disease.Character.IsElder() ? disease.Disease.NPCElder : 1);
                                if (r.NextDouble() < healChance)
                                {
                                    if (hasQuest)
                                    {
                                        // With a disease quest open, a successful heal is only
                                        // remembered. The record stays in Diseases until the quest
                                        // is no longer active.
                                        disease.QuestCure = true;
                                    }
                                    else
                                    {
                                        newDiseases.Add(disease);
                                        disease.Character.SetStat($"Immune{disease.Disease.Id}", 1);
                                    }
                                }
                                else if (disease.Disease.NPCDuration == disease.Duration)
                                {
                                    // Kids and pregnant NPCs cannot turn fatal. On the last night
                                    // they are cured and made immune instead, like anyone with a
                                    // non-deadly disease.
                                    if (disease.Disease.NPCDeath && !disease.Character.IsKid() &&
                                        !disease.Character.HasStat("Pregnant"))
                                    {
                                        disease.Fatal = true;
                                    }
                                    else
                                    {
                                        newDiseases.Add(disease);
                                        disease.Character.SetStat($"Immune{disease.Disease.Id}", 1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // When diseases are off, newly staged infections are discarded. In NPC_ONLY mode, the
        // player is filtered out.
        if (DiseasesMode != global::DiseasesMode.OFF)
        {
            foreach (DiseaseState newDisease in newlySickened)
            {
                // In any mode other than NPC_ONLY every staged infection is added; in NPC_ONLY
                // only the player's is dropped.
                if (DiseasesMode != global::DiseasesMode.NPC_ONLY || newDisease.Character != PlayerCharacter)
                {
                    Diseases.Add(newDisease);
                }
            }
        }

        // Contacts are recorded again from scratch for the next day.
        ContactTracing = new Dictionary<Character, Dictionary<Character, int>>();

        // Debug kill switches. The name filter applies only if it matches someone; otherwise
        // everyone is eligible.
        if (_killAll)
        {
            // characters starts as the live Characters list itself. It is only read, and is
            // swapped for the filtered copy when the name matches someone.
            List<Character> characters = CurrentSimulation.Characters;
            if (!string.IsNullOrWhiteSpace(_infectName))
            {
                List<Character> withName = new List<Character>();
                foreach (Character character in characters)
                {
                    // The kill-all filter matches on GivenName. The single kill and the infection
                    // filter match on FullName.
                    if (character.GivenName.Contains(_infectName))
                    {
                        withName.Add(character);
                    }
                }

                if (withName.Count > 0)
                {
                    characters = withName;
                }
            }

            List<Character> valid = new List<Character>();
            foreach (Character character in characters)
            {
                if (Professions.ContainsKey(character) && Professions[character].name == "Witch")
                {
                    continue;
                }

                // This list does not exclude babies or kids, unlike the single random kill below.
                if (character != PlayerCharacter && character.Type == AnimalType.HUMAN &&
                    !character.LivesOff)
                {
                    if (Tags.ContainsKey(character) && Tags[character].Contains("Rickett"))
                    {
                        continue;
                    }
                    valid.Add(character);
                }
            }

            if (valid.Count > 0)
            {
                toKill.AddRange(valid);
            }

            // The flag is cleared after one use, so it must be set again to act on a later night.
            _killAll = false;
        }
        else if (_killRandomNPC)
        {
            List<Character> characters = CurrentSimulation.Characters;
            if (!string.IsNullOrWhiteSpace(_infectName))
            {
                List<Character> withName = new List<Character>();
                foreach (Character character in characters)
                {
                    if (character.FullName.Contains(_infectName))
                    {
                        withName.Add(character);
                    }
                }

                if (withName.Count > 0)
                {
                    characters = withName;
                }
            }
            
            List<Character> valid = new List<Character>();
            foreach (Character character in characters)
            {
                // The single kill skips babies, kids, the player, non-humans and LivesOff
                // characters. It does not test for witches or the Rickett tag.
                if (!character.IsBaby() && !character.IsKid() && character != PlayerCharacter && character.Type == AnimalType.HUMAN &&
                    !character.LivesOff)
                {
                    valid.Add(character);
                }
            }

            if (valid.Count > 0)
            {
                Character killed = valid[r.Next(valid.Count)];
                toKill.Add(killed);
            }

            _killRandomNPC = false;
        }
        else if (DiseasesMode != global::DiseasesMode.OFF)
        {
            // The blessing-forced disease skips the random roll. The random roll is skipped
            // entirely on days when a boat disease was rolled.
            if (_infectSomeoneWith != null || (boatDisease == null && r.NextDouble() < ConfigData.DiseaseInfo.RandomChance))
            {
                // Random infection is the else branch of the debug switches, so it is skipped on
                // any night a kill switch fires. On such nights _infectSomeoneWith stays set for a
                // later night, while infectTarget, a local, is lost. A blessing disease skips the
                // weighted pick entirely.
                DiseaseInfoFragment disease = _infectSomeoneWith;
                if (disease == null)
                {
                    List<System.Tuple<DiseaseInfoFragment, double>> chances = new List<Tuple<DiseaseInfoFragment, double>>();
                    double sum = 0;

                    foreach (DiseaseInfoFragment randomDisease in ConfigData.DiseaseInfo.Diseases)
                    {
                        if (randomDisease.RandomWeight > 0 && randomDisease.Weight > 0)
                        {
                            int seasonSum = 0;
                            foreach (int season in randomDisease.SeasonWeight)
                            {
                                seasonSum += season;
                            }

                            // Same weighting as the boat roll, but using the RandomWeight share
                            // instead of the boat share.
                            double chance = (double) (randomDisease.Weight*randomDisease.RandomWeight) / (randomDisease.RandomWeight+randomDisease.BoatWeight) * randomDisease.SeasonWeight[CurrentSimulation.CurrentTime.GetMonth()] / (seasonSum);
                            // Example with the boat example's numbers (Weight 10, Random 1, Boat
                            // 3, seasons [2,1,1,0], month 0): 10*1/4*2/4 = 1.25, a third of that
                            // disease's boat weight of 3.75.
                            sum += chance;
                            chances.Add(new Tuple<DiseaseInfoFragment, double>(randomDisease, chance));
                        }
                    }

                    if (chances.Count > 0)
                    {
                        double diseaseRandom = r.NextDouble() * sum;
                        int length = 0;
                        while (diseaseRandom > chances[length].Item2)
                        {
                            diseaseRandom -= chances[length].Item2;
                            length++;
                        }
                
                        disease = chances[length].Item1;
                    }
                }

                // disease stays null only when no disease has both weights positive. In that case
                // nobody is infected and the blessing disease is cleared below.
                if (disease != null)
                {
                    // The filter repeats the contact-spread rules for the whole village. The
                    // player passes it unless NPC_ONLY removes them further down.
                    List<Character> valid = new List<Character>();

                    foreach (Character character in CurrentSimulation.Characters)
                    {
                        if (!character.IsBaby() && !character.LivesOff && character.Type == AnimalType.HUMAN)
                        {
                            if (Professions.ContainsKey(character) && Professions[character].name == "Witch")
                            {
                                continue;
                            }
                            if (diseasedCharacters.Contains(character))
                            {
                                continue;
                            }

                            if (character.GetStat($"Immune{disease.Id}", 0) == 1)
                            {
                                continue;
                            }

                            if (atStart &&
                                Professions.ContainsKey(character) && Professions[character].name == "Mayor")
                            {
                                continue;
                            }

                            if (character.HasCondition(Condition.Soapy))
                            {
                                continue;
                            }
                            if (HasGeneralImmunity(character))
                            {
                                continue;
                            }

                            if (Tags.ContainsKey(character) && Tags[character].Contains("Rickett"))
                            {
                                continue;
                            }
                            
                            valid.Add(character);
                        }
                    }

                    // The blessing target is forced only if they are eligible. Otherwise the name
                    // filter, then a random pick, is used.
                    if (infectTarget != null && valid.Contains(infectTarget))
                    {
                        valid = new List<Character>(){infectTarget};
                        infectTarget = null;
                    }
                    else if (!string.IsNullOrWhiteSpace(_infectName))
                    {
                        // If nobody's FullName contains _infectName, the unfiltered list is kept.
                        List<Character> withName = new List<Character>();
                        foreach (Character character in valid)
                        {
                            if (character.FullName.Contains(_infectName))
                            {
                                withName.Add(character);
                            }
                        }

                        if (withName.Count > 0)
                        {
                            valid = withName;
                        }
                    }

                    // The player is removed after the forced target is chosen. In NPC_ONLY, a
                    // blessing aimed at the player leaves the list empty and nobody is infected
                    // that night.
                    if (DiseasesMode == global::DiseasesMode.NPC_ONLY)
                    {
                        valid.Remove(PlayerCharacter);
                    }

                    if (valid.Count > 0)
                    {
                        Character sicko = valid[r.Next(valid.Count)];
                        Diseases.Add(new DiseaseState
                        {
                            Character = sicko,
                            Disease = disease,
                            LastHealth = sicko.GetStat("Health")
                        });
                        if (DEVELOPER_MODE)
                        {
                            Mail.Add(new Mail
                            {
                                Title = $"Debug: Disease",
                                Message = $"{sicko.FullName} got {disease.Name}",
                                Sender = sicko,
                                Date = CurrentSimulation.CurrentTime.CurrentTime
                            });
                        }
                    }
                }

                // The blessing disease is cleared whenever this branch runs, even when no valid
                // victim was found.
                _infectSomeoneWith = null;
            }
        }

        foreach (DiseaseState diseaseState in Diseases)
        {
            // Anyone marrying today is cured and made immune.
            if (Weddings.ContainsKey(today))
            {
                // Every disease record of either partner is cured and made immune, so nobody is
                // sick on their wedding day.
                if (Weddings[today].Item1 == diseaseState.Character || Weddings[today].Item2 == diseaseState.Character)
                {
                    newDiseases.Add(diseaseState);
                    diseaseState.Character.SetStat($"Immune{diseaseState.Disease.Id}", 1);
                }
            }
        }

        // _previousLevels is created lazily inside the loop. For levels above zero this loop only
        // reads it; it writes it only for level 0.
        foreach (Tuple<string, long> skill in PlayerCharacter.Skills)
        {
            // Any skill level that differs from the level last seen opens the skill-up screen.
            // Level 0 resets the record for that skill.
            if (_previousLevels == null)
            {
                _previousLevels = new Dictionary<string, int>();
            }
            int level = ConfigData.SkillLevels.GetLevel(skill.Item1);
            if (level == 0)
            {
                _previousLevels[skill.Item1] = 0;
            }
            else if (!_previousLevels.ContainsKey(skill.Item1) || _previousLevels[skill.Item1] != level)
            {
                // A skill with no stored entry also counts as changed, so a skill that first
                // reaches level 1 opens the screen.
                _skillUpOpen = true;
            }
        }

        List<Character> bedridden = new List<Character>();

        // Bedridden is rolled afresh each night for every record, so a character can be in bed one
        // day and up the next.
        foreach (DiseaseState diseaseState in Diseases)
        {
            // Only characters who hold a profession can be bedridden. Bedridden characters are
            // excluded from festival roles and from the kid chosen for the quest below.
            if (Professions.ContainsKey(diseaseState.Character) &&
                r.NextDouble() < diseaseState.Disease.NPCBed)
            {
                // Example: NPCBed 0.3 puts the character in bed on about three nights in ten, but
                // only if they hold a profession. Everyone else gets false.
                diseaseState.Bedridden = true;
                bedridden.Add(diseaseState.Character);
            }
            else
            {
                diseaseState.Bedridden = false;
            }
        }

        // The kid quest is posted only on the night the Napoleon tourist arrived, and only while
        // its quest chain is unfinished.
        if (rickCharacter != null && !NapoleonData.QuestChainComplete)
        {
            // Eligible kids are human, not LivesOff and not bedridden tonight. If there are none,
            // no quest is posted.
            IEnumerable<Character> kids = CurrentSimulation.Characters.Where(c1 => c1.Type == AnimalType.HUMAN && c1.IsKid() && !c1.LivesOff && !bedridden.Contains(c1));
            if (kids.Count() > 0)
            {
                // Kids are ranked by the total weight of their tags and traits that match the
                // configured list. The highest scorer becomes the quest target.
                List<Tuple<Character, int>> scores = kids.Select(c =>
                {
                    // Example: a kid with one tag weighted 3 and one trait weighted 2 scores 5. A
                    // string present both as a tag and as a trait counts twice.
                    int score = 0;
                    if (Tags.ContainsKey(c))
                    {
                        foreach (string tag in Tags[c])
                        {
                            foreach (WeightedTrait weightedTrait in ConfigData.NapoleonInfo.Traits)
                            {
                                if (tag == weightedTrait.Trait)
                                {
                                    score += weightedTrait.Weight;
                                }
                            }
                        }
                    }

                    if (Traits.ContainsKey(c))
                    {
                        foreach (string tag in Traits[c])
                        {
                            foreach (WeightedTrait weightedTrait in ConfigData.NapoleonInfo.Traits)
                            {
                                if (tag == weightedTrait.Trait)
                                {
                                    score += weightedTrait.Weight;
                                }
                            }
                        }
                    }

                    return new Tuple<Character, int>(c, score);
                }).ToList();
                
                // A descending sort. Subtracting the two scores is fine while the weights stay
                // small.
                scores.Sort((c0,c1) => c1.Item2 - c0.Item2);
                
                // List.Sort is not stable, so among kids tied for the top score any one may come
                // first. If several unique quests share QuestId, the last one found is used.
                QuestInfo questInfo = null;
                for (int i = 0; i < ConfigData.UniqueQuests.Quests.Length; i++)
                {
                    if (ConfigData.UniqueQuests.Quests[i].Id == ConfigData.NapoleonInfo.QuestId)
                    {
                        questInfo = ConfigData.UniqueQuests.Quests[i];
                    }
                }

                if (questInfo != null)
                {
                    // DaysLeft 2 is decremented once tonight by the PeopleQuests countdown further
                    // down. The offer is therefore visible for one day and removed on the next
                    // rollover.
                    BoardQuest peopleQuest = new BoardQuest
                    {
                        QuestLength = questInfo.TimeUntilExpires,
                        DaysLeft = 2,
                        Type = ProceduralQuestType.UNIQUE,
                        Quest = Quest.CreateQuest(questInfo, null)
                    };
                    peopleQuest.Quest.QuestGiver = rickCharacter;

                    // Requirements[0] is indexed directly, so the configured quest needs at least
                    // one requirement.
                    QuestRequirement requirement = peopleQuest.Quest.Requirements[0];
                    // The quest has two days to be accepted, and its first requirement is tied to
                    // the chosen kid.
                    requirement.Characters = new List<Character>(){scores.First().Item1};
                    PeopleQuests.Add(peopleQuest);
                }
            }
        }

        // Counts non-player minors plus pregnant adults, for comparison against
        // MaxChildrenInVillage. The named exception is excluded.
        int children = 0;
        for (int i = 0; i < CurrentSimulation.Characters.Count; i++)
        {
            // The Soapy condition is cleared for everyone after it has shielded them from
            // tonight's infections. The separate Soapy stat is counted down further below.
            if (CurrentSimulation.Characters[i].HasCondition(Condition.Soapy))
            {
                CurrentSimulation.Characters[i].RemoveCondition(Condition.Soapy, false);
            }
            if (!CurrentSimulation.Characters[i].LivesOff && CurrentSimulation.Characters[i] != Instance.PlayerCharacter && CurrentSimulation.Characters[i].Type == AnimalType.HUMAN && CurrentSimulation.Characters[i].GivenName != "Astra")
            {
                // A pregnant adult counts once, for the unborn baby. A pregnant minor is counted
                // once, as a minor, because of the else-if.
                if (CurrentSimulation.Characters[i].GetStat("Age", 0) < Character.AdultAge)
                {
                    children++;
                }
                else if (CurrentSimulation.Characters[i].HasStat("Pregnant"))
                {
                    children++;
                }
            }
        }

        // reincarnations holds tonight's newborns. They are added to the rosters after the loop
        // because Characters is being enumerated.
        List<Character> reincarnations = new List<Character>();
        foreach (Character character in CurrentSimulation.Characters)
        {
            if (character.Type == AnimalType.HUMAN)
            {
                if (!Tags.ContainsKey(character) || !Tags[character].Contains("Ghost"))
                {
                    // The current day index, used to check whether the spouse slept in the player
                    // house last night.
                    long newDayTotal = (long) (CurrentSimulation.CurrentTime.CurrentTime/FarmTime.TICKS_IN_DAY);
                    // The player's pregnancy counts down by one per night. At zero the condition
                    // and stat are cleared and _babyNameOpen is raised; no baby is created here.
                    if (character == PlayerCharacter)
                    {
                        if (character.HasStat("Pregnant"))
                        {
                            character.ChangeStat("Pregnant", -1);
                            if (character.GetStat("Pregnant") <= 0)
                            {
                                character.RemoveCondition(Condition.Pregnant, true);
                                character.RemoveStat("Pregnant");
                                _babyNameOpen = true;
                            }
                        }
                    }
                    else
                    {
                        // A spouse of the player who shares the current character list follows the
                        // player-family branch: either a pregnancy countdown or a chance for the
                        // baby dialog.
                        if (Family.ContainsKey(character) && Family[character].Any(relation => relation.Item1 == PlayerCharacter && relation.Item2 == "Spouse" && CurrentSimulation.Characters.Contains(relation.Item1)))
                        {
                            if (character.HasStat("Pregnant"))
                            {
                                character.ChangeStat("Pregnant", -1);
                                if (character.GetStat("Pregnant") <= 0)
                                {
                                    character.RemoveCondition(Condition.Pregnant, true);
                                    character.RemoveStat("Pregnant");
                                    _babyNameOpen = true;
                                }
                            }
                            else if (PlayerCharacter.CurrentTask == null || PlayerCharacter.CurrentTask.BaseTask != BaseTask.Sleep ||
                                     (TempHousing.ContainsKey(character) && !Enumerable.Any(TempHousing[character], kvp =>
                                         kvp.Item1 == PlayerHouse || kvp.Item2 != (newDayTotal - 1))) ||
                                     AdoptNextBoat || !CanAddToPlayerHouse() || PlayerCharacter.HasStat("Pregnant") || _babyNameOpen)
                            {
                                // skip
                            }
                            else
                            {
                            
                                // Reaching this branch needs the player asleep, no pending
                                // adoption, room in the player house, the player not pregnant and
                                // no baby-name dialog already pending. A spouse with a
                                // temporary-housing list gets here only if one of its entries is
                                // the player house or is dated some night other than last night;
                                // an empty list blocks the roll.
                                bool hasBaby = false;
                                foreach (Character character1 in CurrentSimulation.Characters)
                                {
                                    // A young child in the house blocks a new baby until
                                    // DaysAfterKidForBaby days after reaching kid age.
                                    if (CharacterToHouses.ContainsKey(character1) && CharacterToHouses[character1] == PlayerHouse && character1.GetStat("Age") < Character.KidAge + ConfigData.SocialParameters.DaysAfterKidForBaby * (long) FarmTime.TICKS_IN_DAY)
                                    {
                                        // Example: with DaysAfterKidForBaby 7, anyone in the
                                        // player house younger than KidAge plus seven days of
                                        // ticks blocks the dialog.
                                        hasBaby = true;
                                        break;
                                    }
                                }

                                // Example: BabyChance 0.1 with a blessing multiplier of 1.5 gives
                                // 0.15. Success only opens the baby dialog; no pregnancy stat is
                                // set here.
                                if (!hasBaby && ConfigData.SocialParameters.BabyChance*GetBlessingMultiplier(1) > r.NextDouble())
                                {
                                    _babyDialogOpen = true;
                                    // The expected child is counted now, so the village cap
                                    // checked below already includes it.
                                    children++;
                                }
                            }

                            // Player-family spouses never fall through to the NPC pregnancy
                            // handling below.
                            continue;
                        }

                        // The stat counts days. For example, "Pregnant" set to 3 gives birth three
                        // days later.
                        if (character.HasStat("Pregnant"))
                        {
                            // Example: a Pregnant value of 1 reaches 0 tonight, and the baby is
                            // born on this rollover.
                            character.ChangeStat("Pregnant", -1);
                            if (character.GetStat("Pregnant") <= 0)
                            {
                                character.RemoveStat("Pregnant");
                                character.RemoveCondition(Condition.Pregnant, true);
                                Character newBaby = CreateBaby(character);
                                // PregnantPartner is removed only after CreateBaby has been called
                                // for the mother.
                                character.RemoveStat("PregnantPartner");
                                // CharacterToHouses[character] is indexed without a check, so an
                                // NPC giving birth must have a house. The baby is assigned the
                                // same house.
                                House babyHouse = CharacterToHouses[character];
                                CharacterToHouses[newBaby] = babyHouse;

                                // Babies are staged and added after the loop, because Characters
                                // is being enumerated.
                                reincarnations.Add(newBaby);
                                // The house's BabyScene and BabyLocation must name an existing
                                // destination in the atlas.
                                UnityDestination babyDestination = _atlas.DestinationsBySceneAndName[babyHouse.BabyScene][babyHouse.BabyLocation];
                                // An entity of base 22 is placed at that destination with
                                // NeedsLocation set, alongside each birth.
                                Entity entity = new Entity(BaseEntity.BaseEntityById[22], 0, null, null, null)
                                {
                                    Destination = babyDestination,
                                    NeedsLocation = true
                                };
                                CurrentSimulation.AddEntity(entity);
                                if (DEVELOPER_MODE)
                                {
                                    Mail.Add(new Mail
                                    {
                                        Title = $"Debug: Baby born",
                                        Message = $"{newBaby.FullName} was born to {character.FullName}!",
                                        Sender = character,
                                        Date = CurrentSimulation.CurrentTime.CurrentTime
                                    });
                                }
                            }
                        }
                    }
                }
            }
        }

        // Babies join both rosters before the aging loop below, so they are aged one day on the
        // night of their birth.
        foreach (Character baby in reincarnations)
        {
            CurrentSimulation.AllCharacters.Add(baby);
            CurrentSimulation.Characters.Add(baby);
        }
        
        // DeathCakeGifted is emptied after the check, so each gift is judged on one night only.
        if (DeathCakeGifted.Count > 0)
        {
            foreach (Character cakeEatee in DeathCakeGifted)
            {
                // The cake kills anyone eligible, except the protected tags, pregnant characters
                // and kids.
                if (!toKill.Contains(cakeEatee) && !cakeEatee.LivesOff && cakeEatee.Type == AnimalType.HUMAN &&
                    cakeEatee!=PlayerCharacter && !Tags[cakeEatee].Contains("Witch") && !Tags[cakeEatee].Contains("Ghost") && !Tags[cakeEatee].Contains("Hunter") && !Tags[cakeEatee].Contains("Apothecary") && !Tags[cakeEatee].Contains("Foraging") && !Tags[cakeEatee].Contains("Rickett") && !cakeEatee.HasStat("Pregnant") && !cakeEatee.IsKid())
                {
                    // Tags[cakeEatee] is indexed without a check, so recipients need a tag list.
                    // Every qualifying eater triggers the achievement claim again.
                    toKill.Add(cakeEatee);
                    toKillReasons[cakeEatee] = new Tuple<DeathReason, long>(DeathReason.POISON, 0);
                    ClaimAchievement(Achievement.ACH_POISON_SOMEONE);
                }
            }

            DeathCakeGifted.Clear();
        }
        
        foreach (Character soapy in CurrentSimulation.Characters)
        {
            if (soapy.HasStat("Soapy"))
            {
                // Example: a Soapy stat of 2 drops to 1 tonight and is removed the following
                // night.
                long left = soapy.GetStat("Soapy", 0);
                if (left > 1)
                {
                    soapy.SetStat("Soapy", left - 1);
                }
                else
                {
                    soapy.RemoveStat("Soapy");
                }
            }
        }

        // Gifts must be read before ItemGifted is cleared. Soap grants two days of the Soapy stat,
        // and the Soapy stat countdown above has already run for today.
        foreach (KeyValuePair<Character, BaseItem> gift in ItemGifted)
        {
            // Soap is recognized by the Soap tag or by base id 4709, the same id the disease step
            // treats as an outright cure.
            if ((gift.Value.Tags != null && gift.Value.Tags.Contains("Soap")) ||
                gift.Value.Id == 4709)
            {
                gift.Key.SetStat("Soapy", 2);
            }
        }

        // ItemGifted is read by the disease step and by the soap check above, so clearing it must
        // stay after both.
        ItemGifted.Clear();

        foreach (Character character in CurrentSimulation.Characters)
        {
            // Ages advance by one day. Babies keep aging even when aging is off, so they still
            // grow into kids.
            if (AgingMode != global::AgingMode.OFF && character.Type == AnimalType.HUMAN &&
                character!=PlayerCharacter && !Tags[character].Contains("Witch") && !Tags[character].Contains("Ghost") && !Tags[character].Contains("Rickett"))
            {
                // Age is kept in ticks, so each night adds one day's worth.
                character.ChangeStat("Age", FarmTime.TICKS_IN_DAY);
            }
            else if (character.IsBaby() && character.Type == AnimalType.HUMAN && character!=PlayerCharacter && !Tags[character].Contains("Witch") && !Tags[character].Contains("Ghost") && !Tags[character].Contains("Rickett"))
            {
                character.ChangeStat("Age", FarmTime.TICKS_IN_DAY);
            }

            // Each stage is triggered a day early (threshold minus one day), so the transition
            // happens on the day the age is crossed. The else-if chain moves a character at most
            // one stage per day.
            if (character.Type == AnimalType.HUMAN && character!=PlayerCharacter && character.IsBaby() &&
                character.GetStat("Age") > Character.KidAge - FarmTime.TICKS_IN_DAY)
            {
                AgeToChild(character);
            }
            else if (character.Type == AnimalType.HUMAN && character!=PlayerCharacter && character.IsKid() &&
                     character.GetStat("Age") > Character.AdultAge - FarmTime.TICKS_IN_DAY)
            {
                // A Student who comes of age becomes Retired HEAD. A kid in any other profession
                // stays in it and is raised to WORKER.
                AgeToAdult(character);
                // Change profession
                if (Professions.ContainsKey(character))
                {
                    if (Professions[character] == Instance.Student)
                    {
                        Tags[character].Remove(Student.name);
                        // ProfessionData[Student] and ProfessionData[Retired] are indexed
                        // directly, so both entries must exist by this point.
                        ProfessionData[Student].CharacterData.Remove(character);
                        Professions[character] = Instance.Retired;
                        Tags[character].Add(Retired.name);
                        ProfessionData[Retired].CharacterData[character] = new ProfessionCharacterData
                        {
                            Ranking = ProfessionRanking.HEAD,
                        };
                    }
                    else
                    {
                        Profession profession = Professions[character];
                        ProfessionData[profession].CharacterData[character].Ranking = ProfessionRanking.WORKER;
                    }
                }
                if (DEVELOPER_MODE)
                {
                    Mail.Add(new Mail
                    {
                        Title = $"Debug: Child -> Adult",
                        Message = $"{character.FullName} grew up!",
                        Sender = character,
                        Date = CurrentSimulation.CurrentTime.CurrentTime
                    });
                }
            }
            else if (character.Type == AnimalType.HUMAN && !Tags[character].Contains("Elderly") &&
                character.GetStat("Age") > Character.OldAge - FarmTime.TICKS_IN_DAY)
            {
                // The elderly stage has no player or AgingMode test, so it also applies to the
                // player. It fires on any night the character still lacks the Elderly tag.
                AgeToElderly(character);
                
                if (DEVELOPER_MODE)
                {
                    Mail.Add(new Mail
                    {
                        Title = $"Debug: Adult -> Elderly",
                        Message = $"{character.FullName} grew up!",
                        Sender = character,
                        Date = CurrentSimulation.CurrentTime.CurrentTime
                    });
                }
            }
            else if (character.Type == AnimalType.HUMAN &&
                     character.GetStat("Age") > Character.DeathRangeMax - FarmTime.TICKS_IN_DAY &&
                     !Tags[character].Contains("Witch") && !Tags[character].Contains("Ghost") && !Tags[character].Contains("Rickett"))
            {
                //KILL THEM
                if (character == PlayerCharacter)
                {
                    // Past DeathRangeMax the player's Health is set to 0 unless PlayerAgingOff is
                    // set. This branch does not test AgingMode and, unlike the roll below, sets no
                    // DeathReason stat.
                    if (!PlayerAgingOff)
                    {
                        character.SetStat("Health", 0);
                    }
                }
                else
                {
                    // In the opening week the mayor does not die of old age.
                    if (!atStart || !Professions.ContainsKey(character) || Professions[character].name != "Mayor")
                    {
                        toKill.Add(character);
                        toKillReasons[character] = new Tuple<DeathReason, long>(DeathReason.OLD_AGE, 0);
                    }
                }
            }
            else if (AgingMode != global::AgingMode.OFF && character.Type == AnimalType.HUMAN &&
                     character.GetStat("Age") > Character.DeathRangeMin - FarmTime.TICKS_IN_DAY &&
                     !Tags[character].Contains("Witch") && !Tags[character].Contains("Ghost") && !Tags[character].Contains("Rickett"))
            {
                //Give them a chance
                double chance = 1.0 / ((Character.DeathRangeMax - character.GetStat("Age")) / FarmTime.TICKS_IN_DAY);
                // Ages beyond DeathRangeMax minus a day are caught by the branch above, so the
                // remaining-days divisor here is at least 1. Example: 10 days left gives 0.1 per
                // night, 2 days left 0.5 and 1 day left 1.0. A character who turned elderly
                // tonight skips this roll because of the else-if chain.
                if (r.NextDouble() < chance)
                {
                    if (character == PlayerCharacter)
                    {
                        character.SetStat("DeathReason", (long) DeathReason.OLD_AGE);
                        character.SetStat("Health", 0);
                    }
                    else
                    {
                        toKill.Add(character);
                        toKillReasons[character] = new Tuple<DeathReason, long>(DeathReason.OLD_AGE, 0);
                    }
                }
            }
        }

        // A negative value starts a new countdown in scaled days. When it reaches 0, a village
        // pregnancy is guaranteed.
        if (_lastBaby < 0)
        {
            // r.Next(Max - Min + 1) + Min covers NextBabyMin to NextBabyMax inclusive. With 10 and
            // 20 it yields one of eleven values before ScaleAge converts it.
            _lastBaby = ScaleAge(r.Next(ConfigData.SocialParameters.NextBabyMax-ConfigData.SocialParameters.NextBabyMin + 1)+ConfigData.SocialParameters.NextBabyMin);
        }
        else if (_lastBaby > 0 && AgingMode != global::AgingMode.OFF)
        {
            // With aging off, the countdown stays at its current value, so it does not move toward
            // the guaranteed pregnancy.
            _lastBaby--;
        }
        
        List<Tuple<Character, Character>> couples = new List<Tuple<Character, Character>>();
        List<Character> handledForPregnancies = new List<Character>();
        foreach (Character character in CurrentSimulation.Characters)
        {
            // The child cap applies only while the countdown is still running. Once it reaches 0 a
            // baby still comes.
            if (children >= ConfigData.SocialParameters.MaxChildrenInVillage && _lastBaby != 0)
            {
                break;
            }
            
            // Characters already pregnant, dying tonight, without a house or LivesOff are skipped,
            // as is anyone marked as handled during their spouse's turn.
            if (CanPregnant(character) && !handledForPregnancies.Contains(character) && !character.HasStat("Pregnant") && !toKill.Contains(character) && CharacterToHouses.ContainsKey(character) && !character.LivesOff)
            {
                // Family[character] is indexed without a check, so anyone who passes CanPregnant
                // here must have a family list.
                foreach (Tuple<Character,string> kvp in Family[character])
                {
                    Character spouse = kvp.Item1;
                    // The spouse must be in Characters, share the same house, pass CanPregnant,
                    // and be neither LivesOff nor dying tonight.
                    if (CurrentSimulation.Characters.Contains(spouse) && kvp.Item2 == "Spouse" && !spouse.LivesOff && CanPregnant(spouse) && !toKill.Contains(spouse) && CharacterToHouses.ContainsKey(spouse) && CharacterToHouses[spouse] == CharacterToHouses[character])
                    {
                        // If the character is in today's wedding, this family entry is skipped and
                        // the scan moves on to the next one.
                        if (Weddings.ContainsKey(today) && (Weddings[today].Item1 == character || Weddings[today].Item2 == character))
                        {
                            continue;
                        }

                        // The spouse is marked as handled, so the same couple is not rolled twice
                        // when the loop reaches the spouse.
                        handledForPregnancies.Add(spouse);
                        House house = CharacterToHouses[character];

                        int babies = 0;

                        foreach (KeyValuePair<Character,House> kvp1 in CharacterToHouses)
                        {
                            if (kvp1.Value == house)
                            {
                                if (kvp1.Key.HasStat("Pregnant"))
                                {
                                    babies++;
                                }

                                // Each resident counts once and each pregnancy once more. For
                                // example, two adults, one of them pregnant, counts 3 against
                                // MaxPeople.
                                babies++;
                            }
                        }

                        // Example: MaxPeople 3 with two adults, one of them pregnant, counts 3 and
                        // blocks another pregnancy in that house.
                        if (babies >= house.MaxPeople)
                        {
                            continue;
                        }

                        bool hasBaby = false;
                        foreach (Character character1 in CurrentSimulation.Characters)
                        {
                            // Same young-child test as the player-family case above, applied to
                            // this couple's house.
                            if (CharacterToHouses.ContainsKey(character1) && CharacterToHouses[character1] == house && character1.GetStat("Age") < Character.KidAge + ConfigData.SocialParameters.DaysAfterKidForBaby * (long) FarmTime.TICKS_IN_DAY)
                            {
                                hasBaby = true;
                                break;
                            }
                        }

                        // A young child in the house ends this character's check. The break also
                        // skips the couples list.
                        if (hasBaby)
                        {
                            break;
                        }
                        
                        // Example: PregnancyChance 0.02, a blessing multiplier of 1 and a
                        // ScaleAge() of 2 give 0.01 per night for the couple.
                        if (r.NextDouble() < ConfigData.SocialParameters.PregnancyChance*GetBlessingMultiplier(1) / ScaleAge())
                        {
                            // One draw picks which partner carries. The other partner's roster
                            // index is stored as PregnantPartner.
                            Character pregnant = r.Next(2) == 0 ? character : spouse;
                            Character partner = pregnant == character ? spouse : character;
                            pregnant.SetStat("Pregnant", 3);
                            // The partner is stored by their index in AllCharacters, so the index
                            // must stay stable until the birth.
                            pregnant.SetStat("PregnantPartner", CurrentSimulation.AllCharacters.IndexOf(partner));
                            if (DEVELOPER_MODE)
                            {
                                Mail.Add(new Mail
                                {
                                    Title = $"Debug: Pregnancy",
                                    Message = $"{pregnant.FullName} is pregnant with {partner.FullName}'s baby!",
                                    Sender = pregnant,
                                    Date = CurrentSimulation.CurrentTime.CurrentTime
                                });
                            }

                            // _lastBaby becomes -1, so the next rollover draws a fresh countdown.
                            _lastBaby = -1;
                            children++;
                            // The break ends this character's family scan, so each character takes
                            // part in at most one pregnancy per night.
                            break;
                        }
                        
                        // Couples are gathered only when the countdown reaches 0, for the
                        // guaranteed pregnancy below.
                        if (_lastBaby != 0)
                        {
                            break;
                        }

                        // Only couples whose ordinary roll failed while the countdown sits at 0
                        // are gathered.
                        couples.Add(new Tuple<Character, Character>(character, spouse));
                        break;
                    }
                }
            }
        }

        // Guaranteed pregnancy: a random eligible couple is chosen, then a random partner carries.
        if (couples.Count > 0 && _lastBaby == 0)
        {
            // Example: with three gathered couples, one draw picks the couple and a second picks
            // the carrier within it.
            Tuple<Character, Character> couple = couples[r.Next(couples.Count)];
            Character pregnant = r.Next(2) == 0 ? couple.Item1 : couple.Item2;
            Character partner = pregnant == couple.Item1 ? couple.Item2 : couple.Item1;
            string partnerName = partner.FullName;
            pregnant.SetStat("Pregnant", 3);
            pregnant.SetStat("PregnantPartner", CurrentSimulation.AllCharacters.IndexOf(partner));
            if (DEVELOPER_MODE)
            {
                Mail.Add(new Mail
                {
                    Title = $"Debug: Pregnancy",
                    Message = $"{pregnant.FullName} is pregnant with {partnerName}'s baby!",
                    Sender = pregnant,
                    Date = CurrentSimulation.CurrentTime.CurrentTime
                });
            }

            _lastBaby = -1;
            children++;
        }

        // Job changes the player queued take effect for player-household members, who start as
        // apprentices.
        foreach (KeyValuePair<Character, Profession> nextJob in NextDayProfessions)
        {
            // Queued changes apply only to non-player, non-LivesOff members of the player house.
            // Every other entry is dropped when the queues are cleared below.
            if (nextJob.Key != PlayerCharacter && !nextJob.Key.LivesOff && CharacterToHouses.ContainsKey(nextJob.Key) && CharacterToHouses[nextJob.Key] == PlayerHouse)
            {
                // RemoveOldJob runs before the tag swap, while Professions still holds the old
                // job.
                RemoveOldJob(nextJob.Key);
                if (Professions.ContainsKey(nextJob.Key))
                {
                    Tags[nextJob.Key].Remove(Professions[nextJob.Key].name);
                }
                Tags[nextJob.Key].Add(nextJob.Value.name);
                Professions[nextJob.Key] = nextJob.Value;
                if (!ProfessionData.ContainsKey(nextJob.Value))
                {
                    ProfessionData[nextJob.Value] = new ProfessionData
                    {
                        CharacterData = new Dictionary<Character, ProfessionCharacterData>(),
                        Inventory = new Dictionary<StaticItem, int>(ItemComparer.Singleton),
                        SoldItems = new Dictionary<StaticItem, int>(ItemComparer.Singleton)
                    };
                }
                // A queued change starts at APPRENTICE. An adult in a profession other than
                // Retired, Student or Farmhand is raised to WORKER by the promotion pass near the
                // end of this same rollover.
                ProfessionData[nextJob.Value].CharacterData[nextJob.Key] = new ProfessionCharacterData
                {
                    Ranking = ProfessionRanking.APPRENTICE
                };
            }
        }

        // Both job queues are cleared whether or not their entries were applied.
        NextDayProfessions.Clear();
        NextDayProfessionChoices.Clear();

        // Weddings and dates involving the dead are cancelled. Only the last match of each is
        // removed.
        foreach (Character dead in toKill)
        {
            // -1 serves as the no-match marker for the Weddings and Dates keys.
            long weddingKey = -1;
            foreach (KeyValuePair<long, Tuple<Character, Character>> wedding in Weddings)
            {
                if (wedding.Value.Item1 == dead || wedding.Value.Item2 == dead)
                {
                    weddingKey = wedding.Key;
                }
            }

            if (weddingKey != -1)
            {
                Weddings.Remove(weddingKey);
            }

            long dateKey = -1;
            foreach (KeyValuePair<long, Tuple<Character, int>> date in Dates)
            {
                if (date.Value.Item1 == dead)
                {
                    dateKey = date.Key;
                }
            }

            if (dateKey != -1)
            {
                Dates.Remove(dateKey);
            }

            // Characters already LivesOff skip the funeral and the ghosting, but still lose their
            // house and schedule entries below.
            if (!dead.LivesOff)
            {
                // The funeral goes on the first free day from tomorrow that has no other funeral,
                // no wedding and no holiday.
                long funeralDay = CurrentSimulation.CurrentTime.CurrentTime/FarmTime.TICKS_IN_DAY + 1;
                // Example: with today as day 40, a wedding on 41 and nothing on 42, the funeral
                // goes on day 42. Several deaths on one night get distinct days, because each one
                // claims its day in Funerals before the next is placed.
                while (Funerals.ContainsKey(funeralDay) || Weddings.ContainsKey(funeralDay) || !string.IsNullOrEmpty(IsHoliday(funeralDay % FarmTime.DAYS_IN_YEAR)))
                {
                    funeralDay++;
                }

                Funerals[funeralDay] = dead;
                // The funeral letter lists the dead character as its sender.
                Mail.Add(new Mail
                {
                    MailType = MailType.FUNERAL,
                    Title = "LETTERS_FUNERAL_TITLE",
                    Sender = dead,
                    Date = CurrentSimulation.CurrentTime.CurrentTime
                });

                if (Professions.ContainsKey(dead))
                {
                    // RemoveOldJob is called before the Professions entry is dropped, so it can
                    // still see the dead character's job.
                    RemoveOldJob(dead);
                    Professions.Remove(dead);
                }

                CurrentSimulation.LimboBills.Add(dead);
                // The dead move to limbo as ghosts. LivesOff makes this branch run only once per
                // character.
                dead.LivesOff = true;
                Tags[dead].Add("Ghost");
                Tags[dead].Add("Limbo");
                Tags[dead].Add("GhostVillager");
                // Died records the tick of death. DeathReason and DeathDisease are set only when
                // toKillReasons has an entry.
                dead.SetStat("Died", CurrentSimulation.CurrentTime.CurrentTime);
                if (toKillReasons.ContainsKey(dead))
                {
                    dead.SetStat("DeathReason", (long) toKillReasons[dead].Item1);
                    if (toKillReasons[dead].Item1 == DeathReason.DISEASE)
                    {
                        dead.SetStat("DeathDisease", toKillReasons[dead].Item2);
                    }
                }
            }

            // House and scheduler removal run for every name in toKill, including those skipped by
            // the LivesOff test above.
            CharacterToHouses.Remove(dead);
            // The day's plan drops them too: with no house, their sleep has no bed to go to.
            Scheduler.Schedule.Remove(dead);
            if (DEVELOPER_MODE)
            {
                if (toKillReasons.ContainsKey(dead))
                {
                    Mail.Add(new Mail
                    {
                        Title = $"Debug: Death",
                        Message = $"{dead.FullName} died from {toKillReasons[dead]}",
                        Sender = dead,
                        Date = CurrentSimulation.CurrentTime.CurrentTime
                    });
                }
                else
                {
                    Mail.Add(new Mail
                    {
                        Title = $"Debug: Death",
                        Message = $"{dead.FullName} died!",
                        Sender = dead,
                        Date = CurrentSimulation.CurrentTime.CurrentTime
                    });
                }
            }

            // An active quest given by the dead is cancelled. A relationship, insult or gift
            // requirement naming the dead cancels its quest whatever the quest's current status.
            foreach (Quest quest in Quests)
            {
                if (quest.Status == QuestStatus.ACTIVE && quest.QuestGiver == dead)
                {
                    quest.Status = QuestStatus.CANCELLED;
                }

                for (int i = 0; i < quest.Requirements.Count; i++)
                {
                    if (quest.Requirements[i].Type == QuestRequirementType.RELATIONSHIP || quest.Requirements[i].Type == QuestRequirementType.INSULT || quest.Requirements[i].Type == QuestRequirementType.GIFT)
                    {
                        if (quest.Requirements[i].Characters != null && quest.Requirements[i].Characters.Contains(dead))
                        {
                            quest.Status = QuestStatus.CANCELLED;
                        }
                    }
                }
            }

            // Board and people quests from the dead are collected first and removed afterwards, so
            // neither list changes while it is walked.
            foreach (List<BoardQuest> questBoard in new [] {BoardQuests, PeopleQuests})
            {
                List<BoardQuest> toCancel = new List<BoardQuest>();
                foreach (BoardQuest boardQuest in questBoard)
                {
                    if (boardQuest.Quest.QuestGiver == dead)
                    {
                        toCancel.Add(boardQuest);
                    }
                }

                foreach (BoardQuest boardQuest in toCancel)
                {
                    questBoard.Remove(boardQuest);
                }
            }

            // This decrement runs once per death, on top of the daily decrement further down, so
            // mail quests lose an extra day for each death.
            for (int i = 0; i < Mail.Count; i++)
            {
                // Example: a mail quest with DaysLeft 2 on a night with two deaths reaches 0 here
                // and is marked CANCELLED, so the nightly pass later skips it. A quest that
                // reaches 0 in the nightly pass is marked EXPIRED instead.
                if (Mail[i].Quest != null && Mail[i].QuestStatus == MailQuestStatus.UNDECIDED)
                {
                    Mail[i].Quest.DaysLeft--;
                    if (Mail[i].Quest.DaysLeft == 0)
                    {
                        Mail[i].QuestStatus = MailQuestStatus.CANCELLED;
                    }
                }
            }

            foreach (DiseaseState diseaseState in Diseases)
            {
                if (diseaseState.Character == dead)
                {
                    // Every disease record of the dead is queued, not just the first.
                    newDiseases.Add(diseaseState);
                }
            }
        }

        // Disease records are dropped for anyone without tags or now tagged as a ghost. All
        // removals run together here, after every list has been read.
        foreach (DiseaseState diseaseState in Diseases)
        {
            if (!Tags.ContainsKey(diseaseState.Character) || Tags[diseaseState.Character].Contains("Ghost"))
            {
                newDiseases.Add(diseaseState);
            }
        }

        // Removals happen here, after the last loop over Diseases, so none of them disturbs an
        // enumeration.
        foreach (DiseaseState diseaseState in newDiseases)
        {
            Diseases.Remove(diseaseState);
            RemoveDiseaseConditions(diseaseState);
        }

        List<Tuple<Character, Character>> marriages = new List<Tuple<Character, Character>>();
        List<Character> singles = new List<Character>();
        // The marriage age threshold scales with aging speed. With aging off, any adult qualifies.
        float agingScale = Instance.AgingMode == global::AgingMode.FAST ? 2f : Instance.AgingMode == global::AgingMode.SLOW ? 0.5f : Instance.AgingMode == global::AgingMode.OFF ? 0f : 1f;
        // Example with MarriageChanceStartsAfterNumDays 10: FAST requires 20 days past AdultAge,
        // normal aging 10, SLOW 5 and OFF 0.
        foreach (Character character in CurrentSimulation.Characters)
        {
            // Eligible singles are human non-player adults who are not LivesOff, unmarried, not
            // leaving, past the delay above, hold a profession and are not witches.
            if (!character.IsBaby() && !character.IsKid() && character != PlayerCharacter && character.Type == AnimalType.HUMAN && !character.LivesOff && !Married(character) && !Leaving.ContainsKey(character) &&
                character.GetStat("Age", 0) >= Character.AdultAge + (long) FarmTime.TICKS_IN_DAY * ConfigData.SocialParameters.MarriageChanceStartsAfterNumDays * agingScale &&
                Professions.ContainsKey(character) && Professions[character].name != "Witch")
            {
                if (Tags.ContainsKey(character) && Tags[character].Contains("Rickett"))
                {
                    continue;
                }

                if (character.IsAdult())
                {
                    singles.Add(character);
                }
            }
        }

        // The player's top-scoring eligible singles (up to MarriageShield of them, positive score
        // only) are kept out of NPC marriages.
        List<Character> shielded = new List<Character>();
        // Singles are sorted by the player's RelationsScore from high to low, with a missing score
        // treated as 0.
        singles.Sort((c0, c1) =>
        {
            int score = RelationsScore.ContainsKey(c0) ? RelationsScore[c0] : 0;
            return (RelationsScore.ContainsKey(c1) ? RelationsScore[c1] : 0) - score;
        });
        // Example: scores [30, 12, 0, -5] with MarriageShield 2 shield the first two if CanPropose
        // allows. A non-positive score is passed over, and the scan stops once the shield is full.
        for (int i = 0; i < singles.Count && shielded.Count < ConfigData.SocialParameters.MarriageShield; i++)
        {
            Character single = singles[i];
            if ((RelationsScore.ContainsKey(single) ? RelationsScore[single] : 0) > 0 && CanPropose(PlayerCharacter, single))
            {
                shielded.Add(single);
            }
        }

        foreach (Character single in shielded)
        {
            singles.Remove(single);
        }

        bool matchmade = false;
        // A matchmade pair is tried first; one valid pair is consumed. If none can propose, the
        // whole queue is discarded.
        if (Matchmade.Count > 0)
        {
            // Matchmade pairs are tested only with CanPropose, not against the shield or the
            // single filters.
            for (int i = 0; i < Matchmade.Count; i++)
            {
                if (CanPropose(Matchmade[i].Item1, Matchmade[i].Item2))
                {
                    marriages.Add(new Tuple<Character, Character>(Matchmade[i].Item1, Matchmade[i].Item2));
                    // RemoveAt is followed by break, so the index shift caused by the removal does
                    // not matter.
                    Matchmade.RemoveAt(i);
                    matchmade = true;
                    break;
                }
            }

            if (!matchmade)
            {
                Matchmade.Clear();
            }
        }

        // At least two singles are needed. With one or none, no random marriage is attempted and
        // LastMarriage keeps growing.
        if (!matchmade && singles.Count > 1)
        {
            // The marriage chance rises by MarriageChanceIncreaseDaily for each day since the last
            // marriage, is boosted by the blessing, and is scaled down by aging speed.
            if (_marryRandomNPCs || r.NextDouble() < (ConfigData.SocialParameters.MarriageChance + LastMarriage * ConfigData.SocialParameters.MarriageChanceIncreaseDaily) * GetBlessingMultiplier(1) / ScaleAge())
            {
                // Draw without replacement, which also empties singles.
                Character[] shuffled = new Character[singles.Count];
                // Example: singles [A, B, C] with draws 1, 0, 0 give shuffled [B, A, C]. Each draw
                // removes its pick, so the range shrinks by one per step.
                for (int i = 0; i < shuffled.Length; i++)
                {
                    int ind = r.Next(singles.Count);
                    shuffled[i] = singles[ind];
                    singles.RemoveAt(ind);
                }

                Character proposer = null;
                Character accepter = null;
                // Pairs are tested in shuffled order, i before j, and the first pair that passes
                // ends the search. The proposer is the earlier of the two in the shuffle.
                for (int i = 0; i < shuffled.Length - 1; i++)
                {
                    for (int j = i + 1; j < shuffled.Length; j++)
                    {
                        // A pair qualifies only if neither side scores the other at or below
                        // ScoreDislike. A missing score counts as acceptable.
                        if (CanPropose(shuffled[i], shuffled[j]) &&
                            (!AllRelationsScore.ContainsKey(shuffled[i]) || !AllRelationsScore[shuffled[i]].ContainsKey(shuffled[j]) || AllRelationsScore[shuffled[i]][shuffled[j]] > ConfigData.SocialParameters.ScoreDislike) &&
                            (!AllRelationsScore.ContainsKey(shuffled[j]) || !AllRelationsScore[shuffled[j]].ContainsKey(shuffled[i]) || AllRelationsScore[shuffled[j]][shuffled[i]] > ConfigData.SocialParameters.ScoreDislike))
                        {
                            proposer = shuffled[i];
                            accepter = shuffled[j];
                            break;
                        }
                    }

                    if (proposer != null)
                    {
                        break;
                    }
                }

                if (proposer != null)
                {
                    marriages.Add(new Tuple<Character, Character>(proposer, accepter));
                }

                // NeedNewSingles is raised when the roll passed but no compatible pair existed.
                // The arrival-day step near the end then brings in a new adult.
                if (marriages.Count == 0)
                {
                    NeedNewSingles = true;
                }
            }
        }

        // The forced-marriage switch lasts one night.
        _marryRandomNPCs = false;
        if (marriages.Count == 0)
        {
            // Example: MarriageChance 0.01 and MarriageChanceIncreaseDaily 0.005 after four
            // marriage-free nights give 0.03, before the blessing and ScaleAge scaling.
            LastMarriage++;
        }

        foreach (Tuple<Character, Character> marriage in marriages)
        {
            LastMarriage = 0;
            NeedNewSingles = false;
            Character proposer = marriage.Item1;
            Character accepter = marriage.Item2;
            // A pair in which either character has left Characters is skipped, though LastMarriage
            // and NeedNewSingles were already reset.
            if (CurrentSimulation.Characters.Contains(proposer) && CurrentSimulation.Characters.Contains(accepter))
            {
                if (!TempHousing.ContainsKey(accepter))
                {
                    TempHousing[accepter] = new List<Tuple<House, long>>();
                }

                // The accepter moves in at once. Their old house is recorded in temporary housing
                // for today and for every day the wedding is delayed.
                House oldHouse = CharacterToHouses[accepter];
                TempHousing[accepter].Add(new Tuple<House, long>(oldHouse, CurrentSimulation.CurrentTime.CurrentTime/FarmTime.TICKS_IN_DAY));
                // The accepter's house entry switches to the proposer's house tonight.
                CharacterToHouses[accepter] = CharacterToHouses[proposer];
                long weddingDay = CurrentSimulation.CurrentTime.CurrentTime/FarmTime.TICKS_IN_DAY + 1;
                // The wedding is placed on the first free day from tomorrow that has no wedding,
                // no funeral and no holiday.
                while (Weddings.ContainsKey(weddingDay) || Funerals.ContainsKey(weddingDay) || !string.IsNullOrEmpty(IsHoliday(weddingDay % FarmTime.DAYS_IN_YEAR)))
                {
                    // Example: today is day 40 and day 41 is a holiday. TempHousing gets (old
                    // house, 40) and (old house, 41), and the wedding lands on day 42.
                    TempHousing[accepter].Add(new Tuple<House, long>(oldHouse, weddingDay));
                    weddingDay++;
                }

                Weddings[weddingDay] = new Tuple<Character, Character>(proposer, accepter);
                // Spouse entries are added on both sides now, before the wedding day, so the
                // pregnancy and job-filling checks already see the couple as married.
                Family[proposer].Add(new Tuple<Character, string>(accepter, "Spouse"));
                Family[accepter].Add(new Tuple<Character, string>(proposer, "Spouse"));
                Mail.Add(new Mail
                {
                    MailType = MailType.WEDDING,
                    Title = "Mail - Wedding - Title",
                    StringTable = StringTableId.UI_STRINGS,
                    Sender = proposer,
                    Concerns = new [] {accepter},
                    Date = CurrentSimulation.CurrentTime.CurrentTime
                });
                if (DEVELOPER_MODE)
                {
                    Mail.Add(new Mail
                    {
                        Title = $"Debug: Wedding",
                        Message = $"{proposer.FullName} will marry {accepter.FullName}",
                        Sender = proposer,
                        Date = CurrentSimulation.CurrentTime.CurrentTime
                    });
                }
            }
        }

        if (AdoptNextBoat && GetCurrentBoat() != null)
        {
            // An adoption waiting for a boat opens the baby-name dialog on any night a boat is
            // docked.
            _babyNameOpen = true;
        }

        List<Character> strayAnimals = new List<Character>();
        // Animals owned by someone other than the player (visitors' pets) leave every day.
        foreach (Character animal in CurrentSimulation.AllCharacters)
        {
            // Only animals owned by someone other than the player are removed; unowned animals
            // stay.
            if (animal.Owner != null && animal.Owner != PlayerCharacter)
            {
                strayAnimals.Add(animal);
            }
        }

        foreach (Character animal in strayAnimals)
        {
            RemoveBoatCharacter(animal);
        }

        bool weatherChanged = false;
        string holiday = IsHoliday();
        // HalloweenData is replaced with a fresh object each Halloween. Its TotalRelationship is
        // read the night after to pay the reward.
        if (holiday == "Halloween")
        {
            HalloweenData = new HalloweenData
            {
            };
            weatherChanged = true;
            
            CurrentSimulation.Weather = WeatherType.PARTIALLY_CLOUDY;
            if (!CurrentSimulation.WeatherTags.Contains("Leafy"))
            {
                CurrentSimulation.WeatherTags.Add("Leafy");
            }
        }
        else if (holiday == "FishingDay")
        {
            weatherChanged = true;
            CurrentSimulation.Weather = WeatherType.PARTIALLY_CLOUDY;
            FishingData = new FishingData();
            // Director fallback order: the first non-bedridden Mayor in Professions, then the
            // non-bedridden Fisherman head, then the oldest non-ghost fisherman, then the oldest
            // eligible villager.
            Character director = null;
            foreach (KeyValuePair<Character,Profession> kvp in Professions)
            {
                if (kvp.Value.name == "Mayor" && !bedridden.Contains(kvp.Key))
                {
                    director = kvp.Key;
                    break;
                }
            }
            if (director == null)
            {
                ProfessionData fiState = null;
                foreach (KeyValuePair<Profession,ProfessionData> kvp in ProfessionData)
                {
                    if (kvp.Key.name == "Fisherman")
                    {
                        fiState = kvp.Value;
                        break;
                    }
                }

                if (fiState != null)
                {
                    KeyValuePair<Character, ProfessionCharacterData> temp = fiState.CharacterData.FirstOrDefault(kvp => kvp.Value.Ranking == ProfessionRanking.HEAD && !bedridden.Contains(kvp.Key));
                    director = temp.Key;
                    if (director == null)
                    {
                        List<KeyValuePair<Character, ProfessionCharacterData>> candidates = fiState.CharacterData
                            .Where(kvp => !bedridden.Contains(kvp.Key) && Tags.ContainsKey(kvp.Key) && !Tags[kvp.Key].Contains("Ghost")).ToList();
                        // Negating CompareTo sorts by Age from oldest to youngest.
                        candidates.Sort((a,b) => -a.Key.GetStat("Age", 0).CompareTo(b.Key.GetStat("Age", 0)));
                        temp = candidates.FirstOrDefault();
                        director = temp.Key;
                    }
                }
            }
            if (director == null)
            {
                List<Character> valid = CurrentSimulation.Characters
                    .Where(c => !c.LivesOff && c.Type == AnimalType.HUMAN && c!=PlayerCharacter && !bedridden.Contains(c) && !c.IsBaby() && Tags.ContainsKey(c) && !Tags[c].Contains("Ghost"))
                    .ToList();
                valid.Sort((a, b) => -a.GetStat("Age", 0).CompareTo(b.GetStat("Age", 0)));
                director = valid.FirstOrDefault();
            }

            if (director != null)
            {
                FishingData.Director = director;
            }

            // Up to nine participants are taken: fishermen by age, then anyone tagged Fishing,
            // then tourists. The director is skipped each time.
            int participantNum = 9;
            List<Character> participants = new List<Character>();
            ProfessionData fisherman = null;
            foreach (KeyValuePair<Profession,ProfessionData> kvp in ProfessionData)
            {
                if (kvp.Key.name == "Fisherman")
                {
                    fisherman = kvp.Value;
                    break;
                }
            }
            if (fisherman != null)
            {
                List<KeyValuePair<Character, ProfessionCharacterData>> candidates =
                    fisherman.CharacterData
                        .Where(kvp => kvp.Key != director && !bedridden.Contains(kvp.Key) && Tags.ContainsKey(kvp.Key) && !Tags[kvp.Key].Contains("Ghost")).ToList();
                candidates.Sort((a, b) => -a.Key.GetStat("Age", 0).CompareTo(b.Key.GetStat("Age", 0)));
                for (int i = 0; i < candidates.Count && participants.Count < participantNum; i++)
                {
                    participants.Add(candidates[i].Key);
                }
            }
            foreach (Character character in CurrentSimulation.Characters)
            {
                if (character != director && character != PlayerCharacter && !character.LivesOff && character.Type == AnimalType.HUMAN && !participants.Contains(character) && Tags.ContainsKey(character) && Tags[character].Contains("Fishing") && Tags.ContainsKey(character) && !Tags[character].Contains("Ghost"))
                {
                    participants.Add(character);
                    if (participants.Count >= participantNum)
                    {
                        break;
                    }
                }
            }

            foreach (Character character in CurrentSimulation.PirateBills)
            {
                if (character != director && character != PlayerCharacter && !participants.Contains(character) && Tags.ContainsKey(character) && Tags[character].Contains("Tourist"))
                {
                    participants.Add(character);
                    if (participants.Count >= participantNum)
                    {
                        break;
                    }
                }
            }
            FishingData.Participants = participants;
            if (participants.Count > 0)
            {
                FishingData.TopScorer = participants[r.Next(participants.Count)];
                // r.Next(200) + 100 gives a top score from 100 to 299.
                FishingData.TopScore = r.Next(200)+100;
            }
            else
            {
                FishingData.TopScorer = PlayerCharacter;
                // With no participants, the player is recorded as top scorer with a score of -1.
                FishingData.TopScore = -1;
            }
        }
        else if (HalloweenData != null && IsHoliday((CurrentSimulation.CurrentTime.CurrentTime % (FarmTime.DAYS_IN_YEAR * FarmTime.TICKS_IN_DAY)) / FarmTime.TICKS_IN_DAY-1) == "Halloween")
        {
            // The night after Halloween is found by asking IsHoliday about the day of year minus
            // one. The mayor signs the letter, or else the oldest non-ghost, non-player human.
            Character halloweenDirector = CurrentSimulation.Characters.FirstOrDefault(c => Professions.ContainsKey(c) && Professions[c].name == "Mayor");
            if (halloweenDirector == null)
            {
                halloweenDirector = CurrentSimulation.Characters.OrderByDescending(c => c.GetStat("Age")).FirstOrDefault(c => c.Type == AnimalType.HUMAN && c!=PlayerCharacter && Tags.ContainsKey(c) && !Tags[c].Contains("Ghost"));
            }

            Character director = halloweenDirector;
            // Example: TotalRelationship 12 with a HalloweenMultiplier of 5 mails 60 coins. A
            // total of 0 or less sends the failure letter and counts no event.
            if (HalloweenData.TotalRelationship > 0)
            {
                IncrementEvent(HolidayEvent.HALLOWEEN);
                Mail.Add(new Mail
                {
                    Items = new []
                    {
                        new Tuple<StaticItem, int, bool>(Coin, HalloweenData.TotalRelationship*ConfigData.SocialParameters.HalloweenMultiplier, false)
                    },
                    Title = "LETTERS_HALLOWEEN_SUCCESS_TITLE",
                    Message = "LETTERS_HALLOWEEN_SUCCESS_TEXT",
                    Sender = director,
                    Date = CurrentSimulation.CurrentTime.CurrentTime
                });
            }
            else
            {
                Mail.Add(new Mail
                {
                    Title = "LETTERS_HALLOWEEN_FAILURE_TITLE",
                    Message = "LETTERS_HALLOWEEN_FAILURE_TEXT",
                    Sender = director,
                    Date = CurrentSimulation.CurrentTime.CurrentTime
                });
            }
        }

        if (holiday == "Winter1")
        {
            weatherChanged = true;
            CurrentSimulation.Weather = WeatherType.RAIN;
            // If the gala's quest giver is gone or has become a ghost, the quest is marked
            // accepted and given to the mayor or the oldest villager.
            if (WinterGalaData != null && WinterGalaData.Quest != null && (!CurrentSimulation.Characters.Contains(WinterGalaData.Quest.QuestGiver) || !Tags.ContainsKey(WinterGalaData.Quest.QuestGiver) || Tags[WinterGalaData.Quest.QuestGiver].Contains("Ghost")))
            {
                WinterGalaData.Quest.Status = QuestStatus.ACTIVE;
                Character director = CurrentSimulation.Characters.FirstOrDefault(c => Professions.ContainsKey(c) && Professions[c].name == "Mayor");
                if (director == null)
                {
                    director = CurrentSimulation.Characters.OrderByDescending(c => c.GetStat("Age")).FirstOrDefault(c => c.Type == AnimalType.HUMAN && c!=PlayerCharacter && Tags.ContainsKey(c) && !Tags[c].Contains("Ghost"));
                }
                WinterGalaData.Quest.QuestGiver = director;
            }
        }
        else if (IsHoliday((CurrentSimulation.CurrentTime.CurrentTime % (FarmTime.DAYS_IN_YEAR * FarmTime.TICKS_IN_DAY)) / FarmTime.TICKS_IN_DAY+1) == "Winter1")
        {
            // On the eve of Winter1, a fresh WinterGalaData and an invitation letter are created.
            // Its Accepted flag decides whether rewards are paid the night after the gala.
            WinterGalaData = new WinterGalaData();
            Mail.Add(new Mail
            {
                MailType = MailType.WINTER_GALA,
                Title = "Mail - Winter Gala - Title",
                StringTable = StringTableId.UI_STRINGS
            });
        }
        else if (WinterGalaData != null && WinterGalaData.Accepted && IsHoliday((CurrentSimulation.CurrentTime.CurrentTime % (FarmTime.DAYS_IN_YEAR * FarmTime.TICKS_IN_DAY)) / FarmTime.TICKS_IN_DAY-1) == "Winter1")
        {
            // The night after the gala pays exactly one tier, but only if the invitation was
            // accepted.
            Character director = CurrentSimulation.Characters.FirstOrDefault(c => Professions.ContainsKey(c) && Professions[c].name == "Mayor");
            if (director == null)
            {
                director = CurrentSimulation.Characters.OrderByDescending(c => c.GetStat("Age")).FirstOrDefault(c => c.Type == AnimalType.HUMAN && c!=PlayerCharacter && Tags.ContainsKey(c) && !Tags[c].Contains("Ghost"));
            }
            
            // Reward tiers are checked from highest to lowest, and only one tier is awarded.
            if (WinterGalaData.Total >= ConfigData.WinterGalaInfo.MaxTier)
            {
                IncrementEvent(HolidayEvent.WINTER_GALA);
                // Example: MaxTier 100 and MiddleTier 50; a Total of 70 gets the middle rewards
                // and 40 gets the low ones. Only the top tier increments the held-event count.
                Mail.Add(new Mail
                {
                    Items = ConfigData.WinterGalaInfo.MaxRewards == null ? null : ConfigData.WinterGalaInfo.MaxRewards.Items
                        .Select(itemInfo => new Tuple<StaticItem, int, bool>(new StaticItem(BaseItem.AllItemsById[itemInfo.Item], null), itemInfo.Amount, false)).ToArray(),
                    Title = ConfigData.WinterGalaInfo.MaxMailTitle,
                    Message = ConfigData.WinterGalaInfo.MaxMailMessage,
                    Sender = director,
                    Date = CurrentSimulation.CurrentTime.CurrentTime
                });
                // Every character in Characters that is not LivesOff gets the tier's relationship
                // change.
                foreach (Character character in CurrentSimulation.Characters)
                {
                    if (!character.LivesOff)
                    {
                        ChangeRelationship(character, ConfigData.WinterGalaInfo.MaxRelationshipChange);
                    }
                }
            }
            else if (WinterGalaData.Total >= ConfigData.WinterGalaInfo.MiddleTier)
            {
                Mail.Add(new Mail
                {
                    Items = ConfigData.WinterGalaInfo.MidRewards == null ? null : ConfigData.WinterGalaInfo.MidRewards.Items
                        .Select(itemInfo => new Tuple<StaticItem, int, bool>(new StaticItem(BaseItem.AllItemsById[itemInfo.Item], null), itemInfo.Amount, false)).ToArray(),
                    Title = ConfigData.WinterGalaInfo.MidMailTitle,
                    Message = ConfigData.WinterGalaInfo.MidMailMessage,
                    Sender = director,
                    Date = CurrentSimulation.CurrentTime.CurrentTime
                });
                foreach (Character character in CurrentSimulation.Characters)
                {
                    if (!character.LivesOff)
                    {
                        ChangeRelationship(character, ConfigData.WinterGalaInfo.MidRelationshipChange);
                    }
                }
            }
            else
            {
                Mail.Add(new Mail
                {
                    Items = ConfigData.WinterGalaInfo.LowRewards == null ? null : ConfigData.WinterGalaInfo.LowRewards.Items
                        .Select(itemInfo => new Tuple<StaticItem, int, bool>(new StaticItem(BaseItem.AllItemsById[itemInfo.Item], null), itemInfo.Amount, false)).ToArray(),
                    Title = ConfigData.WinterGalaInfo.LowMailTitle,
                    Message = ConfigData.WinterGalaInfo.LowMailMessage,
                    Sender = director,
                    Date = CurrentSimulation.CurrentTime.CurrentTime
                });
                foreach (Character character in CurrentSimulation.Characters)
                {
                    if (!character.LivesOff)
                    {
                        ChangeRelationship(character, ConfigData.WinterGalaInfo.LowRelationshipChange);
                    }
                }
            }
        }

        if (holiday == "CraftingContest")
        {
            CraftingContestData = new CraftingContestData();
            // The director order matches the fishing day, with Sawmill in place of Fisherman,
            // except that the last fallback takes the first eligible villager in list order rather
            // than the oldest.
            Character director = null;
            foreach (KeyValuePair<Character,Profession> kvp in Professions)
            {
                if (kvp.Value.name == "Mayor" && !bedridden.Contains(kvp.Key))
                {
                    director = kvp.Key;
                    break;
                }
            }
            if (director == null)
            {
                ProfessionData fiState = null;
                foreach (KeyValuePair<Profession,ProfessionData> kvp in ProfessionData)
                {
                    if (kvp.Key.name == "Sawmill")
                    {
                        fiState = kvp.Value;
                        break;
                    }
                }

                if (fiState != null)
                {
                    KeyValuePair<Character, ProfessionCharacterData> temp = fiState.CharacterData.FirstOrDefault(kvp => kvp.Value.Ranking == ProfessionRanking.HEAD && !bedridden.Contains(kvp.Key));
                    director = temp.Key;
                    if (director == null)
                    {
                        List<KeyValuePair<Character, ProfessionCharacterData>> candidates = fiState.CharacterData.Where(kvp => !bedridden.Contains(kvp.Key) && Tags.ContainsKey(kvp.Key) && !Tags[kvp.Key].Contains("Ghost")).ToList();
                        candidates.Sort((a,b) => -a.Key.GetStat("Age", 0).CompareTo(b.Key.GetStat("Age", 0)));
                        temp = candidates.FirstOrDefault();
                        director = temp.Key;
                    }
                }
            }
            if (director == null)
            {
                List<Character> valid = CurrentSimulation.Characters
                    .Where(c => !c.LivesOff && c.Type == AnimalType.HUMAN && c!=PlayerCharacter && !bedridden.Contains(c) && Tags.ContainsKey(c) && !Tags[c].Contains("Ghost"))
                    .ToList();
                director = valid.FirstOrDefault();
            }

            if (director != null)
            {
                CraftingContestData.Host = director;
            }
            
            // Three judges are taken: captains tagged for the docked boat, then Sawmill and
            // Blacksmith staff from oldest down, then any eligible villager.
            int judgeNum = 3;
            List<Character> judges = new List<Character>();
            foreach (Character character in CurrentSimulation.PirateBills)
            {
                // This dereferences boat without a null check, so it relies on a boat being docked
                // on the contest day.
                if (character != director && character!=PlayerCharacter && !judges.Contains(character) && Tags.ContainsKey(character) && Tags[character].Contains("Captain") && Tags[character].Contains(Names.FormatName(boat.Type.ToString())))
                {
                    judges.Add(character);
                    if (judges.Count >= judgeNum)
                    {
                        break;
                    }
                }
            }

            {
                // Each ProfessionData is added once, even if two professions share it.
                List<ProfessionData> fiState = new List<ProfessionData>();
                foreach (KeyValuePair<Profession,ProfessionData> kvp in ProfessionData)
                {
                    if (kvp.Key.name == "Sawmill" || kvp.Key.name == "Blacksmith")
                    {
                        if (!fiState.Contains(kvp.Value))
                        {
                            fiState.Add(kvp.Value);
                        }
                    }
                }

                foreach (ProfessionData professionData in fiState)
                {
                    List<KeyValuePair<Character, ProfessionCharacterData>> candidates = professionData.CharacterData
                        .Where(kvp => kvp.Key != director && !bedridden.Contains(kvp.Key) && Tags.ContainsKey(kvp.Key) && !Tags[kvp.Key].Contains("Ghost")).ToList();
                    candidates.Sort((a,b) => -a.Key.GetStat("Age", 0).CompareTo(b.Key.GetStat("Age", 0)));
                    for (int i = 0; i < candidates.Count && judges.Count < judgeNum; i++)
                    {
                        judges.Add(candidates[i].Key);
                        if (judges.Count >= judgeNum)
                        {
                            break;
                        }
                    }

                    if (judges.Count >= judgeNum)
                    {
                        break;
                    }
                }

                if (judges.Count < judgeNum)
                {
                    foreach (Character character in CurrentSimulation.Characters)
                    {
                        if (!character.LivesOff && character.Type == AnimalType.HUMAN && character!=PlayerCharacter && !bedridden.Contains(character) && !character.IsBaby() && character != director && Tags.ContainsKey(character) && !Tags[character].Contains("Ghost"))
                        {
                            judges.Add(character);
                            if (judges.Count >= judgeNum)
                            {
                                break;
                            }
                        }
                    }
                }


                // Four contestants are taken: Sawmill and Blacksmith staff who are not judging,
                // then tourists, then anyone eligible. Each source excludes the director.
                int participantNum = 4;
                List<Character> participants = new List<Character>();
                {
                    List<ProfessionData> fiState2 = new List<ProfessionData>();
                    foreach (KeyValuePair<Profession, ProfessionData> kvp in ProfessionData)
                    {
                        if (kvp.Key.name == "Sawmill" || kvp.Key.name == "Blacksmith")
                        {
                            if (!fiState2.Contains(kvp.Value))
                            {
                                fiState2.Add(kvp.Value);
                            }
                        }
                    }
                    foreach (ProfessionData professionData in fiState2)
                    {
                        List<KeyValuePair<Character, ProfessionCharacterData>> candidates = professionData.CharacterData
                            .Where(kvp => kvp.Key != director && !bedridden.Contains(kvp.Key) && !judges.Contains(kvp.Key) && Tags.ContainsKey(kvp.Key) && !Tags[kvp.Key].Contains("Ghost")).ToList();
                        candidates.Sort((a, b) => -a.Key.GetStat("Age", 0).CompareTo(b.Key.GetStat("Age", 0)));
                        for (int i = 0; i < candidates.Count && participants.Count < participantNum; i++)
                        {
                            participants.Add(candidates[i].Key);
                            if (participants.Count >= participantNum)
                            {
                                break;
                            }
                        }

                        if (participants.Count >= participantNum)
                        {
                            break;
                        }
                    }

                    if (participants.Count < participantNum)
                    {
                        foreach (Character character in CurrentSimulation.PirateBills)
                        {
                            if (character != director && character != PlayerCharacter && !participants.Contains(character) && Tags.ContainsKey(character) && Tags[character].Contains("Tourist") && !Tags[character].Contains("Ghost") && !judges.Contains(character))
                            {
                                participants.Add(character);
                                if (participants.Count >= participantNum)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    
                    if (participants.Count < participantNum)
                    {
                        foreach (Character character in CurrentSimulation.Characters)
                        {
                            if (!character.LivesOff && character.Type == AnimalType.HUMAN && character != PlayerCharacter && !bedridden.Contains(character) && !character.IsBaby() && !judges.Contains(character) && character != director && Tags.ContainsKey(character) && !Tags[character].Contains("Ghost"))
                            {
                                participants.Add(character);
                                if (participants.Count >= participantNum)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    CraftingContestData.Judges = judges.ToArray();
                    CraftingContestData.Contestants = participants.ToArray();
                }

                long[] items = new long[4];
                List<BaseItem> allItemsTemp = new List<BaseItem>();
                // The pool is every item CanCraftingContest accepts. The winner is drawn from the
                // subset with no -1 category, while the runner-up and fillers come from the whole
                // pool.
                foreach (BaseItem getAllItem in BaseItem.AllItemsById.Values)
                {
                    if (CanCraftingContest(getAllItem))
                    {
                        allItemsTemp.Add(getAllItem);
                    }
                }

                List<BaseItem> winners = new List<BaseItem>();
                foreach (BaseItem createCraftingContest in allItemsTemp)
                {
                    int[] values = GetCraftingContestCategories(createCraftingContest);
                    bool valid = true;
                    for (int i = 0; i < values.Length; i++)
                    {
                        if (values[i] == -1)
                        {
                            valid = false;
                            break;
                        }
                    }
                    
                    if (valid)
                    {
                        winners.Add(createCraftingContest);
                    }
                }
                // The winner must have all contest categories defined (-1 means not applicable).
                BaseItem winner = winners[r.Next(winners.Count)];
                int[] categories = GetCraftingContestCategories(winner);
                
                // The three judge slots get distinct roles. For example, winner 1 and good 1
                // becomes good 2, and bad is then 3 - (1 + 2) = 0.
                int winnerCategory = r.Next(3);
                int goodCategory = r.Next(2);
                goodCategory = goodCategory >= winnerCategory ? goodCategory + 1 : goodCategory;
                int badCategory = 3 - (winnerCategory + goodCategory);

                CraftingContestData.Categories = categories;
                CraftingContestData.JudgeDialogs = new string[3];

                // categories[0] picks the price wording: 0 cheap, 1 mid-cost, anything else
                // expensive. categories[1] indexes CraftedRelations directly, and categories[2]
                // picks small, medium or large in the same way.
                string winningCategory = GetLocalizedUIString(categories[0] == 0
                    ? ConfigData.CraftingContestInfo.CheapDialog
                    : categories[0] == 1
                        ? ConfigData.CraftingContestInfo.MidCostDialog
                        : ConfigData.CraftingContestInfo.ExpensiveDialog);
                // JudgeDialogs is indexed by judge slot, so each of the three judges voices a
                // different category of the winner.
                CraftingContestData.JudgeDialogs[winnerCategory] = string.Format(GetLocalizedUIString("Dialogue - Crafting Contest - Base"),winningCategory);
                CraftingContestData.JudgeDialogs[goodCategory] = string.Format(GetLocalizedUIString("Dialogue - Crafting Contest - Base"),GetLocalizedUIString(ConfigData.CraftingContestInfo.CraftedRelations[categories[1]].Dialog));
                string badCategoryString = GetLocalizedUIString(categories[2] == 0
                    ? ConfigData.CraftingContestInfo.SmallDialog
                    : categories[2] == 1
                        ? ConfigData.CraftingContestInfo.MediumDialog
                        : ConfigData.CraftingContestInfo.LargeDialog);
                CraftingContestData.JudgeDialogs[badCategory] = string.Format(GetLocalizedUIString("Dialogue - Crafting Contest - Base"),badCategoryString);
                
                List<BaseItem> matchingCategories = new List<BaseItem>();
                int maxMatches = 0;

                List<BaseItem> second = new List<BaseItem>();
                // Example: A with one match, then B with two, then C with one. A starts the best
                // list; B raises the best to 2 and pushes A into second; C goes straight to
                // second. The first item with no matches also joins the best list, since it equals
                // the starting maximum of 0.
                foreach (BaseItem otherItem in allItemsTemp)
                {
                    int[] categories1 = GetCraftingContestCategories(otherItem);
                    int matches = 0;
                    for (int i = 0; i < categories1.Length; i++)
                    {
                        if (categories1[i] == categories[i])
                        {
                            matches++;
                        }
                    }

                    // Items matching all three categories are excluded. The best partial matches
                    // compete for runner-up, and the rest go into the filler pool.
                    if (matches < 3)
                    {
                        if (matches > maxMatches)
                        {
                            second.AddRange(matchingCategories);
                            matchingCategories.Clear();
                            maxMatches = matches;
                        }

                        if (matches == maxMatches)
                        {
                            matchingCategories.Add(otherItem);
                        }
                        else
                        {
                            second.Add(otherItem);
                        }
                    }
                }

                int ind = r.Next(matchingCategories.Count);
                // The runner-up is drawn from the best partial matches and taken out of that list
                // before the fillers are drawn.
                BaseItem runnerUp = matchingCategories[ind];
                matchingCategories.Remove(runnerUp);
                // When fewer than three filler items remain, the other best matches are added
                // back, so three can be drawn.
                if (second.Count < 3)
                {
                    second.AddRange(matchingCategories);
                }

                List<BaseItem> lastThree = new List<BaseItem>();
                // Three fillers are drawn without replacement, so second must hold at least three
                // items by this point.
                for (int i = 0; i < 3; i++)
                {
                    BaseItem createCraftingContest = second[r.Next(second.Count)];
                    lastThree.Add(createCraftingContest);
                    second.Remove(createCraftingContest);
                }

                // The runner-up goes into a random slot, and Winner records that slot index.
                int startInd = r.Next(4);
                // Example: fillers [X, Y, Z] and startInd 2 give [X, Y, runner-up, Z] and Winner
                // 2. The drawn winner item itself is not placed in Items.
                lastThree.Insert(startInd, runnerUp);

                for (int i = 0; i < items.Length; i++)
                {
                    items[i] = lastThree[i].Id;
                }

                CraftingContestData.Items = items;
                CraftingContestData.Winner = startInd;
            }
        }

        if (holiday == "LanternFestival")
        {
            weatherChanged = true;
            // The lantern festival forces clear skies and sets SnowAmount to 0.
            CurrentSimulation.Weather = WeatherType.CLEAR_SKIES;
            SnowAmount = 0;
            LanternFestivalData = new LanternFestivalData();
            Character director = null;
            foreach (KeyValuePair<Character,Profession> kvp in Professions)
            {
                if (kvp.Value.name == "Mayor" && !bedridden.Contains(kvp.Key))
                {
                    director = kvp.Key;
                    break;
                }
            }
            if (director == null)
            {
                // Without a free Mayor, the host is the first eligible villager in list order.
                director = CurrentSimulation.Characters.Where(c => !c.LivesOff && c.Type == AnimalType.HUMAN && c!=PlayerCharacter && !bedridden.Contains(c) && Tags.ContainsKey(c) && !Tags[c].Contains("Ghost")).ToList().FirstOrDefault();
            }

            if (director != null)
            {
                LanternFestivalData.Host = director;
            }
            
            {
                List<Character> valid = new List<Character>();
                foreach (Character character in CurrentSimulation.Characters)
                {
                    if (character.Type == AnimalType.HUMAN && !character.LivesOff && !character.IsBaby() && character != LanternFestivalData.Host && character!=PlayerCharacter && Tags.ContainsKey(character) && !Tags[character].Contains("Ghost"))
                    {
                        valid.Add(character);
                    }
                }

                List<Character> participants = new List<Character>();
                // Up to 50 participants are drawn without replacement from everyone else who is
                // eligible.
                for (int i = 0; i < 50 && valid.Count > 0; i++)
                {
                    int ind = r.Next(valid.Count);
                    participants.Add(valid[ind]);
                    valid.RemoveAt(ind);
                }

                LanternFestivalData.Participants = participants.ToArray();
                // ReleaseTime has one slot per participant, in the same order as Participants.
                LanternFestivalData.ReleaseTime = new int[participants.Count];
                for (int i = 0; i < LanternFestivalData.ReleaseTime.Length; i++)
                {
                    // Lanterns are released at 21:00 plus up to 900 seconds of random delay.
                    LanternFestivalData.ReleaseTime[i] = 21 * (FarmTime.TICKS_IN_DAY / FarmTime.HOURS_IN_DAY) + r.Next(900);
                }
            }
        }

        if (holiday == "BakeOff")
        {
            weatherChanged = true;
            CurrentSimulation.Weather = WeatherType.CLEAR_SKIES;
            BakeOffData = new BakeOffData();

            // Judge order: docked captains, then Baker, Mayor and Tavern staff from oldest down,
            // then anyone eligible. No director is chosen for this event.
            int judgeNum = 3;
            List<Character> judges = new List<Character>();
            foreach (Character character in CurrentSimulation.PirateBills)
            {
                if (character != PlayerCharacter && !judges.Contains(character) && Tags.ContainsKey(character) && Tags[character].Contains("Captain") && Tags[character].Contains(Names.FormatName(boat.Type.ToString())))
                {
                    judges.Add(character);
                    if (judges.Count >= judgeNum)
                    {
                        break;
                    }
                }
            }

            {
                List<ProfessionData> fiState = new List<ProfessionData>();
                foreach (KeyValuePair<Profession,ProfessionData> kvp in ProfessionData)
                {
                    if (kvp.Key.name == "Baker" || kvp.Key.name == "Mayor" || kvp.Key.name == "Tavern")
                    {
                        if (!fiState.Contains(kvp.Value))
                        {
                            fiState.Add(kvp.Value);
                        }
                    }
                }

                foreach (ProfessionData professionData in fiState)
                {
                    List<KeyValuePair<Character, ProfessionCharacterData>> candidates = professionData.CharacterData
                        .Where(kvp => !bedridden.Contains(kvp.Key) && Instance.Tags.ContainsKey(kvp.Key) && !Instance.Tags[kvp.Key].Contains("Ghost")).ToList();
                    candidates.Sort((a,b) => -a.Key.GetStat("Age", 0).CompareTo(b.Key.GetStat("Age", 0)));
                    for (int i = 0; i < candidates.Count && judges.Count < judgeNum; i++)
                    {
                        judges.Add(candidates[i].Key);
                        if (judges.Count >= judgeNum)
                        {
                            break;
                        }
                    }

                    if (judges.Count >= judgeNum)
                    {
                        break;
                    }
                }

                if (judges.Count < judgeNum)
                {
                    foreach (Character character in CurrentSimulation.Characters)
                    {
                        if (!character.LivesOff && character.Type == AnimalType.HUMAN && character!=PlayerCharacter && !bedridden.Contains(character) && !character.IsBaby() && Instance.Tags.ContainsKey(character) && !Instance.Tags[character].Contains("Ghost"))
                        {
                            judges.Add(character);
                            if (judges.Count >= judgeNum)
                            {
                                break;
                            }
                        }
                    }
                }

                // Judges 0 and 1 swap places, so the first judge found sits in the second seat.
                // This needs at least two judges.
                Character judgeTemp = judges[0];
                judges[0] = judges[1];
                judges[1] = judgeTemp;
                BakeOffData.Judges = judges.ToArray();


                // The contestant and viewer pool is anyone in Professions who is not a baby,
                // bedridden, a judge or a ghost, plus tourists who are not judging.
                List<Character> possibilities = Professions.Where(kvp => !kvp.Key.IsBaby() && !bedridden.Contains(kvp.Key) && !judges.Contains(kvp.Key) && Tags.ContainsKey(kvp.Key) && !Tags[kvp.Key].Contains("Ghost")).Select(kvp => kvp.Key).ToList();
                foreach (Character character in CurrentSimulation.PirateBills)
                {
                    if (Tags.ContainsKey(character) && Tags[character].Contains("Tourist") && !judges.Contains(character))
                    {
                        possibilities.Add(character);
                    }
                }

                // Contestant slots stay null when the pool runs short.
                BakeOffData.Contestants = new Character[2];
                for (int i = 0; i < 2 && possibilities.Count > 0; i++)
                {
                    BakeOffData.Contestants[i] = possibilities[r.Next(possibilities.Count)];
                    possibilities.Remove(BakeOffData.Contestants[i]);
                }

                // The viewers array is sized to what is available, so the loop never writes past
                // its end.
                BakeOffData.Viewers = new Character[Math.Min(possibilities.Count,ConfigData.BakeOffInfo.Viewers)];
                // Example: BakeOffInfo.Viewers 6 with four people left sizes the array to 4 and
                // fills all four slots.
                for (int i = 0; i < ConfigData.BakeOffInfo.Viewers && possibilities.Count > 0; i++)
                {
                    BakeOffData.Viewers[i] = possibilities[r.Next(possibilities.Count)];
                    possibilities.Remove(BakeOffData.Viewers[i]);
                }

                foreach (BakeOffStorage storage in ConfigData.BakeOffInfo.Storage)
                {
                    // Storages whose entity id is missing from EntitiesById are skipped.
                    if (CurrentSimulation.EntitiesById.ContainsKey(storage.EntityId))
                    {
                        Entity entity = CurrentSimulation.EntitiesById[storage.EntityId];
                        EntityState state = entity.EntityState;
                        // Existing storage contents are emptied slot by slot before restocking.
                        foreach (KeyValuePair<int, IReadOnlyList<Tuple<StaticItem, int>>> kvp in state.Inventory)
                        {
                            entity.UpdateInventory(kvp.Key, (List<Tuple<StaticItem, int>>)null);
                        }
                    
                        // ind is the next inventory slot. Included items take the first slots, one
                        // each with amount 1, and tagged items follow.
                        int ind = 0;
    
                        List<BaseItem> included = new List<BaseItem>();
                        if (storage.Included != null)
                        {
                            foreach (InventoryInfo includedInfo in storage.Included.Items)
                            {
                                entity.UpdateInventory(ind, new Tuple<StaticItem, int>(new StaticItem(BaseItem.AllItemsById[includedInfo.Item],null), 1));
                                included.Add(BaseItem.AllItemsById[includedInfo.Item]);
                                ind++;
                            }
                        }
                        
                        foreach (var temp in BaseItem.AllItemsById.Values)
                        {
                            if (!included.Contains(temp))
                            {
                                bool valid = true;
                                if (storage.Included != null)
                                foreach (InventoryInfo includedInfo in storage.Included.Items)
                                {
                                    if (includedInfo.Item == temp.Id)
                                    {
                                        valid = false;
                                    }
                                }

                                if (valid)
                                {
                                    // A storage with no tags gets only its Included items.
                                    // Otherwise every item carrying all listed tags is added.
                                    if (storage.Tags.Length > 0)
                                    {
                                        foreach (string tag in storage.Tags)
                                        {
                                            // Example: Tags [A, B] admits only items carrying both
                                            // A and B.
                                            if (!temp.Tags.Contains(tag))
                                            {
                                                valid = false;
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        valid = false;
                                    }
                                }

                                if (valid)
                                {
                                    entity.UpdateInventory(ind, new Tuple<StaticItem, int>(new StaticItem(temp,null), 1));                            
                                    ind++;
                                }
                            }
                        }

                        // The state read before the updates is passed, matching the oldState
                        // pattern used for the base-33 entities below.
                        Instance.CurrentSimulation.SetSingleEntityState(state, entity);
                    }
                }
            }
        }

        if (holiday == "FallFestival")
        {
            weatherChanged = true;
            CurrentSimulation.Weather = WeatherType.PARTIALLY_CLOUDY;
            if (!CurrentSimulation.WeatherTags.Contains("Leafy"))
            {
                CurrentSimulation.WeatherTags.Add("Leafy");
            }
            
            // A pumpkin merchant is created on each Fall Festival and tagged PumpkinMerchant, the
            // tag the boatless-day branch uses to send it away.
            Character pumpkinMerchant = CreateFromStartingCharacter(ConfigData.FallFestivalInfo.PumpkinMerchant);
            Tags[pumpkinMerchant].Add("PumpkinMerchant");
            
            BoatInfo info = null;
            foreach (BoatInfo info1 in ConfigData.BoatInfo)
            {
                // The merchant copies the docked boat's settings, so a boat must be present on
                // this festival.
                if (info1.Type == boat.Type)
                {
                    info = info1;
                }
            }
            SetBasicBoatInfo(pumpkinMerchant, info);
            
            CreateDailyInventory(ConfigData.FallFestivalInfo.PumpkinMerchantInventory, pumpkinMerchant.Inventory, false, true);
            // Taking the merchant off SimpleScheduleBills keeps the end-of-night
            // CreateDailyInventory pass over that list from touching the stock set just above.
            CurrentSimulation.SimpleScheduleBills.Remove(pumpkinMerchant);

            FallFestivalData = new FallFestivalData();

            // Each festival role is filled by HighestSeniority over the listed professions,
            // leaving out bedridden characters.
            FallFestivalData.AnimalJudge = HighestSeniority(new [] {"Animal_Farmer", "Butcher", "Hunter", "Tailor"}, bedridden);
            FallFestivalData.GrangeJudge = HighestSeniority(new [] {"Mayor", "Indigo_Farmer", "Apothecary"}, bedridden);
            FallFestivalData.WitchWorker = HighestSeniority(new [] {"Witch"}, bedridden);
            FallFestivalData.FoodWorker = HighestSeniority(new [] {"Tavern"}, bedridden);
            FallFestivalData.FarmWorker = HighestSeniority(new [] {"Honey_Farmer"}, bedridden);

            List<Character> workers = new List<Character>()
            {
                FallFestivalData.AnimalJudge,
                FallFestivalData.GrangeJudge,
                FallFestivalData.WitchWorker,
                FallFestivalData.FoodWorker,
                FallFestivalData.FarmWorker
            };

            // Characters without a tag list pass the ghost test here, unlike most other festival
            // filters.
            List<Character> possibilities = Professions.Where(kvp => !kvp.Key.IsBaby() && !bedridden.Contains(kvp.Key) && !workers.Contains(kvp.Key) && (!Instance.Tags.ContainsKey(kvp.Key) || !Instance.Tags[kvp.Key].Contains("Ghost"))).Select(kvp => kvp.Key).ToList();
            
            // Grange contestants are drawn first and animal contestants from what is left, so
            // nobody enters both.
            FallFestivalData.GrangeContestants = new Character[2];
            for (int i = 0; i < 2 && possibilities.Count > 0; i++)
            {
                FallFestivalData.GrangeContestants[i] = possibilities[r.Next(possibilities.Count)];
                possibilities.Remove(FallFestivalData.GrangeContestants[i]);
            }
            
            FallFestivalData.AnimalContestants = new Character[2];
            for (int i = 0; i < 2 && possibilities.Count > 0; i++)
            {
                FallFestivalData.AnimalContestants[i] = possibilities[r.Next(possibilities.Count)];
                possibilities.Remove(FallFestivalData.AnimalContestants[i]);
            }

            FallFestivalData.Animals = new Character[2];
            List<AnimalSchedule> animals = ConfigData.FallFestivalInfo.Animals.ToList();
            for (int i = 0; i < FallFestivalData.Animals.Length; i++)
            {
                // Two different festival animals are drawn from the configured list without
                // replacement, so the list needs at least two entries.
                AnimalSchedule animal = animals[r.Next(animals.Count)];
                animals.Remove(animal);
                // The festival animals are temporary and need nothing. They are removed on any
                // later non-festival day.
                Character character = new Character(animal.Type.ToString(), "Bill", Gender.FEMALE, new BlankArtificialIntellegence());
                character.Type = animal.Type;
                CurrentSimulation.AllCharacters.Add(character);
                CurrentSimulation.Characters.Add(character);
                character.AddCondition(new CurrentCondition
                {
                    BaseCondition = Condition.NoNeeds,
                });
                // Starting stats are copied from the AnimalSchedule pairs in order.
                for (int j = 0; j < animal.StartingAnimalStats.Length; j++)
                {
                    character.SetStat(animal.StartingAnimalStats[j].Key,
                        animal.StartingAnimalStats[j].Value);
                }
                FallFestivalData.Animals[i] = character;
            }
        }
        else
        {
            foreach (Entity entity in Instance.CurrentSimulation.Entities)
            {
                // Entity base 33 has its first nine slots emptied outside the fall festival. The
                // state is saved only if something changed.
                if (entity.EntityState.Base.Id == 33)
                {
                    EntityState oldState = entity.EntityState;
                    for (int i = 0; i < 9; i++)
                    {
                        entity.UpdateInventory(i, (List<Tuple<StaticItem, int>>)null);
                    }

                    if (!oldState.Equals(entity.EntityState))
                    {
                        CurrentSimulation.SetSingleEntityState(oldState, entity);
                    }
                }
            }

            if (FallFestivalData != null && FallFestivalData.Animals != null)
            {
                for (int i = 0; i < FallFestivalData.Animals.Length; i++)
                {
                    // This runs on every non-festival night while the Animals array is kept, not
                    // just the first one.
                    RemoveBoatCharacter(FallFestivalData.Animals[i]);
                }
                // The day after the festival the entered animal goes home with the others, once,
                // and is no longer entered.
                if (!FallFestivalData.ReturnedAnimals)
                {
                    FallFestivalData.ReturnedAnimals = true;
                    FallFestivalData.AnimalChosen?.RemoveStat("FallFestival");
                    ResetHouseSpots();
                }
            }
        }

        // A new blood moon is planned once the limbo cutscene has played and the stored Next day
        // is in the past.
        if (PlayedCutscenes.Contains("Section_08_Limbo") && BloodMoonData.Next < (CurrentSimulation.CurrentTime.CurrentTime/FarmTime.TICKS_IN_DAY))
        {
            List<long> noBoat = new List<long>();
            // The next blood moon goes on a day that, together with the day after it, has no
            // holiday and no boat.
            for (int i = ConfigData.BloodMoonInfo.MinBetween; i < ConfigData.BloodMoonInfo.MaxBetween; i++)
            {
                // Example: MinBetween 10 and MaxBetween 15 test offsets 10 to 14. An offset
                // qualifies only if both it and the following day are free of holidays and boats.
                long day1 = CurrentSimulation.CurrentTime.CurrentTime/FarmTime.TICKS_IN_DAY+i;
                long day2 = CurrentSimulation.CurrentTime.CurrentTime/FarmTime.TICKS_IN_DAY+i+1;
                if (string.IsNullOrEmpty(IsHoliday(day1 % FarmTime.DAYS_IN_YEAR)) && string.IsNullOrEmpty(IsHoliday(day2 % FarmTime.DAYS_IN_YEAR)) && GetCurrentBoat(day1) == null && GetCurrentBoat(day2) == null)
                {
                    noBoat.Add(day1);
                }
            }

            if (noBoat.Count > 0)
            {
                // With no free offset, Next stays in the past, so the search repeats on the next
                // rollover.
                BloodMoonData.Next = noBoat[r.Next(noBoat.Count)];
            }
        }

        // Blood moon visitors are removed entirely on the day after it ends, from every lookup.
        if (BloodMoonData.Yesterday)
        {
            // Each blood-moon ghost is removed by hand from every roster and lookup, including the
            // scheduler and any people quest it gave.
            for (int i = 0; i < CurrentSimulation.GhostBills.Count; i++)
            {
                Character ghost = CurrentSimulation.GhostBills[i];
                CurrentSimulation.AllCharacters.Remove(ghost);
                CurrentSimulation.Characters.Remove(ghost);
                Tags.Remove(ghost);
                Traits.Remove(ghost);
                Favorites.Remove(ghost);
                CharacterToHouses.Remove(ghost);
                Family.Remove(ghost);
                Schedules.Remove(ghost);
                CurrentSlot.Remove(ghost);
                NextSlot.Remove(ghost);
                FirstTalk.Remove(ghost);
                Talked.Remove(ghost);
                GivenGoodGift.Remove(ghost);
                GivenBadGift.Remove(ghost);
                Scheduler.Schedule.Remove(ghost);
                PeopleQuests.RemoveAll(quest => quest.Quest.QuestGiver == ghost);
            }

            CurrentSimulation.GhostBills.Clear();
            BloodMoonData.Yesterday = false;
        }

        // Timeline: a blood moon on day N sets Today. On N+1, Today turns into Yesterday. On N+2,
        // the cleanup above removes the ghosts, so they stay through N+1.
        if (BloodMoonData.Next == (CurrentSimulation.CurrentTime.CurrentTime/FarmTime.TICKS_IN_DAY))
        {
            Character captain = CreateFromStartingCharacter(ConfigData.BloodMoonInfo.Captain);
            CurrentSimulation.GhostBills.Add(captain);
            CurrentSimulation.SimpleScheduleBills.Remove(captain);
            Tags[captain].Add("Ghost");
            Tags[captain].Add("GhostCaptain");
            captain.LivesOff = true;
            CreateDailyInventory(ConfigData.BloodMoonInfo.CaptainInventory, captain.Inventory, false, false);
            QuestInfo questInfo = null;
            for (int i = 0; i < ConfigData.UniqueQuests.Quests.Length; i++)
            {
                // Unique quest 16 is the captain's quest. Its rewards are drawn without
                // replacement, up to RewardNum.
                if (ConfigData.UniqueQuests.Quests[i].Id == 16)
                {
                    questInfo = ConfigData.UniqueQuests.Quests[i];
                }
            }

            if (questInfo != null)
            {
                BoardQuest peopleQuest = new BoardQuest
                {
                    QuestLength = questInfo.TimeUntilExpires,
                    DaysLeft = 3,
                    Type = ProceduralQuestType.UNIQUE,
                    Quest = Quest.CreateQuest(questInfo, null)
                };
                // Rewards are drawn from QuestRewards without replacement. A RewardNum larger than
                // the list simply hands out every entry.
                List<InventoryInfo> possibleReward = ConfigData.BloodMoonInfo.QuestRewards.Items.ToList();
                
                peopleQuest.Quest.Rewards = new List<QuestReward>();
                for (int i = 0; i < ConfigData.BloodMoonInfo.RewardNum && possibleReward.Count>0; i++)
                {
                    int ind = r.Next(possibleReward.Count);
                    peopleQuest.Quest.Rewards.Add(new QuestReward
                    {
                        Type = QuestRewardType.ITEM,
                        Amount = possibleReward[ind].Amount,
                        Item = new StaticItem(BaseItem.AllItemsById[possibleReward[ind].Item], null)
                    });
                    possibleReward.RemoveAt(ind);
                }
                
                PeopleQuests.Add(peopleQuest);
            }

            // The Lemon ghost appears only after the Lemon tourist was spoken to alive. Its
            // FirstTalk value is copied from LemonData.SpokenDead.
            if (LemonData.SpokenAlive)
            {
                Character ghost = CreateFromStartingCharacter(ConfigData.LemonInfo.Ghost);
                Tags[ghost].Add("Ghost");
                Tags[ghost].Add("GhostTourist");
                CurrentSimulation.GhostBills.Add(ghost);
                CreateDailyInventory(ConfigData.LemonInfo.Inventory, ghost.Inventory, false, false);
                CurrentSimulation.SimpleScheduleBills.Remove(ghost);
                ghost.LivesOff = true;
                FirstTalk[ghost] = LemonData.SpokenDead;
            }

            for (int i = 0; i < ConfigData.BloodMoonInfo.NumGhosts; i++)
            {
                Character ghost = null;
                // This is the same backer draw as limbo seeding, using
                // BloodMoonInfo.BackerGhostChance.
                if (Instance.BackerContent && r.NextDouble() < ConfigData.BloodMoonInfo.BackerGhostChance)
                {
                    List<BackerCharacter> possibleGhosts = new List<BackerCharacter>();
                    for (int j = 0; j < ConfigData.BackerGhosts.All.Length; j++)
                    {
                        bool spawned = false;
                        foreach (Character backer in CurrentSimulation.LimboBills)
                        {
                            if (backer.BackerCharacter == ConfigData.BackerGhosts.All[j].Row)
                            {
                                spawned = true;
                                break;
                            }
                        }

                        if (!spawned)
                        {
                            possibleGhosts.Add(ConfigData.BackerGhosts.All[j]);
                        }
                    }
                    
                    if (possibleGhosts.Count > 0)
                    {
                        BackerCharacter info = possibleGhosts[r.Next(possibleGhosts.Count)];
                        ghost = CreateAdult(info, true);
                    }
                }

                if (ghost == null)
                {
                    ghost = CreateAdult();
                }
                CurrentSimulation.AllCharacters.Add(ghost);
                CurrentSimulation.Characters.Add(ghost);
                CurrentSimulation.GhostBills.Add(ghost);
                ghost.LivesOff = true;
                Tags[ghost].Add("Ghost");
                Tags[ghost].Add("GhostTourist");
                CreateDailyInventory(ConfigData.BloodMoonInfo.VisitorInventory, ghost.Inventory, false, false);
                // Every configured hobby tag is added, so blood-moon ghosts match any check on a
                // hobby tag.
                foreach (HobbyInfo hobby in ConfigData.HobbyInfos.All)
                {
                    Tags[ghost].Add(hobby.Tag);
                }

                // Only the first two ghosts get lost-item quests.
                if (i < 2)
                {
                    // CreateQuest returns the quest and a location group. Both go into a
                    // rejectable people quest whose DaysLeft 3 becomes 2 after tonight's
                    // countdown.
                    Tuple<Quest,string> quest = Quest.CreateQuest(ConfigData.BloodMoonInfo.LostItemQuest, r, ghost);
                    PeopleQuests.Add(new BoardQuest
                    {
                        Quest = quest.Item1,
                        CannotReject = false,
                        QuestLength = FarmTime.TICKS_IN_DAY,
                        DaysLeft = 3,
                        LocationGroup = quest.Item2
                    });
                }
            }

            // Today and Yesterday form a two-step state. The day after Today ends, Yesterday
            // triggers cleanup.
            BloodMoonData.Yesterday = BloodMoonData.Today;
            BloodMoonData.Today = true;
            weatherChanged = true;
        
            CurrentSimulation.Weather = WeatherType.CLEAR_SKIES;
            if (CurrentSimulation.WeatherTags.Contains("Leafy"))
            {
                CurrentSimulation.WeatherTags.Remove("Leafy");    
            }
        }
        else if (BloodMoonData.Today)
        {
            BloodMoonData.Today = false;
            BloodMoonData.Yesterday = true;
            weatherChanged = true;
            CurrentSimulation.Weather = WeatherType.CLEAR_SKIES;
            if (CurrentSimulation.WeatherTags.Contains("Leafy"))
            {
                CurrentSimulation.WeatherTags.Remove("Leafy");    
            }
        }
        
        {
            List<Character> toRemoveWitches = new List<Character>();
            // Timeline: the coven on day N sets Today. On N+1 the branch below adds OtherWitch
            // characters back to Characters and restocks the witches. On N+2 this test removes
            // them from Characters again.
            if (WitchCovenData.Yesterday)
            {
                foreach (Character character in CurrentSimulation.Characters)
                {
                    if (Tags.ContainsKey(character) && Tags[character].Contains("OtherWitch"))
                    {
                        toRemoveWitches.Add(character);
                    }
                }
            }

            foreach (Character character in toRemoveWitches)
            {
                CurrentSimulation.Characters.Remove(character);
            }

            // The coven happens only in months 0 and 2, week 2, day 6, and only when the witch's
            // relationship meets the minimum.
            if (CurrentSimulation.CurrentTime.GetMonth() is 0 or 2 && CurrentSimulation.CurrentTime.GetDay() == 6 && CurrentSimulation.CurrentTime.GetWeek() == 2)
            {
                // The witch is found by ProfessionName, unlike most profession checks in this
                // method, which compare name.
                KeyValuePair<Character, Profession> witch = Instance.Professions.FirstOrDefault(kvp => kvp.Value.ProfessionName == "Witch");
                if (witch.Key != null && RelationsScore.ContainsKey(witch.Key) &&
                    RelationsScore[witch.Key] >= ConfigData.Witches.MinRelationship)
                {
                    // Setting Next to today makes the test just below fire on the same night.
                    WitchCovenData.Next = CurrentSimulation.CurrentTime.CurrentTime/FarmTime.TICKS_IN_DAY;
                }
            }

            if (WitchCovenData.Next == (CurrentSimulation.CurrentTime.CurrentTime/FarmTime.TICKS_IN_DAY))
            {
                WitchCovenData.Yesterday = WitchCovenData.Today;
                WitchCovenData.Today = true;
                Mail.Add(new Mail
                {
                    MailType = MailType.WITCH_COVEN,
                    Title = "LETTERS_WITCH_COVEN",
                });
            }
            else if (WitchCovenData.Today)
            {
                // The ritual, clothing and teleport flags are reset on the night after the coven.
                WitchCovenData.ClothesChanged = false;
                WitchCovenData.ClothesChangedBack = false;
                WitchCovenData.Ritual = false;
                WitchCovenData.Teleport = false;
                WitchCovenData.Today = false;
                WitchCovenData.Yesterday = true;
                weatherChanged = true;
                CurrentSimulation.Weather = WeatherType.CLEAR_SKIES;
                if (CurrentSimulation.WeatherTags.Contains("Leafy"))
                {
                    CurrentSimulation.WeatherTags.Remove("Leafy");    
                }
                foreach (Character character in CurrentSimulation.AllCharacters)
                {
                    if (Tags.ContainsKey(character) && Tags[character].Contains("OtherWitch"))
                    {
                        CurrentSimulation.Characters.Add(character);
                    }
                }
                
                foreach (WitchInfo info in ConfigData.Witches.Infos)
                {
                    Character witch = CurrentSimulation.AllCharacters.FirstOrDefault(c => c.GivenName == info.Witch.FirstName);
                    if (witch != null)
                    {
                        // Each witch found by first name gets a fresh inventory, animals included.
                        CreateDailyInventoryWithAnimals(info.Inventory, witch, true);
                    }
                }
            }
            else
            {
                WitchCovenData.Today = false;
                WitchCovenData.Yesterday = false;
            }

            // A rain request is used up only on days when no event forced the weather.
            if (!weatherChanged && PlayerCharacter.HasCondition(Condition.RequestingRain))
            {
                PlayerCharacter.RemoveCondition(Condition.RequestingRain);
                CurrentSimulation.Weather = WeatherType.RAIN;
            }

            // nextHoliday is tomorrow's holiday by day of year, so its eve letter goes out
            // tonight. Winter1 is handled in the gala section above.
            string nextHoliday = (IsHoliday((CurrentSimulation.CurrentTime.CurrentTime % (FarmTime.DAYS_IN_YEAR * FarmTime.TICKS_IN_DAY)) / FarmTime.TICKS_IN_DAY+1));
            if (nextHoliday == "Halloween")
            {
                Mail.Add(new Mail
                {
                    MailType = MailType.HALLOWEEN,
                    Title = "Mail - Halloween - Title",
                    StringTable = StringTableId.UI_STRINGS
                });
            }
            else if (nextHoliday == "FishingDay")
            {
                Mail.Add(new Mail
                {
                    MailType = MailType.FISHING,
                    Title = "Mail - Fishing Contest - Title",
                    StringTable = StringTableId.UI_STRINGS
                });
            }
            else if (nextHoliday == "CraftingContest")
            {
                Mail.Add(new Mail
                {
                    MailType = MailType.CRAFTING_CONTEST,
                    Title = "Mail - Crafting Contest - Title",
                    StringTable = StringTableId.UI_STRINGS
                });
            }
            else if (nextHoliday == "LanternFestival")
            {
                Mail.Add(new Mail
                {
                    MailType = MailType.LANTERN_FESTIVAL,
                    Title = "Mail - Lantern Festival - Title",
                    StringTable = StringTableId.UI_STRINGS
                });
            }
            else if (nextHoliday == "FallFestival")
            {
                Mail.Add(new Mail
                {
                    MailType = MailType.FALL_FESTIVAL,
                    Title = "Mail - Harvest Festival - Title",
                    StringTable = StringTableId.UI_STRINGS
                });
            }
            else if (nextHoliday == "BakeOff")
            {
                Mail.Add(new Mail
                {
                    MailType = MailType.BAKE_OFF,
                    Title = "Mail - Bake Off - Title",
                    StringTable = StringTableId.UI_STRINGS
                });
            }
        }

        // On the leave day the friend waits at the boat house. The day after, they are removed
        // from the village and from their job.
        foreach (KeyValuePair<Character,long> friend in Leaving)
        {
            // On the leave day, the friend's current house is saved in TempHousing, dated the
            // night before, and their house becomes BoatHouse.
            if (CurrentSimulation.CurrentTime.CurrentTime/FarmTime.TICKS_IN_DAY == friend.Value)
            {
                if (!TempHousing.ContainsKey(friend.Key))
                    TempHousing[friend.Key] = new List<Tuple<House, long>>();
                TempHousing[friend.Key].Add(new Tuple<House, long>(CharacterToHouses[friend.Key], friend.Value-1));
                CharacterToHouses[friend.Key] = BoatHouse;
            }
            else if (CurrentSimulation.CurrentTime.CurrentTime/FarmTime.TICKS_IN_DAY > friend.Value)
            {
                // Leaving entries are not removed here, so this branch repeats on every later
                // night; the removals then find nothing left to remove.
                CurrentSimulation.Characters.Remove(friend.Key);
                CharacterToHouses.Remove(friend.Key);
                if (Professions.ContainsKey(friend.Key))
                {
                    if (ProfessionData.ContainsKey(Professions[friend.Key]) && ProfessionData[Professions[friend.Key]].CharacterData.ContainsKey(friend.Key))
                    {
                        ProfessionData[Professions[friend.Key]].CharacterData.Remove(friend.Key);
                    }
                    Professions.Remove(friend.Key);
                }
                if (DEVELOPER_MODE)
                {
                    Mail.Add(new Mail
                    {
                        Title = $"Debug: Left",
                        Message = $"{friend.Key} has left the island",
                        Sender = friend.Key,
                        Date = CurrentSimulation.CurrentTime.CurrentTime
                    });
                }
            }
        }

        for (int i = 0; i < _itemDrops.Count; i++)
        {
            ItemDropInfo drop = _itemDrops[i];
            // Drops older than one day disappear. Younger perishable drops lose one freshness per
            // day.
            if (today-drop.DayCreated > 1)
            {
                // A drop decays while today - DayCreated is 0 or 1, and is removed at 2, so each
                // drop decays at most twice.
                _itemDrops.RemoveAt(i);
                i--;
            }
            else if (!Instance.ItemDecayOff)
            {
                List<Tuple<StaticItem, int>> items = new List<Tuple<StaticItem, int>>();
                StaticItem rotten = new StaticItem(BaseItem.AllItemsById[24061], null);
                foreach (Tuple<StaticItem,int> kvp in drop.Items)
                {
                    if (kvp.Item1.BaseItem.Tags.Contains("Perishable"))
                    {
                        // At freshness 1, quality drops one step and the stats reset to the base
                        // values (freshness refills). At quality 0 the item rots, unless it is
                        // tagged NoRot, in which case it is dropped.
                        if (kvp.Item1.Status["Freshness"] == 1)
                        {
                            // Example: freshness 2 with quality 1 becomes freshness 1. The next
                            // night the base stats are restored with quality 0, and once freshness
                            // is back down to 1 at quality 0 the item rots.
                            if (kvp.Item1.Status["Quality"] == 0)
                            {
                                if (!kvp.Item1.BaseItem.Tags.Contains("NoRot"))
                                {
                                    items.Add(new Tuple<StaticItem, int>(rotten, kvp.Item2));
                                }
                            }
                            else
                            {
                                Dictionary<string, long> newStats =
                                    new Dictionary<string, long>(kvp.Item1.BaseItem.BaseStats);
                                newStats["Quality"] = kvp.Item1.Status["Quality"] - 1;
                                StaticItem newItem = new StaticItem(kvp.Item1.BaseItem, newStats);
                                items.Add(new Tuple<StaticItem, int>(newItem, kvp.Item2));
                            }
                        }
                        else
                        {
                            Dictionary<string, long> newStats = new Dictionary<string, long>();
                            foreach (KeyValuePair<string,long> stat in kvp.Item1.Status)
                            {
                                if (stat.Key == "Freshness")
                                {
                                    newStats[stat.Key] = stat.Value - 1;
                                }
                                else
                                {
                                    newStats[stat.Key] = stat.Value;
                                }
                            }
                            
                            StaticItem newItem = new StaticItem(kvp.Item1.BaseItem, newStats);
                            items.Add(new Tuple<StaticItem, int>(newItem, kvp.Item2));
                        }
                    }
                    else
                    {
                        items.Add(new Tuple<StaticItem, int>(kvp.Item1, kvp.Item2));
                    }
                }

                // The drop's list is replaced by the rebuilt one; stack counts are kept, but
                // changed items become new StaticItem instances.
                drop.Items = items;
            }
        }

        for (int i = 0; i < _sceneItemDrops.Count; i++)
        {
            ItemDrop drop = _sceneItemDrops[i];
            if (today-drop.DayCreated > 1)
            {
                // Scene drops also destroy their GameObject when they expire.
                Destroy(drop.gameObject);
                _sceneItemDrops.RemoveAt(i);
                i--;
            }
            else if (!Instance.ItemDecayOff)
            {
                List<Tuple<StaticItem, int>> items = new List<Tuple<StaticItem, int>>();
                StaticItem rotten = new StaticItem(BaseItem.AllItemsById[24061], null);
                foreach (Tuple<StaticItem,int> kvp in drop.Items)
                {
                    if (kvp.Item1.BaseItem.Tags.Contains("Perishable"))
                    {
                        if (kvp.Item1.Status["Freshness"] == 1)
                        {
                            if (kvp.Item1.Status["Quality"] == 0)
                            {
                                if (!kvp.Item1.BaseItem.Tags.Contains("NoRot"))
                                {
                                    items.Add(new Tuple<StaticItem, int>(rotten, kvp.Item2));
                                }
                            }
                            else
                            {
                                Dictionary<string, long> newStats =
                                    new Dictionary<string, long>(kvp.Item1.BaseItem.BaseStats);
                                newStats["Quality"] = kvp.Item1.Status["Quality"] - 1;
                                StaticItem newItem = new StaticItem(kvp.Item1.BaseItem, newStats);
                                items.Add(new Tuple<StaticItem, int>(newItem, kvp.Item2));
                            }
                        }
                        else
                        {
                            Dictionary<string, long> newStats = new Dictionary<string, long>();
                            foreach (KeyValuePair<string,long> stat in kvp.Item1.Status)
                            {
                                if (stat.Key == "Freshness")
                                {
                                    newStats[stat.Key] = stat.Value - 1;
                                }
                                else
                                {
                                    newStats[stat.Key] = stat.Value;
                                }
                            }
                            
                            StaticItem newItem = new StaticItem(kvp.Item1.BaseItem, newStats);
                            items.Add(new Tuple<StaticItem, int>(newItem, kvp.Item2));
                        }
                    }
                    else
                    {
                        items.Add(new Tuple<StaticItem, int>(kvp.Item1, kvp.Item2));
                    }
                }

                drop.Items = items;
            }
        }

        // Player inventory slots decay even when ItemDecayOff is set, because this loop does not
        // test it.
        for (int i = 0; i < InventorySlots.Length; i++)
        {
            List<Tuple<StaticItem, int>> items = new List<Tuple<StaticItem, int>>();
            foreach (Tuple<StaticItem,int> kvp in InventorySlots[i])
            {
                if (kvp.Item1.BaseItem.Tags.Contains("Perishable"))
                {
                    if (kvp.Item1.Status["Freshness"] == 1)
                    {
                        // In inventory slots, items at freshness 1 and quality 0 vanish instead of
                        // rotting.
                        if (kvp.Item1.Status["Quality"] != 0)
                        {
                            Dictionary<string, long> newStats =
                                new Dictionary<string, long>(kvp.Item1.BaseItem.BaseStats);
                            newStats["Quality"] = kvp.Item1.Status["Quality"] - 1;
                            StaticItem newItem = new StaticItem(kvp.Item1.BaseItem, newStats);
                            items.Add(new Tuple<StaticItem, int>(newItem, kvp.Item2));
                        }
                    }
                    else
                    {
                        Dictionary<string, long> newStats = new Dictionary<string, long>();
                        foreach (KeyValuePair<string,long> stat in kvp.Item1.Status)
                        {
                            if (stat.Key == "Freshness")
                            {
                                newStats[stat.Key] = stat.Value - 1;
                            }
                            else
                            {
                                newStats[stat.Key] = stat.Value;
                            }
                        }
                        
                        StaticItem newItem = new StaticItem(kvp.Item1.BaseItem, newStats);
                        items.Add(new Tuple<StaticItem, int>(newItem, kvp.Item2));
                    }
                }
                else
                {
                    items.Add(new Tuple<StaticItem, int>(kvp.Item1, kvp.Item2));
                }
            }
            InventorySlots[i] = items;
        }

        // The tax quest needs a Mayor in Characters, GetDay equal to 0 and taxes turned on.
        Character taxMayor = CurrentSimulation.Characters.FirstOrDefault(c => Professions.ContainsKey(c) && Professions[c].name == "Mayor");
        if (CurrentSimulation.CurrentTime.GetDay() == 0 && taxMayor != null && !TaxesOff)
        {
            QuestInfo questInfo = null;
            for (int i = 0; i < ConfigData.UniqueQuests.Quests.Length; i++)
            {
                if (ConfigData.UniqueQuests.Quests[i].Id == 8)
                {
                    questInfo = ConfigData.UniqueQuests.Quests[i];
                }
            }

            Quest taxQuest = Quest.AddQuest(questInfo, taxMayor);
            if (questInfo != null)
            {
                // Weeks are counted from the start, aligned to the week boundary. The tax grows by
                // TaxWeeklyIncrease each week, up to TaxMax, and is due by the end of the next
                // week.
                int week = (int) ((CurrentSimulation.CurrentTime.CurrentTime -
                                                                FarmTime.InitialTime.CurrentTime+FarmTime.InitialTime.CurrentTime%(FarmTime.DAYS_IN_WEEK*FarmTime.TICKS_IN_DAY))/(FarmTime.DAYS_IN_WEEK*FarmTime.TICKS_IN_DAY));
                // Example: TaxBase 100, TaxWeeklyIncrease 20 and week 3 give 160, which is cut to
                // 150 if TaxMax is 150.
                taxQuest.Requirements[0].Amount = Math.Min(ConfigData.SocialParameters.TaxBase + ConfigData.SocialParameters.TaxWeeklyIncrease*week,ConfigData.SocialParameters.TaxMax);
                taxQuest.TimeUntilExpires = ((week+1)*FarmTime.DAYS_IN_WEEK)*FarmTime.TICKS_IN_DAY;
            }
        }
        
        for (int i = 0; i < BoardQuests.Count; i++)
        {
            // Quests with DaysLeft 0 never expire; any positive count runs down and the quest is
            // removed when it hits zero.
            if (BoardQuests[i].DaysLeft > 0)
            {
                BoardQuests[i].DaysLeft--;
                if (BoardQuests[i].DaysLeft == 0)
                {
                    BoardQuests.RemoveAt(i);
                    i--;
                }
            }
        }
        
        for (int i = 0; i < PeopleQuests.Count; i++)
        {
            if (PeopleQuests[i].DaysLeft > 0)
            {
                // People quests follow the same rule. A lost-item quest posted tonight with
                // DaysLeft 3 is at 2 after this pass.
                PeopleQuests[i].DaysLeft--;
                if (PeopleQuests[i].DaysLeft == 0)
                {
                    PeopleQuests.RemoveAt(i);
                    i--;
                }
            }
        }

        // The per-day interaction records are emptied, so tomorrow's talks, insults, proposals,
        // adoption attempts and gift reactions start fresh.
        Talked.Clear();
        Insulted.Clear();
        Proposed.Clear();
        AttemptedAdoption.Clear();
        GivenGoodGift.Clear();
        GivenBadGift.Clear();
        
        // Farm helpers empty their inventory into the first worker chest each day.
        List<Entity> workerChest = FindWorkerChest();
        if (workerChest != null)
        {
            foreach (KeyValuePair<Character,Profession> kvp in Professions)
            {
                if (kvp.Value.ProfessionName == "Farm Helper")
                {
                    // Every farm helper empties into the first chest in the list. Their inventory
                    // is cleared after all items are moved.
                    Entity chest = workerChest[0];
                    foreach (KeyValuePair<StaticItem,int> item in kvp.Key.Inventory)
                    {
                        AddToChest(chest, item.Key, item.Value);
                    }
                    kvp.Key.Inventory.Clear();
                }
            }
        }
        
        foreach (Character scheduleBill in CurrentSimulation.SimpleScheduleBills)
        {
            // Characters on the simple schedule get their daily stock here, which is why the
            // special tourists and the merchant were taken off that list.
            CreateDailyInventory(scheduleBill);
        }

        foreach (KeyValuePair<Profession,ProfessionData> professionData in ProfessionData)
        {
            // Every profession that has data is restocked.
            CreateDailyInventory(professionData.Key);
        }

        for (int i = 0; i < Quests.Count; i++)
        {
            if (Quests[i].Status == QuestStatus.ACTIVE)
            {
                // Active quests have their quest items added each night.
                Quest.AddQuestItems(Quests[i]);    
            }
        }
        
        bool mermaidSeen = false;
        for (int i = 0; i < CurrentSimulation.Characters.Count; i++)
        {
            if (CurrentSimulation.Characters[i].Type == AnimalType.MERMAID)
            {
                CreateDailyInventory(CurrentSimulation.Characters[i]);
                if (CurrentSimulation.MeetCharacters.Contains(CurrentSimulation.Characters[i]))
                {
                    mermaidSeen = true;
                }
            }
        }

        if (mermaidSeen)
        {
            int mermaidCount = 0;
            for (int i = 0; i < CurrentSimulation.Characters.Count; i++)
            {
                if (CurrentSimulation.Characters[i].Type == AnimalType.MERMAID)
                {
                    // Once a mermaid has been met, each mermaid takes the next numbered spot with
                    // 75% probability, otherwise the first Section_00 destination. Mermaids sent
                    // to Section_00 still use up a spot number.
                    if (r.NextDouble() > 0.25)
                    {
                        // Example: three mermaids with draws 0.9, 0.1 and 0.5 go to Mermaid_Spot1,
                        // Section_00 and Mermaid_Spot3. Every numbered spot reached must exist in
                        // the atlas.
                        CurrentSimulation.Characters[i].Location = new UnityLocation
                        {
                            First = _atlas.DestinationsBySceneAndName["Section_06"][$"Mermaid_Spot{1+mermaidCount}"],
                            Scene = "Section_06"
                        };
                    }
                    else
                    {
                        CurrentSimulation.Characters[i].Location = new UnityLocation
                        {
                            First = _atlas.DestinationsBySceneAndName["Section_00"].First().Value,
                            Scene = "Section_00"
                        };
                    }

                    mermaidCount++;
                }
            }
        }

        GiveMermaidQuestItem();
        
        for (int i = 0; i < Mail.Count; i++)
        {
            if (Mail[i].Quest != null && Mail[i].QuestStatus == MailQuestStatus.UNDECIDED)
            {
                // This pass marks a quest that runs out as EXPIRED. Quests already CANCELLED by
                // tonight's deaths are no longer UNDECIDED and are skipped.
                Mail[i].Quest.DaysLeft--;
                if (Mail[i].Quest.DaysLeft == 0)
                {
                    Mail[i].QuestStatus = MailQuestStatus.EXPIRED;
                }
            }
        }
        Quest.AddBoardAndPeopleQuests();

        if (DEVELOPER_MODE)
        {
            // Between MinOtherMail and MaxOtherMail test letters, inclusive, are sent, each from a
            // character drawn from those with a Family entry.
            int numMail = r.Next(ConfigData.ProceduralQuests.MaxOtherMail-ConfigData.ProceduralQuests.MinOtherMail + 1)+ConfigData.ProceduralQuests.MinOtherMail;
            List<Character> possibleMailers = new List<Character>();
            for (int i = 0; i < CurrentSimulation.Characters.Count; i++)
            {
                if (Family.ContainsKey(CurrentSimulation.Characters[i]))
                {
                    possibleMailers.Add(CurrentSimulation.Characters[i]);
                }
            }

            for (int i = 0; i < numMail; i++)
            {
                Mail.Add(new Mail
                {
                    Title = $"Test Mail",
                    Message = $"Hello!",
                    Sender = possibleMailers[r.Next(possibleMailers.Count)],
                    Date = CurrentSimulation.CurrentTime.CurrentTime
                });
            }
        }

        foreach (KeyValuePair<Character,int> kvp in RelationsScore)
        {
            // Friends at or above ScoreFriend who have no pending gift may send one: 10% chance at
            // ally level, otherwise 3%, scaled by multiplier 306.
            if (CurrentSimulation.MeetCharacters.Contains(kvp.Key) && Tags.ContainsKey(kvp.Key) && !Tags[kvp.Key].Contains("Rickett") && Professions.ContainsKey(kvp.Key) && kvp.Value >= ConfigData.SocialParameters.ScoreFriend && !Gifts.ContainsKey(kvp.Key))
            {
                // Example: an ally-level friend with a multiplier of 1.2 gets a chance of 0.12.
                float chance = kvp.Value >= ConfigData.SocialParameters.ScoreAlly ? 0.1f : 0.03f;
                
                chance *= GetMultiplier(306);
                
                if (r.NextDouble() < chance)
                {
                    // A friend scoring 60 or more aims for a gift worth 100; others aim for 50.
                    int value = kvp.Value >= 60 ? 100 : 50;
                    
                    List<Tuple<StaticItem, int>> validGifts = new List<Tuple<StaticItem, int>>();
                    if (Professions.ContainsKey(kvp.Key) && Professions[kvp.Key].Inventory)
                    {
                        ProfessionInventory professionInventory = Professions[kvp.Key].Inventory;
                        for (int i = 0; i < professionInventory.Pieces.Length; i++)
                        {
                            for (int j = 0; j < professionInventory.Pieces[i].List.Length; j++)
                            {
                                InventoryItemInfo[] possibleItems = professionInventory.Pieces[i].List[j].Infos;
                                for (int k = 0; k < possibleItems.Length; k++)
                                {
                                    if (BaseItem.AllItemsById[possibleItems[k].Id].Tags.Contains("Sellable") && !BaseItem.AllItemsById[possibleItems[k].Id].Tags.Contains("NoGift"))
                                    {
                                        StaticItem item = new StaticItem(BaseItem.AllItemsById[possibleItems[k].Id], null);
                                        // The price comes from Shop.BuyPrice for a fresh instance
                                        // of the item.
                                        int buyPrice = Shop.BuyPrice(new ItemOrAnimal(item));
                                        if (buyPrice == 0)
                                        {
                                            buyPrice = 1;
                                        }

                                        // Rounds up to enough units to reach the target value. For
                                        // example, value 50 at price 12 gives 5 units. A price of
                                        // 0 is treated as 1.
                                        int amount = value / buyPrice + (value % buyPrice > 0 ? 1 : 0);
                                        validGifts.Add(new Tuple<StaticItem, int>(item, amount));
                                    }
                                }
                            }
                        }
                    }

                    
                    for (int i = 0; i < ConfigData.ProceduralQuests.Quests.Length; i++)
                    {
                        ProceduralQuestInfo info = ConfigData.ProceduralQuests.Quests[i];
                        // Procedural quest rewards count only for non-unique quests whose
                        // character tags match this friend, and only for human friends who are not
                        // babies, visitors or LivesOff.
                        if (info.Type != ProceduralQuestType.UNIQUE && !kvp.Key.IsBaby() && !Instance.CurrentSimulation.PirateBills.Contains(kvp.Key) && !kvp.Key.LivesOff && kvp.Key.Type == AnimalType.HUMAN && TagsMatch(info.CharacterTags, Instance.Tags[kvp.Key]))
                        {
                            for (int j = 0; j < info.Rewards.Length; j++)
                            {
                                ItemPool rewardPool = info.Rewards[j];
                                if (TagsMatch(rewardPool.CharacterTags, Instance.Tags[kvp.Key]))
                                {
                                    List<StartingInventory> inventories = new List<StartingInventory>();
                                    if (rewardPool.Items != null)
                                    {
                                        inventories.Add(rewardPool.Items);
                                    }
                                    // SeasonalItems is indexed by month and skipped when it is too
                                    // short or null for this month.
                                    if (rewardPool.SeasonalItems != null && rewardPool.SeasonalItems.Length > CurrentSimulation.CurrentTime.GetMonth() && rewardPool.SeasonalItems[CurrentSimulation.CurrentTime.GetMonth()] != null)
                                    {
                                        inventories.Add(rewardPool.SeasonalItems[CurrentSimulation.CurrentTime.GetMonth()]);
                                    }

                                    foreach (StartingInventory inventory in inventories)
                                    {
                                        for (int k = 0; k < inventory.Items.Length; k++)
                                        {
                                            BaseItem item = BaseItem.AllItemsById[inventory.Items[k].Item];
                                            if (!item.Tags.Contains("Recipe") && !item.Tags.Contains("Blueprint"))
                                            {
                                                validGifts.Add(new Tuple<StaticItem, int>(new StaticItem(item, null), inventory.Items[k].Amount));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Items tagged Animals are removed from the candidates, whichever source added
                    // them.
                    validGifts.RemoveAll(reward => reward.Item1.BaseItem.Tags.Contains("Animals"));

                    // Falls back to item 1 in a quantity of 50 or 100.
                    if (validGifts.Count == 0)
                    {
                        validGifts.Add(new Tuple<StaticItem, int>(new StaticItem(BaseItem.AllItemsById[1],null), kvp.Value >= 60 ? 100 : 50));
                    }
                    
                    // Profession stock and quest rewards share one list, so a source with more
                    // entries is more likely to supply the gift.
                    Tuple<StaticItem, int> giftTemp = validGifts[r.Next(validGifts.Count)];

                    // Half of the gifts are handed over in person. The other half arrive by mail.
                    if (r.NextDouble() < 0.5)
                    {
                        // An in-person gift is stored in Gifts. The check at the top of this loop
                        // skips this friend while that entry remains.
                        Gifts[kvp.Key] = new Tuple<StaticItem, int>(giftTemp.Item1, giftTemp.Item2);
                    }
                    else
                    {
                        // The mailed version gets a generated Gift title and text for the chosen
                        // item.
                        Tuple<string, string> texts = GenerateDialogAndTitle(kvp.Key, StringTables.AllStringTables.Mail, new List<string>() {"Gift"}, giftTemp.Item1.BaseItem, new List<string>() {"Gift"});
                        Mail.Add(new Mail
                        {
                            Title = texts.Item1,
                            Message = texts.Item2,
                            Sender = kvp.Key,
                            Items = new []
                            {
                                new Tuple<StaticItem, int, bool>(giftTemp.Item1, giftTemp.Item2, false)
                            },
                            Date = CurrentSimulation.CurrentTime.CurrentTime
                        });
                    }
                }
            }
        }

        // Living humans plus unborn babies, compared against MaxPeopleInVillage when hiring from
        // the boat.
        int min = 0;
        foreach (Character character in Instance.CurrentSimulation.Characters)
        {
            if (!character.LivesOff && character.Type == AnimalType.HUMAN)
            {
                // Example: five living humans, one of them pregnant, count 6.
                min += 1;
                if (character.HasStat("Pregnant"))
                {
                    min += 1;
                }
            }
        }

        foreach (KeyValuePair<Profession,ProfessionData> professionData in ProfessionData)
        {
            if (professionData.Key.name ==
                Instance.ConfigData.SocialParameters.Farmhand.name)
            {
                // Farmhands who are no longer in the player house are retired, but they keep the
                // farmhand tag.
                List<Character> toFarm = new List<Character>();
                foreach (KeyValuePair<Character,ProfessionCharacterData> kvp in professionData.Value.CharacterData)
                {
                    // Farmhands outside the player house are collected first and moved afterwards,
                    // because their CharacterData is being walked.
                    if (!CharacterToHouses.ContainsKey(kvp.Key) || CharacterToHouses[kvp.Key] != PlayerHouse)
                    {
                        toFarm.Add(kvp.Key);
                    }
                }

                foreach (Character character in toFarm)
                {
                    if (Professions.ContainsKey(character))
                    {
                        Profession past = Professions[character];
                        if (ProfessionData[past].CharacterData.ContainsKey(character))
                        {
                            ProfessionData[past].CharacterData.Remove(character);
                        }

                        Tags[character].Remove(past.name);
                    }

                    // They become Retired HEAD, which lets the job-seeking pass later tonight
                    // offer them work.
                    Professions[character] = Retired;
                    ProfessionData[Retired].CharacterData[character] = new ProfessionCharacterData
                    {
                        Ranking = ProfessionRanking.HEAD,
                    };
                    Tags[character].Add(professionData.Key.name);
                }
            }
        }
        
        foreach (KeyValuePair<Profession,ProfessionData> kvp in ProfessionData)
        {
            Debug.Log("ClearDay: "+kvp.Key.name);
            // Retired, Student and the farmhand profession are not promoted, given heads or
            // dissolved by this pass.
            if (kvp.Key.name != Retired.name && kvp.Key.name != Student.name && kvp.Key.name != Instance.ConfigData.SocialParameters.Farmhand.name)
            {
                foreach (KeyValuePair<Character,ProfessionCharacterData> characterData in kvp.Value.CharacterData)
                {
                    // Adults who are apprentices become workers after one day.
                    if (!characterData.Key.IsKid() && characterData.Value.Ranking == ProfessionRanking.APPRENTICE)
                    {
                        characterData.Value.Ranking = ProfessionRanking.WORKER;
                    }
                }

                bool hasHead = false;
                foreach (KeyValuePair<Character,ProfessionCharacterData> characterData in kvp.Value.CharacterData)
                {
                    if (characterData.Value.Ranking == ProfessionRanking.HEAD)
                    {
                        hasHead = true;
                    }
                }

                // A profession without a head fills it in this order: its own adults, then retired
                // people from the matching house, then unemployed adults, then a boat hire, and
                // finally people taken from other jobs.
                if (!hasHead)
                {
                    //Gather possible workers
                    List<Character> apprentices = new List<Character>();
                    // Any adult already in the profession can become head, including one raised
                    // from apprentice just above.
                    foreach (KeyValuePair<Character,ProfessionCharacterData> characterData in kvp.Value.CharacterData)
                    {
                        if (!characterData.Key.IsKid())
                        {
                            apprentices.Add(characterData.Key);
                        }
                    }
                    if (apprentices.Count == 0)
                    {
                        foreach (Character character in CurrentSimulation.Characters)
                        {
                            // This indexes CharacterToHouses without a check, so these retirees
                            // must have a house.
                            if (character.Type == AnimalType.HUMAN && !character.IsBaby() && !character.IsKid() && character != PlayerCharacter && !character.LivesOff && Professions.ContainsKey(character) && Professions[character] == Retired  && !PlayerHouseNotLookingForJob(character) && CharacterToHouses[character].name == kvp.Key.House.name)
                            {
                                // A retiree qualifies when their house's name equals the
                                // profession's House name.
                                apprentices.Add(character);
                            }
                        }
                    }
                    if (apprentices.Count == 0)
                    {
                        // Third source: unemployed or retired non-elder adults, excluding mayor
                        // households and spouses of HIGH-salary workers.
                        foreach (Character character in CurrentSimulation.Characters)
                        {
                            if (character.Type == AnimalType.HUMAN && !character.IsBaby() && !character.IsKid() &&
                                character != PlayerCharacter && !character.LivesOff)
                            {
                                if (!Professions.ContainsKey(character) ||
                                    Professions[character].name == Retired.name)
                                {
                                    if (!character.IsElder() && !PlayerHouseNotLookingForJob(character))
                                    {
                                        //Don't steal from mayors + rich couples
                                        if (CharacterToHouses.ContainsKey(character))
                                        {
                                            bool mayor = false;
                                            // Everyone sharing a house with a MAYOR-salary holder
                                            // is protected from being drafted.
                                            House reference = CharacterToHouses[character];
                                            foreach (KeyValuePair<Character, House> temp in CharacterToHouses)
                                            {
                                                if (temp.Value == reference)
                                                {
                                                    if (Professions.ContainsKey(temp.Key) &&
                                                        Professions[temp.Key].Salary == ProfessionSalary.MAYOR)
                                                    {
                                                        mayor = true;
                                                        break;
                                                    }
                                                }
                                            }

                                            if (mayor)
                                            {
                                                continue;
                                            }
                                        }

                                        if (Family.ContainsKey(character))
                                        {
                                            List<Tuple<Character, string>> family = Family[character];
                                            // If the family list holds several Spouse entries, the
                                            // last one is the one tested.
                                            Character spouse = null;
                                            for (int i = 0; i < family.Count; i++)
                                            {
                                                if (family[i].Item2 == "Spouse")
                                                {
                                                    spouse = family[i].Item1;
                                                }
                                            }

                                            if (spouse != null && Professions.ContainsKey(spouse) &&
                                                Professions[spouse].Salary == ProfessionSalary.HIGH)
                                            {
                                                continue;
                                            }
                                        }

                                        apprentices.Add(character);
                                    }
                                }
                            }
                        }
                    }
                    if (apprentices.Count == 0)
                    {
                        // A new worker is hired only on a boat's arrival day, and only below the
                        // village population cap.
                        if (GetCurrentBoat() != null && GetCurrentBoat().FirstDayOfYear ==
                            CurrentSimulation.CurrentTime.GetDayOfYear() && (min < ConfigData.SocialParameters.MaxPeopleInVillage))
                        {
                            // A boat hire also serves as the new single, so NeedNewSingles is
                            // cleared.
                            NeedNewSingles = false;
                            Character newWorker = null;
                            if (Instance.BackerContent && r.NextDouble() < ConfigData.SocialParameters.BackerWorkerChance)
                            {
                                List<BackerCharacter> possibleTourists = new List<BackerCharacter>();
                                for (int j = 0; j < ConfigData.BackerTourists.All.Length; j++)
                                {
                                    bool spawned = false;
                                    foreach (Character backer in CurrentSimulation.AllCharacters)
                                    {
                                        if (backer.BackerCharacter == ConfigData.BackerTourists.All[j].Row)
                                        {
                                            spawned = true;
                                            break;
                                        }
                                    }

                                    if (!spawned)
                                    {
                                        possibleTourists.Add(ConfigData.BackerTourists.All[j]);
                                    }
                                }
                                
                                if (possibleTourists.Count > 0)
                                {
                                    BackerCharacter info = possibleTourists[r.Next(possibleTourists.Count)];
                                    newWorker = CreateAdult(info);
                                }
                            }
                        
                            if (newWorker == null)
                            {
                                newWorker = CreateAdult();
                            }
                            
                            CurrentSimulation.Characters.Add(newWorker);
                            CurrentSimulation.AllCharacters.Add(newWorker);
                            CurrentSimulation.SimpleScheduleBills.Add(newWorker);
                            apprentices.Add(newWorker);
                            // FindHouse is given the profession, and TempHousing records the
                            // newcomer as having spent last night in BoatHouse.
                            FindHouse(newWorker, kvp.Key);
                            Schedules[newWorker] = new SimpleSchedule
                            {
                                Slots = new Slot[0]
                            };
                            TempHousing[newWorker] = new List<Tuple<House, long>>() {new Tuple<House, long>(BoatHouse, CurrentSimulation.CurrentTime.CurrentTime/FarmTime.TICKS_IN_DAY-1)};
                            if (DEVELOPER_MODE)
                            {
                                Mail.Add(new Mail
                                {
                                    Title = $"Debug: New Resident",
                                    Message = $"{newWorker.FullName} arrived by boat to work as a {kvp.Key.name}",
                                    Sender = newWorker,
                                    Date = CurrentSimulation.CurrentTime.CurrentTime
                                });
                            }
                        }
                        else if (GetDaysUntilNextBoat() >= ConfigData.SocialParameters.DaysUntilNextBoatJobPriorityIncrease || min >= ConfigData.SocialParameters.MaxPeopleInVillage)
                        {
                            //Steal adults from other houses
                            if (apprentices.Count == 0)
                            {
                                // Drafting starts only when the next boat is at least
                                // DaysUntilNextBoatJobPriorityIncrease days away or the village is
                                // full. Otherwise the job waits for a boat.
                                foreach (Character character in CurrentSimulation.Characters)
                                {
                                    if (character.Type == AnimalType.HUMAN && !character.IsBaby() && !character.IsKid() && character != PlayerCharacter && !character.LivesOff && !IsJobHead(character) &&
                                    !character.IsElder() && !PlayerHouseNotLookingForJob(character))
                                    {
                                        //Don't steal from mayors + rich couples
                                        if (CharacterToHouses.ContainsKey(character))
                                        {
                                            bool mayor = false;
                                            House reference = CharacterToHouses[character];
                                            foreach (KeyValuePair<Character, House> temp in CharacterToHouses)
                                            {
                                                if (temp.Value == reference)
                                                {
                                                    if (Professions.ContainsKey(temp.Key) &&
                                                        Professions[temp.Key].Salary == ProfessionSalary.MAYOR)
                                                    {
                                                        mayor = true;
                                                        break;
                                                    }
                                                }
                                            }

                                            if (mayor)
                                            {
                                                continue;
                                            }
                                        }

                                        if (Family.ContainsKey(character))
                                        {
                                            List<Tuple<Character, string>> family = Family[character];
                                            Character spouse = null;
                                            for (int i = 0; i < family.Count; i++)
                                            {
                                                if (family[i].Item2 == "Spouse")
                                                {
                                                    spouse = family[i].Item1;
                                                }
                                            }

                                            if (spouse != null && Professions.ContainsKey(spouse) &&
                                                Professions[spouse].Salary == ProfessionSalary.HIGH)
                                            {
                                                continue;
                                            }
                                        }
                                        apprentices.Add(character);
                                    }
                                }
                            }
                            if (apprentices.Count == 0)
                            {
                                //Move everybody around
                                foreach (Character character in CurrentSimulation.Characters)
                                {
                                    // The last resort takes any non-head adult, including elders,
                                    // mayor households and anyone PlayerHouseNotLookingForJob
                                    // would protect.
                                    if (character.Type == AnimalType.HUMAN && !character.IsBaby() && !character.IsKid() && character != PlayerCharacter && !character.LivesOff && !IsJobHead(character))
                                    {
                                        apprentices.Add(character);
                                    }
                                }
                            }
                        }
                    }

                    if (apprentices.Count > 0)
                    {
                        // The oldest candidate becomes the head.
                        apprentices.Sort((a, b) => -a.GetStat("Age", 0).CompareTo(b.GetStat("Age", 0)));
                        // If the head came from this same profession, the removal and re-adding
                        // below simply change their ranking to HEAD.
                        Character head = apprentices[0];
                        if (Professions.ContainsKey(head))
                        {
                            Profession past = Professions[head];
                            if (ProfessionData[past].CharacterData.ContainsKey(head))
                            {
                                ProfessionData[past].CharacterData.Remove(head);
                            }

                            // Tags[head] is indexed without a check, so candidates need a tag
                            // list.
                            Tags[head].Remove(past.name);
                        }

                        hasHead = true;
                        Character newHead = apprentices[0];
                        Professions[newHead] = kvp.Key;
                        ProfessionData[kvp.Key].CharacterData[newHead] = new ProfessionCharacterData
                        {
                            Ranking = ProfessionRanking.HEAD,
                        };
                        Tags[head].Add(kvp.Key.name);
                        if (DEVELOPER_MODE)
                        {
                            Mail.Add(new Mail
                            {
                                Title = $"Debug: New Head",
                                Message = $"{newHead.FullName} became new head of {kvp.Key.name}",
                                Sender = newHead,
                                Date = CurrentSimulation.CurrentTime.CurrentTime
                            });
                        }
                    }
                    else
                    {
                        // No candidate at all: the profession is dissolved. Kids go back to
                        // Student and adults lose their job.
                        List<Character> toRetire = new List<Character>();
                        // Dissolution applies to everyone whose Professions entry is this
                        // profession.
                        foreach (KeyValuePair<Character, Profession> profession in Professions)
                        {
                            if (profession.Value == kvp.Key)
                            {
                                toRetire.Add(profession.Key);
                            }
                        }

                        foreach (Character worker in toRetire)
                        {
                            RemoveOldJob(worker);
                            Tags[worker].Remove(Professions[worker].name);
                            // Kids become Student HEAD; adults lose their Professions entry
                            // entirely.
                            if (worker.IsKid())
                            {
                                Professions[worker] = Student;
                                Tags[worker].Add(Professions[worker].name);
                                ProfessionData[Student].CharacterData[worker] =
                                    new ProfessionCharacterData
                                    {
                                        Ranking = ProfessionRanking.HEAD,
                                    };
                            }
                            else
                            {
                                Professions.Remove(worker);
                            }
                            ProfessionData[kvp.Key].CharacterData.Remove(worker);
                        }
                    }
                }
            }
        }

        // A new single arrives by boat when no marriage partner could be found.
        if (NeedNewSingles && GetCurrentBoat() != null &&
            GetCurrentBoat().FirstDayOfYear == CurrentSimulation.CurrentTime.GetDayOfYear())
        {
            // This happens only on a boat's arrival day. The newcomer starts as Retired HEAD and
            // may pick up a job in the pass below on the same night.
            Character newWorker = null;
            if (Instance.BackerContent && r.NextDouble() < ConfigData.SocialParameters.BackerWorkerChance)
            {
                List<BackerCharacter> possibleTourists = new List<BackerCharacter>();
                for (int j = 0; j < ConfigData.BackerTourists.All.Length; j++)
                {
                    bool spawned = false;
                    foreach (Character backer in CurrentSimulation.AllCharacters)
                    {
                        if (backer.BackerCharacter == ConfigData.BackerTourists.All[j].Row)
                        {
                            spawned = true;
                            break;
                        }
                    }

                    if (!spawned)
                    {
                        possibleTourists.Add(ConfigData.BackerTourists.All[j]);
                    }
                }
                
                if (possibleTourists.Count > 0)
                {
                    BackerCharacter info = possibleTourists[r.Next(possibleTourists.Count)];
                    newWorker = CreateAdult(info);
                }
            }
            
            if (newWorker == null)
            {
                newWorker = CreateAdult();
            }
            
            CurrentSimulation.Characters.Add(newWorker);
            CurrentSimulation.AllCharacters.Add(newWorker);
            CurrentSimulation.SimpleScheduleBills.Add(newWorker);
            // FindHouse is called without a profession here, unlike the hire above.
            FindHouse(newWorker);
            Professions[newWorker] = Retired;
            Tags[newWorker].Add(Retired.name);
            ProfessionData[Retired].CharacterData[newWorker] = new ProfessionCharacterData
            {
                Ranking = ProfessionRanking.HEAD,
            };
            Schedules[newWorker] = new SimpleSchedule
            {
                Slots = new Slot[0]
            };
            TempHousing[newWorker] = new List<Tuple<House, long>>() {new Tuple<House, long>(BoatHouse, CurrentSimulation.CurrentTime.CurrentTime/FarmTime.TICKS_IN_DAY-1)};
            if (DEVELOPER_MODE)
            {
                Mail.Add(new Mail
                {
                    Title = $"Debug: New Resident",
                    Message = $"{newWorker.FullName} arrived by boat",
                    Sender = newWorker,
                    Date = CurrentSimulation.CurrentTime.CurrentTime
                });
            }

            NeedNewSingles = false;
        }
        
        {
            // leaverJobs stages tonight's job offers by profession, so each profession's size can
            // include offers made earlier in the loop.
            Dictionary<Profession, List<Character>> leaverJobs = new Dictionary<Profession, List<Character>>();
            foreach (KeyValuePair<Character,Profession> pair in Instance.Professions)
            {
                // This indexes CharacterToHouses without a check, so students must have a house.
                if ((pair.Value == Student && CharacterToHouses[pair.Key] != PlayerHouse) ||
                    (pair.Key.IsAdult() && pair.Value == Retired))
                {
                    // Job seekers are students outside the player house and adult retirees, minus
                    // mayor households and spouses of HIGH-salary workers.
                    if (CharacterToHouses.ContainsKey(pair.Key))
                    {
                        bool mayor = false;
                        House reference = CharacterToHouses[pair.Key];
                        foreach (KeyValuePair<Character, House> temp in CharacterToHouses)
                        {
                            if (temp.Value == reference)
                            {
                                if (Professions.ContainsKey(temp.Key) &&
                                    Professions[temp.Key].Salary == ProfessionSalary.MAYOR)
                                {
                                    mayor = true;
                                    break;
                                }
                            }
                        }

                        if (mayor)
                        {
                            continue;
                        }
                    }

                    if (Family.ContainsKey(pair.Key))
                    {
                        List<Tuple<Character, string>> family = Family[pair.Key];
                        Character spouse = null;
                        for (int i = 0; i < family.Count; i++)
                        {
                            if (family[i].Item2 == "Spouse")
                            {
                                spouse = family[i].Item1;
                            }
                        }

                        if (spouse != null && Professions.ContainsKey(spouse) &&
                            Professions[spouse].Salary == ProfessionSalary.HIGH)
                        {
                            continue;
                        }
                    }

                    // Maybe get a job
                    float chance = pair.Key.IsAdult()
                        ? (CharacterToHouses[pair.Key] == PlayerHouse
                            ? ConfigData.SocialParameters.ChanceOfFamilyWorkerPerDay
                            : ConfigData.SocialParameters.ChanceOfWorkerPerDay)
                        : ConfigData.SocialParameters.ChanceOfApprenticePerDay;
                    // Adults in the player house use ChanceOfFamilyWorkerPerDay, other adults
                    // ChanceOfWorkerPerDay, and students ChanceOfApprenticePerDay.
                    if (r.NextDouble() < chance)
                    {
                        List<Profession> applicableProfessions = new List<Profession>();
                        foreach (KeyValuePair<Profession,ProfessionData> profData in Instance.ProfessionData)
                        {
                            // Only professions that already have members and still have room are
                            // offered. Hires staged earlier today count toward the size.
                            int size = Instance.ProfessionData.ContainsKey(profData.Key) ? Instance.ProfessionData[profData.Key].CharacterData.Count : 0;
                            size += leaverJobs.ContainsKey(profData.Key)?leaverJobs[profData.Key].Count:0;
                            // Example: MaxPeople 4 with two members and one staged offer gives
                            // size 3, so the profession is still offered; a fourth fills it.
                            // Professions with no members are not offered.
                            if (size >0 && size < profData.Key.MaxPeople)
                            {
                                applicableProfessions.Add(profData.Key);
                            }
                        }

                        if (applicableProfessions.Count > 0)
                        {
                            Profession profession = applicableProfessions[r.Next(applicableProfessions.Count)];
                            if (!leaverJobs.ContainsKey(profession))
                            {
                                leaverJobs[profession] = new List<Character>();
                            }
                            leaverJobs[profession].Add(pair.Key);    
                        }
                    }
                }
            }

            foreach (KeyValuePair<Profession, List<Character>> kvp in leaverJobs)
            {
                foreach (Character character in kvp.Value)
                {
                    // A seeker leaves their old profession and its tag before joining. Adults join
                    // as WORKER and students as APPRENTICE.
                    Profession past = Professions.ContainsKey(character) ? Professions[character] : null;
                    if (past != null && ProfessionData.ContainsKey(past))
                    {
                        ProfessionData[past].CharacterData.Remove(character);
                        Tags[character].Remove(past.name);
                    }

                    Tags[character].Add(kvp.Key.name);
                    Professions[character] = kvp.Key;
                    if (!ProfessionData.ContainsKey(kvp.Key))
                    {
                        ProfessionData[kvp.Key] = new ProfessionData
                        {
                            CharacterData = new Dictionary<Character, ProfessionCharacterData>(),
                            Inventory = new Dictionary<StaticItem, int>(ItemComparer.Singleton),
                            SoldItems = new Dictionary<StaticItem, int>(ItemComparer.Singleton)
                        };
                    }

                    ProfessionData[kvp.Key].CharacterData[character] = new ProfessionCharacterData
                    {
                        Ranking = character.IsAdult() ? ProfessionRanking.WORKER : ProfessionRanking.APPRENTICE,
                    };
                    if (DEVELOPER_MODE)
                    {
                        Mail.Add(new Mail
                        {
                            Title = $"Debug: New Apprentice",
                            Message = $"{character.FullName} became a {kvp.Key.name} apprentice",
                            Sender = character,
                            Date = CurrentSimulation.CurrentTime.CurrentTime
                        });   
                    }
                }
            }
            
            // The child cap computed earlier decides whether someone may move in today.
            bool allowMorePeople = children < ConfigData.SocialParameters.MaxChildrenInVillage;
                        
            // MoveUpToOneCharacter is told whether the child count is under the cap.
            MoveUpToOneCharacter(allowMorePeople);

            // The move-in screen opens only when today's wedding has the player as proposer.
            _moveInOpen = Weddings.ContainsKey(today) && Weddings[today].Item1 == PlayerCharacter;
            
            foreach (KeyValuePair<Entity,BuildingInfo> infos in BuildingInfos)
            {
                // Animal positions are reset for every building entity at the very end of the
                // rollover.
                ResetAnimalPositions(infos.Key);
            }
        }
    }
}
