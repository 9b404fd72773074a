/*
 * Plain data types holding the state of a running dialog cutscene. This includes the current line
 * and time, and from/to values paired with elapsed and total times for fades, camera moves, time
 * override, ambient, letterbox and ghost fades. Per-character and per-object entries are kept in
 * dictionaries. None of these types contain logic; other code reads and advances the fields.
 */
using System;
using System.Collections.Generic;
using SocialSimulator.Data;
using UnityEngine;

[System.Serializable]
public class CutsceneLoopInfo
{
    /// <summary>
    /// Loop state for one character, stored in CurrentCutscene.LoopInfo.
    /// </summary>
    public int LoopIndex;
    public float TimeToStay;
    public DialogCutsceneNPCMovingLoop MovingLoop;
}

[System.Serializable]
public class CutsceneMoveInfo
{
    /// <summary>
    /// Move or rotate state for one object. The same type serves both MoveInfo and RotateInfo.
    /// </summary>
    public Vector3 Initial;
    public Vector3 Destination;
    public float CurrentTime;
    public float TotalTime;
    public AnimationCurve Curve;
}

[System.Serializable]
public class CameraShakeInfo
{
    /// <summary>
    /// Shake state with a base position, an offset, two curves, a frequency and a running value.
    /// </summary>
    public Vector3 Initial;
    public Vector3 Offset;
    public float CurrentTime;
    public float TotalTime;
    public AnimationCurve Curve;
    public AnimationCurve Curve2;
    public float Frequency;
    public float Current;
}

[System.Serializable]
public class GhostFadeInfo
{
    /// <summary>
    /// Fade state for one character, stored in GhostFades.
    /// </summary>
    public float Initial;
    public float Destination;
    public float CurrentTime;
    public float TotalTime;
    public AnimationCurve Curve;
}

public class CurrentCutscene
{
    public DialogCutscene DialogCutscene;
    
    public int Line; //current line of cutscene
    public float Time;
    
    public float FadeTime;
    public float FadeTotalTime;

    public bool ShowHudAfterCutscene = false;
    public int SpeechBubble;

    public float CameraTime;
    public Vector3 CameraVelocity;

    /// <summary>
    /// Camera move endpoints, with their curve and total time held below.
    /// </summary>
    public Vector3 CameraMoveFrom;
    public Vector3 CameraMoveTo;
    public AnimationCurve CameraCurve;
    public float CameraTotalTime;

    public CameraMagnet CameraMagnet;

    /// <summary>
    /// The dictionaries start out null and must be created before use.
    /// </summary>
    public Dictionary<Character, CutsceneAnimation> Animation; //list of characters with active animation

    public float FadeFrom;
    public float FadeCurrent;
    public float FadeTo;
    public Color FadeColorFrom;
    public Color FadeColorTo;

    public List<Character> CameraMagnets;
    public Vector3 CameraMagnetLocation;
    public Vector3 OriginalMagnetLocation;
    
    public Dictionary<Character, CutsceneLoopInfo> LoopInfo;
    
    public Dictionary<GameObject, CutsceneMoveInfo> MoveInfo;
    public Dictionary<GameObject, CutsceneMoveInfo> RotateInfo;
    /// <summary>
    /// Override time from/to values with elapsed and total time.
    /// </summary>
    public float OverrideTimeFrom;
    public float OverrideTimeTo;
    public float OverrideTimeTime;
    public float OverrideTimeTotalTime;

    public SpeechBubble2 ReuseBubble;

    public float AmbientFadeFrom;
    public float AmbientFadeTo;
    public float AmbientTime;
    public float AmbientTotal;

    public float LetterboxFrom;
    public float LetterboxTo;
    public float LetterboxTime;
    public float LetterboxTotal;

    /// <summary>
    /// Characters taken out during the cutscene, each paired with a destination.
    /// </summary>
    public List<Tuple<Character, UnityDestination>> RemovedCharacters;

    public bool Unskippable;
    public Dictionary<string, string> ReplaceStrings;

    public float LanternTime;
    /// <summary>
    /// Transforms mapped to stored positions and rotations.
    /// </summary>
    public Dictionary<Transform, Vector3> OriginalPositions;
    public Dictionary<Transform, Quaternion> OriginalRotations;

    public Dictionary<Character, GhostFadeInfo> GhostFades;
    
    public CameraShakeInfo CameraShake;

    public int Pillar;

    public bool ShowCredits;
}
