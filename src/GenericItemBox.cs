/*
 * Item slot that shows a base item, with an optional instance of it driving a durability bar, plus
 * an optional coin price, and forwards accepted clicks to ClickAction. GetBaseItem, GetStaticItem
 * and Update each compare the public item fields with cached copies and call Changed when one
 * differs, so assigning new items needs no explicit refresh call.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SocialSimulator.Data;
using UnityEngine.EventSystems;

public class GenericItemBox : AbstractItemBox
{
    public Action ClickAction;
    public BaseItem BaseItem;
    public StaticItem StaticItem;
    public GameObject CoinLabel;
    public TextMeshProUGUI CoinText;
    public Image CoinImage;
    /// <summary>
    /// Price shown by UpdateCoinValue; null hides the coin label and backplate.
    /// </summary>
    [NonSerialized]
    public int? CoinValue;

    /// <summary>
    /// Last seen values, used only to detect when the public fields are reassigned.
    /// </summary>
    [NonSerialized]
    private BaseItem _oldBaseItem;
    [NonSerialized]
    private StaticItem _oldStaticItem;

    public override BaseItem GetBaseItem()
    {
        if (this.BaseItem != this._oldBaseItem)
        {
            this._oldBaseItem = this.BaseItem;
            Changed();
        }

        return this.BaseItem;
    }
    public override StaticItem GetStaticItem()
    {
        if (this.StaticItem != this._oldStaticItem)
        {
            this._oldStaticItem = this.StaticItem;
            Changed();
        }

        return this.StaticItem;
    }
    /// <summary>
    /// Nothing changes when BaseItem is null, so the bar keeps its last state.
    /// </summary>
    private void Changed()
    {
        if (this.BaseItem != null)
        {
            if (this.BarBackground != null && this.BaseItem.Tags.Contains("Durable"))
            {
                var barColor = DurabilityBarColor;
                // A custom color needs BarColorR, BarColorG and BarColorB, parsed with the
                // invariant culture so "0.5" reads the same in every locale; a missing G or B key
                // or an unparsable value throws.
                if (this.BaseItem.Values.ContainsKey("BarColorR"))
                {
                    barColor = new Color(
                        float.Parse(this.BaseItem.Values["BarColorR"], System.Globalization.CultureInfo.InvariantCulture),
                        float.Parse(this.BaseItem.Values["BarColorG"], System.Globalization.CultureInfo.InvariantCulture),
                        float.Parse(this.BaseItem.Values["BarColorB"], System.Globalization.CultureInfo.InvariantCulture)
                    );
                }
                if (!this._barImage)
                {
                    _barImage = this.BarTransform.GetComponent<Image>();
                }
                if (this._barImage)
                {
                    _barImage.color = barColor;
                }
                // Reads the cached static item, not the field; Update checks the static item
                // first, so it is current there. Width is current over base durability in float:
                // 30 of 100 gives an x scale of 0.3.
                if (_oldStaticItem != null)
                {
                    this.BarBackground.SetActive(true);
                    this.BarTransform.localScale = new Vector3(
                        (float)_oldStaticItem.Status["Durability"] / this.BaseItem.BaseStats["Durability"],
                        1,
                        1
                    );
                }
                else
                {
                    // With no instance the bar is shown full.
                    this.BarBackground.SetActive(true);
                    this.BarTransform.localScale = new Vector3(
                        1,
                        1,
                        1
                    );
                }
                return;
            }
            else if (this.BarBackground != null)
            {
                // Items not tagged Durable hide the bar.
                this.BarBackground.SetActive(false);
            }
        }
    }

    protected void Start()
    {
        // Clears the quantity text, then refreshes the coin label and item state once before the
        // first frame.
        this.QuantityText.text = String.Empty;
        UpdateCoinValue();
        Update();
    }

    internal void UpdateCoinValue()
    {
        if (CoinValue != null)
        {
            this.CoinLabel.SetActive(true);
            this.CoinText.text = this.CoinValue.ToString();
            this.NumberBackplate.gameObject.SetActive(true);
        }
        else
        {
            if (this.CoinLabel)
            {
                this.CoinLabel.SetActive(false);
                this.NumberBackplate.gameObject.SetActive(false);
            }
        }
    }

    protected void Update()
    {
        // The static item is checked first, so when both fields change in one frame Changed runs
        // twice, each time reading the current fields.
        if (this.StaticItem != this._oldStaticItem)
        {
            this._oldStaticItem = this.StaticItem;
            Changed();
        }
        if (this.BaseItem != this._oldBaseItem)
        {
            this._oldBaseItem = this.BaseItem;
            Changed();
        }
        base.Update();

    }
    public override void OnPointerClick(PointerEventData eventData)
    {
        // Only left clicks reach OnClick; OnSubmit from keyboard or gamepad counts as a left
        // click.
        OnPointerClick(eventData.button == PointerEventData.InputButton.Left);
    }

    public override void OnSubmit(BaseEventData eventData)
    {
        OnPointerClick(true);
    }

    public void OnPointerClick(bool leftClick)
    {
        // Ignored while the box is disabled or its button component is off.
        if (_enabled && this.ThisButton.enabled)
        {
            if (leftClick)
            {
                this.OnClick();
            }
        }
    }

    public override void OnClick()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        if (this.ClickAction != null)
        {
            this.ClickAction();
        }
    }

    public void OnEnable()
    {
        // Refreshes at once on enable instead of waiting for the next frame.
        Update();
    }
}
