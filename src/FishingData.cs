/*
 * Live state of a fishing event: sign-up and token visibility, credits, the director,
 * participants, the top score and its scorer, and sound timing.
 */
using SocialSimulator.Data;
using System.Collections.Generic;

public class FishingData
{
    public bool Accepted = false;
    public long Credits = 0;
    public bool HideSignup;
    public bool HideTokens;
    public bool Teleported;
    public bool CutscenePlayed;
    public Character Director;
    public List<Character> Participants;
    public int TopScore;
    public Character TopScorer;

    public bool SoundStart;
    public int SoundTick;
    public bool SoundEnd;
}
