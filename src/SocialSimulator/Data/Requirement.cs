namespace SocialSimulator.Data
{
    /// <summary>
    /// Requirements to perform a task.
    /// </summary>
    public class Requirement
    {
        // name of requirement
        public string Name;
        // stat to check
        public string Stat;
        // number to check against
        public int Number;
        // if number must be greater (true) or lesser (false)
        public bool GreaterOrEqual;
        // add a new task (i.e. like a cost)
        public BaseTask NewTask;
    }
}
