// The screens that many jobs share, as their prefabs hold them: the game's tabbed menu with its six
// pages (items, family, quests, villagers, the map, tutorial), the bag's boxes and the hotbar, and
// the item choosers' grids, and every dropdown's list.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // Rows of the bag (the first is the hotbar's) and boxes in a row.
    private const int BagRows = 5;
    private const int BagColumns = 10;

    private static void BuildTabbedMenu(TabbedMenu menu)
    {
        switch (menu.gameObject.name)
        {
            case "TabbedMenu":
                // The game's menu is the top one: it has no parent menu.
                menu.Parent = null;
                menu.Tabs = new[]
                {
                    Page(View<PlayerTab>("ItemsPage", menu.transform)),
                    Page(View<FamilyTab>("FamilyPage", menu.transform)),
                    Page(View<QuestOverlay>("QuestsPage", menu.transform)),
                    Page(View<VillagersTab>("VillagersPage", menu.transform)),
                    Page(sceneScreensByName["Map"]),
                    Page(View<TutorialTab>("TutorialPage", menu.transform)),
                };
                ((ContentZoom)sceneScreensByName["Map"]).Parent = menu;
                sceneScreensByName["Map"].transform.SetParent(menu.transform);
                // The bag on its own object in the items page, under the player's part: the page's
                // behaviours wake first, so the bag's link down from the tabs is the one kept.
                View<ItemTab>("Bag", menu.Tabs[0].transform);
                Backdrop(menu);
                break;
            case "OptionsMenu":
                BuildOptionsTabs(menu);
                break;
            case "BuildingMenu":
                BuildBuildingTabs(menu);
                break;
        }
        menu.TabButtons = TabRow(Views<Button>("Tab", menu.transform, menu.Tabs.Length));
        menu.ColorBlocks = new ColorBlock[2];
    }

    // The backdrop behind a screen that the carried stack is dropped on (or that closes the screen
    // when nothing is carried).
    private static void Backdrop(Component screen)
    {
        SceneObjects.Add<Image>(View<TossButton>("Backdrop", screen.transform).gameObject, image => { image.transform.SetSiblingIndex(0); image.rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height); });
    }

    // A screen's tabs in a row above its pages (above the bag's rows), side by side: each in a
    // place of its own, in which the game raises the open one's.
    private static T[] TabRow<T>(T[] tabs) where T : Component
    {
        for (int i = 0; i < tabs.Length; i++)
        {
            Transform place = View<RectTransform>("TabPlace" + i, tabs[i].transform.parent);
            place.position = BoxAt(i, -1);
            tabs[i].transform.SetParent(place, false);
        }
        return tabs;
    }

    // The screen's menu: the pad selects into its selectables when it opens, the one that does its
    // main job first. They lie in their order in one row, each right of the one before (clear of
    // the screens laid at the origin, a box below them, far from the HUD's buttons along the
    // screen's top and the hotbar along its bottom; a box apart where eight fit, closer where more
    // must), and navigate along it alone: the engine's automatic navigation moves right to the
    // next one shown, left to the one before, and not up or down out of the menu. A slider takes
    // left and right for its value: it lies in a row of its own, below the ones before it and above
    // the ones after, and its menu navigates up and down as well.
    private static void Menu(Component screen, params Selectable[] selectables)
    {
        float step = Mathf.Min(BoxSize, 8f * BoxSize / selectables.Length);
        Navigation.Mode mode = selectables.Any(selectable => selectable is Slider) ? Navigation.Mode.Automatic : Navigation.Mode.Horizontal;
        for (int i = 0, row = 0, column = 0; i < selectables.Length; i++, column++)
        {
            if (i > 0 && (selectables[i] is Slider || selectables[i - 1] is Slider))
            {
                row++;
                column = 0;
            }
            selectables[i].transform.position = new Vector3(BoxSize + column * step, -BoxSize * (1 + row), 0f);
            selectables[i].navigation = new Navigation { mode = mode };
        }
        Selects(screen, selectables);
    }

    // The screen's menu alone, its selectables laid and navigating as they are.
    private static void Selects(Component screen, params Selectable[] selectables)
    {
        SceneObjects.Add<SimpleSelectableMenu>(screen.gameObject, menu => menu.Selectables = selectables);
    }

    // A question's Yes and No lie side by side, No right of Yes (above the screens laid at the
    // origin, a box apart), so that a move right from Yes selects No and a move left goes back.
    private static void BuildYesNoDialog(YesNoDialog dialog)
    {
        DialogBackdrop(dialog.BackgroundButton);
        dialog.YesButton.transform.position = new Vector3(0f, BoxSize, 0f);
        dialog.NoButton.transform.position = new Vector3(BoxSize, BoxSize, 0f);
    }

    // A dialog's background button: the backdrop behind its text and buttons (its first child),
    // reaching the screen's edges, so that a click beside the dialog presses it.
    private static void DialogBackdrop(Button background)
    {
        background.transform.SetSiblingIndex(0);
        background.image.rectTransform.sizeDelta = new Vector2(Screen.width, Screen.height);
    }

    // A tab's page: shown when its tab is opened.
    private static GameObject Page(Component page)
    {
        page.gameObject.SetActive(false);
        return page.gameObject;
    }

    // The bag: its rows of boxes, one for each inventory slot (each shows its item's hover), each
    // row with its lock, and its sort dropdown.
    private static void BuildItemTab(ItemTab tab)
    {
        Options(tab.SortDropdown, SortOptions);
        tab.Rows.ButtonsX = BagColumns;
        tab.Rows.ButtonsY = BagRows;
        tab.Rows.Rows = Enumerable.Range(0, BagRows).Select(row => BagRow(row, tab.Rows.transform)).ToArray();
        tab.LockButtons = Views<Button>("Lock", tab.transform, BagRows);
        tab.LockImages = tab.LockButtons.Select(button => button.image).ToArray();
        // Each row's lock on its right; the sort and the garbage can below the rows (the trash,
        // which takes the carried stack by the pointer or submit).
        SceneObjects.Add<TrashButton>(tab.GarbageCan.gameObject);
        Grid(BoxAt(BagColumns, 0).x, BoxAt(0, 0).y, 1, tab.LockButtons);
        Grid(BoxAt(0, BagRows).x, BoxAt(0, BagRows).y, 2, tab.SortDropdown, tab.GarbageCan);
    }

    private static RectTransform BagRow(int row, Transform parent)
    {
        RectTransform rowTransform = View<RectTransform>("Row" + row, parent);
        for (int column = 0; column < BagColumns; column++)
        {
            ItemBox box = Hovering(View<ItemBox>("Slot" + (row * BagColumns + column), rowTransform));
            box.InventorySlot = row * BagColumns + column;
            box.transform.position = BoxAt(column, row);
        }
        rowTransform.gameObject.SetActive(true);
        return rowTransform;
    }

    // A box's place in a grid of boxes laid side by side, the grid centred on the screen (as the
    // bag's fits its rows to the screen), its first row at the top.
    private const float BoxSize = 100f;

    private static Vector3 BoxAt(int column, int row)
    {
        return new Vector3((column - (BagColumns - 1) * 0.5f) * BoxSize, ((BagRows - 1) * 0.5f - row) * BoxSize, 0f);
    }

    // The hotbar over play, along the bottom of the screen: a box for each slot of the bag's first
    // row, with its number key and its item's hover, shown from the start.
    private static void BuildHotbar(GameObject hotbar)
    {
        for (int slot = 0; slot < BagColumns; slot++)
        {
            ItemBox box = Hovering(View<ItemBox>("Slot" + slot, hotbar.transform));
            box.InventorySlot = slot;
            box.transform.position = new Vector3(BoxAt(slot, 0).x, -Screen.height * 0.5f + BoxSize, 0f);
            box.HotBarShortcut = ((slot + 1) % 10).ToString();
        }
        hotbar.SetActive(true);
    }

    // The item hover at its own size, which its small-screen layout keeps (its first scalar).
    private static void BuildItemInfoHover(ItemInfoHover hover)
    {
        hover.BaseScalar = 1f;
        hover.ChineseScalar = 1f;
        hover.SteamDeckActivate.Scalars = new[] { new ScalarDiff { ToScale = hover.transform, Off = Vector3.one, On = Vector3.one, Special = Vector3.one } };
    }

    // The item chooser's grid: a box for each slot of the bag, laid as the bag's.
    private static void BuildItemChooserPopup(ItemChooserPopup popup)
    {
        popup.Boxes = Views<ItemChooserBox>("Box", popup.transform, BagRows * BagColumns).Select(Hovering).ToArray();
        Grid(BoxAt(0, 0).x, BoxAt(0, 0).y, BagColumns, popup.Boxes);
    }

    // The scrolling chooser: its first row of nine boxes, which it copies for more rows.
    private static void BuildScrollItemChooserPopup(ScrollItemChooserPopup popup)
    {
        popup.Items.SetActive(true);
        popup.Row.transform.SetParent(popup.Items.transform);
        popup.Row.SetActive(true);
        popup.Boxes = Views<ItemChooserBox>("Box", popup.Row.transform, 9).Select(Hovering).ToArray();
    }

    // A dropdown's list as TextMeshPro's dropdown holds it: an inactive template holding one item,
    // a toggle with its label, which the opened list copies for each option.
    private static void BuildTMP_Dropdown2(TMP_Dropdown2 dropdown)
    {
        dropdown.template.gameObject.SetActive(false);
        SceneObjects.Make<TextMeshProUGUI>("Item Label", View<Toggle>("Item", dropdown.template).transform);
    }

    // The item's menu over the screens: the parent its buttons go in, hidden until the menu opens,
    // and the prefab of its buttons.
    private static void BuildContextMenu(ContextMenu menu)
    {
        menu.ContextMenuParent.gameObject.SetActive(false);
        Object.Destroy(menu.contextButton);
        menu.contextButton = PrefabView<Button>("ContextButton", button => ((RectTransform)button.transform).sizeDelta = new Vector2(160f, 30f)).gameObject;
    }
}
