// The screens of social life and family as their prefabs hold them: the date planner, the
// wedding day's move-in dialog with its portraits, the baby, birth and death dialogs, and the
// family tab's members, status bars and wardrobe.
using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // Portraits of the move-in dialog: six rows for the player's house, four for the spouse's.
    private const int MoveInLeft = 6;
    private const int MoveInRight = 4;

    // The player's side lies in the scroll view's content.
    private static void BuildMoveInOverlay(MoveInOverlay dialog)
    {
        dialog.LeftPortraits = Enumerable.Range(0, MoveInLeft).Select(i => MoveInPortrait("Left" + i, dialog.ScrollRect.content)).ToArray();
        dialog.LeftBlankPortraits = Enumerable.Range(0, MoveInLeft).Select(i => View<RectTransform>("Blank" + i, dialog.ScrollRect.content).gameObject).ToArray();
        dialog.RightPortraits = Enumerable.Range(0, MoveInRight).Select(i => MoveInPortrait("Right" + i, dialog.transform)).ToArray();
    }

    // A move-in slot: the villager's portrait, the married or locked icon, and the button that
    // moves the villager to the other side.
    private static MoveInPortrait MoveInPortrait(string name, Transform parent)
    {
        Transform slot = View<RectTransform>(name, parent);
        Button button = View<Button>("Button", slot);
        return new MoveInPortrait
        {
            Portrait = View<VillagerPortrait>("Portrait", button.transform),
            Icon = View<Image>("Icon", button.transform),
            Button = button,
            Selectable = button
        };
    }

    // Rows of the family tab's household list, one for each resident the player's house can
    // hold.
    private const int HouseholdRows = 6;

    // The family tab: the household's rows, the belt's icon with the lure's button below it, and
    // the status bars; a row's map button is coloured by the second colour block while its member
    // is tracked on the map.
    private static void BuildFamilyTab(FamilyTab tab)
    {
        tab.Members = Enumerable.Range(0, HouseholdRows).Select(i => Member(tab.FamilyScrollRect.transform, i)).ToArray();
        tab.ColorBlocks = new ColorBlock[2];
        Lays(tab.FarmTasksContent.transform, 700f, 200f);
        tab.BeltIcons = new Selectable[] { View<Button>("Belt", tab.transform) };
        tab.BeltSubIcons = new Selectable[] { tab.LureButton };
        foreach (FamilyTab.StatusBar bar in new[] { tab.HappinessBar, tab.HealthBar, tab.HungerBar, tab.SleepBar })
        {
            bar.Bar = View<RectTransform>("Bar", tab.StatusPanel.transform).gameObject;
            bar.Fill = View<RectTransform>("Fill", bar.Bar.transform);
            bar.Icon = View<Image>("Icon", bar.Bar.transform);
        }
        // The wardrobe of the member shown: a box for each slot worn, hat, clothes and shoes, then
        // glasses, earrings and necklace (the hat and these may be taken off).
        tab.Cosmetics = new[] { Wardrobe(tab, CosmeticSlots.HAT, true), Wardrobe(tab, CosmeticSlots.CLOTHES, false), Wardrobe(tab, CosmeticSlots.SHOES, false) };
        tab.Cosmetics2 = new[] { Wardrobe(tab, CosmeticSlots.GLASSES, true), Wardrobe(tab, CosmeticSlots.EARRINGS, true), Wardrobe(tab, CosmeticSlots.NECKLACE, true) };
        // The household a row each on the page's left (portrait, details, map); below the page
        // the member's job and buttons in a row, and the belt, its lure and the wardrobe under it.
        Grid(-850f, 300f, 3, tab.Members.SelectMany(member => new Component[] { member.Portrait, member.Button, member.MapButton }).ToArray());
        Grid(-450f, -300f, 5, tab.Dropdown, tab.SkillButton, tab.CalenderButton, tab.KickOutButton, tab.FamilyTreeButton);
        Grid(-450f, -400f, 8, new Component[] { tab.BeltIcons[0], tab.LureButton }.Concat(tab.Cosmetics).Concat(tab.Cosmetics2).ToArray());
    }

    private static CosmeticItemBox Wardrobe(FamilyTab tab, CosmeticSlots slot, bool removable)
    {
        CosmeticItemBox box = View<CosmeticItemBox>(slot.ToString(), tab.transform);
        box.CosmeticSlot = slot;
        box.RemoveOnNone = removable;
        return box;
    }

    // A household row: the portrait, name, relationship score, the button that shows the
    // member's details and the one that tracks the member on the map.
    private static FamilyTab.VillagerUI Member(Transform parent, int i)
    {
        Transform outer = View<RectTransform>("Member" + i, parent);
        return new FamilyTab.VillagerUI
        {
            Outer = outer.gameObject,
            Portrait = View<VillagerPortrait>("Portrait", outer),
            Name = View<TMPro.TextMeshProUGUI>("Name", outer),
            Score = View<VillagerScore>("Score", outer),
            Button = View<Button>("Button", outer),
            Fade = View<Image>("Fade", outer),
            MapButton = View<Button>("MapButton", outer)
        };
    }

    // A relationship score: five bars each way, for scores up to 100.
    private static void BuildVillagerScore(VillagerScore score)
    {
        score.MaxScore = 100;
        score.Positive = Views<RectTransform>("Positive", score.transform, 5);
        score.Negative = Views<RectTransform>("Negative", score.transform, 5);
    }

    // The death dialog's heirs to choose from: one for each resident the player's house can
    // hold.
    private static void BuildDeathDialog(DeathDialog dialog)
    {
        dialog.Choices = Enumerable.Range(0, HouseholdRows).Select(i => GridEntry("Choice" + i, dialog.transform)).ToArray();
        Menu(dialog, dialog.Choices.Select(choice => choice.Selectable).Append(dialog.YesButton).ToArray());
        // The heirs' portraits in a row above.
        Grid(-850f, 300f, HouseholdRows, dialog.Choices.Select(choice => choice.VillagerPortrait).ToArray());
    }

    // The birth dialog: its confirm, the baby's name and the name's dice.
    private static void BuildBirthDialog(BirthDialog dialog)
    {
        Menu(dialog, dialog.YesButton, dialog.FirstName, dialog.RandomizeButton);
    }

    // The baby dialog's three steps, each holding its buttons (a parent's portrait is its button).
    private static void BuildBabyDialog(BabyDialog dialog)
    {
        dialog.PlayerSelectable = dialog.PlayerButton;
        dialog.SpouseSelectable = dialog.SpouseButton;
        Button[] buttons = { dialog.YesButton, dialog.NoButton, dialog.AdoptionButton, dialog.PregnantButton, dialog.MethodBackButton, dialog.PlayerButton, dialog.SpouseButton, dialog.PregnantBackButton };
        GameObject[] steps = { dialog.YesNoDialog, dialog.YesNoDialog, dialog.MethodDialog, dialog.MethodDialog, dialog.MethodDialog, dialog.PregnantDialog, dialog.PregnantDialog, dialog.PregnantDialog };
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i].transform.SetParent(steps[i].transform);
        }
        Menu(dialog, buttons);
    }

    // The date planner: the day between its - and +, the place below it between its own, Accept
    // below them (its code sets their navigation).
    private static void BuildDateOverlay(DateOverlay overlay)
    {
        Grid(-100f, 100f, 3, overlay.DateMinus, overlay.Date, overlay.DatePlus, overlay.LocationMinus, overlay.Location, overlay.LocationPlus, overlay.AcceptButton);
    }

    // The wedding outfits: the pad selects a portrait, which A picks.
    private static void BuildWeddingDressOverlay(WeddingDressOverlay overlay)
    {
        Menu(overlay, SceneObjects.Add<Selectable>(overlay.Left.gameObject), SceneObjects.Add<Selectable>(overlay.Right.gameObject));
        // The arrows left and right of the two portraits.
        Grid(-100f, -150f, 1, overlay.LeftButton);
        Grid(400f, -150f, 1, overlay.RightButton);
    }

    // A villager in a grid: the portrait, the name, the fade over an unchosen one and the button
    // that chooses it.
    private static VillagerGridPrefabInfo GridEntry(string name, Transform parent)
    {
        Transform entry = View<RectTransform>(name, parent);
        Button button = View<Button>("Button", entry);
        return new VillagerGridPrefabInfo
        {
            VillagerGridPrefab = entry.gameObject,
            VillagerPortrait = View<VillagerPortrait>("Portrait", entry),
            Name = View<TMPro.TextMeshProUGUI>("Name", entry),
            Fade = View<RectTransform>("Fade", entry).gameObject,
            Button = button,
            Selectable = button
        };
    }

    // The family tree: the villager it lays out for each member, a
    // portrait with the button that follows the tree from them. The tree is laid out before the
    // overlay shows, and a hidden object's parts are not found, so its content lies outside it.
    private static void BuildFamilyTreeOverlay(FamilyTreeOverlay tree)
    {
        tree.Content = View<RectTransform>("FamilyTreeContent", null);
        tree.ScrollRect.content = tree.Content;
        tree.VillagerPrefab = PrefabView<RectTransform>("Villager", villager =>
        {
            View<VillagerPortrait>("Portrait", villager);
            View<Button>("Button", villager);
        }).gameObject;
        Menu(tree, tree.CloseButtons[0]);
    }

    // The character chooser lies in a panel of its overlay, which the game shows and hides, with
    // its grids. They are filled before the overlay shows, and a hidden object's parts are not
    // found: a cell is its portrait (its own button), which holds its score too.
    private static void BuildCharacterChooser(CharacterChooser chooser)
    {
        Transform overlay = View<RectTransform>("CharacterChooserOverlay", chooser.transform.parent);
        overlay.gameObject.SetActive(false);
        chooser.transform.SetParent(View<RectTransform>("Panel", overlay));
        chooser.gameObject.SetActive(true);
        chooser.VillagerContainer = View<RectTransform>("CharacterChooserVillagers", chooser.transform);
        chooser.VillagerGridLeft = View<RectTransform>("Left", chooser.VillagerContainer);
        chooser.VillagerGridRight = View<RectTransform>("Right", chooser.VillagerContainer);
        Lays(chooser.VillagerGridLeft, -800f, 200f, 3);
        Lays(chooser.VillagerGridRight, -500f, 200f, 3);
        chooser.ScrollRect.content = chooser.VillagerContainer;
        chooser.PerRow = 6;
        chooser.RowSize = 200;
        chooser.VillagerPrefab = PrefabView<VillagerPortrait>("Villager", portrait =>
        {
            OwnButton(portrait);
            Whole(SceneObjects.Add<VillagerScore>(portrait.gameObject));
        }).gameObject;
    }

    // The villagers tab: the villagers the player has met, in a grid of portraits with their
    // relationship scores (three a row in each of its two grids, side by side).
    private static void BuildVillagersTab(VillagersTab tab)
    {
        Lays(tab.VillagerGridLeft, -800f, 200f, 3);
        Lays(tab.VillagerGridRight, -500f, 200f, 3);
        tab.PerRow = 6;
        tab.RowSize = 200;
        tab.VillagerPrefab = VillagerCell();
    }

    // A villager's cell in a grid: the portrait (its own button), and the relationship score.
    private static GameObject VillagerCell()
    {
        return PrefabView<RectTransform>("Villager", villager =>
        {
            OwnButton(View<VillagerPortrait>("Portrait", villager));
            View<VillagerScore>("Score", villager);
        }).gameObject;
    }

    // The portrait is its own button, which the pad selects (its card shows while it is). The
    // mouse over the portrait shows the villager's card (the chooser turns it off).
    private static void OwnButton(VillagerPortrait portrait)
    {
        Object.DestroyImmediate(portrait.Button.gameObject);
        portrait.Selectable = portrait.Button = SceneObjects.Add<Button>(portrait.gameObject, button => button.image = SceneObjects.Add<Image>(portrait.gameObject));
        portrait.HoverInfo = true;
    }

    // A villager's card: three traits and hobbies, four relatives (each a relation and a
    // portrait) and three favourite items.
    private static void BuildCharacterInfoHover(CharacterInfoHover hover)
    {
        hover.Trait = Views<TMPro.TextMeshProUGUI>("Trait", hover.transform, 3);
        hover.Hobbies = Views<TMPro.TextMeshProUGUI>("Hobby", hover.transform, 3);
        hover.Family = Views<RectTransform>("Relative", hover.transform, 4).Select(relative => relative.gameObject).ToArray();
        hover.Relation = hover.Family.Select(relative => View<TMPro.TextMeshProUGUI>("Relation", relative.transform)).ToArray();
        hover.Portrait = hover.Family.Select(relative => View<VillagerPortrait>("Portrait", relative.transform)).ToArray();
        hover.TradeItemBoxes = Views<TradeItemBox>("Favorite", hover.transform, 3);
    }
}
