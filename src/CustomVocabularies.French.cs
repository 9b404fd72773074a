/*
 * Pluralizes French nouns by their ending, and tests whether a word starts with a vowel sound.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;


public class FrenchVocabulary : CustomVocabulary
{

    private static string[] irregularOu = new[] { "chou" };
    private static string[] irregularAil = new[] { "corail" };

    public override string Pluralize(string s)
    {
        // The rules run on the raw word. If that word started uppercase, ToTitleCase with the
        // current culture capitalizes the result again.
        var result = PluralizeInner(s);

        if (!string.IsNullOrEmpty(s) && Char.IsUpper(s[0]))
        {
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(result);
        }
        else
            return result;
    }

    private string PluralizeInner(string s)
    {
        // Endings are tested on a lowercase copy but cut from the original, so casing survives:
        // cheval gives chevaux, corail gives coraux, rail gives rails.
        var lower = s.ToLowerInvariant();
        if (lower.EndsWith("ail"))
        {
            if (irregularAil.Contains(lower))
            {
                return s.Substring(0, s.Length - 3) + "aux";
            }
            else
            {
                return s + "s";
            }

        }
        else if (lower.EndsWith("al"))
        {
            return s.Substring(0, s.Length - 2) + "aux";
        }
        else if (lower.EndsWith("eu") || lower.EndsWith("œu") || lower.EndsWith("au") || lower.EndsWith("eau"))
        {
            return s + "x";
        }
        else if (lower.EndsWith("ou"))
        {
            if (irregularOu.Contains(lower))
            {
                return s + "x";
            }
            else
            {
                return s + "s";
            }
        }
        else if (lower.EndsWith("s") || lower.EndsWith("x") || lower.EndsWith("z"))
        {
            // Words already ending in s, x or z stay unchanged, for example gaz.
            return s;
        }
        else
            return s + "s";
    }

    public static bool StartsWithVowelSound(string s)
    {
        if (string.IsNullOrWhiteSpace(s)) return false;

        var str = s.ToLower();
        // FormD splits an accented letter into its base letter plus a mark, so é and â pass the
        // plain vowel checks.
        str = str.Normalize(NormalizationForm.FormD);
        if (str[0] == 'a' || str[0] == 'e' || str[0] == 'i' || str[0] == 'o' || str[0] == 'u' || str[0] == 'y' || str[0] == 'œ')
        {
            return true;
        }

        if (str[0] == 'h')
        {
            foreach (var item in HasAspiratedH)
            {
                // This is a prefix match, so longer words such as hacher also count as aspirated
                // and return false. Every other h word counts as a vowel sound.
                if (str.StartsWith(item))
                {
                    return false;
                }
            }

            return true;
        }

        return false;
    }

    private static HashSet<string> HasAspiratedH = new HashSet<string>()
    {
        "hache",
        "homard",
        "hall"
    };
}
