/*
 * Lists the buildings a character can move into and lets the player rename each one, move the
 * character in, or swap it with a current occupant. Initialize stores the character, clears the
 * content area and creates one UpgradePanel per GameData building whose HouseType matches the
 * character's animal type info. UpdatePanel then fills each panel and wires its buttons to a
 * closure over that panel's building entity. Building names and occupant lists live in
 * GameData.Instance.BuildingInfos, which these handlers read and change directly, and closing goes
 * through GameData.CloseBuildingChooser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using SocialSimulator;
using SocialSimulator.Data;

using TMPro;

using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BuildingChooser : MonoBehaviour
{
    public UnityEngine.UI.Button[] CloseButtons;

    public GameObject PanelPrefab;
    public Transform Content;

    public Sprite ItemBackplateEnabled;
    public Sprite ItemBackplateDisabled;

    public ScrollRect ScrollRect;

    /// <summary>
    /// Rebuilt from scratch on every Initialize call, holding one entry per panel currently under
    /// Content.
    /// </summary>
    public List<UpgradePanelData> Panels;

    public Sprite GreenButton;
    public Sprite NormalButton;
    public Sprite DemolishButton;
    public Sprite DisabledButton;

    public Color TextEnabled;
    public Color TextDisabled;
    public Color TextNotEnough;

    private bool _construction;

    /// <summary>
    /// The character being rehoused; every panel's action handler reads it when clicked, so it must
    /// be set by Initialize first.
    /// </summary>
    private Character _character;

    void Start()
    {
        foreach (var closeButton in CloseButtons)
        {
            // Every close button routes to GameData, which owns opening and closing this chooser.
            closeButton.onClick.AddListener(GameData.Instance.CloseBuildingChooser);
        }
    }

    public void Initialize(Character c)
    {
        _character = c;

        var info = GameData.Instance.AnimalTypeToInfo[c.Type];
        
        // True when any entity in the current simulation carries the "Construction" tag.
        _construction = GameData.Instance.CurrentSimulation.EntitiesByEntityState.Any(kvp2 => kvp2.Key.Base.Tags.Contains("Construction"));
        
        Panels = new List<UpgradePanelData>();
        
        // Old panels are destroyed before new ones are made, so calling Initialize again does not
        // stack duplicates.
        foreach (Transform child in Content)
        {
            GameObject.Destroy(child.gameObject);
        }
        
        foreach (var kvp in GameData.Instance.BuildingInfos)
        {
            var entityState = kvp.Key.EntityState;
            var base2 = entityState.Base;
            // Buildings with no "HouseType" value are skipped; int.Parse throws if the value is
            // not a number.
            if (!base2.Values.ContainsKey("HouseType"))
                continue;

            var houseType = int.Parse(base2.Values["HouseType"]);
            // For example, an animal whose info has HouseType 1 is only offered buildings whose
            // HouseType value is "1".
            if (info.HouseType != houseType)
                continue;

            var panel =
                Instantiate(PanelPrefab, Content).GetComponent<UpgradePanel>();
            var pd = new UpgradePanelData()
            {
                CurrentIndex = 0,
                Entity = kvp.Key,
                Panel = panel
            };
            Panels.Add(pd);
            UpdatePanel(pd);
        }
    }

    void UpdatePanel(UpgradePanelData panelAndData)
    {
        GameData.Instance.GetAvailableHouseSpots();

        var buildingPanel = panelAndData.Panel;

        var blueprintId = long.Parse(panelAndData.Entity.EntityState.Base.Values["BaseItemId"]);

        var ba = BaseItem.AllItemsById[blueprintId];
        
        // Listeners are cleared first so that refilling an existing panel does not attach a second
        // copy of each handler.
        panelAndData.Panel.MoveButton.onClick.RemoveAllListeners();
        panelAndData.Panel.LeftButton.onClick.RemoveAllListeners();
        panelAndData.Panel.ActionButton.onClick.RemoveAllListeners();
        panelAndData.Panel.RenameButton.onClick.RemoveAllListeners();
        panelAndData.Panel.RightButton.onClick.RemoveAllListeners();
        panelAndData.Panel.TitleInput.onValueChanged.RemoveAllListeners();
        panelAndData.Panel.TitleInput.onEndEdit.RemoveAllListeners();

        buildingPanel.PeopleBackplate.SetActive(false);
        buildingPanel.TimeBackplate.SetActive(false);

        buildingPanel.RenameButton.onClick.AddListener(() =>
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            EventSystem.current.SetSelectedGameObject(buildingPanel.TitleInput.gameObject);
            buildingPanel.TitleInput.ActivateInputField();
        });

        // A name flagged as a string id is resolved through the localization table; otherwise it
        // is shown as typed.
        buildingPanel.TitleInput.text = GameData.Instance.BuildingInfos[panelAndData.Entity].IsStringId
            ? GameData.GetLocalizedString(GameData.Instance.BuildingInfos[panelAndData.Entity].Name,
                GameData.Instance.BuildingInfos[panelAndData.Entity].StringTable)
            : GameData.Instance.BuildingInfos[panelAndData.Entity].Name;

        buildingPanel.TitleInput.interactable = true;
        // Each non-empty edit is written back at once and marks the name as plain text, so it is
        // no longer localized.
        buildingPanel.TitleInput.onValueChanged.AddListener((value) =>
        {
            if (!string.IsNullOrEmpty(value))
            {
                GameData.Instance.BuildingInfos[panelAndData.Entity].Name = value;
                GameData.Instance.BuildingInfos[panelAndData.Entity].IsStringId = false;
            }
        });

        // Catches the final text, including an empty one, which the value-changed handler above
        // skips.
        buildingPanel.TitleInput.onEndEdit.AddListener((value) =>
        {
            if (GameData.Instance.BuildingInfos[panelAndData.Entity].Name != buildingPanel.TitleInput.text)
            {
                GameData.Instance.BuildingInfos[panelAndData.Entity].Name = buildingPanel.TitleInput.text;
                GameData.Instance.BuildingInfos[panelAndData.Entity].IsStringId = false;
            }
        });
        buildingPanel.RightButton.gameObject.SetActive(false);
        buildingPanel.LeftButton.gameObject.SetActive(false);

        // Resets every item slot to blank and disabled, since this chooser shows no item costs.
        for (var i = 0; i < buildingPanel.ItemPanels.Length; i++)
        {
            buildingPanel.ItemPanels[i].AmountText.text = string.Empty;
            buildingPanel.ItemPanels[i].BackImage.enabled = false;
            buildingPanel.ItemPanels[i].FrontImage.enabled = false;
            buildingPanel.ItemPanels[i].Image.enabled = false;
            buildingPanel.ItemPanels[i].BackplateImage.sprite = ItemBackplateDisabled;
            buildingPanel.ItemPanels[i].ItemText.text = string.Empty;
        }

        buildingPanel.CoinBackplate.SetActive(false);

        // Buildings tagged "NoDemolish" get no action button at all, so the character cannot be
        // moved into them from here.
        if (panelAndData.Entity.EntityState.Base.Tags.Contains("NoDemolish"))
        {
            buildingPanel.ActionButton.gameObject.SetActive(false);
        }
        else
        {
            buildingPanel.ActionButton.gameObject.SetActive(true);
            // The label shows "Cancel Button" when the character already lives in this building
            // and "Transfer" otherwise.
            if (GameData.Instance.BuildingInfos.ContainsKey(panelAndData.Entity) && GameData.Instance.BuildingInfos[panelAndData.Entity].Animals != null &&
                GameData.Instance.BuildingInfos[panelAndData.Entity].Animals
                    .Contains(_character))
            {
                buildingPanel.ActionButtonText.color = TextEnabled;
                buildingPanel.ActionButton.image.sprite =
                    NormalButton;
                buildingPanel.ActionButtonText.text = GameData.GetLocalizedUIString("Cancel Button");
            }
            else
            {
                buildingPanel.ActionButtonText.color = TextEnabled;
                buildingPanel.ActionButton.image.sprite =
                    NormalButton;
                buildingPanel.ActionButtonText.text = GameData.GetLocalizedUIString("Transfer");
            }

            buildingPanel.ActionButton.enabled = false;
            buildingPanel.ActionButton.enabled = true;
            // The entity is copied into a local so the click handler captures this panel's
            // building.
            var entity = panelAndData.Entity;
            buildingPanel.ActionButton.onClick.AddListener(() =>
            {
                if (GameData.Instance.BuildingInfos[entity].Animals == null)
                {
                    GameData.Instance.BuildingInfos[entity].Animals = new List<Character>();
                }
                
                // Clicking on the character's current building only closes the chooser.
                if (GameData.Instance.BuildingInfos[entity].Animals.Contains(_character))
                {
                    GameData.Instance.CloseBuildingChooser();
                    return;
                }
                
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
                // Null entries are not counted as occupants; with "HouseSpots" = "4" and three
                // non-null animals, 3 < 4, so the character moves straight in.
                if (GameData.Instance.BuildingInfos[entity].Animals.Count(value => value != null) <
                    int.Parse(entity.EntityState.Base.Values["HouseSpots"]))
                {
                    GameData.Instance.MoveAnimal(_character, entity);
                    GameData.Instance.CloseBuildingChooser();
                }
                else
                {
                    // When full, the player picks an occupant from this building's list;
                    // cancelling (null) leaves everything unchanged and the chooser open.
                    GameData.Instance.OpenAnimalChooser((swapAnimal) =>
                    {
                        if (swapAnimal != null)
                        {
                            // The chosen occupant's spot is removed first, the character is moved
                            // into this building, and the occupant is then moved to the key
                            // returned by RemoveAnimalSpot.
                            var removed = GameData.Instance.RemoveAnimalSpot(swapAnimal);
                            GameData.Instance.MoveAnimal(_character, entity);
                            GameData.Instance.MoveAnimal(swapAnimal, removed.Value.Key);
                            GameData.Instance.CloseBuildingChooser();
                        }
                    }, GameData.Instance.BuildingInfos[entity].Animals);
                }
            });
        }

        // A missing or invalid "Image" path hides the preview instead of leaving a stale sprite.
        if (ba.Values.ContainsKey("Image") && SpriteReferences.ValidPath(ba.Values["Image"]))
        {
            buildingPanel.PreviewImage.enabled = true;
            var result = SpriteReferences.Load(ba.Values["Image"]);
            if (result != null)
            {
                if (result.Item2 != null)
                {
                    var handle = result.Item2.Value;
                    if (handle.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
                    {
                        buildingPanel.PreviewImage.sprite = handle.Result;
                        // The handle is stored on the panel so it can be released later; a failed
                        // handle is released here.
                        buildingPanel.SpriteHandles.Add(handle);
                    }
                    else
                        UnityEngine.AddressableAssets.Addressables.Release(result.Item2.Value);
                }
                else
                    buildingPanel.PreviewImage.sprite = result.Item1;
            }
        }
        else
        {
            buildingPanel.PreviewImage.enabled = false;
        }

        buildingPanel.Description.text =
            ba.Values.ContainsKey("Description") ? ba.GetDescription() : string.Empty;
        
        buildingPanel.MoveButton.gameObject.SetActive(false);
        
        var shouldBeEnabled = false;
        if (panelAndData.Entity.EntityState.Base.Values.ContainsKey("HouseType"))
        {
            int amount = int.Parse(panelAndData.Entity.EntityState.Base.Values["HouseType"]);
            // HouseType 2 gets no occupant line, and neither do buildings with no HouseType, so
            // shouldBeEnabled stays false and the status text is hidden.
            if (amount != 2)
            {
                if (GameData.Instance.BuildingInfos[panelAndData.Entity].Animals == null)
                {
                    GameData.Instance.BuildingInfos[panelAndData.Entity].Animals = new List<Character>();
                }
                
                buildingPanel.StatusText.gameObject.SetActive(true);
                // For example, two non-null occupants and "HouseSpots" = "5" fill the localized
                // format with 2 and "5".
                buildingPanel.StatusText.text = string.Format(
                    GameData.GetLocalizedUIString("Building - Occupants"),
                    GameData.Instance.BuildingInfos[panelAndData.Entity].Animals == null ? 0 : GameData.Instance.BuildingInfos[panelAndData.Entity].Animals.Count(a => a != null),
                    panelAndData.Entity.EntityState.Base.Values["HouseSpots"]);
                shouldBeEnabled = true;
            }
        }

        if (!shouldBeEnabled)
        {
            buildingPanel.StatusText.gameObject.SetActive(false);
        }
    }

    void Update()
    {
    }
}
