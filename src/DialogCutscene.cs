using System;
using System.Collections.Generic;

using UnityEngine;

using SocialSimulator;
using SocialSimulator.Data;

/// <summary>
/// One step of a scripted dialog scene; only the fields for its Type are read.
/// </summary>
[Serializable]
public class DialogCutscenePiece
{
    public DialogCutscenePieceType Type;

    public string Character;
    public string Dialog;

    // dialog start options
    public string Scene;
    public string Location;

    // dialog choice options
    public int ItemId;

    // time skip options
    public float Time;

    // camera shake options
    public float Amount;

    // camera move and track options
    public bool Blocking;
    public Vector3 CameraPosition;

    // npc move to options
    public CutsceneAnimation AnimationType;

    // item place options
    public GameObject Object;

    // attach prefab options
    public GameObject ObjectToAttach;

    // passout options
    public AnimationCurve Curve;

    // sun rise set options
    public AnimationCurve Curve2;

    // change weather options
    public WeatherType WeatherType;

    public bool Activate;
    public Color Color;
    public int Phase;
}

/// <summary>
/// A place an NPC goes to in a moving loop, and how long it stays there.
/// </summary>
[Serializable]
public class DialogCutsceneLocation {
    public string Scene;
    public string Location;
    public long TimeToStay;
}

/// <summary>
/// One character's repeating route through Locations during a dialog scene.
/// </summary>
[Serializable]
public class DialogCutsceneNPCMovingLoop {
    public string Character;
    public DialogCutsceneLocation[] Locations;
    public float InitialStay;
}

/// <summary>
/// Holds the pieces, NPC loops and objects to restore for a dialog scene.
/// </summary>
public class DialogCutscene : MonoBehaviour
{
    public bool IgnoreGenerally;

    public List<DialogCutscenePiece> Pieces;
    public List<DialogCutsceneNPCMovingLoop> MovingLoops;
    public List<GameObject> ToReset;
    public List<GameObject> ToResetRotation;

    public bool SuppressFadeIn;
}
