/*
 * A read-only item box for a dropped item. It shows a fixed quantity, ignores clicks, and for
 * items tagged "Variable" shows a quality star sprite picked by the item's "Quality" status.
 */
using SocialSimulator.Data;
using System;
using System.Linq;
using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemDropBox : AbstractItemBox
{
    public StaticItem StaticItem;
    public int Quantity;

    public override void Start()
    {
        base.Start();
        // The quantity text is written once here, so later changes to Quantity are not shown by
        // this class.
        this.QuantityText.text = Quantity.ToString();
    }


    public override SocialSimulator.Data.BaseItem GetBaseItem()
    {
        // A missing StaticItem yields null, which makes Update skip the quality display.
        if (StaticItem != null)
            return StaticItem.BaseItem;
        return null;
    }

    public override SocialSimulator.Data.StaticItem GetStaticItem()
    {
        return StaticItem;
    }

    /// <summary>
    /// Both click overrides are empty, so clicking a drop box does nothing.
    /// </summary>
    public override void OnPointerClick(PointerEventData eventData)
    {
    }

    public override void OnClick()
    {
    }



    /// <summary>
    /// Lets other code refresh the star without waiting for the next frame.
    /// </summary>
    public void UpdateDrop()
    {
        this.Update();
    }

    protected void Update()
    {
        base.Update();
        if (GameData.Instance != null)
        {
            BaseItem item = GetBaseItem();
            // When there is no item or no QualitySprite, the star's current active state is left
            // unchanged.
            if (item != null && QualitySprite != null)
            {
                if (item.Tags.Contains("Variable"))
                {
                    this.QualitySprite.gameObject.SetActive(true);
                    // The "Quality" status value is the key used to look up the star sprite in
                    // QualityStarSprites.All.
                    this.QualitySprite.sprite = GameData.Instance.ConfigData.QualityStarSprites.All[StaticItem.Status["Quality"]];
                }
                else
                {
                    this.QualitySprite.gameObject.SetActive(false);
                }
            }
        }
    }


}
