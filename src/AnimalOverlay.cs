/*
 * Fills a detail overlay for one Character and lets the player rename it, open the building
 * chooser for it, or close the overlay through GameData. Start wires the buttons once. Initialize
 * must be called with the character each time the overlay is shown. It stores that character in
 * _animal, which the rename handler and the house button read later. Water-housed animals hide the
 * age, health, hunger, pregnancy, death and house widgets. Other animals get bars whose
 * localScale.x is set to a fraction between the stat and its maximum.
 */
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;

public class AnimalOverlay : MonoBehaviour
{
	public Button[] CloseButtons;
	public Button RenameButton;
	public TMP_InputField2 NameInput;
	public Image StarIcon;
	public Image PregnantIcon;
	public Image DeathIcon;
	public RectTransform HungerBarParent, HealthBarParent;
	public RectTransform HungerBar, HealthBar;
	public RectTransform AgeBar;
	public GameObject AgeBarParent;
	public TextMeshProUGUI AgeName;
	public TextMeshProUGUI CoinValue;
	public Button HouseButton;
	public TextMeshProUGUI Description;
	public Image HouseIcon;
	
	private Vector3[] _worldCorners = new Vector3[4];

	/// <summary>
	/// Assigned only by Initialize and null before it, which is why OnNameValueChanged checks it
	/// before writing.
	/// </summary>
	private Character _animal;
	
	// Start is called before the first frame update
	void Start()
	{
		foreach (var button in CloseButtons)
			button.onClick.AddListener(OnCloseClicked);
		RenameButton.onClick.AddListener(() =>
		{
			SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
			// Selecting and activating the field lets the player type straight away after pressing
			// Rename.
			EventSystem.current.SetSelectedGameObject(NameInput.gameObject);
			NameInput.ActivateInputField();
		});

		HouseButton.onClick.AddListener(() =>
		{
			GameData.Instance.OpenBuildingChooser(_animal);
		});
	}

	// Update is called once per frame
	void Update()
	{
	}

	//=================================================
	#region Events

	void OnCloseClicked()
	{
		GameData.Instance.CloseAnimalOverlay();
	}

	private void OnNameValueChanged(string value)
	{
		// Empty text and text equal to the current display name are ignored, so writing the
		// animal's own name into the field changes nothing.
		if (!string.IsNullOrEmpty(value) && _animal != null && _animal.DisplayFirstName != value)
		{
			// The token is cleared before the typed name is set. BirthDialog drops its token the
			// same way when the typed text no longer matches it.
			_animal.FirstNameToken = string.Empty;
			_animal.SetFirstName(value);
		}
	}

	#endregion

	//=================================================
	#region Public Methods

	internal void Initialize(Character c)
	{
		_animal = c;
		NameInput.text = c.DisplayFirstName;
		NameInput.interactable = true;
		// The same handler is registered once; it writes to whatever _animal is at that moment.
		NameInput.onValueChanged.RemoveListener(OnNameValueChanged);
		NameInput.onValueChanged.AddListener(OnNameValueChanged);
		CoinValue.text = Shop.SellPrice(new ItemOrAnimal(c)).ToString();
		var a = GameData.Instance.AnimalTypeToInfo[c.Type];
		long l = c.GetStat("Love", 0);
		// Love picks the star sprite: below LoveSilver gives index 0, below LoveGold gives 1,
		// otherwise 2. For example, with LoveSilver 100 and LoveGold 300, a love of 150 gives
		// index 1.
		if (l < GameData.Instance.ConfigData.AnimalPrefabs.LoveSilver)
			StarIcon.sprite = GameData.Instance.ConfigData.QualityStarSprites.All[0];
		else if (l < GameData.Instance.ConfigData.AnimalPrefabs.LoveGold)
			StarIcon.sprite = GameData.Instance.ConfigData.QualityStarSprites.All[1];
		else
			StarIcon.sprite = GameData.Instance.ConfigData.QualityStarSprites.All[2];

		Description.text = GameData.GetLocalizedAnimalString(a.Description);
		
		// Water-housed animals keep only the name, stars, price and description.
		if (a.HouseType == (int) Building.HouseTypes.Water)
		{
			AgeBarParent.SetActive(false);
			AgeName.gameObject.SetActive(false);
			DeathIcon.gameObject.SetActive(false);
			PregnantIcon.gameObject.SetActive(false);
			HealthBarParent.gameObject.SetActive(false);
			HungerBarParent.gameObject.SetActive(false);
			HouseButton.gameObject.SetActive(false);
		}
		else
		{
			AgeName.gameObject.SetActive(true);
			string age = string.Empty;
			// Age is stored in ticks. Integer division truncates it to whole days.
			long days = c.GetStat("Age", 0) / FarmTime.TICKS_IN_DAY;

			float ageBarP = 0;
			// The age bar shows progress through the current stage. For example, with AdultAge 10
			// and OldAge 30, 20 days is adult and (20-10)/(30-10) = 0.5. Old animals hide the bar
			// and ageBarP stays 0.
			if (days < a.AdultAge)
			{
				age = GameData.GetLocalizedAnimalString("ANIMAL_AGE_YOUNG");
				ageBarP = (float) days / (float) a.AdultAge;
				AgeBarParent.SetActive(true);
			}
			else if (days < a.OldAge)
			{
				age = GameData.GetLocalizedAnimalString("ANIMAL_AGE_ADULT");
				ageBarP = ((float) days - (float) a.AdultAge) / (a.OldAge - a.AdultAge);
				AgeBarParent.SetActive(true);
			}
			else
			{
				age = GameData.GetLocalizedAnimalString("ANIMAL_AGE_OLD");
				AgeBarParent.SetActive(false);
			}

			AgeBar.localScale = new Vector3(ageBarP, 1, 1);

			AgeName.text = age;

			DeathIcon.gameObject.SetActive(false);
			// The death icon shows when the animal is within a day of DeathAge (OldestAge if
			// unset), e.g. DeathAge 40 at 39 days. It also shows when hunger is at or below a
			// quarter of the range's third item, or health at or below an eighth.
			if (days + 1 >= c.GetStat("DeathAge", a.OldestAge))
				DeathIcon.gameObject.SetActive(true);
			else if (c.GetStat("Hunger") <= Character.GetStatRange("Hunger").Item3 / 4 ||
			         c.GetStat("Health") <= Character.GetStatRange("Health").Item3 / 8)
				DeathIcon.gameObject.SetActive(true);

			HealthBarParent.gameObject.SetActive(true);
			HungerBarParent.gameObject.SetActive(true);
			
			// Each bar is the stat divided by the third item of its range, e.g. health 50 over 100
			// gives 0.5.
			HealthBar.localScale = new Vector3((float)c.GetStat("Health") / Character.GetStatRange("Health").Item3, 1, 1);
			HungerBar.localScale = new Vector3((float)c.GetStat("Hunger") / Character.GetStatRange("Hunger").Item3, 1, 1);
			PregnantIcon.gameObject.SetActive(c.HasStat("Pregnant"));
			HouseButton.gameObject.SetActive(true);
		}
	}

	#endregion
}
