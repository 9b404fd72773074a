/*
 * A Unity menu component that lists save names as rows built from a prefab, highlights one
 * selected row, and runs save, load and delete actions against it. Initialize rebuilds the rows
 * from the names passed in, registers them with the SelectableMenu, fills in a default save name,
 * wires explicit navigation, sizes the content and pushes the menu onto MenuManager's stack.
 * OnClick is the single path that changes Selected; OnSubmit, OnEnable and OnDeleteClicked all go
 * through it. Whether NewSaveName is assigned decides between the save layout (rows, name field,
 * buttons) and the load layout (rows, buttons).
 */
using System;
using SocialSimulator.Data;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.IO;
using System.Globalization;
using System.Linq;

public class SavesList : MonoBehaviour
{
    public MainMenu MainMenu;
    public GameObject ItemPrefab;
    /// <summary>
    /// Currently highlighted row. Initialize resets it to null, so it stays null until OnClick
    /// runs.
    /// </summary>
    public SaveSelect Selected = null;
    /// <summary>
    /// Optional. When it is set, the menu works as a save menu and its text is the name passed to
    /// SaveGame.
    /// </summary>
    public TMP_InputField2 NewSaveName;
    public Sprite SelectedBackplate;
    public ScrollRect ScrollRect;
    public Button SaveButton, DeleteButton;
    public SelectableMenu SelectableMenu;

    [Header("Save Counter")]
    public TextMeshProUGUI SaveCount;
    public Color SaveCountColorNormal;
    public Color SaveCountColorFull;

    public bool IsSaveGameMenu;

    /// <summary>
    /// Rows in display order, in the same order as the names given to Initialize. Navigation and
    /// default selection both index into this list.
    /// </summary>
    List<SaveSelect> _items = new List<SaveSelect>();

    void Start()
    {
        if (NewSaveName)
        {
            // Every edit to the name goes to UpdateSaveGameCount, which at present only hides the
            // counter.
            NewSaveName.onValueChanged.AddListener((value) =>
            {
                UpdateSaveGameCount(value);
            });
        }
    }

    /// <summary>
    /// Forwards pointer scroll events so the wheel still scrolls the list while the pointer is over
    /// a row. Other event types are ignored.
    /// </summary>
    internal void OnScroll(BaseEventData data)
    {
        if (data is PointerEventData)
            ScrollRect.OnScroll(data as PointerEventData);
    }

    /// <summary>
    /// Picks the initial focus. In save mode it is Save, or Delete when Save is not interactable.
    /// In load mode the first row is focused and also selected, with the buttons as a fallback when
    /// there is no row or the row has no Selectable.
    /// </summary>
    public void OnEnable()
    {
        if (NewSaveName)
        {
            if (SaveButton.interactable)
            {
                SaveButton.Select();
            }
            else
            {
                DeleteButton.Select();
            }
        }
        else
        {
            if (_items != null && _items.Count > 0)
            {
                var t = _items[0];
                var selectable = t.GetComponent<Selectable>();
                if (selectable)
                {
                    selectable.Select();
                    // No sound and no scrolling, because this is an automatic selection on opening
                    // rather than a user click.
                    OnClick(_items[0], false, false);
                }
                else
                {
                    if (SaveButton.interactable)
                    {
                        SaveButton.Select();
                    }
                    else
                    {
                        DeleteButton.Select();
                    }
                }
            }
            else
            {
                if (SaveButton.interactable)
                {
                    SaveButton.Select();
                }
                else
                {
                    DeleteButton.Select();
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds the whole list. The order matters: rows and the name field are registered first,
    /// then Delete; navigation is built only once every row exists, and the menu is pushed last, so
    /// each call adds another entry to MenuManager's stack.
    /// </summary>
    internal void Initialize(string[] saveNames)
    {
        Selected = null;

        if (_items == null)
            _items = new List<SaveSelect>();
        else
            _items.Clear();

        SelectableMenu.Clear();

        // Destroy is deferred until the end of the frame, so old rows still exist briefly, but
        // _items already holds only the new ones.
        foreach (Transform t in transform)
        {
            Destroy(t.gameObject);
        }

        // Height of one row, taken from the prefab, used below to size the scroll content.
        float itemHeight = ItemPrefab.GetComponent<RectTransform>().rect.height;

        for (int i = 0; i < saveNames.Length; ++i)
        {
            var item = Instantiate(ItemPrefab, transform);
            var save = item.GetComponent<SaveSelect>();
            save.Parent = this;
            save.Text.text = saveNames[i];
            _items.Add(save);
            SelectableMenu.Add(save.gameObject, save.GetComponent<Selectable>());
        }

        // Update the save game count
        UpdateSaveGameCount();

        if (NewSaveName)
        {
            SelectableMenu.Add(NewSaveName);

            //put a default save game name in for new saves.
            if (GameData.Instance)
            {
                // Default name is first name + title-cased "Day" token + 1-based day count. For
                // example, first name "Ann" on the third day since the initial time gives
                // "AnnDay3", assuming the token reads "day".
                NewSaveName.text = 
                    GameData.Instance.PlayerCharacter.DisplayFirstName + 
                    CultureInfo.CurrentCulture.TextInfo.ToTitleCase(GameData.GetLocalizedCommonToken("Day"))
                    + (GameData.Instance.CurrentSimulation.CurrentTime.GetTotalDay() - SocialSimulator.Data.FarmTime.InitialTime.GetTotalDay() + 1);

                // Ensure there are no invalid characters in the default save name
                foreach (var invalidChar in Path.GetInvalidFileNameChars())
                {
                    // Removes characters that file names reject. This applies only to the default
                    // name, not to what the player types.
                    if (NewSaveName.text.Contains(invalidChar))
                    {
                        NewSaveName.text = NewSaveName.text.Replace(invalidChar.ToString(), string.Empty);
                    }
                }
            }
        }

        SelectableMenu.Add(DeleteButton);

        // Update the menu navigation
        UpdateNavigation();
        UpdateButtonNavigation();
        // Content height equals row height times the number of rows, e.g. 5 saves of 40 units give
        // 200, so the ScrollRect can scroll over exactly the list.
        GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, itemHeight * saveNames.Length);
        // 1 is the top of the scroll range, so the list opens scrolled to its first row.
        ScrollRect.verticalNormalizedPosition = 1f;

        MenuManager.Instance.Menus.Push(SelectableMenu);
    }

    /// <summary>
    /// The argument is not read; when a counter is assigned, it is simply hidden.
    /// </summary>
    void UpdateSaveGameCount(string newString = "")
    {
        if (SaveCount)
        {
            SaveCount.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Points the buttons' Up navigation at the selected row, or at the first row when nothing is
    /// selected, and gives that row priority in the SelectableMenu.
    /// </summary>
    internal void UpdateButtonNavigation()
    {
        Selectable topElement = null;

        // Select either the selection, or the first item.
        if (Selected != null)
        {
            topElement = Selected.GetComponent<Selectable>();
        }
        else if (_items.Count > 0)
        {
            topElement = _items[0].GetComponent<Selectable>();
        }

        if (topElement != null)
        {
            SelectableMenu.SetPriority(topElement.gameObject);
        }

        if (NewSaveName && NewSaveName.enabled && NewSaveName.interactable)
        {
            // Vertical chain when the name field is usable: rows, then the name field, then Save
            // (or Delete when Save is not interactable). Save and Delete link left/right to each
            // other and go Up to the field.
            NewSaveName.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnDown = SaveButton.interactable ? SaveButton : DeleteButton, selectOnUp = topElement };
            SaveButton.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnRight = DeleteButton, selectOnUp = NewSaveName };
            DeleteButton.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnLeft = SaveButton, selectOnUp = NewSaveName };
        }
        else
        {
            // Without a usable name field, Up from either button jumps straight back to the top
            // row (null when the list is empty).
            SaveButton.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnRight = DeleteButton, selectOnUp = topElement };
            DeleteButton.navigation = new Navigation() { mode = Navigation.Mode.Explicit, selectOnLeft = SaveButton, selectOnUp = topElement };
        }
    }

    /// <summary>
    /// Moves the highlight: clears the previous row's backplate, paints the new one, copies its
    /// name into the name field, and can play a sound and scroll the row into view. It ends by
    /// refreshing button navigation so Up returns to the new selection.
    /// </summary>
    internal void OnClick(SaveSelect saveSelect, bool playSound, bool scrollToItem = true)
    {
        if (Selected != null)
        {
            // The previous row is reset to a transparent plate with no sprite.
            var backplate = Selected.GetComponent<Image>();
            backplate.sprite = null;
            backplate.color = Color.clear;
        }

        Selected = saveSelect;

        var backplate2 = Selected.GetComponent<Image>();
        backplate2.sprite = SelectedBackplate;
        backplate2.color = Color.white;

        // Put the name in the text box, as a default save name
        if (NewSaveName != null)
        {
            // In save mode, clicking a row reuses that row's name for the next save.
            NewSaveName.text = saveSelect.Text.text;
        }

        if (playSound)
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        }
        if (scrollToItem)
        {
            PutSaveSelectInScene(saveSelect);
        }
        UpdateButtonNavigation();
    }

    /// <summary>
    /// Confirms a row, selecting it with sound, then moves focus to Save or, if Save is not
    /// interactable, to Delete.
    /// </summary>
    internal void OnSubmit(SaveSelect saveSelect)
    {
        OnClick(saveSelect, true);

        if (SaveButton.interactable)
        {
            SaveButton.Select();
        }
        else
        {
            DeleteButton.Select();
        }
    }

    /// <summary>
    /// The row argument is not used; cancel from any row closes the whole menu.
    /// </summary>
    internal void OnCancel(SaveSelect saveSelect)
    {
        // Close menu
        MainMenu.SaveLoadClosed();
    }

    /// <summary>
    /// Scrolls the content just enough to bring a row fully inside the viewport. GetWorldCorners
    /// fills bottom-left, top-left, top-right, bottom-right, and only y values are compared.
    /// </summary>
    internal void PutSaveSelectInScene(SaveSelect saveSelect)
    {
        var scrollArea = ScrollRect.GetComponent<RectTransform>();
        Vector3[] scrollCorners = new Vector3[4];
        scrollArea.GetWorldCorners(scrollCorners);

        var target = saveSelect.GetComponent<RectTransform>();
        Vector3[] targetCorners = new Vector3[4];
        target.GetWorldCorners(targetCorners);

        Vector2[] scrollCornersV2 = new Vector2[4];
        for (int i = 0; i < scrollCorners.Length; i++)
            scrollCornersV2[i] = scrollCorners[i];

        bool visible = true;
        bool topVisible = false;
        // A row corner strictly above every viewport corner, or strictly below every one, means
        // the row sticks out. The first such corner decides the direction; a corner exactly on an
        // edge counts as inside.
        for (int i = 0;i < 4; i ++)
        {
            bool allAbove = true, allBelow = true;
            for (int j = 0; j < 4; j ++)
            {
                if (targetCorners[i].y <= scrollCorners[j].y)
                    allAbove = false;
                if (targetCorners[i].y >= scrollCorners[j].y)
                    allBelow = false;
            }

            if (allAbove || allBelow)
            {
                topVisible = allAbove;
                visible = false;
                break;
            }
        }

        if (!visible)
        {
            var rect = GetComponent<RectTransform>();
            Vector2 oldAnchoredPosition = rect.anchoredPosition;

            // The row sticks out at the top: the content is shifted by the gap between its own
            // position and the row's top-left corner, both taken in ScrollRect space.
            if (topVisible)
            {
                GetComponent<RectTransform>().anchoredPosition =
                    ScrollRect.transform.InverseTransformPoint(this.transform.position) -
                    ScrollRect.transform.InverseTransformPoint(targetCorners[1]);
            }
            else
            {
                // The row sticks out at the bottom: the content position is first lowered by the
                // viewport height (top-left minus bottom-left corner), then the row's bottom-left
                // corner is used, so the row's bottom lines up with the viewport's bottom.
                GetComponent<RectTransform>().anchoredPosition =
                    ScrollRect.transform.InverseTransformPoint(this.transform.position - (scrollCorners[1] - scrollCorners[0])) -
                    ScrollRect.transform.InverseTransformPoint(targetCorners[0]);
            }

            // Restores x so that only vertical scrolling happens.
            rect.anchoredPosition = new Vector2(oldAnchoredPosition.x, rect.anchoredPosition.y);
        }
    }

    /// <summary>
    /// Ignored while a fade-out is running or when the name is empty. Otherwise it saves under the
    /// typed name and closes the menu.
    /// </summary>
    public void OnSaveClicked()
    {
        if (!GameFade.Instance.FadeOut)
        {
            if (!string.IsNullOrEmpty(NewSaveName.text))
            {
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SAVE_SUCCESS);

                FindObjectOfType<GameData>().SaveGame(NewSaveName.text);
                MainMenu.SaveClosed();
            }
        }
    }
    /// <summary>
    /// Loads the selected save behind a fade. It does nothing while a fade-out is already running
    /// or when no row is selected.
    /// </summary>
    public void OnLoadClicked()
    {
        if (!GameFade.Instance.FadeOut)
        {
            if (Selected != null)
            {
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

                // The callback is set before FadeOut is raised, so it is already in place when the
                // fade completes. It reads the Selected field at the time it runs.
                GameFade.Instance.OnFadeOut = () =>
                {
                    FarmSceneManager.LoadGame(Selected);
                };
                GameFade.Instance.FadeOut = true;
            }
        }
    }

    /// <summary>
    /// Deletes the save named by the selected row, removes the row from both the menu and the list,
    /// rebuilds navigation, then selects a neighbour without sound.
    /// </summary>
    public void OnDeleteClicked()
    {
        if (!GameFade.Instance.FadeOut)
        {
            if (Selected != null)
            {
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

                GameData.DeleteSave(Selected.Text.text);

                SelectableMenu.Remove(Selected.gameObject);
                Destroy(Selected.gameObject);
                // The index is captured before removal so the neighbour can be found afterwards.
                int index = _items.IndexOf(Selected);
                _items.Remove(Selected);

                UpdateNavigation();
                UpdateButtonNavigation();

                if (_items.Count > 0)
                {
                    // Selects the row that moved into the deleted slot, or the new last row.
                    // Example: with 3 rows, deleting index 2 gives Min(2, 1) = 1; deleting index 0
                    // selects the former second row.
                    OnClick(_items[Math.Min(index, _items.Count - 1)], false);
                }

                UpdateSaveGameCount();
            }
        }
    }

    /// <summary>
    /// Links the rows into a vertical chain: each row goes Up to the previous one and Down to the
    /// next. The last row goes Down to the name field if it is usable, else to Save, else to
    /// Delete. For rows A, B, C: A has Up none and Down B; C has Up B and Down the field.
    /// </summary>
    public void UpdateNavigation()
    {
        Selectable last = null;
        for (int i = 0; i < _items.Count; i++)
        {
            var selectable = _items[i].GetComponent<Selectable>();
            if (last != null)
            {
                // Navigation is a struct, so the previous row gets a new value that keeps its Up
                // link and adds Down to this row.
                last.navigation = new Navigation()
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnUp = last.navigation.selectOnUp,
                    selectOnDown = selectable
                };
            }

            selectable.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = last,
                // Drops down into an interactable new save game name.
                selectOnDown = NewSaveName && NewSaveName.enabled && NewSaveName.interactable ? NewSaveName : (SaveButton.interactable ? SaveButton as Selectable : DeleteButton)
            };

            last = selectable;
        }

        // Save is in the SelectableMenu only while it is interactable; otherwise it is taken out.
        if (SaveButton.interactable)
        {
            SelectableMenu.Add(SaveButton);
        }
        else
        {
            SelectableMenu.Remove(SaveButton);
        }
    }

    /// <summary>
    /// Plays the select sound, then closes the save/load menu.
    /// </summary>
    public void CloseButtonClicked()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

        MainMenu.SaveLoadClosed();
    }

    void Update()
    {

    }
}
