using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

public class PortugeseVocabulary : CustomVocabulary
{
    /// <summary>
    /// Sets of vowels and consonants that are put inside regex character classes below.
    /// </summary>
    private static string PORTUGUESE_CIRCUMFLEX_VOWELS = "êô";
    private static string PORTUGUESE_TILDE_VOWELS = "ãõ";
    private static string PORTUGUESE_ACUTE_VOWELS = "áéíóú";
    private static string PORTUGUESE_ACCENTED_VOWELS = PORTUGUESE_ACUTE_VOWELS + PORTUGUESE_CIRCUMFLEX_VOWELS + PORTUGUESE_TILDE_VOWELS;
    private static string PORTUGUESE_NON_ACCENTED_VOWELS = "aeiou";
    private static string PORTUGUESE_VOWELS = PORTUGUESE_NON_ACCENTED_VOWELS + PORTUGUESE_ACCENTED_VOWELS;
    private static string PORTUGUESE_CONSONANTS = "bcçdfghjlmnpqrsvxz";
    private static Dictionary<char, char> PORTUGUESE_ACUTE_VOWEL_MAP = new Dictionary<char, char>
    {
        {'a', 'á'},
        {'e', 'é'},
        {'i', 'í'},
        {'o', 'ó'},
        {'u', 'ú'}
    };
    private static Dictionary<char, char> PORTUGUESE_CIRCUMFLEX_VOWEL_MAP = new Dictionary<char, char>
    {
        {'e', 'ê'},
        {'o', 'ô'},
    };
    private static Dictionary<char, char> PORTUGUESE_TILDE_VOWEL_MAP = new Dictionary<char, char>
    {
        {'a', 'ã'},
        {'o', 'õ'},
    };
    private static Dictionary<char, char> PORTUGUESE_UNACCENT_VOWEL_MAP = new Dictionary<char, char>
    {
        {'á', 'a'},
        {'é', 'e'},
        {'í', 'i'},
        {'ó', 'o'},
        {'ú', 'u'},
        {'ê', 'e'},
        {'ô', 'o'},
        {'ã', 'a'},
        {'õ', 'o'}
    };


    // http://www.grammarly.com/blog/portuguese-plurals/
    public override string Pluralize(string s)
    {
        var result = PluralizeInner(s);

        if (!string.IsNullOrEmpty(s) && Char.IsUpper(s[0]))
        {
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(result);
        }
        else
            return result;
    }

    /// <summary>
    /// The order of the checks matters: the first pattern that matches decides the ending.
    /// </summary>
    private string PluralizeInner(string s)
    {
        string singular, lower = s.ToLowerInvariant();
        Match match;
        // the general rule is adding "s" at the end of the word if this ends in a vowel or vowel + "n":
        string regex = "\\w*[[" + PORTUGUESE_VOWELS + "]n?$";
        // A final vowel or vowel+n takes "s": "casa" gives "casas". "são" and "ção" endings are
        // left to the "ões" rule below.
        if (Regex.IsMatch(s, regex, RegexOptions.IgnoreCase) && !Regex.IsMatch(s, "\\w*[çs]ão$", RegexOptions.IgnoreCase))
        {
            return s + "s";
        }

        // In words that ends in "m", the "m" disappears and the ending becomes "ns":
        string lem = "\\w*[[" + PORTUGUESE_VOWELS + "]m$";
        if (Regex.IsMatch(s, lem, RegexOptions.IgnoreCase))
        {
            // "homem" gives "homens".
            return Regex.Replace(s, "m$", "ns", RegexOptions.IgnoreCase);
        }

        // In words that ends in "ãe", "s" is added:
        string lae = "\\w*ãe$";
        if (Regex.IsMatch(s, lae, RegexOptions.IgnoreCase))
        {
            return s + "s";
        }

        // In words that ends in "ão" or "ção" the general rule is changing the ending to "ões":
        string lxao = "\\w*[çs]ão$";
        // Only "são"/"ção" are rewritten, and only the final "ão" is replaced.
        if (Regex.IsMatch(s, lxao, RegexOptions.IgnoreCase))
        {
            return Regex.Replace(s, "ão$", "ões", RegexOptions.IgnoreCase);
        }

        // In words that ends in "r", "s", "x", or "z", normally the plural is add "es" at the end of the word (this letters on plural don’t change), except in words that ends in "s" of "x" and that the last syllable is stressed and it ends in a vowel + consonant:
        string lrsxz = "\\w*[rszx]$";
        if (Regex.IsMatch(s, lrsxz, RegexOptions.IgnoreCase))
        {
            // The check is case-sensitive, so an uppercase final S or X falls through to adding
            // "es".
            if (s[s.Length - 1] == 's' || s[s.Length - 1] == 'x')
            {
                string lsxz = "\\w*([" + PORTUGUESE_VOWELS + "])[" + PORTUGUESE_CONSONANTS + "]?$";
                match = Regex.Match(s, lsxz, RegexOptions.IgnoreCase);

                if (match.Success)
                {
                    // Only an accented final vowel gets "es": "país" gives "países"; "lápis" stays
                    // the same.
                    if (PORTUGUESE_ACCENTED_VOWELS.IndexOf(match.Groups[1].Value) != -1)
                    {
                        return s + "es";
                    }
                    else
                    {
                        return s;
                    }
                }
                else
                {
                    return s;
                }
            }
            else
            {
                // Words ending in r or z take "es": "mar" gives "mares".
                return s + "es";
            }
        }

        // In words that ends in a vowel + "l", change this ending to "is" ("el" and "ol" take an accent):
        string lvowel = "\\w*([" + PORTUGUESE_VOWELS + "])l$";
        Match vowel_match = Regex.Match(s, lvowel, RegexOptions.IgnoreCase);
        if (vowel_match.Success)
        {
            string vowel = vowel_match.Groups[1].Value.ToLowerInvariant();
            if (vowel == "e")
            {
                // "papel" gives "papéis"; "anzol" gives "anzóis"; "animal" gives "animais".
                return Regex.Replace(s, "el$", "éis", RegexOptions.IgnoreCase);
            }
            else if (vowel == "o")
            {
                return Regex.Replace(s, "ol$", "óis", RegexOptions.IgnoreCase);
            }
            else
            {
                return Regex.Replace(s, "l$", "is", RegexOptions.IgnoreCase);
            }
        }

        return s;
    }
}
