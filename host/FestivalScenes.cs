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
    }
}
