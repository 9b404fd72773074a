/*
 * Lets the player restyle the player character or any non-baby member of the player's household,
 * slot by slot, with an optional dye for clothes, and then pay for and commit the changes. Start
 * wires the buttons once, and OnEnable builds the list of characters and calls Initialize, which
 * snapshots the character's cosmetics and inks into _originalCosmetics and _originalInks. Clicking
 * a slot opens a chooser grid whose boxes run EquipClothing; it edits the character's Cosmetics
 * and CosmeticInks at once for preview and records a price per slot in _costs, which UpdateCost
 * sums with _inkCost. Apply moves items between the player's and the tailor's inventories, charges
 * coins and re-snapshots, while Revert restores the snapshot before another tab's character is
 * loaded. UpdateNavigation rebuilds the explicit gamepad navigation after each of these state
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = FMOD.Debug;
using ScriptableObjects;
using static StartingInventory;

public class TailorScreen : MonoBehaviour
{
    /// <summary>
    /// Per-slot settings assigned in the inspector. One instance per slot box, and the same
    /// instance is used as the key in _costs, so each slot carries its own pending price.
    /// </summary>
    [Serializable]
    public class SlotData
    {
        public GenericItemBox ItemBox;
        public CosmeticSlots Slot;
        /// <summary>
        /// Each entry is a comma-separated list of alternatives. An item must satisfy every entry,
        /// and one alternative per entry is enough; a leading '!' means the tag must be absent. For
        /// example, ["Hat", "Winter, !Formal"] accepts an item tagged Hat that is either Winter or
        /// not Formal. An empty array accepts every item.
        /// </summary>
        public String[] Tags;
        /// <summary>
        /// Catalogue mode: the chooser lists every tag-matching item rather than owned pieces, and
        /// Apply moves no inventory for this slot, so only the coin price changes hands.
        /// </summary>
        public Boolean Collected;
        public Boolean OnSale;
        public Boolean HairColor;
        /// <summary>
        /// Adds a first chooser entry built from the NoneItem id; picking it removes the slot's
        /// cosmetic instead of equipping that item.
        /// </summary>
        public Boolean None;
        /// <summary>
        /// Marks the slot whose entries carry a "Dye" status and which shows the ink chooser.
        /// EquipClothing, OnDyeColorClick and Apply all tie the dye to CosmeticSlots.CLOTHES.
        /// </summary>
        public Boolean CanDye;
        /// <summary>
        /// For a kid, the chooser ignores Tags and lists child-tagged items for the slot at no
        /// cost, and Apply skips the slot entirely.
        /// </summary>
        public Boolean KidFree;
        /// <summary>
        /// Greys out the slot box while the edited character is a kid.
        /// </summary>
        public Boolean KidDisabled;
    }

    public GameObject OutfitTab;
    public GameObject ItemChooserTab;
    public GameObject ItemChooserContent;
    public Button ItemChooserClose;
    public GameObject InksChooser;
    public DyeOption[] DyeColors;
    public ScrollRect ItemChooserScroll;
    /// <summary>
    /// UpdateNavigation indexes Slots[0] to Slots[7] directly as two rows of four, with 0–3 on top
    /// and 4–7 below. The array therefore needs at least eight entries in that order.
    /// </summary>
    public SlotData[] Slots;
    public Button FlipButton;
    public GenericItemBox ItemBoxPrefab;
    public Button ApplyButton;
    public TextMeshProUGUI ApplyText;
    public Button CancelButton;
    public TextMeshProUGUI CancelText;
    public TextMeshProUGUI CurrentCoins;
    public GameObject CostCoinsBackground;
    public TextMeshProUGUI CostCoins;
    /// <summary>
    /// Id of the catalogue item that stands for "nothing". A chooser entry with this id equips null
    /// and never sets a price.
    /// </summary>
    public long NoneItem = 5L;
    private static string CurrentCoinFormat = "{0}";
    /// <summary>
    /// Items listed as greyed-out entries when they are neither owned, collected nor sold by the
    /// tailor. Start copies their ids into _allowed.
    /// </summary>
    public StartingInventory Allowed;
    /// <summary>
    /// Must equal the column count of the chooser grid's layout, because UpdateNavigation derives
    /// up and down neighbours by stepping this many indices.
    /// </summary>
    public int ItemsPerRow = 5;
    public TailorScreenTab[] Tabs;
    public SelectableMenu Menu;

    /// <summary>
    /// Total of _inkCost and every value in _costs, recomputed by UpdateCost and taken from the
    /// player's coins in Apply.
    /// </summary>
    private int _currentCost;
    /// <summary>
    /// Price of the item last picked in each slot this session, or 0 when it was owned or free.
    /// Keying by slot means re-picking replaces the price instead of adding to it.
    /// </summary>
    private Dictionary<SlotData, int> _costs;
    /// <summary>
    /// Entry last equipped in a dyeable slot, including its "Dye" status. Apply uses it as the
    /// exact key to take the new clothes out of the owner's inventory.
    /// </summary>
    private StaticItem _originalClothes;
    /// <summary>
    /// Price of the selected dye when it is not free. It is reset to 0 whenever a dyeable item is
    /// picked, so a pending dye purchase is dropped with the old piece.
    /// </summary>
    private int _inkCost;
    private bool _usedInk;
    /// <summary>
    /// Snapshot taken by Initialize and again after Apply. It is the baseline for change detection
    /// in UpdateCost, for Revert and for the pieces Apply returns to inventory.
    /// </summary>
    private Dictionary<CosmeticSlots, BaseItem> _originalCosmetics;
    private Dictionary<CosmeticSlots, InkType> _originalInks;
    private HashSet<long> _allowed;
    /// <summary>
    /// Clickable chooser boxes in creation order. Grid navigation depends on that order; disabled
    /// entries are not in the list.
    /// </summary>
    private List<GenericItemBox> _items;
    /// <summary>
    /// Slot whose dye is being edited; OnDyeColorClick sets it to the CLOTHES slot.
    /// </summary>
    private SlotData _current;
    private Character _character;
    /// <summary>
    /// Editable characters, where index i belongs to Tabs[i]. Index 0 is always the player
    /// character.
    /// </summary>
    private List<Character> _characters;
    /// <summary>
    /// Chooser button clicked last. The dye buttons navigate up to it so focus returns to the
    /// chosen piece.
    /// </summary>
    private Selectable _lastButton;

    // Start is called before the first frame update
    private void Start()
    {
        FlipButton.onClick.AddListener(Flip);
        for (int i = 0; i < Slots.Length; i++)
        {
            // The closure is built in a separate method so each slot's action captures its own
            // SlotData.
            Slots[i].ItemBox.ClickAction = GetOpenChooserAction(Slots[i]);
        }

        ItemChooserClose.onClick.AddListener(CloseChooser);

        // Default cosmetics are marked as collected, so Collected-mode slots offer them for free.
        foreach (InventoryInfo invInfo in GameData.Instance.ConfigData.DefaultCosmetics.Items)
        {
            GameData.Instance.Collected.Add(invInfo.Item);
        }

        // Cancel hands control to GameData.TailorFinished rather than to a method of this class.
        CancelButton.onClick.AddListener(GameData.Instance.TailorFinished);
        ApplyButton.onClick.AddListener(Apply);

        _allowed = new HashSet<long>();
        foreach (InventoryInfo invInfo in Allowed.Items)
        {
            _allowed.Add(invInfo.Item);
        }

        for (int i = 0; i < DyeColors.Length; i++)
        {
            // The loop variable is copied because a for-loop variable is shared by all closures.
            // Capturing i itself would give every button the value DyeColors.Length once the loop
            // ends.
            int index = i;
            DyeColors[i].Button.onClick.AddListener(() => OnDyeColorClick(index));
        }

        for (int i = 0; i < Tabs.Length; i++)
        {
            int index = i;
            Tabs[i].Tab.onClick.AddListener(() => OnTabClick(index));
        }
    }

    /// <summary>
    /// Closing the chooser brings the character tabs back and re-registers the main-view buttons,
    /// because the chooser's buttons are no longer reachable.
    /// </summary>
    public void CloseChooser()
    {
        ItemChooserTab.SetActive(false);
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
        SetTabsVisible();
        UpdateNavigation();
    }

    /// <summary>
    /// With a single character every tab stays hidden. Otherwise tab i shows character i, and tabs
    /// beyond the character count are hidden. For example, 3 characters and 5 tabs leaves tabs 0–2
    /// visible with portraits and tabs 3–4 hidden. Characters beyond the tab count get no tab.
    /// </summary>
    void SetTabsVisible()
    {
        if (_characters.Count == 1)
        {
            for (int j = 0; j < Tabs.Length; j++)
            {
                Tabs[j].Tab.gameObject.SetActive(false);
            }
            return;
        }

        int i = 0;
        for (; i < Tabs.Length && i < _characters.Count; i++)
        {
            Tabs[i].Tab.gameObject.SetActive(true);
            Tabs[i].Portrait.Character = _characters[i];
        }

        for (; i < Tabs.Length; i++)
        {
            Tabs[i].Tab.gameObject.SetActive(false);
        }
    }

    void HideTabs()
    {
        for (int i = 0; i < Tabs.Length; i++)
        {
            Tabs[i].Tab.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Clearing first removes slots that were filled after the snapshot; copying back then restores
    /// the exact earlier contents for both items and inks.
    /// </summary>
    public void Revert()
    {
        _character.Cosmetics.Clear();
        foreach (KeyValuePair<CosmeticSlots, BaseItem> kvp in _originalCosmetics)
        {
            _character.Cosmetics[kvp.Key] = kvp.Value;
        }
        _character.CosmeticInks.Clear();
        foreach (KeyValuePair<CosmeticSlots, InkType> kvp in _originalInks)
        {
            _character.CosmeticInks[kvp.Key] = kvp.Value;
        }
    }

    /// <summary>
    /// Each time the screen opens, editing restarts on the player character. Household members are
    /// added once each, and only if they belong to the player's house and are not babies.
    /// </summary>
    private void OnEnable()
    {
        MenuManager.RegisterMenu(Menu);
        _character = GameData.Instance.PlayerCharacter;
        _characters = new List<Character>();
        _characters.Add(GameData.Instance.PlayerCharacter);
        foreach (KeyValuePair<Character, House> kvp in GameData.Instance.CharacterToHouses)
        {
            if (GameData.Instance.PlayerHouse == kvp.Value && !_characters.Contains(kvp.Key) && !kvp.Key.IsBaby())
            {
                _characters.Add(kvp.Key);
            }
        }

        ItemChooserTab.SetActive(false);
        SetTabsVisible();
        Initialize();
    }

    /// <summary>
    /// Prepares the screen for _character. Defaults are applied before the snapshot is taken, so
    /// they never count as unapplied changes.
    /// </summary>
    void Initialize()
    {
        GameData.Instance.AddCurrentlyEquippedToCollected(_character);

        ApplyButton.interactable = false;
        CancelText.text = GameData.GetLocalizedUIString("Tailor - Exit");

        // Hair falls back to BROWN when no ink is set. OpenItemChooser later reads this key
        // without checking for it when HairColor is set.
        if (!_character.CosmeticInks.ContainsKey(CosmeticSlots.HAIR))
        {
            _character.CosmeticInks[CosmeticSlots.HAIR] = InkType.BROWN;
        }


        // Beard ink always mirrors hair ink here and overwrites any separate beard ink.
        _character.CosmeticInks[CosmeticSlots.BEARD] = _character.CosmeticInks[CosmeticSlots.HAIR];

        _costs = new Dictionary<SlotData, int>();
        // Shows 0 when the player has no Coin entry.
        CurrentCoins.text = String.Format(CurrentCoinFormat, GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] : 0);
        CostCoinsBackground.SetActive(false);
        _currentCost = 0;

        _inkCost = 0;
        // ToDictionary builds new dictionaries, so later edits to the character's Cosmetics and
        // CosmeticInks leave the snapshot unchanged.
        _originalCosmetics = _character.Cosmetics.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        _originalInks = _character.CosmeticInks.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

        bool isKid = _character.IsKid();

        // Each slot box is reset to show the worn item and ink with no price. A missing ink and
        // InkType.NONE are both shown as no ink.
        foreach (SlotData slotData in Slots)
        {
            if (slotData.KidDisabled && isKid)
            {
                slotData.ItemBox.SetEnabled(false);
            }
            else
            {
                slotData.ItemBox.SetEnabled(true);
            }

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

        UpdateNavigation();
    }

    /// <summary>
    /// Unapplied edits on the outgoing character are discarded first, and only then is the
    /// selection switched. The walking script's sprite is pointed at the new character so the
    /// preview shows them, and Initialize takes a fresh snapshot.
    /// </summary>
    void OnTabClick(int i)
    {
        Revert();
        _character = _characters[i];
        GameData.Instance.GetPlayerWalkingScript().SpriteReferences.Character = _character;
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        Initialize();
    }

    Action GetOpenChooserAction(SlotData slotData)
    {
        return () => { OpenItemChooser(slotData); };
    }

    /// <summary>
    /// Rebuilds the chooser for one slot. It collects (entry, price) pairs in one of three ways,
    /// creates clickable boxes and then greyed-out boxes, and sets up the dye chooser.
    /// </summary>
    void OpenItemChooser(SlotData data)
    {
        bool isKid = _character.IsKid();

        ItemChooserTab.SetActive(true);
        HideTabs();

        // Children are gathered into a list before any is destroyed, so the transform is not
        // enumerated while it changes. DestroyImmediate removes them at once, so the new boxes are
        // the only content.
        List<GameObject> objs = new List<GameObject>();
        foreach (Transform child in ItemChooserContent.transform)
        {
            objs.Add(child.gameObject);
        }
        foreach (GameObject go in objs)
        {
            GameObject.DestroyImmediate(go);
        }



        // items become clickable boxes whose price is shown when above 0; disabledItems become
        // greyed-out boxes with no click action.
        List<Tuple<StaticItem, int>> items = new List<Tuple<StaticItem, int>>();
        List<Tuple<StaticItem, int>> disabledItems = new List<Tuple<StaticItem, int>>();
        if (data.None)
        {
            items.Add(new Tuple<StaticItem, int>(new StaticItem(BaseItem.AllItemsById[NoneItem], null), 0));
        }

        // The tailor's stock is the Inventory of the ProfessionData entry whose key is named
        // "Tailor". The same lookup is repeated in UpdateInks and Apply.
        var merchant = GameData.Instance.ProfessionData
            .FirstOrDefault(profData => profData.Key.name == "Tailor");
        var merchantInventory = merchant.Value.Inventory;

        string[] tags = data.Tags;

        // Kid mode applies only to a kid in a KidFree slot. Otherwise Collected picks catalogue
        // mode, and any remaining slot lists what was worn or is carried.
        if (isKid && data.KidFree)
        {
            foreach (BaseItem baseItem in BaseItem.AllItemsById.Values)
            {
                // Matches on the slot's cosmetic tag name plus "Child" and excludes Costume and
                // Funeral pieces. Napoleon-tagged pieces appear only once that quest chain is
                // complete, and every entry is free.
                if (baseItem.Tags.Contains(BaseItem.CosmeticNames[data.Slot]) && baseItem.Tags.Contains("Child") && !baseItem.Tags.Contains("Costume") && !baseItem.Tags.Contains("Funeral"))
                {
                    if (!baseItem.Tags.Contains("Napoleon") || GameData.Instance.NapoleonData.QuestChainComplete)
                    {
                        items.Add(new Tuple<StaticItem, int>(new StaticItem(baseItem, null), 0));
                    }
                }
            }
        }
        else if (data.Collected)
        {
            foreach (KeyValuePair<long, BaseItem> kvp in BaseItem.AllItemsById)
            {
                bool tagsMatch = true;
                // Each entry of Tags must be met. For a "!tag" alternative, an item that has the
                // tag moves on to the next alternative, and one that lacks it counts as a match.
                foreach (string tr in tags)
                {
                    string[] tagArr = tr.Split(",");
                    bool matches = false;
                    foreach (string t in tagArr)
                    {
                        string tagStr = t.Trim();
                        if (tagStr[0] == '!')
                        {
                            if (kvp.Value.Tags.Contains(tagStr.Substring(1))) continue;
                            matches = true;
                            break;
                        }
                        if (kvp.Value.Tags.Contains(tagStr))
                        {
                            matches = true;
                            break;
                        }
                    }
                    if (!matches)
                    {
                        tagsMatch = false;
                        break;
                    }
                }

                if (tagsMatch)
                {
                    // A collected item is free. Otherwise a piece the tailor stocks is sold at
                    // Shop.BuyPrice, a piece in _allowed is shown disabled, and anything else is
                    // left out.
                    if (GameData.Instance.Collected.Contains(kvp.Value.Id))
                    {
                        items.Add(new Tuple<StaticItem, int>(new StaticItem(kvp.Value, null), 0));
                    }
                    else
                    {
                        StaticItem add = new StaticItem(kvp.Value, null);
                        if (merchantInventory.ContainsKey(add))
                        {
                            items.Add(new Tuple<StaticItem, int>(add, Shop.BuyPrice(new ItemOrAnimal(add))));
                        }
                        else if (_allowed.Contains(add.BaseItem.Id))
                        {
                            disabledItems.Add(new Tuple<StaticItem, int>(add, 0));
                        }
                    }
                }
            }
        }
        else
        {
            // Inventory mode: entries come from what the character wore at the snapshot and what
            // the player carries, so swapping pieces costs nothing.
            foreach (KeyValuePair<long, BaseItem> kvp in BaseItem.AllItemsById)
            {
                bool tagsMatch = true;
                foreach (string tr in tags)
                {
                    string[] tagArr = tr.Split(",");
                    bool matches = false;
                    foreach (string t in tagArr)
                    {
                        string tagStr = t.Trim();
                        if (tagStr[0] == '!')
                        {
                            if (kvp.Value.Tags.Contains(tagStr.Substring(1))) continue;
                            matches = true;
                            break;
                        }
                        if (kvp.Value.Tags.Contains(tagStr))
                        {
                            matches = true;
                            break;
                        }
                    }
                    if (!matches)
                    {
                        tagsMatch = false;
                        break;
                    }
                }
                if (tagsMatch)
                {
                    List<StaticItem> addItems = new List<StaticItem>();

                    // Every originally worn slot is scanned, not only this one, so a piece worn
                    // anywhere is offered. In a dyeable slot the worn ink is attached as a "Dye"
                    // status, so picking the worn piece again keeps its colour.
                    foreach (KeyValuePair<CosmeticSlots, BaseItem> cosmeticKvp in _originalCosmetics)
                    {
                        if (data.CanDye)
                        {
                            if (cosmeticKvp.Value == kvp.Value)
                            {

                                if (_originalInks.ContainsKey(cosmeticKvp.Key) && _originalInks[cosmeticKvp.Key] != InkType.NONE)
                                {
                                    StaticItem add = new StaticItem(cosmeticKvp.Value, new Dictionary<String, long>() { { "Dye", GameData.InkToItem[_originalInks[cosmeticKvp.Key]].Id } });
                                    if (!addItems.Contains(add))
                                    {
                                        addItems.Add(add);
                                    }
                                }
                                else
                                {
                                    StaticItem add = new StaticItem(cosmeticKvp.Value, null);
                                    if (!addItems.Contains(add))
                                    {
                                        addItems.Add(add);
                                    }
                                }
                            }
                        }
                        else
                        {
                            if (cosmeticKvp.Value == kvp.Value)
                            {
                                StaticItem add = new StaticItem(cosmeticKvp.Value, null);
                                if (!addItems.Contains(add))
                                {
                                    addItems.Add(add);
                                }
                            }
                        }
                    }

                    // The player character's inventory is used even while another household member
                    // is edited. Only entries with a count of at least 1 are offered.
                    foreach (KeyValuePair<StaticItem, int> invKvp in GameData.Instance.PlayerCharacter.Inventory)
                    {
                        if (invKvp.Value >= 1 && invKvp.Key.BaseItem == kvp.Value)
                        {
                            // Inventory keys already listed, such as the worn piece with the same
                            // dye, are skipped. Keys that differ by dye are still distinct entries.
                            if (!addItems.Contains(invKvp.Key))
                            {
                                addItems.Add(invKvp.Key);
                            }
                        }
                    }

                    // When the piece is neither worn nor carried, the same shop-or-allowed
                    // fallback as in catalogue mode applies.
                    if (addItems.Count == 0)
                    {
                        StaticItem add = new StaticItem(kvp.Value, null);
                        if (merchantInventory.ContainsKey(add))
                        {
                            items.Add(new Tuple<StaticItem, int>(add, Shop.BuyPrice(new ItemOrAnimal(add))));
                        }
                        else if (_allowed.Contains(add.BaseItem.Id))
                        {
                            disabledItems.Add(new Tuple<StaticItem, int>(add, 0));
                        }
                    }
                    else
                    {
                        foreach (StaticItem item in addItems)
                        {
                            items.Add(new Tuple<StaticItem, int>(item, 0));
                        }
                    }
                }
            }
        }

        // Hair-coloured slots preview every entry with the character's current hair ink.
        BaseItem hairInk = null;
        if (data.HairColor)
        {
            hairInk = GameData.InkToItem[_character.CosmeticInks[CosmeticSlots.HAIR]];
        }

        _items = new List<GenericItemBox>();
        foreach (Tuple<StaticItem, int> tuple in items)
        {
            // inkItem starts as the hair ink. For a dyeable slot it is replaced by the entry's
            // "Dye" status, so the click action re-applies that exact dye.
            StaticItem copy = tuple.Item1;
            BaseItem inkItem = hairInk;
            GenericItemBox itemBox = Instantiate(ItemBoxPrefab, ItemChooserContent.transform);
            itemBox.HoverInfo = false;
            itemBox.BaseItem = tuple.Item1.BaseItem;
            itemBox.StaticItem = tuple.Item1;
            if (tuple.Item2 > 0)
            {
                itemBox.CoinValue = tuple.Item2;
            }
            if (data.HairColor)
            {
                itemBox.Ink = inkItem;
            }
            else if (data.CanDye && tuple.Item1.Status.ContainsKey("Dye"))
            {
                inkItem = BaseItem.AllItemsById[tuple.Item1.Status["Dye"]];
            }
            // Choosing the NoneItem entry passes a null item with a price of 0, which makes
            // EquipClothing clear the slot.
            if (tuple.Item1.BaseItem.Id == NoneItem)
            {
                itemBox.ClickAction = EquipClothing(null, data, inkItem, 0, itemBox.ThisButton);
            }
            else
            {
                itemBox.ClickAction = EquipClothing(tuple.Item1, data, inkItem, tuple.Item2, itemBox.ThisButton);
            }
            itemBox.Update();
            // Only clickable boxes are kept for grid navigation.
            _items.Add(itemBox);
        }

        foreach (Tuple<StaticItem, int> tuple in disabledItems)
        {
            GenericItemBox itemBox = Instantiate(ItemBoxPrefab, ItemChooserContent.transform);
            itemBox.HoverInfo = false;
            itemBox.BaseItem = tuple.Item1.BaseItem;
            itemBox.StaticItem = tuple.Item1;
            itemBox.SetEnabled(false);
            if (data.HairColor)
            {
                itemBox.Ink = hairInk;
            }
            itemBox.Update();
        }

        // The dye buttons are filled from the slot's current item and ink. This reads
        // _character.Cosmetics[data.Slot] directly, so the slot is expected to be filled.
        if(data.CanDye)
        {
            var item = _character.Cosmetics[data.Slot];
            Dictionary<string, long> status = null;
            if (_character.CosmeticInks.ContainsKey(data.Slot) && _character.CosmeticInks[data.Slot] != InkType.NONE)
            {
                status = new Dictionary<string, long>();
                status["Dye"] = GameData.InkToItem[_character.CosmeticInks[data.Slot]].Id;
            }
            StaticItem staticItem = new StaticItem(_character.Cosmetics[data.Slot], status);
            UpdateInks(staticItem, data);
        }
        else
        {
            InksChooser.SetActive(false);
        }

        UpdateNavigation();
    }

    /// <summary>
    /// Rotates the "Stand" destination of the current scene through RIGHT_FRONT, RIGHT_BACK,
    /// LEFT_BACK, LEFT_FRONT and back to RIGHT_FRONT. Any other facing is left unchanged.
    /// </summary>
    void Flip()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        UnityAtlas atlas = GameData.Instance._atlas;
        UnityDestination dest = atlas.DestinationsBySceneAndName[atlas.CurrentScene]["Stand"];

        switch (dest.Facing)
        {
            case Facing.RIGHT_FRONT:
                dest.Facing = Facing.RIGHT_BACK;
                break;
            case Facing.RIGHT_BACK:
                dest.Facing = Facing.LEFT_BACK;
                break;
            case Facing.LEFT_BACK:
                dest.Facing = Facing.LEFT_FRONT;
                break;
            case Facing.LEFT_FRONT:
                dest.Facing = Facing.RIGHT_FRONT;
                break;
        }
    }

    /// <summary>
    /// Builds the click action for one chooser entry. The character is changed at once so the
    /// preview updates, and the pending price is recorded for the slot. Nothing is paid or moved
    /// between inventories until Apply.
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
                    // Choosing a dyeable piece stores it for Apply and drops any pending dye
                    // price. The ink becomes the entry's dye, or none at all.
                    _originalClothes = staticItem;
                    _inkCost = 0;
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
            // A price of 0 is shown as no price.
            slotData.ItemBox.CoinValue = cost == 0 ? (int?) null : cost;
            slotData.ItemBox.UpdateCoinValue();

            // Example: picking a 40-coin piece and then a 25-coin piece in the same slot leaves 25
            // in _costs, not 65.
            _costs[slotData] = cost;
            UpdateCost();

            // A dyeable pick refreshes the dye buttons and navigation. With a gamepad, focus moves
            // to the first enabled dye only when at least two are enabled. For example, with dyes
            // 0 and 3 enabled, lastSelectable becomes 0, dye 3 sets putFocus, and dye 0 is
            // selected; with one enabled dye, focus stays on the piece.
            if (slotData.CanDye)
            {
                _current = slotData;
                UpdateInks(staticItem, slotData);
                UpdateNavigation();
                if (GameInputManager.GamepadActive)
                {
                    int lastSelectable = -1;
                    bool putFocus = false;
                    for (int i = 0; i < DyeColors.Length; i++)
                    {
                        if (DyeColors[i].Button.interactable)
                        {
                            if (lastSelectable == -1)
                            {
                                lastSelectable = i;
                            }
                            else
                            {
                                putFocus = true;
                                break;
                            }
                        }
                    }
                    if (putFocus)
                    {
                        DyeColors[lastSelectable].Button.Select();
                    }
                }
            }
        };
    }

    void UpdateCost()
    {
        // The pending dye price is the starting value, and the price of every slot is added to it.
        _currentCost = _inkCost;

        foreach (KeyValuePair<SlotData, int> kvp in _costs)
        {
            _currentCost += kvp.Value;
        }

        // Anything to pay needs at least as many coins as the cost. For example, with a cost of
        // 30, 29 coins disables Apply and 30 enables it.
        if (_currentCost > 0)
        {
            CostCoinsBackground.SetActive(true);
            CostCoins.text = String.Format(CurrentCoinFormat, _currentCost);
            ApplyText.text = GameData.GetLocalizedUIString("Tailor - Buy & Apply");
            int coins = GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] : 0;
            ApplyButton.interactable = coins >= _currentCost;
            CancelText.text = GameData.GetLocalizedUIString("Tailor - Cancel");
        }
        else
        {
            CostCoinsBackground.SetActive(false);
            ApplyText.text = GameData.GetLocalizedUIString("Tailor - Apply");
            // Equal counts plus every current key present in the snapshot with the same value
            // means the dictionaries match. For example, a snapshot of {HAT: a, CLOTHES: b}
            // against a current {HAT: a} fails on the counts. Apply is then offered only when
            // something differs, and the cancel button reads Exit when nothing does.
            bool notChanged = _originalCosmetics.Count == _character.Cosmetics.Count
                && _originalInks.Count == _character.CosmeticInks.Count;
            if (notChanged)
            {
                foreach (KeyValuePair<CosmeticSlots, BaseItem> kvp in _character.Cosmetics)
                {
                    if (!_originalCosmetics.ContainsKey(kvp.Key) ||
                        _originalCosmetics[kvp.Key] != kvp.Value)
                    {
                        notChanged = false;
                        break;
                    }
                }
            }
            if (notChanged)
            {
                foreach (KeyValuePair<CosmeticSlots, InkType> kvp in _character.CosmeticInks)
                {
                    if (!_originalInks.ContainsKey(kvp.Key) ||
                        _originalInks[kvp.Key] != kvp.Value)
                    {
                        notChanged = false;
                        break;
                    }
                }
            }
            ApplyButton.interactable = !notChanged;
            CancelText.text = notChanged ? GameData.GetLocalizedUIString("Tailor - Exit") : GameData.GetLocalizedUIString("Tailor - Cancel");
        }
    }

    /// <summary>
    /// DefaultClothesInk returns -1 for an item that cannot be dyed, and then the ink chooser is
    /// hidden. Otherwise each dye button is enabled when any one of these holds: the character is a
    /// kid, the dye is the item's default, the tailor sells that ink, the player carries it, it is
    /// the slot's current ink, or DyesUnlocked has it unlocked for this base item, indexed through
    /// InkToIndex.
    /// </summary>
    void UpdateInks(StaticItem item, SlotData slotData)
    {
        bool isKid = _character.IsKid();

        var merchant = GameData.Instance.ProfessionData
            .FirstOrDefault(profData => profData.Key.name == "Tailor");
        var merchantInventory = merchant.Value.Inventory;

        int ink = GameData.DefaultClothesInk(item.BaseItem);
        if (ink == -1)
        {
            InksChooser.SetActive(false);
        }
        else
        {
            InksChooser.SetActive(true);

            for (int i = 0; i < DyeColors.Length; i++)
            {
                if (isKid || ink == GameData.InkToIndex[DyeColors[i].Dye] || merchantInventory.Keys.Any(inv => inv.BaseItem.Id == GameData.InkToItem[DyeColors[i].Dye].Id) || GameData.Instance.PlayerCharacter.Inventory.Keys.Any(inv => inv.BaseItem.Id == GameData.InkToItem[DyeColors[i].Dye].Id) || (_character.CosmeticInks.ContainsKey(slotData.Slot) && _character.CosmeticInks[slotData.Slot] == DyeColors[i].Dye) || (GameData.Instance.DyesUnlocked.ContainsKey(item.BaseItem.Id) && GameData.Instance.DyesUnlocked[item.BaseItem.Id][GameData.InkToIndex[DyeColors[i].Dye]]))
                {
                    DyeColors[i].Button.interactable = true;
                }
                else
                {
                    DyeColors[i].Button.interactable = false;
                }
            }
        }
    }

    /// <summary>
    /// Settles each CosmeticSlots value against the snapshot and then charges _currentCost. A
    /// filled slot whose base item is unchanged may have changed dye, a filled slot with a new item
    /// has a piece swapped, and a slot that was emptied gets its old piece back in inventory.
    /// </summary>
    void Apply()
    {
        Array slots = Enum.GetValues(typeof(CosmeticSlots));

        var merchant = GameData.Instance.ProfessionData
            .FirstOrDefault(profData => profData.Key.name == "Tailor");
        var merchantInventory = merchant.Value.Inventory;

        bool isKid = _character.IsKid();
        // For kids this is recomputed for every slot, so only KidFree slots are skipped. For
        // adults it stays false.
        bool kidFreeForAll = false;

        foreach (CosmeticSlots slot in slots)
        {
            if (isKid)
            {
                SlotData slotData = Slots.FirstOrDefault(candidate => candidate.Slot == slot);
                kidFreeForAll = slotData != null && slotData.KidFree;
            }
            if (kidFreeForAll)
            {
                continue;
            }

            if (_character.Cosmetics.ContainsKey(slot))
            {
                if (_originalCosmetics.ContainsKey(slot) && _originalCosmetics[slot] == _character.Cosmetics[slot])
                {
                    // Only a change to an ink other than NONE is considered. A charge is made when
                    // the CLOTHES ink differs from the worn clothes' default and DyesUnlocked has
                    // not unlocked it for this slot's item. With _inkCost at 0 the ink came from
                    // the player's own stock; otherwise it was priced and the coins come through
                    // _currentCost.
                    if (_character.CosmeticInks.ContainsKey(slot) && _character.CosmeticInks[slot] != InkType.NONE && (!_originalInks.ContainsKey(slot) || _originalInks[slot] != _character.CosmeticInks[slot]))
                    {
                        BaseItem baseItem = _character.Cosmetics[slot];
                        int defaultInk = GameData.DefaultClothesInk(_character.Cosmetics[CosmeticSlots.CLOTHES]);
                        if (_character.CosmeticInks.ContainsKey(CosmeticSlots.CLOTHES) && _character.CosmeticInks[CosmeticSlots.CLOTHES] != InkType.NONE && GameData.InkToIndex[_character.CosmeticInks[CosmeticSlots.CLOTHES]] != defaultInk && (!GameData.Instance.DyesUnlocked.ContainsKey(baseItem.Id) || !GameData.Instance.DyesUnlocked[baseItem.Id][GameData.InkToIndex[_character.CosmeticInks[CosmeticSlots.CLOTHES]]]))
                        {
                            //decrement ink as if you bought it
                            if (_inkCost == 0)
                            {
                                StaticItem remove = new StaticItem(GameData.InkToItem[_character.CosmeticInks[CosmeticSlots.CLOTHES]], null);
                                // A count above 1 is lowered, and the last one removes the key, so
                                // no entry is left with a count of 0.
                                if (GameData.Instance.PlayerCharacter.Inventory[remove] > 1)
                                {
                                    GameData.Instance.PlayerCharacter.Inventory[remove]--;
                                }
                                else
                                {
                                    GameData.Instance.PlayerCharacter.Inventory.Remove(remove);
                                }
                                GameData.Instance.IncrementDyeAchievement();
                            }
                            else
                            {
                                //decrement merchant inventory, added to actual inventory when added to cost
                                StaticItem remove = new StaticItem(GameData.InkToItem[_character.CosmeticInks[CosmeticSlots.CLOTHES]], null);
                                if (merchantInventory[remove] > 1)
                                {
                                    merchantInventory[remove]--;
                                }
                                else
                                {
                                    merchantInventory.Remove(remove);
                                }

                                _inkCost = 0;
                                GameData.Instance.IncrementDyeAchievement();
                            }
                        }
                    }
                }
                else
                {
                    // A slot with a new item. Collected slots move no items. Other slots take the
                    // new piece from the tailor when a price was recorded, or from the player
                    // otherwise, and return the old piece to the player.
                    bool foundSlot = false;
                    foreach (SlotData slotData in Slots)
                    {
                        if (slotData.Slot == slot)
                        {
                            if (slotData.Collected)
                            {
                                foundSlot = true;
                                break;
                            }
                            // For example, a piece bought for 40 leaves the tailor's stock, while
                            // a shirt taken from the player's own inventory leaves the player's.
                            Dictionary<StaticItem, int> ownerInventory = _costs.ContainsKey(slotData) && _costs[slotData] > 0 ? merchantInventory : GameData.Instance.PlayerCharacter.Inventory;
                            if (slot == CosmeticSlots.CLOTHES)
                            {
                                // CLOTHES uses the stored entry as the key because it carries the
                                // chosen dye, and that dye must match the inventory key. Other
                                // slots look up the undyed piece.
                                var key = _originalClothes;
                                if (ownerInventory.ContainsKey(key) && ownerInventory[key] > 0)
                                {
                                    if (ownerInventory[key] > 1)
                                    {
                                        ownerInventory[key]--;
                                    }
                                    else
                                    {
                                        ownerInventory.Remove(key);
                                    }
                                }
                                else
                                {
                                    throw new Exception("Inventory didn't have clothes");
                                }

                                // The same dye charge as for an unchanged piece, checked against
                                // the new clothes' unlock state.
                                int defaultInk = GameData.DefaultClothesInk(_character.Cosmetics[CosmeticSlots.CLOTHES]);
                                if (_character.CosmeticInks.ContainsKey(CosmeticSlots.CLOTHES) && _character.CosmeticInks[CosmeticSlots.CLOTHES] != InkType.NONE && GameData.InkToIndex[_character.CosmeticInks[CosmeticSlots.CLOTHES]] != defaultInk && (!GameData.Instance.DyesUnlocked.ContainsKey(key.BaseItem.Id) || !GameData.Instance.DyesUnlocked[key.BaseItem.Id][GameData.InkToIndex[_character.CosmeticInks[CosmeticSlots.CLOTHES]]]))
                                {
                                    //decrement ink as if you bought it
                                    if (_inkCost == 0)
                                    {
                                        StaticItem remove = new StaticItem(GameData.InkToItem[_character.CosmeticInks[CosmeticSlots.CLOTHES]], null);
                                        if (GameData.Instance.PlayerCharacter.Inventory[remove] > 1)
                                        {
                                            GameData.Instance.PlayerCharacter.Inventory[remove]--;
                                        }
                                        else
                                        {
                                            GameData.Instance.PlayerCharacter.Inventory.Remove(remove);
                                        }
                                        GameData.Instance.IncrementDyeAchievement();
                                    }
                                    else
                                    {
                                        StaticItem remove = new StaticItem(GameData.InkToItem[_character.CosmeticInks[CosmeticSlots.CLOTHES]], null);
                                        if (merchantInventory[remove] > 1)
                                        {
                                            merchantInventory[remove]--;
                                        }
                                        else
                                        {
                                            merchantInventory.Remove(remove);
                                        }
                                        GameData.Instance.IncrementDyeAchievement();
                                    }
                                }
                            }
                            else
                            {
                                StaticItem key = new StaticItem(_character.Cosmetics[slot], null);
                                if (ownerInventory.ContainsKey(key) && ownerInventory[key] > 0)
                                {
                                    if (ownerInventory[key] > 1)
                                    {
                                        ownerInventory[key]--;
                                    }
                                    else
                                    {
                                        ownerInventory.Remove(key);
                                    }
                                }
                                else
                                {
                                    throw new Exception("Inventory didn't have clothes");
                                }
                            }

                            // The old piece returns to the player, with its original dye as status
                            // for CLOTHES. For example, a shirt worn in BLUE comes back as a shirt
                            // with a BLUE "Dye" status and adds 1 to an existing count.
                            if (_originalCosmetics.ContainsKey(slot))
                            {
                                Dictionary<string, long> status = null;
                                if (slot == CosmeticSlots.CLOTHES && _originalInks.ContainsKey(slot) && _originalInks[slot] != InkType.NONE)
                                {
                                    status = new Dictionary<string, long>();
                                    status["Dye"] = GameData.InkToItem[_originalInks[slot]].Id;
                                }
                                StaticItem old = new StaticItem(_originalCosmetics[slot], status);
                                if (!GameData.Instance.PlayerCharacter.Inventory.ContainsKey(old))
                                {
                                    GameData.Instance.PlayerCharacter.Inventory[old] = 0;
                                }
                                GameData.Instance.PlayerCharacter.Inventory[old] += 1;
                            }

                            foundSlot = true;
                            break;
                        }
                    }
                    if (!foundSlot)
                    {
                        throw new Exception("Could not find cosmetic slot data");
                    }
                }
            }
            else
            {
                // A slot that was emptied returns its original piece to the player unless the slot
                // is in Collected mode.
                if (_originalCosmetics.ContainsKey(slot))
                {
                    foreach (SlotData slotData in Slots)
                    {
                        if (slotData.Slot == slot)
                        {
                            if (slotData.Collected)
                            {
                                break;
                            }

                            Dictionary<String, long> status = null;
                            if (slot == CosmeticSlots.CLOTHES && _originalInks.ContainsKey(slot) && _originalInks[slot] != InkType.NONE)
                            {
                                status = new Dictionary<String, long>();
                                status["Dye"] = GameData.InkToItem[_originalInks[slot]].Id;
                            }
                            StaticItem back = new StaticItem(_originalCosmetics[slot], status);
                            if (!GameData.Instance.PlayerCharacter.Inventory.ContainsKey(back))
                            {
                                GameData.Instance.PlayerCharacter.Inventory[back] = 0;
                            }
                            GameData.Instance.PlayerCharacter.Inventory[back] += 1;
                        }
                    }
                }
            }
        }

        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_TRADE);
        // The applied state becomes the new baseline, so Revert and UpdateCost now compare against
        // it. The coins are deducted and every pending price is cleared.
        _originalCosmetics = _character.Cosmetics.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        _originalInks = _character.CosmeticInks.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
        GameData.Instance.RemoveFromPlayerInventory(new Tuple<StaticItem, int>(GameData.Coin, _currentCost));
        ApplyButton.interactable = false;
        CancelText.text = GameData.GetLocalizedUIString("Tailor - Exit");
        _costs = new Dictionary<SlotData, int>();
        _inkCost = 0;
        CurrentCoins.text = String.Format(CurrentCoinFormat, GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] : 0);
        CostCoinsBackground.SetActive(false);
        _currentCost = 0;

        foreach (SlotData slotData in Slots)
        {
            slotData.ItemBox.CoinValue = null;
            slotData.ItemBox.UpdateCoinValue();
        }

        GameData.Instance.AddCurrentlyEquippedToCollected();
    }

    /// <summary>
    /// Applies dye to the CLOTHES slot whatever slot is open. The ink is free for a kid, for the
    /// default ink, for an ink the player carries, or for one unlocked on this item. Otherwise it
    /// costs the ink item's "Price" value parsed as an int. Unlike UpdateInks, tailor stock and the
    /// currently worn ink do not make it free here.
    /// </summary>
    void OnDyeColorClick(int index)
    {
        bool isKid = _character.IsKid();

        if (!DyeColors[index].Button.interactable)
        {
            return;
        }
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        InkType type = DyeColors[index].Dye;
        _character.CosmeticInks[CosmeticSlots.CLOTHES] = type;
        for(int i=0; i<Slots.Length; i++)
        {
            if (Slots[i].Slot == CosmeticSlots.CLOTHES)
            {
                _current = Slots[i];
                _current.ItemBox.StaticItem = new StaticItem(Slots[i].ItemBox.BaseItem, new Dictionary<String, long>() { { "Dye", GameData.InkToItem[type].Id } });
                StaticItem clothes = Slots[i].ItemBox.StaticItem;

                int defaultInk = GameData.DefaultClothesInk(clothes.BaseItem);

                if (isKid || defaultInk == GameData.InkToIndex[DyeColors[index].Dye] || GameData.Instance.PlayerCharacter.Inventory.Keys.Any(inv => inv.BaseItem.Id == GameData.InkToItem[DyeColors[index].Dye].Id) || (GameData.Instance.DyesUnlocked.ContainsKey(clothes.BaseItem.Id) && GameData.Instance.DyesUnlocked[clothes.BaseItem.Id][GameData.InkToIndex[DyeColors[index].Dye]]))
                {
                    this._inkCost = 0;
                    this.UpdateCost();
                }
                else
                {
                    this._inkCost = Int32.Parse(GameData.InkToItem[type].Values["Price"]);
                    this.UpdateCost();
                }

                break;
            }
        }
        // The slot box shows the dye price plus the piece's price, for example 15 + 40 = 55, and
        // shows nothing when the total is 0.
        _current.ItemBox.CoinValue = _inkCost + (_costs.ContainsKey(_current) ? _costs[_current] : 0);
        _current.ItemBox.CoinValue = _current.ItemBox.CoinValue == 0 ? (int?) null : _current.ItemBox.CoinValue;
        _current.ItemBox.UpdateCoinValue();
    }

    /// <summary>
    /// Clears Menu and registers only the buttons reachable in the current view, with explicit
    /// neighbours for each.
    /// </summary>
    void UpdateNavigation()
    {
        Menu.Clear();

        if (ItemChooserTab.activeInHierarchy)
        {
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i].ThisButton.interactable)
                {
                    Menu.Add(_items[i].ThisButton);

                    // Up is the box one row earlier, and left and right are the neighbours by
                    // index even across row ends.
                    var below = i >= ItemsPerRow ? _items[i - ItemsPerRow].ThisButton : null;
                    var left = i == 0 ? null : _items[i - 1].ThisButton;
                    var right = i + 1 < _items.Count ? _items[i + 1].ThisButton : null;

                    Selectable eventualBelowSelectable = null;
                    // Down searches from one row ahead back toward the next box for the first
                    // interactable one. With ItemsPerRow 5, 12 boxes and i = 8, indices 13 and 12
                    // do not exist, so the search picks 11, the last box of the third row.
                    for (int j = 0; j < ItemsPerRow; j++)
                    {
                        if (i + ItemsPerRow - j < _items.Count && _items[i + ItemsPerRow - j].ThisButton.interactable)
                        {
                            eventualBelowSelectable = _items[i + ItemsPerRow - j].ThisButton;
                            break;
                        }
                    }

                    _items[i].ThisButton.navigation = new Navigation()
                    {
                        mode = Navigation.Mode.Explicit,
                        selectOnDown = eventualBelowSelectable,
                        selectOnLeft = left,
                        selectOnRight = right,
                        selectOnUp = below,
                    };
                }
            }

            // Each dye button skips over disabled dyes for left and right, and goes up to the
            // piece clicked last.
            for (int i = 0; i < DyeColors.Length; i++)
            {
                Menu.Add(DyeColors[i].Button);
                Selectable left = null;
                for (int j = i - 1; j >= 0; j--)
                {
                    if (DyeColors[j].Button.interactable)
                    {
                        left = DyeColors[j].Button;
                        break;
                    }
                }
                Selectable right = null;
                for (int j = i + 1; j < DyeColors.Length; j++)
                {
                    if (DyeColors[j].Button.interactable)
                    {
                        right = DyeColors[j].Button;
                        break;
                    }
                }
                DyeColors[i].Button.navigation = new Navigation()
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnLeft = left,
                    selectOnRight = right,
                    selectOnUp = _lastButton
                };
            }

            return;
        }

        // In the main view the visible tabs form the top row. The tab of the character being
        // edited becomes the up target for the top row of slots.
        Selectable currentPortrait = null;
        for (int i = 0; i < Tabs.Length; i++)
        {
            if (Tabs[i].Tab.gameObject.activeInHierarchy)
            {
                Menu.Add(Tabs[i].Tab);

                var left = i == 0 ? null : Tabs[i-1].Tab;
                var right = i + 1 < Tabs.Length ? Tabs[i+1].Tab : null;

                Tabs[i].Tab.navigation = new Navigation()
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnDown = Slots[0].ItemBox.ThisButton,
                    selectOnLeft = left,
                    selectOnRight = right,
                };

                if (i < _characters.Count && _characters[i] == _character)
                {
                    currentPortrait = Tabs[i].Tab;
                }
            }
        }

        Menu.Add(FlipButton);
        FlipButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = Slots[0].ItemBox.ThisButton,
            selectOnRight = Slots[4].ItemBox.ThisButton,
        };

        /// this is important > first selectables
        Menu.Add(Slots[0].ItemBox.ThisButton);
        Slots[0].ItemBox.ThisButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = currentPortrait,
            selectOnLeft = FlipButton,
            selectOnRight = Slots[1].ItemBox.ThisButton.enabled && Slots[1].ItemBox.ThisButton.interactable ? Slots[1].ItemBox.ThisButton : Slots[2].ItemBox.ThisButton,
            selectOnDown = Slots[4].ItemBox.ThisButton,
        };

        // Slot 1 is left out of Menu while it is not interactable, for example when disabled for a
        // kid. Slots 0, 2 and 5 then route to slot 0 or 2 instead.
        if (Slots[1].ItemBox.ThisButton.interactable)
        {
            Menu.Add(Slots[1].ItemBox.ThisButton);
            Slots[1].ItemBox.ThisButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnUp = currentPortrait,
                selectOnLeft = Slots[0].ItemBox.ThisButton,
                selectOnRight = Slots[2].ItemBox.ThisButton,
                selectOnDown = Slots[5].ItemBox.ThisButton
            };
        }

        Menu.Add(Slots[2].ItemBox.ThisButton);
        Slots[2].ItemBox.ThisButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = currentPortrait,
            selectOnLeft = Slots[1].ItemBox.ThisButton.enabled && Slots[1].ItemBox.ThisButton.interactable ? Slots[1].ItemBox.ThisButton : Slots[0].ItemBox.ThisButton,
            selectOnDown = Slots[6].ItemBox.ThisButton,
            selectOnRight = Slots[3].ItemBox.ThisButton,
        };


        Menu.Add(Slots[3].ItemBox.ThisButton);
        Slots[3].ItemBox.ThisButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = currentPortrait,
            selectOnLeft = Slots[2].ItemBox.ThisButton,
            selectOnDown = Slots[7].ItemBox.ThisButton
        };

        Menu.Add(Slots[4].ItemBox.ThisButton);
        Slots[4].ItemBox.ThisButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = Slots[0].ItemBox.ThisButton,
            selectOnLeft = FlipButton,
            selectOnRight = Slots[5].ItemBox.ThisButton,
            selectOnDown = ApplyButton.interactable ? ApplyButton : CancelButton
        };

        Menu.Add(Slots[5].ItemBox.ThisButton);
        Slots[5].ItemBox.ThisButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = Slots[1].ItemBox.ThisButton.enabled && Slots[1].ItemBox.ThisButton.interactable ? Slots[1].ItemBox.ThisButton : Slots[0].ItemBox.ThisButton,
            selectOnLeft = Slots[4].ItemBox.ThisButton,
            selectOnRight = Slots[6].ItemBox.ThisButton,
            selectOnDown = ApplyButton.interactable ? ApplyButton : CancelButton
        };

        Menu.Add(Slots[6].ItemBox.ThisButton);
        Slots[6].ItemBox.ThisButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = Slots[2].ItemBox.ThisButton,
            selectOnLeft = Slots[5].ItemBox.ThisButton,
            selectOnRight = Slots[7].ItemBox.ThisButton,
            selectOnDown = CancelButton
        };

        Menu.Add(Slots[7].ItemBox.ThisButton);
        Slots[7].ItemBox.ThisButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = Slots[3].ItemBox.ThisButton,
            selectOnLeft = Slots[6].ItemBox.ThisButton,
            selectOnDown = CancelButton
        };

        // Apply is reachable only while it can be pressed, which is why slots 4 and 5 fall back to
        // Cancel for down.
        if (ApplyButton.interactable)
        {
            Menu.Add(ApplyButton);
            ApplyButton.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = FlipButton,
                selectOnUp = Slots[5].ItemBox.ThisButton,
                selectOnRight = CancelButton,
            };
        }

        Menu.Add(CancelButton);
        CancelButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnLeft = ApplyButton.interactable ? ApplyButton : FlipButton,
            selectOnUp = Slots[7].ItemBox.ThisButton.enabled && Slots[7].ItemBox.ThisButton.interactable ? Slots[7].ItemBox.ThisButton : Slots[6].ItemBox.ThisButton,
        };
    }

    /// <summary>
    /// With a gamepad, the chooser is scrolled only when the selection changes to a box inside the
    /// chooser content. _prev keeps this from running again every frame for the same selection.
    /// </summary>
    private void Update()
    {
        if (GameInputManager.GamepadActive)
        {
            if (EventSystem.current.currentSelectedGameObject &&
                _prev != EventSystem.current.currentSelectedGameObject &&
                EventSystem.current.currentSelectedGameObject.transform.IsChildOf(ItemChooserContent.transform))
            {
                GameData.PutItemInContentInView(
                    EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>(),
                    ItemChooserContent.GetComponent<RectTransform>(),
                    ItemChooserScroll.GetComponent<RectTransform>());
            }
            _prev = EventSystem.current.currentSelectedGameObject;
        }
    }

    /// <summary>
    /// Object selected in the previous frame, compared in Update to detect a change.
    /// </summary>
    private GameObject _prev;
}
