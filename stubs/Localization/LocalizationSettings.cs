// Stand-in for Unity's LocalizationSettings: the available locales are the folders under <data>/Localization ("en-US" at least), "en-US" is selected at first, and changing the selection raises SelectedLocaleChanged.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.AddressableAssets;

namespace UnityEngine.Localization.Settings
{
    public interface ILocalesProvider
    {
        /// <summary>
        /// Unity's ILocalesProvider also has GetLocale, AddLocale and RemoveLocale; this stub has
        /// only the Locales list.
        /// </summary>
        List<Locale> Locales { get; }
    }

    public class LocalizationSettings : ScriptableObject
    {
        private sealed class LocalesProvider : ILocalesProvider
        {
            public List<Locale> Locales { get; } = new List<Locale>();
        }

        private static LocalesProvider available;
        private static Locale selected;

        public static event Action<Locale> SelectedLocaleChanged;

        public static ILocalesProvider AvailableLocales
        {
            get
            {
                if (available == null)
                {
                    available = new LocalesProvider();
                    List<string> codes = new List<string>();
                    // Unity loads Locale assets through Addressables; this stub only makes one
                    // Locale for each folder's name.
                    string folder = Path.Combine(Addressables.DataRoot, "Localization");
                    if (Directory.Exists(folder))
                    {
                        foreach (string dir in Directory.GetDirectories(folder))
                        {
                            codes.Add(Path.GetFileName(dir));
                        }
                    }
                    if (!codes.Contains("en-US"))
                    {
                        codes.Add("en-US");
                    }
                    codes.Sort(StringComparer.Ordinal);
                    foreach (string code in codes)
                    {
                        available.Locales.Add(Locale.CreateLocale(code));
                    }
                }
                return available;
            }
        }

        public static Locale SelectedLocale
        {
            get
            {
                if (selected == null)
                {
                    selected = AvailableLocales.Locales.Find(l => l.Identifier.Code == "en-US");
                }
                return selected;
            }
            set
            {
                if (!ReferenceEquals(SelectedLocale, value))
                {
                    selected = value;
                    SelectedLocaleChanged?.Invoke(value);
                }
            }
        }
    }
}
