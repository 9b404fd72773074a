
/*
 * Pairs a condition id with its duration for saving.
 */
namespace SocialSimulator.Data
{
    public class CurrentConditionSave
    {
        public long ConditionId;
        public long Duration;
    }
}
