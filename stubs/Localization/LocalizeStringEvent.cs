// Stand-in for Unity's LocalizeStringEvent, LocalizedString and the persistent StringVariable: the string reference holds its named arguments; refreshing shows nothing (no text component is driven).
using System.Collections.Generic;
using UnityEngine.Localization.SmartFormat.PersistentVariables;

namespace UnityEngine.Localization
{
    public class LocalizedString
    {
        private readonly Dictionary<string, IVariable> variables = new Dictionary<string, IVariable>();

        public void Add(string name, IVariable variable)
        {
            variables.Add(name, variable);
        }

        public void Clear()
        {
            variables.Clear();
        }

        public void RefreshString()
        {
        }
    }
}

namespace UnityEngine.Localization.Components
{
    public class LocalizeStringEvent : MonoBehaviour
    {
        public LocalizedString StringReference { get; set; } = new LocalizedString();

        public void RefreshString()
        {
        }
    }
}

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    public interface IVariable
    {
    }

    public class StringVariable : IVariable
    {
        public string Value { get; set; }
    }
}
