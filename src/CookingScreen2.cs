/*
 * Runs a cooking screen tied to one kitchen entity. The player fills ingredient boxes one at a
 * time through the item chooser, or all at once by picking a recipe from a filtered two-column
 * list, then sets a batch quantity, starts cooking and later collects the product. Lasting state
 * sits on the kitchen's EntityState: status keys such as Cooking, CookTime, TotalCookTime and
 * Number, inventory slot 0 for the finished product, and slots 1 and up for the ingredients used.
 * Initialize has to set the kitchen before OnEnable reads it, and per-frame Update polls the
 * Cooking flag to move the progress bar and to show the product once cooking ends. Most actions
 * end by calling UpdateKnownRecipes, which rebuilds the list and rewires explicit gamepad
 * navigation.
 */
using SocialSimulator.Data;

using System;
using System.Collections.Generic;
using System.Linq;

using FMODUnity;
using TMPro;
using UnityEngine.UI;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

public class CookingScreen2 : MonoBehaviour, ICancelHandler
{
    public GameObject RecipeItemPrefab;
    public GameObject RecipeItemSeperatorPrefab;

    /// <summary>
    /// Box i mirrors kitchen inventory slot i + 1. UpdateQuantityButtons reads indices 0 to 4, so
    /// the array needs at least five entries.
    /// </summary>
    public IngredientBox[] CurrentIngredients;

    public GameObject ProgressBarBackground;
    public GameObject ProgressBarFill;

    public ResultBox ResultBox;

    public GameObject FirstColumn;
    public GameObject SecondColumn;
    public GameObject ContentContainer;
    public float RowHeight;

    public float ColumnSeperatorMargin; // how much to extend the ends of the column seperators (because it's ugly otherwise)

    public TMP_Dropdown2 Dropdown;
    /// <summary>
    /// Layout cursor for UpdateKnownRecipes: currentColumn alternates 0/1 as items are placed, and
    /// the two flags track whether the first row is complete so that separators begin from the
    /// second row.
    /// </summary>
    int currentColumn;
    bool lastFirstRow;
    bool firstRowDone;


    public Button CookButton;
    public Button CloseButton;
    public Button CloseButton2;

    /// <summary>
    /// Parallel to OptionTags: Dropdown.value indexes both, so the arrays must have the same length
    /// and order.
    /// </summary>
    public string[] OptionLabels;
    public string[] OptionTags;

    public SelectableMenu Menu;

    public Button PlusButton;
    public Button MinusButton;
    public TextMeshProUGUI Quantity;
    public ScrollRect RecipeScroll;
    /// <summary>
    /// Batch size, kept in step with the kitchen's "Number" status by SetQuantity.
    /// </summary>
    int _quantity;

    /// <summary>
    /// Box that the item chooser will fill when ingredientCallback fires.
    /// </summary>
    IngredientBox _openedItem;

    /// <summary>
    /// Kitchen whose EntityState holds the status keys and inventory slots; set only by Initialize.
    /// </summary>
    Entity _kitchen;

    /// <summary>
    /// Local copy of the "Cooking" status, refreshed each frame by Update(bool) and set early by
    /// OnCookClick.
    /// </summary>
    bool _cooking;
    /// <summary>
    /// Width of the fill's parent, read once in Start; the fill is sized as a fraction of it.
    /// </summary>
    float _fullProgressWidth;
    RectTransform _progressFillRect;

    /// <summary>
    /// Does nothing while cooking or while a product waits in slot 0. Candidates are player stacks
    /// tagged Ingredient whose base item is not already in another box. The clicked box's own item
    /// stays on offer, so the player can keep it or swap it. The box is stored in _openedItem so
    /// the chooser's callback knows which one to fill.
    /// </summary>
    internal void OnIngredientClicked(IngredientBox ingredientBox)
    {
        if (!_cooking && !_kitchen.EntityState.Inventory.ContainsKey(0))
        {
            List<StaticItem> items = new List<StaticItem>();
            foreach (var x in GameData.Instance.PlayerCharacter.Inventory.Keys)
            {
                if (x.BaseItem.Tags.Contains("Ingredient") && !items.Contains(x))
                {
                    bool alreadyAdded = false;
                    foreach(IngredientBox ib in CurrentIngredients)
                    {
                        if(ib != ingredientBox && ib.BaseItem == x.BaseItem)
                        {
                            alreadyAdded = true;
                            break;
                        }
                    }

                    if(!alreadyAdded)
                        items.Add(x);
                }
            }
            _openedItem = ingredientBox;
            GameData.Instance.ItemChooser.OpenWithItems(items, ingredientCallback);
        }
    }

    /// <summary>
    /// Only acts for a known recipe whose list item was enabled by UpdateKnownRecipes, meaning its
    /// ingredients are on hand, nothing is cooking and no product is shown.
    /// </summary>
    internal void ClickRecipe(RecipeListItem recipeListItem)
    {
        Recipe recipe = recipeListItem.ThisRecipe;
        if (recipeListItem.ItemEnabled && recipe != null && GameData.Instance.CurrentSimulation.KnownRecipes.Contains(recipe.Id))
            OnRecipeClicked(recipe);
    }

    /// <summary>
    /// Returns one base item per recipe ingredient in recipe order, or null as soon as any
    /// ingredient id has no stack in the player inventory. A single stack of any size counts as
    /// having it. Callers only test the result against null.
    /// </summary>
    private BaseItem[] HasIngredients(Recipe recipe)
    {
        bool contains = true;
        BaseItem[] ingredients = new BaseItem[5];
        int j = 0;

        foreach (var ingredientId in recipe.IngredientIds)
        {
            bool hasIngredient = false;

            foreach (var i in GameData.Instance.PlayerCharacter.Inventory)
            {
                if (i.Key.BaseItem.Id == ingredientId)
                {
                    hasIngredient = true;
                    ingredients[j] = i.Key.BaseItem;
                    j++;
                    break;
                }
            }

            if (!hasIngredient)
            {
                contains = false;
                break;
            }
        }

        return contains ? ingredients : null;
    }

    /// <summary>
    /// Locks both quantity buttons while cooking or while a product waits. Otherwise it clamps the
    /// batch size to what every chosen ingredient allows and then sets which button can be pressed.
    /// </summary>
    private void UpdateQuantityButtons()
    {
        bool resultPresent = _kitchen.EntityState.Inventory.ContainsKey(0);
        if(_cooking || resultPresent)
        {
            PlusButton.interactable = false;
            MinusButton.interactable = false;
            return;
        }

        // Starts at 4 and falls to the smallest total owned of any chosen ingredient. For example,
        // 3 of A across stacks and 10 of B gives max 3. With no ingredient chosen, max stays 4.
        int max = 4;
        for (int i = 0; i < 5; i++)
        {
            if (CurrentIngredients[i] != null && CurrentIngredients[i].BaseItem != null)
            {
                int inInventory = 0;
                foreach (var kvp in GameData.Instance.PlayerCharacter.Inventory)
                {
                    if(kvp.Key.BaseItem == CurrentIngredients[i].BaseItem)
                        inInventory += kvp.Value;
                }

                max = Math.Min(inInventory, max);
            }
        }
        // A quantity above the new max is pulled down, never below 1.
        if(_quantity > max)
            SetQuantity(Math.Max(max, 1));

        bool plus = false;
        bool minus = false;
        // Focus is recorded before interactable changes so that, if the focused button becomes
        // disabled at a limit, focus can move to the other button instead of being stranded.
        if (EventSystem.current.currentSelectedGameObject == MinusButton.gameObject)
            minus = true;
        if (EventSystem.current.currentSelectedGameObject == PlusButton.gameObject)
            plus = true;

        MinusButton.interactable = _quantity != 1;
        PlusButton.interactable = _quantity != max;

        if (minus && !MinusButton.interactable && PlusButton.interactable)
            PlusButton.Select();
        if (plus && !PlusButton.interactable && MinusButton.interactable)
            MinusButton.Select();
    }

    /// <summary>
    /// Skips work when the value is unchanged. Otherwise it updates the label and writes "Number"
    /// into a copied status dictionary, so the kitchen remembers the batch size when the screen
    /// reopens (see OnEnable).
    /// </summary>
    private void SetQuantity(int quantity)
    {
        if (quantity != _quantity)
        {
            _quantity = quantity;
            Quantity.text = _quantity.ToString();
            var prev = _kitchen.EntityState;
            var statuses = _kitchen.EntityState.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
            statuses["Number"] = _quantity;
            _kitchen.SetStatus(statuses);
            // The change is reported to the simulation only when SetStatus replaced the state
            // object, and the old one is passed along.
            if (_kitchen.EntityState != prev)
            GameData.Instance.CurrentSimulation.SetSingleEntityState(prev, _kitchen);
        }
    }


    /// <summary>
    /// No range check here: UpdateQuantityButtons, which runs right after, keeps the button
    /// disabled once the quantity reaches max.
    /// </summary>
    private void OnPlusClicked()
    {
        SetQuantity(_quantity + 1);
        UpdateQuantityButtons();
        UpdateKnownRecipes();
    }

    /// <summary>
    /// No range check here: UpdateQuantityButtons keeps the button disabled at 1.
    /// </summary>
    private void OnMinusClicked()
    {
        SetQuantity(_quantity - 1);
        UpdateQuantityButtons();
        UpdateKnownRecipes();
    }

    /// <summary>
    /// A null choice clears the box. The refresh order updates the cook button and result preview
    /// first, then the quantity limits, then the list, which uses the new interactable states.
    /// </summary>
    void ingredientCallback(StaticItem obj)
    {
        _openedItem.BaseItem = (obj == null) ? null : obj.BaseItem;
        UpdateCookButton();
        UpdateQuantityButtons();
        UpdateKnownRecipes();
    }

    /// <summary>
    /// Runs once. It wires button listeners, caches the progress bar geometry and builds localized
    /// dropdown options from OptionLabels while keeping each label's string id.
    /// </summary>
    private void Start()
    {
        CloseButton.onClick.AddListener(Close);
        CloseButton2.onClick.AddListener(Close);
        PlusButton.onClick.AddListener(OnPlusClicked);
        MinusButton.onClick.AddListener(OnMinusClicked);
        CookButton.onClick.AddListener(OnCookClick);

        // Taken from the parent because the fill itself is resized; its own width would not give
        // the full bar.
        _fullProgressWidth = ProgressBarFill.transform.parent.GetComponent<RectTransform>().rect.width;
        _progressFillRect = ProgressBarFill.GetComponent<RectTransform>();

        Dropdown.options = OptionLabels.Select(labelText => new TMP_Dropdown2.OptionData()
        {
            text = GameData.GetLocalizedString(labelText, StringTableId.UI_STRINGS),
            StringId = labelText,
            StringTable = StringTableId.UI_STRINGS
        }).ToList();
    }

    /// <summary>
    /// Requires _kitchen to be set, since it reads the kitchen status straight away. It restores
    /// the saved batch size or defaults to 1, registers the menu, and while cooking shows the
    /// expected product as not yet made.
    /// </summary>
    public void OnEnable()
    {
        if(_kitchen.EntityState.Status.ContainsKey("Number"))
            SetQuantity((int)_kitchen.EntityState.Status["Number"]);
        else
            SetQuantity(1);

        MenuManager.RegisterMenu(Menu);
        if(_cooking)
        {
            var recipe = MatchRecipe();
            if(recipe != Recipe.FailedRecipe && GameData.Instance.CurrentSimulation.KnownRecipes.Contains(recipe.Id))
            {
                ResultBox.BaseItem = BaseItem.AllItemsById[recipe.ProductId];
                ResultBox.Made = false;
            }
            else
            {
                ResultBox.BaseItem = null;
            }
        }
        // The RectTransform converts to bool through Unity's object operator, so this passes true
        // when the fill exists and forces a progress refresh on opening.
        Update(_progressFillRect);
        UpdateQuantityButtons();
        UpdateKnownRecipes();
    }

    public void OnDropdownChange(int value)
    {
        UpdateKnownRecipes();
    }

    /// <summary>
    /// Close-button path; OnCancel does the same but passes false to CloseMenu.
    /// </summary>
    private void Close()
    {
        GameData.Instance.CloseMenu();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Update(false) only refreshes the bar while cooking or on the frame cooking stops. With a
    /// gamepad, the right stick scrolls the recipe list and the focused recipe is kept in view.
    /// </summary>
    void Update()
    {
        Update(false);

        if (GameData.Instance != null && GameInputManager.GamepadActive)
        {
            // The small dead zone stops stick noise from nudging the scroll.
            if (GameInputManager.GamepadActive && Math.Abs(GameInputManager.RightStick.y) > 0.01f)
            {
                RecipeScroll.OnScroll(new PointerEventData(EventSystem.current)
                {
                    scrollDelta = GameInputManager.RightStick
                });
            }

            var selected = EventSystem.current.currentSelectedGameObject;
            if (selected != null && selected.transform.IsChildOf(RecipeScroll.transform))
            {
                GameData.PutItemInContentInView(
                    EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>(),
                    RecipeScroll.content, RecipeScroll.viewport
                );
            }
        }
    }

    /// <summary>
    /// wasCooking captures the previous frame's flag. The branch therefore runs while cooking, when
    /// forced, and once more on the frame the kitchen's Cooking status drops, which is when the
    /// finished product is shown.
    /// </summary>
    void Update(bool CheckCooking)
    {
        bool wasCooking = _cooking;
        _cooking = (_kitchen != null) && (_kitchen.EntityState.Status["Cooking"] == 1);
        if (CheckCooking || wasCooking)
        {
            if (_cooking)
            {
                // CookTime is set equal to TotalCookTime when cooking starts, so the fill begins
                // empty. With TotalCookTime 60, CookTime 15 and a 300-wide bar, the width is (60 -
                // 15) * 300 / 60 = 225.
                if (_progressFillRect != null)
                    _progressFillRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 
                        (_kitchen.EntityState.Status["TotalCookTime"] - _kitchen.EntityState.Status["CookTime"]) * _fullProgressWidth / _kitchen.EntityState.Status["TotalCookTime"]);
            }
            else
            {
                // Not cooking: the bar empties, the boxes are cleared and redrawn, and the product
                // in slot 0, if any, is shown as made, which disables the recipe list and the cook
                // button until it is collected.
                if (_progressFillRect != null)
                    _progressFillRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);
                foreach (var box in CurrentIngredients)
                {
                    box.BaseItem = null;
                    box.Update();
                }

                ResultBox.BaseItem = _kitchen.EntityState.Inventory.ContainsKey(0) && _kitchen.EntityState.Inventory[0] != null 
                    && _kitchen.EntityState.Inventory[0].Count > 0 ? 
                        _kitchen.EntityState.Inventory[0][0].Item1.BaseItem : null;
                ResultBox.Made = ResultBox.BaseItem != null;


                UpdateKnownRecipes();
            }

        }
    }

    /// <summary>
    /// Rebuilds the whole recipe list and all explicit navigation. Known recipes come first and
    /// become selectable buttons; unknown ones follow as display-only entries. The plus/minus focus
    /// is captured first so it can be restored after the rebuild.
    /// </summary>
    public void UpdateKnownRecipes()
    {
        bool plus = false;
        bool minus = false;
        if (EventSystem.current.currentSelectedGameObject == MinusButton.gameObject)
            minus = true;
        if (EventSystem.current.currentSelectedGameObject == PlusButton.gameObject)
            plus = true;

        Menu.Clear();

        Selectable firstItem = null;
        List<Selectable> firstColumn = new List<Selectable>();
        List<Selectable> secondColumn = new List<Selectable>();

        // Destroy is deferred to the end of the frame, so the new items are added alongside the
        // old ones until then.
        foreach(Transform d in FirstColumn.transform)
            Destroy(d.gameObject);
        foreach(Transform col in SecondColumn.transform)
            Destroy(col.gameObject);

        List<Recipe> knownRecipes = Recipe.All.ToList();
        List<Recipe> recipes = new List<Recipe>();

        // FailedRecipe is never listed. The dropdown's OptionTags entry is a comma-separated list:
        // each tag must be on the product, and a tag prefixed with '!' must be absent. For
        // example, "Food,!Drink" keeps products tagged Food but not Drink. An empty entry keeps
        // every recipe.
        foreach (Recipe recipe in knownRecipes)
        {
            if (recipe != Recipe.FailedRecipe)
            {
                bool okTag = true;
                if (!string.IsNullOrEmpty(OptionTags[Dropdown.value]))
                {
                    foreach (string requiredTag in OptionTags[Dropdown.value].Split(','))
                    {
                        if (requiredTag[0] == '!') // inverted require
                        {
                            if (!BaseItem.AllItemsById[recipe.ProductId].Tags.Contains(requiredTag.Substring(1)))
                                continue;
                            else
                            {
                                okTag = false;
                                break;
                            }
                        }
                        else if (!BaseItem.AllItemsById[recipe.ProductId].Tags.Contains(requiredTag))
                        {
                            okTag = false;
                            break;
                        }
                    }
                }
                if (okTag)
                    recipes.Add(recipe);
            }
        }

        // update container height to fit 2 column format
        var rect = ContentContainer.GetComponent<RectTransform>();
        // Two items per row, rounded up: 5 recipes give (5 + 1) / 2 = 3 rows.
        rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, ((recipes.Count + 1) / 2) * RowHeight);

        List<Recipe> unknownRecipes = new List<Recipe>();
        currentColumn = 0;
        firstRowDone = false;
        lastFirstRow = false;

        // Known recipes alternate columns starting with the first, so firstColumn.Count is always
        // equal to secondColumn.Count or one greater. The second-column navigation below relies on
        // this.
        foreach (Recipe recipe in recipes)
        {
            if (GameData.Instance.CurrentSimulation.KnownRecipes.Contains(recipe.Id))
            {
                Transform itemSpawn;
                List<Selectable> myList;
                if (currentColumn == 0)
                {
                    itemSpawn = FirstColumn.transform;
                    myList = firstColumn;
                    currentColumn++;
                }
                else
                {
                    itemSpawn = SecondColumn.transform;
                    currentColumn = 0;
                    myList = secondColumn;
                    lastFirstRow = true;
                }

                // Trace: item 1 goes left with no separator; item 2 goes right and marks the first
                // row done; from item 3 on, each item gets a separator above it.
                if (firstRowDone)
                {
                    Instantiate(RecipeItemSeperatorPrefab, itemSpawn);
                }
                else if (lastFirstRow)
                {
                    firstRowDone = true;
                }

                RecipeListItem item = Instantiate(RecipeItemPrefab, itemSpawn).GetComponent<RecipeListItem>();

                item.ParentScreen = this;
                item.ThisRecipe = recipe;
                item.ThisButton.interactable = true;
                // Enabled only with the ingredients on hand, nothing cooking and no product or
                // preview in the result box. The two color sets show the difference.
                item.ItemEnabled = (HasIngredients(recipe) != null) && (!_cooking) && ResultBox.BaseItem == null;
                item.ThisButton.colors = item.ItemEnabled ? item.Colors[0] : item.Colors[1];
                item.KnownRecipe = true;
                // Turning the button off and on again makes it reapply its transition, so the
                // newly assigned colors show at once.
                item.ThisButton.enabled = false;
                item.ThisButton.enabled = true;
                if (firstItem == null)
                    firstItem = item.ThisButton;

                myList.Add(item.ThisButton);
                Menu.Add(item.ThisButton);
            }
            else
            {
                unknownRecipes.Add(recipe);
            }
        }

        // Unknown recipes continue the same column and separator alternation but are not added to
        // the menu or to navigation, so they cannot be selected.
        foreach(Recipe recipe in unknownRecipes)
        {
            Transform itemSpawn;
            if (currentColumn == 0)
            {
                itemSpawn = FirstColumn.transform;
                currentColumn++;
            }
            else
            {
                itemSpawn = SecondColumn.transform;
                currentColumn = 0;
                lastFirstRow = true;
            }

            if (firstRowDone)
            {
                Instantiate(RecipeItemSeperatorPrefab, itemSpawn);
            }
            else if (lastFirstRow)
            {
                firstRowDone = true;
            }

            RecipeListItem item = Instantiate(RecipeItemPrefab, itemSpawn).GetComponent<RecipeListItem>();
            item.ParentScreen = this;
            item.ThisRecipe = recipe;
        }

        // With no selectable recipe, controls that would move left into the list go to the
        // dropdown instead.
        if (firstItem == null)
            firstItem = Dropdown;

        // Up from the top row goes to the dropdown. Right goes to the item in the same row, or for
        // an odd last item to the result box when a product waits, otherwise to the first
        // ingredient box.
        for (int i = 0; i < firstColumn.Count; i++)
        {
            var item = firstColumn[i];
            item.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnDown = i + 1 < firstColumn.Count ? firstColumn[i + 1] : null,
                selectOnUp = i - 1 >= 0 ? firstColumn[i - 1] : Dropdown,
                selectOnRight = i < secondColumn.Count ? secondColumn[i] : (_kitchen.EntityState.Inventory.ContainsKey(0) ? ResultBox.ThisButton : CurrentIngredients[0].ThisButton)
            };
            Menu.Add(firstColumn[i]);
        }

        // firstColumn[i] always exists here because the first column holds at least as many items
        // as the second.
        for (int i = 0; i < secondColumn.Count; i++)
        {
            var item = secondColumn[i];
            item.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnDown = i + 1 < secondColumn.Count ? secondColumn[i + 1] : null,
                selectOnUp = i - 1 >= 0 ? secondColumn[i - 1] : Dropdown,
                selectOnLeft = firstColumn[i],
                selectOnRight = _kitchen.EntityState.Inventory.ContainsKey(0) ? ResultBox.ThisButton : CurrentIngredients[0].ThisButton
            };
            Menu.Add(secondColumn[i]);
        }

        // Boxes form a left-right chain whose left end leads back into the list. Down goes to
        // Cook. Up goes to the result box when a product waits, otherwise to whichever quantity
        // button is enabled.
        for (int i = 0; i < CurrentIngredients.Length; i++)
        {
            var button = CurrentIngredients[i].ThisButton;
            button.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnDown = CookButton,
                selectOnUp = _kitchen.EntityState.Inventory.ContainsKey(0) ? ResultBox.ThisButton : MinusButton.interactable ? MinusButton : PlusButton,
                selectOnLeft = i > 0 ? CurrentIngredients[i - 1].ThisButton : firstItem,
                selectOnRight = i + 1 < CurrentIngredients.Length ? CurrentIngredients[i + 1].ThisButton : null
            };
            Menu.Add(CurrentIngredients[i].ThisButton);
        }

        // Right skips a locked first ingredient box and goes straight to Cook.
        Dropdown.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnDown = firstItem,
            selectOnRight = _kitchen.EntityState.Inventory.ContainsKey(0) ? ResultBox.ThisButton : CurrentIngredients[0].ThisButton.interactable ? CurrentIngredients[0].ThisButton : CookButton
        };
        Menu.Add(Dropdown);

        CookButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = CurrentIngredients[0].ThisButton,
            selectOnLeft = firstItem
        };
        Menu.Add(CookButton);

        // The result box joins navigation only while slot 0 holds a product.
        if (_kitchen.EntityState.Inventory.ContainsKey(0))
        {
            Button selectable = ResultBox.ThisButton;
            selectable.navigation = new Navigation()
            {
                mode = Navigation.Mode.Explicit,
                selectOnLeft = firstItem,
                selectOnDown = CurrentIngredients[0].ThisButton.interactable ? CurrentIngredients[0].ThisButton : CookButton,
                selectOnRight = PlusButton.interactable ? PlusButton : MinusButton
            };
            Menu.Add(ResultBox.ThisButton);
        }

        Menu.Add(PlusButton);
        Button selectable2 = PlusButton;
        selectable2.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnLeft = firstItem,
            selectOnDown = MinusButton.interactable ? MinusButton : CurrentIngredients[0].ThisButton.interactable ? CurrentIngredients[0].ThisButton : CookButton
        };
        Menu.Add(MinusButton);
        Button selectable3 = MinusButton;
        selectable3.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnLeft = firstItem,
            selectOnDown = CurrentIngredients[0].ThisButton.interactable ? CurrentIngredients[0].ThisButton : CookButton,
            selectOnUp = PlusButton
        };

        // Gives focus back to the other quantity button if the focused one became disabled during
        // the rebuild.
        if (minus && !MinusButton.interactable && PlusButton.interactable)
            PlusButton.Select();
        if (plus && !PlusButton.interactable && MinusButton.interactable)
            MinusButton.Select();
    }

    /// <summary>
    /// Binds the screen to a kitchen and restores its visual state from the entity. Slot 0 becomes
    /// the made product. While cooking, or while a product waits, slots 1 and up refill the boxes
    /// (slot i goes to box i - 1) and every box is locked. Otherwise the boxes unlock for new
    /// choices.
    /// </summary>
    public void Initialize(Entity kitchen)
    {
        foreach(IngredientBox i in CurrentIngredients)
        {
            i.BaseItem = null;
        }
        if (_progressFillRect != null)
            _progressFillRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 0);

        if (kitchen != null)
        {
            _kitchen = kitchen;
            _cooking = (_kitchen.EntityState.Status["Cooking"] == 1);
            bool hasResult = _kitchen.EntityState.Inventory.ContainsKey(0);
            if (hasResult)
            {
                ResultBox.BaseItem = _kitchen.EntityState.Inventory[0][0].Item1.BaseItem;
                ResultBox.Made = true;
            }
            else
            {
                ResultBox.BaseItem = null;
                ResultBox.Made = false;
            }
            if (_cooking || hasResult)
            {
                for (int i = 1; i - 1 < CurrentIngredients.Length; i++)
                {
                    if (_kitchen.EntityState.Inventory.ContainsKey(i))
                    {
                        CurrentIngredients[i - 1].BaseItem = _kitchen.EntityState.Inventory[i][0].Item1.BaseItem;
                    }
                    CurrentIngredients[i - 1].ThisButton.interactable = false;
                }
            }
            else
            {
                if (CurrentIngredients != null)
                {
                    for (int i = 1; i - 1 < CurrentIngredients.Length; i++)
                    {
                        CurrentIngredients[i - 1].ThisButton.interactable = true;
                    }
                }
            }
        }
        else
        {
            ResultBox.BaseItem = null;
        }
        ResultBox.Update();
        // Stays off until the player picks ingredients, at which point UpdateCookButton
        // reevaluates it.
        CookButton.interactable = false;
        UpdateKnownRecipes();
    }

    /// <summary>
    /// Cooking needs at least two filled boxes, no active cooking, and no made product waiting. A
    /// preview with Made false does not block it. When allowed, the result box previews the matched
    /// product if the recipe is known, and it is cleared otherwise.
    /// </summary>
    private void UpdateCookButton()
    {
        int have = 0;
        foreach (IngredientBox ingredientBox in CurrentIngredients) {
            if (ingredientBox.BaseItem != null) {
                have++;
            }
        }

        CookButton.interactable = !_cooking && (have >= 2) && (ResultBox.BaseItem == null || !ResultBox.Made);
        if(CookButton.interactable)
        {
            var recipe = MatchRecipe();
            if(recipe != Recipe.FailedRecipe && GameData.Instance.CurrentSimulation.KnownRecipes.Contains(recipe.Id))
            {
                ResultBox.BaseItem = BaseItem.AllItemsById[recipe.ProductId];
                ResultBox.Made = false;
            }
            else
            {
                ResultBox.BaseItem = null;
            }
        }
        else
        {
            ResultBox.BaseItem = null;
        }
    }

    /// <summary>
    /// Returns the first recipe in Recipe.All whose ingredient count equals the number of filled
    /// boxes and whose every ingredient id appears in some box; otherwise FailedRecipe. For boxes
    /// holding A and B, a recipe {A, B} matches, but {A, B, C} fails the count check.
    /// </summary>
    private Recipe MatchRecipe()
    {
        Recipe recipe = Recipe.FailedRecipe;

        int have = 0;
        foreach (IngredientBox ingredientBox in CurrentIngredients) {
            if (ingredientBox.BaseItem != null) {
                have++;
            }
        }

        foreach (Recipe checkRecipe in Recipe.All) {
            if (checkRecipe.IngredientIds.Count == have) {
                bool flag = true;
                foreach (long need in checkRecipe.IngredientIds) {
                    bool needHas = false;
                    foreach (IngredientBox ingredientBox in CurrentIngredients) {
                        if (ingredientBox.BaseItem != null && ingredientBox.BaseItem.Id == need) {
                            needHas = true;
                            break;
                        }
                    }
                    if (!needHas) {
                        flag = false;
                        break;
                    }
                }
                if (flag) {
                    recipe = checkRecipe;
                    break;
                }
            }
        }

        return recipe;
    }

    /// <summary>
    /// Closes the same way as Close but passes false to CloseMenu.
    /// </summary>
    private void OnCancel()
    {
        GameData.Instance.CloseMenu(false);
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Starts a batch. It locks the boxes, writes the cooking status, records one unit of each
    /// ingredient in kitchen slots 1 and up, and then takes _quantity units of each ingredient from
    /// the player inventory. _cooking is set here at once so that the refreshes at the end already
    /// treat the kitchen as busy.
    /// </summary>
    private void OnCookClick()
    {
        Debug.Log("Cooking Button Clicked");
        if (CookButton.interactable) {
            _cooking = true;
            CookButton.interactable = false;
            foreach (IngredientBox ingredientBox in CurrentIngredients) {
                ingredientBox.SetEnabled(false);
            }

            Recipe recipe = MatchRecipe();

            var old = _kitchen.EntityState;

            {
                var statuses = _kitchen.EntityState.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                statuses["Cooking"] = 1;
                // The recipe time divided by the multiplier and rounded down: TimeToMake 60 with a
                // multiplier of 1.5 gives 40. Both counters start equal, which is why the progress
                // bar begins empty.
                int cookTime = Mathf.FloorToInt(recipe.TimeToMake / GameData.Instance.GetMultiplier(501));
                statuses["TotalCookTime"] = cookTime;
                statuses["CookTime"] = cookTime;
                statuses["Result"] = recipe.ProductId;
                statuses["Recipe"] = recipe.Id; // Backwards compatibility, it has result id now instead of recipe id
				_kitchen.SetStatus(statuses);
                if (!old.Equals(_kitchen.EntityState))
                    GameData.Instance.CurrentSimulation.SetSingleEntityState(old, _kitchen);
            }

            List<StaticItem> itemsToRemove = new List<StaticItem>();

            for (int i = 0; i < CurrentIngredients.Length; i++) {
                if (CurrentIngredients[i].BaseItem != null) {
                    StaticItem found = null;

                    // Without a break, this picks the last matching stack in enumeration order.
                    foreach (var kvp in GameData.Instance.PlayerCharacter.Inventory) {
                        if (kvp.Key.BaseItem == CurrentIngredients[i].BaseItem) {
                            found = kvp.Key;
                        }
                    }

                    if (found != null)
                    {
                        old = _kitchen.EntityState;
                        // The slot holds a single unit as a record of what was used. Initialize
                        // reads it back to redraw the boxes while cooking.
                        _kitchen.UpdateInventory(i + 1, new Tuple<StaticItem, int>(found, 1));
                        if (!old.Equals(_kitchen.EntityState))
                            GameData.Instance.CurrentSimulation.SetSingleEntityState(old, _kitchen);

                        int count = _quantity;

                        // Each unit of the batch either consumes one item or, when the perk roll
                        // succeeds, is skipped for free; either way count drops by one. Quantity 3
                        // with one lucky roll takes only 2 items.
                        while(count > 0)
                        {
                            bool consume = true;
                            // STAT CONSUME CHANCE
                            if (GameData.Instance.HasPerk(504))
                            {
                                if (GameData.Instance.PerkMultiplyAndRandomRound(504, 1) > 0)
                                {
                                    // save on reduced ingredient usage
                                    consume = false;
                                    count--;
                                }
                            }

                            if(consume)
                            {
                                GameData.Instance.PlayerCharacter.Inventory[found] -= 1;
                                if (GameData.Instance.PlayerCharacter.Inventory[found] == 0)
                                {
                                    GameData.Instance.PlayerCharacter.Inventory.Remove(found);
                                    itemsToRemove.Add(found);
                                }

                                count--;

                                // A stack that reached zero has just been removed, so the next
                                // unit has to come from another stack of the same base item.
                                foreach (var kvp in GameData.Instance.PlayerCharacter.Inventory)
                                {
                                    if (kvp.Key.BaseItem == CurrentIngredients[i].BaseItem)
                                    {
                                        found = kvp.Key;
                                    }
                                }
                            }
                        }
                        
                    }
                    else {
                        throw new Exception("Could not find item to decrement?");
                    }
                }
            }

            foreach (StaticItem item in itemsToRemove)
            {
                GameData.Instance.PlayerCharacter.Inventory.Remove(item);
            }

            UpdateQuantityButtons();
            UpdateKnownRecipes();
        }
    }

    /// <summary>
    /// Collects the product from slot 0 into the player inventory, applies training experience and
    /// achievements, then clears slot 0 and the SoundPlayed status and unlocks the boxes for the
    /// next batch. Does nothing when slot 0 is empty.
    /// </summary>
    public void OnProductClick()
    {
        if(_kitchen.EntityState.Inventory.ContainsKey(0))
        {
            var itemTag = _kitchen.EntityState.Inventory[0];
            // The batch size passed through the perk's multiply-and-round. With quantity 2 and a
            // roll that yields 3, the player receives 3.
            int count = GameData.Instance.PerkMultiplyAndRandomRound(503, _quantity);

            if(GameData.Instance.PlayerCharacter.Inventory.ContainsKey(itemTag[0].Item1))
            {
                GameData.Instance.PlayerCharacter.Inventory[itemTag[0].Item1] += count;
            }
            else
            {
                GameData.Instance.PlayerCharacter.Inventory[itemTag[0].Item1] = count;
            }
            // Training products grant TrainExp for each unit received: TrainExp "50" with count 3
            // adds 150 to TrainSkill.
            if (itemTag[0].Item1.BaseItem.Tags.Contains("Train"))
            {
                GameData.Instance.PlayerCharacter.AddSkill(itemTag[0].Item1.BaseItem.Values["TrainSkill"], (long.Parse(itemTag[0].Item1.BaseItem.Values["TrainExp"]) * count));
            }
            GameData.Instance.IncrementCookingAchievement(itemTag[0].Item1.BaseItem);

            var old = _kitchen.EntityState;
            
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.ITEM_PICKUP);
            {
                var statuses = _kitchen.EntityState.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                statuses["SoundPlayed"] = 0;
                _kitchen.SetStatus(statuses);
                _kitchen.UpdateInventory(0, (List<Tuple<StaticItem, int>>)null);
                if (!old.Equals(_kitchen.EntityState))
                    GameData.Instance.CurrentSimulation.SetSingleEntityState(old, _kitchen);
            }

            foreach(IngredientBox box in CurrentIngredients)
            {
                box.SetEnabled(true);
            }
            ResultBox.BaseItem = null;

            UpdateKnownRecipes();
            UpdateQuantityButtons();
        }
    }

    /// <summary>
    /// Replaces every box with the recipe's ingredients, in recipe order, using the first matching
    /// stack found. Then it previews the product, rebuilds the list and re-clamps the quantity to
    /// what the new ingredients allow.
    /// </summary>
    private void OnRecipeClicked(Recipe recipe)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        foreach (IngredientBox ingredientBox in CurrentIngredients) {
            ingredientBox.BaseItem = null;
        }
        int i = 0;
        foreach (long ing in recipe.IngredientIds) {
            StaticItem found = null;
            foreach (var kvp in GameData.Instance.PlayerCharacter.Inventory) {
                if (kvp.Key.BaseItem.Id == ing) {
                    found = kvp.Key;
                    break;
                }
            }

            // ClickRecipe only gets here for items that HasIngredients approved when the list was
            // built, so each ingredient should have a stack.
            if (found == null) {
                // recipe's ingredient we are trying to set is not found in our inventory
                throw new Exception("Could not find recipe ingredient");
            }

            CurrentIngredients[i].BaseItem = found.BaseItem;
            i++;
        }

        UpdateCookButton();
        UpdateKnownRecipes();
        UpdateQuantityButtons();
    }

    /// <summary>
    /// ICancelHandler entry point. The event system calls it when a cancel input targets this
    /// object, and it closes the screen through OnCancel.
    /// </summary>
    public void OnCancel(BaseEventData eventData)
    {
        OnCancel();
    }
}
