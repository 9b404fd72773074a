/*
 * Lets a UI item box be dragged by the pointer. OnBeginDrag builds a floating copy of the box's
 * text and three images under the object named "UI", then hides the original while saving which of
 * its parts were visible. OnDrag moves that copy to the pointer. OnEndDrag destroys the copy,
 * restores the saved visibility and clears the handler it registered with GameData. OnDrag and
 * OnEndDrag do nothing unless OnBeginDrag created the copy.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;


public class ItemDragHandler : MonoBehaviour, IDragHandler, IEndDragHandler, IBeginDragHandler
{

    private DraggedItem m_DraggingIcon;
    private RectTransform m_DraggingPlane;

    public AbstractItemBox ItemIcon;

    public bool dragOnSurfaces = true;

    private PointerEventData _eventData;

    private bool oldFrontImageEnabled = false;
    private bool oldItemNameTextEnabled = false;
    private bool oldItemImageEnabled = false;
    private bool oldBackImageEnabled = false;
    public void OnBeginDrag(PointerEventData eventData)
    {
        // If no object named "UI" exists, the drag is silently ignored and m_DraggingIcon stays
        // null, so the later drag callbacks do nothing.
        GameObject canvas = GameObject.Find("UI");
        if (canvas == null)
            return;


        _eventData = eventData;
        GameData.Instance.SetDragHandler(this);
        ItemIcon = GetComponent<AbstractItemBox>();

        // We have clicked something that can be dragged.
        // What we want to do is create an icon for this.
        GameObject go = Instantiate(ItemIcon.DraggedInventoryButton, canvas.transform);
        m_DraggingIcon = go.GetComponent<DraggedItem>();
        // Passing false keeps the prefab's local layout values, and SetAsLastSibling draws the
        // copy above the canvas's other children.
        m_DraggingIcon.transform.SetParent(canvas.transform, false);
        m_DraggingIcon.transform.SetAsLastSibling();


        m_DraggingIcon.Text.text = ItemIcon.ItemNameText.text;
        // The text content, font and visibility come from the original, but the colour is always
        // forced to black.
        m_DraggingIcon.Text.color = Color.black;
        m_DraggingIcon.Text.font = ItemIcon.ItemNameText.font;
        m_DraggingIcon.Text.enabled = ItemIcon.ItemNameText.enabled;

        CopyComponents(ItemIcon.ItemImage, m_DraggingIcon.Image);
        CopyComponents(ItemIcon.FrontImage, m_DraggingIcon.FrontImage);
        CopyComponents(ItemIcon.BackImage, m_DraggingIcon.BackImage);

        // These four flags are saved before hiding so that OnEndDrag puts back exactly what was
        // visible; an image already disabled stays disabled afterwards.
        oldFrontImageEnabled = ItemIcon.FrontImage.enabled;
        oldItemNameTextEnabled = ItemIcon.ItemNameText.enabled;
        oldItemImageEnabled = ItemIcon.ItemImage.enabled;
        oldBackImageEnabled = ItemIcon.BackImage.enabled;
        ItemIcon.FrontImage.enabled = false;
        ItemIcon.ItemNameText.enabled = false;
        ItemIcon.ItemImage.enabled = false;
        ItemIcon.BackImage.enabled = false;


        // This is only the starting plane; with dragOnSurfaces, SetDraggedPosition replaces it
        // with whatever rect the pointer is over.
        if (dragOnSurfaces)
            m_DraggingPlane = transform as RectTransform;
        else
            m_DraggingPlane = canvas.transform as RectTransform;

        SetDraggedPosition(eventData);
    }
    /// <summary>
    /// Gives the target image the same sprite, material, visibility and local size, position,
    /// pivot, scale and rotation as the source, so the copy looks like the original.
    /// </summary>
    public void CopyComponents(UnityEngine.UI.Image from, UnityEngine.UI.Image to)
    {
        to.enabled = from.enabled;
        to.sprite = from.sprite; 
        to.rectTransform.sizeDelta = from.rectTransform.sizeDelta;  
        to.rectTransform.localPosition = from.rectTransform.localPosition; 
        to.rectTransform.pivot = from.rectTransform.pivot; 
        to.material = from.material; 
        to.preserveAspect = from.preserveAspect;    
        to.transform.localScale = from.transform.localScale; 
        to.transform.localRotation = from.transform.localRotation;
    }

    public void OnDrag(PointerEventData data)
    {
        if (m_DraggingIcon != null)
            SetDraggedPosition(data);
    }

    private void SetDraggedPosition(PointerEventData data)
    {
        // With dragOnSurfaces, the plane follows the UI element under the pointer, so the copy
        // also takes that element's rotation.
        if (dragOnSurfaces && data.pointerEnter != null && data.pointerEnter.transform as RectTransform != null)
            m_DraggingPlane = data.pointerEnter.transform as RectTransform;

        var rt = m_DraggingIcon.GetComponent<RectTransform>();
        Vector3 globalMousePos;
        // Projects the screen point onto the plane. If this fails, the copy stays where it was.
        // The z value is kept so that its depth does not change.
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(m_DraggingPlane, data.position, data.pressEventCamera, out globalMousePos))
        {
            rt.position = new Vector3(globalMousePos.x, globalMousePos.y, rt.position.z);
            rt.rotation = m_DraggingPlane.rotation;
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (m_DraggingIcon != null)
        {
            Destroy(m_DraggingIcon.gameObject);
            m_DraggingIcon = null;

            _eventData.pointerDrag = null; // "Simulate" mouse has stopped holding down left button;
            _eventData = null;

            // Restores the visibility saved in OnBeginDrag rather than turning everything back on.
            ItemIcon.FrontImage.enabled = oldFrontImageEnabled;
            ItemIcon.ItemNameText.enabled = oldItemNameTextEnabled;
            ItemIcon.ItemImage.enabled = oldItemImageEnabled;
            ItemIcon.BackImage.enabled = oldBackImageEnabled;

            GameData.Instance.SetDragHandler(null);
        }
    }
}
