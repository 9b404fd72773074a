/*
 * Saves a quest to JSON through QuestSave and rebuilds it against a second character list,
 * checking that each character comes back as the entry at the same position and that characters
 * missing from the saving list are dropped. The constructor puts a test item into the shared
 * static item table and makes sure string tables exist. Dispose takes the item out again so it
 * does not outlive each test.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SocialSimulator.Data;
using Xunit;

// Quests are saved with characters as indexes into the simulation's AllCharacters and rebuilt
// from those indexes on load (GameData's QuestFromSave).
[Collection("Engine")]
public class QuestSaveTests : IDisposable
{
    private readonly BaseItem jam = new BaseItem { Id = 990020, Name = "Quest Jam", Tags = new List<string>(), BaseStats = new Dictionary<string, long>() };

    public QuestSaveTests()
    {
        if (BaseItem.AllItemsById == null)
        {
            BaseItem.AllItemsById = new Dictionary<long, BaseItem>();
        }
        BaseItem.AllItemsById[jam.Id] = jam;
        if (StringTables.AllStringTables == null)
        {
            StringTables.AllStringTables = new LoadedStringTables();
        }
    }

    public void Dispose()
    {
        BaseItem.AllItemsById.Remove(jam.Id);
    }

    private static Character Person(string name)
    {
        return new Character(name, "Smith", Gender.FEMALE, new BlankArtificialIntellegence());
    }

    /// <summary>
    /// The save looks up characters in before; the load reads those positions in after, so Bea
    /// (before[1]) comes back as after[1].
    /// </summary>
    private static Quest SaveAndLoad(Quest quest, List<Character> before, List<Character> after)
    {
        string json = JsonConvert.SerializeObject(new QuestSave(quest, before));
        return new Quest(JsonConvert.DeserializeObject<QuestSave>(json), after);
    }

    [Fact]
    public void QuestCharactersComeBackByIndexAndCharactersNoLongerThereAreLeftOut()
    {
        Character ann = Person("Ann");
        Character bea = Person("Bea");
        Character stranger = Person("Sal");
        Quest errand = new Quest
        {
            Title = "Errand",
            QuestTags = new List<QuestTags>(),
            Tags = new List<string>(),
            QuestGiver = ann,
            Requirements = new List<QuestRequirement>
            {
                new QuestRequirement { Type = QuestRequirementType.TALK, Characters = new List<Character> { stranger, bea }, TalkedTo = new List<Character> { stranger, bea } }
            },
            Rewards = new List<QuestReward> { new QuestReward { Type = QuestRewardType.ITEM, Item = new StaticItem(jam), Amount = 3 } },
            RewardCollected = new List<bool> { false }
        };
        // Sal is left out of before on purpose, so every reference to Sal has no position to save.
        List<Character> before = new List<Character> { ann, bea };
        List<Character> after = new List<Character> { Person("Ann"), Person("Bea") };

        Quest loaded = SaveAndLoad(errand, before, after);
        // A quest given by Sal, to see a missing giver come back as null.
        Quest fromStranger = SaveAndLoad(new Quest
        {
            QuestTags = new List<QuestTags>(),
            Tags = new List<string>(),
            QuestGiver = stranger,
            Requirements = new List<QuestRequirement>(),
            Rewards = new List<QuestReward>()
        }, before, after);

        Assert.Same(after[0], loaded.QuestGiver);
        // The saved list held Sal then Bea; Sal is dropped, so only Bea's counterpart remains.
        Assert.Equal(new[] { after[1] }, loaded.Requirements[0].Characters);
        Assert.Equal(new[] { after[1] }, loaded.Requirements[0].TalkedTo);
        Assert.Equal(new StaticItem(jam), loaded.Rewards[0].Item);
        Assert.Equal(3, loaded.Rewards[0].Amount);
        // The alternates were never set, so they stay null through the round trip.
        Assert.Null(loaded.AlternateRequirements);
        Assert.Null(loaded.AlternateRewards);
        Assert.Null(fromStranger.QuestGiver);
    }
}
