/*
 * Sizes a shop-hours panel so its backplate fits the hours text plus a fixed padding, and closes
 * the overlay through GameData whenever any cancel button is clicked.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ShopHoursOverlay : MonoBehaviour
{
    public Button[] CancelButtons;
    public TextMeshProUGUI ShopName;

    public TextMeshProUGUI ShopHours;
    public RectTransform ShopHoursBackplate;
    public RectTransform ShopHoursTransform;

    void Start()
    {
        foreach (Button cancelButton in CancelButtons)
        {
            cancelButton.onClick.AddListener(OnCancelClicked);
        }
    }

    /// <summary>
    /// -1 marks the padding as not yet measured; it is measured on the first enable and reused
    /// after that.
    /// </summary>
    private float _backplatePadding = -1f;

    void OnEnable()
    {
        if (_backplatePadding == -1f)
        {
            _backplatePadding = ShopHoursBackplate.rect.width - ShopHoursTransform.rect.width;
        }
        
        var preferredWidth = ShopHours.preferredWidth;
        // E.g. a 300-wide backplate around a 260-wide text box gives padding 40, so text that
        // prefers 180 gets a 220 backplate.
        ShopHoursBackplate.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, preferredWidth + _backplatePadding);
    }

    void Update()
    {
        
    }
    
    private void OnCancelClicked()
    {
        GameData.Instance.CloseShopHoursOverlay();
        GameInputManager.Instance.ClearInteract();
    }
}
