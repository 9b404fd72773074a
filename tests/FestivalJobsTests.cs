using System.Linq;
using UnityEngine;
using Xunit;
using static JobSteps;

// Group G (festivals), each reached by letting the calendar run to its day in a new game, and
// played with clicks, keys and items from data/.
[Collection("Engine")]
public class FestivalJobsTests
{
    // Lets the days pass until the day of the year.
    private static void RunToDayOfYear(GameRun run, long day)
    {
        while (run.Game.CurrentSimulation.CurrentTime.GetDayOfYear() < day && run.Thrown.Count == 0)
        {
            RunToNextDay(run);
        }
        Assert.Empty(run.Thrown);
    }

    private static void RunToTimeOfDay(GameRun run, long timeOfDay)
    {
        run.RunUntil(() => run.Game.CurrentSimulation.CurrentTime.GetTimeOfDay() >= timeOfDay || run.Thrown.Count > 0, 6000);
        Assert.Empty(run.Thrown);
    }

    // Holding the skip key ends the cutscene.
    private static void SkipCutscene(GameRun run)
    {
        GameInputManager.Instance.PlayerInput.actions["SkipCutscene"].Trigger(1f);
        run.RunFrames(2);
        GameInputManager.Instance.PlayerInput.actions["SkipCutscene"].Trigger(0f);
        run.RunFrames(1);
        Assert.Empty(run.Thrown);
        Assert.Equal(CutsceneMode.NONE, run.Game.CutsceneMode);
    }

    [Fact]
    public void FishingDayIsAnnouncedByMailTheDayBeforeAndThePlayerWhoSignsUpAtTheBoardFromEightIsTakenToThePartyAtFour()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            TurnHungerOff(run);
            RunToDayOfYear(run, 11);
            Assert.Contains(game.Mail, mail => mail.MailType == MailType.FISHING);

            RunToNextDay(run);
            Assert.Equal("FishingDay", game.IsHoliday());
            // The fisherman leads the day.
            Assert.Equal("Edgar", game.FishingData.Director.GivenName);

            // Before eight the board only says that sign-up has not opened.
            Interactable board = WorldObject(31);
            Click(run, board, () => game.AlertDialog.gameObject.activeSelf);
            Press(game.AlertDialog.YesButton);
            Assert.False(game.AlertDialog.gameObject.activeSelf);
            Assert.False(game.FishingData.Accepted);

            RunToTimeOfDay(run, 8 * 3600);
            Click(run, board, () => game.YesNoDialog.gameObject.activeSelf);
            Press(game.YesNoDialog.YesButton);
            Assert.True(game.FishingData.Accepted);
            Assert.Equal(0L, game.FishingData.Credits);
            Assert.False(game.MenuOpen);

            // At four the fishing ends and the player is taken to the party.
            RunToTimeOfDay(run, 16 * 3600);
            run.RunUntil(() => (game.FishingData.Teleported && !game.UnloadingScene && !game.Fading) || run.Thrown.Count > 0, 300);
            Assert.Empty(run.Thrown);
            Assert.True(game.FishingData.Teleported);
            Assert.True(Vector3.Distance(Player().transform.position, new Vector3(-16, 0, -36)) < 2f, "The player is at " + Player().transform.position);

            // There the director closes the day; the player skips the rest.
            Assert.Equal(CutsceneMode.TOTAL, game.CutsceneMode);
            Assert.Equal("FishingDayEnd", game.CurrentCutscene.DialogCutscene.name);
            SkipCutscene(run);
            Assert.True(game.FishingData.CutscenePlayed);

            // The board's rewards are bought with the credits; with none, none can be taken.
            board = WorldObject(31);
            Click(run, board, () => game.FishingBoard.gameObject.activeSelf);
            Assert.Equal(new[] { 9215L, 9214L }, game.FishingBoard.Items.Select(item => item.Data.Item));
            Assert.All(game.FishingBoard.Items, item => Assert.False(item.ItemBox.ThisButton.interactable));
            Assert.Equal("0", game.FishingBoard.TokenText.text);
            Press(game.FishingBoard.CloseButton);
            run.RunFrames(1);
            Assert.False(game.FishingBoard.gameObject.activeSelf);
            Assert.Empty(run.Thrown);
        }
    }
}
