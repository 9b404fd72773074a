/*
 * Holds references to an upgrade panel's UI: title input, preview, description, item panels, coin,
 * time and people readouts, and buttons. Its only logic releases every Addressables sprite handle
 * collected in SpriteHandles when the panel is destroyed.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class UpgradePanel : MonoBehaviour
{
    public TMP_InputField2 TitleInput;
    public Image PreviewImage;
    public TextMeshProUGUI Description;
    public ItemPanel[] ItemPanels;

    public GameObject CoinBackplate;
    public TextMeshProUGUI CoinText;

    public Button MoveButton;
    public Button LeftButton;
    public Button RightButton;
    public Button ActionButton;
    public TextMeshProUGUI ActionButtonText;
    public Button RenameButton;

    public GameObject TimeBackplate;
    public TextMeshProUGUI StatusText;
    public TextMeshProUGUI TimeText;

    public GameObject PeopleBackplate;
    public TextMeshProUGUI PeopleAmount;

    /// <summary>
    /// Code that loads sprites for this panel adds their handles here, and each one is released in
    /// OnDestroy.
    /// </summary>
    public List<AsyncOperationHandle<Sprite>> SpriteHandles = new List<AsyncOperationHandle<Sprite>>();

    private void OnDestroy()
    {
        foreach (var handle in SpriteHandles)
        {
            Addressables.Release(handle);
        }
    }
}
