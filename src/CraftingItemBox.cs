/*
 * An item box for the crafting UI that shows a fixed BaseItem and keeps the Undername label in
 * step with that item's display name. Clicking it does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using SocialSimulator.Data;

public class CraftingItemBox : AbstractItemBox
{
    public BaseItem BaseItem;
    public CookingScreen2 ParentPopup;
    public TextMeshProUGUI Undername;

    public override void Start()
    {
        base.Start();
    }

    public override BaseItem GetBaseItem()
    {
        return BaseItem;
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if(eventData.button == PointerEventData.InputButton.Left)
        {
            OnClick();
        }
    }

    private void Update()
    {
        base.Update();

        // The label is written only when it differs from the item's name, or is cleared when there
        // is no item, which avoids needless text updates every frame.
        if(BaseItem == null && !string.IsNullOrEmpty(Undername.text))
        {
            Undername.text = string.Empty;
        }
        else if(BaseItem != null && BaseItem.GetDisplayName() != Undername.text)
        {
            Undername.text = BaseItem.GetDisplayName();
        }
    }

    /// <summary>
    /// Left clicks reach this method through OnPointerClick, but it has no effect.
    /// </summary>
    public override void OnClick()
    {
    }
}
