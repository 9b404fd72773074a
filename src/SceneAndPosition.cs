/// <summary>
/// Pairs a scene name with a serializable position and a LocationNotSet flag.
/// </summary>
public class SceneAndPosition
{
    public SerializableVector3 Position;
    public string Scene;
    public bool LocationNotSet;
}
