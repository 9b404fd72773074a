// Gameplay options kept in config.json and in saves as numbers. A new config leaves these fields
// at 0, so the first value of each is the default that PlayerConfig names.

/// <summary>
/// How fast characters age: NORMAL (0) is the standard speed, FAST twice it, SLOW half of it.
/// </summary>
public enum AgingMode
{
    NORMAL = 0,
    FAST,
    SLOW,
    OFF,
}

/// <summary>
/// Who can catch diseases: everyone (ON, 0), only NPCs, or nobody.
/// </summary>
public enum DiseasesMode
{
    ON = 0,
    NPC_ONLY,
    OFF,
}

/// <summary>
/// Whose pregnancies show: everyone's (ALL, 0), only the player's family's, or nobody's.
/// </summary>
public enum VisiblePregnancy
{
    ALL = 0,
    FAMILY_ONLY,
    OFF,
}
