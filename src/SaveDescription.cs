/// <summary>
/// Pairs a SaveData with flags marking it new or dress-up.
/// </summary>
public class SaveDescription
{
    public bool IsNew;
    public SaveData SaveData;
    public bool IsDressUp;
}
