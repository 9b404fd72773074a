/// <summary>
/// Steam achievements. GameData.ClaimAchievement passes the name to Steam as the achievement's
/// API name, so the names must stay as they are.
/// </summary>
public enum Achievement
{
    ACH_ADOPT_CAT,
    ACH_ALL_BARNANIMALS,
    ACH_ALL_DAIRY,
    ACH_BEFRIEND_EVERYONE,
    ACH_BLOOD_MOON,
    ACH_BUTCHER_ANIMAL,
    ACH_COMPLETE_HOUSE,
    ACH_COOK_ALL,
    ACH_DYE_5_CLOTHES,
    ACH_EARN_100K,
    ACH_FIND_JEWEL,
    ACH_FISH_10,
    ACH_GET_30_BLUEPRINTS,
    ACH_GET_ALLFISH,
    ACH_GET_DOG,
    ACH_GROW_ALL,
    ACH_HAVE_CHILD,
    ACH_JOIN_COVEN,
    ACH_LEARN_ALL_DYES,
    ACH_MAKE_ENEMY,
    ACH_PAY_TAXES,
    ACH_PET_ANIMALS,
    ACH_POISON_SOMEONE,
    ACH_UPGRADE_HOUSE,
    ACH_WIN_ALL_EVENTS,
    ACH_WIN_BAKEOFF,
}

/// <summary>
/// Which record a collection book category checks to mark an item: dishes cooked or fish caught.
/// </summary>
public enum AchievementCompare
{
    COOKING,
    FISHING,
}

/// <summary>
/// Events the player can win; each distinct one counts toward ACH_WIN_ALL_EVENTS.
/// </summary>
public enum HolidayEvent
{
    HALLOWEEN,
    WINTER_GALA,
    GRANGE_CONTEST,
    ANIMAL_CONTEST,
    BAKE_OFF,
}

/// <summary>
/// What a pillar requirement counts.
/// </summary>
public enum PillarRequirementType
{
    ITEM,
    COLLECTION,
    RECIPES,
    FRIENDS,
    GIFT_FAVORITE,
    QUESTS,
    MARRIAGE,
}
