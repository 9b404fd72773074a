/*
 * Task-picking strategy that never chooses a task: PickTask always returns null.
 */
namespace SocialSimulator.Data
{
    public class BlankArtificialIntellegence : ArtificialIntellegence
    {
        public override TaskChoice PickTask(Character character, FarmTime time, Simulation simulation)
        {
            return null;
        }
    }
}
