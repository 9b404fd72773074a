/*
 * An item box for the cooking screen that shows a fixed BaseItem, keeps its caption in step with
 * that item's display name, and passes left clicks to the parent popup while enabled.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

public class IngredientBox : AbstractItemBox
{
    public SocialSimulator.Data.BaseItem BaseItem;
    public CookingScreen2 ParentPopup;
    public TextMeshProUGUI Undername;

    public override void Start()
    {
        base.Start();
    }
    public override SocialSimulator.Data.BaseItem GetBaseItem()
    {
        return BaseItem;
    }
    public override void OnPointerClick(PointerEventData eventData)
    {
        if (_enabled && eventData.button == PointerEventData.InputButton.Left)
        {
            OnClick();
        }
    }

    private void Update()
    {
        base.Update();
        // Writes the caption only when it differs, so an empty box clears it once and a named item
        // isn't reassigned every frame.
        if (BaseItem == null && !string.IsNullOrEmpty(Undername.text))
        {
            Undername.text = string.Empty;
        }
        else if (BaseItem != null && BaseItem.GetDisplayName() != Undername.text)
        {
            Undername.text = BaseItem.GetDisplayName();
        }
    }

    public override void OnClick()
    {
        ParentPopup.OnIngredientClicked(this);
    }
}
