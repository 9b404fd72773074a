/*
 * Ties one fishing board reward's item box and cost label to its reward data.
 */
using TMPro;
using UnityEngine;
using static StartingInventory;

public class FishingBoardItem : MonoBehaviour
{
    public TradeItemBox ItemBox;
    public TextMeshProUGUI CostText;
    public InventoryInfo Data;
}
