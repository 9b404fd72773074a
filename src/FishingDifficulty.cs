using System;

/// <summary>
/// How hard one level of the fishing game is: how fast the fish turns and swims, and how many
/// points the line starts with.
/// </summary>
[Serializable]
public class FishingDifficulty
{
    public float MaxAngularSpeed;
    public float AngularAcceleration;
    public float FishSpeed;
    public int StartingPoints;
}
