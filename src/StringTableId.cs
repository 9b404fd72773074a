/// <summary>
/// The game's string tables. The values follow the order of StringTables.GetTableById, and saves and
/// code store them as numbers (FEMALE_NAMES = 18, MALE_NAMES = 19).
/// </summary>
public enum StringTableId
{
    GREETINGS = 0,
    FAREWELLS = 1,
    GIFTREACTIONS = 2,
    INSULT_REACTIONS = 3,
    QUEST_REACTIONS = 4,
    CONVERSATIONS = 5,
    CUTSCENE_DIALOGS = 6,
    SHOP_HOUR_STRINGS = 7,
    ANIMAL_STRINGS = 8,
    QUEST_STRINGS = 9,
    MOODLET_STRINGS = 10,
    ITEM_STRINGS = 11,
    MAP_STRINGS = 12,
    MAIL = 13,
    COMMON_TOKENS = 14,
    GRAVESTONE_STRINGS = 15,
    PILLAR_STRINGS = 16,
    HOBBY_STRINGS = 17,
    FEMALE_NAMES = 18,
    MALE_NAMES = 19,
    LAST_NAMES = 20,
    UNIQUE_NAMES = 21,
    SKILL_STRINGS = 22,
    UI_STRINGS = 23,
    TRAIT_STRINGS = 24,
    PROFESSION_STRINGS = 25,
    BLESSINGS = 26,
}
