/*
 * Switches between pages with a row of tabs and owns the Flip and Confirm buttons that the pages
 * link into their navigation. On every enable it registers its SelectableMenu, opens tab 0 and
 * initialises TailorPage. Flip turns the current scene's "Stand" destination through four facings.
 * Confirm hides this overlay, shows the name overlay and sends the player to the "Walk"
 * destination.
 */
using SocialSimulator.Data;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NewYouOverlay : MonoBehaviour
{
    public Character Character;
    /// <summary>
    /// Tabs[i] selects Pages[i]; Tabs needs at least as many entries as Pages because ShowTab
    /// indexes both with one counter.
    /// </summary>
    public Button[] Tabs;
    public NewYouPage[] Pages;
    public Button FlipButton;
    public Button ConfirmButton;
    public NewYouBodyPage BodyPage;
    public NewYouTailorScreen TailorPage;

    public SelectableMenu SelectableMenu;
    /// <summary>
    /// ColorBlocks[0] colours the unselected tabs and ColorBlocks[1] the selected one.
    /// </summary>
    public ColorBlock[] ColorBlocks;

    bool init;
    bool tabListenersAdded;

    /// <summary>
    /// Unity runs OnEnable before Start on first activation, so tab 0's page registers its controls
    /// before these buttons are added.
    /// </summary>
    void Start()
    {
        foreach(Button button in Tabs)
        {
            SelectableMenu.Add(button);
        }

        SelectableMenu.Add(FlipButton);
        SelectableMenu.Add(ConfirmButton);

        FlipButton.onClick.AddListener(Flip);
        ConfirmButton.onClick.AddListener(ConfirmAppearance);
    }

    void OnEnable()
    {
        MenuManager.RegisterMenu(SelectableMenu);
        ShowTab(0);

        // OnEnable runs on every activation, so the tab click listeners are only added on the
        // first one.
        if (!tabListenersAdded)
        for (int i = 0; i < Tabs.Length; i++)
        {
            // A per-iteration copy, so each tab's handler opens its own page rather than the
            // loop's final index.
            int j = i;
            Tabs[i].onClick.AddListener(() =>
            {
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.TAB);
                ShowTab(j);
            });
        }
        tabListenersAdded = true;

        InitWithGameData();
    }

    /// <summary>
    /// Cycles RIGHT_FRONT, RIGHT_BACK, LEFT_BACK, LEFT_FRONT, then back to RIGHT_FRONT; any other
    /// facing is left unchanged. It edits the destination object held in the atlas.
    /// </summary>
    void Flip()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        UnityAtlas atlas = GameData.Instance._atlas;
        UnityDestination standDestination = atlas.DestinationsBySceneAndName[atlas.CurrentScene]["Stand"];
        switch (standDestination.Facing)
        {
            case Facing.RIGHT_FRONT:
                standDestination.Facing = Facing.RIGHT_BACK;
                break;
            case Facing.RIGHT_BACK:
                standDestination.Facing = Facing.LEFT_BACK;
                break;
            case Facing.LEFT_BACK:
                standDestination.Facing = Facing.LEFT_FRONT;
                break;
            case Facing.LEFT_FRONT:
                standDestination.Facing = Facing.RIGHT_FRONT;
                break;
        }
    }

    void ConfirmAppearance()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        gameObject.SetActive(false);
        GameData.Instance.NameOverlay.gameObject.SetActive(true);
        GameData.Instance.NameOverlay.SetName(GameData.Instance.NewYouCharacter);
        UnityAtlas atlas = GameData.Instance._atlas;
        UnityDestination walkDestination = atlas.DestinationsBySceneAndName[atlas.CurrentScene]["Walk"];
        GameData.Instance.PlayerCharacter.CurrentTask = new CurrentTask()
        {
            BaseTask = BaseTask.Move,
            Destination = walkDestination,
            Status = new Dictionary<string, string>(),
            TargetEntity = null,
            Targets = new Dictionary<int, Item>()
        };
        GameData.Instance._atlas.StartTravel(GameData.Instance.PlayerCharacter.Location, walkDestination);
        // Puts Stand back to RIGHT_FRONT whatever Flip left it at.
        atlas.DestinationsBySceneAndName[atlas.CurrentScene]["Stand"].Facing = Facing.RIGHT_FRONT;
    }

    /// <summary>
    /// Activates the page at index and registers its controls. Only other pages that are currently
    /// active get deactivated and cleared, so ClearSelectables runs only for pages that were shown.
    /// </summary>
    void ShowTab(int index)
    {
        for (int i = 0; i < Pages.Length; i++)
        {
            if (i == index)
            {
                Pages[i].gameObject.SetActive(true);
                Pages[i].InitSelectables();
            }
            else if (Pages[i].gameObject.activeInHierarchy)
            {
                Pages[i].gameObject.SetActive(false);
                Pages[i].ClearSelectables();
            }
            Tabs[i].colors = i == index ? ColorBlocks[1] : ColorBlocks[0];
        }
    }

    void InitWithGameData()
    {
        TailorPage.Initialize();
        init = true;
    }

    void Update()
    {
    }
}
