/*
 * Loads a fixed set of localized string tables into one static holder and serves lookups from it.
 * Start runs LoadTables to completion by draining its enumerator. It then subscribes to locale
 * changes, so each change clears Loaded and reloads every table for the new locale. While loading,
 * the three name tables also publish their entry keys as the name lists in
 * SocialSimulator.Data.Names. GetTableById maps a StringTableId to the loaded table, and
 * GetLocalizedString turns a table and a key into text, falling back to the key itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public class StringTables : MonoBehaviour
{
    /// <summary>
    /// Set in Start, so it stays null until the first instance starts, and a later instance's Start
    /// overwrites it.
    /// </summary>
    public static StringTables Instance;

    //standard strings

    public bool Loaded = false;
    /// <summary>
    /// True only while LoadTables runs. Together with Loaded it turns a second LoadTables call into
    /// a no-op, so a reload first needs Loaded cleared, as the locale handler does.
    /// </summary>
    public bool Loading = false;

    /// <summary>
    /// Inspector references to the tables. LoadTables fetches each one for the current locale and
    /// stores the result in the same-named field of AllStringTables.
    /// </summary>
    public LocalizedStringTable Greetings;
    public LocalizedStringTable Farewells;
    public LocalizedStringTable GiftReactions;
    public LocalizedStringTable InsultReactions;
    public LocalizedStringTable QuestReactions;
    public LocalizedStringTable Conversations;
    public LocalizedStringTable CutsceneDialogs;
    public LocalizedStringTable ShopHourStrings;
    public LocalizedStringTable AnimalStrings;
    public LocalizedStringTable QuestStrings;
    public LocalizedStringTable MoodletStrings;
    public LocalizedStringTable ItemStrings;
    public LocalizedStringTable MapStrings;
    public LocalizedStringTable Mail;
    public LocalizedStringTable CommonTokens;
    public LocalizedStringTable GravestoneStrings;
    public LocalizedStringTable PillarStrings;
    public LocalizedStringTable HobbyStrings;
    public LocalizedStringTable FemaleNames;
    public LocalizedStringTable MaleNames;
    public LocalizedStringTable LastNames;
    public LocalizedStringTable UniqueNames;
    public LocalizedStringTable SkillStrings;
    public LocalizedStringTable UIStrings;
    public LocalizedStringTable TraitStrings;
    public LocalizedStringTable ProfessionStrings;
    public LocalizedStringTable Blessings;

    /// <summary>
    /// Null before the first load. Each load replaces it with a fresh, empty holder, so a field
    /// stays null until its table has been fetched.
    /// </summary>
    public static LoadedStringTables AllStringTables;

    /// <summary>
    /// Kept so OnDestroy can remove exactly the delegate that Start added.
    /// </summary>
    private System.Action<Locale> localeChangedHandler;

    // Start is called before the first frame update
    private void Start()
    {
        Instance = this;
        // The loop ignores what the enumerator yields and just steps it to the end, so every table
        // is fetched before Start returns instead of being spread over frames as StartCoroutine
        // would do.
        var loader = LoadTables();
        while (loader.MoveNext()) { }

        localeChangedHandler = delegate
        {
            // Clearing Loaded is required: otherwise LoadTables returns at once and the previous
            // locale's tables stay in use.
            Loaded = false;
            var reloader = LoadTables();
            while (reloader.MoveNext()) { }
        };
        LocalizationSettings.SelectedLocaleChanged += localeChangedHandler;
    }

    private void OnDestroy()
    {
        // Null when Start never ran, so there is nothing to remove.
        if (localeChangedHandler != null)
        {
            LocalizationSettings.SelectedLocaleChanged -= localeChangedHandler;
        }
    }

    /// <summary>
    /// Needs a load to have started. Before the first load AllStringTables is null and any id
    /// throws, and during a reload tables not yet fetched come back null. An id with no case falls
    /// through to the exception below.
    /// </summary>
    public static StringTable GetTableById(StringTableId id)
    {
        switch (id)
        {
            case StringTableId.GREETINGS:
                return AllStringTables.Greetings;
            case StringTableId.FAREWELLS:
                return AllStringTables.Farewells;
            case StringTableId.GIFTREACTIONS:
                return AllStringTables.GiftReactions;
            case StringTableId.INSULT_REACTIONS:
                return AllStringTables.InsultReactions;
            case StringTableId.QUEST_REACTIONS:
                return AllStringTables.QuestReactions;
            case StringTableId.CONVERSATIONS:
                return AllStringTables.Conversations;
            case StringTableId.CUTSCENE_DIALOGS:
                return AllStringTables.CutsceneDialogs;
            case StringTableId.SHOP_HOUR_STRINGS:
                return AllStringTables.ShopHourStrings;
            case StringTableId.ANIMAL_STRINGS:
                return AllStringTables.AnimalStrings;
            case StringTableId.QUEST_STRINGS:
                return AllStringTables.QuestStrings;
            case StringTableId.MOODLET_STRINGS:
                return AllStringTables.MoodletStrings;
            case StringTableId.ITEM_STRINGS:
                return AllStringTables.ItemStrings;
            case StringTableId.MAP_STRINGS:
                return AllStringTables.MapStrings;
            case StringTableId.MAIL:
                return AllStringTables.Mail;
            case StringTableId.COMMON_TOKENS:
                return AllStringTables.CommonTokens;
            case StringTableId.GRAVESTONE_STRINGS:
                return AllStringTables.GravestoneStrings;
            case StringTableId.PILLAR_STRINGS:
                return AllStringTables.PillarStrings;
            case StringTableId.HOBBY_STRINGS:
                return AllStringTables.HobbyStrings;
            case StringTableId.FEMALE_NAMES:
                return AllStringTables.FemaleNames;
            case StringTableId.MALE_NAMES:
                return AllStringTables.MaleNames;
            case StringTableId.LAST_NAMES:
                return AllStringTables.LastNames;
            case StringTableId.UNIQUE_NAMES:
                return AllStringTables.UniqueNames;
            case StringTableId.SKILL_STRINGS:
                return AllStringTables.SkillStrings;
            case StringTableId.UI_STRINGS:
                return AllStringTables.UIStrings;
            case StringTableId.TRAIT_STRINGS:
                return AllStringTables.TraitStrings;
            case StringTableId.PROFESSION_STRINGS:
                return AllStringTables.ProfessionStrings;
            case StringTableId.BLESSINGS:
                return AllStringTables.Blessings;
        }

        throw new System.Exception("Unknown string table id");
    }

    public IEnumerator LoadTables()
    {
        // The early exit stops a load from restarting or repeating, and on this path
        // AllStringTables is left untouched.
        if (Loaded || Loading) yield break;

        // The holder is swapped before any table is fetched. Readers during a reload therefore see
        // a partly filled holder, with nulls, rather than the previous locale's tables.
        AllStringTables = new LoadedStringTables();

        Loading = true;

        // Each step fetches one table, yields it, then stores it. The draining loops in Start do
        // not use the yielded value.
        var table = Greetings.GetTable();
        yield return table;
        AllStringTables.Greetings = (StringTable)table;

        table = Farewells.GetTable();
        yield return table;
        AllStringTables.Farewells = (StringTable)table;

        table = GiftReactions.GetTable();
        yield return table;
        AllStringTables.GiftReactions = (StringTable)table;

        table = InsultReactions.GetTable();
        yield return table;
        AllStringTables.InsultReactions = (StringTable)table;

        table = QuestReactions.GetTable();
        yield return table;
        AllStringTables.QuestReactions = (StringTable)table;

        table = Conversations.GetTable();
        yield return table;
        AllStringTables.Conversations = (StringTable)table;

        table = CutsceneDialogs.GetTable();
        yield return table;
        AllStringTables.CutsceneDialogs = (StringTable)table;

        table = ShopHourStrings.GetTable();
        yield return table;
        AllStringTables.ShopHourStrings = (StringTable)table;

        table = AnimalStrings.GetTable();
        yield return table;
        AllStringTables.AnimalStrings = (StringTable)table;

        table = QuestStrings.GetTable();
        yield return table;
        AllStringTables.QuestStrings = (StringTable)table;

        table = MoodletStrings.GetTable();
        yield return table;
        AllStringTables.MoodletStrings = (StringTable)table;

        table = ItemStrings.GetTable();
        yield return table;
        AllStringTables.ItemStrings = (StringTable)table;

        table = MapStrings.GetTable();
        yield return table;
        AllStringTables.MapStrings = (StringTable)table;

        table = Mail.GetTable();
        yield return table;
        AllStringTables.Mail = (StringTable)table;

        table = CommonTokens.GetTable();
        yield return table;
        AllStringTables.CommonTokens = (StringTable)table;

        table = GravestoneStrings.GetTable();
        yield return table;
        AllStringTables.GravestoneStrings = (StringTable)table;

        table = PillarStrings.GetTable();
        yield return table;
        AllStringTables.PillarStrings = (StringTable)table;

        table = HobbyStrings.GetTable();
        yield return table;
        AllStringTables.HobbyStrings = (StringTable)table;

        table = FemaleNames.GetTable();
        yield return table;
        AllStringTables.FemaleNames = (StringTable)table;

        // This must run before table is reassigned, because the keys come from the FemaleNames
        // table just fetched. It collects the shared entry keys, not the localized values, so the
        // list matches in every locale and follows the order of the shared entries.
        List<string> names = new List<string>();
        foreach (var f in ((LocalizationTable)table).SharedData.Entries)
        {
            names.Add(f.Key);
        }

        SocialSimulator.Data.Names.FemaleNames = names;

        table = MaleNames.GetTable();
        yield return table;
        AllStringTables.MaleNames = (StringTable)table;
        // A new list for each table, so the female, male and last name lists are separate objects.
        names = new List<string>();

        foreach (var f in ((LocalizationTable)table).SharedData.Entries)
        {
            names.Add(f.Key);
        }

        SocialSimulator.Data.Names.MaleNames = names;

        table = LastNames.GetTable();
        yield return table;
        AllStringTables.LastNames = (StringTable)table;

        names = new List<string>();
        foreach (var f in ((LocalizationTable)table).SharedData.Entries)
        {
            names.Add(f.Key);
        }

        SocialSimulator.Data.Names.LastNames = names;

        table = UniqueNames.GetTable();
        yield return table;
        AllStringTables.UniqueNames = (StringTable)table;

        table = SkillStrings.GetTable();
        yield return table;
        AllStringTables.SkillStrings = (StringTable)table;

        table = UIStrings.GetTable();
        yield return table;
        AllStringTables.UIStrings = (StringTable)table;

        table = TraitStrings.GetTable();
        yield return table;
        AllStringTables.TraitStrings = (StringTable) table;

        table = ProfessionStrings.GetTable();
        yield return table;
        AllStringTables.ProfessionStrings = (StringTable)table;

        table = Blessings.GetTable();
        yield return table;
        AllStringTables.Blessings = (StringTable)table;

        // Set only after the last table is stored, so Loaded being true means every
        // AllStringTables field has been assigned.
        Loaded = true;
        Loading = false;
    }
    

    /// <summary>
    /// On a null table or a blank id, returns the id itself with no warning. On a missing entry,
    /// logs a warning unless supressWarning is set and also returns the id, so callers always get a string back.
    /// </summary>
    public static string GetLocalizedString(StringTable table, string id, bool supressWarning = false)
    {
        if(table == null || string.IsNullOrWhiteSpace(id))
        {
            return id;
        }

        // The entry is looked up by its key name; the fallback rules above cover a miss.
        var entry = table.GetEntry(id);

        if(entry == null)
        {
            if (!supressWarning)
            {
                Debug.LogWarning($"Could not find id {id} in locale {LocalizationSettings.SelectedLocale} in string table {table.name}");
            }
            return id;
        }

        return entry.GetLocalizedString();
    }
}


/// <summary>
/// Plain holder with one loaded table per category. LoadTables builds a new one for each load, and
/// GetTableById reads from it.
/// </summary>
public class LoadedStringTables
{
    public StringTable Greetings;
    public StringTable Farewells;
    public StringTable GiftReactions;
    public StringTable InsultReactions;
    public StringTable QuestReactions;
    public StringTable Conversations;
    public StringTable CutsceneDialogs;
    public StringTable ShopHourStrings;
    public StringTable AnimalStrings;
    public StringTable QuestStrings;
    public StringTable MoodletStrings;
    public StringTable ItemStrings;
    public StringTable MapStrings;
    public StringTable Mail;
    public StringTable CommonTokens;
    public StringTable GravestoneStrings;
    public StringTable PillarStrings;
    public StringTable HobbyStrings;
    public StringTable FemaleNames;
    public StringTable MaleNames;
    public StringTable LastNames;
    public StringTable UniqueNames;
    public StringTable SkillStrings;
    public StringTable UIStrings;
    public StringTable TraitStrings;
    public StringTable ProfessionStrings;
    public StringTable Blessings;
}
