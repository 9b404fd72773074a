/*
 * Checks FarmTime's calendar arithmetic on plain values: tick 0 is 6:00 on a spring day of 1701,
 * and the day turns over exactly at midnight. Adding week, month and year spans moves the week,
 * season, day of year and year as expected.
 */
using SocialSimulator.Data;
using Xunit;

public class CalendarTests
{
    [Fact]
    public void NewGameStartsAtSixAndTheDayTurnsOverAtMidnight()
    {
        FarmTime start = new FarmTime(0);
        Assert.Equal(1701L, start.GetYear());
        Assert.Equal(6, start.GetHour());
        // These are the ticks left until midnight. One tick short of it still reads the start's
        // day at hour 23, and the full count gives the next day at time of day 0.
        long toMidnight = FarmTime.TICKS_IN_DAY - start.GetTimeOfDay();
        FarmTime lastTick = start + (toMidnight - 1);
        FarmTime midnight = start + toMidnight;
        Assert.Equal(start.GetTotalDay(), lastTick.GetTotalDay());
        Assert.Equal(23, lastTick.GetHour());
        Assert.Equal(start.GetTotalDay() + 1, midnight.GetTotalDay());
        Assert.Equal((start.GetDay() + 1) % FarmTime.DAYS_IN_WEEK, midnight.GetDay());
        Assert.Equal(0, midnight.GetTimeOfDay());
    }

    [Fact]
    public void WeeksMonthsAndSeasonsRollIntoTheNextYear()
    {
        FarmTime start = new FarmTime(0);
        FarmTime lastWeekOfSpring = start + 2L * FarmTime.TICKS_IN_WEEK;
        FarmTime summer = start + FarmTime.TICKS_IN_MONTH;
        FarmTime lastDayOfYear = start + (FarmTime.DAYS_IN_YEAR - 1L) * FarmTime.TICKS_IN_DAY;
        FarmTime nextYear = start + FarmTime.TICKS_IN_YEAR;
        Assert.Equal(FLAGGED_SEASON.SPRING, start.GetFlaggedSeason());
        Assert.Equal(2, lastWeekOfSpring.GetWeek());
        Assert.Equal(FLAGGED_SEASON.SPRING, lastWeekOfSpring.GetFlaggedSeason());
        // One month on reads week 0 again and summer, so weeks count within a month and summer
        // starts one month in.
        Assert.Equal(0, summer.GetWeek());
        Assert.Equal(FLAGGED_SEASON.SUMMER, summer.GetFlaggedSeason());
        Assert.Equal(FLAGGED_SEASON.WINTER, lastDayOfYear.GetFlaggedSeason());
        Assert.Equal(FarmTime.DAYS_IN_YEAR - 1L, lastDayOfYear.GetDayOfYear());
        Assert.Equal(start.GetYear() + 1, nextYear.GetYear());
        Assert.Equal(FLAGGED_SEASON.SPRING, nextYear.GetFlaggedSeason());
        Assert.Equal(0L, nextYear.GetDayOfYear());
    }
}
