/*
 * Keeps gamepad focus on this menu's own selectables, held in a priority list and a map from
 * object to Selectable. When the gamepad is active and the current selection is missing, not a
 * member, inactive or not interactable, UpdateIfTop restores the last selected member. Failing
 * that, it selects the first usable member in priority order, then remembers whatever ends up
 * selected.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectableMenu : MonoBehaviour
{
    private List<GameObject> SelectablePriority = new List<GameObject>();
    private Dictionary<GameObject, Selectable> Selectables = new Dictionary<GameObject, Selectable>();
    private GameObject LastSelected;

    private void Start()
    {
    }

    public void Add(Selectable selectable)
    {
        Add(selectable.gameObject, selectable);
    }

    public void Add(GameObject gO, Selectable selectable)
    {
        // A repeated object is ignored, keeping its priority position and its first Selectable.
        if (!SelectablePriority.Contains(gO))
        {
            SelectablePriority.Add(gO);
            Selectables[gO] = selectable;
        }
    }

    public void Remove(Selectable selectable)
    {
        SelectablePriority.Remove(selectable.gameObject);
        Selectables.Remove(selectable.gameObject);
    }

    public void Remove(GameObject gO)
    {
        SelectablePriority.Remove(gO);
        Selectables.Remove(gO);
    }

    public void Clear()
    {
        SelectablePriority.Clear();
        Selectables.Clear();
    }

    public void SetPriority(GameObject gO)
    {
        SelectablePriority.Remove(gO);
        // Moves the object to the front, so FocusFirst and the fallback scan in UpdateIfTop try it
        // first.
        SelectablePriority.Insert(0, gO);
    }

    public bool Contains(GameObject gO)
    {
        return SelectablePriority.Contains(gO);
    }

    public bool Contains(Selectable gO)
    {
        return SelectablePriority.Contains(gO.gameObject);
    }

    public Selectable Get(GameObject gO)
    {
        if (Selectables.ContainsKey(gO))
        {
            return Selectables[gO];
        }
        return null;
    }

    public void UpdateIfTop()
    {
        if (GameInputManager.GamepadActive)
        {
            if (!EventSystem.current.currentSelectedGameObject || !Selectables.ContainsKey(EventSystem.current.currentSelectedGameObject) || !Selectables[EventSystem.current.currentSelectedGameObject].isActiveAndEnabled || !Selectables[EventSystem.current.currentSelectedGameObject].interactable)
            {
                if (LastSelected && Selectables.ContainsKey(LastSelected) && Selectables[LastSelected].isActiveAndEnabled && Selectables[LastSelected].interactable)
                {
                    Selectables[LastSelected].Select();
                }
                else
                {
                    foreach (GameObject go in SelectablePriority)
                    {
                        if (Selectables[go] && Selectables[go].isActiveAndEnabled && Selectables[go].interactable)
                        {
                            Selectables[go].Select();
                            break;
                        }
                    }
                }
            }

            if (EventSystem.current.currentSelectedGameObject)
            {
                // This is recorded even when the selection is not a member; the ContainsKey check
                // above restores only members.
                LastSelected = EventSystem.current.currentSelectedGameObject;
            }
        }
    }

    internal void FocusFirst()
    {
        // Selects the top entry without checking that it is active or interactable; a destroyed
        // object converts to false and is skipped.
        if (SelectablePriority.Count > 0 && SelectablePriority[0])
        {
            Selectables[SelectablePriority[0]].Select();
        }
    }
}
