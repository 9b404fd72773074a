/*
 * Converts a dropped-item record in both directions between its live form, with Vector3 and
 * StaticItem, and a save form with SerializableVector3 and ItemSave.
 */
using SocialSimulator.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ItemDropInfo
{
    public int DayCreated;
    public string Scene;
    public Vector3 Location;
    public List<Tuple<StaticItem, int>> Items;
}

public class ItemDropInfoSave
{
    public int DayCreated;
    public string Scene;
    public SerializableVector3 Location;
    public List<Tuple<ItemSave, int>> Items;

    public ItemDropInfoSave()
    {

    }

    /// <summary>
    /// Copies each field; a null Items list makes the LINQ Select throw ArgumentNullException.
    /// </summary>
    public ItemDropInfoSave(ItemDropInfo info)
    {
        DayCreated = info.DayCreated;
        Scene = info.Scene;
        Location = new SerializableVector3(info.Location);
        Items = info.Items.Select(tuple => new Tuple<ItemSave, int>(ItemSave.Create(tuple.Item1), tuple.Item2)).ToList();
    }

    /// <summary>
    /// Rebuilds the live record, wrapping each saved item in a new StaticItem and keeping its
    /// count.
    /// </summary>
    public ItemDropInfo Create()
    {
        return new ItemDropInfo()
        {
            DayCreated = DayCreated,
            Scene = Scene,
            Location = Location.ToVector3(),
            Items = Items.Select(tuple => new Tuple<StaticItem, int>(new StaticItem(tuple.Item1), tuple.Item2)).ToList()
        };
    }
}
