/*
 * Plain data holder pairing a task number and location sound info with an FMOD event instance and
 * its start time.
 */
using FMOD.Studio;

public class WalkingSoundInfo
{
    public int Task;
    public LocationSoundEffectInfo Info;
    public EventInstance EventInstance;
    public float TimeStart;
}
