/*
 * Marks seasons as single bits; all four together give 15.
 */
using System;

namespace SocialSimulator.Data
{
    [Flags]
    public enum FLAGGED_SEASON
    {
        SPRING = 1 << 0,
        SUMMER = 1 << 1,
        FALL = 1 << 2,
        WINTER = 1 << 3
    }
}
