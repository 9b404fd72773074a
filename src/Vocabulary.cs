/*
 * Pluralizes nouns behind one abstract interface: HumanizerVocabulary defers to a Humanizer
 * vocabulary when one is set, while GermanVocabulary applies its own German suffix rules. The
 * German rules are tried in a fixed order and the first match wins. Matching uses a lowercase
 * copy, while the result keeps the input's stem spelling, and Pluralize then restores a leading
 * capital.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Humanizer.Inflections;

public abstract class CustomVocabulary
{
    /// <summary>
    /// Returns the plural of s; each implementation decides what happens to words it has no rule
    /// for.
    /// </summary>
    public abstract string Pluralize(string s);
}

public class HumanizerVocabulary : CustomVocabulary
{
    /// <summary>
    /// Assigned from inside the assembly; while null, Pluralize returns its input unchanged.
    /// </summary>
    internal Vocabulary Vocabulary;
    public override string Pluralize(string s)
    {
        if (Vocabulary != null)
        {
            return Vocabulary.Pluralize(s);
        }

        return s;
    }
}

public class GermanVocabulary : CustomVocabulary
{
        /// <summary>
        /// Suffix replacements tried before any general rule. Every key is three letters, so a word
        /// ends with at most one of them. The key's letters are cut off and the value is appended,
        /// as "Haus" → "H" + "äuser" = "Häuser".
        /// </summary>
        static Dictionary<string, string> plural_inflections = new Dictionary<string, string>
        {
            {@"aal", @"äle"},
            {@"aat", @"aaten"},
            {@"abe", @"aben"},
            {@"ach", @"ächer"},
            {@"ade", @"aden"},
            {@"age", @"agen"},
            {@"ahn", @"ahnen"},
            {@"ahr", @"ahre"},
            {@"akt", @"akte"},
            {@"ale", @"alen"},
            {@"ame", @"amen"},
            {@"amt", @"ämter"},
            {@"ane", @"anen"},
            {@"ang", @"änge"},
            {@"ank", @"änke"},
            {@"ann", @"änner"},
            {@"ant", @"anten"},
            {@"aph", @"aphen"},
            {@"are", @"aren"},
            {@"arn", @"arne"},
            {@"ase", @"asen"},
            {@"ate", @"aten"},
            {@"att", @"ätter"},
            {@"atz", @"ätze"},
            {@"aum", @"äume"},
            {@"aus", @"äuser"},
            {@"bad", @"bäder"},
            {@"bel", @"bel"},
            {@"ben", @"ben"},
            {@"ber", @"ber"},
            {@"bot", @"bote"},
            {@"che", @"chen"},
            {@"chs", @"chse"},
            {@"cke", @"cken"},
            {@"del", @"del"},
            {@"den", @"den"},
            {@"der", @"der"},
            {@"ebe", @"ebe"},
            {@"ede", @"eden"},
            {@"ehl", @"ehle"},
            {@"ehr", @"ehr"},
            {@"eil", @"eile"},
            {@"eim", @"eime"},
            {@"eis", @"eise"},
            {@"eit", @"eit"},
            {@"ekt", @"ekte"},
            {@"eld", @"elder"},
            {@"ell", @"elle"},
            {@"ene", @"enen"},
            {@"enz", @"enzen"},
            {@"erd", @"erde"},
            {@"ere", @"eren"},
            {@"erk", @"erke"},
            {@"ern", @"erne"},
            {@"ert", @"erte"},
            {@"ese", @"esen"},
            {@"ess", @"esse"},
            {@"est", @"este"},
            {@"etz", @"etze"},
            {@"eug", @"euge"},
            {@"eur", @"eure"},
            {@"fel", @"fel"},
            {@"fen", @"fen"},
            {@"fer", @"fer"},
            {@"ffe", @"ffen"},
            {@"gel", @"gel"},
            {@"gen", @"gen"},
            {@"ger", @"ger"},
            {@"gie", @"gie"},
            {@"hen", @"hen"},
            {@"her", @"her"},
            {@"hie", @"hien"},
            {@"hle", @"hlen"},
            {@"hme", @"hmen"},
            {@"hne", @"hnen"},
            {@"hof", @"höfe"},
            {@"hre", @"hren"},
            {@"hrt", @"hrten"},
            {@"hse", @"hsen"},
            {@"hte", @"hten"},
            {@"ich", @"iche"},
            {@"ick", @"icke"},
            {@"ide", @"iden"},
            {@"ieb", @"iebe"},
            {@"ief", @"iefe"},
            {@"ieg", @"iege"},
            {@"iel", @"iele"},
            {@"ien", @"ium"},
            {@"iet", @"iete"},
            {@"ife", @"ifen"},
            {@"iff", @"iffe"},
            {@"ift", @"iften"},
            {@"ige", @"igen"},
            {@"ika", @"ikum"},
            {@"ild", @"ilder"},
            {@"ilm", @"ilme"},
            {@"ine", @"inen"},
            {@"ing", @"inge"},
            {@"ion", @"ionen"},
            {@"ise", @"isen"},
            {@"iss", @"isse"},
            {@"ist", @"isten"},
            {@"ite", @"iten"},
            {@"itt", @"itte"},
            {@"itz", @"itze"},
            {@"ium", @"ium"},
            {@"kel", @"kel"},
            {@"ken", @"ken"},
            {@"ker", @"ker"},
            {@"lag", @"läge"},
            {@"lan", @"läne"},
            {@"lar", @"lare"},
            {@"lei", @"leien"},
            {@"len", @"len"},
            {@"ler", @"ler"},
            {@"lge", @"lgen"},
            {@"lie", @"lien"},
            {@"lle", @"llen"},
            {@"mel", @"mel"},
            {@"mer", @"mer"},
            {@"mme", @"mmen"},
            {@"mpe", @"mpen"},
            {@"mpf", @"mpfe"},
            {@"mus", @"mus"},
            {@"mut", @"mut"},
            {@"nat", @"nate"},
            {@"nde", @"nden"},
            {@"nen", @"nen"},
            {@"ner", @"ner"},
            {@"nge", @"ngen"},
            {@"nie", @"nien"},
            {@"nis", @"nisse"},
            {@"nke", @"nken"},
            {@"nkt", @"nkte"},
            {@"nne", @"nnen"},
            {@"nst", @"nste"},
            {@"nte", @"nten"},
            {@"nze", @"nzen"},
            {@"ock", @"öcke"},
            {@"ode", @"oden"},
            {@"off", @"offe"},
            {@"oge", @"ogen"},
            {@"ohn", @"öhne"},
            {@"ohr", @"ohre"},
            {@"olz", @"ölzer"},
            {@"one", @"onen"},
            {@"oot", @"oote"},
            {@"opf", @"öpfe"},
            {@"ord", @"orde"},
            {@"orm", @"ormen"},
            {@"orn", @"örner"},
            {@"ose", @"osen"},
            {@"ote", @"oten"},
            {@"pel", @"pel"},
            {@"pen", @"pen"},
            {@"per", @"per"},
            {@"pie", @"pien"},
            {@"ppe", @"ppen"},
            {@"rag", @"räge"},
            {@"rau", @"rauen"},
            {@"rbe", @"rben"},
            {@"rde", @"rden"},
            {@"rei", @"reien"},
            {@"rer", @"rer"},
            {@"rie", @"rien"},
            {@"rin", @"rinnen"},
            {@"rke", @"rken"},
            {@"rot", @"rote"},
            {@"rre", @"rren"},
            {@"rte", @"rten"},
            {@"ruf", @"rufe"},
            {@"rzt", @"rzte"},
            {@"sel", @"sel"},
            {@"sen", @"sen"},
            {@"ser", @"ser"},
            {@"sie", @"sien"},
            {@"sik", @"sik"},
            {@"sse", @"ssen"},
            {@"ste", @"sten"},
            {@"tag", @"tage"},
            {@"tel", @"tel"},
            {@"ten", @"ten"},
            {@"ter", @"ter"},
            {@"tie", @"tien"},
            {@"tin", @"tinnen"},
            {@"tiv", @"tive"},
            {@"tor", @"toren"},
            {@"tte", @"tten"},
            {@"tum", @"tum"},
            {@"tur", @"turen"},
            {@"tze", @"tzen"},
            {@"ube", @"uben"},
            {@"ude", @"uden"},
            {@"ufe", @"ufen"},
            {@"uge", @"ugen"},
            {@"uhr", @"uhren"},
            {@"ule", @"ulen"},
            {@"ume", @"umen"},
            {@"ung", @"ungen"},
            {@"use", @"usen"},
            {@"uss", @"üsse"},
            {@"ute", @"uten"},
            {@"utz", @"utz"},
            {@"ver", @"ver"},
            {@"weg", @"wege"},
            {@"zer", @"zer"},
            {@"zug", @"züge"},
            {@"ück", @"ücke"},
        };

        // words ending in these need no modification
        static string[] EndingNone = { "au", "ein", "eit", "er", "en", "el", "chen", "mus", "tät", "tik", "tum", "u", };

        // words ending in these get en appended
        static string[] EndingEn = { "ant", "ei", "enz", "ion", "ist", "or", "schaft", "tur", "ung" };

        // words ending in these get er appended
        static string[] EndingEr = { "eld", "ild", "ind" };

        // words ending in these get an umlaut on the first letter of the
        // ending and an e appended.
        static string[] EndingAddUmlaut = { "all", "and", "ang", "ank", "atz", "auf", "ock", "opf", "uch", "uss" };

        // words that need slight variations on the standard rules.
        static Dictionary<string, string> plural_inflections2 = new Dictionary<string, string>
        {
            {@"ag", @"äge"},
            {@"ann", @"änner"},
            {@"aum", @"äume"},
            {@"aus", @"äuser"},
            {@"zug", @"züge"},
        };

    /// <summary>
    /// Title-cases the result with the current culture only when the input starts with a capital
    /// letter; TextInfo.ToTitleCase also lowers the other letters of each word that is not all
    /// capitals. An empty string skips the check and becomes "e" through the fallback.
    /// </summary>
    public override string Pluralize(string s)
    {
        string result = PluralizeInner(s);
        if (!string.IsNullOrEmpty(s) && char.IsUpper(s[0]))
        {
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(result);
        }

        return result;
    }
    
    /// <summary>
    /// s must not be null, since it is lowercased before any check. Results are built from s so its
    /// casing survives, except in the umlaut rule.
    /// </summary>
    private string PluralizeInner(string s)
    {

        // Lowercased with invariant rules, so suffix matching ignores case and the user's locale.
        string applyLower = s.ToLowerInvariant();

        // special cases
        foreach (KeyValuePair<string, string> kv in plural_inflections)
        {
            if (applyLower.EndsWith(kv.Key))
            {
                return s.Substring(0, s.Length - kv.Key.Length) + kv.Value;
            }
        }

        // words starting with ge stay unchanged
        if (applyLower.StartsWith(@"ge"))
        {
            return s;
        }

        // words ending in gie stay unchanged
        if (applyLower.EndsWith(@"gie"))
        {
            return s;
        }

        // words ending in e get n appended
        if (applyLower.EndsWith(@"e"))
        {
            // Example: "Wolke" has no table suffix and becomes "Wolken".
            return s + @"n";
        }

        // Cuts the last two letters and appends "um", turning an "-ien" ending into "-ium".
        if (applyLower.EndsWith(@"ien"))
        {
            return s.Substring(0, s.Length - 2) + @"um";
        }

        // Order matters here: a word ending in "ein" is returned unchanged by this list, even
        // though the "in" rule further down would add "nen".
        foreach (string end in EndingNone)
        {
            if (applyLower.EndsWith(end))
            {
                return s;
            }
        }

        foreach (string end in EndingEn)
        {
            if (applyLower.EndsWith(end))
            {
                return s + @"en";
            }
        }

        // Example: "Köchin" passes every earlier rule and becomes "Köchinnen".
        if (applyLower.EndsWith(@"in"))
        {
            return s + @"nen";
        }

        if (applyLower.EndsWith(@"nis"))
        {
            return s + @"se";
        }

        foreach (string end in EndingEr)
        {
            if (applyLower.EndsWith(end))
            {
                return s + @"er";
            }
        }

        // Example: "Kino" matches no earlier rule and becomes "Kinos".
        if (applyLower.EndsWith(@"o"))
        {
            return s + @"s";
        }

        // Drops the final "a" before adding "en", so "Firma" becomes "Firmen".
        if (applyLower.EndsWith(@"a"))
        {
            return s.Substring(0, s.Length - 1) + @"en";
        }

        foreach (string end in EndingAddUmlaut)
        {
            if (applyLower.EndsWith(end))
            {
                // Every EndingAddUmlaut entry is three letters, so index Length - 3 is the
                // ending's first letter. With "Ball" that letter is "a", giving "B" + "ä" + "ll" +
                // "e" = "Bälle".
                string word_to_pluralize = applyLower[applyLower.Length - 3].ToString();
                word_to_pluralize = word_to_pluralize.Replace(@"a", @"ä");
                word_to_pluralize = word_to_pluralize.Replace(@"o", @"ö");
                word_to_pluralize = word_to_pluralize.Replace(@"u", @"ü");
                // The umlauted letter and the last two letters come from the lowercase copy, so
                // "BALL" yields "Bälle".
                return s.Substring(0, applyLower.Length - 3) + word_to_pluralize + applyLower.Substring(applyLower.Length - 2) + "e";
            }
        }

        // No word ends with two of these keys. If none match, "e" is appended, so "Tisch" becomes
        // "Tische".
        foreach (KeyValuePair<string, string> kv in plural_inflections2)
        {
            if (applyLower.EndsWith(kv.Key))
            {
                return s.Substring(0, s.Length - kv.Key.Length) + kv.Value;
            }
        }

        // fallback case
        return s + @"e";
    }
}
