/*
 * Runs the repair screen. OnEnable clears the choice and collects the damaged durable items in the
 * player's inventory, with their prices. The item box opens a chooser over that list, and
 * OnItemChoose shows the chosen item and its cost. The trade button is enabled only when the
 * player has enough coins. Repairing charges the coins, hands the item to GameData.Repairing,
 * removes it from the inventory and closes the screen.
 */
using System;
using SocialSimulator.Data;
using System.Collections.Generic;
using TMPro;
using System.Linq;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine;

public class RepairScreen : MonoBehaviour, ICancelHandler
{
    public Button[] CloseButtons;
    public GenericItemBox ItemBox;
    public Button TradeButton;
    public TextMeshProUGUI TradeCostText;
    public TextMeshProUGUI RepairTime;

    private StaticItem _staticItem;
    private List<StaticItem> _possibleItems;
    private List<int> _prices;

    private int _price;
    private int _coins;
    
    void Start()
    {
        foreach (var button in CloseButtons)
        {
            button.onClick.AddListener(Close);
        }
        ItemBox.ClickAction = () =>
        {
                    GameData.Instance.OpenWithItemsAndStopTime(_possibleItems, OnItemChoose, _prices, false);
        };
        TradeButton.onClick.AddListener(RepairClick);
    }

    private void Close()
    {
        Close(false);
    }

    public void OnCancel(BaseEventData eventData)
    {
        Close();
    }
    
    private void Close(bool noSound = false)
    {
        if (!noSound)
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
        }
        GameData.Instance.CloseRepairMenu();
    }

    private void RepairClick()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_TRADE);
        // The coin count becomes the value read in OnItemChoose minus the price, not the current
        // count minus the price.
        GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] = _coins - _price;
        GameData.Instance.Repairing = _staticItem;
        GameData.Instance.PlayerCharacter.Inventory.Remove(_staticItem);
        Close(true);
    }

    
    
    private void OnItemChoose(StaticItem item)
    {
        _staticItem = item;
        _coins = GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] : 0;
        
        if (item != null)
        {
            ItemBox.BaseItem = item.BaseItem;
            ItemBox.StaticItem = item;
            // The price is half the item's Price scaled by the missing share of durability, with a
            // minimum of 1. For Price 100, base Durability 50 and current 20, (int)(100*30/50) =
            // 60 and 60/2 = 30.
            _price = Math.Max((int)(long.Parse(item.BaseItem.Values["Price"]) * (float)(item.BaseItem.BaseStats["Durability"] - item.Status["Durability"]) / item.BaseItem.BaseStats["Durability"]) / 2, 1);
            TradeCostText.text = _price.ToString();
            TradeButton.interactable = _coins >= _price;
            // Disabling and re-enabling the button makes it re-apply its visual state for the new
            // interactable value.
            TradeButton.enabled = false;
            TradeButton.enabled = true;
            return;
        }

        TradeButton.interactable = false;
        TradeButton.enabled = false;
        TradeButton.enabled = true;
        ItemBox.BaseItem = BaseItem.AllItemsById[4];
        ItemBox.StaticItem = null;
        TradeCostText.text = string.Empty;
        _price = 0;
    }
    
    void OnEnable()
    {
        _staticItem = null;
        OnItemChoose(_staticItem);

        _possibleItems = new List<StaticItem>();
        _prices = new List<int>();
        
        foreach (var item in GameData.Instance.PlayerCharacter.Inventory)
        {
            // A candidate needs at least one unit, the Durable tag, neither the WateringCan nor
            // the Lure tag, and durability different from its base. Its price uses the same
            // formula as OnItemChoose.
            if (item.Value >= 1 
                && item.Key.BaseItem.Tags.Contains("Durable")
                && !item.Key.BaseItem.Tags.Contains("WateringCan")
                && item.Key.BaseItem.BaseStats["Durability"] != item.Key.Status["Durability"] && !item.Key.BaseItem.Tags.Contains("Lure"))
            {
                _possibleItems.Add(item.Key);
                _prices.Add(Math.Max((int)(long.Parse(item.Key.BaseItem.Values["Price"]) * (float)(item.Key.BaseItem.BaseStats["Durability"] - item.Key.Status["Durability"]) / item.Key.BaseItem.BaseStats["Durability"]) / 2, 1));
            }
        }

        RepairTime.text = string.Format(GameData.GetLocalizedUIString("Repair - Time"), 1);
    }
}
