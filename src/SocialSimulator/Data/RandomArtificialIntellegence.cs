/*
 * Picks a uniformly random task among those whose requirements the character meets, then a random
 * option for each item slot, returning null when no task is eligible.
 */
using System;
using System.Collections.Generic;

namespace SocialSimulator.Data
{
    class RandomArtificialIntellegence : ArtificialIntellegence
    {
        private Random r;
        public RandomArtificialIntellegence() 
        {
            // Unseeded, so picks differ between runs; the seeded constructor repeats them for the
            // same inputs.
            r = new Random();
        }

        public RandomArtificialIntellegence(int seed)
        {
            r = new Random(seed);
        }

        public override TaskChoice PickTask(Character character, FarmTime time, Simulation simulation)
        {
            List<BaseTask> toDo = character.TasksWithRequirementsMet(simulation);

            if (toDo.Count > 0)
            {
                // Random.Next(n) returns 0 to n - 1, a valid index since the count is positive
                // here.
                BaseTask task = toDo[r.Next(toDo.Count)];
                var taskItems = character.TaskItems(task, time.GetMonth());

                Dictionary<int, StaticItem> items = new Dictionary<int, StaticItem>();
                foreach (KeyValuePair<int, List<StaticItem>> pair in taskItems)
                {
                    items[pair.Key] = pair.Value[r.Next(pair.Value.Count)];
                }

                return new TaskChoice { BaseTask = task, Items = items};
            }
            return null;
        }
    }
}
