/// <summary>
/// Where a quest stands. ACTIVE (0) is a quest that is running; REWARDS is a quest whose
/// requirements are met and whose rewards wait to be collected.
/// </summary>
public enum QuestStatus
{
    ACTIVE = 0,
    REWARDS,
    COMPLETED,
    FAILED,
    CANCELLED,
}

/// <summary>
/// What a quest requirement asks of the player.
/// </summary>
public enum QuestRequirementType
{
    ITEM,
    TALK,
    INSULT,
    GIFT,
    MEET,
    PLACE,
    RELATIONSHIP,
    TURN_IN,
    STATUS,
}

/// <summary>
/// What a quest reward gives.
/// </summary>
public enum QuestRewardType
{
    ITEM,
    RELATIONSHIP,
    EXP,
    STATUS,
    QUEST,
    CUTSCENE,
    ALLOWSCENE,
}

/// <summary>
/// What fills each placeholder of a quest's description: a plain STRING takes the next entry of
/// Quest.Tags, the others a character's name.
/// </summary>
public enum QuestTags
{
    STRING,
    PLAYER_NAME,
    CHARACTER_NAME,
}

/// <summary>
/// The kind of quest that a procedural quest template makes.
/// </summary>
public enum ProceduralQuestType
{
    CREATE,
    GIFT,
    INSULT,
    SICK,
    LOST_ITEM,
    UNIQUE,
}

/// <summary>
/// What a quest text is chosen by: the quest's item or its location group.
/// </summary>
public enum TextCondition
{
    QUEST_ITEM,
    LOCATION_GROUP,
}
