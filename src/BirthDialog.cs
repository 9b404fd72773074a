/*
 * Lets the player name a newborn character and shows a tinted preview of it. Initialize must be
 * called each time the dialog opens. It reads and clears AdoptNextBoat to pick the boat or
 * pregnancy icon, fills the localized texts, and builds a private material copy with the baby mask
 * and skin palette. The shown name is tracked as a token plus string table, so a randomized name
 * stays localized until the player types something else. CloseYes writes the name, token and table
 * back. The Addressables handles and the material copy are freed on the next Initialize and on
 * destroy.
 */
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class BirthDialog : MonoBehaviour
{
	public Button YesButton;
	public Button RandomizeButton;
	
	public TextMeshProUGUI Title;
	public TextMeshProUGUI Prompt;

	public GameObject PregIcon;
	public GameObject BoatIcon;
	
	public Image BabyImage;
	public Sprite MaleBaby;
	public Sprite FemaleBaby;
	public Texture BabyMask;
	public Texture3D DefaultSkinTone;
	
	public TMP_InputField2 FirstName;

	public Character _c;

	/// <summary>
	/// The string-table key for the shown name. An empty token means the text is a literal.
	/// </summary>
	private string _token;
	private StringTableId _table;

	private AsyncOperationHandle<Texture3D>? _texture3DHandle;
	private System.Tuple<Material, AsyncOperationHandle<Material>?> _materialHandle;

	public void Initialize(Character c)
	{
		_c = c;
		if (GameData.Instance.AdoptNextBoat)
		{
			GameData.Instance.AdoptNextBoat = false;
			BoatIcon.SetActive(true);
			PregIcon.SetActive(false);
			
		}
		else
		{
			BoatIcon.SetActive(false);
			PregIcon.SetActive(true);
		}
		BabyImage.sprite = c.Gender == Gender.FEMALE ? FemaleBaby : MaleBaby;
		string genderString = c.Gender == Gender.FEMALE ? GameData.GetLocalizedCommonToken("Female Casual") : GameData.GetLocalizedCommonToken("Male Casual");
		Title.text = string.Format(GameData.GetLocalizedUIString("Birth Dialog - Title"), genderString, GameData.GetIndefinite(c.Gender));
		string genderStringP = c.Gender == Gender.FEMALE ? GameData.GetLocalizedCommonToken("Female Pronoun Possessive") : GameData.GetLocalizedCommonToken("Male Pronoun Possessive");
		Prompt.text = string.Format(GameData.GetLocalizedUIString("Birth Dialog - Subtitle"), genderStringP);

		FirstName.text = c.GivenName;
		_token = c.FirstNameToken;
		_table = c.FirstNameTable;
		
		// The material is detached before ClearMaterial destroys the previous copy, so the Image
		// never points at a destroyed material.
		BabyImage.material = null; 
		ClearMaterial();
		Material newMaterial = null;
		// The status is checked right after the call. Any status other than Succeeded releases the
		// handle and leaves newMaterial null.
		AsyncOperationHandle<Material> materialHandle = CharacterSpriteReferencesFlat.LoadResource<Material>("Character/Materials/OneWithMaskUI.mat");
		if (materialHandle.Status == AsyncOperationStatus.Succeeded)
		{
			// A copy is made so the SetTexture calls below do not touch the loaded asset. The copy
			// and its handle are kept together for ClearMaterial.
			newMaterial = new Material(materialHandle.Result);
			_materialHandle = new System.Tuple<Material, AsyncOperationHandle<Material>?>(newMaterial, materialHandle);
		}
		else
			Addressables.Release(materialHandle);

		Texture3D skinTexture = DefaultSkinTone;
		if (_texture3DHandle != null)
		{
			Addressables.Release(_texture3DHandle.Value);
			_texture3DHandle = null;
		}
		// The palette comes from the SKIN cosmetic's CosmeticSkin value when present. Otherwise,
		// or when the result is null, DefaultSkinTone is used. Any earlier handle is released
		// first.
		if (c.Cosmetics.ContainsKey(CosmeticSlots.SKIN) && c.Cosmetics[CosmeticSlots.SKIN].Values.ContainsKey("CosmeticSkin"))
		{
			AsyncOperationHandle<Texture3D> handle = CharacterSpriteReferencesFlat.LoadResource<Texture3D>(c.Cosmetics[CosmeticSlots.SKIN].Values["CosmeticSkin"]);
			if (handle.Status == AsyncOperationStatus.Succeeded)
			{
				skinTexture = handle.Result ?? DefaultSkinTone;
				_texture3DHandle = handle;
			}
			else
			{
				Addressables.Release(handle);
			}
		}
		
		// Without the material the baby is shown untinted.
		if (newMaterial != null)
		{
			newMaterial.SetTexture("_Mask", BabyMask);
			newMaterial.SetTexture("_Palette", skinTexture);
		}
		BabyImage.material = newMaterial;
		BabyImage.color = Color.white;
	}

	private void Start()
	{
		YesButton.onClick.AddListener(CloseYes);
		RandomizeButton.onClick.AddListener(Randomize);
		FirstName.onValueChanged.AddListener(OnNameChange);
	}

	// Update is called once per frame
	private void Update()
	{
	}

	private void CloseYes()
	{
		// The typed text is applied first, then the tracked token and table, and finally the full
		// name is rebuilt.
		_c.SetFirstName(FirstName.text);
		_c.FirstNameToken = _token;
		_c.FirstNameTable = _table;
		_c.UpdateFullName();

		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
		CloseDialog();
	}

	private void Randomize()
	{
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
		// Uses GameData's shared Random. The text shown is the token's localized string, so
		// OnNameChange keeps the token for it.
		var name = _c.Gender == Gender.FEMALE ? Names.GetFemaleName(GameData.Instance.r) : Names.GetMaleName(GameData.Instance.r);
		_token = name;
		_table = _c.Gender == Gender.FEMALE ? StringTableId.FEMALE_NAMES : StringTableId.MALE_NAMES;
		FirstName.text = GameData.GetLocalizedString(_token, _table);
		YesButton.interactable = true;
	}
    
	public void CloseDialog()
	{
		GameData.Instance.CloseBirthDialog();
	}

	void OnNameChange(string name)
	{
		// The token is dropped once the text differs from its localized string. Yes is enabled
		// only for non-blank names, so "  " disables it.
		if (string.IsNullOrEmpty(_token) || name != GameData.GetLocalizedString(_token, _table))
		{
			_token = string.Empty;
		}
		if (!string.IsNullOrWhiteSpace(FirstName.text))
			YesButton.interactable = true;
		else
			YesButton.interactable = false;
	}

	void OnDestroy()
	{
		ClearMaterial();
		if (_texture3DHandle != null)
		{
			Addressables.Release(_texture3DHandle.Value);
		}
	}

	/// <summary>
	/// Destroys the material copy and releases its handle, then clears the tuple so a second call
	/// does nothing.
	/// </summary>
	void ClearMaterial()
	{
		if (_materialHandle != null)
		{
			if (_materialHandle.Item1 != null)
				Destroy(_materialHandle.Item1);
			if (_materialHandle.Item2 != null)
				Addressables.Release(_materialHandle.Item2.Value);
			_materialHandle = null;
		}
	}
}
