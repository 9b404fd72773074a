/*
 * Turns a click on a world object into a player task. OnPointerClick only forwards the click to
 * the PlayerScript on the object named Player. Interact does the work: it picks a task (a matching
 * default when none is given), may retarget it to the floor or wall entity at the same plot cell,
 * and checks the player can do it there. It then assigns owned items to each task slot, moves them
 * from Inventory to WorkedInventory, runs placement and wall checks, and installs a CurrentTask on
 * the player and on the InteractableData.
 */
using SocialSimulator;
using SocialSimulator.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

public class Interactable : EventTrigger
{
	public InteractableData Data;
	public Vector3[] InteractionPositions;

	public void Start()
	{
		if (Data == null)
		{
			Data = GetComponent<InteractableData>();
		}
		// Start fills Data from the same GameObject and uses the object's position at Start as the
		// only interaction position when none are set.
		if (InteractionPositions == null || InteractionPositions.Length == 0)
		{
			InteractionPositions = new Vector3[] { gameObject.transform.position };
		}
    }

	public override void OnPointerClick(PointerEventData eventData) {
        // The Player object is found by name on each click, and the click data goes on unchanged.
        GameObject.Find("Player").GetComponent<PlayerScript>().OnInteractableClick(eventData);
	}

    /// <summary>
    /// NOTE: Used for task chaining
    /// </summary>
	public void Interact(Tuple<BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>> baseTask = null)
	{
        
        // baseTask bundles the task, optional preselected items by slot and an optional status map
        // whose keys include Wall and Rotation. Without GameData nothing happens.
        if (GameData.Instance != null)
		{
			if (baseTask == null)
			{
				// With no task given, the first DefaultTaskId entry whose item and status
				// requirements all pass is chosen. This id is the fallback when none pass or the
				// list is null.
				long defaultTaskId = 420;
				if (Data.Entity.EntityState.Base.DefaultTaskId != null)
				{
                    foreach (EntityTaskRequirement requirement in Data.Entity.EntityState.Base.DefaultTaskId)
                    {
                        bool allOk = true;
                        if (requirement.ItemRequirements != null)
						{
                            foreach (EntityItemRequirement item in requirement.ItemRequirements)
                            {
                                StaticItem staticItemEquipped = GameData.Instance.GetEquippedItem();
								// Each item requirement is compared with the single currently
								// equipped item, and having nothing equipped fails it.
								if (staticItemEquipped == null || item.ItemId != staticItemEquipped.BaseItem.Id)
								{
                                    allOk = false;
                                    break;
								}
                            }
						}
                        if (requirement.StatusRequirements != null)
						{
                            foreach (KeyValuePair<string, Tuple<bool, long>> status in requirement.StatusRequirements)
                            {
                                if (Data.Entity.EntityState.Status.ContainsKey(status.Key))
                                {
                                    // Item1 says whether the status must be at most Item2: with
                                    // Item1 true and Item2 5, a status of 3 passes and 7 fails,
                                    // and with Item1 false it is the reverse. A missing status key
                                    // fails too.
                                    if ((Data.Entity.EntityState.Status[status.Key] <= status.Value.Item2) != status.Value.Item1)
                                    {
                                        allOk = false;
                                        break;
                                    }
                                } else
                                {
                                    allOk = false;
                                    break;
                                }
                            }
						}
                        if (allOk)
                        {
                            defaultTaskId = requirement.TaskId;
                            break;
                        }
                    }
                    
				}
                // The default task carries no preselected items and no status map.
                baseTask = new Tuple<BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>>(BaseTask.AllTasksById[defaultTaskId], null, null);
            }
            Character player = GameData.Instance.PlayerCharacter;
            Entity targetEntity = Data.Entity;
            // tasks holds what the player can do on the clicked entity. The two blocks below may
            // recompute it for another target, and the last one that runs decides targetEntity.
            List<BaseTask> tasks = GameData.Instance.PlayerCharacter.TasksWithRequirementsMet(GameData.Instance.CurrentSimulation, Data.Entity, baseTask.Item3);
            // When the task is not possible on the clicked entity, the floor entity in the same
            // plot cell (Floor indexed by z, then x) is tried instead.
            if (!tasks.Contains(baseTask.Item1) && Data.Entity.SpawnerPlot != null && Data.Entity.SpawnerPlot.Floor != null)
            {
                Dim2 dim2 = Data.Entity.SpawnerPlot.GetDimensionFromId(Data.Entity.UId);
                Entity underEntity = Data.Entity.SpawnerPlot.Floor[dim2.z][dim2.x];
                if (underEntity != null)
                {
                    tasks = GameData.Instance.PlayerCharacter.TasksWithRequirementsMet(GameData.Instance.CurrentSimulation, underEntity, baseTask.Item3);
                    targetEntity = underEntity;
                }
            }
            // A Wall value other than "-1" retargets to a wall, overriding any floor retarget
            // above.
            if (Data.Entity.SpawnerPlot != null && Data.Entity.SpawnerPlot.Walls != null && baseTask.Item3 != null && baseTask.Item3.ContainsKey("Wall") && baseTask.Item3["Wall"] != "-1") // NOTE: The Ids for the walls are not guarenteed to be the same as what was hovered over
            {
                Entity wall;
                if (Data.Entity.SpawnerPlot.GetWallIndexFromId(Data.Entity.UId) != -1) // If the hovered is the center
                {
                    wall = Data.Entity;
                } else
                {
                    // Behind wall is not the same as the plot this center belongs to!
                    Dim2 dim2 = Data.Entity.SpawnerPlot.GetDimensionFromId(Data.Entity.UId);
                    // The Wall entry goes through int.Parse, so it must be numeric here.
                    wall = Data.Entity.SpawnerPlot.GetWallFromDimension(int.Parse(baseTask.Item3["Wall"]), dim2.x, dim2.z);
                }
                if (wall != null)
                {
                    tasks = GameData.Instance.PlayerCharacter.TasksWithRequirementsMet(GameData.Instance.CurrentSimulation, wall, baseTask.Item3);
                    targetEntity = wall;
                }

            }
            // Only a task still allowed on the final target starts; otherwise Interact ends
            // without changing anything.
            if (tasks.Contains(baseTask.Item1))
            {
                // The running task is cancelled and TaskTime reset before items are chosen, so
                // every early return below comes after the old task was already cancelled.
                GameData.Instance.PlayerCharacter.CancelTask();
                player.TaskTime = 0;
                // itemsLeft is a working copy of the inventory counts with the same comparer.
                // Lookups therefore match the real inventory while slots are filled, without
                // touching that inventory yet.
                Dictionary<StaticItem, int> itemsLeft = new Dictionary<StaticItem, int>(player.Inventory, player.Inventory.Comparer);
                Dictionary<int, StaticItem> taskItems = new Dictionary<int, StaticItem>();
                if (baseTask.Item2 == null)
                {
                    // Each TaskItems entry maps a slot number to the items that may fill it for
                    // the current month.
                    foreach (KeyValuePair<int, List<StaticItem>> kvp in GameData.Instance.PlayerCharacter.TaskItems(baseTask.Item1, GameData.Instance.CurrentSimulation.CurrentTime.GetMonth()))
                    {
                        List<StaticItem> possibleItems = new List<StaticItem>();
                        StaticItem equippedPreffered = null;
                        List<StaticItem> allEquipped = GameData.Instance.GetAllEquippedItem();
                        if (allEquipped != null)
                        {
                            foreach (StaticItem item in kvp.Value)
                            {
                                if (itemsLeft.ContainsKey(item))
                                {
                                    possibleItems.Add(item);
                                    if (allEquipped.Contains(item))
                                    {
                                        // When several candidates are equipped, the last one in
                                        // the list wins.
                                        equippedPreffered = item;
                                    }
                                }
                            }
                        }
                        
                        // If it's not equipped yet it was choosed by random
                        // So maybe we could predict what is more easy to compute. Either choose 3 equipped items that we may have because their list is small or iterate through our 3 items (that are random) and choose 1 equipped if we have it, else and a bunch of recursive functions to finalize with the choose randomly
                        // So if it's a long computation we will choose randomly already.
                        // Moreover maybe priortizing equipped item could be more intuitive for the player if many items, the behavior should be temporary
                        StaticItem itemToUse;
                        if (equippedPreffered != null)
                        {
                            itemToUse = equippedPreffered;
                        } else
                        {
                            // When no candidate is equipped, one owned candidate is picked at
                            // random.
                            itemToUse = possibleItems[new System.Random().Next(possibleItems.Count)];
                        }

                        taskItems[kvp.Key] = itemToUse;
                        // Decrementing itemsLeft stops one stack from filling more slots than the
                        // player owns. With one apple and two slots that accept it, the first slot
                        // takes it, the entry is removed, and the second slot cannot pick it.
                        itemsLeft[itemToUse]--;
                        if (itemsLeft[itemToUse] <= 0)
                        {
                            itemsLeft.Remove(itemToUse);
                        }
                    }
                } else
                {
                    foreach (KeyValuePair<int, List<StaticItem>> kvp in GameData.Instance.PlayerCharacter.TaskItems(baseTask.Item1, GameData.Instance.CurrentSimulation.CurrentTime.GetMonth()))
                    {
                        StaticItem itemToUse = null;
                        List<StaticItem> items = new List<StaticItem>();
                        List<StaticItem> otherItems = new List<StaticItem>();
                        List<StaticItem> allEquipped = GameData.Instance.GetAllEquippedItem();
                        if (allEquipped != null)
                        {
                            foreach (StaticItem item in kvp.Value)
                            {
                                if (itemsLeft.ContainsKey(item))
                                {
                                    if (allEquipped != null
                                        && itemToUse == null && allEquipped.Contains(item)
                                        && baseTask.Item2.ContainsKey(kvp.Key) && item.BaseItem == baseTask.Item2[kvp.Key].BaseItem
                                        && item.Equals(allEquipped))
                                        itemToUse = item;
                                    else if (baseTask.Item2.ContainsKey(kvp.Key) && item.Equals(baseTask.Item2[kvp.Key]))
                                        items.Add(item);
                                    else if (allEquipped.Contains(item))
                                        otherItems.Add(item);
                                }
                            }
                        }
                        
                        // Owned items equal to the slot's preselected item are next in line, one
                        // picked at random.
                        if (itemToUse == null && items.Count > 0)
                        {
                            itemToUse = items[new System.Random().Next(items.Count)];
                        }
                        // Otherwise any owned equipped candidate stands in, again at random.
                        if (itemToUse == null && otherItems.Count > 0)
                        {
                            itemToUse = otherItems[new System.Random().Next(otherItems.Count)];
                        }
                        if (itemToUse == null)
                        {
                            // A slot with no usable item ends Interact with no new task, before
                            // anything is removed from the inventory.
                            return;
                        }
                        taskItems[kvp.Key] = itemToUse;
                        itemsLeft[itemToUse]--;
                        if (itemsLeft[itemToUse] <= 0)
                        {
                            itemsLeft.Remove(itemToUse);
                        }
                    }
                }
                
                // Chosen items now leave the real inventory. Each count drops by one and an entry
                // at zero is removed. A new Item with its own copied status dictionary goes into
                // WorkedInventory and into itemTargets under its slot.
                Dictionary<int, Item> itemTargets = new Dictionary<int, Item>();
                foreach (KeyValuePair<int, StaticItem> kvp in taskItems)
                {
                    GameData.Instance.PlayerCharacter.Inventory[kvp.Value]--;
                    if (GameData.Instance.PlayerCharacter.Inventory[kvp.Value] < 0) 
                    {
                        throw new Exception("Targetting item character does not have");
                    }
                    if (GameData.Instance.PlayerCharacter.Inventory[kvp.Value] == 0)
                    {
                        GameData.Instance.PlayerCharacter.Inventory.Remove(kvp.Value);
                    }
                    itemTargets[kvp.Key] = new Item()
                    {
                        BaseItem = kvp.Value.BaseItem,
                        Status = kvp.Value.Status.ToDictionary(kvp2 => kvp2.Key, kvp2 => kvp2.Value)
                    };
                    GameData.Instance.PlayerCharacter.WorkedInventory.Add(itemTargets[kvp.Key]);
                }
                // Tasks whose entity requirement has plot type DEFAULT may create an entity. Its
                // id comes from the first reward with a STATIC value, or else from the slot 1
                // item's base value named by the reward's SourceKey.
                if (baseTask.Item1.Requirements.EntityRequirement.Value.PlotType == PlotType.DEFAULT)
                {
                    long newEntityId = -1;
                    for (int i = 0; i < baseTask.Item1.FinishingRewards.EntityRewards.Count; i++)
                    {
                        EntityReward reward = baseTask.Item1.FinishingRewards.EntityRewards[i];
                        if (reward.Convert.Which == ValueSource.STATIC)
                        {
                            newEntityId = reward.Convert.Value;
                            break;
                        }
                        if (taskItems[1].BaseItem.Values.ContainsKey(reward.Convert.SourceKey))
                        {
                            // If parsing fails, TryParse sets newEntityId to 0, not -1, so the id
                            // check below still runs.
                            long.TryParse(taskItems[1].BaseItem.Values[reward.Convert.SourceKey], out newEntityId);
                            break;
                        }
                    }
                    if (newEntityId != -1)
                    {
                        if (BaseEntity.BaseEntityById.ContainsKey(newEntityId))
                        {
                            // Placement is checked on the final target with the Rotation entry, or
                            // 0 when it is absent.
                            if (!GameData.Instance.CanPlaceable(BaseEntity.BaseEntityById[newEntityId], targetEntity,
                                baseTask != null && baseTask.Item3 != null && baseTask.Item3.ContainsKey("Rotation") ? int.Parse(baseTask.Item3["Rotation"]) : 0, -1))
                            {
                                // Cancelling again puts the items just taken back in the bag.
                                GameData.Instance.PlayerCharacter.CancelTask();
                                return;
                            }
                        }
                    }
                }
                if (baseTask.Item1.Tags != null && baseTask.Item1.Tags.Contains("WallOnly"))
                {
                    // WallOnly tasks need a real wall index in the status map; otherwise they are
                    // cancelled just like a failed placement.
                    if (baseTask.Item3 == null || !baseTask.Item3.ContainsKey("Wall") || baseTask.Item3["Wall"] == "-1")
                    {
                        GameData.Instance.PlayerCharacter.CancelTask();
                        return;
                    }
                }
                // Cancel Character tasks on the same dimension
                foreach (Character character in GameData.Instance.CurrentSimulation.Characters)
                {
                    // Targets are compared by reference, and the player is skipped.
                    if (character != GameData.Instance.PlayerCharacter && character.CurrentTask != null && character.CurrentTask.TargetEntity != null &&
                        character.CurrentTask.TargetEntity == targetEntity)
                    {
                        character.CancelTask();
                    }
                }
                CurrentTask currentTask = new CurrentTask()
                {
                    BaseTask = baseTask.Item1,
                    TargetEntity = targetEntity,
                    Targets = itemTargets,
                    Status = baseTask.Item3
                };
                GameData.Instance.PlayerCharacter.CurrentTask = currentTask;
                // SetLastTask also raises CurrentTaskChanged on the InteractableData.
                Data.SetLastTask(currentTask);
                // Without a Length, TaskTime stays at the 0 set above.
                if (baseTask.Item1.Length != null)
                {
                    GameData.Instance.PlayerCharacter.TaskTime = (long)baseTask.Item1.Length;
                }
            }
		}
	}
}
