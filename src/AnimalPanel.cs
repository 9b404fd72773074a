/*
 * Holds the UI references for one animal's panel. It also keeps the Addressables sprite handles
 * loaded for it and releases each one in SpriteHandles when the panel is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using SocialSimulator.Data;
using TMPro;
using UnityEngine.UI;

public class AnimalPanel : MonoBehaviour
{
	public Character Animal;
	public TextMeshProUGUI AnimalName;
	public TextMeshProUGUI Description;
	public ItemPanel[] ItemPanels;
	public TextMeshProUGUI CoinText;
	public Button ButcherButton;
	public TextMeshProUGUI ButcherButtonText;
	public Image Background;
	
	/// <summary>
	/// Only handles added to this list are released by OnDestroy.
	/// </summary>
	public List<AsyncOperationHandle<Sprite>> SpriteHandles = new List<AsyncOperationHandle<Sprite>>();

	//=================================================
	#region Events

	void OnDestroy()
	{
		foreach(AsyncOperationHandle<Sprite> s in SpriteHandles)
			Addressables.Release(s);
	}

	#endregion
}
