/// <summary>
/// Why a character died, kept as the number in the character's "DeathReason" stat
/// (Simulation writes 1 to 4 directly).
/// </summary>
public enum DeathReason
{
    DISEASE = 1,
    OLD_AGE = 2,
    HUNGER = 3,
    BAD_HEALTH = 4,
    POISON = 5,
}

/// <summary>
/// The age a starting character begins at.
/// </summary>
public enum StartingCharacterAgeGroup
{
    BABY,
    CHILD,
    ADULT,
    ELDERLY,
}

/// <summary>
/// The wedding outfit picked, as the sprites' WeddingOverride number: 1 follows the character's
/// gender and 2 is the dress (0 is no override).
/// </summary>
public enum Outfit
{
    WEDDING_1 = 1,
    WEDDING_2 = 2,
}

/// <summary>
/// Whether a villager can be chosen to move in: NONE (0) is free to choose.
/// </summary>
public enum MoveInState
{
    NONE = 0,
    MARRIED,
    LOCKED,
}
