/*
 * Hosts the character-creation tabs, points the shared SelectableMenu at the visible page, and
 * lets the player turn the preview stand or confirm. Start registers the tab, flip and confirm
 * buttons, shows tab 0 and wires the tab clicks. InitWithGameData initialises the four pages once
 * GameData exists, and Update retries it until then. Confirming hides this overlay, opens the name
 * overlay and sends the player walking to the scene's "Walk" destination.
 */
using System.Collections.Generic;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.UI;

public class CharacterCreationOverlay : MonoBehaviour
{
	public Button[] Tabs;

	public CharacterCreationPage[] Pages;

	public Button FlipButton;

	public Button ConfirmButton;

	public CharacterCreationHairPage HairPage;

	public CharacterCreationBodyPage BodyPage;

	public CharacterCreationOutfitPage OutfitPage;

	public CharacterCreationShoePage ShoePage;

	public SelectableMenu SelectableMenu;

	/// <summary>
	/// Index 0 colours the unselected tabs and index 1 the selected tab.
	/// </summary>
	public ColorBlock[] ColorBlocks;

	private bool init;

	private void Start() {
		Button[] tabs = Tabs;
		foreach (Button item in tabs) {
			SelectableMenu.Add(item);
		}

		SelectableMenu.Add(FlipButton);
		SelectableMenu.Add(ConfirmButton);
		// Runs before InitWithGameData, so init is still false and this first call skips the
		// selection refresh.
		ShowTab(0);
		for (int i = 0; i < Tabs.Length; i++) {
			// Copy the index so each tab's listener opens its own page.
			int fI = i;
			Tabs[i].onClick.AddListener(delegate {
					SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.TAB);
					ShowTab(fI);
				});
		}

		InitWithGameData();
		FlipButton.onClick.AddListener(Flip);
		ConfirmButton.onClick.AddListener(ConfirmAppearance);
	}

	private void OnEnable() {
		MenuManager.RegisterMenu(SelectableMenu);
	}

	/// <summary>
	/// Turns the scene's "Stand" destination one step: RIGHT_FRONT, RIGHT_BACK, LEFT_BACK,
	/// LEFT_FRONT, then back to RIGHT_FRONT.
	/// </summary>
	private void Flip() {
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
		UnityAtlas atlas = GameData.Instance._atlas;
		UnityDestination unityDestination = atlas.DestinationsBySceneAndName[atlas.CurrentScene]["Stand"];
		switch (unityDestination.Facing) {
			case Facing.RIGHT_FRONT:
				unityDestination.Facing = Facing.RIGHT_BACK;
				break;
			case Facing.RIGHT_BACK:
				unityDestination.Facing = Facing.LEFT_BACK;
				break;
			case Facing.LEFT_BACK:
				unityDestination.Facing = Facing.LEFT_FRONT;
				break;
			case Facing.LEFT_FRONT:
				unityDestination.Facing = Facing.RIGHT_FRONT;
				break;
		}
	}

	private void ConfirmAppearance() {
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
		GameData.Instance.CharacterCreationOverlay.gameObject.SetActive(value: false);
		GameData.Instance.NameOverlay.gameObject.SetActive(value: true);
		UnityAtlas atlas = GameData.Instance._atlas;
		UnityDestination unityDestination = atlas.DestinationsBySceneAndName[atlas.CurrentScene]["Walk"];
		GameData.Instance.PlayerCharacter.CurrentTask = new CurrentTask {
			BaseTask = BaseTask.Move,
			Destination = unityDestination,
			Status = new Dictionary<string, string>(),
			TargetEntity = null,
			Targets = new Dictionary<int, Item>()
		};
		GameData.Instance._atlas.StartTravel(GameData.Instance.PlayerCharacter.Location, unityDestination);
		// The stand's facing is reset to RIGHT_FRONT after travel starts.
		atlas.DestinationsBySceneAndName[atlas.CurrentScene]["Stand"].Facing = Facing.RIGHT_FRONT;
	}

	private void ShowTab(int index) {
		// Refreshes the hair, outfit, shoe and beard highlights before switching, since a choice
		// may have changed on another page.
		if (init) {
			HairPage.UpdateSelectedHair();
			OutfitPage.UpdateSelectedOutfit();
			ShoePage.UpdateSelectedShoe();
			ShoePage.UpdateSelectedBeard();
		}

		// Pages and Tabs are matched by index. A page is hidden and cleared only if it is active,
		// so pages that are already hidden do not have their buttons removed again.
		for (int i = 0; i < Pages.Length; i++) {
			if (i == index) {
				Pages[i].gameObject.SetActive(value: true);
				Pages[i].InitSelectables();
			}
			else if (Pages[i].gameObject.activeInHierarchy) {
				Pages[i].gameObject.SetActive(value: false);
				Pages[i].ClearSelectables();
			}

			Tabs[i].colors = ((i != index) ? ColorBlocks[0] : ColorBlocks[1]);
		}
	}

	private void InitWithGameData() {
		if (init || !GameData.Instance) {
			return;
		}

		HairPage.InitWithGameData();
		BodyPage.InitWithGameData();
		OutfitPage.InitWithGameData();
		ShoePage.InitWithGameData();
		init = true;
	}

	private void Update() {
		InitWithGameData();
	}
}
