/*
 * Calendar arithmetic for game time, kept as a single tick count in a long. Sixty ticks make a
 * minute, and a year has 4 months of 3 weeks of 7 days. The derived constants are products of
 * these, for example TICKS_IN_DAY = 24 * 3600 = 86400 and DAYS_IN_YEAR = 4 * 3 * 7 = 84. The long
 * constructor takes ticks counted from _initialTime. CreateExactFarmTime and operator + work in
 * absolute ticks by subtracting the offset that this constructor adds back. Each getter derives
 * its component by division and remainder.
 */
namespace SocialSimulator.Data
{
    public class FarmTime
    {
        public const int MONTHS_IN_YEAR = 4;
        public const int WEEKS_IN_MONTH = 3;
        public const int DAYS_IN_WEEK = 7;
        public const int HOURS_IN_DAY = 24;
        public const int MINUTES_IN_HOUR = 60;
        public const int TICKS_IN_MINUTE = 60;

        public const int TICKS_IN_HOUR = 3600;
        public const int TICKS_IN_DAY = 86400;
        public const int TICKS_IN_WEEK = 604800;
        public const int TICKS_IN_MONTH = 1814400;
        public const int TICKS_IN_YEAR = 7257600;
        public const int DAYS_IN_YEAR = 84;

        /// <summary>
        /// Index 0 is Monday in each of these weekday arrays.
        /// </summary>
        public static FLAGGED_DAY_OF_WEEK[] DaysOfWeek = new FLAGGED_DAY_OF_WEEK[] {
        FLAGGED_DAY_OF_WEEK.MONDAY, FLAGGED_DAY_OF_WEEK.TUESDAY, FLAGGED_DAY_OF_WEEK.WEDNESDAY, FLAGGED_DAY_OF_WEEK.THURSDAY, FLAGGED_DAY_OF_WEEK.FRIDAY, FLAGGED_DAY_OF_WEEK.SATURDAY,  FLAGGED_DAY_OF_WEEK.SUNDAY } ;

        public static string[] _dayOfWeek = new string[]
        {
            "Monday","Tuesday","Wednesday","Thursday","Friday","Saturday","Sunday"
        };

        public static FLAGGED_DAY_OF_WEEK[] FlaggedDaysOfWeek = new FLAGGED_DAY_OF_WEEK[] {
            FLAGGED_DAY_OF_WEEK.MONDAY, FLAGGED_DAY_OF_WEEK.TUESDAY, FLAGGED_DAY_OF_WEEK.WEDNESDAY, FLAGGED_DAY_OF_WEEK.THURSDAY, FLAGGED_DAY_OF_WEEK.FRIDAY, FLAGGED_DAY_OF_WEEK.SATURDAY, FLAGGED_DAY_OF_WEEK.SUNDAY };

        /// <summary>
        /// Starts exactly at _initialTime, so GetYear gives 1701, GetMonth 0, GetDay 0 and GetHour
        /// 6.
        /// </summary>
        public FarmTime() : this(0)
        {
        }

        /// <summary>
        /// (1701 * 84 days * 24 + 6) hours * 3600 = 12,345,199,200 ticks. The six-argument
        /// constructor does not read _initialTime, which lets it build this value during static
        /// initialization.
        /// </summary>
        private static FarmTime _initialTime = new FarmTime(1701, 0, 0, 0, 6, 0);

        public static FarmTime InitialTime {
            get {
                return _initialTime;
            }
        }

        private long _currentTime;

        public long CurrentTime {
            get { return _currentTime; }
            set { _currentTime = value; }
        }

        // This is used to initialize time at the start of the game.
        public FarmTime(long time)
        {
            _currentTime = time + _initialTime._currentTime;
        }

        public FarmTime(FarmTime farmTime)
        {
            _currentTime = farmTime._currentTime;
        }

        /// <summary>
        /// Components are not range-checked, so an overflowing one carries into the larger units:
        /// month 4 of year 0 equals year 1, month 0. The tick is added unscaled.
        /// </summary>
        public FarmTime(long year, int month, int week, int day, int hour, int tick)
        {
            _currentTime = ((((year * MONTHS_IN_YEAR + month) * WEEKS_IN_MONTH + week) * DAYS_IN_WEEK + day) * HOURS_IN_DAY + hour) * MINUTES_IN_HOUR * TICKS_IN_MINUTE + tick;
        }

        // This static function doesn't get our start time offset, so it can be used with saved data and sets the absolute time
        public static FarmTime CreateExactFarmTime(long time)
        {
            return new FarmTime(time - _initialTime._currentTime);
        }

        public long GetYear()
        {
            return _currentTime / TICKS_IN_YEAR;
        }

        public int GetMonth()
        {
            // Gives 0 to 3 for non-negative times and indexes _seasonArray, so month 0 is SPRING
            // and month 3 is WINTER.
            return (int)((_currentTime / TICKS_IN_MONTH) % MONTHS_IN_YEAR);
        }

        private FLAGGED_SEASON[] _seasonArray = new FLAGGED_SEASON[]
        {
            FLAGGED_SEASON.SPRING,
            FLAGGED_SEASON.SUMMER,
            FLAGGED_SEASON.FALL,
            FLAGGED_SEASON.WINTER
        };

        public FLAGGED_SEASON GetFlaggedSeason()
        {
            return _seasonArray[GetMonth()];
        }

        public int GetWeek()
        {
            // Week within the month, 0 to 2; for example, 1,209,601 ticks (two weeks plus one
            // tick) gives 2.
            return (int)((_currentTime / TICKS_IN_WEEK) % WEEKS_IN_MONTH);
        }

        public int GetTotalDay()
        {
            // Counts days since tick 0, not since _initialTime.
            return (int)(_currentTime / TICKS_IN_DAY);
        }

        public int GetDay()
        {
            return (int)((_currentTime / TICKS_IN_DAY) % DAYS_IN_WEEK);
        }
        public int GetTimeOfDay()
        {
            // Ticks since the start of the day, 0 to 86399; hour 6 gives 21600.
            return (int)((_currentTime) % TICKS_IN_DAY);
        }

        public int GetHour()
        {
            return (int)((_currentTime / TICKS_IN_HOUR) % HOURS_IN_DAY);
        }

        public int GetMinute()
        {
            return (int)((_currentTime / TICKS_IN_MINUTE) % MINUTES_IN_HOUR);
        }

        public int GetTick()
        {
            return (int)(_currentTime % TICKS_IN_MINUTE);
        }

        public override string ToString()
        {
            return string.Format("Year {0} Month {1} Week {2} Day {3} Hour {4} Minute {5} Tick {6}/{7}", GetYear(), GetMonth(), GetWeek(), GetDay(), GetHour(), GetMinute(), GetTick(), TICKS_IN_MINUTE);
        }

        /// <summary>
        /// Changes this instance in place and returns it, so every holder of the reference sees the
        /// new time.
        /// </summary>
        public static FarmTime operator ++(FarmTime time)
        {
            time._currentTime++;
            return time;
        }

        public static FarmTime operator +(FarmTime time, long interval)
        {
            // Returns a new instance. Subtracting the offset cancels the one the long constructor
            // adds, so the result is exactly the old ticks plus interval.
            return new FarmTime((time._currentTime + interval) - _initialTime._currentTime);
        }

        internal long GetDayOfYear()
        {
            // Day within the year, 0 to 83.
            return (int)((_currentTime % TICKS_IN_YEAR) / TICKS_IN_DAY);
        }
    }
}
