/*
 * Save form that keeps quest and ghost as ints; it has no fields for destinations or Waiting.
 */
using SocialSimulator.Data;

public class FollowGhostQuestSave
{
    public int Quest;
    public bool CutscenePlayed;
    public bool AlertShown;
    public int Ghost;
}
