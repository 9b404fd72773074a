using System;

/// <summary>
/// The way a character or a spot faces. EITHER means no preference. Tasks keep the name
/// (ToString) in their status, so the names must stay as they are.
/// </summary>
public enum Facing
{
    LEFT,
    RIGHT,
    FRONT,
    BACK,
    LEFT_FRONT,
    LEFT_BACK,
    RIGHT_FRONT,
    RIGHT_BACK,
    EITHER,
}

/// <summary>
/// Who may pass through a destination. A destination is open to a walker when all of its bits are in
/// the walker's allowances, so NONE (0) is open to everyone and ALL may pass everywhere.
/// </summary>
[Flags]
public enum FLAGGED_LOCATION_ALLOWANCES
{
    NONE = 0,
    ALL = ~0,
}

/// <summary>
/// A group of items that a destination can hold while idling. NONE (0) is no group; the mixed-case
/// names are the keys of GameData.ItemGroups.
/// </summary>
public enum ItemGroup
{
    NONE = 0,
    EVENT_LANTERN,
    Basic,
    Banners,
    RosePaths,
    Spacers,
}

/// <summary>
/// Directions of input that walk the player into a door; they combine with OR.
/// </summary>
[Flags]
public enum WalkDirection
{
    LEFT = 1 << 0,
    RIGHT = 1 << 1,
    UP = 1 << 2,
    DOWN = 1 << 3,
}
