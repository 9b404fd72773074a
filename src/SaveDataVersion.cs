/// <summary>
/// Carries only a long Version, the same field as SaveData.Version.
/// </summary>
public class SaveDataVersion
{
    public long Version;
}
