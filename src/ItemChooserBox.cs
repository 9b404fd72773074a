/*
 * One box of the item chooser popup. It shows the StaticItem the popup assigned and an optional
 * coin price, plus a durability bar for Durable items and a quality star when ShowQuality is set.
 * A left click or OnClick hands the item and the box's Ink to ParentPopup, which closes and calls
 * its callback. Update is public so the popup can redraw a box right after reassigning its item.
 */
using System.Globalization;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemChooserBox : AbstractItemBox
{
    public StaticItem StaticItem;

    public ItemChooserPopup ParentPopup;

    public GameObject CoinLabel;
    public TextMeshProUGUI CoinText;
    public Image CoinImage;
    /// <summary>
    /// Null, or any value of zero or less, hides the coin label; 15 shows the label with the text
    /// 15.
    /// </summary>
    public int? CoinValue;
    public Color EnabledCoinTextColor;
    public Color DisabledCoinTextColor;

    /// <summary>
    /// Set by the popup on each opening; when false, the quality star is left as it was.
    /// </summary>
    public bool ShowQuality;

    private BaseItem _oldBar;

    public override void Start()
    {
        base.Start();
        // Chooser boxes never show a stack count.
        QuantityText.text = string.Empty;
        UpdateCoinLabel();
    }

    public void UpdateCoinLabel()
    {
        if (CoinLabel)
        {
            if (CoinValue != null && CoinValue > 0)
            {
                CoinLabel.SetActive(true);
                CoinText.text = CoinValue.ToString();
            }
            else
            {
                CoinLabel.SetActive(false);
            }
        }
    }

    public override BaseItem GetBaseItem()
    {
        if (StaticItem != null)
        {
            return StaticItem.BaseItem;
        }
        return null;
    }

    public override StaticItem GetStaticItem()
    {
        return StaticItem;
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnClick();
        }
    }

    public override void OnClick()
    {
        // Empty boxes and boxes without a parent popup ignore clicks.
        if (StaticItem != null && ParentPopup != null)
        {
            ParentPopup.OnItemClicked(StaticItem, Ink);
        }
    }

    public void Update()
    {
        base.Update();
        if (GameData.Instance != null)
        {
            BaseItem curItem = GetBaseItem();
            if (curItem != null)
            {
                if (BarBackground != null && curItem.Tags.Contains("Durable"))
                {
                    // Bar color is rebuilt only when the base item object changes, from BarColorR,
                    // G and B parsed with the invariant culture, or else from the default
                    // DurabilityBarColor.
                    if (!ReferenceEquals(_oldBar, curItem))
                    {
                        Color barColor = DurabilityBarColor;
                        if (curItem.Values.ContainsKey("BarColorR"))
                        {
                            barColor = new Color(float.Parse(curItem.Values["BarColorR"], CultureInfo.InvariantCulture),
                                float.Parse(curItem.Values["BarColorG"], CultureInfo.InvariantCulture),
                                float.Parse(curItem.Values["BarColorB"], CultureInfo.InvariantCulture));
                        }
                        if (!_barImage)
                        {
                            _barImage = BarTransform.GetComponent<Image>();
                        }
                        if (_barImage)
                        {
                            _barImage.color = barColor;
                        }
                        _oldBar = curItem;
                    }
                    if (StaticItem != null)
                    {
                        BarBackground.SetActive(true);
                        // Width is the item's Durability status over its base Durability, so 45 of
                        // 90 gives half width.
                        BarTransform.localScale = new Vector3(StaticItem.Status["Durability"] / (float) curItem.BaseStats["Durability"], 1, 1);
                    }
                    else
                    {
                        BarBackground.SetActive(true);
                        BarTransform.localScale = Vector3.one;
                    }
                }
                else if (BarBackground != null)
                {
                    BarBackground.SetActive(false);
                }
                if (ShowQuality && QualitySprite != null)
                {
                    // Variable items must carry a Quality status, since it is read without a key
                    // check and cast to int to index the star sprites.
                    if (curItem.Tags.Contains("Variable"))
                    {
                        QualitySprite.gameObject.SetActive(true);
                        QualitySprite.sprite = GameData.Instance.ConfigData.QualityStarSprites.All[(int) GetStaticItem().Status["Quality"]];
                    }
                    else
                    {
                        QualitySprite.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                // An empty box hides its star whatever ShowQuality says.
                QualitySprite.gameObject.SetActive(false);
            }
        }
    }
}
