/// <summary>
/// Save form of the winter gala state, with the quest stored as an int.
/// </summary>
public class WinterGalaDataSave
{
    public bool Accepted;
    public bool PastDue;
    public int Total;
    public int Quest;
}
