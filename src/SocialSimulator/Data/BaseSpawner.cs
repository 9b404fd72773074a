/*
 * Spawner template with a static registry by id; Interval and FirstUid seed a new Spawner's timer
 * and id counters.
 */
using System.Collections.Generic;

namespace SocialSimulator.Data
{
    public class BaseSpawner
    {
        public static Dictionary<long, BaseSpawner> BaseSpawnersById = new Dictionary<long, BaseSpawner>();

        public string Name;
        public long Id;
        public long EntityId;
        public string Area;
        public long Interval;
        public long FirstUid;
        

        internal static void Add(BaseSpawner baseSpawner)
        {
            // Dictionary.Add throws on a repeated id, so each template registers once.
            BaseSpawnersById.Add(baseSpawner.Id, baseSpawner);
        }
    }
}
