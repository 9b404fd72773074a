/*
 * Offers a list of items in a fixed grid of chooser boxes and reports the choice through a
 * callback. OpenWithItems fills the boxes in order, clears the rest and stores the callback. A box
 * click leads to OnItemClicked, and the close button calls Close, which passes null. When a dyes
 * list was given, the callback receives a new StaticItem of the chosen box's ink instead of the
 * item itself.
 */
using System;
using System.Collections.Generic;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ItemChooserPopup : MonoBehaviour
{
    public Button CloseButton;

    public Action<StaticItem> CallBack;

    public ItemChooserBox[] Boxes;

    public SelectableMenu Menu;

    /// <summary>
    /// Set by OpenWithItems whenever a dyes list is passed, even an empty one.
    /// </summary>
    private bool _returnInk;

    void Start()
    {
        CloseButton.onClick.AddListener(Close);
    }

    private void Awake()
    {
        for (int i = 0; i < Boxes.Length; i++)
        {
            // Boxes form rows of ten: left and right step one index, which runs across row ends,
            // and up and down step ten. Box 12 links left to 11, right to 13, up to 2, and down to
            // 22 if that box exists.
            Boxes[i].ThisButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = i > 0 ? Boxes[i - 1].ThisButton : null,
                selectOnRight = i + 1 < Boxes.Length ? Boxes[i + 1].ThisButton : null,
                selectOnDown = i + 10 < Boxes.Length ? Boxes[i + 10].ThisButton : null,
                selectOnUp = i >= 10 ? Boxes[i - 10].ThisButton : null
            };
            if (Menu)
            {
                Menu.Add(Boxes[i].ThisButton);
            }
        }
    }

    private void OnEnable()
    {
        // Registered again on each enable, so every opening makes the menu known to MenuManager.
        MenuManager.RegisterMenu(Menu);
    }

    void Update()
    {

    }

    public void OpenWithItems(List<StaticItem> baseItems, Action<StaticItem> newCallback, List<BaseItem> dyes = null, List<int> values = null, bool showQuality = false)
    {
        _returnInk = dyes != null;
        gameObject.SetActive(true);
        int i = 0;
        // Items past the number of boxes are not shown.
        while (i < baseItems.Count && i < Boxes.Length)
        {
            Boxes[i].ShowQuality = showQuality;
            Boxes[i].StaticItem = baseItems[i];
            BaseItem ink = null;
            // A Dye status takes priority: its id is looked up in AllItemsById. Otherwise the box
            // takes the dyes entry at the same index, which is how the first, statusless entry
            // gets its ink.
            if (baseItems[i].Status != null && baseItems[i].Status.ContainsKey("Dye"))
            {
                ink = BaseItem.AllItemsById[baseItems[i].Status["Dye"]];
            }
            else if (dyes != null && i < dyes.Count)
            {
                ink = dyes[i];
            }
            Boxes[i].Ink = ink;
            // A box gets a coin value only when the list covers its index; otherwise its value is
            // cleared.
            if (values != null && i < values.Count)
            {
                Boxes[i].CoinValue = values[i];
            }
            else
            {
                Boxes[i].CoinValue = null;
            }
            Boxes[i].UpdateCoinLabel();
            Boxes[i].Update();
            i++;
        }
        // Leftover boxes are emptied and redrawn so nothing from the previous opening remains.
        while (i < Boxes.Length)
        {
            Boxes[i].StaticItem = null;
            Boxes[i].Ink = null;
            Boxes[i].BarBackground.SetActive(false);
            Boxes[i].CoinValue = null;
            Boxes[i].UpdateCoinLabel();
            Boxes[i].Update();
            i++;
        }
        CallBack = newCallback;
    }

    public void Close()
    {
        gameObject.SetActive(false);
        // Needs a callback from an earlier OpenWithItems; passing null signals that nothing was
        // chosen.
        CallBack(null);
    }

    internal void OnItemClicked(StaticItem baseItem, BaseItem ink)
    {
        gameObject.SetActive(false);
        if (!_returnInk)
        {
            CallBack(baseItem);
        }
        else
        {
            // A box with no ink returns null, which the caller treats like closing the popup.
            CallBack(ink == null ? null : new StaticItem(ink));
        }
    }
}
