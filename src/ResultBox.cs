/*
 * Shows a recipe result in an item box. Every Update syncs its name, description, hunger bonus,
 * tint and scale pulses with BaseItem and Made. A click forwards to the parent cooking screen.
 */
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using SocialSimulator.Data;

public class ResultBox : AbstractItemBox
{
    public BaseItem BaseItem;
    public Color PreviewColor = new Color(1f, 1f, 1f, 0.5f);

    public CookingScreen2 ParentPopup;
    public TextMeshProUGUI Undername;
    public TextMeshProUGUI Description;
    public bool Made;

    public GameObject HungerPanel;
    public TextMeshProUGUI HungerText;

    public ScalePulse[] ScalePulses;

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
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnClick();
        }
    }
    
    void Update()
    {
        base.Update();
        // With no item the name becomes "?????", but only if the label was non-empty, so an empty
        // label stays empty.
        if (BaseItem == null && !string.IsNullOrEmpty(Undername.text))
        {
            Undername.text = "?????";
        }
        else if (BaseItem != null && BaseItem.GetDisplayName() != Undername.text)
        {
            Undername.text = BaseItem.GetDisplayName();
        }
        
        if (BaseItem == null && !string.IsNullOrEmpty(Description.text))
        {
            Description.text = string.Empty;
        }
        else if (BaseItem != null  && BaseItem.Values.ContainsKey("Description") && BaseItem.GetDescription() != Description.text)
        {
            Description.text = BaseItem.GetDescription();
        }
        
        if (HungerPanel)
        {
            if (BaseItem != null)
            {
                if (BaseItem.Tags.Contains("Food") && BaseItem.Values.ContainsKey("Hunger"))
                {
                    // The division is integer division, so a Hunger of 720000 shows +2, while
                    // 300000 gives 0 and hides the panel.
                    var hunger = long.Parse(BaseItem.Values["Hunger"]) / 360000;
                    if (hunger > 0)
                    {
                        HungerText.text = $"+{hunger}";
                        HungerPanel.SetActive(true);
                    }
                    else
                    {
                        HungerPanel.SetActive(false);
                    }
                }
                else
                {
                    HungerPanel.SetActive(false);
                }
            }
            else
            {
                HungerPanel.SetActive(false);
            }
        }

        // When Made is true the image shows full colour with the pulses running. Otherwise it uses
        // PreviewColor, half-transparent white by default, and stops the pulses.
        if (Made)
        {
            ItemImage.color = Color.white;
            SetScalePulses(true);
        }
        else
        {
            ItemImage.color = PreviewColor;
            SetScalePulses(false);
        }
    }

    private void SetScalePulses(bool active)
    {
        if (ScalePulses != null)
        {
            foreach (var scalePulse in ScalePulses)
            {
                scalePulse.Active = active;
            }
        }
    }

    public override void OnClick()
    {
        if (ParentPopup)
        {
            ParentPopup.OnProductClick();
        }
    }
}
