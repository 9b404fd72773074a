// The ghosts' places as their sections hold them: Limbo's dialog cutscene, which its guide (the
// first ghost in limbo) plays the first time the player comes down, after which the blood moons
// come; and the followed ghost's intro on the farm and its end at the witch's cottage ground,
// which the game asks for by name (the game has taken the ghost away by then: the player speaks).
public static partial class Scenes
{
    public static void BuildGhostCutscenes(string section)
    {
        if (section == "Section_08_Limbo")
        {
            Cutscene("Limbo", false,
                Line("Guide", "LIMBO_1"),
                Line("Guide", "LIMBO_2"));
        }
        else if (section == "Section_02")
        {
            Cutscene("FollowGhostIntro", true,
                Line("FollowGhost", "FOLLOW_GHOST_INTRO_1"),
                Line("FollowGhost", "FOLLOW_GHOST_INTRO_2"));
        }
        else if (section == "Section_05_Special")
        {
            Cutscene("FollowGhostEnd", true,
                Line("Player", "FOLLOW_GHOST_END_1"));
        }
    }
}
