
/*
 * Live spawner state, built either from a template or from a saved record and turned back into a
 * SpawnerSave for saving.
 */
namespace SocialSimulator.Data
{
    public class Spawner
    {
        public long Uid;
        public long NextSpawn;
        public BaseSpawner Base;
        public long NextId;

        public Spawner(BaseSpawner newBase)
        {
            Base = newBase;
            // A new spawner starts one interval away from spawning, with both its Uid and id
            // counter at the template's FirstUid.
            NextSpawn = newBase.Interval;
            NextId = newBase.FirstUid;
            Uid = newBase.FirstUid;
        }

        public Spawner(SpawnerSave spawnerSave)
        {
            Uid = spawnerSave.Uid;
            // Throws if the saved BaseId is not in BaseSpawnersById, so templates must be
            // registered before loading.
            Base = BaseSpawner.BaseSpawnersById[spawnerSave.BaseId];
            NextSpawn = spawnerSave.NextSpawn;
            NextId = spawnerSave.NextId;
        }

        internal SpawnerSave ConvertToSaveSpawner()
        {
            return new SpawnerSave { Uid = Uid, BaseId = Base.Id, NextSpawn = NextSpawn, NextId = NextId };
        }
    }
}
