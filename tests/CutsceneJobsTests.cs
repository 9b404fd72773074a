using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static JobSteps;

// Dialog cutscenes, played on a new game: the mine door takes the player into the cave, which
// plays its "OldMan" cutscene the first time. The game stands still while its lines show; each click closes a line, and after the
// last one (or a skip) the game runs on.
[Collection("Engine")]
public class CutsceneJobsTests
{
    private const string Cave = "Section_04_Cave_Interior_Center";
    // The mine door among the game's transition doors.
    private const long MineDoor = 224;

    // The player clicks the mine door; returns the cutscene's first bubble once it shows.
    private static SpeechBubble2 EnterTheCave(GameRun run)
    {
        GameData game = run.Game;
        Interactable door = Object.FindObjectsOfType<Interactable>().Single(i => i.Data.BaseId == MineDoor);
        Player().OnInteractableClick(door, (HoverPlotData)null);
        run.RunUntil(() => (Object.FindObjectOfType<SpeechBubble2>() != null && !game.Fading) || run.Thrown.Count > 0, 900);
        Assert.Empty(run.Thrown);
        Assert.Equal(Cave, SceneManager.GetActiveScene().name);
        Assert.Equal(CutsceneMode.TOTAL, game.CutsceneMode);
        Assert.Equal("OldMan", game.CurrentCutscene.DialogCutscene.name);
        return Object.FindObjectOfType<SpeechBubble2>();
    }

    // A click (the Interact key) shows the whole line, the next one closes it.
    private static void ClickThrough(GameRun run, SpeechBubble2 bubble)
    {
        Press("Interact");
        run.RunFrames(1);
        Assert.False(bubble.Talking);
        Press("Interact");
        run.RunFrames(2);
    }

    [Fact]
    public void TheOldMansCutscenePlaysItsLinesOneClickAtATimeAndTheGameRunsOnAfterIt()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            SpeechBubble2 bubble = EnterTheCave(run);

            Assert.Same(game.PlayerCharacter, bubble.Character);
            Assert.Equal("The old fisher said his cave goes deeper than the mine.", bubble.DialogText.text);
            Assert.All(game.HUD, hud => Assert.False(hud.activeSelf));
            long frozen = game.CurrentSimulation.CurrentTime.CurrentTime;
            run.RunFrames(30);
            Assert.Equal(frozen, game.CurrentSimulation.CurrentTime.CurrentTime);
            Assert.Same(bubble, Object.FindObjectOfType<SpeechBubble2>());

            // The player's face changes between the lines, and the same bubble says the next one.
            ClickThrough(run, bubble);
            Assert.Equal(3, game.CurrentCutscene.Animation[game.PlayerCharacter].FaceState);
            Assert.Same(bubble, Object.FindObjectOfType<SpeechBubble2>());
            Assert.Equal("Hello? Is anyone down here?", bubble.DialogText.text);
            Assert.Equal(CutsceneMode.TOTAL, game.CutsceneMode);

            ClickThrough(run, bubble);
            Assert.Empty(run.Thrown);
            Assert.Equal(CutsceneMode.NONE, game.CutsceneMode);
            Assert.Null(Object.FindObjectOfType<SpeechBubble2>());
            Assert.Contains(Cave, game.PlayedCutscenes);
            Assert.All(game.HUD, hud => Assert.True(hud.activeSelf));
            Assert.Equal(game.SpeedMultiplier, Time.timeScale);
            run.RunFrames(30);
            Assert.True(game.CurrentSimulation.CurrentTime.CurrentTime > frozen);
        }
    }

    [Fact]
    public void HoldingTheSkipKeyEndsTheCutscene()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            EnterTheCave(run);
            long frozen = game.CurrentSimulation.CurrentTime.CurrentTime;

            GameInputManager.Instance.PlayerInput.actions["SkipCutscene"].Trigger(1f);
            run.RunFrames(2);
            GameInputManager.Instance.PlayerInput.actions["SkipCutscene"].Trigger(0f);

            Assert.Empty(run.Thrown);
            Assert.Equal(CutsceneMode.NONE, game.CutsceneMode);
            Assert.Null(Object.FindObjectOfType<SpeechBubble2>());
            Assert.Contains(Cave, game.PlayedCutscenes);
            run.RunFrames(30);
            Assert.True(game.CurrentSimulation.CurrentTime.CurrentTime > frozen);
        }
    }
}
