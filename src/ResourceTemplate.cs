/*
 * Holds the UI references for one resource row: quantity text, item box and name text.
 */
using TMPro;
using UnityEngine.UI;
using UnityEngine;

public class ResourceTemplate : MonoBehaviour
{
    public TextMeshProUGUI QuantityText;
    public TradeItemBox ItemBox;
    public TextMeshProUGUI NameText;
}
