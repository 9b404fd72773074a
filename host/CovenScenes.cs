// The witches' coven as its sections hold it: the dialog cutscene of each venue, which plays the
// first time the player comes in (the game records it by the section's name: the first night's
// ritual in Section_04_WitchCoven_Middle, the nights after in Section_04_WitchCoven).
public static partial class Scenes
{
    public static void BuildCovenCutscenes(string section)
    {
        if (section == "Section_04_WitchCoven_Middle")
        {
            // The witch, brought to the venue as it begins (the game moves her there only after
            // the player's sleep to midnight), leads the ritual.
            DialogCutscene ritual = Cutscene("WitchCovenRitual", false,
                Line("Agnes", "WITCH_COVEN_1"),
                Line("Agnes", "WITCH_COVEN_2"));
            ritual.MovingLoops.Add(new DialogCutsceneNPCMovingLoop { Character = "Agnes", Locations = new[] { new DialogCutsceneLocation { Scene = section, Location = "WitchStart" } } });
        }
        else if (section == "Section_04_WitchCoven")
        {
            Cutscene("WitchCoven", false,
                Line("Agnes", "WITCH_COVEN_AGAIN"));
        }
    }
}
