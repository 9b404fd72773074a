/*
 * Lists every building or construction site in `GameData.Instance.BuildingInfos` as a horizontally
 * scrolling panel, from which the player can rename, move, demolish or upgrade it. `OnEnable`
 * rebuilds all panels, and `UpdatePanel` fills one panel in one of three modes: a read-only
 * construction site, the building itself (`CurrentIndex` 0), or a preview of upgrade blueprint
 * `CurrentIndex - 1`. Blueprints are cached per base entity in `Upgrades`. An upgrade spends
 * ingredients through `RemoveItems` and swaps the building out with `RemovePlotEntity` before
 * placing the new one. Every refresh re-registers the panel's buttons in `Parent.Menu` and rewires
 * explicit gamepad navigation to the neighbouring panels, and `Update` scrolls the selected panel
 * into view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.Localization.Settings;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

/// <summary>
/// Unity component whose public fields are set in the inspector, except `Upgrades` and `Panels`,
/// which are filled at runtime.
/// </summary>
public class UpgradesTab : MonoBehaviour
{
	/// <summary>
	/// Copied once under `Content` for each listed building; `OnEnable` takes an `UpgradePanel`
	/// component from the root of each copy.
	/// </summary>
	public GameObject PanelPrefab;

	public Transform Content;

	/// <summary>
	/// Backplate for ingredient slots the previewed blueprint uses; `ItemBackplateDisabled` marks
	/// empty slots.
	/// </summary>
	public Sprite ItemBackplateEnabled;

	public Sprite ItemBackplateDisabled;

	public ScrollRect ScrollRect;

	/// <summary>
	/// Blueprints that upgrade each base entity type, so buildings of the same type share one list.
	/// List entry i is shown when a panel's `CurrentIndex` is i + 1. It is filled lazily by
	/// `UpdatePanel` and survives re-enabling, because `OnEnable` only creates it when it is null.
	/// </summary>
	public Dictionary<BaseEntity, List<Blueprint>> Upgrades;

	/// <summary>
	/// Replaced on every `OnEnable`; its order follows the enumeration of `BuildingInfos` and
	/// decides which panels are left and right neighbours for navigation.
	/// </summary>
	public List<UpgradePanelData> Panels;

	public Sprite GreenButton;

	public Sprite NormalButton;

	public Sprite DemolishButton;

	public Sprite DisabledButton;

	/// <summary>
	/// `TextEnabled` is for normal text, `TextDisabled` for a non-interactable action button, and
	/// `TextNotEnough` for ingredient or coin amounts the player cannot cover.
	/// </summary>
	public Color TextEnabled;

	public Color TextDisabled;

	public Color TextNotEnough;

	/// <summary>
	/// Supplies the shared `Menu` list of selectables, the tab buttons used as the upward
	/// navigation target, and `SetDownSelectable`.
	/// </summary>
	public TabbedMenu Parent;

	/// <summary>
	/// True while any entity in the simulation carries the Construction tag. It is set on enable
	/// and also right after an upgrade is placed through `PlaceBuilding`. While it is true, every
	/// preview panel's upgrade button stays non-interactable.
	/// </summary>
	private bool _construction;

	private void Start()
	{
	}

	private void OnEnable()
	{
		// Scans the keys of `EntitiesByEntityState`, so a single construction site anywhere blocks
		// all upgrades.
		_construction = GameData.Instance.CurrentSimulation.EntitiesByEntityState.Any((KeyValuePair<EntityState, List<Entity>> kvp) => kvp.Key.Base.Tags.Contains("Construction"));
		// Keeping an existing cache means the blueprint scan in `UpdatePanel` runs only once per
		// base entity type for this component's lifetime.
		if (Upgrades == null)
		{
			Upgrades = new Dictionary<BaseEntity, List<Blueprint>>();
		}
		// Old panel objects are destroyed and a fresh list is built, so nothing from the previous
		// enable is reused; their menu entries were already removed in `OnDisable`.
		Panels = new List<UpgradePanelData>();
		foreach (Transform child in Content)
		{
			UnityEngine.Object.Destroy(child.gameObject);
		}
		foreach (KeyValuePair<Entity, BuildingInfo> buildingInfo in GameData.Instance.BuildingInfos)
		{
			// Each building entity names its item through the BaseItemId value. Only entities
			// whose item has the Building or Construction tag get a panel; others in
			// `BuildingInfos` are skipped.
			BaseItem baseItem = BaseItem.AllItemsById[long.Parse(buildingInfo.Key.EntityState.Base.Values["BaseItemId"])];
			if (baseItem.Tags.Contains("Building") || baseItem.Tags.Contains("Construction"))
			{
				// The new panel is added to `Panels` before `UpdatePanel` runs, because
				// `UpdatePanel` finds its neighbours through `Panels.IndexOf`.
				UpgradePanel panel = UnityEngine.Object.Instantiate(PanelPrefab, Content).GetComponent<UpgradePanel>();
				UpgradePanelData upgradePanelData = new UpgradePanelData
				{
					CurrentIndex = 0,
					Entity = buildingInfo.Key,
					Panel = panel
				};
				Panels.Add(upgradePanelData);
				// At this point the panels to the right do not exist yet. When the next panel is
				// added, its `UpdatePanel` call also refreshes the navigation of the panel before
				// it, which links that panel's right side.
				UpdatePanel(upgradePanelData);
			}
		}
	}

	private void OnDisable()
	{
		// Takes each panel's buttons and title field out of the parent's selectable list, so a
		// hidden tab leaves no focus targets behind.
		foreach (UpgradePanelData panel in Panels)
		{
			RemoveSelectables(panel.Panel);
		}
	}

	/// <summary>
	/// Used after demolishing or placing an upgrade, because house spots, owned items and
	/// `_construction` also decide what the other panels show.
	/// </summary>
	private void UpdateAllPanels()
	{
		foreach (UpgradePanelData panel in Panels)
		{
			UpdatePanel(panel);
		}
	}

	/// <summary>
	/// Rebuilds one panel from scratch on every call, whether from `OnEnable`, an arrow click or a
	/// refresh. All listeners are cleared first and only those of the current mode are added back.
	/// `updateNavigation` controls whether this panel's and its neighbours' explicit navigation is
	/// rewired.
	/// </summary>
	private void UpdatePanel(UpgradePanelData panelAndData, bool updateNavigation = true)
	{
		// Records whether focus was inside this panel before the rebuild; the end of the method
		// uses this to move focus to a button that is still visible.
		bool selectionInPanel = ((!(EventSystem.current.currentSelectedGameObject != null)) ? false : EventSystem.current.currentSelectedGameObject.transform.IsChildOf(panelAndData.Panel.gameObject.transform));
		// Available house spots keyed by house type; used below to decide whether Demolish is
		// allowed.
		Dictionary<int, int> availableHouseSpots = GameData.Instance.GetAvailableHouseSpots();
		// Builds the cached blueprint list for this base entity the first time one of its panels
		// is shown.
		if (!Upgrades.ContainsKey(panelAndData.Entity.EntityState.Base))
		{
			Upgrades[panelAndData.Entity.EntityState.Base] = new List<Blueprint>();
			foreach (Blueprint candidate in Blueprint.All)
			{
				bool upgradesThisBuilding = false;
				// Only the first Building-tagged ingredient of a blueprint counts. If that
				// ingredient's EntityId equals this base entity's id, the blueprint is an upgrade;
				// otherwise the scan stops. Example: a panel with base id 12 takes a blueprint
				// whose building ingredient has EntityId 12 and skips one with EntityId 15.
				// Blueprints with no building ingredient are never taken.
				foreach (Tuple<long, int> ingredient in candidate.IngredientIdAndAmounts)
				{
					if (BaseItem.AllItemsById[ingredient.Item1].Tags.Contains("Building"))
					{
						if (long.Parse(BaseItem.AllItemsById[ingredient.Item1].Values["EntityId"]) != panelAndData.Entity.EntityState.Base.Id)
						{
							break;
						}
						upgradesThisBuilding = true;
						break;
					}
				}
				if (upgradesThisBuilding)
				{
					Upgrades[panelAndData.Entity.EntityState.Base].Add(candidate);
				}
			}
		}
		UpgradePanel buildingPanel = panelAndData.Panel;
		BaseItem baseItem = BaseItem.AllItemsById[long.Parse(panelAndData.Entity.EntityState.Base.Values["BaseItemId"])];
		// Listeners must be removed before the mode branches add new ones; otherwise each refresh
		// would stack another handler and one click would, for example, move `CurrentIndex`
		// several steps.
		panelAndData.Panel.MoveButton.onClick.RemoveAllListeners();
		panelAndData.Panel.LeftButton.onClick.RemoveAllListeners();
		panelAndData.Panel.ActionButton.onClick.RemoveAllListeners();
		panelAndData.Panel.RenameButton.onClick.RemoveAllListeners();
		panelAndData.Panel.RightButton.onClick.RemoveAllListeners();
		panelAndData.Panel.TitleInput.onValueChanged.RemoveAllListeners();
		panelAndData.Panel.TitleInput.onEndEdit.RemoveAllListeners();
		// Buildings with a HouseScene value show a people count. While previewing, it comes from
		// the previewed building's base entity, or from the base entity whose id is 1000 higher
		// when one exists. When that base has no MaxPeople value, the player house's MaxPeople is
		// shown instead.
		if (panelAndData.Entity.EntityState.Base.Values.ContainsKey("HouseScene"))
		{
			panelAndData.Panel.PeopleBackplate.SetActive(true);
			if (panelAndData.CurrentIndex > 0)
			{
				Blueprint previewBlueprint = Upgrades[panelAndData.Entity.EntityState.Base][panelAndData.CurrentIndex - 1];
				BaseItem previewItem = BaseItem.AllItemsById[previewBlueprint.ProductId];
				BaseEntity previewBase = BaseEntity.BaseEntityById[long.Parse(previewItem.Values["EntityId"])];
				BaseEntity houseBase = (BaseEntity.BaseEntityById.ContainsKey(previewBase.Id + 1000) ? BaseEntity.BaseEntityById[previewBase.Id + 1000] : previewBase);
				if (houseBase.Values.ContainsKey("MaxPeople"))
				{
					panelAndData.Panel.PeopleAmount.text = "+" + houseBase.Values["MaxPeople"];
				}
				else
				{
					panelAndData.Panel.PeopleAmount.text = $"+{GameData.Instance.PlayerHouse.MaxPeople}";
				}
			}
			else if (panelAndData.Entity.EntityState.Base.Values.ContainsKey("MaxPeople"))
			{
				panelAndData.Panel.PeopleAmount.text = "+" + panelAndData.Entity.EntityState.Base.Values["MaxPeople"];
			}
			else
			{
				panelAndData.Panel.PeopleAmount.text = $"+{GameData.Instance.PlayerHouse.MaxPeople}";
			}
		}
		else
		{
			panelAndData.Panel.PeopleBackplate.SetActive(false);
		}
		// Construction sites are read-only: no rename, no arrows, no move or action button, and
		// empty ingredient slots. Only the remaining days, the preview image and the description
		// are shown.
		if (panelAndData.Entity.EntityState.Base.Tags.Contains("Construction"))
		{
			buildingPanel.RenameButton.gameObject.SetActive(false);
			buildingPanel.TitleInput.text = (GameData.Instance.BuildingInfos[panelAndData.Entity].IsStringId ? GameData.GetLocalizedString(GameData.Instance.BuildingInfos[panelAndData.Entity].Name, GameData.Instance.BuildingInfos[panelAndData.Entity].StringTable) : GameData.Instance.BuildingInfos[panelAndData.Entity].Name);
			buildingPanel.TitleInput.interactable = false;
			buildingPanel.ActionButton.gameObject.SetActive(false);
			buildingPanel.MoveButton.gameObject.SetActive(false);
			buildingPanel.RightButton.gameObject.SetActive(false);
			buildingPanel.LeftButton.gameObject.SetActive(false);
			for (int i = 0; i < buildingPanel.ItemPanels.Length; i++)
			{
				buildingPanel.ItemPanels[i].AmountText.text = string.Empty;
				buildingPanel.ItemPanels[i].BackImage.enabled = false;
				buildingPanel.ItemPanels[i].FrontImage.enabled = false;
				buildingPanel.ItemPanels[i].Image.enabled = false;
				buildingPanel.ItemPanels[i].BackplateImage.sprite = ItemBackplateDisabled;
				buildingPanel.ItemPanels[i].ItemText.text = string.Empty;
			}
			buildingPanel.CoinBackplate.SetActive(false);
			buildingPanel.TimeBackplate.SetActive(true);
			long daysToMake = panelAndData.Entity.EntityState.Status["DaysToMake"];
			// Example: a DaysToMake status of 3 shows "3 Days", and 1 shows "1 Day"; anything not
			// above 1, including 0, uses the singular form.
			buildingPanel.TimeText.text = ((daysToMake > 1) ? $"{daysToMake} Days" : $"{daysToMake} Day");
			if (baseItem.Values.ContainsKey("Image") && SpriteReferences.ValidPath(baseItem.Values["Image"]))
			{
				buildingPanel.PreviewImage.enabled = true;
				// `Load` either returns a ready sprite in `Item1` or an Addressables handle in
				// `Item2`. A succeeded handle's result is shown and the handle is kept in the
				// panel's `SpriteHandles`. A handle in any other state is released at once. If
				// `Load` returns null, the image stays enabled with whatever sprite it had. The
				// same pattern is used for the other preview and ingredient images below.
				Tuple<Sprite, AsyncOperationHandle<Sprite>?> loadedPreview = SpriteReferences.Load(baseItem.Values["Image"]);
				if (loadedPreview != null)
				{
					if (loadedPreview.Item2.HasValue)
					{
						if (loadedPreview.Item2.Value.Status == AsyncOperationStatus.Succeeded)
						{
							buildingPanel.PreviewImage.sprite = loadedPreview.Item2.Value.Result;
							buildingPanel.SpriteHandles.Add(loadedPreview.Item2.Value);
						}
						else
						{
							Addressables.Release(loadedPreview.Item2.Value);
						}
					}
					else
					{
						buildingPanel.PreviewImage.sprite = loadedPreview.Item1;
					}
				}
			}
			else
			{
				buildingPanel.PreviewImage.enabled = false;
			}
			buildingPanel.Description.text = (baseItem.Values.ContainsKey("Description") ? baseItem.GetDescription() : string.Empty);
		}
		else if (panelAndData.CurrentIndex == 0)
		{
			buildingPanel.TimeBackplate.SetActive(false);
			buildingPanel.RenameButton.gameObject.SetActive(true);
			// Rename only moves focus into the title field and starts text input; the name is
			// saved by the field's own listeners below.
			buildingPanel.RenameButton.onClick.AddListener(delegate
			{
				SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
				EventSystem.current.SetSelectedGameObject(buildingPanel.TitleInput.gameObject);
				buildingPanel.TitleInput.ActivateInputField();
			});
			buildingPanel.TitleInput.text = (GameData.Instance.BuildingInfos[panelAndData.Entity].IsStringId ? GameData.GetLocalizedString(GameData.Instance.BuildingInfos[panelAndData.Entity].Name, GameData.Instance.BuildingInfos[panelAndData.Entity].StringTable) : GameData.Instance.BuildingInfos[panelAndData.Entity].Name);
			buildingPanel.TitleInput.interactable = true;
			// Every non-empty edit is written to the building's stored name and `IsStringId` is
			// cleared, so from then on the name is shown as typed rather than looked up as a
			// localization key. Empty text is ignored here.
			buildingPanel.TitleInput.onValueChanged.AddListener(delegate(string value)
			{
				if (!string.IsNullOrEmpty(value))
				{
					GameData.Instance.BuildingInfos[panelAndData.Entity].Name = value;
					GameData.Instance.BuildingInfos[panelAndData.Entity].IsStringId = false;
				}
			});
			// Commits the final text when editing ends, including an empty string that the
			// value-changed listener skipped.
			buildingPanel.TitleInput.onEndEdit.AddListener(delegate(string value)
			{
				if (GameData.Instance.BuildingInfos[panelAndData.Entity].Name != buildingPanel.TitleInput.text)
				{
					GameData.Instance.BuildingInfos[panelAndData.Entity].Name = buildingPanel.TitleInput.text;
					GameData.Instance.BuildingInfos[panelAndData.Entity].IsStringId = false;
				}
			});
			// Pressing right moves to `CurrentIndex` 1, the first cached blueprint, so the arrow
			// only appears when that list has entries.
			if (Upgrades[panelAndData.Entity.EntityState.Base].Count > 0)
			{
				buildingPanel.RightButton.gameObject.SetActive(true);
				buildingPanel.RightButton.onClick.AddListener(delegate
				{
					SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
					panelAndData.CurrentIndex++;
					UpdatePanel(panelAndData);
				});
			}
			else
			{
				buildingPanel.RightButton.gameObject.SetActive(false);
			}
			buildingPanel.LeftButton.gameObject.SetActive(false);
			for (int i = 0; i < buildingPanel.ItemPanels.Length; i++)
			{
				buildingPanel.ItemPanels[i].AmountText.text = string.Empty;
				buildingPanel.ItemPanels[i].BackImage.enabled = false;
				buildingPanel.ItemPanels[i].FrontImage.enabled = false;
				buildingPanel.ItemPanels[i].Image.enabled = false;
				buildingPanel.ItemPanels[i].BackplateImage.sprite = ItemBackplateDisabled;
				buildingPanel.ItemPanels[i].ItemText.text = string.Empty;
			}
			buildingPanel.CoinBackplate.SetActive(false);
			if (panelAndData.Entity.EntityState.Base.Tags.Contains("NoDemolish"))
			{
				buildingPanel.ActionButton.gameObject.SetActive(false);
			}
			else
			{
				buildingPanel.ActionButton.gameObject.SetActive(true);
				buildingPanel.ActionButton.image.sprite = DemolishButton;
				buildingPanel.ActionButtonText.text = GameData.GetLocalizedUIString("Building - Demolish");
				// Demolish is greyed out when the building has a HouseType and the available spots
				// for that type are fewer than its HouseSpots value. Example: 2 available against
				// HouseSpots 3 disables it; 3 against 3 leaves it enabled. The lookup expects a
				// `HouseSpots` entry for every house type a building carries.
				if (panelAndData.Entity.EntityState.Base.Values.ContainsKey("HouseType") && availableHouseSpots[int.Parse(panelAndData.Entity.EntityState.Base.Values["HouseType"])] < int.Parse(panelAndData.Entity.EntityState.Base.Values["HouseSpots"]))
				{
					buildingPanel.ActionButton.interactable = false;
					buildingPanel.ActionButtonText.color = TextDisabled;
				}
				else
				{
					buildingPanel.ActionButton.interactable = true;
					buildingPanel.ActionButtonText.color = TextEnabled;
				}
				// Turning `enabled` off and on makes the `Selectable` run its disable and enable
				// handlers, which reapplies its visual state for the new `interactable` value.
				buildingPanel.ActionButton.enabled = false;
				buildingPanel.ActionButton.enabled = true;
				// The entity is copied to a local, and the confirmation callback compares plots
				// against that copy.
				Entity panelEntity = panelAndData.Entity;
				buildingPanel.ActionButton.onClick.AddListener(delegate
				{
					SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
					// The confirmation text is the localized alert with the panel's current title
					// inserted.
					GameData.Instance.OpenYesNoDialog($"{string.Format(GameData.GetLocalizedUIString("Demolish Alert"), buildingPanel.TitleInput.text)}", delegate(bool yes, bool cancel)
				{
					if (yes)
					{
						// Looks for the plot owned by this building. Its object cells (except the
						// plot's default filler entity), its floor cells and its walls are
						// gathered without duplicates, since one object can fill several cells.
						Plot plot = null;
						foreach (Plot candidatePlot in GameData.Instance.CurrentSimulation.Plots)
						{
							if (candidatePlot.ParentEntity == panelEntity)
							{
								plot = candidatePlot;
								break;
							}
						}
						if (plot != null)
						{
							List<Entity> contents = new List<Entity>();
							for (int j = 0; j < plot.Entities.Length; j++)
							{
								if (plot.Entities[j] == null)
								{
									continue;
								}
								for (int k = 0; k < plot.Entities[j].Length; k++)
								{
									if (plot.Entities[j][k] != null && plot.Entities[j][k].EntityState.Base.Id != plot.Base.DefaultEntity && !contents.Contains(plot.Entities[j][k]))
									{
										contents.Add(plot.Entities[j][k]);
									}
									if (plot.Floor[j][k] != null && !contents.Contains(plot.Floor[j][k]))
									{
										contents.Add(plot.Floor[j][k]);
									}
								}
							}
							if (plot.Walls != null)
							{
								for (int l = 0; l < plot.Walls.Length; l++)
								{
									if (plot.Walls[l] != null && !contents.Contains(plot.Walls[l]))
									{
										contents.Add(plot.Walls[l]);
									}
								}
							}
							// Only Removable contents are given back. Each one returns its own
							// item, every inventory stack it holds, and one item for each status
							// whose key starts with Surface and whose value is a known item id.
							foreach (Entity removed in contents)
							{
								BaseEntity removedBase = removed.EntityState.Base;
								if (!removedBase.Tags.Contains("Removable"))
								{
									continue;
								}
								Entity chest = GameData.Instance.FindChest();
								StaticItem droppedItem = new StaticItem(BaseItem.AllItemsById[long.Parse(removedBase.Values["BaseItemId"])], null);
								// Items go into the chest found by `FindChest` unless there is
								// none, or the chest is itself the entity being returned. In that
								// case they are dropped at the first destination of the Section_02
								// scene.
								if (chest == null || removed == chest)
								{
									GameData.Instance.CreateDrop(new List<Tuple<StaticItem, int>>
									{
										new Tuple<StaticItem, int>(droppedItem, 1)
									}, GameData.Instance._atlas.DestinationsBySceneAndName["Section_02"].First().Value.Position, "Section_02");
									if (removed.EntityState.Inventory != null)
									{
										foreach (KeyValuePair<int, IReadOnlyList<Tuple<StaticItem, int>>> slot in removed.EntityState.Inventory)
										{
											foreach (Tuple<StaticItem, int> stack in slot.Value)
											{
												GameData.Instance.CreateDrop(new List<Tuple<StaticItem, int>>
												{
													new Tuple<StaticItem, int>(stack.Item1, stack.Item2)
												}, GameData.Instance._atlas.DestinationsBySceneAndName["Section_02"].First().Value.Position, "Section_02");
											}
										}
									}
									if (removed.EntityState.Status != null)
									{
										foreach (KeyValuePair<string, long> status in removed.EntityState.Status)
										{
											if (status.Key.StartsWith("Surface") && BaseItem.AllItemsById.ContainsKey(status.Value))
											{
												GameData.Instance.CreateDrop(new List<Tuple<StaticItem, int>>
												{
													new Tuple<StaticItem, int>(new StaticItem(BaseItem.AllItemsById[status.Value]), 1)
												}, GameData.Instance._atlas.DestinationsBySceneAndName["Section_02"].First().Value.Position, "Section_02");
											}
										}
									}
								}
								else
								{
									GameData.Instance.AddToChest(chest, droppedItem, 1);
									if (removed.EntityState.Inventory != null)
									{
										foreach (KeyValuePair<int, IReadOnlyList<Tuple<StaticItem, int>>> slot in removed.EntityState.Inventory)
										{
											foreach (Tuple<StaticItem, int> stack in slot.Value)
											{
												GameData.Instance.AddToChest(chest, stack.Item1, stack.Item2);
											}
										}
									}
									// An entity without status has nothing more to return, so the
									// loop moves to the next one.
									if (removed.EntityState.Status == null)
									{
										continue;
									}
									foreach (KeyValuePair<string, long> status in removed.EntityState.Status)
									{
										if (status.Key.StartsWith("Surface") && BaseItem.AllItemsById.ContainsKey(status.Value))
										{
											GameData.Instance.AddToChest(chest, new StaticItem(BaseItem.AllItemsById[status.Value]), 1);
										}
									}
								}
							}
						}
						// After the refund, the building is swapped for default cells on its
						// spawner plot, its panel is dropped and destroyed, and its animals are
						// moved through `MoveAnimals`. All remaining panels are then refreshed so
						// counts and navigation reflect the removal.
						RemovePlotEntity(panelAndData.Entity);
						Panels.Remove(panelAndData);
						UnityEngine.Object.Destroy(panelAndData.Panel.gameObject);
						GameData.Instance.MoveAnimals(panelAndData.Entity);
						UpdateAllPanels();
					}
				});
				});
			}
			if (baseItem.Values.ContainsKey("Image") && SpriteReferences.ValidPath(baseItem.Values["Image"]))
			{
				buildingPanel.PreviewImage.enabled = true;
				Tuple<Sprite, AsyncOperationHandle<Sprite>?> loadedPreview = SpriteReferences.Load(baseItem.Values["Image"]);
				if (loadedPreview != null)
				{
					if (loadedPreview.Item2.HasValue)
					{
						if (loadedPreview.Item2.Value.Status == AsyncOperationStatus.Succeeded)
						{
							buildingPanel.PreviewImage.sprite = loadedPreview.Item2.Value.Result;
							buildingPanel.SpriteHandles.Add(loadedPreview.Item2.Value);
						}
						else
						{
							Addressables.Release(loadedPreview.Item2.Value);
						}
					}
					else
					{
						buildingPanel.PreviewImage.sprite = loadedPreview.Item1;
					}
				}
			}
			else
			{
				buildingPanel.PreviewImage.enabled = false;
			}
			buildingPanel.Description.text = (baseItem.Values.ContainsKey("Description") ? baseItem.GetDescription() : string.Empty);
			// Moving works by removing the building and placing its CompleteItemId item wherever
			// the player chooses. Everything needed to restore or transfer the building is
			// captured before `RemovePlotEntity` runs. The tab and scroll position are stored in
			// `GameData` for after placement.
			buildingPanel.MoveButton.gameObject.SetActive(true);
			buildingPanel.MoveButton.onClick.AddListener(delegate
			{
				SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
				GameData.Instance.OpenAfterPlacedTab = 1;
				GameData.Instance.OpenAfterPlacedScroll = ScrollRect.horizontalScrollbar.value;
				Plot plot = panelAndData.Entity.EntityState.Plot;
				long originalId = panelAndData.Entity.UId;
				// The building's grid cell on its plot, kept so it can be put back if placement
				// yields nothing.
				Dim2 originalCoordinates = plot.GetDimensionFromId(originalId);
				BaseEntity originalEntityBase = panelAndData.Entity.EntityState.Base;
				List<Character> oldAnimals = GameData.Instance.BuildingInfos[panelAndData.Entity].Animals;
				RemovePlotEntity(panelAndData.Entity);
				// `ToDictionary` makes an independent copy of the status, so later changes to the
				// old entity do not affect what is restored.
				Dictionary<string, long> oldStatus = panelAndData.Entity.EntityState.Status.ToDictionary((KeyValuePair<string, long> kvp) => kvp.Key, (KeyValuePair<string, long> kvp) => kvp.Value);
				// -1 means no scene entity with a non-empty inventory was found; the fallback
				// transfer near the end of the callback only runs when an id was recorded.
				long oldId = -1L;
				SocialSimulator.Data.IReadOnlyDictionary<int, IReadOnlyList<Tuple<StaticItem, int>>> oldInventory = null;
				if (GameData.Instance.EntityScenes.ContainsKey(panelAndData.Entity))
				{
					foreach (KeyValuePair<long, Entity> sceneEntity in GameData.Instance.EntityScenes[panelAndData.Entity].Entities)
					{
						if (sceneEntity.Value.EntityState.Inventory != null && sceneEntity.Value.EntityState.Inventory.Count > 0)
						{
							oldId = sceneEntity.Value.EntityState.Base.Id;
							oldInventory = sceneEntity.Value.EntityState.Inventory;
							break;
						}
					}
				}
				Plot oldPlot = null;
				// Without a break, the last plot owned by the building wins if several match.
				foreach (Plot candidatePlot in GameData.Instance.CurrentSimulation.Plots)
				{
					if (candidatePlot.ParentEntity == panelAndData.Entity)
					{
						oldPlot = candidatePlot;
					}
				}
				GameData.Instance.PlaceBuilding(BaseItem.AllItemsById[long.Parse(panelAndData.Entity.EntityState.Base.Values["CompleteItemId"])], delegate(Entity placed)
				{
					// When `PlaceBuilding` passes null, the original base entity is placed back at
					// its original cell and no animals are reassigned. Otherwise the new building
					// inherits the old animal list.
					if (placed == null)
					{
						placed = GameData.Instance.PlaceIfPlaceable(originalEntityBase, plot, originalCoordinates.x, originalCoordinates.z, 0);
					}
					else
					{
						GameData.Instance.BuildingInfos[placed].Animals = oldAnimals;
					}
					GameData.Instance.ResetAnimalPositions(placed);
					// Carries the name shown in the panel over to the placed building, storing it
					// as plain text.
					if (GameData.Instance.BuildingInfos[placed].Name != buildingPanel.TitleInput.text)
					{
						GameData.Instance.BuildingInfos[placed].Name = buildingPanel.TitleInput.text;
						GameData.Instance.BuildingInfos[placed].IsStringId = false;
					}
					GameData.Instance.UpdateEntities();
					// A placed building without a scene has no interior, so there is nothing to
					// transfer and the callback ends here.
					if (!GameData.Instance.EntityScenes.ContainsKey(placed))
					{
						return;
					}
					Plot newPlot = null;
					if (oldPlot != null)
					{
						foreach (Plot placedPlot in GameData.Instance.CurrentSimulation.Plots)
						{
							if (placedPlot.ParentEntity == placed)
							{
								newPlot = placedPlot;
							}
						}
					}
					// When both the old and the new interior plots exist, the saved status is
					// restored first. Objects and floors are then moved to the same cells, objects
					// that still do not fit are tried elsewhere, and walls are moved by wall
					// index. Whatever remains is refunded.
					if (oldPlot != null && newPlot != null)
					{
						EntityState previousState = placed.EntityState;
						// `SetStatus` may give the entity a different state; if it did, the
						// simulation is told, with the replaced state passed in.
						placed.SetStatus(oldStatus);
						if (!previousState.Equals(placed.EntityState))
						{
							GameData.Instance.CurrentSimulation.SetSingleEntityState(previousState, placed);
						}
						// Drop location key built from the placed building's Scene value and its
						// UId; refunds without a chest land at that area's first destination.
						string startArea = $"{placed.EntityState.Base.Values["Scene"]}:{placed.UId}";
						Plot sourcePlot = oldPlot;
						List<Entity> objects = new List<Entity>();
						List<Entity> floors = new List<Entity>();
						List<Entity> walls = new List<Entity>();
						for (int j = 0; j < sourcePlot.Entities.Length; j++)
						{
							if (sourcePlot.Entities[j] == null)
							{
								continue;
							}
							for (int k = 0; k < sourcePlot.Entities[j].Length; k++)
							{
								if (sourcePlot.Entities[j][k] != null && sourcePlot.Entities[j][k].EntityState.Base.Id != sourcePlot.Base.DefaultEntity && !objects.Contains(sourcePlot.Entities[j][k]))
								{
									objects.Add(sourcePlot.Entities[j][k]);
								}
								if (sourcePlot.Floor[j][k] != null && !floors.Contains(sourcePlot.Floor[j][k]))
								{
									floors.Add(sourcePlot.Floor[j][k]);
								}
							}
						}
						if (sourcePlot.Walls != null)
						{
							for (int l = 0; l < sourcePlot.Walls.Length; l++)
							{
								if (sourcePlot.Walls[l] != null && !walls.Contains(sourcePlot.Walls[l]))
								{
									walls.Add(sourcePlot.Walls[l]);
								}
							}
						}
						List<Entity> moved = new List<Entity>();
						foreach (Entity objectEntity in objects)
						{
							Dim2 position = sourcePlot.GetDimensionFromId(objectEntity.UId);
							Entity newEntity = GameData.Instance.PlaceIfPlaceable(objectEntity.EntityState.Base, newPlot, position.x, position.z);
							if (newEntity != null)
							{
								// The new entity takes over the old entity's state object, so
								// inventory and status travel with it. The state it was created
								// with is passed as the replaced one.
								EntityState replacedState = newEntity.EntityState;
								newEntity.EntityState = objectEntity.EntityState;
								GameData.Instance.CurrentSimulation.SetSingleEntityState(replacedState, newEntity);
								moved.Add(objectEntity);
							}
						}
						// Successfully moved objects are taken out of `objects`, so that list now
						// holds only those that did not fit.
						foreach (Entity movedEntity in moved)
						{
							objects.Remove(movedEntity);
						}
						List<Entity> movedFloors = new List<Entity>();
						foreach (Entity floorEntity in floors)
						{
							Dim2 floorPosition = sourcePlot.GetDimensionFromIdFloor(floorEntity.UId);
							Entity newFloor = GameData.Instance.PlaceIfPlaceable(floorEntity.EntityState.Base, newPlot, floorPosition.x, floorPosition.z);
							if (newFloor != null)
							{
								EntityState replacedState = newFloor.EntityState;
								newFloor.EntityState = floorEntity.EntityState;
								GameData.Instance.CurrentSimulation.SetSingleEntityState(replacedState, newFloor);
								movedFloors.Add(floorEntity);
							}
						}
						foreach (Entity movedFloor in movedFloors)
						{
							floors.Remove(movedFloor);
						}
						// Floors that did not fit join the leftover objects for the fallback pass,
						// which also tries any occupied cell.
						objects.AddRange(floors);
						foreach (Entity leftover in objects)
						{
							Entity relocated = null;
							// Fallback pass: scans the new plot row by row (`m` is the row, `n`
							// the column) and tries each cell that holds an entity, using the
							// leftover's saved Rotation or 0. It stops at the first placement that
							// succeeds. Only here is the source entity removed from the old plot
							// right away.
							for (int m = 0; m < newPlot.Entities.Length; m++)
							{
								if (newPlot.Entities[m] == null)
								{
									continue;
								}
								for (int n = 0; n < newPlot.Entities[m].Length; n++)
								{
									if (newPlot.Entities[m][n] != null)
									{
										relocated = GameData.Instance.PlaceIfPlaceable(leftover.EntityState.Base, newPlot, n, m, leftover.EntityState.Status.ContainsKey("Rotation") ? ((int)leftover.EntityState.Status["Rotation"]) : 0);
										if (relocated != null)
										{
											EntityState replacedState = relocated.EntityState;
											relocated.EntityState = leftover.EntityState;
											GameData.Instance.CurrentSimulation.SetSingleEntityState(replacedState, relocated);
											GameData.Instance.RemoveEntity(sourcePlot, leftover);
											moved.Add(leftover);
											break;
										}
									}
								}
								if (relocated != null)
								{
									break;
								}
							}
						}
						// Removing entries placed in the earlier pass again has no effect, since
						// they are already gone from `objects`.
						foreach (Entity movedEntity in moved)
						{
							objects.Remove(movedEntity);
						}
						List<Entity> movedWalls = new List<Entity>();
						foreach (Entity wall in walls)
						{
							long wallIndexFromId = sourcePlot.GetWallIndexFromId(wall.UId);
							Entity newWall = GameData.Instance.PlaceIfPlaceableWall(wall.EntityState.Base, newPlot, (int)wallIndexFromId);
							if (newWall != null)
							{
								EntityState replacedState = newWall.EntityState;
								newWall.EntityState = wall.EntityState;
								GameData.Instance.CurrentSimulation.SetSingleEntityState(replacedState, newWall);
								movedWalls.Add(wall);
							}
						}
						foreach (Entity movedWall in movedWalls)
						{
							walls.Remove(movedWall);
						}
						// Walls that did not fit are added after the fallback pass, so they skip
						// it and go straight to the refund below.
						objects.AddRange(walls);
						// Leftovers are refunded like the demolish path but dropped at
						// `startArea`, then removed from the old plot. Non-Removable leftovers
						// skip both the refund and the removal.
						foreach (Entity remaining in objects)
						{
							BaseEntity remainingBase = remaining.EntityState.Base;
							if (!remainingBase.Tags.Contains("Removable"))
							{
								continue;
							}
							Entity chest = GameData.Instance.FindChest();
							StaticItem droppedItem = new StaticItem(BaseItem.AllItemsById[long.Parse(remainingBase.Values["BaseItemId"])], null);
							if (chest == null || remaining == chest)
							{
								GameData.Instance.CreateDrop(new List<Tuple<StaticItem, int>>
								{
									new Tuple<StaticItem, int>(droppedItem, 1)
								}, GameData.Instance._atlas.DestinationsBySceneAndName[startArea].First().Value.Position, startArea);
								if (remaining.EntityState.Inventory != null)
								{
									foreach (KeyValuePair<int, IReadOnlyList<Tuple<StaticItem, int>>> slot in remaining.EntityState.Inventory)
									{
										foreach (Tuple<StaticItem, int> stack in slot.Value)
										{
											GameData.Instance.CreateDrop(new List<Tuple<StaticItem, int>>
											{
												new Tuple<StaticItem, int>(stack.Item1, stack.Item2)
											}, GameData.Instance._atlas.DestinationsBySceneAndName[startArea].First().Value.Position, startArea);
										}
									}
								}
								if (remaining.EntityState.Status != null)
								{
									foreach (KeyValuePair<string, long> status in remaining.EntityState.Status)
									{
										if (status.Key.StartsWith("Surface") && BaseItem.AllItemsById.ContainsKey(status.Value))
										{
											GameData.Instance.CreateDrop(new List<Tuple<StaticItem, int>>
											{
												new Tuple<StaticItem, int>(new StaticItem(BaseItem.AllItemsById[status.Value]), 1)
											}, GameData.Instance._atlas.DestinationsBySceneAndName[startArea].First().Value.Position, startArea);
										}
									}
								}
							}
							else
							{
								GameData.Instance.AddToChest(chest, droppedItem, 1);
								if (remaining.EntityState.Inventory != null)
								{
									foreach (KeyValuePair<int, IReadOnlyList<Tuple<StaticItem, int>>> slot in remaining.EntityState.Inventory)
									{
										foreach (Tuple<StaticItem, int> stack in slot.Value)
										{
											GameData.Instance.AddToChest(chest, stack.Item1, stack.Item2);
										}
									}
								}
								if (remaining.EntityState.Status != null)
								{
									foreach (KeyValuePair<string, long> status in remaining.EntityState.Status)
									{
										if (status.Key.StartsWith("Surface") && BaseItem.AllItemsById.ContainsKey(status.Value))
										{
											GameData.Instance.AddToChest(chest, new StaticItem(BaseItem.AllItemsById[status.Value]), 1);
										}
									}
								}
							}
							GameData.Instance.RemoveEntity(sourcePlot, remaining);
						}
					}
					else if (oldId != -1)
					{
						foreach (KeyValuePair<long, Entity> sceneEntry in GameData.Instance.EntityScenes[placed].Entities)
						{
							if (sceneEntry.Value.EntityState.Base.Id != oldId || sceneEntry.Value.EntityState.Inventory == null)
							{
								continue;
							}
							EntityState inventoryState = sceneEntry.Value.EntityState;
							foreach (KeyValuePair<int, IReadOnlyList<Tuple<StaticItem, int>>> slot in inventoryState.Inventory)
							{
								// The cast picks the `UpdateInventory` overload taking a list when
								// passing null to empty a slot.
								sceneEntry.Value.UpdateInventory(slot.Key, (List<Tuple<StaticItem, int>>)null);
							}
							foreach (KeyValuePair<int, IReadOnlyList<Tuple<StaticItem, int>>> oldSlot in oldInventory)
							{
								sceneEntry.Value.UpdateInventory(oldSlot.Key, oldSlot.Value.ToList());
							}
							GameData.Instance.CurrentSimulation.SetSingleEntityState(inventoryState, sceneEntry.Value);
							break;
						}
					}
				}, true);
				// The building menu closes and the overlay stays hidden while the player chooses a spot.
				GameData.Instance.CloseBuildingMenu(false, false);
			});
			// Houses with a HouseType other than 2 show "occupied / spots". Example: animals [a,
			// null, b] and HouseSpots "4" format the text with 2 and "4". The animal list is
			// created when missing so the count always has a list to work on.
			bool showsOccupants = false;
			if (panelAndData.Entity.EntityState.Base.Values.ContainsKey("HouseType") && int.Parse(panelAndData.Entity.EntityState.Base.Values["HouseType"]) != 2)
			{
				if (GameData.Instance.BuildingInfos[panelAndData.Entity].Animals == null)
				{
					GameData.Instance.BuildingInfos[panelAndData.Entity].Animals = new List<Character>();
				}
				buildingPanel.StatusText.gameObject.SetActive(true);
				buildingPanel.StatusText.text = string.Format(GameData.GetLocalizedUIString("Building - Occupants"), GameData.Instance.BuildingInfos[panelAndData.Entity].Animals.Count((Character a) => a != null), panelAndData.Entity.EntityState.Base.Values["HouseSpots"]);
				showsOccupants = true;
			}
			if (!showsOccupants)
			{
				buildingPanel.StatusText.gameObject.SetActive(false);
			}
		}
		else if (panelAndData.CurrentIndex > 0)
		{
			buildingPanel.StatusText.gameObject.SetActive(false);
			Blueprint blueprint = Upgrades[panelAndData.Entity.EntityState.Base][panelAndData.CurrentIndex - 1];
			BaseItem newItem = BaseItem.AllItemsById[blueprint.ProductId];
			BaseEntity newEntityBase = BaseEntity.BaseEntityById[long.Parse(newItem.Values["EntityId"])];
			buildingPanel.TimeBackplate.SetActive(true);
			long daysToMake = newEntityBase.DefaultStatus["DaysToMake"];
			string localizedCommonToken = GameData.GetLocalizedCommonToken("Day");
			buildingPanel.TimeText.text = $"{daysToMake} {localizedCommonToken}";
			buildingPanel.RenameButton.gameObject.SetActive(false);
			buildingPanel.TitleInput.text = newItem.GetDisplayName();
			buildingPanel.TitleInput.interactable = false;
			buildingPanel.LeftButton.gameObject.SetActive(true);
			buildingPanel.LeftButton.onClick.AddListener(delegate
			{
				SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
				panelAndData.CurrentIndex--;
				UpdatePanel(panelAndData);
			});
			// The right arrow stays while a later blueprint exists. Example: with 3 blueprints,
			// index 2 shows it and index 3 hides it.
			if (Upgrades[panelAndData.Entity.EntityState.Base].Count > panelAndData.CurrentIndex)
			{
				buildingPanel.RightButton.gameObject.SetActive(true);
				buildingPanel.RightButton.onClick.AddListener(delegate
				{
					SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
					panelAndData.CurrentIndex++;
					UpdatePanel(panelAndData);
				});
			}
			else
			{
				buildingPanel.RightButton.gameObject.SetActive(false);
			}
			bool canAfford = true;
			// Slot p shows ingredient p + 2, so the first two ingredient entries never appear in
			// the item slots. Example: 5 ingredients fill slots 0–2 and clear the rest. The amount
			// owned is summed over every inventory stack of that item.
			for (int p = 0; p < buildingPanel.ItemPanels.Length; p++)
			{
				if (p < blueprint.IngredientIdAndAmounts.Count - 2)
				{
					BaseItem ingredientItem = BaseItem.AllItemsById[blueprint.IngredientIdAndAmounts[p + 2].Item1];
					buildingPanel.ItemPanels[p].BackplateImage.sprite = ItemBackplateEnabled;
					int owned = 0;
					foreach (KeyValuePair<StaticItem, int> stack in GameData.Instance.PlayerCharacter.Inventory)
					{
						if (ingredientItem == stack.Key.BaseItem)
						{
							owned += stack.Value;
						}
					}
					// The required amount is the blueprint amount times `GetMultiplier(403)`,
					// rounded up; debug mode makes it 0. Example: 5 × 1.1 = 5.5, so 6 are needed.
					int required = Mathf.CeilToInt((float)blueprint.IngredientIdAndAmounts[p + 2].Item2 * GameData.Instance.GetMultiplier(403));
					if (GameData.Instance.BuildingDebugMode)
					{
						required = 0;
					}
					buildingPanel.ItemPanels[p].AmountText.text = $"{owned}/{required}";
					buildingPanel.ItemPanels[p].ItemText.text = ingredientItem.GetDisplayName();
					if (owned < required)
					{
						buildingPanel.ItemPanels[p].AmountText.color = TextNotEnough;
						canAfford = false;
					}
					else
					{
						buildingPanel.ItemPanels[p].AmountText.color = TextEnabled;
					}
					// Each of the three image layers is loaded only when the ingredient item has a
					// value of the same name, and is hidden otherwise.
					Tuple<string, Image>[] images = new Tuple<string, Image>[3]
					{
						new Tuple<string, Image>("BackImage", buildingPanel.ItemPanels[p].BackImage),
						new Tuple<string, Image>("Image", buildingPanel.ItemPanels[p].Image),
						new Tuple<string, Image>("FrontImage", buildingPanel.ItemPanels[p].FrontImage)
					};
					for (int j = 0; j < images.Length; j++)
					{
						if (ingredientItem.Values.ContainsKey(images[j].Item1))
						{
							images[j].Item2.enabled = true;
							Tuple<Sprite, AsyncOperationHandle<Sprite>?> loadedImage = SpriteReferences.Load(ingredientItem.Values[images[j].Item1]);
							if (loadedImage != null)
							{
								if (loadedImage.Item2.HasValue)
								{
									if (loadedImage.Item2.Value.Status == AsyncOperationStatus.Succeeded)
									{
										images[j].Item2.sprite = loadedImage.Item2.Value.Result;
										buildingPanel.SpriteHandles.Add(loadedImage.Item2.Value);
									}
									else
									{
										Addressables.Release(loadedImage.Item2.Value);
									}
								}
								else
								{
									images[j].Item2.sprite = loadedImage.Item1;
								}
							}
						}
						else
						{
							images[j].Item2.enabled = false;
						}
					}
				}
				else
				{
					buildingPanel.ItemPanels[p].AmountText.text = string.Empty;
					buildingPanel.ItemPanels[p].BackImage.enabled = false;
					buildingPanel.ItemPanels[p].FrontImage.enabled = false;
					buildingPanel.ItemPanels[p].Image.enabled = false;
					buildingPanel.ItemPanels[p].BackplateImage.sprite = ItemBackplateDisabled;
					buildingPanel.ItemPanels[p].ItemText.text = string.Empty;
				}
			}
			buildingPanel.CoinBackplate.SetActive(true);
			// Uses the first coin entry found anywhere in the ingredient list, scaled and rounded
			// like the other ingredients, and compares it with the player's coin count; a missing
			// coin entry counts as 0. With no coin entry, 0 is shown as affordable.
			int coinIndex = -1;
			for (int m = 0; m < blueprint.IngredientIdAndAmounts.Count; m++)
			{
				if (blueprint.IngredientIdAndAmounts[m].Item1 == GameData.Coin.BaseItem.Id)
				{
					coinIndex = m;
					int coinCost = Mathf.CeilToInt((float)blueprint.IngredientIdAndAmounts[m].Item2 * GameData.Instance.GetMultiplier(403));
					if (GameData.Instance.BuildingDebugMode)
					{
						coinCost = 0;
					}
					buildingPanel.CoinText.text = coinCost.ToString();
					if ((GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] : 0) < coinCost)
					{
						buildingPanel.CoinText.color = TextNotEnough;
						canAfford = false;
					}
					else
					{
						buildingPanel.CoinText.color = TextEnabled;
					}
					break;
				}
			}
			if (coinIndex == -1)
			{
				buildingPanel.CoinText.text = 0.ToString();
				buildingPanel.CoinText.color = TextEnabled;
			}
			buildingPanel.ActionButton.gameObject.SetActive(true);
			buildingPanel.ActionButtonText.text = GameData.GetLocalizedUIString("Building - Upgrade Button");
			// Upgrading is blocked while any construction exists or any cost is unmet. Only the
			// enabled branch attaches a click handler.
			if (_construction || !canAfford)
			{
				buildingPanel.ActionButton.interactable = false;
				buildingPanel.ActionButton.enabled = false;
				buildingPanel.ActionButton.enabled = true;
				buildingPanel.ActionButton.image.sprite = GreenButton;
				buildingPanel.ActionButtonText.color = TextDisabled;
			}
			else
			{
				buildingPanel.ActionButtonText.color = TextEnabled;
				buildingPanel.ActionButton.interactable = true;
				buildingPanel.ActionButton.enabled = false;
				buildingPanel.ActionButton.enabled = true;
				buildingPanel.ActionButton.image.sprite = GreenButton;
				// The upgrade first tries to put the new base entity on the same cell. If that
				// fails, the player places it through `PlaceBuilding`. Ingredients are spent and
				// animals moved only once a building has actually been placed.
				buildingPanel.ActionButton.onClick.AddListener(delegate
				{
					SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
					Dim2 dim = panelAndData.Entity.SpawnerPlot.GetDimensionFromId(panelAndData.Entity.UId);
					List<List<Tuple<StaticItem, int>>> combinedInventories = null;
					// When the new building is tagged MoveChestItems, every slot of every Chest
					// entity inside the old building is copied out before it is removed.
					if (newEntityBase.Tags.Contains("MoveChestItems") && GameData.Instance.EntityScenes.ContainsKey(panelAndData.Entity))
					{
						combinedInventories = new List<List<Tuple<StaticItem, int>>>();
						foreach (KeyValuePair<long, Entity> sceneEntity in GameData.Instance.EntityScenes[panelAndData.Entity].Entities)
						{
							if (sceneEntity.Value.EntityState.Base.Tags.Contains("Chest"))
							{
								foreach (KeyValuePair<int, IReadOnlyList<Tuple<StaticItem, int>>> chestSlot in sceneEntity.Value.EntityState.Inventory)
								{
									combinedInventories.Add(chestSlot.Value.ToList());
								}
							}
						}
					}
					RemovePlotEntity(panelAndData.Entity);
					Plot plot = panelAndData.Entity.SpawnerPlot;
					List<Character> animals = (GameData.Instance.BuildingInfos.ContainsKey(panelAndData.Entity) ? GameData.Instance.BuildingInfos[panelAndData.Entity].Animals : null);
					Entity entity = GameData.Instance.PlaceIfPlaceable(newEntityBase, plot, dim.x, dim.z, 0);
					// The same cell could not take the new building, so the placement flow opens.
					// A null result restores the original base entity at the old cell. A placed
					// result becomes the new construction: `_construction` is set, items are
					// spent, animals moved and all panels refreshed.
					if (entity == null)
					{
						BaseEntity originalEntityBase = panelAndData.Entity.EntityState.Base;
						GameData.Instance.PlaceBuilding(newItem, delegate(Entity placed)
						{
							if (placed == null)
							{
								placed = GameData.Instance.PlaceIfPlaceable(originalEntityBase, plot, dim.x, dim.z, 0);
							}
							else
							{
								_construction = true;
								RemoveItems(blueprint);
								GameData.Instance.UpdateEntities();
								if (animals != null)
								{
									foreach (Character animal in animals)
									{
										GameData.Instance.MoveAnimal(animal, placed);
									}
								}
								UpdateAllPanels();
							}
							// This also runs when the original was put back, so the copied chest
							// contents go into whichever building now stands there.
							if (placed != null && combinedInventories != null && combinedInventories.Count > 0)
							{
								foreach (KeyValuePair<long, Entity> placedEntry in GameData.Instance.EntityScenes[placed].Entities)
								{
									if (!placedEntry.Value.EntityState.Base.Tags.Contains("Chest"))
									{
										continue;
									}
									// Each saved slot goes into the lowest slot index not yet
									// used, in the first chest of the new building. Example: with
									// slots 0 and 1 taken, two saved slots land in 2 and 3. After
									// each fill, the `while` loop moves past the slot just used.
									int slotIndex = 0;
									EntityState previousState = placedEntry.Value.EntityState;
									foreach (List<Tuple<StaticItem, int>> inventory in combinedInventories)
									{
										while (placedEntry.Value.EntityState.Inventory.ContainsKey(slotIndex))
										{
											slotIndex++;
										}
										placedEntry.Value.UpdateInventory(slotIndex, inventory);
									}
									if (!previousState.Equals(placedEntry.Value.EntityState))
									{
										GameData.Instance.CurrentSimulation.SetSingleEntityState(previousState, placedEntry.Value);
									}
									break;
								}
							}
						}, false);
						GameData.Instance.CloseBuildingMenu(false, false);
					}
					else
					{
						// Direct placement succeeded: items are spent and the menu closed at once,
						// and animals and chest contents move to the new entity.
						RemoveItems(blueprint);
						GameData.Instance.UpdateEntities();
						GameData.Instance.CloseBuildingMenu();
						if (animals != null)
						{
							foreach (Character animal in animals)
							{
								GameData.Instance.MoveAnimal(animal, entity);
							}
						}
						if (combinedInventories != null && combinedInventories.Count > 0)
						{
							foreach (KeyValuePair<long, Entity> upgradedEntry in GameData.Instance.EntityScenes[entity].Entities)
							{
								if (!upgradedEntry.Value.EntityState.Base.Tags.Contains("Chest"))
								{
									continue;
								}
								int slotIndex = 0;
								EntityState previousState = upgradedEntry.Value.EntityState;
								foreach (List<Tuple<StaticItem, int>> inventory in combinedInventories)
								{
									while (upgradedEntry.Value.EntityState.Inventory.ContainsKey(slotIndex))
									{
										slotIndex++;
									}
									upgradedEntry.Value.UpdateInventory(slotIndex, inventory);
								}
								if (!previousState.Equals(upgradedEntry.Value.EntityState))
								{
									GameData.Instance.CurrentSimulation.SetSingleEntityState(previousState, upgradedEntry.Value);
								}
								break;
							}
						}
					}
				});
			}
			if (newItem.Values.ContainsKey("Image") && SpriteReferences.ValidPath(newItem.Values["Image"]))
			{
				buildingPanel.PreviewImage.enabled = true;
				Tuple<Sprite, AsyncOperationHandle<Sprite>?> loadedPreview = SpriteReferences.Load(newItem.Values["Image"]);
				if (loadedPreview != null)
				{
					if (loadedPreview.Item2.HasValue)
					{
						if (loadedPreview.Item2.Value.Status == AsyncOperationStatus.Succeeded)
						{
							buildingPanel.PreviewImage.sprite = loadedPreview.Item2.Value.Result;
							buildingPanel.SpriteHandles.Add(loadedPreview.Item2.Value);
						}
						else
						{
							Addressables.Release(loadedPreview.Item2.Value);
						}
					}
					else
					{
						buildingPanel.PreviewImage.sprite = loadedPreview.Item1;
					}
				}
			}
			else
			{
				buildingPanel.PreviewImage.enabled = false;
			}
			buildingPanel.Description.text = (newItem.Values.ContainsKey("Description") ? newItem.GetDescription() : string.Empty);
			// While a blueprint is previewed, ending an edit puts the building's stored name back
			// into the field.
			buildingPanel.TitleInput.onEndEdit.AddListener(delegate
			{
				buildingPanel.TitleInput.text = GameData.Instance.BuildingInfos[panelAndData.Entity].Name;
			});
			buildingPanel.MoveButton.gameObject.SetActive(false);
		}
		else
		{
			buildingPanel.StatusText.gameObject.SetActive(false);
		}
		// Registers the visible buttons first; navigation for this panel and both neighbours is
		// then rewired, because the neighbours' left and right targets point at this panel's first
		// active button, which may have changed.
		UpdateSelectables(panelAndData.Panel);
		if (updateNavigation)
		{
			int index = Panels.IndexOf(panelAndData);
			UpdateNavigation(index);
			if (index - 1 >= 0)
			{
				UpdateNavigation(index - 1);
			}
			if (index + 1 < Panels.Count)
			{
				UpdateNavigation(index + 1);
			}
		}
		// The first panel that has any active button gives the target for moving down from the
		// parent menu.
		for (int k = 0; k < Panels.Count; k++)
		{
			Selectable firstSelectable = GetFirstSelectable(Panels[k].Panel);
			if ((bool)firstSelectable)
			{
				Parent.SetDownSelectable(firstSelectable);
				break;
			}
		}
		// Focus is moved only when it was inside this panel before the rebuild, the current
		// selection is not an entry of `Parent.Menu`, and the panel still has an active button.
		if (!selectionInPanel || (!(EventSystem.current.currentSelectedGameObject == null) && Parent.Menu.Contains(EventSystem.current.currentSelectedGameObject)) || !(GetFirstSelectable(panelAndData.Panel) != null))
		{
			return;
		}
		GetFirstSelectable(panelAndData.Panel).Select();
	}

	/// <summary>
	/// For each non-building ingredient, takes the scaled amount from the player's stacks of that
	/// item in enumeration order. A larger stack is reduced and the search stops; smaller or equal
	/// stacks are used up and removed after the loop, so the inventory is not changed while it is
	/// being enumerated. Example: needing 7 with stacks 4 and 5 removes the 4-stack and leaves 2 in
	/// the other. If anything is still missing, an exception is thrown after the partial removal.
	/// </summary>
	private void RemoveItems(Blueprint blueprint)
	{
		foreach (Tuple<long, int> ingredient in blueprint.IngredientIdAndAmounts)
		{
			if (!BaseItem.AllItemsById[ingredient.Item1].Tags.Contains("Building"))
			{
				int remaining = Mathf.CeilToInt((float)ingredient.Item2 * GameData.Instance.GetMultiplier(403));
				if (GameData.Instance.BuildingDebugMode)
				{
					remaining = 0;
				}
				List<StaticItem> emptied = new List<StaticItem>();
				foreach (KeyValuePair<StaticItem, int> stack in GameData.Instance.PlayerCharacter.Inventory)
				{
					if (ingredient.Item1 != stack.Key.BaseItem.Id)
					{
						continue;
					}
					if (stack.Value > remaining)
					{
						GameData.Instance.PlayerCharacter.Inventory[stack.Key] -= remaining;
						remaining = 0;
						break;
					}
					remaining -= stack.Value;
					emptied.Add(stack.Key);
				}
				foreach (StaticItem emptiedItem in emptied)
				{
					GameData.Instance.PlayerCharacter.Inventory.Remove(emptiedItem);
				}
				if (remaining > 0)
				{
					throw new Exception("Did not have all the ingredients to upgrade building");
				}
			}
		}
	}

	/// <summary>
	/// Every cell of the spawner plot that holds the entity gets its own new default entity, so a
	/// building covering several cells leaves one filler per cell. Each filler is added to the
	/// simulation and given that cell's destination, and the entity itself is then marked for
	/// deletion.
	/// </summary>
	private void RemovePlotEntity(Entity entity)
	{
		Plot spawnerPlot = entity.SpawnerPlot;
		for (int i = 0; i < spawnerPlot.Entities.Length; i++)
		{
			for (int j = 0; j < spawnerPlot.Entities[i].Length; j++)
			{
				if (spawnerPlot.Entities[i][j] == entity)
				{
					// `j` is the column and `i` the row, matching how `Entities` is indexed
					// elsewhere.
					long idFromDimension = spawnerPlot.GetIdFromDimension(j, i);
					Entity placeholder = new Entity(BaseEntity.BaseEntityById[spawnerPlot.Base.DefaultEntity], idFromDimension, GameData.Instance.PlayerCharacter, spawnerPlot)
					{
						NeedsLocation = true,
						SpawnerId = spawnerPlot.Base.Id,
						SpawnArea = spawnerPlot.Base.Name,
						SpawnerPlot = spawnerPlot
					};
					GameData.Instance.CurrentSimulation.AddEntity(placeholder, true);
					spawnerPlot.Entities[i][j] = placeholder;
					placeholder.Destination = spawnerPlot.Destinations[i][j];
				}
			}
		}
		entity.MarkedForDelete = true;
	}

	/// <summary>
	/// Returns the first active and enabled button in the order Rename, Left, Right, Move, Action,
	/// or null. It is used both as the target for neighbouring panels and for restoring focus.
	/// </summary>
	private Selectable GetFirstSelectable(UpgradePanel panel)
	{
		Button[] array = new Button[5] { panel.RenameButton, panel.LeftButton, panel.RightButton, panel.MoveButton, panel.ActionButton };
		foreach (Button button in array)
		{
			if (button.isActiveAndEnabled)
			{
				return button;
			}
		}
		return null;
	}

	/// <summary>
	/// Keeps `Parent.Menu` in step with the visible buttons: active ones are added once, inactive
	/// ones are removed.
	/// </summary>
	private void UpdateSelectables(UpgradePanel panel)
	{
		Button[] array = new Button[5] { panel.RenameButton, panel.MoveButton, panel.LeftButton, panel.RightButton, panel.ActionButton };
		foreach (Button button in array)
		{
			if (button.isActiveAndEnabled)
			{
				if (!Parent.Menu.Contains(button))
				{
					Parent.Menu.Add(button);
				}
			}
			else
			{
				Parent.Menu.Remove(button);
			}
		}
		// The title field is added once, whatever its state.
		if (!Parent.Menu.Contains(panel.TitleInput))
		{
			Parent.Menu.Add(panel.TitleInput);
		}
	}

	/// <summary>
	/// Unlike `UpdateSelectables`, this also removes the title field.
	/// </summary>
	private void RemoveSelectables(UpgradePanel panel)
	{
		Selectable[] array = new Selectable[6] { panel.RenameButton, panel.MoveButton, panel.LeftButton, panel.RightButton, panel.ActionButton, panel.TitleInput };
		foreach (Selectable item in array)
		{
			Parent.Menu.Remove(item);
		}
	}

	/// <summary>
	/// Gives panel i explicit navigation. Left and right lead to the first active button of the
	/// neighbouring panel, or to nothing at either end. Up and down walk the chain Rename, Right,
	/// Left, Move, Action, skipping inactive buttons, and the top of the chain leads up to
	/// `Parent.TabButtons[1]`. Example in preview mode: the title's down target is Right, and Left
	/// goes up to the tab button and down to Action.
	/// </summary>
	private void UpdateNavigation(int i)
	{
		Selectable selectOnLeft = ((i - 1 >= 0) ? GetFirstSelectable(Panels[i - 1].Panel) : null);
		Selectable selectOnRight = ((i + 1 < Panels.Count) ? GetFirstSelectable(Panels[i + 1].Panel) : null);
		UpgradePanel panel = Panels[i].Panel;
		panel.TitleInput.navigation = new Navigation
		{
			mode = Navigation.Mode.Explicit,
			selectOnUp = Parent.TabButtons[1],
			selectOnDown = (panel.RenameButton.isActiveAndEnabled ? ((Selectable)panel.RenameButton) : (panel.RightButton.isActiveAndEnabled ? ((Selectable)panel.RightButton) : (panel.LeftButton.isActiveAndEnabled ? ((Selectable)panel.LeftButton) : (panel.MoveButton.isActiveAndEnabled ? ((Selectable)panel.MoveButton) : ((Selectable)panel.ActionButton))))),
			selectOnLeft = selectOnLeft,
			selectOnRight = selectOnRight
		};
		panel.RenameButton.navigation = new Navigation
		{
			mode = Navigation.Mode.Explicit,
			selectOnUp = Parent.TabButtons[1],
			selectOnDown = (panel.RightButton.isActiveAndEnabled ? ((Selectable)panel.RightButton) : (panel.LeftButton.isActiveAndEnabled ? ((Selectable)panel.LeftButton) : (panel.MoveButton.isActiveAndEnabled ? ((Selectable)panel.MoveButton) : ((Selectable)panel.ActionButton)))),
			selectOnLeft = selectOnLeft,
			selectOnRight = selectOnRight
		};
		// The arrows lead to each other before leaving the panel sideways.
		panel.LeftButton.navigation = new Navigation
		{
			mode = Navigation.Mode.Explicit,
			selectOnUp = (panel.RenameButton.isActiveAndEnabled ? ((Selectable)panel.RenameButton) : Parent.TabButtons[1]),
			selectOnDown = (panel.MoveButton.isActiveAndEnabled ? ((Selectable)panel.MoveButton) : ((Selectable)panel.ActionButton)),
			selectOnLeft = selectOnLeft,
			selectOnRight = (panel.RightButton.isActiveAndEnabled ? ((Selectable)panel.RightButton) : selectOnRight)
		};
		panel.RightButton.navigation = new Navigation
		{
			mode = Navigation.Mode.Explicit,
			selectOnUp = (panel.RenameButton.isActiveAndEnabled ? ((Selectable)panel.RenameButton) : Parent.TabButtons[1]),
			selectOnDown = (panel.MoveButton.isActiveAndEnabled ? ((Selectable)panel.MoveButton) : ((Selectable)panel.ActionButton)),
			selectOnLeft = (panel.LeftButton.isActiveAndEnabled ? ((Selectable)panel.LeftButton) : selectOnLeft),
			selectOnRight = selectOnRight
		};
		panel.MoveButton.navigation = new Navigation
		{
			mode = Navigation.Mode.Explicit,
			selectOnUp = (panel.RightButton.isActiveAndEnabled ? ((Selectable)panel.RightButton) : (panel.LeftButton.isActiveAndEnabled ? ((Selectable)panel.LeftButton) : (panel.RenameButton.isActiveAndEnabled ? ((Selectable)panel.RenameButton) : Parent.TabButtons[1]))),
			selectOnDown = panel.ActionButton,
			selectOnLeft = selectOnLeft,
			selectOnRight = selectOnRight
		};
		// The action button is the bottom of the panel, so nothing is below it.
		panel.ActionButton.navigation = new Navigation
		{
			mode = Navigation.Mode.Explicit,
			selectOnUp = (panel.MoveButton.isActiveAndEnabled ? ((Selectable)panel.MoveButton) : (panel.RightButton.isActiveAndEnabled ? ((Selectable)panel.RightButton) : (panel.LeftButton.isActiveAndEnabled ? ((Selectable)panel.LeftButton) : (panel.RenameButton.isActiveAndEnabled ? ((Selectable)panel.RenameButton) : Parent.TabButtons[1])))),
			selectOnDown = null,
			selectOnLeft = selectOnLeft,
			selectOnRight = selectOnRight
		};
	}

	/// <summary>
	/// Each frame while a gamepad is active, finds the panel that contains the selected object and
	/// scrolls the list horizontally so that panel is in view.
	/// </summary>
	private void Update()
	{
		if (GameInputManager.GamepadActive && EventSystem.current.currentSelectedGameObject != null)
		{
			int selectedIndex = -1;
			for (int i = 0; i < Panels.Count; i++)
			{
				if (EventSystem.current.currentSelectedGameObject.transform.IsChildOf(Panels[i].Panel.transform))
				{
					selectedIndex = i;
					break;
				}
			}
			if (selectedIndex != -1)
			{
				GameData.PutItemInContentInViewX(Panels[selectedIndex].Panel.GetComponent<RectTransform>(), ScrollRect.content, ScrollRect.viewport);
			}
		}
	}
}
