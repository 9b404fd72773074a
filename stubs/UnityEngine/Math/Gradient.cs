// Stand-in for Unity's UnityEngine.Gradient: an editor-set colour gradient, held as a value.
using System;

namespace UnityEngine
{
    [Serializable]
    public class Gradient
    {
    }
}
