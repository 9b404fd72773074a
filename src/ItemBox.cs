/*
 * Shows one inventory stack and handles clicks on it. InventorySlot and Entity pick the source: -1
 * reads the first carried entry; other values read a slot of the entity's inventory, or of the
 * player's own slots when Entity is null. Each slot is a list of (item, count) tuples. Update does
 * a full redraw of quantity, quality star, durability bar, highlight and drag state only when a
 * cached value differs; otherwise it just recounts the stack and redraws the bar each frame.
 * Clicks go to GameData.ItemBoxClick while the tabbed menu, chest or grange screen is open, and
 * otherwise toggle which of the player's first ten slots is equipped.
 */
using System;
using System.Globalization;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ItemBox : AbstractItemBox
{
    /// <summary>
    /// -1 means the carried stack; other values index the inventory chosen by Entity.
    /// </summary>
    public int InventorySlot;

    public bool DisableDrag;

    private ItemDragHandler _itemDragHandler;
    /// <summary>
    /// Null means the player's InventorySlots; when set, the box reads this entity's Inventory
    /// dictionary by slot key.
    /// </summary>
    public Entity Entity;

    public Color HighlightColor = Color.green;

    /// <summary>
    /// These fields hold what the last full redraw saw; Update compares against them to decide
    /// whether to redraw again.
    /// </summary>
    private int _oldEquipped = -1;
    private BaseItem _oldBar;
    private int _oldQuantity;
    private BaseItem _oldOldBaseItem;
    /// <summary>
    /// False until the first full redraw, which forces that redraw even when every cached value
    /// already matches.
    /// </summary>
    private bool _once;
    /// <summary>
    /// _oldIndividual and _oldDurable let the per-frame path skip counting and bar updates without
    /// reading the item's tags again.
    /// </summary>
    private bool _oldIndividual;
    private bool _oldDurable;
    private StaticItem _oldStaticItem;
    private bool _oldDisableDrag;

    public override BaseItem GetBaseItem()
    {
        // -1 ignores Entity entirely and reads only the first carried entry.
        if (InventorySlot == -1)
        {
            if (GameData.Instance != null
                && GameData.Instance.CarriedItems != null
                && GameData.Instance.CarriedItems.Count > 0)
            {
                return GameData.Instance.CarriedItems[0].Item1.BaseItem;
            }
            return null;
        }
        if (Entity != null)
        {
            // Entity inventories are checked with ContainsKey, so a missing slot key returns null
            // instead of throwing.
            if (GameData.Instance != null
                && Entity.EntityState.Inventory != null
                && Entity.EntityState.Inventory.ContainsKey(InventorySlot)
                && Entity.EntityState.Inventory[InventorySlot].Count > 0
                && Entity.EntityState.Inventory[InventorySlot][0].Item1 != null)
            {
                return Entity.EntityState.Inventory[InventorySlot][0].Item1.BaseItem;
            }
        }
        else
        {
            if (GameData.Instance != null
                && GameData.Instance.InventorySlots[InventorySlot] != null
                && GameData.Instance.InventorySlots[InventorySlot].Count > 0
                && GameData.Instance.InventorySlots[InventorySlot][0].Item1 != null)
            {
                return GameData.Instance.InventorySlots[InventorySlot][0].Item1.BaseItem;
            }
        }
        return null;
    }

    /// <summary>
    /// Unlike GetBaseItem, this picks which entry of a perishable slot to show; the carried slot
    /// and non-perishable slots return the first entry.
    /// </summary>
    public override StaticItem GetStaticItem()
    {
        if (InventorySlot == -1)
        {
            if (GameData.Instance != null
                && GameData.Instance.CarriedItems != null
                && GameData.Instance.CarriedItems.Count > 0)
            {
                return GameData.Instance.CarriedItems[0].Item1;
            }
        }
        else if (Entity != null)
        {
            if (GameData.Instance != null
                && Entity.EntityState.Inventory != null
                && Entity.EntityState.Inventory.ContainsKey(InventorySlot)
                && Entity.EntityState.Inventory[InventorySlot].Count > 0
                && Entity.EntityState.Inventory[InventorySlot][0].Item1 != null)
            {
                if (Entity.EntityState.Inventory[InventorySlot][0].Item1.BaseItem.Tags.Contains("Perishable"))
                {
                    StaticItem displayItem = Entity.EntityState.Inventory[InventorySlot][0].Item1;
                    // Scans the whole slot for entries with the first entry's base item and keeps
                    // the one with the lowest Freshness; with freshness 80, 40 and 60 it returns
                    // the 40 entry. Every such entry must carry a Freshness status, or the indexer
                    // throws.
                    foreach (Tuple<StaticItem, int> entry in Entity.EntityState.Inventory[InventorySlot])
                    {
                        if (entry.Item1.BaseItem == displayItem.BaseItem && entry.Item1.Status["Freshness"] < displayItem.Status["Freshness"])
                        {
                            displayItem = entry.Item1;
                        }
                    }
                    return displayItem;
                }
                else
                {
                    return Entity.EntityState.Inventory[InventorySlot][0].Item1;
                }
            }
        }
        else
        {
            if (GameData.Instance != null
                && GameData.Instance.InventorySlots[InventorySlot] != null
                && GameData.Instance.InventorySlots[InventorySlot].Count > 0
                && GameData.Instance.InventorySlots[InventorySlot][0].Item1 != null)
            {
                if (GameData.Instance.InventorySlots[InventorySlot][0].Item1.BaseItem.Tags.Contains("Perishable"))
                {
                    StaticItem displayItem = GameData.Instance.InventorySlots[InventorySlot][0].Item1;
                    // Same lowest-Freshness search as the entity branch, over the player's own
                    // slot.
                    foreach (Tuple<StaticItem, int> entry in GameData.Instance.InventorySlots[InventorySlot])
                    {
                        if (entry.Item1.BaseItem == displayItem.BaseItem && entry.Item1.Status["Freshness"] < displayItem.Status["Freshness"])
                        {
                            displayItem = entry.Item1;
                        }
                    }
                    return displayItem;
                }
                else
                {
                    return GameData.Instance.InventorySlots[InventorySlot][0].Item1;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Always returns the first entry, with no freshness search; Update uses it to notice when the
    /// slot's leading item object is replaced.
    /// </summary>
    public StaticItem GetBasicStaticItem()
    {
        if (InventorySlot == -1)
        {
            if (GameData.Instance != null
                && GameData.Instance.CarriedItems != null
                && GameData.Instance.CarriedItems.Count > 0)
            {
                return GameData.Instance.CarriedItems[0].Item1;
            }
        }
        else if (Entity != null)
        {
            if (GameData.Instance != null
                && Entity.EntityState.Inventory != null
                && Entity.EntityState.Inventory.ContainsKey(InventorySlot)
                && Entity.EntityState.Inventory[InventorySlot].Count > 0
                && Entity.EntityState.Inventory[InventorySlot][0].Item1 != null)
            {
                return Entity.EntityState.Inventory[InventorySlot][0].Item1;
            }
        }
        else
        {
            if (GameData.Instance != null
                && GameData.Instance.InventorySlots[InventorySlot] != null
                && GameData.Instance.InventorySlots[InventorySlot].Count > 0
                && GameData.Instance.InventorySlots[InventorySlot][0].Item1 != null)
            {
                return GameData.Instance.InventorySlots[InventorySlot][0].Item1;
            }
        }
        return null;
    }

    protected void Start()
    {
        // Runs Update at once so the box is drawn correctly before its first frame; OnEnable calls
        // Start again to refresh a box that was hidden.
        _itemDragHandler = GetComponent<ItemDragHandler>();
        Update();
    }

    protected void Update()
    {
        // The item interact key (Space, the pad's X) on the hovered box of the player's bag opens
        // the item's menu at the box.
        if (ShouldBeHovered && GameInputManager.ItemInteractPressed && Entity == null && InventorySlot >= 0)
        {
            // A key press has no real pointer event, so one is built at the box's screen position,
            // converted through the UI camera.
            FindObjectOfType<PlayerScript>().OnItemClick(new PointerEventData(EventSystem.current) { position = RectTransformUtility.WorldToScreenPoint(GameData.Instance.UICamera, transform.position) }, InventorySlot);
        }
        base.Update();
        if (GameData.Instance != null)
        {
            BaseItem curItem = tp;
            bool conditionChanged = false;
            StaticItem staticItem = GetBasicStaticItem();
            // Compared by reference: a new StaticItem object counts as a change even if it holds
            // the same values.
            if (!ReferenceEquals(_oldStaticItem, staticItem))
            {
                _oldStaticItem = staticItem;
                conditionChanged = true;
            }
            // A full redraw runs on the first call, or when the leading item object, the base
            // item, the equipped slot or DisableDrag has changed; otherwise the else-if path below
            // only refreshes count and bar.
            if (conditionChanged || !ReferenceEquals(_oldOldBaseItem, curItem) || !_once || _oldEquipped != GameData.Instance.EquippedItem || _oldDisableDrag != DisableDrag)
            {
                _oldDisableDrag = DisableDrag;
                _oldEquipped = GameData.Instance.EquippedItem;
                _once = true;
                _oldOldBaseItem = curItem;
                if (curItem != null)
                {
                    // Individual items, and all items of an entity whose base Id is 35, show no
                    // count; _oldQuantity is zeroed so that a later nonzero count gets written.
                    if (curItem.Tags.Contains("Individual") || (Entity != null && Entity.EntityState.Base.Id == 35))
                    {
                        _oldIndividual = true;
                        _oldQuantity = 0;
                        QuantityText.text = string.Empty;
                    }
                    else
                    {
                        _oldIndividual = false;
                        // Sums the counts of all entries in the slot, so entries of 3 and 2 show
                        // x5; the text is rewritten only when the sum changes.
                        int totalCount = 0;
                        if (InventorySlot == -1)
                        {
                            for (int i = 0; i < GameData.Instance.CarriedItems.Count; i++)
                            {
                                totalCount += GameData.Instance.CarriedItems[i].Item2;
                            }
                        }
                        else if (Entity != null)
                        {
                            for (int i = 0; i < Entity.EntityState.Inventory[InventorySlot].Count; i++)
                            {
                                totalCount += Entity.EntityState.Inventory[InventorySlot][i].Item2;
                            }
                        }
                        else
                        {
                            for (int i = 0; i < GameData.Instance.InventorySlots[InventorySlot].Count; i++)
                            {
                                totalCount += GameData.Instance.InventorySlots[InventorySlot][i].Item2;
                            }
                        }
                        if (_oldQuantity != totalCount)
                        {
                            QuantityText.text = $"x{totalCount}";
                            _oldQuantity = totalCount;
                        }
                    }

                    if (QualitySprite != null && _oldStaticItem != null)
                    {
                        // The star sprite index is the Quality status cast to int, so quality 2
                        // shows the third sprite; an item without the Variable tag or without a
                        // Quality status hides the star.
                        if (curItem.Tags.Contains("Variable") && _oldStaticItem.Status.ContainsKey("Quality"))
                        {
                            QualitySprite.gameObject.SetActive(true);
                            QualitySprite.sprite = GameData.Instance.ConfigData.QualityStarSprites.All[(int)_oldStaticItem.Status["Quality"]];
                        }
                        else
                        {
                            QualitySprite.gameObject.SetActive(false);
                        }
                    }

                    if (BarBackground != null && curItem.Tags.Contains("Durable"))
                    {
                        _oldDurable = true;
                        // Bar color is recomputed only when the base item object changes.
                        // BarColorR, G and B are parsed with the invariant culture, so a dot
                        // decimal such as 0.5 parses in any locale; an item with BarColorR must
                        // also have G and B.
                        if (!ReferenceEquals(_oldBar, curItem))
                        {
                            Color barColor = DurabilityBarColor;
                            if (curItem.Values.ContainsKey("BarColorR"))
                            {
                                barColor = new Color(float.Parse(curItem.Values["BarColorR"], CultureInfo.InvariantCulture),
                                    float.Parse(curItem.Values["BarColorG"], CultureInfo.InvariantCulture),
                                    float.Parse(curItem.Values["BarColorB"], CultureInfo.InvariantCulture));
                            }
                            if (!_barImage)
                            {
                                _barImage = BarTransform.GetComponent<Image>();
                            }
                            if (_barImage)
                            {
                                _barImage.color = barColor;
                            }
                            _oldBar = curItem;
                        }
                        // Bar width is the first entry's Durability status over the item's base
                        // Durability, so 30 of 120 gives an x scale of 0.25. The carried slot (-1)
                        // leaves the bar as it was.
                        if (InventorySlot != -1)
                        {
                            if (Entity != null)
                            {
                                BarBackground.SetActive(true);
                                BarTransform.localScale = new Vector3(Entity.EntityState.Inventory[InventorySlot][0].Item1.Status["Durability"] / (float) curItem.BaseStats["Durability"], 1, 1);
                            }
                            else
                            {
                                BarBackground.SetActive(true);
                                BarTransform.localScale = new Vector3(GameData.Instance.InventorySlots[InventorySlot][0].Item1.Status["Durability"] / (float) curItem.BaseStats["Durability"], 1, 1);
                            }
                        }
                    }
                    else if (BarBackground != null)
                    {
                        _oldDurable = false;
                        BarBackground.SetActive(false);
                    }
                    if (BackgroundImage)
                    {
                        // Only the player's own bag highlights the equipped slot; an entity box
                        // with the same slot number stays white.
                        if (GameData.Instance.EquippedItem == InventorySlot && Entity == null)
                        {
                            BackgroundImage.color = HighlightColor;
                        }
                        else
                        {
                            BackgroundImage.color = Color.white;
                        }
                    }
                    if (_itemDragHandler)
                    {
                        // Dragging is allowed only when it is not disabled and nothing is being
                        // carried.
                        _itemDragHandler.enabled = !DisableDrag && (GameData.Instance.CarriedItems == null || GameData.Instance.CarriedItems.Count == 0);
                    }
                }
                else
                {
                    // An empty slot hides every indicator and blocks dragging.
                    if (QualitySprite != null)
                    {
                        QualitySprite.gameObject.SetActive(false);
                    }
                    if (BarBackground != null)
                    {
                        BarBackground.SetActive(false);
                    }
                    _oldQuantity = 0;
                    QuantityText.text = string.Empty;
                    if (BackgroundImage != null)
                    {
                        BackgroundImage.color = Color.white;
                    }
                    if (_itemDragHandler)
                    {
                        _itemDragHandler.enabled = false;
                    }
                }
            }
            else if (curItem != null)
            {
                // Stack counts and durability change without a new item object or base item. They
                // are therefore read again every frame, even when nothing triggered a full redraw.
                if (!_oldIndividual)
                {
                    int totalCount = 0;
                    if (InventorySlot == -1)
                    {
                        for (int i = 0; i < GameData.Instance.CarriedItems.Count; i++)
                        {
                            totalCount += GameData.Instance.CarriedItems[i].Item2;
                        }
                    }
                    else if (Entity != null)
                    {
                        for (int i = 0; i < Entity.EntityState.Inventory[InventorySlot].Count; i++)
                        {
                            totalCount += Entity.EntityState.Inventory[InventorySlot][i].Item2;
                        }
                    }
                    else
                    {
                        for (int i = 0; i < GameData.Instance.InventorySlots[InventorySlot].Count; i++)
                        {
                            totalCount += GameData.Instance.InventorySlots[InventorySlot][i].Item2;
                        }
                    }
                    if (_oldQuantity != totalCount)
                    {
                        QuantityText.text = $"x{totalCount}";
                        _oldQuantity = totalCount;
                    }
                }
                // _oldDurable comes from the last full redraw, so the bar keeps updating only
                // while that redraw saw a Durable item.
                if (_oldDurable && InventorySlot != -1)
                {
                    if (Entity != null)
                    {
                        BarBackground.SetActive(true);
                        BarTransform.localScale = new Vector3(Entity.EntityState.Inventory[InventorySlot][0].Item1.Status["Durability"] / (float) curItem.BaseStats["Durability"], 1, 1);
                    }
                    else
                    {
                        BarBackground.SetActive(true);
                        BarTransform.localScale = new Vector3(GameData.Instance.InventorySlots[InventorySlot][0].Item1.Status["Durability"] / (float) curItem.BaseStats["Durability"], 1, 1);
                    }
                }
            }
        }
    }

    public override void OnPointerClick(PointerEventData eventData)
    {
        // Only the left button counts as a left click; every other button passes false.
        OnPointerClick(eventData.button == PointerEventData.InputButton.Left);
    }

    public override void OnSubmit(BaseEventData eventData)
    {
        // A submit from keyboard or pad acts as a left click.
        OnPointerClick(true);
    }

    public void OnPointerClick(bool leftClick)
    {
        if (_enabled)
        {
            // While the tabbed menu, chest screen or grange screen is showing, left and right
            // clicks both go to GameData.ItemBoxClick with the slot and entity. Otherwise a right
            // click does nothing.
            if (GameData.Instance.TabbedMenu.isActiveAndEnabled ||
                GameData.Instance.ChestScreen.gameObject.activeInHierarchy ||
                GameData.Instance.GrangeScreen.gameObject.activeInHierarchy)
            {
                GameData.Instance.ItemBoxClick(InventorySlot, leftClick, Entity);
            }
            else if (leftClick)
            {
                OnClick();
            }
        }
    }

    public override void OnClick()
    {
        // Only the player's slots 0 to 9 holding at least one entry can be equipped; clicking the
        // equipped slot again sets -1, which unequips it.
        if (_enabled && InventorySlot >= 0 && InventorySlot < 10 && GameData.Instance.InventorySlots[InventorySlot] != null && GameData.Instance.InventorySlots[InventorySlot].Count > 0)
        {
            if (GameData.Instance.EquippedItem != InventorySlot)
            {
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
                GameData.Instance.SetEquippedItem(InventorySlot);
            }
            else
            {
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
                GameData.Instance.SetEquippedItem(-1);
            }
        }
    }

    public void OnEnable()
    {
        Start();
    }

    public void OnDisable()
    {
        base.OnDisable();
        if (_itemDragHandler)
        {
            // Called with no event data, since disabling the box provides none.
            _itemDragHandler.OnEndDrag(null);
        }
    }
}
