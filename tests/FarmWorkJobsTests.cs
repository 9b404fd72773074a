using System;
using System.Collections.Generic;
using System.Linq;
using ScriptableObjects;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static JobSteps;

// Gathering, cooking, crafting, farm buildings, decorating, and shops and repair,
// played on a new game as the player reaches them: world objects that the
// game spawned from the save, villagers' speech bubbles, and the buttons of the screens these open.
[Collection("Engine")]
public class FarmWorkJobsTests
{
    private const long Wheat = 9201;
    private const long Bread = 9204;
    private const long CookingPot = 20;
    private const long Workbench = 23;
    private const long WoodenCrate = 9515;
    private const long BerryBush = 9500;
    private const long Tree = 9501;
    private const long Berries = 9510;
    private const long Wood = 9511;
    private const long Axe = 9513;
    private const long Lantern = 2525;
    private const long LanternOil = 24019;

    private const long TurnipSeeds = 9212;
    private const long Trout = 9203;
    private const long Feed = 3319;
    private const long WateringCan = 2501;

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
    public void ClickingABushPicksItATreeWithTheAxeInHandGivesWoodAndTheHudsLampBurnsOilThatItsOilBoxRefills()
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
            Press("<Keyboard>/2");
            run.RunFrames(1);
            Gather(run, WorldObject(Tree), 9521);
            Assert.Equal(2, Count(game, Wood));
            StaticItem axe = game.PlayerCharacter.Inventory.Keys.Single(item => item.BaseItem.Id == Axe);
            Assert.Equal(40, axe.Status["Durability"]);

            // The HUD's lamp box lights the lantern, which burns its oil; the oil box refills it.
            Give(run, Lantern, 1);
            Give(run, LanternOil, 2);
            LampItemBox lamp = game.Overlay.GetComponentInChildren<LampItemBox>();
            OilItemBox oil = game.Overlay.GetComponentInChildren<OilItemBox>();
            lamp.OnPointerClick(LeftClick);
            Assert.True(game.PlayerCharacter.HasCondition(Condition.Lantern));
            long full = game.PlayerCharacter.GetStat("LampOil");
            run.RunFrames(30);
            Assert.True(game.PlayerCharacter.GetStat("LampOil") < full);
            oil.OnPointerClick(LeftClick);
            Assert.Equal(full, game.PlayerCharacter.GetStat("LampOil"));
            Assert.Equal(1, Count(game, LanternOil));
            lamp.OnPointerClick(LeftClick);
            Assert.False(game.PlayerCharacter.HasCondition(Condition.Lantern));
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
            // The pot's bubble shows the dish's progress and the time left.
            CookingProgressBubble progress = pot.GetComponentInChildren<CookingProgressBubble>();
            run.RunFrames(1);
            Assert.True(progress.Child.activeSelf);
            Assert.Equal("1:59", progress.ProgressTime.text);

            // Two hours of game time later the bread waits in the pot.
            run.RunUntil(() => kitchen.EntityState.Inventory.ContainsKey(0) || run.Thrown.Count > 0, 1000);
            Assert.Equal(0, kitchen.EntityState.Status["Cooking"]);
            run.RunFrames(1);
            Assert.False(progress.Child.activeSelf);
            Assert.True(pot.GetComponentInChildren<CookingFinishedIcon>().Child.activeSelf);
            Click(run, pot, () => screen.gameObject.activeSelf);
            Assert.True(screen.ResultBox.Made);
            screen.ResultBox.OnPointerClick(LeftClick);
            Assert.Equal(1, Count(game, Bread));
            Assert.False(kitchen.EntityState.Inventory.ContainsKey(0));
            Assert.Empty(run.Thrown);
        }
    }

    // The box of this item in one of the trade screen's lists.
    private static TradeItemBox TradeBox(GameObject list, long itemId)
    {
        return list.GetComponentsInChildren<TradeItemBox>().First(box => box.StaticItem != null && box.StaticItem.BaseItem.Id == itemId);
    }

    // The pad's A, as the UI's submit on the selected object.
    private static void PadA(GameRun run)
    {
        InputSystem.PressControl("<Gamepad>/buttonSouth");
        run.RunFrames(1);
    }

    // The blacksmith's Repair opens the repair screen, its box selected; A on it opens the
    // chooser, which lists the worn axe alone, and A chooses it.
    private static void ChooseWornAxe(GameRun run, SpeechBubble2 bubble, RepairScreen repair)
    {
        Press(Choice(bubble, "Dialog - Repair"));
        run.RunFrames(1);
        Assert.True(repair.gameObject.activeSelf);
        Assert.Same(repair.ItemBox.gameObject, EventSystem.current.currentSelectedGameObject);
        PadA(run);
        ItemChooserBox worn = run.Game.ItemChooser.Boxes.Single(box => box.gameObject.activeSelf && box.StaticItem != null);
        Assert.Equal(Axe, worn.StaticItem.BaseItem.Id);
        Assert.Same(worn.gameObject, EventSystem.current.currentSelectedGameObject);
        PadA(run);
        Assert.Same(worn.StaticItem, repair.ItemBox.StaticItem);
    }

    private static int Coins(GameData game)
    {
        return Count(game, GameData.Coin.BaseItem.Id);
    }

    // The doctor keeps no shop, yet the next morning Trade with her lists her own day's stock:
    // the grown villagers' bread.
    [Fact]
    public void TradeWithAVillagerWhoKeepsNoShopListsTheirOwnStock()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            NextMorning(run);
            Press(Choice(TalkTo(run, "Hazel Moss"), "Dialog - Trade"));
            run.RunFrames(2);
            Shop shop = game.ShopOverlay;
            Assert.True(shop.gameObject.activeSelf);
            TradeItemBox bread = TradeBox(shop.BuyableItems, Bread);
            Assert.Equal("1", bread.QuantityText.text);
            Assert.Empty(run.Thrown);
        }
    }

    // With the pad, Trade with the shopkeeper selects the player's wheat; A puts one of the two
    // in the basket, and the hover shows the one left with its tag line: the wheat's kind. Right
    // moves the hover on to the watering can, and B, closing the trade, closes it.
    [Fact]
    public void AnItemsHoverShowsItsTagLine()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Give(run, Wheat, 2);
            SpeechBubble2 bubble = TalkTo(run, "Ben Marsh");
            UsePad(run);
            Press(Choice(bubble, "Dialog - Trade"));
            run.RunFrames(2);
            Assert.Same(TradeBox(game.ShopOverlay.SellableItems, Wheat).gameObject, EventSystem.current.currentSelectedGameObject);
            PadA(run);
            Assert.True(game.ItemInfoHover.gameObject.activeSelf);
            Assert.Equal("Wheat", game.ItemInfoHover.Title.text);
            Assert.Equal("Crop", game.ItemInfoHover.Tags.text);
            PadMove(Right);
            run.RunFrames(1);
            Assert.Equal(WateringCan, game.ItemInfoHover.StaticItem.BaseItem.Id);
            InputSystem.PressControl("<Gamepad>/buttonEast");
            run.RunFrames(1);
            Assert.False(game.ShopOverlay.gameObject.activeSelf);
            Assert.False(game.ItemInfoHover.gameObject.activeSelf);
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void TradingWithTheShopkeeperBuysHisStockOnceThePlayersGoodsPayForIt()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Give(run, GameData.Coin.BaseItem.Id, 10);
            Give(run, Trout, 2);
            ProfessionData store = game.ProfessionData[game.Professions[Villager("Ben Marsh")]];
            int seeds = Count(store.Inventory, BaseItem.AllItemsById[TurnipSeeds]);
            Assert.True(seeds > 0);

            SpeechBubble2 bubble = TalkTo(run, "Ben Marsh");
            UsePad(run);
            Press(Choice(bubble, "Dialog - Trade"));
            run.RunFrames(2);
            Shop shop = game.ShopOverlay;
            Assert.True(shop.gameObject.activeSelf);
            Button trade = shop.TradeButton.GetComponent<Button>();

            // With the pad, the player's trout is selected; right is the watering can of the
            // starting bag, and right again the stock's first box, the seeds, which A puts in the
            // basket. Seeds cost 20: ten coins do not pay for them.
            Assert.Same(TradeBox(shop.SellableItems, Trout).gameObject, EventSystem.current.currentSelectedGameObject);
            PadMove(Right);
            Assert.Same(TradeBox(shop.SellableItems, WateringCan).gameObject, EventSystem.current.currentSelectedGameObject);
            PadMove(Right);
            Assert.Same(TradeBox(shop.BuyableItems, TurnipSeeds).gameObject, EventSystem.current.currentSelectedGameObject);
            PadA(run);
            Assert.Equal(20, game.CurrentShop.CurrentNet);
            Assert.False(trade.interactable);
            // Left past the basket's seeds to the trout: A sells one of the two, for half its
            // price of 30; the hover shows the one left.
            PadMove(Left);
            PadMove(Left);
            PadA(run);
            Assert.True(game.ItemInfoHover.gameObject.activeSelf);
            Assert.Equal(5, game.CurrentShop.CurrentNet);
            // Right past the can, the trout sold and along the stock to the feed: the store sells
            // feed from the first day, at 5.
            for (int i = 0; i < 6; i++)
            {
                PadMove(Right);
            }
            Assert.Same(TradeBox(shop.BuyableItems, Feed).gameObject, EventSystem.current.currentSelectedGameObject);
            PadA(run);
            Assert.Equal(10, game.CurrentShop.CurrentNet);
            // Back left along the stock into the basket, down past the trout sold to Trade.
            for (int i = 0; i < 4; i++)
            {
                PadMove(Left);
            }
            PadMove(Down);
            PadMove(Down);
            Assert.Same(trade.gameObject, EventSystem.current.currentSelectedGameObject);
            PadA(run);

            Assert.Equal(0, Coins(game));
            Assert.Equal(1, Count(game, TurnipSeeds));
            Assert.Equal(1, Count(game, Feed));
            Assert.Equal(1, Count(game, Trout));
            Assert.Equal(seeds - 1, Count(store.Inventory, BaseItem.AllItemsById[TurnipSeeds]));
            Assert.Equal(1, Count(store.SoldItems, BaseItem.AllItemsById[Trout]));

            Press(shop.CancelButtons[0].GetComponent<Button>());
            Assert.False(shop.gameObject.activeSelf);
            Assert.False(game.MenuOpen);
            Assert.Empty(run.Thrown);
        }
    }

    // With the mouse alone: the player walks toward the shopkeeper until he shows and clicks him,
    // his Trade choice, the seeds' box in his stock (which puts them in the basket), then Trade;
    // twenty coins pay for the seeds.
    // With the mouse alone: bread's recipe row, Cook, and the pot's Close.
    [Fact]
    public void TheMouseCooksBreadAtThePot()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            run.RunFrames(1);
            Interactable pot = WorldObject(CookingPot);
            CookingScreen2 screen = game.CookingScreen;
            Give(run, Wheat, 5);
            Click(run, pot, () => screen.gameObject.activeSelf);
            MouseClick(run, screen.FirstColumn.GetComponentsInChildren<RecipeListItem>().Single(item => item.ThisRecipe.Id == 9301));
            Assert.Equal(Bread, screen.ResultBox.BaseItem.Id);
            MouseClick(run, screen.CookButton);
            Assert.Equal(3, Count(game, Wheat));
            Assert.Equal(1, pot.Data.Entity.EntityState.Status["Cooking"]);
            MouseClick(run, screen.CloseButton);
            Assert.False(screen.gameObject.activeSelf);
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void TheMouseBuysSeedsInTheShopkeepersTrade()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Give(run, GameData.Coin.BaseItem.Id, 20);
            WalkingScript shopkeeper = GameObject.Find("Ben Marsh").GetComponent<WalkingScript>();
            WalkUntilShown(run, () => shopkeeper.transform.position);
            Click(shopkeeper);
            run.RunUntil(() => UnityEngine.Object.FindObjectOfType<SpeechBubble2>() != null || run.Thrown.Count > 0, 3000);
            run.RunFrames(1);
            MouseClick(run, Choice(UnityEngine.Object.FindObjectOfType<SpeechBubble2>(), "Dialog - Trade"));
            Shop shop = game.ShopOverlay;
            Assert.True(shop.gameObject.activeSelf);
            MouseClick(run, TradeBox(shop.BuyableItems, TurnipSeeds));
            Assert.Equal(20, game.CurrentShop.CurrentNet);
            MouseClick(run, shop.TradeButton.transform);
            Assert.Equal(0, Coins(game));
            Assert.Equal(1, Count(game, TurnipSeeds));
            Assert.Empty(run.Thrown);
        }
    }

    // Two axes, one worn by chopping: the new one's box in the trade sells that axe, and the
    // worn one stays in the bag.
    [Fact]
    public void TheNewOfTwoAxesSoldAtTheStoreIsTheOneThatLeavesTheBag()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            run.RunFrames(1);
            Give(run, Axe, 1);
            Press("<Keyboard>/1");
            run.RunFrames(1);
            Gather(run, WorldObject(Tree), 9521);
            Give(run, Axe, 1);

            Press(Choice(TalkTo(run, "Ben Marsh"), "Dialog - Trade"));
            run.RunFrames(2);
            Shop shop = game.ShopOverlay;
            MouseClick(run, shop.SellableItems.GetComponentsInChildren<TradeItemBox>().Single(box => box.StaticItem != null && box.StaticItem.BaseItem.Id == Axe && box.StaticItem.Status["Durability"] == 50));
            MouseClick(run, shop.TradeButton.transform);

            Assert.Equal(40, game.PlayerCharacter.Inventory.Single(kvp => kvp.Key.BaseItem.Id == Axe && kvp.Value > 0).Key.Status["Durability"]);
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void TheBlacksmithTakesAWornToolForRepairAndMailsItBackTheNextDay()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            run.RunFrames(1);
            // Chopping wears the axe from 50 to 40.
            Give(run, Axe, 1);
            Press("<Keyboard>/1");
            run.RunFrames(1);
            Gather(run, WorldObject(Tree), 9521);
            Give(run, GameData.Coin.BaseItem.Id, 100);

            // With the pad: the repair screen's box is selected (Repair is greyed out), and A
            // opens the chooser, where A chooses the worn axe. The screen stays open over the
            // stopped clock, and B, its box selected again, closes it.
            SpeechBubble2 bubble = TalkTo(run, "Cora Flint");
            UsePad(run);
            RepairScreen repair = game.RepairMenu;
            ChooseWornAxe(run, bubble, repair);
            Assert.True(game.MenuOpen);
            Assert.Same(repair.ItemBox.gameObject, EventSystem.current.currentSelectedGameObject);
            InputSystem.PressControl("<Gamepad>/buttonEast");
            run.RunFrames(1);
            Assert.False(repair.gameObject.activeSelf);
            Assert.False(game.MenuOpen);

            // Opened again, the axe is chosen; left is Repair, which A presses.
            ChooseWornAxe(run, bubble, repair);
            // Half the price of the missing durability: 100 * 10 / 50 / 2.
            Assert.Equal("10", repair.TradeCostText.text);
            PadMove(Left);
            Assert.Same(repair.TradeButton.gameObject, EventSystem.current.currentSelectedGameObject);
            PadA(run);

            Assert.Equal(90, Coins(game));
            Assert.Equal(Axe, game.Repairing.BaseItem.Id);
            Assert.Equal(0, Count(game, Axe));
            Assert.False(repair.gameObject.activeSelf);

            // The player says goodbye and the night passes.
            Press(bubble.CloseButton);
            Press(bubble.DialogContinueButton);
            run.RunFrames(1);
            RunToNextDay(run);
            Mail letter = game.Mail.Single(mail => mail.MailType == MailType.REPAIR);
            Assert.Equal(Villager("Cora Flint"), letter.Sender);
            Assert.Equal(Axe, letter.Items.Single().Item1.BaseItem.Id);
            Assert.Equal(50, letter.Items.Single().Item1.Status["Durability"]);
            Assert.Null(game.Repairing);

            // At the mailbox the letter reads in English, with the names filled in.
            MailboxOverlay mailbox = game.MailboxOverlay;
            Click(run, WorldObject(10308), () => mailbox.gameObject.activeSelf);
            Press(QuestRow(mailbox.QuestItems, "Your repair is done"));
            Assert.Equal("Your repair is done", mailbox.QuestTitle.text);
            Assert.Equal("Dear Robin Reed,\nYour tool is mended and as good as new. You will find it with this letter.\nCora Flint", mailbox.QuestDescription.text);

            // A later invitation's page shows none of the letter's text, nor the night's quest
            // letter's item boxes and time line; accepted, that letter's row in the read list
            // reads its status.
            string[] letterText = { mailbox.QuestTitle.text, mailbox.QuestDate.text, mailbox.QuestDescription.text };
            Press(QuestRow(mailbox.QuestItems, "Bread by Tomorrow"));
            Assert.True(mailbox.CompleteTime.gameObject.activeInHierarchy);
            Assert.Contains(mailbox.Required.Concat(mailbox.Reward), box => box.gameObject.activeInHierarchy);
            Press(mailbox.AcceptButton);
            Press(mailbox.UnreadTab);
            Assert.Contains(QuestRow(mailbox.QuestItems, "Bread by Tomorrow").GetComponentsInChildren<TMPro.TextMeshProUGUI>(), text => text.text == "Accepted");
            Press(mailbox.CancelButton);
            FestivalJobsTests.NeedsOff(run);
            FestivalJobsTests.RunToDayOfYear(run, 11);
            Click(run, WorldObject(10308), () => mailbox.gameObject.activeSelf);
            Press(QuestRow(mailbox.QuestItems, "Invitation to the Fishing Contest"));
            Assert.True(mailbox.FishingInvite.activeInHierarchy);
            Assert.DoesNotContain(mailbox.GetComponentsInChildren<TMPro.TextMeshProUGUI>(), text => text.gameObject.activeInHierarchy && !text.transform.IsChildOf(mailbox.QuestItems) && letterText.Contains(text.text));
            Assert.DoesNotContain(mailbox.Required.Concat(mailbox.Reward), box => box.gameObject.activeInHierarchy);
            Assert.False(mailbox.CompleteTime.gameObject.activeInHierarchy);
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void CraftingAKnownBlueprintAtTheWorkbenchTakesItsTimeThenUsesTheWoodAndGivesTheCrate()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            run.RunFrames(1);
            // The wooden crate (blueprint 9530, three wood, an hour's work) is known from the start.
            Give(run, Wood, 3);
            CraftingScreen screen = game.CraftingScreen;

            // With the mouse alone: the crate's blueprint row (the pointer on its ingredient's box
            // shows the wood's hover), then Craft.
            Click(run, WorldObject(Workbench), () => screen.gameObject.activeSelf);
            BlueprintListItem crate = screen.BlueprintsContainer.GetComponentsInChildren<BlueprintListItem>().Single(item => item.ThisBlueprint.Id == 9530);
            MouseClick(run, crate);
            Assert.Equal(WoodenCrate, screen.ResultBox.BaseItem.Id);
            InputSystem.MovePointer(RectTransformUtility.WorldToScreenPoint(game.UICamera, screen.ResourcesContainer.GetComponentInChildren<ResourceTemplate>().ItemBox.transform.position));
            run.RunFrames(1);
            Assert.True(game.ItemInfoHover.gameObject.activeSelf);
            Assert.Equal(Wood, game.ItemInfoHover.StaticItem.BaseItem.Id);
            MouseClick(run, screen.CraftButton);
            Assert.False(screen.gameObject.activeSelf);
            Assert.False(game.MenuOpen);
            Assert.Equal(CraftingScreen.CraftingTaskId, game.PlayerCharacter.CurrentTask.BaseTask.Id);

            // Half an hour in, the wood is still there; at the hour the crate is made.
            run.RunFrames(90);
            Assert.Equal(3, Count(game, Wood));
            Assert.Equal(0, Count(game, WoodenCrate));
            run.RunUntil(() => game.PlayerCharacter.CurrentTask == null || run.Thrown.Count > 0, 200);
            Assert.Equal(0, Count(game, Wood));
            Assert.Equal(1, Count(game, WoodenCrate));
            Assert.False(game.CurrentCraftingData.Started);
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void ACowBoughtAtTheButchersTuesdayMarketIsThePlayersAndArrivesInItsBarn()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            // A cow needs a free stall: the farm's barn has one.
            Entity barn = game.BuildingInfos.Keys.Single();
            // The new game starts on a Monday; on Tuesdays the butcher has a cow for sale.
            NextMorning(run);
            Character butcher = Villager("Gus Hollow");
            Character cow = game.CurrentSimulation.Characters.Single(c => c.Type == AnimalType.COW && c.Owner == butcher);
            Give(run, GameData.Coin.BaseItem.Id, 500);

            Press(Choice(TalkTo(run, "Gus Hollow"), "Dialog - Trade"));
            run.RunFrames(1);
            Shop shop = game.ShopOverlay;
            shop.BuyableItems.GetComponentsInChildren<TradeItemBox>().Single(box => box.Animal == cow).OnPointerClick(LeftClick);
            Assert.Equal(game.AnimalTypeToInfo[AnimalType.COW].AdultCost, game.CurrentShop.CurrentNet);
            Press(shop.TradeButton.GetComponent<Button>());

            // The cow is the player's and is led to the barn's stall.
            Assert.Equal(0, Coins(game));
            Assert.Same(game.PlayerCharacter, cow.Owner);
            Assert.Equal("Section_02_Interior_AnimalBarn_01:" + barn.UId, cow.Location.Scene);
            Press(shop.CancelButtons[0].GetComponent<Button>());
            run.RunFrames(1);
            Assert.Empty(run.Thrown);
        }
    }

    private const long MilkPail = 9217;
    private const long MillinerDoor = 206;
    private const long Milk = 3507;
    private static readonly PointerEventData RightClick = new PointerEventData(null) { button = PointerEventData.InputButton.Right };

    // The hotbar key of the box that holds the item (boxes one to nine, then zero).
    private static string HotbarKey(GameData game, long itemId)
    {
        int box = Array.FindIndex(game.InventorySlots, slot => slot.Any(stack => stack.Item1.BaseItem.Id == itemId));
        Assert.InRange(box, 0, 9);
        return "<Keyboard>/" + (box + 1) % 10;
    }

    // The villager's Trade choice opens the trade screen on their stock.
    private static Shop OpenTrade(GameRun run, string villager)
    {
        Press(Choice(TalkTo(run, villager), "Dialog - Trade"));
        run.RunFrames(2);
        Shop shop = run.Game.ShopOverlay;
        Assert.True(shop.gameObject.activeSelf);
        return shop;
    }

    // The trade screen's cancel closes it, and the player says goodbye to the villager.
    private static void CloseTrade(GameRun run, Shop shop)
    {
        Press(shop.CancelButtons[0].GetComponent<Button>());
        run.RunFrames(1);
        Assert.False(shop.gameObject.activeSelf);
        SpeechBubble2 bubble = UnityEngine.Object.FindObjectOfType<SpeechBubble2>();
        if (bubble != null)
        {
            Press(bubble.CloseButton);
            run.RunUntil(() => UnityEngine.Object.FindObjectOfType<SpeechBubble2>() == null, 100);
            run.RunFrames(1);
        }
    }

    // The player picks berries at the bush this many times and sells them all (a right click on
    // their box) at the general store, whose till pays half their price: the player's first coins.
    private static void PickAndSellBerries(GameRun run, int picks)
    {
        GameData game = run.Game;
        for (int i = 0; i < picks; i++)
        {
            Gather(run, WorldObject(BerryBush), 9520);
        }
        Assert.Equal(3 * picks, Count(game, Berries));
        Shop shop = OpenTrade(run, "Ben Marsh");
        Assert.Equal("500", shop.ShopCoins.text);
        TradeBox(shop.SellableItems, Berries).OnPointerClick(RightClick);
        Assert.Equal(-15 * picks, game.CurrentShop.CurrentNet);
        Press(shop.TradeButton.GetComponent<Button>());
        Assert.Equal(15 * picks, Coins(game));
        Assert.Equal(0, Count(game, Berries));
        Assert.Equal((500 - 15 * picks).ToString(), shop.ShopCoins.text);
        CloseTrade(run, shop);
    }

    // With nothing but the new game's bag, the player earns the coins for a tool: berries sold at
    // the general store buy the blacksmith's milk pail, which milks the cow the next morning.
    [Fact]
    public void BerriesSoldAtTheStoreBuyTheBlacksmithsMilkPailWhichMilksTheCow()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            run.RunFrames(1);
            Assert.Equal(0, Coins(game));
            PickAndSellBerries(run, 4);

            Shop shop = OpenTrade(run, "Cora Flint");
            TradeBox(shop.BuyableItems, MilkPail).OnPointerClick(LeftClick);
            Assert.Equal(60, game.CurrentShop.CurrentNet);
            Press(shop.TradeButton.GetComponent<Button>());
            Assert.Equal(0, Coins(game));
            Assert.Equal(1, Count(game, MilkPail));
            CloseTrade(run, shop);

            WalkingScript animal = Cow(run, out Character cow);
            NextMorning(run);
            Press(HotbarKey(game, MilkPail));
            run.RunFrames(1);
            Assert.Equal(MilkPail, game.GetEquippedItem().BaseItem.Id);
            ClickAnimal(run, animal);
            run.RunUntil(() => game.PlayerCharacter.CurrentTask != null || run.Thrown.Count > 0, 100);
            Assert.Equal(7004, game.PlayerCharacter.CurrentTask.BaseTask.Id);
            run.RunUntil(() => game.PlayerCharacter.CurrentTask == null || run.Thrown.Count > 0, 100);
            Assert.Equal(1, Count(game, Milk));
            Assert.Empty(run.Thrown);
        }
    }

    // With taxes on (hunger and energy off in the gameplay options), the player sells berries for
    // coins; at the second week's start the mayor asks for the first tax, which the player pays
    // him from them.
    [Fact]
    public void BerriesSoldAtTheStorePayTheMayorsFirstTax()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            GameplayOptions(run, gameplay =>
            {
                gameplay.HungerDropdown.value = 1;
                gameplay.EnergyDropdown.value = 1;
            });
            Assert.True(game.HungerOff);
            Assert.False(game.TaxesOff);
            Assert.False(game.MenuOpen);

            PickAndSellBerries(run, 10);
            long firstDay = game.CurrentSimulation.CurrentTime.GetTotalDay();
            do
            {
                RunToNextDay(run);
            }
            while (game.CurrentSimulation.CurrentTime.GetDay() != 0 && run.Thrown.Count == 0);
            Assert.Equal(firstDay + 7, game.CurrentSimulation.CurrentTime.GetTotalDay());
            Quest tax = Assert.Single(game.Quests, quest => quest.BaseId == 8);
            Assert.Equal(QuestStatus.ACTIVE, tax.Status);
            Assert.Equal(150, tax.Requirements[0].Amount);

            // The mayor is in the square from nine.
            run.RunUntil(() => game.CurrentSimulation.CurrentTime.GetTimeOfDay() >= 9.5 * 3600 || run.Thrown.Count > 0, 3000);
            SpeechBubble2 bubble = TalkTo(run, "Walter Hale");
            Press(Choice(bubble, "Dialog - Turn in Quest"));
            Press(bubble.CloseButton);
            Assert.Equal(QuestStatus.COMPLETED, tax.Status);
            Assert.Equal(0, Coins(game));
            Assert.False(game.GameOver);
            Assert.Empty(run.Thrown);
        }
    }

    // The day's stock that the night makes from each profession's data holds the coins that its
    // till pays the player with, and what its trade sells: each seller's trade screen shows it.
    [Fact]
    public void EachShopsDailyStockHoldsCoinsAndTheGoodsOfItsTrade()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            NextMorning(run);
            Assert.All(new[] { "Farmer", "Shopkeeper", "Blacksmith", "Fisher", "Doctor", "Butcher", "Mayor", "Witch", "Sawmill", "Tailor" }, name =>
                Assert.Equal(500, Count(game.ProfessionData.Single(kvp => kvp.Key.ProfessionName == name).Value.Inventory, GameData.Coin.BaseItem)));
            Dictionary<StaticItem, int> tailorStock = game.ProfessionData.Single(kvp => kvp.Key.name == "Tailor").Value.Inventory;
            // The tailor's dye rows offer each dye she stocks.
            Assert.All(GameData.CosmeticInks.Where(ink => ink != InkType.NONE), ink => Assert.True(Count(tailorStock, GameData.InkToItem[ink]) > 0, ink + " is not stocked"));

            run.RunUntil(() => game.CurrentSimulation.CurrentTime.GetTimeOfDay() >= 9.5 * 3600 || run.Thrown.Count > 0, 3000);
            (string Seller, long[] Goods)[] sellers =
            {
                ("Ben Marsh", new long[] { 9600, 9601, 9603, 43, 9801, 9802, 9805 }),
                ("Cora Flint", new long[] { 2501, MilkPail, Lantern, 25283, 2524, 9202 }),
                ("Edgar Rickett", new long[] { 9214, 9215 }),
                ("Walter Hale", new long[] { 3378, 4718 }),
                ("Agnes Bramble", new long[] { 4413 }),
            };
            foreach ((string seller, long[] goods) in sellers)
            {
                Shop shop = OpenTrade(run, seller);
                long[] shown = shop.BuyableItems.GetComponentsInChildren<TradeItemBox>().Where(box => box.StaticItem != null).Select(box => box.StaticItem.BaseItem.Id).ToArray();
                Assert.All(goods, item => Assert.Contains(item, shown));
                Assert.Equal("500", shop.ShopCoins.text);
                CloseTrade(run, shop);
            }

            // The tailor trades in her shop.
            Click(WorldObject(MillinerDoor));
            run.RunUntil(() => Loaded(run, "Section_01_Milliner") || run.Thrown.Count > 0, 600);
            Shop tailor = OpenTrade(run, "Mabel Thimble");
            long[] tailorShown = tailor.BuyableItems.GetComponentsInChildren<TradeItemBox>().Where(box => box.StaticItem != null).Select(box => box.StaticItem.BaseItem.Id).ToArray();
            Assert.Contains(9602L, tailorShown);
            Assert.Contains(4717L, tailorShown);
            Assert.Equal("500", tailor.ShopCoins.text);
            CloseTrade(run, tailor);
            Assert.Empty(run.Thrown);
        }
    }

    // The player opens the bag (I), moves the pointer onto the item's box and presses Space, as its
    // hover says: the item's menu opens there, its entries' buttons in order.
    private static Button[] ItemMenu(GameRun run, long itemId)
    {
        Press("<Keyboard>/i");
        run.RunFrames(1);
        Assert.True(run.Game.TabbedMenu.gameObject.activeSelf);
        ItemBox box = run.Game.TabbedMenu.Tabs[0].GetComponentsInChildren<ItemBox>().First(b => b.GetStaticItem() != null && b.GetStaticItem().BaseItem.Id == itemId);
        InputSystem.MovePointer(RectTransformUtility.WorldToScreenPoint(run.Game.UICamera, box.transform.position));
        run.RunFrames(1);
        Press("<Keyboard>/space");
        run.RunFrames(1);
        return UnityEngine.Object.FindObjectOfType<ContextMenu>().ContextMenuParent.GetComponentsInChildren<Button>();
    }

    // The player chooses Eat in the item's menu: the menu and the bag close and the player eats one.
    private static void Eat(GameRun run, Button[] menu)
    {
        Press(menu[0]);
        Assert.False(menu[0].transform.parent.gameObject.activeSelf);
        Assert.False(run.Game.TabbedMenu.gameObject.activeSelf);
        Assert.Equal(BaseTask.EatFood, run.Game.PlayerCharacter.CurrentTask.BaseTask);
        run.RunUntil(() => run.Game.PlayerCharacter.CurrentTask == null || run.Thrown.Count > 0, 100);
        Assert.Empty(run.Game.PlayerCharacter.WorkedInventory);
    }

    // With hunger on (the new game's default), the bread's menu offers Eat and Discard; eaten, a
    // bread is used up and the hunger stat rises by its value; discarded, the other is gone.
    [Fact]
    public void SpaceOnTheBreadInTheBagOpensItsMenuWhoseEatRaisesHungerByTheBreadsValue()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Assert.False(game.HungerOff);
            Give(run, Bread, 2);
            long value = long.Parse(BaseItem.AllItemsById[Bread].Values["Hunger"]);
            run.RunUntil(() => game.PlayerCharacter.GetStat("Hunger") < Character.FullHunger - value || run.Thrown.Count > 0, 6000);
            Button[] menu = ItemMenu(run, Bread);
            Assert.Equal(new[] { "Eat Bread", "Discard" }, menu.Select(entry => entry.GetComponentInChildren<TextMeshProUGUI>().text));
            long before = game.PlayerCharacter.GetStat("Hunger");
            Eat(run, menu);
            Assert.Equal(1, Count(game, Bread));
            Assert.InRange(game.PlayerCharacter.GetStat("Hunger") - before, value - 10000, value);

            Press(ItemMenu(run, Bread)[1]);
            Assert.Equal(0, Count(game, Bread));
            run.RunFrames(1);
            Assert.DoesNotContain(game.InventorySlots, slot => slot.Any(stack => stack.Item1.BaseItem.Id == Bread));
            Assert.Empty(run.Thrown);
        }
    }

    // By the pad alone on a new game (a bread given, in the first box), the first B opens the bag
    // with its tab selected, and down selects the bag's first box; X there opens the bread's menu
    // on Eat Bread, down selects Discard and A discards the bread.
    [Fact]
    public void ThePadsFirstBThenDownReachesTheBagsFirstBoxWhereXDownAndADiscardTheBread()
    {
        using (GameRun run = GameRun.NewGame())
        {
            Give(run, Bread, 1);
            UsePad(run);
            Press("<Gamepad>/buttonEast");
            run.RunFrames(1);
            PadMove(Down);
            ItemBox first = run.Game.TabbedMenu.Tabs[0].GetComponentsInChildren<ItemBox>().Single(box => box.InventorySlot == 0);
            Assert.Same(first.gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.Equal(Bread, first.GetStaticItem().BaseItem.Id);
            Press("<Gamepad>/buttonWest");
            run.RunFrames(2);
            PadMove(Down);
            Assert.Equal("Discard", EventSystem.current.currentSelectedGameObject.GetComponentInChildren<TextMeshProUGUI>().text);
            PadA(run);
            Assert.Equal(0, Count(run.Game, Bread));
            Assert.Empty(run.Thrown);
        }
    }

    // By the pad alone, X on the bread's box in the bag opens its menu with Eat Bread selected,
    // and A eats it: the bread is used up and the hunger stat rises.
    [Fact]
    public void PadXOnTheBreadsBoxAndAOnEatBreadEatsIt()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Give(run, Bread, 1);
            long value = long.Parse(BaseItem.AllItemsById[Bread].Values["Hunger"]);
            run.RunUntil(() => game.PlayerCharacter.GetStat("Hunger") < Character.FullHunger - value || run.Thrown.Count > 0, 6000);
            UsePad(run);
            Press("<Gamepad>/buttonEast");
            run.RunFrames(1);
            PadMove(Down);
            int slot = game.TabbedMenu.Tabs[0].GetComponentsInChildren<ItemBox>().First(box => box.GetStaticItem() != null && box.GetStaticItem().BaseItem.Id == Bread).InventorySlot;
            for (int move = 0; move < slot / 10 + slot % 10; move++)
            {
                PadMove(move < slot / 10 ? Down : Right);
            }
            run.RunFrames(1);
            Press("<Gamepad>/buttonWest");
            run.RunFrames(2);
            Assert.Equal("Eat Bread", EventSystem.current.currentSelectedGameObject.GetComponentInChildren<TextMeshProUGUI>().text);
            long before = game.PlayerCharacter.GetStat("Hunger");
            PadA(run);
            Assert.False(game.TabbedMenu.gameObject.activeSelf);
            run.RunUntil(() => game.PlayerCharacter.CurrentTask == null || run.Thrown.Count > 0, 100);
            Assert.Equal(0, Count(game, Bread));
            Assert.True(game.PlayerCharacter.GetStat("Hunger") > before);
            Assert.Empty(run.Thrown);
        }
    }

    // With hunger on, a player who picks berries each day and eats them from the bag lives on past
    // the fifth morning, by which one who never eats has starved.
    [Fact]
    public void APlayerWhoEatsTheBerriesTheyPickLivesPastTheFifthMorning()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            long firstDay = game.CurrentSimulation.CurrentTime.GetTotalDay();
            for (int day = 0; day < 5 && !game.GameOver && run.Thrown.Count == 0; day++)
            {
                for (int pick = 0; pick < 4; pick++)
                {
                    Gather(run, WorldObject(BerryBush), 9520);
                }
                while (Count(game, Berries) > 0 && run.Thrown.Count == 0)
                {
                    Eat(run, ItemMenu(run, Berries));
                }
                SleepTheNight(run);
            }
            Assert.Equal(firstDay + 5, game.CurrentSimulation.CurrentTime.GetTotalDay());
            Assert.False(game.GameOver);
            // Not starving: above a quarter of full.
            Assert.True(game.PlayerCharacter.GetStat("Hunger") > Character.FullHunger / 4);
            Assert.Empty(run.Thrown);
        }
    }
}
