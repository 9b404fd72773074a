/// <summary>
/// Flags a blood moon for today and for yesterday, with a long Next value.
/// </summary>
public class BloodMoonData
{
    public bool Today = false;
    public bool Yesterday = false;
    public long Next;
}
