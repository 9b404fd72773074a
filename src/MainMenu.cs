/*
 * Runs the main and pause menu: new game, demo dress-up game, continue, save, load, options and
 * quit buttons. Scene changes go through GameFade: each handler sets the OnFadeOut callback, then
 * sets FadeOut to true. Reset runs on every enable. It closes the sub-windows and shows Continue
 * only when saves exist. It relabels the Save button as a cutscene skip during cutscenes, then
 * rebuilds the SelectableMenu entries and their wrap-around navigation before the menu is
 * registered with MenuManager.
 */
using System.Collections.Generic;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour
{
	public Game CurrentGame;

	public System.Collections.IEnumerator ContinueClickCoroutine;
	public GameObject SaveWindow;
	public SavesList SaveSavesList;
	public GameObject LoadWindow;
	public SavesList LoadSaveList;
	public TabbedMenu OptionsMenu;
    public Button SaveButton;
	public Button ContinueButton;
	public YesNoDialog YesNoDialog;
	public SelectableMenu SelectableMenu;
    public Transform ButtonListParent;
    public Selectable[] Selectables;
	public RedeemOverlay RedeemOverlay;
	public Selectable MuteMusic;
	private bool Initialized;

    public Button QuitButton;
    public Image Background;

    // Start is called before the first frame update
    void Start()
	{
    }

    // Update is called once per frame
    void Update()
	{
		// Called every frame, but it only sets the flag once MenuManager.Instance exists;
		// afterwards it does nothing.
		Initialize();
	}

	private void OnEnable()
	{
		Initialize();
		// Reset rebuilds the selectable list before RegisterMenu, so the menu is registered with
		// entries that are up to date.
		Reset();
		MenuManager.RegisterMenu(SelectableMenu);
	}

	private void Initialize()
	{
		if (!Initialized && MenuManager.Instance != null)
		{
			Initialized = true;
		}
	}

	/// <summary>
	/// Starts a new non-demo game. When a game is loaded (GameData.Instance present), it first asks
	/// for confirmation in a yes/no dialog and acts only on yes; from the title screen it starts at
	/// once.
	/// </summary>
	public void ContinueClick()
	{
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

		if (GameData.Instance)
		{
			GameData.Instance.OpenYesNoDialog(GameData.GetLocalizedUIString("New Game Alert"), (yes, cancel) =>
			{
				if (yes)
				{
                    // The fade callback is assigned before FadeOut is set, so it is in place when
                    // the fade is triggered.
                    GameFade.Instance.OnFadeOut = FarmSceneManager.NewGame;
                    FarmSceneManager.Singleton.DemoGame = false;
                    GameFade.Instance.FadeOut = true;
                }

            }, true);
		}
		else
		{
			GameFade.Instance.OnFadeOut = FarmSceneManager.NewGame;
			FarmSceneManager.Singleton.DemoGame = false;
			GameFade.Instance.FadeOut = true;
		}
	}

	/// <summary>
	/// Same fade path as a new game, but with DemoGame set to true and no confirmation.
	/// </summary>
	public void DressUpClick()
	{
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

		GameFade.Instance.OnFadeOut = FarmSceneManager.NewGame;
		FarmSceneManager.Singleton.DemoGame = true;
		GameFade.Instance.FadeOut = true;
	}

	public void ActualContinueClick()
	{
		// Clicks are ignored while the screen is already faded.
		if (!GameFade.Instance.Faded)
		{
			SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

			GameFade.Instance.OnFadeOut = FarmSceneManager.ContinueGame;
			GameFade.Instance.FadeOut = true;
		}
	}

	/// <summary>
	/// The same button saves or skips. With no cutscene it opens the save list. In a cutscene it
	/// skips only if the mode is neither CHARACTER nor DRESS_UP and the cutscene is not
	/// Unskippable; otherwise the click only plays the sound.
	/// </summary>
	public void SaveClick()
	{
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

		if (GameData.Instance && GameData.Instance.CutsceneMode == CutsceneMode.NONE)
		{
			SaveSavesList.Initialize(GameData.FindSavedGames());
			SaveWindow.SetActive(true);
		}
		else if (GameData.Instance && GameData.Instance.CutsceneMode != CutsceneMode.CHARACTER && !GameData.Instance.CurrentCutscene.Unskippable && GameData.Instance.CutsceneMode != CutsceneMode.DRESS_UP)
		{
			GameData.Instance.SkipCutscene();
		}
	}

	public void SaveClosed()
	{
		if (SaveWindow != null)
		{
			SaveWindow.SetActive(false);
		}
	}

	public void LoadClick()
	{
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

		LoadSaveList.Initialize(GameData.FindSavedGames());
		LoadWindow.SetActive(true);
	}

	public void LoadClosed()
	{
		LoadWindow.SetActive(false);
	}

	/// <summary>
	/// Closes whichever windows exist and returns focus to the first menu entry.
	/// </summary>
	public void SaveLoadClosed()
	{
		if (SaveWindow)
		{
			SaveWindow.SetActive(false);
		}

		if (LoadWindow)
		{
			LoadWindow.SetActive(false);
		}
		
		SelectableMenu.FocusFirst();
	}

	public void OnQuitClick()
	{
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

		if (GameData.Instance)
		{
			GameData.Instance.OpenYesNoDialog(GameData.GetLocalizedUIString("Quit Alert"), (yes, cancel) =>
			{
				if (yes)
				{
					Application.Quit();
				}
			}, true);
		}
		else
		{
			Application.Quit();
		}
		
	}

	public void OptionsClick()
	{
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

		OptionsMenu.OpenTab(0, false, 0, false);
		OptionsMenu.gameObject.SetActive(true);
	}

	public void Reset()
	{
		if (OptionsMenu != null)
		{
			OptionsMenu.gameObject.SetActive(false);
		}

		if (LoadWindow != null)
			LoadClosed();
		if (SaveWindow != null)
			SaveClosed();

		if (ContinueButton)
			ContinueButton.gameObject.SetActive(GameData.FindSavedGames().Length != 0);

		if (SaveButton)
		{
			TextMeshProUGUI text = SaveButton.GetComponentInChildren<TextMeshProUGUI>();
			if (GameData.Instance && GameData.Instance.CutsceneMode == CutsceneMode.NONE)
			{
				text.text = GameData.GetLocalizedUIString("Main Menu - Save Game");
				SaveButton.interactable = true;
			}
            else if (GameData.Instance && GameData.Instance.CutsceneMode != CutsceneMode.CHARACTER && GameData.Instance.CutsceneMode != CutsceneMode.DRESS_UP && GameData.Instance.CutsceneMode != CutsceneMode.TAILOR)
            {
                text.text = GameData.GetLocalizedUIString("Cutscene - Skip Cutscene Button");
                SaveButton.interactable = !GameData.Instance.CurrentCutscene.Unskippable;
				// Turning the Selectable off and on again runs its OnDisable and OnEnable, which
				// refreshes its visual state after interactable changed.
				SaveButton.enabled = false;
				SaveButton.enabled = true;
			}
			else
			{
				text.text = GameData.GetLocalizedUIString("Main Menu - Save Game");
				SaveButton.interactable = false;
			}
		}

		// The entry list is cleared and rebuilt, because button visibility and interactability can
		// change between enables.
		SelectableMenu.Clear();
        if (ButtonListParent)
        {
            List<Selectable> buttons = new List<Selectable>();
            foreach (Transform child in ButtonListParent)
            {
                Selectable button = child.gameObject.GetComponent<Selectable>();
                // Only children that are active in the hierarchy and interactable are kept, in
                // sibling order.
                if (button && button.gameObject.activeInHierarchy && button.interactable)
                {
                    buttons.Add(button);
                    SelectableMenu.Add(button);
                }
            }

			for (int i = 0; i < buttons.Count; i++)
			{
				// Up and down wrap around the list. With 3 buttons, i=0 goes up to (−1+3)%3=2 and
				// i=2 goes down to (3+3)%3=0. Left always goes to MuteMusic.
				buttons[i].navigation = new Navigation
				{
					mode = Navigation.Mode.Explicit,
					selectOnUp = buttons[((i - 1) + buttons.Count) % buttons.Count],
					selectOnDown = buttons[((i + 1) + buttons.Count) % buttons.Count],
					selectOnLeft = MuteMusic,
				};
			}

			// MuteMusic is added after the buttons, and down or right lead to buttons[0]. This
			// needs at least one collected button, since buttons[0] is indexed.
			if (MuteMusic)
			{
				SelectableMenu.Add(MuteMusic);
				MuteMusic.navigation = new Navigation
				{
					mode = Navigation.Mode.Explicit,
					selectOnDown = buttons[0],
					selectOnRight = buttons[0],
				};
			}
		}
		else
        {
			// Without a ButtonListParent, the fixed Selectables array is filtered by
			// isActiveAndEnabled and interactable instead.
			foreach (Selectable selectable in Selectables)
            {
				if (selectable.isActiveAndEnabled && selectable.interactable)
				{
					SelectableMenu.Add(selectable);
				}
			}
        }
		
        // The first entry gets focus only while a gamepad is the active input.
        if (GameInputManager.GamepadActive)
        {
            SelectableMenu.FocusFirst();
        }
    }
}
