/*
 * Each test gives a character a mind holding one task through Doing, drives Update with chosen
 * start times and tick counts, and then reads the task, inventory, stats and conditions left
 * behind, or round-trips the character through a JSON save. The constructor places GameData for
 * the shared simulation and registers the test bread in the static BaseItem.AllItemsById, and
 * Dispose undoes both. xUnit builds a fresh instance per test, so each test starts with the bread
 * registered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SocialSimulator;
using SocialSimulator.Data;
using Xunit;

// A character's day as the simulation runs it: Update picks a task from the character's mind, runs
// it for its length and hands out its rewards. Characters read GameData.Instance as they update.
[Collection("Engine")]
public class CharacterTests : IDisposable
{
    private readonly Simulation simulation = new Simulation();
    /// <summary>
    /// The eating test expects this Hunger value, stored as a string, to be added once when the
    /// task ends: 1000 becomes 1437.
    /// </summary>
    private readonly BaseItem bread = new BaseItem
    {
        Id = 990001,
        Name = "Test Bread",
        Tags = new List<string> { "Food" },
        Values = new Dictionary<string, string> { ["Hunger"] = "437" },
        BaseStats = new Dictionary<string, long>()
    };

    public CharacterTests()
    {
        JobSteps.PlaceGameData(simulation);
        if (BaseItem.AllItemsById == null)
        {
            BaseItem.AllItemsById = new Dictionary<long, BaseItem>();
        }
        BaseItem.AllItemsById[bread.Id] = bread;
    }

    public void Dispose()
    {
        BaseItem.AllItemsById.Remove(bread.Id);
        GameData.Instance = null;
    }

    private static Character Doing(BaseTask task)
    {
        ProgrammableArtificialIntelligence mind = new ProgrammableArtificialIntelligence();
        mind.ProgramNextTask(task);
        return new Character("Ann", "Smith", Gender.FEMALE, mind);
    }

    [Fact]
    public void EatingTakesOneFoodForItsLengthThenFeedsByTheFoodsValue()
    {
        Character ann = Doing(BaseTask.EatFood);
        ann.Inventory[new StaticItem(bread)] = 2;
        ann.SetStat("Hunger", 1000);
        FarmTime now = new FarmTime(0);

        // TaskTime counts the ticks left. This first tick starts eating, moves one bread from
        // Inventory (2 to 1) into WorkedInventory and leaves 80 ticks. The 79-tick update leaves
        // one, so Hunger is still 1000, and the next tick ends the task and feeds.
        ann.Update(now, 1, new System.Random(1), simulation);
        Assert.Same(BaseTask.EatFood, ann.CurrentTask.BaseTask);
        Assert.Equal(1, ann.Inventory[new StaticItem(bread)]);
        Assert.Single(ann.WorkedInventory);
        ann.Update(now, 79, new System.Random(1), simulation);
        Assert.NotNull(ann.CurrentTask);
        Assert.Equal(1000, ann.GetStat("Hunger"));

        ann.Update(now + 79, 1, new System.Random(1), simulation);
        Assert.Null(ann.CurrentTask);
        Assert.Empty(ann.WorkedInventory);
        Assert.Equal(1, ann.Inventory[new StaticItem(bread)]);
        Assert.Equal(1437, ann.GetStat("Hunger"));
    }

    [Fact]
    public void SleepLeavesTheWellRestedConditionOnlyWhenItEndsBeforeNoon()
    {
        // Both sleepers run the same 1 + 28800 ticks, and only the start differs: 17 hours after
        // the 6:00 start (23:00) against 6:00 itself. The start decides whether the sleep ends
        // before noon.
        FarmTime lateEvening = new FarmTime(17L * FarmTime.TICKS_IN_HOUR);
        FarmTime morning = new FarmTime(0);
        Character night = Doing(BaseTask.Sleep);
        Character day = Doing(BaseTask.Sleep);

        night.Update(lateEvening, 1, new System.Random(1), simulation);
        day.Update(morning, 1, new System.Random(1), simulation);
        night.Update(lateEvening, 28800, new System.Random(1), simulation);
        day.Update(morning, 28800, new System.Random(1), simulation);

        Assert.Null(night.CurrentTask);
        Assert.Null(day.CurrentTask);
        Assert.True(night.HasCondition(Condition.ConditionsById[5]));
        Assert.False(day.HasCondition(Condition.ConditionsById[5]));
    }

    [Fact]
    public void ThePlayerPassesOutWhenEnergyRunsOutAndWhatTheyHeldGoesBack()
    {
        Character player = Doing(BaseTask.EatFood);
        GameData.Instance.PlayerCharacter = player;
        player.Inventory[new StaticItem(bread)] = 1;
        FarmTime now = new FarmTime(0);
        player.Update(now, 1, new System.Random(1), simulation);
        Assert.Same(BaseTask.EatFood, player.CurrentTask.BaseTask);

        // Energy 50 is low enough that the next tick swaps the eating task for Unconscious. That
        // tick already counts, so TaskTime is the length minus one, and the bread taken to eat
        // goes back to Inventory.
        player.SetStat("Energy", 50);
        player.Update(now + 1, 1, new System.Random(1), simulation);

        Assert.Same(BaseTask.Unconscious, player.CurrentTask.BaseTask);
        Assert.Equal(BaseTask.Unconscious.Length.Value - 1L, player.TaskTime);
        Assert.Empty(player.WorkedInventory);
        Assert.Equal(1, player.Inventory[new StaticItem(bread)]);
    }

    [Fact]
    public void ASavedCharacterKeepsItsTaskOnItsWorkedItemAndDropsUnknownItems()
    {
        BaseItem removed = new BaseItem { Id = 990002, Name = "Removed", Tags = new List<string>(), BaseStats = new Dictionary<string, long>() };
        BaseItem.AllItemsById.Remove(removed.Id);
        Character ann = Doing(BaseTask.EatFood);
        ann.Inventory[new StaticItem(bread, new Dictionary<string, long> { ["Freshness"] = 3 })] = 2;
        ann.Inventory[new StaticItem(removed)] = 1;
        ann.Update(new FarmTime(0), 1, new System.Random(1), simulation);

        string json = JsonConvert.SerializeObject(ann.ConvertToCharacterSave(new List<Character> { ann }));
        Character loaded = new Character(JsonConvert.DeserializeObject<CharacterSave>(json));

        Assert.Same(BaseTask.EatFood, loaded.CurrentTask.BaseTask);
        Assert.Equal(80, loaded.TaskTime);
        // After loading, the task's target at index 1 and the single worked item are one object,
        // and that item keeps its Freshness status of 3.
        Assert.Same(loaded.WorkedInventory.Single(), loaded.CurrentTask.Targets[1]);
        Assert.Equal(3, loaded.WorkedInventory[0].Status["Freshness"]);
        // Only the bread left in hand remains: the item with an unknown id is dropped, and the
        // bread being eaten stays out of Inventory.
        KeyValuePair<StaticItem, int> left = Assert.Single(loaded.Inventory);
        Assert.Same(bread, left.Key.BaseItem);
        Assert.Equal(1, left.Value);
    }
}
