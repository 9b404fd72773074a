/*
 * Tests how a BaseItem builds its text from its Values and how StaticItems are keyed in an
 * inventory. The constructor sets up string tables when none exist, and Item builds a test item
 * with Quality 0 and Freshness 9 as base stats. The first test checks format strings; the second
 * checks which items share one dictionary entry under ItemComparer.
 */
using System.Collections.Generic;
using SocialSimulator.Data;
using Xunit;

// Item names are read from the item string table; with no entry for an id the id itself is shown.
[Collection("Engine")]
public class ItemTests
{
    public ItemTests()
    {
        // Tables are created only when none exist, so a set already placed by another test in the
        // Engine collection is kept.
        if (StringTables.AllStringTables == null)
        {
            StringTables.AllStringTables = new LoadedStringTables();
        }
    }

    private static BaseItem Item(Dictionary<string, string> values)
    {
        return new BaseItem { Id = 990010, Name = "Test Jam", Tags = new List<string>(), Values = values, BaseStats = new Dictionary<string, long> { ["Quality"] = 0, ["Freshness"] = 9 } };
    }

    [Fact]
    public void DisplayNamesFillTheirFormatStringsUpToTheFirstGap()
    {
        BaseItem jam = Item(new Dictionary<string, string>
        {
            ["DisplayName"] = "{0} and {1} jam",
            ["DisplayNameFormat0"] = "plum",
            ["DisplayNameFormat1"] = "fig",
            ["DisplayNameFormat3"] = "lime",
            ["Description"] = "{0}?",
            ["DescriptionFormat1"] = "fig"
        });

        // Format keys are read from index 0 upward and stop at the first missing one: 0 and 1 are
        // found, 2 is absent, so index 3's "lime" is never reached.
        Assert.Equal(new[] { "plum", "fig" }, jam.GetFormatStrings("DisplayNameFormat"));
        Assert.Equal("plum and fig jam", jam.GetDisplayName());
        // The description has no DescriptionFormat0, so the gap comes at once and "{0}" stays
        // unfilled.
        Assert.Equal("{0}?", jam.GetDescription());
        Assert.Equal(string.Empty, Item(new Dictionary<string, string>()).GetDescription());
    }

    [Fact]
    public void InventoryStacksItemsWithTheSameStatusWhateverTheirOrder()
    {
        BaseItem jam = Item(new Dictionary<string, string>());
        StaticItem fromBaseStats = new StaticItem(jam);
        StaticItem sameStatus = new StaticItem(jam, new Dictionary<string, long> { ["Freshness"] = 9, ["Quality"] = 0 });
        StaticItem better = new StaticItem(jam, new Dictionary<string, long> { ["Quality"] = 1, ["Freshness"] = 9 });
        StaticItem noStatus = new StaticItem(jam, new Dictionary<string, long>());
        Dictionary<StaticItem, int> inventory = new Dictionary<StaticItem, int>(ItemComparer.Singleton);
        inventory[fromBaseStats] = 1;
        // The += only works if sameStatus finds fromBaseStats's entry; it takes that count from 1
        // to 2.
        inventory[sameStatus] += 1;
        inventory[better] = 5;
        // An empty stat dictionary is a different status from the base stats, so it makes a third
        // key.
        inventory[noStatus] = 7;

        Assert.Equal(3, inventory.Count);
        Assert.Equal(2, inventory[fromBaseStats]);
        Assert.True(fromBaseStats.Equals(sameStatus));
        Assert.Equal(fromBaseStats.GetHashCode(), sameStatus.GetHashCode());
        Assert.False(fromBaseStats.Equals(better));
        Assert.False(ItemComparer.Singleton.Equals(fromBaseStats, better));
    }
}
