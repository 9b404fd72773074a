using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;
using static JobSteps;

// Jobs C7 (farm buildings) and C8 (decorating), played on a new game: the sawmill worker's
// building menu, the farm's grid section (Section_02) where buildings are placed, and the
// decorations placed on the first section's farm plot.
[Collection("Engine")]
public class FarmBuildingJobsTests
{
    private const long Wood = 9511;
    private const long Shed = 16100;
    private const long Decoration = 43;
    private const long RemovalTool = 2524;
    private const long FarmTile = 6000;

    // The player's pad is in use: on the farm's grid the tile aimed at lies in front of the player.
    private static void UsePad(GameRun run)
    {
        GameInputManager.Instance.PlayerInput.SwitchCurrentControlScheme("Gamepad");
        run.RunUntil(() => GameInputManager.GamepadActive, 100);
    }

    private static bool Loaded(GameRun run, string section)
    {
        return SceneManager.GetSceneByName(section).isLoaded && !run.Game.UnloadingScene && !run.Game.Fading;
    }

    [Fact]
    public void TheSawmillWorkersBuildMenuPlacesAPaidShedOnTheFarmsGrid()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            UsePad(run);
            Give(run, Wood, 6);
            Give(run, GameData.Coin.BaseItem.Id, 150);

            Press(Choice(TalkTo(run, "Ivy Birch"), "Dialog - Build"));
            run.RunFrames(1);
            Assert.True(game.BuildingMenu.gameObject.activeSelf);
            BuildingsTab build = game.BuildingMenu.Tabs[0].GetComponent<BuildingsTab>();
            BuildingPanel panel = build.Content.GetComponentsInChildren<BuildingPanel>().Single(p => p.Blueprint.ProductId == Shed);
            Assert.Equal("100", panel.CoinText.text);
            Assert.Equal("6/5", panel.ItemPanels[0].AmountText.text);
            Press(panel.BuildButton);
            Assert.False(game.BuildingMenu.gameObject.activeSelf);

            // The farm's grid opens for placing; the shed goes on the tiles before the player.
            run.RunUntil(() => Loaded(run, "Section_02") || run.Thrown.Count > 0, 300);
            Assert.Empty(run.Thrown);
            Assert.Equal(CutsceneMode.PLACEMENT, game.CutsceneMode);
            // The player stands on the grid once the frame after the load has run.
            run.RunFrames(2);
            Player().OnClick(new PointerEventData(EventSystem.current));
            run.RunUntil(() => Loaded(run, Scenes.FirstSection) && game.CutsceneMode == CutsceneMode.NONE || run.Thrown.Count > 0, 300);
            Assert.Empty(run.Thrown);

            Plot farm = game.CurrentSimulation.Plots.Single(plot => plot.Base.Name == "Farm");
            // The shed stands on two tiles by two.
            Entity[] tiles = farm.Entities.SelectMany(row => row).Where(tile => tile.EntityState.Base.Id == Shed).ToArray();
            Assert.Equal(4, tiles.Length);
            Entity placed = tiles.Distinct().Single();
            Assert.True(game.BuildingInfos.ContainsKey(placed));
            Assert.Equal(1, Count(game, Wood));
            Assert.Equal(50, Count(game, GameData.Coin.BaseItem.Id));

            // Saved from the pause menu and loaded back, the shed stands on the farm.
            run.RunUntil(() => !game.NeedScheduleCalculate, 100);
            Press("OpenMainMenu");
            run.RunFrames(1);
            MainMenu menu = game.MainMenu;
            Scenes.Press(menu.ButtonListParent, "Save");
            Scenes.Press(menu.SaveWindow.transform, "Save");
            Scenes.Press(menu.ButtonListParent, "Load");
            menu.LoadSaveList.GetComponentsInChildren<SaveSelect>().Single().OnClick(null);
            Scenes.Press(menu.LoadWindow.transform, "Load");
            run.RunUntil(() => GameData.Instance != null && GameData.Instance != game && Loaded(run, Scenes.FirstSection) || run.Thrown.Count > 0, 1000);
            Plot loaded = run.Game.CurrentSimulation.Plots.Single(plot => plot.Base.Name == "Farm");
            Entity shed = loaded.Entities.SelectMany(row => row).Where(tile => tile.EntityState.Base.Id == Shed).Distinct().Single();
            Assert.Equal(placed.UId, shed.UId);
            Assert.True(run.Game.BuildingInfos.ContainsKey(shed));
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void ADecorationTurnedWithTheRotateKeyIsPlacedOnTheFarmPlotAndTheRemovalToolTakesItBack()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            // The first section's farm plot, the player aiming at its first tile.
            Plot plot = game.CurrentSimulation.Plots.Single(p => p.Base.Name == "Farm Plot");
            Give(run, Decoration, 1);
            Give(run, RemovalTool, 1);
            UsePad(run);

            Press("Rotate");
            run.RunFrames(1);
            Assert.Equal(1, game.ItemRotation);
            Work(run, "Alpha1", () => plot.Entities[0][0].EntityState.Base.Id == 16110);
            Entity placed = plot.Entities[0][0];
            Assert.Equal(1, placed.EntityState.Status["Rotation"]);
            Assert.Equal(0, Count(game, Decoration));
            run.RunUntil(() => game.EntityToInteractable.ContainsKey(placed) || run.Thrown.Count > 0, 100);
            Assert.True(game.EntityToInteractable.ContainsKey(placed));

            Work(run, "Alpha2", () => plot.Entities[0][0].EntityState.Base.Id == FarmTile);
            Assert.Equal(1, Count(game, Decoration));
            Assert.Equal(1, Count(game, RemovalTool));
            Assert.Empty(run.Thrown);
        }
    }
}
