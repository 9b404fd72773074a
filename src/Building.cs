/// <summary>
/// Animal buildings. HouseType is an int in item data and animal infos: 1 is birds, 2 is pets.
/// </summary>
public static class Building
{
    public enum HouseTypes
    {
        Water = 3,
    }
}
