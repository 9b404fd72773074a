/*
 * Shows an item tooltip that follows either the gamepad-selected item box or the mouse pointer,
 * and mirrors its layout when its test box crosses the right or top screen edge. It fills title,
 * tags, description and a hunger badge from the current StaticItem. SetAttributes resets the flip
 * state, the timer and visibility, then calls SetInnerAttributes, which writes the text and runs
 * Update once so that position and flips settle in the same frame. Each Update compares StaticItem
 * with _prevItem, so assigning a new item is enough to refresh the text. Every frame the selected
 * locale is also checked, to rescale the whole tooltip.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using SocialSimulator.Data;
using System.Linq;
using TMPro;
using static UserFriendlyItemTags;

public class ItemInfoHover : MonoBehaviour
{
  /// <summary>
  /// The item being described; Update rewrites the text whenever this differs from _prevItem.
  /// </summary>
  public StaticItem StaticItem;
  public TextMeshProUGUI Title;
  public TextMeshProUGUI Tags;
  public TextMeshProUGUI Description;
  public GameObject Child;
  /// <summary>
  /// Seconds of unscaled time since the last SetAttributes; once it passes
  /// GameData.Instance.ItemInfoWaitTime, Child is shown.
  /// </summary>
  public float WaitTime;
  /// <summary>
  /// IsFlipped and IsFlippedVert record the current sign of the X and Y scale on Flip and
  /// SecondFlip, so the scale is negated only when the edge test result changes.
  /// </summary>
  public bool IsFlipped;
  public bool IsFlippedVert;
  public RectTransform Flip;
  public RectTransform SecondFlip;
  public RectTransform TestBox;
  public AbstractItemBox ItemBox;
  public GameObject HungerPanel;
  public TextMeshProUGUI HungerText;
  /// <summary>
  /// Uniform scales for the tooltip: ChineseScalar is used for the zh, ko and ja locale codes, and
  /// BaseScalar for every other code.
  /// </summary>
  public float BaseScalar;
  public float ChineseScalar;
  public SteamDeckActivate SteamDeckActivate;

  /// <summary>
  /// The item whose text was last written by SetInnerAttributes.
  /// </summary>
  private StaticItem _prevItem;
  private void Start()
  {
    SetAttributes();
  }

  /// <summary>
  /// Resets on each enable, so a reused tooltip starts hidden, unflipped and with WaitTime at zero.
  /// </summary>
  private void OnEnable()
  {
    SetAttributes();
    CheckLocale();
  }

  private UnityEngine.Localization.Locale _oldLocale;
  /// <summary>
  /// Acts only when the selected locale object changes, so the scale is not rewritten every frame;
  /// for example, a switch from "en" to "ja" sets localScale to (ChineseScalar, ChineseScalar, 1)
  /// and writes the same value into SteamDeckActivate's first Scalars entry.
  /// </summary>
  private void CheckLocale()
  {
    if (_oldLocale != UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale)
    {
      _oldLocale = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale;
      if (UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code == "zh" || UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code == "ko" || UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale.Identifier.Code == "ja")
      {
        this.transform.localScale = new Vector3(ChineseScalar, ChineseScalar, 1);
        SteamDeckActivate.Scalars[0].Off = new Vector3(ChineseScalar, ChineseScalar, ChineseScalar);
      }
      else
      {
        this.transform.localScale = new Vector3(BaseScalar, BaseScalar, 1);
        SteamDeckActivate.Scalars[0].Off = new Vector3(BaseScalar, BaseScalar, BaseScalar);
      }
    }
  }
  /// <summary>
  /// Reused by GetWorldCorners, which fills exactly four corners, so no new array is made each
  /// frame.
  /// </summary>
  private Vector3[] _worldCorners = new Vector3[4];

  public void Update()
  {
    CheckLocale();
    if (GameInputManager.GamepadActive)
    {
      if (GameData.Instance != null)
      {
        if (ItemBox)
        {
          // In this case deactivate if the (from) item is no longer active
          // Note that this is different from when the mouse is hovering
          if (!ItemBox.gameObject.activeInHierarchy)
          {
            Child.SetActive(false);
            return;
          }
          // In gamepad mode the tooltip is pinned to the box it describes instead of the pointer.
          transform.position = ItemBox.transform.position;
        }

        bool flip = false;
        bool flipVert = false;

        // Test box is the right edge of the description box
        TestBox.GetWorldCorners(_worldCorners);
        // Starting at zero means only the largest screen X and Y among the four corners matter;
        // for example, with a 1920-pixel-wide screen a corner at x 1950 sets flip, and a later
        // frame with every corner under 1920 clears it.
        float maxX = 0;
        float maxY = 0;
        for (int i = 0; i < _worldCorners.Length; i++)
        {
          float testValue = RectTransformUtility.WorldToScreenPoint(GameData.Instance.UICamera, _worldCorners[i]).x;
          if (testValue > maxX)
          {
            maxX = testValue;
          }
          float testValue2 = RectTransformUtility.WorldToScreenPoint(GameData.Instance.UICamera, _worldCorners[i]).y;
          if (testValue2 > maxY)
          {
            maxY = testValue2;
          }
        }

        if (maxX > Screen.width)
        {
          flip = true;
        }
        if (maxY > Screen.height)
        {
          flipVert = true;
        }

        // Negating only on a change keeps the scale sign in step with IsFlipped; negating on every
        // frame where flip is true would make the box alternate between sides.
        if (flip != IsFlipped)
        {
          IsFlipped = flip;
          // The horizontal flip keeps the current Y scale, so any vertical flip from earlier
          // frames survives, and the vertical check below only adjusts Y.
          Flip.localScale = new Vector3(Flip.localScale.x * -1, Flip.localScale.y, 1);
          SecondFlip.localScale = new Vector3(SecondFlip.localScale.x * -1, SecondFlip.localScale.y, 1);
        }
        if (flipVert != IsFlippedVert)
        {
          IsFlippedVert = flipVert;
          Flip.localScale = new Vector3(Flip.localScale.x, Flip.localScale.y * -1, 1);
          SecondFlip.localScale = new Vector3(SecondFlip.localScale.x, SecondFlip.localScale.y * -1, 1);
        }

        // With a gamepad the tooltip is shown as soon as it is positioned, without waiting for
        // WaitTime.
        Child.SetActive(true);

      }

      WaitTime += Time.unscaledDeltaTime;
      if (WaitTime > GameData.Instance.ItemInfoWaitTime)
      {
        Child.SetActive(true);
      }
    }
    else
    {
      var mousePosition = Mouse.current.position.ReadValue();

      Vector3 point = new Vector3(mousePosition.x, mousePosition.y,0) ; 
      if (GameData.Instance != null)
      {

        // If the pointer ray misses the canvas plane, the call returns false and the tooltip keeps
        // its previous position.
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle((GameData.Instance.UICanvas.transform as RectTransform), point, GameData.Instance.UICamera, out Vector3 worldPoint))
        {
          transform.position = worldPoint;
        }

        bool flip = false;
        bool flipVert = false;

        // Test box is the right edge of the description box
        TestBox.GetWorldCorners(_worldCorners);
        float maxX = 0;
        float maxY = 0;
        for (int i = 0; i < _worldCorners.Length; i++)
        {
          float testValue = RectTransformUtility.WorldToScreenPoint(GameData.Instance.UICamera, _worldCorners[i]).x;
          if (testValue > maxX)
          {
            maxX = testValue;
          }
          float testValue2 = RectTransformUtility.WorldToScreenPoint(GameData.Instance.UICamera, _worldCorners[i]).y;
          if (testValue2 > maxY)
          {
            maxY = testValue2;
          }
        }

        if (maxX > Screen.width)
        {
          flip = true;
        }
        if (maxY > Screen.height)
        {
          flipVert = true;
        }

        if (flip != IsFlipped)
        {
          IsFlipped = flip;
          Flip.localScale = new Vector3(Flip.localScale.x * -1, Flip.localScale.y, 1);
          SecondFlip.localScale = new Vector3(SecondFlip.localScale.x * -1, SecondFlip.localScale.y, 1);
        }
        if (flipVert != IsFlippedVert)
        {
          IsFlippedVert = flipVert;
          Flip.localScale = new Vector3(Flip.localScale.x, Flip.localScale.y * -1, 1);
          SecondFlip.localScale = new Vector3(SecondFlip.localScale.x, SecondFlip.localScale.y * -1, 1);
        }
      }

      // With a mouse the tooltip only appears after the delay; unscaled time keeps the delay
      // running while Time.timeScale is 0.
      WaitTime += Time.unscaledDeltaTime;
      if (WaitTime > GameData.Instance.ItemInfoWaitTime)
      {
        Child.SetActive(true);
      }
    }
    if (_prevItem != StaticItem)
    {
      SetInnerAttributes();
    }
  }

  /// <summary>
  /// Setting both flip scales back to (1, 1, 1) makes them match the cleared IsFlipped and
  /// IsFlippedVert flags again.
  /// </summary>
  public void SetAttributes()
  {
    IsFlipped = false;
    IsFlippedVert = false;
    Flip.localScale = new Vector3(1, 1, 1);
    SecondFlip.localScale = new Vector3(1, 1, 1);
    WaitTime = 0;

    Child.SetActive(false);

    SetInnerAttributes();
  }

  /// <summary>
  /// Records _prevItem first. When StaticItem or its BaseItem is null, the text and hunger panel
  /// keep their old contents and only Update runs.
  /// </summary>
  public void SetInnerAttributes()
  {
    _prevItem = StaticItem;
    var item = StaticItem != null ? StaticItem.BaseItem : null;

    if (item != null)
    {

      Title.text = item.GetDisplayName();

      List<string> tags = new List<string>();
      // Each item tag is looked up in the configured friendly tags, and the first match ends the
      // search whether it is shown or hidden; tags with no match are left out. For example, Food
      // and Perishable tags, both matched and shown, give their two localized texts joined as "A,
      // B" in the item's own tag order.
      for (int i = 0; i < item.Tags.Count; i++)
      {
        UserFriendlyItemTag[] friendly = GameData.Instance.ConfigData.UserFriendlyItemTags.Tags;
        for (int j = 0; j < friendly.Length; j++)
        {
          if (item.Tags[i] == friendly[j].Tag)
          {
            if (!friendly[j].Show)
            {
              break;
            }
            tags.Add(GameData.GetLocalizedItemString(friendly[j].Text));
            break;
          }
        }
      }
      Tags.text = string.Join(", ", tags);

      Description.text = item.Values.ContainsKey("Description") ? item.GetDescription() : string.Empty;

      if (StaticItem != null)
      {
        // Prepends the days left before the existing description, using the singular form only
        // when Freshness is exactly 1. A Variable item with Quality 0 uses the rot text, and any
        // other Quality uses the star-down text.
        if (item.Tags.Contains("Perishable") && !GameData.Instance.ItemDecayOff)
        {
          long time = StaticItem.Status["Freshness"];
          bool oneDay = time == 1;
          var formatter = new GameData.DialogFormat();
          var dayText = GameData.GetLocalizedCommonToken("Day");
          formatter.SupressPluralize = oneDay;

          if (item.Tags.Contains("Variable"))
          {
            if (StaticItem.Status["Quality"] == 0)
            {
              string text = GameData.GetLocalizedUIString("Item - Time To Rot");
              Description.text = string.Format(formatter, text, time, dayText) + " " + Description.text;
            }
            else
            {
              string text = GameData.GetLocalizedUIString("Item - Time To Star Down");
              Description.text = string.Format(formatter, text, time, dayText) + " " + Description.text;
            }
          }
          else
          {
            string text = GameData.GetLocalizedUIString("Item - Time To Rot");
            Description.text = string.Format(formatter, text, time, dayText) + " " + Description.text;
          }
        }

        // The use hint is formatted with whatever string the input manager currently gives for the
        // ItemInteract action.
        if (item.Tags.Contains("Food") || item.Tags.Contains("FishingRod") || item.Tags.Contains("Soap"))
        {
          var text = GameData.GetLocalizedUIString("Item - To Use");
          text = string.Format(text, GameInputManager.Instance.GetActionString("ItemInteract"));
          Description.text += " " + text;
        }
        else if (item.Tags.Contains("Recipe") || item.Tags.Contains("Blueprint"))
        {
          // If an item has both tags, the Blueprint check takes precedence. The referenced value
          // must parse as a whole number, because long.Parse throws otherwise.
          bool alreadyKnown = false;

          if (item.Tags.Contains("Blueprint"))
          {
            if (GameData.Instance.CurrentSimulation.KnownBlueprints.Contains(long.Parse(item.Values["Blueprint"])))
            {
              alreadyKnown = true;
            }
          }
          else if (item.Tags.Contains("Recipe"))
          {
            if (GameData.Instance.CurrentSimulation.KnownRecipes.Contains(long.Parse(item.Values["Recipe"])))
            {
              alreadyKnown = true;
            }
          }

          if (alreadyKnown)
          {
            var text = GameData.GetLocalizedUIString("Item - Already known");
            Description.text += " " + text;
          }
          else
          {
            var text = GameData.GetLocalizedUIString("Item - To Use");
            text = string.Format(text, GameInputManager.Instance.GetActionString("ItemInteract"));
            Description.text += " " + text;
          }
        }
      }
      if (item.Tags.Contains("Food") && item.Values.ContainsKey("Hunger"))
      {
        // Integer division truncates, so a Hunger value below 360000 gives 0 and hides the panel;
        // for example, 900000 shows "+2".
        var hung = long.Parse(item.Values["Hunger"]) / 360000;
        if (hung > 0)
        {
          HungerText.text = $"+{hung}";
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

    // Runs Update at once so that position, flips and visibility match the new text; this does not
    // loop, because _prevItem now equals StaticItem.
    Update();
  }

}
