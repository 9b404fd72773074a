/*
 * Shows a child object while the pointer is over this UI element and moves it to follow the mouse
 * each frame. The child is hidden on pointer exit, when this component is disabled, or once the
 * event system reports the pointer over no UI object at all.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class ShowCraftingRequirement : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public GameObject Child;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    protected void OnDisable()
    {
        // Hides the child so it is not left showing when this element is switched off while
        // hovered.
        if (Child.activeSelf)
        {
            Child.SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Child.activeSelf)
        {
            if (!EventSystem.current.IsPointerOverGameObject())
            {
                Child.SetActive(false);
            }
            else
            {
                if (Mouse.current != null && Mouse.current.position != null)
                {
                    var pos = Mouse.current.position.ReadValue();
                    var query = new Vector3(pos.x, pos.y);
                    // Maps the mouse's screen position onto the UI canvas plane through the UI
                    // camera; the child moves only when that mapping succeeds and GameData exists.
                    if (GameData.Instance != null && RectTransformUtility.ScreenPointToWorldPointInRectangle(GameData.Instance.UICanvas.transform as RectTransform, query,
                        GameData.Instance.UICamera, out var position))
                    {
                        Child.transform.position = position;
                    }
                }
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        Child.SetActive(true);
    }
    
    public void OnPointerExit(PointerEventData eventData)
    {
        Child.SetActive(false);
    }
}
