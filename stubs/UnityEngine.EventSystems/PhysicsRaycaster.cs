// Stand-in for Unity's UnityEngine.EventSystems.PhysicsRaycaster: on a camera, finds for the UI input module the
// object whose collider the camera's ray through a screen point hits first.
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class PhysicsRaycaster : UIBehaviour
    {
        internal GameObject Raycast(Vector2 position)
        {
            RaycastHit[] hits = Physics.RaycastAll(GetComponent<Camera>().ScreenPointToRay(position));
            return hits.Length == 0 ? null : hits.OrderBy(hit => hit.distance).First().collider.gameObject;
        }
    }
}
