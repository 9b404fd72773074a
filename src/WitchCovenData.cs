/// <summary>
/// Flags a coven for today and for yesterday, with a long Next value and flags for ritual, teleport
/// and clothes changes.
/// </summary>
public class WitchCovenData
{
    public bool Today = false;
    public bool Yesterday = false;
    public long Next;
    public bool Ritual = false;
    public bool Teleport = false;
    public bool ClothesChanged = false;
    public bool ClothesChangedBack = false;
}
