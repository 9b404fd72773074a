/*
 * Runs the crafting menu. The list shows blueprints whose product matches the Tags filter and the
 * selected dropdown option, with known blueprints first. A click makes a blueprint the shared
 * GameData.Instance.CurrentCraftingData. The ingredient panel compares required amounts with
 * inventory totals. Crafting marks that data as started, sets its crafting time and gives the
 * player a crafting task. OnEnable restarts the state, picks a default blueprint and rebuilds the
 * grid, whose gamepad navigation UpdateKnownBlueprints wires up by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class CraftingScreen : MonoBehaviour, ICancelHandler
{
    public Color NeedMoreTextColor = Color.red;
    public Color HaveEnoughTextColor = Color.black;
    public GameObject BlueprintItemPrefab;
    public GameObject ResourcePrefab;    
    public GameObject ProgressBarBackground;
    public GameObject ProgressBarFill;
    public ResultBox ResultBox;
    public GameObject BlueprintsContainer;
    public GameObject ResourcesContainer;
    public TMP_Dropdown2 Dropdown;
    public Button CancelButton;
    public Button CraftButton;
    public OptionLabel[] OptionLabels;
    public Button CloseButton;
    public Button CloseButton2;
    public SelectableMenu Menu;
    /// <summary>
    /// Id of the task that OnCraftClick looks up in BaseTask.AllTasksById.
    /// </summary>
    public static long CraftingTaskId = 502;
    /// <summary>
    /// Base filter terms for MatchTags; every product shown or selected here must match them.
    /// </summary>
    public string[] Tags;
    public RectTransform View;
    public RectTransform Content;
    public ScrollRect RightScroll;

    private List<BlueprintListItem> _blueprintListItems;
    private float _fullProgressWidth;
    private RectTransform _progressFillRect;
    /// <summary>
    /// Supplies the target entity of the crafting task, so it must be set before the craft button
    /// is clicked.
    /// </summary>
    internal Interactable Interactable;
    /// <summary>
    /// Last selected object, so the view scrolls only when the selection changes.
    /// </summary>
    private GameObject _prev;

    internal void ClickBlueprint(BlueprintListItem blueprintListItem)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        // Only interactable, known blueprints replace the crafting data. The new data starts
        // unstarted, with the full TimeToMake remaining.
        if (blueprintListItem.ThisButton.interactable)
        {
            var blueprint = blueprintListItem.ThisBlueprint;
            if (blueprint != null && 
                GameData.Instance.CurrentSimulation.KnownBlueprints.Contains(blueprint.Id))
            {
                GameData.Instance.CurrentCraftingData = new CurrentCraftingData
                {
                    Blueprint = blueprint,
                    RemainingTime = blueprint.TimeToMake,
                    Started = false
                };

                UpdateCraftButton();
            }
        }
    }

    /// <summary>
    /// For each ingredient, records the first inventory item with a matching Id and returns null as
    /// soon as one is missing. Amounts are not compared.
    /// </summary>
    private BaseItem[] HasIngredients(Blueprint recipe)
    {
        bool pass = true;
        BaseItem[] items = new BaseItem[4];
        int count = 0;
        foreach (Tuple<long, int> kvp in recipe.IngredientIdAndAmounts)
        {
            var hasIngredient = false;
            foreach (var kvp2 in GameData.Instance.PlayerCharacter.Inventory)
            {
                if (kvp2.Key.BaseItem.Id == kvp.Item1)
                {
                    hasIngredient = true;
                    items[count] = kvp2.Key.BaseItem;
                    count++;
                    break;
                }
            }

            if (!hasIngredient)
            {
                pass = false;
                break;
            }
        }

        if(pass)
        {
            return items;
        }
        return null;
    }

    void Start()
    {
        CloseButton.onClick.AddListener(() => Close(false));
        CloseButton2.onClick.AddListener(() => Close(false));

        // The background's width is the size of a full bar and is read once here; later progress
        // widths are fractions of it.
        _fullProgressWidth = ProgressBarBackground.GetComponent<RectTransform>().rect.width;
        _progressFillRect = ProgressBarFill.GetComponent<RectTransform>();

        // One dropdown option per OptionLabel, with the label localized from the UI string table;
        // the option index later picks that label's Tags.
        Dropdown.options = OptionLabels.Select(labelText =>
        new TMP_Dropdown2.OptionData()
        {
            text = GameData.GetLocalizedString(labelText.Label, StringTableId.UI_STRINGS),
            StringId = labelText.Label,
            StringTable = StringTableId.UI_STRINGS
        }).ToList();
    }

    public void OnDropdownChange(int value)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        UpdateKnownBlueprints();
    }

    private void Close(bool Mute=false)
    {
        GameData.Instance.CloseMenu(!Mute);
    }

    // Update is called once per frame
    void Update()
    {       
        UpdateProgressBar();
        var prevStarted = GameData.Instance.CurrentCraftingData.Started;
        if(GameData.Instance.CurrentCraftingData.Started && !prevStarted)
        {
            _progressFillRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
            ResultBox.BaseItem = BaseItem.AllItemsById[GameData.Instance.CurrentCraftingData.Blueprint.ProductId];
            ResultBox.Made = true;
            UpdateKnownBlueprints();
        }

        // With a gamepad, a newly selected item inside Content is scrolled into view.
        if(GameInputManager.GamepadActive && EventSystem.current.currentSelectedGameObject)
        {
            if(EventSystem.current.currentSelectedGameObject != _prev &&
               EventSystem.current.currentSelectedGameObject.transform.IsChildOf(Content))
            {
                GameData.PutItemInContentInView(
                    EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>(), 
                    Content, View
                );
            }

            _prev = EventSystem.current.currentSelectedGameObject;
        }

        // The right stick scrolls the right-hand panel; the negated delta keeps the stick and the
        // scroll moving the same way.
        if(GameInputManager.GamepadActive && Mathf.Abs(GameInputManager.RightStick.y) > 0.01f)
        {
            RightScroll.OnScroll(new PointerEventData(EventSystem.current)
            {
                scrollDelta = -GameInputManager.RightStick
            });
        }
    }

    private void UpdateProgressBar()
    {
        if (GameData.Instance.CurrentCraftingData.Started)
        {
            // The fill width is the elapsed share of TimeToMake times the full width: TimeToMake
            // 100, RemainingTime 25 and width 400 give (100-25)*400/100 = 300.
            _progressFillRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
                (GameData.Instance.CurrentCraftingData.Blueprint.TimeToMake -
                 GameData.Instance.CurrentCraftingData.RemainingTime) * _fullProgressWidth /
                GameData.Instance.CurrentCraftingData.Blueprint.TimeToMake);
        }
        else
        {
            _progressFillRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
        }
    }

    public void UpdateKnownBlueprints()
    {
        var interactables = new List<Selectable>();

        // Earlier list entries are destroyed before rebuilding, so repeated calls do not pile up
        // buttons.
        foreach(Transform child in BlueprintsContainer.transform)
        {
            Destroy(child.gameObject);
        }


        var query = Blueprint.All.ToList().AsEnumerable();

        var listKnown = new List<Blueprint>();
        foreach (var blueprint in query)
        {
            var passes = true;
            var item = BaseItem.AllItemsById[blueprint.ProductId];
            // A product must pass both the fixed Tags and, when not empty, the selected option's
            // comma-separated tags.
            passes = MatchTags(item, Tags);
            if (passes && !string.IsNullOrEmpty(OptionLabels[Dropdown.value].Tags))
            {
                passes = MatchTags(item, OptionLabels[Dropdown.value].Tags);
            }        
            
            

            
            if(passes)
            {
                listKnown.Add(blueprint);
            }
        }

        RectTransform bpContainer = BlueprintsContainer.GetComponent<RectTransform>();




        var listUnknown = new List<Blueprint>();
        _blueprintListItems = new List<BlueprintListItem>();
        foreach (var blueprint in listKnown)
        {
            if (GameData.Instance.CurrentSimulation.KnownBlueprints.Contains(blueprint.Id))
            {
                BlueprintListItem tempBottle = Instantiate(BlueprintItemPrefab, BlueprintsContainer.transform).GetComponent<BlueprintListItem>();
                tempBottle.ParentScreen = this;
                tempBottle.ThisBlueprint = blueprint;
                // Known blueprints are locked while crafting has started, so the selection cannot
                // change mid-craft.
                tempBottle.ThisButton.interactable = !GameData.Instance.CurrentCraftingData.Started;
                tempBottle.KnownBlueprint = true;
                //Lol, hack because nested scroll rects are acting up
                tempBottle.ThisButton.enabled = false;
                tempBottle.ThisButton.enabled = true;
                _blueprintListItems.Add(tempBottle);

                interactables.Add(tempBottle.ThisButton);

                
            }
            else
            {
                listUnknown.Add(blueprint);
            }
        }

        // Unknown blueprints are placed after all known ones and are not added to
        // _blueprintListItems.
        foreach (var blueprint in listUnknown)
        {
            BlueprintListItem tempBottle = Instantiate(BlueprintItemPrefab, BlueprintsContainer.transform).GetComponent<BlueprintListItem>();
            tempBottle.ParentScreen = this;
            tempBottle.ThisBlueprint = blueprint;

            interactables.Add(tempBottle.ThisButton);
        }

        Menu.Clear();

        // The entries form a three-column grid in list order, and each entry gets explicit
        // neighbours. Left and right search the same row for the nearest interactable entry. Right
        // falls back to CraftButton and up falls back to Dropdown. Down clamps to the last entry,
        // so a short final row is still reachable. With 7 entries, entry 4 (row 1, column 1) gets
        // left 3, right 5, up 1 and down 6, each if interactable.
        for (int i = 0; i < interactables.Count; i++)
        {
            const int COLUMNS = 3;

            Menu.Add(interactables[i]);

            int col = i % COLUMNS;
            int row = i / COLUMNS;

            Selectable right = CraftButton;
            for (int j = col + 1; j < COLUMNS && row*COLUMNS+j < interactables.Count; j++)
            {
                if(interactables[row*COLUMNS+j].interactable)
                {
                    right = interactables[row*COLUMNS+j];
                    break;
                }
            }

            Selectable left = null;
            for (int j = col - 1; j >= 0; j--)
            {
                if(interactables[row*COLUMNS+j].interactable)
                {
                    left = interactables[row*COLUMNS+j];
                    break;
                }
            }

            Selectable down = null;
            for (int j = row + 1; col + j*COLUMNS < interactables.Count + COLUMNS; j++)
            {
                if(interactables[Math.Min(interactables.Count-1, col+j*COLUMNS)].interactable)
                {
                    down = interactables[Math.Min(interactables.Count-1, col+j*COLUMNS)];
                    break;
                }
            }

            Selectable up = Dropdown;
            for (int j = row - 1; col + j*COLUMNS >= 0; j--)
            {
                if(interactables[col+j*COLUMNS].interactable)
                {
                    up = interactables[col+j*COLUMNS];
                    break;
                }
            }

            interactables[i].navigation = new Navigation()
            {
                mode = Navigation.Mode.Automatic,
                selectOnLeft = left,
                selectOnRight = right,
                selectOnDown = down,
                selectOnUp = up
            };
        }

        // Dropdown and CraftButton lead into the first grid entry, or to nothing when the list is
        // empty.
        Dropdown.navigation = new Navigation()
        {
            mode = Navigation.Mode.Automatic,
            selectOnDown = interactables.FirstOrDefault()
        };

        Menu.Add(Dropdown);

        CraftButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Automatic,
            selectOnLeft = interactables.FirstOrDefault()
        };

        Menu.Add(CraftButton);
    }

    public bool MatchTags(BaseItem item, string tags)
    {
        return MatchTags(item, tags.Split(','));
    }

    /// <summary>
    /// Every term must pass. A leading "!" negates a term. An "Entity:" prefix checks the tags of
    /// the entity named by the item's "EntityId" value. For example, "Food,!Raw" needs Food and
    /// rejects Raw. A negated Entity term passes items without an EntityId, and a plain Entity term
    /// fails them.
    /// </summary>
    public bool MatchTags(BaseItem item, string[] tags)
    {
        foreach(var tagSearch in tags)
        {
            if(tagSearch[0] == '!')
            {
                var tag = tagSearch.Substring(1);
                if(tag.StartsWith("Entity:"))
                {
                    
                    if(item.Values.ContainsKey("EntityId"))
                    {
                        tag = tag.Substring("Entity:".Length);
                        
                        var itemEntity = BaseEntity.BaseEntityById[long.Parse(item.Values["EntityId"])];
                        if(itemEntity.Tags.Contains(tag))
                        {
                            return false;
                        }
                    }
                }
                else if(item.Tags.Contains(tag))
                {
                    return false;
                }
            }
            else
            {
                var tag = tagSearch.Substring(0);
                if(tag.StartsWith("Entity:"))
                {
                    if(item.Values.ContainsKey("EntityId"))
                    {
                        tag = tag.Substring("Entity:".Length);
                        
                        var itemEntity = BaseEntity.BaseEntityById[long.Parse(item.Values["EntityId"])];
                        if(!itemEntity.Tags.Contains(tag))
                        {
                            return false;
                        }
                    }
                    else
                    {
                        return false;
                    }
                }
                else if(!item.Tags.Contains(tag))
                {
                    return false;
                }                
            }
        }

        return true;
    }

    public void OnEnable()
    {
        MenuManager.RegisterMenu(Menu);

        // Reopening the menu always clears Started, so the bar and buttons show an idle state.
        GameData.Instance.CurrentCraftingData.Started = false;
        if (_progressFillRect != null)
        {
            UpdateProgressBar();
        }

        // A blueprint kept from another crafting station is dropped when its product fails this
        // screen's Tags.
        if (GameData.Instance.CurrentCraftingData.Blueprint != null &&
            !MatchTags(BaseItem.AllItemsById[GameData.Instance.CurrentCraftingData.Blueprint.ProductId], Tags))
        {
            GameData.Instance.CurrentCraftingData.Blueprint = null;
        }

        // Falls back to the first known blueprint, in KnownBlueprints order, whose product matches
        // Tags.
        if (GameData.Instance.CurrentCraftingData.Blueprint == null && 
            GameData.Instance.CurrentSimulation.KnownBlueprints.Count > 0)
        {
            // If no known recipe matches, the blueprint stays null.
            GameData.Instance.CurrentCraftingData.Blueprint = 
                GameData.Instance.CurrentSimulation.KnownBlueprints
                    .Where(blueprint => MatchTags(BaseItem.AllItemsById[Blueprint.BlueprintsById[blueprint].ProductId], Tags))
                    .Select(blueprint => Blueprint.BlueprintsById[blueprint])
                    .FirstOrDefault();
        }

        if (GameData.Instance && GameData.Instance.CurrentCraftingData.Blueprint != null)
        {
            var started = GameData.Instance.CurrentCraftingData.Started;
            var remainingTime = GameData.Instance.CurrentCraftingData.RemainingTime;
            ResultBox.BaseItem = BaseItem.AllItemsById[GameData.Instance.CurrentCraftingData.Blueprint.ProductId];
        }
        else
        {
            ResultBox.BaseItem = null;
        }

        UpdateCraftButton();
        // Listeners are removed before being added on each enable, so repeated opens do not
        // stack handlers.
        CraftButton.onClick.RemoveListener(OnCraftClick);
        CraftButton.onClick.AddListener(OnCraftClick);

        // Cancel is usable only while crafting has started, which here is right after the reset
        // above, so it starts disabled.
        CancelButton.interactable = GameData.Instance.CurrentCraftingData.Started;
        CancelButton.onClick.RemoveListener(OnCancelClick);
        CancelButton.onClick.AddListener(OnCancelClick);

        UpdateKnownBlueprints();
    }

    public void OnDisable()
    {
        // Closes any open dropdown list so it does not stay on screen after the menu hides.
        Dropdown.Hide();
    }

    private void UpdateCraftButton()
    {
        // Ingredient rows are rebuilt from scratch on every call.
        foreach (Transform child in ResourcesContainer.transform)
        {
            Destroy(child.gameObject);
        }

        var data = GameData.Instance.CurrentCraftingData;

        if (data.Blueprint != null)
        {
            var allEnough = false;
            foreach (var kvp in data.Blueprint.IngredientIdAndAmounts)
            {
                ResourceTemplate temp = Instantiate(ResourcePrefab, ResourcesContainer.transform).GetComponent<ResourceTemplate>();
                var item = BaseItem.AllItemsById[kvp.Item1];
                temp.ItemBox.StaticItem = new StaticItem(item, null);
                temp.ItemBox.ThisButton.enabled = false;
                // Counts are summed over every inventory entry with the ingredient's Id, so stacks
                // of 3 and 4 show "7 / 5" in the enough colour.
                var totalItems = 0;
                foreach (var kvp2 in GameData.Instance.PlayerCharacter.Inventory)
                {
                    if (kvp2.Key.BaseItem.Id == kvp.Item1)
                    {
                        totalItems += kvp2.Value;
                    }
                }
                temp.ItemBox.QuantityText.text = string.Empty;
                temp.QuantityText.text = $"{totalItems} / {kvp.Item2}";
                if (totalItems >= kvp.Item2)
                {
                    temp.QuantityText.color = HaveEnoughTextColor;
                }
                else
                {
                    // This flag is set when any ingredient is short, and it keeps the craft button
                    // disabled.
                    allEnough = true;
                    temp.QuantityText.color = NeedMoreTextColor;
                }
                temp.NameText.text = item.GetDisplayName();
            }

            this.ResultBox.BaseItem = BaseItem.AllItemsById[GameData.Instance.CurrentCraftingData.Blueprint.ProductId];
            CraftButton.interactable = !GameData.Instance.CurrentCraftingData.Started && !allEnough;
            // CraftButton's left neighbour is the list entry for the current blueprint, or the
            // first list entry when that blueprint is not listed.
            if(_blueprintListItems != null)
            {
                CraftButton.navigation = new Navigation()
                {
                    mode = Navigation.Mode.Automatic,
                    selectOnLeft = (_blueprintListItems.FirstOrDefault(blueprint => data.Blueprint == blueprint.ThisBlueprint)?.ThisButton ?? _blueprintListItems[0].ThisButton)
                };
            }
        }
    }

    private void OnCancel()
    {
        GameData.Instance.CloseMenu(true);
        gameObject.SetActive(false);
    }

    private void OnCancelClick()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        if(GameData.Instance.CurrentCraftingData.Started)
        {
            // Cancelling only clears Started and refreshes the panel; inventory and RemainingTime
            // are left as they are.
            GameData.Instance.CurrentCraftingData.Started = false;
            UpdateCraftButton();
        }

        return;
    }

    private void OnCraftClick()
    {
        // Crafting starts only when the button is enabled and the player has no current task.
        if (CraftButton.interactable && GameData.Instance.PlayerCharacter.CurrentTask == null)
        {
            GameData.Instance.CurrentCraftingData.Started = true;      
            CancelButton.interactable = true;
            // The crafting time is TimeToMake divided by the CookTime multiplier and rounded down:
            // 90 with a multiplier of 2 gives 45.
            GameData.Instance.CurrentCraftingData.RemainingTime = Mathf.FloorToInt(GameData.Instance.CurrentCraftingData.Blueprint.TimeToMake / GameData.Instance.GetMultiplier(GameData.BonusEffect.CookTime));
            GameData.Instance.PlayerCharacter.CurrentTask = new CurrentTask
            {
                BaseTask = BaseTask.AllTasksById[CraftingTaskId],
                TargetEntity = Interactable.Data.Entity
            };
            GameInputManager.Instance.ClearInteract();
            Close(true);
        }
    }

    /// <summary>
    /// Throws when any ingredient has no inventory entry with a matching Id, then refreshes the
    /// ingredient panel.
    /// </summary>
    private void OnBlueprintClicked(Blueprint blueprint)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

        var left = 0;
        foreach (var tuple in blueprint.IngredientIdAndAmounts)
        {
            StaticItem item = null;
            foreach (var itemKvp in GameData.Instance.PlayerCharacter.Inventory)
            {
                if (itemKvp.Key.BaseItem.Id == tuple.Item1)
                {
                    item = itemKvp.Key;
                    break;
                }
            }

            if(item == null)
            {
                throw new Exception("Could not find recipe ingredient");
            }

            left++;
        }

        UpdateCraftButton();
    }

    /// <summary>
    /// The ICancelHandler entry point; it closes the menu and deactivates this object.
    /// </summary>
    public void OnCancel(BaseEventData eventData)
    {
        OnCancel();
    }
}
