/*
 * Runs a move-in dialog for the player's wedding on the current day, in which the player splits
 * two households between the player's house (left list) and the spouse's former house (right
 * list). Init records the marriage in Family, maps the spouse to the player house, fills LeftSide
 * and RightSide from CharacterToHouses and marks characters in State as MARRIED or LOCKED, which
 * hides their buttons so they cannot be moved. A portrait click moves a character to the end of
 * the other list, then UpdatePortraits redraws every slot and rebuilds explicit controller
 * navigation over the visible buttons. Confirm writes back each character whose house no longer
 * matches their list, then closes the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using SocialSimulator.Data;
using UnityEngine.EventSystems;
using TMPro;
using ScriptableObjects;

public class MoveInOverlay : MonoBehaviour
{
    /// <summary>
    /// Icon art and tint shown on a slot whose character is MARRIED or LOCKED, in place of its
    /// clickable button.
    /// </summary>
    public Sprite MarriedSprite, LockedSprite;
    public Color MarriedColor, LockedColor;
    /// <summary>
    /// Slots for the player's house, indexed like LeftSide; the navigation code needs at least six
    /// and treats them as rows of two: 0 and 1, 2 and 3, 4 and 5.
    /// </summary>
    public MoveInPortrait[] LeftPortraits;
    /// <summary>
    /// Placeholder slots; OnEnable shows the first MaxPeople of them and hides the rest.
    /// </summary>
    public GameObject[] LeftBlankPortraits;
    /// <summary>
    /// Slots for the spouse's house, indexed like RightSide; indices 0 to 3 form two rows of two,
    /// matching the limit of four in LeftClick.
    /// </summary>
    public MoveInPortrait[] RightPortraits;
    public Button ConfirmButton;
    public TextMeshProUGUI OtherFamilyText;
    public ScrollRect ScrollRect;
    /// <summary>
    /// List position i is drawn in slot i, so removing someone shifts every later entry one slot
    /// earlier.
    /// </summary>
    public List<Character> LeftSide, RightSide;
    /// <summary>
    /// Characters with no entry here count as NONE and stay movable.
    /// </summary>
    public Dictionary<Character, MoveInState> State;
    void Start()
    {
        ConfirmButton.onClick.AddListener(Confirm);
        for (int i = 0; i < LeftPortraits.Length; i++)
        {
            // Copies the loop counter so each listener captures its own index rather than the
            // final value of i.
            int j = i;
            LeftPortraits[i].Button.onClick.AddListener(() => { LeftClick(j); });
        }
        for (int i = 0; i < RightPortraits.Length; i++)
        {
            int j = i;
            RightPortraits[i].Button.onClick.AddListener(() => { RightClick(j); });
        }
    }

    /// <summary>
    /// Last selection seen by Update, so the scroll check runs only when the selection changes.
    /// </summary>
    GameObject prevSelected = null;
    void Update()
    {
        if(prevSelected != EventSystem.current.currentSelectedGameObject)
        {
            for (int i = 0; i < LeftPortraits.Length; i++)
            {
                // Only left-side buttons trigger scrolling; a newly focused one is brought into
                // the ScrollRect viewport.
                if (LeftPortraits[i].Button.gameObject == EventSystem.current.currentSelectedGameObject)
                    GameData.PutItemInContentInView(EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>(), ScrollRect.content, ScrollRect.viewport);
            }
            prevSelected = EventSystem.current.currentSelectedGameObject;
        }
    }
    
    /// <summary>
    /// Set by Init and reused by Confirm; _sameHouse is true when the spouse already lived in the
    /// player's house, and then everyone starts on the left.
    /// </summary>
    private Character _spouse;
    private House _playerHouse, _spouseHouse;
    private bool _sameHouse;

    public SelectableMenu Menu;

    /// <summary>
    /// Registers the menu each time the overlay is shown, reveals one blank slot per place in the
    /// player house, and scrolls to the top (normalized position 1 is the top edge).
    /// </summary>
    void OnEnable()
    {
        MenuManager.RegisterMenu(Menu);
        if (GameData.Instance != null && GameData.Instance.PlayerHouse != null)
        {
            int i = 0;
            // LeftBlankPortraits must hold at least MaxPeople entries; the second loop continues
            // from where the first stopped. With MaxPeople 4 and six blanks, slots 0 to 3 are
            // shown and 4 and 5 are hidden.
            for (; i < GameData.Instance.PlayerHouse.MaxPeople; i++)
            {
                LeftBlankPortraits[i].SetActive(true);
            }
            for (; i < LeftBlankPortraits.Length; i++)
            {
                LeftBlankPortraits[i].SetActive(false);
            }
        }
        ScrollRect.verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Each overload returns the first candidate that exists and is active in the hierarchy, or
    /// null, so hidden portraits are skipped and navigation falls through to the next target.
    /// </summary>
    Selectable GetNextSelectable(Selectable first)
    {
        if (first != null && first.gameObject.activeInHierarchy)
            return first;
        return null;
    }

    Selectable GetNextSelectable(Selectable first, Selectable second)
    {
        if (first != null && first.gameObject.activeInHierarchy)
            return first;
        if (second != null && second.gameObject.activeInHierarchy)
            return second;
        return null;
    }

    Selectable GetNextSelectable(Selectable first, Selectable second, Selectable third)
    {
        if (first != null && first.gameObject.activeInHierarchy)
            return first;
        if (second != null && second.gameObject.activeInHierarchy)
            return second;
        if (third != null && third.gameObject.activeInHierarchy)
            return third;
        return null;
    }

    Selectable GetNextSelectable(Selectable first, Selectable second, Selectable third, Selectable fourth)
    {
        if (first != null && first.gameObject.activeInHierarchy)
            return first;
        if (second != null && second.gameObject.activeInHierarchy)
            return second;
        if (third != null && third.gameObject.activeInHierarchy)
            return third;
        if (fourth != null && fourth.gameObject.activeInHierarchy)
            return fourth;
        return null;
    }

    Selectable GetNextSelectable(Selectable first, Selectable second, Selectable third, Selectable fourth, Selectable fifth)
    {
        if (first != null && first.gameObject.activeInHierarchy)
            return first;
        if (second != null && second.gameObject.activeInHierarchy)
            return second;
        if (third != null && third.gameObject.activeInHierarchy)
            return third;
        if (fourth != null && fourth.gameObject.activeInHierarchy)
            return fourth;
        if (fifth != null && fifth.gameObject.activeInHierarchy)
            return fifth;
        return null;
    }

    Selectable GetNextSelectable(Selectable first, Selectable second, Selectable third, Selectable fourth, Selectable fifth,
        Selectable sixth)
    {
        if (first != null && first.gameObject.activeInHierarchy)
            return first;
        if (second != null && second.gameObject.activeInHierarchy)
            return second;
        if (third != null && third.gameObject.activeInHierarchy)
            return third;
        if (fourth != null && fourth.gameObject.activeInHierarchy)
            return fourth;
        if (fifth != null && fifth.gameObject.activeInHierarchy)
            return fifth;
        if (sixth != null && sixth.gameObject.activeInHierarchy)
            return sixth;
        return null;
    }

    /// <summary>
    /// Finds the target of a right move from a left slot (right false) or a right slot (right
    /// true). Within a left row it steps to the neighbour; from the end of a left row it jumps to
    /// the matching right row; on the right side it walks forward in reading order. Hidden targets
    /// fall through by recursion. For example, from left 0 with left 1 and right 0 hidden,
    /// GetRight(true, 0) yields right 1 if it is visible.
    /// </summary>
    Selectable GetRight(bool right, int index)
    {
        if (!right)
        {
            switch (index)
            {
                case 0:
                    return GetNextSelectable(LeftPortraits[1].Selectable, RightPortraits[0].Selectable, GetRight(true, 0));
                case 1:
                    return GetNextSelectable(RightPortraits[0].Selectable, GetRight(true, 0));
                case 2:
                    return GetNextSelectable(LeftPortraits[3].Selectable, RightPortraits[2].Selectable, GetRight(true, 2));
                case 3:
                    return GetNextSelectable(RightPortraits[2].Selectable, GetRight(true, 2));
                case 4:
                    // The third left row has no right row beside it, so it aims at the bottom
                    // right row, as row two does.
                    return GetNextSelectable(LeftPortraits[5].Selectable, RightPortraits[2].Selectable, GetRight(true, 2));
                case 5:
                    return GetNextSelectable(RightPortraits[2].Selectable, GetRight(true, 2));
            }
        }
        else
        {
            switch (index)
            {
                case 0:
                    return GetNextSelectable(RightPortraits[1].Selectable, GetRight(true, 1));
                case 1:
                    return GetNextSelectable(RightPortraits[2].Selectable, GetRight(true, 2));
                case 2:
                    return GetNextSelectable(RightPortraits[3].Selectable, GetRight(true, 3));
                case 3:
                    // Every fallback chain ends here, so from any right slot a right move reaches
                    // ConfirmButton at the latest.
                    return ConfirmButton;
            }
        }

        return null;
    }

    /// <summary>
    /// Finds the target of a left move. On the left grid it steps back one index at a time (from 2
    /// to 1, the end of the row above) and returns null at 0. From the right grid's first column it
    /// enters the left grid at the right-hand slot of the nearest row first; from the second column
    /// it tries its row neighbour before that.
    /// </summary>
    Selectable GetLeft(bool right, int index)
    {
        if (!right)
        {
            switch (index)
            {
                case 0:
                    return null;
                case 1:
                    return GetNextSelectable(LeftPortraits[0].Selectable);
                case 2:
                    return GetNextSelectable(LeftPortraits[1].Selectable, GetLeft(false, 1));
                case 3:
                    return GetNextSelectable(LeftPortraits[2].Selectable, GetLeft(false, 2));
                case 4:
                    return GetNextSelectable(LeftPortraits[3].Selectable, GetLeft(false, 3));
                case 5:
                    return GetNextSelectable(LeftPortraits[4].Selectable, GetLeft(false, 4));
            }
        }
        else
        {
            switch (index)
            {
                case 0:
                    return GetNextSelectable(LeftPortraits[1].Selectable, LeftPortraits[0].Selectable, LeftPortraits[3].Selectable,
                        LeftPortraits[2].Selectable, LeftPortraits[5].Selectable, LeftPortraits[4].Selectable);
                case 1:
                    return GetNextSelectable(RightPortraits[0].Selectable, GetLeft(true, 0));
                case 2:
                    return GetNextSelectable(LeftPortraits[3].Selectable, LeftPortraits[2].Selectable, LeftPortraits[1].Selectable, LeftPortraits[0].Selectable,
                        LeftPortraits[5].Selectable, LeftPortraits[4].Selectable);
                case 3:
                    return GetNextSelectable(RightPortraits[2].Selectable, GetLeft(true, 2));
            }
        }

        return null;
    }

    /// <summary>
    /// Rebuilds the menu from scratch. Each visible portrait is added with explicit navigation, up
    /// from the top rows is left null, and ConfirmButton is added last. Down looks for the nearest
    /// visible slot below in the same column first, then in the other column, then ConfirmButton.
    /// </summary>
    void UpdateSelectables()
    {
        Menu.Clear();

        if (LeftPortraits[0].Button.gameObject.activeInHierarchy)
        {
            Menu.Add(LeftPortraits[0].Selectable);

            LeftPortraits[0].Selectable.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = GetLeft(false, 0),
                selectOnUp = null,
                selectOnDown = GetNextSelectable(LeftPortraits[2].Selectable, LeftPortraits[3].Selectable, LeftPortraits[4].Selectable,
                    LeftPortraits[5].Selectable, ConfirmButton),
                selectOnRight = GetRight(false, 0)
            };
        }
        if (LeftPortraits[1].Button.gameObject.activeInHierarchy)
        {
            Menu.Add(LeftPortraits[1].Selectable);

            LeftPortraits[1].Selectable.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = GetLeft(false, 1),
                selectOnUp = null,
                selectOnDown = GetNextSelectable(LeftPortraits[3].Selectable, LeftPortraits[2].Selectable, LeftPortraits[5].Selectable, LeftPortraits[4].Selectable, ConfirmButton),
                selectOnRight = GetRight(false, 1)
            };
        }
        if (LeftPortraits[2].Button.gameObject.activeInHierarchy)
        {
            Menu.Add(LeftPortraits[2].Selectable);

            LeftPortraits[2].Selectable.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = GetLeft(false, 2),
                selectOnUp = GetNextSelectable(LeftPortraits[0].Selectable, LeftPortraits[1].Selectable),
                selectOnDown = GetNextSelectable(LeftPortraits[4].Selectable, LeftPortraits[5].Selectable, ConfirmButton),
                selectOnRight = GetRight(false, 2)
            };
        }
        if (LeftPortraits[3].Button.gameObject.activeInHierarchy)
        {
            Menu.Add(LeftPortraits[3].Selectable);

            LeftPortraits[3].Selectable.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = GetLeft(false, 3),
                selectOnUp = GetNextSelectable(LeftPortraits[1].Selectable, LeftPortraits[0].Selectable),
                selectOnDown = GetNextSelectable(LeftPortraits[5].Selectable, LeftPortraits[4].Selectable, ConfirmButton),
                selectOnRight = GetRight(false, 3)
            };
        }
        if (LeftPortraits[4].Button.gameObject.activeInHierarchy)
        {
            Menu.Add(LeftPortraits[4].Selectable);

            // The bottom left row goes straight down to ConfirmButton; up tries the same column in
            // row two, then the top row, then the other column.
            LeftPortraits[4].Selectable.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = GetLeft(false, 4),
                selectOnUp = GetNextSelectable(LeftPortraits[2].Selectable, LeftPortraits[0].Selectable, LeftPortraits[3].Selectable, LeftPortraits[1].Selectable),
                selectOnDown = ConfirmButton,
                selectOnRight = GetRight(false, 4)
            };
        }
        if (LeftPortraits[5].Button.gameObject.activeInHierarchy)
        {
            Menu.Add(LeftPortraits[5].Selectable);

            LeftPortraits[5].Selectable.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = GetLeft(false, 5),
                selectOnUp = GetNextSelectable(LeftPortraits[3].Selectable, LeftPortraits[1].Selectable, LeftPortraits[2].Selectable, LeftPortraits[0].Selectable),
                selectOnDown = ConfirmButton,
                selectOnRight = GetRight(false, 5)
            };
        }

        if (RightPortraits[0].Button.gameObject.activeInHierarchy)
        {
            Menu.Add(RightPortraits[0].Selectable);

            RightPortraits[0].Selectable.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = GetLeft(true, 0),
                selectOnUp = null,
                selectOnDown = GetNextSelectable(RightPortraits[2].Selectable, RightPortraits[3].Selectable, ConfirmButton),
                selectOnRight = GetRight(true, 0)
            };
        }
        if (RightPortraits[1].Button.gameObject.activeInHierarchy)
        {
            Menu.Add(RightPortraits[1].Selectable);

            RightPortraits[1].Selectable.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = GetLeft(true, 1),
                selectOnUp = null,
                selectOnDown = GetNextSelectable(RightPortraits[3].Selectable, RightPortraits[2].Selectable, ConfirmButton),
                selectOnRight = GetRight(true, 1)
            };
        }
        if (RightPortraits[2].Button.gameObject.activeInHierarchy)
        {
            Menu.Add(RightPortraits[2].Selectable);

            RightPortraits[2].Selectable.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = GetLeft(true, 2),
                selectOnUp = GetNextSelectable(RightPortraits[0].Selectable, RightPortraits[1].Selectable),
                selectOnDown = ConfirmButton,
                selectOnRight = GetRight(true, 2)
            };
        }
        if (RightPortraits[3].Button.gameObject.activeInHierarchy)
        {
            Menu.Add(RightPortraits[3].Selectable);

            RightPortraits[3].Selectable.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = GetLeft(true, 3),
                selectOnUp = GetNextSelectable(RightPortraits[1].Selectable, RightPortraits[0].Selectable),
                selectOnDown = ConfirmButton,
                selectOnRight = GetRight(true, 3)
            };
        }

        // ConfirmButton defines only up and left. Up tries the right grid from bottom to top, then
        // GetLeft(true, 1), which tries right 0 and then the left grid; with only left slots
        // showing, up lands on left 1 if it is visible.
        ConfirmButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = GetNextSelectable(RightPortraits[3].Selectable, RightPortraits[2].Selectable, RightPortraits[1].Selectable, GetLeft(true, 1)),
            selectOnLeft = GetLeft(true, 2)
        };

        Menu.Add(ConfirmButton);
    }

    /// <summary>
    /// Must run on a wedding day: the spouse is looked up in Weddings by the current day number
    /// (ticks divided by TICKS_IN_DAY), and Item2 is the partner. The order matters: read the
    /// houses, remap the spouse, build the lists, then work out the locks.
    /// </summary>
    public void Init()
    {
        gameObject.SetActive(true);
        _spouse = GameData.Instance.Weddings[GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime / FarmTime.TICKS_IN_DAY].Item2;
        _playerHouse = GameData.Instance.PlayerHouse;
        _spouseHouse = GameData.Instance.CharacterToHouses[_spouse];
        _sameHouse = _spouseHouse == _playerHouse;

        // Remapping before the loop below puts the spouse on LeftSide with the player's household.
        GameData.Instance.CharacterToHouses[_spouse] = GameData.Instance.PlayerHouse;
        // Right-side heading: the localized display name when one is set, else the raw house name;
        // "???" when both sides are the same house.
        OtherFamilyText.text = !_sameHouse ? 
            !string.IsNullOrWhiteSpace(_spouseHouse.HouseDisplayName) ? GameData.GetLocalizedMapString(_spouseHouse.HouseDisplayName) : _spouseHouse.HouseName 
            : "???";

        // Adds a Spouse relation in both directions, creating each list on first use.
        if (!GameData.Instance.Family.ContainsKey(GameData.Instance.PlayerCharacter))
            GameData.Instance.Family[GameData.Instance.PlayerCharacter] = new List<Tuple<Character, string>>();
        GameData.Instance.Family[GameData.Instance.PlayerCharacter].Add(new Tuple<Character, string>(_spouse, "Spouse"));

        if (!GameData.Instance.Family.ContainsKey(_spouse))
            GameData.Instance.Family[_spouse] = new List<Tuple<Character, string>>();
        GameData.Instance.Family[_spouse].Add(new Tuple<Character, string>(GameData.Instance.PlayerCharacter, "Spouse"));

        if (!GameData.Instance.TempHousing.ContainsKey(_spouse))
            GameData.Instance.TempHousing[_spouse] = new List<Tuple<House, long>>();
        // Logs the spouse's previous house with the day before today; a current time in day 10 is
        // stored as 9.
        GameData.Instance.TempHousing[_spouse].Add(new Tuple<House, long>(_spouseHouse, GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime / FarmTime.TICKS_IN_DAY - 1));

        LeftSide = new List<Character>();
        RightSide = new List<Character>();
        // Only the couple start with a state; everyone else is absent from the map, and so
        // movable, unless locked below.
        State = new Dictionary<Character, MoveInState>()
        {
            { GameData.Instance.PlayerCharacter, MoveInState.MARRIED },
            { _spouse, MoveInState.MARRIED }
        };
        // Sorts each mapped character into a side. When _sameHouse is true the first test never
        // matches, so only the player house is read and other houses are ignored.
        foreach (KeyValuePair<Character, House> pair in GameData.Instance.CharacterToHouses)
        {
            if (!_sameHouse && pair.Value == _spouseHouse)
                RightSide.Add(pair.Key);
            else if (pair.Value == _playerHouse)
                LeftSide.Add(pair.Key);
        }

        // spouseList holds right-side children of the spouse, retireList holds retirees and
        // elders, and kidBabyList holds other kids and babies; each right-side character lands in
        // at most one list.
        List<Character> spouseList = new List<Character>(), retireList = new List<Character>(), kidBabyList = new List<Character>();
        for (int i = 0; i < LeftSide.Count; i++)
        {
            Character c = LeftSide[i];
            // Left-side babies are always locked, and left-side kids are locked when Family names
            // the spouse or the player as their Parent.
            if (c.IsBaby())
                State[c] = MoveInState.LOCKED;
            else if (c.IsKid() && GameData.Instance.Family.ContainsKey(c))
            {
                List<Tuple<Character, string>> family = GameData.Instance.Family[c];
                for (int j = 0; j < family.Count; j++)
                {
                    if (family[j].Item1 == _spouse && family[j].Item2 == "Parent")
                    {
                        State[c] = MoveInState.LOCKED;
                        break;
                    }
                    if (family[j].Item1 == GameData.Instance.PlayerCharacter && family[j].Item2 == "Parent")
                    {
                        State[c] = MoveInState.LOCKED;
                        break;
                    }
                }
            }
        }
        // A right-side child of the spouse is classified first and skips the later checks, so it
        // never counts as a retiree or a kid.
        for (int i = 0; i < RightSide.Count; i++)
        {
            Character c = RightSide[i];
            if (GameData.Instance.Family.ContainsKey(c))
            {
                bool spouseKid = false;
                List<Tuple<Character, string>> family = GameData.Instance.Family[c];
                for (int j = 0; j < family.Count; j++)
                {
                    if (family[j].Item1 == _spouse && family[j].Item2 == "Parent")
                    {
                        spouseList.Add(c);
                        spouseKid = true;
                        break;
                    }
                }
                if (spouseKid)
                    continue;
            }
            if (GameData.Instance.Professions.ContainsKey(c))
            {
                if (GameData.Instance.Professions[c] == GameData.Instance.Retired || c.IsElder())
                {
                    retireList.Add(c);
                    continue;
                }
            }
            if (c.IsKid() || c.IsBaby())
                kidBabyList.Add(c);
        }
        // The right side stays movable in two cases: it holds the spouse's children plus exactly
        // one retiree or elder, or it holds only the spouse's children plus kids and babies.
        // Otherwise everyone there except the spouse's children is locked. For example, spouse
        // child A plus working adult C gives 2 = 1 + 1 but no retiree, and 2 differs from 1 + 0,
        // so C is locked.
        if(RightSide.Count != spouseList.Count + 1 || retireList.Count != 1)
        {
            if (RightSide.Count != spouseList.Count + kidBabyList.Count)
            {
                for (int i = 0; i < RightSide.Count; i++)
                {
                    Character c = RightSide[i];
                    if (!spouseList.Contains(c))
                        State[c] = MoveInState.LOCKED;
                }
            }
        }
        UpdatePortraits();
    }

    /// <summary>
    /// Fills slot i from list entry i and hides slots past the end of the list, then rebuilds
    /// navigation because visibility has changed.
    /// </summary>
    void UpdatePortraits()
    {
        for (int i = 0; i < LeftPortraits.Length; i++)
        {
            Character character = i < LeftSide.Count ? LeftSide[i] : null;
            SetPortraitState(LeftPortraits[i], character);
        }

        for (int i = 0; i < RightPortraits.Length; i++)
        {
            Character character = i < RightSide.Count ? RightSide[i] : null;
            SetPortraitState(RightPortraits[i], character);
        }

        UpdateSelectables();
    }

    /// <summary>
    /// Null hides the whole slot. A NONE or missing state shows the clickable button and hides the
    /// icon holder, while MARRIED or LOCKED shows the matching sprite and tint and hides the
    /// button, so that character's click handler can't be reached.
    /// </summary>
    void SetPortraitState(MoveInPortrait portrait, Character c)
    {
        if (c != null)
        {
            if (!State.ContainsKey(c) || State[c] == MoveInState.NONE)
            {
                portrait.Icon.transform.parent.gameObject.SetActive(false);
                portrait.Button.gameObject.SetActive(true);
            }
            else if (State[c] == MoveInState.MARRIED)
            {
                portrait.Icon.transform.parent.gameObject.SetActive(true);
                portrait.Icon.sprite = MarriedSprite;
                portrait.Icon.color = MarriedColor;
                portrait.Button.gameObject.SetActive(false);
            }
            else if (State[c] == MoveInState.LOCKED)
            {
                portrait.Icon.transform.parent.gameObject.SetActive(true);
                portrait.Icon.sprite = LockedSprite;
                portrait.Icon.color = LockedColor;
                portrait.Button.gameObject.SetActive(false);
            }

            portrait.Portrait.Character = c;
            portrait.Button.transform.parent.gameObject.SetActive(true);
        }
        else
        {
            portrait.Button.transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Right-side characters still mapped to the player house move to the spouse's old house, and
    /// left-side characters mapped there move to the player house; each logs the house it leaves
    /// with yesterday's day number. Characters already in their list's house are left untouched.
    /// </summary>
    void Confirm()
    {
        for (int i = 0; i < RightSide.Count; i++)
        {
            if (GameData.Instance.CharacterToHouses[RightSide[i]] == _playerHouse)
            {
                GameData.Instance.CharacterToHouses[RightSide[i]] = _spouseHouse;
                if(!GameData.Instance.TempHousing.ContainsKey(RightSide[i]))
                    GameData.Instance.TempHousing[RightSide[i]] = new List<Tuple<House, long>>();
                GameData.Instance.TempHousing[RightSide[i]].Add(new Tuple<House, long>(_playerHouse, GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime / FarmTime.TICKS_IN_DAY - 1));
            }
        }
        for (int i = 0; i < LeftSide.Count; i++)
        {
            if (GameData.Instance.CharacterToHouses[LeftSide[i]] == _spouseHouse)
            {
                GameData.Instance.CharacterToHouses[LeftSide[i]] = _playerHouse;
                if (!GameData.Instance.TempHousing.ContainsKey(LeftSide[i]))
                    GameData.Instance.TempHousing[LeftSide[i]] = new List<Tuple<House, long>>();
                GameData.Instance.TempHousing[LeftSide[i]].Add(new Tuple<House, long>(_spouseHouse, GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime / FarmTime.TICKS_IN_DAY - 1));
            }
        }
        GameData.Instance.CloseMoveInDialog();
    }

    /// <summary>
    /// Moves left entry i to the end of RightSide unless it already holds four, the number of right
    /// slots; the redraw runs either way.
    /// </summary>
    void LeftClick(int i)
    {
        if (RightSide.Count < 4)
        {
            RightSide.Add(LeftSide[i]);
            LeftSide.RemoveAt(i);
        }
        UpdatePortraits();
    }

    /// <summary>
    /// Moves right entry i to the end of LeftSide only while LeftSide is below the player house's
    /// MaxPeople.
    /// </summary>
    void RightClick(int i)
    {
        if (LeftSide.Count < GameData.Instance.PlayerHouse.MaxPeople)
        {
            LeftSide.Add(RightSide[i]);
            RightSide.RemoveAt(i);
        }
        UpdatePortraits();
    }
}
