/*
 * Tracks six pillars, each with a finished flag, cutscene flags and requirements that pair
 * characters with an amount. The save types store characters as ints and have no fields for
 * PillarEffect or GhostsAdded.
 */
using SocialSimulator.Data;
using System.Collections.Generic;

public class PillarRequirementData
{
    public List<Character> Characters;
    public int Amount;
}

public class PillarRequirementSave
{
    public int[] Characters;
    public int Amount;
}

public class PillarData
{
    public bool Finished;
    public bool PillarEffect;
    public bool CutscenePlayed;
    public PillarRequirementData[] Requirements;
}

public class PillarDataSave
{
    public bool Finished;
    public PillarRequirementSave[] Requirements;
    public bool CutscenePlayed;
}

public class PillarsData
{
    public PillarData[] All;
    public bool PlayedCutscene;
    public bool GhostsAdded;

    /// <summary>
    /// Fills every slot, so All holds no null entries, though each pillar starts with null
    /// Requirements.
    /// </summary>
    public PillarsData()
    {
        All = new PillarData[6];
        for (var i = 0; i < All.Length; ++i)
        {
            All[i] = new PillarData();
        }
    }
}

public class PillarsDataSave
{
    public PillarDataSave[] All;
    public bool PlayedCutscene;
}
