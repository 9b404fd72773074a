using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static FestivalJobsTests;
using static JobSteps;

// The Fall Festival, reached by letting the calendar run to its day in a new game, and
// played with clicks and items from data/.
[Collection("Engine")]
public class FallFestivalJobsTests
{
    private const long Turnip = 9213;
    private const long Bread = 9204;
    private const long GrilledFish = 9205;
    private const long GrangeStall = 33;
    private const long Coin = 1;

    // The player closes the villager's speech bubble; clicks count again once it is gone.
    private static void Leave(GameRun run, SpeechBubble2 bubble)
    {
        Press(bubble.CloseButton);
        Press(bubble.DialogContinueButton);
        run.RunUntil(() => Object.FindObjectOfType<SpeechBubble2>() == null, 30);
        run.RunFrames(1);
    }

    [Fact]
    public void AtTheFallFestivalThePlayerShowsAHarvestAtTheGrangeStallEntersTheCowIsJudgedAndSpinsTheWitchsWheelForTwentyFiveCoins()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Give(run, Turnip, 1);
            Give(run, Bread, 1);
            Give(run, GrilledFish, 1);
            NeedsOff(run);
            RunToHoliday(run, 61, MailType.FALL_FESTIVAL, "FallFestival", true);
            FallFestivalData festival = game.FallFestivalData;
            // The mayor judges the grange, the butcher the animals.
            Assert.Equal("Walter", festival.GrangeJudge.GivenName);

            // From nine the witch turns her wheel for twenty-five coins, which the player does not
            // have yet.
            RunToTimeOfDay(run, 9 * 3600);
            Assert.Equal(0, Count(game, Coin));
            SpeechBubble2 bubble = TalkTo(run, "Agnes Bramble");
            Assert.False(Choice(bubble, "Spin (25 coins)").interactable);
            Leave(run, bubble);

            // The mayor signs the player up for the grange, and the stall takes the harvest.
            bubble = TalkTo(run, festival.GrangeJudge.FullName);
            Press(Choice(bubble, "Dialog - Grange Contest"));
            Assert.True(festival.GrangeAccepted);
            Leave(run, bubble);
            GrangeScreen stall = game.GrangeScreen;
            Click(run, WorldObject(GrangeStall), () => stall.gameObject.activeSelf);
            foreach (long item in new[] { Turnip, Bread, GrilledFish })
            {
                stall.SellableItems.GetComponentsInChildren<ItemBox>().First(box => box.GetBaseItem() != null && box.GetBaseItem().Id == item).OnPointerClick(true);
            }
            Assert.Equal(new[] { Turnip, Bread, GrilledFish }, stall.BuyableButtons.Take(3).Select(box => box.GetBaseItem().Id));
            Assert.Equal(0, Count(game, Turnip));
            Press(stall.CancelButtons[0].GetComponent<UnityEngine.UI.Button>());
            Assert.False(stall.gameObject.activeSelf);

            // The butcher takes the player's cow for the animal show, at the pen in town. The
            // chooser is the butcher's own: it offers only the animals whose butchering the
            // player could pay for (fifty coins for a cow), though entering one costs nothing.
            // Coins are counted, never shown in a box: the bag is not waited for.
            Give(game, Coin, 50);
            bubble = TalkTo(run, festival.AnimalJudge.FullName);
            Press(Choice(bubble, "Dialog - Submit Animal"));
            run.RunFrames(1);
            AnimalChooserOverlay chooser = game.AnimalChooserOverlay;
            Assert.True(chooser.gameObject.activeSelf);
            AnimalPanel cow = Assert.Single(chooser.Panels);
            Assert.Equal(AnimalType.COW, cow.Animal.Type);
            Press(cow.ButcherButton);
            Assert.False(chooser.gameObject.activeSelf);
            Assert.Same(cow.Animal, festival.AnimalChosen);
            Assert.Equal("F_AnimalSpot_02", cow.Animal.Location.First.Name);
            Leave(run, bubble);

            // The road from the village leads to the town, where the cow stands in the pen, and
            // back.
            WalkThrough(run, new Vector3(0f, 0f, -60f), "Section_01");
            Assert.Equal(new Vector3(10f, 0f, 0f), Object.FindObjectsOfType<WalkingScript>().Single(w => w.Character == cow.Animal).transform.position);
            WalkThrough(run, new Vector3(0f, 0f, -20f), Scenes.FirstSection);

            // At two the grange is judged: the turnip (a crop, twice its 30), the bread (40) and
            // the fish (60) make the 150 that wins its coins.
            RunToTimeOfDay(run, 14 * 3600);
            bubble = TalkTo(run, festival.GrangeJudge.FullName);
            Assert.True(festival.GrangeReward);
            Assert.Equal("Your display wins the contest!", bubble.DialogText.text);
            Assert.Equal(250, Count(game, Coin));
            Leave(run, bubble);

            // The animal show's verdict, with its coins for a win: the cow was never petted, and
            // the judge reads that as the least love.
            bubble = TalkTo(run, festival.AnimalJudge.FullName);
            Assert.Empty(run.Thrown);
            Assert.True(festival.AnimalResults);
            bool won = bubble.DialogText.text == "Your display wins the contest!";
            Assert.True(won || bubble.DialogText.text == "Not enough to win this year.", bubble.DialogText.text);
            Assert.Equal(won ? 450 : 250, Count(game, Coin));
            Leave(run, bubble);

            // The wheel costs twenty-five coins, and pays what its section at rest shows.
            int coins = Count(game, Coin);
            bubble = TalkTo(run, "Agnes Bramble");
            Press(Choice(bubble, "Spin (25 coins)"));
            Assert.Equal(coins - 25, Count(game, Coin));
            SpinWheelDialog wheel = game.SpinWheelDialog;
            Assert.True(wheel.gameObject.activeSelf);
            run.RunUntil(() => !wheel.gameObject.activeSelf || run.Thrown.Count > 0, 100);
            Assert.Empty(run.Thrown);
            Assert.False(wheel.gameObject.activeSelf);
            float angle = wheel.Spinner.transform.rotation.eulerAngles.z;
            SpinWheelSection prize = wheel.Sections.FirstOrDefault(section => section.Min <= angle && angle <= section.Max);
            Assert.Equal(coins - 25 + (prize == null ? 0 : prize.ItemNum), Count(game, Coin));
            Leave(run, bubble);

            // The day after, the cow is back at its stall in the farm's barn, the player's like
            // any other: the butcher's list offers it again.
            NextMorning(run);
            Assert.Empty(run.Thrown);
            Assert.Equal("Section_02_Interior_AnimalBarn_01:" + game.BuildingInfos.Keys.Single().UId, cow.Animal.Location.Scene);
            Assert.Equal("Stall0", cow.Animal.Location.First.Name);
            Press(Choice(TalkTo(run, festival.AnimalJudge.FullName), "Dialog - Butcher"));
            run.RunFrames(1);
            Assert.Same(cow.Animal, Assert.Single(game.ButcherMenu.Panels).Animal);
        }
    }
}
