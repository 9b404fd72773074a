/*
 * Runs a character-creation screen that edits the player character stored in GameData.Instance. It
 * covers tab pages, one item chooser per cosmetic slot, pickers for eyes, nose, skin, hair colour
 * and dye, and test controls for animation, lighting and overrides. Start wires the buttons and
 * fields. InitWithGameData sets the defaults and hooks the picker listeners once; it is retried
 * from Start, OnEnable and every Update until GameData exists. Each pick writes straight into
 * PlayerCharacter.Cosmetics or CosmeticInks and is mirrored in the slot boxes. Export packs the
 * look into a one-character-per-field code on the clipboard, and Import checks such a code in full
 * before applying any of it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Several inspector arrays must stay parallel: Tabs with Pages, Noses with NoseIds, and Eyes with
/// the female box at 0 and the male box at 1.
/// </summary>
public class DressUpScreen : MonoBehaviour
{
    /// <summary>
    /// Tabs[i] switches to Pages[i]. ShowTab indexes Tabs with every page index, so Tabs needs at
    /// least as many entries as Pages.
    /// </summary>
    public Button[] Tabs;
    public GameObject[] Pages;

    /// <summary>
    /// Item id that stands for an empty slot. Choosers list it first for slots with None set,
    /// picking it removes the slot's cosmetic, and codes encode an empty slot by its position in
    /// the candidate list.
    /// </summary>
    public long NoneItem = 5;

    /// <summary>
    /// Item ids placed in the hair, clothes and shoes slots on the first run of InitWithGameData.
    /// </summary>
    public long FemaleDefaultHair;
    public long FemaleDefaultOutfit;
    public long FemaleDefaultShoes;

    /// <summary>
    /// Positions in SkinTones, HairColors, DyeColors and NoseIds are what export codes store, so
    /// reordering any of these arrays changes what existing codes decode to.
    /// </summary>
    public SkinToneOption[] SkinTones;
    public HairColorOption[] HairColors;
    /// <summary>
    /// Shown only while Elder is true. Leaving the elder age while the hair is grey switches the
    /// hair back to DefaultHairColor.
    /// </summary>
    public HairColorOption GreyHair;
    public InkType DefaultHairColor;

    public DyeOption[] DyeColors;
    public InkType DefaultDyeColor;

    /// <summary>
    /// Decoding table: digits give 0-9, lowercase letters 10-35, uppercase letters 36-61. This is
    /// the same order IntToAlphaNumCode writes, so 'B' reads back as 37.
    /// </summary>
    public static string alphaNumCode = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";
    /// <summary>
    /// IntToAlphaNumCode uses this for both the lowercase and the uppercase range, which gives 26
    /// values each.
    /// </summary>
    public static string alphabet = "abcdefghijklmnopqrstuvwxyz";

    public GameObject OutfitTab;

    /// <summary>
    /// Shown in place of the tab buttons while a chooser is open.
    /// </summary>
    public GameObject ItemChooserTab;
    public GameObject ItemChooserContent;
    public Button ItemChooserClose;
    public GameObject InksChooser;

    /// <summary>
    /// Slot order fixes the order of the per-slot characters in codes, which begin at code[9].
    /// </summary>
    public SlotData[] Slots;
    public Button FlipButton;
    public Button HumanButton;
    public Button GhostButton;
    public Button MenuButton;

    public GenericItemBox ItemBoxPrefab;

    /// <summary>
    /// Set once InitWithGameData has completed, so its listeners are added only once even though
    /// Update calls it every frame.
    /// </summary>
    private bool _init;
    /// <summary>
    /// Boxes of the chooser opened most recently. Hair-colour and dye clicks recolour them. Null
    /// until a chooser has been opened.
    /// </summary>
    private List<GenericItemBox> _items;
    /// <summary>
    /// Current clothing dye. It is written into the Dye property of clothes items shown in the
    /// chooser.
    /// </summary>
    private InkType _clothColor;

    /// <summary>
    /// Box 0 selects the female head (12001 young, 12004 elder) and box 1 the male head (12002
    /// young, 12003 elder).
    /// </summary>
    public TradeItemBox[] Eyes;
    public TradeItemBox[] Noses;
    /// <summary>
    /// Item ids of the nose options, parallel to Noses. The index is what a code stores for the
    /// nose.
    /// </summary>
    public long[] NoseIds;

    public Button ImportButton;
    public Button ExportButton;

    /// <summary>
    /// Entry 0 colours unselected tab buttons and entry 1 colours the selected one.
    /// </summary>
    public ColorBlock[] ColorBlocks;

    /// <summary>
    /// True while the age dropdown is on its second entry. It decides between the young and the
    /// elder head items.
    /// </summary>
    public bool Elder;
    public TMP_Dropdown2 PronounsDropdown;
    public TMP_Dropdown2 AgeDropdown;

    public ScrollRect ScrollRect;

    public GameObject HairColorControl;
    public GameObject DyesControl;

    /// <summary>
    /// Human characters in the same order as the CharacterDropdown entries after its leading
    /// "(none)", so dropdown value v maps to _characters[v - 1].
    /// </summary>
    private List<Character> _characters;
    public TMP_Dropdown2 CharacterDropdown;
    public TMP_Dropdown2 AnimationPreset;
    public Button ChildButton;
    public Button ToggleButton;
    public TMP_InputField InputFieldR;
    public TMP_InputField InputFieldG;
    public TMP_InputField InputFieldB;
    public TMP_InputField Idle;
    public TMP_InputField Animation;
    public TMP_InputField FaceState;
    public TMP_InputField WalkState;
    public TMP_InputField Item1;
    public TMP_InputField Item2;
    public Toggle Talking;
    public Toggle Walking;
    public TMP_InputField InputFieldLightR;
    public TMP_InputField InputFieldLightG;
    public TMP_InputField InputFieldLightB;
    /// <summary>
    /// True while the flip, ghost and human buttons and the background are hidden.
    /// </summary>
    private bool _toggled;
    /// <summary>
    /// Background object, found by name on the first toggle and then reused.
    /// </summary>
    private GameObject _background;

    /// <summary>
    /// Inspector configuration for one cosmetic slot box and the chooser it opens.
    /// </summary>
    [Serializable]
    public class SlotData
    {
        public GenericItemBox ItemBox;
        public CosmeticSlots Slot;
        /// <summary>
        /// Each entry is a comma-separated list of alternatives, and an item must satisfy at least
        /// one alternative of every entry. An alternative "!x" is satisfied when the item lacks tag
        /// x.
        /// </summary>
        public string[] Tags;
        /// <summary>
        /// Item ids kept out of the candidate list. The chooser ignores this list in developer mode
        /// outside demo mode, but export and import always apply it.
        /// </summary>
        public long[] Exclude;
        /// <summary>
        /// When set, chooser boxes show the current hair ink.
        /// </summary>
        public bool HairColor;
        /// <summary>
        /// When set, the candidate list starts with NoneItem.
        /// </summary>
        public bool None;
        public bool CanDye;
    }

    /// <summary>
    /// Order matters here: the page and listeners are set up first, and the test-control fields are
    /// filled before their listeners are attached.
    /// </summary>
    private void Start()
    {
        ShowTab(0);

        for (var i = 0; i < Tabs.Length; i++)
        {
            // A copy of the loop variable, so each listener captures its own tab index rather than
            // the shared i.
            var index = i;
            Tabs[i].onClick.AddListener(delegate
            {
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.TAB);
                ShowTab(index);
            });
        }

        // Does nothing if it has already run or GameData is not ready yet; Update keeps retrying
        // in that case.
        InitWithGameData();

        FlipButton.onClick.AddListener(Flip);
        HumanButton.onClick.AddListener(Human);
        GhostButton.onClick.AddListener(Ghost);
        MenuButton.onClick.AddListener(MenuPress);

        for (var i = 0; i < Slots.Length; i++)
        {
            var slotData = Slots[i];
            // Each slot box opens a chooser filtered by its own SlotData.
            slotData.ItemBox.ClickAction = GetOpenChooserAction(slotData);
        }

        ItemChooserClose.onClick.AddListener(CloseChooser);

        // Marks every default cosmetic item as collected.
        foreach (var value in GameData.Instance.ConfigData.DefaultCosmetics.Items)
        {
            GameData.Instance.Collected.Add(value.Item);
        }

        ImportButton.onClick.AddListener(Import);
        ExportButton.onClick.AddListener(Export);

        // Female eye box: sets the gender, picks 12001 or, when elder, 12004 as the head, and
        // highlights itself over the male box.
        Eyes[0].ThisButton.onClick.AddListener(() =>
        {
            GameData.Instance.PlayerCharacter.Gender = Gender.FEMALE;
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            if (!Elder)
            {
                GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HEAD] =
                    BaseItem.AllItemsById[12001];
            }
            else
            {
                GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HEAD] =
                    BaseItem.AllItemsById[12004];
            }

            Eyes[0].State = TradeItemBoxState.ACTIVE;
            Eyes[1].State = TradeItemBoxState.NORMAL;
        });
        // Both boxes display the young heads, and the female box starts highlighted. These lines
        // do not set the head cosmetic.
        Eyes[0].StaticItem = new StaticItem(BaseItem.AllItemsById[12001]);
        Eyes[0].State = TradeItemBoxState.ACTIVE;

        Eyes[1].ThisButton.onClick.AddListener(() =>
        {
            GameData.Instance.PlayerCharacter.Gender = Gender.MALE;
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            if (!Elder)
            {
                GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HEAD] =
                    BaseItem.AllItemsById[12002];
            }
            else
            {
                GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HEAD] =
                    BaseItem.AllItemsById[12003];
            }

            Eyes[0].State = TradeItemBoxState.NORMAL;
            Eyes[1].State = TradeItemBoxState.ACTIVE;
            
        });
        Eyes[1].StaticItem = new StaticItem(BaseItem.AllItemsById[12002]);
        Eyes[1].State = TradeItemBoxState.NORMAL;

        // Age listener: value 1 means elder. The grey-hair option appears only for elders, and
        // grey hair is swapped for the default colour when leaving elder age.
        AgeDropdown.onValueChanged.AddListener((value) =>
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            Elder = value == 1;
            
            // Read before the head is replaced, so the eye choice survives. This needs a HEAD
            // cosmetic to be set already.
            var headItemId = GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HEAD].Id;
            
            // OnEnable guarantees a HAIR ink entry, so this lookup finds one.
            if (!Elder && GameData.Instance.PlayerCharacter.CosmeticInks[CosmeticSlots.HAIR] == GreyHair.Ink)
            {
                for (var i = 0; i < HairColors.Length; i++)
                {
                    if (HairColors[i].Ink == DefaultHairColor)
                    {
                        OnHairColorClick(i);
                        break;
                    }
                }
                GreyHair.gameObject.SetActive(false);
            }
            else
            {
                GreyHair.gameObject.SetActive(Elder);
            }
            
            // 12001 and 12004 form the female pair; any other head counts as male. For example,
            // head 12004 switched to young becomes 12001.
            if (headItemId is 12001 or 12004)
            {
                GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HEAD] = Elder ? BaseItem.AllItemsById[12004] : BaseItem.AllItemsById[12001];
            }
            else
            {
                GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HEAD] = Elder ? BaseItem.AllItemsById[12003] : BaseItem.AllItemsById[12002];
            }
        });

        PronounsDropdown.onValueChanged.AddListener((value) => { SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT); });
        PronounsDropdown.OnShow = () => SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        AgeDropdown.OnShow = () => SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);

        ChildButton.onClick.AddListener(Child);
        ToggleButton.onClick.AddListener(Toggle);

        InputFieldR.onValueChanged.AddListener(delegate { UpdateBackgroundColor(); });
        InputFieldG.onValueChanged.AddListener(delegate { UpdateBackgroundColor(); });
        InputFieldB.onValueChanged.AddListener(delegate { UpdateBackgroundColor(); });
        Idle.onValueChanged.AddListener(delegate { UpdateIdle(); });
        Animation.onValueChanged.AddListener(delegate { UpdateAnimation(); });
        FaceState.onValueChanged.AddListener(delegate { UpdateFaceState(); });
        WalkState.onValueChanged.AddListener(delegate { UpdateWalkState(); });
        Talking.onValueChanged.AddListener(delegate { Talk(); });
        Walking.onValueChanged.AddListener(delegate { Walk(); });
        Item1.onValueChanged.AddListener(delegate { Equip1(); });
        Item2.onValueChanged.AddListener(delegate { Equip2(); });
        // Copies a chosen character's look onto the player; see CharacterDropdownChanged.
        CharacterDropdown.onValueChanged.AddListener(delegate(int value) { CharacterDropdownChanged(value); });
        _characters = new List<Character>();
        // Only human characters are listed.
        _characters.AddRange(GameData.Instance.CurrentSimulation.AllCharacters.Where((c) => c.Type == AnimalType.HUMAN));
        var characterOptions = _characters.Select((c) => new TMP_Dropdown2.OptionData(c.FullName)).ToList();
        // "(none)" at index 0 shifts every character up by one.
        characterOptions.Insert(0, new TMP_Dropdown2.OptionData("(none)"));
        CharacterDropdown.options = characterOptions;

        AnimationPreset.onValueChanged.AddListener(delegate(int value) { AnimationPresetChanged(value); });

        // Option texts are the preset dictionary keys, and AnimationPresetChanged looks presets up
        // by that text.
        var options = GameData.Instance.DestinationAnimationPresets.Keys.Select((s) => new TMP_Dropdown2.OptionData(s))
            .ToList();
        options.Insert(0, new TMP_Dropdown2.OptionData("(none)"));
        AnimationPreset.options = options;

        // The fields are filled before their listeners are added, so loading the current ambient
        // light here does not call UpdateLightColor.
        InputFieldLightR.text = RenderSettings.ambientLight.r.ToString();
        InputFieldLightG.text = RenderSettings.ambientLight.g.ToString();
        InputFieldLightB.text = RenderSettings.ambientLight.b.ToString();
        InputFieldLightR.onValueChanged.AddListener(delegate { UpdateLightColor(); });
        InputFieldLightG.onValueChanged.AddListener(delegate { UpdateLightColor(); });
        InputFieldLightB.onValueChanged.AddListener(delegate { UpdateLightColor(); });
    }
    public void OnDropdownClicked()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
    }
    /// <summary>
    /// Activates Pages[index] and deactivates the other pages, touching only those that are
    /// currently active. It also gives the matching tab the selected colour block.
    /// </summary>
    private void ShowTab(int index)
    {
        for (var i = 0; i < Pages.Length; i++)
        {
            if (i == index)
            {
                Pages[i].SetActive(true);
            }
            else if (Pages[i].gameObject.activeInHierarchy)
            {
                Pages[i].SetActive(false);
            }

            Tabs[i].colors = i == index ? ColorBlocks[1] : ColorBlocks[0];
        }
    }

    /// <summary>
    /// Undoes OpenItemChooser: the tab buttons come back and the chooser hides. Any
    /// DisableNotDeveloper child is then refreshed.
    /// </summary>
    public void CloseChooser()
    {
        foreach (var button in Tabs)
        {
            button.gameObject.SetActive(true);
        }

        ItemChooserTab.SetActive(false);
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_CLOSE);
        var disable = GetComponentInChildren<DisableNotDeveloper>();
        if (disable)
        {
            disable.Refresh();
        }
    }

    /// <summary>
    /// Gives the hair a brown ink if none is set, then copies the hair ink to the beard so both
    /// always start matching.
    /// </summary>
    private void OnEnable()
    {
        if (!GameData.Instance.PlayerCharacter.CosmeticInks.ContainsKey(CosmeticSlots.HAIR))
        {
            GameData.Instance.PlayerCharacter.CosmeticInks[CosmeticSlots.HAIR] = InkType.BROWN;
        }

        GameData.Instance.PlayerCharacter.CosmeticInks[CosmeticSlots.BEARD] =
            GameData.Instance.PlayerCharacter.CosmeticInks[CosmeticSlots.HAIR];

        ItemChooserTab.SetActive(false);
        InitWithGameData();
    }

    /// <summary>
    /// Closure bound to one SlotData, so each slot box opens its own chooser.
    /// </summary>
    private Action GetOpenChooserAction(SlotData slotData)
    {
        return () =>
        {
            OpenItemChooser(slotData);
        };
    }

    /// <summary>
    /// Replaces the chooser contents with one box per candidate item for the slot. Clicking a box
    /// equips that item through EquipClothing.
    /// </summary>
    private void OpenItemChooser(SlotData data)
    {
        foreach (var button in Tabs)
        {
            button.gameObject.SetActive(false);
        }

        ItemChooserTab.SetActive(true);
        // Scrolls the list back to the top.
        ScrollRect.verticalNormalizedPosition = 1;
        // Children are gathered first and destroyed afterwards, so the transform is not changed
        // while it is being enumerated. DestroyImmediate removes them this frame, before the new
        // boxes are added.
        var children = new List<GameObject>();
        foreach (Transform item in ItemChooserContent.transform)
            children.Add(item.gameObject);
        foreach (var go in children)
            DestroyImmediate(go);

        var items = new List<Tuple<StaticItem, int>>();
        // The None entry goes first, with cost 0.
        if (data.None)
        {
            items.Add(new Tuple<StaticItem, int>(new StaticItem(BaseItem.AllItemsById[NoneItem]), 0));
        }

        foreach (var item in BaseItem.AllItemsById)
        {
            // Exclusions are skipped only in developer mode when not in demo mode.
            if ((!GameData.DEVELOPER_MODE || FarmSceneManager.Singleton.DemoMode) &&
                data.Exclude.Contains(item.Key))
            {
                continue;
            }

            // Tag filter. Example with Tags {"hair", "!long, short"}: an item tagged hair and
            // short passes, an item tagged hair and long fails, and an item tagged hair only
            // passes through "!long".
            var containsTag = true;
            foreach (var tag in data.Tags)
            {
                var ids = tag.Split(',');
                var foundId = false;
                foreach (var id in ids)
                {
                    var find = id.Trim();
                    // For a "!" alternative, an item that has the tag moves on to the next
                    // alternative; an item that lacks it satisfies the entry at once.
                    if (find[0] == '!')
                        if (item.Value.Tags.Contains(find.Substring(1)))
                        {
                            continue;
                        }
                        else
                        {
                            foundId = true;
                            break;
                        }

                    if (item.Value.Tags.Contains(find))
                    {
                        foundId = true;
                        break;
                    }
                }

                // One unmatched entry rejects the item.
                if (!foundId)
                {
                    containsTag = false;
                    break;
                }
            }

            if (containsTag)
            {
                items.Add(new Tuple<StaticItem, int>(new StaticItem(item.Value, null), 0));
            }
        }

        _items = new List<GenericItemBox>();
        for (var index = 0; index < items.Count; index++)
        {
            var tuple = items[index];
            // For hair-coloured slots this is the item for the current hair ink; otherwise it
            // stays null.
            var inkItem = (BaseItem) null;
            if (data.HairColor)
            {
                inkItem = GameData.InkToItem[GameData.Instance.PlayerCharacter.CosmeticInks[CosmeticSlots.HAIR]];
            }

            var itemBox = Instantiate(ItemBoxPrefab, ItemChooserContent.transform);
            itemBox.HoverInfo = false;
            itemBox.BaseItem = tuple.Item1.BaseItem;
            var staticItem = tuple.Item1;
            // Clothes items get a Dye property holding the item id of the current cloth colour, so
            // the box previews that dye.
            if (data.Slot == CosmeticSlots.CLOTHES)
            {
                staticItem = new StaticItem(tuple.Item1.BaseItem, new Dictionary<string, long>
                    {{"Dye", GameData.InkToItem[_clothColor].Id}});
            }

            itemBox.StaticItem = staticItem;
            // A coin value is shown only for a positive cost.
            if (tuple.Item2 > 0)
            {
                itemBox.CoinValue = tuple.Item2;
            }

            if (data.HairColor)
            {
                itemBox.Ink = inkItem;
            }

            // The None item gets a null item, so clicking it clears the slot.
            if (staticItem.BaseItem.Id == NoneItem)
            {
                itemBox.ClickAction = EquipClothing(null, data, inkItem, 0, itemBox);
            }
            else
            {
                itemBox.ClickAction = EquipClothing(staticItem, data, inkItem, tuple.Item2, itemBox);
            }

            itemBox.Update();
            _items.Add(itemBox);
        }
        
        // The hair-colour picker appears only for hair and beard, and the dye picker only for
        // clothes.
        HairColorControl.SetActive(data.Slot is CosmeticSlots.BEARD or CosmeticSlots.HAIR);
        DyesControl.SetActive(data.Slot is CosmeticSlots.CLOTHES);
    }

    /// <summary>
    /// Rotates the "Stand" destination of the current scene: RIGHT_FRONT, then RIGHT_BACK,
    /// LEFT_BACK, LEFT_FRONT and back to RIGHT_FRONT. Any other facing is left unchanged. A "Stand"
    /// destination must exist.
    /// </summary>
    private void Flip()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        var standDest = GameData.Instance._atlas.DestinationsBySceneAndName[GameData.Instance._atlas.CurrentScene]["Stand"];
        switch (standDest.Facing)
        {
            case Facing.RIGHT_FRONT:
                standDest.Facing = Facing.RIGHT_BACK;
                break;
            case Facing.RIGHT_BACK:
                standDest.Facing = Facing.LEFT_BACK;
                break;
            case Facing.LEFT_BACK:
                standDest.Facing = Facing.LEFT_FRONT;
                break;
            case Facing.LEFT_FRONT:
                standDest.Facing = Facing.RIGHT_FRONT;
                break;
        }
    }

    /// <summary>
    /// Turns ghost mode off on the first CharacterSpriteReferences found. It does nothing, and
    /// plays no sound, if there is none or it is already human.
    /// </summary>
    private void Human()
    {
        var cgs = FindObjectOfType<CharacterSpriteReferences>();
        if (cgs && cgs.Ghost)
        {
            FindObjectOfType<CharacterSpriteReferences>().Ghost = false;

            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        }
    }

    /// <summary>
    /// Mirror of Human: turns ghost mode on only when it is off.
    /// </summary>
    private void Ghost()
    {
        var cgs = FindObjectOfType<CharacterSpriteReferences>();
        if (cgs && !cgs.Ghost)
        {
            FindObjectOfType<CharacterSpriteReferences>().Ghost = true;

            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        }
    }

    /// <summary>
    /// Toggles the AGE cosmetic: no AGE item or any other item becomes the kid item, and the kid
    /// item becomes no entry at all.
    /// </summary>
    private void Child()
    {
        var cgs = FindObjectOfType<CharacterSpriteReferences>();
        if (cgs)
        {
            GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.AGE] =
                GameData.Instance.PlayerCharacter.Cosmetics.ContainsKey(CosmeticSlots.AGE) &&
                GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.AGE].Id == Character.KidItemId
                    ? null
                    : BaseItem.AllItemsById[Character.KidItemId];
            // The ternary above writes null when the kid item is toggled off. The key is then
            // removed so the slot is absent rather than null.
            if (GameData.Instance.PlayerCharacter.Cosmetics.ContainsKey(CosmeticSlots.AGE) &&
                GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.AGE] == null)
            {
                GameData.Instance.PlayerCharacter.Cosmetics.Remove(CosmeticSlots.AGE);
            }
        }
    }

    /// <summary>
    /// Forces the talking state from the toggle.
    /// </summary>
    private void Talk()
    {
        GameData.Instance.PlayerScript().TalkingOverride = Talking.isOn;
    }

    /// <summary>
    /// A speed override of 1 while walking is on, 0 while it is off.
    /// </summary>
    private void Walk()
    {
        GameData.Instance.PlayerScript().SpeedOverride = Walking.isOn ? 1.0f : 0.0f;
    }

    /// <summary>
    /// Sets the first held-item override. int.TryParse writes 0 when the text does not parse, so
    /// empty text is looked up as id 0. Any id that is not a known item, -1 included, sets the
    /// override to -1.
    /// </summary>
    private void Equip1()
    {
        var item = -1;
        int.TryParse(Item1.text, out item);

        if (item != -1 && BaseItem.AllItemsById.ContainsKey(item))
        {
            GameData.Instance.PlayerScript().OverrideItemId = item;
        }
        else
            GameData.Instance.PlayerScript().OverrideItemId = -1;
    }

    /// <summary>
    /// Same as Equip1 for the second held item.
    /// </summary>
    private void Equip2()
    {
        var item = -1;
        int.TryParse(Item2.text, out item);

        if (item != -1 && BaseItem.AllItemsById.ContainsKey(item))
        {
            GameData.Instance.PlayerScript().OverrideItemId2 = item;
        }
        else
            GameData.Instance.PlayerScript().OverrideItemId2 = -1;
    }

    /// <summary>
    /// Value 0 is "(none)" and changes nothing. Setting the Animation and Item texts fires their
    /// listeners, so UpdateAnimation, Equip1 and Equip2 apply the preset.
    /// </summary>
    private void AnimationPresetChanged(int value)
    {
        if (value > 0 && value <= GameData.Instance.DestinationAnimationPresets.Count)
        {
            var animPreset = GameData.Instance.DestinationAnimationPresets[AnimationPreset.options[value].text];
            Animation.text = animPreset.Animation.ToString();
            if (animPreset.ItemGroup != ItemGroup.NONE)
            {
                var itemsInGroup = GameData.ItemGroups[animPreset.ItemGroup];
                // An item group gives a random member through GameData.Instance.r. Without a
                // group, the fixed id is used only if it is a known item; otherwise Item1 keeps
                // its text.
                var item1 = itemsInGroup[GameData.Instance.r.Next(itemsInGroup.Length)];
                Item1.text = item1.ToString();
            }
            else if (BaseItem.AllItemsById.ContainsKey(animPreset.ItemId))
            {
                Item1.text = animPreset.ItemId.ToString();
            }

            if (animPreset.ItemGroup2 != ItemGroup.NONE)
            {
                var itemsInGroup = GameData.ItemGroups[animPreset.ItemGroup2];
                var item2 = itemsInGroup[GameData.Instance.r.Next(itemsInGroup.Length)];
                Item2.text = item2.ToString();
            }
            else if (BaseItem.AllItemsById.ContainsKey(animPreset.ItemId2))
            {
                Item2.text = animPreset.ItemId2.ToString();
            }
        }
    }

    /// <summary>
    /// Replaces every cosmetic and ink with the chosen character's entries and gender. The
    /// dictionaries are cleared first, so slots the character lacks end up empty.
    /// </summary>
    private void CharacterDropdownChanged(int value)
    {
        if (value != 0)
        {
            GameData.Instance.PlayerCharacter.Cosmetics.Clear();
            GameData.Instance.PlayerCharacter.CosmeticInks.Clear();
            GameData.Instance.PlayerCharacter.Gender = _characters[value - 1].Gender;
            foreach (var nextItem in _characters[value - 1].Cosmetics)
            {
                GameData.Instance.PlayerCharacter.Cosmetics[nextItem.Key] = nextItem.Value;
            }

            foreach (var nextInk in _characters[value - 1].CosmeticInks)
            {
                GameData.Instance.PlayerCharacter.CosmeticInks[nextInk.Key] = nextInk.Value;
            }

            // Resetting to "(none)" lets the same character be picked again. Value 0 is ignored
            // above, so the reset applies nothing.
            CharacterDropdown.value = 0;
        }
    }

    /// <summary>
    /// Hides or shows the flip, ghost and human buttons together with the background.
    /// </summary>
    private void Toggle()
    {
        _toggled = !_toggled;
        GhostButton.gameObject.SetActive(!_toggled);
        HumanButton.gameObject.SetActive(!_toggled);
        FlipButton.gameObject.SetActive(!_toggled);
        if (!_background)
        {
            _background = GameObject.Find("London_Tailor_Interior");
        }
        _background.SetActive(!_toggled);
    }

    /// <summary>
    /// Sets the background colour of the camera named MainCamera from the three fields, as Unity
    /// Color components where 1 is full intensity. TryParse writes 0 on failure, so a field that
    /// does not parse gives 0 for its channel.
    /// </summary>
    private void UpdateBackgroundColor()
    {
        var color = GameObject.Find("MainCamera").GetComponent<Camera>().backgroundColor;
        float input_r = color.r, input_g = color.g, input_b = color.b;
        float.TryParse(InputFieldR.text, out input_r);
        float.TryParse(InputFieldG.text, out input_g);
        float.TryParse(InputFieldB.text, out input_b);
        GameObject.Find("MainCamera").GetComponent<Camera>().backgroundColor =
            new Color(input_r, input_g, input_b);
    }
    /// <summary>
    /// Sets the scene ambient light from the light fields. A field that does not parse gives 0, as
    /// in UpdateBackgroundColor.
    /// </summary>
    private void UpdateLightColor()
    {
        var color = GameObject.Find("MainCamera").GetComponent<Camera>().backgroundColor;
        float input_r = color.r, input_g = color.g, input_b = color.b;
        float.TryParse(InputFieldLightR.text, out input_r);
        float.TryParse(InputFieldLightG.text, out input_g);
        float.TryParse(InputFieldLightB.text, out input_b);
        RenderSettings.ambientLight =
            new Color(input_r, input_g, input_b);
    }
    /// <summary>
    /// Stores the parsed number as the IdleIndexOverride stat; text that does not parse stores 0.
    /// </summary>
    private void UpdateIdle()
    {
        var newValue = 0;
        int.TryParse(Idle.text, out newValue);
        GameData.Instance.PlayerCharacter.SetStat("IdleIndexOverride", newValue);
    }

    /// <summary>
    /// Only text that parses to -1 removes AnimationOverride. Empty or unparsable text parses to 0
    /// and is stored as 0.
    /// </summary>
    private void UpdateAnimation()
    {
        var newValue = -1;
        int.TryParse(Animation.text, out newValue);
        if (newValue != -1)
        {
            GameData.Instance.PlayerCharacter.SetStat("AnimationOverride", newValue);
        }
        else
            GameData.Instance.PlayerCharacter.RemoveStat("AnimationOverride");
    }

    /// <summary>
    /// Face-state override; text that does not parse gives 0.
    /// </summary>
    private void UpdateFaceState()
    {
        var newValue = 0;
        int.TryParse(FaceState.text, out newValue);
        GameData.Instance.PlayerScript().OverrideFaceState = newValue;
    }

    /// <summary>
    /// Writes the same value to both WalkType and WalkTypeOverride.
    /// </summary>
    private void UpdateWalkState()
    {
        var newValue = 0;
        int.TryParse(WalkState.text, out newValue);
        GameData.Instance.PlayerCharacter.SetStat("WalkType", newValue);
        GameData.Instance.PlayerCharacter.SetStat("WalkTypeOverride", newValue);
    }

    /// <summary>
    /// Asks for confirmation. Either answer clears MenuOpen, and only yes loads the main menu,
    /// through a coroutine that runs on FarmSceneManager.Singleton.
    /// </summary>
    public void MenuPress()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        GameData.Instance.OpenYesNoDialog(GameData.GetLocalizedUIString("Exit to Main Menu"), (yes, cancel) =>
        {
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
            GameData.Instance.MenuOpen = false;
            {
                if (yes)
                {
                    FarmSceneManager.Singleton.StartCoroutine(FarmSceneManager.Singleton.CloseAllAndLoadMainMenu());
                }
            }
        });
    }

    /// <summary>
    /// Builds the click action only; nothing changes until it is invoked. A null staticItem removes
    /// the slot's cosmetic, otherwise the item is equipped, and the slot box is updated to match.
    /// </summary>
    private Action EquipClothing(StaticItem staticItem, SlotData slotData, BaseItem inkItem, int cost, GenericItemBox itemBox = null)
    {
        return () =>
        {
            if (staticItem == null)
            {
                GameData.Instance.PlayerCharacter.Cosmetics.Remove(slotData.Slot);
                slotData.ItemBox.BaseItem = null;
            }
            else
            {
                GameData.Instance.PlayerCharacter.Cosmetics[slotData.Slot] = staticItem.BaseItem;
                slotData.ItemBox.BaseItem = staticItem.BaseItem;
            }

            // From the chooser, the slot box copies the chosen box's StaticItem and Ink, carrying
            // over its Dye property and hair ink. Import passes no box, so the slot box gets the
            // plain item and the given ink.
            slotData.ItemBox.StaticItem = itemBox == null ? staticItem : itemBox.StaticItem;

            slotData.ItemBox.Ink = itemBox == null ? inkItem : itemBox.Ink;
            // A cost of 0 clears the coin value.
            slotData.ItemBox.CoinValue = cost == 0 ? new int?() : cost;
            slotData.ItemBox.UpdateCoinValue();
        };
    }

    /// <summary>
    /// Code layout: '0', version, pronouns, age, eyes, nose, skin, hair colour and dye, then one
    /// character per slot. For example, version 1, pronouns 0, age 1, eyes 0, nose 2, skin 3, hair
    /// 0 and dye 12 give "01010230c", followed by the slot characters.
    /// </summary>
    private void Export()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        var builder = new StringBuilder();
        var allVersions = GameData.Instance.ConfigData.DressUpCodeVersions;
        // Import accepts only codes starting "01", so the version written here must encode as '1'
        // for the code to read back.
        builder.Append("0");
        // The version of the last DressUpCodeVersions entry.
        builder.Append(IntToAlphaNumCode(allVersions[^1].Version));
        builder.Append(IntToAlphaNumCode(PronounsDropdown.value));
        builder.Append(IntToAlphaNumCode(AgeDropdown.value));
        var headItemId = GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HEAD].Id;
        // 0 for the female heads 12001 and 12004, 1 otherwise. This needs a HEAD cosmetic.
        builder.Append(IntToAlphaNumCode((headItemId is 12001 or 12004) ? 0 : 1));
        // Position of the nose in NoseIds, or 0 without a nose. A nose id not in NoseIds gives -1,
        // which IntToAlphaNumCode rejects by throwing.
        builder.Append(IntToAlphaNumCode(GameData.Instance.PlayerCharacter.Cosmetics.ContainsKey(CosmeticSlots.NOSE)
            ? NoseIds.ToList().IndexOf(GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.NOSE].Id)
            : 0));
        // A skin tone that is not found falls back to index 0; the hair and dye loops below do the
        // same.
        var skinToneIndex = 0;
        for (var i = 0; i < SkinTones.Length; i++)
        {
            if (SkinTones[i].Id == GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.SKIN].Id)
            {
                skinToneIndex = i;
                break;
            }
        }

        builder.Append(IntToAlphaNumCode(skinToneIndex));
        var hairColorIndex = 0;
        for (var i = 0; i < HairColors.Length; i++)
        {
            if (HairColors[i].Ink == GameData.Instance.PlayerCharacter.CosmeticInks[CosmeticSlots.HAIR])
            {
                hairColorIndex = i;
                break;
            }
        }

        builder.Append(IntToAlphaNumCode(hairColorIndex));

        var dyeIndex = 0;
        for (var i = 0; i < DyeColors.Length; i++)
        {
            if (DyeColors[i].Dye == GameData.Instance.PlayerCharacter.CosmeticInks[CosmeticSlots.CLOTHES])
            {
                dyeIndex = i;
                break;
            }
        }

        builder.Append(IntToAlphaNumCode(dyeIndex));

        // Each slot's candidate list is built like the chooser's, but with Exclude always applied.
        // Import builds the same list, and the two must stay identical or codes decode to other
        // items.
        foreach (var slot in Slots)
        {
            var itemsInSlot = new List<long>();
            if (slot.None)
            {
                itemsInSlot.Add(NoneItem);
            }

            foreach (var item in BaseItem.AllItemsById)
            {
                if (slot.Exclude.Contains(item.Key))
                {
                    continue;
                }

                var containsTag = true;
                foreach (var tag in slot.Tags)
                {
                    var ids = tag.Split(',');
                    var foundId = false;
                    foreach (var id in ids)
                    {
                        var find = id.Trim();
                        if (find[0] == '!')
                            if (item.Value.Tags.Contains(find.Substring(1)))
                            {
                                continue;
                            }
                            else
                            {
                                foundId = true;
                                break;
                            }

                        if (item.Value.Tags.Contains(find))
                        {
                            foundId = true;
                            break;
                        }
                    }

                    if (!foundId)
                    {
                        containsTag = false;
                        break;
                    }
                }

                if (containsTag)
                {
                    itemsInSlot.Add(item.Value.Id);
                }
            }

            // An empty slot is looked up as NoneItem.
            var itemInSlot = GameData.Instance.PlayerCharacter.Cosmetics.ContainsKey(slot.Slot)
                ? GameData.Instance.PlayerCharacter.Cosmetics[slot.Slot].Id
                : NoneItem;
            // An item missing from the list gives -1, and IntToAlphaNumCode throws; nothing here
            // catches it.
            builder.Append(IntToAlphaNumCode(itemsInSlot.IndexOf(itemInSlot)));
        }

        // Shows the code in an alert, then copies it to the clipboard.
        GameData.Instance.OpenAlertDialog(
            $"Your code:\n<align=\"center\"><b>{builder}</b></align>\nHas been copied to your clipboard. Paste it (Ctrl+V) to share!",
            null, false);

        GUIUtility.systemCopyBuffer = builder.ToString();
    }

    /// <summary>
    /// Maps 0-61 to one character: 0-9 become digits, 10-35 lowercase letters and 36-61 uppercase
    /// letters, so 12 gives 'c' and 37 gives 'B'. Values below 0 or above 9 + 26 * 2 = 61 throw.
    /// </summary>
    private string IntToAlphaNumCode(int num)
    {
        if (num < 0)
        {
            throw new Exception("AlphaNumCode too small");
        }

        if (num > 9 + (alphabet.Length * 2))
        {
            throw new Exception("AlphaNumCode too big");
        }

        if (num < 10)
        {
            return num.ToString();
        }

        if (num < 10 + alphabet.Length)
        {
            return alphabet[num - 10].ToString();
        }

        return alphabet[num - 10 - alphabet.Length].ToString().ToUpper();
    }

    /// <summary>
    /// Inverse of IntToAlphaNumCode, found by linear search in alphaNumCode. A character not in the
    /// table throws.
    /// </summary>
    public static int AlphaNumCodeToInt(char c)
    {
        for (var i = 0; i < alphaNumCode.Length; i++)
        {
            if (alphaNumCode[i] == c)
            {
                return i;
            }
        }

        throw new Exception("Could not find char in code");
    }

    /// <summary>
    /// Applies a code from the clipboard. Any failure, including a code too short to index, ends in
    /// the catch below.
    /// </summary>
    private void Import()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        try
        {
            var code = GUIUtility.systemCopyBuffer.Trim();
            // Only version 1 codes are accepted.
            if (code[0] != '0' || code[1] != '1')
            {
                throw new Exception("Wrong version");
            }

            // All range checks run before anything changes, so a rejected code leaves the
            // character as it was.
            if (AlphaNumCodeToInt(code[2]) > PronounsDropdown.options.Count)
            {
                throw new Exception("Pronouns out of range");
            }

            if (AlphaNumCodeToInt(code[3]) > AgeDropdown.options.Count)
            {
                throw new Exception("Age out of range");
            }

            // The eyes value must be 0 or 1.
            if (AlphaNumCodeToInt(code[4]) > 1)
            {
                throw new Exception("Eyes out of range");
            }

            if (AlphaNumCodeToInt(code[5]) >= NoseIds.Length)
            {
                throw new Exception("Noses out of range");
            }

            if (AlphaNumCodeToInt(code[6]) >= SkinTones.Length)
            {
                throw new Exception("Skin tone out of range");
            }

            if (AlphaNumCodeToInt(code[7]) >= HairColors.Length)
            {
                throw new Exception("Hair out of range");
            }

            if (AlphaNumCodeToInt(code[8]) >= DyeColors.Length)
            {
                throw new Exception("Clothes out of range");
            }

            // i is the slot index, and slot i is read from code[9 + i].
            var i = 0;
            foreach (var slot in Slots)
            {
                var itemsInSlot = new List<long>();
                if (slot.None)
                {
                    itemsInSlot.Add(NoneItem);
                }

                foreach (var item in BaseItem.AllItemsById)
                {
                    if (slot.Exclude.Contains(item.Key))
                    {
                        continue;
                    }

                    var containsTag = true;
                    foreach (var tag in slot.Tags)
                    {
                        var ids = tag.Split(',');
                        var foundId = false;
                        foreach (var id in ids)
                        {
                            var find = id.Trim();
                            if (find[0] == '!')
                                if (item.Value.Tags.Contains(find.Substring(1)))
                                {
                                    continue;
                                }
                                else
                                {
                                    foundId = true;
                                    break;
                                }

                            if (item.Value.Tags.Contains(find))
                            {
                                foundId = true;
                                break;
                            }
                        }

                        if (!foundId)
                        {
                            containsTag = false;
                            break;
                        }
                    }

                    if (containsTag)
                    {
                        itemsInSlot.Add(item.Value.Id);
                    }
                }

                if (AlphaNumCodeToInt(code[9 + i]) >= itemsInSlot.Count)
                {
                    throw new Exception($"Slot {i} out of range");
                }

                i++;
            }

            // Age is set before the head so that Elder, which the age listener sets, matches the
            // imported age when the head is chosen.
            PronounsDropdown.value = AlphaNumCodeToInt(code[2]);
            AgeDropdown.value = AlphaNumCodeToInt(code[3]);
            // Eyes 0 picks the female head and 1 the male head, young or elder by Elder.
            GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HEAD] = AlphaNumCodeToInt(code[4]) == 0
                ? (!Elder ? BaseItem.AllItemsById[12001] : BaseItem.AllItemsById[12004])
                : (!Elder ? BaseItem.AllItemsById[12002] : BaseItem.AllItemsById[12003]);
            // Goes through OnNoseClick so the nose highlights refresh.
            OnNoseClick(BaseItem.AllItemsById[NoseIds[AlphaNumCodeToInt(code[5])]]);
            SelectSkinTone(AlphaNumCodeToInt(code[6]));
            // Rebuilds each slot's candidate list the same way as the checks above and equips the
            // coded entry.
            i = 0;
            for (var index = 0; index < Slots.Length; index++)
            {
                var slot = Slots[index];
                var itemsInSlot = new List<long>();
                if (slot.None)
                {
                    itemsInSlot.Add(NoneItem);
                }

                foreach (var item in BaseItem.AllItemsById)
                {
                    if (slot.Exclude.Contains(item.Key))
                    {
                        continue;
                    }

                    var containsTag = true;
                    foreach (var tag in slot.Tags)
                    {
                        var ids = tag.Split(',');
                        var foundId = false;
                        foreach (var id in ids)
                        {
                            var find = id.Trim();
                            if (find[0] == '!')
                                if (item.Value.Tags.Contains(find.Substring(1)))
                                {
                                    continue;
                                }
                                else
                                {
                                    foundId = true;
                                    break;
                                }

                            if (item.Value.Tags.Contains(find))
                            {
                                foundId = true;
                                break;
                            }
                        }

                        if (!foundId)
                        {
                            containsTag = false;
                            break;
                        }
                    }

                    if (containsTag)
                    {
                        itemsInSlot.Add(item.Value.Id);
                    }
                }

                var itemId = itemsInSlot[AlphaNumCodeToInt(code[9 + i])];
                if (itemId == NoneItem)
                {
                    // No item box and a null ink, so the slot box carries neither a dye nor a hair
                    // ink yet.
                    EquipClothing(null, slot, null, 0).Invoke();
                }
                else
                {
                    var staticItem = new StaticItem(BaseItem.AllItemsById[itemId]);
                    EquipClothing(staticItem, slot, null, 0).Invoke();
                }

                i++;
            }

            // Hair colour and dye are applied after the slots because those calls set the hair and
            // beard box inks and the clothes box Dye property that the EquipClothing calls above
            // left unset.
            OnHairColorClick(AlphaNumCodeToInt(code[7]));
            OnDyeColorClick(AlphaNumCodeToInt(code[8]));
        }
        catch (Exception e)
        {
            Debug.LogWarning("Error parsing dress code: " + e);
            GameData.Instance.OpenAlertDialog(
                "Could not import from clipboard. Make sure you only copied a dress up code.", (yes, cancel) =>
                {
                    GameData.Instance.MenuOpen = false;
                }, false);
        }
    }

    /// <summary>
    /// Equips the skin tone at index and lights only its back plate.
    /// </summary>
    private void SelectSkinTone(int index)
    {
        GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.SKIN] =
            BaseItem.AllItemsById[SkinTones[index].Id];
        for (var i = 0; i < SkinTones.Length; i++)
        {
            SkinTones[i].BackPlate.SetActive(index == i);
        }
    }

    /// <summary>
    /// One-time setup, guarded by _init and by GameData existing. It equips the female defaults and
    /// the default dye, picks a random skin tone and hooks the picker listeners.
    /// </summary>
    public void InitWithGameData()
    {
        if (!_init && GameData.Instance)
        {
            GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.HAIR] =
                BaseItem.AllItemsById[FemaleDefaultHair];
            GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.CLOTHES] =
                BaseItem.AllItemsById[FemaleDefaultOutfit];
            GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.SHOES] =
                BaseItem.AllItemsById[FemaleDefaultShoes];
            _clothColor = DefaultDyeColor;
            GameData.Instance.PlayerCharacter.CosmeticInks[CosmeticSlots.CLOTHES] = _clothColor;

            // If the randomly chosen tone's id is not a known item, no skin is equipped and no
            // plate is lit. Tones whose ids are unknown get no click listener.
            var randomSkinTone = new System.Random().Next(SkinTones.Length);
            for (var i = 0; i < SkinTones.Length; i++)
            {
                if (BaseItem.AllItemsById.ContainsKey(SkinTones[i].Id))
                {
                    if (i == randomSkinTone)
                    {
                        GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.SKIN] =
                            BaseItem.AllItemsById[SkinTones[i].Id];
                        SkinTones[i].BackPlate.SetActive(true);
                    }

                    var index = i;
                    SkinTones[i].Button.onClick.AddListener(() =>
                    {
                        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
                        SelectSkinTone(index);
                    });
                }
            }

            // Syncs each slot box with the current cosmetics and inks; inks are turned into items
            // through InkToItem.
            foreach (var slot in Slots)
            {
                slot.ItemBox.BaseItem = GameData.Instance.PlayerCharacter.Cosmetics.ContainsKey(slot.Slot)
                    ? GameData.Instance.PlayerCharacter.Cosmetics[slot.Slot]
                    : null;
                slot.ItemBox.Ink = GameData.Instance.PlayerCharacter.CosmeticInks.ContainsKey(slot.Slot)
                    ? GameData.InkToItem[GameData.Instance.PlayerCharacter.CosmeticInks[slot.Slot]]
                    : null;
                slot.ItemBox.Update();
            }

            // Only nose ids that are known items get a displayed item and a listener.
            for (var i = 0; i < Noses.Length; i++)
            {
                if (BaseItem.AllItemsById.ContainsKey(NoseIds[i]))
                {
                    var baseItem = BaseItem.AllItemsById[NoseIds[i]];
                    Noses[i].StaticItem = new StaticItem(baseItem, null);
                    Noses[i].ThisButton.onClick.AddListener(() =>
                    {
                        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
                        OnNoseClick(baseItem);
                    });
                    Noses[i].SetQuantityText(string.Empty);
                    Noses[i].Update();
                }
            }

            DisableSelectedNose();

            // Only the DefaultHairColor button is highlighted here; the hair ink itself is not
            // changed.
            for (var i = 0; i < HairColors.Length; i++)
            {
                var index = i;
                HairColors[i].SelectButton.onClick.AddListener(() => { OnHairColorClick(index); });
                if (HairColors[i].Ink == DefaultHairColor)
                {
                    SetColorState(i, true);
                }
            }

            // Dye buttons get listeners, but none is highlighted here.
            for (var i = 0; i < DyeColors.Length; i++)
            {
                var index = i;
                DyeColors[i].Button.onClick.AddListener(() => { OnDyeColorClick(index); });
            }

            _init = true;
        }
    }

    private void OnNoseClick(BaseItem baseItem)
    {
        GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.NOSE] = baseItem;
        DisableSelectedNose();
    }

    /// <summary>
    /// Highlights the nose box whose item is the equipped nose item, compared by reference. Without
    /// a nose, box 0 is highlighted.
    /// </summary>
    private void DisableSelectedNose()
    {
        for (var i = 0; i < Noses.Length; i++)
        {
            var hasNose = GameData.Instance.PlayerCharacter.Cosmetics.ContainsKey(CosmeticSlots.NOSE);
            if (hasNose && GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.NOSE] == Noses[i].StaticItem.BaseItem ||
                !hasNose && i == 0)
            {
                Noses[i].State = TradeItemBoxState.ACTIVE;
            }
            else
            {
                Noses[i].State = TradeItemBoxState.NORMAL;
            }
        }
    }

    /// <summary>
    /// Keeps retrying setup until GameData is ready; once _init is set, the call returns at once.
    /// </summary>
    private void Update()
    {
        InitWithGameData();
    }

    /// <summary>
    /// Gives hair and beard the same ink, then updates the hair and beard slot boxes and every box
    /// of the last chooser. Only the clicked colour stays highlighted.
    /// </summary>
    private void OnHairColorClick(int index)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        var ink = HairColors[index].Ink;
        GameData.Instance.PlayerCharacter.CosmeticInks[CosmeticSlots.HAIR] = ink;
        GameData.Instance.PlayerCharacter.CosmeticInks[CosmeticSlots.BEARD] = ink;
        for (var i = 0; i < Slots.Length; i++)
        {
            if (Slots[i].Slot == CosmeticSlots.HAIR || Slots[i].Slot == CosmeticSlots.BEARD)
            {
                Slots[i].ItemBox.Ink = GameData.InkToItem[ink];
            }
        }

        if (_items != null)
        {
            for (var i = 0; i < _items.Count; i++)
            {
                _items[i].Ink = GameData.InkToItem[ink];
            }
        }

        for (var i = 0; i < HairColors.Length; i++)
        {
            SetColorState(i, i == index);
        }
    }

    /// <summary>
    /// Shows or hides the selection marker of one hair-colour button.
    /// </summary>
    private void SetColorState(int index, bool selected)
    {
        HairColors[index].ActiveColor.SetActive(selected);
    }

    /// <summary>
    /// Sets the cloth dye and its ink. The open chooser's boxes and the clothes slot box get
    /// rebuilt StaticItems with the new Dye property, and _clothColor also colours the next clothes
    /// chooser.
    /// </summary>
    private void OnDyeColorClick(int index)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        _clothColor = DyeColors[index].Dye;
        GameData.Instance.PlayerCharacter.CosmeticInks[CosmeticSlots.CLOTHES] = _clothColor;
        if (_items != null)
        {
            for (var i = 0; i < _items.Count; i++)
            {
                _items[i].Ink = GameData.InkToItem[_clothColor];
                _items[i].StaticItem = new StaticItem(_items[i].StaticItem.BaseItem, new Dictionary<string, long>
                    {{"Dye", GameData.InkToItem[_clothColor].Id}});
            }
        }

        for (var i = 0; i < Slots.Length; i++)
        {
            if (Slots[i].Slot == CosmeticSlots.CLOTHES)
            {
                Slots[i].ItemBox.StaticItem = new StaticItem(Slots[i].ItemBox.BaseItem, new Dictionary<string, long>
                    {{"Dye", GameData.InkToItem[_clothColor].Id}});
            }
        }
    }
}
