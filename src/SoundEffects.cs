/// <summary>
/// Sounds that play without a place in the world (menus, items, events). FreeSoundEffectInfo.Type maps
/// each value to its sound in the FreeSoundEffectInfos asset.
/// </summary>
public enum FreeSoundEffect
{
    SELECT,
    TAB,
    MENU_OPEN,
    MENU_CLOSE,
    MENU_TRADE,
    BABY_MENU,
    FAIL,
    SAVE_SUCCESS,
    LEVEL_UP,
    RECIPE_LEARNED,
    QUEST_TURN_IN,
    DEATH,
    HOUSE_UPGRADE,
    FIX_BRIDGE,
    FOLLOW_GHOST_START,
    ITEM_PICKUP,
    ITEM_DROP,
    ITEM_BREAK,
    ITEM_ROT,
    TRASH,
    CHEST_OPEN,
    CHEST_CLOSE,
    DRAWER_OPEN,
    DRAWER_CLOSE,
    MAILBOX_OPEN,
    MAILBOX_CLOSE,
    LETTER_OPEN,
    FISH_ALERT,
    FISH_EVENT_ACCEPT,
    FISH_SUCCESS,
    FISH_FAILURE,
}

/// <summary>
/// Sounds that play at a place in the world. Animation events carry the value as their int parameter,
/// and NONE (0) means no sound.
/// </summary>
public enum LocationSoundEffect
{
    NONE = 0,
    STEP,
    STEP_INSIDE,
    STEP_OUTSIDE,
    STEP_WATER,
    TALK,
    DOOR_OPEN,
    DOOR_CLOSE,
    GATE_OPEN,
    GATE_CLOSE,
    SHAKE_FOLIAGE,
    BIRD_FLAP,
    FOOD_SUCCESS,
    FOOD_FAIL,
}

/// <summary>
/// Why an ambient track stops. NONE (0) is also the value of a new array's elements.
/// </summary>
public enum AmbientStopReason
{
    NONE = 0,
    TIME,
    OTHER,
}
