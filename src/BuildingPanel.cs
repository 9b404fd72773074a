/*
 * Holds the UI references for one building entry and releases every Addressables sprite handle
 * stored in SpriteHandles when the panel is destroyed.
 */
using SocialSimulator.Data;

using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class BuildingPanel : MonoBehaviour
{
    public TextMeshProUGUI Title;
    public TextMeshProUGUI TimeText;
    public Image PreviewImage;
    public TextMeshProUGUI Description;
    public ItemPanel[] ItemPanels;
    public TextMeshProUGUI CoinText;
    public Button BuildButton;
    public TextMeshProUGUI BuildText;
    public Blueprint Blueprint;

    void OnDestroy()
    {
        foreach(var h in SpriteHandles) {
            Addressables.Release(h);
        }
    }

    /// <summary>
    /// Code that loads a sprite adds its handle here so that OnDestroy releases it.
    /// </summary>
    public List<AsyncOperationHandle<Sprite>> SpriteHandles = new List<AsyncOperationHandle<Sprite>>();
}
