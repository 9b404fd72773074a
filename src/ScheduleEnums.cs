/// <summary>
/// What a character does in a slot of the day's schedule. The names show in messages.
/// </summary>
public enum ScheduleSlotType
{
    CHORES,
    FOOD,
    SLEEP,
    BABY,
    PROFESSION,
    HOBBY,
    SOCIAL,
    VISIT_STORE,
    FUNERAL,
    WEDDING,
    WANDER_FOOD,
    // The bed, as GameData.ScheduledSlotToSlot names it.
    HOME = SLEEP,
}

/// <summary>
/// How a schedule slot names its place: one location, every location of a group, one member of a
/// group, or wandering.
/// </summary>
public enum SlotType
{
    LOCATION,
    LOCATION_GROUP,
    LOCATION_GROUP_SINGLE,
    WANDER,
}
