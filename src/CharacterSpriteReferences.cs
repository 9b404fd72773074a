/*
 * Builds a layered front-and-back sprite character from a character's cosmetic items, inks, ghost
 * state, skin effects and held items. Update works out which Character to show and then calls
 * UpdateWithCosmetics every frame. That method rebuilds sprites, materials and property blocks
 * only when the outfit, the inks, the Ghost flag or the skin effects change, or when a funeral or
 * wedding outfit is first applied. A rebuild merges the "Cosmetic..." entries from the items'
 * Values into one key-to-path map by priority, then hands each entry to the renderer that Start
 * registered under the same key. Successful Addressables handles are kept in asset-keyed
 * dictionaries until OnDestroy releases them, and Start must run before any rebuild because it
 * creates the dictionaries a rebuild reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;
using UnityEngine.Localization.Components;
using UnityEngine.Localization.Tables;
using UnityEngine.SceneManagement;
using FMODUnity;
using SocialSimulator.Data;

public class CharacterSpriteReferences : MonoBehaviour
{
    /// <summary>
    /// Rebuilds in UpdateWithCosmetics fill these from keys such as "CosmeticFrontHair".
    /// SetFaceState also writes the eye, mouth and open-mouth sprites, so whichever of the two runs
    /// later decides what those layers show.
    /// </summary>
    public SpriteRenderer FrontBody;
    public SpriteRenderer FrontArmLeft;
    public SpriteRenderer FrontArmRight;
    public SpriteRenderer FrontHead;
    public SpriteRenderer FrontEyeLeft;
    public SpriteRenderer FrontEyeRight;
    public SpriteRenderer FrontNose;
    public SpriteRenderer FrontMouth;
    public SpriteRenderer FrontMouthOpen;
    public SpriteRenderer FrontMouthAlt;
    public SpriteRenderer FrontMouthOpenAlt;
    public SpriteRenderer FrontBeard;
    public SpriteRenderer FrontHair;
    public SpriteRenderer FrontHat;
    public SpriteRenderer FrontShoeLeft;
    public SpriteRenderer FrontShoeRight;
    public SpriteRenderer FrontHeld;
    public SpriteRenderer FrontHeld2;
    public SpriteRenderer FrontGlasses;
    public SpriteRenderer FrontNecklace;
    public SpriteRenderer FrontEarrings;
    public SpriteRenderer FrontEarrings2;

    /// <summary>
    /// The back-facing layers are registered under "CosmeticBack..." keys and rebuilt in the same
    /// pass as the front ones.
    /// </summary>
    public SpriteRenderer BackBody;
    public SpriteRenderer BackArmLeft;
    public SpriteRenderer BackArmRight;
    public SpriteRenderer BackHead;
    public SpriteRenderer BackEyeLeft;
    public SpriteRenderer BackEyeRight;
    public SpriteRenderer BackNose;
    public SpriteRenderer BackMouth;
    public SpriteRenderer BackMouthOpen;
    public SpriteRenderer BackMouthAlt;
    public SpriteRenderer BackMouthOpenAlt;
    public SpriteRenderer BackBeard;
    public SpriteRenderer BackHair;
    public SpriteRenderer BackHat;
    public SpriteRenderer BackShoeLeft;
    public SpriteRenderer BackShoeRight;
    public SpriteRenderer BackHeld;
    public SpriteRenderer BackHeld2;
    public SpriteRenderer BackGlasses;
    public SpriteRenderer BackNecklace;
    public SpriteRenderer BackEarrings;

    /// <summary>
    /// Unlit picks the "Unlit" material variant during rebuilds. Ghost is the only flag compared
    /// with its previous value, so changing Unlit on its own does not start a rebuild.
    /// </summary>
    public bool Unlit;
    /// <summary>
    /// HideHeld skips the whole section for held items, the lantern and NPC lights in
    /// UpdateWithCosmetics, so the sprites and lights stay as they were last set.
    /// </summary>
    public bool HideHeld;
    /// <summary>
    /// Ghost adds the "Ghost" material variant, and any change to it forces a full rebuild on the
    /// next update. Update sets it to true for characters tagged "Ghost" unless IgnoreGhost is set.
    /// Rickett is set from a "Rickett" tag and keeps an NPC out of lantern-light switching.
    /// </summary>
    public bool Ghost;
    public bool Rickett;
    public bool IgnoreGhost;
    /// <summary>
    /// Whenever GhostFade differs from the last applied value, it is written into two floats on
    /// every registered renderer. At 0 the emissive scalar is 1.1 and the minimum opacity is 0, at
    /// 1 they are 0 and 1, and at 0.5 they are 0.55 and 0.5.
    /// </summary>
    public float GhostFade;

    /// <summary>
    /// Parents of the held sprites. Only their scale is changed here: a child holding a "ChildSize"
    /// item gets a larger scale, which cancels the smaller body scale for that item.
    /// </summary>
    public Transform HeldObjectFront;
    public Transform HeldObjectFront2;
    public Transform HeldObjectBack;
    public Transform HeldObjectBack2;
    /// <summary>
    /// These transforms take the overall body scale. Their flip flag makes the x scale negative, so
    /// mirroring is kept across a rescale.
    /// </summary>
    public CharacterScale FrontCharacterScale;
    public CharacterScale BackCharacterScale;
    
    /// <summary>
    /// Children and babies get an extra uniform head scale on these transforms, and everyone else
    /// gets 1.
    /// </summary>
    public Transform FrontHeadControl;
    public Transform BackHeadControl;

    /// <summary>
    /// A non-null override forces the held sprite to that item. The _prev copy makes the override
    /// redraw even when the player branch has already set _heldObject to the same item. Setting it
    /// back to null empties the held sprites on the next update.
    /// </summary>
    public BaseItem HeldObjectOverride;
    BaseItem _prevHeldObjectOverride;
    public BaseItem HeldObjectOverride2;
    BaseItem _prevHeldObjectOverride2;
    /// <summary>
    /// While set, the first held pair is blanked on each update, but _heldObject is left unchanged.
    /// The same override is therefore drawn again only when it changes or when cosmetics change.
    /// </summary>
    public bool HideHeldOverride;
    public bool HideHeldOverride2;

    /// <summary>
    /// Lantern light objects. For the player, the SpriteRenderer in each one's children receives
    /// the chosen lantern sprite; for NPCs they are only switched on or off.
    /// </summary>
    public GameObject FrontLight;
    public GameObject BackLight;

    /// <summary>
    /// Child and baby bodies use the base scale multiplied by _ChildCharacterScale, about 0.1379.
    /// Held "ChildSize" items use 1 / _ChildCharacterScale, about 1.4505, to undo that shrink.
    /// </summary>
    private static float _BaseCharacterScale = 0.2f;
    private static float _ChildCharacterScale = 0.6894242f;
    private static float _ChildHeadScale = 1.212266f;
    
    /// <summary>
    /// The character actually drawn, resolved in Update. The public Character field replaces it
    /// only while that field is set.
    /// </summary>
    private Character _character;
    /// <summary>
    /// A rebuild looks up each key of this map in the merged sprite map, so the strings must match
    /// the item data exactly. The held renderers are registered without the "Cosmetic" prefix that
    /// merged keys always carry, so a rebuild sends them through the branch for renderers with no
    /// cosmetic.
    /// </summary>
    private Dictionary<string, SpriteRenderer> _renderersByName;
    /// <summary>
    /// One property block per renderer, reused across updates. Each writer first reads the
    /// renderer's current block into it, so values set elsewhere on the renderer survive.
    /// </summary>
    private Dictionary<SpriteRenderer, MaterialPropertyBlock> _propertiesByRender;
    /// <summary>
    /// The material given to renderers with no cosmetic entry while Ghost is set.
    /// </summary>
    private static string NormalGhostMaterial = "Character/Materials/NormalGhost.mat";
    /// <summary>
    /// Maps a renderer to the shader texture property that receives SkinTone. Start seeds
    /// "_Palette" for the head, nose and arms. A rebuild replaces the property with a cosmetic's
    /// Skin entry, and removes the renderer when its cosmetic has a material but no Skin entry.
    /// </summary>
    private Dictionary<SpriteRenderer, string> _skinPaletteLocations;

    /// <summary>
    /// The SkinTone last pushed by the palette check near the end of UpdateWithCosmetics.
    /// </summary>
    private Texture3D _oldSkinTone;
    /// <summary>
    /// Snapshot of the last outfit and inks, used for change detection. OnEnable sets both to null
    /// so the first update after enabling rebuilds. Only slots present in the incoming map are
    /// recorded here, not GameData default clothing.
    /// </summary>
    private Dictionary<CosmeticSlots, BaseItem> _oldCosmetics;
    private Dictionary<CosmeticSlots, InkType> _oldInks;

    /// <summary>
    /// While non-null, this replaces the resolved character on every Update.
    /// </summary>
    public Character Character;
    /// <summary>
    /// FuneralOverride puts on the configured funeral outfit. WeddingOverride 0 means off, 1 picks
    /// the wedding outfit by the character's outfit gender, 2 always uses the female set, and other
    /// positive values use the male set.
    /// </summary>
    public bool FuneralOverride;
    public int WeddingOverride;

    /// <summary>
    /// The sprites the renderers had at Start. They are restored at the top of each rebuild, so a
    /// slot no item supplies falls back to its prefab sprite.
    /// </summary>
    Dictionary<SpriteRenderer, Sprite> _defaultSprites;

    /// <summary>
    /// Palette loaded in Start. It is the fallback when a skin or alt texture fails to load, and
    /// the value written over textures a renderer held before a rebuild.
    /// </summary>
    private Texture3D _defaultSkin;

    private WalkingScript _walkingScript;
    /// <summary>
    /// Skin effects are combined by multiplication onto renderers that have a Skin entry. Setting
    /// SkinEffectsUpdated to true asks for one rebuild, and the flag is cleared once used; it is
    /// not seen while a funeral or wedding override is active.
    /// </summary>
    public List<SkinEffect> SkinEffects;
    public bool SkinEffectsUpdated;

    //Adjustable property for skin tone
    public Texture3D SkinTone;

    //Held items
    private BaseItem _heldObject;
    private BaseItem _heldObject2;
    public GameObject GhostAmbience;

    // Cache current assigned Textures
    Dictionary<SpriteRenderer, Dictionary<string, Texture>> _currentTexture;
    /// <summary>
    /// Once either flag is true, nothing in this class sets it back to false, so each special
    /// outfit is applied at most once per component.
    /// </summary>
    private bool _funeralSet;
    private bool _weddingSet;
    /// <summary>
    /// Set at the end of the first Start. NonSerialized keeps it from being saved with the
    /// component.
    /// </summary>
    [NonSerialized]
    public bool HasStarted = false;
    private bool _init;
    /// <summary>
    /// True while the player's lantern lights are shown, so the search for a lantern sprite runs
    /// once each time the lantern turns on rather than every frame.
    /// </summary>
    private bool _lanternOn;
    /// <summary>
    /// _wasGhost holds the previous Ghost value. _oldGhostFade starts at 0, so a GhostFade of 0
    /// writes nothing until the fade first changes.
    /// </summary>
    private bool _wasGhost;
    private float _oldGhostFade;

    /// <summary>
    /// Public and guarded by _init. A second call repeats only the final Update; the dictionary
    /// setup and the default palette load happen once.
    /// </summary>
    public void Start()
    {
        if (!_init)
        {
            //Initialize dictionaries & populate data
            _renderersByName = new Dictionary<string, SpriteRenderer>();
            // The keys are the same strings that item Values use, which is how merged cosmetic
            // entries find their renderer.
            _renderersByName["CosmeticFrontBody"] = FrontBody;
            _renderersByName["CosmeticFrontArmLeft"] = FrontArmLeft;
            _renderersByName["CosmeticFrontArmRight"] = FrontArmRight;
            _renderersByName["CosmeticFrontHead"] = FrontHead;
            _renderersByName["CosmeticFrontEyeLeft"] = FrontEyeLeft;
            _renderersByName["CosmeticFrontEyeRight"] = FrontEyeRight;
            _renderersByName["CosmeticFrontNose"] = FrontNose;
            _renderersByName["CosmeticFrontMouth"] = FrontMouth;
            _renderersByName["CosmeticFrontMouthOpen"] = FrontMouthOpen;
            _renderersByName["CosmeticFrontMouthAlt"] = FrontMouthAlt;
            _renderersByName["CosmeticFrontMouthOpenAlt"] = FrontMouthOpenAlt;
            _renderersByName["CosmeticFrontBeard"] = FrontBeard;
            _renderersByName["CosmeticFrontHair"] = FrontHair;
            _renderersByName["CosmeticFrontHat"] = FrontHat;
            _renderersByName["CosmeticFrontShoeLeft"] = FrontShoeLeft;
            _renderersByName["CosmeticFrontShoeRight"] = FrontShoeRight;
            _renderersByName["CosmeticFrontGlasses"] = FrontGlasses;
            _renderersByName["CosmeticFrontNecklace"] = FrontNecklace;
            _renderersByName["CosmeticFrontEarrings"] = FrontEarrings;
            _renderersByName["CosmeticFrontEarrings2"] = FrontEarrings2;
            _renderersByName["CosmeticBackBody"] = BackBody;
            _renderersByName["CosmeticBackArmLeft"] = BackArmLeft;
            _renderersByName["CosmeticBackArmRight"] = BackArmRight;
            _renderersByName["CosmeticBackHead"] = BackHead;
            _renderersByName["CosmeticBackEyeLeft"] = BackEyeLeft;
            _renderersByName["CosmeticBackEyeRight"] = BackEyeRight;
            _renderersByName["CosmeticBackNose"] = BackNose;
            _renderersByName["CosmeticBackMouth"] = BackMouth;
            _renderersByName["CosmeticBackMouthOpen"] = BackMouthOpen;
            _renderersByName["CosmeticBackMouthAlt"] = BackMouthAlt;
            _renderersByName["CosmeticBackMouthOpenAlt"] = BackMouthOpenAlt;
            _renderersByName["CosmeticBackBeard"] = BackBeard;
            _renderersByName["CosmeticBackHair"] = BackHair;
            _renderersByName["CosmeticBackHat"] = BackHat;
            _renderersByName["CosmeticBackShoeLeft"] = BackShoeLeft;
            _renderersByName["CosmeticBackShoeRight"] = BackShoeRight;
            _renderersByName["CosmeticBackGlasses"] = BackGlasses;
            _renderersByName["CosmeticBackNecklace"] = BackNecklace;
            _renderersByName["CosmeticBackEarrings"] = BackEarrings;
            _renderersByName["FrontHeld"] = FrontHeld;
            _renderersByName["BackHeld"] = BackHeld;
            _renderersByName["FrontHeld2"] = FrontHeld2;
            _renderersByName["BackHeld2"] = BackHeld2;

            // Default skin-palette targets, used by the palette check before any rebuild has
            // replaced or removed them.
            _skinPaletteLocations = new Dictionary<SpriteRenderer, string>();
            _skinPaletteLocations[FrontHead] = "_Palette";
            _skinPaletteLocations[FrontNose] = "_Palette";
            _skinPaletteLocations[BackHead] = "_Palette";
            _skinPaletteLocations[BackNose] = "_Palette";

            _skinPaletteLocations[FrontArmLeft] = "_Palette";
            _skinPaletteLocations[FrontArmRight] = "_Palette";
            _skinPaletteLocations[BackArmLeft] = "_Palette";
            _skinPaletteLocations[BackArmRight] = "_Palette";

            _defaultSprites = new Dictionary<SpriteRenderer, Sprite>();
            _propertiesByRender = new Dictionary<SpriteRenderer, MaterialPropertyBlock>();
            _currentTexture = new Dictionary<SpriteRenderer, Dictionary<string, Texture>>();
            // For each registered renderer this stores its current property block, its starting
            // sprite and an empty texture record. Each registered field must be assigned, because
            // every one is dereferenced here.
            foreach (var render in _renderersByName.Values)
            {
                var prop = new MaterialPropertyBlock();
                render.GetPropertyBlock(prop);
                _propertiesByRender[render] = prop;

                _defaultSprites[render] = render.sprite;

                _currentTexture[render] = new Dictionary<string, Texture>();
            }

            // If this load fails, _defaultSkin stays null, and null is then what every fallback
            // writes.
            AsyncOperationHandle<Texture3D> tex = FarmSceneManager.LoadResourceImmediate<Texture3D>("Character/Textures/Palettes/Linear/None.asset");
            if (tex.Status == AsyncOperationStatus.Succeeded)
            {
                _defaultSkin = tex.Result;
                // Stored with the other Texture3D handles so that OnDestroy releases it.
                Texture3DHandles[tex.Result] = tex;
            }
            else
            {
                Addressables.Release(tex);
            }

            HasStarted = true;
            _init = true;
        }

        // Runs one Update at once so the character is dressed before the first frame's own Update.
        Update();
    }

    /// <summary>
    /// Clearing the snapshots makes the change check see a null and rebuild on the next update
    /// after enabling.
    /// </summary>
    private void OnEnable()
    {
        _oldCosmetics = null;
        _oldInks = null;
    }

    /// <summary>
    /// Puts the vertical scale of the front eyes back to 1, so a squashed eye scale set elsewhere
    /// does not remain while disabled.
    /// </summary>
    private void OnDisable()
    {
        FrontEyeLeft.transform.localScale = new Vector3(FrontEyeLeft.transform.localScale.x, 1, FrontEyeLeft.transform.localScale.z);
        FrontEyeRight.transform.localScale = new Vector3(FrontEyeRight.transform.localScale.x, 1, FrontEyeRight.transform.localScale.z);
    }

    /// <summary>
    /// Releases the handles this component kept. Textures served from GameData.TextureReferences
    /// were never loaded here and are not released.
    /// </summary>
    void OnDestroy()
    {
        foreach (var handle in TextureHandles)
        {
            Addressables.Release(handle.Value);
        }

        foreach (var handle in Texture3DHandles)
        {
            Addressables.Release(handle.Value);
        }

        foreach (var handle in MaterialHandles)
        {
            Addressables.Release(handle.Value);
        }

        foreach (var handle in SpriteHandles)
        {
            Addressables.Release(handle.Value);
        }
    }

    /// <summary>
    /// Runs every frame from Update. First it decides whether the outfit needs a rebuild; if so it
    /// merges the item entries and assigns sprites, materials and textures. After that it always
    /// runs the skin-palette check, the ghost-fade check and the held-item and lantern logic, which
    /// read cosmeticsChanged to decide whether to redraw held overrides.
    /// </summary>
    public void UpdateWithCosmetics(Dictionary<CosmeticSlots, BaseItem> newCosmetics, Dictionary<CosmeticSlots, InkType> newInks, bool forceUpdate = false)
    {
        // A Ghost change forces a rebuild so every renderer moves to or from its Ghost material
        // variant.
        if (Ghost != _wasGhost)
        {
            forceUpdate = true;
            _wasGhost = Ghost;
        }

        bool cosmeticsChanged = false;
        // The branches are checked in order: funeral, then wedding, then skin effects, then the
        // comparison. Once a funeral or wedding outfit has been applied, later calls enter that
        // branch and do nothing, so no comparison runs and only forceUpdate can trigger a rebuild
        // while the override stays on.
        if (FuneralOverride)
        {
            if (!_funeralSet)
            {
                _funeralSet = true;
                cosmeticsChanged = true;

                // Copies the incoming map so the character's own cosmetics stay untouched. The hat
                // slot is dropped, and clothes and shoes are replaced from SocialParameters item
                // ids.
                var baseCosmetics = newCosmetics.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                baseCosmetics.Remove(CosmeticSlots.HAT);
                // GetOutfit supplies the gender used to choose between the female and male funeral
                // clothes. IsKid chooses between the kid and adult sets.
                var gender = _character.GetOutfit();
                if (_character.IsKid())
                {
                    if (gender == Gender.FEMALE)
                    {
                        baseCosmetics[CosmeticSlots.CLOTHES] = BaseItem.AllItemsById[GameData.Instance.ConfigData.SocialParameters.FuneralClothesFemaleKid];
                    }
                    else
                    {
                        baseCosmetics[CosmeticSlots.CLOTHES] = BaseItem.AllItemsById[GameData.Instance.ConfigData.SocialParameters.FuneralClothesMaleKid];
                    }
                }
                else
                {
                    if (gender == Gender.FEMALE)
                    {
                        baseCosmetics[CosmeticSlots.CLOTHES] = BaseItem.AllItemsById[GameData.Instance.ConfigData.SocialParameters.FuneralClothesFemaleAdult];
                    }
                    else
                    {
                        baseCosmetics[CosmeticSlots.CLOTHES] = BaseItem.AllItemsById[GameData.Instance.ConfigData.SocialParameters.FuneralClothesMaleAdult];
                    }
                }

                baseCosmetics[CosmeticSlots.SHOES] = BaseItem.AllItemsById[GameData.Instance.ConfigData.SocialParameters.FuneralShoes];
                newCosmetics = baseCosmetics;
            }
        }
        else if (WeddingOverride > 0)
        {
            if (!_weddingSet)
            {
                _weddingSet = true;
                cosmeticsChanged = true;

                var baseCosmetics = newCosmetics.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                var gender = _character.GetOutfit();
                // With WeddingOverride 2 the female set is used whatever the gender. With 1 it
                // follows the outfit gender. The male branch also removes the hat slot.
                if (WeddingOverride == 2 || (WeddingOverride == 1 && gender == Gender.FEMALE))
                {
                    baseCosmetics[CosmeticSlots.CLOTHES] = BaseItem.AllItemsById[GameData.Instance.ConfigData.SocialParameters.WeddingClothesFemaleAdult];
                    baseCosmetics[CosmeticSlots.SHOES] = BaseItem.AllItemsById[GameData.Instance.ConfigData.SocialParameters.WeddingShoesFemaleAdult];
                    baseCosmetics[CosmeticSlots.HAT] = BaseItem.AllItemsById[GameData.Instance.ConfigData.SocialParameters.WeddingHatFemaleAdult];
                }
                else
                {
                    baseCosmetics[CosmeticSlots.CLOTHES] = BaseItem.AllItemsById[GameData.Instance.ConfigData.SocialParameters.WeddingClothesMaleAdult];
                    baseCosmetics[CosmeticSlots.SHOES] = BaseItem.AllItemsById[GameData.Instance.ConfigData.SocialParameters.WeddingShoesMaleAdult];
                    baseCosmetics.Remove(CosmeticSlots.HAT);
                }

                newCosmetics = baseCosmetics;
            }
        }
        else if (SkinEffectsUpdated)
        {
            cosmeticsChanged = true;
            SkinEffectsUpdated = false;
        }
        else if (_oldCosmetics == null || _oldCosmetics.Count != newCosmetics.Count || _oldInks == null || _oldInks.Count != newInks.Count)
        {
            cosmeticsChanged = true;
        }
        else
        {
            // Any slot missing from the new map, or holding a different item, marks a change. The
            // loop stops at the first difference.
            foreach (var kp in _oldCosmetics)
            {
                if (!newCosmetics.ContainsKey(kp.Key) || newCosmetics[kp.Key] != kp.Value)
                {
                    cosmeticsChanged = true;
                    break;
                }
            }

            foreach (var kp in _oldInks)
            {
                if (!newInks.ContainsKey(kp.Key) || newInks[kp.Key] != kp.Value)
                {
                    cosmeticsChanged = true;
                    break;
                }
            }
        }

        if (forceUpdate || cosmeticsChanged)
        {
            // Restores the Start sprites first, so layers no current item supplies go back to
            // their prefab look.
            foreach (var render in _defaultSprites)
            {
                render.Key.sprite = render.Value;
            }

            // The merged map from a Values key to a (path, priority) pair. Item order follows
            // BaseItem.CosmeticNames.Keys.
            var sprites = new Dictionary<string, Tuple<string, int>>();

            _oldCosmetics = new Dictionary<CosmeticSlots, BaseItem>();
            _oldInks = new Dictionary<CosmeticSlots, InkType>();
            // A slot missing from newCosmetics falls back to GameData.DefaultClothing. Only slots
            // that were actually passed in go into _oldCosmetics, so default items never affect
            // later comparisons.
            foreach (var cosmetic in BaseItem.CosmeticNames.Keys)
            {
                BaseItem item = null;
                if (newCosmetics.ContainsKey(cosmetic))
                {
                    item = _oldCosmetics[cosmetic] = newCosmetics[cosmetic];
                }
                else if (GameData.DefaultClothing != null && GameData.DefaultClothing.ContainsKey(cosmetic))
                {
                    item = GameData.DefaultClothing[cosmetic];
                }

                if (newInks.ContainsKey(cosmetic))
                {
                    _oldInks[cosmetic] = newInks[cosmetic];
                }

                if (item != null)
                {
                    // A plain "Cosmetic" entry replaces an earlier one only when its priority is
                    // strictly higher. If hair gives "CosmeticFrontHair" priority 0 and a hat
                    // later gives priority 2, the hat's path wins; at equal priority the slot seen
                    // first keeps the entry.
                    foreach (var kvp in item.Values.Where(kvp => kvp.Key.StartsWith("Cosmetic")))
                    {
                        if (!kvp.Key.Contains("Priority"))
                        {
                            var priority = 0;
                            var priorityKey = kvp.Key + "Priority";
                            if (item.Values.ContainsKey(priorityKey))
                            {
                                // The companion key is the entry key plus "Priority", for example
                                // "CosmeticFrontHairPriority". Its value must parse as an integer
                                // or int.Parse throws.
                                priority = int.Parse(item.Values[priorityKey]);
                            }

                            if (!sprites.ContainsKey(kvp.Key) || sprites[kvp.Key].Item2 < priority)
                            {
                                sprites[kvp.Key] = new Tuple<string, int>(kvp.Value, priority);
                            }
                        }
                    }

                    // An undyed slot (NONE) never gets a static dye prefix, so those items keep only their
                    // plain "Cosmetic" entries.
                    if (newInks.ContainsKey(cosmetic) && newInks[cosmetic] != InkType.NONE)
                    {
                        // Builds the prefix for dyed entries. When GameData.InkToItem is
                        // available, the ink item's "Ink" value is placed between "Ink" and
                        // "Cosmetic".
                        string inkCosmeticPrefix = string.Empty;
                        if (GameData.InkToItem != null)
                        {
                            inkCosmeticPrefix = string.Format("Ink{0}Cosmetic", GameData.InkToItem[newInks[cosmetic]].Values["Ink"]);
                        }
                        else
                        {
                            InkType ink = newInks[cosmetic];
                            // Without InkToItem, the enum name is turned into capitalised form: a
                            // value spelled XYZ becomes "Xyz", giving the prefix "InkXyzCosmetic".
                            string inkString = ink.ToString().Substring(0, 1) + ink.ToString().Substring(1).ToLower();
                            inkCosmeticPrefix = string.Format("Ink{0}Cosmetic", inkString);
                        }
                        
                        foreach (var kvp in item.Values.Where(kvp => kvp.Key.StartsWith(inkCosmeticPrefix)))
                        {
                            if (!kvp.Key.Contains("Priority"))
                            {
                                var priority = 0;
                                var priorityKey = kvp.Key + "Priority";
                                if (item.Values.ContainsKey(priorityKey))
                                {
                                    priority = int.Parse(item.Values[priorityKey]);
                                }

                                // Cuts the ink part off so the key matches a plain cosmetic key.
                                // With the prefix "InkXyzCosmetic" (14 characters), 14 - 8 = 6, so
                                // "InkXyzCosmeticFrontHair" becomes "CosmeticFrontHair".
                                string keyString = kvp.Key.Substring(inkCosmeticPrefix.Length - "Cosmetic".Length);
                                // Dyed entries use <=, so at equal priority they replace the plain
                                // entry they colour, unlike the strict comparison used for plain
                                // entries.
                                if (!sprites.ContainsKey(keyString) || sprites[keyString].Item2 <= priority)
                                {
                                    sprites[keyString] = new Tuple<string, int>(kvp.Value, priority);
                                }
                            }
                        }
                    }
                }
            }

            // A "Child" age value or any "CosmeticBaby" entry gives the smaller body scale and the
            // larger head scale. Otherwise both return to base values. The flip sign is applied
            // again on every rebuild.
            if (sprites.ContainsKey("CosmeticAge") && sprites["CosmeticAge"].Item1 == "Child")
            {
                var scale = _BaseCharacterScale * _ChildCharacterScale;
                FrontCharacterScale.transform.localScale = new Vector3(scale *  (FrontCharacterScale.flip ? -1 : 1), scale, scale);
                BackCharacterScale.transform.localScale = new Vector3(scale * (BackCharacterScale.flip ? -1 : 1), scale, scale);

                FrontHeadControl.localScale = new Vector3(_ChildHeadScale, _ChildHeadScale, _ChildHeadScale);
                BackHeadControl.localScale = new Vector3(_ChildHeadScale, _ChildHeadScale, _ChildHeadScale);
            }
            else if (sprites.ContainsKey("CosmeticBaby"))
            {
                var scale = _BaseCharacterScale * _ChildCharacterScale;
                FrontCharacterScale.transform.localScale = new Vector3(scale * (FrontCharacterScale.flip ? -1 : 1), scale, scale);
                BackCharacterScale.transform.localScale = new Vector3(scale * (BackCharacterScale.flip ? -1 : 1), scale, scale);

                FrontHeadControl.localScale = new Vector3(_ChildHeadScale, _ChildHeadScale, _ChildHeadScale);
                BackHeadControl.localScale = new Vector3(_ChildHeadScale, _ChildHeadScale, _ChildHeadScale);
            }
            else
            {
                FrontCharacterScale.transform.localScale = new Vector3(_BaseCharacterScale * (FrontCharacterScale.flip ? -1 : 1), _BaseCharacterScale, _BaseCharacterScale);
                BackCharacterScale.transform.localScale = new Vector3(_BaseCharacterScale * (BackCharacterScale.flip ? -1 : 1), _BaseCharacterScale, _BaseCharacterScale);

                FrontHeadControl.localScale = new Vector3(1, 1, 1);
                BackHeadControl.localScale = new Vector3(1, 1, 1);
            }

            // Skin tone from cosmetics
            if (sprites.ContainsKey("CosmeticSkin"))
            {
                // The skin path comes from the merged entries. If the load fails, the default
                // palette is used and the failed handle is released instead of kept.
                var skinHandle = LoadResource<Texture3D>(sprites["CosmeticSkin"].Item1);
                if (skinHandle.Status == AsyncOperationStatus.Succeeded)
                {
                    CharacterSpriteReferencesFlat.TrackHandle(Texture3DHandles, skinHandle);
                    SkinTone = skinHandle.Result;
                }
                else
                {
                    SkinTone = _defaultSkin;
                    Addressables.Release(skinHandle);
                }
            }
            else
            {
                SkinTone = _defaultSkin;
            }

            // For each registered renderer there are three cases. An entry with a material gets
            // that material and its textures; an entry without a material gets the Normal
            // material; a renderer with no entry gets the ghost material when Ghost is set. In all
            // three cases, textures recorded from earlier rebuilds are reset to the default
            // palette.
            foreach (var kvp in _renderersByName)
            {
                // sprite exists, load
                if (sprites.ContainsKey(kvp.Key))
                {
                    // Related entries share the renderer key as a prefix:
                    // "CosmeticFrontHairMaterial" names the material and "CosmeticFrontHairSkin"
                    // names the shader property that receives the skin palette.
                    var matKey = kvp.Key + "Material";
                    var skinKey = kvp.Key + "Skin";

                    if (sprites.ContainsKey(matKey))
                    {
                        var hasSkin = sprites.ContainsKey(skinKey);
                        var useSkinEffect = hasSkin && SkinEffects != null && SkinEffects.Count > 0;
                        var skinEffectSuffix = useSkinEffect ? "SkinEffect" : string.Empty;
                        var unlitSuffix = Unlit ? "Unlit" : string.Empty;
                        var ghostSuffix = Ghost ? "Ghost" : string.Empty;
                        var matTemp = sprites[matKey].Item1;
                        // Removes the last four characters (".mat") before adding the variant
                        // suffixes in a fixed order. "Hair.mat" with Unlit and Ghost set becomes
                        // "HairUnlitGhost.mat", so the variant assets must follow that naming.
                        matTemp = matTemp.Substring(0, matTemp.Length - 4);
                        var matHandle = LoadResource<Material>(matTemp + unlitSuffix + ghostSuffix + skinEffectSuffix + ".mat");
                        if (matHandle.Status == AsyncOperationStatus.Succeeded && matHandle.Result != null)
                        {
                            CharacterSpriteReferencesFlat.TrackHandle(MaterialHandles, matHandle);
                            kvp.Value.material = matHandle.Result;

                            // Reads the renderer's live block into the cached instance before
                            // editing, so values set elsewhere are kept.
                            var property = _propertiesByRender[kvp.Value];
                            kvp.Value.GetPropertyBlock(property);

                            var cosmeticMask = kvp.Key + "Mask";
                            if (sprites.ContainsKey(cosmeticMask))
                            {
                                var tex = LoadTexture(sprites[cosmeticMask].Item1);
                                if (tex != null)
                                {
                                    property.SetTexture("_Mask", tex);
                                }
                            }

                            // Points every texture property set by the previous rebuild back at
                            // the default palette, so a cosmetic change leaves no stale skin or
                            // alt texture behind.
                            foreach (var key in _currentTexture[kvp.Value].Keys)
                            {
                                property.SetTexture(key, _defaultSkin);
                            }
                            _currentTexture[kvp.Value].Clear();

                            // Stores the Skin property name so that later palette checks update
                            // the same shader property.
                            if (hasSkin)
                            {
                                _skinPaletteLocations[kvp.Value] = sprites[skinKey].Item1;
                                property.SetTexture(sprites[skinKey].Item1, SkinTone);
                                _currentTexture[kvp.Value][sprites[skinKey].Item1] = SkinTone;

                                if (useSkinEffect)
                                {
                                    // Tints and the two scalars multiply across effects, and the
                                    // last effect with a texture supplies it. Two effects with
                                    // saturation 0.5 and 0.8 give 0.4.
                                    Color tint = Color.white;
                                    float saturation = 1.0f;
                                    Texture2D tex = null;
                                    float scalar = 1.0f;
                                    foreach (var effect in SkinEffects)
                                    {
                                        tint *= effect.Tint;
                                        saturation *= effect.Saturation;
                                        scalar *= effect.SkinEffectScalar;
                                        if (effect.Texture != null)
                                        {
                                            tex = effect.Texture;
                                        }
                                    }

                                    property.SetColor("_SkinEffectTint", tint);
                                    property.SetFloat("_SkinEffectSaturation", saturation);
                                    if (tex != null)
                                    {
                                        property.SetTexture("_SkinEffectTexture", tex);
                                    }

                                    property.SetFloat("_SkinEffectScalar", scalar);
                                }
                            }
                            else if (_skinPaletteLocations.ContainsKey(kvp.Value))
                            {
                                _skinPaletteLocations.Remove(kvp.Value);
                            }

                            // Numbered pairs: "<key>Alt0TextureKey<n>" names a shader property and
                            // "<key>Alt0Texture<n>" gives its Texture3D path. The loop ends at the
                            // first n without a Key entry, so a gap in the numbering hides the
                            // later pairs.
                            var alt0TexKey = kvp.Key + "Alt0TextureKey0";
                            var alt0TexPrefix = kvp.Key + "Alt0Texture";
                            var num = 0;
                            while (sprites.ContainsKey(alt0TexKey))
                            {
                                var texKey = alt0TexPrefix + num.ToString();
                                // An entry whose path is blank or whitespace still sets its
                                // property, but to the default palette.
                                if (sprites.ContainsKey(texKey) && !string.IsNullOrWhiteSpace(sprites[texKey].Item1))
                                {
                                    var texHandle = LoadResource<Texture3D>(sprites[texKey].Item1);
                                    if (texHandle.Status == AsyncOperationStatus.Succeeded)
                                    {
                                        property.SetTexture(sprites[alt0TexKey].Item1, texHandle.Result);
                                        _currentTexture[kvp.Value][sprites[alt0TexKey].Item1] = texHandle.Result;
                                        CharacterSpriteReferencesFlat.TrackHandle(Texture3DHandles, texHandle);
                                    }
                                    else
                                    {
                                        Addressables.Release(texHandle);
                                        property.SetTexture(sprites[alt0TexKey].Item1, _defaultSkin);
                                        _currentTexture[kvp.Value][sprites[alt0TexKey].Item1] = _defaultSkin;
                                    }
                                }
                                else if (sprites.ContainsKey(texKey))
                                {
                                    property.SetTexture(sprites[alt0TexKey].Item1, _defaultSkin);
                                    _currentTexture[kvp.Value][sprites[alt0TexKey].Item1] = _defaultSkin;
                                }

                                // Builds the key name for the next index. A Key entry without a
                                // matching Texture entry is skipped and does not end the loop.
                                alt0TexKey = kvp.Key + "Alt0TextureKey" + (++num).ToString();
                            }

                            // Writes the edited block back once, after the mask, skin, effect and
                            // alt textures are all set.
                            kvp.Value.SetPropertyBlock(property);
                        }
                        else
                        {
                            // When the material fails to load, the renderer keeps its previous
                            // material, but its recorded textures are still reset.
                            Addressables.Release(matHandle);
                            var property = _propertiesByRender[kvp.Value];
                            kvp.Value.GetPropertyBlock(property);
                            foreach (var key in _currentTexture[kvp.Value].Keys)
                            {
                                property.SetTexture(key, _defaultSkin);
                            }
                            _currentTexture[kvp.Value].Clear();
                            kvp.Value.SetPropertyBlock(property);
                        }
                    }
                    else
                    {
                        // Cosmetic entries without a material use the Normal material with the
                        // same Unlit and Ghost suffixes.
                        var unlitSuffix = Unlit ? "Unlit" : string.Empty;
                        var ghostSuffix = Ghost ? "Ghost" : string.Empty;
                        var matHandle = LoadResource<Material>("Character/Materials/Normal" + unlitSuffix + ghostSuffix + ".mat");

                        if (matHandle.Status == AsyncOperationStatus.Succeeded && matHandle.Result != null)
                        {
                            kvp.Value.material = matHandle.Result;
                            CharacterSpriteReferencesFlat.TrackHandle(MaterialHandles, matHandle);
                        }
                        else
                        {
                            Addressables.Release(matHandle);
                        }

                        var property = _propertiesByRender[kvp.Value];
                        kvp.Value.GetPropertyBlock(property);
                        foreach (var key in _currentTexture[kvp.Value].Keys)
                        {
                            property.SetTexture(key, _defaultSkin);
                        }
                        _currentTexture[kvp.Value].Clear();
                        kvp.Value.SetPropertyBlock(property);
                    }

                    // An empty path hides the layer. A path that fails to load leaves the Start
                    // sprite restored at the top of the rebuild, and leaves the enabled state
                    // unchanged.
                    if (string.IsNullOrEmpty(sprites[kvp.Key].Item1))
                    {
                        kvp.Value.sprite = null;
                        kvp.Value.enabled = false;
                    }
                    else
                    {
                        Sprite spriteValue = LoadSpriteLocal(sprites[kvp.Key].Item1);
                        if (spriteValue != null)
                        {
                            kvp.Value.sprite = spriteValue;
                            kvp.Value.enabled = true;
                        }
                    }
                }
                else // render does not exist on character - set default ghost mat
                {
                    // Without Ghost, the material is left as it was. The textures are still reset
                    // to the default palette below.
                    if (Ghost)
                    {
                        var matHandle = LoadResource<Material>(NormalGhostMaterial);
                        if (matHandle.Status == AsyncOperationStatus.Succeeded && matHandle.Result != null)
                        {
                            kvp.Value.material = matHandle.Result;
                            CharacterSpriteReferencesFlat.TrackHandle(MaterialHandles, matHandle);
                        }
                        else
                        {
                            Addressables.Release(matHandle);
                        }
                    }

                    var property = _propertiesByRender[kvp.Value];
                    kvp.Value.GetPropertyBlock(property);
                    foreach (var key in _currentTexture[kvp.Value].Keys)
                    {
                        property.SetTexture(key, _defaultSkin);
                    }
                    _currentTexture[kvp.Value].Clear();
                    kvp.Value.SetPropertyBlock(property);
                }
            }

            
        }

        // Skin tone palette check
        if (!forceUpdate && _oldSkinTone != SkinTone)
        {
            foreach (var render in _skinPaletteLocations)
            {
                render.Key.GetPropertyBlock(_propertiesByRender[render.Key]);
                _propertiesByRender[render.Key].SetTexture(_skinPaletteLocations[render.Key], SkinTone);
                render.Key.SetPropertyBlock(_propertiesByRender[render.Key]);
            }
            _oldSkinTone = SkinTone;
        }

        // Ghost Check
        if (_oldGhostFade != GhostFade)
        {
            // Covers every registered renderer, including the held ones, so held items fade along
            // with the body.
            foreach (var kvp in _propertiesByRender)
            {
                kvp.Key.GetPropertyBlock(kvp.Value);
                kvp.Value.SetFloat("_EmissiveScalar", Mathf.Lerp(1.1f, 0.0f, GhostFade));
                kvp.Value.SetFloat("_MinOpacity", Mathf.Lerp(0.0f, 1.0f, GhostFade));
                kvp.Key.SetPropertyBlock(kvp.Value);
            }

            _oldGhostFade = GhostFade;
        }

        // Held Objects
        if (!HideHeld)
        {
            // Clearing the override empties the held pair and resets the tracking fields, so the
            // next override, or the player's equipped item, is drawn fresh.
            if (HeldObjectOverride == null && _heldObject != null)
            {
                _heldObject = null;
                _prevHeldObjectOverride = null;
                FrontHeld.sprite = null;
                BackHeld.sprite = null;
            }

            if (HeldObjectOverride2 == null && _heldObject2 != null)
            {
                _heldObject2 = null;
                _prevHeldObjectOverride2 = null;
                FrontHeld2.sprite = null;
                BackHeld2.sprite = null;
            }

            // For the player, the held item is the first stack in the equipped inventory slot (an
            // EquippedItem of -1 means none). The current task's target at key 1, when present,
            // takes its place.
            BaseItem playerHeldObject = null;
            if (GameData.Instance != null && _character == GameData.Instance.PlayerCharacter)
            {
                playerHeldObject = GameData.Instance.EquippedItem != -1 && GameData.Instance.InventorySlots[GameData.Instance.EquippedItem].Count > 0 ? GameData.Instance.InventorySlots[GameData.Instance.EquippedItem][0].Item1.BaseItem : null;

                if (GameData.Instance.PlayerCharacter.CurrentTask != null && GameData.Instance.PlayerCharacter.CurrentTask.Targets != null && GameData.Instance.PlayerCharacter.CurrentTask.Targets.ContainsKey(1))
                {
                    playerHeldObject = GameData.Instance.PlayerCharacter.CurrentTask.Targets[1].BaseItem;
                }
            }

            // The first held pair uses this order: hidden, then an override that is new or needs
            // redrawing, then the player's own item when it differs from what is shown.
            if (HideHeldOverride)
            {
                FrontHeld.sprite = null;
                BackHeld.sprite = null;
            }
            else if (HeldObjectOverride != null && (HeldObjectOverride != _heldObject || HeldObjectOverride != _prevHeldObjectOverride || cosmeticsChanged))
            {
                _prevHeldObjectOverride = HeldObjectOverride;
                _heldObject = HeldObjectOverride;
                if (_heldObject.Values.ContainsKey("Image"))
                {
                    if (HeldObjectFront && HeldObjectBack)
                    {
                        // A kid-aged character enlarges "ChildSize" items by 1 /
                        // _ChildCharacterScale; anything else resets to scale 1.
                        if (_character.Cosmetics.ContainsKey(CosmeticSlots.AGE) && _character.Cosmetics[CosmeticSlots.AGE].Id == Character.KidItemId && _heldObject.Tags.Contains("ChildSize"))
                        {
                            HeldObjectFront.transform.localScale = Vector3.one * (1 / _ChildCharacterScale);
                            HeldObjectBack.transform.localScale = Vector3.one * (1 / _ChildCharacterScale);
                        }
                        else
                        {
                            HeldObjectFront.transform.localScale = Vector3.one;
                            HeldObjectBack.transform.localScale = Vector3.one;
                        }
                    }

                    Sprite spriteValue;
                    // These two ids are resolved by looking at babies living in this character's
                    // house. One is picked at random and its gender chooses between the two ids.
                    if (_heldObject.Id == 2541 || _heldObject.Id == 2542)                    
                    {
                        var rand = new System.Random();
                        var potentialPlushBabies = new List<Character>();
                        if (GameData.Instance.CharacterToHouses.ContainsKey(_character))
                        {
                            var house = GameData.Instance.CharacterToHouses[_character];
                            for (int i = 0; i < GameData.Instance.CurrentSimulation.Characters.Count; i++)
                            {
                                var potentialBaby = GameData.Instance.CurrentSimulation.Characters[i];
                                if (GameData.Instance.CharacterToHouses.ContainsKey(potentialBaby) && GameData.Instance.CharacterToHouses[potentialBaby] == house && potentialBaby.IsBaby())
                                {
                                    potentialPlushBabies.Add(potentialBaby);
                                }
                            }
                        }

                        BaseItem plush;
                        if (potentialPlushBabies.Count > 0)
                        {
                            // A new System.Random is made on each redraw, so the baby and id
                            // picked can change whenever the override is redrawn.
                            var baby = potentialPlushBabies[rand.Next(potentialPlushBabies.Count)];
                            plush = baby.Gender == Gender.MALE ? BaseItem.AllItemsById[2541] : BaseItem.AllItemsById[2542];

                            // The held sprite is tinted with the baby's own skin palette when its
                            // SKIN cosmetic names one; otherwise the default palette is used.
                            var skin = _defaultSkin;
                            if (baby.Cosmetics.ContainsKey(CosmeticSlots.SKIN) && baby.Cosmetics[CosmeticSlots.SKIN].Values.ContainsKey("CosmeticSkin"))
                            {
                                var skinHandle = CharacterSpriteReferencesFlat.LoadResource<Texture3D>(baby.Cosmetics[CosmeticSlots.SKIN].Values["CosmeticSkin"]);
                                if (skinHandle.Status == AsyncOperationStatus.Succeeded)
                                {
                                    CharacterSpriteReferencesFlat.TrackHandle(Texture3DHandles, skinHandle);
                                    skin = skinHandle.Result;
                                }
                                else
                                {
                                    Addressables.Release(skinHandle);
                                }
                            }

                            // Both held renderers get the "OneWithMask" material, the item's
                            // "ImageMask" texture as _Mask and the palette as _Palette. One
                            // material handle is shared by both renderers and kept once.
                            var renders = new SpriteRenderer[] { _renderersByName["FrontHeld"], _renderersByName["BackHeld"] };
                            var matHandle = CharacterSpriteReferencesFlat.LoadResource<Material>("Character/Materials/OneWithMask.mat");
                            for (int i = 0; i < renders.Length; i++)
                            {
                                var render = renders[i];
                                if (matHandle.Status == AsyncOperationStatus.Succeeded)
                                {
                                    render.material = matHandle.Result;
                                }

                                var property = _propertiesByRender[render];
                                render.GetPropertyBlock(property);
                                _currentTexture[render].Clear();
                                property.SetTexture("_Mask", LoadTexture(_heldObject.Values["ImageMask"]));
                                property.SetTexture("_Palette", skin);
                                render.SetPropertyBlock(property);
                            }

                            if (matHandle.Status == AsyncOperationStatus.Succeeded)
                            {
                                CharacterSpriteReferencesFlat.TrackHandle(MaterialHandles, matHandle);
                            }
                            else
                            {
                                Addressables.Release(matHandle);
                            }
                        }
                        else
                        {
                            // With no baby in the house, either id is picked with equal odds, and
                            // the material and textures are left untouched.
                            plush = rand.Next(2) == 0 ? BaseItem.AllItemsById[2541] : BaseItem.AllItemsById[2542];
                        }

                        spriteValue = LoadSpriteLocal(plush.Values["Image"]);
                    }
                    else if (_heldObject.Id == 2540)
                    {
                        // This id keeps whatever material the held renderers already have.
                        spriteValue = LoadSpriteLocal(_heldObject.Values["Image"]);
                    }
                    else
                    {
                        // Other held items switch both held renderers to the Normal material with
                        // the current Unlit and Ghost suffixes.
                        var unlitSuffix = Unlit ? "Unlit" : string.Empty;
                        var ghostSuffix = Ghost ? "Ghost" : string.Empty;
                        var matHandle = LoadResource<Material>("Character/Materials/Normal" + unlitSuffix + ghostSuffix + ".mat");
                        if (matHandle.Status == AsyncOperationStatus.Succeeded)
                        {
                            _renderersByName["FrontHeld"].material = matHandle.Result;
                            _renderersByName["BackHeld"].material = matHandle.Result;
                            CharacterSpriteReferencesFlat.TrackHandle(MaterialHandles, matHandle);
                        }
                        else
                        {
                            Addressables.Release(matHandle);
                        }

                        spriteValue = LoadSpriteLocal(_heldObject.Values["Image"]);
                    }

                    if (spriteValue != null)
                    {
                        FrontHeld.sprite = spriteValue;
                        BackHeld.sprite = spriteValue;
                    }
                }
            }
            else if (GameData.Instance != null && _character == GameData.Instance.PlayerCharacter && playerHeldObject != _heldObject)
            {
                // The player's own item is shown only in matching situations: a "Tool" in
                // "Section_02", a "Pickaxe" in the three cave interiors, a "FishingRod" when the
                // Fish stat is above 0, or item 2501 when the Water stat is above 1. In any other
                // case the held sprites are left as they were.
                _heldObject = playerHeldObject;
                if (GameData.Instance._atlas.CurrentScene == "Section_02" && _heldObject.Values.ContainsKey("Image") && _heldObject.Tags.Contains("Tool") || (GameData.Instance._atlas.CurrentScene == "Section_04_Cave_Interior_Clay" || GameData.Instance._atlas.CurrentScene == "Section_04_Cave_Interior_Iron" || GameData.Instance._atlas.CurrentScene == "Section_04_Cave_Interior_Jewel") && (_heldObject.Values.ContainsKey("Image") && _heldObject.Tags.Contains("Pickaxe")))
                {
                    var spriteValue = LoadSpriteLocal(_heldObject.Values["Image"]);
                    if (spriteValue != null)
                    {
                        FrontHeld.sprite = spriteValue;
                        BackHeld.sprite = spriteValue;
                    }
                }
                else if (_heldObject.Tags.Contains("FishingRod") && _character.GetStat("Fish") > 0)
                {
                    var spriteValue = LoadSpriteLocal(_heldObject.Values["Image"]);
                    if (spriteValue != null)
                    {
                        FrontHeld.sprite = spriteValue;
                        BackHeld.sprite = spriteValue;
                    }
                }
                else if (_heldObject.Id == 2501 && _character.GetStat("Water") > 1)
                {
                    var spriteValue = LoadSpriteLocal(_heldObject.Values["Image"]);
                    if (spriteValue != null)
                    {
                        FrontHeld.sprite = spriteValue;
                        BackHeld.sprite = spriteValue;
                    }
                }
            }

            // The player's lantern follows the Lantern condition. The sprite is chosen once on
            // switch-on, and the lights are switched off once when the condition ends.
            if(GameData.Instance != null && _character == GameData.Instance.PlayerCharacter)
            {
                if(GameData.Instance.PlayerCharacter.HasCondition(Condition.Lantern))
                {
                    if(!_lanternOn)
                    {
                        Sprite lanternSpriteValue = null;
                        float adjustmentCost = 1.0f;
                        // The first "Light" item found supplies a sprite. A later item replaces it
                        // only with a "LampDiscount" below the lowest seen so far, starting from
                        // 1.0. With discounts 0.8 and 0.5, the 0.5 item wins; an item at 1.0 never
                        // replaces the first.
                        foreach (KeyValuePair<StaticItem, int> kvp in _character.Inventory)
                        {
                            if (kvp.Key.BaseItem.Tags.Contains("Light"))
                            {
                                if (lanternSpriteValue == null)
                                    lanternSpriteValue = LoadSpriteLocal(kvp.Key.BaseItem.Values["Image"]);
                                // The discount is parsed with the invariant culture, so a decimal
                                // point is read the same on every system locale.
                                if (kvp.Key.BaseItem.Values.ContainsKey("LampDiscount") && (float.Parse(kvp.Key.BaseItem.Values["LampDiscount"], System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture)) < adjustmentCost)
                                {
                                    lanternSpriteValue = LoadSpriteLocal(kvp.Key.BaseItem.Values["Image"]);
                                    adjustmentCost = (float.Parse(kvp.Key.BaseItem.Values["LampDiscount"], System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.CultureInfo.InvariantCulture));
                                }
                            }
                        }
                        if (FrontLight)
                        {
                            FrontLight.GetComponentInChildren<SpriteRenderer>().sprite = lanternSpriteValue;
                            FrontLight.SetActive(true);
                        }
                        if (BackLight)
                        {
                            BackLight.GetComponentInChildren<SpriteRenderer>().sprite = lanternSpriteValue;
                            BackLight.SetActive(true);
                        }
                        _lanternOn = true;
                    }
                }
                else
                {
                    if(_lanternOn)
                    {
                        if (FrontLight)
                            FrontLight.SetActive(false);
                        if (BackLight)
                            BackLight.SetActive(false);
                        _lanternOn = false;
                    }
                }
            }
            // NPCs that are neither ghosts nor Rickett turn their lights on or off every frame
            // according to GameData.LanternRequired, with no tracking flag.
            if (GameData.Instance != null && _character != GameData.Instance.PlayerCharacter && !Ghost && !Rickett)
            {
                if (GameData.Instance.LanternRequired())
                {
                    if (FrontLight)
                    {
                        FrontLight.SetActive(true);
                    }
                    if (BackLight)
                    {
                        BackLight.SetActive(true);
                    }
                }
                else
                {
                    if (FrontLight)
                    {
                        FrontLight.SetActive(false);
                    }
                    if (BackLight)
                    {
                        BackLight.SetActive(false);
                    }
                }
            }
            // The second held pair follows the same hide, override and child-scale rules as the
            // first, but has no player-item, plush or material handling.
            if (HideHeldOverride2)
            {
                FrontHeld2.sprite = null;
                BackHeld2.sprite = null;
            }
            else if (HeldObjectOverride2 != null && (HeldObjectOverride2 != _heldObject2 || HeldObjectOverride2 != _prevHeldObjectOverride2 || cosmeticsChanged))
            {
                _prevHeldObjectOverride2 = HeldObjectOverride2;
                _heldObject2 = HeldObjectOverride2;
                if (_heldObject2.Values.ContainsKey("Image"))
                {
                    if (HeldObjectFront2 && HeldObjectBack2)
                    {
                        if (_character.Cosmetics.ContainsKey(CosmeticSlots.AGE) && _character.Cosmetics[CosmeticSlots.AGE].Id == Character.KidItemId && _heldObject2.Tags.Contains("ChildSize"))
                        {
                            HeldObjectFront2.transform.localScale = Vector3.one * (1 / _ChildCharacterScale);
                            HeldObjectBack2.transform.localScale = Vector3.one * (1 / _ChildCharacterScale);
                        }
                        else
                        {
                            HeldObjectFront2.transform.localScale = Vector3.one;
                            HeldObjectBack2.transform.localScale = Vector3.one;
                        }
                    }

                    var spriteValue = LoadSpriteLocal(_heldObject2.Values["Image"]);
                    if (spriteValue != null)
                    {
                        FrontHeld2.sprite = spriteValue;
                        BackHeld2.sprite = spriteValue;
                    }
                }
            }
        }
    }

    /// <summary>
    /// GameData.TextureReferences is checked before Addressables. Textures found there are returned
    /// without a handle, and null is returned when both sources fail.
    /// </summary>
    public Texture LoadTexture(string path)
    {
        if (GameData.TextureReferences.ContainsKey(path))
        {
            return GameData.TextureReferences[path];
        }

        var texHandle = LoadResource<Texture>(path);
        if (texHandle.Status == AsyncOperationStatus.Succeeded)
        {
            // Keyed by the loaded asset: reloading the same asset releases the new handle and
            // keeps the earlier one for OnDestroy.
            CharacterSpriteReferencesFlat.TrackHandle(TextureHandles, texHandle);
            return texHandle.Result;
        }
        else
        {
            Addressables.Release(texHandle);
        }

        return null;
    }

    /// <summary>
    /// The kept handles, keyed by the loaded asset so each asset keeps one handle. OnDestroy
    /// releases everything held in these four dictionaries.
    /// </summary>
    private Dictionary<Texture, AsyncOperationHandle<Texture>> TextureHandles = new Dictionary<Texture, AsyncOperationHandle<Texture>>();
    private Dictionary<Texture3D, AsyncOperationHandle<Texture3D>> Texture3DHandles = new Dictionary<Texture3D, AsyncOperationHandle<Texture3D>>();
    private Dictionary<Material, AsyncOperationHandle<Material>> MaterialHandles = new Dictionary<Material, AsyncOperationHandle<Material>>();
    private Dictionary<Sprite, AsyncOperationHandle<Sprite>> SpriteHandles = new Dictionary<Sprite, AsyncOperationHandle<Sprite>>();

    /// <summary>
    /// Resolves the character in this order: the cached one, the WalkingScript's Character, the
    /// player when a PlayerScript is attached or the object is named "Player", and finally the
    /// explicit Character field, which overrides all of these.
    /// </summary>
    void Update()
    {
        if (GameData.Instance == null)
        {
            return;
        }

        // Kept so that the tag checks and ghost ambience below run only when the resolved
        // character changes.
        var oldChar = _character;

        if (_walkingScript == null)
        {
            _walkingScript = GetComponent<WalkingScript>();
        }

        if (_character == null && _walkingScript != null)
        {
            _character = _walkingScript.Character;
        }

        if (_character == null)
        {
            if (GetComponent<PlayerScript>() != null || name == "Player")
            {
                _character = GameData.Instance.PlayerCharacter;
            }
        }

        if (Character != null && _character != Character)
        {
            _character = Character;
        }

        if (_character != null)
        {
            if (_character != oldChar)
            {
                // Tags can only turn Ghost and Rickett on; nothing here turns them off when the
                // character changes.
                if (!IgnoreGhost && GameData.Instance.Tags.ContainsKey(_character) && GameData.Instance.Tags[_character].Contains("Ghost"))
                {
                    Ghost = true; // support npc ghosts
                }
                if (GameData.Instance.Tags.ContainsKey(_character) && GameData.Instance.Tags[_character].Contains("Rickett"))
                {
                    Rickett = true;
                }
                // The ghost being followed in FollowGhostQuest switches on the shared ambience
                // from SoundEffectManager; other characters just show or hide their own
                // GhostAmbience object.
                if (Ghost && GameData.Instance.FollowGhostQuest != null && GameData.Instance.FollowGhostQuest.Ghost == _character)
                {
                    SoundEffectManager.Instance.GhostAmbience.gameObject.SetActive(true);
                }
                else if (GhostAmbience)
                {
                    GhostAmbience.SetActive(Ghost);
                }
            }

            // Moves the shared ambience to this ghost's ambience position every frame. This relies
            // on GhostAmbience being assigned.
            if (Ghost && GameData.Instance.FollowGhostQuest != null && GameData.Instance.FollowGhostQuest.Ghost == _character)
            {
                SoundEffectManager.Instance.GhostAmbience.position = GhostAmbience.transform.position;
            }

            // Called every frame; UpdateWithCosmetics relies on its change detection to avoid
            // rebuilding.
            UpdateWithCosmetics(_character.Cosmetics, _character.CosmeticInks);
        }
    }

    /// <summary>
    /// LoadSprite returns either a ready sprite or a handle. A successful handle is kept and its
    /// result returned; a failed one is released and null returned.
    /// </summary>
    private Sprite LoadSpriteLocal(string spriteLocation)
    {
        var tuple = LoadSprite(spriteLocation);
        if (tuple == null)
        {
            return null;
        }

        if (tuple.Item2 != null)
        {
            if (tuple.Item2.Value.Status == AsyncOperationStatus.Succeeded)
            {
                CharacterSpriteReferencesFlat.TrackHandle(SpriteHandles, tuple.Item2.Value);
                return tuple.Item2.Value.Result;
            }
            else
            {
                Addressables.Release(tuple.Item2.Value);
            }
        }
        else
        {
            return tuple.Item1;
        }

        return null;
    }

    /// <summary>
    /// Outside a running game (no GameData.Instance), it finds a GameData in the scene and starts
    /// its sprite references on demand, skipping the ValidPath check. A warning is logged whenever
    /// no result is produced.
    /// </summary>
    public static Tuple<Sprite, AsyncOperationHandle<Sprite>?> LoadSprite(string spriteLocation)
    {
        Tuple<Sprite, AsyncOperationHandle<Sprite>?> result = null;
        if (GameData.Instance == null)
        {
            var data = UnityEngine.Object.FindObjectOfType<GameData>();
            if (data)
            {
                if (SpriteReferences.AllSpritePaths == null)
                {
                    data.SpriteReferences.Start();
                }

                result = SpriteReferences.Load(spriteLocation);
            }
        }
        else if (SpriteReferences.ValidPath(spriteLocation))
        {
            result = SpriteReferences.Load(spriteLocation);
        }

        if (result == null)
        {
            Debug.LogWarning("Could not load cosmetic: " + spriteLocation);
        }
        return result;
    }

    /// <summary>
    /// The handle's Status is read straight away here and by every caller, and only a non-succeeded
    /// status produces a warning. Callers must keep or release the returned handle themselves.
    /// </summary>
    private static AsyncOperationHandle<T> LoadResource<T>(string location) where T : UnityEngine.Object
    {
        var result = FarmSceneManager.LoadResourceImmediate<T>(location);
        if (result.Status != AsyncOperationStatus.Succeeded)
        {
            Debug.LogWarning("Could not load cosmetic: " + location);
        }
        return result;
    }

    /// <summary>
    /// Uses Unity's overloaded ==, so a destroyed sprite also counts as missing.
    /// </summary>
    private static Sprite NullCoalescing(Sprite first, Sprite second)
    {
        if (first == null)
        {
            return second;
        }

        return first;
    }

    /// <summary>
    /// Returns the first of the four sprites that is not null, checking them in argument order.
    /// </summary>
    private static Sprite NullCoalescing(Sprite first, Sprite second, Sprite third, Sprite fourth)
    {
        return NullCoalescing(first, NullCoalescing(second, NullCoalescing(third, fourth)));
    }

    /// <summary>
    /// Face state 0 is the fallback for any sprite that the chosen state leaves empty. The return
    /// value is that state's SuppressBlink flag, left to the caller to act on.
    /// </summary>
    public bool SetFaceState(int faceIndex, bool isKid, Gender gender, Character c = null)
    {
        if (c == null)
        {
            c = Character;
        }

        var faceStates = GameData.Instance.ConfigData.FaceStates.All;
        // Open mouths use no kid variant; they come from the chosen state or from state 0.
        var mouthOpenFront = NullCoalescing(faceStates[faceIndex].MouthFrontOpen, faceStates[0].MouthFrontOpen);
        var mouthOpenBack = NullCoalescing(faceStates[faceIndex].MouthBackOpen, faceStates[0].MouthBackOpen);
        Sprite eye;
        // When the character has a HEAD cosmetic, its "Female" tag picks the eye sprite; otherwise
        // the gender argument does. isKid does not affect the eyes.
        if (c != null && c.Cosmetics.ContainsKey(CosmeticSlots.HEAD) ? c.Cosmetics[CosmeticSlots.HEAD].Tags.Contains("Female") : gender == Gender.FEMALE)
        {
            eye = NullCoalescing(faceStates[faceIndex].EyeFemale, faceStates[0].EyeFemale);
        }
        else
        {
            eye = NullCoalescing(faceStates[faceIndex].EyeMale, faceStates[0].EyeMale);
        }

        Sprite mouthSmileFront;
        Sprite mouthSmileBack;
        if (isKid)
        {
            // Kid mouths fall back in this order: the state's kid mouth, the state's adult mouth,
            // state 0's kid mouth, then state 0's adult mouth.
            mouthSmileFront = NullCoalescing(faceStates[faceIndex].MouthFrontKid, faceStates[faceIndex].MouthFront, faceStates[0].MouthFrontKid, faceStates[0].MouthFront);
            mouthSmileBack = NullCoalescing(faceStates[faceIndex].MouthBackKid, faceStates[faceIndex].MouthBack, faceStates[0].MouthBackKid, faceStates[0].MouthBack);
        }
        else
        {
            mouthSmileFront = NullCoalescing(faceStates[faceIndex].MouthFront, faceStates[0].MouthFront);
            mouthSmileBack = NullCoalescing(faceStates[faceIndex].MouthBack, faceStates[0].MouthBack);
        }

        // The same eye sprite goes on all four eye renderers, front and back.
        FrontEyeLeft.sprite = eye;
        FrontEyeRight.sprite = eye;
        BackEyeLeft.sprite = eye;
        BackEyeRight.sprite = eye;
        FrontMouth.sprite = mouthSmileFront;
        BackMouth.sprite = mouthSmileBack;
        FrontMouthOpen.sprite = mouthOpenFront;
        BackMouthOpen.sprite = mouthOpenBack;

        return faceStates[faceIndex].SuppressBlink;
    }
}
