/*
 * Holds lantern festival state: a host, participants with a release-time array, player progress
 * flags and an item id. The save form stores the host and participants as ints.
 */
using SocialSimulator.Data;

public class LanternFestivalData
{
    public Character Host;
    public Character[] Participants;
    public int[] ReleaseTime;
    public bool CutscenePlayed;
    public bool Accepted;
    public bool PlayerReleased;
    public long ItemId;
}

public class LanternFestivalDataSave
{
    public int Host;
    public int[] Participants;
    public int[] ReleaseTime;
    public bool CutscenePlayed;
    public bool Accepted;
    public bool PlayerReleased;
    public long ItemId;
}
