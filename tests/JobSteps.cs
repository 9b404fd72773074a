using System;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

// The steps the job tests take on a running game as the player takes them (clicking objects and
// villagers, pressing buttons and keys, waiting for the night), what they give and count, and the
// bare GameData that the character tests run on.
public static class JobSteps
{
    // A GameData with no game around it, holding the simulation, for tests that run characters
    // on their own: the engine starts afresh, the GameData's object stays inactive (none of its
    // scene work runs), and the string tables are empty (a missing string is shown as its id).
    public static void PlaceGameData(Simulation simulation)
    {
        EngineLoop.Reset();
        GameObject holder = new GameObject("Game");
        holder.SetActive(false);
        GameData.Instance = holder.AddComponent<GameData>();
        GameData.Instance.CurrentSimulation = simulation;
        if (StringTables.AllStringTables == null)
        {
            StringTables.AllStringTables = new LoadedStringTables();
        }
    }

    public static PlayerScript Player()
    {
        return UnityEngine.Object.FindObjectOfType<PlayerScript>();
    }

    public static Character Villager(string name)
    {
        return GameObject.Find(name).GetComponent<WalkingScript>().Character;
    }

    // The world object of this kind that the game spawned in the player's section.
    public static Interactable WorldObject(long baseId)
    {
        Interactable found = UnityEngine.Object.FindObjectsOfType<Interactable>().FirstOrDefault(i => i.Data != null && i.Data.BaseId == baseId);
        Assert.True(found != null, "No world object " + baseId);
        return found;
    }

    // The player takes up the mouse and clicks the object (first walking until it shows clear of
    // the HUD): walks to it, and on arrival the object's action runs.
    public static void Click(GameRun run, Interactable interactable, Func<bool> opened)
    {
        UseMouse(run, interactable.transform.position);
        WalkUntilShown(run, () => interactable.transform.position);
        Click(interactable);
        run.RunUntil(() => opened() || run.Thrown.Count > 0, 300);
        Assert.Empty(run.Thrown);
        Assert.True(opened());
        run.RunFrames(1);
    }

    // The player clicks the object with the mouse and takes up the pad on the way to it: what opens
    // on arrival opens to the pad.
    public static void ClickThenUsePad(GameRun run, Interactable interactable, Func<bool> opened)
    {
        WalkUntilShown(run, () => interactable.transform.position);
        Click(interactable);
        run.RunFrames(1);
        UsePad(run);
        Assert.False(opened());
        run.RunUntil(() => opened() || run.Thrown.Count > 0, 300);
        Assert.Empty(run.Thrown);
        Assert.True(opened());
        run.RunFrames(1);
    }

    // The player clicks the object where it shows: where no one (a spouse lying in a bed, a
    // villager walking past a door) is in the way of the mouse's ray, once one walking past it
    // has gone by.
    public static void ClickWhereItShows(GameRun run, Interactable interactable)
    {
        Vector3[] asides = new[] { Vector3.zero, Vector3.left, Vector3.right, Vector3.forward, Vector3.back }.Select(way => way * 0.6f).ToArray();
        bool Clear(Vector3 way) => !Physics.RaycastAll(HideBlocking.CurrentCamera.ScreenPointToRay(HideBlocking.CurrentCamera.WorldToScreenPoint(interactable.transform.position + way))).Any(hit => hit.collider.GetComponentInParent<WalkingScript>() != null);
        run.RunUntil(() => asides.Any(Clear) || run.Thrown.Count > 0, 300);
        Click(interactable, asides.First(Clear));
    }

    // The player rests the mouse on this place in the section, as the camera shows it.
    public static void PointAt(Vector3 position)
    {
        InputSystem.MovePointer(HideBlocking.CurrentCamera.WorldToScreenPoint(position));
    }

    // The player points the mouse at the object (or this far aside on it) and clicks: the UI input
    // module gives the click to the object's own pointer handler.
    public static void Click(Interactable interactable, Vector3 aside = default)
    {
        PointAt(interactable.transform.position + aside);
        InputSystem.PressControl("<Mouse>/leftButton");
    }

    // The player rests the mouse on the part (the centre of its rect, as the canvas's camera shows
    // it) and clicks its left button (or the one given): the UI input module takes the press and
    // the release.
    public static void MouseClick(GameRun run, Component part, string button = "<Mouse>/leftButton")
    {
        RectTransform rect = (RectTransform)part.transform;
        InputSystem.MovePointer(RectTransformUtility.WorldToScreenPoint(UnityEngine.Object.FindObjectOfType<Canvas>().worldCamera, rect.TransformPoint(rect.rect.center)));
        run.RunFrames(1);
        InputSystem.SetControl(button, 1f);
        run.RunFrames(1);
        InputSystem.SetControl(button, 0f);
        run.RunFrames(1);
    }

    // The player points the mouse at the villager or animal and clicks: the UI input module gives
    // the click to the character's own pointer handler (its NPCTrigger).
    public static void Click(WalkingScript character)
    {
        PointAt(character.transform.position);
        InputSystem.PressControl("<Mouse>/leftButton");
    }

    // The player points the mouse at this place on the ground and clicks (the left button, or the
    // one given): the UI input module gives the click to the ground's pointer handler, and a left
    // click walks the player there.
    public static void ClickGround(Vector3 at, PointerEventData.InputButton button = PointerEventData.InputButton.Left)
    {
        PointAt(at);
        InputSystem.PressControl(button == PointerEventData.InputButton.Left ? "<Mouse>/leftButton" : "<Mouse>/rightButton");
    }

    // The player walks toward the place, clicking the ground a few steps on at a time (where the
    // mouse's ray meets the ground alone, not an object that a click would go to), until it shows
    // on the screen clear of the HUD.
    public static void WalkUntilShown(GameRun run, Func<Vector3> place)
    {
        for (int step = 0; step < 20 && !Shown(place()); step++)
        {
            Vector3 from = Player().transform.position;
            Vector3 way = Vector3.Scale(place() - from, new Vector3(1f, 0f, 1f));
            Vector3[] steps = new[] { 5f, 4f, 3f, 2f, 1f }.Select(length => from + way.normalized * Mathf.Min(way.magnitude, length)).ToArray();
            Vector3 to = steps.FirstOrDefault(at => Physics.RaycastAll(HideBlocking.CurrentCamera.ScreenPointToRay(HideBlocking.CurrentCamera.WorldToScreenPoint(at))).All(hit => hit.collider is TerrainCollider), steps[0]);
            ClickGround(to);
            run.RunUntil(() => Vector3.Distance(Player().transform.position, to) < 0.5f || Shown(place()) || run.Thrown.Count > 0, 100);
        }
    }

    private static bool Shown(Vector3 place)
    {
        Vector3 at = HideBlocking.CurrentCamera.WorldToScreenPoint(place);
        return at.x > 100f && at.x < Screen.width - 100f && at.y > 200f && at.y < Screen.height - 150f;
    }

    // The player clicks the villager (once the game takes clicks: it ignores them while a speech
    // bubble shows and a moment after), walks up and the speech bubble opens with its choices.
    // The click is given to the villager's own pointer handler (its NPCTrigger) as the engine
    // gives it.
    public static SpeechBubble2 TalkTo(GameRun run, string name)
    {
        // Where the villager is not in the scene at that moment (seen in a few runs, cause not
        // yet known), the player waits for them.
        run.RunUntil(() => GameObject.Find(name) != null || run.Thrown.Count > 0, 600);
        Assert.True(GameObject.Find(name) != null, name + " is not in the scene");
        WalkingScript villager = GameObject.Find(name).GetComponent<WalkingScript>();
        run.RunUntil(() => !Player().DisallowInput(), 100);
        PointAt(villager.transform.position);
        villager.GetComponent<NPCTrigger>().OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, pointerPress = villager.gameObject });
        run.RunUntil(() => UnityEngine.Object.FindObjectOfType<SpeechBubble2>() != null || run.Thrown.Count > 0, 3000);
        run.RunFrames(1);
        SpeechBubble2 bubble = UnityEngine.Object.FindObjectOfType<SpeechBubble2>();
        Assert.NotNull(bubble);
        Assert.Same(villager.Character, bubble.Character);
        return bubble;
    }

    // The choice the speech bubble shows with this label (a key of the UI strings reads as its text).
    public static Button Choice(SpeechBubble2 bubble, string label)
    {
        label = GameData.GetLocalizedUIString(label);
        foreach (Transform child in bubble.ButtonList)
        {
            if (child.gameObject.activeSelf && child.GetComponentInChildren<TextMeshProUGUI>().text == label)
            {
                return child.GetComponent<Button>();
            }
        }
        throw new InvalidOperationException("No choice " + label);
    }

    // A list row of a quest screen or the mailbox, by its title.
    public static Button QuestRow(Transform list, string title)
    {
        return list.Cast<Transform>().Select(row => row.GetComponent<Button>()).Single(row => row.GetComponentsInChildren<TextMeshProUGUI>().Any(text => text.text == title));
    }

    // The mouse's press selects the button (as the engine's does), and its click runs it.
    public static void Press(Button button)
    {
        Assert.True(button.interactable, button.gameObject.name + " is greyed out");
        button.OnPointerDown(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
        button.onClick.Invoke();
    }

    // The mouse's press selects the control and its click works it: a dropdown opens its list, an
    // item of the list is chosen.
    public static void Click(Selectable control)
    {
        PointerEventData click = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
        control.OnPointerDown(click);
        ((IPointerClickHandler)control).OnPointerClick(click);
    }

    // The pad's d-pad and stick ways, as the UI's moves take them.
    public static readonly Vector2 Right = new Vector2(1f, 0f);
    public static readonly Vector2 Left = new Vector2(-1f, 0f);
    public static readonly Vector2 Up = new Vector2(0f, 1f);
    public static readonly Vector2 Down = new Vector2(0f, -1f);

    // The pad's d-pad pressed this way, held for the frame that a press takes and let go: the UI's
    // move goes to the selected object, which passes the selection on along its navigation.
    public static void PadMove(Vector2 direction)
    {
        string control = "<Gamepad>/dpad/" + (direction.x > 0f ? "right" : direction.x < 0f ? "left" : direction.y > 0f ? "up" : "down");
        InputSystem.SetControl(control, 1f);
        EngineLoop.RunFrame(Program.FrameTime);
        InputSystem.SetControl(control, 0f);
    }

    // The items of the dropdown's open list, in order.
    public static Toggle[] ListItems(TMP_Dropdown2 dropdown)
    {
        return dropdown.GetComponentsInChildren<Toggle>();
    }

    public static Toggle ListItem(TMP_Dropdown2 dropdown, string text)
    {
        return ListItems(dropdown).Single(item => item.GetComponentInChildren<TMP_Text>().text == text);
    }

    // A click on a list's row, through the event trigger that its prefab wires.
    public static void ClickRow(Component row)
    {
        row.GetComponent<EventTrigger>().OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
    }

    // A key or pad button pressed ("<Keyboard>/i"), as the player's device gives it.
    public static void Press(string control)
    {
        InputSystem.PressControl(control);
    }

    public static void RunToNextDay(GameRun run)
    {
        long today = run.Game.CurrentSimulation.CurrentTime.GetTotalDay();
        run.RunUntil(() => run.Game.CurrentSimulation.CurrentTime.GetTotalDay() > today || run.Thrown.Count > 0, 6000);
    }

    // The night passes (asleep or awake) and the player is up the next morning.
    public static void NextMorning(GameRun run)
    {
        RunToNextDay(run);
        run.RunUntil(() => !run.Game.Sleeping || run.Thrown.Count > 0, 3000);
    }

    // The player goes to bed at ten and sleeps until dawn.
    public static void SleepTheNight(GameRun run)
    {
        GameData game = run.Game;
        run.RunUntil(() => game.CurrentSimulation.CurrentTime.GetTimeOfDay() >= 22 * 3600 || run.Thrown.Count > 0, 6000);
        Interactable bed = UnityEngine.Object.FindObjectsOfType<Interactable>().Single(i => i.Data.BaseId == 9001 && i.Data.Entity.EntityState.Owner == game.PlayerCharacter);
        WalkUntilShown(run, () => bed.transform.position);
        ClickWhereItShows(run, bed);
        run.RunUntil(() => game.SleepOverlay.gameObject.activeSelf || run.Thrown.Count > 0, 300);
        Assert.True(game.SleepOverlay.gameObject.activeSelf);
        run.RunFrames(1);
        Press(game.SleepOverlay.DawnButton);
        Press(game.SleepOverlay.SleepButton);
        NextMorning(run);
        run.RunFrames(2);
    }

    // The player turns hunger and taxes off in the pause menu's gameplay options, as one who lets
    // many days pass without eating or paying the mayor must (else they starve on the fifth day,
    // or lose the game when a tax falls due).
    public static void TurnHungerOff(GameRun run)
    {
        run.RunUntil(() => !run.Game.NeedScheduleCalculate, 100);
        Program.TurnHungerAndTaxesOff(run.Game, (done, frames, eachFrame) =>
        {
            run.RunUntil(done, frames);
            return frames;
        });
        Assert.True(run.Game.HungerOff);
        Assert.True(run.Game.TaxesOff);
        Assert.False(run.Game.MenuOpen);
    }

    // The player turns illness off in the pause menu's gameplay options, as one whose errand
    // would be upset by a cold (a test that must find the player well on a given day).
    public static void TurnIllnessOff(GameRun run)
    {
        GameplayOptions(run, gameplay => gameplay.DiseasesDropdown.value = 2);
        Assert.Equal(DiseasesMode.OFF, run.Game.DiseasesMode);
        Assert.False(run.Game.MenuOpen);
    }

    // Escape opens the pause menu, Options its gameplay tab, where the player makes these
    // choices; the options close and Escape goes back to the game.
    public static void GameplayOptions(GameRun run, Action<GameplayMenu> choose)
    {
        run.RunUntil(() => !run.Game.NeedScheduleCalculate, 100);
        Press("<Keyboard>/escape");
        run.RunFrames(1);
        MainMenu menu = run.Game.MainMenu;
        Scenes.Press(menu.ButtonListParent, "Options");
        run.RunFrames(1);
        Press(menu.OptionsMenu.TabButtons[0]);
        run.RunFrames(2);
        choose(menu.OptionsMenu.Tabs[0].GetComponent<GameplayMenu>());
        Press(menu.OptionsMenu.CloseButtons[0]);
        run.RunFrames(1);
        Press("<Keyboard>/escape");
        run.RunFrames(1);
    }

    public static void Give(GameData game, long itemId, int count)
    {
        game.AddToPlayerInventory(new Tuple<StaticItem, int>(new StaticItem(BaseItem.AllItemsById[itemId]), count));
    }

    // As above, then waits until the bag's boxes show the item: they follow the inventory once
    // the day's schedule is ready.
    public static void Give(GameRun run, long itemId, int count)
    {
        Give(run.Game, itemId, count);
        run.RunUntil(() => run.Game.InventorySlots.Any(slot => slot.Any(stack => stack.Item1.BaseItem.Id == itemId)), 200);
    }

    public static int Count(GameData game, long itemId)
    {
        return game.PlayerCharacter.Inventory.Where(kvp => kvp.Key.BaseItem.Id == itemId).Sum(kvp => kvp.Value);
    }

    public static int Count(Dictionary<StaticItem, int> inventory, BaseItem item)
    {
        return inventory.Where(kvp => kvp.Key.BaseItem == item).Sum(kvp => kvp.Value);
    }

    // The player picks a hotbar box by its number key, then takes the pad again and presses its A
    // on the tile in front of them; the task runs until it is done.
    public static void Work(GameRun run, string key, Func<bool> done)
    {
        Press(key);
        run.RunFrames(1);
        UsePad(run);
        InputSystem.PressControl("<Gamepad>/buttonSouth");
        run.RunUntil(() => run.Game.PlayerCharacter.CurrentTask != null || run.Thrown.Count > 0, 100);
        Assert.NotNull(run.Game.PlayerCharacter.CurrentTask);
        run.RunUntil(() => run.Game.PlayerCharacter.CurrentTask == null || run.Thrown.Count > 0, 200);
        Assert.Empty(run.Thrown);
        Assert.True(done());
    }

    // The player's cow, in the barn that the new game's farm holds: the player walks to the farm
    // and in through the barn's door, and finds the cow there.
    public static WalkingScript Cow(GameRun run, out Character cow)
    {
        GameData game = run.Game;
        cow = game.CurrentSimulation.Characters.Single(c => c.Type == AnimalType.COW && c.Owner == game.PlayerCharacter);
        Character own = cow;
        WalkThrough(run, new Vector3(-50f, 0f, -50f), "Section_02");
        EnterBarn(run, game.BuildingInfos.Keys.Single(e => game.BuildingInfos[e].Animals != null && game.BuildingInfos[e].Animals.Contains(own)));
        return UnityEngine.Object.FindObjectsOfType<WalkingScript>().Single(w => w.Character == own);
    }

    // On the farm, the player clicks this barn's door and is in its interior.
    public static void EnterBarn(GameRun run, Entity barn)
    {
        Interactable door = UnityEngine.Object.FindObjectsOfType<Interactable>().Single(i => i.Data != null && i.Data.Entity != null && i.Data.Entity.Parent == barn);
        Click(run, door, () => Loaded(run, "Section_02_Interior_AnimalBarn_01"));
        Assert.Equal("Section_02_Interior_AnimalBarn_01:" + barn.UId, run.Game._atlas.CurrentScene);
    }

    // The player takes up the mouse from the pad: moves it onto this place, and the game sees the
    // mouse in use.
    public static void UseMouse(GameRun run, Vector3 at)
    {
        PointAt(at);
        run.RunUntil(() => !GameInputManager.GamepadActive, 100);
    }

    // The player picks up the pad and presses one of its buttons (X, which acts only at a fish's
    // bite): the game sees the pad in use, and on the farm's grid the tile aimed at lies in front
    // of the player.
    public static void UsePad(GameRun run)
    {
        InputSystem.PressControl("<Gamepad>/buttonWest");
        run.RunUntil(() => GameInputManager.GamepadActive, 100);
    }

    // The player walks up to the animal (within reach of its spots) and clicks it, with the mouse.
    public static void ClickAnimal(GameRun run, WalkingScript animal)
    {
        PlayerScript player = Player();
        Vector3 near = animal.transform.position + new Vector3(-2f, 0f, 0f);
        UseMouse(run, near);
        ClickGround(near);
        run.RunUntil(() => Vector3.Distance(player.transform.position, near) < 0.5f || run.Thrown.Count > 0, 300);
        Click(animal);
    }

    // The player brings the wood and coins, and the sawmill worker builds: her Build choice opens
    // the building menu, the building's panel on the build page is paid from the bag, and the
    // building is placed on the farm's grid.
    public static Entity Build(GameRun run, long building, int wood, int coins)
    {
        Give(run, 9511, wood);
        Give(run, GameData.Coin.BaseItem.Id, coins);
        return Build(run, building);
    }

    public static Entity Build(GameRun run, long building)
    {
        GameData game = run.Game;
        // The farm's own buildings (its barn) stand already.
        Entity[] standing = game.BuildingInfos.Keys.ToArray();
        Press(Choice(TalkTo(run, "Ivy Birch"), "Dialog - Build"));
        run.RunFrames(1);
        BuildingsTab page = game.BuildingMenu.Tabs[0].GetComponent<BuildingsTab>();
        Press(page.Content.GetComponentsInChildren<BuildingPanel>().Single(p => p.Blueprint.ProductId == building).BuildButton);
        Assert.False(game.BuildingMenu.gameObject.activeSelf);
        Place(run);
        // Back in the village, she says it is done.
        CloseBubble(run);
        return game.BuildingInfos.Keys.Single(e => e.EntityState.Base.Id == building && !e.MarkedForDelete && !standing.Contains(e));
    }

    // The farm's grid opens for placing (the player's pad in use): the player walks with the
    // stick tilted this way a moment, if at all; the building goes on the tiles before the player
    // (by the mouse's click, or the pad's A), and the player is back in the first section.
    public static void Place(GameRun run, Vector2 tilt = default, bool padA = false)
    {
        GameData game = run.Game;
        UsePad(run);
        run.RunUntil(() => Loaded(run, "Section_02") || run.Thrown.Count > 0, 300);
        Assert.Empty(run.Thrown);
        Assert.Equal(CutsceneMode.PLACEMENT, game.CutsceneMode);
        // The player stands on the grid once the frame after the load has run.
        run.RunFrames(2);
        if (tilt != Vector2.zero)
        {
            InputSystem.SetControl("<Gamepad>/leftStick", tilt);
            run.RunFrames(2);
            InputSystem.SetControl("<Gamepad>/leftStick", Vector2.zero);
            run.RunFrames(1);
        }
        // The player comes onto the grid where they stood before, maybe at its edge; while the
        // highlight shows that the building does not fit there, they walk on toward the middle.
        for (int step = 0; step < 60 && !FitsBeforePlayer(game); step++)
        {
            InputSystem.SetControl("<Gamepad>/leftStick", new Vector2(Player().transform.position.x > 10f ? 1f : -1f, 0f));
            run.RunFrames(1);
            InputSystem.SetControl("<Gamepad>/leftStick", Vector2.zero);
            run.RunFrames(1);
        }
        if (padA)
        {
            Press("<Gamepad>/buttonSouth");
        }
        else
        {
            Player().OnClick(new PointerEventData(EventSystem.current));
        }
        run.RunUntil(() => Loaded(run, Scenes.FirstSection) && game.CutsceneMode == CutsceneMode.NONE || run.Thrown.Count > 0, 300);
        Assert.Empty(run.Thrown);
    }

    // The placing building fits the tiles before the player, as the click places it.
    private static bool FitsBeforePlayer(GameData game)
    {
        HoverPlotData hover = Highlighter.FindHoverPlot(false, false);
        return hover != null && game.CanPlaceable(BaseEntity.BaseEntityById[long.Parse(game.GetEquippedItem().BaseItem.Values["EntityId"])], hover.Plot, hover.Z, hover.X, 0);
    }

    // The player closes the speech bubble that is open (or opens this frame).
    public static void CloseBubble(GameRun run)
    {
        run.RunUntil(() => UnityEngine.Object.FindObjectOfType<SpeechBubble2>() != null, 100);
        run.RunFrames(1);
        Press(UnityEngine.Object.FindObjectOfType<SpeechBubble2>().CloseButton);
        run.RunUntil(() => UnityEngine.Object.FindObjectOfType<SpeechBubble2>() == null, 100);
        run.RunFrames(1);
    }

    // The player walks into the door at this place and comes out in the section.
    public static void WalkThrough(GameRun run, Vector3 door, string section)
    {
        ClickGround(door);
        run.RunUntil(() => (UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == section && !run.Game.UnloadingScene && !run.Game.Fading) || run.Thrown.Count > 0, 900);
        Assert.Empty(run.Thrown);
        Assert.Equal(section, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    public static bool Loaded(GameRun run, string section)
    {
        return UnityEngine.SceneManagement.SceneManager.GetSceneByName(section).isLoaded && !run.Game.UnloadingScene && !run.Game.Fading;
    }

    // The game is saved from the pause menu and that save loaded back: a new game data holds it,
    // in the first section or the one given. The load list shows the newest save first.
    public static void SaveAndLoad(GameRun run, string section = Scenes.FirstSection)
    {
        GameData game = run.Game;
        run.RunUntil(() => !game.NeedScheduleCalculate, 100);
        Press("<Keyboard>/escape");
        run.RunFrames(1);
        MainMenu menu = game.MainMenu;
        Scenes.Press(menu.ButtonListParent, "Save");
        Scenes.Press(menu.SaveWindow.transform, "Save");
        Scenes.Press(menu.ButtonListParent, "Load");
        ClickRow(menu.LoadSaveList.GetComponentsInChildren<SaveSelect>().First());
        Scenes.Press(menu.LoadWindow.transform, "Load");
        run.RunUntil(() => GameData.Instance != null && GameData.Instance != game && Loaded(run, section) || run.Thrown.Count > 0, 1000);
        Assert.Empty(run.Thrown);
    }
}
