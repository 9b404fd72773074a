/*
 * Pluralizes Spanish nouns: first a lookup of irregular plurals, then two lists of words returned
 * unchanged, then rules based on the ending of the lowercased word. Every branch except the
 * irregular lookup builds on the original string. Pluralize wraps these inner rules and restores a
 * leading capital.
 */
using System.Collections.Generic;

public class SpanishVocabulary : CustomVocabulary
{
    /// <summary>
    /// Keys are lowercase and matched against the lowercased input. Values come back exactly as
    /// written here, so the input's casing is lost except for the title-casing Pluralize applies
    /// afterwards.
    /// </summary>
    private static Dictionary<string, string> irregular = new Dictionary<string, string>
        {
                        {"o", "oes"},
            {"espray", "esprais"},
            {"no", "noes"},
            {"yos","yoes"},
            {"volumen","volumenes"},
            {"crac","cracs"},
            {"albala", "albalaes"},
            {"farala","faralaes"},
            {"club","clubes"},
            {"paas","paases"},
            {"jersey", "jerseis"},
            {"especimen", "especamenes"},
            {"caracter","caracteres"},
            {"menu","menus"},
            {"regimen","regamenes"},
            {"curriculum","curraculos"},
            {"ultimatum","ultimatos"},
            {"memroandum","memorandos"},
            {"referendum","referendos"},
            {"cancion", "canciones"},
            {"sandwich", "sandwiches"},
            {"migration", "migrations"}
        };

    /// <summary>
    /// Words whose singular and plural are the same. They are matched by exact equality on the
    /// lowercased word, so a repeated entry has no effect.
    /// </summary>
    private static string[] invariable = new[]
    {
        "abrelatas",
        "afrikaans",
        "afueras",
        "albricias",
        "aledaños",
        "alias",
        "alicates",
        "andurriales",
        "analisis",
        "atlas",
        "caries",
        "cascarrabias",
        "compost",
        "cortaplumas",
        "creces",
        "crisis",
        "cuelgacapas",
        "cumpleaños",
        "cuadriceps",
        "dosis",
        "dux",
        "deficit",
        "escolaridad",
        "enseres",
        "esponsales",
        "exequias",
        "fauces",
        "facciones",
        "forceps",
        "gafas",
        "gargaras",
        "guardarropas",
        "hipotesis",
        "honorarios",
        "jueves",
        "lavacoches",
        "limpiabotas",
        "lunes",
        "maitines",
        "marcapasos",
        "martes",
        "metamorfosis",
        "miercoles",
        "mondadientes",
        "modales",
        "nupcias",
        "parabrisas",
        "paracaadas",
        "paraguas",
        "pararrayos",
        "pisapapeles",
        "portaaviones",
        "portaequipajes",
        "quitamanchas",
        "rascacielos",
        "rompeolas",
        "sacacorchos",
        "salvavidas",
        "salvavidas",
        "saltamontes",
        "sms",
        "santesis",
        "tesis",
        "test",
        "tenazas",
        "tijeras",
        "triceps",
        "trust",
        "vacaciones",
        "valses",
        "vaveres",
        "viacrucis",
        "viernes",
        "virus",
        "viveres",
        "extasis"
    };
    /// <summary>
    /// Words treated as having no plural. They are handled the same way as invariable and return
    /// the input untouched.
    /// </summary>
    private static string[] noPlural = new[]
    {
        "adolescencia",
        "azucar",
       "calor",
       "cafe",
       "canal",
       "caos",
       "cariz",
        "carne",
        "decrepitud",
       "descanso",
       "el",
        "el",
        "ella",
        "ellas",
        "ellos",
       "equipaje",
        "estambre",
        "este",
        "eternidad",
        "fenix",
        "generosidad",
        "grima",
        "hambre",
        "hielo",
        "hojaldre",
        "lente",
        "linde",
        "mar",
        "margen",
        "nada",
        "nadie",
        "norte",
        "nosotras",
        "nosotros",
        "oeste",
        "panico",
        "pereza",
        "poblacion",
        "policia",
                "pringue",
       "pringue",
       "publico",
        "salud",
        "sed",
        "sur",
        "te",
        "tez",
        "tilde",
        "tizne",
        "tu",
        "tu",
        "viescas",
        "vosotras",
        "vosotros",
        "yo"
    };


    /// http://www.rae.es/diccionario-panhispanico-de-dudas/apendices/apendice-1-principales-problemas-de-acentuacion-en-espanol
    public override string Pluralize(string s)
    {
        var result = PluralizeInner(s);

        // If the input started uppercase, the whole result is title-cased with the current
        // culture, which capitalizes every word of a multi-word result.
        if (!string.IsNullOrEmpty(s) && char.IsUpper(s[0]))
        {
            return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ToTitleCase(result);
        }
        else
            return result;
    }

    private string PluralizeInner(string s)
    {
        var value = s.ToLowerInvariant();
        // Irregular forms take priority over both lists and over all the ending rules.
        if (irregular.ContainsKey(value))
        {
            return irregular[value];
        }

        // Both lists return s itself, so the caller's casing is kept.
        foreach (var z in invariable)
        {
            if (z == value)
                return s;
        }

        foreach (var d in noPlural)
        {
            if (d == value)
                return s;
        }

        // A final z becomes ces: luz gives luces, and Lápiz gives Lápices.
        if (value.EndsWith("z"))
        {
            return s.Substring(0, s.Length - 1) + "ces";
        }
        else if (value.EndsWith("a") || value.EndsWith("e") || value.EndsWith("o"))
        {
            return s + "s";
        }
        else if (!value.EndsWith("i") && !value.EndsWith("u"))
        {
            return s + "es"; // imagining
        }
        else
            return s + "s";
    }
}
