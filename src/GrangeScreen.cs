/*
 * Shows a trade screen between the player and a chest entity. Initialize binds a fixed set of buy
 * buttons to the chest's slots, rebuilds one sell button per player inventory slot and shows the
 * player's coin count. Sell buttons whose first item isn't in the chest's accepted set are
 * disabled and can't be dragged; if the chest names no accepted items or categories, every slot is
 * open. UpdateNavigation then wires explicit gamepad navigation over two grids, four wide on the
 * left and three on the right, with links between them. Update scrolls the left list to follow the
 * gamepad selection.
 */
using SocialSimulator.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class GrangeScreen : MonoBehaviour
{
    public TextMeshProUGUI PlayerCoins;
    public GameObject SellableItems;
    public GameObject ItemButtonPrefab;
    public GameObject[] CancelButtons;
    public CharacterSpriteReferencesFlat PlayerSprite;
    private Button _tradeButton;
    /// <summary>
    /// Maps a player inventory slot index to the sell button made for it; rebuilt on every
    /// Initialize.
    /// </summary>
    private Dictionary<int, ItemBox> _sellableButtons;
    public Entity ChestEntity;
    public SelectableMenu Menu;
    public RectTransform LeftScroll;
    public List<ItemBox> BuyableButtons;

    /// <summary>
    /// Buttons in grid order; a button's index in its list is the cell position that
    /// UpdateNavigation splits into a line and a place within the line.
    /// </summary>
    List<Selectable> _sellableSelectables = new List<Selectable>();
    List<Selectable> _buyableSelectables = new List<Selectable>();
    /// <summary>
    /// Lookup tables for the current left and right buttons; Update uses the left one to tell
    /// whether the selected object is in the scrolling sell list.
    /// </summary>
    Dictionary<GameObject, Selectable> _leftSelectables = new Dictionary<GameObject, Selectable>();
    Dictionary<GameObject, Selectable> _rightSelectables = new Dictionary<GameObject, Selectable>();

    private void Start()
    {
        foreach(var button in CancelButtons)
        {
            button.GetComponent<Button>().onClick.AddListener(OnCancelClicked);
        }
    }

    private void OnEnable()
    {
        // Registers the menu each time the screen is shown; Initialize clears it and fills it
        // again.
        MenuManager.RegisterMenu(Menu);
    }

    /// <summary>
    /// Holds the last selection seen, so the scroll adjustment runs once per selection change
    /// rather than every frame.
    /// </summary>
    GameObject _prev;
    private void Update()
    {
        // Runs only with gamepad input and a non-null selection; the UnityEngine.Object bool
        // conversion does the null check.
        if (GameInputManager.GamepadActive && EventSystem.current.currentSelectedGameObject
               && _prev != EventSystem.current.currentSelectedGameObject)
        {
            if (_leftSelectables.ContainsKey(EventSystem.current.currentSelectedGameObject))
            {
                // Scrolls LeftScroll so the newly selected sell button is inside the visible part
                // of the SellableItems content.
                GameData.PutItemInContentInView(EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>(), SellableItems.GetComponent<RectTransform>(), LeftScroll);
            }
            _prev = EventSystem.current.currentSelectedGameObject;
        }
    }

    /// <summary>
    /// Must be called with the chest before the screen is used. Order matters: UpdateNavigation
    /// reads the selectable lists built by the two Initialize calls and adds them to the menu that
    /// Menu.Clear emptied.
    /// </summary>
    internal void Initialize(Entity entity)
    {
        ChestEntity = entity;
        Menu.Clear();
        InitializeBuyables();
        InitializeSellables();
        PlayerSprite.Character = GameData.Instance.PlayerCharacter;
        // Shows 0 when the inventory has no Coin entry, instead of failing on the missing key.
        PlayerCoins.text = string.Format(CurrentCoinFormat, GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] : 0);
        UpdateNavigation();
    }

    private void InitializeBuyables()
    {
        _buyableSelectables.Clear();
        for(int i = 0; i < BuyableButtons.Count; i++)
        {
            var buyable = BuyableButtons[i];
            // Buy button i shows slot i of the chest, so the order of BuyableButtons is the
            // chest's slot order.
            buyable.InventorySlot = i;
            buyable.Entity = ChestEntity;
            buyable.HotBarShortcut = string.Empty;
            _buyableSelectables.Add(buyable.ThisButton);
        }
    }
    
    private void InitializeSellables()
    {
        _sellableButtons = new Dictionary<int, ItemBox>();
        _sellableSelectables.Clear();

        // Destroys the sell buttons from a previous Initialize before new ones are created under
        // the same parent.
        foreach(Transform tr in SellableItems.transform)
        {
            Destroy(tr.gameObject);
        }

        // Items the chest accepts: the listed ids plus every item tagged with a listed category. A
        // HashSet keeps an item that matches both only once.
        var sellable = new HashSet<BaseItem>();
        if (ChestEntity.EntityState.Base.Values.ContainsKey("AcceptItems"))
        {
            var itemIds = ChestEntity.EntityState.Base.Values["AcceptItems"].Split(',');
            for (int i = 0; i < itemIds.Length; ++i)
            {
                // Each comma-separated entry must parse as a long and exist in AllItemsById;
                // otherwise Parse or the dictionary lookup throws.
                sellable.Add(BaseItem.AllItemsById[long.Parse(itemIds[i])]);
            }
        }

        if (ChestEntity.EntityState.Base.Values.ContainsKey("AcceptCategories"))
        {
            var categories = ChestEntity.EntityState.Base.Values["AcceptCategories"].Split(',');
            for(int i = 0; i < categories.Length; ++i)
            {
                // Every known item is checked against each category tag, so the work grows with
                // categories times items.
                foreach (var item in BaseItem.AllItemsById)
                {
                    if(item.Value.Tags.Contains(categories[i]))
                    {
                        sellable.Add(item.Value);
                    }
                }
            }
        }

        // With no accept rules the chest takes anything, so every slot gets an enabled button.
        if (sellable.Count == 0)
        {
            for (var i = 0; i < GameData.Instance.InventorySlots.Length; ++i)
            {
                var instance = Instantiate(ItemButtonPrefab, SellableItems.transform);
                var ItemBox = instance.GetComponent<ItemBox>();
                ItemBox.HotBarShortcut = string.Empty;
                ItemBox.InventorySlot = i;

                _sellableButtons[i] = ItemBox;
                ItemBox.Update();
                _sellableSelectables.Add(ItemBox.ThisButton);
            }
        }
        else
        {
            for (var i = 0; i < GameData.Instance.InventorySlots.Length; ++i)
            {
                var accept = false;
                // An empty slot stays enabled. Otherwise only the base item of the slot's first
                // entry decides, so a slot whose first stack is an accepted item is enabled.
                if (GameData.Instance.InventorySlots[i].Count == 0 || sellable.Contains(GameData.Instance.InventorySlots[i][0].Item1.BaseItem))
                {
                    accept = true;
                }

                if (accept)
                {
                    var instance = Instantiate(ItemButtonPrefab, SellableItems.transform);
                    var ItemBox = instance.GetComponent<ItemBox>();
                    ItemBox.HotBarShortcut = string.Empty;
                    ItemBox.InventorySlot = i;

                    _sellableButtons[i] = ItemBox;
                    ItemBox.DisableDrag = false;
                    ItemBox.Update();
                    _sellableSelectables.Add(ItemBox.ThisButton);
                }
                else
                {
                    var instance = Instantiate(ItemButtonPrefab, SellableItems.transform);
                    var ItemBox = instance.GetComponent<ItemBox>();
                    ItemBox.HotBarShortcut = string.Empty;
                    ItemBox.InventorySlot = i;

                    _sellableButtons[i] = ItemBox;
                    // A rejected slot still gets a button, so button positions keep matching
                    // inventory slot numbers, but the button is disabled and can't be dragged.
                    ItemBox.SetEnabled(false);
                    ItemBox.DisableDrag = true;
                    ItemBox.Update();
                    _sellableSelectables.Add(ItemBox.ThisButton);
                }
            }
        }
    }

    private void OnCancelClicked()
    {
        GameData.Instance.CloseGrangeMenu();
    }

    private static string CurrentCoinFormat = "{0}";

    /// <summary>
    /// Builds explicit navigation for both grids and adds each button to Menu. Within a grid, row
    /// is the position inside a line of width cells and column is the line number. Each direction
    /// scans along that line, or down and up the same position, skipping non-interactable buttons,
    /// and stays null when none is found. The exceptions are the left grid's right edge, which
    /// falls back to the first buy button, and the right grid's left edge, which falls back to the
    /// first sell button.
    /// </summary>
    private void UpdateNavigation()
    {
        _leftSelectables = new Dictionary<GameObject, Selectable>();
        _rightSelectables = new Dictionary<GameObject, Selectable>();

        // Fallbacks across grids; null when the other grid is empty.
        var leftFallBack = _sellableSelectables.Count > 0 ? _sellableSelectables[0] : null;
        var rightFallBack = _buyableSelectables.Count > 0 ? _buyableSelectables[0] : null;

        var width = 4;

        //left column
        for (var i = 0; i < _sellableSelectables.Count; i++)
        {
            Menu.Add(_sellableSelectables[i]);
            _leftSelectables[_sellableSelectables[i].gameObject] = _sellableSelectables[i];

            // Example: i = 6 with width 4 gives row 2, column 1, so right checks index 7, left
            // checks 5 then 4, down checks 10, 14 and on, and up checks 2.
            var row = i % width;
            var column = i / width;

            Selectable right = rightFallBack;
            // The bound on column * width + j keeps a short last line from reading past the end of
            // the list.
            for(int j = row + 1; j < width && column * width + j < _sellableSelectables.Count; ++j)
            {
                if(_sellableSelectables[column * width + j].interactable)
                {
                    right = _sellableSelectables[column * width + j];
                    break;
                }
            }

            Selectable left = null;

            for (int j = row - 1; j >= 0; --j)
            {
                if (_sellableSelectables[column * width + j].interactable)
                {
                    left = _sellableSelectables[column * width + j];
                    break;
                }
            }

            Selectable down = null;
            
            for (int k = column + 1; row + k * width < _sellableSelectables.Count; ++k)
            {
                if(_sellableSelectables[row + k * width].interactable)
                {
                    down = _sellableSelectables[row + k * width];
                    break;
                }
            }

            Selectable up = null;
            
            // When k reaches -1 the index is row - width, which is negative because row < width,
            // so the scan stops above the first line.
            for (int k = column - 1; row + k * width >= 0; --k)
            {
                if (_sellableSelectables[row + k * width].interactable)
                {
                    up = _sellableSelectables[row + k * width];
                    break;
                }
            }


            // Explicit mode makes Unity follow only these links instead of automatic navigation.
            _sellableSelectables[i].navigation = new UnityEngine.UI.Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = left,
                selectOnRight = right,
                selectOnDown = down,
                selectOnUp = up,
            };
        }

        // The buy grid is three cells wide.
        width = 3;

        //right column
        for (var i = 0; i < _buyableSelectables.Count; i++)
        {
            Menu.Add(_buyableSelectables[i]);
            _rightSelectables[_buyableSelectables[i].gameObject] = _buyableSelectables[i];

            var row = i % width;
            var column = i / width;

            Selectable right = null;
            for (int j = row + 1; j < width && column * width + j < _buyableSelectables.Count; ++j)
            {
                if (_buyableSelectables[column * width + j].interactable)
                {
                    right = _buyableSelectables[column * width + j];
                    break;
                }
            }

            // A buy button at the left edge of its line moves to the first sell button.
            Selectable left = leftFallBack;
            for (int j = row - 1; j >= 0; --j)
            {
                if (_buyableSelectables[column * width + j].interactable)
                {
                    left = _buyableSelectables[column * width + j];
                    break;
                }
            }

            Selectable down = null;
            for (int k = column + 1; row + k * width < _buyableSelectables.Count; ++k)
            {
                if (_buyableSelectables[row + k * width].interactable)
                {
                    down = _buyableSelectables[row + k * width];
                    break;
                }
            }

            Selectable up = null;
            for (int k = column - 1; row + k * width >= 0; --k)
            {
                if (_buyableSelectables[row + k * width].interactable)
                {
                    up = _buyableSelectables[row + k * width];
                    break;
                }
            }

            _buyableSelectables[i].navigation = new UnityEngine.UI.Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = left,
                selectOnRight = right,
                selectOnDown = down,
                selectOnUp = up,
            };
        }
    }
}
