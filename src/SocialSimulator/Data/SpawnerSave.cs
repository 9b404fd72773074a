/*
 * Saved Spawner state, referencing the template by BaseId rather than by object.
 */
namespace SocialSimulator.Data
{
    public class SpawnerSave
    {
        public long Uid;
        public long NextSpawn;
        public long BaseId;
        public long NextId;
    }
}
