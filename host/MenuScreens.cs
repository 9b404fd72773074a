// The screens of menus, options and moving around, as their prefabs hold them: the map's areas and
// heads, the emote wheel's rings, the sleep overlay's slider, the chest's item box; and the scene
// objects of the sections' doors.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // The map's areas that the player can travel to: a name, the section and the place there,
    // and the outline on the map (the map's origin lies in the pond's).
    private static readonly (string Name, string Scene, string Location, Vector2 At)[] MapAreas =
    {
        ("Pond", FirstSection, "Pond", new Vector2(0f, 0f)),
        ("Square", FirstSection, "Square", new Vector2(60f, 40f)),
    };

    private static void BuildContentZoom(ContentZoom map)
    {
        map.MapInfos = MapAreas.Select(area =>
        {
            RectTransform rect = View<RectTransform>(area.Name + "Area", map.ImageRect);
            rect.position = new Vector3(area.At.x, area.At.y, 0f);
            return new MapInfo
            {
                Name = area.Name,
                Tags = "",
                Description = "",
                FastTravel = true,
                Scene = area.Scene,
                Location = area.Location,
                Rect = rect,
                Image = View<Image>("Image", rect),
                Polygon = new[] { new Vector2(-10, -10), new Vector2(-10, 10), new Vector2(10, 10), new Vector2(10, -10) },
            };
        }).ToArray();
        // One head waits in the pool; more are made from the head prefab.
        map.Heads = new List<CharacterSpriteReferencesFlat> { View<CharacterSpriteReferencesFlat>("Head", map.HeadsParent) };
    }

    // The emote wheel: the root ring leads to the faces (none, then each face state), the walk
    // styles (none and three walks) and the quick tasks.
    private static void BuildRadialMenu(RadialMenu wheel)
    {
        int faces = SceneObjects.Asset<FaceStates>("Assets/Config/FaceStates.json").All.Length;
        int[][] rings = { new[] { 0, 1, 2 }, Enumerable.Range(0, faces).ToArray(), new[] { 0, 1, 2, 3 }, new[] { 9107 } };
        string[] names = { "Root", "Faces", "Walks", "Tasks" };
        wheel.Infos = rings.Select((ids, ring) => new RadialMenuInfo
        {
            Name = names[ring],
            Menu = View<RectTransform>(names[ring], wheel.transform).gameObject,
            Pieces = ids.Select(id => new RadialMenuPiece { Id = id }).ToArray(),
            Bars = new Image[0],
            Icons = new Image[0],
        }).ToArray();
        wheel.CloseButtons = new[] { View<Button>("Close", wheel.transform) };
        wheel.Radius = 100f;
    }

    // The overlay's slider counts half hours, up to a day.
    private static void BuildSleepOverlay(SleepOverlay overlay)
    {
        overlay.Slider.maxValue = 48;
        overlay.CancelButtons = new[] { View<Button>("Cancel", overlay.transform) };
    }

    // A chest's item boxes are made from the item box prefab.
    private static void BuildChestScreen(ChestScreen screen)
    {
        screen.ItemButtonPrefab = PrefabView<ItemBox>("ItemBox").gameObject;
    }

    // The bag's player page: its column of worn clothes (hat, top, bottom, shoes) and its two
    // columns of skill buttons.
    private static void BuildPlayerTab(PlayerTab tab)
    {
        tab.ClothingColumn = Views<Button>("Clothing", tab.transform, 4);
        tab.SkillsOne = Views<Button>("SkillOne", tab.transform, 4);
        tab.SkillsTwo = Views<Button>("SkillTwo", tab.transform, 4);
    }

    // The doors that a section holds as scene objects, each named as the game looks for it: the
    // place where the player arrives through it (SpawnPoint, a few steps inside), and the box
    // that takes the player who walks into it to the door's other side.
    private static readonly (string Section, string Name, Vector3 At, string To, string ToLocation)[] Doors =
    {
        ("Section_04_Cave_Interior_Middle", "Section_04_Cave_Interior_Center_Transition", new Vector3(0f, 0f, -20f), FirstSection, "Cave_Entrance"),
    };

    private static void PlaceDoors(string section)
    {
        foreach (var door in Doors.Where(d => d.Section == section))
        {
            SceneObjects.Make<OnCollideChangeScene>(door.Name, null, change =>
            {
                change.transform.position = door.At;
                change.newScene = door.To;
                change.newLocation = door.ToLocation;
                change.SpawnPoint = new GameObject("SpawnPoint").transform;
                change.SpawnPoint.SetParent(change.transform);
                change.SpawnPoint.position = door.At + new Vector3(0f, 0f, 3f);
            });
        }
    }
}
