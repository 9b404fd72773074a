/*
 * A tutorial tab inside a TabbedMenu. Each section's button shows that section's panel, hides the
 * others and makes the panel the scroll target. Awake wires the click listeners and an explicit
 * up/down navigation chain. OnEnable and OnDisable add the buttons to, and remove them from, the
 * parent's Menu. Update scrolls with the right stick and keeps the selected button visible.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;

/// <summary>
/// Serializable, so the section array can be filled in the inspector, with each button paired to
/// its content object.
/// </summary>
[System.Serializable]
public class TutorialSectionInfo
{
    public Button Button;
    public GameObject Section;
}

public class TutorialTab : MonoBehaviour
{
    public TutorialSectionInfo[] Sections;
    public TabbedMenu Parent;
    public ScrollRect Scroll;
    public ScrollRect ButtonsScroll;

    private GameObject _prev;

    void Start()
    {
    }

    private void Awake()
    {
        for (int i = 0; i < Sections.Length; i++)
        {
            // A per-iteration copy, so each lambda keeps its own index; capturing i would give
            // every button the final loop value.
            var b = i;
            Sections[i].Button.onClick.AddListener(() => PressTutorial(b));
            // The first button navigates up to the parent's tab button at index 5, so TabButtons
            // needs at least six entries. The last button has no down target.
            Sections[i].Button.navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnDown = i + 1 < Sections.Length ? Sections[i + 1].Button : null,
                selectOnUp = i == 0 ? Parent.TabButtons[5] : Sections[i - 1].Button,
            };
        }
    }
    private void OnEnable()
    {
        for (int i = 0; i < Sections.Length; i++)
        {
            Parent.Menu.Add(Sections[i].Button);
        }

        // At least one section is required here, because the first button becomes the parent's
        // down target.
        Parent.SetDownSelectable(Sections[0].Button);
    }

    private void OnDisable()
    {
        for (int i = 0; i < Sections.Length; i++)
        {
            Parent.Menu.Remove(Sections[i].Button);
        }
    }

    private void PressTutorial(int index)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        for (int i = 0; i < Sections.Length; i++)
        {
            if (i == index) continue;
            Sections[i].Section.SetActive(false);
        }

        Sections[index].Section.SetActive(true);

        var scrollContent = Sections[index].Section.GetComponent<RectTransform>();
        Scroll.content = scrollContent;
        // Resets the newly shown content to the top of the scroll view.
        scrollContent.localPosition = new Vector3(0, 0);
    }

    void Update()
    {
        // Small stick jitter below 0.01 is ignored. The whole stick vector is passed on as the
        // scroll delta.
        if (GameInputManager.GamepadActive && Mathf.Abs(GameInputManager.RightStick.y) > 0.01f)
        {
            Scroll.OnScroll(new PointerEventData(EventSystem.current)
            {
                scrollDelta = GameInputManager.RightStick
            });
        }

        if (GameInputManager.GamepadActive && EventSystem.current.currentSelectedGameObject)
        {
            // Acts only when the selection changes, so the list can be scrolled away from a button
            // that stays selected.
            if (_prev != EventSystem.current.currentSelectedGameObject)
            {
                // Only buttons inside the button list are scrolled into view.
                if (EventSystem.current.currentSelectedGameObject.transform.IsChildOf(ButtonsScroll.content))
                {
                    GameData.PutItemInContentInView(EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>(),
                        ButtonsScroll.content,
                        ButtonsScroll.viewport);
                }

                _prev = EventSystem.current.currentSelectedGameObject;
            }
        }
    }
}
