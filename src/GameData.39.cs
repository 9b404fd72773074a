using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SocialSimulator;
using SocialSimulator.Data;

public partial class GameData : MonoBehaviour
{
    /// <summary>
    /// Plays the dialog cutscene that StartCutscene set up, one piece a line. A SPEECH piece shows
    /// its line over the speaker and holds until the bubble is closed; an ANIMATE piece sets the
    /// character's cutscene animation, which WalkingScript reads, and goes straight on. Time is
    /// the time spent on the current line. Past the last piece (where SkipCutscene also puts the
    /// line) the cutscene ends. Nothing runs while a menu is open or the screen fades.
    /// </summary>
    void UpdateCutscene()
    {
        if (CutsceneMode != CutsceneMode.TOTAL || MenuOpen || Fading)
        {
            return;
        }
        // The skip key is held down; an unskippable cutscene ignores it.
        if (GameInputManager.SkipCutsceneDown && !CurrentCutscene.Unskippable)
        {
            SkipCutscene();
        }

        List<DialogCutscenePiece> pieces = CurrentCutscene.DialogCutscene.Pieces;
        while (CurrentCutscene.Line < pieces.Count)
        {
            DialogCutscenePiece piece = pieces[CurrentCutscene.Line];
            Character character = GetCutsceneCharacter(piece.Character);
            if (piece.Type == DialogCutscenePieceType.SPEECH)
            {
                if (CurrentCutscene.SpeechBubble != CurrentCutscene.Line)
                {
                    CurrentCutscene.SpeechBubble = CurrentCutscene.Line;
                    string text = GetLocalizedString(piece.Dialog, StringTableId.CUTSCENE_DIALOGS);
                    foreach (KeyValuePair<string, string> replace in CurrentCutscene.ReplaceStrings)
                    {
                        text = text.Replace(replace.Key, replace.Value);
                    }
                    // A speaker who is not in the section gets no bubble, and the line passes.
                    if (character != null)
                    {
                        AddSpeechBubble(character, text);
                    }
                    // The bubble kept from the line before is now either in use or not needed.
                    if (CurrentCutscene.ReuseBubble != null && !_speechBubbles.ContainsValue(CurrentCutscene.ReuseBubble))
                    {
                        Destroy(CurrentCutscene.ReuseBubble.gameObject);
                    }
                    CurrentCutscene.ReuseBubble = null;
                }
                if (character != null && _speechBubbles.ContainsKey(character))
                {
                    CurrentCutscene.Time += Time.unscaledDeltaTime;
                    return;
                }
            }
            else if (piece.Type == DialogCutscenePieceType.ANIMATE && character != null)
            {
                CurrentCutscene.Animation[character] = piece.AnimationType;
            }
            CurrentCutscene.Line++;
            CurrentCutscene.Time = 0;
        }
        EndCutscene();
    }

    /// <summary>
    /// Puts back what the cutscene moved, hid or took out, records it as played and returns to
    /// plain play at the game's speed.
    /// </summary>
    void EndCutscene()
    {
        foreach (Character c in _speechBubbles.Keys.ToList())
        {
            RemoveSpeechBubble(c);
        }
        if (CurrentCutscene.ReuseBubble != null)
        {
            Destroy(CurrentCutscene.ReuseBubble.gameObject);
            CurrentCutscene.ReuseBubble = null;
        }

        foreach (KeyValuePair<Transform, Vector3> position in CurrentCutscene.OriginalPositions)
        {
            position.Key.position = position.Value;
        }
        foreach (KeyValuePair<Transform, Quaternion> rotation in CurrentCutscene.OriginalRotations)
        {
            rotation.Key.rotation = rotation.Value;
        }
        CurrentCutscene.CameraMagnet.MagnetLocation.localPosition = CurrentCutscene.OriginalMagnetLocation;

        foreach (Tuple<Character, UnityDestination> removed in CurrentCutscene.RemovedCharacters)
        {
            removed.Item1.Location = new UnityLocation()
            {
                Scene = removed.Item2.Scene,
                First = removed.Item2,
                LastKnownLocation = new SerializableVector3(removed.Item2.Position)
            };
        }
        CurrentCutscene.RemovedCharacters.Clear();

        // Credits roll over a hidden HUD, unless the cutscene asks for it back.
        if (!CurrentCutscene.ShowCredits || CurrentCutscene.ShowHudAfterCutscene)
        {
            foreach (GameObject hudItem in HUD)
            {
                hudItem.SetActive(true);
            }
        }

        if (!PlayedCutscenes.Contains(_currentScene))
        {
            PlayedCutscenes.Add(_currentScene);
        }
        string name = CurrentCutscene.DialogCutscene.name;
        if (name == "FishingDayEnd" && FishingData != null)
        {
            FishingData.CutscenePlayed = true;
        }
        else if (name == "BakeOff" && BakeOffData != null)
        {
            BakeOffData.CutscenePlayed = true;
        }
        else if (name == "LanternFestival" && LanternFestivalData != null)
        {
            LanternFestivalData.CutscenePlayed = true;
        }
        else if (_currentScene == "Section_03_TentInterior" && CraftingContestData != null && IsHoliday() == "CraftingContest")
        {
            CraftingContestData.CutscenePlayed = true;
        }
        if (CurrentCutscene.Pillar != -1)
        {
            PillarsData.All[CurrentCutscene.Pillar].CutscenePlayed = true;
        }
        // The lanterns' release time belongs to this cutscene alone.
        CurrentCutscene.LanternTime = 0;

        CutsceneMode = CutsceneMode.NONE;
        Time.timeScale = SpeedMultiplier;
    }
}
