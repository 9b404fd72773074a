using System;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static JobSteps;

// Jobs C2 (gathering), C4 (cooking), C5 (crafting), C7 (farm buildings), C8 (decorating) and D1
// (shops and repair), played on a new game as the player reaches them: world objects that the
// game spawned from the save, villagers' speech bubbles, and the buttons of the screens these open.
[Collection("Engine")]
public class FarmWorkJobsTests
{
    private const long Wheat = 9201;
    private const long Bread = 9204;
    private const long CookingPot = 20;
    private const long BerryBush = 9500;
    private const long Tree = 9501;
    private const long Berries = 9510;
    private const long Wood = 9511;
    private const long Axe = 9513;

    private static readonly PointerEventData LeftClick = new PointerEventData(null) { button = PointerEventData.InputButton.Left };

    // The player clicks the object and waits for the task it starts to finish.
    private static void Gather(GameRun run, Interactable interactable, long taskId)
    {
        Click(run, interactable, () => run.Game.PlayerCharacter.CurrentTask != null);
        Assert.Equal(taskId, run.Game.PlayerCharacter.CurrentTask.BaseTask.Id);
        Assert.Same(interactable.Data.Entity, run.Game.PlayerCharacter.CurrentTask.TargetEntity);
        run.RunUntil(() => run.Game.PlayerCharacter.CurrentTask == null || run.Thrown.Count > 0, 300);
        run.RunFrames(1);
    }

    [Fact]
    public void ClickingABushPicksItAndATreeWithTheAxeInHandGivesWoodAndWearsTheAxe()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            run.RunFrames(1);
            Gather(run, WorldObject(BerryBush), 9520);
            Assert.Equal(3, Count(game, Berries));
            Assert.Single(game.ItemDropOverlay.GetComponentsInChildren<ItemDropBox>());

            // The axe goes in the hotbar's second box, after the berries.
            Give(run, Axe, 1);
            Press("Alpha2");
            run.RunFrames(1);
            Gather(run, WorldObject(Tree), 9521);
            Assert.Equal(2, Count(game, Wood));
            StaticItem axe = game.PlayerCharacter.Inventory.Keys.Single(item => item.BaseItem.Id == Axe);
            Assert.Equal(40, axe.Status["Durability"]);
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void CookingAKnownRecipeAtThePotUsesTheIngredientsAndGivesTheDishWhenDone()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            run.RunFrames(1);
            Interactable pot = WorldObject(CookingPot);
            Entity kitchen = pot.Data.Entity;
            CookingScreen2 screen = game.CookingScreen;
            // Bread (recipe 9301, two wheat) is known from the start.
            Give(run, Wheat, 5);

            Click(run, pot, () => screen.gameObject.activeSelf);
            RecipeListItem bread = screen.FirstColumn.GetComponentsInChildren<RecipeListItem>().Single(item => item.ThisRecipe.Id == 9301);
            Assert.True(bread.ItemEnabled);
            bread.OnPointerClick(LeftClick);
            Assert.Equal(Bread, screen.ResultBox.BaseItem.Id);
            Press(screen.CookButton);
            Assert.Equal(3, Count(game, Wheat));
            Assert.Equal(1, kitchen.EntityState.Status["Cooking"]);
            Assert.Equal(7200, kitchen.EntityState.Status["CookTime"]);
            Press(screen.CloseButton);
            Assert.False(screen.gameObject.activeSelf);
            Assert.False(game.MenuOpen);

            // Two hours of game time later the bread waits in the pot.
            run.RunUntil(() => kitchen.EntityState.Inventory.ContainsKey(0) || run.Thrown.Count > 0, 1000);
            Assert.Equal(0, kitchen.EntityState.Status["Cooking"]);
            Click(run, pot, () => screen.gameObject.activeSelf);
            Assert.True(screen.ResultBox.Made);
            screen.ResultBox.OnPointerClick(LeftClick);
            Assert.Equal(1, Count(game, Bread));
            Assert.False(kitchen.EntityState.Inventory.ContainsKey(0));
            Assert.Empty(run.Thrown);
        }
    }
}
