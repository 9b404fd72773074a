using System;

/// <summary>
/// How a character looks and moves during a cutscene. Animation and WalkType -1 and held objects 0
/// leave that value unchanged; a Speed of 0 keeps the animators' speed.
/// </summary>
[Serializable]
public class CutsceneAnimation
{
    public int Animation;
    public long HeldObject1;
    public long HeldObject2;
    public float Speed;
    public int EyeState;
    public int MouthState;
    public int FaceState;
    public int WalkType;
}
