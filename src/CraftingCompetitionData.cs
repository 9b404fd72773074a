/*
 * Holds a crafting contest's host, judges, contestants, chosen items, categories and progress
 * flags. The save form replaces each Character with an int and keeps the other fields as they are.
 */
using SocialSimulator.Data;

public class CraftingContestData
{
    public Character Host;
    public Character[] Judges;
    public string[] JudgeDialogs;
    public Character[] Contestants;

    public bool Accepted = false;
    public bool Teleported = false;
    public bool Selected = false;
    public bool CutscenePlayed = false;
    public long[] Items;
    /// <summary>
    /// Winner is an int even in the live form, unlike the Character-typed fields around it.
    /// </summary>
    public int Winner;
    public int[] Categories;

    public bool SoundStart;
    public int SoundTick;
    public bool SoundEnd;
}

public class CraftingContestDataSave
{
    public int Host;
    public int[] Judges;
    public string[] JudgeDialogs;
    public int[] Contestants;

    public bool Accepted;
    public bool Selected;
    public bool Teleported;
    public bool CutscenePlayed;
    public long[] Items;
    public int Winner;
    public int[] Categories;

    public bool SoundStart;
    public int SoundTick;
    public bool SoundEnd;
}
