using System;

/// <summary>
/// A triangle of a map scene, as three indexes into CharacterToMapScene.Points.
/// </summary>
[Serializable]
public class TriangleIndicies
{
    public int First;
    public int Second;
    public int Third;
}
