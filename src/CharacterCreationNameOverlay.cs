/*
 * Manages the naming overlay, with first and last name fields, randomize buttons and Back and
 * Confirm buttons. A randomized name keeps its localization token and table, so a locale change
 * re-translates it, while typed text that differs from the token's translation clears the token.
 * Confirm writes the name to PlayerCharacter in the tailor shop scene and starts a timed walk out
 * to Intro_London. In other scenes it writes to NewYouCharacter and calls NewYouFinished. Confirm
 * is enabled only when both fields hold non-blank text.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

public class CharacterCreationNameOverlay : MonoBehaviour
{
    EventSystem m_EventSystem;

    public Button BackButton;
    public Button ConfirmButton;
    public Button RandomizeFirst, RandomizeLast;
    public TMP_InputField2 FirstName, LastName;
    public SelectableMenu SelectableMenu;
    public GameObject TitleText;

    /// <summary>
    /// An empty token means the name was typed, not drawn from a string table.
    /// </summary>
    string _firstNameToken;
    StringTableId _firstNameTable;

    string _lastNameToken;
    StringTableId _lastNameTable = StringTableId.LAST_NAMES;

    private void Start()
    {
        SelectableMenu.Add(FirstName);
        SelectableMenu.Add(LastName);
        SelectableMenu.Add(BackButton);
        SelectableMenu.Add(ConfirmButton);
        SelectableMenu.Add(RandomizeFirst);
        SelectableMenu.Add(RandomizeLast);

        BackButton.onClick.AddListener(OnBackClick);
        ConfirmButton.onClick.AddListener(OnConfirmClick);

        RandomizeFirst.onClick.AddListener(OnRandomizeFirstClick);
        RandomizeLast.onClick.AddListener(OnRandomizeLastClick);

        FirstName.onValueChanged.AddListener(OnFirstNameChange);
        LastName.onValueChanged.AddListener(OnLastNameChange);

        // Subscribed here and removed in OnDestroy, so the handler lives exactly as long as this
        // object.
        LocalizationSettings.SelectedLocaleChanged += OnLocaleChanged;
    }

    void OnDestroy()
    {
        LocalizationSettings.SelectedLocaleChanged -= OnLocaleChanged;
    }

    void OnLocaleChanged(Locale locale)
    {
        // Setting text fires OnFirstNameChange, which sees that the text matches the new locale's
        // translation and so keeps the token.
        if (!string.IsNullOrEmpty(_firstNameToken))
        {
            FirstName.text = GameData.GetLocalizedString(_firstNameToken, _firstNameTable);
        }
        if (!string.IsNullOrEmpty(_lastNameToken) && _firstNameToken != GameData.GetLocalizedString(_lastNameToken, StringTableId.LAST_NAMES))
        {
            LastName.text = GameData.GetLocalizedString(_lastNameToken, _lastNameTable);
        }
    }

    /// <summary>
    /// Runs on every activation: focus goes to the first name field and the menu is registered
    /// again.
    /// </summary>
    private void OnEnable()
    {
        m_EventSystem = EventSystem.current;
        m_EventSystem.SetSelectedGameObject(FirstName.gameObject);

        MenuManager.RegisterMenu(SelectableMenu);

        if (GameData.Instance._atlas.CurrentScene == "Intro_England_TailorShop")
        {
            TitleText.SetActive(true);
        }
        else
        {
            TitleText.SetActive(false);
        }
    }

    void OnBackClick()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        GameData.Instance.NameOverlay.gameObject.SetActive(false);

        // In the tailor shop, Back reopens character creation and sends the player walking to that
        // scene's "Stand" destination. In other scenes it reopens the NewYou overlay.
        if (GameData.Instance._atlas.CurrentScene == "Intro_England_TailorShop")
        {
            GameData.Instance.CharacterCreationOverlay.gameObject.SetActive(true);

            UnityAtlas atlas = GameData.Instance._atlas;
            UnityDestination destination = atlas.DestinationsBySceneAndName[atlas.CurrentScene]["Stand"];

            GameData.Instance.PlayerCharacter.CurrentTask = new SocialSimulator.Data.CurrentTask
            {
                BaseTask = SocialSimulator.Data.BaseTask.Move,
                Destination = destination,
                Status = new Dictionary<string, string>(),
                TargetEntity = null,
                Targets = new Dictionary<int, SocialSimulator.Data.Item>()
            };

            GameData.Instance._atlas.StartTravel(GameData.Instance.PlayerCharacter.Location, destination, FLAGGED_LOCATION_ALLOWANCES.NONE);
        }
        else
        {
            GameData.Instance.NewYouOverlay.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Delays in seconds used by WaitThenLoadIntro.
    /// </summary>
    public float TimeToWalk = 1.0f;
    public float TimeToFade = 1.0f;
    public float TimeToStop = 1.0f;

    void OnConfirmClick()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        if (GameData.Instance._atlas.CurrentScene == "Intro_England_TailorShop")
        {
            GameData.Instance.PlayerCharacter.SetFirstName(FirstName.text);
            GameData.Instance.PlayerCharacter.SetSurname(LastName.text);

            GameData.Instance.PlayerCharacter.FirstNameToken = _firstNameToken;
            GameData.Instance.PlayerCharacter.FirstNameTable = _firstNameTable;
            GameData.Instance.PlayerCharacter.LastNameToken = _lastNameToken;
            // PlayerCharacter always gets the LAST_NAMES table, while the NewYou branch copies
            // _lastNameTable.
            GameData.Instance.PlayerCharacter.LastNameTable = StringTableId.LAST_NAMES;

            GameData.Instance.PlayerCharacter.UpdateFullName();

            // The coroutine runs on GameData.Instance, so it keeps going after the next line
            // deactivates this overlay.
            GameData.Instance.StartCoroutine(WaitThenLoadIntro());

            GameData.Instance.NameOverlay.gameObject.SetActive(false);
            GameData.Instance.SetNPCsToScheduledAreas();

            // Cutscenes are switched on, and the played list restarts empty.
            GameData.Instance.PlayCutscenes = true;
            GameData.Instance.PlayedCutscenes = new List<string>();
        }
        else
        {
            GameData.Instance.NewYouCharacter.SetFirstName(FirstName.text);
            GameData.Instance.NewYouCharacter.SetSurname(LastName.text);

            GameData.Instance.NewYouCharacter.FirstNameToken = _firstNameToken;
            GameData.Instance.NewYouCharacter.FirstNameTable = _firstNameTable;
            GameData.Instance.NewYouCharacter.LastNameToken = _lastNameToken;
            GameData.Instance.NewYouCharacter.LastNameTable = _lastNameTable;

            GameData.Instance.NewYouCharacter.UpdateFullName();
            GameData.Instance.NewYouFinished();
            GameData.Instance.NameOverlay.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Fills the fields from an existing character. Setting text fires the change handlers before
    /// the tokens are replaced, and those lines then overwrite any token the handlers cleared.
    /// Confirm is enabled even when a name is blank.
    /// </summary>
    public void SetName(SocialSimulator.Data.Character c)
    {
        FirstName.text = c.DisplayFirstName;
        LastName.text = c.DisplayLastName;
        _firstNameToken = c.FirstNameToken;
        _firstNameTable = c.FirstNameTable;
        _lastNameToken = c.LastNameToken;
        _lastNameTable = c.LastNameTable;
        ConfirmButton.interactable = true;
    }

    void OnRandomizeFirstClick()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        // Uses NewYouCharacter when it is non-null and PlayerCharacter otherwise. For NB, a coin
        // flip on GameData.Instance.r picks the female or male name list.
        SocialSimulator.Data.Gender gender = (GameData.Instance.NewYouCharacter ?? GameData.Instance.PlayerCharacter).Gender;
        if(gender == SocialSimulator.Data.Gender.NB)
        {
            gender = GameData.Instance.r.Next(2) == 0 ? SocialSimulator.Data.Gender.FEMALE : SocialSimulator.Data.Gender.MALE;
        }
        _firstNameToken = gender == SocialSimulator.Data.Gender.FEMALE ? SocialSimulator.Data.Names.GetFemaleName(GameData.Instance.r) : SocialSimulator.Data.Names.GetMaleName(GameData.Instance.r);
        _firstNameTable = gender == SocialSimulator.Data.Gender.FEMALE ? StringTableId.FEMALE_NAMES : StringTableId.MALE_NAMES;
        FirstName.text = GameData.GetLocalizedString(_firstNameToken, _firstNameTable);
        ValidateInput();
    }

    void OnRandomizeLastClick()
    {
        _lastNameTable = StringTableId.LAST_NAMES;
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        _lastNameToken = SocialSimulator.Data.Names.GetLastName(GameData.Instance.r);
        LastName.text = GameData.GetLocalizedString(_lastNameToken, StringTableId.LAST_NAMES);
        ValidateInput();
    }

    void OnFirstNameChange(string name)
    {
        // The token survives only while the text equals its translation. Any edit, such as adding
        // a letter, marks the name as typed.
        if (!string.IsNullOrEmpty(_firstNameToken) && FirstName.text != GameData.GetLocalizedString(_firstNameToken, _firstNameTable))
            _firstNameToken = string.Empty;
        ValidateInput();
    }

    void OnLastNameChange(string name)
    {
        if (!string.IsNullOrEmpty(_lastNameToken) && LastName.text != GameData.GetLocalizedString(_lastNameToken, _lastNameTable))
            _lastNameToken = string.Empty;
        ValidateInput();
    }

    /// <summary>
    /// Whitespace-only names count as empty and disable Confirm.
    /// </summary>
    void ValidateInput()
    {
        if (!string.IsNullOrWhiteSpace(FirstName.text) && !string.IsNullOrWhiteSpace(LastName.text))
        {
            ConfirmButton.interactable = true;
        }
        else
        {
            ConfirmButton.interactable = false;
        }
    }

    void Update()
    {

    }

    /// <summary>
    /// With the default 1-second delays, the walk to "Off" starts at 1 s, Intro_London loads at 2
    /// s, and the task is cancelled at 3 s.
    /// </summary>
    IEnumerator WaitThenLoadIntro()
    {
        // Walk to the door
        yield return new WaitForSeconds(TimeToWalk);

        UnityAtlas atlas = GameData.Instance._atlas;
        UnityDestination destination = atlas.DestinationsBySceneAndName[atlas.CurrentScene]["Off"];

        GameData.Instance.PlayerCharacter.CurrentTask = new SocialSimulator.Data.CurrentTask
        {
            BaseTask = SocialSimulator.Data.BaseTask.Move,
            Destination = destination,
            Status = new Dictionary<string, string>(),
            TargetEntity = null,
            Targets = new Dictionary<int, SocialSimulator.Data.Item>()
        };

        GameData.Instance._atlas.StartTravel(GameData.Instance.PlayerCharacter.Location, destination);

        // Wait for us to go through the door
        yield return new WaitForSeconds(TimeToFade);
        GameData.Instance.LoadScene("Intro_London");

        yield return new WaitForSeconds(TimeToStop);
        GameData.Instance.PlayerCharacter.CancelTask();
    }
}
