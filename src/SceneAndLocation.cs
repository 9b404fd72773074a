using System;

/// <summary>
/// A location named by its scene and its name.
/// </summary>
[Serializable]
public class SceneAndLocation
{
    public string Scene;
    public string Location;
}
