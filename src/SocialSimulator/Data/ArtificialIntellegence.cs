/*
 * Base class for strategies that choose a character's next task.
 */
namespace SocialSimulator.Data
{
    public abstract class ArtificialIntellegence
    {
        public abstract TaskChoice PickTask(Character character, FarmTime time, Simulation simulation);
    }
}
