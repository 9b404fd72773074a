/*
 * Builds a layered UI character portrait from a character's equipped cosmetics and inks, checked
 * every frame. Start maps each Image layer to a "CosmeticFront…" key and records its default
 * sprite. Update compares the cosmetics, inks and hide flag with a snapshot; on any difference it
 * merges every slot's item key/value data by priority, then loads a material copy, textures and a
 * sprite through Addressables for each layer named in that data. Handles from successful loads are
 * kept in the tracking collections and released in OnDestroy, and material copies are destroyed
 * when replaced or on destroy. Skin tone changes are pushed to remembered palette properties
 * separately, and SetFaceState swaps eye and mouth sprites from configured face states.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.AddressableAssets;
using System;

public class CharacterSpriteReferencesFlat : MonoBehaviour
{
    /// <summary>
    /// Layer images. Start keys each one as "CosmeticFront" plus the layer name, and item values
    /// under those keys choose the layer's sprite, material, mask and skin.
    /// </summary>
    public Image FrontBody;
    public Image FrontArmLeft;
    public Image FrontArmRight;
    public Image FrontHead;
    public Image FrontEyeLeft;
    public Image FrontEyeRight;
    public Image FrontNose;
    public Image FrontMouth;
    public Image FrontBeard;
    public Image FrontHair;
    public Image FrontHat;
    public Image FrontShoeLeft;
    public Image FrontShoeRight;
    public Image FrontGlasses;
    public Image FrontNecklace;
    public Image FrontEarrings;
    public Image FrontEarrings2;
    /// <summary>
    /// Toggled off and back on in Update whenever the skin tone changes.
    /// </summary>
    public Mask Mask;

    /// <summary>
    /// Set in Update to child or adult proportions, depending on the merged "CosmeticAge" value.
    /// </summary>
    public Transform HeadScale;
    public Transform FrontCharacterScale;
    /// <summary>
    /// Repositioned from the pivots of the hair and hat sprites whenever those layers get a new
    /// sprite.
    /// </summary>
    public Transform HairOffset;
    public Transform HatOffset;

    /// <summary>
    /// Current skin palette. Its value at the first Start becomes the fallback skin, and Update
    /// replaces it from "CosmeticSkin" data. Any change, including an assignment from outside, is
    /// pushed to the remembered palette properties on the next Update.
    /// </summary>
    public Texture3D SkinTone;

    /// <summary>
    /// When true, a rebuild tints every layer black. A change to this flag also forces a rebuild.
    /// </summary>
    public bool HideCharacter;

    /// <summary>
    /// When null, Update uses the player character from GameData.
    /// </summary>
    public Character Character;


    /// <summary>
    /// Keeps layers in colour even when the character is missing from the current simulation or is
    /// in limbo.
    /// </summary>
    public bool IgnoreDeath;

    /// <summary>
    /// Set by OnDisable. While it is true, each OnEnable clears the snapshot so that the next
    /// Update rebuilds.
    /// </summary>
    public bool WasDisabled;

    /// <summary>
    /// Skips the hat slot's item data, although that slot is still recorded in the snapshot.
    /// </summary>
    public bool NoHat;

    private bool _oldHideCharacter;

    /// <summary>
    /// Layer key to Image. The keys match item value keys, and derived keys add suffixes such as
    /// "Material", "Mask", "Skin" and "Alt0TextureKey0".
    /// </summary>
    private Dictionary<string, Image> _renderersByName;
    /// <summary>
    /// Material copy currently assigned to each image, so it can be released before a replacement
    /// is assigned.
    /// </summary>
    private Dictionary<Image, Material> _imageMaterials;

    /// <summary>
    /// Shader property that receives SkinTone for each image. It starts with "_Palette" for the
    /// head, nose and arms, and rebuilds overwrite or remove entries.
    /// </summary>
    private Dictionary<Image, string> _skinPaletteLocations;

    private Texture3D _oldSkinTone;
    /// <summary>
    /// Snapshot of the last rebuild's cosmetics and inks. Null means the next Update must rebuild.
    /// </summary>
    private Dictionary<CosmeticSlots, BaseItem> _oldCosmetics;
    private Dictionary<CosmeticSlots, InkType> _oldInks;
    /// <summary>
    /// Each layer's sprite from the first Start, restored before every rebuild.
    /// </summary>
    private Dictionary<Image, Sprite> _defaultSprites;

    private Texture3D _defaultSkin;

    /// <summary>
    /// One handle per loaded asset, keyed by the asset, released in OnDestroy.
    /// </summary>
    private Dictionary<Texture, AsyncOperationHandle<Texture>> TextureHandles
        = new Dictionary<Texture, AsyncOperationHandle<Texture>>();
    private Dictionary<Texture3D, AsyncOperationHandle<Texture3D>> Texture3DHandles
        = new Dictionary<Texture3D, AsyncOperationHandle<Texture3D>>();
    /// <summary>
    /// Tuples of loaded material asset, its handle and the per-image copy made from it. The copy is
    /// the lookup key in ReleaseMaterial.
    /// </summary>
    private List<Tuple<Material, AsyncOperationHandle<Material>, Material>> MaterialHandles
        = new List<Tuple<Material, AsyncOperationHandle<Material>, Material>>();
    private Dictionary<Sprite, AsyncOperationHandle<Sprite>> SpriteHandles
        = new Dictionary<Sprite, AsyncOperationHandle<Sprite>>();


    private WalkingScript _walkingScript;

    /// <summary>
    /// Ensures the dictionaries are built only once, even if Start is called again.
    /// </summary>
    private bool _once;

    /// <summary>
    /// 0 or less leaves outfits alone. 2 forces the female wedding outfit, 1 picks the outfit by
    /// the character's gender, and any other positive value gives the male outfit.
    /// </summary>
    public int WeddingOverride;

    /// <summary>
    /// Makes the wedding outfit force one rebuild when first applied. Afterwards it is reapplied
    /// only when the real cosmetics change.
    /// </summary>
    private bool _weddingSet;

    private static float _BaseCharacterScale = 1.0f;
    /// <summary>
    /// A child's body is scaled to about 0.69 of an adult's.
    /// </summary>
    private static float _ChildCharacterScale = 0.6894242f;
    private static float _AdultHeadScale = 1f * 8f;
    /// <summary>
    /// A child's head is 1.212266 × 8 ≈ 9.698, larger than the adult 8. This partly offsets the
    /// smaller body scale on its parent.
    /// </summary>
    private static float _ChildHeadScale
    {
        get
        {
            return 1.212266f * _AdultHeadScale;
        }
    }

    /// <summary>
    /// Builds the name and palette maps and records the default sprites and skin the first time
    /// only. It then renders at once through Update instead of waiting a frame.
    /// </summary>
    public void Start()
    {
        if (!_once)
        {
            _once = true;
            _renderersByName = new Dictionary<string, Image>();
            _renderersByName["CosmeticFrontBody"] = FrontBody;
            _renderersByName["CosmeticFrontArmLeft"] = FrontArmLeft;
            _renderersByName["CosmeticFrontArmRight"] = FrontArmRight;
            _renderersByName["CosmeticFrontHead"] = FrontHead;
            _renderersByName["CosmeticFrontEyeLeft"] = FrontEyeLeft;
            _renderersByName["CosmeticFrontEyeRight"] = FrontEyeRight;
            _renderersByName["CosmeticFrontNose"] = FrontNose;
            _renderersByName["CosmeticFrontMouth"] = FrontMouth;
            _renderersByName["CosmeticFrontBeard"] = FrontBeard;
            _renderersByName["CosmeticFrontHair"] = FrontHair;
            _renderersByName["CosmeticFrontHat"] = FrontHat;
            _renderersByName["CosmeticFrontShoeLeft"] = FrontShoeLeft;
            _renderersByName["CosmeticFrontShoeRight"] = FrontShoeRight;
            _renderersByName["CosmeticFrontGlasses"] = FrontGlasses;
            _renderersByName["CosmeticFrontNecklace"] = FrontNecklace;
            _renderersByName["CosmeticFrontEarrings"] = FrontEarrings;
            _renderersByName["CosmeticFrontEarrings2"] = FrontEarrings2;
            _skinPaletteLocations = new Dictionary<Image, string>();
            _skinPaletteLocations[FrontHead] = "_Palette";
            _skinPaletteLocations[FrontNose] = "_Palette";
            _skinPaletteLocations[FrontArmLeft] = "_Palette";
            _skinPaletteLocations[FrontArmRight] = "_Palette";

            _defaultSprites = new Dictionary<Image, Sprite>();
            _imageMaterials = new Dictionary<Image, Material>();

            _defaultSkin = SkinTone;

            foreach (KeyValuePair<string, Image> kvp in _renderersByName)
            {
                _defaultSprites[kvp.Value] = kvp.Value.sprite;
            }
        }
        // Draws the character on the same frame the component starts.
        Update();
    }

    /// <summary>
    /// After any disable, cosmetics may have changed unseen. Clearing the snapshot makes the next
    /// Update treat everything as changed.
    /// </summary>
    private void OnEnable()
    {

        if (WasDisabled)
        {
            _oldCosmetics = null;
            _oldInks = null;
        }
    }

    private void OnDisable()
    {
        WasDisabled = true;
    }

    /// <summary>
    /// Releases every tracked handle and destroys the material copies, which were made with new
    /// Material and are not freed by Addressables.
    /// </summary>
    private void OnDestroy()
    {
        foreach (KeyValuePair<Texture, AsyncOperationHandle<Texture>> pair in TextureHandles)
        {
            Addressables.Release(pair.Value);
        }
        foreach (KeyValuePair<Texture3D, AsyncOperationHandle<Texture3D>> pair in Texture3DHandles)
        {
            Addressables.Release(pair.Value);
        }
        foreach (Tuple<Material, AsyncOperationHandle<Material>, Material> pair in MaterialHandles)
        {
            Addressables.Release(pair.Item2);
            Destroy(pair.Item3);
        }
        foreach (KeyValuePair<Sprite, AsyncOperationHandle<Sprite>> pair in SpriteHandles)
        {
            Addressables.Release(pair.Value);
        }
    }

    /// <summary>
    /// Drops the last four characters without checking them. For example,
    /// "Character/Materials/Skin.mat" becomes "Character/Materials/Skin". Strings shorter than four
    /// characters throw ArgumentOutOfRangeException.
    /// </summary>
    private static string RemoveDotMat(string s)
    {
        return s.Substring(0, s.Length - ".mat".Length);
    }

    /// <summary>
    /// Keeps at most one handle per loaded asset. A second successful load of the same asset
    /// returns the same object, so its extra handle is released at once to keep the load count
    /// balanced. The handle must have succeeded, because a null Result would be an invalid
    /// dictionary key.
    /// </summary>
    public static void TrackHandle<T>(Dictionary<T, AsyncOperationHandle<T>> handles, AsyncOperationHandle<T> handle)
    {
        if (handles.ContainsKey(handle.Result))
        {
            Addressables.Release(handle);
        }
        else
        {
            handles[handle.Result] = handle;
        }
    }

    /// <summary>
    /// Finds the tuple whose copy is the given material, then releases its handle and destroys the
    /// copy. An unknown material does nothing.
    /// </summary>
    private void ReleaseMaterial(Material copy)
    {
        var entry = MaterialHandles.Find(t => t.Item3 == copy);
        if (entry != null)
        {
            MaterialHandles.Remove(entry);
            Addressables.Release(entry.Item2);
            Destroy(entry.Item3);
        }
    }

    /// <summary>
    /// Returns a texture from GameData's preloaded references when present. Those are not tracked
    /// here. Otherwise the texture is loaded through Addressables and tracked, or null is returned
    /// after releasing a failed handle.
    /// </summary>
    public Texture LoadTexture(string path)
    {
        if (GameData.TextureReferences.ContainsKey(path))
        {
            return GameData.TextureReferences[path];
        }
        AsyncOperationHandle<Texture> handle = LoadResource<Texture>(path);
        if (handle.Status == AsyncOperationStatus.Succeeded)
        {
            TrackHandle(TextureHandles, handle);
            return handle.Result;
        }
        else
        {
            Addressables.Release(handle);
            return null;
        }
    }

    /// <summary>
    /// Polled every frame. It rebuilds all layers only when the cosmetics, inks, hide flag or
    /// wedding state differ from the snapshot, then pushes skin tone changes separately.
    /// </summary>
    public void Update()
    {
        // Nothing can be resolved before GameData exists.
        if (GameData.Instance == null)
        {
            return;
        }
        if (Character == null)
        {
            Character = GameData.Instance.PlayerCharacter;
        }
        if (Character != null)
        {
            bool hasChanged = false;
            // Checks the cheap count differences first. The entry loops below only run when the
            // counts match.
            if (_oldCosmetics == null || _oldCosmetics.Count != Character.Cosmetics.Count || _oldInks == null || _oldInks.Count != Character.CosmeticInks.Count || _oldHideCharacter != HideCharacter)
            {
                hasChanged = true;
            }
            else
            {
                // Item values are compared by reference, so an equal item that is a different
                // object still counts as a change.
                foreach (KeyValuePair<CosmeticSlots, BaseItem> pair in _oldCosmetics)
                {
                    if (!Character.Cosmetics.ContainsKey(pair.Key))
                    {
                        hasChanged = true;
                        break;
                    }
                    else if (Character.Cosmetics[pair.Key] != pair.Value)
                    {
                        hasChanged = true;
                        break;
                    }
                }
                foreach (KeyValuePair<CosmeticSlots, InkType> pair in _oldInks)
                {
                    if (!Character.CosmeticInks.ContainsKey(pair.Key))
                    {
                        hasChanged = true;
                        break;
                    }
                    else if (Character.CosmeticInks[pair.Key] != pair.Value)
                    {
                        hasChanged = true;
                        break;
                    }
                }
            }
            
            var cosmetics = Character.Cosmetics;
            // Applies the wedding outfit to a copy of the cosmetics. The character's own
            // dictionary and the snapshot stay unchanged, so the override does not look like a
            // change on later frames.
            if (WeddingOverride > 0 && (!_weddingSet || hasChanged))
            {
                _weddingSet = true;
                hasChanged = true;
                var cosmeticsDictionary = cosmetics.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                if (WeddingOverride == 2 || (WeddingOverride == 1 && Character.Gender == Gender.FEMALE))
                {
                    cosmeticsDictionary[CosmeticSlots.CLOTHES] = BaseItem.AllItemsById[GameData.Instance.ConfigData.SocialParameters.WeddingClothesFemaleAdult];
                    cosmeticsDictionary[CosmeticSlots.SHOES] = BaseItem.AllItemsById[GameData.Instance.ConfigData.SocialParameters.WeddingShoesFemaleAdult];
                    cosmeticsDictionary[CosmeticSlots.HAT] = BaseItem.AllItemsById[GameData.Instance.ConfigData.SocialParameters.WeddingHatFemaleAdult];
                }
                else
                {
                    cosmeticsDictionary[CosmeticSlots.CLOTHES] = BaseItem.AllItemsById[GameData.Instance.ConfigData.SocialParameters.WeddingClothesMaleAdult];
                    cosmeticsDictionary[CosmeticSlots.SHOES] = BaseItem.AllItemsById[GameData.Instance.ConfigData.SocialParameters.WeddingShoesMaleAdult];
                    // The male wedding outfit removes any hat.
                    cosmeticsDictionary.Remove(CosmeticSlots.HAT);
                }
                cosmetics = cosmeticsDictionary;
            }
            if (hasChanged)
            {
                // Greys out characters absent from the current simulation's list or present in
                // LimboBills, unless IgnoreDeath is set.
                var needsDesaturation = !IgnoreDeath && (!GameData.Instance.CurrentSimulation.Characters.Contains(Character) || GameData.Instance.CurrentSimulation.LimboBills.Contains(Character));
                // Restores every layer to its default sprite before applying new data. Layers that
                // no item names then show their defaults.
                foreach (var kvp in _defaultSprites)
                {
                    // Re-enables images that an earlier rebuild disabled after a sprite load
                    // failed, as long as a default sprite exists.
                    if (kvp.Key.sprite == null && !kvp.Key.enabled && kvp.Value != null)
                    {
                        kvp.Key.enabled = true;
                    }
                    kvp.Key.sprite = kvp.Value;
                }

                // Merged item data: value key to (value, priority). Each key keeps its winner
                // across all slots.
                Dictionary<string, Tuple<string, int>> data = new Dictionary<string, Tuple<string, int>>();

                // The snapshot copies the character's real cosmetics, not the wedding copy, and
                // only for slots listed in CosmeticNames.
                _oldCosmetics = new Dictionary<CosmeticSlots, BaseItem>();
                _oldInks = new Dictionary<CosmeticSlots, InkType>();
                foreach (var slot in BaseItem.CosmeticNames.Keys)
                {
                    if (Character.Cosmetics.ContainsKey(slot))
                    {
                        _oldCosmetics[slot] = Character.Cosmetics[slot];
                    }
                    if (Character.CosmeticInks.ContainsKey(slot))
                    {
                        _oldInks[slot] = Character.CosmeticInks[slot];
                    }
                    if (NoHat && slot == CosmeticSlots.HAT)
                    {
                        continue;
                    }
                    BaseItem item = null;
                    // An empty slot falls back to GameData's default clothing for that slot, if
                    // there is one.
                    if (cosmetics.ContainsKey(slot))
                    {
                        item = cosmetics[slot];
                    }
                    else if (GameData.DefaultClothing != null && GameData.DefaultClothing.ContainsKey(slot))
                    {
                        item = GameData.DefaultClothing[slot];
                    }

                    if (item != null)
                    {
                        // Takes every "Cosmetic…" value except the "…Priority" companions. A
                        // missing companion means priority 0.
                        foreach (var kvp in item.Values.Where(kvp => kvp.Key.StartsWith("Cosmetic")))
                        {
                            if (!kvp.Key.Contains("Priority"))
                            {
                                int priority = 0;
                                var priorityKey = kvp.Key + "Priority";
                                if (item.Values.ContainsKey(priorityKey))
                                {
                                    // A priority value that is not an integer throws
                                    // FormatException and aborts the rebuild.
                                    priority = int.Parse(item.Values[priorityKey]);
                                }
                                // Strictly higher priority wins, so on a tie the first slot in
                                // CosmeticNames order keeps the key. For example, a body at
                                // priority 0 is replaced by another slot's body at priority 2.
                                if (!data.ContainsKey(kvp.Key) || data[kvp.Key].Item2 < priority)
                                {
                                    data[kvp.Key] = new Tuple<string, int>(kvp.Value, priority);
                                }
                            }
                        }
                        // Ink variants are only looked up when the slot has an ink other than
                        // NONE.
                        if (Character.CosmeticInks.ContainsKey(slot) && Character.CosmeticInks[slot] != InkType.NONE)
                        {
                            string inkCosmeticPrefix = string.Empty;
                            if (GameData.InkToItem != null)
                            {

                                // The ink name comes from the "Ink" value of the item mapped to
                                // this ink type.
                                inkCosmeticPrefix = string.Format("Ink{0}Cosmetic", GameData.InkToItem[Character.CosmeticInks[slot]].Values["Ink"]);
                            }
                            else
                            {
                                var inkType = Character.CosmeticInks[slot];
                                // Without the ink map, the enum name is title-cased. For example,
                                // RED becomes "Red", giving the prefix "InkRedCosmetic".
                                string s = inkType.ToString().Substring(0, 1) + inkType.ToString().Substring(1).ToLower();
                                inkCosmeticPrefix = string.Format("Ink{0}Cosmetic", s);
                            }

                            foreach (var kvp in item.Values.Where(kvp => kvp.Key.StartsWith(inkCosmeticPrefix)))
                            {
                                if (!kvp.Key.Contains("Priority"))
                                {
                                    int priority = 0;
                                    var priorityKey = kvp.Key + "Priority";
                                    if (item.Values.ContainsKey(priorityKey))
                                    {
                                        priority = int.Parse(item.Values[priorityKey]);
                                    }

                                    // Keeps "Cosmetic" and drops the ink part. With the prefix
                                    // "InkRedCosmetic" (14 chars), Substring(6) turns
                                    // "InkRedCosmeticFrontHair" into "CosmeticFrontHair".
                                    var dicKey = kvp.Key.Substring(inkCosmeticPrefix.Length - "Cosmetic".Length);
                                    // Uses <=, so on equal priority the ink value overrides a
                                    // plain value or an earlier ink value.
                                    if (!data.ContainsKey(dicKey) || data[dicKey].Item2 <= priority)
                                    {
                                        data[dicKey] = new Tuple<string, int>(kvp.Value, priority);
                                    }
                                }
                            }
                        }
                    }
                }

                // Only the exact value "Child" selects child proportions. Anything else, or no age
                // value, gives adult scale.
                if (data.ContainsKey("CosmeticAge") && data["CosmeticAge"].Item1 == "Child")
                {
                    var scale = _BaseCharacterScale * _ChildCharacterScale;
                    FrontCharacterScale.transform.localScale = new Vector3(scale, scale, scale);
                    HeadScale.transform.localScale = new Vector3(_ChildHeadScale, _ChildHeadScale, _ChildHeadScale);
                }
                else
                {
                    FrontCharacterScale.transform.localScale = new Vector3(_BaseCharacterScale, _BaseCharacterScale, _BaseCharacterScale);
                    HeadScale.transform.localScale = new Vector3(_AdultHeadScale, _AdultHeadScale, _AdultHeadScale);
                }

                // A skin that fails to load falls back to the default skin instead of keeping the
                // previous one.
                if (data.ContainsKey("CosmeticSkin"))
                {
                    var handle = LoadResource<Texture3D>(data["CosmeticSkin"].Item1);
                    if (handle.Status == AsyncOperationStatus.Succeeded)
                    {
                        TrackHandle(Texture3DHandles, handle);
                        SkinTone = handle.Result;
                    }
                    else
                    {
                        SkinTone = _defaultSkin;
                        Addressables.Release(handle);
                    }
                }
                else
                {
                    SkinTone = _defaultSkin;
                }

                foreach (var kvp in _renderersByName)
                {
                    // Layers not named in the merged data keep their default sprite and current
                    // material. Only their colour is updated below.
                    if (data.ContainsKey(kvp.Key))
                    {
                        var materialKey = kvp.Key + "Material";
                        Material material = null;
                        if (data.ContainsKey(materialKey))
                        {
                            // Loads the UI variant of the named material. For example,
                            // "Character/Materials/Skin.mat" becomes
                            // "Character/Materials/SkinUI.mat".
                            var handle = LoadResource<Material>(RemoveDotMat(data[materialKey].Item1) + "UI.mat");
                            if (handle.Status == AsyncOperationStatus.Succeeded)
                            {
                                // Each image gets its own material instance, so per-layer textures
                                // and grayscale don't leak between layers. The instance is
                                // destroyed when the layer is rebuilt or in OnDestroy.
                                material = new Material(handle.Result);
                                MaterialHandles.Add(new Tuple<Material, AsyncOperationHandle<Material>, Material>(handle.Result, handle, material));
                            }
                            else
                            {
                                Addressables.Release(handle);
                            }
                        }
                        else
                        {
                            // Layers without a material value use the normal UI material.
                            var handle = LoadResource<Material>("Character/Materials/NormalUI.mat");
                            if (handle.Status == AsyncOperationStatus.Succeeded)
                            {
                                material = new Material(handle.Result);
                                MaterialHandles.Add(new Tuple<Material, AsyncOperationHandle<Material>, Material>(handle.Result, handle, material));
                            }
                            else
                            {
                                Addressables.Release(handle);
                            }

                        }

                        // If the material fails to load, the image keeps its previous material and
                        // its palette entry, and only the sprite is updated.
                        if (material != null)
                        {
                            var maskKey = kvp.Key + "Mask";

                            Texture mask;

                            // A mask that is named but fails to load leaves _Mask at the
                            // material's own value.
                            if (data.ContainsKey(maskKey))
                            {
                                mask = LoadTexture(data[maskKey].Item1);

                                if (mask != null)
                                {
                                    material.SetTexture("_Mask", mask);
                                }
                            }
                            var skinToneKey = kvp.Key + "Skin";

                            // The "Skin" value names the shader property for the skin palette. It
                            // is remembered so later skin changes reach this layer without a
                            // rebuild.
                            if (data.ContainsKey(skinToneKey))
                            {
                                _skinPaletteLocations[kvp.Value] = data[skinToneKey].Item1;
                                material.SetTexture(data[skinToneKey].Item1, SkinTone);

                            }
                            else if (_skinPaletteLocations.ContainsKey(kvp.Value))
                            {
                                // A layer with a new material but no skin property stops receiving
                                // skin updates. This includes the default "_Palette" entries from
                                // Start.
                                _skinPaletteLocations.Remove(kvp.Value);
                            }

                            // Alternate textures come in numbered pairs. "…Alt0TextureKeyN" names
                            // the shader property and "…Alt0TextureN" the Texture3D path. The loop
                            // stops at the first missing key index.
                            var alt0TextureKey = kvp.Key + "Alt0TextureKey0";
                            var alt0TextureNoKey = kvp.Key + "Alt0Texture";

                            int alts = 0;
                            while (data.ContainsKey(alt0TextureKey))
                            {
                                string alternate = alt0TextureNoKey + alts.ToString();

                                // A missing or blank path skips that index without stopping the
                                // loop.
                                if (data.ContainsKey(alternate) && !string.IsNullOrWhiteSpace(data[alternate].Item1))
                                {
                                    var handle = LoadResource<Texture3D>(data[alternate].Item1);
                                    if (handle.Status == AsyncOperationStatus.Succeeded)
                                    {
                                        material.SetTexture(data[alt0TextureKey].Item1, handle.Result);
                                        TrackHandle(Texture3DHandles, handle);
                                    }
                                    else
                                    {
                                        // A failed alternate load binds the default skin to the
                                        // property instead.
                                        Addressables.Release(handle);
                                        material.SetTexture(data[alt0TextureKey].Item1, _defaultSkin);
                                    }
                                }
                                alt0TextureKey = kvp.Key + "Alt0TextureKey" + (++alts).ToString();
                            }

                            // Grayscale is set on every rebuild, so a character returning to the
                            // simulation regains its colour.
                            material.SetFloat("_Grayscale", needsDesaturation ? 1 : 0);

                            // The previous copy is released only after its replacement exists.
                            // This keeps exactly one live copy per image.
                            if (_imageMaterials.ContainsKey(kvp.Value))
                            {
                                ReleaseMaterial(_imageMaterials[kvp.Value]);
                            }
                            _imageMaterials[kvp.Value] = material;
                            kvp.Value.material = material;
                        }

                        // A sprite that cannot be loaded hides the layer instead of leaving the
                        // default sprite showing.
                        var sprite = LoadSpriteLocal(data[kvp.Key].Item1);
                        if (sprite != null)
                        {
                            kvp.Value.sprite = sprite;
                            kvp.Value.enabled = true;

                            if (kvp.Value == FrontHair)
                            {
                                // Normalises the pivot around 256, the centre of a 512-pixel
                                // sprite, to −1…1. It is then multiplied by the hair rect's min
                                // corner. For example, pivot (384, 256) gives (0.5, 0), and on a
                                // centred 100-wide rect (x = −50) the offset is x = −25.
                                var normalizedPivot = new Vector2((sprite.pivot.x - 256) / 256, (sprite.pivot.y - 256) / 256);
                                RectTransform hairOffsetRT = HairOffset.GetComponent<RectTransform>();
                                RectTransform frontHairRT = FrontHair.GetComponent<RectTransform>();
                                hairOffsetRT.localPosition = new Vector3(normalizedPivot.x * frontHairRT.rect.x, normalizedPivot.y * frontHairRT.rect.y, 0);
                            }

                            if (kvp.Value == FrontHat)
                            {
                                // Normalises the pivot relative to the sprite's own centre and
                                // size, then scales it by the hat rect's min corner in the same
                                // way as the hair.
                                var normalizedPivot = new Vector2((sprite.pivot.x - (sprite.rect.width / 2)) / sprite.rect.width, (sprite.pivot.y - (sprite.rect.height / 2)) / sprite.rect.height);
                                RectTransform hatOffsetRT = HatOffset.GetComponent<RectTransform>();
                                RectTransform frontHatRT = FrontHat.GetComponent<RectTransform>();
                                hatOffsetRT.localPosition = new Vector3(normalizedPivot.x * frontHatRT.rect.x, normalizedPivot.y * frontHatRT.rect.y, 0);
                                // Non-square hat sprites are only mirrored horizontally and keep
                                // the offset above.
                                if (sprite.rect.width != sprite.rect.height)
                                {
                                    frontHatRT.localScale = new Vector3(-1f, 1f, 1f);
                                }
                                else
                                {
                                    // Square hats stretch the offset 8× in x and 3× in y and
                                    // rescale by 67 / pixelsPerUnit. For example, at 67 ppu the
                                    // scale is (−0.75, 1.5, 1), and at 100 ppu it is about (−0.5,
                                    // 1.0, 1).
                                    hatOffsetRT.localPosition = new Vector3(hatOffsetRT.localPosition.x * 8, hatOffsetRT.localPosition.y * 3, hatOffsetRT.localPosition.z) / sprite.pixelsPerUnit * 67;
                                    frontHatRT.localScale = (new Vector3(-0.75f, 1.5f, 1f) / sprite.pixelsPerUnit) * 67;

                                    // At exactly 100 pixels per unit, the horizontal offset is
                                    // fixed at −0.3.
                                    if(sprite.pixelsPerUnit == 100)
                                    {
                                        hatOffsetRT.localPosition = new Vector3(-0.3f, hatOffsetRT.localPosition.y, hatOffsetRT.localPosition.z);
                                    }
                                }
                            }
                        }
                        else
                        {
                            kvp.Value.sprite = null;
                            kvp.Value.enabled = false;
                        }
                    }
                    // Colour is set for every layer on a rebuild, including layers no item names.
                    if (HideCharacter)
                    {
                        kvp.Value.color = Color.black;
                    }
                    else
                    {
                        kvp.Value.color = Color.white;
                    }
                }
            }
            // Runs independently of hasChanged, so an outside assignment to SkinTone is also
            // applied. _oldSkinTone starts null, so the first non-null skin is always applied.
            if (_oldSkinTone != SkinTone)
            {
                foreach (var kvp in _skinPaletteLocations)
                {
                    if (_imageMaterials.ContainsKey(kvp.Key))
                    {
                        // Only images with a material copy are updated. A palette entry whose
                        // image still uses its original material is skipped.
                        _imageMaterials[kvp.Key].SetTexture(kvp.Value, SkinTone);
                    }
                }
                _oldSkinTone = SkinTone;
                // Cycling the Mask component off and on after the palette changes.
                if (Mask != null)
                {
                    Mask.enabled = false;
                    Mask.enabled = true;
                }
            }
            // Recorded last, so a toggle of HideCharacter triggers exactly one rebuild.
            _oldHideCharacter = HideCharacter;
        }
    }

    /// <summary>
    /// Turns LoadSprite's result into a sprite. A result with no handle is returned directly, a
    /// successful handle is tracked, and a failed handle is released, returning null.
    /// </summary>
    private Sprite LoadSpriteLocal(string spriteLocation)
    {
        Tuple<Sprite, AsyncOperationHandle<Sprite>?> result = LoadSprite(spriteLocation);
        if (result != null)
        {
            if (result.Item2 == null)
            {
                return result.Item1;
            }
            if (result.Item2.Value.Status == AsyncOperationStatus.Succeeded)
            {
                TrackHandle(SpriteHandles, result.Item2.Value);
                return result.Item2.Value.Result;
            }
            else
            {
                Addressables.Release(result.Item2.Value);
            }
        }
        return null;
    }

    /// <summary>
    /// Only asks SpriteReferences for paths it reports as valid. An invalid path or a null result
    /// logs a warning and returns null.
    /// </summary>
    private Tuple<Sprite, AsyncOperationHandle<Sprite>?> LoadSprite(string spriteLocation)
    {
        Tuple<Sprite, AsyncOperationHandle<Sprite>?> result = null;

        if (SpriteReferences.ValidPath(spriteLocation))
        {
            result = SpriteReferences.Load(spriteLocation);
        }
        if (result == null)
        {
            Debug.LogWarning($"Could not load cosmetic: {spriteLocation}");
        }
        return result;
    }


    /// <summary>
    /// Loads synchronously through FarmSceneManager and returns the handle even on failure. Callers
    /// must then track or release it; only the warning is emitted here.
    /// </summary>
    public static AsyncOperationHandle<T> LoadResource<T>(string location) where T : UnityEngine.Object
    {
        AsyncOperationHandle<T> handle = FarmSceneManager.LoadResourceImmediate<T>(location);
        if (handle.Status != AsyncOperationStatus.Succeeded)
        {
            Debug.LogWarning($"Could not load cosmetic: {location}");
        }
        return handle;
    }


    /// <summary>
    /// Uses Unity's overloaded == for the null test, which also treats destroyed sprites as null.
    /// </summary>
    private static Sprite NullCoalescing(Sprite first, Sprite second)
    {
        return first == null ? second : first;
    }
    /// <summary>
    /// Returns the first non-null sprite from left to right, or the fourth if the first three are
    /// null.
    /// </summary>
    private static Sprite NullCoalescing(Sprite first, Sprite second, Sprite third, Sprite fourth)
    {
        return NullCoalescing(first, NullCoalescing(second, NullCoalescing(third, fourth)));
    }


    /// <summary>
    /// Sets the eye and mouth sprites for one face state and returns its SuppressBlink flag to the
    /// caller. Missing sprites fall back to face state 0. faceIndex must be within the configured
    /// states, and Character must be set.
    /// </summary>
    public bool SetFaceState(int faceIndex, bool isKid, Gender gender)
    {
        FaceState[] faceStates = GameData.Instance.ConfigData.FaceStates.All;
        var mouthFrontOpen = NullCoalescing(faceStates[faceIndex].MouthFrontOpen, faceStates[0].MouthFrontOpen);

        var mouthBackOpen = NullCoalescing(faceStates[faceIndex].MouthBackOpen, faceStates[0].MouthBackOpen);

        Sprite eye;
        // The eye style follows a "Female" tag on the head cosmetic.
        if (Character.Cosmetics.ContainsKey(CosmeticSlots.HEAD) && Character.Cosmetics[CosmeticSlots.HEAD].Tags.Contains("Female"))
        {
            eye = NullCoalescing(faceStates[faceIndex].EyeFemale, faceStates[0].EyeFemale);
        }
        else
        {
            eye = NullCoalescing(faceStates[faceIndex].EyeMale, faceStates[0].EyeMale);
        }

        Sprite mouth;
        if (isKid)
        {
            // Kid mouths fall back in this order: kid at the given index, adult at the index, kid
            // in state 0, adult in state 0.
            mouth = NullCoalescing(faceStates[faceIndex].MouthFrontKid, faceStates[faceIndex].MouthFront, faceStates[0].MouthFrontKid, faceStates[0].MouthFront);
            var _ = NullCoalescing(faceStates[faceIndex].MouthBackKid, faceStates[faceIndex].MouthBack, faceStates[0].MouthBackKid, faceStates[0].MouthBack);
        }
        else
        {
            mouth = NullCoalescing(faceStates[faceIndex].MouthFront, faceStates[0].MouthFront);
            var _ = NullCoalescing(faceStates[faceIndex].MouthBack, faceStates[0].MouthBack);
        }

        FrontEyeLeft.sprite = eye;
        FrontEyeRight.sprite = eye;
        FrontMouth.sprite = mouth;

        // Only the requested face state's flag is returned, never state 0's.
        return faceStates[faceIndex].SuppressBlink;
    }    
}
