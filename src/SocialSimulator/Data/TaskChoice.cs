/*
 * Bundles a picked task with its items, entity, destination and time.
 */
namespace SocialSimulator.Data
{
    public class TaskChoice
    {
        public BaseTask BaseTask;
        public System.Collections.Generic.Dictionary<int, StaticItem> Items;
        public Entity Entity;
        public UnityDestination Destination;
        /// <summary>
        /// Nullable, so it can be left unset.
        /// </summary>
        public int? TaskTime;
    }
}
