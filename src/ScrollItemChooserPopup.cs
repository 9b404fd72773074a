/*
 * Shows a chooser popup that lays items out in rows of nine boxes, with a tag dropdown to filter
 * them and quality buttons for items tagged Variable. OpenWithItems gathers the tags, resets the
 * filter and wraps the caller's callback. FilterItems narrows the list to the chosen tag, and
 * UpdateToItems resizes the extra rows so Boxes matches the item count before filling them. Update
 * polls the dropdown each frame and refilters when its value changes.
 */
using SocialSimulator.Data;
using System.Collections.Generic;
using System.Linq;

using TMPro;

using UnityEngine.UI;

public class ScrollItemChooserPopup : ItemChooserPopup
{
    public TMP_InputField2 Field;
    public TMP_Dropdown Dropdown;
    public UnityEngine.GameObject Row;
    public UnityEngine.RectTransform Content;
    public UnityEngine.GameObject[] ExtraRows;
    public float baseHeight = 300;
    public float heightPerRow = 130;
    public UnityEngine.GameObject Items;

    public UnityEngine.UI.Button[] QualityButtons;

    private List<StaticItem> _baseItems;
    private List<string> _tags;
    /// <summary>
    /// Holds the index of the last quality button clicked, which is written as Quality on Variable
    /// items.
    /// </summary>
    private int _quality;
    private int _oldValue;

    public void OpenWithItems(List<StaticItem> baseItems, System.Action<StaticItem> newCallback)
    {
        _baseItems = baseItems;
        _tags = new List<string>();
        foreach (StaticItem item in baseItems)
        {
            foreach (string tag in item.BaseItem.Tags)
            {
                // Tags are kept once each, in first-seen order. None is then inserted at index 0,
                // so dropdown index k names _tags[k] and 0 means no filter.
                if (!_tags.Contains(tag))
                {
                    _tags.Add(tag);
                }
            }
        }

        _tags.Insert(0, "None");
        Dropdown.value = 0;
        Dropdown.options = _tags.Select(tag => new TMP_Dropdown.OptionData(tag)).ToList();
        FilterItems();
        gameObject.SetActive(true);

        CallBack = (staticItem) =>
        {
            StaticItem si = staticItem;
            // Variable items are rebuilt from their base stats with Quality set to the chosen
            // button index, so the passed item's own stats are not carried over. Other items and
            // null pass through unchanged.
            if (staticItem != null && staticItem.BaseItem.Tags.Contains("Variable"))
            {
                Dictionary<string, long> newDict = new Dictionary<string, long>(staticItem.BaseItem.BaseStats);
                newDict["Quality"] = _quality;
                si = new StaticItem(staticItem.BaseItem, newDict);
            }
            newCallback(si);
        };

        for (int i = 0; i < QualityButtons.Length; i++)
        {
            // Copying the loop index into a local gives each listener its own value rather than
            // the final i.
            int quality = i;
            QualityButtons[i].onClick.AddListener(() => _quality = quality);
        }
    }

    public void FilterItems()
    {
        List<StaticItem> filteredItems = _baseItems;
        if (Dropdown.value != 0)
        {
            filteredItems = new List<StaticItem>();
            foreach (StaticItem item in _baseItems)
            {
                if (item.BaseItem.Tags.Contains(_tags[Dropdown.value]))
                {
                    filteredItems.Add(item);
                }
            }
        }
        UpdateToItems(filteredItems);
    }

    public void UpdateToItems(List<StaticItem> baseItems, List<BaseItem> dyes = null)
    {
        // Counts the rows beyond the first, which already holds nine boxes. For example, 20 items
        // give (20 − 1) / 9 = 2 extra rows and 27 boxes. 0 items give 0 because integer division
        // truncates toward zero.
        int rows = (baseItems.Count - 1) / 9;
        // Update row size.
        if (ExtraRows.Length != rows)
        {
            // Inside the outer check, this is true only when rows must be added.
            if (ExtraRows.Length < rows + 1)
            {
                ItemChooserBox[] oldBoxes = Boxes;
                Boxes = new ItemChooserBox[(rows + 1) * 9];
                for (int i = 0; i < oldBoxes.Length; i++)
                {
                    Boxes[i] = oldBoxes[i];
                }

                UnityEngine.RectTransform existingRow = Row.GetComponent<UnityEngine.RectTransform>();

                UnityEngine.GameObject[] oldRows = ExtraRows;
                ExtraRows = new UnityEngine.GameObject[rows];
                for (int i = 0; i < oldRows.Length; i++)
                {
                    ExtraRows[i] = oldRows[i];
                }
                for (int i = oldRows.Length; i < ExtraRows.Length; i++)
                {
                    UnityEngine.GameObject newRowI = UnityEngine.Object.Instantiate(Row, Items.transform);
                    ExtraRows[i] = newRowI;
                    UnityEngine.RectTransform t = ExtraRows[i].GetComponent<UnityEngine.RectTransform>();

                    // Regather row children.
                    int cJ = 0;
                    ItemChooserBox[] boxes = newRowI.GetComponentsInChildren<ItemChooserBox>();
                    foreach (ItemChooserBox btn in boxes)
                    {
                        // Boxes of extra row i fill indices from (i + 1) * 9 onward, since the
                        // first nine belong to the original Row.
                        Boxes[(i + 1) * 9 + cJ] = btn;
                        cJ++;
                    }
                }
            }
            else
            {
                // Shrinking destroys the surplus rows and keeps only the first (rows + 1) * 9
                // boxes.
                for (int i = rows; i < ExtraRows.Length; i++)
                {
                    UnityEngine.Object.Destroy(ExtraRows[i]);
                }

                UnityEngine.GameObject[] oldRows = ExtraRows;
                ExtraRows = new UnityEngine.GameObject[rows];
                for (int i = 0; i < ExtraRows.Length; i++)
                {
                    ExtraRows[i] = oldRows[i];
                }

                ItemChooserBox[] oldBoxes = Boxes;
                Boxes = new ItemChooserBox[(rows + 1) * 9];
                for (int i = 0; i < Boxes.Length; i++)
                {
                    Boxes[i] = oldBoxes[i];
                }
            }
        }

        // Update row contents.
        int c = 0;
        while (c < baseItems.Count && c < Boxes.Length)
        {
            Boxes[c].StaticItem = baseItems[c];
            int buyPrice = Shop.BuyPrice(new ItemOrAnimal(baseItems[c]));
            // The coin label is updated for every item. A non-positive price is stored as zero.
            Boxes[c].CoinValue = System.Math.Max(buyPrice, 0);
            Boxes[c].UpdateCoinLabel();
            BaseItem dye = null;
            // dyes is matched to items by index, and items beyond its length get no ink.
            if (dyes != null && c < dyes.Count)
            {
                dye = dyes[c];
            }
            Boxes[c].Ink = dye;
            ((AbstractItemBox)Boxes[c]).Update();
            c++;
        }

        // Update extra scroll spaces.
        while (c < Boxes.Length)
        {
            // Boxes past the last item are cleared, so items from a previous filter do not remain.
            Boxes[c].StaticItem = null;
            Boxes[c].Ink = null;
            ((AbstractItemBox)Boxes[c]).Update();
            c++;
        }
    }

    public void Update()
    {
        if (_baseItems != null && Dropdown.value != _oldValue)
        {
            FilterItems();
            // Stores the value just handled, so FilterItems runs once per change.
            _oldValue = Dropdown.value;
        }
    }
}
