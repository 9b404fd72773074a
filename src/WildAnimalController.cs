/*
 * Rolls each day's wild animal visitors and the time each one stays. ClearDay removes the previous
 * animals from the game data, empties Animals and Schedule, then draws from the current month's
 * weights how many animals come. Each animal gets a type, weighted by that type's monthly chance
 * among types that still have a long enough free window once booked visits plus a break margin are
 * blocked out. It is then registered with the simulation and given a random span inside one such
 * window.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SocialSimulator.Data;
using System;
public class WildAnimalController {
    // These spawn on the island at the scheduled times, then go off at the specified time
    public List<Character> Animals;
    /// <summary>
    /// Parallel to Animals: entry i holds the start and end time of the visit by Animals[i].
    /// </summary>
    public List<Tuple<long, long>> Schedule;

    public WildAnimalController() {

    }

    public void ClearDay(System.Random r) {
        if (Animals != null) {
            foreach (var ch in Animals) {
                GameData.Instance.RemoveBoatCharacter(ch);
            }
            Animals.Clear();
        }
        else {
            Animals = new List<Character>();
        }
        if (Schedule != null) {
            Schedule.Clear();
        }
        else {
            Schedule = new List<Tuple<long, long>>();
        }

        var X = GameData.Instance.CurrentSimulation.CurrentTime.GetMonth();
        var info = GameData.Instance.ConfigData.WildAnimalInfo;
        // With no chance table for this month, or an empty one, no animals spawn and both lists
        // stay empty.
        if (info.SeasonProbabilities.Length > X && info.SeasonProbabilities[X].Chances.Length > 0) {
            var arr = info.SeasonProbabilities[X].Chances;
            float max = 0f;
            foreach (float A in arr) { max += A; }
            float val = (float)(r.NextDouble()*max);
            int sp = 0;
            // Weighted pick where the index sp is the animal count: with chances [1,2,1], total 4
            // and val 2.5, 2.5>1 leaves 1.5, then 1.5<=2 stops at sp=1, so one animal spawns.
            while (val > arr[sp]) {
                val -= arr[sp];
                sp++;
            }
            for (int season = 0; season < sp; season++) {
                var all = new List<List<Tuple<long, long>>>();
                bool valid = false;

                var probs = new List<float>();
                float maxProb = 0f;
                foreach (var Y in info.All) {
                    var freeTimes = new List<Tuple<long, long>>();
                    foreach (var T in Y.Schedule) {
                        freeTimes.Add(new Tuple<long, long>(T.Start, T.End));
                    }

                    foreach (var T in Schedule) {
                        // Each booked visit, widened by MinBreakTime on both sides, is cut out of
                        // this type's windows: window (0,100), booked (40,50), break 5 gives
                        // forbidden (35,55), which splits it into (0,34) and (56,100).
                        Tuple<long, long> forb = new Tuple<long, long>(T.Item1-info.MinBreakTime, T.Item2+info.MinBreakTime);
                        for (int ti = 0; ti < freeTimes.Count; ti++) {
                            // The cases are a fully covered window, which is dropped; a start
                            // inside, moved past the forbidden end; an end inside, pulled before
                            // the forbidden start; and a forbidden span inside, which splits the
                            // window.
                            if (forb.Item1 <= freeTimes[ti].Item1 && freeTimes[ti].Item2 <= forb.Item2) {
                                freeTimes.RemoveAt(ti);
                                ti--;
                            }
                            else if (forb.Item1 <= freeTimes[ti].Item1 && freeTimes[ti].Item1 <= forb.Item2) {
                                freeTimes[ti] = new Tuple<long, long>(forb.Item2+1, freeTimes[ti].Item2);
                            }
                            else if (forb.Item1 <= freeTimes[ti].Item2 && freeTimes[ti].Item2 <= forb.Item2) {
                                freeTimes[ti] = new Tuple<long, long>(freeTimes[ti].Item1, forb.Item1-1);
                            }
                            else if (freeTimes[ti].Item1 <= forb.Item1 && forb.Item2 <= freeTimes[ti].Item2) {
                                var ft=freeTimes[ti];
                                freeTimes[ti] = new Tuple<long, long>(ft.Item1, forb.Item1-1);
                                freeTimes.Insert(ti+1, new Tuple<long, long>(forb.Item2+1, ft.Item2));
                                // Steps over the newly inserted right half, which already lies
                                // past the forbidden span.
                                ti++;
                            }
                        }
                    }

                    for (int ti = 0; ti < freeTimes.Count; ti++) {
                        if (freeTimes[ti].Item2 - freeTimes[ti].Item1 < info.MinTotalTime) {
                            freeTimes.RemoveAt(ti);
                            ti--;
                        }
                    }

                    // Types with no room get weight 0, keeping probs and all index-aligned with
                    // info.All.
                    if (freeTimes.Count > 0) {
                        valid = true;
                        probs.Add(Y.SeasonProbabilities[X]);
                        maxProb += Y.SeasonProbabilities[X];
                    } 
                    else {
                        probs.Add(0);
                    }
                    all.Add(freeTimes);
                }
                // No type has a free window left, so no further animals are added today even if sp
                // asked for more.
                if (!valid) {
                    break;
                }

                int choice = 0;
                {
                    float val2 = (float)(r.NextDouble()*maxProb);
                    while (val2 > probs[choice]) {
                        val2 -= probs[choice];
                        choice++;
                    }
                }

                AnimalType t = info.All[choice].Type;
                var c = new Character(t.ToString(), "Bill", Gender.FEMALE, new BlankArtificialIntellegence());
                c.Type = t;
                GameData.Instance.Tags[c] = new List<string>();
                GameData.Instance.Traits[c] = new string[0];
                // With probability ItemChance the animal carries the first item of its pool as its
                // PetItem stat; only that first item is used.
                if (info.All[choice].ItemPool != null && info.All[choice].ItemPool.Items.Length > 0 
                    && info.All[choice].ItemChance >= r.NextDouble()) {
                    c.SetStat("PetItem", info.All[choice].ItemPool.Items[0].Item);
                }
                c.AddCondition(new CurrentCondition() {BaseCondition = Condition.NoNeeds});

                GameData.Instance.CurrentSimulation.Characters.Add(c);
                GameData.Instance.CurrentSimulation.AllCharacters.Add(c);

                long totalLength = 0;
                foreach (var T in all[choice]) {
                    totalLength += T.Item2-T.Item1;
                }

                
                int cho = 0;
                {
                    // Picks a free window weighted by its length: with lengths 30 and 50, total 80
                    // and a draw of 45, 45>30 leaves 15, which fits the second window.
                    int val2 = r.Next((int)totalLength);
                    while (val2 > all[choice][cho].Item2-all[choice][cho].Item1) {
                        val2 -= (int)(all[choice][cho].Item2-all[choice][cho].Item1);
                        cho++;
                    }
                }

                long length = Math.Min(all[choice][cho].Item2-all[choice][cho].Item1, info.MaxTotalTime);
                // The length runs from MinTotalTime up to, but not including, the window length
                // capped at MaxTotalTime; the start offset then keeps the visit's end inside the
                // window.
                long actLen = r.Next((int)info.MinTotalTime, (int)length);
                long st = (long)r.Next((int)(all[choice][cho].Item2-all[choice][cho].Item1-actLen))+all[choice][cho].Item1;

                // Adding the pair at the same index lets the next iteration's free-time cut block
                // this visit.
                Animals.Add(c);
                Schedule.Add(new Tuple<long, long>(st, st+actLen));

                Debug.Log(string.Format("{0}: {1} - {2}", c.Type, st, st+actLen));
            }
        }
    }
}
