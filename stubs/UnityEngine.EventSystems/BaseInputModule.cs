// Stand-in for Unity's UnityEngine.EventSystems.BaseInputModule: the base of the input module found on the EventSystem.
namespace UnityEngine.EventSystems
{
    public abstract class BaseInputModule : UIBehaviour
    {
        public virtual bool IsPointerOverGameObject(int pointerId)
        {
            return false;
        }
    }
}
