/// <summary>
/// The kind of a letter. INFORMATIONAL (0) is a plain letter.
/// </summary>
public enum MailType
{
    INFORMATIONAL = 0,
    REPAIR,
    FUNERAL,
    WEDDING,
    HALLOWEEN,
    FISHING,
    WINTER_GALA,
    CRAFTING_CONTEST,
    LANTERN_FESTIVAL,
    FALL_FESTIVAL,
    BAKE_OFF,
    WITCH_COVEN,
    RICKETT,
}

/// <summary>
/// The player's answer to a quest offered by mail. UNDECIDED (0) is an offer not yet answered,
/// whose days run out until it expires.
/// </summary>
public enum MailQuestStatus
{
    UNDECIDED = 0,
    PENDING,
    ACCEPTED,
    REJECTED,
    EXPIRED,
    CANCELLED,
}
