/*
 * Represents one perk slot of a skill tree. It shows the taken perk's sprite, opens the perk
 * dialog when a perk there can still be taken, and drives the shared perk hover. Every enabled box
 * is kept in the static All list; the hover hit test scans that list, and SkillPerkDialog walks it
 * to refresh every box after a choice. UpdateButton reads GameData's perk ids, where -1 means none
 * is taken, and must run whenever perks change.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class SkillPerkBox : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler, ISubmitHandler
{
    public Button Button;
    public int SkillIndex;
    public int PerkLevel;
    public Image PerkImage;
    public RectTransform RectTransform;

    /// <summary>
    /// Set by UpdateButton; OnClick opens the dialog only when it is true.
    /// </summary>
    public bool CanSkill;

    /// <summary>
    /// Shared by every box; created by the first OnEnable, and each box removes itself when it is
    /// disabled or destroyed.
    /// </summary>
    public static List<SkillPerkBox> All;
    
    public void OnPointerClick(PointerEventData eventData)
    {
        // Only left clicks open the dialog; OnSubmit gives keyboard and gamepad submit the same
        // path.
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnClick();
        }
    }

    public void OnSubmit(BaseEventData eventData)
    {
        OnClick();
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
    }
    
    public void OnPointerExit(PointerEventData eventData)
    {
    }

    /// <summary>
    /// A box whose level's perk can still be taken opens the perk dialog for its skill and level.
    /// </summary>
    public void OnClick()
    {
        if (CanSkill)
        {
            GameData.Instance.SkillPerkDialog.ShowDialog(SkillIndex, PerkLevel);
        }
    }

    private float _prevTime;
    public void Update()
    {
        if (!GameData.Instance)
        {
            return;
        }
        if (GameInputManager.SwitchedControlScheme)
        {
            // A control-scheme switch hides the hover so it does not linger where the previous
            // device left it.
            GameData.Instance.SkillPerkHover.gameObject.SetActive(false);
        }
        if (GameInputManager.GamepadActive)
        {
            
            var hover = GameData.Instance.SkillPerkHover;
            
            if (EventSystem.current.currentSelectedGameObject == gameObject)
            {
                bool foundPos = false;
                // The selected box's own position is taken to screen space and back onto the
                // canvas plane, so the query point lands on the box just as a mouse position
                // would.
                var converted = GameData.Instance.UICamera.WorldToScreenPoint(transform.position);
                RectTransformUtility.ScreenPointToWorldPointInRectangle(GameData.Instance.UICanvas.transform as RectTransform, converted,
                    GameData.Instance.UICamera, out var query);
                // Hit test over every listed box: only boxes holding a taken perk are checked, and
                // the first whose rect contains the point fills the hover.
                for (int i = 0; i < All.Count; i++)
                {
                    var perkId = GameData.Instance.GetPerkId(All[i].SkillIndex, All[i].PerkLevel);
                    if (perkId != -1)
                    {
                        // Perk ids are skill * 100 + index + 1, so id 203 on skill 2 gives 203 -
                        // 200 - 1 = index 2 in that skill's perk array.
                        var perkInfo = GameData.Instance.ConfigData.SkillLevels.All[All[i].SkillIndex]
                            .Perks[perkId - 100 * All[i].SkillIndex - 1];
                        // Dividing the offset from the box's pivot by its world scale gives a
                        // point in the box's own rect units, which can be compared with the rect's
                        // min and max.
                        var relative = new Vector2((query.x - All[i].transform.position.x) / All[i].transform.lossyScale.x,
                            (query.y - All[i].transform.position.y) / All[i].transform.lossyScale.y);
                        if (All[i].RectTransform.rect.xMin <= relative.x && All[i].RectTransform.rect.xMax >= relative.x 
                            && All[i].RectTransform.rect.yMin <= relative.y && All[i].RectTransform.rect.yMax >= relative.y)
                        {
                            hover.gameObject.SetActive(true);
                            hover.transform.position = query;
                            foundPos = true;
                            hover.Title.text = GameData.GetLocalizedSkillString(perkInfo.Name);
                            hover.Description.text = GameData.GetLocalizedSkillString(perkInfo.Description);
                            hover.SkillPerkBox = this;
                            break;
                        }
                    }
                }
                if (!foundPos)
                {
                    hover.gameObject.SetActive(false);
                }
                _prevTime = Time.unscaledTime;
                
            }else if (hover.SkillPerkBox == this)
            {
                // A box that loses selection hides the hover only if it was the last box to fill
                // it, so a hover filled by another box is left alone.
                hover.gameObject.SetActive(false);
            }
        }
        else
        {
            // The mouse hit test is skipped while the perk dialog is open, and when this box has
            // already run its test at the current unscaled time.
            if (_prevTime != Time.unscaledTime && !GameData.Instance.SkillPerkDialog.gameObject.activeInHierarchy)
            {
                bool foundPos = false;
                var pos = Mouse.current.position.ReadValue();
                var query = new Vector3(pos.x, pos.y);
                RectTransformUtility.ScreenPointToWorldPointInRectangle(GameData.Instance.UICanvas.transform as RectTransform, query,
                    GameData.Instance.UICamera, out var position);
                var hover = GameData.Instance.SkillPerkHover;
                for (int i = 0; i < All.Count; i++) {
                    var perkId = GameData.Instance.GetPerkId(All[i].SkillIndex, All[i].PerkLevel);
                    if (perkId != -1) {
                        var perkInfo = GameData.Instance.ConfigData.SkillLevels.All[All[i].SkillIndex]
                            .Perks[perkId - 100 * All[i].SkillIndex - 1];
                        var relative = new Vector2((position.x - All[i].transform.position.x) / All[i].transform.lossyScale.x,
                            (position.y - All[i].transform.position.y) / All[i].transform.lossyScale.y);
                        if (All[i].RectTransform.rect.xMin <= relative.x && All[i].RectTransform.rect.xMax >= relative.x 
                                                                          && All[i].RectTransform.rect.yMin <= relative.y && All[i].RectTransform.rect.yMax >= relative.y)
                        {
                            hover.gameObject.SetActive(true);
                            hover.transform.position = position;
                            foundPos = true;
                            hover.Title.text = GameData.GetLocalizedSkillString(perkInfo.Name);
                            hover.Description.text = GameData.GetLocalizedSkillString(perkInfo.Description);
                            hover.SkillPerkBox = this;
                            break;
                        }
                    }
                }
                if (!foundPos)
                {
                    hover.gameObject.SetActive(false);
                }
                _prevTime = Time.unscaledTime;
            }
        }
    }

    public void UpdateButton()
    {
        var perkId = GameData.Instance.GetPerkId(SkillIndex, PerkLevel);
        // The perk of this level can be taken once the skill has reached the level that offers it
        // (5, then 10, as the skill-up dialog does) and the perk of the level below is taken.
        CanSkill = perkId == -1 && GameData.Instance.ConfigData.SkillLevels.GetLevel(SkillIndex) >= 5 * (PerkLevel + 1)
            && (PerkLevel == 0 || GameData.Instance.GetPerkId(SkillIndex, PerkLevel - 1) != -1);
        // The button starts non-interactable and is enabled only where a perk is taken; an empty
        // slot also hides its image and returns early.
        Button.interactable = false;
        if (perkId == -1)
        {
            PerkImage.enabled = false;
            return;
        }

        PerkImage.enabled = true;
        Button.interactable = true;
        // The sprite index comes from the same id rule used by the hover.
        PerkImage.sprite = GameData.Instance.ConfigData.SkillLevels.All[SkillIndex].Perks[perkId - 100 * SkillIndex - 1].Sprite;


    }

    public void OnEnable()
    {
        if (All == null)
        {
            // The list is created lazily by whichever box is enabled first.
            All = new List<SkillPerkBox>();
        }

        // The Contains check keeps a box from being listed twice across repeated enables.
        if (!All.Contains(this))
        {
            All.Add(this);
        }
        
        // Refreshing on each enable keeps the slot current with perks chosen while it was
        // inactive.
        UpdateButton();
    }

    public void OnDisable()
    {
        All?.Remove(this);
        // Hides the hover so it does not go on showing a perk after the box is switched off.
        GameData.Instance.SkillPerkHover.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        // Removes only this entry from the shared list.
        All?.Remove(this);
    }
}
