/// <summary>
/// Ids of base entities that code spawns by name. WOLF is the entity that a location-group quest
/// places to hold its item (id 8010, as the other quest screens write it).
/// </summary>
public enum Entities : long
{
    WOLF = 8010,
}
