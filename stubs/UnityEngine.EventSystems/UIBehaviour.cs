// Stand-in for Unity's UnityEngine.EventSystems.UIBehaviour: the base of every UI component.
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }
}
