/*
 * Passes a cancel event up to the nearest ancestor that handles it, starting at the parent.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PropogateCancelUp : MonoBehaviour, ICancelHandler
{
    public void OnCancel(BaseEventData baseEventData)
    {
        ExecuteEvents.ExecuteHierarchy(transform.parent.gameObject, baseEventData, ExecuteEvents.cancelHandler);
    }
}
