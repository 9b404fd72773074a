/*
 * Holds the state of a baking contest in two forms. BakeOffData keeps live Character, StaticItem
 * and drop objects. BakeOffDataSave stores the same data as ints, ItemSave tuples, key-value pairs
 * and ItemDropInfoSave entries, and has no field for Winner.
 */
using SocialSimulator.Data;
using System;
using System.Collections.Generic;

public class BakeOffData
{
    public Character[] Judges;
    public Character[] Contestants;
    public Character[] Viewers;
    public Character Winner;
    public long[] JudgeItems;
    public int TotalScore;

    //Started
    public bool Accepted = false;
    public bool Teleported = false;
    public bool Running = false;
    public bool Finished = false;

    public bool CutscenePlayed = false;

    /// <summary>
    /// One list per slot, each entry pairing an item with its count.
    /// </summary>
    public List<Tuple<StaticItem, int>>[] ItemSlots;
    public Dictionary<StaticItem, int> Inventory;
    public List<ItemDropInfo> ItemDrops;

    public bool SoundStart;
    public int SoundTick;
    public bool SoundEnd;
}

public class BakeOffDataSave
{
    public int[] Judges;
    public int[] Contestants;
    public int[] Viewers;
    public long[] JudgeItems;
    public int TotalScore;

    public bool Accepted;
    public bool Teleported;
    public bool Running;
    public bool Finished;

    public bool CutscenePlayed;

    /// <summary>
    /// The jagged array mirrors the per-slot lists of ItemSlots, one inner array per slot.
    /// </summary>
    public Tuple<ItemSave, int>[][] ItemSlots;
    public List<KeyValuePair<ItemSave, int>> Inventory;
    public List<ItemDropInfoSave> ItemDrops;

    public bool SoundStart;
    public int SoundTick;
    public bool SoundEnd;
}
