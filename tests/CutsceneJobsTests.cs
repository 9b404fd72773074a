
using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using Xunit;
using static JobSteps;

// Dialog cutscenes, played on a new game: the mine door takes the player into the cave, which
// plays its "OldMan" cutscene (the old man who lives there speaks) the first time. The game stands still while its lines show; each
// click closes a line, and after the last one (or a skip) the game runs on; the way out behind the
// entrance takes the player back to the mine door. And a villager's queued
// move (GameData.NextMove) starts when its time comes.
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
        run.RunFrames(1);
        Interactable door = WorldObject(MineDoor);
        Click(door);
        run.RunUntil(() => (Object.FindObjectOfType<SpeechBubble2>() != null && !game.Fading) || run.Thrown.Count > 0, 900);
        Assert.Empty(run.Thrown);
        Assert.Equal(Cave, SceneManager.GetActiveScene().name);
        Assert.Equal(CutsceneMode.TOTAL, game.CutsceneMode);
        Assert.Equal("OldMan", game.CurrentCutscene.DialogCutscene.name);
        return Object.FindObjectOfType<SpeechBubble2>();
    }

    // The player closes the line once it is shown: a new bubble with its Close button (it then
    // says goodbye), and with a click (the Interact key) once it closes.
    internal static void CloseTheLine(GameRun run, SpeechBubble2 bubble)
    {
        run.RunUntil(() => !bubble.Talking, 100);
        if (bubble.CloseButton.gameObject.activeInHierarchy)
        {
            Press(bubble.CloseButton);
            run.RunUntil(() => !bubble.Talking, 100);
        }
        Press("<Keyboard>/e");
        run.RunFrames(2);
    }

    [Fact]
    public void TheOldMansCutscenePlaysItsLinesOneClickAtATimeAndTheGameRunsOnAfterIt()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            SpeechBubble2 bubble = EnterTheCave(run);

            Character oldMan = Villager("Abel Stone");
            Assert.Same(oldMan, bubble.Character);
            Assert.Equal("Few come this deep into the mine. Mind the dark, young farmer.", bubble.DialogText.text);
            long frozen = game.CurrentSimulation.CurrentTime.CurrentTime;
            run.RunFrames(30);
            Assert.Equal(frozen, game.CurrentSimulation.CurrentTime.CurrentTime);
            Assert.Same(bubble, Object.FindObjectOfType<SpeechBubble2>());

            // His face changes between the lines, and the same bubble says the next one.
            CloseTheLine(run, bubble);
            Assert.Equal(3, game.CurrentCutscene.Animation[oldMan].FaceState);
            Assert.Same(bubble, Object.FindObjectOfType<SpeechBubble2>());
            Assert.Equal("Come back when you have a lantern, and I will show you the old shafts.", bubble.DialogText.text);
            Assert.Equal(CutsceneMode.TOTAL, game.CutsceneMode);

            CloseTheLine(run, bubble);
            Assert.Empty(run.Thrown);
            Assert.Equal(CutsceneMode.NONE, game.CutsceneMode);
            Assert.Null(Object.FindObjectOfType<SpeechBubble2>());
            Assert.Contains(Cave, game.PlayedCutscenes);
            Assert.Equal(game.SpeedMultiplier, Time.timeScale);
            run.RunFrames(30);
            Assert.True(game.CurrentSimulation.CurrentTime.CurrentTime > frozen);

            // The mine's way out, behind the entrance, takes the player back to its door.
            WalkThrough(run, new Vector3(0f, 0f, -6f), Scenes.FirstSection);
            Vector3 mineDoor = game._atlas.DestinationsBySceneAndName[Scenes.FirstSection]["Mine_Door"].Position;
            Assert.True(Vector3.Distance(mineDoor, Player().transform.position) < 2f);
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

            InputSystem.SetControl("<Keyboard>/f", 1f);
            run.RunFrames(2);
            InputSystem.SetControl("<Keyboard>/f", 0f);

            // F, the family tab's key too, opens nothing as it skips.
            Assert.Empty(run.Thrown);
            Assert.Equal(CutsceneMode.NONE, game.CutsceneMode);
            Assert.False(game.MenuOpen);
            Assert.Null(Object.FindObjectOfType<SpeechBubble2>());
            Assert.Contains(Cave, game.PlayedCutscenes);
            run.RunFrames(30);
            Assert.True(game.CurrentSimulation.CurrentTime.CurrentTime > frozen);
        }
    }

    // The new game holds Pip Wren's next move (to the inn's table, for his breakfast, or for his
    // supper on some of the days the schedule draws): when its time comes he walks there, the
    // table's slot is his current one and the move after it is queued.
    [Fact]
    public void AVillagerWalksToTheirNextScheduledPlaceWhenItsTimeComes()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Character pip = Villager("Pip Wren");
            UnityDestination table = game._atlas.DestinationsBySceneAndName[Scenes.FirstSection]["Inn_Table"];
            long due = game.NextMove[pip].Item1;
            Assert.Same(table, game.NextMove[pip].Item2);
            Assert.True(due > game.CurrentSimulation.CurrentTime.CurrentTime);

            run.RunUntil(() => game.CurrentSimulation.CurrentTime.CurrentTime >= due || run.Thrown.Count > 0, 4000);
            run.RunFrames(1);
            Assert.Empty(run.Thrown);
            Assert.Same(BaseTask.Move, pip.CurrentTask.BaseTask);
            Assert.Same(table, pip.CurrentTask.Destination);
            Assert.Equal("Inn_Table", game.CurrentSlot[pip].Location);
            Assert.True(game.NextMove[pip].Item1 > due);
            Assert.Contains(game.NextMove[pip].Item2, game.ReservedLocations);

            run.RunUntil(() => (pip.Location.First == table && !pip.Location.Traveling) || run.Thrown.Count > 0, 300);
            Assert.Empty(run.Thrown);
            Assert.Same(table, pip.Location.First);
            Vector3 at = GameObject.Find("Pip Wren").transform.position;
            Assert.True(new Vector2(at.x - table.Position.x, at.z - table.Position.z).magnitude < 1f, "Pip at " + at);
        }
    }
}
