/*
 * Reusable confirmation dialog: ShowDialog fills in text and activates it, and each close goes
 * through CloseDialog, which hides it, reports (yes, cancel) to the stored callback and clears the
 * interact input. A background click counts as cancel unless ignoreBackgroundClick is set; in that
 * mode the Yes button is also held off for ShieldTime seconds of unscaled time after opening.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class YesNoDialog : MonoBehaviour
{
    public Button BackgroundButton;
    public Button YesButton;
    public TextMeshProUGUI YesButtonText;
    public Button NoButton;
    public TextMeshProUGUI NoButtonText;

    public Action<bool, bool> OnClose;
    public TextMeshProUGUI DialogText;

    public SelectableMenu SelectableMenu;

    private bool _ignoreBackgroundClick;
    public float ShieldTime = 1;
    private float _initTime;

    // Use this for initialization
    private void Start()
    {
        BackgroundButton.onClick.AddListener(CloseNoBackground);
        if (NoButton)
        {
            NoButton.onClick.AddListener(CloseNo);
        }
        YesButton.onClick.AddListener(CloseYes);
    }

    /// <summary>
    /// Buttons are added in Awake, which runs before OnEnable registers the menu, so the registered
    /// menu already holds them.
    /// </summary>
    void Awake()
    {
        if (YesButton != null)
        {
            SelectableMenu.Add(YesButton);
        }
        if (NoButton != null)
        { 
            SelectableMenu.Add(NoButton);
        }
    }

    private void OnEnable()
    {
        MenuManager.RegisterMenu(SelectableMenu);
    }

    // Update is called once per frame
    private void Update()
    {
        if (_ignoreBackgroundClick)
        {
            // Unscaled time keeps counting when timeScale is 0; opened at 10.0 with ShieldTime 1,
            // Yes becomes clickable after 11.0.
            YesButton.interactable = (_initTime + ShieldTime < Time.unscaledTime);
        }
    }

    private void CloseNoBackground()
    {
        if (!_ignoreBackgroundClick)
        {
            CloseDialog(false, true);
        }
    }

    private void CloseNo()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        CloseDialog(false);
    }

    private void CloseYes()
    {
        if (!_ignoreBackgroundClick || _initTime + ShieldTime < Time.unscaledTime)
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            CloseDialog(true);
        }
    }

    public void ShowDialog(string dialog, Action<bool, bool> onClose, string yes = "", string no = "", bool ignoreBackgroundClick = false)
    {
        // Null or empty labels fall back to the localized default Yes and No strings.
        if (string.IsNullOrEmpty(yes))
        {
            yes = GameData.GetLocalizedUIString("Yes Button");
        }
        if (string.IsNullOrEmpty(no))
        {
            no = GameData.GetLocalizedUIString("No Button");
        }

        gameObject.SetActive(true);

        DialogText.text = dialog;
        
        OnClose = onClose;
        YesButtonText.text = yes;
        if (NoButton)
        {
            NoButtonText.text = no;
        }
        _ignoreBackgroundClick = ignoreBackgroundClick;
        _initTime = Time.unscaledTime;

        YesButton.enabled = false;
        YesButton.enabled = true;
    }

    public void CloseDialog(bool yes, bool cancel = false)
    {
        // The dialog is hidden before the callback runs, so a callback that calls ShowDialog again
        // leaves it open.
        gameObject.SetActive(false);
        if (OnClose != null)
        {
            OnClose(yes, cancel);
        }

        GameInputManager.Instance.ClearInteract();
    }

  }
