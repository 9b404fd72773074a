using System;
using System.Collections.Generic;
using System.Linq;
using ScriptableObjects;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static JobSteps;

// Trade and social life as the player reaches them in a new game: the player clicks a villager,
// walks up to them, and presses the speech bubble's buttons (Talk, Gift, Insult, Trade); the item
// chooser takes the gift, the shop screen's item boxes and Trade button do the trading; the nights
// that follow age the villagers and bury the dead.
[Collection("Engine")]
public class TradeAndSocialJobsTests
{
    // Test-only items with a shop price; the death cake is the one the gift code names by its id.
    private static readonly BaseItem Jam = TestItem(980001, "Test Jam", 40);
    private static readonly BaseItem Plum = TestItem(980002, "Test Plum", 30);
    private static readonly BaseItem Vase = TestItem(980003, "Test Vase", 50);
    private static readonly BaseItem Pebble = TestItem(980004, "Test Pebble", 5);
    private static readonly BaseItem DeathCake = TestItem(4413, "Test Death Cake", 60);

    private static BaseItem TestItem(long id, string name, int price)
    {
        return new BaseItem { Id = id, Name = name, Tags = new List<string> { "Sellable" }, Values = new Dictionary<string, string> { ["Price"] = price.ToString() }, BaseStats = new Dictionary<string, long>() };
    }

    // Starts a new game with the test items in place and the social data that the data files leave
    // out (what talking and insulting do to the relationship, the adult gift table), runs the test,
    // and takes them away again: the base data and loaded assets are shared by every game.
    private static void Play(Action<GameRun, GameData> test)
    {
        BaseItem[] items = { Jam, Plum, Vase, Pebble, DeathCake };
        using (GameRun run = GameRun.NewGame())
        {
            SocialParameters social = run.Game.ConfigData.SocialParameters;
            SocialParameters.SocialInteraction[] interactions = social.SocialInteractions;
            StartingInventory adultGifts = social.AdultGifts;
            try
            {
                foreach (BaseItem item in items)
                {
                    BaseItem.AllItemsById[item.Id] = item;
                }
                social.SocialInteractions = new[]
                {
                    new SocialParameters.SocialInteraction { Type = PlayerSocialInteractionType.TALK, Base = 5, Pieces = new SocialParameters.SocialInteractionPiece[0], NetworkPieces = new SocialParameters.SocialInteractionNetworkPiece[0] },
                    new SocialParameters.SocialInteraction { Type = PlayerSocialInteractionType.INSULT, Base = -10, Pieces = new SocialParameters.SocialInteractionPiece[0], NetworkPieces = new SocialParameters.SocialInteractionNetworkPiece[0] },
                };
                social.AdultGifts = ScriptableObject.CreateInstance<StartingInventory>();
                social.AdultGifts.Items = new StartingInventory.InventoryInfo[0];
                PlaceDialogueObjects(run.Game);
                test(run, run.Game);
                Assert.Empty(run.Thrown);
            }
            finally
            {
                social.SocialInteractions = interactions;
                social.AdultGifts = adultGifts;
                foreach (BaseItem item in items)
                {
                    BaseItem.AllItemsById.Remove(item.Id);
                }
            }
        }
    }

    // The parts of the screens that the dialogue opens (the item chooser and the shop, with its
    // item boxes and buttons) as their prefabs hold them; the host builds the screens bare.
    private static void PlaceDialogueObjects(GameData game)
    {
        Fill(game.ItemChooser);

        Shop shop = game.ShopOverlay;
        Fill(shop);
        Fill(shop.PlayerSprite);
        Fill(shop.ShopSprite);
        shop.TradeButton = Scenes.MakeButton("Trade", shop.transform, () => { }).gameObject;
        shop.CancelButtons = new[] { Scenes.MakeButton("Cancel", shop.transform, () => { }).gameObject };
        GameObject box = new GameObject("TradeItemBox");
        box.SetActive(false);
        box.AddComponent<RectTransform>();
        Fill(SceneObjects.Add<TradeItemBox>(box));
        EngineLoop.MakeAsset(box);
        box.SetActive(true);
        shop.ItemButtonPrefab = box;
    }

    // The player picks the item in the item chooser that the Gift choice opened.
    private static void Pick(GameData game, BaseItem item)
    {
        game.ItemChooser.OnItemClicked(new StaticItem(item), null);
    }

    private static void Click(Transform grid, BaseItem item)
    {
        TradeItemBox box = grid.Cast<Transform>().Select(t => t.GetComponent<TradeItemBox>()).First(b => b.StaticItem.BaseItem == item);
        box.OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
    }

    [Fact]
    public void TalkingRaisesTheRelationshipUpToTheTalkLimitAndTheBubbleClosesWithAFarewell()
    {
        Play((run, game) =>
        {
            SpeechBubble2 bubble = TalkTo(run, "Ada Barley");
            Character ada = bubble.Character;
            Assert.Equal(0f, Time.timeScale);

            Press(Choice(bubble, "Dialog - Talk"));
            Assert.Equal(5, game.RelationsScore[ada]);
            Press(Choice(bubble, "Dialog - Talk"));
            Assert.Equal(10, game.RelationsScore[ada]);
            Assert.Equal(2, game.Talked[ada]);
            run.RunFrames(1);
            Assert.False(Choice(bubble, "Dialog - Talk").interactable);

            Press(bubble.CloseButton);
            Assert.True(bubble.FirstFarewell);
            Press(bubble.DialogContinueButton);
            run.RunFrames(1);
            Assert.Null(UnityEngine.Object.FindObjectOfType<SpeechBubble2>());
            Assert.Equal(game.SpeedMultiplier, Time.timeScale);
        });
    }

    [Fact]
    public void AGiftLeavesTheInventoryAndIsScoredByItsPrice()
    {
        Play((run, game) =>
        {
            game.AddToPlayerInventory(new Tuple<StaticItem, int>(new StaticItem(Vase), 2));
            SpeechBubble2 bubble = TalkTo(run, "Cora Flint");
            Character cora = bubble.Character;

            Press(Choice(bubble, "Dialog - Gift"));
            run.RunFrames(1);
            Pick(game, Vase);

            Assert.Equal(10, game.RelationsScore[cora]);
            Assert.Equal(1, Count(game.PlayerCharacter.Inventory, Vase));
            Assert.Contains(cora, game.GivenGoodGift);
            Assert.Same(Vase, game.ItemGifted[cora]);
            run.RunFrames(1);
            Assert.False(Choice(bubble, "Dialog - Gift").interactable);
        });
    }

    [Fact]
    public void AFavouriteGiftPleasesWhateverItsPriceWhileACheapOneOffends()
    {
        Play((run, game) =>
        {
            game.AddToPlayerInventory(new Tuple<StaticItem, int>(new StaticItem(Pebble), 2));
            Character cora = Villager("Cora Flint");
            game.Favorites[cora] = new[] { Pebble };

            SpeechBubble2 bubble = TalkTo(run, "Cora Flint");
            Press(Choice(bubble, "Dialog - Gift"));
            Pick(game, Pebble);
            Press(bubble.CloseButton);
            Press(bubble.DialogContinueButton);
            run.RunFrames(1);

            bubble = TalkTo(run, "Edgar Rickett");
            Character edgar = bubble.Character;
            Press(Choice(bubble, "Dialog - Gift"));
            Pick(game, Pebble);

            Assert.Equal(20, game.RelationsScore[cora]);
            Assert.Equal(-10, game.RelationsScore[edgar]);
            Assert.Contains(edgar, game.GivenBadGift);
            Assert.Equal(0, Count(game.PlayerCharacter.Inventory, Pebble));
        });
    }

    [Fact]
    public void AnInsultLowersTheRelationshipAndGreysOutTheFriendlyChoices()
    {
        Play((run, game) =>
        {
            SpeechBubble2 bubble = TalkTo(run, "Ben Marsh");
            Character ben = bubble.Character;

            Press(Choice(bubble, "Dialog - Insult"));
            run.RunFrames(1);

            Assert.Equal(-10, game.RelationsScore[ben]);
            Assert.Equal(1, game.Insulted[ben]);
            Assert.False(Choice(bubble, "Dialog - Talk").interactable);
            Assert.False(Choice(bubble, "Dialog - Gift").interactable);
            Assert.False(Choice(bubble, "Dialog - Insult").interactable);
            Assert.True(Choice(bubble, "Dialog - Trade").interactable);
        });
    }

    [Fact]
    public void ADeathCakeGiftKillsTheVillagerOvernightAndBooksTheirFuneral()
    {
        Play((run, game) =>
        {
            game.AddToPlayerInventory(new Tuple<StaticItem, int>(new StaticItem(DeathCake), 1));
            SpeechBubble2 bubble = TalkTo(run, "Ben Marsh");
            Character ben = bubble.Character;
            Press(Choice(bubble, "Dialog - Gift"));
            Pick(game, DeathCake);
            Press(bubble.CloseButton);
            Press(bubble.DialogContinueButton);

            RunToNextDay(run);

            Assert.True(ben.LivesOff);
            Assert.Contains("Ghost", game.Tags[ben]);
            Assert.Equal((long)DeathReason.POISON, ben.GetStat("DeathReason"));
            Assert.False(game.Professions.ContainsKey(ben));
            Assert.Equal(ben, game.Funerals[game.CurrentSimulation.CurrentTime.GetTotalDay() + 1]);
            Assert.Contains(game.Mail, mail => mail.MailType == MailType.FUNERAL && mail.Sender == ben);
        });
    }

    [Fact]
    public void VillagersAgeADayEachNightAndTheEldestDiesOfOldAge()
    {
        Play((run, game) =>
        {
            Character ada = Villager("Ada Barley");
            Character cora = Villager("Cora Flint");
            game.Tags[ada].Add("Elderly");
            ada.SetStat("Age", Character.DeathRangeMax);
            long coraAge = cora.GetStat("Age");

            RunToNextDay(run);

            Assert.Equal(coraAge + FarmTime.TICKS_IN_DAY, cora.GetStat("Age"));
            Assert.False(cora.LivesOff);
            Assert.True(ada.LivesOff);
            Assert.Equal((long)DeathReason.OLD_AGE, ada.GetStat("DeathReason"));
            Assert.Contains(ada, game.Funerals.Values);
        });
    }
}
