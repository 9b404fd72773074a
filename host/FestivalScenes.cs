// The festivals' dialog cutscenes, in the sections where the game asks for them by name (see
// host/Cutscenes.cs); each ignores generally, so it plays only on its festival.
public static partial class Scenes
{
    public static void BuildFestivalCutscenes(string section)
    {
        if (section == FirstSection)
        {
            // Fishing Day's end, at the party once the fishing stops at four.
            Cutscene("FishingDayEnd", true,
                Line("FishingDayDirector", "FISHING_DAY_END_1"),
                Line("FishingDayWinner", "FISHING_DAY_END_2"));
        }
        else if (section == "Section_01")
        {
            // The Lantern Festival's release, for the player who joined with a lantern: after the
            // first line the participants let theirs go (within a quarter of an hour of the game's
            // time from nine, a minute of it a second), then the player takes the release pose
            // (task 60, whose clip lets the lantern go). The town holds the released lanterns.
            Cutscene("LanternFestival", true,
                Line("Player", "LANTERN_FESTIVAL_1"),
                Wait(25f),
                Animate("Player", new CutsceneAnimation { Animation = 60, WalkType = -1 }),
                Wait(2f),
                Line("Player", "LANTERN_FESTIVAL_2"));
            SceneObjects.Make<LanternController>("Lanterns");
        }
        else if (section == "Section_04_ForestField")
        {
            // The Bake-Off's end, at the venue once the judges have tasted: the first judge names
            // the winner.
            Cutscene("BakeOff", true,
                Line("BakeOffJudge1", "BAKE_OFF_END_1"),
                Line("BakeOffJudge1", "BAKE_OFF_END_2"));
        }
        else if (section == "Section_03_TentInterior")
        {
            // The crafting contest in the tent at three: the player's entry is chosen as it
            // begins, then the host and the winner speak. Its cast, brought to the tent as it
            // begins, is the host at the front and the contestants who may win at their tables.
            DialogCutscene contest = Cutscene("CraftingContest", true,
                Line("CraftingContestHost", "CRAFTING_CONTEST_1"),
                Line("CraftingContestWinner", "CRAFTING_CONTEST_2"));
            string[] cast = { "CraftingContestHost", "CraftingContestant1", "CraftingContestant2", "CraftingContestant3" };
            string[] places = { "Contest_Host", "Contest_Table_1", "Contest_Table_2", "Contest_Table_3" };
            for (int i = 0; i < cast.Length; i++)
            {
                contest.MovingLoops.Add(new DialogCutsceneNPCMovingLoop { Character = cast[i], Locations = new[] { new DialogCutsceneLocation { Scene = section, Location = places[i] } } });
            }
        }
    }
}
