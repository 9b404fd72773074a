/*
 * Fills the base selectable menu from an inspector list once in Awake, and registers it with
 * MenuManager on every enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleSelectableMenu : SelectableMenu
{
    public Selectable[] Selectables;

    private void Awake()
    {
        foreach (Selectable selectable in Selectables)
        {
            Add(selectable);
        }
    }

    void OnEnable()
    {
        MenuManager.RegisterMenu(this);
    }
}
