using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static JobSteps;

// The witches' coven, reached by letting the calendar run to its night in a new game, and played
// with clicks, keys and items from data/.
[Collection("Engine")]
public class CovenJobsTests
{
    private const long Mana = 14;
    private const long MoonDraught = 16420;

    [Fact]
    public void AFriendOfTheWitchIsAskedToTheCovenByMailJoinsAtElevenAndAtTheRitualMakesADraughtWithManaAtTheMagicBook()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Give(run, Mana, 5);
            FestivalJobsTests.NeedsOff(run);
            // A talk with the witch makes the player her friend.
            SpeechBubble2 bubble = TalkTo(run, "Agnes Bramble");
            Press(Choice(bubble, "Dialog - Talk"));
            run.RunFrames(1);
            Assert.True(game.RelationsScore[Villager("Agnes Bramble")] >= game.ConfigData.Witches.MinRelationship);
            Press(bubble.CloseButton);
            Press(bubble.DialogContinueButton);
            run.RunFrames(1);

            // The coven meets on the third Sunday of spring; that morning the invitation comes.
            FestivalJobsTests.RunToDayOfYear(run, 20);
            MailboxOverlay mailbox = game.MailboxOverlay;
            Click(run, WorldObject(10308), () => mailbox.gameObject.activeSelf);
            Press(mailbox.QuestItems.Cast<Transform>().Select(row => row.GetComponent<Button>()).Single(row => row.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Any(text => text.text == "An invitation from the coven")));
            Assert.True(mailbox.WitchCovenInvite.activeSelf);
            // The nights' quest letters, left undecided, count their days down (no row reads
            // fewer than one) and run out: the read list holds expired ones.
            Assert.DoesNotContain(mailbox.QuestItems.GetComponentsInChildren<TMPro.TextMeshProUGUI>(), text => text.text.StartsWith("Expires in -") || text.text.StartsWith("Expires in 0"));
            Press(mailbox.UnreadTab);
            Assert.Contains(mailbox.QuestItems.Cast<Transform>(), row => row.GetComponentsInChildren<TMPro.TextMeshProUGUI>().Count(text => text.text == "Bread by Tomorrow" || text.text == "Expired") == 2);
            Press(mailbox.CancelButton);
            Assert.False(game.MenuOpen);

            // At eleven the witch takes the player to the ritual.
            FestivalJobsTests.RunToTimeOfDay(run, 23 * 3600);
            Press(Choice(TalkTo(run, "Agnes Bramble"), "Dialog - Join Coven"));
            run.RunUntil(() => game.CutsceneMode == CutsceneMode.TOTAL || run.Thrown.Count > 0, 900);
            Assert.Empty(run.Thrown);
            Assert.Equal("Section_04_WitchCoven_Middle", SceneManager.GetActiveScene().name);
            Assert.Equal("WitchCovenRitual", game.CurrentCutscene.DialogCutscene.name);
            Assert.Equal(new[] { Villager("Agnes Bramble"), Villager("Agnes Bramble") }, FestivalJobsTests.WatchCutscene(run));
            Assert.Contains("Section_04_WitchCoven_Middle", game.PlayedCutscenes);
            Assert.Contains("AttendedWitchCoven", game.Tags[game.PlayerCharacter]);

            // The magic book makes the moon draught from five mana (its row and Craft by the mouse).
            CraftingScreen book = game.MagicScreen;
            Click(run, WorldObject(36), () => book.gameObject.activeSelf);
            BlueprintListItem draught = book.BlueprintsContainer.GetComponentsInChildren<BlueprintListItem>().Single();
            MouseClick(run, draught);
            Assert.Equal(MoonDraught, book.ResultBox.BaseItem.Id);
            MouseClick(run, book.CraftButton);
            run.RunUntil(() => game.PlayerCharacter.CurrentTask == null || run.Thrown.Count > 0, 200);
            Assert.Equal(0, Count(game, Mana));
            Assert.Equal(1, Count(game, MoonDraught));

            // The coven is left for the forest.
            Click(run, WorldObject(241), () => game.YesNoDialog.gameObject.activeSelf);
            Press(game.YesNoDialog.YesButton);
            run.RunUntil(() => (SceneManager.GetActiveScene().name == "Section_04" && !game.UnloadingScene && !game.Fading) || run.Thrown.Count > 0, 300);
            Assert.Equal("Section_04", SceneManager.GetActiveScene().name);
            Assert.Empty(run.Thrown);

            // The next day the coven's other witch is in the village square with her stock.
            FestivalJobsTests.RunToDayOfYear(run, 21);
            FestivalJobsTests.RunToTimeOfDay(run, 9 * 3600);
            WalkThrough(run, new Vector3(0f, 0f, -20f), Scenes.FirstSection);
            Character cow = game.CurrentSimulation.Characters.Single(c => c.Type == AnimalType.COW && c.Owner == game.PlayerCharacter);
            SpeechBubble2 witchBubble = TalkTo(run, "Maud Fenn");
            Character witch = witchBubble.Character;
            Assert.Contains("OtherWitch", game.Tags[witch]);
            Press(Choice(witchBubble, "Dialog - Trade"));
            run.RunFrames(1);

            // A draught costs more coins than the player has; she buys the player's cow, and
            // with it the draught is paid.
            Shop shop = game.ShopOverlay;
            Button trade = shop.TradeButton.GetComponent<Button>();
            shop.BuyableItems.GetComponentsInChildren<TradeItemBox>().First(box => box.StaticItem != null && box.StaticItem.BaseItem.Id == MoonDraught).OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
            Assert.Equal(0, Count(game, GameData.Coin.BaseItem.Id));
            Assert.False(trade.interactable);
            shop.SellableItems.GetComponentsInChildren<TradeItemBox>().Single(box => box.Animal == cow).OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
            int net = game.CurrentShop.CurrentNet;
            Press(trade);
            Assert.Equal(2, Count(game, MoonDraught));
            Assert.Same(witch, cow.Owner);
            Assert.True(net < 0);
            Assert.Equal(-net, Count(game, GameData.Coin.BaseItem.Id));
            Assert.Empty(run.Thrown);
        }
    }
}
