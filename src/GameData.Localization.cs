/*
 * Resolves player-facing text from the localization string tables, with most methods passing one
 * fixed table and an id to StringTables.GetLocalizedString. Quest and UI lookups can also fill
 * placeholders: they read the entry's ValuesMetadata, turn it into arguments through
 * Instance.GetTagsFromCharacter, and format with DialogFormat. Trait and profession names pick a
 * gendered variant from a comma-separated entry. Item gender and pluralization branch on the
 * selected locale's code.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Localization.Tables;
using System.Collections.Generic;
using SocialSimulator.Data;
using Humanizer;
using System.Linq;
using System;
using System.Linq.Expressions;
using Debug=UnityEngine.Debug; 
using Newtonsoft.Json;
using UnityEngine.Localization.Metadata;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization;
using System.Diagnostics;
using UnityEngine.Rendering;

public partial class GameData : MonoBehaviour {
    /// <summary>
    /// Passes false as the last argument and keeps only the second tuple element, so the generated
    /// title is discarded.
    /// </summary>
    internal string GenerateDialog(Character c, StringTable dialogs, List<string> tags = null, BaseItem gift = null, List<string> exclusive = null) {
        return GenerateDialogAndTitle(c, dialogs, tags, gift, exclusive, false).Item2;
    }

    /// <summary>
    /// If the string is blank, has no table entry, or fails to format, the method falls through and
    /// looks the quest string up again, returning it without placeholder substitution.
    /// </summary>
    public static string GetLocalizedTurnInQuestString(string id, Character c) {
        var s = GetLocalizedQuestString(id);

        if (!string.IsNullOrWhiteSpace(s)) {
            try {
                if (StringTables.AllStringTables.QuestStrings.GetEntry(id) is { } entry) {
                    var sharedEntry = entry.SharedEntry;
                    // The ?. yields null when the shared entry has no ValuesMetadata, and
                    // GetTagsFromCharacter receives that null as its value list.
                    return string.Format(new DialogFormat(), s, Instance.GetTagsFromCharacter(c, sharedEntry.Metadata.GetMetadata<ValuesMetadata>()?.Values));
                }
            }
            catch (FormatException e) {
                // The FormatException is logged and not rethrown, so a malformed placeholder still
                // shows the raw localized text.
                Debug.LogError(e);
            }
        }

        return GetLocalizedQuestString(id);
    }

    public static string GetLocalizedQuestString(string id) {
        return StringTables.GetLocalizedString(StringTables.AllStringTables.QuestStrings, id);
    }

    public static string GetLocalizedItemString(string id) {
        return StringTables.GetLocalizedString(StringTables.AllStringTables.ItemStrings, id);
    }

    public static ItemGender GetLocalizedItemGender(string id) {
        // A missing table or blank id defaults to FEMALE instead of failing.
        if(!StringTables.AllStringTables.ItemStrings || string.IsNullOrWhiteSpace(id)) return ItemGender.FEMALE;

        if(StringTables.AllStringTables.ItemStrings.GetEntry(id) is not {} entry) {
            Debug.LogWarning($"Could not find id {id} in locale {LocalizationSettings.SelectedLocale} in string table {StringTables.AllStringTables.ItemStrings.name}");
            return ItemGender.FEMALE;
        } 

        // French combines flags, so an entry tagged FRENCH_MALE and FRENCH_PLURAL returns MALE |
        // PLURAL. An entry with metadata but no French tags returns NONE, while an entry with no
        // metadata returns FEMALE.
        if(LocalizationSettings.SelectedLocale.Identifier.Code == "fr-FR") {
            var tags = entry.SharedEntry.Metadata.GetMetadata<ItemTagsMetadata>();
            if(tags == null) return ItemGender.FEMALE;
            var result = ItemGender.NONE;

            if(tags.Tags.Contains(ITEM_TAGS.FRENCH_MALE))
                result |= ItemGender.MALE;
            if(tags.Tags.Contains(ITEM_TAGS.FRENCH_FEMALE))
                result |= ItemGender.FEMALE;
            if(tags.Tags.Contains(ITEM_TAGS.FRENCH_PLURAL))
                result |= ItemGender.PLURAL;

            return result;
        } else {
            // Every other locale checks only SPANISH_MALE, so the result is always exactly MALE or
            // FEMALE and never combined or plural.
            var tags = entry.SharedEntry.Metadata.GetMetadata<ItemTagsMetadata>();
            if(tags == null) return ItemGender.FEMALE;

            if(tags.Tags.Contains(ITEM_TAGS.SPANISH_MALE))
                return ItemGender.MALE;
            else
                return ItemGender.FEMALE;
        }
    }

    public static string GetLocalizedMapString(string id) {
        return StringTables.GetLocalizedString(StringTables.AllStringTables.MapStrings, id);
    }

    public static string GetLocalizedAnimalString(string id) {
        return StringTables.GetLocalizedString(StringTables.AllStringTables.AnimalStrings, id);
    }

    public static string GetLocalizedMoodletString(string id) {
        return StringTables.GetLocalizedString(StringTables.AllStringTables.MoodletStrings, id);
    }

    public static string GetLocalizedCommonToken(string id) {
        return StringTables.GetLocalizedString(StringTables.AllStringTables.CommonTokens, id);
    }

    public static string GetIndefinite(Gender gender) {
        // The three common tokens are passed in female, male, non-binary order.
        return GenderedString(gender, GetLocalizedCommonToken("Female Indefinite"), GetLocalizedCommonToken("Male Indefinite"), GetLocalizedCommonToken("NB Indefinite"));
    }

    public static string GetLocalizedGravestoneString(string id) {
        return StringTables.GetLocalizedString(StringTables.AllStringTables.GravestoneStrings, id);
    }

    public static string GetLocalizedPillarString(string id) {
        return StringTables.GetLocalizedString(StringTables.AllStringTables.PillarStrings, id);
    }

    public static string GetLocalizedHobbyString(string id) {
        return StringTables.GetLocalizedString(StringTables.AllStringTables.HobbyStrings, id);
    }

    public static string GetLocalizedSkillString(string id) {
        return StringTables.GetLocalizedString(StringTables.AllStringTables.SkillStrings, id);
    }

    public static string GetLocalizedUIStringWithTags(string id, Character c) {
        string s = GetLocalizedUIString(id);

        if(!string.IsNullOrWhiteSpace(s)) {
            try {
                if (StringTables.AllStringTables.UIStrings.GetEntry(id) is { } entry) {
                    var sharedEntry = entry.SharedEntry;
                    // Unlike the quest variant, this passes the character a second time to
                    // GetTagsFromCharacter. On any fallback it returns the already fetched string
                    // s.
                    return string.Format(new DialogFormat(), s, Instance.GetTagsFromCharacter(c, sharedEntry.Metadata.GetMetadata<ValuesMetadata>()?.Values, c));
                }
            }
            catch (FormatException e) {
                Debug.LogError(e);
            }
        }

        return s;
    }

    public static string GetLocalizedUIString(string id) {
        return StringTables.GetLocalizedString(StringTables.AllStringTables.UIStrings, id);
    }

    public static string GetLocalizedGiftReaction(string id) {
        return StringTables.GetLocalizedString(StringTables.AllStringTables.GiftReactions, id);
    }

    public static string GetLocalizedTrait(string id, Gender gender) {
        return GetGenderedSubstring(StringTables.GetLocalizedString(StringTables.AllStringTables.TraitStrings, id), gender);
    }

    public static string GetLocalizedProfession(string id, Gender gender) {
        return GetGenderedSubstring(StringTables.GetLocalizedString(StringTables.AllStringTables.ProfessionStrings, id), gender);
    }

    /// <summary>
    /// The gender's integer value is the zero-based position in a comma-separated list. For "actor,
    /// actress" and a gender whose value is 1, the loop cuts past the first comma to " actress",
    /// finds no further comma, and returns "actress". If the value exceeds the comma count, the
    /// loop stops when no comma remains and the last item is returned. Strings without a comma come
    /// back untouched.
    /// </summary>
    private static string GetGenderedSubstring(string localizedString, Gender gender) {
        if(localizedString.Contains(",")) {
            try {
                int foundCommas = (int)gender;
                string result = localizedString;
                int index;
                while(foundCommas != 0 && (index = result.IndexOf(",")) != -1) {
                    result = result.Substring(index + 1);
                    foundCommas--;
                }

                index = result.IndexOf(",");

                if(index == -1) {
                    return result.Trim();
                } else {
                    return result.Substring(0, index).Trim();
                }
            } catch(Exception e) {
                // Errors are logged, and execution falls through to return the whole unsplit
                // string.
                Debug.LogError($"Error parsing modal formatter: {e}");
            }
        }

        return localizedString;
    }

    public static string GetLocalizedMail(string id) {
        return StringTables.GetLocalizedString(StringTables.AllStringTables.Mail, id);
    }

    public static string GetLocalizedUniqueName(string id) {
        return StringTables.GetLocalizedString(StringTables.AllStringTables.UniqueNames, id);
    }

    /// <summary>
    /// The entry key comes first and the table id second, the reverse of the argument order
    /// StringTables.GetLocalizedString takes.
    /// </summary>
    public static string GetLocalizedString(string entry, StringTableId id) {
        return StringTables.GetLocalizedString(StringTables.GetTableById(id), entry);
    }

    public static StringTableEntry GetLocalizedEntry(StringTable table, string id, bool supressWarning = false) {
        // A missing table or blank id returns null, so callers must check before using the entry.
        if (!table || string.IsNullOrWhiteSpace(id)) return null;

        return table.GetEntry(id);
    }

    public static string Pluralize(string s) {
        // Chinese, Korean and Japanese do not mark plurals on nouns, so the text is returned
        // unchanged. Every other locale defers to the vocabulary CustomVocabularies currently
        // selects.
        if (LocalizationSettings.SelectedLocale.Identifier.Code == "zh" ||
            LocalizationSettings.SelectedLocale.Identifier.Code == "ko" ||
            LocalizationSettings.SelectedLocale.Identifier.Code == "ja") {

            return s;
        }

        return CustomVocabularies.GetCurrentVocabulary().Pluralize(s);
    }
}
