/*
 * Lets the player pick a starting outfit and, when that outfit allows it, a dye ink for the
 * clothes slot. InitWithGameData runs once GameData exists. It fills each outfit box with a
 * preview item and wires its click to ClickOutfit. The `init` flag it sets also gates UpdateInks.
 * Each frame, UpdateInks compares the worn clothes with `current`. When they differ, it rebuilds
 * the dye buttons for the matching outfit and calls SetInk, which tints the buttons, redyes the
 * previews and stores the ink. Sprite handles loaded for dye icons are held until OnDestroy
 * releases them.
 */
using System;
using System.Collections.Generic;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;


public class CharacterCreationOutfitPage : CharacterCreationPage
{
	public GameObject DyePrefab;

	public Transform DyesParent;

	public InitialOutfitInfo[] Outfits;

	public Color NotSelectedColor;

	/// <summary>
	/// Addressable handles whose sprites are on dye buttons; they are kept alive here until
	/// OnDestroy.
	/// </summary>
	private List<AsyncOperationHandle<Sprite>> _spriteHandles = new List<AsyncOperationHandle<Sprite>>();

	/// <summary>
	/// Dye buttons for the worn outfit, in the same order as that outfit's AllowedInks; SetInk
	/// indexes into this array.
	/// </summary>
	private DyeOption[] dyes = new DyeOption[0];

	/// <summary>
	/// Clothes item the dye buttons were last built for; UpdateInks rebuilds only when the worn
	/// clothes differ from it.
	/// </summary>
	private BaseItem current;

	private bool init;

	private void OnDestroy() {
		foreach (AsyncOperationHandle<Sprite> handle in _spriteHandles) {
			Addressables.Release(handle);
		}
	}

	public override void InitSelectables() {
		InitialOutfitInfo[] outfits = Outfits;
		foreach (InitialOutfitInfo initialOutfitInfo in outfits) {
			base.Parent.SelectableMenu.Add(initialOutfitInfo.ItemBox.ThisButton);
		}

		DyeOption[] array = dyes;
		foreach (DyeOption dyeOption in array) {
			base.Parent.SelectableMenu.Add(dyeOption.Button);
		}
	}

	public override void ClearSelectables() {
		InitialOutfitInfo[] outfits = Outfits;
		foreach (InitialOutfitInfo initialOutfitInfo in outfits) {
			base.Parent.SelectableMenu.Remove(initialOutfitInfo.ItemBox.ThisButton);
		}

		DyeOption[] array = dyes;
		foreach (DyeOption dyeOption in array) {
			base.Parent.SelectableMenu.Remove(dyeOption.Button);
		}
	}

	private void Start() {
		InitWithGameData();
	}

	/// <summary>
	/// InitWithGameData is retried every frame until GameData exists; UpdateInks then watches for a
	/// change of clothes.
	/// </summary>
	private void Update() {
		InitWithGameData();
		UpdateInks();
	}

	private void ClickOutfit(int index) {
		// Only the base item goes into the clothes slot; the chosen ink is kept separately in
		// CosmeticInks.
		GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.CLOTHES] = BaseItem.AllItemsById[Outfits[index].OutfitId];
		UpdateSelectedOutfit();
	}

	public void UpdateSelectedOutfit() {
		for (int i = 0; i < Outfits.Length; i++) {
			// A box counts as selected when its item is the same BaseItem reference as the worn
			// clothes. Boxes whose id was not found keep a null StaticItem and stay NORMAL.
			if (Outfits[i].ItemBox.StaticItem != null && GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.CLOTHES] == Outfits[i].ItemBox.StaticItem.BaseItem) {
				Outfits[i].ItemBox.State = TradeItemBoxState.ACTIVE;
			}
			else {
				Outfits[i].ItemBox.State = TradeItemBoxState.NORMAL;
			}
		}
	}

	public void InitWithGameData() {
		if (init || !GameData.Instance) {
			return;
		}

		for (int i = 0; i < Outfits.Length; i++) {
			if (BaseItem.AllItemsById.ContainsKey(Outfits[i].OutfitId)) {
				Dictionary<string, long> extraValues = new Dictionary<string, long>();
				// A DefaultInk of 0 leaves the preview undyed; any other ink stores its item id
				// under "Dye".
				if (Outfits[i].DefaultInk != 0) {
					extraValues["Dye"] = GameData.InkToItem[Outfits[i].DefaultInk].Id;
				}

				BaseItem baseItem = BaseItem.AllItemsById[Outfits[i].OutfitId];
				Outfits[i].ItemBox.StaticItem = new StaticItem(baseItem, extraValues);
				// Copy the index so each listener keeps its own outfit rather than the loop's last
				// value.
				int index = i;
				Outfits[i].ItemBox.ThisButton.onClick.AddListener(delegate {
						SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
						ClickOutfit(index);
					});

				Outfits[i].ItemBox.SetQuantityText(string.Empty);
				Outfits[i].ItemBox.Update();
			}
		}

		// Set before UpdateInks, which returns early while init is false.
		init = true;
		UpdateInks();
		UpdateSelectedOutfit();
	}

	private void SetInk(int index) {
		// -1 only clears the stored clothes ink; button colours and previews are left as they are.
		if (index == -1) {
			GameData.Instance.PlayerCharacter.CosmeticInks.Remove(CosmeticSlots.CLOTHES);
			return;
		}

		// The chosen button turns white; the others take NotSelectedColor and hide their label.
		for (int i = 0; i < dyes.Length; i++) {
			if (i == index) {
				dyes[i].Button.image.color = Color.white;
			}
			else {
				dyes[i].Button.image.color = NotSelectedColor;
				dyes[i].Text.gameObject.SetActive(value: false);
			}
		}

		// Every outfit preview gets the chosen ink, not only the worn one.
		for (int j = 0; j < Outfits.Length; j++) {
			if (!BaseItem.AllItemsById.ContainsKey(Outfits[j].OutfitId)) {
				continue;
			}

			Dictionary<string, long> extraValues = new Dictionary<string, long>();
			extraValues["Dye"] = GameData.InkToItem[dyes[index].Dye].Id;
			BaseItem baseItem = BaseItem.AllItemsById[Outfits[j].OutfitId];
			Outfits[j].ItemBox.Ink = GameData.InkToItem[dyes[index].Dye];
			Outfits[j].ItemBox.StaticItem = new StaticItem(baseItem, extraValues);
		}

		GameData.Instance.PlayerCharacter.CosmeticInks[CosmeticSlots.CLOTHES] = dyes[index].Dye;
	}

	private void UpdateInks() {
		// Does nothing before init, or while the worn clothes are still the ones `current` was
		// built for.
		if (!init || !(current != GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.CLOTHES])) {
			return;
		}

		current = GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.CLOTHES];
		foreach (Transform item in DyesParent) {
			UnityEngine.Object.Destroy(item.gameObject);
			base.Parent.SelectableMenu.Remove(item.gameObject);
		}

		int num = -1;
		// Finds the outfit entry for the worn clothes id; if several entries share the id, the
		// last one wins.
		for (int i = 0; i < Outfits.Length; i++) {
			if (Outfits[i].OutfitId == current.Id) {
				num = i;
			}
		}

		// No matching outfit, or one with no allowed inks: the ink is cleared and no dye buttons
		// remain.
		if (num == -1 || Outfits[num].AllowedInks.Length == 0) {
			SetInk(-1);
			dyes = new DyeOption[0];
			return;
		}

		// Defaults to the first allowed ink. Example: for AllowedInks [A, B, C] with B stored,
		// num2 becomes 1 and SetInk(1) reselects B; if the stored ink is not listed, A is chosen.
		int num2 = 0;
		dyes = new DyeOption[Outfits[num].AllowedInks.Length];
		for (int j = 0; j < Outfits[num].AllowedInks.Length; j++) {
			int index = j;
			InkType key = Outfits[num].AllowedInks[j];
			if (GameData.Instance.PlayerCharacter.CosmeticInks.ContainsKey(CosmeticSlots.CLOTHES) && GameData.Instance.PlayerCharacter.CosmeticInks[CosmeticSlots.CLOTHES] == key) {
				num2 = j;
			}

			DyeOption component = UnityEngine.Object.Instantiate(DyePrefab, DyesParent).GetComponent<DyeOption>();
			component.Button.onClick.AddListener(delegate {
					SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
					SetInk(index);
				});

			BaseItem baseItem = GameData.InkToItem[key];
			dyes[j] = component;
			dyes[j].Dye = key;
			// Labels are filled only if the string tables are loaded; otherwise they are left
			// blank.
			if (StringTables.Instance.Loaded) {
				dyes[j].Text.text = baseItem.GetDisplayName();
			}
			else {
				dyes[j].Text.text = string.Empty;
			}

			base.Parent.SelectableMenu.Add(component.Button);
			// The icon is optional. With no "Image" value, an invalid path or a null load result,
			// the prefab's own sprite stays.
			if (!baseItem.Values.ContainsKey("Image")) {
				continue;
			}

			string text = baseItem.Values["Image"];
			if (!SpriteReferences.ValidPath(text)) {
				continue;
			}

			Tuple<Sprite, AsyncOperationHandle<Sprite>?> tuple = SpriteReferences.Load(text);
			if (tuple == null) {
				continue;
			}

			// An addressable handle is kept only when loading succeeded and is released otherwise;
			// without a handle, the sprite comes directly from Item1.
			if (tuple.Item2.HasValue) {
				if (tuple.Item2.Value.Status == AsyncOperationStatus.Succeeded) {
					_spriteHandles.Add(tuple.Item2.Value);
					component.Button.image.sprite = tuple.Item2.Value.Result;
				}
				else {
					Addressables.Release(tuple.Item2.Value);
				}
			}
			else {
				component.Button.image.sprite = tuple.Item1;
			}
		}

		SetInk(num2);
	}
}
