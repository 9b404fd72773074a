using System;
using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static JobSteps;

// The bag, hotbar and chest, sleep, the emote wheel and walking, played on a new game:
// keys through the game's input actions, the world objects that the game spawned from data
// through the player's click, screens through their buttons and boxes.
[Collection("Engine")]
public class MenuAndTravelJobsTests
{
    private const long Wheat = 9201;
    private const long Chest = 9400;
    private const long Bed = 9001;
    private const long Mailbox = 10308;
    private const long MillinerDoor = 206;
    private const long Bread = 9204;

    private static int SlotCount(System.Collections.Generic.List<Tuple<StaticItem, int>> slot)
    {
        return slot.Sum(stack => stack.Item2);
    }

    [Fact]
    public void TheInventoryKeyOpensTheBagWhereAStackIsSplitAndMovedAndANumberKeyEquipsIt()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            TabbedMenu menu = game.TabbedMenu;
            Give(run, Wheat, 5);
            Assert.Equal(5, SlotCount(game.InventorySlots[0]));

            Press("<Keyboard>/i");
            run.RunFrames(1);
            Assert.True(menu.gameObject.activeSelf);
            Assert.True(game.MenuOpen);
            ItemBox[] boxes = menu.Tabs[0].GetComponentsInChildren<ItemBox>().OrderBy(box => box.InventorySlot).ToArray();

            // A right click takes the larger half of the stack; a left click on an empty box puts
            // it down there. The bag still counts all five.
            boxes[0].OnPointerClick(false);
            Assert.Equal(3, SlotCount(game.CarriedItems));
            boxes[1].OnPointerClick(true);
            Assert.Empty(game.CarriedItems);
            Assert.Equal(2, SlotCount(game.InventorySlots[0]));
            Assert.Equal(3, SlotCount(game.InventorySlots[1]));
            Assert.Equal(5, Count(game, Wheat));

            // The trash can takes what is carried (by the mouse): two of the three moved.
            MouseClick(run, boxes[1], "<Mouse>/rightButton");
            MouseClick(run, menu.Tabs[0].GetComponentInChildren<TrashButton>());
            Assert.Empty(game.CarriedItems);
            Assert.Equal(3, Count(game, Wheat));

            // A click on the backdrop behind the bag drops what is carried before the player, as
            // an item drop.
            boxes[0].OnPointerClick(false);
            int carried = SlotCount(game.CarriedItems);
            Assert.InRange(carried, 1, 2);
            menu.GetComponentInChildren<TossButton>().OnPointerClick(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            Assert.Empty(game.CarriedItems);
            Assert.Equal(3 - carried, Count(game, Wheat));
            ItemDrop drop = UnityEngine.Object.FindObjectsOfType<ItemDrop>().Single();
            Assert.Equal(Wheat, drop.Items.Single().Item1.BaseItem.Id);
            Assert.Equal(carried, drop.Items.Single().Item2);

            Press("<Keyboard>/i");
            run.RunFrames(1);
            Assert.False(menu.gameObject.activeSelf);
            Assert.False(game.MenuOpen);

            // The pad's B, the bag's button, opens it too; B closes it, and opens nothing else.
            InputSystem.PressControl("<Gamepad>/buttonEast");
            run.RunFrames(1);
            Assert.True(menu.gameObject.activeSelf);
            InputSystem.PressControl("<Gamepad>/buttonEast");
            run.RunFrames(1);
            Assert.False(menu.gameObject.activeSelf);
            Assert.False(game.MainMenu.gameObject.activeSelf);
            Assert.False(game.MenuOpen);
            Assert.Equal(1f, Time.timeScale);

            // The mouse wheel steps the hotbar down to the bag's next row (empty), the pad's d-pad
            // up steps it back (the wheat, and the starting hoe and watering can).
            Press("<Mouse>/scroll/down");
            run.RunFrames(1);
            Assert.Equal(0, game.InventorySlots.Take(10).Sum(SlotCount));
            Press("<Gamepad>/dpad/up");
            run.RunFrames(1);
            Assert.Equal(3 - carried + 2, game.InventorySlots.Take(10).Sum(SlotCount));

            // Key 2 picks the second hotbar box.
            Press("<Keyboard>/2");
            run.RunFrames(1);
            Assert.Equal(1, game.EquippedItem);
            Assert.Equal(Wheat, game.GetEquippedItem().BaseItem.Id);

            // A left click on the hotbar's first box (whose press selects it) equips its slot; a
            // second click unequips it.
            ItemBox hotbarBox = game.Hotbar.GetComponentsInChildren<ItemBox>().Single(box => box.InventorySlot == 0);
            Assert.True(hotbarBox.gameObject.activeInHierarchy);
            hotbarBox.ThisButton.OnPointerDown(new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left });
            hotbarBox.OnPointerClick(true);
            Assert.Equal(0, game.EquippedItem);
            hotbarBox.OnPointerClick(true);
            Assert.Equal(-1, game.EquippedItem);

            // A click on the ground, which hits no UI, walks the player there; Esc then opens the
            // pause menu, and closes it.
            PlayerScript player = Player();
            Vector3 target = player.transform.position + new Vector3(4f, 0f, 0f);
            ClickGround(target);
            run.RunUntil(() => Vector3.Distance(player.transform.position, target) < 0.5f, 100);
            InputSystem.PressControl("<Keyboard>/escape");
            run.RunFrames(1);
            Assert.True(game.MainMenu.gameObject.activeSelf);
            InputSystem.PressControl("<Keyboard>/escape");
            run.RunFrames(1);
            Assert.False(game.MainMenu.gameObject.activeSelf);

            // Held, W walks the player up the screen as the camera shows it, and D to its right,
            // until let go; so does the pad's left stick, tilted up or right.
            foreach (var (control, way) in new[] { ("<Keyboard>/w", Up), ("<Keyboard>/d", Right), ("<Gamepad>/leftStick", Up), ("<Gamepad>/leftStick", Right) })
            {
                Vector3 from = player.transform.position;
                InputSystem.SetControl(control, control.StartsWith("<Keyboard>") ? (object)1f : way);
                run.RunFrames(3);
                InputSystem.SetControl(control, control.StartsWith("<Keyboard>") ? (object)0f : Vector2.zero);
                run.RunFrames(1);
                Vector2 moved = HideBlocking.CurrentCamera.WorldToScreenPoint(player.transform.position) - HideBlocking.CurrentCamera.WorldToScreenPoint(from);
                Assert.True(Vector2.Dot(moved, way) > 0.9f * moved.magnitude && moved.magnitude > 10f, control + " moved the player " + moved + " on screen");
            }

            // More kinds than a row holds all go into the bag, past its first row (which holds the
            // starting hoe and watering can).
            long[] kinds = { 9202, 9203, 9204, 9205, 9510, 9212, 9213, 9214, 9215, 9217, 9218 };
            foreach (long kind in kinds)
            {
                Give(run, kind, 1);
            }
            Press("<Keyboard>/i");
            run.RunFrames(1);
            Assert.All(kinds, kind => Assert.Contains(boxes, box => box.GetBaseItem() != null && box.GetBaseItem().Id == kind));
            Assert.All(kinds, kind => Assert.Equal(1, Count(game, kind)));

            // The sort dropdown's Alpha puts the bag's first row (the rows below are locked) in the
            // order of the items' names.
            ItemTab bag = menu.Tabs[0].GetComponentInChildren<ItemTab>();
            Click(bag.SortDropdown);
            Click(ListItem(bag.SortDropdown, "Alpha"));
            run.RunFrames(1);
            string[] names = game.InventorySlots.Take(10).Where(slot => slot.Count > 0).Select(slot => slot[0].Item1.BaseItem.GetDisplayName()).ToArray();
            Assert.Equal(names.OrderBy(name => name, StringComparer.CurrentCulture), names);
            Assert.Equal("Sort", bag.SortDropdown.captionText.text);

            // With Shift held, a click on a box moves its stack past the first row.
            BaseItem first = boxes[0].GetBaseItem();
            InputSystem.SetControl("<Keyboard>/shift", 1f);
            boxes[0].OnPointerClick(true);
            InputSystem.SetControl("<Keyboard>/shift", 0f);
            Assert.Empty(game.InventorySlots[0]);
            Assert.Contains(game.InventorySlots.Skip(10), slot => slot.Count > 0 && slot[0].Item1.BaseItem == first);

            // The pad's right trigger goes to the menu's next tab (the family), the left one back.
            InputSystem.PressControl("<Gamepad>/rightTrigger");
            run.RunFrames(1);
            Assert.True(menu.Tabs[1].activeSelf);
            InputSystem.PressControl("<Gamepad>/leftTrigger");
            run.RunFrames(1);
            Assert.True(menu.Tabs[0].activeSelf);
            Assert.Empty(run.Thrown);
        }
    }

    // With the bag opened by the HUD's menu button, the mouse picks the wheat's stack up from its
    // box and, frames later as a player clicks, puts it down whole on an empty box past the
    // hotbar; a right click there takes up the larger half, put down on another empty box.
    [Fact]
    public void TheMouseMovesAStackInTheBagPastTheHotbarAndSplitsIt()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            run.RunFrames(1);
            Give(run, Wheat, 7);
            int from = Array.FindIndex(game.InventorySlots, slot => slot.Any(stack => stack.Item1.BaseItem.Id == Wheat));
            MouseClick(run, game.Overlay.GetComponentInChildren<MenuButton>());
            ItemBox[] empty = game.TabbedMenu.Tabs[0].GetComponentsInChildren<ItemBox>()
                .Where(box => box.InventorySlot >= 10 && game.InventorySlots[box.InventorySlot].Count == 0).OrderBy(box => box.InventorySlot).ToArray();

            MouseClick(run, game.TabbedMenu.Tabs[0].GetComponentsInChildren<ItemBox>().Single(box => box.InventorySlot == from));
            Assert.Equal(7, SlotCount(game.CarriedItems));
            MouseClick(run, empty[0]);
            Assert.Empty(game.CarriedItems);
            Assert.Empty(game.InventorySlots[from]);
            Assert.Equal(7, SlotCount(game.InventorySlots[empty[0].InventorySlot]));

            MouseClick(run, empty[0], "<Mouse>/rightButton");
            Assert.Equal(4, SlotCount(game.CarriedItems));
            MouseClick(run, empty[1]);
            Assert.Empty(game.CarriedItems);
            Assert.Equal(3, SlotCount(game.InventorySlots[empty[0].InventorySlot]));
            Assert.Equal(4, SlotCount(game.InventorySlots[empty[1].InventorySlot]));
            Assert.Equal(7, Count(game, Wheat));
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void ClickingAChestOpensItWhereBoxesMoveStacksInAndOut()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            run.RunFrames(1);
            Interactable interactable = WorldObject(Chest);
            Entity chest = interactable.Data.Entity;
            ChestScreen screen = game.ChestScreen;
            Give(run, Wheat, 5);
            ClickThenUsePad(run, interactable, () => screen.gameObject.activeSelf);
            Assert.True(game.MenuOpen);
            Assert.Equal(0f, Time.timeScale);
            ItemBox chestBox = screen.BuyableItems.GetComponentsInChildren<ItemBox>().Single(box => box.InventorySlot == 0);

            // With the pad in use, the bag's first box is selected and A moves its whole stack
            // into the chest; a right click moves one item back.
            Assert.Same(screen.SellableItems.GetComponentsInChildren<ItemBox>().Single(box => box.InventorySlot == 0).gameObject, EventSystem.current.currentSelectedGameObject);
            InputSystem.PressControl("<Gamepad>/buttonSouth");
            Assert.Equal(5, SlotCount(chest.EntityState.Inventory[0].ToList()));
            Assert.Equal(0, Count(game, Wheat));
            Assert.Empty(game.InventorySlots[0]);
            chestBox.OnPointerClick(false);
            Assert.Equal(4, SlotCount(chest.EntityState.Inventory[0].ToList()));
            Assert.Equal(1, Count(game, Wheat));

            // Esc (the UI's cancel on the selected box, passed up to the chest) closes the chest,
            // and only that, and lets time run again.
            run.RunFrames(1);
            InputSystem.PressControl("<Keyboard>/escape");
            run.RunFrames(1);
            Assert.False(screen.gameObject.activeSelf);
            Assert.False(game.MainMenu.gameObject.activeSelf);
            Assert.False(game.MenuOpen);
            Assert.Equal(1f, Time.timeScale);

            // Opened again, Take All clicked with the mouse: Esc closes the chest through the
            // game's close step (the clicked button has no cancel of its own).
            Click(run, interactable, () => screen.gameObject.activeSelf);
            Press(screen.TakeAllButton);
            Assert.Equal(5, Count(game, Wheat));
            Assert.True(!chest.EntityState.Inventory.ContainsKey(0) || chest.EntityState.Inventory[0].Count == 0);
            // The bag holds the wheat and the starting hoe and watering can.
            Assert.Equal(5 + 2, game.InventorySlots.Sum(SlotCount));
            InputSystem.PressControl("<Keyboard>/escape");
            run.RunFrames(1);
            Assert.False(screen.gameObject.activeSelf);
            Assert.False(game.MainMenu.gameObject.activeSelf);
            Assert.False(game.MenuOpen);
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void SleepingInBedUntilDawnPassesTheNightAndRestoresEnergy()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Character player = game.PlayerCharacter;
            SleepOverlay overlay = game.SleepOverlay;
            run.RunUntil(() => game.CurrentSimulation.CurrentTime.GetTimeOfDay() >= 22 * 3600, 4000);
            int day = game.CurrentSimulation.CurrentTime.GetTotalDay();
            long tiredEnergy = player.GetStat("Energy");

            // The player's own bed opens the overlay, which Esc closes as its Cancel does (and
            // opens nothing else); opened again, Dawn sets the slider to 06:00 (16 half hours).
            Interactable bed = UnityEngine.Object.FindObjectsOfType<Interactable>().Single(i => i.Data.BaseId == Bed && i.Data.Entity.EntityState.Owner == player);
            Click(run, bed, () => overlay.gameObject.activeSelf);
            Assert.True(game.MenuOpen);
            InputSystem.PressControl("<Keyboard>/escape");
            run.RunFrames(1);
            Assert.False(overlay.gameObject.activeSelf);
            Assert.False(game.MainMenu.gameObject.activeSelf);
            Assert.False(game.MenuOpen);
            Click(run, bed, () => overlay.gameObject.activeSelf);
            Press(overlay.DawnButton);
            Assert.Equal(16f, overlay.Slider.value);
            run.RunFrames(1);
            Assert.Equal("8 hours", overlay.Hours.text);
            Assert.Matches(@"^Wake up at 6:\d\d AM$", overlay.Wakeup.text);
            Assert.Equal("Until rested", overlay.RestedButtonText.text);
            Press(overlay.SleepButton);
            Assert.False(overlay.gameObject.activeSelf);
            Assert.Same(BaseTask.Sleep, player.CurrentTask.BaseTask);
            Assert.Equal(8 * 3600, player.TaskTime);

            // The night passes at once behind a fade (GameData.Sleep), and the player wakes at dawn.
            run.RunUntil(() => (player.CurrentTask == null || player.CurrentTask.BaseTask != BaseTask.Sleep) && !game.Sleeping, 3000);
            Assert.Equal(day + 1, game.CurrentSimulation.CurrentTime.GetTotalDay());
            Assert.InRange(game.CurrentSimulation.CurrentTime.GetTimeOfDay(), 6 * 3600, 6 * 3600 + 300);
            Assert.True(player.GetStat("Energy") > tiredEnergy);
            Assert.False(game.Sleeping);
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(run.Thrown);
        }
    }

    // Esc and B close a screen as its close does, and with the pad a screen's own buttons take
    // the selection when it opens (the player takes up the pad on the way): at night the mailbox
    // closes on Esc, the Milliner's closed sign on B, and the bed's overlay sleeps on A (until dawn,
    // chosen by the d-pad).
    [Fact]
    public void EscClosesTheMailboxBClosesTheClosedSignAndAOnTheBedsOverlaySleeps()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            FestivalJobsTests.RunToTimeOfDay(run, 20 * 3600);
            Click(run, WorldObject(Mailbox), () => game.MailboxOverlay.gameObject.activeSelf);
            InputSystem.PressControl("<Keyboard>/escape");
            run.RunFrames(1);
            Assert.False(game.MailboxOverlay.gameObject.activeSelf);
            Assert.False(game.MainMenu.gameObject.activeSelf);

            ClickThenUsePad(run, WorldObject(MillinerDoor), () => game.ShopHoursOverlay.gameObject.activeSelf);
            InputSystem.PressControl("<Gamepad>/buttonEast");
            run.RunFrames(1);
            Assert.False(game.ShopHoursOverlay.gameObject.activeSelf);
            Assert.False(game.MenuOpen);

            Interactable bed = UnityEngine.Object.FindObjectsOfType<Interactable>().Single(i => i.Data.BaseId == Bed && i.Data.Entity.EntityState.Owner == game.PlayerCharacter);
            ClickThenUsePad(run, bed, () => game.SleepOverlay.gameObject.activeSelf);
            // The d-pad goes down past the slider to Dawn, whose A sets the wake-up to dawn, and
            // back up to Sleep.
            PadMove(Down);
            PadMove(Down);
            InputSystem.PressControl("<Gamepad>/buttonSouth");
            run.RunFrames(1);
            Assert.Matches(@"^Wake up at 6:\d\d AM$", game.SleepOverlay.Wakeup.text);
            PadMove(Up);
            PadMove(Up);
            InputSystem.PressControl("<Gamepad>/buttonSouth");
            Assert.False(game.SleepOverlay.gameObject.activeSelf);
            Assert.Same(BaseTask.Sleep, game.PlayerCharacter.CurrentTask.BaseTask);
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void TheStickWalksThePlayerThroughLondonsDoorAndClickingTheGroundWalksThemThere()
    {
        using (GameRun run = GameRun.CharacterCreation())
        {
            // The new player, named, comes out into London; the stick tilted toward its door, as
            // the camera shows it, walks them through it into the first section.
            GameData game = run.Game;
            Program.NameCharacter(game, "Robin", "Reed", run.RunUntil);
            run.RunUntil(() => SceneManager.GetSceneByName("Intro_London").isLoaded && !game.UnloadingScene && !game.Fading, 1000);
            PlayerScript player = Player();
            Vector2 toDoor = HideBlocking.CurrentCamera.WorldToScreenPoint(GameObject.Find("Section_00_Transition").transform.position) - HideBlocking.CurrentCamera.WorldToScreenPoint(player.transform.position);
            InputSystem.SetControl("<Gamepad>/leftStick", toDoor.normalized);
            run.RunUntil(() => game._atlas.CurrentScene == Scenes.FirstSection, 300);
            InputSystem.SetControl("<Gamepad>/leftStick", Vector2.zero);
            run.RunUntil(Program.GameRunning, 1000);
            Assert.True(Program.GameRunning(), "player at " + player.transform.position + " in " + game._atlas.CurrentScene);

            // The mouse takes over from the pad: a click on the ground walks the player there.
            Vector3 target = player.transform.position + new Vector3(-6f, 0f, 4f);
            UseMouse(run, target);
            ClickGround(target);
            run.RunUntil(() => Vector3.Distance(player.transform.position, target) < 0.5f, 100);
            Assert.InRange(Vector3.Distance(player.transform.position, target), 0f, 0.5f);

            // A right click on the ground does nothing.
            Vector3 stood = player.transform.position;
            ClickGround(stood + new Vector3(6f, 0f, 0f), PointerEventData.InputButton.Right);
            run.RunFrames(20);
            Assert.Equal(stood, player.transform.position);
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void TheEmoteWheelSetsTheFaceChosenWithTheStickAndStartsItsQuickTask()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            RadialMenu wheel = game.RadialMenu;
            InputSystem.PressControl("<Gamepad>/buttonWest");
            run.RunUntil(() => GameInputManager.GamepadActive && !game.NeedScheduleCalculate, 100);

            Press("<Gamepad>/dpad/right");
            run.RunFrames(1);
            Assert.True(wheel.gameObject.activeSelf);
            Assert.True(game.MenuOpen);
            Assert.Equal(0, wheel.CurrentMenu);

            // Up picks the first piece of the root ring: the faces.
            InputSystem.SetControl("<Gamepad>/leftStick", Vector2.up);
            run.RunFrames(1);
            Press("<Gamepad>/buttonSouth");
            run.RunFrames(1);
            Assert.Equal(1, wheel.CurrentMenu);
            Assert.True(wheel.Infos[1].Menu.activeSelf);

            // The faces ring holds "none" and each face state, clockwise from the top: right
            // points at the sixth piece, face 5.
            InputSystem.SetControl("<Gamepad>/leftStick", new Vector2(1f, 0f));
            run.RunFrames(1);
            Press("<Gamepad>/buttonSouth");
            run.RunFrames(1);
            Assert.Equal(5, game.PlayerCharacter.GetStat("FaceState"));
            Assert.False(wheel.gameObject.activeSelf);
            Assert.False(game.MenuOpen);

            // Left picks the root's third piece, the quick tasks; the bench's task is held for its
            // hour.
            Press("<Gamepad>/dpad/right");
            run.RunFrames(1);
            InputSystem.SetControl("<Gamepad>/leftStick", new Vector2(-1f, 0f));
            run.RunFrames(1);
            Press("<Gamepad>/buttonSouth");
            run.RunFrames(1);
            Assert.Equal(3, wheel.CurrentMenu);
            // The bench is the ring's one piece; the stick is let go before the press, so that the
            // player stays put.
            run.RunFrames(1);
            InputSystem.SetControl("<Gamepad>/leftStick", Vector2.zero);
            run.RunFrames(1);
            Press("<Gamepad>/buttonSouth");
            run.RunFrames(30);
            Assert.Equal(9107, game.PlayerCharacter.CurrentTask.BaseTask.Id);
            Assert.True(game.PlayerCharacter.TaskTime > 0);
            Assert.Empty(run.Thrown);
        }
    }

    // Tab opens the bag; the pointer moved onto the bread's box shows the bread's hover (its name
    // and tag line), which closes when the pointer leaves the bag for a bare corner of the screen.
    [Fact]
    public void ThePointerOnABreadInTheBagShowsItsHoverUntilItLeaves()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Give(run, Bread, 1);
            Press("<Keyboard>/tab");
            run.RunFrames(1);
            ItemBox box = game.TabbedMenu.Tabs[0].GetComponentsInChildren<ItemBox>().Single(b => b.GetBaseItem() != null && b.GetBaseItem().Id == Bread);
            InputSystem.MovePointer(RectTransformUtility.WorldToScreenPoint(game.UICamera, box.transform.position));
            run.RunFrames(2);
            ItemInfoHover hover = game.ItemInfoHover;
            Assert.True(hover.gameObject.activeSelf && hover.Child.activeSelf);
            Assert.Equal("Bread", hover.Title.text);
            Assert.Equal("Food", hover.Tags.text);
            InputSystem.MovePointer(Vector2.zero);
            run.RunFrames(1);
            Assert.False(hover.gameObject.activeSelf);
            Assert.Empty(run.Thrown);
        }
    }

    // The pad's B opens the bag (and closes it, and opens it again: the first opening leaves the
    // way down to the player's clothes) and down selects its first box, the bread's, whose hover
    // shows; right moves the selection on to the wheat, whose hover shows instead, and on to the
    // garbage can, which throws the wheat taken up away.
    [Fact]
    public void ThePadsSelectionInTheBagShowsTheHoverOfEachItemItMovesOnto()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            Give(run, Bread, 1);
            Give(run, Wheat, 1);
            UsePad(run);
            for (int press = 0; press < 3; press++)
            {
                Press("<Gamepad>/buttonEast");
                run.RunFrames(1);
            }
            PadMove(Down);
            run.RunFrames(1);
            ItemInfoHover hover = game.ItemInfoHover;
            Assert.True(hover.gameObject.activeSelf && hover.Child.activeSelf);
            Assert.Equal("Bread", hover.Title.text);
            PadMove(Right);
            run.RunFrames(1);
            Assert.True(hover.gameObject.activeSelf && hover.Child.activeSelf);
            Assert.Equal(Wheat, hover.StaticItem.BaseItem.Id);
            Assert.Equal(BaseItem.AllItemsById[Wheat].GetDisplayName(), hover.Title.text);

            // A takes the wheat up; right past the row's last box reaches the garbage can, where A
            // throws it away.
            Press("<Gamepad>/buttonSouth");
            run.RunFrames(1);
            for (int move = 0; move < 9; move++)
            {
                PadMove(Right);
                run.RunFrames(1);
            }
            Press("<Gamepad>/buttonSouth");
            run.RunFrames(1);
            Assert.Empty(game.CarriedItems);
            Assert.Equal(0, Count(game, Wheat));
            Assert.Empty(run.Thrown);
        }
    }

    // The mouse rests on the title's New Game and clicks it: the new game's character creation
    // opens.
    [Fact]
    public void TheMouseClicksNewGameOnTheTitle()
    {
        using (GameRun run = GameRun.TitleMenu())
        {
            MouseClick(run, run.Menu.ButtonListParent.Cast<Transform>().Single(button => button.gameObject.name == "New Game"));
            run.RunUntil(() => GameData.Instance != null && GameData.Instance.CharacterCreationOverlay.gameObject.activeInHierarchy || run.Thrown.Count > 0, 1000);
            Assert.True(GameData.Instance != null && GameData.Instance.CharacterCreationOverlay.gameObject.activeInHierarchy);
            Assert.Empty(run.Thrown);
        }
    }

    // On the title the mouse clicks the music switch left of the buttons: the music goes off, and
    // a second click turns it on. In the title's options, on the audio page, Graphics clicked
    // opens the graphics page.
    [Fact]
    public void TheMouseSwitchesTheMusicOnTheTitleAndOpensTheGraphicsPageFromItsAudioPage()
    {
        using (GameRun run = GameRun.TitleMenu())
        {
            Assert.True(MusicManager.Instance._on);
            MouseClick(run, run.Menu.MuteMusic);
            Assert.False(MusicManager.Instance._on);
            MouseClick(run, run.Menu.MuteMusic);
            Assert.True(MusicManager.Instance._on);
            MouseClick(run, run.Menu.ButtonListParent.Cast<Transform>().Single(button => button.gameObject.name == "Options"));
            MouseClick(run, run.Menu.OptionsMenu.TabButtons[2]);
            MouseClick(run, run.Menu.OptionsMenu.Tabs[2].GetComponent<OptionsMenu>().ButtonListParent.Cast<Transform>().Single(button => button.gameObject.name == "Graphics"));
            Assert.True(run.Menu.OptionsMenu.Tabs[1].activeInHierarchy);
            Assert.Empty(run.Thrown);
        }
    }

    // With the title's New Game selected by the pad (its first), the keyboard's down arrow moves
    // the selection to the next button.
    [Fact]
    public void TheArrowKeysOnTheTitleMoveFromNewGameToTheNextButton()
    {
        using (GameRun run = GameRun.TitleMenu())
        {
            UsePad(run);
            run.RunFrames(1);
            Transform newGame = run.Menu.ButtonListParent.Cast<Transform>().Single(button => button.gameObject.name == "New Game");
            Assert.Same(newGame.gameObject, EventSystem.current.currentSelectedGameObject);
            Press("<Keyboard>/downArrow");
            run.RunFrames(1);
            Assert.Same(run.Menu.ButtonListParent.Cast<Transform>().First(button => button.GetSiblingIndex() > newGame.GetSiblingIndex() && button.gameObject.activeSelf && button.GetComponent<Selectable>().interactable).gameObject, EventSystem.current.currentSelectedGameObject);
            Assert.Empty(run.Thrown);
        }
    }

    // In play, Esc opens the pause menu, where the mouse clicks Save, then the save window's
    // Save; the player starts the program again, and the mouse clicks the title's Continue: the
    // game saved goes on in the first section.
    [Fact]
    public void TheMouseSavesFromThePauseMenuAndContinuesThatSaveFromTheTitle()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            run.RunUntil(() => !game.NeedScheduleCalculate, 100);
            Press("<Keyboard>/escape");
            run.RunFrames(1);
            MouseClick(run, game.MainMenu.SaveButton);
            MouseClick(run, game.MainMenu.SaveSavesList.SaveButton);
            Assert.Single(GameData.FindSavedGames());
            int savedDay = game.CurrentSimulation.CurrentTime.GetTotalDay();
            run.StartAgain();
            MouseClick(run, run.Menu.ContinueButton);
            run.RunUntil(() => GameData.Instance != null && GameData.Instance != game && Loaded(run, Scenes.FirstSection) || run.Thrown.Count > 0, 1000);
            Assert.True(GameData.Instance != game && Loaded(run, Scenes.FirstSection));
            Assert.Equal("Robin Reed", GameData.Instance.PlayerCharacter.FullName);
            Assert.Equal(savedDay, GameData.Instance.CurrentSimulation.CurrentTime.GetTotalDay());
            Assert.Empty(run.Thrown);
        }
    }

    // With the mouse alone: the HUD's menu button opens the game's menu on the bag, a click on the
    // villagers' tab button opens that page, and its Close closes the menu.
    [Fact]
    public void TheMouseOpensTheMenuAndATabByItsButtonAndClosesItByItsClose()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            run.RunFrames(1);
            MouseClick(run, game.Overlay.GetComponentInChildren<MenuButton>());
            Assert.True(game.TabbedMenu.gameObject.activeSelf);
            Assert.True(game.TabbedMenu.Tabs[0].activeSelf);
            MouseClick(run, game.TabbedMenu.TabButtons[3]);
            Assert.True(game.TabbedMenu.Tabs[3].activeSelf);
            Assert.False(game.TabbedMenu.Tabs[0].activeSelf);
            MouseClick(run, game.TabbedMenu.CloseButtons[0]);
            Assert.False(game.TabbedMenu.gameObject.activeSelf);
            Assert.False(game.MenuOpen);
            Assert.Empty(run.Thrown);
        }
    }

    // In an open chest the mouse clicks the bag's box of wheat, whose stack goes into the chest,
    // then the chest's box, which takes it back.
    [Fact]
    public void TheMouseTakesAnItemFromAChestByItsBox()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            run.RunFrames(1);
            Interactable interactable = WorldObject(Chest);
            Entity chest = interactable.Data.Entity;
            ChestScreen screen = game.ChestScreen;
            Give(run, Wheat, 5);
            Click(run, interactable, () => screen.gameObject.activeSelf);
            MouseClick(run, screen.SellableItems.GetComponentsInChildren<ItemBox>().Single(box => box.InventorySlot == 0));
            Assert.Equal(5, SlotCount(chest.EntityState.Inventory[0].ToList()));
            Assert.Equal(0, Count(game, Wheat));
            MouseClick(run, screen.BuyableItems.GetComponentsInChildren<ItemBox>().Single(box => box.InventorySlot == 0));
            Assert.Equal(5, Count(game, Wheat));
            Assert.Empty(run.Thrown);
        }
    }
}
