using System;
using SocialSimulator.Data;
using UnityEngine;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Counts the player's craft at the workbench down by the time that passed. The craft runs
    /// while the player works the crafting task; when its time runs out the blueprint's
    /// ingredients are used, its product goes to the player and the task ends. A craft stopped on
    /// the crafting screen ends the task.
    /// </summary>
    private void UpdateCrafting(long ticks)
    {
        if (PlayerCharacter.CurrentTask == null || PlayerCharacter.CurrentTask.BaseTask.Id != CraftingScreen.CraftingTaskId)
        {
            return;
        }
        if (!CurrentCraftingData.Started)
        {
            PlayerCharacter.CurrentTask = null;
            return;
        }
        CurrentCraftingData.RemainingTime -= ticks;
        if (CurrentCraftingData.RemainingTime <= 0)
        {
            Blueprint blueprint = CurrentCraftingData.Blueprint;
            foreach (Tuple<long, int> ingredient in blueprint.IngredientIdAndAmounts)
            {
                RemoveFromPlayerInventory(new Tuple<StaticItem, int>(new StaticItem(BaseItem.AllItemsById[ingredient.Item1]), ingredient.Item2));
            }
            AddToPlayerInventory(new Tuple<StaticItem, int>(new StaticItem(BaseItem.AllItemsById[blueprint.ProductId]), blueprint.ProductAmount));
            CurrentCraftingData.Started = false;
            CurrentCraftingData.RemainingTime = 0;
            PlayerCharacter.CurrentTask = null;
        }
    }
}
