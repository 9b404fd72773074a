/*
 * Holds one test: its kind, a status name, a LessThanOrEqual flag and a ValueOrSource operand.
 */
using System;

namespace SocialSimulator.Data
{
    public struct Conditional
    {
        public ConditionalType Type;

        public string StatusName;
        public bool LessThanOrEqual;
        public ValueOrSource ValueOrSource;
    }
}
