/*
 * Save form of FishingData, storing the director and top scorer as ints and the participant list
 * as an int array.
 */
using SocialSimulator.Data;

public class FishingDataSave
{
    public bool Accepted;
    public long Credits;
    public bool HideSignup;
    public bool HideTokens;
    public bool Teleported;
    public int Director;
    public int[] Participants;

    public bool CutscenePlayed;

    public int TopScorer;
    public int TopScore;
    public bool SoundStart;
    public int SoundTick;
    public bool SoundEnd;
}
