/*
 * Wraps either a shop item or an animal character in one value and gives it value equality, so
 * both kinds can key the same dictionaries or sets. Animals match only by reference, while items
 * match by base item plus status contents. A second comparer applies the same rule to pairs of an
 * item-or-animal and a shop source.
 */
using SocialSimulator.Data;
using System;
using System.Collections.Generic;
using System.Linq;

public class ItemOrAnimal
{
    /// <summary>
    /// Set only by the character constructor; it decides which of Item or Animal the comparers
    /// read.
    /// </summary>
    public bool IsAnimal;
    public StaticItem Item;
    public Character Animal;

    public ItemOrAnimal(StaticItem item)
    {
        Item = item;
    }

    public ItemOrAnimal(Character animal)
    {
        Animal = animal;
        IsAnimal = true;
    }

    public override bool Equals(object obj)
    {
        if (!(obj is ItemOrAnimal))
        {
            return false;
        }
        return Equals((ItemOrAnimal)obj);
    }

    public bool Equals(ItemOrAnimal second)
    {
        return ItemOrAnimalComparer.Singleton.Equals(this, second);
    }
}

public class ItemOrAnimalComparer : IEqualityComparer<ItemOrAnimal>
{
    public static ItemOrAnimalComparer Singleton = new ItemOrAnimalComparer();

    public int GetHashCode(ItemOrAnimal i)
    {
        if (i.IsAnimal)
        {
            return i.Animal.GetHashCode();
        }

        // Each status entry ORs its key and value hashes, and the results are summed unchecked.
        // Equal statuses in any order therefore hash the same, and large sums wrap rather than
        // throw in a checked context.
        return i.Item.BaseItem.GetHashCode() +
            i.Item.Status.Aggregate(0, (acc, kvp) => unchecked(acc + (kvp.Key.GetHashCode() | kvp.Value.GetHashCode())));
    }

    public bool Equals(ItemOrAnimal x, ItemOrAnimal y)
    {
        if (x == y)
        {
            return true;
        }

        if (x.IsAnimal || y.IsAnimal)
        {
            // Reference check failed on animals.
            return false;
        }

        // Except yields the key-value pairs of x that y lacks, so equal counts plus an empty
        // result mean the same status set. For example, statuses of Quality 2 and Quality 3
        // differ.
        return (x.Item.BaseItem == y.Item.BaseItem) && (x.Item.Status.Count == y.Item.Status.Count) && !x.Item.Status.Except(y.Item.Status).Any();
    }
}

public class ItemOrAnimalWithShopSourceCompararer : IEqualityComparer<Tuple<ItemOrAnimal, ShopSource>>
{
    public static ItemOrAnimalWithShopSourceCompararer Singleton = new ItemOrAnimalWithShopSourceCompararer();

    public int GetHashCode(Tuple<ItemOrAnimal, ShopSource> i)
    {
        // The pair hash adds the item-or-animal hash to the source hash, so both parts must match
        // for pairs to land in the same bucket.
        return ItemOrAnimalComparer.Singleton.GetHashCode(i.Item1) +
            i.Item2.GetHashCode();
    }

    public bool Equals(Tuple<ItemOrAnimal, ShopSource> x, Tuple<ItemOrAnimal, ShopSource> y)
    {
        if (x == y)
        {
            return true;
        }

        if (x.Item2 != y.Item2)
        {
            return false;
        }

        return ItemOrAnimalComparer.Singleton.Equals(x.Item1, y.Item1);
    }
}
