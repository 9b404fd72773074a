using System;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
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

    // The player clicks the object: walks to it, and on arrival the object's action runs.
    public static void Click(GameRun run, Interactable interactable, Func<bool> opened)
    {
        Player().OnInteractableClick(interactable, (HoverPlotData)null);
        run.RunUntil(() => opened() || run.Thrown.Count > 0, 300);
        Assert.Empty(run.Thrown);
        Assert.True(opened());
        run.RunFrames(1);
    }

    // The player clicks the villager, walks up and the speech bubble opens with its choices.
    public static SpeechBubble2 TalkTo(GameRun run, string name)
    {
        WalkingScript villager = GameObject.Find(name).GetComponent<WalkingScript>();
        Player().OnNPCClick(villager, new PointerEventData(EventSystem.current));
        run.RunUntil(() => UnityEngine.Object.FindObjectOfType<SpeechBubble2>() != null || run.Thrown.Count > 0, 3000);
        run.RunFrames(1);
        SpeechBubble2 bubble = UnityEngine.Object.FindObjectOfType<SpeechBubble2>();
        Assert.NotNull(bubble);
        Assert.Same(villager.Character, bubble.Character);
        return bubble;
    }

    // The choice the speech bubble shows with this label.
    public static Button Choice(SpeechBubble2 bubble, string label)
    {
        foreach (Transform child in bubble.ButtonList)
        {
            if (child.gameObject.activeSelf && child.GetComponentInChildren<TextMeshProUGUI>().text == label)
            {
                return child.GetComponent<Button>();
            }
        }
        throw new InvalidOperationException("No choice " + label);
    }

    public static void Press(Button button)
    {
        Assert.True(button.interactable, button.gameObject.name + " is greyed out");
        button.onClick.Invoke();
    }

    // A key or pad press, through the game's input action of that name.
    public static void Press(string action)
    {
        GameInputManager.Instance.PlayerInput.actions[action].Trigger();
    }

    public static void RunToNextDay(GameRun run)
    {
        long today = run.Game.CurrentSimulation.CurrentTime.GetTotalDay();
        run.RunUntil(() => run.Game.CurrentSimulation.CurrentTime.GetTotalDay() > today || run.Thrown.Count > 0, 6000);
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

    // The player picks a hotbar box by its number key, then confirms on the tile in front of
    // them with the pad; the task runs until it is done.
    public static void Work(GameRun run, string key, Func<bool> done)
    {
        Press(key);
        run.RunFrames(1);
        Assert.True(Player().OnFarmClick());
        run.RunUntil(() => run.Game.PlayerCharacter.CurrentTask != null || run.Thrown.Count > 0, 100);
        Assert.NotNull(run.Game.PlayerCharacter.CurrentTask);
        run.RunUntil(() => run.Game.PlayerCharacter.CurrentTask == null || run.Thrown.Count > 0, 200);
        Assert.Empty(run.Thrown);
        Assert.True(done());
    }
}
