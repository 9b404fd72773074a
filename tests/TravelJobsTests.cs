using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static JobSteps;

// Jobs B1 (travel between areas) and B2 (fast travel), played on a new game: the player clicks a
// door or walks into one, and the game fades out, unloads the section it leaves and loads the
// next one, where the player arrives at the door's spot.
[Collection("Engine")]
public class TravelJobsTests
{
    private const string Cave = "Section_04_Cave_Interior_Middle";
    // The cave entrance among the game's transition doors (its click asks for a light).
    private const long CaveDoor = 223;
    private static readonly BaseItem Lantern = new BaseItem { Id = 980301, Name = "Test Lantern", Tags = new List<string> { "Light" }, Values = new Dictionary<string, string>(), BaseStats = new Dictionary<string, long>() };

    // A door of the section the player is in (test entity kind 980301), a few steps away.
    private static Interactable PlaceDoor(GameRun run, long clickId)
    {
        BaseEntity baseEntity = JsonConvert.DeserializeObject<BaseEntity>("{\"Id\": 980301, \"Name\": \"Door\", \"Tags\": [], \"DefaultTaskId\": [], \"DefaultStatus\": {}, \"StatusRange\": {}, \"Deltas\": {}, \"ConditionalChanges\": [], \"Values\": {}, \"ChildEntities\": []}");
        Interactable interactable = Place(run, baseEntity, clickId, out _);
        run.RunFrames(1);
        return interactable;
    }

    private static bool Arrived(GameData game, string section)
    {
        return SceneManager.GetActiveScene().name == section && game._atlas.CurrentScene == section && !game.UnloadingScene && !game.Fading;
    }

    [Fact]
    public void WithALightTheCaveDoorTakesThePlayerIntoTheCaveAndItsExitLeadsBackToTheVillage()
    {
        try
        {
            using (GameRun run = GameRun.NewGame())
            {
                GameData game = run.Game;
                BaseItem.AllItemsById[Lantern.Id] = Lantern;
                game.AddToPlayerInventory(new Tuple<StaticItem, int>(new StaticItem(Lantern), 1));
                Interactable door = PlaceDoor(run, CaveDoor);
                long before = game.CurrentSimulation.CurrentTime.CurrentTime;

                Player().OnInteractableClick(door, (HoverPlotData)null);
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

                // The cave's way out: a door the player stands in, back to the village's square.
                GameObject exit = new GameObject("Section_00_Transition");
                exit.SetActive(false);
                exit.transform.position = Player().transform.position;
                OnCollideChangeScene change = exit.AddComponent<OnCollideChangeScene>();
                change.newScene = Scenes.FirstSection;
                change.newLocation = "Square";
                exit.SetActive(true);
                run.RunUntil(() => Arrived(game, Scenes.FirstSection) || run.Thrown.Count > 0, 600);

                Assert.Empty(run.Thrown);
                Assert.True(Arrived(game, Scenes.FirstSection));
                Assert.False(SceneManager.GetSceneByName(Cave).isLoaded);
                Vector3 square = game._atlas.DestinationsBySceneAndName[Scenes.FirstSection]["Square"].Position;
                Vector3 at = Player().transform.position;
                Assert.True(new Vector2(at.x - square.x, at.z - square.z).magnitude < 0.5f, "player at " + at);
                Assert.True(UnityEngine.Object.FindObjectsOfType<WalkingScript>().Length > 1);
            }
        }
        finally
        {
            BaseEntity.BaseEntityById.Remove(980301);
            BaseItem.AllItemsById.Remove(Lantern.Id);
        }
    }

    [Fact]
    public void WithoutALightTheCaveDoorOnlyShowsTheCaveAlert()
    {
        try
        {
            using (GameRun run = GameRun.NewGame())
            {
                GameData game = run.Game;
                Fill(game.AlertDialog);
                Interactable door = PlaceDoor(run, CaveDoor);

                Player().OnInteractableClick(door, (HoverPlotData)null);
                run.RunUntil(() => game.AlertDialog.gameObject.activeSelf || run.Thrown.Count > 0, 300);
                run.RunFrames(60);

                Assert.Empty(run.Thrown);
                Assert.True(game.AlertDialog.gameObject.activeSelf);
                Assert.Equal("Cave Alert", game.AlertDialog.DialogText.text);
                Assert.False(game.UnloadingScene);
                Assert.Equal(Scenes.FirstSection, SceneManager.GetActiveScene().name);
                Assert.False(SceneManager.GetSceneByName(Cave).isLoaded);
                Assert.True(door);
            }
        }
        finally
        {
            BaseEntity.BaseEntityById.Remove(980301);
        }
    }

    // The map tab as its prefab holds it, opened, with one fast-travel area (the pond) whose
    // outline holds the point under the resting mouse (the map's origin); then the map is clicked.
    private static void ClickThePondOnTheMap(GameRun run, GameData game)
    {
        Fill(game.YesNoDialog);
        Fill(game.AlertDialog);
        Fill(game.TabbedMenu);
        ContentZoom map = game.Map;
        map.Parent = game.TabbedMenu;
        Fill(map);
        Fill(map.MapInfoHover);
        map.Heads = new List<CharacterSpriteReferencesFlat> { map.HeadPrefab };
        RectTransform area = SceneObjects.Make<RectTransform>("PondArea", map.transform);
        map.MapInfos = new[]
        {
            new MapInfo { Name = "Pond", FastTravel = true, Scene = Scenes.FirstSection, Location = "Pond", Rect = area, Image = SceneObjects.Make<UnityEngine.UI.Image>("PondImage", area), Polygon = new[] { new Vector2(-10, -10), new Vector2(-10, 10), new Vector2(10, 10), new Vector2(10, -10) } }
        };
        game.OpenTabbedMenu(4);
        run.RunFrames(1);
        map.ThisButton.onClick.Invoke();
        run.RunFrames(1);
        game.CloseTabbedMenu();
    }

    [Fact]
    public void ClickingThePondOnTheMapTakesThePlayerThereOnceTheyAgreeToTheTrip()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Vector3 pond = game._atlas.DestinationsBySceneAndName[Scenes.FirstSection]["Pond"].Position;

            ClickThePondOnTheMap(run, game);
            Assert.Empty(run.Thrown);
            Assert.True(game.YesNoDialog.gameObject.activeSelf);
            game.YesNoDialog.YesButton.onClick.Invoke();
            Assert.True(game.UnloadingScene);
            run.RunUntil(() => Arrived(game, Scenes.FirstSection) || run.Thrown.Count > 0, 600);

            Assert.Empty(run.Thrown);
            Assert.True(Arrived(game, Scenes.FirstSection));
            Vector3 at = Player().transform.position;
            Assert.True(new Vector2(at.x - pond.x, at.z - pond.z).magnitude < 0.5f, "player at " + at);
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

            ClickThePondOnTheMap(run, game);
            Assert.Empty(run.Thrown);
            Assert.True(game.AlertDialog.gameObject.activeSelf);
            Assert.False(game.YesNoDialog.gameObject.activeSelf);
            game.AlertDialog.YesButton.onClick.Invoke();

            game.PlayerCharacter.Conditions.Clear();
            ClickThePondOnTheMap(run, game);
            Assert.True(game.YesNoDialog.gameObject.activeSelf);
            game.YesNoDialog.NoButton.onClick.Invoke();
            run.RunFrames(60);

            Assert.Empty(run.Thrown);
            Assert.False(game.UnloadingScene);
            Assert.Equal(start, Player().transform.position);
        }
    }
}
