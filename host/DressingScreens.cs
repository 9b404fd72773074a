// The screens of the player's looks as their prefabs hold them: the dress-up screen of the title
// menu's Dress Up, with its outfit page (a box for each worn slot, the hair colours and the dyes),
// which it opens on, its body page (skin tones, eyes, noses) and its stage controls; the tailor's screen and the
// makeover overlay (its body page and its tailor page), each with a box for the eight worn slots;
// the character creation overlay of a new game (its hair, body, outfit and shoe pages); and the
// scene object of the dress-up stage.
using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // The cosmetic items the looks screens offer (data/Assets/Data/Items.json).
    private static readonly long[] SkinToneIds = new long[] { 16010, 16011, 16012 }.Concat(Enumerable.Range(16020, 11).Select(id => (long)id)).ToArray();
    private static readonly long[] NoseIds = { 20, 16013, 16031 };
    private const long LongHair = 16014;
    private const long WorkDress = 16015;
    private const long DefaultShoes = 34;
    private const long DefaultHair = 25;
    private const long FarmOveralls = 16016;
    private const long Boots = 16017;
    private const long DefaultGlasses = 29;
    // An id that is no item: the "none" choice of the creation's glasses and beards.
    private const long NoItem = 0;

    // The hair colours a hair box shows, grey last (offered to elders); the dyes a garment takes.
    private static readonly InkType[] HairInks = { InkType.BROWN, InkType.BLACK, InkType.YELLOW, InkType.RED, InkType.GREY };

    private static void BuildDressUpScreen(DressUpScreen screen)
    {
        Transform body = View<RectTransform>("BodyPage", screen.transform);
        Transform outfit = View<RectTransform>("OutfitPage", screen.transform);
        screen.Pages = new[] { outfit.gameObject, body.gameObject };
        screen.Tabs = Views<Button>("Tab", screen.transform, screen.Pages.Length);
        screen.ColorBlocks = new ColorBlock[2];
        screen.FemaleDefaultHair = LongHair;
        screen.FemaleDefaultOutfit = WorkDress;
        screen.FemaleDefaultShoes = DefaultShoes;
        screen.SkinTones = SkinToneIds.Select(id => SkinTone(id, body)).ToArray();
        screen.Eyes = Views<TradeItemBox>("Eyes", body, 2);
        screen.Noses = Views<TradeItemBox>("Nose", body, NoseIds.Length);
        screen.NoseIds = NoseIds;
        screen.HairColors = HairColors(screen.HairColorControl.transform);
        Object.DestroyImmediate(screen.GreyHair.gameObject);
        screen.GreyHair = screen.HairColors.Last();
        screen.DefaultHairColor = InkType.BROWN;
        screen.DyeColors = DyeColors(screen.DyesControl.transform);
        screen.DefaultDyeColor = InkType.NONE;
        screen.Slots = WornSlots<DressUpScreen.SlotData>(outfit, 4);
        screen.ItemBoxPrefab = PrefabView<GenericItemBox>("ItemBox");
        screen.ItemChooserContent.transform.SetParent(screen.ItemChooserTab.transform);
        Options(screen.PronounsDropdown, "She/her", "He/him", "They/them");
        Options(screen.AgeDropdown, "Adult", "Elder");
        // Its developer controls, which its DisableNotDeveloper shows only in developer mode.
        View<DisableNotDeveloper>("DisableNotDeveloper", screen.transform).ToDisable = new Component[] { screen.CharacterDropdown, screen.AnimationPreset, screen.ToggleButton, screen.InputFieldR, screen.InputFieldG, screen.InputFieldB,
            screen.Idle, screen.Animation, screen.FaceState, screen.WalkState, screen.Item1, screen.Item2, screen.Talking, screen.Walking, screen.InputFieldLightR, screen.InputFieldLightG, screen.InputFieldLightB }.Select(control => control.gameObject).ToArray();
        Selects(screen, screen.Slots.Select(slot => (Selectable)slot.ItemBox.ThisButton).Concat(screen.HairColors.Select(color => color.SelectButton)).Concat(screen.DyeColors.Select(dye => dye.Button))
            .Concat(screen.SkinTones.Select(tone => tone.Button)).Concat(screen.Eyes.Concat(screen.Noses).Select(box => box.ThisButton)).Concat(screen.Tabs)
            .Concat(new Selectable[] { screen.PronounsDropdown, screen.AgeDropdown, screen.FlipButton, screen.HumanButton, screen.GhostButton, screen.ChildButton, screen.ImportButton, screen.ExportButton, screen.MenuButton, screen.ItemChooserClose }).ToArray());
        // Each at a place of its own: the tabs at the top left, each page's rows below them, the
        // stage's controls in a row at the bottom, and the chooser on the right (the engine's
        // automatic navigation moves along the rows and up and down them).
        Grid(-850f, 400f, 2, screen.Tabs);
        Grid(-850f, 300f, 4, screen.Slots.Select(slot => slot.ItemBox).ToArray());
        Grid(-850f, 200f, 5, screen.HairColors.Select(color => color.SelectButton).ToArray());
        Grid(-850f, 100f, 6, screen.DyeColors.Select(dye => dye.Button).ToArray());
        Grid(-850f, -100f, 7, screen.SkinTones.Select(tone => tone.Button).ToArray());
        Grid(-850f, -300f, 5, screen.Eyes.Concat(screen.Noses).ToArray());
        Grid(-850f, -400f, 9, screen.PronounsDropdown, screen.AgeDropdown, screen.FlipButton, screen.HumanButton, screen.GhostButton, screen.ChildButton, screen.ImportButton, screen.ExportButton, screen.MenuButton);
        ItemChooser(screen.ItemChooserContent, screen.ItemChooserClose);
        // The open chooser's menu, over the screen's: its boxes are made as it opens, so it lists
        // no part and leaves the selection where the d-pad takes it (its boxes, its close).
        Selects(screen.ItemChooserTab.transform);
    }

    // The tailor's screen: the eight slots, the dyes, a tab for each housemate (with a portrait).
    private static void BuildTailorScreen(TailorScreen screen)
    {
        screen.Slots = WornSlots<TailorScreen.SlotData>(screen.OutfitTab.transform, 8);
        screen.DyeColors = DyeColors(screen.InksChooser.transform);
        screen.ItemBoxPrefab = PrefabView<GenericItemBox>("ItemBox");
        screen.ItemChooserContent.transform.SetParent(screen.ItemChooserTab.transform);
        screen.Tabs = Enumerable.Range(0, 4).Select(i => new TailorScreenTab
        {
            Tab = View<Button>("Tab" + i, screen.transform),
            Portrait = View<CharacterSpriteReferencesFlat>("Portrait" + i, screen.transform),
        }).ToArray();
        // The tabs a row each on the left, each with its portrait; the slots in their two rows,
        // the dyes below, then Flip and Apply.
        Grid(-850f, 300f, 2, screen.Tabs.SelectMany(tab => new Component[] { tab.Tab, tab.Portrait }).ToArray());
        Grid(-450f, 300f, 4, screen.Slots.Select(slot => slot.ItemBox).ToArray());
        Grid(-450f, -150f, 6, screen.DyeColors.Select(dye => dye.Button).ToArray());
        Grid(-450f, -400f, 2, screen.FlipButton, screen.ApplyButton);
        ItemChooser(screen.ItemChooserContent, screen.ItemChooserClose);
    }

    // The makeover overlay: its body and tailor pages behind two tabs.
    private static void BuildNewYouOverlay(NewYouOverlay overlay)
    {
        overlay.Pages = new NewYouPage[] { overlay.BodyPage, overlay.TailorPage };
        overlay.Tabs = TabRow(Views<Button>("Tab", overlay.transform, overlay.Pages.Length));
        overlay.ColorBlocks = new ColorBlock[2];
        // The tailor page fills the overlay's own menu, the one the overlay registers.
        Object.DestroyImmediate(overlay.TailorPage.Menu.gameObject);
        overlay.TailorPage.Menu = overlay.SelectableMenu;
        Grid(-450f, -400f, 2, overlay.FlipButton, overlay.ConfirmButton);
    }

    private static void BuildNewYouBodyPage(NewYouBodyPage page)
    {
        page.SkinTones = SkinToneIds.Select(id => SkinTone(id, page.transform)).ToArray();
        page.Noses = Views<TradeItemBox>("Nose", page.transform, NoseIds.Length);
        page.NoseIds = NoseIds;
        Options(page.PronounsDropdown, "They/them", "He/him", "She/her");
        Grid(-850f, 200f, 3, page.PronounsDropdown, page.FemaleEyes, page.MaleEyes);
        Grid(-850f, 100f, 7, page.SkinTones.Select(tone => tone.Button).ToArray());
        Grid(-850f, -100f, 3, page.Noses);
    }

    private static void BuildNewYouTailorScreen(NewYouTailorScreen page)
    {
        page.Slots = WornSlots<NewYouTailorScreen.SlotData>(page.OutfitTab.transform, 8);
        page.DyeColors = DyeColors(page.InksChooser.transform);
        page.HairColors = DyeColors(page.HairColorChooser.transform, HairInks);
        page.ItemBoxPrefab = PrefabView<GenericItemBox>("ItemBox");
        page.ItemChooserContent.transform.SetParent(page.ItemChooserTab.transform);
        Grid(-850f, 200f, 4, page.Slots.Select(slot => slot.ItemBox).ToArray());
        Grid(-850f, 0f, 6, page.DyeColors.Select(dye => dye.Button).ToArray());
        Grid(-850f, -200f, 5, page.HairColors.Select(color => color.Button).ToArray());
        Grid(-850f, -300f, 1, page.AcceptButton.transform);
        ItemChooser(page.ItemChooserContent, page.ItemChooserClose);
    }

    // A looks screen's chooser of items on the right: its boxes in a grid, its close above them.
    private static void ItemChooser(GameObject content, Button close)
    {
        Lays(content.transform, 300f, 300f, 5);
        Grid(860f, 300f, 1, close);
    }

    // The character creation overlay: its four pages behind four tabs. The tabs lie in a row at the
    // top, each page's options below them in a row of each kind (the outfit's dyes are made in
    // their row), and Flip and Confirm side by side at the bottom: from the screen's top left, a
    // little closer than a box apart, so that the twelve rows fit on the screen.
    private const float CreationStep = 90f;

    private static void BuildCharacterCreationOverlay(CharacterCreationOverlay overlay)
    {
        overlay.Pages = new CharacterCreationPage[] { overlay.HairPage, overlay.BodyPage, overlay.OutfitPage, overlay.ShoePage };
        overlay.Tabs = Views<Button>("Tab", overlay.transform, overlay.Pages.Length);
        overlay.ColorBlocks = new ColorBlock[2];
        CharacterCreationBodyPage body = overlay.BodyPage;
        CharacterCreationShoePage shoe = overlay.ShoePage;
        Component[][] rows =
        {
            overlay.Tabs, overlay.HairPage.HairBoxes.Select(box => box.ThisButton).ToArray(), overlay.HairPage.HairColors.Select(option => option.SelectButton).ToArray(),
            new Component[] { body.PronounsDropdown, body.FemaleEyes.ThisButton, body.MaleEyes.ThisButton }, body.Noses.Select(box => box.ThisButton).ToArray(), body.SkinTones.Select(tone => tone.Button).ToArray(),
            overlay.OutfitPage.Outfits.Select(outfit => outfit.ItemBox.ThisButton).ToArray(), new Component[] { overlay.OutfitPage.DyesParent },
            shoe.Shoes.Select(info => info.ItemBox.ThisButton).ToArray(), shoe.Glasses.Select(info => info.ItemBox.ThisButton).ToArray(), shoe.Beards.Select(info => info.ItemBox.ThisButton).ToArray(),
            new Component[] { overlay.FlipButton, overlay.ConfirmButton },
        };
        for (int row = 0; row < rows.Length; row++)
        {
            for (int i = 0; i < rows[row].Length; i++)
            {
                rows[row][i].transform.position = new Vector3(i - 10, 5.5f - row, 0f) * CreationStep;
            }
        }
    }

    // The hair styles with the hair colours (brown first chosen).
    private static void BuildCharacterCreationHairPage(CharacterCreationHairPage page)
    {
        page.Default = InkType.BROWN;
        page.HairColors = HairColors(page.transform);
        page.HairIds = new[] { DefaultHair, LongHair };
        page.HairBoxes = Views<TradeItemBox>("Hair", page.transform, page.HairIds.Length);
    }

    private static void BuildCharacterCreationBodyPage(CharacterCreationBodyPage page)
    {
        page.SkinTones = SkinToneIds.Select(id => SkinTone(id, page.transform)).ToArray();
        page.Noses = Views<TradeItemBox>("Nose", page.transform, NoseIds.Length);
        page.NoseIds = NoseIds;
        page.FemaleDefaultHair = LongHair;
        page.FemaleDefaultOutfit = WorkDress;
        page.FemaleDefaultShoes = DefaultShoes;
        page.MaleDefaultHair = DefaultHair;
        page.MaleDefaultOutfit = FarmOveralls;
        page.MaleDefaultShoes = DefaultShoes;
        Options(page.PronounsDropdown, "She/her", "He/him", "They/them");
    }

    // The outfits, each dyed with the dyes; a dye button is made from the prefab for each, in a
    // row as close as the overlay's rows.
    private static void BuildCharacterCreationOutfitPage(CharacterCreationOutfitPage page)
    {
        page.DyePrefab = PrefabView<DyeOption>("Dye").gameObject;
        SceneObjects.Add<HorizontalLayoutGroup>(page.DyesParent.gameObject, row => row.spacing = CreationStep - BoxSize);
        page.Outfits = new[] { WorkDress, FarmOveralls }.Select(id => new InitialOutfitInfo
        {
            ItemBox = View<TradeItemBox>("Outfit" + id, page.transform),
            OutfitId = id,
            AllowedInks = GameData.CosmeticInks,
            DefaultInk = InkType.NONE,
        }).ToArray();
    }

    private static void BuildCharacterCreationShoePage(CharacterCreationShoePage page)
    {
        page.Shoes = new[] { DefaultShoes, Boots }.Select(id => new InitialShoeInfo { ItemBox = View<TradeItemBox>("Shoes" + id, page.transform), ShoeId = id }).ToArray();
        page.Glasses = new[] { NoItem, DefaultGlasses }.Select(id => new InitialGlassesInfo { ItemBox = View<TradeItemBox>("Glasses" + id, page.transform), GlassesId = id }).ToArray();
        page.Beards = new[] { new InitialFacialHairInfo { ItemBox = View<TradeItemBox>("Beard", page.transform), BeardId = NoItem } };
    }

    // The name overlay's Confirm is greyed until both names are filled in. Its fields lie one below
    // the other, each with its dice on its right, and Back and Confirm side by side below them, a
    // box apart.
    private static void BuildCharacterCreationNameOverlay(CharacterCreationNameOverlay overlay)
    {
        overlay.ConfirmButton.interactable = false;
        Selectable[] rows = { overlay.FirstName, overlay.RandomizeFirst, overlay.LastName, overlay.RandomizeLast, overlay.BackButton, overlay.ConfirmButton };
        for (int i = 0; i < rows.Length; i++)
        {
            rows[i].transform.position = new Vector3(1 + i % 2 * 2, -1 - i / 2, 0f) * BoxSize;
        }
    }

    private static SkinToneOption SkinTone(long id, Transform parent)
    {
        SkinToneOption tone = View<SkinToneOption>("Skin" + id, parent);
        tone.Id = id;
        tone.BackPlate.SetActive(false);
        return tone;
    }

    private static HairColorOption[] HairColors(Transform parent)
    {
        return HairInks.Select(ink =>
        {
            HairColorOption option = View<HairColorOption>(ink.ToString(), parent);
            option.Ink = ink;
            option.ActiveColor.SetActive(false);
            return option;
        }).ToArray();
    }

    // An option for each ink (the dyes, unless other inks are given).
    private static DyeOption[] DyeColors(Transform parent, InkType[] inks = null)
    {
        return (inks ?? GameData.CosmeticInks).Select(ink =>
        {
            DyeOption option = View<DyeOption>(ink.ToString(), parent);
            option.Dye = ink;
            return option;
        }).ToArray();
    }

    // The worn slots of the looks screens, in the prefabs' two rows of four (the dress-up screen
    // has the first four): a slot's box and the items its chooser lists, those with the slot's
    // tag (an outfit is clothes tagged Outfit). Hair and beard show the hair colour, and offer the
    // styles collected (the tailor's screens' hair slots).
    private static readonly (CosmeticSlots Slot, string Tag, bool HairColor, bool None, bool CanDye)[] Worn =
    {
        (CosmeticSlots.HAIR, "Hair", true, false, false),
        (CosmeticSlots.HAT, "Hat", false, true, false),
        (CosmeticSlots.CLOTHES, "Outfit", false, false, true),
        (CosmeticSlots.SHOES, "Shoes", false, false, false),
        (CosmeticSlots.BEARD, "Beard", true, true, false),
        (CosmeticSlots.GLASSES, "Glasses", false, true, false),
        (CosmeticSlots.EARRINGS, "Earrings", false, true, false),
        (CosmeticSlots.NECKLACE, "Necklace", false, true, false),
    };

    private static T[] WornSlots<T>(Transform parent, int count) where T : new()
    {
        return Worn.Take(count).Select(worn =>
        {
            T data = new T();
            SceneObjects.FillDefaults(data);
            Set(data, "ItemBox", View<GenericItemBox>(worn.Tag + "Slot", parent));
            Set(data, "Slot", worn.Slot);
            Set(data, "Tags", worn.Tag == "Outfit" ? new[] { "Clothes", worn.Tag } : new[] { worn.Tag });
            Set(data, "HairColor", worn.HairColor);
            Set(data, "None", worn.None);
            Set(data, "CanDye", worn.CanDye);
            Set(data, "Collected", worn.HairColor);
            return data;
        }).ToArray();
    }

    private static void Set(object target, string field, object value)
    {
        target.GetType().GetField(field)?.SetValue(target, value);
    }

    // The dress-up stage's background, which the screen's toggle hides.
    private static void PlaceStage(string section)
    {
        if (section == "KS_DressUp")
        {
            new GameObject("London_Tailor_Interior");
        }
    }
}
