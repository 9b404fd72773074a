/*
 * Picks random first and last names from static lists that must be filled before use, and
 * normalizes capitalization.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SocialSimulator.Data
{
    class Names
    {
        public static List<string> FemaleNames;
        public static List<string> MaleNames;
        public static List<string> LastNames;

        public static string GetMaleName(Random r)
        {
            return MaleNames[r.Next(MaleNames.Count)];
        }

        public static string GetFemaleName(Random r)
        {
            return FemaleNames[r.Next(FemaleNames.Count)];
        }
        public static string GetLastName(Random r)
        {
            return LastNames[r.Next(LastNames.Count)];
        }

        public static string FormatName(string name)
        {
            // Upper-cases only the first character and lower-cases the rest, so mARY becomes Mary;
            // an empty string throws from Substring.
            return name.Substring(0, 1).ToUpper() + name.Substring(1).ToLower();
        }
    }
}
