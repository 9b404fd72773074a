/// <summary>
/// Two records, each pairing an item id with either tags or a location group.
/// </summary>
[System.Serializable]
public class UniqueSoldItem
{
    public long Item;
    public string[] Tags;
}

public class UniqueCollectable
{
    public long Item;
    public string LocationGroup;
}
