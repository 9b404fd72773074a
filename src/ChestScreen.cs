/*
 * Runs a two-grid chest transfer screen: the left grid shows the player's inventory slots, and the
 * right grid shows the chest entity's inventory slots. Each cell is an ItemBox bound to a slot
 * index. Initialize must be given the chest entity first; it sets the title, rebuilds both grids,
 * shows or hides the ice and bulk-transfer controls, wires explicit gamepad navigation through
 * UpdateNavigation and loads the chest artwork. Handlers registered in Start move items through
 * GameData, and both sort handlers call Initialize again to rebuild everything. Update keeps the
 * gamepad-selected cell scrolled into view and forwards the alternate inventory input to
 * GameData.ItemBoxClick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class ChestScreen : MonoBehaviour, ICancelHandler
{
    public TextMeshProUGUI PlayerCoins;
    public TMP_InputField2 ChestName;
    public GameObject SellableItems;
    public GameObject BuyableItems;

    public GameObject ItemButtonPrefab;
    public GameObject[] CancelButtons;

    public CharacterSpriteReferencesFlat PlayerSprite;

    private Button _tradeButton;
    /// <summary>
    /// Maps a player inventory slot index to its ItemBox in the left grid; Update searches it to
    /// find which box the current selection belongs to.
    /// </summary>
    private Dictionary<int, ItemBox> _sellableButtons;
    /// <summary>
    /// Left-grid buttons in creation order; UpdateNavigation treats position i as row i/5, column
    /// i%5, so the order must match the visual layout.
    /// </summary>
    private List<Selectable> _sellableSelectables = new List<Selectable>();
    
    /// <summary>
    /// Maps a chest slot index to its ItemBox in the right grid; keys come from the chest inventory
    /// keys or from 0..ChestSize-1.
    /// </summary>
    private Dictionary<int, ItemBox> _buyableButtons;
    /// <summary>
    /// Right-grid buttons in creation order, laid out by UpdateNavigation with the same five-column
    /// rule as the left grid.
    /// </summary>
    private List<Selectable> _buyableSelectables = new List<Selectable>();

    /// <summary>
    /// Rebuilt by UpdateNavigation; Update checks membership in this map and the next one to decide
    /// which scroll view to move.
    /// </summary>
    private Dictionary<GameObject, Selectable> _leftSelectables = new Dictionary<GameObject, Selectable>();
    private Dictionary<GameObject, Selectable> _rightSelectables = new Dictionary<GameObject, Selectable>();

    /// <summary>
    /// Format applied to the player's coin count; "{0}" prints the bare number.
    /// </summary>
    private static string CurrentCoinFormat = "{0}";

    /// <summary>
    /// Set by Initialize and read by every handler at click time, so the handlers act on whichever
    /// chest was passed to Initialize most recently.
    /// </summary>
    public Entity ChestEntity;

    /// <summary>
    /// Registered with MenuManager on enable, cleared in Initialize and refilled by
    /// UpdateNavigation.
    /// </summary>
    public SelectableMenu Menu;

    public RectTransform LeftScroll;
    public RectTransform RightScroll;

    public Button RenameButton;
    public Image ChestImage;
    public Sprite DefaultChestImage;

    public Button GiveEqualButton;
    public Button TakeAllButton;
    public Button TakeEqualButton;
    public Button IceButton;

    public Image IceIcon;
    public Image IceDurationBehind;
    public Image IceDurationBar;

    public TMP_Dropdown2 SortDropdownLeft;
    public TMP_Dropdown2 SortDropdownRight;

    /// <summary>
    /// Registers every listener once; none of them capture a chest, so re-initializing with another
    /// entity needs no re-registration.
    /// </summary>
    private void Start()
    {
        foreach (var c in CancelButtons)
        {
            c.GetComponent<Button>().onClick.AddListener(OnCancelClicked);
        }

        RenameButton.onClick.AddListener(() =>
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            EventSystem.current.SetSelectedGameObject(ChestName.gameObject);
            ChestName.ActivateInputField();
        });

        // Writes the name on every keystroke and again on end of edit; blank or whitespace-only
        // text is ignored, so the entity keeps its previous name instead of being cleared.
        ChestName.onValueChanged.AddListener((value) =>
        {
            if (!String.IsNullOrWhiteSpace(value))
            {
                ChestEntity.Name = value;
            }
        });

        ChestName.onEndEdit.AddListener((value) =>
        {
            if (!String.IsNullOrWhiteSpace(value))
            {
                ChestEntity.Name = value;
            }
        });

        IceButton.onClick.AddListener(() =>
        {
            // UpdateIce makes the button non-interactable when the status is already 3, and this
            // check stops a click from being handled in that state.
            if (IceButton.interactable)
            {
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
                //search inventory for ice
                var iceItem = new StaticItem(BaseItem.AllItemsById[3531L], null);
                // The key is built with the same base item and a null second argument, and
                // ContainsKey only finds it if the inventory's key comparison treats it as equal;
                // only one unit is removed below.
                if (GameData.Instance.PlayerCharacter.Inventory.ContainsKey(iceItem))
                {
                    // The state is captured before SetStatus so that SetSingleEntityState receives
                    // the earlier state together with the changed entity.
                    var chestState = ChestEntity.EntityState;
                    //remove ice from player inventory
                    GameData.Instance.RemoveFromPlayerInventory(new Tuple<StaticItem, int>(iceItem, 1));
                    //update chest ice
                    Dictionary<string, long> status = ChestEntity.EntityState.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                    status["Ice"] = 3L;
                    ChestEntity.SetStatus(status);
                    GameData.Instance.CurrentSimulation.SetSingleEntityState(chestState, ChestEntity);

                    //update player inventory screen
                    GameData.Instance.UpdatePlayerInventory(false, null, false);
                    //update chest ice view
                    UpdateIce();
                    // Navigation is rebuilt because the ice button's interactable flag has just
                    // changed. With a gamepad, focus then moves to the first chest cell, since the
                    // ice button may no longer be selectable.
                    UpdateNavigation();
                    if (GameInputManager.GamepadActive)
                    {
                        EventSystem.current.SetSelectedGameObject(_buyableSelectables.Count > 0 ? _buyableSelectables[0].gameObject : null);
                    }
                }
            }
        });

        // Collects base items that the player holds with a positive count and that some chest slot
        // also holds with a positive quantity. The break stops at the first matching chest slot,
        // but the list can still contain a base item more than once when several inventory keys
        // share it.
        GiveEqualButton.onClick.AddListener(() =>
        {
            //identify which items are present both in the player's inventory and in the chest
            List<BaseItem> eligibleItems = new List<BaseItem>();
            foreach (var kvpInventory in GameData.Instance.PlayerCharacter.Inventory)
            {
                if (kvpInventory.Value <= 0 || kvpInventory.Key == null)
                {
                    continue;
                }
                foreach (var kvpChest in ChestEntity.EntityState.Inventory)
                {
                    // A slot's first entry stands for the whole slot's base item; Any(Item2 > 0)
                    // requires at least one stack with a positive quantity.
                    if (kvpChest.Value.Count > 0 && kvpChest.Value.Any(item => item.Item2 > 0) && kvpChest.Value[0].Item1 != null && kvpChest.Value[0].Item1.BaseItem == kvpInventory.Key.BaseItem)
                    {
                        eligibleItems.Add(kvpInventory.Key.BaseItem);
                        break;
                    }
                }
            }

            //accounting for empty slots in the chest or player inventory leads to very convoluted code, so we'll just take the inefficient way out
            //move all items with player inventory slot from left to right
            foreach (var item in eligibleItems)
            {
                // Player slots sit in rows of 10, so slot i belongs to row i/10. For example, slot
                // 23 checks LockedInventoryRows[2], and slots in locked rows are skipped.
                for (int i = 0; i < GameData.Instance.InventorySlots.Length; i++)
                {
                    if(!GameData.Instance.LockedInventoryRows[i/10] && GameData.Instance.InventorySlots[i].Count > 0 && GameData.Instance.InventorySlots[i][0].Item1.BaseItem == item)
                    {
                        // The player-side call passes a null entity and false as the last
                        // argument; the chest-side calls below pass ChestEntity and true.
                        GameData.Instance.MoveItemsToOrFromChest(i, true, null, false);
                    }
                }
            }
        });

        // Uses the same eligibility test as the give handler, but moves items in the opposite
        // direction.
        TakeEqualButton.onClick.AddListener(() =>
        {
            //identify which items are present both in the player's inventory and in the chest
            List<BaseItem> eligibleItems = new List<BaseItem>();
            foreach (var kvpInventory in GameData.Instance.PlayerCharacter.Inventory)
            {
                if (kvpInventory.Value <= 0 || kvpInventory.Key == null)
                {
                    continue;
                }
                foreach (var kvpChest in ChestEntity.EntityState.Inventory)
                {
                    if (kvpChest.Value.Count > 0 && kvpChest.Value.Any(item => item.Item2 > 0) && kvpChest.Value[0].Item1 != null && kvpChest.Value[0].Item1.BaseItem == kvpInventory.Key.BaseItem)
                    {
                        eligibleItems.Add(kvpInventory.Key.BaseItem);
                        break;
                    }
                }
            }

            //accounting for empty slots in the chest or player inventory leads to very convoluted code, so we'll just take the inefficient way out
            //move all items with chest slot from right to left
            foreach (var item in eligibleItems)
            {
                // Every chest slot whose first entry has the base item is moved, so all stacks of
                // that item leave the chest, not just one.
                foreach (var kvpChest in ChestEntity.EntityState.Inventory)
                {
                    if (kvpChest.Value.Count > 0 && kvpChest.Value[0].Item1.BaseItem == item)
                    {
                        GameData.Instance.MoveItemsToOrFromChest(kvpChest.Key, true, ChestEntity, true);
                    }
                }
            }
        });

        // Moves every non-empty chest slot regardless of item type; empty slots are skipped.
        TakeAllButton.onClick.AddListener(() =>
        {
            //move all items with chest slot from right to left
            foreach (var kvpChest in ChestEntity.EntityState.Inventory)
            {
                if (kvpChest.Value.Count > 0)
                {
                    GameData.Instance.MoveItemsToOrFromChest(kvpChest.Key, true, ChestEntity, true);
                }
            }
        });

        // Hook up the sort dropdowns
        SortDropdownLeft.onValueChanged.AddListener(OnSortDropdownLeftChanged);
        SortDropdownRight.onValueChanged.AddListener(OnSortDropdownRightChanged);
    }

    /// <summary>
    /// Always shows the ice control and then reads Status["Ice"]. A positive value lights the icon
    /// fully, shows the duration bar and disables the button only at exactly 3. A missing or zero
    /// value dims the icon to half alpha, hides the bar and enables the button. Initialize calls
    /// this only for chests tagged "Icebox".
    /// </summary>
    private void UpdateIce()
    {
        IceButton.gameObject.SetActive(true);
        if (ChestEntity.EntityState.Status.ContainsKey("Ice") && ChestEntity.EntityState.Status["Ice"] > 0)
        {
            IceIcon.color = new Color(1f, 1f, 1f, 1f);
            IceDurationBehind.gameObject.SetActive(true);
            // The bar width is the remaining value over 3; for example, Ice = 2 gives an x scale
            // of about 0.667.
            IceDurationBar.transform.localScale = new Vector3(ChestEntity.EntityState.Status["Ice"] / 3f, 1f, 1f);
            if(ChestEntity.EntityState.Status["Ice"] == 3L)
            {
                IceButton.interactable = false;
            }
            else
            {
                IceButton.interactable = true;
            }
        }
        else
        {
            IceIcon.color = new Color(1f, 1f, 1f, 0.5f);
            IceDurationBehind.gameObject.SetActive(false);
            IceButton.interactable = true;
        }
    }

    /// <summary>
    /// With a gamepad, focus goes to the first left cell from the lists built by the last
    /// Initialize; if those lists are still empty, nothing is selected.
    /// </summary>
    private void OnEnable()
    {
        MenuManager.RegisterMenu(Menu);
        if (GameInputManager.GamepadActive)
        {
            EventSystem.current.SetSelectedGameObject(_sellableSelectables.Count > 0 ? _sellableSelectables[0].gameObject : null);
        }
    }

    /// <summary>
    /// Holds the last selection that Update has seen, so scrolling into view happens once per
    /// selection change instead of every frame.
    /// </summary>
    private GameObject _prev;
    private void Update()
    {
        if (GameInputManager.GamepadActive)
        {
            // The implicit Unity object test is false for both null and destroyed objects.
            if (EventSystem.current.currentSelectedGameObject && _prev != EventSystem.current.currentSelectedGameObject)
            {
                if(_leftSelectables.ContainsKey(EventSystem.current.currentSelectedGameObject))
                {
                    GameData.PutItemInContentInView(EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>(), SellableItems.GetComponent<RectTransform>(), LeftScroll);
                }

                if (_rightSelectables.ContainsKey(EventSystem.current.currentSelectedGameObject))
                {
                    GameData.PutItemInContentInView(EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>(), BuyableItems.GetComponent<RectTransform>(), RightScroll);
                }

                _prev = EventSystem.current.currentSelectedGameObject;
            }

            // Dictionary FirstOrDefault yields a default pair with a null Value when no box
            // matches, so the property pattern fails and the right grid is tried next. The
            // right-grid call passes ChestEntity so the slot index is read against the chest.
            if (GameInputManager.InventoryAlt)
            {
                if (_sellableButtons.FirstOrDefault(kvp => kvp.Value.gameObject == EventSystem.current.currentSelectedGameObject).Value is { } sellableBox)
                {
                    GameData.Instance.ItemBoxClick(sellableBox.InventorySlot, false, null);
                }
                else if (_buyableButtons.FirstOrDefault(kvp=>kvp.Value.gameObject == EventSystem.current.currentSelectedGameObject).Value is { } buyableBox)
                {
                    GameData.Instance.ItemBoxClick(buyableBox.InventorySlot, false, ChestEntity);
                }
            }
        }
    }

    /// <summary>
    /// The title falls back in order: the entity's own name, then the localized "ChestName" base
    /// value, then the base name. Both grids and the button visibility must be set before
    /// UpdateNavigation runs, because it reads the selectable lists and the activeSelf flags.
    /// </summary>
    internal void Initialize(Entity entity)
    {
        ChestEntity = entity;
        var chestName = entity.Name;
        if (string.IsNullOrWhiteSpace(chestName))
        {
            chestName = ChestEntity.EntityState.Base.Values.ContainsKey("ChestName") ? GameData.GetLocalizedItemString(ChestEntity.EntityState.Base.Values["ChestName"]) : entity.EntityState.Base.Name;
        }
        ChestName.text = chestName;

        // Clearing here stops repeated Initialize calls, such as those from the sort handlers,
        // from piling up duplicate entries when UpdateNavigation adds them again.
        Menu.Clear();

        InitializeBuyables();

        InitializeSellables();

        PlayerSprite.Character = GameData.Instance.PlayerCharacter;

        // A player with no coin entry is shown 0.
        PlayerCoins.text = string.Format(CurrentCoinFormat, GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] : 0);

        if (entity.EntityState.Base.Tags.Contains("Icebox"))
        {
            UpdateIce();
        }
        else
        {
            IceButton.gameObject.SetActive(false);
        }

        //hide extra buttons if baking
        if (GameData.Instance.BakeOffData != null && GameData.Instance.BakeOffData.Running)
        {
            GiveEqualButton.gameObject.SetActive(false);
            TakeAllButton.gameObject.SetActive(false);
            TakeEqualButton.gameObject.SetActive(false);
            RenameButton.gameObject.SetActive(false);
            ChestName.interactable = false;
        }
        else
        {
            GiveEqualButton.gameObject.SetActive(true);
            TakeAllButton.gameObject.SetActive(true);
            TakeEqualButton.gameObject.SetActive(true);
            RenameButton.gameObject.SetActive(true);
            ChestName.interactable = true;
        }

        UpdateNavigation();

        // LoadSprite returns either a handle in Item2 or a direct sprite in Item1. A successful
        // non-null load keeps the new handle; every other handle outcome releases the new handle
        // at once. When the load fails or spriteRef is null, the previous sprite stays on screen.
        if (ChestEntity.EntityState.Base.Values.ContainsKey("ChestImage"))
        {
            var spriteRef = CharacterSpriteReferences.LoadSprite(ChestEntity.EntityState.Base.Values["ChestImage"]);
            if (spriteRef != null)
            {
                if (spriteRef.Item2.HasValue)
                {
                    if (spriteRef.Item2.Value.Status == AsyncOperationStatus.Succeeded)
                    {
                        if (spriteRef.Item2.Value.Result == null)
                        {
                            ChestImage.sprite = DefaultChestImage;
                            Addressables.Release(spriteRef.Item2.Value);
                        }
                        else
                        {
                            ChestImage.sprite = spriteRef.Item2.Value.Result;
                            // The previous handle is released before the new one is stored, so
                            // repeated Initialize calls hold at most one handle.
                            if (_spriteHandle != null)
                            {
                                Addressables.Release(_spriteHandle.Value);
                            }
                            _spriteHandle = spriteRef.Item2;
                        }
                    }
                    else
                    {
                        Addressables.Release(spriteRef.Item2.Value); 
                    }
                }
                else
                {
                    if (spriteRef.Item1 == null)
                    { 
                        ChestImage.sprite = DefaultChestImage;
                    }
                    else
                    {
                        ChestImage.sprite = spriteRef.Item1;
                    }
                }
            }
        }
        else
        {
            ChestImage.sprite = DefaultChestImage;
        }
    }

    /// <summary>
    /// Rebuilds the right grid from scratch. The old children are removed with Unity's deferred
    /// Destroy, and the new boxes are appended after them.
    /// </summary>
    private void InitializeBuyables()
    {
        _buyableButtons = new Dictionary<int, ItemBox>();
        _buyableSelectables.Clear();
        //clean up any previous menus
        foreach (Transform t in BuyableItems.transform)
        {
            Destroy(t.gameObject);
        }


        // Without ChestSize, -1 means unbounded: one box is made per non-empty chest slot, and its
        // name and quantity are filled in here. With a size, boxes are made for indices 0..size-1,
        // and this code sets no text on them.
        var chestSize = -1;
        if (ChestEntity.EntityState.Base.Values.ContainsKey("ChestSize"))
        {
            // int.Parse throws a FormatException if the value is not an integer.
            chestSize = int.Parse(ChestEntity.EntityState.Base.Values["ChestSize"]);
        }

        if (chestSize == -1)
        {
            foreach (var kvp in ChestEntity.EntityState.Inventory)
            {
                if (kvp.Value == null || kvp.Value.Count == 0)
                {
                    continue;
                }
                var o = Instantiate(ItemButtonPrefab, BuyableItems.transform);

                var itemBox = o.GetComponent<ItemBox>();
                itemBox.SelectableWhileDisabled = true;
                _buyableButtons.Add(kvp.Key, itemBox);
                itemBox.InventorySlot = kvp.Key;
                itemBox.ItemNameText.text = kvp.Value[0].Item1.BaseItem.GetDisplayName();
                itemBox.Entity = ChestEntity;
                itemBox.HotBarShortcut = string.Empty;
                // Items tagged "Individual" show no quantity text.
                if (kvp.Value[0].Item1.BaseItem.Tags.Contains("Individual"))
                {
                    itemBox.SetQuantityText(string.Empty);
                }
                else
                {
                    itemBox.SetQuantityText(kvp.Value[0].Item2.ToString());
                }
                _buyableSelectables.Add(itemBox.ThisButton);
            }
        }
        else
        {
            for (int i = 0; i < chestSize; i++)
            { 
                var o = Instantiate(ItemButtonPrefab, BuyableItems.transform);
                var itemBox = o.GetComponent<ItemBox>();
                itemBox.SelectableWhileDisabled = true;
                _buyableButtons.Add(i, itemBox);
                itemBox.InventorySlot = i;
                itemBox.Entity = ChestEntity;
                itemBox.HotBarShortcut = string.Empty;
                _buyableSelectables.Add(itemBox.ThisButton);
            }

            //available items can be in slots OUTSIDE of the given chest size
            foreach (var kvp in ChestEntity.EntityState.Inventory)
            {
                if (!_buyableButtons.ContainsKey(kvp.Key))
                {
                    var o = Instantiate(ItemButtonPrefab, BuyableItems.transform);
                    var itemBox = o.GetComponent<ItemBox>();
                    itemBox.SelectableWhileDisabled = true;
                    _buyableButtons.Add(kvp.Key, itemBox);
                    itemBox.InventorySlot = kvp.Key;
                    itemBox.Entity = ChestEntity;
                    itemBox.HotBarShortcut = string.Empty;
                    _buyableSelectables.Add(itemBox.ThisButton);
                }
            }
        }
    }

    /// <summary>
    /// Always makes one box per player slot in slot order, so a box's position in
    /// _sellableSelectables equals its slot index. When the chest restricts what it accepts, slots
    /// holding other items are disabled instead of left out.
    /// </summary>
    private void InitializeSellables()
    {
        _sellableButtons = new Dictionary<int, ItemBox>();
        _sellableSelectables.Clear();
        //Clean up previous menus
        foreach (Transform t in SellableItems.transform)
        {
            Destroy(t.gameObject);
        }

        // Holds base items gathered from the comma-separated ids in "AcceptItems" and from the
        // tags listed in "AcceptCategories". An id that does not parse or is not found throws.
        HashSet<BaseItem> acceptTags = new HashSet<BaseItem>();

        //get accepted
        if (ChestEntity.EntityState.Base.Values.ContainsKey("AcceptItems"))
        {
            var itemIdsStr = ChestEntity.EntityState.Base.Values["AcceptItems"];
            var itemIds = itemIdsStr.Split(',');
            for (int i = 0; i < itemIds.Length; i++)
            {
                acceptTags.Add(BaseItem.AllItemsById[long.Parse(itemIds[i])]);
            }
        }

        if (ChestEntity.EntityState.Base.Values.ContainsKey("AcceptCategories"))
        {
            var categories = ChestEntity.EntityState.Base.Values["AcceptCategories"].Split(',');
            for (int i = 0; i < categories.Length; i++)
            {
                foreach (var kvp in BaseItem.AllItemsById)
                {
                    if (kvp.Value.Tags.Contains(categories[i]))
                    {
                        acceptTags.Add(kvp.Value);
                    }
                }
            }
        }

        // With no restriction, every slot stays usable, and the lock sprite marks slots whose row
        // (slot / 10) is locked.
        if (acceptTags.Count == 0)
        {
            for (int i = 0; i < GameData.Instance.InventorySlots.Length; i++)
            {
                var o = Instantiate(ItemButtonPrefab, SellableItems.transform);
                var itemBox = o.GetComponent<ItemBox>();
                itemBox.SelectableWhileDisabled = true;
                itemBox.HotBarShortcut = string.Empty;
                itemBox.InventorySlot = i;
                _sellableButtons[i] = itemBox;
                itemBox.Update();
                _sellableSelectables.Add(itemBox.ThisButton);

                //enable lock sprite
                if(itemBox.LockSprite != null)
                {
                    if (GameData.Instance.LockedInventoryRows[itemBox.InventorySlot / 10])
                    {
                        itemBox.LockSprite.gameObject.SetActive(true);
                    }
                    else
                    {
                        itemBox.LockSprite.gameObject.SetActive(false);
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < GameData.Instance.InventorySlots.Length; i++)
            {
                bool accepted = false;
                // Empty slots count as accepted, so the player can still drop accepted items into
                // them. Rejected slots are disabled and cannot be dragged, but they are still
                // added to the list, so UpdateNavigation steps over any cell whose interactable
                // flag is false.
                if (GameData.Instance.InventorySlots[i].Count == 0 || acceptTags.Contains(GameData.Instance.InventorySlots[i][0].Item1.BaseItem))
                {
                    accepted = true;
                }
                if (accepted)
                {
                    var o = Instantiate(ItemButtonPrefab, SellableItems.transform);
                    var itemButton = o.GetComponent<ItemBox>();
                    itemButton.SelectableWhileDisabled = true;
                    itemButton.HotBarShortcut = string.Empty;
                    itemButton.InventorySlot = i;
                    _sellableButtons[i] = itemButton;
                    itemButton.Update();
                    _sellableSelectables.Add(itemButton.ThisButton);
                }
                else
                {
                    var o = Instantiate(ItemButtonPrefab, SellableItems.transform);
                    var itemButton = o.GetComponent<ItemBox>();
                    itemButton.SelectableWhileDisabled = true;
                    itemButton.HotBarShortcut = string.Empty;
                    itemButton.InventorySlot = i;
                    _sellableButtons[i] = itemButton;
                    itemButton.SetEnabled(false);
                    itemButton.DisableDrag = true;
                    itemButton.Update();
                    _sellableSelectables.Add(itemButton.ThisButton);
                }
            }
        }
    }

    /// <summary>
    /// The cancel buttons, wired in Start, and the OnCancel event both close the screen through
    /// GameData.
    /// </summary>
    private void OnCancelClicked()
    {
        GameData.Instance.CloseChestMenu();
    }

    //This could be significantly optimized by associating selectables with their row, column within rows object
    //  and having this function only update what it needs to
    private void UpdateNavigation()
    {
        // Both grids use five columns, with position i at row i/5 and column i%5. Left and right
        // scan along the row for the nearest interactable cell, and up and down scan the column.
        // For example, i=7 is row 1, column 2: right tries 8 then 9, down tries 12, 17 and so on,
        // and up tries 2. Cells and header controls are added to the Menu again on every call.
        _leftSelectables = new Dictionary<GameObject, Selectable>();
        _rightSelectables = new Dictionary<GameObject, Selectable>();
        Menu.Add(ChestName);
        Menu.Add(RenameButton);
        Menu.Add(IceButton);
        Menu.Add(SortDropdownLeft);
        Menu.Add(SortDropdownRight);
        Menu.Add(GiveEqualButton);
        Menu.Add(TakeAllButton);
        Menu.Add(TakeEqualButton);

        var first = _sellableSelectables.Count > 0 ? _sellableSelectables[0] : null;
        var second = _buyableSelectables.Count > 0 ? _buyableSelectables[0] : null;
        for (int i = 0; i < _sellableSelectables.Count; i++)
        {

            Menu.Add(_sellableSelectables[i]);
            _leftSelectables[_sellableSelectables[i].gameObject] = _sellableSelectables[i];
            var cols = 5;
            var col = i % cols;
            var row = i / cols;
            // From the last interactable cell in a left-grid row, right jumps to the first chest
            // cell; the right grid mirrors this with left set to the first player cell.
            var right = second;
            for (int j = col + 1; j < cols && row * cols + j < _sellableSelectables.Count; j++)
            {
                if (_sellableSelectables[row * cols + j].interactable)
                {
                    right = _sellableSelectables[row * cols + j];
                    break;
                }
            }
            var left = (Selectable)null;
            for (int j = col - 1; j >= 0; j--)
            {
                if (_sellableSelectables[row * cols + j].interactable)
                {
                    left = _sellableSelectables[row * cols + j];
                    break;
                }
            }
            var down = (Selectable)null;
            for (int j = row + 1; col + j * cols < _sellableSelectables.Count; j++)
            {
                if (_sellableSelectables[col + j * cols].interactable)
                {
                    down = _sellableSelectables[col + j * cols];
                    break;
                }
            }

            // Top-row cells point up to the left dropdown, except columns 2, 3 and 4, which point
            // to the give, take-equal and take-all buttons when those are visible. For the top row
            // the loop below never runs, because col - 5 is negative.
            Selectable up = SortDropdownLeft;
            if (i == 2 && GiveEqualButton.gameObject.activeSelf)
            {
                up = GiveEqualButton;
            }
            else if (i == 3 && TakeEqualButton.gameObject.activeSelf)
            {
                up = TakeEqualButton;
            }
            else if (i == 4 && TakeAllButton.gameObject.activeSelf)
            {
                up = TakeAllButton;
            }

            // For example, i=12 (row 2, column 2) tries index 7 and then index 2, and stops at the
            // first interactable one.
            for (int j = row - 1; col + j * cols >= 0; j--)
            {
                if (_sellableSelectables[col + j * cols].interactable)
                {
                    up = _sellableSelectables[col + j * cols];
                    break;
                }
            }

            _sellableSelectables[i].navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = left,
                selectOnRight = right,
                selectOnDown = down,
                selectOnUp = up
            };
        }

        for (int i = 0; i < _buyableSelectables.Count; i++)
        {
            Menu.Add(_buyableSelectables[i]);
            _rightSelectables[_buyableSelectables[i].gameObject] = _buyableSelectables[i];
            var cols = 5;
            var col = i % cols;
            var row = i / cols;
            var right = (Selectable)null;
            for (int j = col + 1; j < cols && (row * cols + j) < _buyableSelectables.Count; j++)
            {
                if (_buyableSelectables[row * cols + j].interactable)
                {
                    right = _buyableSelectables[row * cols + j];
                    break;
                }
            }
            var left = first;
            for (int j = col - 1; j >= 0; j--)
            {
                if (_buyableSelectables[row * cols + j].interactable)
                {
                    left = _buyableSelectables[row * cols + j];
                    break;
                }
            }
            var down = (Selectable)null;
            for (int j = row + 1; (col + j * cols) < _buyableSelectables.Count; j++)
            {
                if (_buyableSelectables[col + j * cols].interactable)
                {
                    down = _buyableSelectables[col + j * cols];
                    break;
                }
            }

            Selectable up = SortDropdownRight;
            for (int j = row - 1; (col + j * cols) >= 0; j--)
            { 
                if (_buyableSelectables[col + j * cols].interactable)
                {
                    up = _buyableSelectables[col + j * cols];
                    break;
                }
            }
            if(up == null)
            {
                if (IceButton.gameObject.activeSelf && IceButton.interactable && i >= 3)
                {
                    up = IceButton;
                }
                else
                {
                    up = RenameButton;
                }
            }

            _buyableSelectables[i].navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = left,
                selectOnRight = right,
                selectOnDown = down,
                selectOnUp = up
            };
        }


        // The header controls get fixed links. When the bulk buttons are hidden, the dropdowns
        // link straight to each other.
        SortDropdownLeft.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnDown = first,
            selectOnRight = GiveEqualButton.gameObject.activeSelf ? GiveEqualButton : SortDropdownRight,
        };

        SortDropdownRight.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnDown = second,
            selectOnLeft = TakeAllButton.gameObject.activeSelf ? TakeAllButton : SortDropdownLeft,
            selectOnRight = IceButton,
            selectOnUp = RenameButton,
        };

        // The bulk buttons point down to left-grid cells 2, 3 and 4, matching the up links those
        // cells receive above.
        GiveEqualButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnLeft = SortDropdownLeft,
            selectOnDown = _sellableSelectables.Count > 0 ? _sellableSelectables[Math.Min(_sellableSelectables.Count, 2)] : null,
            selectOnRight = TakeEqualButton,
        };

        TakeEqualButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnLeft = GiveEqualButton,
            selectOnDown = _sellableSelectables.Count > 0 ? _sellableSelectables[Math.Min(_sellableSelectables.Count, 3)] : null,
            selectOnRight = TakeAllButton,
        };

        TakeAllButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnLeft = TakeEqualButton,
            selectOnDown = _sellableSelectables.Count > 0 ? _sellableSelectables[Math.Min(_sellableSelectables.Count, 4)] : null,
            selectOnRight = SortDropdownRight,
        };

        RenameButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnDown = SortDropdownRight,
            selectOnLeft = ChestName,
            selectOnRight = IceButton,
        };

        ChestName.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnDown = SortDropdownRight,
            selectOnRight = RenameButton
        };

        // Down from the ice button goes to the first chest cell.
        IceButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnDown = second,
            selectOnLeft = RenameButton
        };
    }

    /// <summary>
    /// Index 0 is the resting value and does nothing. After sorting, the dropdown is set back to 0
    /// so the same option can be picked again; if that reset fires this handler, the index 0 check
    /// returns at once.
    /// </summary>
    private void OnSortDropdownLeftChanged(int index)
    {
        if (index == 0)
        {
            return;
        }
        //Index determines what method to apply
        if (index == 1)
        {
            GameData.Instance.UpdatePlayerInventory(true, GameData.Instance.TagComparer, false);
        }
        else if (index == 2)
        {
            // Only the freshness option passes true as the last argument.
            GameData.Instance.UpdatePlayerInventory(true, GameData.Instance.FreshnessComparer, true);
        }
        else if (index == 3)
        {
            GameData.Instance.UpdatePlayerInventory(true, GameData.Instance.AlphaComparer, false);
        }
        else if (index == 4)
        {
            GameData.Instance.UpdatePlayerInventory(true, GameData.Instance.IdComparer, false);
        }
        SortDropdownLeft.value = 0;
        // Rebuilds both grids so they reflect the newly sorted player inventory.
        Initialize(ChestEntity);
    }

    /// <summary>
    /// Splits every chest stack into chunks of at most 99, sorts the chunks, empties every slot
    /// that was occupied, stores the state, and adds the chunks back through AddToChest in sorted
    /// order. For example, a stack of 250 becomes 99, 99 and 52. AddToChest decides the final slot
    /// positions.
    /// </summary>
    private void OnSortDropdownRightChanged(int index)
    {
        if (index == 0)
        {
            return;
        }
        //Index determines what method to apply
        List<int> slots = new List<int>();
        List<List<KeyValuePair<StaticItem, int>>> tempList = new List<List<KeyValuePair<StaticItem, int>>>();
        //group chest items into individual items
        foreach (var kvp in ChestEntity.EntityState.Inventory)
        {
            // The keys are gathered before anything changes, so the clearing loop below walks this
            // list instead of the inventory it is emptying.
            slots.Add(kvp.Key);
            foreach (var item in kvp.Value)
            {
                var subtracter = item.Item2;
                while (subtracter >= 99)
                {
                    tempList.Add(new List<KeyValuePair<StaticItem, int>>
                    {
                        new KeyValuePair<StaticItem, int>(item.Item1, 99)
                    });
                    subtracter -= 99;
                }
                if(subtracter > 0)
                {
                    tempList.Add(new List<KeyValuePair<StaticItem, int>>
                    {
                        new KeyValuePair<StaticItem, int>(item.Item1, subtracter)
                    });
                }
            }
        }

        if (index == 1)
        {
            tempList.Sort(GameData.Instance.TagComparer);
        }
        else if (index == 2)
        {
            tempList.Sort(GameData.Instance.FreshnessComparer);
        }
        else if (index == 3)
        {
            tempList.Sort(GameData.Instance.AlphaComparer);
        }
        else if (index == 4)
        {
            tempList.Sort(GameData.Instance.IdComparer);
        }

        // As in the ice handler, the state is captured before the changes and passed to
        // SetSingleEntityState together with the entity.
        var state = ChestEntity.EntityState;
        foreach (var i in slots)
        {
            ChestEntity.UpdateInventory(i, (List<Tuple<StaticItem, int>>)null);
        }
        GameData.Instance.CurrentSimulation.SetSingleEntityState(state, ChestEntity);
        //set in ascending order approximately (as the number of rows may change from add to add)
        foreach (var list in tempList)
        {
            foreach (var kvp in list)
            {
                // The fourth AddToChest argument can only be true for the freshness sort, and only
                // when the chunk count is at most ChestSize. For example, 8 chunks in a size-10
                // chest pass true, and 12 chunks pass false. Without ChestSize, -1 makes it false.
                int chestSize = 0;
                if(index == 2)//freshness sorting - prevent into unlocked and into locked chests
                {
                    chestSize = ChestEntity.EntityState.Base.Values.ContainsKey("ChestSize") ? int.Parse(ChestEntity.EntityState.Base.Values["ChestSize"]) : -1;
                }
                GameData.Instance.AddToChest(ChestEntity, kvp.Key, kvp.Value, index == 2 && !(tempList.Count > chestSize), true);
            }
        }

        // Reset so that choosing the same option again counts as a change; Initialize then
        // rebuilds both grids from the re-added contents.
        SortDropdownRight.value = 0;
        Initialize(ChestEntity);
    }

    /// <summary>
    /// Cancel input on this selected object closes the screen in the same way as the cancel
    /// buttons.
    /// </summary>
    public void OnCancel(BaseEventData eventData)
    {
        GameData.Instance.CloseChestMenu();
    }

    /// <summary>
    /// Only the stored Addressables handle is released; sprites that came directly from Item1 are
    /// not tracked here.
    /// </summary>
    private void OnDestroy()
    {
        //clean up icon
        if (_spriteHandle != null)
        {
            Addressables.Release(_spriteHandle.Value);
        }
    }
    
    /// <summary>
    /// Handle for the chest image currently shown. It is null when no handle has been kept, and it
    /// is replaced and released by Initialize.
    /// </summary>
    private AsyncOperationHandle<Sprite>? _spriteHandle;
}
