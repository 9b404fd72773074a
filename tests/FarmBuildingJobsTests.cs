using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;
using static JobSteps;

// Farm buildings and decorating, played on a new game: the sawmill worker's
// building menu, the farm's grid section (Section_02) where buildings are placed and the shed
// entered, the barn the cow is moved into, and the decorations placed on the first section's
// farm plot.
[Collection("Engine")]
public class FarmBuildingJobsTests
{
    private const long Wood = 9511;
    private const long Shed = 16100;
    private const long Decoration = 43;
    private const long RemovalTool = 2524;
    private const long FarmTile = 6000;
    private const long Barn = 16501;
    private const long BigBarn = 16502;
    private const long FarmGround = 16101;
    private const long WorkerChest = 10330;
    private const long ShedDoor = 251;
    private const string ShedInterior = "Section_02_Shed_Interior";
    private const string BarnInterior = "Section_02_Interior_AnimalBarn_01";
    private const long MilkPail = 9217;
    private const long Milk = 3507;
    private const long Feeder = 24;
    private const long Feed = 3319;

    // The sawmill worker's building menu at its page of the player's buildings, and the panel of
    // this building there.
    private static UpgradePanelData BuildingsPage(GameRun run, Entity building)
    {
        Press(Choice(TalkTo(run, "Ivy Birch"), "Dialog - Build"));
        run.RunFrames(1);
        Press(run.Game.BuildingMenu.TabButtons[1]);
        run.RunFrames(1);
        return run.Game.BuildingMenu.Tabs[1].GetComponent<UpgradesTab>().Panels.Single(p => p.Entity == building);
    }

    [Fact]
    public void TheSawmillWorkersBuildMenuPlacesAPaidShedOnTheFarmsGridAndHerBuildingsPageDemolishesIt()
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

            // The farm's grid opens for placing; by the pad alone (the stick and A), the shed goes
            // on the tiles before the player.
            Place(run, padA: true);

            Plot farm = game.CurrentSimulation.Plots.Single(plot => plot.Base.Name == "Farm");
            // The shed stands on two tiles by two.
            Entity[] tiles = farm.Entities.SelectMany(row => row).Where(tile => tile.EntityState.Base.Id == Shed).ToArray();
            Assert.Equal(4, tiles.Length);
            Entity placed = tiles.Distinct().Single();
            Assert.True(game.BuildingInfos.ContainsKey(placed));
            Assert.Equal(1, Count(game, Wood));
            Assert.Equal(50, Count(game, GameData.Coin.BaseItem.Id));

            // Saved from the pause menu and loaded back, the shed stands on the farm.
            SaveAndLoad(run);
            Plot loaded = run.Game.CurrentSimulation.Plots.Single(plot => plot.Base.Name == "Farm");
            Entity shed = loaded.Entities.SelectMany(row => row).Where(tile => tile.EntityState.Base.Id == Shed).Distinct().Single();
            Assert.Equal(placed.UId, shed.UId);
            Assert.True(run.Game.BuildingInfos.ContainsKey(shed));

            // The way from the village leads to the farm's own section, where the shed's door
            // opens its interior; the player walks in and out again, and back to the village.
            WalkThrough(run, new Vector3(-50f, 0f, -50f), "Section_02");
            Click(run, WorldObject(ShedDoor), () => Loaded(run, ShedInterior));
            Assert.Equal(ShedInterior + ":" + shed.UId, run.Game._atlas.CurrentScene);
            WalkThrough(run, new Vector3(0f, 0f, -6f), "Section_02");
            WalkThrough(run, new Vector3(30f, 0f, 10f), Scenes.FirstSection);

            // From the sawmill worker's buildings page, demolished once the player says yes, the
            // shed leaves the farm's ground.
            UpgradePanelData page = BuildingsPage(run, shed);
            Press(page.Panel.ActionButton);
            run.RunFrames(1);
            Press(run.Game.YesNoDialog.YesButton);
            run.RunFrames(1);
            Assert.DoesNotContain(run.Game.BuildingInfos.Keys, e => e.EntityState.Base.Id == Shed);
            Assert.DoesNotContain(loaded.Entities.SelectMany(row => row), tile => tile.EntityState.Base.Id == Shed);
            Assert.All(loaded.Entities.SelectMany(row => row).Where(tile => !run.Game.BuildingInfos.ContainsKey(tile)), tile => Assert.Contains(tile.EntityState.Base.Id, new[] { FarmGround, WorkerChest }));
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

            // The right stick, held down, takes the pad's aim two units on, off the plot's tile.
            Assert.NotNull(Highlighter.FindHoverPlot());
            InputSystem.SetControl("<Gamepad>/rightStick", new Vector2(0f, -1f));
            Assert.Null(Highlighter.FindHoverPlot());
            InputSystem.SetControl("<Gamepad>/rightStick", Vector2.zero);

            Press("<Gamepad>/rightShoulder");
            run.RunFrames(1);
            Assert.Equal(1, game.ItemRotation);
            Work(run, "<Keyboard>/1", () => plot.Entities[0][0].EntityState.Base.Id == 16110);
            Entity placed = plot.Entities[0][0];
            Assert.Equal(1, placed.EntityState.Status["Rotation"]);
            Assert.Equal(0, Count(game, Decoration));
            run.RunUntil(() => game.EntityToInteractable.ContainsKey(placed) || run.Thrown.Count > 0, 100);
            Assert.True(game.EntityToInteractable.ContainsKey(placed));

            Work(run, "<Keyboard>/2", () => plot.Entities[0][0].EntityState.Base.Id == FarmTile);
            Assert.Equal(1, Count(game, Decoration));
            Assert.Equal(1, Count(game, RemovalTool));
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void TheCowsHouseButtonMovesItIntoTheBarnTheSawmillWorkerBuilt()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Entity barn = Build(run, Barn, 10, 200);

            // The cow is petted; clicked again within the pet cooldown, its panel opens.
            WalkingScript animal = Cow(run, out Character cow);
            ClickAnimal(run, animal);
            run.RunUntil(() => game.PlayerCharacter.CurrentTask != null || run.Thrown.Count > 0, 100);
            run.RunUntil(() => game.PlayerCharacter.CurrentTask == null || run.Thrown.Count > 0, 100);
            ClickAnimal(run, animal);
            run.RunUntil(() => game.AnimalOverlay.gameObject.activeSelf || run.Thrown.Count > 0, 100);
            Assert.True(game.AnimalOverlay.gameObject.activeSelf);
            run.RunFrames(1);

            // The house button lists the barn, a home of the cow's house type (the chooser's close
            // button shuts it); the cow moves in, and the panel's close button lets play go on.
            BuildingChooser chooser = game.BuildingChooser;
            Press(game.AnimalOverlay.HouseButton);
            run.RunFrames(1);
            Press(chooser.CloseButtons[0]);
            Assert.False(chooser.gameObject.activeSelf);
            Press(game.AnimalOverlay.HouseButton);
            run.RunFrames(1);
            Assert.True(chooser.gameObject.activeSelf);
            UpgradePanelData panel = chooser.Panels.Single(p => p.Entity == barn);
            Assert.Equal("1/2", chooser.Panels.Single(p => p.Entity != barn).Panel.StatusText.text);
            Assert.Equal("0/2", panel.Panel.StatusText.text);
            Press(panel.Panel.ActionButton);
            Assert.False(chooser.gameObject.activeSelf);
            Assert.Equal(new[] { cow }, game.BuildingInfos[barn].Animals);
            // Its home is the barn's first stall, in the barn's own interior scene.
            Assert.Equal(BarnInterior + ":" + barn.UId, cow.Location.Scene);
            Assert.Equal("Stall0", cow.Location.First.Name);
            Press(game.AnimalOverlay.CloseButtons[0]);
            Assert.False(game.AnimalOverlay.gameObject.activeSelf);
            Assert.False(game.MenuOpen);
            WalkThrough(run, new Vector3(0f, 0f, -6f), "Section_02");
            WalkThrough(run, new Vector3(30f, 0f, 10f), Scenes.FirstSection);

            // It lives there: saved and loaded, the game finds the cow in the new barn and no longer
            // in the farm's first one.
            SaveAndLoad(run);
            Entity loaded = run.Game.BuildingInfos.Keys.Single(e => e.UId == barn.UId);
            Character housed = Assert.Single(run.Game.BuildingInfos[loaded].Animals);
            Assert.Equal(BarnInterior + ":" + barn.UId, housed.Location.Scene);
            Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<WalkingScript>(), w => w.Character == housed);

            // Overnight the cow fills with a day's milk. On the farm's grid the barn's door opens
            // its interior, where the cow stands at its stall and is milked; the player walks out
            // by the barn's door.
            NextMorning(run);
            WalkThrough(run, new Vector3(-50f, 0f, -50f), "Section_02");
            EnterBarn(run, loaded);
            animal = UnityEngine.Object.FindObjectsOfType<WalkingScript>().Single(w => w.Character == housed);
            Assert.Equal(Vector3.zero, animal.transform.position);
            Give(run, MilkPail, 1);
            Press("<Keyboard>/1");
            run.RunFrames(1);
            ClickAnimal(run, animal);
            run.RunUntil(() => Count(run.Game, Milk) == 1 || run.Thrown.Count > 0, 300);
            Assert.Equal(1, Count(run.Game, Milk));

            // The barn's feeder takes feed from the bag, and overnight the cow eats one.
            Give(run, Feed, 5);
            Interactable feeder = WorldObject(Feeder);
            ChestScreen screen = run.Game.ChestScreen;
            Click(run, feeder, () => screen.gameObject.activeSelf);
            screen.SellableItems.GetComponentsInChildren<ItemBox>().First(box => box.GetBaseItem() != null && box.GetBaseItem().Id == Feed).OnPointerClick(true);
            Press(screen.CancelButtons[0].GetComponent<UnityEngine.UI.Button>());
            Assert.Equal(5, feeder.Data.Entity.EntityState.Inventory[0][0].Item2);
            WalkThrough(run, new Vector3(0f, 0f, -6f), "Section_02");
            RunToNextDay(run);
            Assert.Equal(4, feeder.Data.Entity.EntityState.Inventory[0][0].Item2);
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void TheBuildingsPageUpgradesTheFarmsBarnAndMovesItWithItsCow()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            // The farm's own barn stands on the grid's cells, its cow at the first stall.
            Plot farm = game.CurrentSimulation.Plots.Single(plot => plot.Base.Name == "Farm");
            Entity barn = game.BuildingInfos.Keys.Single(e => e.EntityState.Base.Id == Barn);
            Character cow = Assert.Single(game.BuildingInfos[barn].Animals);
            Assert.Same(farm, barn.SpawnerPlot);
            Assert.Equal(4, farm.Entities.SelectMany(row => row).Count(tile => tile == barn));
            Give(run, Wood, 10);
            Give(run, GameData.Coin.BaseItem.Id, 300);

            // With the pad, the barn's Rename selects its name field (the page keeps the panel in
            // view), where a new name is typed.
            UsePad(run);
            UpgradePanelData panel = BuildingsPage(run, barn);
            Press(panel.Panel.RenameButton);
            run.RunFrames(1);
            Assert.Same(panel.Panel.TitleInput.gameObject, EventSystem.current.currentSelectedGameObject);
            panel.Panel.TitleInput.text = "Red Barn";
            Press(game.BuildingMenu.CloseButtons[0]);
            Assert.Equal("Red Barn", game.BuildingInfos[barn].Name);
            panel = BuildingsPage(run, barn);

            // The barn's panel shows its upgrade to the big barn with the upgrade's price (the
            // barn itself is not charged); upgraded, the big barn stands where the barn stood, the
            // cow at its first stall and the feeder's feed in the big barn's feeder.
            Press(panel.Panel.RightButton);
            Assert.Equal("300", panel.Panel.CoinText.text);
            Assert.Equal("10/10", panel.Panel.ItemPanels[0].AmountText.text);
            Press(panel.Panel.ActionButton);
            Assert.False(game.BuildingMenu.gameObject.activeSelf);
            CloseBubble(run);
            Entity big = game.BuildingInfos.Keys.Single(e => e.EntityState.Base.Id == BigBarn);
            Assert.Equal(barn.UId, big.UId);
            Assert.Equal(4, farm.Entities.SelectMany(row => row).Count(tile => tile == big));
            Assert.Equal(0, Count(game, Wood));
            Assert.Equal(0, Count(game, GameData.Coin.BaseItem.Id));
            AtStallWithFeed(game, big, cow);

            // Moved, the big barn is lifted and placed on other tiles of the grid, with its cow
            // and feeder; the menu opens again.
            panel = BuildingsPage(run, big);
            Press(panel.Panel.MoveButton);
            Assert.False(game.BuildingMenu.gameObject.activeSelf);
            Place(run, new Vector2(1f, 0f));
            Assert.True(game.BuildingMenu.gameObject.activeSelf);
            Entity moved = game.BuildingInfos.Keys.Single(e => e.EntityState.Base.Id == BigBarn);
            Assert.NotEqual(big.UId, moved.UId);
            Assert.Equal(4, farm.Entities.SelectMany(row => row).Count(tile => tile == moved));
            Assert.DoesNotContain(farm.Entities.SelectMany(row => row), tile => tile == big);
            AtStallWithFeed(game, moved, cow);

            // The cow has no other stall: the big barn cannot be demolished.
            panel = game.BuildingMenu.Tabs[1].GetComponent<UpgradesTab>().Panels.Single(p => p.Entity == moved);
            Assert.False(panel.Panel.ActionButton.interactable);
            Assert.Empty(run.Thrown);
        }
    }

    // The cow lives at the first stall of this barn's interior, whose feeder holds the new game's
    // feed.
    private static void AtStallWithFeed(GameData game, Entity barn, Character cow)
    {
        Assert.Equal(new[] { cow }, game.BuildingInfos[barn].Animals);
        Assert.Equal(barn.EntityState.Base.Values["Scene"] + ":" + barn.UId, cow.Location.Scene);
        Assert.Equal("Stall0", cow.Location.First.Name);
        Entity feeder = game.EntityScenes[barn].Entities.Values.Single(e => e.EntityState.Base.Id == Feeder);
        Assert.Equal(99, feeder.EntityState.Inventory.SelectMany(slot => slot.Value).Sum(stack => stack.Item2));
    }
}
