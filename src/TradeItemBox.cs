/*
 * An item slot for trade screens, built on AbstractItemBox. It shows a static item or an animal,
 * an optional coin price, and hover info popups. Clicks reach OnClickAction only while the box is
 * enabled and in NORMAL state. Each frame, Update refreshes the durability bar's colour, scale and
 * visibility and the quality star, and it swaps the button's colour block when State changes.
 */
using SocialSimulator.Data;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TradeItemBox : AbstractItemBox
{
    public TradeItemBoxState State;
    public SocialSimulator.Data.StaticItem StaticItem;
    public SocialSimulator.Data.Character Animal;
    public GameObject CoinLabel;
    public TextMeshProUGUI CoinText;
    public Image CoinImage;
    /// <summary>
    /// A null value hides the coin label and number backplate. The value is read only in Start, so
    /// later changes do not redraw the label.
    /// </summary>
    public int? CoinValue = null;
    public Color EnabledCoinTextColor;
    public Color DisabledCoinTextColor;
    public Action<PointerEventData> OnClickAction;
    public int InventorySlot = -1;

    [Header("Normal Colors")]
    public ColorBlock NormalColors;

    [Header("Active Colors")]
    public ColorBlock ActiveColors;

    /// <summary>
    /// Remembers the item whose bar colour was last applied, so the colour is recomputed only when
    /// the item changes.
    /// </summary>
    private BaseItem _oldBar;
    private TradeItemBoxState _oldState;
    /// <summary>
    /// Forces the first colour-block assignment even when State already equals the default
    /// _oldState.
    /// </summary>
    public bool _once = false;

    public override void OnPointerEnter(PointerEventData eventData)
    {
        if (HoverInfo)
        {
            ShouldBeHovered = true;
            // An animal takes precedence over the static item for hover info.
            if (Animal != null)
            {
                GameData.Instance.ActivateAnimalInfoHover(Animal, this);
            }
            else
            {
                var item = GetStaticItem();
                if (ShouldShowPopup(item))
                {
                    GameData.Instance.ActivateItemInfoHover(item);
                }
            }
        }
    }

    public override void OnPointerExit(PointerEventData eventData)
    {
        if (HoverInfo)
        {
            ShouldBeHovered = false;
            GameData.Instance.DeactivateItemInfoHover();
            // Both popup kinds are closed on exit, whichever one was opened.
            GameData.Instance.DeactivateAnimalInfoHover();
        }
    }

    public override void Start()
    {
        base.Start();
        if (CoinValue != null)
        {
            CoinLabel.SetActive(true);
            CoinText.text = CoinValue.ToString();
            NumberBackplate.gameObject.SetActive(true);
        }
        else
        {
            if (CoinLabel)
            {
                CoinLabel.SetActive(false);
                NumberBackplate.gameObject.SetActive(false);
            }
        }
    }

    public override BaseItem GetBaseItem()
    {
        if (StaticItem != null)
        {
            return StaticItem.BaseItem;
        }
        else
        {
            return null;
        }
    }

    public override StaticItem GetStaticItem()
    {
        return StaticItem;
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        // When OnClickAction is set, it receives the event for any pointer button. Otherwise, only
        // a left click reaches OnClick.
        if (_enabled && State == TradeItemBoxState.NORMAL)
        {
            if (OnClickAction != null)
            {
                OnClickAction(eventData);
                return;
            }
            else if (eventData.button == PointerEventData.InputButton.Left)
            {
                OnClick();
            }
        }
    }

    /// <summary>
    /// Here OnClick only invokes OnClickAction, passing null because no pointer event exists.
    /// </summary>
    public override void OnClick()
    {
        if (_enabled && State == TradeItemBoxState.NORMAL)
        {
            if (OnClickAction != null)
            {
                OnClickAction(null);
                return;
            }
        }
    }

    public override void SetEnabled(bool enabled)
    {
        base.SetEnabled(enabled);

        if (CoinImage)
        {
            // After the base call, the coin image takes the box's current tint, so it dims
            // together with the box.
            CoinImage.color = _currentColor;
        }

        if (CoinText)
        {
            CoinText.color = enabled ? EnabledCoinTextColor : DisabledCoinTextColor;
        }
    }

    public void Update()
    {
        base.Update();

        if (GameData.Instance != null)
        {
            var item = GetBaseItem();
            if (item != null)
            {
                if (_oldBar != item)
                {
                    var color = DurabilityBarColor;
                    // A custom bar colour comes from the item's string values. The invariant
                    // culture makes "0.5" parse the same in every locale. When BarColorR is
                    // present, BarColorG and BarColorB must be present too.
                    if (item.Values.ContainsKey("BarColorR"))
                    {
                        color = new Color(float.Parse(item.Values["BarColorR"], System.Globalization.CultureInfo.InvariantCulture), float.Parse(item.Values["BarColorG"], System.Globalization.CultureInfo.InvariantCulture), float.Parse(item.Values["BarColorB"], System.Globalization.CultureInfo.InvariantCulture));
                    }

                    // The bar's Image component is looked up once and then reused.
                    if (BarTransform && !_barImage)
                    {
                        _barImage = BarTransform.GetComponent<Image>();

                    }

                    if (_barImage)
                    {
                        _barImage.color = color;
                    }

                    _oldBar = item;
                }

                if (QualitySprite != null)
                {
                    if (item.Tags.Contains("Variable"))
                    {
                        QualitySprite.gameObject.SetActive(true);
                        // Items tagged "Variable" show the star sprite indexed by their Quality
                        // status.
                        QualitySprite.sprite = GameData.Instance.ConfigData.QualityStarSprites.All[StaticItem.Status["Quality"]];
                    }
                    else
                    {
                        QualitySprite.gameObject.SetActive(false);
                    }
                }

                if (BarBackground != null && item.Tags.Contains("Durable"))
                {
                    BarBackground.SetActive(true);
                    // The bar's width is current durability over base durability, so 30 of 120
                    // gives a scale of 0.25.
                    BarTransform.localScale = new Vector3((float)StaticItem.Status["Durability"] / (float)item.BaseStats["Durability"], 1, 1);
                }  else if (BarBackground != null)
                {
                    BarBackground.SetActive(false);
                }
            }
            else
            {
                if (QualitySprite != null)
                {
                    QualitySprite.gameObject.SetActive(false);
                }

                if (BarBackground != null)
                {
                    BarBackground.SetActive(false);
                }
            }
        }

        if (ThisButton)
        {
            // The colour blocks are assigned on the first frame and again whenever State changes.
            if (!_once || _oldState != State)
            {
                if (State == TradeItemBoxState.NORMAL)
                {
                    ThisButton.colors = NormalColors;
                }
                else
                {
                    ThisButton.colors = ActiveColors;
                }

                _oldState = State;
                _once = true;
            }
        }
    }
}
