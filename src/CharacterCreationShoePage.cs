/*
 * Lets the player choose starting shoes, glasses and facial hair. Each choice is written into the
 * player's cosmetic slots and the matching box is highlighted. InitWithGameData runs once GameData
 * exists and is retried from Update. It builds preview items for ids found in
 * BaseItem.AllItemsById and wires each box's click. Glasses and beard boxes are wired even when
 * their id is not found. Clicking one of those empties the slot, and such a box is highlighted
 * while the slot is empty. Shoes have no such option: only boxes with a found id are wired.
 */
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.UI;

public class CharacterCreationShoePage : CharacterCreationPage
{
	public InitialShoeInfo[] Shoes;

	public InitialGlassesInfo[] Glasses;

	public InitialFacialHairInfo[] Beards;

	public Color NotSelectedColor;

	private BaseItem current;

	private bool init;

	public override void InitSelectables() {
		InitialShoeInfo[] shoes = Shoes;
		foreach (InitialShoeInfo initialShoeInfo in shoes) {
			base.Parent.SelectableMenu.Add(initialShoeInfo.ItemBox.ThisButton);
		}

		InitialGlassesInfo[] glasses = Glasses;
		foreach (InitialGlassesInfo initialGlassesInfo in glasses) {
			base.Parent.SelectableMenu.Add(initialGlassesInfo.ItemBox.ThisButton);
		}

		InitialFacialHairInfo[] beards = Beards;
		foreach (InitialFacialHairInfo initialFacialHairInfo in beards) {
			base.Parent.SelectableMenu.Add(initialFacialHairInfo.ItemBox.ThisButton);
		}
	}

	public override void ClearSelectables() {
		InitialShoeInfo[] shoes = Shoes;
		foreach (InitialShoeInfo initialShoeInfo in shoes) {
			base.Parent.SelectableMenu.Remove(initialShoeInfo.ItemBox.ThisButton);
		}

		InitialGlassesInfo[] glasses = Glasses;
		foreach (InitialGlassesInfo initialGlassesInfo in glasses) {
			base.Parent.SelectableMenu.Remove(initialGlassesInfo.ItemBox.ThisButton);
		}

		InitialFacialHairInfo[] beards = Beards;
		foreach (InitialFacialHairInfo initialFacialHairInfo in beards) {
			base.Parent.SelectableMenu.Remove(initialFacialHairInfo.ItemBox.ThisButton);
		}
	}

	private void Start() {
		InitWithGameData();
	}

	private void Update() {
		InitWithGameData();
	}

	private void ClickShoe(int index) {
		// Shoes always set the slot; unlike glasses and beard, there is no way to remove it here.
		GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.SHOES] = BaseItem.AllItemsById[Shoes[index].ShoeId];
		UpdateSelectedShoe();
	}

	private void ClickGlasses(int index) {
		// An id missing from AllItemsById stands for "no glasses": the slot key is removed rather
		// than set to null.
		BaseItem baseItem = (BaseItem.AllItemsById.ContainsKey(Glasses[index].GlassesId) ? BaseItem.AllItemsById[Glasses[index].GlassesId] : null);
		if (baseItem == null) {
			GameData.Instance.PlayerCharacter.Cosmetics.Remove(CosmeticSlots.GLASSES);
		}
		else {
			GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.GLASSES] = baseItem;
		}

		UpdateSelectedGlasses();
	}

	private void ClickBeard(int index) {
		BaseItem baseItem = (BaseItem.AllItemsById.ContainsKey(Beards[index].BeardId) ? BaseItem.AllItemsById[Beards[index].BeardId] : null);
		if (baseItem == null) {
			GameData.Instance.PlayerCharacter.Cosmetics.Remove(CosmeticSlots.BEARD);
		}
		else {
			GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.BEARD] = baseItem;
		}

		UpdateSelectedBeard();
	}

	public void UpdateSelectedShoe() {
		for (int i = 0; i < Shoes.Length; i++) {
			if (Shoes[i].ItemBox.StaticItem != null && GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.SHOES] == Shoes[i].ItemBox.StaticItem.BaseItem) {
				Shoes[i].ItemBox.State = TradeItemBoxState.ACTIVE;
			}
			else {
				Shoes[i].ItemBox.State = TradeItemBoxState.NORMAL;
			}
		}
	}

	public void UpdateSelectedGlasses() {
		for (int i = 0; i < Glasses.Length; i++) {
			// With the slot empty, the box with no StaticItem is highlighted and every other box
			// is NORMAL. Example: glasses ids [not found, 12] with no glasses worn give box 0
			// ACTIVE and box 1 NORMAL.
			if (!GameData.Instance.PlayerCharacter.Cosmetics.ContainsKey(CosmeticSlots.GLASSES)) {
				if (Glasses[i].ItemBox.StaticItem == null) {
					Glasses[i].ItemBox.State = TradeItemBoxState.ACTIVE;
				}
				else {
					Glasses[i].ItemBox.State = TradeItemBoxState.NORMAL;
				}
			}
			else if (Glasses[i].ItemBox.StaticItem != null && GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.GLASSES] == Glasses[i].ItemBox.StaticItem.BaseItem) {
				Glasses[i].ItemBox.State = TradeItemBoxState.ACTIVE;
			}
			else {
				Glasses[i].ItemBox.State = TradeItemBoxState.NORMAL;
			}
		}
	}

	public void UpdateSelectedBeard() {
		for (int i = 0; i < Beards.Length; i++) {
			if (!GameData.Instance.PlayerCharacter.Cosmetics.ContainsKey(CosmeticSlots.BEARD)) {
				if (Beards[i].ItemBox.StaticItem == null) {
					Beards[i].ItemBox.State = TradeItemBoxState.ACTIVE;
				}
				else {
					Beards[i].ItemBox.State = TradeItemBoxState.NORMAL;
				}
			}
			else if (Beards[i].ItemBox.StaticItem != null && GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.BEARD] == Beards[i].ItemBox.StaticItem.BaseItem) {
				// Otherwise a box is highlighted when it holds the same BaseItem reference as the
				// worn item.
				Beards[i].ItemBox.State = TradeItemBoxState.ACTIVE;
			}
			else if (Beards[i].ItemBox.StaticItem == null && GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.BEARD] == null) {
				Beards[i].ItemBox.State = TradeItemBoxState.ACTIVE;
			}
			else {
				Beards[i].ItemBox.State = TradeItemBoxState.NORMAL;
			}
		}
	}

	public void InitWithGameData() {
		if (init || !GameData.Instance) {
			return;
		}

		for (int i = 0; i < Shoes.Length; i++) {
			if (BaseItem.AllItemsById.ContainsKey(Shoes[i].ShoeId)) {
				BaseItem baseItem = BaseItem.AllItemsById[Shoes[i].ShoeId];
				// Shoe previews carry no extra values, unlike the dyed outfit previews.
				Shoes[i].ItemBox.StaticItem = new StaticItem(baseItem);
				int index = i;
				Shoes[i].ItemBox.ThisButton.onClick.AddListener(delegate {
						SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
						ClickShoe(index);
					});

				Shoes[i].ItemBox.SetQuantityText(string.Empty);
				Shoes[i].ItemBox.Update();
			}
		}

		// The listener is added before the id check, so a glasses box with an unfound id still
		// works as the "none" choice.
		for (int j = 0; j < Glasses.Length; j++) {
			int index = j;
			Glasses[j].ItemBox.ThisButton.onClick.AddListener(delegate {
					SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
					ClickGlasses(index);
				});

			if (BaseItem.AllItemsById.ContainsKey(Glasses[j].GlassesId)) {
				BaseItem baseItem2 = BaseItem.AllItemsById[Glasses[j].GlassesId];
				Glasses[j].ItemBox.StaticItem = new StaticItem(baseItem2);
				Glasses[j].ItemBox.SetQuantityText(string.Empty);
				Glasses[j].ItemBox.Update();
			}
		}

		for (int k = 0; k < Beards.Length; k++) {
			int index = k;
			// The same as for glasses: beard boxes are clickable even without a found item.
			Beards[k].ItemBox.ThisButton.onClick.AddListener(delegate {
					SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
					ClickBeard(index);
				});

			if (BaseItem.AllItemsById.ContainsKey(Beards[k].BeardId)) {
				BaseItem baseItem3 = BaseItem.AllItemsById[Beards[k].BeardId];
				Beards[k].ItemBox.StaticItem = new StaticItem(baseItem3);
				Beards[k].ItemBox.SetQuantityText(string.Empty);
				Beards[k].ItemBox.Update();
			}
		}

		// Set before the highlight refresh; Update then stops re-running this method.
		init = true;
		UpdateSelectedShoe();
		UpdateSelectedGlasses();
		UpdateSelectedBeard();
	}
}
