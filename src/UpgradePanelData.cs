/// <summary>
/// Pairs a simulation entity with its UpgradePanel and a current index.
/// </summary>
public class UpgradePanelData
{
    public SocialSimulator.Data.Entity Entity;
    public UpgradePanel Panel;
    public int CurrentIndex;
}
