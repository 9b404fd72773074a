/// <summary>
/// A time and place where a group of characters can meet: one destination per character, the
/// shared free time from Start to Finish, each character's travel margins (From, To) and the free
/// intervals the meeting was found in.
/// </summary>
public class MeetingInformation
{
    public UnityDestination[] Destinations;
    public long Start;
    public long Finish;
    public int[] From;
    public int[] To;
    public ScheduleInterval[] Intervals;
}
