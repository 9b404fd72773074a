/*
 * Formats dialog text through composite format strings: when this object is passed as the provider
 * to String.Format, GetFormat hands back this same object, and Format then receives each
 * placeholder's value and format text. A format containing '|' is a choice list, and the argument,
 * read as an integer, picks one segment. Any other format is read letter by letter, and each
 * letter transforms the text in turn: title case, French pronoun prefixes, pluralization, and
 * definite or partitive article prefixes chosen from the item's gender, plurality and vowel sound.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = System.Object;

public partial class GameData : MonoBehaviour
{
    

    public class DialogFormat : System.IFormatProvider, ICustomFormatter
    {
        /// <summary>
        /// When true, the 'P' letter leaves the text unchanged, but 'D' and 'A' still pick plural
        /// articles whenever the format contains 'P'.
        /// </summary>
        public bool SupressPluralize= false;
        
        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // Stays null for arguments that are not a BaseItem, so 'D' and 'A' fall back to
            // ItemGender.NONE, which ends in the female prefix.
            BaseItem item = null;
            string output;
            if (arg is BaseItem)
            {
                item = (BaseItem)arg;
                output = item.GetDisplayName();
            }
            else
            {
                output = arg.ToString();
            }

            if (!string.IsNullOrWhiteSpace(format) && format.Contains("|"))
            {
                try
                {
                    // The argument's text must parse as an integer; otherwise the exception is
                    // caught below, logged, and an empty string is returned.
                    int index = int.Parse(output);

                    var str = format;
                    int loc = -1;
                    // Each pass drops one segment. For example, with format "none|one|many" and
                    // argument 1, one pass leaves "one|many", and the cut below returns "one". An
                    // index past the end, or a negative one, keeps stripping until no bar remains,
                    // so the last segment ("many") is returned.
                    while (index != 0 && (loc = str.IndexOf("|")) != -1)
                    {
                        str = str.Substring(loc + 1);
                        index--;
                    }

                    loc = str.IndexOf("|");
                    if (loc == -1)
                        return str;
                    return str.Substring(0, loc);
                }
                catch (Exception e)
                {
                    Debug.LogError("Error parsing modal formatter: " + e);
                }

                // Reached only when parsing or slicing threw.
                return string.Empty;
            }

            if (!string.IsNullOrWhiteSpace(format))
            {
                var str = format;
                // Letters apply left to right, each to the previous result, so order matters: "PD"
                // pluralizes first and then adds the article. Characters that are not recognized
                // are ignored.
                for (int index = 0; index < str.Length; index++)
                {
                    var c = str[index];
                    if (c == 'T')
                    {
                        output = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(output);
                    }

                    if (c == 'R')
                    {
                        // 'R' and 'S' change the text only when the selected locale code is
                        // exactly "fr-FR". The vowel-sound test on the current text chooses
                        // between the two tokens.
                        if (UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code ==
                            "fr-FR")
                        {
                            output = FrenchVocabulary.StartsWithVowelSound(output)
                                ? GetLocalizedCommonToken("Relative Pronoun Vowel") + output
                                : GetLocalizedCommonToken("Relative Pronoun Consonant") + output;
                        }
                    }
                    if (c == 'S')
                    {
                        if (UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code ==
                            "fr-FR")
                        {
                            output = FrenchVocabulary.StartsWithVowelSound(output)
                                ? GetLocalizedCommonToken("Possessive Pronoun Vowel") + output
                                : GetLocalizedCommonToken("Possessive Pronoun Consonant") + output;
                        }
                    }
                    if (c == 'P')
                    {
                        output = SupressPluralize ? output : Pluralize(output);
                    }

                    if (c == 'D')
                    {
                        var type = (item != null) ? item.GetDisplayGender() : ItemGender.NONE;
                        // Checks the whole format, not just letters already applied, so "DP" also
                        // takes the plural article even though pluralizing happens afterwards.
                        if (format.Contains("P"))
                        {
                            type |= ItemGender.PLURAL;
                        }

                        if (FrenchVocabulary.StartsWithVowelSound(output))
                        {
                            type |= ItemGender.VOWEL;
                        }

                        // Priority is plural, then vowel, then male; NONE or any other gender gets
                        // the female prefix. For example, a male item whose text starts with a
                        // vowel sound, with no 'P', gets the vowel prefix.
                        if (((type & ItemGender.PLURAL) == ItemGender.PLURAL))
                        {
                            output = GetLocalizedCommonToken("Plural Definite Prefix") + output;
                        }
                        else if (((type & ItemGender.VOWEL) == ItemGender.VOWEL))
                        {
                            output = GetLocalizedCommonToken("Vowel Definite Prefix") + output;
                        }
                        else if (((type & ItemGender.MALE) == ItemGender.MALE))
                        {
                            output = GetLocalizedCommonToken("Male Definite Prefix") + output;
                        }
                        else
                        {
                            output = GetLocalizedCommonToken("Female Definite Prefix") + output;
                        }
                        
                    }
                    // Follows the same gender, plural and vowel rules as 'D', but with partitive
                    // tokens.
                    if (c == 'A')
                    {
                        var type = (item != null) ? item.GetDisplayGender() : ItemGender.NONE;
                        if (format.Contains("P"))
                        {
                            type |= ItemGender.PLURAL;
                        }

                        if (FrenchVocabulary.StartsWithVowelSound(output))
                        {
                            type |= ItemGender.VOWEL;
                        }

                        if (((type & ItemGender.PLURAL) == ItemGender.PLURAL))
                        {
                            output = GetLocalizedCommonToken("Partitive Plural") + output;
                        }
                        else if (((type & ItemGender.VOWEL) == ItemGender.VOWEL))
                        {
                            output = GetLocalizedCommonToken("Partitive Vowel") + output;
                        }
                        else if (((type & ItemGender.MALE) == ItemGender.MALE))
                        {
                            output = GetLocalizedCommonToken("Partitive Male") + output;
                        }
                        else
                        {
                            output = GetLocalizedCommonToken("Partitive Female") + output;
                        }
                    }
                }
            }

            return output;
            
        }

        /// <summary>
        /// Returns itself only when asked for an ICustomFormatter; null for other types leaves
        /// those to default formatting.
        /// </summary>
        public object GetFormat(System.Type formatType)
        {
            if (formatType == typeof(System.ICustomFormatter))
            {
                return this;
            }
            else
            {
                return null;
            }
        }
    }
}
