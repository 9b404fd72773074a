// The screens of menus, options and moving around, as their prefabs hold them: the map's areas and
// heads, the emote wheel's rings, the sleep overlay's slider, the chest's item box; and the scene
// objects of the sections' doors.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static partial class Scenes
{
    // The map's areas that the player can travel to: a name, the section and the place there,
    // and the outline on the map (the map's origin lies in the pond's), and its tags text (the
    // Square's holds the Milliner's door, so its tags tell the shop's hours: ShopHours' MapNum 1);
    // the Farm's is the farm's section, where one arrives through the village's door to it.
    private static readonly (string Name, string Scene, string Location, Vector2 At, string Tags)[] MapAreas =
    {
        ("Pond", FirstSection, "Pond", new Vector2(0f, 0f), ""),
        ("Square", FirstSection, "Square", new Vector2(60f, 40f), "Square Tags"),
        ("Farm", "Section_02", "Section_00_Transition", new Vector2(85f, -60f), ""),
    };
    // The map's image, the view it scrolls in and its backdrop hold the whole map.
    private static readonly Vector2 MapSize = new Vector2(200f, 200f);

    private static void BuildContentZoom(ContentZoom map)
    {
        map.MapInfos = MapAreas.Select(area =>
        {
            // The area's image lies on it, where the area is placed.
            RectTransform rect = View<RectTransform>(area.Name + "Area", map.ImageRect);
            Image image = View<Image>("Image", rect);
            rect.position = new Vector3(area.At.x, area.At.y, 0f);
            return new MapInfo
            {
                Name = area.Name,
                Tags = area.Tags,
                Description = "",
                FastTravel = true,
                Scene = area.Scene,
                Location = area.Location,
                Rect = rect,
                Image = image,
                Polygon = new[] { new Vector2(-10, -10), new Vector2(-10, 10), new Vector2(10, 10), new Vector2(10, -10) },
            };
        }).ToArray();
        map.ScrollRect.content = map.ImageRect;
        map.ImageRect.sizeDelta = MapSize;
        map.ScrollRect.viewport.sizeDelta = MapSize;
        map.ParentRect.sizeDelta = MapSize;
        // The map's button is the selectable that the pad selects, so submit presses it; it takes
        // no move (the stick moves the map's cursor).
        Object.DestroyImmediate(map.Selectable.gameObject);
        map.Selectable = map.ThisButton;
        map.ThisButton.navigation = new Navigation { mode = Navigation.Mode.Explicit };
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
        wheel.Radius = 100f;
    }

    // The overlay's slider counts half hours, up to a day.
    private static void BuildSleepOverlay(SleepOverlay overlay)
    {
        overlay.Slider.maxValue = 48;
        Menu(overlay, overlay.SleepButton, overlay.Slider, overlay.DawnButton, overlay.RestedButton, overlay.CancelButtons[0]);
    }

    // The closed sign: its close.
    private static void BuildShopHoursOverlay(ShopHoursOverlay sign)
    {
        Menu(sign, sign.CancelButtons[0]);
    }

    // A chest's item boxes are made from the item box prefab, in a grid on each side (the chest's
    // left, the bag's right); its sort dropdowns offer the sorts.
    private static void BuildChestScreen(ChestScreen screen)
    {
        screen.ItemButtonPrefab = PrefabView<ItemBox>("ItemBox", box => Hovering(box)).gameObject;
        Lays(screen.BuyableItems.transform, -900f, 400f, 5);
        Lays(screen.SellableItems.transform, 500f, 400f, 5);
        Options(screen.SortDropdownLeft, SortOptions);
        Options(screen.SortDropdownRight, SortOptions);
        // Between the two grids: each side's sort, the chest's name, and its buttons below.
        Grid(-200f, 300f, 3, screen.SortDropdownLeft, screen.ChestName, screen.SortDropdownRight);
        Grid(-200f, 200f, 5, screen.RenameButton, screen.GiveEqualButton, screen.TakeAllButton, screen.TakeEqualButton, screen.IceButton);
        Backdrop(screen);
    }

    // A sort dropdown's options: the first rests (the dropdown goes back to it after a sort), the
    // others sort by tag, freshness, name and id.
    private static readonly string[] SortOptions = { "Sort", "Tag", "Freshness", "Alpha", "Id" };

    // The bag's player page: its column of worn clothes (hat, top, bottom, shoes), its two
    // columns of skill buttons.
    private static void BuildPlayerTab(PlayerTab tab)
    {
        tab.ClothingColumn = Views<Button>("Clothing", tab.transform, 4);
        tab.SkillsOne = Views<Button>("SkillOne", tab.transform, 4);
        tab.SkillsTwo = Views<Button>("SkillTwo", tab.transform, 4);
        // Left of the bag: the clothes and the two skill columns, the lantern with its book beside
        // it and its second button below.
        Grid(-850f, 200f, 1, tab.ClothingColumn);
        Grid(-750f, 200f, 1, tab.SkillsOne);
        Grid(-650f, 200f, 1, tab.SkillsTwo);
        Grid(-850f, -200f, 2, tab.Lantern, tab.CollectionBook, tab.LanternSub);
        // The collection book's button opens the book.
        tab.CollectionBook.onClick.AddPersistentListener(sceneGame, typeof(GameData).GetMethod(nameof(GameData.OpenCollectionScreen)));
    }

    // The doors that a section holds as scene objects, each named as the game looks for it: the
    // place where the player arrives through it (SpawnPoint, a few steps inside), and the box
    // that takes the player who walks into it to the door's other side (deeper along z, the way
    // through it, than the player walks in a frame, and high enough to hold them where they stand
    // half their height above the ground, as after a walk by keys or the stick, and on it, as at
    // the end of a mouse walk).
    private static readonly (string Section, string Name, Vector3 At, string To, string ToLocation)[] Doors =
    {
        ("Section_04_Cave_Interior_Middle", "Section_04_Cave_Interior_Center_Transition", new Vector3(0f, 0f, -20f), FirstSection, "Cave_Entrance"),
        // The mine's way back to the village, behind the player who comes in at its entrance.
        ("Section_04_Cave_Interior_Center", "Section_00_Transition", new Vector3(0f, 0f, -6f), FirstSection, "Mine_Door"),
        ("Section_04", "Section_00_Transition", new Vector3(0f, 0f, -20f), FirstSection, "Start"),
        // The section that Unstuck (the graphics options) takes the player to.
        ("Section_03", "Section_00_Transition", new Vector3(0f, 0f, -20f), FirstSection, "Start"),
        // London, where the intro's tailor shop lets out: the way on to the village.
        ("Intro_London", "Section_00_Transition", new Vector3(0f, 0f, 10f), FirstSection, "Start"),
        (FirstSection, "Section_05_Special_Transition", new Vector3(-30f, 0f, 0f), "Section_05_Special", "Section_00_Transition"),
        ("Section_05_Special", "Section_00_Transition", new Vector3(0f, 0f, -20f), FirstSection, "Section_05_Special_Transition"),
        ("Section_05_Special", "Section_08_Limbo_Transition", new Vector3(10f, 0f, 10f), "Section_08_Limbo", "Section_05_Special_Transition"),
        ("Section_08_Limbo", "Section_05_Special_Transition", new Vector3(0f, 0f, -20f), "Section_05_Special", "Section_08_Limbo_Transition"),
        // The path to the forest field, where the Bake-Off is held, and back.
        (FirstSection, "Section_04_ForestField_Transition", new Vector3(45f, 0f, 0f), "Section_04_ForestField", "Section_00_Transition"),
        ("Section_04_ForestField", "Section_00_Transition", new Vector3(0f, 0f, -20f), FirstSection, "Section_04_ForestField_Transition"),
        // The road to the town (Section_01), where the lanterns are released and the animals
        // shown, and back.
        (FirstSection, "Section_01_Transition", new Vector3(0f, 0f, -60f), "Section_01", "Section_00_Transition"),
        ("Section_01", "Section_00_Transition", new Vector3(0f, 0f, -20f), FirstSection, "Section_01_Transition"),
        (FirstSection, "Section_05_Graveyard_Transition", new Vector3(-40f, 0f, 40f), "Section_05_Graveyard", "Section_00_Transition"),
        ("Section_05_Graveyard", "Section_00_Transition", new Vector3(0f, 0f, -10f), FirstSection, "Section_05_Graveyard_Transition"),
        ("Section_01_TownHall", "Section_00_Transition", new Vector3(0f, 0f, -4f), FirstSection, "Square"),
        ("Section_01_Milliner", "Section_01_Transition", new Vector3(0f, 0f, -3f), FirstSection, "Milliner_Door"),
        ("Section_03_TentInterior", "Section_00_Transition", new Vector3(0f, 0f, -4f), FirstSection, "Square"),
        // The farm's own section (its grid), and the way out of a shed or barn built there (the
        // game takes the player to the building's door outside).
        (FirstSection, "Section_02_Transition", new Vector3(-50f, 0f, -50f), "Section_02", "Section_00_Transition"),
        ("Section_02", "Section_00_Transition", new Vector3(30f, 0f, 10f), FirstSection, "Section_02_Transition"),
        ("Section_02_Shed_Interior", "Section_02_Transition", new Vector3(0f, 0f, -6f), "Section_02", ""),
        ("Section_02_Interior_AnimalBarn_01", "Section_02_Transition", new Vector3(0f, 0f, -6f), "Section_02", ""),
        ("Section_02_Interior_AnimalBarn_02", "Section_02_Transition", new Vector3(0f, 0f, -6f), "Section_02", ""),
    };

    private static void PlaceDoors(string section)
    {
        // The first section's start, where London's door and the others to it bring the player.
        if (section == FirstSection)
        {
            new GameObject("Start").transform.position = GameData.Instance._atlas.DestinationsBySceneAndName[section]["Start"].Position;
        }
        foreach (var door in Doors.Where(d => d.Section == section))
        {
            SceneObjects.Make<OnCollideChangeScene>(door.Name, null, change =>
            {
                change.transform.position = door.At;
                change.transform.localScale = new Vector3(1f, 3f, 2f);
                change.newScene = door.To;
                change.newLocation = door.ToLocation;
                change.SpawnPoint = new GameObject("SpawnPoint").transform;
                change.SpawnPoint.SetParent(change.transform);
                change.SpawnPoint.position = door.At + new Vector3(0f, 0f, 3f);
            });
        }
    }

    // The main menu's buttons beyond the saves: Options on both, Dress Up on the title screen, and
    // Quit to Title in the game's pause menu (the game's Game component quits). The options'
    // second sub-menu is the redeem overlay; it and the Yes/No dialog are hidden until opened.
    private static void BuildMainMenu(MainMenu menu)
    {
        Button quit = menu.QuitButton;
        MakeButton("Options", menu.ButtonListParent, menu.OptionsClick);
        if (menu.transform.parent == null)
        {
            MakeButton("Dress Up", menu.ButtonListParent, menu.DressUpClick);
        }
        else
        {
            MakeButton("Quit to Title", menu.ButtonListParent, () => UnityEngine.Object.FindObjectOfType<Game>().QuitToMainMenu());
        }
        quit.transform.SetAsLastSibling();
        // The buttons lie in a column, over the menu's backdrop, and the mute control (where each
        // one's left leads) left of them, at the screen's left edge clear of the options' pages: a
        // button whose MuteButton switches the music off and on.
        menu.Background.transform.SetSiblingIndex(0);
        int muteIndex = menu.MuteMusic.transform.GetSiblingIndex();
        Object.DestroyImmediate(menu.MuteMusic.gameObject);
        Button mute = View<Button>("MuteMusic", menu.transform);
        mute.onClick.AddListener(SceneObjects.Add<MuteButton>(mute.gameObject, m => m.MuteSymbol = View<Image>("MuteSymbol", mute.transform).gameObject).OnClick);
        mute.transform.SetSiblingIndex(muteIndex);
        mute.transform.localPosition = new Vector3(-850f, 0f, 0f);
        menu.MuteMusic = mute;
        foreach (Transform button in menu.ButtonListParent)
        {
            button.localPosition = new Vector3(0f, 330f - 110f * button.GetSiblingIndex(), 0f);
        }
        // The menu's own options, not one of the scene's tabbed menus (one made under the menu
        // when its fields were filled is that one).
        if (!menu.OptionsMenu || menu.OptionsMenu.transform.parent != menu.transform)
            menu.OptionsMenu = View<TabbedMenu>("OptionsMenu", menu.transform);
        menu.OptionsMenu.SubMenus[1] = menu.RedeemOverlay.gameObject;
        menu.RedeemOverlay.gameObject.SetActive(false);
        menu.YesNoDialog.gameObject.SetActive(false);
    }

    // The options: the gameplay, graphics, audio and controls pages. The gameplay page's credits
    // and the redeem overlay open over them.
    private static void BuildOptionsTabs(TabbedMenu menu)
    {
        GameplayMenu gameplay = HiddenView<GameplayMenu>("GameplayPage", menu.transform);
        GraphicsMenu graphics = HiddenView<GraphicsMenu>("GraphicsPage", menu.transform);
        OptionsMenu audio = HiddenView<OptionsMenu>("AudioPage", menu.transform);
        ControlsMenu controls = HiddenView<ControlsMenu>("ControlsPage", menu.transform);
        menu.Tabs = new[] { gameplay.gameObject, graphics.gameObject, audio.gameObject, controls.gameObject };
        audio.Graphics = graphics.gameObject;
        gameplay.Credits.SetActive(false);
        menu.SubMenus = new[] { gameplay.Credits, null };
    }

    // A page of a menu, whole and hidden until its tab opens it.
    private static T HiddenView<T>(string name, Transform parent) where T : Component
    {
        GameObject page = new GameObject(name);
        page.SetActive(false);
        page.AddComponent<RectTransform>();
        page.transform.SetParent(parent);
        T view = page.AddComponent<T>();
        SceneObjects.FillDefaults(view);
        return Whole(view);
    }

    // The audio page: the volume sliders (the master and sound effect ones from 0 to 100, for
    // their step of 5), then the music switch and the graphics button, each a row of its list.
    private static void BuildOptionsMenu(OptionsMenu options)
    {
        foreach (Slider slider in new Slider[] { options.MasterSlider, options.MusicSlider, options.SoundEffectSlider, options.AmbientSlider })
        {
            slider.transform.SetParent(options.ButtonListParent);
        }
        options.MasterSlider.maxValue = 100f;
        options.SoundEffectSlider.maxValue = 100f;
        MakeButton("Music", options.ButtonListParent, options.MusicClick);
        MakeButton("Graphics", options.ButtonListParent, options.GraphicsClick);
        options.LeftColumn = new Selectable[] { options.MasterSlider, options.MusicSlider };
        options.RightColumn = new Selectable[] { options.SoundEffectSlider, options.AmbientSlider };
        // The sliders in their two columns, the music switch and the graphics button below.
        Grid(-300f, 200f, 2, options.MasterSlider, options.SoundEffectSlider, options.MusicSlider, options.AmbientSlider);
        Grid(-300f, 0f, 2, options.ButtonListParent.Cast<Transform>().Skip(4).ToArray());
    }

    // The graphics page: each choice list with its options, and its two columns.
    private static void BuildGraphicsMenu(GraphicsMenu graphics)
    {
        Options(graphics.SnowDropdown, "High", "Low", "Off");
        Options(graphics.WaterDropdown, "High", "Low");
        Options(graphics.AntiAliasingDropdown, "Off", "FXAA", "SMAA");
        Options(graphics.SwitchBoostDropdown, "Off", "On");
        graphics.CaveBrightness.maxValue = 10f;
        MakeButton("Apply", graphics.ButtonListParent, graphics.ApplyClicked);
        MakeButton("Back", graphics.ButtonListParent, graphics.BackClicked);
        MakeButton("Unstuck", graphics.ButtonListParent, graphics.UnstuckClicked);
        graphics.LeftColumn = new Selectable[] { graphics.ModeDropdown, graphics.ResolutionDropdown, graphics.VSyncDropdown };
        graphics.RightColumn = new Selectable[] { graphics.CaveBrightness, graphics.SnowDropdown, graphics.WaterDropdown, graphics.AntiAliasingDropdown };
        Columns(-700f, graphics.LeftColumn, graphics.RightColumn, graphics.ButtonListParent.Cast<Transform>().ToArray());
    }

    // The gameplay page: each choice list with its options (in the order the code maps them),
    // and its three columns (the right one no longer than the left one and a row).
    private static void BuildGameplayMenu(GameplayMenu gameplay)
    {
        Options(gameplay.Clock24Dropdown, "12-hour", "24-hour");
        // Fishing: the reeling game, or (2) a bite answered in time is a catch.
        Options(gameplay.FishingDropdown, "Normal", "Easy", "Automatic");
        Options(gameplay.LanguageDropdown, "English");
        Options(gameplay.AgingDropdown, "Fast", "Normal", "Slow", "Off");
        Options(gameplay.TaxesDropdown, "On", "Off");
        Options(gameplay.PlayerAgingDropdown, "On", "Off");
        Options(gameplay.HungerDropdown, "On", "Off");
        Options(gameplay.EnergyDropdown, "On", "Off");
        Options(gameplay.DiseasesDropdown, "On", "NPCs only", "Off");
        Options(gameplay.ToolDurabilityDropdown, "On", "Off");
        Options(gameplay.ItemDecayDropdown, "On", "Off");
        Options(gameplay.VisiblePregnancyDropdown, "Off", "Family only", "All");
        Options(gameplay.BackerContentDropdown, "On", "Off");
        Options(gameplay.PetMenuDropdown, "On", "Off");
        Options(gameplay.SmallpoxVisibleDropdown, "On", "Off");
        gameplay.RedeemCode.transform.SetParent(gameplay.RedeemCodeParent.transform);
        MakeButton("Close", gameplay.Credits.transform, gameplay.CreditsClose);
        gameplay.TopLeftColumn = new Selectable[] { gameplay.Clock24Dropdown, gameplay.FishingDropdown, gameplay.LanguageDropdown };
        gameplay.LeftColumn = new Selectable[] { gameplay.AgingDropdown, gameplay.PlayerAgingDropdown, gameplay.HungerDropdown, gameplay.EnergyDropdown, gameplay.DiseasesDropdown, gameplay.ToolDurabilityDropdown, gameplay.CreditsButton };
        gameplay.RightColumn = new Selectable[] { gameplay.TaxesDropdown, gameplay.ItemDecayDropdown, gameplay.VisiblePregnancyDropdown, gameplay.BackerContentDropdown, gameplay.PetMenuDropdown, gameplay.SmallpoxVisibleDropdown, gameplay.RedeemCode };
        Columns(-700f, gameplay.TopLeftColumn, gameplay.LeftColumn, gameplay.RightColumn);
    }

    // An options page's columns side by side below its tabs, from this place, two boxes apart (a
    // dropdown's label is long).
    private static void Columns(float x, params Component[][] columns)
    {
        for (int i = 0; i < columns.Length; i++)
        {
            Grid(x + i * 2f * BoxSize, 200f, 1, columns[i]);
        }
    }

    private static void Options(TMP_Dropdown2 dropdown, params string[] texts)
    {
        dropdown.options = texts.Select(text => new TMP_Dropdown2.OptionData(text)).ToList();
    }

    // The game's input actions asset: each action's default bindings, keyboard and gamepad (a
    // composite's parts after it).
    private static void LoadControls(PlayerInput input)
    {
        JObject controls = JObject.Parse(Addressables.LoadAssetAsync<TextAsset>("Assets/Input/Controls.json").WaitForCompletion().text);
        InputAction.CompositeSyntax composite = default;
        foreach (JToken binding in controls["maps"].SelectMany(m => m["bindings"]))
        {
            InputAction action = input.actions.FindAction((string)binding["action"]);
            if ((bool?)binding["isComposite"] == true)
                composite = action.AddCompositeBinding((string)binding["path"]);
            else if ((bool?)binding["isPartOfComposite"] == true)
                composite.With((string)binding["name"], (string)binding["path"], (string)binding["groups"]);
            else
                action.AddBinding((string)binding["path"], (string)binding["groups"]);
        }
    }

    // The controls page: a row for each rebindable action (two keyboard keys and a pad button);
    // the other actions (the walk, the hotbar's keys, the modifiers, the UI's submit, cancel and
    // close) are not on it.
    private static void BuildControlsMenu(ControlsMenu controls)
    {
        controls.Infos = new[] { "Interact", "Inventory", "Family", "Quests", "OpenMap", "OpenEmoteWheel", "OpenMainMenu" }.Select(action => new RebindButtonInfo
        {
            ControlStringId = "Controls - " + action,
            Parameters = new string[0],
            ActionKeyboard0 = action,
            IndexKeyboard0 = 0,
            ActionKeyboard1 = action,
            IndexKeyboard1 = 1,
            ActionGamepad = action,
            IndexGamepad = 0,
        }).ToArray();
        controls.ResetBindingsButton.transform.SetParent(controls.transform);
        // Reset Bindings left of the tabs, the rows in a column below it.
        Grid(-600f, 300f, 1, controls.ResetBindingsButton);
        Lays(controls.ButtonListParent, 0f, 200f);
    }

    // A controls row: the action's name, then each binding's key with its rebind, clear and reset
    // buttons, side by side.
    private static void BuildRebindControl(RebindControl row)
    {
        Grid(-600f, 0f, 13, row.Title, row.ButtonKeyboard0Text, row.ButtonKeyboard0Rebind, row.ButtonKeyboard0Clear, row.ButtonKeyboard0Reset,
            row.ButtonKeyboard1Text, row.ButtonKeyboard1Rebind, row.ButtonKeyboard1Clear, row.ButtonKeyboard1Reset, row.ButtonGamepadText, row.ButtonGamepadRebind, row.ButtonGamepadClear, row.ButtonGamepadReset);
    }
}
