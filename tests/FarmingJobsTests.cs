using System;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using Xunit;
using static JobSteps;

// Farming, fishing and animals, played on a new game as the player reaches
// them: the farm plot laid out around the start, the pond's fishing spot inside its water spot,
// the player's cow in the farm's barn and the village's butcher.
[Collection("Engine")]
public class FarmingJobsTests
{
    private const long Hoe = 9210;
    private const long TurnipSeeds = 9212;
    private const long Turnip = 9213;
    private const long WateringCan = 2501;
    private const long FishingRod = 9214;
    private const long WormLure = 9215;
    private const long Trout = 9203;
    private const long Milk = 3507;
    private const long MilkPail = 9217;
    private const long Beef = 9218;
    private const long Coin = 1;

    // The player clicks the object with the mouse, as the engine delivers the click to the object's
    // own pointer handler (the object pressed): walks to it, and on arrival the object's action
    // runs. Unlike JobSteps.Click, no frame runs after the action has started.
    private static void Click(GameRun run, Interactable interactable, Func<bool> started)
    {
        JobSteps.Click(interactable);
        run.RunUntil(() => started() || run.Thrown.Count > 0, 300);
        Assert.Empty(run.Thrown);
        Assert.True(started());
    }

    [Fact]
    public void AFarmTileTilledWithTheStartingHoePlantedAndWateredGrowsATurnipThatIsHarvestedIntoTheBag()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            // The new game's farm plot, laid out in the first section around the spot where the
            // player starts: cells two units wide, the player aiming at the first one.
            Entity tile = game.CurrentSimulation.Plots.Single(plot => plot.Base.Name == "Farm Plot").Entities[0][0];
            Assert.True(game.EntityToInteractable.ContainsKey(tile));
            // The new game's bag holds the starting tools, the hoe and the watering can, in the
            // hotbar's last two boxes (keys 9 and 0); the seeds go in the first.
            Assert.Equal(Hoe, game.InventorySlots[8].Single().Item1.BaseItem.Id);
            Assert.Equal(WateringCan, game.InventorySlots[9].Single().Item1.BaseItem.Id);
            Give(run, TurnipSeeds, 3);
            UsePad(run);
            // The HUD over play: the clock and the date read the game's time, the coins and the
            // energy bar the player's.
            TextMeshProUGUI clock = game.Overlay.GetComponentInChildren<TimeDisplay>().text;
            TextMeshProUGUI date = game.Overlay.GetComponentInChildren<DateDisplay>().text;
            TextMeshProUGUI coins = game.Overlay.GetComponentInChildren<CoinAmount>().GetComponent<TextMeshProUGUI>();
            RectTransform energy = (RectTransform)game.Overlay.GetComponentInChildren<EnergyBar>().transform;
            Assert.Equal(TimeDisplay.Format(game.CurrentSimulation.CurrentTime.CurrentTime, true), clock.text);
            Assert.Equal("Monday 1", date.text);
            float rested = energy.rect.width;
            long restedEnergy = game.PlayerCharacter.GetStat("Energy");

            Work(run, "<Keyboard>/9", () => tile.EntityState.Status["Hoed"] == 1);
            // The work tired the player, and the bar shows it.
            Assert.True(energy.rect.width < rested);
            Assert.Equal(rested * game.PlayerCharacter.GetStat("Energy") / restedEnergy, energy.rect.width, 1);
            Work(run, "<Keyboard>/1", () => tile.EntityState.Status["Produce"] == Turnip);
            Assert.Equal(2, Count(game, TurnipSeeds));
            // In dry soil the seed does not grow: fifteen minutes later nothing has changed.
            run.RunFrames(45);
            Assert.Equal(0, tile.EntityState.Status["Growth"]);
            Assert.Equal(0, tile.EntityState.Status["Ripe"]);
            Work(run, "<Keyboard>/0", () => tile.EntityState.Status["Water"] > 0);
            Assert.Equal(1, Count(game, Hoe));
            Assert.Equal(1, Count(game, WateringCan));

            // Ten minutes of wet soil ripen the turnip. The can's key again empties the hands,
            // and the tile is harvested.
            run.RunUntil(() => tile.EntityState.Status["Ripe"] == 1 || run.Thrown.Count > 0, 200);
            Assert.Equal(1, tile.EntityState.Status["Ripe"]);
            Work(run, "<Keyboard>/0", () => Count(game, Turnip) == 1);
            Assert.Null(game.GetEquippedItem());
            Assert.Equal(0, tile.EntityState.Status["Produce"]);
            Assert.Equal(1, tile.EntityState.Status["Hoed"]);

            // A gift of coins shows on the HUD; an hour later its clock reads the hour.
            int had = Count(game, Coin);
            Give(game, Coin, 25);
            run.RunFrames(1);
            Assert.Equal((had + 25).ToString(), coins.text);
            string before = clock.text;
            run.RunFrames(180);
            Assert.NotEqual(before, clock.text);
            Assert.Equal(TimeDisplay.Format(game.CurrentSimulation.CurrentTime.CurrentTime, true), clock.text);
            // The bag hides the HUD and its hotbar; closed, they show again.
            Press("<Keyboard>/i");
            run.RunFrames(1);
            Assert.False(game.Overlay.activeSelf);
            Assert.False(game.Hotbar.activeInHierarchy);
            Press("<Keyboard>/i");
            run.RunFrames(1);
            Assert.True(clock.gameObject.activeInHierarchy);
            Assert.True(game.Hotbar.activeInHierarchy);
            Assert.Empty(run.Thrown);
        }
    }

    private const long FishingSpot = 9006;

    // The pond's fishing spot that belongs to no one (the fisherman's own is his).
    private static Interactable PublicFishingSpot()
    {
        return UnityEngine.Object.FindObjectsOfType<Interactable>().Single(i => i.Data != null && i.Data.BaseId == FishingSpot && i.Data.Entity.EntityState.Owner == null);
    }

    // The next bite is answered: the reeling game opens over the stopped game.
    private static void AnswerBite(GameRun run, GameData game)
    {
        run.RunUntil(() => game.IsFishingSuprised() || run.Thrown.Count > 0, 100);
        Assert.True(game.IsFishingSuprised());
        Press("<Keyboard>/space");
        run.RunFrames(2);
        Assert.Empty(run.Thrown);
        Assert.True(game.FishingOverlay.gameObject.activeSelf);
        Assert.Equal(0f, Time.timeScale);
    }

    [Fact]
    public void CastingAtThePondAndAnsweringTheBiteLandsAFishAndWearsTheLure()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            run.RunUntil(() => !game.NeedScheduleCalculate, 100);
            Give(run, FishingRod, 1);
            Give(run, WormLure, 1);
            // The family tab's lure picker equips the lure (its durability 30 moves to the player).
            Press("<Keyboard>/f");
            run.RunFrames(2);
            FamilyTab family = game.TabbedMenu.Tabs[1].GetComponent<FamilyTab>();
            Assert.True(family.gameObject.activeInHierarchy);
            Press(family.LureButton);
            run.RunFrames(1);
            game.ItemChooser.Boxes.Single(box => box.StaticItem != null && box.StaticItem.BaseItem.Id == WormLure).OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Assert.Equal(WormLure, game.PlayerCharacter.GetStat("Lure"));
            Assert.Equal(0, Count(game, WormLure));
            Press("<Keyboard>/f");
            run.RunFrames(1);
            Assert.False(game.MenuOpen);

            // Away from the water the rod is no use; the player clicks the ground of the pond's
            // bank and walks down to it.
            Assert.Null(game.PlayerWaterSpot);
            Vector3 bank = PublicFishingSpot().transform.position + new Vector3(0f, 0f, 3f);
            ClickGround(bank);
            run.RunUntil(() => game.PlayerWaterSpot != null || run.Thrown.Count > 0, 300);
            Assert.NotNull(game.PlayerWaterSpot);
            Assert.Equal(1, game.PlayerCharacter.GetStat("Fish"));
            // With no rod in hand the spot has nothing for the player (the villagers' fishing is
            // theirs alone).
            JobSteps.Click(PublicFishingSpot());
            run.RunFrames(30);
            Assert.Null(game.PlayerCharacter.CurrentTask);

            Press("<Keyboard>/1");
            run.RunFrames(1);
            Click(run, PublicFishingSpot(), () => game.PlayerCharacter.CurrentTask != null);
            Assert.Equal(503, game.PlayerCharacter.CurrentTask.BaseTask.Id);
            Assert.Equal(0, Count(game, FishingRod));

            // A bite comes within twelve minutes; the alert leaves two seconds to react. A bite
            // let pass is lost, and the line waits for the next one.
            run.RunUntil(() => game.IsFishingSuprised() || run.Thrown.Count > 0, 100);
            Assert.True(game.IsFishingSuprised());
            run.RunUntil(() => !game.IsFishingSuprised(), 20);
            Assert.Equal(503, game.PlayerCharacter.CurrentTask.BaseTask.Id);

            // A bite answered opens the reeling game, and the game's time stops; its close button
            // lets the fish go.
            FishingOverlay reeling = game.FishingOverlay;
            AnswerBite(run, game);
            Press(reeling.CloseButtons[0]);
            Assert.False(reeling.gameObject.activeSelf);
            Assert.Equal(1f, Time.timeScale);
            run.RunUntil(() => game.PlayerCharacter.CurrentTask == null || run.Thrown.Count > 0, 100);
            Assert.Equal(0, Count(game, Trout));

            // Cast again, the fish is reeled in: the stick follows the line to the fish.
            Click(run, PublicFishingSpot(), () => game.PlayerCharacter.CurrentTask != null);
            AnswerBite(run, game);
            for (int frame = 0; frame < 200 && reeling.gameObject.activeSelf && run.Thrown.Count == 0; frame++)
            {
                Vector3 head = reeling.Line.GetPosition(0);
                Vector3 ahead = Enumerable.Range(1, reeling.Line.positionCount - 1).Select(reeling.Line.GetPosition).First(p => p != head) - head;
                InputSystem.SetControl("<Gamepad>/leftStick", new Vector2(ahead.x, ahead.z).normalized);
                run.RunFrames(1);
            }
            InputSystem.SetControl("<Gamepad>/leftStick", Vector2.zero);
            Assert.Empty(run.Thrown);
            Assert.False(reeling.gameObject.activeSelf);
            Assert.Equal(504, game.PlayerCharacter.CurrentTask.BaseTask.Id);

            // Reeling in takes ten minutes; then the trout lands by the player and is picked up.
            run.RunUntil(() => Count(game, Trout) > 0 || run.Thrown.Count > 0, 200);
            Assert.Equal(1, Count(game, Trout));
            Assert.Equal(1, Count(game, FishingRod));
            Assert.Null(game.PlayerCharacter.CurrentTask);
            Assert.Equal(20, game.PlayerCharacter.GetStat("LureDurability"));

            // With the pad, the lure's button lies below the belt, five moves down from the family
            // tab; A opens its chooser, which offers to take the lure off with its None entry.
            InputSystem.PressControl("<Keyboard>/f");
            UsePad(run);
            run.RunFrames(2);
            for (int i = 0; i < 5; i++)
            {
                PadMove(new Vector2(0f, -1f));
            }
            Assert.Same(family.LureButton.gameObject, EventSystem.current.currentSelectedGameObject);
            InputSystem.PressControl("<Gamepad>/buttonSouth");
            run.RunFrames(1);
            Assert.True(game.ItemChooser.gameObject.activeInHierarchy);
            Assert.Equal("None", game.ItemChooser.Boxes.Single(box => box.gameObject.activeSelf && box.StaticItem != null && box.StaticItem.BaseItem.Id == BaseItem.NoneId).ItemNameText.text);
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void ClickingTheCowPetsItMilksItWithThePailAndAgainOpensItsPanelWhereItIsRenamed()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            run.RunFrames(1);
            WalkingScript animal = Cow(run, out Character cow);

            // Overnight the cow fills with a day's milk; the milk pail in hand collects it.
            NextMorning(run);
            Assert.True(cow.GetStat("Product", 0) >= 1000);
            Give(run, MilkPail, 1);
            Press("<Keyboard>/1");
            run.RunFrames(1);
            Assert.Equal(MilkPail, game.GetEquippedItem().BaseItem.Id);
            ClickAnimal(run, animal);
            run.RunUntil(() => game.PlayerCharacter.CurrentTask != null || run.Thrown.Count > 0, 100);
            Assert.Equal(7004, game.PlayerCharacter.CurrentTask.BaseTask.Id);
            run.RunUntil(() => game.PlayerCharacter.CurrentTask == null || run.Thrown.Count > 0, 100);
            Assert.Equal(1, Count(game, Milk));
            Assert.Equal(0, cow.GetStat("Product"));

            // With empty hands the player pets the cow: a day's love.
            Press("<Keyboard>/1");
            run.RunFrames(1);
            Assert.Null(game.GetEquippedItem());
            ClickAnimal(run, animal);
            run.RunUntil(() => game.PlayerCharacter.CurrentTask != null || run.Thrown.Count > 0, 100);
            Assert.Empty(run.Thrown);
            Assert.Equal(7001, game.PlayerCharacter.CurrentTask.BaseTask.Id);
            Assert.Equal(7002, cow.CurrentTask.BaseTask.Id);
            Assert.Equal(game.ConfigData.AnimalPrefabs.LovePerPet, cow.GetStat("Love"));
            Assert.Equal(game.CurrentSimulation.CurrentTime.GetTotalDay(), cow.GetStat("LastPet"));
            run.RunUntil(() => game.PlayerCharacter.CurrentTask == null || run.Thrown.Count > 0, 100);

            // Within the pet cooldown a click opens the cow's panel; typing a name renames it.
            ClickAnimal(run, animal);
            run.RunUntil(() => game.AnimalOverlay.gameObject.activeSelf || run.Thrown.Count > 0, 100);
            AnimalOverlay panel = game.AnimalOverlay;
            Assert.True(panel.gameObject.activeSelf);
            Assert.True(game.MenuOpen);
            panel.NameInput.text = "Buttercup";
            Assert.Equal("Buttercup", cow.DisplayFirstName);
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void TheButcherTakesTheCowForItsFeeAndGivesItsMeat()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            run.RunFrames(1);
            Character cow = game.CurrentSimulation.Characters.Single(c => c.Type == AnimalType.COW && c.Owner == game.PlayerCharacter);
            AnimalPrefab info = game.AnimalTypeToInfo[AnimalType.COW];
            Give(run, GameData.Coin.BaseItem.Id, 100);

            // With the mouse alone: the butcher's "Butcher" choice opens the screen, listing the
            // adult cow.
            MouseClick(run, Choice(TalkTo(run, "Gus Hollow"), "Dialog - Butcher"));
            ButcherScreen screen = game.ButcherMenu;
            Assert.True(screen.gameObject.activeSelf);
            Assert.True(game.MenuOpen);
            AnimalPanel cowPanel = Assert.Single(screen.Panels);
            Assert.Same(cow, cowPanel.Animal);
            Assert.Equal("x3", cowPanel.ItemPanels[0].AmountText.text);

            // The butcher asks first; the player says yes.
            MouseClick(run, cowPanel.ButcherButton);
            Assert.True(game.YesNoDialog.gameObject.activeSelf);
            MouseClick(run, game.YesNoDialog.YesButton);
            Assert.Equal(100 - info.ButcherCost, Count(game, GameData.Coin.BaseItem.Id));
            Assert.Equal(3, Count(game, Beef));
            Assert.DoesNotContain(cow, game.CurrentSimulation.Characters);
            Assert.Null(cow.Owner);
            Assert.False(screen.gameObject.activeSelf);
            run.RunFrames(1);
            Assert.Empty(run.Thrown);
        }
    }

    private const long RottenFood = 24061;

    // The catch that the answered bite has drawn (the reeling game's fish).
    private static long Caught(GameData game)
    {
        return (long)typeof(GameData).GetField("_caught", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(game);
    }

    // The player casts at the pond, answers the bite and sees what it is, and leaves the stick
    // alone: the catch swims off the line, and the reeling game closes.
    private static long CastAndLetGo(GameRun run, GameData game)
    {
        Click(run, PublicFishingSpot(), () => game.PlayerCharacter.CurrentTask != null);
        AnswerBite(run, game);
        long caught = Caught(game);
        run.RunUntil(() => !game.FishingOverlay.gameObject.activeSelf && game.PlayerCharacter.CurrentTask == null || run.Thrown.Count > 0, 300);
        Assert.False(game.FishingOverlay.gameObject.activeSelf);
        Assert.Null(game.PlayerCharacter.CurrentTask);
        return caught;
    }

    // At night the pond's bites are trout or rotten food; with the worm lure on, the junk keeps
    // off the hook and only trout bite.
    [Fact]
    public void AtNightTheWormLureKeepsTheJunkOffTheHookAndOnlyTroutBite()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Give(run, FishingRod, 1);
            Give(run, WormLure, 1);
            run.RunUntil(() => game.CurrentSimulation.CurrentTime.GetTimeOfDay() >= 20 * 3600 + 300 || run.Thrown.Count > 0, 6000);
            ClickGround(PublicFishingSpot().transform.position + new Vector3(0f, 0f, 3f));
            run.RunUntil(() => game.PlayerWaterSpot != null || run.Thrown.Count > 0, 300);
            Press("<Keyboard>/1");
            run.RunFrames(1);
            Assert.Equal(FishingRod, game.GetEquippedItem().BaseItem.Id);

            // With no lure, rotten food bites as often as trout.
            List<long> bites = new List<long>();
            while (bites.Count < 20 && !bites.Contains(RottenFood) && run.Thrown.Count == 0)
            {
                bites.Add(CastAndLetGo(run, game));
            }
            Assert.Contains(RottenFood, bites);

            // The family tab's lure picker puts the worm lure on.
            Press("<Keyboard>/f");
            run.RunFrames(2);
            FamilyTab family = game.TabbedMenu.Tabs[1].GetComponent<FamilyTab>();
            Press(family.LureButton);
            run.RunFrames(1);
            game.ItemChooser.Boxes.Single(box => box.StaticItem != null && box.StaticItem.BaseItem.Id == WormLure).OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Assert.Equal(WormLure, game.PlayerCharacter.GetStat("Lure"));
            Press("<Keyboard>/f");
            run.RunFrames(1);
            Assert.False(game.MenuOpen);
            for (int i = 0; i < 10; i++)
            {
                Assert.Equal(Trout, CastAndLetGo(run, game));
            }
            Assert.Empty(run.Thrown);
        }
    }
}
