/*
 * Keeps one icon per matching moodlet for the player's conditions and diseases, and shows a hover
 * panel for the icon under the mouse or gamepad cursor. Each Update rebuilds a list of flags,
 * parallel to CurrentMoodlets, in which true means "keep". Existing icons that still match are
 * flagged, missing ones are created from the Moodlets catalog and flagged, and any icon left
 * unflagged is destroyed. Hover selection then comes from either a gamepad cycle index or a mouse
 * hit test. The chosen icon's catalog entry fills in the title, description and optional remaining
 * duration.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using SocialSimulator;
using SocialSimulator.Data;
using System;
using ScriptableObjects;

public class MoodletContainer : MonoBehaviour
{
    public GameObject MoodletIconPrefab;

    public MoodletHover MoodletHover;

    /// <summary>
    /// Item1 is the id the icon was matched on (a condition base id or a disease id), Item2 is the
    /// spawned icon and Item3 is the catalog entry it came from.
    /// </summary>
    private List<Tuple<long, MoodletIcon, Moodlet>> CurrentMoodlets = new List<Tuple<long, MoodletIcon, Moodlet>>();

    

    public Moodlets Moodlets;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    /// <summary>
    /// Hides the hover panel and clears the gamepad selection, so the selection starts empty when
    /// the container is enabled again.
    /// </summary>
    void OnDisable()
    {
        MoodletHover.gameObject.SetActive(false);
        ControllerHover = -1;
    }

    /// <summary>
    /// Index into CurrentMoodlets of the icon picked by gamepad, or -1 for none.
    /// </summary>
    public int ControllerHover = -1;

    // Update is called once per frame
    void Update()
    {
        if(GameData.Instance)
        {
            // Starts all false for the existing icons. Icons added this frame append true, so the
            // indices stay aligned with CurrentMoodlets.
            var markedForDeath = new List<bool>(new bool[CurrentMoodlets.Count]);

            foreach (var cond in GameData.Instance.PlayerCharacter.Conditions)
            {
                bool foundMoodlet = false;

                // An existing icon matches if the condition id is in its Also list, or if the id
                // equals Item1 and the entry is not a disease. The first match wins, so two
                // conditions that hit the same icon both keep it and no duplicate is made.
                for (int i = 0; i < CurrentMoodlets.Count; i++)
                {
                    var triggeredMoodlets = false;
                    if (CurrentMoodlets[i].Item3.Also != null)
                    {
                        foreach (var also in CurrentMoodlets[i].Item3.Also)
                        {
                            if (cond.BaseCondition.Id == also)
                            {
                                triggeredMoodlets = true;
                                break;
                            }
                        }
                    }

                    if (triggeredMoodlets || (cond.BaseCondition.Id == CurrentMoodlets[i].Item1 && !CurrentMoodlets[i].Item3.Disease))
                    {
                        markedForDeath[i] = true;
                        foundMoodlet = true;
                        break;
                    }
                }

                if(!foundMoodlet)
                {
                    // If no icon matched, the catalog is searched in order and its first matching
                    // entry gets a new icon. Conditions that match no entry get no icon. Item1
                    // stores the condition id, not the entry's BaseId.
                    for (int i = 0; i < Moodlets.items.Length; i++)
                    {
                        var triggeredMoodlets = false;
                        if (Moodlets.items[i].Also != null)
                        {
                            foreach (var also in Moodlets.items[i].Also)
                            {
                                if (cond.BaseCondition.Id == also)
                                {
                                    triggeredMoodlets = true;
                                    break;
                                }
                            }
                        }

                        if (triggeredMoodlets || (Moodlets.items[i].BaseId == cond.BaseCondition.Id && !Moodlets.items[i].Disease))
                        {
                            var freshMoodlet = Instantiate(MoodletIconPrefab, transform).GetComponent<MoodletIcon>();

                            freshMoodlet.Icon.sprite = Moodlets.items[i].Image;

                            CurrentMoodlets.Add(new Tuple<long, MoodletIcon, Moodlet>(cond.BaseCondition.Id, freshMoodlet, Moodlets.items[i]));
                            markedForDeath.Add(true);
                            break;
                        }
                    }
                }
            }

            // Only diseases on the player count. Disease entries are kept apart from conditions
            // because the condition checks skip them.
            foreach (var disease in GameData.Instance.Diseases)
            {
                if(disease.Character == GameData.Instance.PlayerCharacter)
                {
                    bool foundMoodlet = false;

                    for(int i = 0; i < CurrentMoodlets.Count; i++)
                    {
                        if(CurrentMoodlets[i].Item3.Disease)
                        {
                            // An unknown disease uses the generic entry with BaseId 0, and a known
                            // one uses the entry whose BaseId is its disease id. Because a freshly
                            // added icon is in the list at once, two unknown diseases share one
                            // BaseId 0 icon.
                            if(( !disease.Known && CurrentMoodlets[i].Item3.BaseId == 0) || (disease.Known && CurrentMoodlets[i].Item3.BaseId == disease.Disease.Id))
                            {
                                markedForDeath[i] = true;
                                foundMoodlet = true;
                                break;
                            }
                        }
                    }

                    if(!foundMoodlet)
                    {
                        for(int i = 0; i < Moodlets.items.Length; i++)
                        {
                            if((Moodlets.items[i].BaseId == disease.Disease.Id && disease.Known && Moodlets.items[i].Disease) || (Moodlets.items[i].BaseId == 0 && !disease.Known && Moodlets.items[i].Disease))
                            {
                                var freshMoodlet = Instantiate(MoodletIconPrefab, transform).GetComponent<MoodletIcon>();

                                freshMoodlet.Icon.sprite = Moodlets.items[i].Image;

                                // A flag is added to markedForDeath here, so the new icon keeps
                                // a matching entry and survives the removal loop.
                                CurrentMoodlets.Add(new Tuple<long, MoodletIcon, Moodlet>(disease.Disease.Id, freshMoodlet, Moodlets.items[i]));
                                markedForDeath.Add(true);
                                break;
                            }
                        }
                    }
                }
            }

            // Unflagged icons are removed while walking the original indices. currOffset counts
            // removals so that i - currOffset points at the current slot. For example, flags
            // [true,false,false,true] remove slot 1 at i=1, then slot 1 again at i=2, leaving the
            // old icons 0 and 3.
            int currOffset = 0;

            for (int i = 0; i < markedForDeath.Count; i++)
            {
                if (!markedForDeath[i])
                {
                    Destroy(CurrentMoodlets[i - currOffset].Item2.gameObject);
                    CurrentMoodlets.RemoveAt(i - currOffset);
                    currOffset++;
                }
            }

            bool isHovered = false;
            int hoverItemIndex = -1;
            Vector3 newPos = Vector3.zero;

            if(GameInputManager.GamepadActive)
            {
                // The selection is reset when icons were removed from under it or a menu is open.
                // Each scroll press then steps through the icons and wraps to -1. With two icons
                // the cycle is -1, 0, 1, -1.
                if (ControllerHover >= CurrentMoodlets.Count || GameData.Instance.MenuOpen)
                {
                    ControllerHover = -1;
                }
                else if (GameInputManager.ScrollConditionsPressed)
                {
                    ControllerHover++;
                    if(ControllerHover >= CurrentMoodlets.Count)
                    {
                        ControllerHover = -1;
                    }
                }

                hoverItemIndex = ControllerHover;
                if(hoverItemIndex != -1)
                {
                    // The panel is placed at the selected icon, shifted by the hover's
                    // ControllerOffset.
                    newPos = CurrentMoodlets[hoverItemIndex].Item2.IconRectTransform.position + MoodletHover.ControllerOffset;
                }
            }
            else
            {
                ControllerHover = -1;
                var posi = Mouse.current.position.ReadValue();
                var pos = new Vector3(posi.x, posi.y, 0);
                // The mouse position is turned into a world point on the canvas, in the same space
                // as the icon positions.
                RectTransformUtility.ScreenPointToWorldPointInRectangle(GameData.Instance.UICanvas.transform as RectTransform, pos, GameData.Instance.UICamera, out newPos);

                for (int i = 0; i < CurrentMoodlets.Count; i++)
                {
                    // The world offset from the icon's pivot is divided by lossyScale to get local
                    // units, which are then compared with the icon's rect. For example, the mouse
                    // at x=20 with the icon at x=10 and scale 0.5 gives 20, which is outside a
                    // rect from -16 to 16. The first icon that contains the point wins.
                    Vector2 noWay = new Vector2((newPos.x - CurrentMoodlets[i].Item2.IconRectTransform.position.x) / CurrentMoodlets[i].Item2.IconRectTransform.lossyScale.x, (newPos.y - CurrentMoodlets[i].Item2.IconRectTransform.position.y) / CurrentMoodlets[i].Item2.IconRectTransform.lossyScale.y);
                    if (CurrentMoodlets[i].Item2.IconRectTransform.rect.xMin <= noWay.x)
                    {
                        if (CurrentMoodlets[i].Item2.IconRectTransform.rect.xMax >= noWay.x)
                        {
                            if (CurrentMoodlets[i].Item2.IconRectTransform.rect.yMin <= noWay.y)
                            {
                                if (CurrentMoodlets[i].Item2.IconRectTransform.rect.yMax >= noWay.y)
                                {
                                    hoverItemIndex = i;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (hoverItemIndex != -1)
            {
                MoodletHover.gameObject.SetActive(true);

                MoodletHover.transform.position = newPos;
                
                MoodletHover.Title.text = GameData.GetLocalizedMoodletString(CurrentMoodlets[hoverItemIndex].Item3.Name);
                MoodletHover.Description.text = GameData.GetLocalizedMoodletString(CurrentMoodlets[hoverItemIndex].Item3.Description);
                
                var durString = GameData.GetLocalizedMoodletString(CurrentMoodlets[hoverItemIndex].Item3.DurationText);

                // The duration line is shown only when the entry has non-blank duration text. That
                // text is used as a format string whose {0} receives "hours:minutes".
                if (!string.IsNullOrWhiteSpace(durString))
                {
                    CurrentCondition currCond = null;
                    // The last condition whose id equals Item1 is used. If none is found, the
                    // Duration text and its visibility stay as they were.
                    foreach (var cond in GameData.Instance.PlayerCharacter.Conditions)
                    {
                        if (cond.BaseCondition.Id == CurrentMoodlets[hoverItemIndex].Item1)
                        {
                            currCond = cond;
                        }
                    }

                    if (currCond != null)
                    {
                        if (currCond.CalculatedDuration > 0)
                        {
                            // CalculatedDuration is preferred and Duration is the fallback. Hours
                            // are whole TICKS_IN_HOUR blocks, and minutes are the leftover ticks
                            // divided by 60. For example, a leftover of 300 gives 5, which is
                            // padded to "05".
                            var minutes = (currCond.CalculatedDuration % FarmTime.TICKS_IN_HOUR) / 60;
                            var hours = currCond.CalculatedDuration / FarmTime.TICKS_IN_HOUR;

                            var minuteStr = minutes.ToString();

                            if(minuteStr.Length == 1)
                            {
                                minuteStr = "0" + minuteStr;
                            }

                            MoodletHover.Duration.gameObject.SetActive(true);
                            MoodletHover.Duration.text = string.Format(durString, hours.ToString() + ":" + minuteStr);
                        }
                        else if(currCond.Duration > 0)
                        {
                            var minutes = (currCond.Duration % FarmTime.TICKS_IN_HOUR) / 60;
                            var hours = currCond.Duration / FarmTime.TICKS_IN_HOUR;

                            var minuteStr = minutes.ToString();

                            if(minuteStr.Length == 1)
                            {
                                minuteStr = "0" + minuteStr;
                            }

                            MoodletHover.Duration.gameObject.SetActive(true);
                            MoodletHover.Duration.text = string.Format(durString, hours.ToString() + ":" + minuteStr);
                        }
                        else
                        {
                            MoodletHover.Duration.gameObject.SetActive(false);
                            MoodletHover.Duration.text = string.Empty;
                        }
                    }
                }
                else
                {
                    MoodletHover.Duration.gameObject.SetActive(false);
                }

                isHovered = true;
            }

            if (!isHovered)
            {
                MoodletHover.gameObject.SetActive(false);
            }
        }
        else
        {
            // Without GameData, every icon is destroyed and the list is emptied.
            foreach (var status in CurrentMoodlets)
            {
                Destroy(status.Item2.gameObject);
                MoodletHover.gameObject.SetActive(false);
            }

            CurrentMoodlets.Clear();
        }
    }

}
