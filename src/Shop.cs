/*
 * Runs a trade screen between the player and the current shop's seller, built from four button
 * grids: the player's sellable stacks, the seller's offers, and the two pending lists of units
 * being sold and bought. Initialize chooses which seller inventories to read, groups the player's
 * inventory into stacks and builds every grid. Each click moves units between a grid and its
 * pending list, updating the shared CurrentShop Selling and Buying dictionaries and the signed
 * CurrentNet, where a positive value is what the player pays. It then refreshes coin labels,
 * trade-button state and gamepad navigation. OnTradeClicked applies the pending lists to the real
 * inventories and rebuilds everything, while Update adds gamepad scrolling and an alternate-press
 * shortcut.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Nothing in Start or OnEnable builds the grids; they exist only after Initialize has run.
/// </summary>
public class Shop : MonoBehaviour
{
    /// <summary>
    /// Both formats are a bare "{0}", so every coin label shows only the number; TradeCoins uses
    /// CoinFormat for the unsigned net, the other two labels use CurrentCoinFormat for held totals.
    /// </summary>
    private static string CoinFormat = "{0}";
    private static string CurrentCoinFormat = "{0}";

    /// <summary>
    /// Shows the size of CurrentNet without its sign; the two money arrows carry the direction.
    /// </summary>
    public TextMeshProUGUI TradeCoins;
    public TextMeshProUGUI ShopCoins;
    public TextMeshProUGUI PlayerCoins;
    /// <summary>
    /// Parents of the pending lists: SellItems holds buttons for units the player is selling,
    /// BuyItems for units being bought.
    /// </summary>
    public GameObject SellItems;
    public GameObject BuyItems;
    /// <summary>
    /// Parents of the source grids: SellableItems holds the player's stacks and animals,
    /// BuyableItems the seller's offers; ReselectInGrid rebuilds their layout after a gamepad pick.
    /// </summary>
    public GameObject SellableItems;
    public GameObject BuyableItems;
    /// <summary>
    /// Instantiated for every button in all four grids; its root must carry a TradeItemBox
    /// component.
    /// </summary>
    public GameObject ItemButtonPrefab;
    /// <summary>
    /// Each one closes the shop through GameData.CloseShopMenu; the listener is added once in
    /// Start.
    /// </summary>
    public GameObject[] CancelButtons;
    public GameObject TradeButton;
    /// <summary>
    /// At most one arrow is active: the right one when CurrentNet is positive and the player owes
    /// coins, the left one when it is negative and the seller does; both are off at zero.
    /// </summary>
    public GameObject LeftMoneyArrow;
    public GameObject RightMoneyArrow;

    // SPRITES
    public CharacterSpriteReferencesFlat PlayerSprite, ShopSprite;

    /// <summary>
    /// Shown instead of ShopSprite when the seller is a mermaid; a Variation stat of 1 picks the
    /// first portrait, any other value the second.
    /// </summary>
    public Image Mermaid01Portrait, Mermaid02Portrait;

    /// <summary>
    /// Drawn at full opacity only while the trade button is interactable, otherwise at half alpha.
    /// </summary>
    public Image CoinImage;

    /// <summary>
    /// SellerInventory is a profession's shared stock and stays null when the seller keeps a
    /// separate inventory; that null decides throughout whether the seller's coins come from one
    /// pool or two. PersonalInventory is the seller's own inventory. ResellerInventory receives
    /// everything the player sells and is offered back under ShopSource.RESELL.
    /// </summary>
    public Dictionary<StaticItem, int> SellerInventory, PersonalInventory, ResellerInventory;

    public TextMeshProUGUI SellerName, SellerTitle;

    /// <summary>
    /// Cached in Start, or in Initialize if that runs first.
    /// </summary>
    private Button _tradeButton;

    /// <summary>
    /// Sell-side buttons keyed by item or animal alone; _sellableButtons holds the player's grid
    /// and _sellingButtons the pending list.
    /// </summary>
    private Dictionary<ItemOrAnimal, TradeItemBox> _sellableButtons;
    private Dictionary<ItemOrAnimal, TradeItemBox> _sellingButtons;
    /// <summary>
    /// Buy-side keys pair the item with its ShopSource, so the same item offered from the
    /// profession, personal and resale inventories gets separate buttons and separate pending
    /// counts in CurrentShop.Buying.
    /// </summary>
    private Dictionary<Tuple<ItemOrAnimal, ShopSource>, TradeItemBox> _buyableButtons;
    private Dictionary<Tuple<ItemOrAnimal, ShopSource>, TradeItemBox> _buyingButtons;
    /// <summary>
    /// Free house spots per house type, read in Initialize and again after each trade;
    /// UpdateTradeButton compares the net animals gained per house type against it.
    /// </summary>
    private Dictionary<int, int> _animalSpots;

    /// <summary>
    /// The player's inventory grouped into stacks: each inner list holds the inventory entries that
    /// trade as one row, each paired with its count. Built by UpdatePlayerInventory and indexed
    /// through FindIndex; it is a snapshot, rebuilt only in Initialize and after a trade.
    /// </summary>
    private List<List<Tuple<StaticItem, int>>> playerInventory;

    /// <summary>
    /// Registered with MenuManager on enable and refilled by UpdateSelectables after every change.
    /// </summary>
    public SelectableMenu Menu;
    public ScrollRect LeftScroll, RightScroll;
    
    /// <summary>
    /// Last selected object seen by Update, so the view is scrolled only when the selection changes
    /// rather than every frame.
    /// </summary>
    private GameObject _old;
    private void Start()
    {
        _tradeButton = TradeButton.GetComponent<Button>();
        
        foreach (var cancel in CancelButtons)
        {
            // Every cancel button gets the same close handler.
            cancel.GetComponent<Button>().onClick.AddListener(OnCancelClicked);
        }

        _tradeButton.onClick.AddListener(OnTradeClicked);

        // UpdateTradeButton enables it once something is pending and the trade is affordable.
        _tradeButton.interactable = false;
    }

    /// <summary>
    /// Registers on every enable, not just the first, so reopening the shop registers the menu
    /// again.
    /// </summary>
    private void OnEnable()
    {
        MenuManager.RegisterMenu(Menu);
    }

    /// <summary>
    /// Gamepad-only behaviour; with a mouse the method does nothing.
    /// </summary>
    private void Update()
    {
        if (GameInputManager.GamepadActive)
        {
            if (_old != EventSystem.current.currentSelectedGameObject)
            {
                _old = EventSystem.current.currentSelectedGameObject;
                // The selected button is scrolled into view in whichever of the two scroll rects
                // contains it; objects without a RectTransform or outside both are ignored.
                if (_old != null)
                {
                    var thisRect = _old.GetComponent<RectTransform>();
                    if (thisRect)
                    {
                        if (_old.transform.IsChildOf(LeftScroll.transform))
                        {
                            GameData.PutItemInContentInView(thisRect, LeftScroll.content, LeftScroll.viewport);
                        }

                        if (_old.transform.IsChildOf(RightScroll.transform))
                        {
                            GameData.PutItemInContentInView(thisRect, RightScroll.content, RightScroll.viewport);
                        }
                    }
                }
            }

            // The alternate inventory input acts on the selected button as an alt press (altPress
            // true, rightClick false), which in the click handlers moves the whole remaining
            // quantity, or half of it with the control or inventory modifier.
            if (GameInputManager.InventoryAlt)
            {
                Button pressedButton = null;
                Button tmpb;

                // The four flat button lists are tried in the order sellable, buyable, selling,
                // buying; the matching button is then looked up in its dictionary by value to
                // recover the key the click handlers need.
                if ((pressedButton = tmpb = allSellableButtons.FirstOrDefault(button => button.gameObject ==
                        EventSystem.current.currentSelectedGameObject)) != null)
                {
                    // FirstOrDefault over a dictionary yields a default pair when no entry's
                    // button matches, and that pair's key fails this check.
                    var itemOrAnimal = _sellableButtons.FirstOrDefault(kvp => kvp.Value.ThisButton == pressedButton).Key;
                    if (itemOrAnimal != null)
                    {
                        ClickSellable(itemOrAnimal, false, true);
                        return;
                    }
                }
                else if ((pressedButton = tmpb = allBuyableButtons.FirstOrDefault(button => button.gameObject ==
                        EventSystem.current.currentSelectedGameObject)) != null)
                {
                    var itemOrAnimalTuple =
                        _buyableButtons.FirstOrDefault(kvp => kvp.Value.ThisButton == pressedButton).Key;
                    if (itemOrAnimalTuple.Item1 != null)
                    {
                        ClickBuyableButton(itemOrAnimalTuple.Item1, false, itemOrAnimalTuple.Item2, true);
                        return;
                    }
                }
                else if ((pressedButton = tmpb = allSellingButtons.FirstOrDefault(button => button.gameObject ==
                        EventSystem.current.currentSelectedGameObject)) != null)
                {
                    var itemOrAnimal = _sellingButtons.FirstOrDefault(kvp => kvp.Value.ThisButton == pressedButton).Key;
                    if (itemOrAnimal != null)
                    {
                        ClickSellingButton(itemOrAnimal, false, true);
                        return;
                    }
                }
                else if ((pressedButton = tmpb = allBuyingButtons.FirstOrDefault(button => button.gameObject ==
                        EventSystem.current.currentSelectedGameObject)) != null)
                {
                    var itemOrAnimalTuple =
                        _buyingButtons.FirstOrDefault(kvp => kvp.Value.ThisButton == pressedButton).Key;
                    if (itemOrAnimalTuple.Item1 != null)
                    {
                        ClickBuyingButton(itemOrAnimalTuple.Item1, false, itemOrAnimalTuple.Item2, true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Refreshes the three labels from current state. Example: a CurrentNet of -30 shows "30" with
    /// the left arrow, meaning the seller pays 30. Coin counts read the Coin entry of each
    /// inventory and treat a missing entry as 0.
    /// </summary>
    private void UpdateCoins()
    {
        if (GameData.Instance.CurrentShop.CurrentNet == 0)
        {
            TradeCoins.text = string.Format(CoinFormat, 0);
            LeftMoneyArrow.SetActive(false);
            RightMoneyArrow.SetActive(false);
        }
        else if (GameData.Instance.CurrentShop.CurrentNet > 0)
        {
            TradeCoins.text = string.Format(CoinFormat, GameData.Instance.CurrentShop.CurrentNet);
            LeftMoneyArrow.SetActive(false);
            RightMoneyArrow.SetActive(true);
        }
        else if (GameData.Instance.CurrentShop.CurrentNet < 0)
        {
            TradeCoins.text = string.Format(CoinFormat, -GameData.Instance.CurrentShop.CurrentNet);
            LeftMoneyArrow.SetActive(true);
            RightMoneyArrow.SetActive(false);
        }

        PlayerCoins.text = string.Format(CurrentCoinFormat,
            GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin)
                ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin]
                : 0);
        // With a shared profession pool the seller's total is both pools added, which matches how
        // UpdateTradeButton checks affordability and how OnTradeClicked pays out.
        if (SellerInventory != null)
        {
            var shopCount = (PersonalInventory.ContainsKey(GameData.Coin) ? PersonalInventory[GameData.Coin] : 0) +
                            (SellerInventory.ContainsKey(GameData.Coin) ? SellerInventory[GameData.Coin] : 0);
            ShopCoins.text = string.Format(CurrentCoinFormat, shopCount);
        }
        else
        {
            ShopCoins.text = string.Format(CurrentCoinFormat,
                PersonalInventory.ContainsKey(GameData.Coin) ? PersonalInventory[GameData.Coin] : 0);
        }
    }

    /// <summary>
    /// Rebuilds playerInventory from the player's inventory in three steps: group entries into
    /// stacks, order the entries inside each stack, then order the stacks by inventory slot.
    /// </summary>
    internal void UpdatePlayerInventory()
    {
        playerInventory = new List<List<Tuple<StaticItem, int>>>();
        foreach (var kvp in GameData.Instance.PlayerCharacter.Inventory)
        {
            var added = false;
            for (var i = 0; i < playerInventory.Count; i++)
            {
                // An entry joins a stack only if it has the same BaseItem as the stack's first
                // entry and also the same Durability for Durable items, the same Quality for
                // Variable items, or passes IsInkEqual otherwise. FindIndex repeats these rules
                // exactly, so a change here must be made there too.
                if (playerInventory[i][0].Item1.BaseItem == kvp.Key.BaseItem)
                {
                    if (playerInventory[i][0].Item1.BaseItem.Tags.Contains("Durable"))
                    {
                        if (playerInventory[i][0].Item1.Status["Durability"] == kvp.Key.Status["Durability"])
                        {
                            added = true;
                            playerInventory[i].Add(new Tuple<StaticItem, int>(kvp.Key, kvp.Value));
                            break;
                        }
                    }
                    else if (playerInventory[i][0].Item1.BaseItem.Tags.Contains("Variable"))
                    {
                        if (playerInventory[i][0].Item1.Status["Quality"] == kvp.Key.Status["Quality"])
                        {
                            added = true;
                            playerInventory[i].Add(new Tuple<StaticItem, int>(kvp.Key, kvp.Value));
                            break;
                        }
                    }
                    else
                    {
                        if (playerInventory[i][0].Item1.IsInkEqual(kvp.Key))
                        {
                            added = true;
                            playerInventory[i].Add(new Tuple<StaticItem, int>(kvp.Key, kvp.Value));
                            break;
                        }
                    }
                }
            }

            // An entry matching no existing stack starts a new one.
            if (!added)
            {
                playerInventory.Add(new List<Tuple<StaticItem, int>>() { new Tuple<StaticItem, int>(kvp.Key, kvp.Value) });
            }
        }

        for (int i = 0; i < playerInventory.Count; i++)
        {
            // Entries within a stack follow the reverse of FreshnessComparer's order;
            // FindStaticItemAt and OnTradeClicked consume units in this order.
            playerInventory[i].Sort((first, second) =>
                -FreshnessComparer.Singleton.Compare(first.Item1, second.Item1));
        }

        // Each stack's sort key is the lowest index of InventorySlots holding an (item, count)
        // pair equal to one of its entries.
        var firstSlot = new Dictionary<List<Tuple<StaticItem, int>>, int>();

        // Stacks found in no slot keep 100 plus their position. Example: stack 0 only in slot 7,
        // stack 1 in slot 2 and stack 2 in none give keys 7, 2 and 102, ordered stack 1, stack 0,
        // stack 2.
        var start = 100;

        for (var i = 0; i < playerInventory.Count; i++)
        {
            var min = start + i;
            for (var j = 0; j < playerInventory[i].Count; j++)
            {
                var kvp = playerInventory[i][j];
                for (var k = 0; k < GameData.Instance.InventorySlots.Length; k++)
                {
                    for (var l = 0; l < GameData.Instance.InventorySlots[k].Count; l++)
                    {
                        // k < min keeps the smallest slot index seen so far.
                        if (k < min && kvp.Equals(GameData.Instance.InventorySlots[k][l]))
                        {
                            min = k;
                        }
                    }
                }
            }

            firstSlot[playerInventory[i]] = min;
        }

        playerInventory.Sort((first, second) => firstSlot[first] - firstSlot[second]);
    }

    /// <summary>
    /// Prepares the screen for CurrentShop.Seller. The order matters: inventories are chosen first
    /// because every builder reads them, UpdatePlayerInventory must run before InitializeSellables
    /// reads playerInventory, and UpdateSelectables runs last because it reads the finished button
    /// lists.
    /// </summary>
    internal void Initialize()
    {
        if (_tradeButton == null)
        {
            _tradeButton = TradeButton.GetComponent<Button>();
        }

        // Read once here; UpdateTradeButton uses it until a trade refreshes it.
        _animalSpots = GameData.Instance.GetAvailableHouseSpots();

        // A seller whose profession does not keep a separate inventory sells from the profession's
        // shared stock and resells through its SoldItems; any other seller uses only their own
        // inventories and SellerInventory becomes null.
        if (GameData.Instance.Professions.ContainsKey(GameData.Instance.CurrentShop.Seller) &&
            !GameData.Instance.Professions[GameData.Instance.CurrentShop.Seller].SeparateInventory)
        {
            SellerInventory =
                GameData.Instance.ProfessionData[GameData.Instance.Professions[GameData.Instance.CurrentShop.Seller]]
                    .Inventory;
            PersonalInventory = GameData.Instance.CurrentShop.Seller.Inventory;
            ResellerInventory =
                GameData.Instance.ProfessionData[GameData.Instance.Professions[GameData.Instance.CurrentShop.Seller]]
                    .SoldItems;
        }
        else
        {
            SellerInventory = null;
            PersonalInventory = GameData.Instance.CurrentShop.Seller.Inventory;
            ResellerInventory = GameData.Instance.CurrentShop.Seller.ResellerInventory;
        }

        UpdatePlayerInventory();

        InitializeBuyables();
        InitializeSellables();
        InitializeBuying();
        InitializeSelling();
        InitializeCoins();
        InitializeTradeButton();

        // The player's portrait is drawn with its default face state.
        PlayerSprite.Character = GameData.Instance.PlayerCharacter;
        PlayerSprite.Start();
        PlayerSprite.SetFaceState(
            WalkingScript.SetDefaultFaceState(GameData.Instance.PlayerCharacter, false, false, false),
            GameData.Instance.PlayerCharacter.IsKid(), GameData.Instance.PlayerCharacter.Gender);
        PlayerSprite.WasDisabled = false;

        ShopSprite.Character = GameData.Instance.CurrentShop.Seller;

        // Human sellers use the animated sprite; mermaids use a static portrait chosen by
        // Variation. For any other type neither branch runs, so ShopSprite and the portraits keep
        // whatever state they had.
        if (GameData.Instance.CurrentShop.Seller.Type == AnimalType.HUMAN)
        {
            ShopSprite.gameObject.SetActive(true);
            ShopSprite.Start();
            ShopSprite.SetFaceState(
                WalkingScript.SetDefaultFaceState(GameData.Instance.CurrentShop.Seller, false, false, false),
                GameData.Instance.CurrentShop.Seller.IsKid(), GameData.Instance.CurrentShop.Seller.Gender);
            ShopSprite.WasDisabled = false;
            Mermaid01Portrait.gameObject.SetActive(false);
            Mermaid02Portrait.gameObject.SetActive(false);
        }
        else if (GameData.Instance.CurrentShop.Seller.Type == AnimalType.MERMAID)
        {
            ShopSprite.gameObject.SetActive(false);
            if (GameData.Instance.CurrentShop.Seller.GetStat("Variation") == 1)
            {
                Mermaid01Portrait.gameObject.SetActive(true);
                Mermaid02Portrait.gameObject.SetActive(false);
            }
            else
            {
                Mermaid02Portrait.gameObject.SetActive(true);
                Mermaid01Portrait.gameObject.SetActive(false);
            }
        }

        // ShopSprite.Character was set to the seller earlier in this method.
        SellerName.text = ShopSprite.Character != null ? ShopSprite.Character.FullName : string.Empty;
        SellerTitle.text = string.Empty;

        UpdateSelectables();
        // A normalized position of 1 is the top, so both lists open scrolled to the start.
        LeftScroll.verticalNormalizedPosition = 1;
        RightScroll.verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Rebuilds the seller's offer grid from four sources, in this order: the profession stock
    /// (PROFESSION), animals the seller owns (PERSONAL), the seller's personal items (PERSONAL) and
    /// the resale stock (RESELL). Grid position, and so gamepad navigation, follows this order.
    /// </summary>
    private void InitializeBuyables()
    {
        _buyableButtons = new Dictionary<Tuple<ItemOrAnimal, ShopSource>, TradeItemBox>(
            ItemOrAnimalWithShopSourceCompararer.Singleton);
        allBuyableButtons.Clear();

        foreach (Transform go in BuyableItems.transform)
        {
            // Destroy takes effect at the end of the frame, so the old children still exist
            // briefly; the new buttons are tracked through the rebuilt dictionary and list.
            Destroy(go.gameObject);
        }

        // Alcohol-tagged items are hidden from every item source when the seller is a kid.
        var kidBuying = GameData.Instance.CurrentShop.Seller.IsKid();

        Dictionary<StaticItem, int> inventory;
        if (SellerInventory != null)
        {
            inventory = SellerInventory;
            foreach (var kvp in inventory)
            {
                // Profession and personal items need a Sellable or Buyable tag; resale items need
                // Sellable.
                if (kvp.Key.BaseItem.Tags.Contains("Sellable") || kvp.Key.BaseItem.Tags.Contains("Buyable"))
                {
                    if (kidBuying && kvp.Key.BaseItem.Tags.Contains("Alcohol"))
                    {
                        continue;
                    }

                    var count = inventory[kvp.Key];

                    var eventBox = Instantiate(ItemButtonPrefab, BuyableItems.transform).GetComponent<TradeItemBox>();
                    var itemOrAnimal = new ItemOrAnimal(kvp.Key);
                    _buyableButtons.Add(new Tuple<ItemOrAnimal, ShopSource>(itemOrAnimal, ShopSource.PROFESSION), eventBox);
                    allBuyableButtons.Add(eventBox.ThisButton);
                    eventBox.StaticItem = kvp.Key;
                    eventBox.ItemNameText.text = kvp.Key.BaseItem.GetDisplayName();
                    // A count of zero leaves the quantity blank.
                    eventBox.QuantityText.text = count > 0 ? count.ToString() : string.Empty;
                    eventBox.CoinValue = BuyPrice(itemOrAnimal);
                    // The property pattern is false for a null eventData, so only an event whose
                    // button is Right sets rightClick.
                    eventBox.OnClickAction = eventData => ClickBuyableButton(
                        new ItemOrAnimal(kvp.Key),
                        eventData is { button: PointerEventData.InputButton.Right },
                        ShopSource.PROFESSION);
                    eventBox.Update();
                }
            }
        }
        
        // Each animal owned by the seller becomes a single-unit offer with a blank quantity, shown
        // as the item GetItemFromAnimal maps it to.
        foreach (var animal in GameData.Instance.CurrentSimulation.Characters)
        {
            if (animal.Owner == GameData.Instance.CurrentShop.Seller)
            {
                var eventBox = Instantiate(ItemButtonPrefab, BuyableItems.transform).GetComponent<TradeItemBox>();
                var itemOrAnimal = new ItemOrAnimal(animal);
                _buyableButtons.Add(new Tuple<ItemOrAnimal, ShopSource>(itemOrAnimal, ShopSource.PERSONAL), eventBox);
                allBuyableButtons.Add(eventBox.ThisButton);

                var info = GameData.Instance.AnimalTypeToInfo[animal.Type];
                var item = GetItemFromAnimal(animal);
                
                eventBox.Animal = animal;
                eventBox.StaticItem = item;
                eventBox.ItemNameText.text = item.BaseItem.GetDisplayName();
                eventBox.QuantityText.text = string.Empty;
                eventBox.CoinValue = BuyPrice(itemOrAnimal);
                eventBox.OnClickAction = eventData =>
                    ClickBuyableButton(itemOrAnimal, eventData is { button: PointerEventData.InputButton.Right },
                        ShopSource.PERSONAL);
                eventBox.Update();
            }
        }

        if (PersonalInventory != null)
        {
            inventory = PersonalInventory;

            foreach (var kvp in inventory)
            {
                if (kvp.Key.BaseItem.Tags.Contains("Sellable") || kvp.Key.BaseItem.Tags.Contains("Buyable"))
                {
                    if (kidBuying && kvp.Key.BaseItem.Tags.Contains("Alcohol"))
                    {
                        continue;
                    }

                    var count = inventory[kvp.Key];

                    var eventBox = Instantiate(ItemButtonPrefab, BuyableItems.transform).GetComponent<TradeItemBox>();
                    var itemOrAnimal = new ItemOrAnimal(kvp.Key);
                    _buyableButtons.Add(new Tuple<ItemOrAnimal, ShopSource>(itemOrAnimal, ShopSource.PERSONAL), eventBox);
                    allBuyableButtons.Add(eventBox.ThisButton);

                    eventBox.StaticItem = kvp.Key;
                    eventBox.ItemNameText.text = kvp.Key.BaseItem.GetDisplayName();
                    eventBox.QuantityText.text = count > 0 ? count.ToString() : string.Empty;
                    eventBox.CoinValue = BuyPrice(itemOrAnimal);
                    eventBox.OnClickAction = eventData => ClickBuyableButton(
                        new ItemOrAnimal(kvp.Key),
                        eventData is { button: PointerEventData.InputButton.Right },
                        ShopSource.PERSONAL);
                    eventBox.Update();
                }
            }
        }

        if (ResellerInventory != null)
        {
            inventory = ResellerInventory;

            foreach (var kvp in inventory)
            {
                if (kvp.Key.BaseItem.Tags.Contains("Sellable"))
                {
                    if (!kidBuying || !kvp.Key.BaseItem.Tags.Contains("Alcohol"))
                    {
                        var count = inventory[kvp.Key];

                        var eventBox = Instantiate(ItemButtonPrefab, BuyableItems.transform).GetComponent<TradeItemBox>();
                        var itemOrAnimal = new ItemOrAnimal(kvp.Key);
                        _buyableButtons.Add(new Tuple<ItemOrAnimal, ShopSource>(itemOrAnimal, ShopSource.RESELL), eventBox);
                        allBuyableButtons.Add(eventBox.ThisButton);

                        eventBox.StaticItem = kvp.Key;
                        eventBox.ItemNameText.text = kvp.Key.BaseItem.GetDisplayName();
                        eventBox.QuantityText.text = count > 0 ? count.ToString() : string.Empty;
                        // Resale items are priced at SellPrice, the same amount ClickSellable
                        // credits the player for that item, rather than the multiplier-scaled
                        // BuyPrice.
                        eventBox.CoinValue = SellPrice(itemOrAnimal);
                        eventBox.OnClickAction = eventData => ClickBuyableButton(
                            new ItemOrAnimal(kvp.Key),
                            eventData is { button: PointerEventData.InputButton.Right },
                            ShopSource.RESELL);
                        eventBox.Update();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Moves units from an offer into the pending buy list. Quantity rules, shared by all four
    /// click handlers: 1 by default; alt press or Shift together with Control or the inventory
    /// modifier takes half the remaining count, at least 1; right click, Shift or alt press takes
    /// all of it; Control or the modifier alone takes 5; the result is clamped to what remains.
    /// Example with 8 remaining: half gives 4, all gives 8, Control gives 5. Animals always move
    /// one at a time.
    /// </summary>
    private void ClickBuyableButton(ItemOrAnimal itemOrAnimal, bool rightClick, ShopSource source, bool altPress = false)
    {
        var key = new Tuple<ItemOrAnimal, ShopSource>(itemOrAnimal, source);
        // Offers are disabled once nine different entries are pending; clicks on them are ignored.
        if (!_buyableButtons[key].ThisButton.enabled)
        {
            return;
        }
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

        int quantity = 1;

        var inventory = (source == ShopSource.RESELL)
            ? ResellerInventory
            : (source == ShopSource.PERSONAL ? PersonalInventory : SellerInventory);
        if (!itemOrAnimal.IsAnimal)
        {
            // Remaining is the stock in the source inventory minus what is already pending under
            // the same key.
            var count = inventory[itemOrAnimal.Item] - (GameData.Instance.CurrentShop.Buying.ContainsKey(key) ? GameData.Instance.CurrentShop.Buying[key] : 0);
            bool ctrlMod = GameInputManager.Control || GameInputManager.InventoryModifier;
            if ((altPress || GameInputManager.Shift) && ctrlMod)
            {
                quantity = Math.Max(1, count / 2);
            }
            else if ((rightClick || GameInputManager.Shift) || altPress)
            {
                quantity = count;
            }
            else if (GameInputManager.Control || ctrlMod)
            {
                quantity = 5;
            }

            quantity = Math.Min(quantity, count);
        }

        // Resale offers cost SellPrice, everything else BuyPrice, matching the CoinValue shown on
        // the button.
        int cost;
        if (source == ShopSource.RESELL)
        {
            cost = SellPrice(itemOrAnimal);
        }
        else
        {
            cost = BuyPrice(itemOrAnimal);
        }

        // Buying raises CurrentNet, the amount the player will pay.
        GameData.Instance.CurrentShop.CurrentNet += cost * quantity;

        var oldIndex = -1;
        
        if (!itemOrAnimal.IsAnimal)
        {
            var item = itemOrAnimal.Item;

            // An existing pending entry is increased; otherwise a pending button is created whose
            // click returns units through ClickBuyingButton with the same source.
            if (GameData.Instance.CurrentShop.Buying.ContainsKey(key))
            {
                var newQuantity = GameData.Instance.CurrentShop.Buying[key] + quantity;
                GameData.Instance.CurrentShop.Buying[key] = newQuantity;
                _buyingButtons[key].SetQuantityText(newQuantity.ToString());
            }
            else
            {
                GameData.Instance.CurrentShop.Buying[key] = quantity;
                var tib = Instantiate(ItemButtonPrefab, BuyItems.transform).GetComponent<TradeItemBox>();
                _buyingButtons.Add(key, tib);
                allBuyingButtons.Add(tib.ThisButton);
                tib.StaticItem = item;
                tib.SetQuantityText(quantity.ToString());
                tib.CoinValue = cost;
                tib.OnClickAction = eventData => ClickBuyingButton(
                    new ItemOrAnimal(item),
                    eventData is { button: PointerEventData.InputButton.Right },
                    source);
                tib.Update();
            }

            var left = inventory[item] - GameData.Instance.CurrentShop.Buying[key];

            _buyableButtons[key].SetQuantityText(left.ToString());

            // An exhausted offer is hidden, not destroyed, so ClickBuyingButton can show it again;
            // its index is kept so ReselectInGrid can move gamepad focus to a neighbour.
            if (left == 0)
            {
                var old = _buyableButtons[key];
                _buyableButtons[key].gameObject.SetActive(false);
                if (GameInputManager.GamepadActive && old)
                {
                    oldIndex = allBuyableButtons.IndexOf(old.ThisButton);
                }
            }
        }
        else
        {
            var info = GameData.Instance.AnimalTypeToInfo[itemOrAnimal.Animal.Type];

            // An animal is a single pending unit and its offer is hidden at once.
            GameData.Instance.CurrentShop.Buying[key] = 1;
            var tib = Instantiate(ItemButtonPrefab, BuyItems.transform).GetComponent<TradeItemBox>();
            _buyingButtons.Add(key, tib);
            allBuyingButtons.Add(tib.ThisButton);
            tib.Animal = itemOrAnimal.Animal;
            tib.StaticItem = GetItemFromAnimal(itemOrAnimal.Animal);
            tib.SetQuantityText(1.ToString());
            tib.CoinValue = cost;
            tib.OnClickAction =
                eventData => ClickBuyingButton(itemOrAnimal, eventData is { button: PointerEventData.InputButton.Right },
                    source);
            _buyableButtons[key].gameObject.SetActive(false);
            if (GameInputManager.GamepadActive)
            {
                oldIndex = allBuyableButtons.IndexOf(_buyableButtons[key].ThisButton);
            }
            tib.Update();
        }

        // Nine distinct pending entries is the cap: every offer without a pending entry is
        // disabled, while pending ones can still grow. ClickBuyingButton enables all offers again
        // when the count drops back to eight.
        if (_buyingButtons.Count == 9)
        {
            foreach (var data in _buyableButtons)
            {
                if (!_buyingButtons.ContainsKey(data.Key))
                {
                    data.Value.SetEnabled(false);
                }
            }
        }

        UpdateCoins();
        UpdateTradeButton();
        
        // Focus stays in the offer grid if possible, then falls back to the pending buy list,
        // pending sell list, player grid and finally the trade button.
        ReselectInGrid(allBuyableButtons, oldIndex, BuyableItems.GetComponent<RectTransform>(),
            allBuyingButtons,
            allSellingButtons,
            allSellableButtons,
            TradeButton);
    }

    /// <summary>
    /// Restores gamepad focus after the button at oldIndex was hidden or removed. It searches
    /// outward from oldIndex, trying the next active button to the right, then the nearest active
    /// one to the left, widening each round, and selects the first that is enabled. Example: in [A,
    /// B, C, D] with B hidden and C, D inactive, the right scan runs off the end and the left scan
    /// skips B to select A. An oldIndex of -1, kept when no gamepad is active or nothing was
    /// hidden, does nothing.
    /// </summary>
    private void ReselectInGrid(List<Button> buttons, int oldIndex, RectTransform parent, List<Button> backup1, List<Button> backup2, 
        List<Button> backup3, GameObject backup)
    {
        if (oldIndex != -1)
        {
            bool selected = false;
            var leftOffset = 0;
            var rightOffset = 0;
            // && binds tighter than ||, so the loop continues while either side still has indices
            // to try.
            while (buttons.Count > 0 && oldIndex - leftOffset >= 0 || (oldIndex + rightOffset < buttons.Count))
            {
                while (oldIndex + rightOffset < buttons.Count &&
                       !buttons[oldIndex + rightOffset].gameObject.activeInHierarchy)
                    rightOffset++;
                if (oldIndex + rightOffset < buttons.Count && buttons[oldIndex + rightOffset].enabled)
                {
                    EventSystem.current.SetSelectedGameObject(buttons[oldIndex + rightOffset].gameObject);
                    selected = true;
                    break;
                }

                // When the button was removed from the list, oldIndex may equal buttons.Count; the
                // left scan steps past such out-of-range indices.
                while (oldIndex - leftOffset >= 0 &&
                       (oldIndex - leftOffset >= buttons.Count ||
                        !buttons[oldIndex - leftOffset].gameObject.activeInHierarchy))
                    leftOffset++;
                if (oldIndex - leftOffset >= 0 && buttons[oldIndex - leftOffset].enabled)
                {
                    EventSystem.current.SetSelectedGameObject(buttons[oldIndex - leftOffset].gameObject);
                    selected = true;
                    break;
                }

                leftOffset++;
                rightOffset++;
            }

            // A successful pick forces the grid layout to rebuild immediately so the hidden
            // button's space is closed in the same frame.
            if (selected)
            {
                LayoutRebuilder.ForceRebuildLayoutImmediate(parent);
            }
            else
            {
                // With nothing usable in the grid, the first active and enabled button in the
                // backup lists is chosen, and failing that the fallback object.
                foreach (var bs in new List<Button>[] { backup1, backup2, backup3 })
                {
                    foreach (var b in bs)
                    {
                        if (b.gameObject.activeInHierarchy && b.enabled)
                        {
                            EventSystem.current.SetSelectedGameObject(b.gameObject);
                            selected = true;
                            break;
                        }
                    }

                    if (selected)
                        break;
                }
                if (!selected)
                { 
                    EventSystem.current.SetSelectedGameObject(backup);
                }

            }
        }
    }

    /// <summary>
    /// Returns units from the pending buy list to their offer, using the same quantity rules as
    /// ClickBuyableButton measured against the pending count, and lowers CurrentNet by the price
    /// the units were added at. It does not check whether the button is enabled.
    /// </summary>
    private void ClickBuyingButton(ItemOrAnimal itemOrAnimal, bool rightClick, ShopSource source, bool altPress = false)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        var inventory = (source == ShopSource.RESELL)
            ? ResellerInventory
            : (source == ShopSource.PERSONAL ? PersonalInventory : SellerInventory);

        var key = new Tuple<ItemOrAnimal, ShopSource>(itemOrAnimal, source);
        int quantity = 1;
        if (!itemOrAnimal.IsAnimal)
        {
            // gcb is the pending count for this key.
            var gcb = GameData.Instance.CurrentShop.Buying[key];
            bool ctrlMod = GameInputManager.Control || GameInputManager.InventoryModifier;
            if ((altPress || GameInputManager.Shift) && ctrlMod)
            {
                quantity = Math.Max(1, gcb / 2);
            }
            else if ((rightClick || GameInputManager.Shift) || altPress)
            {
                quantity = gcb;
            }
            else if (GameInputManager.Control || ctrlMod)
            {
                quantity = 5;
            }

            quantity = Math.Min(quantity, gcb);
        }

        // The price must match the one ClickBuyableButton used for this source, or CurrentNet
        // would no longer equal the value of the pending list.
        if (source == ShopSource.RESELL)
        {
            GameData.Instance.CurrentShop.CurrentNet -= SellPrice(itemOrAnimal) * quantity;
        }
        else
        {
            GameData.Instance.CurrentShop.CurrentNet -= BuyPrice(itemOrAnimal) * quantity;
        }

        var oldIndex = -1;

        if (!itemOrAnimal.IsAnimal)
        {
            var item = itemOrAnimal.Item;

            var number = GameData.Instance.CurrentShop.Buying[key] - quantity;
            GameData.Instance.CurrentShop.Buying[key] =  number;

            // At zero the pending button is destroyed and the key dropped from both the dictionary
            // and CurrentShop.Buying, keeping the two counts in step for the nine-entry cap. Its
            // index is taken before removal, so ReselectInGrid starts at the button that moves
            // into its place.
            if (number == 0)
            {
                var old = _buyingButtons[key];
                old.gameObject.SetActive(false);
                if (GameInputManager.GamepadActive && old)
                {
                    oldIndex = allBuyingButtons.IndexOf(old.ThisButton);
                }
                allBuyingButtons.Remove(old.ThisButton);
                Destroy(old.gameObject);
                _buyingButtons.Remove(key);
                GameData.Instance.CurrentShop.Buying.Remove(key);
            }
            else
            {
                _buyingButtons[key].SetQuantityText(number.ToString());
            }

            // The offer is shown again if it had been hidden at zero, with stock minus what is
            // still pending.
            var left = inventory[item] - number;

            var tib = _buyableButtons[key];

            tib.SetQuantityText(left.ToString());

            if (!tib.gameObject.activeInHierarchy)
            {
                tib.gameObject.SetActive(true);
            }

            tib.SetQuantityText(left.ToString());
        }
        else
        {
            // An animal entry is always removed whole.
            if (GameInputManager.GamepadActive && _buyingButtons[key])
            {
                oldIndex = allBuyingButtons.IndexOf(_buyingButtons[key].ThisButton);
            }
            allBuyingButtons.Remove(_buyingButtons[key].ThisButton);
            Destroy(_buyingButtons[key].gameObject);
            _buyingButtons.Remove(key);
            GameData.Instance.CurrentShop.Buying.Remove(key);

            var tib = _buyableButtons[key];

            if (!tib.gameObject.activeInHierarchy)
            {
                tib.gameObject.SetActive(true);
            }
        }

        // Buying.Count equals eight only just after dropping from the cap of nine, so every offer
        // is enabled again.
        if (GameData.Instance.CurrentShop.Buying.Count == 8)
        {
            foreach (var data in _buyableButtons)
            {
                data.Value.SetEnabled(true);
            }
        }

        UpdateCoins();
        UpdateTradeButton();

        ReselectInGrid(allBuyingButtons, oldIndex, BuyItems.GetComponent<RectTransform>(),
            allBuyableButtons,
            allSellingButtons,
            allSellableButtons,
            TradeButton);
    }

    /// <summary>
    /// Flat button lists in creation order, which is also grid order. Sellable and buyable lists
    /// keep hidden buttons so indices stay stable; pending lists drop buttons as they are
    /// destroyed. Used for the gamepad lookup in Update, for reselection and for navigation.
    /// </summary>
    private List<Button> allSellableButtons = new List<Button>();
    private List<Button> allBuyableButtons = new List<Button>();

    private List<Button> allSellingButtons = new List<Button>();
    private List<Button> allBuyingButtons = new List<Button>();
    /// <summary>
    /// Rebuilds the player's side in three passes over playerInventory: stacks with a price as
    /// enabled buttons, then the player's animals if this seller takes animals, then the remaining
    /// stacks as disabled, priceless boxes for display. Only the first two passes register buttons
    /// in _sellableButtons and allSellableButtons, so the display boxes get no click action and no
    /// navigation.
    /// </summary>
    private void InitializeSellables()
    {
        _sellableButtons = new Dictionary<ItemOrAnimal, TradeItemBox>(ItemOrAnimalComparer.Singleton);
        _sellingButtons = new Dictionary<ItemOrAnimal, TradeItemBox>(ItemOrAnimalComparer.Singleton);
        // Clears the pending sell state too, since InitializeSelling only destroys the objects.
        allSellingButtons.Clear();
        allSellableButtons.Clear();

        foreach (Transform go in SellableItems.transform)
        {
            Destroy(go.gameObject);
        }

        foreach (Transform go in SellItems.transform)
        {
            Destroy(go.gameObject);
        }

        var kidSelling = GameData.Instance.CurrentShop.Seller.IsKid();

        var inventory = playerInventory;

        foreach (var stackRow in inventory)
        {
            // A stack with base item Id 4413 is skipped here; the display pass shows it disabled.
            if (stackRow[0].Item1.BaseItem.Id == 4413)
            {
                continue;
            }

            if (stackRow[0].Item1.BaseItem.Tags.Contains("Sellable"))
            {
                if (kidSelling && stackRow[0].Item1.BaseItem.Tags.Contains("Alcohol"))
                {
                    continue;
                }

                // A stack needs a PriceQuality0 value, or a Price value other than "1"; a stack
                // priced exactly "1" is treated as unsellable.
                if (!stackRow[0].Item1.BaseItem.Values.ContainsKey("PriceQuality0") && (!stackRow[0].Item1.BaseItem.Values.ContainsKey("Price") || stackRow[0].Item1.BaseItem.Values["Price"] == "1"))
                {
                    continue;
                }

                // Quantity is the sum over all entries in the stack.
                var count = 0;
                for (int i = 0; i < stackRow.Count; i++)
                {
                    count += stackRow[i].Item2;
                }

                var eventBox = Instantiate(ItemButtonPrefab, SellableItems.transform).GetComponent<TradeItemBox>();
                // Keyed by the stack's first entry; ClickSellable and OnTradeClicked use FindIndex
                // to get from this key back to the whole stack.
                var itemOrAnimal = new ItemOrAnimal(stackRow[0].Item1);
                _sellableButtons.Add(itemOrAnimal, eventBox);
                allSellableButtons.Add(eventBox.ThisButton);
                eventBox.StaticItem = stackRow[0].Item1;
                eventBox.QuantityText.text = count > 0 ? count.ToString() : string.Empty;
                eventBox.CoinValue = SellPrice(itemOrAnimal);
                eventBox.OnClickAction = eventData => ClickSellable(itemOrAnimal,
                    eventData is {button: PointerEventData.InputButton.Right});
                eventBox.Update();
            }
        }

        // The seller takes animals if tagged "OtherWitch", or if their profession is "Animal
        // Farmer" and their ranking in it is HEAD.
        var sellAnimals = GameData.Instance.Tags.ContainsKey(GameData.Instance.CurrentShop.Seller) &&
                          GameData.Instance.Tags[GameData.Instance.CurrentShop.Seller].Contains("OtherWitch");
        sellAnimals = sellAnimals || GameData.Instance.Professions.ContainsKey(GameData.Instance.CurrentShop.Seller) &&
                      GameData.Instance.Professions[GameData.Instance.CurrentShop.Seller].ProfessionName ==
                      "Animal Farmer" &&
                      GameData.Instance.ProfessionData[GameData.Instance.Professions[GameData.Instance.CurrentShop.Seller]]
                              .CharacterData[GameData.Instance.CurrentShop.Seller].Ranking ==
                          ProfessionRanking.HEAD;

        if (sellAnimals)
        {
            foreach (var animal in GameData.Instance.CurrentSimulation.Characters)
            {
                if (animal.Owner == GameData.Instance.PlayerCharacter)
                {
                    var eventBox = Instantiate(ItemButtonPrefab, SellableItems.transform).GetComponent<TradeItemBox>();
                    var itemOrAnimal = new ItemOrAnimal(animal);
                    var info = GameData.Instance.AnimalTypeToInfo[animal.Type];
                    _sellableButtons.Add(itemOrAnimal, eventBox);
                    allSellableButtons.Add(eventBox.ThisButton);
                    eventBox.Animal = animal;
                    eventBox.StaticItem = GetItemFromAnimal(animal);
                    eventBox.ItemNameText.text = eventBox.StaticItem.BaseItem.GetDisplayName();

                    eventBox.QuantityText.text = string.Empty;
                    eventBox.CoinValue = SellPrice(itemOrAnimal);
                    if (sellAnimals)
                    {
                        eventBox.SetEnabled(true);
                        eventBox.OnClickAction = eventData => ClickSellable(itemOrAnimal,
                            eventData is { button: PointerEventData.InputButton.Right });
                    }
                    else
                    {
                        eventBox.SetEnabled(false);
                    }

                    eventBox.Update();
                }
            }
        }

        // The display pass skips exactly the stacks the first pass would offer, ignoring the kid
        // and alcohol rule, plus Coin and Mana. So Id 4413 appears here, and alcohol hidden from a
        // kid seller appears in neither pass.
        foreach (var stackRow in inventory)
        {
            if (stackRow[0].Item1.BaseItem.Id != 4413 &&
                ((stackRow[0].Item1.BaseItem.Tags.Contains("Sellable") &&
                  (stackRow[0].Item1.BaseItem.Values.ContainsKey("PriceQuality0") ||
                   stackRow[0].Item1.BaseItem.Values.ContainsKey("Price") &&
                   stackRow[0].Item1.BaseItem.Values["Price"] != "1")) ||
                 stackRow[0].Item1.Equals(GameData.Coin) || stackRow[0].Item1.Equals(GameData.Mana)))
            {
                continue;
            }

            var count = 0;
            for (int i = 0; i < stackRow.Count; i++)
            {
                count += stackRow[i].Item2;
            }

            var eventBox = Instantiate(ItemButtonPrefab, SellableItems.transform).GetComponent<TradeItemBox>();
            eventBox.StaticItem = stackRow[0].Item1;
            eventBox.QuantityText.text = count > 0 ? count.ToString() : string.Empty;
            eventBox.CoinValue = null;
            eventBox.SetEnabled(false);

            eventBox.Update();
        }
    }

    /// <summary>
    /// Maps an animal to the item that represents it in the grids. It takes the matching
    /// AnimalPrefabs entry, the last one if several match, and starts from ItemIds[0]. An animal
    /// whose Age is below AdultAge * 60 * 60 * 24 uses ChildItemIds[Variation], or ChildItemIds[0]
    /// when Variation is out of range, provided AdultAge is positive and child ids exist; otherwise
    /// ItemIds[Variation] when in range. Example: AdultAge 3, Age 100000, Variation 1 and two child
    /// ids give ChildItemIds[1]. Throws when no prefab matches.
    /// </summary>
    private StaticItem GetItemFromAnimal(Character animal)
    {
        var animalPrefabs = GameData.Instance.ConfigData.AnimalPrefabs.Items;

        StaticItem item = null;

        for (int i = 0; i < animalPrefabs.Length; i++)
        {
            if (animalPrefabs[i].Type == animal.Type)
            {
                item = new StaticItem(BaseItem.AllItemsById[animalPrefabs[i].ItemIds[0]]);
                var variation = animal.GetStat("Variation");
                if (animalPrefabs[i].AdultAge > 0 && animal.GetStat("Age") < animalPrefabs[i].AdultAge * 60 * 60 * 24
                                                  && animalPrefabs[i].ChildItemIds.Length > 0)
                {
                    if (animalPrefabs[i].ChildItemIds.Length > variation)
                    {
                        item = new StaticItem(BaseItem.AllItemsById[animalPrefabs[i].ChildItemIds[variation]]);
                    }
                    else
                    {
                        item = new StaticItem(BaseItem.AllItemsById[animalPrefabs[i].ChildItemIds[0]]);
                    }
                }
                else if (animalPrefabs[i].ItemIds.Length > variation)
                {
                    item = new StaticItem(BaseItem.AllItemsById[animalPrefabs[i].ItemIds[variation]]);
                }
            }
        }

        if (item == null)
        {
            throw new Exception("Unknown animal type to sell");
        }

        return item;
    }

    /// <summary>
    /// Example: an unscaled price of 45 with a multiplier of 1.1 gives 49.5, floored to 49.
    /// </summary>
    public static int BuyPrice(ItemOrAnimal itemOrAnimal)
    {
        return Mathf.FloorToInt(
            UnscaledBuyPrice(itemOrAnimal) * GameData.Instance.GetMultiplier(302));
    }

    /// <summary>
    /// Price before any multiplier. Animals cost ChildCost while Age is below AdultAge * 86400,
    /// AdultCost until OldAge * 86400 (or for good when OldAge is 0 or less) and OldCost after.
    /// Items: a Variable item with a PriceQuality value for its Quality uses that; a Durable item
    /// scales Price by current over base Durability; otherwise Price, or 0 without one.
    /// </summary>
    public static int UnscaledBuyPrice(ItemOrAnimal itemOrAnimal)
    {
        if (itemOrAnimal.IsAnimal)
        {
            var animalInfo = GameData.Instance.AnimalTypeToInfo[itemOrAnimal.Animal.Type];
            if (itemOrAnimal.Animal.GetStat("Age") < animalInfo.AdultAge * 24 * 60 * 60)
            {
                return animalInfo.ChildCost;
            }

            if (animalInfo.OldAge <= 0 || itemOrAnimal.Animal.GetStat("Age") < animalInfo.OldAge * 24 * 60 * 60)
            {
                return animalInfo.AdultCost;
            }

            return animalInfo.OldCost;
        }

        var item = itemOrAnimal.Item;
        if (item.BaseItem.Tags.Contains("Variable") && item.BaseItem.Values.ContainsKey($"PriceQuality{item.Status["Quality"]}"))
        {
            return (int)long.Parse(item.BaseItem.Values[$"PriceQuality{item.Status["Quality"]}"]);
        }

        if (item.BaseItem.Tags.Contains("Durable"))
        {
            // The multiplication happens before the integer division. Example: Price 100 at
            // Durability 30 of 40 gives 3000 / 40 = 75.
            return (int)(long.Parse(item.BaseItem.Values["Price"]) * item.Status["Durability"] /
                         item.BaseItem.BaseStats["Durability"]);
        }

        if (item.BaseItem.Values.ContainsKey("Price"))
        {
            return (int)long.Parse(item.BaseItem.Values["Price"]);
        }

        return 0;
    }

    /// <summary>
    /// Half the unscaled price, rounded down, with no multiplier: an unscaled 75 sells for 37. Used
    /// for selling, for buying back resale stock and for the earnings achievement.
    /// </summary>
    public static int SellPrice(ItemOrAnimal itemOrAnimal)
    {
        return UnscaledBuyPrice(itemOrAnimal) / 2;
    }

    /// <summary>
    /// Moves units from the player's grid into the pending sell list; quantity rules match
    /// ClickBuyableButton, measured against the stack total minus what is already pending. Selling
    /// lowers CurrentNet by SellPrice per unit.
    /// </summary>
    private void ClickSellable(ItemOrAnimal itemOrAnimal, bool rightClick, bool altPress = false)
    {
        if (!_sellableButtons[itemOrAnimal].ThisButton.enabled)
        {
            return;
        }

        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        var quantity = 1;
        if (!itemOrAnimal.IsAnimal)
        {
            // The stack is found again by FindIndex from the key item, and its entries' counts are
            // summed.
            var stackRow = playerInventory[FindIndex(itemOrAnimal.Item)];
            int inventoryCount = 0;
            for (int i = 0; i < stackRow.Count; i++)
            {
                inventoryCount += stackRow[i].Item2;
            }

            var count = inventoryCount -
                        (GameData.Instance.CurrentShop.Selling.ContainsKey(itemOrAnimal)
                            ? GameData.Instance.CurrentShop.Selling[itemOrAnimal]
                            : 0);
            bool ctrlMod = GameInputManager.Control || GameInputManager.InventoryModifier;
            if ((altPress || GameInputManager.Shift) && ctrlMod)
            {
                quantity = Math.Max(1, count / 2);
            }
            else if ((rightClick || GameInputManager.Shift) || altPress)
            {
                quantity = count;
            }
            else if (GameInputManager.Control || ctrlMod)
            {
                quantity = 5;
            }

            quantity = Math.Min(quantity, count);
        }

        GameData.Instance.CurrentShop.CurrentNet -= SellPrice(itemOrAnimal) * quantity;

        var oldIndex = -1;

        if (!itemOrAnimal.IsAnimal)
        {
            var item = itemOrAnimal.Item;
            if (GameData.Instance.CurrentShop.Selling.ContainsKey(itemOrAnimal))
            {
                // The pending button shows the stack entry holding the first newly added unit,
                // found from the pending count before it grows; a new pending button shows the
                // entry holding unit 0.
                _sellingButtons[itemOrAnimal].StaticItem =
                    FindStaticItemAt(item, GameData.Instance.CurrentShop.Selling[itemOrAnimal]);
                var newQuantity = GameData.Instance.CurrentShop.Selling[itemOrAnimal] + quantity;
                GameData.Instance.CurrentShop.Selling[itemOrAnimal] = newQuantity;
                _sellingButtons[itemOrAnimal].SetQuantityText(newQuantity.ToString());
            }
            else
            {
                GameData.Instance.CurrentShop.Selling[itemOrAnimal] = quantity;
                var eventBox = Instantiate(ItemButtonPrefab, SellItems.transform).GetComponent<TradeItemBox>();
                _sellingButtons.Add(itemOrAnimal, eventBox);
                allSellingButtons.Add(eventBox.ThisButton);
                _sellingButtons[itemOrAnimal].StaticItem = FindStaticItemAt(item, 0);
                eventBox.QuantityText.text = quantity.ToString();
                eventBox.CoinValue = SellPrice(itemOrAnimal);
                eventBox.OnClickAction =
                    eventData =>
                        ClickSellingButton(itemOrAnimal, eventData is { button: PointerEventData.InputButton.Right });
                eventBox.Update();
            }

            var stackRow = playerInventory[FindIndex(item)];
            int inventoryCount = 0;
            for (int i = 0; i < stackRow.Count; i++)
            {
                inventoryCount += stackRow[i].Item2;
            }

            var left = inventoryCount - GameData.Instance.CurrentShop.Selling[itemOrAnimal];

            _sellableButtons[itemOrAnimal].SetQuantityText(left.ToString());

            // An emptied stack is hidden and its index kept for ReselectInGrid; otherwise the grid
            // button switches to the entry of the next unit to be sold and the item hover is
            // refreshed to show it.
            if (left == 0)
            {
                // remove
                var old = _sellableButtons[itemOrAnimal];
                _sellableButtons[itemOrAnimal].gameObject.SetActive(false);
                if (GameInputManager.GamepadActive && old)
                {
                    oldIndex = allSellableButtons.IndexOf(old.ThisButton);
                }
            }
            else
            {
                _sellableButtons[itemOrAnimal].StaticItem =
                    FindStaticItemAt(item, GameData.Instance.CurrentShop.Selling[itemOrAnimal]);
                
                GameData.Instance.ActivateItemInfoHover(_sellableButtons[itemOrAnimal].StaticItem);

                GameData.Instance.ItemInfoHover.SetInnerAttributes();

            }
        }
        else
        {
            // An animal is hidden from the grid and becomes a single pending unit.
            var old = _sellableButtons[itemOrAnimal];
            _sellableButtons[itemOrAnimal].gameObject.SetActive(false);
            if (GameInputManager.GamepadActive && old)
            {
                oldIndex = allSellableButtons.IndexOf(old.ThisButton);
            }

            GameData.Instance.CurrentShop.Selling[itemOrAnimal] = 1;
            var eventBox = Instantiate(ItemButtonPrefab, SellItems.transform).GetComponent<TradeItemBox>();
            _sellingButtons.Add(itemOrAnimal, eventBox);
            allSellingButtons.Add(eventBox.ThisButton);
            eventBox.Animal = itemOrAnimal.Animal;
            eventBox.StaticItem = GetItemFromAnimal(itemOrAnimal.Animal);
            eventBox.QuantityText.text = 1.ToString();
            eventBox.CoinValue = SellPrice(itemOrAnimal);
            eventBox.OnClickAction = eventData =>
                ClickSellingButton(itemOrAnimal, eventData is { button: PointerEventData.InputButton.Right });
            eventBox.Update();
        }

        // Same nine-entry cap as the buy side, counted on CurrentShop.Selling; pending entries
        // stay enabled.
        if (GameData.Instance.CurrentShop.Selling.Count == 9)
        {
            foreach (var data in _sellableButtons)
            {
                if (!GameData.Instance.CurrentShop.Selling.ContainsKey(data.Key))
                {
                    data.Value.SetEnabled(false);
                }
            }
        }

        UpdateCoins();
        UpdateTradeButton();

        // Focus falls back to the pending sell list first, then pending buys, offers and the trade
        // button.
        ReselectInGrid(allSellableButtons, oldIndex, SellableItems.GetComponent<RectTransform>(),
            allSellingButtons,
            allBuyingButtons,
            allBuyableButtons,
            TradeButton);
    }

    /// <summary>
    /// Returns units from the pending sell list to the player's grid with the same quantity rules
    /// measured against the pending count, and raises CurrentNet by the SellPrice it was lowered
    /// by.
    /// </summary>
    private void ClickSellingButton(ItemOrAnimal itemOrAnimal, bool rightClick, bool altPress = false)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        var quantity = 1;
        if (!itemOrAnimal.IsAnimal)
        {
            var stackRow = playerInventory[FindIndex(itemOrAnimal.Item)];
            var count = GameData.Instance.CurrentShop.Selling[itemOrAnimal];
            bool ctrlMod = GameInputManager.Control || GameInputManager.InventoryModifier;
            if ((altPress || GameInputManager.Shift) && ctrlMod)
            {
                quantity = Math.Max(1, count / 2);
            }
            else if ((rightClick || GameInputManager.Shift) || altPress)
            {
                quantity = count;
            }
            else if (GameInputManager.Control || ctrlMod)
            {
                quantity = 5;
            }

            quantity = Math.Min(quantity, count);
        }

        GameData.Instance.CurrentShop.CurrentNet += SellPrice(itemOrAnimal) * quantity;

        var oldIndex = -1;

        if (!itemOrAnimal.IsAnimal)
        {
            var item = itemOrAnimal.Item;
            var number = GameData.Instance.CurrentShop.Selling[itemOrAnimal] - quantity;
            GameData.Instance.CurrentShop.Selling[itemOrAnimal] = number;
            // At zero the pending button and key are removed together; otherwise the pending
            // button shows the entry holding the last pending unit, at index number - 1, and the
            // hover is refreshed.
            if (number == 0)
            {
                var old = _sellingButtons[itemOrAnimal];
                _sellingButtons[itemOrAnimal].gameObject.SetActive(false);
                if (GameInputManager.GamepadActive && old)
                {
                    oldIndex = allSellingButtons.IndexOf(old.ThisButton);
                }

                allSellingButtons.Remove(old.ThisButton);
                Destroy(old.gameObject);
                _sellingButtons.Remove(itemOrAnimal);
                GameData.Instance.CurrentShop.Selling.Remove(itemOrAnimal);
            }
            else
            {
                _sellingButtons[itemOrAnimal].SetQuantityText(number.ToString());
                _sellingButtons[itemOrAnimal].StaticItem = FindStaticItemAt(item, number - 1);
                GameData.Instance.ActivateItemInfoHover(_sellingButtons[itemOrAnimal].StaticItem);
                GameData.Instance.ItemInfoHover.SetInnerAttributes();
            }

            var stackRow = playerInventory[FindIndex(item)];
            int inventoryCount = 0;
            for (int i = 0; i < stackRow.Count; i++)
            {
                inventoryCount += stackRow[i].Item2;
            }
            // The grid button is shown again with the new remainder and switches to the entry of
            // the next unit to sell, at index number.
            var left = inventoryCount - number;

            var tib = _sellableButtons[itemOrAnimal];

            tib.SetQuantityText(left.ToString());

            if (!tib.gameObject.activeInHierarchy)
            {
                tib.gameObject.SetActive(true);
            }

            tib.SetQuantityText(left.ToString());
            tib.StaticItem = FindStaticItemAt(item, number);
        }
        else
        {
            // An animal entry is always removed whole.
            if (GameInputManager.GamepadActive)
            {
                oldIndex = allSellingButtons.IndexOf(_sellingButtons[itemOrAnimal].ThisButton);
            }
            allSellingButtons.Remove(_sellingButtons[itemOrAnimal].ThisButton);
            Destroy(_sellingButtons[itemOrAnimal].gameObject);
            _sellingButtons.Remove(itemOrAnimal);
            GameData.Instance.CurrentShop.Selling.Remove(itemOrAnimal);

            var tib = _sellableButtons[itemOrAnimal];

            if (!tib.gameObject.activeInHierarchy)
            {
                tib.gameObject.SetActive(true);
            }
        }

        // Eight pending entries means the cap of nine was just left, so every grid button is
        // enabled again.
        if (GameData.Instance.CurrentShop.Selling.Count == 8)
        {
            foreach (var data in _sellableButtons)
            {
                data.Value.SetEnabled(true);
            }
        }

        UpdateCoins();
        UpdateTradeButton();

        ReselectInGrid(allSellingButtons, oldIndex, SellItems.GetComponent<RectTransform>(),
            allSellableButtons,
            allBuyingButtons,
            allBuyableButtons,
            TradeButton);
    }

    /// <summary>
    /// Resets the pending buy dictionary and list and destroys its buttons; pending sell state is
    /// reset in InitializeSellables instead.
    /// </summary>
    private void InitializeBuying()
    {
        _buyingButtons = new Dictionary<Tuple<ItemOrAnimal, ShopSource>, TradeItemBox>(
            ItemOrAnimalWithShopSourceCompararer.Singleton);
        allBuyingButtons.Clear();

        foreach (Transform go in BuyItems.transform)
        {
            Destroy(go.gameObject);
        }
    }

    /// <summary>
    /// Destroys the pending sell buttons only.
    /// </summary>
    private void InitializeSelling()
    {
        foreach (Transform go in SellItems.transform)
        {
            Destroy(go.gameObject);
        }
    }

    /// <summary>
    /// Same labels as UpdateCoins but with the trade amount forced to 0 and both arrows off,
    /// whatever CurrentNet holds.
    /// </summary>
    private void InitializeCoins()
    {
        TradeCoins.text = string.Format(CoinFormat, 0);
        LeftMoneyArrow.SetActive(false);
        RightMoneyArrow.SetActive(false);

        PlayerCoins.text = string.Format(CurrentCoinFormat,
            GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin)
                ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin]
                : 0);
        if (SellerInventory != null)
        {
            var shopCount = (PersonalInventory.ContainsKey(GameData.Coin) ? PersonalInventory[GameData.Coin] : 0) +
                            (SellerInventory.ContainsKey(GameData.Coin) ? SellerInventory[GameData.Coin] : 0);
            ShopCoins.text = string.Format(CurrentCoinFormat, shopCount);
        }
        else
        {
            ShopCoins.text = string.Format(CurrentCoinFormat,
                PersonalInventory.ContainsKey(GameData.Coin) ? PersonalInventory[GameData.Coin] : 0);
        }
    }

    private void InitializeTradeButton()
    {
        _tradeButton.interactable = false;
    }

    /// <summary>
    /// Enables the trade button only if four things hold: there is room for the animals gained per
    /// house type, the player can pay a positive CurrentNet, the seller can pay a negative one, and
    /// at least one entry is pending. It then rebuilds navigation, since interactability and button
    /// lists may have changed.
    /// </summary>
    private void UpdateTradeButton()
    {
        var noRoom = false;
        var tracking = new Dictionary<int, int>();
        // Bought animals add one and sold animals subtract one per house type; only a positive
        // result needs free spots. Example: buying two animals of one house type and selling one
        // of it needs at least one free spot there.
        foreach (var kvp in GameData.Instance.CurrentShop.Buying)
        {
            if (kvp.Key.Item1.IsAnimal)
            {
                var house = GameData.Instance.AnimalTypeToInfo[kvp.Key.Item1.Animal.Type].HouseType;
                if (!tracking.ContainsKey(house))
                {
                    tracking[house] = 0;
                }

                tracking[house]++;
            }
        }

        foreach (var kvp in GameData.Instance.CurrentShop.Selling)
        {
            if (kvp.Key.IsAnimal)
            {
                var house = GameData.Instance.AnimalTypeToInfo[kvp.Key.Animal.Type].HouseType;
                if (!tracking.ContainsKey(house))
                {
                    tracking[house] = 0;
                }

                tracking[house]--;
            }
        }

        foreach (var kvp in tracking)
        {
            if (kvp.Value > 0)
            {
                if (!_animalSpots.ContainsKey(kvp.Key) || _animalSpots[kvp.Key] < kvp.Value)
                {
                    noRoom = true;
                }
            }
        }

        var playerCoins = GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin)
            ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin]
            : 0;

        var sellerCoins = 0;
        if (SellerInventory != null)
        {
            sellerCoins = (PersonalInventory.ContainsKey(GameData.Coin) ? PersonalInventory[GameData.Coin] : 0) +
                          (SellerInventory.ContainsKey(GameData.Coin) ? SellerInventory[GameData.Coin] : 0);
        }
        else
        {
            sellerCoins = PersonalInventory.ContainsKey(GameData.Coin) ? PersonalInventory[GameData.Coin] : 0;
        }

        // Example: a CurrentNet of 50 with 40 player coins disables trading; a CurrentNet of -20
        // needs the seller to hold at least 20 across the pools.
        if (!noRoom && playerCoins >= GameData.Instance.CurrentShop.CurrentNet &&
            sellerCoins >= -GameData.Instance.CurrentShop.CurrentNet)
        {
            if (GameData.Instance.CurrentShop.Selling.Count > 0 || GameData.Instance.CurrentShop.Buying.Count > 0)
            {
                _tradeButton.interactable = true;
                CoinImage.color = Color.white;
            }
            else
            {
                _tradeButton.interactable = false;
                CoinImage.color = new Color(1f, 1f, 1f, 0.5f);
            }
        }
        else
        {
            _tradeButton.interactable = false;
            CoinImage.color = new Color(1f, 1f, 1f, 0.5f);
        }

        UpdateSelectables();
    }

    private void OnCancelClicked()
    {
        GameData.Instance.CloseShopMenu();
    }

    /// <summary>
    /// Finds the stack row for an item with the same rules as the grouping in
    /// UpdatePlayerInventory. Returns -1 if no row matches.
    /// </summary>
    private int FindIndex(StaticItem item)
    {
        var index = -1;
        for (int i = 0; i < playerInventory.Count; i++)
        {
            if (playerInventory[i][0].Item1.BaseItem == item.BaseItem)
            {
                if (playerInventory[i][0].Item1.BaseItem.Tags.Contains("Durable"))
                {
                    if (playerInventory[i][0].Item1.Status["Durability"] == item.Status["Durability"])
                    {
                        index = i;
                        break;
                    }
                }
                else if (playerInventory[i][0].Item1.BaseItem.Tags.Contains("Variable"))
                {
                    if (playerInventory[i][0].Item1.Status["Quality"] == item.Status["Quality"])
                    {
                        index = i;
                        break;
                    }
                }
                else
                {
                    if (playerInventory[i][0].Item1.IsInkEqual(item))
                    {
                        index = i;
                        break;
                    }
                }
            }
        }

        return index;
    }

    /// <summary>
    /// Returns the inventory entry holding the unit at zero-based position number within item's
    /// stack, walking entries in stack order. Example: entries with counts 3 and 5 give the first
    /// for numbers 0 to 2, the second for 3 to 7, and throw for 8. Also throws when no stack
    /// matches.
    /// </summary>
    public StaticItem FindStaticItemAt(StaticItem item, int number)
    {
        var finalIndex = FindIndex(item);

        if (finalIndex == -1)
        {
            throw new Exception("Could not find item in player inventory " + item.BaseItem.Name);
        }

        var totalCount = number;
        
        for (int i = 0; i < playerInventory[finalIndex].Count; i++)
        {
            if (totalCount < playerInventory[finalIndex][i].Item2)
            {
                return playerInventory[finalIndex][i].Item1;
            }

            totalCount -= playerInventory[finalIndex][i].Item2;
        }

        throw new Exception("Index exceeded total");
    }

    /// <summary>
    /// Applies the pending trade and rebuilds the screen. Coins move first, then sold items and
    /// animals leave the player, then bought ones arrive. Sales are resolved against the
    /// playerInventory snapshot, so they must run before UpdatePlayerInventory rebuilds it.
    /// </summary>
    private void OnTradeClicked()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_TRADE);
        // add currency
        var cc = GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin)
            ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin]
            : 0;
        // The player pays CurrentNet, or receives it when negative; the Coin entry is created if
        // missing.
        GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] = cc - GameData.Instance.CurrentShop.CurrentNet;

        // With a shared pool, the profession pool takes the seller's side first; if that would
        // leave it at 0 or below, it is emptied and the rest falls on the seller's personal coins.
        // Example: CurrentNet -50 with 30 in the pool sets the pool to 0 and CurrentNet to -20,
        // which comes out of personal coins. CurrentNet is reused as scratch here and reset later.
        if (SellerInventory != null)
        {
            var sc = SellerInventory.ContainsKey(GameData.Coin) ? SellerInventory[GameData.Coin] : 0;
            if (sc + GameData.Instance.CurrentShop.CurrentNet > 0)
            {
                SellerInventory[GameData.Coin] = sc + GameData.Instance.CurrentShop.CurrentNet;
            }
            else
            {
                GameData.Instance.CurrentShop.CurrentNet += sc;
                SellerInventory[GameData.Coin] = 0;
                sc = PersonalInventory.ContainsKey(GameData.Coin) ? PersonalInventory[GameData.Coin] : 0;
                PersonalInventory[GameData.Coin] = sc + GameData.Instance.CurrentShop.CurrentNet;
            }
        }
        else
        {
            var sc = PersonalInventory.ContainsKey(GameData.Coin) ? PersonalInventory[GameData.Coin] : 0;
            PersonalInventory[GameData.Coin] = sc + GameData.Instance.CurrentShop.CurrentNet;
        }
            

        // remove sold items
        foreach (var kvp in GameData.Instance.CurrentShop.Selling)
        {
            // Each sale adds its SellPrice total to the earnings achievement; buying back resale
            // stock subtracts it again.
            GameData.Instance.IncrementEarnAchievement(SellPrice(kvp.Key) * kvp.Value);

            if (!kvp.Key.IsAnimal)
            {
                var finalIndex = FindIndex(kvp.Key.Item);

                if (finalIndex == -1)
                {
                    throw new Exception("Could not find " + kvp.Key.Item.BaseItem.Name + " in inventory");
                }

                // Units come out of the stack's entries in stack order: whole entries are removed
                // until a partial one absorbs the rest. Example: selling 5 from entries of 3 and 4
                // removes the first and takes 2 from the second.
                int remainingCount = kvp.Value;
                for (int i = 0; i < playerInventory[finalIndex].Count && remainingCount > 0; i++)
                {
                    if (playerInventory[finalIndex][i].Item2 > remainingCount)
                    {
                        GameData.Instance.PlayerCharacter.Inventory[playerInventory[finalIndex][i].Item1] -=
                            remainingCount;
                        remainingCount = 0;
                    }
                    else
                    {
                        remainingCount -= playerInventory[finalIndex][i].Item2;
                        GameData.Instance.PlayerCharacter.Inventory.Remove(playerInventory[finalIndex][i].Item1);
                    }
                }

                if (remainingCount > 0)
                {
                    throw new Exception("Could not find enough " + kvp.Key.Item.BaseItem.Name + " in inventory");
                }

                // Sold units join ResellerInventory under the stack's first entry.
                int num = ResellerInventory.ContainsKey(kvp.Key.Item) ? ResellerInventory[kvp.Key.Item] : 0;
                ResellerInventory[kvp.Key.Item] = num + kvp.Value;
            }
            else
            {
                // A sold animal changes owner and leaves the player's cattle state and house
                // spots.
                kvp.Key.Animal.Owner = GameData.Instance.CurrentShop.Seller;
                if (GameData.Instance.CattleState.ContainsKey(kvp.Key.Animal))
                {
                    GameData.Instance.CattleState.Remove(kvp.Key.Animal);
                }

                GameData.Instance.RemoveAnimalSpot(kvp.Key.Animal);
            }
        }

        foreach (var kvp in GameData.Instance.CurrentShop.Buying)
        {
            if (!kvp.Key.Item1.IsAnimal)
            {
                // Hair and Beard items are recorded in Collected by id and are not added to the
                // inventory.
                if (kvp.Key.Item1.Item.BaseItem.Tags.Contains("Hair") || kvp.Key.Item1.Item.BaseItem.Tags.Contains("Beard"))
                {
                    GameData.Instance.Collected.Add(kvp.Key.Item1.Item.BaseItem.Id);
                }
                else
                {
                    var num = GameData.Instance.PlayerCharacter.Inventory.ContainsKey(kvp.Key.Item1.Item)
                        ? GameData.Instance.PlayerCharacter.Inventory[kvp.Key.Item1.Item]
                        : 0;
                    GameData.Instance.PlayerCharacter.Inventory[kvp.Key.Item1.Item] = num + kvp.Value;
                }

                // Stock leaves the inventory it was offered from; entries reaching 0 are removed.
                if (kvp.Key.Item2 == ShopSource.PERSONAL)
                {
                    PersonalInventory[kvp.Key.Item1.Item] -= kvp.Value;
                    if (PersonalInventory[kvp.Key.Item1.Item] == 0)
                    {
                        PersonalInventory.Remove(kvp.Key.Item1.Item);
                    }
                }
                else if (kvp.Key.Item2 == ShopSource.PROFESSION)
                {
                    SellerInventory[kvp.Key.Item1.Item] -= kvp.Value;
                    if (SellerInventory[kvp.Key.Item1.Item] == 0)
                    {
                        SellerInventory.Remove(kvp.Key.Item1.Item);
                    }
                }
                else if (kvp.Key.Item2 == ShopSource.RESELL)
                {
                    ResellerInventory[kvp.Key.Item1.Item] -= kvp.Value;
                    GameData.Instance.IncrementEarnAchievement(-SellPrice(kvp.Key.Item1) * kvp.Value);
                    if (ResellerInventory[kvp.Key.Item1.Item] == 0)
                    {
                        ResellerInventory.Remove(kvp.Key.Item1.Item);
                    }
                }
            }
            else
            {
                // Dogs and cats claim their achievements and other animals count toward the barn
                // achievement; the animal then joins the player and gets a house spot.
                if (kvp.Key.Item1.Animal.Type == AnimalType.DOG)
                {
                    GameData.Instance.ClaimAchievement(Achievement.ACH_GET_DOG);
                }
                else if (kvp.Key.Item1.Animal.Type == AnimalType.CAT)
                {
                    GameData.Instance.ClaimAchievement(Achievement.ACH_ADOPT_CAT);
                }
                else
                {
                    GameData.Instance.IncrementBarnAchievement(kvp.Key.Item1.Animal.Type);
                }

                kvp.Key.Item1.Animal.Owner = GameData.Instance.PlayerCharacter;
                GameData.Instance.AddAnimalSpot(kvp.Key.Item1.Animal, null, null);
            }
        }
        
        // Spots and stacks are refreshed before the grids are rebuilt, and CurrentNet is cleared
        // before UpdateCoins shows it.
        _animalSpots = GameData.Instance.GetAvailableHouseSpots();

        UpdatePlayerInventory();
        
        GameData.Instance.CurrentShop.CurrentNet = 0;
        InitializeBuying();
        InitializeSelling();
        UpdateCoins();
        GameData.Instance.CurrentShop.Selling = new Dictionary<ItemOrAnimal, int>(ItemOrAnimalComparer.Singleton);
        GameData.Instance.CurrentShop.Buying =
            new Dictionary<Tuple<ItemOrAnimal, ShopSource>, int>(ItemOrAnimalWithShopSourceCompararer.Singleton);
        
        allSellableButtons.Clear();
        allBuyableButtons.Clear();
        allSellingButtons.Clear();
        allBuyingButtons.Clear();
        
        InitializeSellables();
        InitializeBuyables();

        // The grids are new and nothing is pending, so trading starts disabled again.
        _tradeButton.interactable = false;
        UpdateSelectables();
    }

    /// <summary>
    /// Rebuilds gamepad navigation over the active buttons. The player and offer grids use 4
    /// columns and the two pending lists 3; edges lead to a neighbouring area's first enabled
    /// button, with fallbacks when an area is empty. Example: leaving the player grid rightward
    /// goes to pending sells, else pending buys, else the offers.
    /// </summary>
    private void UpdateSelectables()
    {
        Menu.Clear();
        
        List<Button> tempSellable = new List<Button>();
        List<Button> tempBuyable = new List<Button>();
        List<Button> tempSelling = new List<Button>();
        List<Button> tempBuying = new List<Button>();
        // add items with gameObjects remaining
        Selectable leftDefault = GetDefaultSelectable(allSellableButtons, tempSellable);
        Selectable rightDefault = GetDefaultSelectable(allBuyableButtons, tempBuyable);
        Selectable downDefault = GetDefaultSelectable(allSellingButtons, tempSelling);
        Selectable upDefault = GetDefaultSelectable(allBuyingButtons, tempBuying);

        // The player grid has no up or down default, so SetupSelectable falls back to scanning the
        // list for those directions.
        SetupSelectable(tempSellable, null, downDefault ?? upDefault ?? rightDefault, null, null, 4);
        SetupSelectable(tempBuyable, upDefault ?? downDefault ?? leftDefault, null, null, null, 4);
        SetupSelectable(tempSelling, leftDefault, rightDefault, _tradeButton, upDefault, 3);
        SetupSelectable(tempBuying, leftDefault, rightDefault, downDefault ?? _tradeButton, null, 3);

        // The trade button is always in the menu; up leads to pending sells, else pending buys.
        Menu.Add(_tradeButton);
        _tradeButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = downDefault ?? upDefault,
            selectOnLeft = leftDefault,
            selectOnRight = rightDefault
        };
    }

    /// <summary>
    /// Copies buttons whose object is active into tempList and returns the first enabled one.
    /// Hidden buttons drop out, so list positions follow the visible layout, while disabled buttons
    /// keep their place but are never chosen.
    /// </summary>
    private Selectable GetDefaultSelectable(List<Button> oldList, List<Button> tempList)
    {
        Selectable defaultSelectable = null;
        foreach (var b in oldList)
        {
            if (b.gameObject.activeSelf)
            {
                if (defaultSelectable == null && b.enabled)
                {
                    defaultSelectable = b;
                }

                tempList.Add(b);
            }
        }

        return defaultSelectable;
    }

    /// <summary>
    /// Links each enabled button to its grid neighbours by index, with column = i % columns and row
    /// = i / columns. Each direction first looks in the same row or column, then takes the given
    /// default, and only if that is null scans the list linearly. Disabled buttons are never
    /// targets and are left out of Menu.
    /// </summary>
    private void SetupSelectable(List<Button> tempList, Selectable defaultLeft, Selectable defaultRight, Selectable defaultDown, Selectable defaultUp, int columns)
    {
        for (int i = 0; i < tempList.Count; i++)
        {
            var btn = tempList[i];
            if (btn.enabled)
            {
                Menu.Add(btn);
                var column = i % columns;
                var row = i / columns;

                var selectOnRight = defaultRight;
                // Example with 4 columns: i = 5 is row 1, column 1, and right checks indices 6 and
                // 7.
                for (var j = column + 1; j < columns && row * columns + j < tempList.Count; j++)
                {
                    if (tempList[row * columns + j].enabled)
                    {
                        selectOnRight = tempList[row * columns + j];
                        break;
                    }
                }

                if (selectOnRight == null)
                {
                    // The linear fallback takes the first enabled button after i, which may be on
                    // a later row.
                    for (var j = i + 1; j < tempList.Count; j++)
                    {
                        if (tempList[j].enabled)
                        {
                            selectOnRight = tempList[j];
                            break;
                        }
                    }
                }
                
                var selectOnLeft = defaultLeft;
                for (var j = column - 1; j >= 0; j--)
                {
                    if (tempList[row * columns + j].enabled)
                    {
                        selectOnLeft = tempList[row * columns + j];
                        break;
                    }
                }
                
                if (selectOnLeft == null)
                {
                    for (var j = i - 1; j >= 0; j--)
                    {
                        if (tempList[j].enabled)
                        {
                            selectOnLeft = tempList[j];
                            break;
                        }
                    }
                }

                var selectOnDown = defaultDown;
                // Down checks the same column in later rows: from i = 1 with 4 columns, indices 5,
                // 9 and so on.
                for (var j = row + 1; column + j * columns < tempList.Count; j++)
                {
                    if (tempList[column + j * columns].enabled)
                    {
                        selectOnDown = tempList[column + j * columns];
                        break;
                    }
                }

                if (selectOnDown == null)
                {
                    // The fallback starts at the first index of the next row.
                    for (var j = (i / columns + 1) * columns; j < tempList.Count; j++)
                    {
                        if (tempList[j].enabled)
                        {
                            selectOnDown = tempList[j];
                            break;
                        }
                    }
                }
                
                var selectOnUp = defaultUp;
                for (var j = row - 1; column + j * columns >= 0; j--)
                {
                    if (tempList[column + j * columns].enabled)
                    {
                        selectOnUp = tempList[column + j * columns];
                        break;
                    }
                }
                
                if (selectOnUp == null)
                {
                    // The fallback scans backward from (i - 1) / columns * columns; with 4 columns
                    // and i = 6 that is indices 4 down to 0.
                    for (var j = (i - 1) / columns * columns; j >= 0; j--)
                    {
                        if (tempList[j].enabled)
                        {
                            selectOnUp = tempList[j];
                            break;
                        }
                    }
                }

                btn.navigation = new Navigation()
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnLeft = selectOnLeft,
                    selectOnRight = selectOnRight,
                    selectOnDown = selectOnDown,
                    selectOnUp = selectOnUp
                };
            }
        }
    }
}
