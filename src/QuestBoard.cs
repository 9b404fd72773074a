/*
 * Runs a quest board screen that pairs a list of offered quests with a one-month calendar grid.
 * Initialize rebuilds the quest buttons from GameData.Instance.BoardQuests, places event icons in
 * the day boxes and records which boxes become selectable hovers, then calls UpdateNavigation.
 * ShowQuestDetails fills the detail panel and sets _currentQuest. Update reads _currentQuest and
 * only computes calendar hover popups while it is null. Accepting or rejecting removes the quest
 * from BoardQuests and calls Initialize again, so UpdateNavigation must run after every change to
 * the buttons, hovers or open quest.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine.UI;
using TMPro;
using UnityEngine;
using SocialSimulator.Data;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using ScriptableObjects;

public class QuestBoard : MonoBehaviour
{
    /// <summary>
    /// Start gives every entry the cancel listener without a null check, so the array must be
    /// assigned and hold no null entries.
    /// </summary>
    public Button[] CancelButtons;
    public Transform QuestItems;
    public GameObject QuestButtonPrefab;
    public Button AcceptButton;
    public Button RejectButton;
    public Button CloseButton;
    public ScrollRect QuestScroll;
    /// <summary>
    /// When this is null, Initialize skips the quest list entirely and only builds the calendar
    /// part of the board.
    /// </summary>
    public GameObject QuestDetails;
    public ScrollRect DescriptionScroll;
    public GameObject QuestContent;
    public TextMeshProUGUI QuestTitle;
    public TextMeshProUGUI QuestDescription;
    public RectTransform QuestDescriptionBackground;
    /// <summary>
    /// Added to the description's preferred height; the sum sizes both the description background
    /// and the lines container.
    /// </summary>
    public float bottomQuestDescriptionPadding = 10f;
    public RectTransform QuestLinesContainer;
    public GameObject QuestLines;
    public VillagerPortrait Portrait;
    /// <summary>
    /// Fixed pool of requirement slots, filled in order by main and then alternate ITEM
    /// requirements, with unused slots hidden. Required[0] must exist because the detail-mode
    /// navigation always targets it.
    /// </summary>
    public TradeItemBox[] Required;
    /// <summary>
    /// RequiredOr[n] is the "or" label shown after slot n, so it needs an entry for every slot
    /// index that can precede an alternate group.
    /// </summary>
    public TextMeshProUGUI[] RequiredOr;
    /// <summary>
    /// Requirement text rows created for the open quest, kept so that the next ShowQuestDetails
    /// call can destroy them before adding new ones.
    /// </summary>
    private List<GameObject> _questRequiresTexts = new List<GameObject>();
    public GameObject ItemRequires;
    public Transform PutAfterRequirements;
    public GameObject QuestDescriptionScrollContent;
    public GameObject QuestRequiresText;
    /// <summary>
    /// Fixed pool of reward slots; Reward[0] must exist because the HideRewards case and the
    /// navigation both use it unconditionally.
    /// </summary>
    public TradeItemBox[] Reward;
    public TextMeshProUGUI[] RewardOr;
    public TextMeshProUGUI CompleteTime;
    /// <summary>
    /// Day boxes of the calendar grid. Initialize treats a box's list position as its day index
    /// within the month, while mouse hover uses its sibling index, so the two must agree.
    /// </summary>
    public List<RectTransform> Boxes;
    private List<QuestButton> _questButtons = new List<QuestButton>();
    public CalendarInfoHover Hover;
    public Image BulletinIcon;
    public TextMeshProUGUI CalendarMonth;
    /// <summary>
    /// Chooses which GameData close method the cancel buttons call.
    /// </summary>
    public bool IsCalenderOverlay ;
    public GameObject CurrentDay;
    public SelectableMenu Menu;
    /// <summary>
    /// Rebuilt by Initialize and holds only boxes that received an icon, as (box Selectable, box
    /// index). UpdateNavigation reads the index as row index/7 and column index%7 of a three-row
    /// grid.
    /// </summary>
    public List<Tuple<Selectable, int>> CalendarHovers;
    /// <summary>
    /// Null means list-and-calendar mode; non-null means the detail panel is showing this quest and
    /// calendar hovers are off.
    /// </summary>
    private BoardQuest _currentQuest;
    /// <summary>
    /// Accept, Reject and Close are optional and null-checked. InitializeBoxes runs here so Update
    /// has a box list even before Initialize is first called.
    /// </summary>
    private void Start()
    {
        foreach(var btn in CancelButtons)
            btn.onClick.AddListener(OnCancelClicked);
        if (AcceptButton != null)
            AcceptButton.onClick.AddListener(OnAcceptClicked);
        if (RejectButton != null)
            RejectButton.onClick.AddListener(OnRejectClicked);
        if (CloseButton != null)
            CloseButton.onClick.AddListener(OnCloseClicked);
        InitializeBoxes();
    }

    /// <summary>
    /// Boxes assigned in the inspector are kept; only an empty or null list triggers a search of
    /// the children.
    /// </summary>
    private void InitializeBoxes()
    {
        // Get boxes for hover 
        if (Boxes == null || Boxes.Count == 0)
        {
            // Without the includeInactive argument this returns only active RectTransforms, in
            // hierarchy order, which sets the order of Boxes.
            var allRect = GetComponentsInChildren<RectTransform>();
            Boxes = new List<RectTransform>();
            for (int i = 0; i < allRect.Length; i++)
            {
                // A substring match, so any child whose name contains DayBox joins the list, not
                // only exact names.
                if (allRect[i].name.Contains("DayBox"))
                {
                    Boxes.Add(allRect[i]);
                }
            }
        }
    }

    /// <summary>
    /// Reused buffer for GetWorldCorners, so neither the box hit tests nor the popup flip check
    /// allocates an array each frame.
    /// </summary>
    private Vector3[] _worldCorners = new Vector3[4];
    /// <summary>
    /// Each frame this finds the hovered calendar box, fills and shows the popup for its event,
    /// flips the popup if it runs off the right edge, and handles gamepad scrolling.
    /// </summary>
    private void Update()
    {
        bool foundHover = false;
        // With a quest open, foundHover stays false and the popup is hidden further down.
        if(Boxes != null && _currentQuest == null)
        {
            int hoverIndex = -1;
            Vector3 worldPos = Vector3.zero;
            // On gamepad the hovered box is whichever CalendarHovers entry is currently selected,
            // so only boxes that got an icon can show a popup. The popup anchors at that
            // selectable's position.
            if (GameInputManager.GamepadActive)
            {
                for (int i = 0; i < CalendarHovers.Count; i++)
                {
                    if (EventSystem.current.currentSelectedGameObject == CalendarHovers[i].Item1.gameObject)
                    {
                        worldPos = CalendarHovers[i].Item1.transform.position;
                        hoverIndex = CalendarHovers[i].Item2;
                        break;
                    }
                }
            }
            else
            {
                // The mouse position is projected onto this board's plane through the UI camera;
                // if the projection fails, no box is tested and hoverIndex stays -1.
                Vector3 mousePos = Mouse.current.position.ReadValue();
                if (RectTransformUtility.ScreenPointToWorldPointInRectangle(GetComponent<RectTransform>(), mousePos, GameData.Instance.UICamera, out worldPos))
                {
                    foreach (var box in Boxes)
                    {
                        // The bounds are built as the min and max of all four corners, so the test
                        // is a plain axis-aligned box check whatever order the corners come in.
                        box.GetWorldCorners(_worldCorners);
                        // Setup bounds for collision
                        float xMin = float.MaxValue;
                        float xMax = float.MinValue;
                        float yMin = float.MaxValue;
                        float yMax = float.MinValue;
                        for (int i = 0; i < _worldCorners.Length; i++)
                        {
                            if (_worldCorners[i].x < xMin)
                                xMin = _worldCorners[i].x;
                            if (_worldCorners[i].x > xMax)
                                xMax = _worldCorners[i].x;
                            if (_worldCorners[i].y < yMin)
                                yMin = _worldCorners[i].y;
                            if (_worldCorners[i].y > yMax)
                                yMax = _worldCorners[i].y;
                        }
                        // Check hover and show the calendar info hover
                        if (xMin <= worldPos.x && yMin <= worldPos.y && xMax >= worldPos.x && yMax >= worldPos.y)
                        {
                            // The first box containing the point wins, and its sibling index is
                            // used as the day index within the month.
                            hoverIndex = box.GetSiblingIndex();
                            break;
                        }
                    }
                }
            }
            if (hoverIndex != -1)
            {
                // Rounds the current time down to a multiple of 1814400 and divides by 86400. For
                // example 2,000,000 % 1,814,400 = 185,600, leaving 1,814,400, and 1,814,400 /
                // 86,400 = 21; hovering box 3 then looks up key 24 in Dates, Weddings and
                // Funerals.
                long day = (GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime - GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime % 1814400L) / 86400L;
                // Offsets the box index by 21 boxes per month; month 2 and box 5 give 47. The same
                // value is compared with GetDayOfYear in Initialize to place the current-day
                // marker.
                int yearHoverIndex = hoverIndex + (GameData.Instance.CurrentSimulation.CurrentTime.GetMonth() * 7 * 3);
                Holiday holiday = GameData.Instance.HolidayInfo(yearHoverIndex);
                // The holiday, date, wedding, funeral and market-day order here matches the order
                // Initialize uses to pick icons, so the popup describes the icon shown in that
                // box.
                if (holiday != null)
                {
                    Hover.transform.position = worldPos;
                    Hover.Title.text = GameData.GetLocalizedUIString(holiday.Title);
                    Hover.Description.text = GameData.GetLocalizedUIString(holiday.Description);
                    // One "between" string is formatted per hours entry and the results are joined
                    // with the localized delineator.
                    Hover.Tags.text = String.Join(GameData.GetLocalizedUIString("Holiday - Hours Delineator"), holiday.HoursValue.Select(kvp => string.Format(GameData.GetLocalizedUIString("Holiday - Hours Between"), TimeDisplay.Format(kvp.Start, false), TimeDisplay.Format(kvp.End, false))));
                    Hover.gameObject.SetActive(true);
                    foundHover = true;
                }
                else if (GameData.Instance.Dates.ContainsKey(day + hoverIndex))
                {
                    Hover.transform.position = worldPos;
                    Hover.Title.text = GameData.GetLocalizedUIString("Date Dialog - Title");

                    // The Dates value's Item2 indexes DatesInfo.All. The listed range runs from
                    // dateInfo.Time to one TICKS_IN_HOUR later and is repeated once for each
                    // WeddingHoursValue entry.
                    var dateInfo = GameData.Instance.ConfigData.DatesInfo.All[GameData.Instance.Dates[day + hoverIndex].Item2];
                    Hover.Description.text = GameData.GetLocalizedUIString(dateInfo.Name);
                    Hover.Tags.text = String.Join(GameData.GetLocalizedUIString("Holiday - Hours Delineator"), GameData.Instance.ConfigData.Holidays.WeddingHoursValue.Select(kvp => string.Format(GameData.GetLocalizedUIString("Holiday - Hours Between"), TimeDisplay.Format(dateInfo.Time, false), TimeDisplay.Format(dateInfo.Time + FarmTime.TICKS_IN_HOUR, false))));
                    Hover.gameObject.SetActive(true);
                    foundHover = true;
                }
                else if (GameData.Instance.Weddings.ContainsKey(day + hoverIndex))
                {
                    Hover.transform.position = worldPos;
                    Hover.Title.text = GameData.GetLocalizedUIString(GameData.Instance.ConfigData.Holidays.WeddingTitle);
                    // The two FullNames of the Weddings pair fill the {0} and {1} slots of the
                    // localized description.
                    Hover.Description.text = string.Format(GameData.GetLocalizedUIString(GameData.Instance.ConfigData.Holidays.WeddingDescription), GameData.Instance.Weddings[day + hoverIndex].Item1.FullName, GameData.Instance.Weddings[day + hoverIndex].Item2.FullName);
                    Hover.Tags.text = String.Join(GameData.GetLocalizedUIString("Holiday - Hours Delineator"), GameData.Instance.ConfigData.Holidays.WeddingHoursValue.Select(kvp => string.Format(GameData.GetLocalizedUIString("Holiday - Hours Between"), TimeDisplay.Format(kvp.Start, false), TimeDisplay.Format(kvp.End, false))));
                    Hover.gameObject.SetActive(true);
                    foundHover = true;
                }
                else if (GameData.Instance.Funerals.ContainsKey(day + hoverIndex))
                {
                    Hover.transform.position = worldPos;
                    Hover.Title.text = GameData.GetLocalizedUIString(GameData.Instance.ConfigData.Holidays.FuneralTitle);
                    // The Funerals entry for that day is passed to the tagged localizer to fill
                    // the description's tags.
                    Hover.Description.text = GameData.GetLocalizedUIStringWithTags(GameData.Instance.ConfigData.Holidays.FuneralDescription, GameData.Instance.Funerals[day + hoverIndex]);
                    Hover.Tags.text = String.Join(GameData.GetLocalizedUIString("Holiday - Hours Delineator"), GameData.Instance.ConfigData.Holidays.FuneralHoursValue.Select(kvp => string.Format(GameData.GetLocalizedUIString("Holiday - Hours Between"), TimeDisplay.Format(kvp.Start, false), TimeDisplay.Format(kvp.End, false))));
                    Hover.gameObject.SetActive(true);
                    foundHover = true;
                }
                // Market day is always last of week
                else if (hoverIndex % 7 == 7 - 1)
                {
                    Hover.transform.position = worldPos;
                    Hover.Title.text = GameData.GetLocalizedUIString(GameData.Instance.ConfigData.Holidays.MarketDayTitle);
                    Hover.Description.text = GameData.GetLocalizedUIString(GameData.Instance.ConfigData.Holidays.MarketDayDescription);
                    Hover.Tags.text = String.Join(GameData.GetLocalizedUIString("Holiday - Hours Delineator"), GameData.Instance.ConfigData.Holidays.MarketDayHoursValue.Select(kvp => string.Format(GameData.GetLocalizedUIString("Holiday - Hours Between"), TimeDisplay.Format(kvp.Start, false), TimeDisplay.Format(kvp.End, false))));
                    Hover.gameObject.SetActive(true);
                    foundHover = true;
                }
            }
        }
        // Runs every frame, so the popup also hides as soon as nothing is hovered or a quest is
        // opened.
        if (!foundHover)
        {
            Hover.gameObject.SetActive(false);
        }
        else
        {
            // Flip the hover if it is offscreen
            bool hoverFlipStatus = false;
            // Takes the right-most screen x among the TestBox corners. If it is past Screen.width,
            // the popup should be drawn flipped.
            Hover.TestBox.GetWorldCorners(_worldCorners);
            float max = 0f;
            float yMax = 0f;
            for (int i = 0; i < _worldCorners.Length; i++)
            {
                float next = RectTransformUtility.WorldToScreenPoint(GameData.Instance.UICamera, _worldCorners[i]).x;
                if(next > max)
                    max = next;
                float nextYMax = RectTransformUtility.WorldToScreenPoint(GameData.Instance.UICamera, _worldCorners[i]).y;
                if(nextYMax > yMax)
                    yMax = nextYMax;
            }
            if (max > Screen.width)
                hoverFlipStatus = true;
            // Flips only on a change of state. Each flip negates the x scale, so flipping every
            // frame would alternate the orientation; IsFlipped records the current one.
            if (hoverFlipStatus != Hover.IsFlipped)
            {
                Hover.IsFlipped = hoverFlipStatus;
                Hover.Flip.localScale = new Vector3(Hover.Flip.localScale.x * -1, 1, 1);
                Hover.SecondFlip.localScale = new Vector3(Hover.SecondFlip.localScale.x * -1, 1, 1);
            }
        }

        if (GameInputManager.GamepadActive)
        {
            // A 0.01 deadzone on the vertical axis. The whole stick vector is sent as the scroll
            // delta on every frame it is held, so scrolling speed depends on frame rate.
            if (Mathf.Abs(GameInputManager.RightStick.y) > 0.01f)
            {
                DescriptionScroll.OnScroll(new PointerEventData(EventSystem.current)
                {
                    scrollDelta = GameInputManager.RightStick
                });
            }
        }
        if(GameInputManager.GamepadActive)
        {
            // Keeps the selected object visible inside whichever of the two scroll rects contains
            // it. The checks are independent, so an object inside both gets both adjustments.
            if (EventSystem.current.currentSelectedGameObject != null)
            {
                if(DescriptionScroll != null && QuestScroll != null)
                {
                    if (EventSystem.current.currentSelectedGameObject.transform.IsChildOf(DescriptionScroll.transform))
                    {
                        GameData.PutItemInContentInView(EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>(), DescriptionScroll.content, DescriptionScroll.viewport);
                    }
                    if (EventSystem.current.currentSelectedGameObject.transform.IsChildOf(QuestScroll.transform))
                    {
                        GameData.PutItemInContentInView(EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>(), QuestScroll.content, QuestScroll.viewport);
                    }
                }
                
            }
            _prev = EventSystem.current.currentSelectedGameObject;
        }
        
    }
    
    private GameObject _prev;

    /// <summary>
    /// In overlay mode only the calendar overlay is closed; otherwise the whole quest board closes.
    /// </summary>
    private void OnCancelClicked()
    {
        if (IsCalenderOverlay)
        {
            GameData.Instance.CloseCalendarOverlay();
            return;
        }
        GameData.Instance.CloseQuestBoard();
    }
    
    /// <summary>
    /// Leaves detail mode. UpdateNavigation has to follow, because the calendar hovers only get
    /// navigation while _currentQuest is null.
    /// </summary>
    private void OnCloseClicked()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
        _currentQuest = null;
        QuestDetails.SetActive(false);
        UpdateNavigation();
    }

    /// <summary>
    /// Returns true when no quest is open, so the caller may close the board itself. Otherwise it
    /// closes only the detail panel and returns false.
    /// </summary>
    public bool CloseOneLayer()
    {
        if (_currentQuest == null)
            return true;
        OnCloseClicked();
        return false;
    }
    
    /// <summary>
    /// Rebuilds the menu contents and explicit navigation for the current mode. Calendar mode links
    /// icon boxes as a grid; detail mode links the Accept, Reject, requirement and reward slots.
    /// Quest buttons always form a vertical column whose right neighbour is calendarStart.
    /// </summary>
    void UpdateNavigation()
    {
        // Boards are a tad special
        Menu.Clear();
        for(int i = 0; i < _questButtons.Count; i++)
        {
            Menu.Add(_questButtons[i].Button);
        }
        // Becomes the right-hand target of every quest button: the first hover in calendar mode,
        // AcceptButton in detail mode, or null when there are no hovers.
        Selectable calendarStart = null;
        if(_currentQuest == null)
        {
            for(int i = 0; i < CalendarHovers.Count; i++)
            {
                // First candidate
                if (i == 0)
                    calendarStart = CalendarHovers[0].Item1;
                // Left border, find first in left column until top
                Selectable leftNav = null;
                // With no quest buttons, left simply goes to the previous hover in list order, and
                // the first hover has none.
                if (_questButtons.Count == 0)
                    leftNav = i == 0 ? null : CalendarHovers[i-1].Item1;
                else
                {
                    leftNav = _questButtons[0].Button;
                    // Walks left within the same row to the nearest icon box, otherwise falling
                    // back to the first quest button. For index 10, column 3, it tries 9, 8 and 7.
                    for (int j = 1; j <= CalendarHovers[i].Item2 % 7; j++)
                    {
                        var kvp = CalendarHovers.FirstOrDefault(hover => hover.Item2 == CalendarHovers[i].Item2 - j);
                        if (kvp != null && kvp.Item1 != null)
                        {
                            leftNav = kvp.Item1;
                            break;
                        }
                    }
                }
                Selectable up = null;
                Selectable down = null;
                // Not first column, find up
                if (CalendarHovers[i].Item2 >= 7)
                {
                    int nextRowStart = ((CalendarHovers[i].Item2 / 7) - 1) * 7;
                    for (int j = 6; j >= 0; j--)
                    {
                        var kvp = CalendarHovers.FirstOrDefault(hover => hover.Item2 == nextRowStart + j);
                        if (kvp != null && kvp.Item1 != null)
                        {
                            up = kvp.Item1;
                            break;
                        }
                    }
                }
                // Not last column, find down
                if (CalendarHovers[i].Item2 < 14)
                {
                    int nextRowStart = ((CalendarHovers[i].Item2 / 7) + 1) * 7;
                    for (int j = 0; j < 7; j++)
                    {
                        var kvp = CalendarHovers.FirstOrDefault(hover => hover.Item2 == nextRowStart + j);
                        if (kvp != null && kvp.Item1 != null)
                        {
                            down = kvp.Item1;
                            break;
                        }
                    }
                }
                Menu.Add(CalendarHovers[i].Item1);
                // Right is the next hover in list order, which is ascending box index, so from the
                // last icon in a row it moves to the first icon in a later row.
                CalendarHovers[i].Item1.navigation = new Navigation()
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnLeft = leftNav,
                    selectOnRight = i + 1 < CalendarHovers.Count ? CalendarHovers[i + 1].Item1 : null,
                    selectOnUp = up,
                    selectOnDown = down
                };
            }
                
        }
        else
        {
            // Left from the detail controls returns to the open quest's button, matched by Quest
            // reference, or to the first button if no match is found.
            Button left = _questButtons.Count > 0 ? _questButtons[0].Button : null;
            for(int i = 0; i < _questButtons.Count; i++)
            {
                if(_questButtons[i].Quest == _currentQuest.Quest)
                {
                    left = _questButtons[i].Button;
                    break;
                }
            }
            calendarStart = AcceptButton;
            Menu.Add(AcceptButton);
            // Up goes to the reward row when its first slot is active in the hierarchy, otherwise
            // to the requirement row.
            AcceptButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = left,
                selectOnRight = RejectButton,
                selectOnUp = Reward[0].gameObject.activeInHierarchy ? Reward[0].ThisButton : Required[0].ThisButton
            };
            Menu.Add(RejectButton);
            RejectButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = AcceptButton,
                selectOnRight = null,
                selectOnUp = Reward[0].gameObject.activeInHierarchy ? Reward[0].ThisButton : Required[0].ThisButton
            };
            for (int i = 0; i < Reward.Length; i++)
            {
                Menu.Add(Reward[i].ThisButton);
                // Rewards form one horizontal row whose first slot leads back to the quest list;
                // down goes to Accept and up to the first requirement.
                Reward[i].ThisButton.navigation = new Navigation()
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnLeft = i == 0 ? left : Reward[i-1].ThisButton,
                    selectOnRight = i + 1 < Reward.Length ? Reward[i+1].ThisButton : null,
                    selectOnDown = AcceptButton,
                    selectOnUp = Required[0].ThisButton
                };
            }
            for (int i = 0; i < Required.Length; i++)
            {
                Menu.Add(Required[i].ThisButton);
                // The requirement row has no up target; down skips to Accept when the reward row
                // is hidden.
                Required[i].ThisButton.navigation = new Navigation()
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnLeft = i == 0 ? left : Required[i-1].ThisButton,
                    selectOnRight = i + 1 < Required.Length ? Required[i+1].ThisButton : null,
                    selectOnDown = Reward[0].gameObject.activeInHierarchy ? Reward[0].ThisButton : AcceptButton
                };
            }
        }
        // Set last so that calendarStart is already decided for the current mode.
        for (int i = 0; i < _questButtons.Count; i++)
        {
            _questButtons[i].Button.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnRight = calendarStart,
                selectOnUp = i == 0 ? null : _questButtons[i - 1].Button,
                selectOnDown = i + 1 < _questButtons.Count ? _questButtons[i + 1].Button : null
            };
        }
    }
    
    /// <summary>
    /// Moves the open quest from the board into the active quests, may spawn a related entity, sets
    /// the expiry time and rebuilds the board.
    /// </summary>
    private void OnAcceptClicked()
    {
        // Remove quest and add to inventory
        GameData.Instance.BoardQuests.Remove(_currentQuest);
        Quest.AddQuest(_currentQuest.Quest);

        if (!string.IsNullOrEmpty(_currentQuest.LocationGroup))
        {
            var destinations = ScheduleSlot.FindLocationGroupDestinations(_currentQuest.LocationGroup);
            // A new System.Random is created on each accept. FindLocationGroupDestinations must
            // return a non-empty array for the indexing to succeed.
            var destination = destinations[new System.Random().Next(destinations.Length)];
                
            var sim = GameData.Instance.CurrentSimulation;
            // The entity's state carries a CollectItem entry set to the base item id of the
            // quest's first requirement, so that requirement's Item must be non-null.
            var entity = new Entity(BaseEntity.BaseEntityById[(long)Entities.WOLF], 0, null, null, null)
            {
                Destination = destination,
                EntityState = new EntityState(BaseEntity.BaseEntityById[(long)Entities.WOLF], new Dictionary<string, long>() { { "CollectItem", _currentQuest.Quest.Requirements[0].Item.BaseItem.Id } }, null, GameData.Instance.PlayerCharacter),
                NeedsLocation = true
            };
            sim.AddEntity(entity);
        }
        
        // Zero length stays zero; otherwise length is added to the elapsed time since InitialTime.
        // Length 259,200 with 1,000,000 elapsed gives 1,259,200.
        _currentQuest.Quest.TimeUntilExpires = _currentQuest.QuestLength == 0 ? 0 : _currentQuest.QuestLength + GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime - FarmTime.InitialTime.CurrentTime;
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        // Initialize clears _currentQuest, hides the details and rebuilds the list without the
        // removed quest.
        Initialize();
    }
    
    private void OnRejectClicked()
    {
        // Remove quest
        GameData.Instance.BoardQuests.Remove(_currentQuest);
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
        Initialize();
    }

    /// <summary>
    /// Rebuilds the quest buttons, the calendar icons, CalendarHovers, the current-day marker and
    /// the month title, then the navigation. It also resets the board to list mode.
    /// </summary>
    internal void Initialize()
    {
        // A new list each call, so hovers from the previous build never carry over.
        CalendarHovers = new List<Tuple<Selectable, int>>();
        _questButtons.Clear();
        if(QuestDetails != null)
        {
            _currentQuest = null;

            // Clear old items
            QuestDetails.SetActive(false);
            // Children are copied first because destroying them while enumerating the transform
            // changes the set being enumerated. DestroyImmediate removes them before the new
            // buttons are added.
            List<Transform> transforms = new List<Transform>();
            foreach (Transform t in QuestItems)
                transforms.Add(t);
            for (int i = 0; i < transforms.Count; i++)
                DestroyImmediate(transforms[i].gameObject);

            // Create quests
            for (int i = 0; i < GameData.Instance.BoardQuests.Count; i++)
            {
                var button = Instantiate(QuestButtonPrefab, QuestItems);
                var quest = GameData.Instance.BoardQuests[i];
                // quest is declared inside the loop, so each lambda captures its own BoardQuest
                // rather than the last one.
                button.GetComponent<Button>().onClick.AddListener(() => { ShowQuestDetails(quest); });
                
                QuestButton q = button.GetComponentInChildren<QuestButton>();
                q.QuestTitle.text = GameData.GetLocalizedQuestString(quest.Quest.Title);
                q.QuestStatus.text = string.Empty;
                // Stored so UpdateNavigation can find the button of the open quest by reference.
                q.Quest = quest.Quest;
                _questButtons.Add(q);
            }
        }
        InitializeBoxes();
        // Clear old holidays
        for (int i = 0; i < Boxes.Count; i++)
        {
            // Child 1 of each box is the icon container, so every box needs at least two children.
            var holidayBox = Boxes[i].GetChild(1);
            List<GameObject> transforms = new List<GameObject>();
            foreach (Transform t in holidayBox)
                transforms.Add(t.gameObject);
            foreach (var m in transforms)
                DestroyImmediate(m);

            // Create holidays
            long dayStart = (GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime - GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime % 1814400L) / 86400L;
            int yearHoverIndex = i + (GameData.Instance.CurrentSimulation.CurrentTime.GetMonth() * 7 * 3);
            Holiday holiday = GameData.Instance.HolidayInfo(yearHoverIndex);
            Sprite iconSet = null;
            if (holiday != null)
            {
                iconSet = holiday.Icon;
            }
            else if (GameData.Instance.Dates.ContainsKey(dayStart + i))
            {
                iconSet = GameData.Instance.ConfigData.Holidays.DateIcon;
            }
            else if (GameData.Instance.Weddings.ContainsKey(dayStart + i))
            {
                iconSet = GameData.Instance.ConfigData.Holidays.WeddingIcon;
            }
            else if (GameData.Instance.Funerals.ContainsKey(dayStart + i))
            {
                iconSet = GameData.Instance.ConfigData.Holidays.FuneralIcon;
            }

            // Market
            else if (i % 7 == 7 - 1)
            {
                iconSet = GameData.Instance.ConfigData.Holidays.MarketDayIcon;
            }
            // Only a box that received an icon becomes a selectable hover, keyed by its list
            // position i.
            if (null != iconSet)
            {
                var image = Instantiate(BulletinIcon, holidayBox);
                image.sprite = iconSet;
                CalendarHovers.Add(new Tuple<Selectable, int>(Boxes[i].GetComponent<Selectable>(), i));

            }
            // Mark day
            if (yearHoverIndex == GameData.Instance.CurrentSimulation.CurrentTime.GetDayOfYear())
            {
                CurrentDay.transform.position = Boxes[i].position;
            }
        }
        string monthString = SeasonYearDisplay.GetLocalizedMonth(GameData.Instance.CurrentSimulation.CurrentTime.GetMonth());
        CalendarMonth.text = string.Format(GameData.GetLocalizedUIString("Calendar Title"), monthString);
        UpdateNavigation();
    }

    /// <summary>
    /// Toggles the detail panel: choosing a quest that is not open shows it, and choosing the open
    /// quest again closes the panel. Either way the navigation is rebuilt.
    /// </summary>
    private void ShowQuestDetails(BoardQuest q)
    {
        if(_currentQuest != q)
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            QuestDetails.SetActive(true);
            _currentQuest = q;
            // A newly opened quest always starts scrolled to the top.
            DescriptionScroll.verticalNormalizedPosition = 1;
            if (q == null)
            {
                QuestContent.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0); // Resize to fit text
                QuestContent.SetActive(false);
            }
            else
            {
                QuestContent.SetActive(true);
                QuestTitle.text = GameData.GetLocalizedQuestString(q.Quest.Title);

                // Builds one format argument per QuestTags entry. Name tags are filled directly;
                // other tags consume q.Quest.Tags in order. Tags [PLAYER_NAME, other,
                // CHARACTER_NAME, other] give {player, Tags[0], character, Tags[1]}.
                var nameTags = new string[q.Quest.QuestTags.Count];
                int tagIndex = 0;
                for (int i = 0; i < nameTags.Length; i++)
                {
                    if (q.Quest.QuestTags[i] == QuestTags.PLAYER_NAME)
                    {
                        nameTags[i] = GameData.Instance.PlayerCharacter.FullName;
                    }
                    else if(q.Quest.QuestTags[i] == QuestTags.CHARACTER_NAME)
                    {
                        // Uses the first character of the first requirement.
                        nameTags[i] = q.Quest.Requirements[0].Characters[0].FullName;
                    }
                    else
                    {
                        string tmp = GameData.GetLocalizedQuestString(q.Quest.Tags[tagIndex]);
                        nameTags[i] = tmp;
                        tagIndex++;
                    }
                }

                string desc = GameData.GetLocalizedQuestString(q.Quest.Description);
                QuestDescription.text = string.Format(desc, nameTags);
                if(! string.IsNullOrEmpty(desc))
                {
                    // The background and the ruled-lines container are both given the text's
                    // preferred height plus the padding.
                    float h = QuestDescription.preferredHeight + bottomQuestDescriptionPadding;
                    QuestDescriptionBackground.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, h);

                    // Forcing the rect and mesh update first means textInfo describes the new text
                    // when the lines are counted.
                    QuestDescriptionBackground.ForceUpdateRectTransforms();
                    QuestDescription.ForceMeshUpdate();

                    QuestLinesContainer.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, h);

                    // Clear
                    List<Transform> lines = new List<Transform>();
                    foreach (Transform t in QuestLinesContainer.transform)
                        lines.Add(t);
                    for (int m = 0; m < lines.Count; m++)
                        DestroyImmediate(lines[m].gameObject);
                    var text = QuestDescription.textInfo;
                    // One line prefab per rendered line of text, capped by the length of lineInfo.
                    for (int m = 0; m < text.lineCount && m < text.lineInfo.Length; m++)
                        Instantiate(QuestLines, QuestLinesContainer);
                }

                Portrait.Character = q.Quest.QuestGiver;

                // Setup boxes
                int itemIndex = 0;
                int j = 0;
                for (int i = 0; i < RequiredOr.Length; i++)
                {
                    RequiredOr[i].gameObject.SetActive(false);
                }
                // Stays true unless an alternate requirement set holds a different item at the
                // same index as a main ITEM requirement. Each alternate list therefore needs at
                // least as many entries as the main list.
                bool isItemSame = true;
                if (q.Quest.AlternateRequirements != null)
                {
                    for(int i = 0; i < q.Quest.Requirements.Count && i < Required.Length; i++)
                    {
                        if(q.Quest.Requirements[i].Type == QuestRequirementType.ITEM)
                        {
                            var item = q.Quest.Requirements[i].Item;
                            for (int k = 0; k < q.Quest.AlternateRequirements.Count; k++)
                            {
                                if (q.Quest.Requirements[i].Type == QuestRequirementType.ITEM)
                                {
                                    if (!item.Equals(q.Quest.AlternateRequirements[k].Requirements[i].Item))
                                        isItemSame = false;
                                }
                                else
                                    isItemSame = false;
                            }
                        }
                    }
                }
                // Only ITEM requirements take a slot, so itemIndex can lag behind i. The i <
                // Required.Length check limits the main list, and the alternate loop below stops
                // once every slot is filled.
                for (int i = 0; i < q.Quest.Requirements.Count && i < Required.Length; i++)
                {
                    if(q.Quest.Requirements[i].Type == QuestRequirementType.ITEM)
                    {
                        Required[itemIndex].gameObject.SetActive(true);
                        Required[itemIndex].StaticItem = new StaticItem(q.Quest.Requirements[i].Item != null ? q.Quest.Requirements[i].Item.BaseItem : null);
                        // If completed - no listing
                        if (q.Quest.Status != QuestStatus.ACTIVE)
                        {
                            Required[itemIndex].SetEnabled(false);
                            Required[itemIndex].QuantityText.text = q.Quest.Requirements[i].Unlimited ? "???" : q.Quest.Requirements[i].Amount.ToString();
                        }
                        else
                        {
                            // Active quests show "have/need"; for an Unlimited requirement it
                            // shows CurrentAmount over "???". Three of five in the inventory shows
                            // 3/5.
                            var numInInventory = q.Quest.Requirements[i].Unlimited ? q.Quest.Requirements[i].CurrentAmount : q.Quest.CheckItemRequirement(q.Quest.Requirements[i]);
                            var numRequired = q.Quest.Requirements[i].Unlimited ? "???" : q.Quest.Requirements[i].Amount.ToString();
                            Required[itemIndex].QuantityText.text = string.Format("{0}/{1}", numInInventory, numRequired);
                        }
                        Required[itemIndex].ThisButton.interactable = true;
                        Required[itemIndex].Update();
                        itemIndex++;
                    }
                }
                // Add or separated by
                if(q.Quest.AlternateRequirements != null && ! isItemSame)
                {
                    for(int i = 0; i < q.Quest.AlternateRequirements.Count && itemIndex < Required.Length; i++)
                    {
                        // Shows the "or" label after the last filled slot. With two main items in
                        // slots 0 and 1, the first alternate group starts at slot 2 and
                        // RequiredOr[1] appears between them.
                        if (itemIndex > 0)
                        {
                            RequiredOr[itemIndex-1].gameObject.SetActive(true);
                        }
                        for (int k = 0; k < q.Quest.AlternateRequirements[i].Requirements.Count && itemIndex < Required.Length; k++)
                        {
                            if (q.Quest.AlternateRequirements[i].Requirements[k].Type == QuestRequirementType.ITEM)
                            {
                                Required[itemIndex].gameObject.SetActive(true);
                                Required[itemIndex].StaticItem = new StaticItem(q.Quest.AlternateRequirements[i].Requirements[k].Item != null ? q.Quest.AlternateRequirements[i].Requirements[k].Item.BaseItem : null);
                                // If completed - no listing
                                if (q.Quest.Status != QuestStatus.ACTIVE)
                                {
                                    Required[itemIndex].SetEnabled(false);
                                    Required[itemIndex].QuantityText.text = q.Quest.AlternateRequirements[i].Requirements[k].Unlimited
                                        ? "???"
                                        : q.Quest.AlternateRequirements[i].Requirements[k].Amount.ToString();
                                }
                                else
                                {
                                    var numInInventory = q.Quest.AlternateRequirements[i].Requirements[k].Unlimited ? q.Quest.AlternateRequirements[i].Requirements[k].CurrentAmount : q.Quest.CheckItemRequirement(q.Quest.AlternateRequirements[i].Requirements[k]);
                                    var numRequired = q.Quest.AlternateRequirements[i].Requirements[k].Unlimited ? "???" : q.Quest.AlternateRequirements[i].Requirements[k].Amount.ToString();
                                    Required[itemIndex].QuantityText.text = string.Format("{0}/{1}", numInInventory, numRequired);
                                }
                                Required[itemIndex].ThisButton.interactable = true;
                                Required[itemIndex].Update();
                                itemIndex++;
                            }
                        }
                    }
                }
                // The requirement header is hidden when no item slot was filled.
                if (itemIndex == 0)
                    ItemRequires.SetActive(false);
                else
                    ItemRequires.SetActive(true);
                // Clears and hides every slot left over after the main and alternate requirements.
                while (itemIndex < Required.Length)
                {
                    Required[itemIndex].gameObject.SetActive(false);
                    Required[itemIndex].StaticItem = null;
                    Required[itemIndex].QuantityText.text = string.Empty;
                    Required[itemIndex].ThisButton.interactable = true;
                    itemIndex++;
                }
                for(int i = 0; i < _questRequiresTexts.Count; i++)
                {
                    // Destroy is deferred to the end of the frame; the list is replaced right
                    // after, so the old rows are never touched again.
                    GameObject.Destroy(_questRequiresTexts[i]);
                }
                _questRequiresTexts = new List<GameObject>();
                for (int i = 0; i < q.Quest.Requirements.Count; i++)
                {
                    if (!string.IsNullOrWhiteSpace(q.Quest.Requirements[i].Description))
                    {
                        // Relationship and turn-in texts get Amount and the first character's name
                        // as {0} and {1}; other texts get Amount and CurrentAmount.
                        if(q.Quest.Requirements[i].Type == QuestRequirementType.RELATIONSHIP || q.Quest.Requirements[i].Type == QuestRequirementType.TURN_IN)
                        {
                            string desc_ = GameData.GetLocalizedQuestString(q.Quest.Requirements[i].Description);
                            if (!string.IsNullOrWhiteSpace(desc_))
                            {
                                var go = Instantiate(QuestRequiresText, QuestDescriptionScrollContent.transform);
                                go.GetComponentInChildren<TextMeshProUGUI>().text = string.Format(desc_, q.Quest.Requirements[i].Amount, q.Quest.Requirements[i].Characters[0].FullName);
                                _questRequiresTexts.Add(go);
                            }
                            
                        }
                        else
                        {
                            string desc_ = GameData.GetLocalizedQuestString(q.Quest.Requirements[i].Description);
                            if (!string.IsNullOrWhiteSpace(desc_))
                            {
                                var go = Instantiate(QuestRequiresText, QuestDescriptionScrollContent.transform);
                                go.GetComponentInChildren<TextMeshProUGUI>().text = string.Format(desc_, q.Quest.Requirements[i].Amount, q.Quest.Requirements[i].CurrentAmount);
                                _questRequiresTexts.Add(go);
                            }
                        }
                    }
                }
                // Moved to the end so it follows the requirement rows just created.
                PutAfterRequirements.SetAsLastSibling();
                for (int i = 0; i < RewardOr.Length; i++)
                {
                    RewardOr[i].gameObject.SetActive(false);
                }
                itemIndex = 0;
                // Hidden rewards show a single coin slot with no quantity and no hover info, and
                // the other slots are hidden.
                if (q.Quest.HideRewards)
                {
                    Reward[itemIndex].gameObject.SetActive(true);
                    Reward[itemIndex].StaticItem = new StaticItem(GameData.Coin.BaseItem);
                    Reward[itemIndex].QuantityText.text = string.Empty;
                    Reward[itemIndex].HoverInfo = false;
                    Reward[itemIndex].Update();
                    itemIndex++;

                    // Clear rest
                    while (itemIndex < Reward.Length)
                    {
                        Reward[itemIndex].gameObject.SetActive(false);
                        Reward[itemIndex].StaticItem = null;
                        Reward[itemIndex].QuantityText.text = string.Empty;
                        Reward[itemIndex].SetEnabled(false);
                        itemIndex++;
                    }

                }
                else
                {
                    // i never exceeds Reward.Length and itemIndex never exceeds i, so only ITEM
                    // rewards take slots and none overflow.
                    for (int i = 0; i < q.Quest.Rewards.Count && i < Reward.Length; i++)
                    {
                        if(q.Quest.Rewards[i].Type == QuestRewardType.ITEM)
                        {
                            Reward[itemIndex].gameObject.SetActive(true);
                            Reward[itemIndex].StaticItem = new StaticItem(q.Quest.Rewards[i].Item != null ? q.Quest.Rewards[i].Item.BaseItem : null);
                            Reward[itemIndex].QuantityText.text = q.Quest.Rewards[i].Amount.ToString();
                            Reward[itemIndex].SetEnabled(false);
                            Reward[itemIndex].HoverInfo = true;
                            Reward[itemIndex].Update();
                            itemIndex++;
                        }
                    }
                    while (itemIndex < Reward.Length)
                    {
                        Reward[itemIndex].gameObject.SetActive(false);
                        Reward[itemIndex].StaticItem = null;
                        Reward[itemIndex].QuantityText.text = string.Empty;
                        Reward[itemIndex].SetEnabled(false);
                        itemIndex++;
                    }
                }
                // Write completion time.
                if(q.QuestLength > 0)
                {
                    var numDigits = new GameData.DialogFormat();
                    // QuestLength divided by 86400 is shown with the Day token. A length of
                    // 259,200 gives 3, and a result of 1 suppresses the plural form.
                    var DaysNumber = q.QuestLength / 86400L;
                    numDigits.SupressPluralize = DaysNumber == 1;
                    CompleteTime.text = string.Format(numDigits, GameData.GetLocalizedUIString("Quest - Time to Complete"), DaysNumber, GameData.GetLocalizedCommonToken("Day"));
                    CompleteTime.transform.parent.gameObject.SetActive(true);
                }
                else
                {
                    CompleteTime.transform.parent.gameObject.SetActive(false);
                }
            }
            // A quest that cannot be rejected keeps Reject visible but not interactable.
            if (_currentQuest.CannotReject)
            {
                RejectButton.interactable = false;
                // Turning the component off and on again re-runs its disable and enable handling,
                // so the visuals are re-applied for the new interactable value.
                RejectButton.enabled = false;
                RejectButton.enabled = true;
            }
            else
            {
                RejectButton.interactable = true;
                RejectButton.enabled = false;
                RejectButton.enabled = true;
            }
        }
        else
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
            _currentQuest = null;
            QuestDetails.SetActive(false);
        }
        UpdateNavigation();
    }

    /// <summary>
    /// Registers this board's menu each time the board is enabled.
    /// </summary>
    private void OnEnable()
    {
        MenuManager.RegisterMenu(Menu);
    }
}
