// Stand-in for Unity's UnityEngine.Shader: a stable id per property name and held global values.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        private static readonly Dictionary<int, float> globalFloats = new Dictionary<int, float>();

        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id))
                {
                    id = ids.Count + 1;
                    ids[name] = id;
                }
                return id;
            }
        }

        public static void SetGlobalFloat(int nameID, float value)
        {
            // The value is only stored, and nothing here reads it back.
            globalFloats[nameID] = value;
        }
    }
}
