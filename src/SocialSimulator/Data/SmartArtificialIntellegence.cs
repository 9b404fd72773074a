/*
 * Reads the eligible tasks and their count but picks none: PickTask returns null on every call.
 */
namespace SocialSimulator.Data
{
    class SmartArtificialIntellegence : ArtificialIntellegence
    {
        public override TaskChoice PickTask(Character character, FarmTime time, Simulation simulation)
        {
            var tasks = character.TasksWithRequirementsMet(simulation);
            var taskCount = tasks.Count;
            return null;
        }
    }
}
