/*
 * Returns the pluralization vocabulary for the locale currently selected in Localization. Each
 * vocabulary is created on its first request and cached by locale code.
 */
using UnityEngine.Localization;
using Humanizer.Inflections;
using System.Collections.Generic;
using UnityEngine.Localization.Settings;

public class CustomVocabularies
{
    static Dictionary<string, CustomVocabulary> _cachedDictionaries = new Dictionary<string, CustomVocabulary>();

    public static CustomVocabulary GetCurrentVocabulary()
    {
        // Locale codes are matched exactly, so fr-FR and pt-BR are recognized, but plain fr or pt
        // fall to the default.
        var myString = LocalizationSettings.SelectedLocale.Identifier.Code;
        if (_cachedDictionaries.ContainsKey(myString))
            return _cachedDictionaries[myString];
            
        switch (myString)
        {
            // Languages
            case "de":
                _cachedDictionaries[myString] = new GermanVocabulary();
                break;
            case "es":
                _cachedDictionaries[myString] = new SpanishVocabulary();
                break;
            case "fr-FR":
                _cachedDictionaries[myString] = new FrenchVocabulary();
                break;
            case "pt-BR":
                _cachedDictionaries[myString] = new PortugeseVocabulary();
                break;


            case "en-US":
                // English uses Humanizer's default inflection vocabulary.
                _cachedDictionaries[myString] = new HumanizerVocabulary() { Vocabulary = Vocabularies.Default };
                break;
            case "ko":
            case "ja":
            case "zh":
            // Unsupported codes, including ko, ja and zh, return null and are never cached, so
            // each such call runs the switch again.
            default:
                return null;
        }

        return _cachedDictionaries[myString];
    }
}
