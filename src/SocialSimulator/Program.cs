/*
 * Builds and runs a small character simulation around farm tasks and items. CreateConsumeItemTask
 * turns a string key/value script into two chained tasks: a prepare task that consumes ingredients
 * into an intermediate item, and a finishing task that works on that item's Remaining value before
 * paying out the result. Task and item ids come from CreateRandomId, so one seed always yields the
 * same ids. FindTasksThatMake and FindTasksThatMakeWithAmounts scan BaseTask.PossibleTasks and
 * cache their answers per item in static dictionaries. The simulation loops update each character
 * with a FarmTime and a Random, removing characters whose current task is Death, until none are
 * left.
 */
using SocialSimulator.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SocialSimulator
{
    public class Program
    {
        private static Dictionary<BaseItem, List<List<BaseTask>>> SavedTaskPaths = new Dictionary<BaseItem, List<List<BaseTask>>>();
        /// <summary>
        /// Cache for FindTasksThatMake, keyed by item. Entries are never removed, so tasks added to
        /// BaseTask.PossibleTasks after an item's first lookup are not seen for that item.
        /// </summary>
        private static Dictionary<BaseItem, List<BaseTask>> SavedCreateTasks = new Dictionary<BaseItem, List<BaseTask>>();
        /// <summary>
        /// Cache for FindTasksThatMakeWithAmounts; each list is stored already sorted by ascending
        /// amount.
        /// </summary>
        private static Dictionary<BaseItem, List<KeyValuePair<BaseTask, int>>> SavedCreateTasksWithAmounts = new Dictionary<BaseItem, List<KeyValuePair<BaseTask, int>>>();
        /// <summary>
        /// Prints 1000 consecutive FarmTime values starting at 0 by bumping CurrentTime one tick at
        /// a time, which shows how ToString renders each tick.
        /// </summary>
        private void PrintTime()
        {
            FarmTime ft = new FarmTime(0);
            for(int i = 0; i < 1000; i++) 
            {
                Console.WriteLine(ft.ToString());
                ft.CurrentTime += 1;
            }
        }
        private void RealisticBill()
        {
            // Fixed seed 0, with the same Random instance passed to every Update.
            Random rando = new Random(0);
            List<Character> characters = new List<Character>();
            for (int i = 0; i < 1; i++)
            {
                Character newChar = new Character($"Bill{i}", new BlankArtificialIntellegence());
                characters.Add(newChar);
            }
            FarmTime time = new FarmTime();
            while (characters.Count > 0)
            {
                List<Character> deathCharacters = new List<Character>();
                for (int i = 0; i < characters.Count; i++)
                {
                    characters[i].Update(time, 1, rando);
                    if (characters[i].CurrentTask.BaseTask == BaseTask.Death)
                    {
                        deathCharacters.Add(characters[i]);
                    }
                    // This increment sits inside the per-character loop, so each pass advances
                    // time once per living character.
                    time++;
                }
                // Dead characters are collected first and removed after the index loop, so the
                // loop's indices stay valid while it runs.
                characters.RemoveAll(c => deathCharacters.Contains(c));
            }
        }
        /// <summary>
        /// Describes one production route: a time cost, item inputs and outputs as item/count
        /// pairs, skill needs, the tasks involved and an ItemDelta. ListSum reads only Products.
        /// </summary>
        public struct ProcessPath
        {
            public long TimeCost;
            public List<KeyValuePair<BaseItem, int>> Requirements;
            public List<KeyValuePair<BaseItem, int>> Products;
            public List<SkillRequirement> SkillRequirements;
            public List<BaseTask> BaseTasks;
            public ItemDelta ReducedBy;
        }
        /// <summary>
        /// Reads the keys seed, result, numIngredients, ingredient{i}, ingredient{i}num and
        /// duration, plus an optional resultNum. A missing required key throws
        /// KeyNotFoundException, and a non-numeric value throws FormatException. Example: with
        /// numIngredients 2, the ingredients use targets 1 and 2 and the unfinished item uses
        /// target 3.
        /// </summary>
        public static ScriptResult CreateConsumeItemTask(Dictionary<string, string> keyValuePairs)
        {
            ///////////////////////////////////////
            /// Consuming a farm item to build something
            /// e.g. clay + wet clay -> dried clay
            ScriptResult scriptResult = new ScriptResult();
            int seed = int.Parse(keyValuePairs["seed"]);
            scriptResult.Tasks = new List<BaseTask>();
            // Three ids come from one seed: block 0 is the prepare task, block 1 the finishing
            // task and block 2 the unfinished item.
            long baseId = CreateRandomId(seed, 2);
            scriptResult.Items = new List<BaseItem> { new BaseItem()
            {
                Id = baseId,
                Name = "Unfinished Item"
            } };
            long Result = long.Parse(keyValuePairs["result"]);
            // Ids
            long FinishingId = CreateRandomId(seed, 1);
            List<ItemRequirement> itemRequirements = new List<ItemRequirement>();
            List<ItemReward> itemRewards = new List<ItemReward>();
            int numIngredients = int.Parse(keyValuePairs["numIngredients"]);
            for (int i = 0; i < numIngredients; i++)
            {
                // Each ingredient gets Target i+1. The matching reward below uses the same target
                // with the negated quantity, so finishing the prepare task removes exactly what
                // was required.
                ItemRequirement ir = new ItemRequirement()
                {
                    Id = long.Parse(keyValuePairs[$"ingredient{i}"]),
                    Target = i + 1,
                    Quantity = int.Parse(keyValuePairs[$"ingredient{i}num"])
                };
                itemRequirements.Add(ir);
                ItemReward item = new ItemReward()
                {
                    Target = i + 1,
                    Quantity = new ValueOrSource(-int.Parse(keyValuePairs[$"ingredient{i}num"]))
                };
                itemRewards.Add(item);
            }
            // The unfinished item takes the slot after all ingredients (numIngredients+1). The
            // finishing task's requirement, delta, condition and reward all refer to that slot.
            itemRewards.Add(new ItemReward()
            {
                Id = baseId,
                Quantity = new ValueOrSource(1),
                Target = numIngredients + 1
            });
            // Length 1 makes preparing a single step, and NextTask chains it straight to the
            // finishing task built below.
            BaseTask BaseTask = new BaseTask()
            {
                Id = CreateRandomId(seed, 0),
                Name = $"Prepare Item: {Result}",
                Priority = 2,
                Length = 1,
                NextTask = FinishingId,
                Requirements = new TaskRequirements()
                {
                    ItemRequirements = itemRequirements,
                },
                FinishingRewards = new FinishingRewards()
                {
                    ItemRewards = itemRewards
                }

            };
            scriptResult.Tasks.Add(BaseTask);

            int duration = int.Parse(keyValuePairs["duration"]);
            // resultNum defaults to 1 when the key is absent.
            int resultNum = keyValuePairs.ContainsKey("resultNum") ? int.Parse(keyValuePairs["resultNum"]) : 1;
            BaseTask = new BaseTask()
            {
                Id = FinishingId,
                Name = $"Create Item: {Result}",
                Priority = 2,
                Requirements = new TaskRequirements
                {
                    ItemRequirements = new List<ItemRequirement>
                    {
                        new ItemRequirement()
                        {
                            Id = baseId,
                            Target = numIngredients+1,
                            Quantity = 1,
                        }
                    }
                },
                ItemDeltas = new List<ItemDelta>()
                {
                    new ItemDelta()
                    {
                        // Both this delta and the ending condition below target the unfinished
                        // item's slot and its Remaining property. The delta starts from duration
                        // with modifier -1, and the condition compares the same value against 0.
                        DefaultValue = new ValueOrSource(duration),
                        Modifier = -1,
                        Property = "Remaining",
                        Target = numIngredients + 1
                    }
                },
                EndingConditions = new List<EndingCondition>()
                {
                    new EndingCondition()
                    {
                        GreaterOrEqual = false,
                        Property = "Remaining",
                        Value = 0,
                        Target = numIngredients + 1
                    }
                },
                FinishingRewards = new FinishingRewards()
                {
                    ItemRewards = new List<ItemReward>()
                    {
                        new ItemReward()
                        {
                            // On finish, one unfinished item is removed by slot and resultNum of
                            // the Result item is added by id. The second reward has no Target.
                            Target = numIngredients + 1,
                            Quantity = new ValueOrSource(-1),
                        },
                        new ItemReward()
                        {
                            Id = Result,
                            Quantity = new ValueOrSource(resultNum)
                        }
                    }
                },

            };
            scriptResult.Tasks.Add(BaseTask);

            return scriptResult;
        }
        public static long CreateRandomId(int seed, int number)
        {
            // Example: seed 5 with number 2 seeds Random with 5 and keeps the third block of 8
            // bytes as a long, so the id depends on both seed and number.
            Random rando = new Random(seed);
            byte[] bytes = new byte[8];
            // The <= makes NextBytes run number+1 times, so number picks which 8-byte block is
            // kept. Seeded System.Random gives a fixed sequence, which is why equal seeds give
            // equal ids.
            for (int i = 0; i <= number; i++)
            {
                rando.NextBytes(bytes);
            }

            // BitConverter reads the bytes in the machine's byte order.
            return BitConverter.ToInt64(bytes, 0);
        }
        public static void BillWithIngredients()
        {
            List<Character> characters = new List<Character>();
            Character bill = new Character("Bill", new RandomArtificialIntellegence(0));
            characters.Add(bill);
            // ToList takes a snapshot of the item table before enumerating it; every item tagged
            // Ingredient is then stocked at 10.
            foreach (BaseItem item in BaseItem.AllItemsById.ToList().Select(kvp => kvp.Value))
            {
                if (item.Tags.Contains("Ingredient"))
                {
                    bill.Inventory[new StaticItem(item)] = 10;
                }
            }
            FarmTime time = new FarmTime(0);
            while (characters.Count > 0)
            {
                List<Character> deathCharacters = new List<Character>();
                for (int i = 0; i < characters.Count; i++)
                {
                    // Each update gets a fresh unseeded Random, so runs are not repeatable, unlike
                    // RealisticBill.
                    characters[i].Update(time, 1, new Random());
                    Console.WriteLine(characters[i]);
                    Console.WriteLine();
                    // CurrentTask is null-checked here before it is compared with Death.
                    if (characters[i].CurrentTask != null && characters[i].CurrentTask.BaseTask == BaseTask.Death)
                    {
                        deathCharacters.Add(characters[i]);
                    }
                }
                characters.RemoveAll(c => deathCharacters.Contains(c));
                // Time advances once per full pass, after every character has updated.
                time++;
            }
        }
        public static void Main(string[] args)
        {
        }
        /// <summary>
        /// Returns the cached list instance itself, so a caller that edits it also changes later
        /// results.
        /// </summary>
        public static List<BaseTask> FindTasksThatMake(BaseItem baseItem)
        {
            if (SavedCreateTasks.ContainsKey(baseItem)) return SavedCreateTasks[baseItem];
            List<BaseTask> tasksThatMake = new List<BaseTask>();
            foreach (BaseTask bt in BaseTask.PossibleTasks)
            {
                if (bt.FinishingRewards != null && bt.FinishingRewards.ItemRewards != null) foreach (ItemReward FinishingReward in bt.FinishingRewards.ItemRewards)
                    {
                        // Rewards with Id 0 are skipped before the item lookup. Only static,
                        // positive quantities count, so consumption and source-driven amounts are
                        // excluded. A task with two matching rewards is added twice.
                        if (FinishingReward.Id != 0 && BaseItem.AllItemsById[FinishingReward.Id] == baseItem && FinishingReward.Quantity.Which == ValueSource.STATIC && FinishingReward.Quantity.Value > 0)
                        {
                            tasksThatMake.Add(bt);
                        }
                    }
            }
            SavedCreateTasks[baseItem] = tasksThatMake;
            return tasksThatMake;
        }
        public static List<KeyValuePair<BaseTask, int>> FindTasksThatMakeWithAmounts(BaseItem baseItem)
        {
            if (SavedCreateTasksWithAmounts.ContainsKey(baseItem)) return SavedCreateTasksWithAmounts[baseItem];
            List<KeyValuePair<BaseTask, int>> tasksThatMake = new List<KeyValuePair<BaseTask, int>>();
            foreach (BaseTask bt in BaseTask.PossibleTasks)
            {
                if (bt.FinishingRewards != null && bt.FinishingRewards.ItemRewards != null) foreach (ItemReward FinishingReward in bt.FinishingRewards.ItemRewards)
                    {
                        if (FinishingReward.Id != 0 && BaseItem.AllItemsById[FinishingReward.Id] == baseItem && FinishingReward.Quantity.Which == ValueSource.STATIC && FinishingReward.Quantity.Value > 0)
                        {
                            // Each match is kept with its static amount; for example, rewards of
                            // 3, 1 and 2 units become entries sorted as 1, 2, 3.
                            tasksThatMake.Add(new KeyValuePair<BaseTask, int>(bt, (int)FinishingReward.Quantity.Value));
                        }
                    }
            }
            // We want to try to pick the lowest number (if possible).
            tasksThatMake.Sort((kvp1, kvp2) => kvp1.Value - kvp2.Value);
            // The subtraction comparer is fine for small counts; List.Sort is unstable, so tasks
            // with equal amounts have no guaranteed order.
            SavedCreateTasksWithAmounts[baseItem] = tasksThatMake;
            return tasksThatMake;
        }
        /// <summary>
        /// Totals the products of the chosen processes into an array indexed by itemsToIndex.
        /// Products missing from the map are ignored, and a repeated index is counted once per
        /// occurrence. Example: currentList [0, 0] with process 0 producing 2 of the item at index
        /// 1 gives newList[1] = 4.
        /// </summary>
        private static int[] ListSum(List<int> currentList, List<KeyValuePair<ProcessPath, int>> processes, Dictionary<BaseItem, int> itemsToIndex)
        {
            int[] newList = new int[itemsToIndex.Count];
            foreach (int i in currentList)
            {
                var process = processes[i];
                foreach (var requirement in process.Key.Products)
                {
                    if (itemsToIndex.ContainsKey(requirement.Key))
                    {
                        newList[itemsToIndex[requirement.Key]] += requirement.Value;
                    }
                }
            }
            return newList;
        }
        public Program()
        {
		}
    }
}
