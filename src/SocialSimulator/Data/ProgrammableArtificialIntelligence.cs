/*
 * Task picker that can be scripted: callers set a pinned task, a queue of tasks, or a queue of
 * tasks with chosen items, entity and destination, and PickTask serves them in that priority
 * whenever the character currently meets the task's requirements. When none applies it falls back
 * to a random eligible task other than Move, with random item choices, from a generator seeded in
 * the constructor, so the same seed and inputs repeat the same picks. A random pick that needs an
 * entity is stored in the item queue and returned with only that entity's destination.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SocialSimulator.Data
{
    class ProgrammableArtificialIntelligence : ArtificialIntellegence
    {
        /// <summary>
        /// Queue of scripted tasks; its head is taken only once the character can do it.
        /// </summary>
        private List<BaseTask> _nextTasks = new List<BaseTask>();

        /// <summary>
        /// Each entry holds a task, preferred items by slot, a target entity and a destination;
        /// PickTask also replaces the whole queue after a random entity-based pick.
        /// </summary>
        private List<Tuple<BaseTask, Dictionary<int, StaticItem>, Entity, UnityDestination>> _nextTasksAndItems = new List<Tuple<BaseTask, Dictionary<int, StaticItem>, Entity, UnityDestination>>();
        private Random r;
        /// <summary>
        /// Not cleared when picked, so it is returned on every call where it is eligible until
        /// replaced.
        /// </summary>
        private BaseTask _nextTask;
        public ProgrammableArtificialIntelligence(int seed)
        {
            r = new Random(seed);
        }

        public ProgrammableArtificialIntelligence() : this(0) 
        {
        }

        public void ProgramNextTask(BaseTask task)
        {
            _nextTask = task;
        }

        /// <summary>
        /// The larger of the two queue sizes; the pinned task is not counted.
        /// </summary>
        public int Length { get { return Math.Max(_nextTasks.Count, _nextTasksAndItems.Count); } }

        public void ProgramNextTasks(List<BaseTask> nextTasks)
        {
            // ToList copies the list, so later changes to the caller's list leave the queue alone.
            _nextTasks = nextTasks.ToList();
        }

        public List<Tuple<BaseTask, Dictionary<int, StaticItem>, Entity, UnityDestination>> NextTasksAndItems { get { return _nextTasksAndItems;  } }
        public void ProgramNextTasks(List<Tuple<BaseTask, Dictionary<int, StaticItem> , Entity, UnityDestination>> nextTasksAndItems)
        {
            _nextTasksAndItems = nextTasksAndItems.ToList();
        }
        public override TaskChoice PickTask(Character character, FarmTime time, Simulation simulation)
        {
            List<BaseTask> toDo = character.TasksWithRequirementsMet(simulation);

            // The pinned task is matched by reference against the eligible tasks.
            if (toDo.FirstOrDefault(task => task == _nextTask) != null)
            {
                BaseTask task = _nextTask;
                var taskItems = character.TaskItems(task, time.GetMonth());
                Dictionary<int, StaticItem> items = new Dictionary<int, StaticItem>();
                foreach (KeyValuePair<int, List<StaticItem>> pair in taskItems)
                {
                    // Random.Next(0) returns 0, so a slot with no options throws when indexed.
                    items[pair.Key] = pair.Value[r.Next(pair.Value.Count)];
                }
                return new TaskChoice { BaseTask = task, Items = items };
            }
            else if (_nextTasks.Count > 0 && toDo.FirstOrDefault(task => task == _nextTasks[0]) != null)
            {
                BaseTask task = _nextTasks[0];
                _nextTasks.RemoveAt(0);

                // If the next queued entry's Id equals this task's NextTask, that entry is removed
                // as well without being picked here.
                if (_nextTasks.Count > 0 && _nextTasks[0].Id == task.NextTask)
                {
                    _nextTasks.RemoveAt(0);
                }

                var taskItems = character.TaskItems(task, time.GetMonth());
                Dictionary<int, StaticItem> items = new Dictionary<int, StaticItem>();
                foreach (KeyValuePair<int, List<StaticItem>> pair in taskItems)
                {
                    items[pair.Key] = pair.Value[r.Next(pair.Value.Count)];
                }
                return new TaskChoice { BaseTask = task, Items = items };
            }
            else if (_nextTasksAndItems.Count > 0 && toDo.FirstOrDefault(task => task == _nextTasksAndItems[0].Item1) != null)
            {
                Tuple<BaseTask, Dictionary<int, StaticItem>, Entity, UnityDestination> nextTaskAndItem = _nextTasksAndItems[0];

                BaseTask task = nextTaskAndItem.Item1;
                Dictionary<int, StaticItem> itemNums = nextTaskAndItem.Item2;
                _nextTasksAndItems.RemoveAt(0);

                if (_nextTasksAndItems.Count > 0 && _nextTasksAndItems[0].Item1.Id == task.NextTask)
                {
                    _nextTasksAndItems.RemoveAt(0);
                }


                var taskItems = character.TaskItems(task, time.GetMonth());
                Dictionary<int, StaticItem> items = new Dictionary<int, StaticItem>();
                foreach (KeyValuePair<int, List<StaticItem>> pair in taskItems)
                {
                    // A preferred item is used only if it is among this slot's options by
                    // ItemComparer and the character holds at least one; otherwise a random option
                    // is chosen.
                    if (itemNums.ContainsKey(pair.Key) 
                        && pair.Value.Any(x=>ItemComparer.Singleton.Equals(x, itemNums[pair.Key]))
                        && character.Inventory.ContainsKey(itemNums[pair.Key])
                        && character.Inventory[itemNums[pair.Key]] >= 1)
                    {
                        items[pair.Key] = itemNums[pair.Key];
                    }
                    else
                    {
                        items[pair.Key] = pair.Value[r.Next(pair.Value.Count)];
                    }
                    
                    
                }
                
                // Only this branch carries the queued entity and destination.
                return new TaskChoice { BaseTask = task, Items = items, Entity = nextTaskAndItem.Item3, Destination = nextTaskAndItem.Item4};
            }

            else
            {
                // List.Remove drops the first Move entry before the random pick.
                toDo.Remove(BaseTask.Move);
                // toDo can be 0 if they're missing an item; then no task is picked.
                if (toDo.Count == 0)
                {
                    return null;
                }
                // One random draw picks the task, then one per item slot, so the draw order fixes
                // what a seed produces.
                BaseTask task = toDo[r.Next(toDo.Count)];
                var taskItems = character.TaskItems(task, time.GetMonth());
                Dictionary<int, StaticItem> items = new Dictionary<int, StaticItem>();
                foreach (KeyValuePair<int, List<StaticItem>> pair in taskItems)
                {
                    items[pair.Key] = pair.Value[r.Next(pair.Value.Count)];
                }

                List<Entity> entities = new List<Entity>();
                // A task that needs an entity picks a random match across all entity states; with
                // none, no task is picked. The task, items and entity replace any queued entries, so
                // a later call can take them from the queue. This call returns only the entity's
                // destination, with no items.
                if (task.Requirements != null && task.Requirements.EntityRequirement != null)
                {
                    foreach (KeyValuePair<EntityState, List<Entity>> pair in simulation.EntitiesByEntityState)
                    {
                        if (character.EntityMatchesTask(task, pair.Key, false))
                        {
                            entities.AddRange(pair.Value);
                        }
                    }

                    if (entities.Count == 0)
                    {
                        return null;
                    }
                    Entity nextEntity = entities[r.Next(entities.Count)];
                    _nextTasksAndItems = new List<Tuple<BaseTask, Dictionary<int, StaticItem>, Entity, UnityDestination>> { new Tuple<BaseTask, Dictionary<int, StaticItem>, Entity, UnityDestination>(task, items, nextEntity, null)};
                    return new TaskChoice { BaseTask = task, Items = new Dictionary<int, StaticItem>(), Destination = nextEntity.Destination};
                }
                // Tasks with no entity requirement return here and leave both queues as they are.
                return new TaskChoice { BaseTask = task, Items = items};
            }
        }
    }
    class BaseTaskAndDictionary
    {
    }
}
