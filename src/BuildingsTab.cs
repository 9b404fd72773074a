/*
 * Fills a scrollable list with one panel per blueprint whose product is tagged "Building" and
 * whose ingredients are not buildings, rebuilding it each time the tab is enabled. OnEnable clears
 * Content and creates the panels, then UpdateAmountsAndButtons compares coin and ingredient
 * requirements with the player's inventory, wires each build button to start placement and deduct
 * ingredients once a building is placed, and links the buttons for horizontal navigation inside
 * the parent menu. OnDisable takes those buttons out of the parent menu again. Update scrolls the
 * panel holding the gamepad's current selection into view.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using System;
using System.Linq;
using System.Collections.Generic;
using SocialSimulator.Data;


public class BuildingsTab : MonoBehaviour
{
    public TabbedMenu Parent;
    public GameObject PanelPrefab;
    public Transform Content;
    public Sprite ItemBackplateEnabled, ItemBackplateDisabled;
	/// <summary>
	/// Pairs each listed blueprint with its panel; rebuilt in OnEnable and searched by Update to
	/// find the selected panel.
	/// </summary>
	public List<Tuple<Blueprint, BuildingPanel>> Panels;
    public ScrollRect ScrollRect;

    public Color TextEnabled, TextDisabled, TextNotEnough;

    /// <summary>
    /// Build buttons gathered by UpdateAmountsAndButtons; they are added to Parent.Menu there and
    /// removed from it in OnDisable, so both must see the same list.
    /// </summary>
    List<Selectable> _selectables;

    private void Start()
    {
    }
    private void OnEnable()
    {
        _selectables = new List<Selectable>();

        var blueprints = Blueprint.All;
        Panels = new List<Tuple<Blueprint, BuildingPanel>>();

        var children = new List<GameObject>();
        // Children are copied to a separate list first so destroying them does not change the
        // Transform being enumerated; DestroyImmediate removes the old panels at once instead of
        // at the end of the frame.
        foreach (Transform child in Content.transform) children.Add(child.gameObject);
        foreach (var child in children) DestroyImmediate(child);

        for (int i = 0; i < blueprints.Count; i++)
        {
            var item = BaseItem.AllItemsById[blueprints[i].ProductId];
            if (!item.Tags.Contains("Building")) continue;

            // A blueprint is skipped when any ingredient is itself tagged "Building", so only
            // buildings made from non-building items get a panel.
            var ingredientIsBuilding = false;
            foreach (var ingredient in blueprints[i].IngredientIdAndAmounts)
                if (BaseItem.AllItemsById[ingredient.Item1].Tags.Contains("Building"))
                {
                    ingredientIsBuilding = true;
                    break;
                }
            if (ingredientIsBuilding) continue;

            var go = Instantiate(PanelPrefab, Content);
            // The item's "EntityId" value is parsed as a long to find the entity whose
            // DefaultStatus holds the build time.
            var be = BaseEntity.BaseEntityById[long.Parse(item.Values["EntityId"])];
            var panel = go.GetComponent<BuildingPanel>();

            Panels.Add(new Tuple<Blueprint, BuildingPanel>(blueprints[i], panel));
            panel.Title.text = item.GetDisplayName();

            // A null entity or a missing "DaysToMake" entry shows 0 days.
            var t = be != null && be.DefaultStatus.ContainsKey("DaysToMake") ? be.DefaultStatus["DaysToMake"] : 0;
            var token = GameData.GetLocalizedCommonToken("Day");
            // Only exactly 1 keeps the singular token; 0 or 3, for example, use the pluralized
            // one.
            token = t == 1 ? token : GameData.Pluralize(token);
            panel.TimeText.text = $"{t} {token}";

            if (item.Values.ContainsKey("Image") && SpriteReferences.ValidPath(item.Values["Image"]))
            {
                panel.PreviewImage.enabled = true;
                // Load yields either a ready sprite in Item1 or an Addressables handle in Item2;
                // successful handles are kept in panel.SpriteHandles, failed ones are released
                // here and the image keeps whatever sprite it had.
                var textureTuple = SpriteReferences.Load(item.Values["Image"]);
                if (textureTuple != null)
                {
                    if (textureTuple.Item2 != null)
                    {
                        if (textureTuple.Item2.Value.Status == AsyncOperationStatus.Succeeded)
                        {
                            panel.PreviewImage.sprite = textureTuple.Item2.Value.Result;
                            panel.SpriteHandles.Add(textureTuple.Item2.Value);
                        }
                        else
                        {
                            Addressables.Release(textureTuple.Item2.Value);
                        }
                    }
                    else
                    {
                        panel.PreviewImage.sprite = textureTuple.Item1;
                    }
                }
            }
            else
                panel.PreviewImage.enabled = false;

            panel.Description.text = item.Values.ContainsKey("Description") ? item.GetDescription() : string.Empty;
            panel.Blueprint = blueprints[i];
        }

        UpdateAmountsAndButtons();
    }

	/// <summary>
	/// The coin ingredient is shown in CoinText and excluded from the item slots; canMake turns
	/// false as soon as any requirement exceeds what the player holds.
	/// </summary>
	void UpdateAmountsAndButtons()
	{
		for (int i = 0; i < Panels.Count; i++)
		{
            var panel = Panels[i].Item2;
            var blueprint = panel.Blueprint;

            var item = BaseItem.AllItemsById[blueprint.ProductId];
            bool canMake = true;

            var coinIndex = -1;
            for (int j = 0; j < blueprint.IngredientIdAndAmounts.Count; j++)
            {
                if (blueprint.IngredientIdAndAmounts[j].Item1 == GameData.Coin.BaseItem.Id)
                {
                    coinIndex = j;
                    // Required amount is the blueprint amount times multiplier 403, rounded up: 10
                    // coins at 0.85 gives 8.5, shown as 9. Debug mode makes every requirement 0.
                    var ingredientCount = Mathf.CeilToInt(blueprint.IngredientIdAndAmounts[j].Item2 * GameData.Instance.GetMultiplier(403));
                    if (GameData.Instance.BuildingDebugMode) ingredientCount = 0;
                    panel.CoinText.text = ingredientCount.ToString();
					// No coin entry in the inventory counts as 0 held; either way the loop stops
					// at the first coin ingredient.
					if ((GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Coin) ? GameData.Instance.PlayerCharacter.Inventory[GameData.Coin] : 0) < ingredientCount)
					{
                        panel.CoinText.color = TextNotEnough;
                        canMake = false;
						break;
					}
                    panel.CoinText.color = TextEnabled;
                    break;
                }
            }
            // Blueprints without a coin ingredient show a cost of 0 in the normal colour.
            if (coinIndex == -1)
			{
                panel.CoinText.text = 0.ToString();
                panel.CoinText.color = TextEnabled;
            }
                

			for (int j = 0; j < panel.ItemPanels.Length; j++)
			{
                // Slot indices skip the coin ingredient: with coins at index 1, slot 0 shows
                // ingredient 0, slot 1 shows ingredient 2 and slot 2 shows ingredient 3.
                var toJ = coinIndex != -1 ? (coinIndex > j ? 0 : 1) : 0;
                var realJ = j + toJ;
				if (realJ < blueprint.IngredientIdAndAmounts.Count)
				{
                    var ingredientItem = BaseItem.AllItemsById[blueprint.IngredientIdAndAmounts[realJ].Item1];

                    int current = 0;
                    // Several inventory keys can share one base item, so every matching stack is
                    // summed.
                    foreach (var kvp in GameData.Instance.PlayerCharacter.Inventory)
                    {
                        if (ingredientItem == kvp.Key.BaseItem)
                            current += kvp.Value;
                    }
                    var ingredientCount = Mathf.CeilToInt(blueprint.IngredientIdAndAmounts[realJ].Item2 * GameData.Instance.GetMultiplier(403));
                    if (GameData.Instance.BuildingDebugMode) ingredientCount = 0;

                    panel.ItemPanels[j].AmountText.text = $"{current}/{ingredientCount}";
                    panel.ItemPanels[j].ItemText.text = ingredientItem.GetDisplayName();
					if (current < ingredientCount)
					{
						panel.ItemPanels[j].AmountText.color = TextNotEnough;
                        canMake = false;
                    } else panel.ItemPanels[j].AmountText.color = TextEnabled;

                    (string, Image)[] values = new (string, Image)[]
                    {
                        ("BackImage", panel.ItemPanels[j].BackImage),
                        ("Image", panel.ItemPanels[j].Image),
                        ("FrontImage", panel.ItemPanels[j].FrontImage)
                    };
                    
                    // Each of the three image layers is shown only if the ingredient has a value
                    // under the matching key, loaded the same way as the preview image.
                    for (int k = 0; k < values.Length; k++)
					{
                        if (ingredientItem.Values.ContainsKey(values[k].Item1))
                        {
                            values[k].Item2.enabled = true;
                            var textureTuple = SpriteReferences.Load(ingredientItem.Values[values[k].Item1]);
                            if (textureTuple != null)
                            {
                                if (textureTuple.Item2 != null)
                                {
                                    if (textureTuple.Item2.Value.Status == AsyncOperationStatus.Succeeded)
                                    {
                                        values[k].Item2.sprite = textureTuple.Item2.Value.Result;
                                        panel.SpriteHandles.Add(textureTuple.Item2.Value);
                                    }
                                    else
                                    {
                                        Addressables.Release(textureTuple.Item2.Value);
                                    }
                                }
                                else
                                {
                                    values[k].Item2.sprite = textureTuple.Item1;
                                }
                            }
                        }
                        else
                            values[k].Item2.enabled = false;
                    }
                    panel.ItemPanels[j].BackplateImage.sprite = ItemBackplateEnabled;
                }
				else
				{
                    // Slots beyond the ingredient count are blanked and get the disabled
                    // backplate.
                    panel.ItemPanels[j].AmountText.text = string.Empty;
                    panel.ItemPanels[j].ItemText.text = string.Empty;
                    panel.ItemPanels[j].BackImage.enabled = panel.ItemPanels[j].Image.enabled = panel.ItemPanels[j].FrontImage.enabled = false;
                    panel.ItemPanels[j].BackplateImage.sprite = ItemBackplateDisabled;
                }
            }

			// True when the current simulation holds any entity state whose base is tagged
			// "Construction".
			bool manualBuild = (from kvp in GameData.Instance.CurrentSimulation.EntitiesByEntityState where kvp.Key.Base.Tags.Contains("Construction") select kvp).Any<KeyValuePair<EntityState, List<Entity>>>();

            _selectables.Add(panel.BuildButton);
            // The click handler captures this value, so a click does nothing while a construction
            // exists or ingredients are short; it reflects the state when this method ran, not
            // when the button is pressed.
            bool canBuild = manualBuild || !canMake;
            panel.BuildButton.onClick.AddListener(() =>
            {
                if (canBuild) return;
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
                // The tab index 0 and the current horizontal scrollbar value are stored on
                // GameData before the menu is closed.
                GameData.Instance.OpenAfterPlacedTab = 0;
                GameData.Instance.OpenAfterPlacedScroll = ScrollRect.horizontalScrollbar.value;
                GameData.Instance.PlaceBuilding(item, (placed) =>
                {
                    // A null result means nothing was placed, so no ingredients are deducted.
                    if (placed == null)
                        return;
                    // For each ingredient, matching stacks are consumed in inventory order:
                    // needing 5 with stacks of 3 and 4, the 3 is queued for removal and the 4 is
                    // reduced to 2. A stack exactly equal to the remainder is removed rather than
                    // left at 0.
                    foreach (var kvp in blueprint.IngredientIdAndAmounts)
                    {
                        var ingredientCount = Mathf.CeilToInt(kvp.Item2 * GameData.Instance.GetMultiplier(403));
                        if (GameData.Instance.BuildingDebugMode) ingredientCount = 0;
                        List<StaticItem> remove = new List<StaticItem>();
                        foreach (var invKvp in GameData.Instance.PlayerCharacter.Inventory)
                        {
                            if (kvp.Item1 == invKvp.Key.BaseItem.Id)
                            {
                                if (invKvp.Value > ingredientCount)
                                {
                                    GameData.Instance.PlayerCharacter.Inventory[invKvp.Key] -= ingredientCount;
                                    ingredientCount = 0;
                                    break;
                                }
                                else
                                {
                                    ingredientCount -= invKvp.Value;
                                    remove.Add(invKvp.Key);
                                    continue;
                                }
                            }
                        }
                        // Emptied stacks are removed only after the enumeration ends, since the
                        // dictionary cannot change while it is being enumerated.
                        foreach (var r in remove) GameData.Instance.PlayerCharacter.Inventory.Remove(r);
                        // Reaching this with a remainder means the inventory no longer covers the
                        // blueprint when placement completed.
                        if (ingredientCount > 0)
                            throw new System.Exception("Did not have all the ingredients to build building");
                    }
                }, false);
                // The menu closes right after placement starts, whether or not the callback has
                // run yet.
                GameData.Instance.CloseBuildingMenu(false, false);
            });
		}
        if (_selectables.Count > 0)
        {
            // The first build button becomes the parent's down target; every button goes up to the
            // first tab button, and left or right to its neighbours, with null at both ends so
            // navigation stops there.
            Parent.SetDownSelectable(_selectables[0]);
            for (int i = 0; i < _selectables.Count; i++)
            {
                Parent.Menu.Add(_selectables[i]);
                _selectables[i].navigation = new Navigation()
                {
                    mode = Navigation.Mode.Explicit,
                    selectOnUp = Parent.TabButtons[0],
                    selectOnLeft = i > 0 ? _selectables[i - 1] : null,
                    selectOnRight = i + 1 < _selectables.Count ? _selectables[i + 1] : null
                };
            }
        }
    }


    private void OnDisable()
    {
        for(int i =0; i < _selectables.Count; i++)
            Parent.Menu.Remove(_selectables[i]);

        // Cleared so the next OnEnable starts a fresh list instead of re-adding old buttons to
        // Parent.Menu.
        _selectables.Clear();
    }


    void Update()
    {
        // Only runs while a gamepad is active and something is selected, so mouse use never forces
        // scrolling.
        if (GameInputManager.GamepadActive && EventSystem.current.currentSelectedGameObject != null)
        {
            int index = -1;
            for(int i = 0; i < Panels.Count; i++)
            {
                // IsChildOf is also true for the panel itself, so selecting the panel or any
                // element inside it picks that panel.
                if (EventSystem.current.currentSelectedGameObject.transform.IsChildOf(Panels[i].Item2.transform))
                {
                    index = i;
                    break;
                }
            }
            if(index != -1)
                GameData.PutItemInContentInViewX(Panels[index].Item2.GetComponent<RectTransform>(), ScrollRect.content, ScrollRect.viewport);
        }
    }
}
