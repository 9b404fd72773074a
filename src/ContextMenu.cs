/*
 * Opens a vertical popup of buttons at a screen position, one per name, with onClick[i] as the
 * listener of button i. The two lists are matched by index, so onClick needs at least as many
 * entries as ButtonNames. CreateContextMenu clears the parent, turns the screen point into a world
 * point on the UI canvas and stacks the buttons downward from there. A button that would pass the
 * right screen edge moves left by one width, and if the last button sits too low every button is
 * lifted. Clear removes earlier buttons, and MouseInButton tests the mouse against the buttons'
 * rects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;
using FMODUnity;
using SocialSimulator.Data;

public class ContextMenu : MonoBehaviour
{
    public RectTransform ContextMenuParent;
    public GameObject contextButton;
    public float Spacing;

    private bool mouseDownHit;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void CreateContextMenu(Vector2 position, List<string> ButtonNames, List<UnityEngine.Events.UnityAction> onClick)
    {
        ContextMenuParent.gameObject.SetActive(true);
        Clear();
        if(RectTransformUtility.ScreenPointToWorldPointInRectangle(GameData.Instance.UICanvas.transform as RectTransform, position, GameData.Instance.UICamera, out var wpos))
        {
            ContextMenuParent.position = wpos;
        }
        else
        {
            // If the conversion fails, the raw screen point is used as the position.
            ContextMenuParent.position = position;
        }
        float totHeight = 0;
        Vector2 size = Vector2.zero;
        float lY = 0;
        List<Button> buttons = new List<Button>();

        for(int i = 0;i < ButtonNames.Count;++i)
        {
            

            var b = Instantiate(contextButton, ContextMenuParent);

            b.GetComponentInChildren<TextMeshProUGUI>().text = ButtonNames[i];
            
            // The size comes from the prefab once, on the first button.
            if(size == Vector2.zero)
            {
                size = (contextButton.transform as RectTransform).sizeDelta;
            }

            // The x offset of half a width puts the menu's left edge at the click. Example: size
            // (200, 40) and Spacing 4 give button 0 at y -20 and button 1 at y -64.
            b.transform.localPosition = new Vector3(size.x / 2, -size.y / 2 + totHeight, 0);
            totHeight -= size.y + Spacing;

            b.GetComponent<Button>().onClick.AddListener(onClick[i]);
            buttons.Add(b.GetComponent<Button>());

            var screenPoint = RectTransformUtility.WorldToScreenPoint(GameData.Instance.UICamera, b.transform.position);
            if(screenPoint.x + size.x / 2 > Screen.width)
            {
                screenPoint.x -= size.x;

                if(RectTransformUtility.ScreenPointToWorldPointInRectangle(GameData.Instance.UICanvas.transform as RectTransform, screenPoint, GameData.Instance.UICamera, out var wp))
                {
                    b.transform.position = wp;
                }
            }
            // Ends as the screen y of the last button's centre.
            lY = screenPoint.y;
        }

        // Example: height 40 and lY 5 give a shift of 25, moving the last centre to y 30, so its
        // bottom edge is 10 pixels above the screen bottom.
        if(lY < size.y / 2 + 10)
        {
            foreach(RectTransform t in ContextMenuParent.transform)
            {
                var screenPoint = RectTransformUtility.WorldToScreenPoint(GameData.Instance.UICamera, t.position);
                screenPoint.y -= (lY - size.y / 2 - 10);
                if(RectTransformUtility.ScreenPointToWorldPointInRectangle(GameData.Instance.UICanvas.transform as RectTransform, screenPoint, GameData.Instance.UICamera, out var wp))
                {
                    t.position = wp;
                }
            }
        }
        // With a gamepad, as a dropdown's open list: each entry leads up and down to its
        // neighbours, the menu on top keeps the pad's selection among the entries, and the first
        // is selected for A to choose.
        if (GameInputManager.GamepadActive)
        {
            // Needs at least one name when a gamepad is active, since buttons[0] is read.
            SelectableMenu menu = buttons[0].gameObject.AddComponent<SelectableMenu>();
            for (int i = 0; i < buttons.Count; i++)
            {
                buttons[i].navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnUp = i > 0 ? buttons[i - 1] : null,
                    selectOnDown = i + 1 < buttons.Count ? buttons[i + 1] : null
                };
                menu.Add(buttons[i]);
            }
            MenuManager.RegisterMenu(menu);
            buttons[0].Select();
        }
    }

    public void Clear()
    {
        // Enumerating a Transform yields its children as object, hence the cast.
        foreach(var child in ContextMenuParent.transform)
        {
            Destroy(((Transform)child).gameObject);
        }
    }

    private bool MouseInButton()
    {
        foreach(RectTransform child in ContextMenuParent)
        {
            RectTransformUtility.ScreenPointToLocalPointInRectangle(child, Mouse.current.position.ReadValue(), null, out var localPoint);

            // True only when the point lies strictly inside a button's rect.
            if(localPoint.x > child.rect.x)
            {
                if(localPoint.y > child.rect.y)
                {
                    if(localPoint.x < child.rect.x + child.rect.width)
                    {
                        if(localPoint.y < child.rect.y + child.rect.height)
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }
}
