using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static JobSteps;

// Travel between areas and fast travel, played on a new game: the player clicks a
// door or walks into one, and the game fades out, unloads the section it leaves and loads the
// next one, where the player arrives at the door's spot.
[Collection("Engine")]
public class TravelJobsTests
{
    private const string Cave = "Section_04_Cave_Interior_Middle";
    // The cave entrance among the game's transition doors (its click asks for a light).
    private const long CaveDoor = 223;
    private const long Lantern = 2525;
    private const long MillinerDoor = 206;
    private const string Milliner = "Section_01_Milliner";

    private static bool Arrived(GameData game, string section)
    {
        return SceneManager.GetActiveScene().name == section && game._atlas.CurrentScene == section && !game.UnloadingScene && !game.Fading;
    }

    [Fact]
    public void WithALightTheCaveDoorTakesThePlayerIntoTheCaveAndItsExitLeadsBackToTheVillage()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Give(run, Lantern, 1);
            Interactable door = WorldObject(CaveDoor);
            long before = game.CurrentSimulation.CurrentTime.CurrentTime;

            Click(door);
            run.RunUntil(() => Arrived(game, Cave) || run.Thrown.Count > 0, 600);

            Assert.Empty(run.Thrown);
            Assert.True(Arrived(game, Cave));
            Assert.False(SceneManager.GetSceneByName(Scenes.FirstSection).isLoaded);
            // The village's door and villagers stayed behind: only the player walks here.
            Assert.Null(UnityEngine.Object.FindObjectOfType<Interactable>());
            Assert.Single(UnityEngine.Object.FindObjectsOfType<WalkingScript>());
            long inCave = game.CurrentSimulation.CurrentTime.CurrentTime;
            Assert.True(inCave > before);
            run.RunFrames(30);
            Assert.True(game.CurrentSimulation.CurrentTime.CurrentTime > inCave);

            // The cave's way out, where the player came in: a click on the ground there walks the
            // player into it, which leads back to the cave door in the village.
            Vector3 exit = GameObject.Find("Section_04_Cave_Interior_Center_Transition").transform.position;
            ClickGround(exit);
            run.RunUntil(() => Arrived(game, Scenes.FirstSection) || run.Thrown.Count > 0, 600);

            Assert.Empty(run.Thrown);
            Assert.True(Arrived(game, Scenes.FirstSection));
            Assert.False(SceneManager.GetSceneByName(Cave).isLoaded);
            Vector3 doorAt = game._atlas.DestinationsBySceneAndName[Scenes.FirstSection]["Cave_Entrance"].Position;
            Vector3 at = Player().transform.position;
            Assert.True(new Vector2(at.x - doorAt.x, at.z - doorAt.z).magnitude < 0.5f, "player at " + at);
            Assert.True(UnityEngine.Object.FindObjectsOfType<WalkingScript>().Length > 1);
        }
    }

    [Fact]
    public void WithoutALightTheCaveDoorOnlyShowsTheCaveAlert()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            run.RunFrames(1);
            Interactable door = WorldObject(CaveDoor);

            Click(run, door, () => game.AlertDialog.gameObject.activeSelf);
            run.RunFrames(60);

            Assert.Empty(run.Thrown);
            Assert.True(game.AlertDialog.gameObject.activeSelf);
            Assert.Equal("This way is not open yet.", game.AlertDialog.DialogText.text);
            Assert.False(game.UnloadingScene);
            Assert.Equal(Scenes.FirstSection, SceneManager.GetActiveScene().name);
            Assert.False(SceneManager.GetSceneByName(Cave).isLoaded);
        }
    }

    // The Milliner keeps its tailor's hours: at night its door shows the closed sign with its
    // hours and leaves the player outside; by day it lets them in.
    [Fact]
    public void AtNightTheMillinersDoorShowsItsHoursAndByDayLetsThePlayerIn()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            FestivalJobsTests.RunToTimeOfDay(run, 20 * 3600);
            Interactable door = WorldObject(MillinerDoor);
            Click(run, door, () => game.ShopHoursOverlay.gameObject.activeSelf);
            run.RunFrames(60);
            Assert.Equal("The Milliner", game.ShopHoursOverlay.ShopName.text);
            Assert.Equal("Open every day from 9:00 AM to 5:00 PM", game.ShopHoursOverlay.ShopHours.text);
            Assert.Equal(Scenes.FirstSection, SceneManager.GetActiveScene().name);
            Assert.False(SceneManager.GetSceneByName(Milliner).isLoaded);
            Press(game.ShopHoursOverlay.CancelButtons[0]);
            run.RunFrames(1);
            Assert.False(game.ShopHoursOverlay.gameObject.activeSelf);

            RunToNextDay(run);
            FestivalJobsTests.RunToTimeOfDay(run, 10 * 3600);
            Click(run, door, () => Arrived(game, Milliner));
            Assert.Empty(run.Thrown);
        }
    }

    // A door walked up to takes the player in as its click does: the stick held up into the
    // Milliner's door in its hours, and W into the farm barn's door; the wall stops the player in
    // front of each door.
    [Fact]
    public void HoldingTheStickUpIntoTheMillinersDoorInItsHoursAndWIntoTheBarnsDoorTakesThePlayerIn()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            FestivalJobsTests.RunToTimeOfDay(run, 10 * 3600);
            WalkInto(run, game, WorldObject(MillinerDoor), "<Gamepad>/leftStick", () => Arrived(game, Milliner));
            WalkThrough(run, new Vector3(0f, 0f, -3f), Scenes.FirstSection);
            WalkThrough(run, new Vector3(-50f, 0f, -50f), "Section_02");
            Interactable barnDoor = UnityEngine.Object.FindObjectsOfType<Interactable>().Single(i => i.Data.BaseId == 226);
            WalkInto(run, game, barnDoor, "<Keyboard>/w", () => Loaded(run, "Section_02_Interior_AnimalBarn_01"));
        }
    }

    // The player walks by the mouse to a spot below the door on screen, then holds the control up
    // (in a player's frames, sixty a second) until the door opens.
    private static void WalkInto(GameRun run, GameData game, Interactable door, string control, Func<bool> entered)
    {
        Vector3 below = door.transform.position + new Vector3(0f, 0f, 3f);
        UseMouse(run, below);
        ClickGround(below);
        run.RunUntil(() => Vector3.Distance(Player().transform.position, below) < 0.5f || run.Thrown.Count > 0, 300);
        bool key = control.StartsWith("<Keyboard>");
        InputSystem.SetControl(control, key ? (object)1f : Up);
        for (int frame = 0; frame < 600 && !game.Fading; frame++)
        {
            EngineLoop.RunFrame(1f / 60f);
        }
        InputSystem.SetControl(control, key ? (object)0f : Vector2.zero);
        run.RunUntil(() => entered() || run.Thrown.Count > 0, 300);
        Assert.Empty(run.Thrown);
        Assert.True(entered(), "player at " + Player().transform.position);
    }

    // The map key opens the map tab (unless it shows already), the mouse points where the map
    // shows the area (or a spot off it by the offset) and the map is clicked.
    private static void ClickOnTheMap(GameRun run, GameData game, string area, Vector3 offset = default)
    {
        run.RunUntil(() => !game.NeedScheduleCalculate, 100);
        if (!game.Map.gameObject.activeInHierarchy)
        {
            Press("<Keyboard>/m");
            run.RunFrames(2);
        }
        Assert.True(game.Map.gameObject.activeInHierarchy);
        Vector3 at = game.Map.MapInfos.Single(info => info.Name == area).Rect.position + offset;
        InputSystem.MovePointer(RectTransformUtility.WorldToScreenPoint(game.UICamera, at));
        run.RunFrames(1);
        Press(game.Map.ThisButton);
        run.RunFrames(1);
    }

    // The new game's player stands by the Square: the map key opens the map, where the player's
    // head shows in the Square's area; walked to the pond, in the Pond's, and through the farm's
    // door, in the Farm's.
    [Fact]
    public void TheMapShowsThePlayersHeadInTheAreaWhereThePlayerIs()
    {
        using (GameRun run = GameRun.NewGame())
        {
            HeadShownIn(run, "Square");
            Vector3 pond = new Vector3(-21f, 0f, -38f);
            ClickGround(pond);
            run.RunUntil(() => Vector3.Distance(Player().transform.position, pond) < 0.5f, 300);
            HeadShownIn(run, "Pond");
            WalkThrough(run, new Vector3(-50f, 0f, -50f), "Section_02");
            HeadShownIn(run, "Farm");
            Assert.Empty(run.Thrown);
        }
    }

    // The map key opens the map, where the player's head shows in the area, and closes it again.
    private static void HeadShownIn(GameRun run, string area)
    {
        GameData game = run.Game;
        run.RunUntil(() => !game.NeedScheduleCalculate, 100);
        Press("<Keyboard>/m");
        run.RunFrames(2);
        Assert.True(game.Map.gameObject.activeInHierarchy);
        CharacterSpriteReferencesFlat head = game.Map.HeadsParent.GetComponentsInChildren<CharacterSpriteReferencesFlat>().Single(h => h.Character == game.PlayerCharacter);
        Assert.True(head.gameObject.activeSelf);
        MapInfo info = game.Map.MapInfos.Single(map => map.Name == area);
        Vector3 at = head.transform.position - info.Rect.position;
        Assert.True(PlayerScript.PointInPolygon(new Vector2(at.x / info.Rect.lossyScale.x, at.y / info.Rect.lossyScale.y), info.Polygon), "head at " + head.transform.position + " in " + area);
        Press("<Keyboard>/m");
        run.RunFrames(2);
        Assert.False(game.Map.gameObject.activeInHierarchy);
    }

    [Fact]
    public void ClickingTheSquareOnTheMapTakesThePlayerThereAtTheTimePromisedOnceTheyAgreeToTheTrip()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Vector3 square = game._atlas.DestinationsBySceneAndName[Scenes.FirstSection]["Square"].Position;

            // A click where the map shows no area does nothing.
            ClickOnTheMap(run, game, "Square", new Vector3(0f, -40f, 0f));
            Assert.False(game.YesNoDialog.gameObject.activeSelf);
            Assert.False(game.AlertDialog.gameObject.activeSelf);

            ClickOnTheMap(run, game, "Square");
            Assert.Empty(run.Thrown);
            // The hover over the Square, where the Milliner's door is, tells the shop's hours.
            Assert.Equal("The Milliner: 9:00 AM to 5:00 PM", game.Map.MapInfoHover.Tags.text);
            Assert.True(game.YesNoDialog.gameObject.activeSelf);
            Match promised = Regex.Match(game.YesNoDialog.DialogText.text, @"^Travel there\? You will arrive at (\d+):(\d\d)");
            Assert.True(promised.Success, game.YesNoDialog.DialogText.text);
            Press(game.YesNoDialog.YesButton);
            Assert.True(game.UnloadingScene);
            run.RunUntil(() => Arrived(game, Scenes.FirstSection) || run.Thrown.Count > 0, 600);

            Assert.Empty(run.Thrown);
            Assert.True(Arrived(game, Scenes.FirstSection));
            Vector3 at = Player().transform.position;
            Assert.True(new Vector2(at.x - square.x, at.z - square.z).magnitude < 0.5f, "player at " + at);
            // The trip took its time: the clock stands at the minute promised (a morning's).
            Assert.InRange(game.CurrentSimulation.CurrentTime.GetTimeOfDay() / 60 - (int.Parse(promised.Groups[1].Value) * 60 + int.Parse(promised.Groups[2].Value)), 0, 1);

            // The map still shows, and its key shuts it. With the pad, the key opens it again with
            // its cursor at the view's middle (on the pond) and the map selected; the left stick,
            // pushed up and then right, takes the cursor onto the Square, and submit on the
            // selection asks the trip there.
            Assert.True(game.Map.gameObject.activeInHierarchy);
            Press("<Keyboard>/m");
            run.RunFrames(1);
            Assert.False(game.Map.gameObject.activeInHierarchy);
            InputSystem.PressControl("<Gamepad>/buttonWest");
            run.RunUntil(() => GameInputManager.GamepadActive && !game.NeedScheduleCalculate, 100);
            Press("<Gamepad>/select");
            run.RunFrames(2);
            Assert.True(game.Map.gameObject.activeInHierarchy);
            InputSystem.SetControl("<Gamepad>/leftStick", Up * 0.8f);
            run.RunFrames(1);
            InputSystem.SetControl("<Gamepad>/leftStick", Right * 0.6f);
            run.RunUntil(() => game.Map.MapInfoHover.Title.text == "Square", 5);
            InputSystem.SetControl("<Gamepad>/leftStick", Vector2.zero);
            Assert.Equal("Square", game.Map.MapInfoHover.Title.text);
            InputSystem.PressControl("<Gamepad>/buttonSouth");
            run.RunFrames(1);
            Assert.True(game.YesNoDialog.gameObject.activeSelf);
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void ADrunkPlayerIsRefusedTheTripAndASoberOneWhoSaysNoStaysWhereTheyAre()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Vector3 start = Player().transform.position;
            game.PlayerCharacter.AddCondition(Condition.Drunk);

            ClickOnTheMap(run, game, "Square");
            Assert.Empty(run.Thrown);
            Assert.True(game.AlertDialog.gameObject.activeSelf);
            Assert.False(game.YesNoDialog.gameObject.activeSelf);
            Press(game.AlertDialog.YesButton);

            game.PlayerCharacter.Conditions.Clear();
            ClickOnTheMap(run, game, "Square");
            Assert.True(game.YesNoDialog.gameObject.activeSelf);
            Press(game.YesNoDialog.NoButton);
            run.RunFrames(60);

            Assert.Empty(run.Thrown);
            Assert.False(game.UnloadingScene);
            Assert.Equal(start, Player().transform.position);
        }
    }
}
