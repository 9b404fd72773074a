/*
 * Marks days of the week as single bits so several can be combined.
 */
using System;

namespace SocialSimulator.Data
{
    [Flags]
    public enum FLAGGED_DAY_OF_WEEK
    {
        /// <summary>
        /// MONDAY is 1 and SUNDAY is 64, so SATURDAY | SUNDAY is 96.
        /// </summary>
        MONDAY = 1 << 0,
        TUESDAY = 1 << 1,
        WEDNESDAY = 1 << 2,
        THURSDAY = 1 << 3,
        FRIDAY = 1 << 4,
        SATURDAY = 1 << 5,
        SUNDAY = 1 << 6
    }
}
