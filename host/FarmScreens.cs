// The screens of farm work, making things and trade, as their prefabs hold them: the cooking pot's
// screen with its ingredient boxes and recipe rows, the recipe and blueprint hovers' ingredient
// rows, the trade screen with its item boxes, the crafting screen, the reeling game, the butcher's
// screen, the building menu and the chooser of an animal's house.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // The cooking screen: one recipe list ("All"), five ingredient boxes, the result box, and the
    // recipe row and column separator prefabs.
    private static void BuildCookingScreen2(CookingScreen2 screen)
    {
        screen.OptionLabels = new[] { "All" };
        screen.OptionTags = new[] { string.Empty };
        screen.CurrentIngredients = Views<IngredientBox>("Ingredient", screen.transform, 5);
        screen.RecipeItemPrefab = PrefabView<RecipeListItem>("RecipeItem", item => item.Colors = new ColorBlock[2]).gameObject;
        screen.RecipeItemSeperatorPrefab = PrefabView<RectTransform>("RecipeSeparator").gameObject;
        Lays(screen.FirstColumn.transform, -800f, 400f);
        Lays(screen.SecondColumn.transform, -700f, 400f);
        // Right of the recipes: the list's dropdown, the pot's five boxes, and the result with
        // its amount and Cook.
        Grid(-200f, 300f, 1, screen.Dropdown);
        Grid(-200f, 150f, 5, screen.CurrentIngredients);
        Grid(-200f, -150f, 4, screen.ResultBox, screen.MinusButton, screen.PlusButton, screen.CookButton);
    }

    // The recipe hover: a box and a name for each ingredient, as many as the pot holds.
    private static void BuildRecipeInfoHover(RecipeInfoHover hover)
    {
        hover.IngredientBoxes = Views<TradeItemBox>("Ingredient", hover.Child.transform, 5);
        hover.IngredientNames = Views<TextMeshProUGUI>("IngredientName", hover.Child.transform, 5);
    }

    // The blueprint hover: a row for each ingredient (as many as a building's panel shows), with
    // its box, name and the amount held of the amount needed.
    private static void BuildBlueprintInfoHover(BlueprintInfoHover hover)
    {
        hover.Children = Views<RectTransform>("Ingredient", hover.IngredientsRect, 4).Select(row => row.gameObject).ToArray();
        hover.IngredientBoxes = hover.Children.Select(row => View<TradeItemBox>("Box", row.transform)).ToArray();
        hover.IngredientNames = hover.Children.Select(row => View<TextMeshProUGUI>("Name", row.transform)).ToArray();
        hover.IngredientQuantities = hover.Children.Select(row => View<TextMeshProUGUI>("Quantity", row.transform)).ToArray();
    }

    // The trade screen: its Trade button, and the item box prefab its four lists
    // (sellable, selling, buyable, buying) are made of, each a grid beside the next.
    private static void BuildShop(Shop shop)
    {
        UnityEngine.Object.Destroy(shop.TradeButton);
        shop.TradeButton = View<Button>("TradeButton", shop.transform).gameObject;
        shop.ItemButtonPrefab = PrefabView<TradeItemBox>("TradeItemBox", box => Hovering(box)).gameObject;
        Lays(shop.SellableItems.transform, -900f, 400f, 4);
        Lays(shop.SellItems.transform, -450f, 400f, 3);
        Lays(shop.BuyItems.transform, 250f, 400f, 3);
        Lays(shop.BuyableItems.transform, 600f, 400f, 4);
    }

    // The workbench's crafting screen and the magic book's (GameData.MagicScreen, the same
    // prefab): one blueprint list ("All"), the blueprint row and the ingredient row prefabs (an
    // ingredient's box shows its item's hover, its name beside it). The book lists the blueprints
    // of magic items, the workbench all others.
    private static void BuildCraftingScreen(CraftingScreen screen)
    {
        screen.Tags = new[] { screen.name == nameof(GameData.MagicScreen) ? "Magic" : "!Magic" };
        screen.OptionLabels = new[] { new OptionLabel { Label = "All", Tags = string.Empty } };
        screen.BlueprintItemPrefab = PrefabView<BlueprintListItem>("BlueprintItem").gameObject;
        screen.ResourcePrefab = PrefabView<ResourceTemplate>("Resource", resource =>
        {
            Hovering(resource.ItemBox);
            resource.NameText.transform.localPosition = new Vector3(BoxSize, 0f, 0f);
        }).gameObject;
        // The blueprints three to a row on the left, the list's dropdown above them; right of
        // them the result with Craft, and the ingredients it takes below.
        Grid(-800f, 400f, 1, screen.Dropdown);
        Lays(screen.BlueprintsContainer.transform, -800f, 300f, 3);
        Grid(-200f, 300f, 2, screen.ResultBox, screen.CraftButton);
        Lays(screen.ResourcesContainer.transform, -200f, 150f);
    }

    // The butcher's screen: the panel prefab it lists each animal with (a box for each product).
    private static void BuildButcherScreen(ButcherScreen screen)
    {
        UnityEngine.Object.Destroy(screen.AnimalPanel);
        screen.AnimalPanel = AnimalPanelPrefab(screen.Scroll);
    }

    // An animal's panel: the box for its product, and its button below it; the panels side by
    // side in the list, which its viewport shows whole (the screen scrolls the panel whose
    // button is selected into view).
    private static GameObject AnimalPanelPrefab(ScrollRect scroll)
    {
        Lays(scroll.content, -450f, 200f, 10);
        scroll.viewport.sizeDelta = new Vector2(Screen.width, Screen.height);
        return PrefabView<AnimalPanel>("AnimalPanel", panel =>
        {
            panel.ItemPanels = Views<ItemPanel>("Product", panel.transform, 1);
            Grid(0f, 0f, 1, panel.ItemPanels[0], panel.ButcherButton);
        }).gameObject;
    }

    // The repair screen: Repair, the box that chooses what to repair, and the close.
    private static void BuildRepairScreen(RepairScreen screen)
    {
        Menu(screen, screen.TradeButton, screen.ItemBox.ThisButton, screen.CloseButtons[0]);
    }

    // An animal's overlay: its rename (and the name), its house and the close.
    private static void BuildAnimalOverlay(AnimalOverlay overlay)
    {
        Menu(overlay, overlay.RenameButton, overlay.NameInput, overlay.HouseButton, overlay.CloseButtons[0]);
    }

    // The reeling game: its three levels (a fish's Difficulty), easy to hard, the splash's
    // difficulty parameter, the arrow's two points, and the (blank) texture it is drawn to.
    private static void BuildFishingOverlay(FishingOverlay overlay)
    {
        overlay.FishingDifficulties = new[]
        {
            new FishingDifficulty { MaxAngularSpeed = 0.1f, AngularAcceleration = 0.02f, FishSpeed = 0.2f, StartingPoints = 10 },
            new FishingDifficulty { MaxAngularSpeed = 0.2f, AngularAcceleration = 0.04f, FishSpeed = 0.3f, StartingPoints = 15 },
            new FishingDifficulty { MaxAngularSpeed = 0.3f, AngularAcceleration = 0.06f, FishSpeed = 0.4f, StartingPoints = 20 },
        };
        overlay.FishSplash.Params = new[] { new FMODUnity.ParamRef() };
        overlay.Arrow.positionCount = 2;
        overlay.FishingRenderTexture = new RenderTexture();
    }

    // The building menu, which the sawmill worker opens: the build page (a panel for each
    // building's blueprint) and the page of the player's buildings (upgrade, move, demolish,
    // rename), each scrolled sideways.
    private static void BuildBuildingTabs(TabbedMenu menu)
    {
        menu.Parent = null;
        menu.BuildingMenu = true;
        BuildingsTab build = View<BuildingsTab>("BuildPage", menu.transform);
        UpgradesTab upgrades = View<UpgradesTab>("UpgradesPage", menu.transform);
        menu.Tabs = new[] { Page(build), Page(upgrades) };
    }

    private static void BuildBuildingsTab(BuildingsTab tab)
    {
        // A panel a column, side by side: its ingredients, then Build; the scrollbar below them.
        tab.PanelPrefab = PrefabView<BuildingPanel>("BuildingPanel", panel =>
        {
            panel.ItemPanels = Views<ItemPanel>("Ingredient", panel.transform, 4);
            Grid(0f, 0f, 1, panel.ItemPanels.Append<Component>(panel.BuildButton).ToArray());
        }).gameObject;
        Lays(tab.Content, -450f, 200f, 10);
        tab.ScrollRect.horizontalScrollbar = PanelScrollbar(tab.ScrollRect);
    }

    private static void BuildUpgradesTab(UpgradesTab tab)
    {
        tab.PanelPrefab = UpgradePanelPrefab(tab.Content);
        tab.ScrollRect.horizontalScrollbar = PanelScrollbar(tab.ScrollRect);
    }

    // A page's scrollbar below its panels, its backplate taking the pointer.
    private static Scrollbar PanelScrollbar(ScrollRect scroll)
    {
        Scrollbar scrollbar = View<Scrollbar>("Scrollbar", scroll.transform);
        SceneObjects.Add<Image>(scrollbar.gameObject);
        Grid(0f, -350f, 1, scrollbar);
        return scrollbar;
    }

    // The chooser of an animal's house (the animal panel's house button): a panel for each
    // building of the animal's house type, as the buildings page shows them.
    private static void BuildBuildingChooser(BuildingChooser chooser)
    {
        chooser.PanelPrefab = UpgradePanelPrefab(chooser.Content);
    }

    // A building's panel, two boxes wide: its ingredients in two rows, then its name and Rename,
    // the arrows that pick the upgrade, Move and the action; the panels side by side in the list.
    private static GameObject UpgradePanelPrefab(Transform content)
    {
        Lays(content, -450f, 200f, 10);
        content.GetComponent<GridLayoutGroup>().cellSize = new Vector2(2f * BoxSize, BoxSize);
        return PrefabView<UpgradePanel>("UpgradePanel", panel =>
        {
            panel.ItemPanels = Views<ItemPanel>("Ingredient", panel.transform, 4);
            Grid(0f, 0f, 2, panel.ItemPanels.Concat(new Component[] { panel.TitleInput, panel.RenameButton, panel.LeftButton, panel.RightButton, panel.MoveButton, panel.ActionButton }).ToArray());
        }).gameObject;
    }
}
