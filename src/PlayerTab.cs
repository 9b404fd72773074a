/*
 * Builds explicit gamepad navigation for the player tab. Awake wires the clothing column, lantern
 * buttons and collection book once. Update polls the two skill columns each frame, and whenever a
 * button's interactable state changes, UpdateSkills relinks the interactable skills and points the
 * clothing column and collection book right at the first one. The gathered selectables are added
 * to the parent TabbedMenu's Menu while the tab is enabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlayerTab : MonoBehaviour
{
    public TabbedMenu Parent;
    public Button[] ClothingColumn;
    public Button Lantern;
    public Button LanternSub;
    public Button CollectionBook;
    public Button[] SkillsOne;
    public Button[] SkillsTwo;
    /// <summary>
    /// Last seen interactable state of each skill button, with one array per column allocated on
    /// the first Update.
    /// </summary>
    bool[][] Enabled = new bool[2][];
    private List<Selectable> _selectables = new List<Selectable>();
    // Start is called before the first frame update
    void Start()
    {

    }

    void Awake()
    {
        // The clothing column chains downward from TabButtons[1] and ends at Lantern. After the
        // loop, up holds the last clothing button, which Lantern and CollectionBook use as their
        // up target.
        Selectable up = Parent.TabButtons[1];
        for (int i = 0; i < ClothingColumn.Length; i++)
        {
            ClothingColumn[i].navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = up,
                selectOnDown = i + 1 < ClothingColumn.Length ? ClothingColumn[i + 1] : Lantern
            };
            _selectables.Add(ClothingColumn[i]);
            up = ClothingColumn[i];
        }
        _selectables.Add(Lantern);
        Lantern.navigation = new Navigation
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = up,
            selectOnDown = LanternSub,
            selectOnRight = CollectionBook
        };
        _selectables.Add(LanternSub);
        LanternSub.navigation = new Navigation
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = Lantern,
            selectOnLeft = Lantern,
            selectOnRight = CollectionBook
        };
        _selectables.Add(CollectionBook);
        CollectionBook.navigation = new Navigation
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = up,
            selectOnLeft = Lantern,
        };
        // Calling Update here builds the skill navigation at once instead of waiting for the first
        // frame.
        Update();
        Parent.SetDownSelectable(ClothingColumn[0]);
    }

    void OnEnable()
    {
        //Gets added to the parent list.
        foreach (Selectable selectable in _selectables)
        {
            Parent.Menu.Add(selectable);
        }
    }

    void OnDisable()
    {
        foreach (Selectable selectable in _selectables)
        {
            Parent.Menu.Remove(selectable);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Enabled starts all false, so the first call relinks only if some skill button is already
        // interactable.
        bool reset = false;
        Button[][] columns = { SkillsOne, SkillsTwo };
        for (int i = 0; i < 2; i++)
        {
            if (Enabled[i] == null)
            {
                Enabled[i] = new bool[columns[i].Length];
            }
            for (int j = 0; j < Enabled[i].Length; j++)
            {
                if (columns[i][j].interactable != Enabled[i][j])
                {
                    Enabled[i][j] = columns[i][j].interactable;
                    reset = true;
                }
            }
        }
        if (reset)
        {
            UpdateSkills();
        }
    }

    private void UpdateSkills()
    {
        Button first = null;
        Button[][] columns = { SkillsOne, SkillsTwo };
        for (int i = 0; i < columns.Length; i++)
        {
            Button up = Parent.TabButtons[1];
            for (int j = 0; j < columns[i].Length; j++)
            {
                if (columns[i][j].interactable)
                {
                    // A button that becomes interactable is registered once; the Contains check
                    // keeps it from being added to both lists again.
                    if (!_selectables.Contains(columns[i][j]))
                    {
                        _selectables.Add(columns[i][j]);
                        Parent.Menu.Add(columns[i][j]);
                    }
                    if (first == null)
                    {
                        first = columns[i][j];
                    }
                    // Down goes to the next interactable button in the same column, skipping
                    // disabled ones. With rows 0 and 2 interactable, row 0's down target is row 2
                    // and row 2's up target is row 0.
                    Button down = null;
                    for (int k = j + 1; k < columns[i].Length; k++)
                    {
                        if (columns[i][k].interactable)
                        {
                            down = columns[i][k];
                            break;
                        }
                    }
                    columns[i][j].navigation = new Navigation
                    {
                        mode = Navigation.Mode.Explicit,
                        selectOnDown = down,
                        selectOnLeft = i == 0 ? ClothingColumn[0] : columns[i - 1][j],
                        selectOnRight = i == 0 ? columns[i + 1][j] : null,
                        selectOnUp = up
                    };
                    up = columns[i][j];
                }
            }
        }


        // first is the topmost interactable button of SkillsOne, or of SkillsTwo when none in
        // SkillsOne is interactable, and null when none in either is.
        SetFirstRightFocus(first);
    }

    private void SetFirstRightFocus(Selectable selectable)
    {
        foreach (Button button in ClothingColumn)
        {
            // Navigation is assigned as a whole, so the other directions are copied from the
            // current value to keep what Awake set.
            button.navigation = new Navigation
            {
                mode = Navigation.Mode.Explicit,
                selectOnDown = button.navigation.selectOnDown,
                selectOnLeft = button.navigation.selectOnLeft,
                selectOnRight = selectable,
                selectOnUp = button.navigation.selectOnUp
            };
        }
        CollectionBook.navigation = new Navigation
        {
            mode = Navigation.Mode.Explicit,
            selectOnDown = CollectionBook.navigation.selectOnDown,
            selectOnLeft = CollectionBook.navigation.selectOnLeft,
            selectOnRight = selectable,
            selectOnUp = CollectionBook.navigation.selectOnUp
        };
    }
}
