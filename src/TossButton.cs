/*
 * Forwards pointer clicks on this element to GameData's toss-box handler, along with which mouse
 * button was used.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TossButton : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        GameData.Instance.TossBoxClick(eventData.button);
    }

    void Start()
    {
    }

    void Update()
    {
    }
}
