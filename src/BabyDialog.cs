/*
 * Drives a three-page dialog about having a baby with a spouse: a yes/no page, a method page
 * (adoption or pregnancy), and a page choosing who becomes pregnant. Initialize must run before
 * the dialog is shown. It resets the dialog to the yes/no page and stores the spouse used by
 * Player and Spouse. Each back button steps one page back. Each final choice closes the dialog
 * through GameData.CloseBabyDialog. Adoption only sets AdoptNextBoat, which BirthDialog later
 * reads and clears.
 */
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BabyDialog : MonoBehaviour
{
	public GameObject YesNoDialog;
	public GameObject MethodDialog;
	public GameObject PregnantDialog;

	public Button YesButton;
	public Button NoButton;
	
	public Button AdoptionButton;
	public Button PregnantButton;

	public Button MethodBackButton;
	public Button PlayerButton;
	public CharacterSpriteReferencesFlat PlayerSprite;
	public TextMeshProUGUI PlayerName;
	public Selectable PlayerSelectable;

	public Button SpouseButton;
	public CharacterSpriteReferencesFlat SpouseSprite;
	public TextMeshProUGUI SpouseName;

	public Button PregnantBackButton;

	public Selectable SpouseSelectable;
	private Character _spouse;

    public void Initialize(Character c)
	{
		YesNoDialog.SetActive(true);
		MethodDialog.SetActive(false);
		PregnantDialog.SetActive(false);
		PlayerSprite.Character = GameData.Instance.PlayerCharacter;
		PlayerName.text = GameData.Instance.PlayerCharacter.FullName;
		SpouseSprite.Character = c;
		SpouseName.text = c.FullName;
		_spouse = c;
    }

	private void Start()
	{
		NoButton.onClick.AddListener(CloseNo);
		YesButton.onClick.AddListener(CloseYes);
		AdoptionButton.onClick.AddListener(Adoption);
		PregnantButton.onClick.AddListener(Pregnant);
		MethodBackButton.onClick.AddListener(MethodBack);
		PlayerButton.onClick.AddListener(Player);
		SpouseButton.onClick.AddListener(Spouse);
		PregnantBackButton.onClick.AddListener(PregnantBack);
	}

	private void Update()
	{
		// With a gamepad, pressing interact on the pregnancy page triggers whichever portrait's
		// Selectable currently holds the selection.
		if (PregnantDialog.activeInHierarchy && GameInputManager.GamepadActive && GameInputManager.InteractPressed)
		{
			var current = EventSystem.current.currentSelectedGameObject;
			if (current == PlayerSelectable.gameObject)
				Player();
			if (current == SpouseSelectable.gameObject)
				Spouse();
		}
	}

	private void CloseNo()
	{
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
		CloseDialog();
	}

	private void CloseYes()
	{
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
		YesNoDialog.SetActive(false);
		MethodDialog.SetActive(true);
	}

	private void MethodBack()
	{
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
		YesNoDialog.SetActive(true);
		MethodDialog.SetActive(false);
	}

	private void Adoption()
	{
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
		GameData.Instance.AdoptNextBoat = true;
		GameData.Instance.CloseBabyDialog();
	}

	private void Pregnant()
	{
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
		MethodDialog.SetActive(false);
		PregnantDialog.SetActive(true);
		// Clearing interact here keeps the press that opened this page from also being read by
		// Update as a portrait choice.
		GameInputManager.Instance.ClearInteract();
	}

	private void PregnantBack()
	{
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
		MethodDialog.SetActive(true);
		PregnantDialog.SetActive(false);
	}

	private void Player()
	{
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
		// The Pregnant stat is set to 3. The partner is stored as the spouse's index in
		// AllCharacters, not as a reference.
		GameData.Instance.PlayerCharacter.SetStat("Pregnant", 3);
		GameData.Instance.PlayerCharacter.SetStat("PregnantPartner", GameData.Instance.CurrentSimulation.AllCharacters.IndexOf(_spouse));
		GameData.Instance.PlayerCharacter.AddCondition(Condition.Pregnant);
		GameData.Instance.CloseBabyDialog();
	}
	
	private void Spouse()
	{
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
		// Mirrors Player with the roles swapped: the spouse becomes pregnant and stores the
		// player's index as partner.
		_spouse.SetStat("Pregnant", 3);
		_spouse.SetStat("PregnantPartner", GameData.Instance.CurrentSimulation.AllCharacters.IndexOf(GameData.Instance.PlayerCharacter));
		_spouse.AddCondition(Condition.Pregnant);
		GameData.Instance.CloseBabyDialog();
	}

	public void CloseDialog()
	{
		GameData.Instance.CloseBabyDialog();
	}
}
