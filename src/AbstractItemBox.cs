/*
 * Draws an item into a UI slot as up to three stacked images (main, front and back), each
 * configured from string keys in the item's Values dictionary, where a key with an ink prefix
 * takes precedence over the plain key. Update runs every frame and does three things: it drives
 * the hover popups from gamepad selection, it reads the dye of clothes, and it rebuilds the images
 * only when the item, the ink or the slot's rect has changed. Between rebuilds it only swaps skin
 * textures on the instanced materials when the player's skin cosmetic changes. Each Addressables
 * handle it loads is recorded and released on the next rebuild or in OnDestroy. Subclasses supply
 * the item through GetBaseItem and GetStaticItem and react to clicks and submits through OnClick.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public abstract class AbstractItemBox : MonoBehaviour, IPointerClickHandler, IEventSystemHandler, IPointerEnterHandler, IPointerExitHandler, ISubmitHandler
{
    [SerializeField]
    public static Color DurabilityBarColor = new Color(0.5843f, 0.5058f, 0.4156f);

    /// <summary>
    /// Used as the disabled tint for the background and texts, and for the three item layers unless
    /// IsDisabledItemColor is set.
    /// </summary>
    public Color DisabledColor = new Color(1f, 1f, 1f, 0.5f);
    public string HotBarShortcut;
    public Image BackgroundImage;
    public Image ItemImage;
    public Image BackImage;
    public Image FrontImage;
    public TextMeshProUGUI HotBarText;
    public TextMeshProUGUI ItemNameText;
    public TextMeshProUGUI QuantityText;
    public Button ThisButton;
    /// <summary>
    /// When true, a disabled slot tints the item layers with DisabledItemColor instead of
    /// DisabledColor.
    /// </summary>
    public bool IsDisabledItemColor;
    public Color DisabledItemColor;
    public bool HoverInfo;
    /// <summary>
    /// For items tagged Clothes, Update overwrites this every frame from the static item's Dye
    /// status. Its "Ink" value forms a key prefix, so ink-specific images take precedence over the
    /// plain ones.
    /// </summary>
    public BaseItem Ink;
    public GameObject BarBackground;
    public RectTransform BarTransform;
    public Image QualitySprite;
    /// <summary>
    /// Only QuantityText is spared by this flag; the hotbar and name texts are still tinted.
    /// </summary>
    public bool IgnoreTextColorChange;
    public GameObject DraggedInventoryButton;

    /// <summary>
    /// Keeps the button interactable while the slot looks disabled.
    /// </summary>
    public bool SelectableWhileDisabled;

    public Image LockSprite;

    protected bool _enabled = true;
    protected Color _currentColor = Color.white;

    /// <summary>
    /// Local positions captured once, before any rebuild. Position offsets are added to these, so
    /// repeated rebuilds do not drift.
    /// </summary>
    private Vector3 OriginalPosition;
    private Vector3 BackOriginalPosition;
    private Vector3 FrontOriginalPosition;
    /// <summary>
    /// Base item drawn at the last rebuild; Update compares it with the current item to decide
    /// whether to rebuild.
    /// </summary>
    protected BaseItem tp;
    private BaseItem _oldInk;

    /// <summary>
    /// ItemImage's material at Start. Any layer whose item has no ImageMaterial key is reset to
    /// this material.
    /// </summary>
    private Material _firstMaterial;
    /// <summary>
    /// Per-layer instanced material, the texture it held in its skin property before any skin was
    /// applied, and that property's name. These let Update swap the skin without a rebuild. Update
    /// stores FrontImage's results in the _oldBack* fields and BackImage's results in the
    /// _oldFront* fields; all three sets are treated the same way.
    /// </summary>
    private Material _oldMaterial;
    private Texture _oldMaterialBaseSkinTexture;
    private string _oldMaterialSkinName;
    private Material _oldBackMaterial;
    private Texture _oldBackMaterialBaseSkinTexture;
    private string _oldBackMaterialSkinName;
    private Material _oldFrontMaterial;
    private Texture _oldFrontMaterialBaseSkinTexture;
    private string _oldFrontMaterialSkinName;
    /// <summary>
    /// Player skin cosmetic at the last rebuild or skin swap, so the swap runs only when the skin
    /// changes.
    /// </summary>
    private BaseItem _oldSkin;

    /// <summary>
    /// Set when this slot has asked for a popup, or has decided none applies. While it is set, the
    /// gamepad path does not retry each frame.
    /// </summary>
    protected bool ShouldBeHovered;

    /// <summary>
    /// Keyed by the loaded texture, so loading the same texture again releases the earlier handle
    /// and keeps one handle per texture until OnDestroy.
    /// </summary>
    private Dictionary<Texture, AsyncOperationHandle<Texture>> TextureHandles = new Dictionary<Texture, AsyncOperationHandle<Texture>>();
    private Dictionary<Texture3D, AsyncOperationHandle<Texture3D>> Texture3DHandles = new Dictionary<Texture3D, AsyncOperationHandle<Texture3D>>();
    /// <summary>
    /// Each entry holds the loaded material asset, its handle, and the instantiated copy. The
    /// handle is released and the copy destroyed together.
    /// </summary>
    private List<Tuple<Material, AsyncOperationHandle<Material>, Material >> MaterialHandles = new List<Tuple<Material, AsyncOperationHandle<Material>, Material>>();
    /// <summary>
    /// Sprite handles paired with their image path, which is printed if a release fails.
    /// </summary>
    private List<Tuple<AsyncOperationHandle<Sprite>, string>> SpriteHandles = new List<Tuple<AsyncOperationHandle<Sprite>, string>>();
    private RectTransform _rectTransform;
    /// <summary>
    /// Slot rect at the last rebuild. A change triggers a rebuild, and its width scales the
    /// position offsets.
    /// </summary>
    private Rect _oldBounds;
    private bool setInitial = false;
    /// <summary>
    /// Handle details recorded at each sprite load and printed if ClearSprites fails to release a
    /// handle.
    /// </summary>
    private List<string> _debug = new List<string>();

    protected Image _barImage;
    public Image NumberBackplate;

    /// <summary>
    /// Gamepad state of the previous frame, used to close mouse-opened popups when the input device
    /// switches.
    /// </summary>
    private bool _prevGamepad;
    /// <summary>
    /// Lets the first Update on an empty slot clear it even though tp already starts null.
    /// </summary>
    private bool _init;

    /// <summary>
    /// Called on a left click and on submit.
    /// </summary>
    public abstract void OnClick();

    /// <summary>
    /// Captures the first material before any rebuild can replace it, then runs Update at once so
    /// the slot is drawn on its first frame.
    /// </summary>
    public virtual void Start()
    {
        _firstMaterial = ItemImage.material;
        _rectTransform = (RectTransform)transform;

        // Update captures these positions too if it runs first; the flag keeps whichever capture
        // came first.
        if (!setInitial)
        {
            OriginalPosition = ItemImage.transform.localPosition;
            BackOriginalPosition = BackImage.transform.localPosition;
            FrontOriginalPosition = FrontImage.transform.localPosition;

            setInitial = true;
        }

        Update();
    }
    /// <summary>
    /// Returning null means the slot is empty. Update then hides the layers and clears the texts.
    /// </summary>
    public virtual BaseItem GetBaseItem()
    {
        return null;
    }
    
    public virtual StaticItem GetStaticItem()
    {
        return null;
    }

    /// <summary>
    /// The background and texts get DisabledColor, and the item layers get either DisabledColor or
    /// DisabledItemColor. With the default DisabledColor, disabling gives everything white at alpha
    /// 0.5.
    /// </summary>
    public virtual void SetEnabled(bool enabled)
    {
        _enabled = enabled;
        if (ThisButton && !SelectableWhileDisabled)
        {
            ThisButton.enabled = enabled;
        }

        _currentColor = enabled ? Color.white : DisabledColor;
        var itemColor = enabled ? Color.white : (IsDisabledItemColor ? DisabledItemColor : DisabledColor);
        
        if (BackgroundImage)
        {
            BackgroundImage.color = _currentColor;
        }
        
        if (ItemImage)
        {
            ItemImage.color = itemColor;
        }

        if (BackImage)
        {
            BackImage.color = itemColor;
        }

        if (FrontImage)
        {
            FrontImage.color = itemColor;
        }

        if (HotBarText)
        {
            HotBarText.color = _currentColor;
        }

        if (ItemNameText)
        {
            ItemNameText.color = _currentColor;
        }
        if (!IgnoreTextColorChange && QuantityText)
        {
            QuantityText.color = _currentColor;
        }
    }

    /// <summary>
    /// Closes both popups when a hovered slot is hidden, since no exit event will arrive; a slot
    /// hidden as the quitting game's scenes unload (GameData gone) has none left to close.
    /// </summary>
    protected void OnDisable()
    {
        if (ShouldBeHovered && GameData.Instance != null)
        {
            ShouldBeHovered = false;
            GameData.Instance.DeactivateItemInfoHover();
            GameData.Instance.DeactivateAnimalInfoHover();
        }
    }

    /// <summary>
    /// Releases every recorded handle and destroys the instanced materials. Textures served from
    /// GameData.TextureReferences were never recorded, so they are not released here.
    /// </summary>
    protected void OnDestroy()
    {
        foreach (var handle in TextureHandles)
        {
            Addressables.Release(handle.Value);
        }

        foreach (var handle in MaterialHandles)
        {
            Addressables.Release(handle.Item2);
            Destroy(handle.Item3);
        }

        foreach (var handle in Texture3DHandles)
        {
            Addressables.Release(handle.Value);
        }

        ClearSprites();
    }

    /// <summary>
    /// The images are hidden and their sprites removed before the handles are released, so no Image
    /// is left showing a sprite whose handle is gone.
    /// </summary>
    protected void ClearSprites()
    {
        ItemImage.enabled = false;
        BackImage.enabled = false;
        FrontImage.enabled = false;

        ItemImage.sprite = null;
        FrontImage.sprite = null;
        BackImage.sprite = null;
        foreach (var handle in SpriteHandles)
        {
            // On a failed release the recorded diagnostics are printed and the exception is
            // rethrown. The remaining handles in the list are not released, and the list is not
            // cleared.
            try
            {
                Addressables.Release(handle.Item1);
            }
            catch (Exception e)
            {
                Debug.Log("Printing debug data for: " + gameObject.name);

                foreach (var message in _debug)
                {
                    Debug.Log(message);
                }

                _debug.Clear();

                Debug.Log("Handle with issue:");
                Debug.Log("Is Valid: " + handle.Item1.IsValid());
                Debug.Log("Item: " + handle.Item2);
                Debug.Log("Status: " + handle.Item1.Status);
                Debug.Log("Is Done: " + handle.Item1.IsDone);

                if (handle.Item1.OperationException != null)
                {
                    Debug.Log(handle.Item1.OperationException.StackTrace);
                }

                Debug.Log("Debug Name: " + handle.Item1.DebugName);
                Debug.Log("Result: " + handle.Item1.Result);

                throw e;
            }
        }
        SpriteHandles.Clear();
    }

    /// <summary>
    /// The first part sets the hover state, the second resolves the dye, and the last rebuilds or
    /// skins the images for the current item.
    /// </summary>
    public void Update()
    {
        if (!setInitial)
        {
            OriginalPosition = ItemImage.transform.localPosition;
            BackOriginalPosition = BackImage.transform.localPosition;
            FrontOriginalPosition = FrontImage.transform.localPosition;

            setInitial = true;
        }

        if (_rectTransform == null)
        {
            _rectTransform = (RectTransform)transform;
        }

        // With a gamepad there is no pointer, so being the selected object takes the place of
        // being hovered.
        if (GameData.Instance && GameInputManager.GamepadActive && ThisButton)
        {
            if (EventSystem.current.currentSelectedGameObject == gameObject)
            {
                if (HoverInfo && !ShouldBeHovered)
                {
                    // A trade slot that holds an animal opens the animal popup. Any other case
                    // opens the item popup, but only if ShouldShowPopup allows it.
                    if (this is TradeItemBox box)
                    {
                        ShouldBeHovered = true;
                        if (box.Animal != null)
                        {
                            GameData.Instance.ActivateAnimalInfoHover(box.Animal, box);
                        }
                        else
                        {
                            var staticItem = GetStaticItem();
                            
                            if (ShouldShowPopup(staticItem))
                            {
                                // The popup is moved to the slot because no pointer position
                                // exists. ItemBox records the owner so other slots can tell
                                // whether they may close it.
                                GameData.Instance.ItemInfoHover.transform.position = transform.position;
                                GameData.Instance.ItemInfoHover.ItemBox = this;
                                GameData.Instance.ActivateItemInfoHover(staticItem);
                            }
                        }
                    }
                    else
                    {
                        ShouldBeHovered = true;

                        var staticItem = GetStaticItem();
                        if (ShouldShowPopup(staticItem))
                        {
                            GameData.Instance.ItemInfoHover.transform.position = transform.position;
                            GameData.Instance.ItemInfoHover.ItemBox = this;
                            GameData.Instance.ActivateItemInfoHover(staticItem);
                        }
                    }
                }
            }
            else
            {
                // Every unselected slot runs this each frame. It closes only popups this slot
                // owns, so it does not close the one the newly selected slot opened.
                ShouldBeHovered = false;
                if (GameData.Instance.ItemInfoHover.ItemBox == this)
                {
                    GameData.Instance.DeactivateItemInfoHover();
                }
                if (GameData.Instance.AnimalInfoHover.TradeItemBox == this)
                {
                    GameData.Instance.DeactivateAnimalInfoHover();
                }
            }
        }
        else if (GameData.Instance && ShouldBeHovered)
        {
            // This path handles pointer hover. The popups close when the input device switches,
            // when the pointer is over no UI object, or when a gamepad is active for a slot
            // without a button.
            if (GameInputManager.GamepadActive != _prevGamepad || !EventSystem.current.IsPointerOverGameObject() || GameInputManager.GamepadActive)
            {
                ShouldBeHovered = false;
                GameData.Instance.DeactivateItemInfoHover();
                GameData.Instance.DeactivateAnimalInfoHover();
            }
        }
        _prevGamepad = GameInputManager.GamepadActive;
        if (HotBarText != null)
        {
            HotBarText.text = HotBarShortcut;
        }

        // The Dye status must hold an id that is present in AllItemsById. A clothes item with no
        // static item keeps the Ink it already had.
        var baseItem = GetBaseItem();
        if (baseItem != null && baseItem.Tags.Contains("Clothes"))
        {
            var interior = GetStaticItem();
            if (interior != null)
            {
                if (interior.Status.ContainsKey("Dye"))
                {
                    Ink = BaseItem.AllItemsById[interior.Status["Dye"]];
                }
                else
                {
                    Ink = null;
                }
            }
        }

        if (baseItem != null)
        {
            _init = true;
            // If Ink's "Ink" value were 3, the key would be "Ink3", so the lookup for "Image"
            // tries "Ink3Image" before "Image".
            var inkKey = string.Empty;
            if (Ink != null)
            {
                inkKey = "Ink" + Ink.Values["Ink"];
            }

            // A change in the rect also rebuilds, because the image offsets are computed from the
            // slot width.
            if (baseItem != tp || _oldInk != Ink || (_rectTransform != null && _oldBounds != _rectTransform.rect))
            {
                if (_rectTransform != null)
                {
                    _oldBounds = _rectTransform.rect;
                }
                tp = baseItem;
                _oldInk = Ink;
                // Old sprites and materials are released before new ones load. Texture handles are
                // kept, since they are keyed by texture and are replaced if the same texture loads
                // again.
                ClearSprites();
                foreach (var entry in MaterialHandles)
                {
                    Addressables.Release(entry.Item2);
                    Destroy(entry.Item3);
                }
                MaterialHandles.Clear();

                // The front and back layers are considered only when the main "Image" key exists.
                // Without it, every layer is hidden and the display name is shown as text instead.
                if (BaseContainsKey(baseItem, "Image", inkKey))
                {

                    // The main layer is centred with a fixed pivot, while the front and back
                    // layers use their sprites' own pivots.
                    var imageData = SetImageParameters(baseItem, ItemImage, string.Empty, inkKey, OriginalPosition, true);
                    _oldMaterial = imageData.Item1;

                    _oldMaterialBaseSkinTexture = imageData.Item2;
                    _oldMaterialSkinName = imageData.Item3;
                    // ItemImage stays disabled when its sprite failed to load, so the display name
                    // appears as a fallback.
                    if (ItemImage.enabled)
                    {
                        SetItemNameText(string.Empty);
                        ItemImage.type = Image.Type.Simple;
                        ItemImage.preserveAspect = true;
                    }
                    else
                    {
                        SetItemNameText(baseItem.GetDisplayName());
                    }

                    var backImageSetData = SetImageParameters(baseItem, FrontImage, "Front", inkKey, FrontOriginalPosition);
                    _oldBackMaterial = backImageSetData.Item1;
                    _oldBackMaterialBaseSkinTexture = backImageSetData.Item2;
                    _oldBackMaterialSkinName = backImageSetData.Item3;

                    var frontImageData = SetImageParameters(baseItem, BackImage, "Back", inkKey, BackOriginalPosition);
                    _oldFrontMaterial = frontImageData.Item1;
                    _oldFrontMaterialBaseSkinTexture = frontImageData.Item2;
                    _oldFrontMaterialSkinName = frontImageData.Item3;

                    // Records the skin that applied at the rebuild, so the swap branch below
                    // reacts only to later changes.
                    if (GameData.Instance)
                    {
                        _oldSkin = GameData.Instance.PlayerCharacter.Cosmetics.ContainsKey(CosmeticSlots.SKIN) ? GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.SKIN] : null;
                    }
                }
                else
                {
                    ItemImage.enabled = false;
                    BackImage.enabled = false;
                    FrontImage.enabled = false;

                    SetItemNameText(baseItem.GetDisplayName());
                }
            }
            else if (!string.IsNullOrEmpty(_oldMaterialSkinName) || !string.IsNullOrEmpty(_oldBackMaterialSkinName) || !string.IsNullOrEmpty(_oldFrontMaterialSkinName))
            {
                BaseItem skin = null;
                if (GameData.Instance)
                {
                    skin = GameData.Instance.PlayerCharacter.Cosmetics.ContainsKey(CosmeticSlots.SKIN) ? GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.SKIN] : null;
                }

                if (skin != _oldSkin)
                {
                    _oldSkin = skin;

                    // When the skin is unequipped, each material gets back the texture it held
                    // before any skin was applied.
                    if (skin == null)
                    {
                        if (_oldMaterial != null && _oldMaterialSkinName != null && _oldMaterialSkinName != string.Empty)
                        {
                            _oldMaterial.SetTexture(_oldMaterialSkinName, _oldMaterialBaseSkinTexture);
                        }

                        if (_oldBackMaterial != null && !string.IsNullOrEmpty(_oldBackMaterialSkinName))
                        {
                            _oldBackMaterial.SetTexture(_oldBackMaterialSkinName, _oldBackMaterialBaseSkinTexture);
                        }

                        if (_oldFrontMaterial != null && !string.IsNullOrEmpty(_oldFrontMaterialSkinName))
                        {
                            _oldFrontMaterial.SetTexture(_oldFrontMaterialSkinName, _oldFrontMaterialBaseSkinTexture);
                        }
                    }
                    else
                    {
                        // If this texture fails to load, the materials keep their current texture,
                        // but _oldSkin is already updated, so the load is not retried until the
                        // skin changes again.
                        var tex = LoadTexture(skin.Values["CosmeticSkin"]);
                        if (tex != null)
                        {
                            if (_oldMaterial != null && !string.IsNullOrEmpty(_oldMaterialSkinName))
                            {
                                _oldMaterial.SetTexture(_oldMaterialSkinName, tex);
                            }
                            if (_oldBackMaterial != null && !string.IsNullOrEmpty(_oldBackMaterialSkinName))
                            {
                                _oldBackMaterial.SetTexture(_oldBackMaterialSkinName, tex);
                            }
                                
                            if (_oldFrontMaterial != null && !string.IsNullOrEmpty(_oldFrontMaterialSkinName))
                            {
                                _oldFrontMaterial.SetTexture(_oldFrontMaterialSkinName, tex);
                            }
                        }
                    }
                }
            }
        }
        else
        {
            // An empty slot is cleared once. Later frames return here until an item appears,
            // because tp is then already null.
            if (baseItem == tp && _init)
            {
                return;
            }
            _init = true;
            ItemImage.enabled = false;
            BackImage.enabled = false;
            FrontImage.enabled = false;

            SetItemNameText(string.Empty);
            SetQuantityText(string.Empty);
            _oldInk = null;
            tp = null;
        }
    }

    public void SetItemNameText(String text)
    {
        if (ItemNameText != null)
        {
            ItemNameText.text = text;
        }
    }

    public void SetQuantityText(string text)
    {
        if (QuantityText != null)
        {
            QuantityText.text = text;
        }
    }

    /// <summary>
    /// Only the left button triggers OnClick; other buttons do nothing here.
    /// </summary>
    public virtual void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnClick();
        }
    }

    /// <summary>
    /// Submit from a gamepad or keyboard acts like a left click.
    /// </summary>
    public virtual void OnSubmit(BaseEventData eventData)
    {
        OnClick();
    }

    /// <summary>
    /// Textures in the shared GameData.TextureReferences cache are returned without loading.
    /// Otherwise the texture loads synchronously, and its handle is recorded, replacing and
    /// releasing any earlier handle for the same texture. A failed load is released and returns
    /// null.
    /// </summary>
    public Texture LoadTexture(string path)
    {
        if (GameData.TextureReferences.ContainsKey(path))
        {
            return GameData.TextureReferences[path];
        }
        
        var handle = LoadResource<Texture>(path);
        if (handle.Status == AsyncOperationStatus.Succeeded)
        {
            if (TextureHandles.TryGetValue(handle.Result, out var oldHandle))
            {
                Addressables.Release(oldHandle);
            }
            TextureHandles[handle.Result] = handle;
            return handle.Result;
        }
        Addressables.Release(handle);
        return null;
    }

    /// <summary>
    /// name selects the layer ("" for the main layer, "Front" or "Back"), and every key is name
    /// plus a suffix; for example, "Front" reads "FrontImage", "FrontImageMaterial" and
    /// "FrontImageScalarX". The method returns the instanced material, the original skin texture
    /// and the skin property name, each null when it does not apply.
    /// </summary>
    private Tuple<Material, Texture, string> SetImageParameters(BaseItem baseItem, Image image, string name, string inkKey, Vector3 originalPosition, bool ignorePivots = false)
    {
        Material imageMaterial = null;
        Texture oldBaseSkinTexture = null;
        string oldSkinName = null;


        if (BaseContainsKey(baseItem, name + "Image", inkKey))
        {
            Sprite sprite = null;  
            
            // Without GameData no sprite is loaded, so the layer ends up disabled.
            if (GameData.Instance)
            {
                var imageName = BaseValue(baseItem, name + "Image", inkKey);
                // Load returns either a sprite directly or a handle. Only handles are recorded for
                // release, and a failed handle is released at once.
                if (imageName != null && SpriteReferences.ValidPath(imageName))
                {
                    var spriteData = SpriteReferences.Load(imageName);
                    if (spriteData.Item2.HasValue)
                    {

                        if (spriteData.Item2.Value.Status == AsyncOperationStatus.Succeeded)
                        {
                            sprite = spriteData.Item2.Value.Result;
                            _debug.Add("Item: " + imageName);
                            _debug.Add("Is Valid:" + spriteData.Item2.Value.IsValid());
                            _debug.Add("Status: " + spriteData.Item2.Value.Status);
                            _debug.Add("Is Done: " + spriteData.Item2.Value.IsDone);
                            if (spriteData.Item2.Value.OperationException != null)
                            {
                                _debug.Add(spriteData.Item2.Value.OperationException.StackTrace);
                            }
                            _debug.Add("Debug Name: " + spriteData.Item2.Value.DebugName);
                            _debug.Add("Result: " + spriteData.Item2.Value.Result);
                            SpriteHandles.Add(new Tuple<AsyncOperationHandle<Sprite>, String>(spriteData.Item2.Value, imageName));
                        }
                        else
                        {
                            Addressables.Release(spriteData.Item2.Value);
                        }
                    }
                    else
                    {
                        sprite = spriteData.Item1;
                    }
                }
            }

            if (sprite != null)
            {
                image.enabled = true;
                // Without a material key the layer is reset to _firstMaterial, so a material left
                // from the previous item is not kept.
                if (BaseContainsKey(baseItem, name + "ImageMaterial", inkKey))
                {
                    var materialHandle = LoadResource<Material>(BaseValue(baseItem, name + "ImageMaterial", inkKey));
                    if (materialHandle.Status == AsyncOperationStatus.Succeeded)
                    {
                        // The material is instantiated so skin and mask textures set here change
                        // only this slot. The copy is destroyed and the loaded asset released on
                        // the next rebuild or in OnDestroy.
                        imageMaterial = Instantiate(materialHandle.Result);
                        image.material = imageMaterial;

                        string imageMaskName = name + "ImageMask";
                        // MASK
                        if (BaseContainsKey(baseItem, imageMaskName, inkKey))
                        {
                            var maskTexture = LoadTexture(BaseValue(baseItem, imageMaskName, inkKey));
                            if (maskTexture != null)
                            {
                                imageMaterial.SetTexture("_Mask", maskTexture);
                            }
                        }

                        string imageSkinKey = name + "ImageSkin";
                        //default skin
                        if (BaseContainsKey(baseItem, imageSkinKey, inkKey))
                        {
                            oldBaseSkinTexture = imageMaterial.GetTexture(BaseValue(baseItem, imageSkinKey, inkKey));
                            oldSkinName = BaseValue(baseItem, imageSkinKey, inkKey);

                            if (GameData.Instance && GameData.Instance.PlayerCharacter.Cosmetics.ContainsKey(CosmeticSlots.SKIN))
                            {
                                var tex = LoadTexture(GameData.Instance.PlayerCharacter.Cosmetics[CosmeticSlots.SKIN].Values["CosmeticSkin"]);
                                if (tex != null)
                                {
                                    imageMaterial.SetTexture(BaseValue(baseItem, imageSkinKey, inkKey), tex);
                                }
                            }
                        }

                        // At step n, "ImageAlt0TextureKey{n}" names the material property and
                        // "ImageAlt0Texture{n}" gives the Texture3D path. The loop stops at the
                        // first missing key. For example, keys for 0 and 1 with no key for 2 give
                        // two passes. A pass whose path key is missing sets nothing but still
                        // advances.
                        string imageAltTexNamesPrefix = name + "ImageAlt0TextureKey0";
                        string imageAltTexPrefix = name + "ImageAlt0Texture";
                        int alt = 0;

                        while (BaseContainsKey(baseItem, imageAltTexNamesPrefix, inkKey))
                        {
                            string imageAltTexName = imageAltTexPrefix + alt;
                            if (BaseContainsKey(baseItem, imageAltTexName, inkKey))
                            {
                                var texHandle = LoadResource<Texture3D>(BaseValue(baseItem, imageAltTexName, inkKey));
                                if (texHandle.Status == AsyncOperationStatus.Succeeded)
                                {
                                    imageMaterial.SetTexture(BaseValue(baseItem, imageAltTexNamesPrefix, inkKey), texHandle.Result);
                                    if (Texture3DHandles.TryGetValue(texHandle.Result, out var oldTexHandle))
                                    {
                                        Addressables.Release(oldTexHandle);
                                    }
                                    Texture3DHandles[texHandle.Result] = texHandle;
                                }
                                else
                                {
                                    Addressables.Release(texHandle);
                                }
                            }

                            alt++;
                            imageAltTexNamesPrefix = name + "ImageAlt0TextureKey" + alt;
                        }

                        // Recorded only after a successful load, so Update and OnDestroy release
                        // exactly the handles that succeeded.
                        MaterialHandles.Add(new Tuple<Material, AsyncOperationHandle<Material>, Material>(materialHandle.Result, materialHandle, imageMaterial));
                    }
                    else
                    {
                        Addressables.Release(materialHandle);
                    }
                }
                else
                {
                    image.material = _firstMaterial;
                }

                image.sprite = sprite;
                image.preserveAspect = true;

                // A missing or unparsable scale value keeps the default of 1.
                float scalarSizeX = 1f;
                if (BaseContainsKey(baseItem, name + "ImageScalarX", inkKey))
                {
                    if (float.TryParse(BaseValue(baseItem, name + "ImageScalarX", inkKey), NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out var temp))
                    {
                        scalarSizeX = temp;
                    }
                }
                float scalarSizeY = 1f;
                if (BaseContainsKey(baseItem, name + "ImageScalarY", inkKey))
                {
                    if (float.TryParse(BaseValue(baseItem, name + "ImageScalarY", inkKey), NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out var temp))
                    {
                        scalarSizeY = temp;
                    }
                }
                image.transform.localScale = new Vector3(scalarSizeX, scalarSizeY, 1f);

                // The sprite's pixel pivot is normalised by its size; for example, a pivot of (16,
                // 8) in a 32×32 sprite gives (0.5, 0.25).
                if (ignorePivots)
                {
                    image.rectTransform.pivot = new Vector2(.5f, .5f);
                }
                else
                {
                    image.rectTransform.pivot = new Vector2(sprite.pivot.x / sprite.rect.width, sprite.pivot.y / sprite.rect.height);
                }
                
                
                
                // Offsets are given in 1/120ths of the slot width, and both X and Y use the width.
                // For example, a value of 30 in a 60-wide slot moves the image 30 / 120 × 60 = 15
                // units.
                float addPosX = 0f;
                if (BaseContainsKey(baseItem, name + "ImagePositionX", inkKey))
                {
                    if (float.TryParse(BaseValue(baseItem, name + "ImagePositionX", inkKey), NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out var temp))
                    {
                        addPosX += (temp / 120) * _oldBounds.width;
                    }
                }
                float addPosY = 0f;
                if (BaseContainsKey(baseItem, name + "ImagePositionY", inkKey))
                {
                    if (float.TryParse(BaseValue(baseItem, name + "ImagePositionY", inkKey), NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out var temp))
                    {
                        addPosY += (temp / 120) * _oldBounds.width;
                    }
                }
                image.transform.localRotation = new Quaternion();
                // The offset is added to the position captured at startup, not to the current one,
                // so rebuilding the same item puts the image in the same place.
                image.transform.localPosition = new Vector3(addPosX, addPosY, 0) + originalPosition;


                // Euler angles in degrees; any missing or unparsable axis stays 0.
                float rotationX = 0f;
                if (BaseContainsKey(baseItem, name + "ImageRotationX", inkKey))
                {
                    if (float.TryParse(BaseValue(baseItem, name + "ImageRotationX", inkKey), NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out var temp))
                    {
                        rotationX = temp;
                    }
                }

                float rotationY = 0f;
                if (BaseContainsKey(baseItem, name + "ImageRotationY", inkKey))
                {
                    if (float.TryParse(BaseValue(baseItem, name + "ImageRotationY", inkKey), NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out var temp))
                    {
                        rotationY = temp;
                    }
                }

                float rotationZ = 0f;
                if (BaseContainsKey(baseItem, name + "ImageRotationZ", inkKey))
                {
                    if (float.TryParse(BaseValue(baseItem, name + "ImageRotationZ", inkKey), NumberStyles.Any, CultureInfo.InvariantCulture.NumberFormat, out var temp))
                    {
                        rotationZ = temp;
                    }
                }
                image.transform.localRotation = Quaternion.Euler(rotationX, rotationY, rotationZ);
            }
            else
            {
                image.enabled = false;
            }
        }
        else
        {
            image.enabled = false;
        }
        return new Tuple<Material, Texture, string>(imageMaterial, oldBaseSkinTexture, oldSkinName);
    }

    /// <summary>
    /// Loads synchronously and warns on failure, but still returns the handle so that the caller
    /// releases it.
    /// </summary>
    private AsyncOperationHandle<T> LoadResource<T>(string location) where T : UnityEngine.Object
    {
        var handle = FarmSceneManager.LoadResourceImmediate<T>(location);
        if (handle.Status != AsyncOperationStatus.Succeeded)
        {
            Debug.LogWarning("Could not load cosmetic: " + location);
        }

        return handle;
    }

    /// <summary>
    /// Unlike the gamepad path, this leaves the popup's position and ItemBox unchanged and never
    /// opens the animal popup.
    /// </summary>
    public virtual void OnPointerEnter(PointerEventData eventData)
    {
        if (HoverInfo)
        {
            ShouldBeHovered = true;
            var staticItem = GetStaticItem();
            
            if (ShouldShowPopup(staticItem))
            {
                GameData.Instance.ActivateItemInfoHover(staticItem);
            }
        }
    }

    /// <summary>
    /// Closes both popups whichever slot opened them.
    /// </summary>
    public virtual void OnPointerExit(PointerEventData eventData)
    {
        if (HoverInfo && GameData.Instance)
        {
            ShouldBeHovered = false;
            GameData.Instance.DeactivateItemInfoHover();
            GameData.Instance.DeactivateAnimalInfoHover();
        }
    }

    /// <summary>
    /// The ink-prefixed key is tried first and then the plain key; an empty inkKey checks only the
    /// plain key.
    /// </summary>
    public bool BaseContainsKey(BaseItem baseItem, string s, string inkKey)
    {
        if (string.IsNullOrEmpty(inkKey))
        {
            return baseItem.Values.ContainsKey(s);
        }
        var inkVal = inkKey + s;
        if (baseItem.Values.ContainsKey(inkVal))
        {
            return true;
        }
        return baseItem.Values.ContainsKey(s);
    }

    /// <summary>
    /// Same precedence as BaseContainsKey. It throws if neither key exists, so callers check with
    /// BaseContainsKey first.
    /// </summary>
    public static string BaseValue(BaseItem baseItem, string s, string inkKey)
    {
        if (string.IsNullOrEmpty(inkKey))
        {
            return baseItem.Values[s];
        }
        var inkVal = inkKey + s;
        if (baseItem.Values.ContainsKey(inkVal))
        {
            return baseItem.Values[inkVal];
        }
        return baseItem.Values[s];
    }

    /// <summary>
    /// No popup appears for an empty slot or the None item. Items tagged Cosmetic get none either,
    /// unless they are also tagged Earrings or Necklace.
    /// </summary>
    public static bool ShouldShowPopup(StaticItem staticItem)
    {
        return staticItem != null 
            && staticItem.BaseItem.Id != BaseItem.NoneId 
            && (!staticItem.BaseItem.Tags.Contains("Cosmetic") || 
                staticItem.BaseItem.Tags.Contains("Earrings") || staticItem.BaseItem.Tags.Contains("Necklace"));
    }

}
