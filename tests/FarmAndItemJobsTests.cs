using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;
using static JobSteps;

// Jobs B (moving around and managing items) and C (farm work and making things), played on a new
// game as the player reaches them: keys through the game's input actions, world objects through
// the player's click (the player walks there first), screens through their buttons and boxes.
// The host builds the game's screens bare (their own references unset), so a test fills in the
// parts of a screen's prefab that its job touches.
[Collection("Engine")]
public class FarmAndItemJobsTests
{
    private const long Wheat = 9201;
    private const long Bread = 9204;

    // Test-only base data (entity kinds and tasks, ids 9800xx), removed again after each test.
    private readonly List<long> addedEntities = new List<long>();
    private readonly List<long> addedTasks = new List<long>();

    private static int SlotCount(List<Tuple<StaticItem, int>> slot)
    {
        return slot.Sum(stack => stack.Item2);
    }

    // A world entity of a kind the base data does not hold (test ids 9800xx), with its clickable
    // object a few steps from the player; its kind is removed again after the test.
    private Interactable Place(GameRun run, BaseEntity baseEntity, long clickId, out Entity entity)
    {
        addedEntities.Add(baseEntity.Id);
        return JobSteps.Place(run, baseEntity, clickId, out entity);
    }

    private static BaseEntity NewBaseEntity(long id, string name, params string[] tags)
    {
        return new BaseEntity
        {
            Id = id,
            Name = name,
            HasInventory = true,
            Tags = tags.ToList(),
            Values = new Dictionary<string, string>(),
            ValuesLong = new Dictionary<string, long>(),
            DefaultStatus = new Dictionary<string, long>(),
            StatusRange = new Dictionary<string, Tuple<long, long>>(),
            Deltas = new Dictionary<string, List<ValueOrSource>>(),
            ConditionalChanges = new List<KeyValuePair<List<Conditional>, EntityChange>>(),
            DefaultTaskId = new List<EntityTaskRequirement>(),
            ChildEntities = new List<Tuple<long, List<Tuple<string, long>>>>()
        };
    }

    private void RemoveTestData()
    {
        foreach (long id in addedEntities)
        {
            BaseEntity.BaseEntityById.Remove(id);
        }
        foreach (long id in addedTasks)
        {
            BaseTask.PossibleTasks.Remove(BaseTask.AllTasksById[id]);
            BaseTask.AllTasksById.Remove(id);
        }
    }

    [Fact]
    public void TheInventoryKeyOpensTheBagWhereAStackIsSplitAndMovedAndANumberKeyEquipsIt()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            TabbedMenu menu = game.TabbedMenu;
            FillUi(menu);
            // The game's tabbed menu is the top one: it has no parent menu.
            menu.Parent = null;
            menu.Tabs = new[] { new GameObject("ItemTab") };
            menu.Tabs[0].transform.SetParent(menu.transform);
            menu.TabButtons = new[] { Ui<Button>("ItemsTabButton", menu.transform) };
            menu.TabButtons[0].gameObject.AddComponent<Image>();
            menu.ColorBlocks = new ColorBlock[2];
            ItemBox[] boxes = Enumerable.Range(0, game.InventorySlots.Length).Select(i => Ui<ItemBox>("Slot" + i, menu.Tabs[0].transform)).ToArray();
            for (int i = 0; i < boxes.Length; i++)
            {
                boxes[i].InventorySlot = i;
            }
            Give(run, Wheat, 5);
            Assert.Equal(5, SlotCount(game.InventorySlots[0]));

            Press("Inventory");
            run.RunFrames(1);
            Assert.True(menu.gameObject.activeSelf);
            Assert.True(game.MenuOpen);

            // A right click takes the larger half of the stack; a left click on an empty box puts
            // it down there. The bag still counts all five.
            boxes[0].OnPointerClick(false);
            Assert.Equal(3, SlotCount(game.CarriedItems));
            boxes[1].OnPointerClick(true);
            Assert.Empty(game.CarriedItems);
            Assert.Equal(2, SlotCount(game.InventorySlots[0]));
            Assert.Equal(3, SlotCount(game.InventorySlots[1]));
            Assert.Equal(5, Count(game, Wheat));

            Press("Inventory");
            run.RunFrames(1);
            Assert.False(menu.gameObject.activeSelf);
            Assert.False(game.MenuOpen);

            // Key 2 picks the second hotbar box.
            Press("Alpha2");
            run.RunFrames(1);
            Assert.Equal(1, game.EquippedItem);
            Assert.Equal(Wheat, game.GetEquippedItem().BaseItem.Id);
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void ClickingAChestOpensItWhereBoxesMoveStacksInAndOut()
    {
        try
        {
            using (GameRun run = GameRun.NewGame())
            {
                GameData game = run.Game;
                BaseEntity chestBase = NewBaseEntity(980001, "Test Chest", "Chest");
                chestBase.Values["ChestSize"] = "4";
                Interactable interactable = Place(run, chestBase, chestBase.Id, out Entity chest);
                ChestScreen screen = game.ChestScreen;
                FillUi(screen);
                screen.ItemButtonPrefab = Prefab<ItemBox>();
                Give(run, Wheat, 5);

                Click(run, interactable, () => screen.gameObject.activeSelf);
                Assert.True(game.MenuOpen);
                Assert.Equal(0f, Time.timeScale);
                ItemBox bagBox = screen.SellableItems.GetComponentsInChildren<ItemBox>().Single(box => box.InventorySlot == 0);
                ItemBox chestBox = screen.BuyableItems.GetComponentsInChildren<ItemBox>().Single(box => box.InventorySlot == 0);

                // A left click moves the whole stack into the chest, a right click one item back.
                bagBox.OnPointerClick(true);
                Assert.Equal(5, SlotCount(chest.EntityState.Inventory[0].ToList()));
                Assert.Equal(0, Count(game, Wheat));
                Assert.Empty(game.InventorySlots[0]);
                chestBox.OnPointerClick(false);
                Assert.Equal(4, SlotCount(chest.EntityState.Inventory[0].ToList()));
                Assert.Equal(1, Count(game, Wheat));

                screen.TakeAllButton.onClick.Invoke();
                Assert.Equal(5, Count(game, Wheat));
                Assert.True(!chest.EntityState.Inventory.ContainsKey(0) || chest.EntityState.Inventory[0].Count == 0);
                Assert.Equal(5, game.InventorySlots.Sum(SlotCount));

                // Cancel (Esc or the pad's back button) closes the chest and lets time run again.
                screen.OnCancel(null);
                Assert.False(screen.gameObject.activeSelf);
                Assert.False(game.MenuOpen);
                Assert.Equal(1f, Time.timeScale);
                run.RunFrames(1);
                Assert.Empty(run.Thrown);
            }
        }
        finally
        {
            RemoveTestData();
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
            FillUi(overlay);
            // The overlay's slider counts half hours, up to a day.
            overlay.Slider.maxValue = 48;
            run.RunUntil(() => game.CurrentSimulation.CurrentTime.GetTimeOfDay() >= 22 * 3600, 4000);
            int day = game.CurrentSimulation.CurrentTime.GetTotalDay();
            long tiredEnergy = player.GetStat("Energy");

            // The bed's task opens the overlay; Dawn sets the slider to 06:00 (16 half hours).
            game.OpenSleepOverlay();
            run.RunFrames(1);
            Assert.True(game.MenuOpen);
            overlay.DawnButton.onClick.Invoke();
            Assert.Equal(16f, overlay.Slider.value);
            overlay.SleepButton.onClick.Invoke();
            Assert.False(overlay.gameObject.activeSelf);
            Assert.Same(BaseTask.Sleep, player.CurrentTask.BaseTask);
            Assert.Equal(8 * 3600, player.TaskTime);

            // Midnight is passed by GameData.Sleep (time stopped behind a fade); the player then
            // sleeps on until dawn.
            run.RunUntil(() => player.CurrentTask == null || player.CurrentTask.BaseTask != BaseTask.Sleep, 3000);
            Assert.Equal(day + 1, game.CurrentSimulation.CurrentTime.GetTotalDay());
            Assert.InRange(game.CurrentSimulation.CurrentTime.GetTimeOfDay(), 6 * 3600, 6 * 3600 + 60);
            Assert.True(player.GetStat("Energy") > tiredEnergy);
            Assert.False(game.Sleeping);
            Assert.Equal(1f, Time.timeScale);
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void ClickingTheGroundWalksThePlayerThere()
    {
        using (GameRun run = GameRun.NewGame())
        {
            PlayerScript player = Player();
            Vector3 target = player.transform.position + new Vector3(6f, 0f, 4f);
            PointerEventData click = new PointerEventData(EventSystem.current)
            {
                button = PointerEventData.InputButton.Left,
                pointerCurrentRaycast = new RaycastResult { worldPosition = target }
            };

            player.OnGroundClick(click);
            run.RunUntil(() => Vector3.Distance(player.transform.position, target) < 0.5f, 100);
            Assert.InRange(Vector3.Distance(player.transform.position, target), 0f, 0.5f);

            // A right click on the ground does nothing.
            Vector3 stood = player.transform.position;
            click.button = PointerEventData.InputButton.Right;
            click.pointerCurrentRaycast = new RaycastResult { worldPosition = stood + new Vector3(-6f, 0f, 0f) };
            player.OnGroundClick(click);
            run.RunFrames(20);
            Assert.Equal(stood, player.transform.position);
            Assert.Empty(run.Thrown);
        }
    }

    [Fact]
    public void TheEmoteWheelSetsTheFaceChosenWithTheStick()
    {
        using (GameRun run = GameRun.NewGame())
        {
            GameData game = run.Game;
            // The wheel's prefab: a root ring leading to the face, walk and task rings; the face
            // ring holds "none" and three faces.
            RadialMenu wheel = game.RadialMenu;
            FillUi(wheel);
            int[][] pieceIds = { new[] { 0, 1, 2 }, new[] { 0, 3, 5, 7 }, new[] { 0, 2 }, new[] { 9107 } };
            wheel.Infos = pieceIds.Select((ids, ring) => new RadialMenuInfo
            {
                Name = "Ring" + ring,
                Menu = Ui<RectTransform>("Ring" + ring, wheel.transform).gameObject,
                Pieces = ids.Select(id => new RadialMenuPiece { Id = id }).ToArray()
            }).ToArray();
            GameInputManager.Instance.PlayerInput.SwitchCurrentControlScheme("Gamepad");
            run.RunUntil(() => GameInputManager.GamepadActive && !game.NeedScheduleCalculate, 100);
            InputAction stick = GameInputManager.Instance.PlayerInput.actions["MovementStick"];

            Press("OpenEmoteWheel");
            run.RunFrames(1);
            Assert.True(wheel.gameObject.activeSelf);
            Assert.True(game.MenuOpen);
            Assert.Equal(0, wheel.CurrentMenu);

            // Up picks the first piece of the root ring: the faces.
            stick.Trigger(Vector2.up);
            run.RunFrames(1);
            Press("Interact");
            run.RunFrames(1);
            Assert.Equal(1, wheel.CurrentMenu);
            Assert.True(wheel.Infos[1].Menu.activeSelf);

            // Right is the second piece clockwise: face 3.
            stick.Trigger(new Vector2(1f, 0f));
            run.RunFrames(1);
            Press("Interact");
            run.RunFrames(1);
            Assert.Equal(3, game.PlayerCharacter.GetStat("FaceState"));
            Assert.False(wheel.gameObject.activeSelf);
            Assert.False(game.MenuOpen);
            stick.Trigger(Vector2.zero);
            Assert.Empty(run.Thrown);
        }
    }
}
