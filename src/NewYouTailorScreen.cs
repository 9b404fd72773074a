/*
 * Runs a wardrobe page where the player picks cosmetics slot by slot for a character and previews
 * dyes and hair colours, then either rolls the changes back or settles them against the inventory.
 * Initialize takes a snapshot of the character's cosmetics and inks and resets every slot box.
 * Clicking a slot box opens a chooser, and OpenItemChooser fills it from item tags, the collected
 * set and the player's inventory. Each chooser box holds an EquipClothing closure that writes
 * straight into the character's live dictionaries, so Revert must restore the snapshot when
 * changes are discarded. Apply compares the final state with the snapshot, takes new items and
 * dyes out of the inventory and returns replaced originals. UpdateNavigation rebuilds explicit
 * gamepad navigation whenever the visible layout changes.
 */
using FMODUnity;
using SocialSimulator.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class NewYouTailorScreen : NewYouPage
{
    /// <summary>
    /// Per-slot settings edited in the Inspector: the box on the outfit page, the cosmetic slot it
    /// edits, and flags that decide how OpenItemChooser fills its list and how Apply charges for
    /// the slot.
    /// </summary>
    [Serializable]
    public class SlotData
    {
        public GenericItemBox ItemBox;
        public CosmeticSlots Slot;
        /// <summary>
        /// Each entry is a comma-separated list of alternatives. OpenItemChooser requires an item
        /// to match at least one alternative of every entry. An alternative starting with '!'
        /// matches items that lack the tag written after it.
        /// </summary>
        public string[] Tags;
        /// <summary>
        /// When set, the chooser lists items from the collected set instead of the inventory. Apply
        /// then neither takes the new item out of the inventory nor gives the replaced one back.
        /// </summary>
        public bool Collected;
        public bool OnSale;
        /// <summary>
        /// Marks the slot whose chooser shows the hair colour picker and tints every listed box
        /// with the current hair ink.
        /// </summary>
        public bool HairColor;
        /// <summary>
        /// Puts the NoneItem entry at the head of the list; choosing it unequips the slot.
        /// </summary>
        public bool None;
        /// <summary>
        /// Turns on the dye row, and makes chooser entries and Apply carry the ink as a "Dye"
        /// status on the item.
        /// </summary>
        public bool CanDye;
        /// <summary>
        /// For a kid character, the chooser lists child-tagged items from the whole catalogue, and
        /// Apply skips the slot, so nothing is charged or returned.
        /// </summary>
        public bool KidFree;
        /// <summary>
        /// For a kid character, Initialize disables this slot's box. The outfit-page navigation
        /// routes around Slots[1] whenever its button is not interactable.
        /// </summary>
        public bool KidDisabled;
    }

    public GameObject OutfitTab;
    public GameObject AcceptButton;
    public GameObject ItemChooserTab;
    public GameObject ItemChooserContent;
    public Button ItemChooserClose;
    public GameObject InksChooser;
    public DyeOption[] DyeColors;
    public GameObject HairColorChooser;
    public DyeOption[] HairColors;
    public ScrollRect ItemChooserScroll;
    public SlotData[] Slots;
    public GenericItemBox ItemBoxPrefab;
    /// <summary>
    /// Id of the catalogue item used as the "no item" entry; a chooser box with this id unequips
    /// the slot instead of equipping anything.
    /// </summary>
    public long NoneItem = 5;
    /// <summary>
    /// Column count of the chooser grid; UpdateNavigation uses it to find the button above and
    /// below each item.
    /// </summary>
    public int ItemsPerRow = 5;
    public SelectableMenu Menu;
    /// <summary>
    /// The StaticItem last equipped into a dyeable slot, dye status included; for the clothes slot,
    /// Apply removes exactly this stack from the inventory.
    /// </summary>
    StaticItem _originalClothes;
    bool _usedInk;
    /// <summary>
    /// Snapshot taken by Initialize; Revert restores from it and Apply compares against it to
    /// decide what to charge and refund.
    /// </summary>
    Dictionary<CosmeticSlots, BaseItem> _originalCosmetics;
    Dictionary<CosmeticSlots, InkType> _originalInks;
    /// <summary>
    /// Ids that are neither collected nor owned appear in the chooser only when listed here, and
    /// then as disabled boxes; Start creates the set empty.
    /// </summary>
    HashSet<long> _allowed;
    /// <summary>
    /// Boxes for the clickable chooser entries in display order, rebuilt on every open; disabled
    /// previews are not in it, so navigation never reaches them.
    /// </summary>
    List<GenericItemBox> _items;
    SlotData _current;
    Character _character;
    /// <summary>
    /// The chooser box clicked last; UpdateNavigation makes it the Up target of the dye and hair
    /// rows, so the gamepad returns to the chosen item.
    /// </summary>
    Selectable _lastButton;
    /// <summary>
    /// The selection seen on the previous frame, so Update scrolls only when the selection changes.
    /// </summary>
    GameObject _prev;
    /// <summary>
    /// Wires each slot box to open its own chooser, counts every default cosmetic as collected, and
    /// hooks up the dye and hair colour buttons.
    /// </summary>
    void Start()
    {
        for (int i = 0; i < Slots.Length; i++)
        {
            Slots[i].ItemBox.ClickAction = GetOpenChooserAction(Slots[i]);
        }

        ItemChooserClose.onClick.AddListener(CloseChooser);

        foreach (var item in GameData.Instance.ConfigData.DefaultCosmetics.Items)
        {
            GameData.Instance.Collected.Add(item.Item);
        }

        _allowed = new HashSet<long>();

        for (int i = 0; i < DyeColors.Length; i++)
        {
            // The copy gives each closure its own index. A C# for loop shares one i across
            // iterations, so capturing i would give every button the final value, Length.
            int index = i;
            DyeColors[i].Button.onClick.AddListener(() => OnDyeColorClick(index));
        }

        for (int i = 0; i < HairColors.Length; i++)
        {
            int index = i;
            HairColors[i].Button.onClick.AddListener(() => OnHairColorClick(index));
        }
    }

    /// <summary>
    /// Goes back from the chooser to the outfit page. UpdateNavigation picks its layout from
    /// whether ItemChooserTab is active, so the tab must be hidden before it runs.
    /// </summary>
    public void CloseChooser()
    {
        OutfitTab.SetActive(true);
        AcceptButton.SetActive(true);
        ItemChooserTab.SetActive(false);
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
        SetTabsVisible();
        UpdateNavigation();
    }

    /// <summary>
    /// HideTabs hides the parent's tabs while the chooser is open, and this shows them again.
    /// </summary>
    void SetTabsVisible()
    {
        for (int i = 0; i < Parent.Tabs.Length; i++)
        {
            Parent.Tabs[i].gameObject.SetActive(true);
        }
    }

    void HideTabs()
    {
        for (int i = 0; i < Parent.Tabs.Length; i++)
        {
            Parent.Tabs[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Discards every live edit made through the chooser by replacing the character's cosmetics and
    /// inks with the snapshot from Initialize. Slot boxes are not refreshed here. It needs
    /// Initialize to have run first, because both snapshots start out null.
    /// </summary>
    public void Revert()
    {
        _character.Cosmetics.Clear();
        foreach (var item in _originalCosmetics)
        {
            _character.Cosmetics[item.Key] = item.Value;
        }

        _character.CosmeticInks.Clear();
        foreach (var item in _originalInks)
        {
            _character.CosmeticInks[item.Key] = item.Value;
        }
    }

    /// <summary>
    /// Each time the page is shown it starts on the outfit view with the chooser closed, without
    /// the sound or tab change that CloseChooser adds.
    /// </summary>
    void OnEnable()
    {
        OutfitTab.SetActive(true);
        AcceptButton.SetActive(true);
        ItemChooserTab.SetActive(false);
        UpdateNavigation();
    }

    /// <summary>
    /// Must run before the chooser or Apply is used: it binds the character, takes the snapshots
    /// and resets every slot box to show what is worn now.
    /// </summary>
    public void Initialize()
    {
        _character = GameData.Instance.NewYouCharacter;
        // Marks what is worn now as collected, so Collected-mode choosers list it.
        GameData.Instance.AddCurrentlyEquippedToCollected(_character);
        // Hair always gets an ink, BROWN by default, because OpenItemChooser reads the HAIR ink
        // without a key check for the hair colour slot.
        if (!_character.CosmeticInks.ContainsKey(CosmeticSlots.HAIR))
        {
            _character.CosmeticInks[CosmeticSlots.HAIR] = InkType.BROWN;
        }

        // The beard follows the hair colour; OnHairColorClick keeps the two equal afterwards.
        _character.CosmeticInks[CosmeticSlots.BEARD] = _character.CosmeticInks[CosmeticSlots.HAIR];

        // Copies rather than references, so later edits to the live dictionaries leave the
        // snapshot intact.
        _originalCosmetics = _character.Cosmetics.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        _originalInks = _character.CosmeticInks.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        var kid = _character.IsKid();

        foreach (var slotData in Slots)
        {
            if (slotData.KidDisabled && kid)
            {
                slotData.ItemBox.SetEnabled(false);
            }
            else
            {
                slotData.ItemBox.SetEnabled(true);
            }

            // Clears any cost shown from an earlier visit.
            slotData.ItemBox.CoinValue = null;
            slotData.ItemBox.UpdateCoinValue();
            if (_character.Cosmetics.ContainsKey(slotData.Slot))
            {
                slotData.ItemBox.BaseItem = _character.Cosmetics[slotData.Slot];
            }
            else
            {
                slotData.ItemBox.BaseItem = null;
            }

            // InkType.NONE counts as undyed, so the box shows no ink.
            if (_character.CosmeticInks.ContainsKey(slotData.Slot) && _character.CosmeticInks[slotData.Slot] != InkType.NONE)
            {
                slotData.ItemBox.Ink = GameData.InkToItem[_character.CosmeticInks[slotData.Slot]];
            }
            else
            {
                slotData.ItemBox.Ink = null;
            }

            slotData.ItemBox.StaticItem = null;
            slotData.ItemBox.Update();
        }
    }

    /// <summary>
    /// Wraps the call in a closure bound to one slot, so each slot box opens its own chooser.
    /// </summary>
    Action GetOpenChooserAction(SlotData slotData)
    {
        return () =>
        {
            OpenItemChooser(slotData);
        };
    }

    /// <summary>
    /// Switches to the chooser view, empties the grid, builds the entries for the slot, creates a
    /// box per entry and sets up the dye or hair picker. Entries in items are clickable. Entries in
    /// additionalItems are shown disabled after them. The int in each tuple is a coin cost, which a
    /// box shows only when it is above zero.
    /// </summary>
    void OpenItemChooser(SlotData data)
    {
        var kid = _character.IsKid();

        OutfitTab.SetActive(false);
        AcceptButton.SetActive(false);
        ItemChooserTab.SetActive(true);
        HideTabs();

        // Children are copied to a list before destruction so the transform is not changed while
        // it is being enumerated; DestroyImmediate removes them at once, leaving only the new
        // boxes.
        var children = new List<GameObject>();
        foreach (Transform child in ItemChooserContent.transform)
        {
            children.Add(child.gameObject);
        }

        foreach (var box in children)
        {
            DestroyImmediate(box);
        }

        var items = new List<Tuple<StaticItem, int>>();
        var additionalItems = new List<Tuple<StaticItem, int>>();

        if (data.None)
        {
            // The NoneItem entry is added first, so it becomes the first grid cell.
            items.Add(new Tuple<StaticItem, int>(new StaticItem(BaseItem.AllItemsById[NoneItem]), 0));
        }

        var tags = data.Tags;
        // Kid mode lists every catalogue item tagged with the slot's name and "Child", minus
        // costume and funeral items. Napoleon items appear only once that quest chain is complete.
        // Ownership is not checked.
        if (kid && data.KidFree)
        {
            foreach (var kvp in BaseItem.AllItemsById.Values)
            {
                if (kvp.Tags.Contains(BaseItem.CosmeticNames[data.Slot]) && kvp.Tags.Contains("Child") && !kvp.Tags.Contains("Costume") && !kvp.Tags.Contains("Funeral"))
                {
                    if (kvp.Tags.Contains("Napoleon") && !GameData.Instance.NapoleonData.QuestChainComplete)
                    {
                        continue;
                    }
                    items.Add(new Tuple<StaticItem, int>(new StaticItem(kvp), 0));
                }
            }
        }
        else if (data.Collected)
        {
            // Collected mode. For example, with Tags ["Hat", "!Costume, Child"], an item tagged
            // Hat and Costume but not Child fails the second entry because neither alternative
            // matches; an item tagged Hat and Child passes.
            foreach (var kvp in BaseItem.AllItemsById)
            {
                var flag = true;
                foreach (var tag in tags)
                {
                    var checkingTags = tag.Split(",");
                    var flag2 = false;
                    foreach (var tagpart in checkingTags)
                    {
                        var tagPart = tagpart.Trim();
                        // flag2 turns true as soon as one alternative of the entry matches. flag
                        // turns false as soon as one entry has no match, which ends the check for
                        // this item.
                        if (tagPart[0] == '!')
                        {
                            if (!kvp.Value.Tags.Contains(tagPart[1..]))
                            {
                                flag2 = true;
                                break;
                            }
                        }
                        else if (kvp.Value.Tags.Contains(tagPart))
                        {
                            flag2 = true;
                            break;
                        }
                    }

                    if (!flag2)
                    {
                        flag = false;
                        break;
                    }
                }

                if (flag)
                {
                    // Collected items are clickable; others appear only as disabled previews, and
                    // only if their id is in _allowed.
                    if (GameData.Instance.Collected.Contains(kvp.Value.Id))
                    {
                        items.Add(new Tuple<StaticItem, int>(new StaticItem(kvp.Value), 0));
                    }
                    else
                    {
                        var item = new StaticItem(kvp.Value);
                        if (_allowed.Contains(item.BaseItem.Id))
                        {
                            additionalItems.Add(new Tuple<StaticItem, int>(item, 0));
                        }
                    }
                }
            }
        }
        else
        {
            // Inventory mode uses the same tag filter, then lists the concrete variants the
            // character may wear.
            foreach (var kvp in BaseItem.AllItemsById)
            {
                var flag = true;
                foreach (var tag in tags)
                {
                    var checkingTags = tag.Split(",");
                    var flag2 = false;
                    foreach (var tagpart in checkingTags)
                    {
                        var tagPart = tagpart.Trim();
                        if (tagPart[0] == '!')
                        {
                            if (!kvp.Value.Tags.Contains(tagPart[1..]))
                            {
                                flag2 = true;
                                break;
                            }
                        }
                        else if (kvp.Value.Tags.Contains(tagPart))
                        {
                            flag2 = true;
                            break;
                        }
                    }

                    if (!flag2)
                    {
                        flag = false;
                        break;
                    }
                }

                if (flag)
                {
                    var sub = new List<StaticItem>();
                    // The variant originally worn in any slot is offered, so the player can switch
                    // back. For dyeable slots it carries its original ink as a "Dye" status.
                    foreach (var outfit in _originalCosmetics)
                    {
                        if (data.CanDye)
                        {
                            if (outfit.Value == kvp.Value)
                            {
                                if (_originalInks.ContainsKey(outfit.Key) && _originalInks[outfit.Key] != InkType.NONE)
                                {
                                    var item = new StaticItem(outfit.Value, new() { { "Dye", GameData.InkToItem[_originalInks[outfit.Key]].Id } });
                                    if (!sub.Contains(item))
                                    {
                                        sub.Add(item);
                                    }
                                }
                                else
                                {
                                    var item = new StaticItem(outfit.Value);
                                    if (!sub.Contains(item))
                                    {
                                        sub.Add(item);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (outfit.Value == kvp.Value)
                            {
                                var item = new StaticItem(outfit.Value);
                                if (!sub.Contains(item))
                                {
                                    sub.Add(item);
                                }
                            }
                        }
                    }

                    // Every inventory stack of this base item with a count of at least one is
                    // offered. For dyeable slots the Contains check is skipped, so a variant that
                    // was both worn and owned can be listed twice.
                    foreach (var invItem in GameData.Instance.PlayerCharacter.Inventory)
                    {
                        if (invItem.Value >= 1)
                        {
                            if (invItem.Key.BaseItem == kvp.Value)
                            {
                                if (data.CanDye || !sub.Contains(invItem.Key))
                                {
                                    sub.Add(invItem.Key);
                                }
                            }
                        }
                    }
                    // A matching item with no worn or owned variant appears only as a disabled
                    // preview, and only when _allowed holds its id.
                    if (sub.Count == 0)
                    {
                        var item = new StaticItem(kvp.Value);
                        if (_allowed.Contains(item.BaseItem.Id))
                        {
                            additionalItems.Add(new Tuple<StaticItem, int>(item, 0));
                        }
                    }
                    else
                    {
                        foreach (var item in sub)
                        {
                            items.Add(new Tuple<StaticItem, int>(item, 0));
                        }
                    }
                }
            }
        }

        // For the hair colour slot, every box is tinted with the current hair ink.
        BaseItem hairColorInk = null;
        if (data.HairColor)
        {
            hairColorInk = GameData.InkToItem[_character.CosmeticInks[CosmeticSlots.HAIR]];
        }

        _items = new List<GenericItemBox>();
        foreach (var tuple in items)
        {
            // Starts as the hair ink, which is null unless this is the hair slot; dyeable entries
            // replace it with the ink item named by their "Dye" status.
            var ink = hairColorInk;
            var itemBox = Instantiate(ItemBoxPrefab, ItemChooserContent.transform);
            itemBox.HoverInfo = false;
            itemBox.BaseItem = tuple.Item1.BaseItem;
            itemBox.StaticItem = tuple.Item1;
            if (tuple.Item2 > 0)
            {
                itemBox.CoinValue = tuple.Item2;
            }
            if (data.HairColor)
            {
                itemBox.Ink = ink;
            }
            else
            {
                if (data.CanDye)
                {
                    if (tuple.Item1.Status.ContainsKey("Dye"))
                    {
                        ink = BaseItem.AllItemsById[tuple.Item1.Status["Dye"]];
                    }
                }
            }
            // The none entry passes null as the item, which EquipClothing treats as unequip.
            if (tuple.Item1.BaseItem.Id == NoneItem)
            {
                itemBox.ClickAction = EquipClothing(null, data, ink, 0, itemBox.ThisButton);
            }
            else
            {
                itemBox.ClickAction = EquipClothing(tuple.Item1, data, ink, tuple.Item2, itemBox.ThisButton);
            }

            itemBox.Update();

            _items.Add(itemBox);
        }
        // Disabled previews get no click action and are not added to _items, so UpdateNavigation
        // leaves them out.
        foreach (var tuple in additionalItems)
        {
            var itemBox = Instantiate(ItemBoxPrefab, ItemChooserContent.transform);
            itemBox.HoverInfo = false;
            itemBox.BaseItem = tuple.Item1.BaseItem;
            itemBox.StaticItem = tuple.Item1;
            itemBox.SetEnabled(false);
            if (data.HairColor)
            {
                itemBox.Ink = hairColorInk;
            }
            itemBox.Update();
        }

        // The dye row is set up for the item now worn in the slot, with its current ink. This
        // needs the slot to have an item equipped, because the lookup has no key check.
        if (data.CanDye)
        {
            var item = _character.Cosmetics[data.Slot];
            StaticItem currentItem;
            Dictionary<string, long> status = null;
            if (_character.CosmeticInks.ContainsKey(data.Slot) && _character.CosmeticInks[data.Slot] != InkType.NONE)
            {
                status = new Dictionary<string, long>() { { "Dye", GameData.InkToItem[_character.CosmeticInks[data.Slot]].Id } };
            }
            currentItem = new StaticItem(_character.Cosmetics[data.Slot], status);
            UpdateInks(currentItem, data);
            HairColorChooser.SetActive(false);
        }
        else if (data.HairColor)
        {
            // Hair slot: the hair palette replaces the dye row.
            UpdateHairColors();
            InksChooser.SetActive(false);
        }
        else
        {
            HairColorChooser.SetActive(false);
            InksChooser.SetActive(false);
        }

        // Navigation is rebuilt last because it reads the interactable and active flags that the
        // steps above just set.
        UpdateNavigation();
    }

    /// <summary>
    /// Builds the click action for one chooser box. The item, ink and cost are captured when the
    /// grid is built. A click writes the choice into the character's live cosmetics and inks and
    /// updates the slot box; Apply settles the cost later. A null item unequips the slot.
    /// </summary>
    Action EquipClothing(StaticItem staticItem, SlotData slotData, BaseItem inkItem, int cost, Button button)
    {
        return () =>
        {
            _lastButton = button;

            if (staticItem == null)
            {
                _character.Cosmetics.Remove(slotData.Slot);
                slotData.ItemBox.BaseItem = null;
            }
            else
            {
                _character.Cosmetics[slotData.Slot] = staticItem.BaseItem;
                slotData.ItemBox.BaseItem = staticItem.BaseItem;

                if (slotData.CanDye)
                {
                    // For the clothes slot, Apply removes this exact stack from the inventory, so
                    // it must hold the chosen variant together with its dye.
                    _originalClothes = staticItem;
                    // A variant without a dye removes the ink entry, which leaves the item undyed.
                    if (inkItem == null)
                    {
                        _character.CosmeticInks.Remove(slotData.Slot);
                    }
                    else
                    {
                        _character.CosmeticInks[slotData.Slot] = GameData.ItemToInk[inkItem];
                    }
                }
            }

            slotData.ItemBox.StaticItem = staticItem;
            slotData.ItemBox.Ink = inkItem;

            // A cost of zero shows no coin value.
            slotData.ItemBox.CoinValue = cost == 0 ? null : cost;
            slotData.ItemBox.UpdateCoinValue();

            // After a dyeable item is chosen, the dye row is refreshed for it and navigation is
            // rebuilt, because which dye buttons are interactable decides the Left and Right
            // links.
            if (slotData.CanDye)
            {
                _current = slotData;
                UpdateInks(staticItem, slotData);
                UpdateNavigation();

                // With a gamepad, focus moves to the first interactable dye, but only when at
                // least two are interactable. For example, interactable dyes at indices 1 and 3
                // select index 1, while a single interactable dye at index 1 leaves focus on the
                // item.
                if (GameInputManager.GamepadActive)
                {
                    var lastIndex = -1;
                    var exists = false;
                    for (int i = 0; i < DyeColors.Length; i++)
                    {
                        if (DyeColors[i].Button.interactable)
                        {
                            if (lastIndex == -1)
                            {
                                lastIndex = i;
                            }
                            else
                            {
                                exists = true;
                                break;
                            }
                        }
                    }

                    if (exists)
                    {
                        DyeColors[lastIndex].Button.Select();
                    }
                }
            }
        };
    }

    /// <summary>
    /// Shows the dye row for an item and decides which dyes can be picked. DefaultClothesInk
    /// returning -1 hides the row; any other value is compared against InkToIndex, so it is an ink
    /// index.
    /// </summary>
    void UpdateInks(StaticItem item, SlotData slotData)
    {
        var kid = _character.IsKid();
        var defaultInk = GameData.DefaultClothesInk(item.BaseItem);
        if (defaultInk == -1)
        {
            InksChooser.SetActive(false);
            return;
        }
        InksChooser.SetActive(true);
        for (int i = 0; i < DyeColors.Length; i++)
        {
            // A dye is pickable if any of these holds: the character is a kid, it is the item's
            // default ink, the player owns that ink item, it is the ink already on the slot, or
            // DyesUnlocked marks it for this item id, indexed by ink index. Otherwise the button
            // stays visible but cannot be clicked.
            if (kid || defaultInk == GameData.InkToIndex[DyeColors[i].Dye] ||
                GameData.Instance.PlayerCharacter.Inventory.Keys.Any(inv => inv.BaseItem.Id == GameData.InkToItem[DyeColors[i].Dye].Id) ||
                (_character.CosmeticInks.ContainsKey(slotData.Slot) && _character.CosmeticInks[slotData.Slot] == DyeColors[i].Dye) ||
                (GameData.Instance.DyesUnlocked.ContainsKey(item.BaseItem.Id) && GameData.Instance.DyesUnlocked[item.BaseItem.Id][GameData.InkToIndex[DyeColors[i].Dye]]))
            {
                DyeColors[i].Button.interactable = true;
            }
            else
            {
                DyeColors[i].Button.interactable = false;
            }
        }
    }

    /// <summary>
    /// Elder characters get no hair colour picker. For everyone else, every hair colour can be
    /// picked, with no ownership check.
    /// </summary>
    void UpdateHairColors()
    {
        if (_character.IsElder())
        {
            HairColorChooser.SetActive(false);
        }
        else
        {
            HairColorChooser.SetActive(true);
            for (int i = 0; i < HairColors.Length; i++)
            {
                HairColors[i].Button.interactable = true;
            }
        }
    }

    /// <summary>
    /// Settles the session by comparing every cosmetic slot with the snapshot. New items are taken
    /// out of the inventory, replaced originals are returned to it, and a clothes dye that is
    /// neither the default nor unlocked for the item uses up one ink item. For a kid character,
    /// KidFree slots are skipped entirely.
    /// </summary>
    public void Apply()
    {
        // Iterates the enum rather than Slots, so a slot with no SlotData is still compared,
        // though only the clothes dye check can charge for it.
        var values = Enum.GetValues(typeof(CosmeticSlots));
        var kid = _character.IsKid();
        var kidMode = false;

        foreach (CosmeticSlots slot in values)
        {
            // kidMode is recomputed for each slot only when the character is a kid, so for adults
            // it stays false.
            if (kid)
            {
                var slotData = Slots.FirstOrDefault(data => data.Slot == slot);
                kidMode = slotData != null && slotData.KidFree;
            }

            if (kidMode)
            {
                continue;
            }

            if (_character.Cosmetics.ContainsKey(slot))
            {
                if (_originalCosmetics.ContainsKey(slot) && _originalCosmetics[slot] == _character.Cosmetics[slot])
                {
                    // Same item, and the ink differs from the snapshot. A dye is charged below,
                    // only for the CLOTHES slot.
                    if (slot == CosmeticSlots.CLOTHES && _character.CosmeticInks.ContainsKey(slot) && _character.CosmeticInks[slot] != InkType.NONE)
                    {
                        if (!_originalInks.ContainsKey(slot) || _originalInks[slot] != _character.CosmeticInks[slot])
                        {
                            var item = _character.Cosmetics[slot];
                            var defaultInk = GameData.DefaultClothesInk(_character.Cosmetics[CosmeticSlots.CLOTHES]);
                            // Example: if the default ink index is 2 and the chosen ink has index
                            // 4 with DyesUnlocked[id][4] false, one ink item is removed. Choosing
                            // index 2 removes nothing.
                            if (_character.CosmeticInks.ContainsKey(CosmeticSlots.CLOTHES) && _character.CosmeticInks[CosmeticSlots.CLOTHES] != InkType.NONE &&
                                GameData.InkToIndex[_character.CosmeticInks[CosmeticSlots.CLOTHES]] != defaultInk &&
                                (!GameData.Instance.DyesUnlocked.ContainsKey(item.Id) ||
                                !GameData.Instance.DyesUnlocked[item.Id][GameData.InkToIndex[_character.CosmeticInks[CosmeticSlots.CLOTHES]]]))
                            {
                                var inkItem = new StaticItem(GameData.InkToItem[_character.CosmeticInks[CosmeticSlots.CLOTHES]]);

                                // A stack above one is decremented and a stack of exactly one is
                                // removed, so no zero-count entry is left behind.
                                if (GameData.Instance.PlayerCharacter.Inventory[inkItem] > 1)
                                {
                                    GameData.Instance.PlayerCharacter.Inventory[inkItem]--;
                                }
                                else
                                {
                                    GameData.Instance.PlayerCharacter.Inventory.Remove(inkItem);
                                }

                                GameData.Instance.IncrementDyeAchievement();
                            }
                        }
                    }
                }
                else
                {
                    // The item changed, so the first SlotData for this slot decides the charge;
                    // the break after the match stops the search.
                    foreach (var slotData in Slots)
                    {
                        if (slotData.Slot == slot)
                        {
                            if (slotData.Collected)
                            {
                                break;
                            }
                            var inv = GameData.Instance.PlayerCharacter.Inventory;
                            if (slot == CosmeticSlots.CLOTHES)
                            {
                                // Clothes use _originalClothes, the stack picked in the chooser
                                // with its dye status, rather than a new plain item.
                                var item = _originalClothes;
                                if (inv.ContainsKey(item) && inv[item] > 0)
                                {
                                    if (inv[item] > 1)
                                    {
                                        inv[item]--;
                                    }
                                    else
                                    {
                                        inv.Remove(item);
                                    }
                                }
                                else
                                {
                                    // Throws when the chosen stack is missing or has a count of
                                    // zero.
                                    throw new Exception("Inventory didn't have clothes");
                                }

                                // The same dye rule as for an unchanged item, checked against the
                                // newly chosen clothes.
                                var defaultInk = GameData.DefaultClothesInk(_character.Cosmetics[CosmeticSlots.CLOTHES]);
                                if (_character.CosmeticInks.ContainsKey(CosmeticSlots.CLOTHES) && _character.CosmeticInks[CosmeticSlots.CLOTHES] != InkType.NONE &&
                                GameData.InkToIndex[_character.CosmeticInks[CosmeticSlots.CLOTHES]] != defaultInk &&
                                (!GameData.Instance.DyesUnlocked.ContainsKey(item.BaseItem.Id) || !GameData.Instance.DyesUnlocked[item.BaseItem.Id][GameData.InkToIndex[_character.CosmeticInks[CosmeticSlots.CLOTHES]]]))
                                {
                                    var inkItem = new StaticItem(GameData.InkToItem[_character.CosmeticInks[CosmeticSlots.CLOTHES]]);

                                    if (GameData.Instance.PlayerCharacter.Inventory[inkItem] > 1)
                                    {
                                        GameData.Instance.PlayerCharacter.Inventory[inkItem]--;
                                    }
                                    else
                                    {
                                        GameData.Instance.PlayerCharacter.Inventory.Remove(inkItem);
                                    }

                                    GameData.Instance.IncrementDyeAchievement();
                                }
                            }
                            else
                            {
                                // Other slots carry no dye status, so the plain item is the
                                // inventory key.
                                var item = new StaticItem(_character.Cosmetics[slot]);
                                if (inv.ContainsKey(item) && inv[item] > 0)
                                {
                                    if (inv[item] > 1)
                                    {
                                        inv[item]--;
                                    }
                                    else
                                    {
                                        inv.Remove(item);
                                    }
                                }
                                else
                                {
                                    throw new Exception("Inventory didn't have clothes");
                                }
                            }

                            // A slot that was empty at the start has nothing to give back.
                            if (!_originalCosmetics.ContainsKey(slot))
                            {
                                break;
                            }
                            // The returned original keeps its original dye as a "Dye" status, for
                            // clothes only.
                            Dictionary<string, long> status = null;
                            if (slot == CosmeticSlots.CLOTHES)
                            {
                                if (_originalInks.ContainsKey(slot) && _originalInks[slot] != InkType.NONE)
                                {
                                    status = new() { { "Dye", GameData.InkToItem[_originalInks[slot]].Id } };
                                }
                            }
                            var giving = new StaticItem(_originalCosmetics[slot], status);
                            // Creates a zero stack first, so the increment has an entry to act on.
                            if (!GameData.Instance.PlayerCharacter.Inventory.ContainsKey(giving))
                            {
                                GameData.Instance.PlayerCharacter.Inventory[giving] = 0;
                            }
                            GameData.Instance.PlayerCharacter.Inventory[giving]++;
                            break;
                        }
                    }
                }
            }
            else
            {
                // The slot is empty now but was filled at the start: the original goes back to the
                // inventory unless the slot is Collected, and nothing is charged.
                if (_originalCosmetics.ContainsKey(slot))
                {
                    foreach (var slotData in Slots)
                    {
                        if (slotData.Slot == slot)
                        {
                            if (slotData.Collected)
                            {
                                break;
                            }
                            Dictionary<string, long> status = null;
                            if (slot == CosmeticSlots.CLOTHES)
                            {
                                if (_originalInks.ContainsKey(slot) && _originalInks[slot] != InkType.NONE)
                                {
                                    status = new() { { "Dye", GameData.InkToItem[_originalInks[slot]].Id } };
                                }
                            }
                            var giving = new StaticItem(_originalCosmetics[slot], status);
                            if (!GameData.Instance.PlayerCharacter.Inventory.ContainsKey(giving))
                            {
                                GameData.Instance.PlayerCharacter.Inventory[giving] = 0;
                            }
                            GameData.Instance.PlayerCharacter.Inventory[giving]++;
                        }
                    }
                }
            }
        }

        // Runs last, so whatever is worn now joins the collected set.
        GameData.Instance.AddCurrentlyEquippedToCollected();
    }

    /// <summary>
    /// Dye buttons always act on CLOTHES, whatever slot the chooser shows. The ink goes into the
    /// live inks, and the clothes slot box gets its item with the matching "Dye" status; clicks on
    /// buttons that are not interactable are ignored.
    /// </summary>
    void OnDyeColorClick(int index)
    {
        if (!DyeColors[index].Button.interactable)
        {
            return;
        }

        var kid = _character.IsKid();
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

        var ink = DyeColors[index].Dye;
        _character.CosmeticInks[CosmeticSlots.CLOTHES] = ink;
        for (int i = 0; i < Slots.Length; i++)
        {
            if (Slots[i].Slot == CosmeticSlots.CLOTHES)
            {
                _current = Slots[i];
                Slots[i].ItemBox.StaticItem = new StaticItem(Slots[i].ItemBox.BaseItem, new() { { "Dye", GameData.InkToItem[ink].Id } });
                var item = Slots[i].ItemBox.StaticItem;
                var defaultInk = GameData.DefaultClothesInk(item.BaseItem);
                if (kid || defaultInk == GameData.InkToIndex[DyeColors[index].Dye])
                {
                    break;
                }
                return;
            }
        }
    }

    /// <summary>
    /// Sets hair and beard to the same ink, keeping the rule Initialize sets up; nothing is
    /// charged.
    /// </summary>
    void OnHairColorClick(int index)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

        var ink = HairColors[index].Dye;
        _character.CosmeticInks[CosmeticSlots.HAIR] = ink;
        _character.CosmeticInks[CosmeticSlots.BEARD] = ink;
    }
    /// <summary>
    /// Clears the Menu and rebuilds explicit navigation for whichever view is active, so it must
    /// run after any change to what is shown or interactable.
    /// </summary>
    void UpdateNavigation()
    {
        Menu.Clear();

        if (ItemChooserTab.activeInHierarchy)
        {
            // The first visible, interactable dye, or failing that the first hair colour, becomes
            // the Down target for items with nothing below them.
            var dye = DyeColors.FirstOrDefault(c => c.gameObject.activeInHierarchy && c.Button.interactable) ?? HairColors.FirstOrDefault(c => c.gameObject.activeInHierarchy && c.Button.interactable);
            var dyeButton = dye?.Button;
            Selectable lastEntryButton = null;
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i].ThisButton.interactable)
                {
                    Menu.Add(_items[i].ThisButton);
                    Selectable elButton = null;
                    // Finds the Down target by checking the cell directly below (i + ItemsPerRow),
                    // then stepping left toward i + 1. Example: with ItemsPerRow 5 and nine items,
                    // for i = 6 cells 11, 10 and 9 do not exist and cell 8 does, so Down goes to
                    // item 8; for i = 2 it goes straight to 7.
                    for (int j = 0; j < ItemsPerRow; j++)
                    {
                        if (i + ItemsPerRow - j < _items.Count)
                        {
                            if (_items[i + ItemsPerRow - j].ThisButton.interactable)
                            {
                                elButton = _items[i + ItemsPerRow - j].ThisButton;
                                break;
                            }
                        }
                    }
                    // Left, Right and Up point at neighbours by position in the grid; only Down
                    // falls back to the picker row.
                    _items[i].ThisButton.navigation = new Navigation()
                    {
                        mode = Navigation.Mode.Explicit,
                        selectOnDown = elButton ?? dyeButton,
                        selectOnLeft = i == 0 ? null : _items[i - 1].ThisButton,
                        selectOnRight = i + 1 < _items.Count ? _items[i + 1].ThisButton : null,
                        selectOnUp = i >= ItemsPerRow ? _items[i - ItemsPerRow].ThisButton : null
                    };

                    lastEntryButton = _items[i].ThisButton;
                }
            }
            // After a click, Up from the picker rows returns to the clicked item; otherwise it
            // goes to the last interactable item.
            if (_lastButton != null)
            {
                lastEntryButton = _lastButton;
            }

            // Every dye button is added. Left and Right skip buttons that are not interactable and
            // jump to the nearest pickable one on each side.
            for (int i = 0; i < DyeColors.Length; i++)
            {
                Menu.Add(DyeColors[i].Button);
                Selectable newLeft = null;
                for (int j = i - 1; j >= 0; j--)
                {
                    if (DyeColors[j].Button.interactable)
                    {
                        newLeft = DyeColors[j].Button;
                        break;
                    }
                }
                Selectable newRight = null;
                for (int j = i + 1; j < DyeColors.Length; j++)
                {
                    if (DyeColors[j].Button.interactable)
                    {
                        newRight = DyeColors[j].Button;
                        break;
                    }
                }
                DyeColors[i].Button.navigation = new Navigation()
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnLeft = newLeft,
                    selectOnRight = newRight,
                    selectOnUp = lastEntryButton,
                };
            }

            // Hair colours are linked the same way.
            for (int i = 0; i < HairColors.Length; i++)
            {
                Menu.Add(HairColors[i].Button);
                Selectable newLeft = null;
                for (int j = i - 1; j >= 0; j--)
                {
                    if (HairColors[j].Button.interactable)
                    {
                        newLeft = HairColors[j].Button;
                        break;
                    }
                }
                Selectable newRight = null;
                for (int j = i + 1; j < HairColors.Length; j++)
                {
                    if (HairColors[j].Button.interactable)
                    {
                        newRight = HairColors[j].Button;
                        break;
                    }
                }
                HairColors[i].Button.navigation = new Navigation()
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnLeft = newLeft,
                    selectOnRight = newRight,
                    selectOnUp = lastEntryButton,
                };
            }
        }
        else
        {
            // Outfit view: a fixed layout of two tabs above two rows of four slot boxes, Slots 0
            // to 3 on top and 4 to 7 below, with FlipButton on the left and ConfirmButton at the
            // bottom. It needs at least eight Slots and two Parent tabs.
            Menu.Add(Parent.Tabs[0]);
            Parent.Tabs[0].navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnRight = Parent.Tabs[1],
                selectOnDown = Slots[0].ItemBox.ThisButton
            };

            Menu.Add(Parent.Tabs[1]);
            Parent.Tabs[1].navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = Parent.Tabs[0],
                selectOnDown = Slots[2].ItemBox.ThisButton
            };

            Menu.Add(Slots[0].ItemBox.ThisButton);
            // Slot 1 may be disabled for a kid, so its neighbours route past it to slot 0 or slot
            // 2.
            Slots[0].ItemBox.ThisButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnRight = (Slots[1].ItemBox.ThisButton.enabled && Slots[1].ItemBox.ThisButton.interactable) ? Slots[1].ItemBox.ThisButton : Slots[2].ItemBox.ThisButton,
                selectOnDown = Slots[4].ItemBox.ThisButton,
                selectOnUp = Parent.Tabs[0],
                selectOnLeft = Parent.FlipButton
            };

            // When slot 1 is not interactable it is left out of the Menu and gets no links.
            if (Slots[1].ItemBox.ThisButton.interactable)
            {
                Menu.Add(Slots[1].ItemBox.ThisButton);
                Slots[1].ItemBox.ThisButton.navigation = new Navigation()
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnLeft = Slots[0].ItemBox.ThisButton,
                    selectOnRight = Slots[2].ItemBox.ThisButton,
                    selectOnDown = Slots[5].ItemBox.ThisButton,
                    selectOnUp = Parent.Tabs[0]
                };
            }

            Menu.Add(Slots[2].ItemBox.ThisButton);
            Slots[2].ItemBox.ThisButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = (Slots[1].ItemBox.ThisButton.enabled && Slots[1].ItemBox.ThisButton.interactable) ? Slots[1].ItemBox.ThisButton : Slots[0].ItemBox.ThisButton,
                selectOnDown = Slots[6].ItemBox.ThisButton,
                selectOnRight = Slots[3].ItemBox.ThisButton,
                selectOnUp = Parent.Tabs[1]
            };

            Menu.Add(Slots[3].ItemBox.ThisButton);
            Slots[3].ItemBox.ThisButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = Slots[2].ItemBox.ThisButton,
                selectOnDown = Slots[7].ItemBox.ThisButton,
                selectOnUp = Parent.Tabs[1]
            };

            Menu.Add(Slots[4].ItemBox.ThisButton);
            Slots[4].ItemBox.ThisButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = Slots[0].ItemBox.ThisButton,
                selectOnRight = Slots[5].ItemBox.ThisButton,
                selectOnDown = Parent.ConfirmButton,
                selectOnLeft = Parent.FlipButton
            };

            Menu.Add(Slots[5].ItemBox.ThisButton);
            Slots[5].ItemBox.ThisButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = (Slots[1].ItemBox.ThisButton.enabled && Slots[1].ItemBox.ThisButton.interactable) ? Slots[1].ItemBox.ThisButton : Slots[0].ItemBox.ThisButton,
                selectOnLeft = Slots[4].ItemBox.ThisButton,
                selectOnRight = Slots[6].ItemBox.ThisButton,
                selectOnDown = Parent.ConfirmButton
            };

            Menu.Add(Slots[6].ItemBox.ThisButton);
            Slots[6].ItemBox.ThisButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = Slots[2].ItemBox.ThisButton,
                selectOnLeft = Slots[5].ItemBox.ThisButton,
                selectOnRight = Slots[7].ItemBox.ThisButton,
                selectOnDown = Parent.ConfirmButton
            };

            Menu.Add(Slots[7].ItemBox.ThisButton);
            Slots[7].ItemBox.ThisButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = Slots[3].ItemBox.ThisButton,
                selectOnLeft = Slots[6].ItemBox.ThisButton,
                selectOnDown = Parent.ConfirmButton
            };

            Menu.Add(Parent.ConfirmButton);
            Parent.ConfirmButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = Parent.FlipButton,
                selectOnUp = Slots[6].ItemBox.ThisButton
            };

            Menu.Add(Parent.FlipButton);
            Parent.FlipButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnRight = Slots[4].ItemBox.ThisButton
            };
        }
    }

    /// <summary>
    /// With a gamepad, scrolls the chooser so that a newly selected grid box is visible. Selections
    /// outside the grid, and mouse use, cause no scrolling.
    /// </summary>
    void Update()
    {
        if (GameInputManager.GamepadActive)
        {
            if (EventSystem.current.currentSelectedGameObject && _prev != EventSystem.current.currentSelectedGameObject)
            {
                var cont = EventSystem.current.currentSelectedGameObject.transform.IsChildOf(ItemChooserContent.transform);
                if (cont)
                {
                    GameData.PutItemInContentInView(EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>(),
                        ItemChooserContent.GetComponent<RectTransform>(), ItemChooserScroll.GetComponent<RectTransform>());
                }
            }
            _prev = EventSystem.current.currentSelectedGameObject;
        }
    }

    /// <summary>
    /// Both overrides are empty; this page fills its Menu in UpdateNavigation.
    /// </summary>
    public override void InitSelectables()
    {

    }

    public override void ClearSelectables()
    {
    }
}
