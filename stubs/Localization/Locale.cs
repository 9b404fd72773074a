// Stand-in for Unity's Localization Locale, LocaleIdentifier and DisplayNameAttribute: a locale is an asset named by its code.
using System;

namespace UnityEngine.Localization
{
    /// <summary>
    /// Holds only the code; Unity's identifier also offers the matching CultureInfo, which this
    /// stub lacks.
    /// </summary>
    public struct LocaleIdentifier
    {
        public LocaleIdentifier(string code)
        {
            Code = code;
        }

        public string Code { get; }

        public override string ToString()
        {
            return Code;
        }
    }

    public class Locale : ScriptableObject
    {
        public LocaleIdentifier Identifier { get; set; }

        public static Locale CreateLocale(string code)
        {
            Locale locale = CreateInstance<Locale>();
            locale.Identifier = new LocaleIdentifier(code);
            locale.name = code;
            return locale;
        }

        public override string ToString()
        {
            return Identifier.Code;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }
}
