// The screens of the player's looks as their prefabs hold them: the dress-up screen of the title
// menu's Dress Up, with its body page (skin tones, eyes, noses), its outfit page (a box for each
// worn slot, the hair colours and the dyes) and its stage controls; and the scene object its
// background toggle hides.
using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    // The cosmetic items the looks screens offer (data/Assets/Data/Items.json).
    private static readonly long[] SkinToneIds = { 16010, 16011, 16012 };
    private static readonly long[] NoseIds = { 20, 16013 };
    private const long NothingItem = 16018;
    private const long LongHair = 16014;
    private const long WorkDress = 16015;
    private const long DefaultShoes = 34;

    // The hair colours a hair box shows, grey last (offered to elders); the dyes a garment takes.
    private static readonly InkType[] HairInks = { InkType.BROWN, InkType.BLACK, InkType.YELLOW, InkType.RED, InkType.GREY };

    private static void BuildDressUpScreen(DressUpScreen screen)
    {
        Transform body = View<RectTransform>("BodyPage", screen.transform);
        Transform outfit = View<RectTransform>("OutfitPage", screen.transform);
        screen.Pages = new[] { body.gameObject, outfit.gameObject };
        screen.Tabs = Views<Button>("Tab", screen.transform, screen.Pages.Length);
        screen.ColorBlocks = new ColorBlock[2];
        screen.NoneItem = NothingItem;
        screen.FemaleDefaultHair = LongHair;
        screen.FemaleDefaultOutfit = WorkDress;
        screen.FemaleDefaultShoes = DefaultShoes;
        screen.SkinTones = SkinToneIds.Select(id => SkinTone(id, body)).ToArray();
        screen.Eyes = Views<TradeItemBox>("Eyes", body, 2);
        screen.Noses = Views<TradeItemBox>("Nose", body, NoseIds.Length);
        screen.NoseIds = NoseIds;
        screen.HairColors = HairColors(screen.HairColorControl.transform);
        screen.GreyHair = screen.HairColors.Last();
        screen.DefaultHairColor = InkType.BROWN;
        screen.DyeColors = DyeColors(screen.DyesControl.transform);
        screen.DefaultDyeColor = InkType.NONE;
        screen.Slots = new[]
        {
            LookSlot(outfit, CosmeticSlots.HAIR, "Hair", hairColor: true),
            LookSlot(outfit, CosmeticSlots.HAT, "Hat", none: true),
            LookSlot(outfit, CosmeticSlots.CLOTHES, "Outfit", canDye: true),
            LookSlot(outfit, CosmeticSlots.SHOES, "Shoes"),
        };
        screen.ItemBoxPrefab = PrefabView<GenericItemBox>("ItemBox");
        screen.ItemChooserContent.transform.SetParent(screen.ItemChooserTab.transform);
        Options(screen.PronounsDropdown, 3);
        Options(screen.AgeDropdown, 2);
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

    private static DyeOption[] DyeColors(Transform parent)
    {
        return GameData.CosmeticInks.Select(ink =>
        {
            DyeOption option = View<DyeOption>(ink.ToString(), parent);
            option.Dye = ink;
            return option;
        }).ToArray();
    }

    // A worn slot's box and the items its chooser lists: those with the slot's tag (an outfit is
    // clothes tagged Outfit).
    private static DressUpScreen.SlotData LookSlot(Transform parent, CosmeticSlots slot, string tag, bool hairColor = false, bool none = false, bool canDye = false)
    {
        return new DressUpScreen.SlotData
        {
            ItemBox = View<GenericItemBox>(tag + "Slot", parent),
            Slot = slot,
            Tags = tag == "Outfit" ? new[] { "Clothes", tag } : new[] { tag },
            Exclude = new long[0],
            HairColor = hairColor,
            None = none,
            CanDye = canDye,
        };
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
