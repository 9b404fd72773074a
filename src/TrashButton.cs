/*
 * Sends pointer clicks and UI submit events, such as a gamepad confirm, to GameData's trash-box
 * handler. A submit passes true instead of a pointer button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TrashButton : MonoBehaviour, IPointerClickHandler, ISubmitHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        GameData.Instance.TrashBoxClick(eventData.button);
    }

    public void OnSubmit(BaseEventData eventData)
    {
        GameData.Instance.TrashBoxClick(true);
    }

    void Start()
    {
    }

    void Update()
    {
    }
}
