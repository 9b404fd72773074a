/// <summary>
/// Span from Start to End between two optional schedule slots, with a Distance field that starts at
/// zero.
/// </summary>
public struct ScheduleInterval
{
    public long Start, End;
    public ScheduleSlot Before, After;
    public long Distance;

    public ScheduleInterval(long start, long end) : this(start, end, null, null)
    {
    }

    public ScheduleInterval(long start, long end, ScheduleSlot before, ScheduleSlot after)
    {
        Start = start;
        End = end;
        Before = before;
        After = after;
        Distance = 0;
    }
}
