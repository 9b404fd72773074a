/*
 * Runs the fishing-day reward board. On its first call, Initialize builds one reward entry for
 * each configured reward. On every call it rebuilds the list of the player's inventory and
 * refreshes which rewards can be afforded. Clicking a reward deducts its cost from the fishing
 * credits, adds one of that item to the player's inventory and refreshes both views. The board's
 * menu is registered with MenuManager each time the object is enabled, and the close button passes
 * closing back to GameData.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;
using SocialSimulator;
using SocialSimulator.Data;
using static StartingInventory;

public class FishingBoard : MonoBehaviour
{
    public Button CloseButton;
    public FishingBoardItem RewardPrefab;
    public Transform RewardContainer;
    public TextMeshProUGUI TokenText;
    public TradeItemBox ItemButtonPrefab;
    public Transform SellableItems;
    public SelectableMenu Menu;

    /// <summary>
    /// Filled by Initialize in reward order, which also sets the order of the up/down navigation
    /// chain.
    /// </summary>
    public List<FishingBoardItem> Items;
    private bool _initialized;

    private Dictionary<StaticItem, TradeItemBox> _sellableButtons;

    void Start()
    {
        CloseButton.onClick.AddListener(OnCloseClicked);
    }

    void Update()
    { 

    }

    private void OnEnable()
    {
        MenuManager.RegisterMenu(Menu);
    }

    private void OnCloseClicked()
    {
        GameData.Instance.CloseFishingBoard();
    }

    private void UpdateButtons()
    {
        // Before hour 16 the board shows zero tokens, so every reward with a positive cost is
        // disabled until then.
        long tokens = GameData.Instance.CurrentSimulation.CurrentTime.GetHour() < 16 ? 0 : GameData.Instance.FishingData.Credits;

        // A reward is interactable only when tokens are at least its cost: with 5 tokens, a cost
        // of 8 disables the button and a cost of 5 enables it.
        foreach (FishingBoardItem item in Items)
        {
            if (tokens < item.Data.Amount)
            {
                item.ItemBox.ThisButton.interactable = false;
            }
            else
            {
                item.ItemBox.ThisButton.interactable = true;
            }
            item.ItemBox.SetEnabled(false);
            item.ItemBox.SetEnabled(true);
        }

        TokenText.text = tokens.ToString();
    }

    private void UpdateSellables()
    {
        // Old entries are removed first; Unity's Destroy takes effect at the end of the frame, so
        // old and new children coexist until then.
        foreach (Transform t in SellableItems)
        {
            Destroy(t.gameObject);
        }

        // One box per inventory entry, showing the stack count and no coin value.
        foreach (KeyValuePair<StaticItem, int> item in GameData.Instance.PlayerCharacter.Inventory)
        {
            TradeItemBox tib = Object.Instantiate<TradeItemBox>(ItemButtonPrefab, SellableItems);

            tib.StaticItem = item.Key;
            tib.QuantityText.text = item.Value.ToString();
            tib.CoinValue = null;
            tib.SetEnabled(false);
            tib.Update();
        }
    }

    internal void Initialize()
    {
        // Reward entries and their click listeners are created only once; later calls just refresh
        // the two views.
        if (!_initialized)
        {
            foreach (InventoryInfo info in GameData.Instance.ConfigData.FishingDayInfo.Rewards.Items)
            {
                FishingBoardItem clone = Instantiate<FishingBoardItem>(RewardPrefab, RewardContainer);
                clone.ItemBox.StaticItem = new StaticItem(BaseItem.AllItemsById[info.Item], null);
                clone.CostText.text = info.Amount.ToString();
                clone.Data = info;
                Items.Add(clone);

                clone.ItemBox.ThisButton.onClick.AddListener(new UnityEngine.Events.UnityAction(delegate ()
                {
                    SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
                    // The balance is not checked here; only the interactable state set by
                    // UpdateButtons keeps an unaffordable reward from being clicked.
                    GameData.Instance.FishingData.Credits -= clone.Data.Amount;
                    // A new StaticItem is built as the key, so adding to an existing stack relies
                    // on StaticItem equality matching the stored key.
                    System.Tuple<StaticItem, int> itemAndQuantity = new System.Tuple<StaticItem, int>(new StaticItem(BaseItem.AllItemsById[clone.Data.Item], null), 1);
                    if (GameData.Instance.PlayerCharacter.Inventory.ContainsKey(itemAndQuantity.Item1))
                    {
                        GameData.Instance.PlayerCharacter.Inventory[itemAndQuantity.Item1] += itemAndQuantity.Item2;
                    }
                    else
                    {
                        GameData.Instance.PlayerCharacter.Inventory[itemAndQuantity.Item1] = itemAndQuantity.Item2;
                    }
                    UpdateButtons();
                    UpdateSellables();
                }));
            }

            // Explicit navigation links each reward to its neighbours: with three rewards, the
            // first has no up target and the last has no down target.
            for (int i = 0; i < Items.Count; i++)
            {
                Button button = Items[i].ItemBox.ThisButton;
                Menu.Add(button);
                button.navigation = new Navigation
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnDown = (i + 1 < Items.Count ? Items[i + 1].ItemBox.ThisButton : null),
                    selectOnUp = (i - 1 >= 0 ? Items[i - 1].ItemBox.ThisButton : null)
                };
            }
            _initialized = true;
        }

        // Runs on every call, including the first, so the board shows the current inventory and
        // credits each time it is opened.
        UpdateSellables();
        UpdateButtons();
    }
}
