/*
 * Drives a menu of tab buttons and matching panels, where TabButtons[i] belongs to Tabs[i]. Clicks
 * are wired to OpenTab, which hides the other panels, restyles the buttons and plays a sound.
 * Cycle inputs step through tabs only while this menu is on top of MenuManager's stack.
 * SetDownSelectable builds wrap-around navigation and registers the buttons with Menu. Close backs
 * out of a submenu, the building menu or the tabbed menu, depending on configuration.
 */
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class TabbedMenu : MonoBehaviour, ICancelHandler
{
    public Button[] TabButtons;
    public GameObject[] Tabs;
    public Button[] CloseButtons;
    public Sprite NormalSprite;
    public Sprite SelectSprite;

    public Vector2 SelectOffset;
    public bool BuildingMenu;
    public bool SetScroll;
    public SelectableMenu Menu;
    public ColorBlock[] ColorBlocks;
    public int ActivateTabIndex => _activeTabIndex;

    public MainMenu Parent;
    private int _activeTabIndex;
    public GameObject[] SubMenus;

    void Start()
    {
        for (int i = 0; i < TabButtons.Length; i++)
        {
            // This copy of the loop index lets each listener keep its own tab number instead of
            // the final value of i.
            int a = i;
            TabButtons[i].onClick.AddListener(() => OpenTab(a, true, 0f, true));
        }
        foreach (Button button in CloseButtons)
        {
            if (button)
            {
                button.onClick.AddListener(() => Close());
            }
        }
    }

    public void OnCancel(BaseEventData baseEventData)
    {
        Close();
    }

    bool SelectableInitialized = false;

    private void Awake()
    {
        // Gives the buttons navigation with no down target, unless SetDownSelectable was already
        // called before this object woke.
        if (!SelectableInitialized) SetDownSelectable(null);
    }



    private void OnEnable()
    {
        MenuManager.RegisterMenu(Menu);
    }

    public void SetDownSelectable(Selectable selectable)
    {
        SelectableInitialized = true;
        for (int i = 0; i < TabButtons.Length; i++)
        {
            // Left and right wrap around. Example with four buttons: button 0 goes left to (4 + 0
            // - 1) % 4 = 3 and right to 1.
            TabButtons[i].navigation = new Navigation {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = TabButtons[(TabButtons.Length + i - 1) % TabButtons.Length],
                selectOnRight = TabButtons[(TabButtons.Length + i + 1) % TabButtons.Length],
                selectOnDown = selectable
            };
            Menu.Add(TabButtons[i]);
        }
    }

    void Update()
    {
        if (!GameData.Instance && GameInputManager.CloseMenuPressed)
        {
            Close();
        }
        if(MenuManager.Instance.Menus.Peek() == Menu && !GameInputManager.IsRebinding)
        {
            if (GameInputManager.CycleLeftPressed)
            {
                // Cycle-left steps to the higher index and cycle-right to the lower one; with a
                // gamepad, the new tab's button also takes focus.
                OpenNext();
                if (GameInputManager.GamepadActive) TabButtons[OpenedTab()].Select();
            }
            if (GameInputManager.CycleRightPressed)
            {
                OpenPrevious();
                if (GameInputManager.GamepadActive) TabButtons[OpenedTab()].Select();
            }
        }
    }

    public void OpenTab(int index, bool menuWasOpen, float scroll = 0.0f, bool wasClick = false)
    {
        // Opening the tab already shown does nothing for a click but closes the menu otherwise, so
        // non-click input on the current tab acts as a toggle.
        if (menuWasOpen && Tabs[index].activeInHierarchy)
        {
            if (!wasClick) Close();
            return;
        }
        if (GameInputManager.GamepadActive)
        {
            // Gamepad focus moves to the tab button only when nothing inside this menu already
            // holds it.
            if (!EventSystem.current.currentSelectedGameObject ||
                !EventSystem.current.currentSelectedGameObject.transform.IsChildOf(transform)) TabButtons[index].Select();
        }
        for (int i = 0; i < Tabs.Length; i++)
        {
            if (index != i)
            {
                RectTransform rt = (TabButtons[i].transform as RectTransform);
                TabButtons[i].image.sprite = NormalSprite;
                rt.anchoredPosition = new Vector2(0, -0);
                Tabs[i].SetActive(false);
                TabButtons[i].colors = ColorBlocks[0];
            }
        }
        // Recorded before activation, so the tab sound plays only when a different tab becomes
        // visible.
        bool result = Tabs[index].activeInHierarchy;
        Tabs[index].SetActive(true);
        RectTransform selected = (TabButtons[index].transform as RectTransform);
        TabButtons[index].image.sprite = SelectSprite;
        selected.anchoredPosition = SelectOffset;
        TabButtons[index].colors = ColorBlocks[1];

        // Toggling enabled makes the button refresh its displayed state with the newly assigned
        // colors.
        TabButtons[index].enabled = false;
        TabButtons[index].enabled = true;
        if (SetScroll)
        {
            ScrollRect r = Tabs[index].GetComponentInChildren<ScrollRect>();
            if (r?.horizontalScrollbar)
            {
                r.horizontalScrollbar.value = scroll;
            }
        }
        if (!menuWasOpen)
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_OPEN);
        }
        else if(menuWasOpen && !result)
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.TAB);
        }
        _activeTabIndex = index;
    }
    public void Close(bool muteSound = false)
    {
        // With a Parent, closing hides the first active submenu if there is one, and otherwise
        // this object. The close sound is skipped during a cutscene unless that cutscene shows
        // credits.
        if(Parent != null)
        {
            if (!muteSound)
            {
                if (GameData.Instance == null || GameData.Instance.CurrentCutscene == null || GameData.Instance.CurrentCutscene.ShowCredits)
                {
                    SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
                }
            }
            bool result = false;
            for (int i = 0; i < SubMenus.Length; i++)
            {
                if (SubMenus[i].gameObject.activeInHierarchy)
                {
                    SubMenus[i].gameObject.SetActive(false);
                    result = true;
                    break;
                }
            }
            if (!result)
            {
                gameObject.SetActive(false);
            }
            return;
        }
        else if (BuildingMenu)
        {
            GameData.Instance.CloseBuildingMenu(true, false);
            return;
        }
        GameData.Instance.CloseTabbedMenu();
    }

    int OpenedTab()
    {
        for (int i = 0; i < Tabs.Length; i++)
        {
            if (Tabs[i].activeInHierarchy) return i;
        }
        // Falls back to tab 0 when no panel is active.
        return 0;
    }

    internal void OpenPrevious()
    {
        int tabIndex = OpenedTab();
        for (int i = 1; i < Tabs.Length; i++)
        {
            // Walks backwards with wrap-around, skipping tabs whose buttons are inactive. Example:
            // with four tabs and current tab 1, it tries 0, then 3, then 2; if none qualify,
            // nothing changes.
            int index = (tabIndex - i + Tabs.Length) % Tabs.Length;
            if (TabButtons[index].isActiveAndEnabled)
            {
                OpenTab(index, true);
                return;
            }
        }
    }

    internal void OpenNext()
    {
        int tabIndex = OpenedTab();
        for (int i = 1; i < Tabs.Length; i++)
        {
            // Same search forward: from tab 3 of four, it tries 0, 1 and 2.
            int index = (tabIndex + i + Tabs.Length) % Tabs.Length;
            if (TabButtons[index].isActiveAndEnabled)
            {
                OpenTab(index, true);
                return;
            }
        }
    }
}
