using System.Collections.Generic;
using SocialSimulator.Data;

namespace SocialSimulator
{
    /// <summary>
    /// The tasks and items that a script makes.
    /// </summary>
    public class ScriptResult
    {
        public List<BaseTask> Tasks;
        public List<BaseItem> Items;
    }
}
