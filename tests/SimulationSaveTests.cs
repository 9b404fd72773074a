/*
 * Checks that a Simulation's save data survives a JSON round trip. Each test fills a simulation
 * with characters and the lists and maps that link them, then saves and reloads it through
 * SaveAndLoad. The loaded objects are compared by their position in AllCharacters. The constructor
 * hands a new Simulation to JobSteps.PlaceGameData before each test, and Dispose clears
 * GameData.Instance so the next test in the shared collection starts without it.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SocialSimulator;
using SocialSimulator.Data;
using Xunit;

// Saves are written and read with a default JsonSerializer (GameData.SaveGame / GameData.Load), so
// the save file goes through JSON here too. Characters read GameData.Instance while loading, and
// name themselves from the string tables (empty here: a missing string is shown as its id).
[Collection("Engine")]
public class SimulationSaveTests : IDisposable
{
    public SimulationSaveTests()
    {
        JobSteps.PlaceGameData(new Simulation());
    }

    public void Dispose()
    {
        GameData.Instance = null;
    }

    private static Character Person(string name, Gender gender)
    {
        return new Character(name, "Smith", gender, new BlankArtificialIntellegence());
    }

    private static Simulation SaveAndLoad(Simulation simulation)
    {
        string json = JsonConvert.SerializeObject(simulation.CreateSaveFileData());
        Simulation loaded = new Simulation();
        // The new simulation becomes current before LoadFromSaveFileData runs, so code that reads
        // GameData.Instance during the load sees it rather than the one being saved.
        GameData.Instance.CurrentSimulation = loaded;
        loaded.LoadFromSaveFileData(JsonConvert.DeserializeObject<Simulation.SaveFile>(json));
        return loaded;
    }

    [Fact]
    public void FamilyRelationshipsAndTimeComeBackBetweenTheLoadedCharacters()
    {
        Simulation simulation = GameData.Instance.CurrentSimulation;
        Character mother = Person("Ann", Gender.FEMALE);
        Character father = Person("Bob", Gender.MALE);
        Character child = Person("Cy", Gender.MALE);
        simulation.AllCharacters.AddRange(new[] { mother, father, child });
        // Characters is given a subset in a different order (child before father), so the check
        // below proves the loaded list keeps both membership and order rather than copying
        // AllCharacters.
        simulation.Characters.AddRange(new[] { child, father });
        simulation.ChildBills.Add(child);
        simulation.Married[mother] = father;
        simulation.Married[father] = mother;
        simulation.Children[mother] = new List<Character> { child };
        simulation.Relationships[mother] = new Dictionary<Character, int> { [father] = 50, [child] = 10 };
        simulation.Relationships[child] = new Dictionary<Character, int> { [mother] = 7 };
        child.Owner = mother;
        // Three whole days plus 100 ticks, so the time checked is past day zero and carries a
        // remainder.
        simulation.CurrentTime = new FarmTime(3L * FarmTime.TICKS_IN_DAY + 100);

        Simulation loaded = SaveAndLoad(simulation);

        // Loaded characters are new objects, so they are found by index (Ann 0, Bob 1, Cy 2), and
        // Assert.Same proves the restored links point at those very objects.
        List<Character> all = loaded.AllCharacters;
        Assert.Equal(new[] { "Ann", "Bob", "Cy" }, all.ConvertAll(c => c.GivenName));
        Assert.Equal(new[] { all[2], all[1] }, loaded.Characters);
        Assert.Equal(new[] { all[2] }, loaded.ChildBills);
        Assert.Same(all[1], loaded.Married[all[0]]);
        Assert.Same(all[0], loaded.Married[all[1]]);
        Assert.Equal(new[] { all[2] }, loaded.Children[all[0]]);
        Assert.Equal(50, loaded.Relationships[all[0]][all[1]]);
        Assert.Equal(10, loaded.Relationships[all[0]][all[2]]);
        Assert.Equal(7, loaded.Relationships[all[2]][all[0]]);
        Assert.Same(all[0], all[2].Owner);
        Assert.Null(all[0].Owner);
        Assert.Equal(simulation.CurrentTime.CurrentTime, loaded.CurrentTime.CurrentTime);
    }

    [Fact]
    public void CharactersGoneFromTheWorldAreDroppedFromSavedLists()
    {
        Simulation simulation = GameData.Instance.CurrentSimulation;
        Character villager = Person("Ann", Gender.FEMALE);
        Character gone = Person("Gus", Gender.MALE);
        simulation.AllCharacters.Add(villager);
        // Gus is never added to AllCharacters, so after loading only Ann, at index 0, is left in
        // these lists.
        simulation.LimboBills.AddRange(new[] { gone, villager });
        simulation.MeetCharacters.AddRange(new[] { gone, villager });

        Simulation loaded = SaveAndLoad(simulation);

        Assert.Equal(new[] { loaded.AllCharacters[0] }, loaded.LimboBills);
        Assert.Equal(new[] { loaded.AllCharacters[0] }, loaded.MeetCharacters);
    }
}
