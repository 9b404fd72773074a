/*
 * Keeps a stack of popups for collected items, newest at index 0, each built from ItemPrefab under
 * this transform. AddItem either merges the item into a matching popup and carries over its
 * quantity, or pushes a new one, shifting the older popups down and dropping the oldest past Max.
 * Update ages the popups in seconds, destroys those older than PopupLife, and shifts the whole
 * stack by Translate.y while the fishing day UI is active.
 */
using FMODUnity;
using SocialSimulator.Data;
using System.Linq;
using UnityEngine;

/// <summary>
/// One popup entry: its instance, its age in seconds, the item it shows and its accumulated
/// quantity.
/// </summary>
internal class ItemData {
    public GameObject GameObject;
    public float TimeSinceCreation;
    public StaticItem Item;
    public int Quantity;
}

/// <summary>
/// handles the displayed popup upon item collection
/// </summary>
public class ItemDropOverlay : MonoBehaviour
{
    public GameObject ItemPrefab;
    public float PopupLife;
    public Vector2 Translate;
    /// <summary>
    /// Maximum number of popups kept; the oldest is destroyed when a new one would exceed it.
    /// </summary>
    public int Max;

    public FishingDayUI FishingDayUI;

    /// <summary>
    /// Ordered newest first; AddItem always writes the new popup to slot 0.
    /// </summary>
    private ItemData[] ItemData;
    private Vector3 _originalPosition;
    private bool _isOffset; 

    void Start()
    {
        ItemData = new ItemData[0];
        _originalPosition = this.transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        // Ageing pauses while the item info hover is shown, so popups do not expire under it.
        if (GameData.Instance != null && !GameData.Instance.ItemInfoHover.isActiveAndEnabled)
        {
            /*Update Time*/
            var count = 0;
            // Two passes: first count expired entries to size the new array, then destroy them and
            // copy the rest in order; three popups with one expired give an array of two.
            for (int i = 0; i < ItemData.Length; i++)
            {
                ItemData[i].TimeSinceCreation += Time.deltaTime;
                if (ItemData[i].TimeSinceCreation > PopupLife) {
                    count++;
                }
                
            }
            var index = 0;
            var newArr = new ItemData[ItemData.Length - count];
            for (int i = 0; i < this.ItemData.Length; i++) {
                if (ItemData[i].TimeSinceCreation > PopupLife)
                {
                    Destroy(ItemData[i].GameObject);
                }
                else
                {
                    newArr[index] = ItemData[i];
                    index++;
                }
            }
            ItemData = newArr;
        }

        /*if we need to move the item bar, do so*/
        if (FishingDayUI.ToActivate.activeInHierarchy)
        {
            // The _isOffset flag applies the shift once and restores the saved start position
            // once, instead of adding the offset every frame.
            if (!_isOffset)
            {
                transform.position = _originalPosition + new Vector3(0, Translate.y) * transform.lossyScale.y;
                _isOffset = true;
            }
        }
        else
        {
            if (_isOffset)
            {
                transform.position = _originalPosition;
                _isOffset = false;
            }
        }
    }

    /// <summary>
    /// Two items merge only when both items and their BaseItem are non-null and share the same
    /// BaseItem; a Variable tag also requires equal Quality on both, and an Individual tag never
    /// merges.
    /// </summary>
    private bool CompareItems(StaticItem item0, StaticItem item1) {
        if(item0 == null || item1 == null) {
            return false;
        }

        if(item0.BaseItem == null || item1.BaseItem == null) {
            return false;
        }

        if(item0.BaseItem != item1.BaseItem) {
            return false;
        }

        if(item0.BaseItem.Tags != null) {
            if (item0.BaseItem.Tags != null && item0.BaseItem.Tags.Contains("Variable"))
            {
                if (!item0.Status.ContainsKey("Quality") || !item1.Status.ContainsKey("Quality"))
                {
                    return false;
                }
                if (item0.Status["Quality"] != item1.Status["Quality"])
                {
                    return false;
                }
            }
            if (item0.BaseItem.Tags.Contains("Individual"))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// public accessible method to add an item
    /// </summary>
    /// <param name="item"></param>
    /// <param name="quantity"></param>
    public void AddItem(StaticItem item, int quantity)
    {
        int index = -1;
        for(int i = 0; i < ItemData.Length; i++) {
            if (CompareItems(ItemData[i].Item, item)) {
                index = i;
                break;
            }
        }

        int oldQuantity = 0;
        ItemData[] newArr;
        if (index != -1)
        {
            /*Remove this object*/
            newArr = new ItemData[ItemData.Length];
            // Slot 0 is left for the new popup. Only entries newer than the match move down one
            // row (1.25 × rect height × scale), while older ones keep their slot and position;
            // with A, B, C and B matching, A moves to slot 1 and down, B is destroyed and C stays.
            var index1 = 1;
            var shouldTranslate = true;
            for (int i = 0; i < ItemData.Length; i++)
            {
                if (CompareItems(ItemData[i].Item, item))
                {
                    oldQuantity = ItemData[i].Quantity;
                    Destroy(ItemData[i].GameObject);
                    shouldTranslate = false;
                }
                else
                {
                    newArr[index1] = ItemData[i];
                    if (shouldTranslate)
                    {
                        var trans = newArr[index1].GameObject.transform as RectTransform;
                        newArr[index1].GameObject.transform.position += new Vector3(0.0f, trans.rect.height * -1.25f * trans.lossyScale.y);
                    }
                    index1++;
                }
            }
        }
        else {

            // The array grows by one up to Max; at Max the last entry is not copied and is
            // destroyed below, and each copied entry moves down one row.
            int newSize = ItemData.Length + 1 > Max ? Max : ItemData.Length + 1;
            newArr = new ItemData[newSize];
            for(int i = 1; i < newSize; i++) {
                newArr[i] = ItemData[i - 1];
                var trans = newArr[i].GameObject.transform as RectTransform;
                newArr[i].GameObject.transform.position += new Vector3(0.0f, trans.rect.height * -1.25f * trans.lossyScale.y);
            }

            if (ItemData.Length + 1 > Max) {
                Destroy(ItemData[newArr.Length - 1].GameObject);
            }
        }

        var gameObject = Instantiate(ItemPrefab, transform);
        var itemDrop = gameObject.GetComponent<ItemDropBox>();
        itemDrop.StaticItem = item;
        // A merged popup shows the sum of the old and new quantities and restarts its age at zero.
        itemDrop.Quantity = quantity + oldQuantity;
        itemDrop.UpdateDrop();
        var data = new ItemData() { Item = item, GameObject = gameObject, TimeSinceCreation = 0, Quantity = quantity + oldQuantity };
        newArr[0] = data;
        ItemData = newArr;
    }
}
