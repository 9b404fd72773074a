// The dialog cutscenes that a section holds, as its scene would: DialogCutscene objects that the
// game finds by name when the section loads (GameData.SceneLoaded) and plays piece by piece. Each
// line is a speaker's role, as GameData.GetCutsceneCharacter resolves it ("Player", a villager's
// given name, or a festival role), and a key of the CUTSCENE_DIALOGS string table
// (data/Localization/<locale>/CutsceneDialogs.json).
using UnityEngine;

public static partial class Scenes
{
    // The cutscenes of the section being built.
    public static void BuildCutscenes(string section)
    {
        BuildFestivalCutscenes(section);
        BuildCovenCutscenes(section);
        BuildGhostCutscenes(section);
        if (section == "Section_04_Cave_Interior_Center")
        {
            // The cave's cutscene, played the first time the player comes in; the game also asks
            // for it by name once the player is a friend of the villager tagged "Rickett".
            Cutscene("OldMan", false,
                Line("Abel", "OLD_MAN_1"),
                Animate("Abel", new CutsceneAnimation { Animation = -1, WalkType = -1, FaceState = 3 }),
                Line("Abel", "OLD_MAN_2"));
        }
        else if (section == "Section_01_TownHall")
        {
            // The player's wedding, which the game asks for by name when it brings the player
            // here dressed for it.
            Cutscene("Wedding", true,
                Line("Officiant", "WEDDING_1"),
                Line("Partner", "WEDDING_2"),
                Line("Player", "WEDDING_3"));
        }
    }

    // A DialogCutscene object named name in the scene being built, with these pieces. One that
    // ignores generally plays only where the game asks for it by name.
    public static DialogCutscene Cutscene(string name, bool ignoreGenerally, params DialogCutscenePiece[] pieces)
    {
        return SceneObjects.Make<DialogCutscene>(name, null, cutscene =>
        {
            cutscene.IgnoreGenerally = ignoreGenerally;
            cutscene.Pieces.AddRange(pieces);
        });
    }

    // A line that the speaker in this role says: the string of this key.
    public static DialogCutscenePiece Line(string role, string key)
    {
        DialogCutscenePiece piece = new DialogCutscenePiece { Type = DialogCutscenePieceType.SPEECH, Character = role, Dialog = key };
        SceneObjects.FillDefaults(piece);
        return piece;
    }

    // The cutscene holds for this many seconds of the game's time, with no line shown.
    public static DialogCutscenePiece Wait(float seconds)
    {
        DialogCutscenePiece piece = new DialogCutscenePiece { Type = DialogCutscenePieceType.TIME_SKIP, Time = seconds };
        SceneObjects.FillDefaults(piece);
        return piece;
    }

    // The character in this role takes on the animation (held until the cutscene ends).
    public static DialogCutscenePiece Animate(string role, CutsceneAnimation animation)
    {
        DialogCutscenePiece piece = new DialogCutscenePiece { Type = DialogCutscenePieceType.ANIMATE, Character = role, AnimationType = animation };
        SceneObjects.FillDefaults(piece);
        return piece;
    }
}
