/*
 * Shows one character as a UI portrait: the full sprite with its name, or a tinted baby image for
 * babies, over a backplate that turns grey when the character is outside the current simulation or
 * in LimboBills. Setting Character stores it and rebuilds everything through UpdateCharacter,
 * which also records the age cosmetic so Update can rebuild again when that changes. Update and
 * the pointer handlers share ShouldBeHovered to open and close the info hover held by GameData.
 * With a gamepad the hover follows the family tree cursor or the selected object, and otherwise it
 * follows the pointer. Materials and the skin texture loaded through Addressables are kept in
 * fields and released when replaced and in OnDestroy.
 */
using System;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class VillagerPortrait : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
   // Sprites variables
    public CharacterSpriteReferencesFlat Sprite;

    // Baby variables
    public Image BabyImage;
    public Texture BabyMask;

    // Villager Name
    public TextMeshProUGUI TextBox;

    // Baby Sprites
    public Sprite MaleBaby;
    public Sprite FemaleBaby;

    // Default Skin Tone
    public Texture3D DefaultSkinTone;

    //Toggle for hiding characters that have never been met
    public bool HideOnNoMeet;

    // Backplate stuff
    public Selectable Selectable;
    public Button Button;
    Character _character;
    public Character Character
    {
        get => _character;
        // Assigning always rebuilds the visuals, even when the same character is assigned again;
        // VillagersTab reassigns each kept portrait this way to refresh it.
        set => UpdateCharacter(value);
    }

    /// <summary>
    /// When false, neither the pointer handlers nor the gamepad paths in Update open the info
    /// hover.
    /// </summary>
    public bool HoverInfo;

    /// <summary>
    /// Vertical offset added to the sprite's first recorded position whenever the character has a
    /// non-null AGE cosmetic.
    /// </summary>
    public float ChildYOffset;

    public Image Backplate;

    /// <summary>
    /// True while this portrait has opened the info hover; it stops the gamepad paths from
    /// reopening it every frame and tells OnDisable and the mouse path whether to close it.
    /// </summary>
    bool ShouldBeHovered;

    void UpdateCharacter(Character value)
    {
        _character = value;
        UpdateCharacter();
    }

    /// <summary>
    /// Sprite's local position captured on the first rebuild; offsets are always applied to this
    /// value, so repeated rebuilds don't accumulate. Example: a captured y of 10 with ChildYOffset
    /// -20 gives -10 on every rebuild while the AGE cosmetic is set, and 10 otherwise.
    /// </summary>
    Vector3 _originalPosition;
    bool _originalPositionSet;

    /// <summary>
    /// Set once the backplate material has loaded; after that, rebuilds only switch its _Grayscale
    /// value.
    /// </summary>
    bool _backplateSet;

    /// <summary>
    /// Lets Start skip its own sprite setup when a rebuild has already run.
    /// </summary>
    bool _startCalled;

    /// <summary>
    /// Each pairs a material copy made here with the Addressables handle of its source;
    /// ClearMaterial and ClearBackplateMaterial destroy the copy and release the handle.
    /// </summary>
    Tuple<Material, AsyncOperationHandle<Material>?> _materialHandle;
    Tuple<Material, AsyncOperationHandle<Material>?> _backplateMaterialHandle;
    AsyncOperationHandle<Texture3D>? _texture3DHandle;

    /// <summary>
    /// Age cosmetic seen at the last rebuild, compared by reference in Update.
    /// </summary>
    BaseItem _oldAge;

    /// <summary>
    /// Rebuilds visuals from _character. A null character shows the "???" placeholder and gets no
    /// face state.
    /// </summary>
    void UpdateCharacter()
    {
        // With HideOnNoMeet off every character is shown; with it on, only met characters and the
        // player are, and none while GameData.Instance is absent.
        bool showCharacter = true;

        if (HideOnNoMeet)
        {
            showCharacter = GameData.Instance && (GameData.Instance.CurrentSimulation.MeetCharacters.Contains(_character) || _character == GameData.Instance.PlayerCharacter);
        }

        // Greyed out when the character is no longer among the simulation's characters or is held
        // in LimboBills.
        bool transparent =
            GameData.Instance && (!GameData.Instance.CurrentSimulation.Characters.Contains(_character) || GameData.Instance.CurrentSimulation.LimboBills.Contains(_character));

        // The backplate material is loaded at most once per portrait; a failed load releases its
        // handle and leaves _backplateSet false, so the next rebuild tries again.
        if (transparent && Backplate && !_backplateSet)
        {
            Backplate.material = null;
            ClearBackplateMaterial();
            AsyncOperationHandle<Material> materialHandle = CharacterSpriteReferencesFlat.LoadResource<Material>("Character/Materials/NormalUI.mat");

            if (materialHandle.Status == AsyncOperationStatus.Succeeded)
            {
                // A copy is assigned so that setting _Grayscale changes only this backplate and
                // not the shared asset.
                Material mat = new Material(materialHandle.Result);
                Backplate.material = mat;
                _backplateMaterialHandle = new Tuple<Material, AsyncOperationHandle<Material>?>(mat, materialHandle);
                _backplateSet = true;
            }
            else Addressables.Release(materialHandle);
        }
        
        if (_backplateSet)
        {
            // Runs on every rebuild once loaded, so a character that returns to the simulation
            // gets its backplate switched back to colour (0).
            Backplate.material.SetFloat("_Grayscale", transparent ? 1 : 0);
        }

        // Greyed-out characters are drawn in full even when unmet; only characters that are
        // neither greyed nor shown fall through to the hidden branch below.
        if (transparent || showCharacter)
        {
            RectTransform rt = (RectTransform) Sprite.transform;
            if (!_originalPositionSet)
            {
                _originalPositionSet = true;
                _originalPosition = rt.localPosition;
            }

            if (_character == null)
            {
                Sprite.HideCharacter = true;
                Sprite.Character = _character;
                TextBox.text = "???";
            }
            else
            {
                Sprite.HideCharacter = false;
                Sprite.Character = _character;
                TextBox.text = _character.FullName;
                rt.localPosition = _originalPosition + new Vector3(0, _character.Cosmetics.ContainsKey(CosmeticSlots.AGE) && _character.Cosmetics[CosmeticSlots.AGE]!=null ? ChildYOffset : 0, 0);

                if (!_character.IsBaby())
                {
                    Sprite.gameObject.SetActive(true);
                    BabyImage.gameObject.SetActive(false);
                }
                else
                {
                    Sprite.gameObject.SetActive(false);
                    BabyImage.gameObject.SetActive(true);
                    // A Gender value of 0 picks FemaleBaby; any other value picks MaleBaby.
                    BabyImage.sprite = (int) _character.Gender == 0 ? FemaleBaby : MaleBaby;

                    // The baby image gets a fresh copy of the masked material; the previous copy
                    // is destroyed and its handle released first, so repeated rebuilds hold only
                    // one at a time.
                    Material mat = null;
                    ClearMaterial();
                    AsyncOperationHandle<Material> materialHandle =
                        CharacterSpriteReferencesFlat.LoadResource<Material>(
                            "Character/Materials/OneWithMaskUI.mat");

                    if (materialHandle.Status == AsyncOperationStatus.Succeeded)
                    {
                        mat = new Material(materialHandle.Result);
                        _materialHandle = new Tuple<Material, AsyncOperationHandle<Material>?>(mat, materialHandle);
                    }
                    else Addressables.Release(materialHandle);

                    // The CosmeticSkin value is used as the Addressables key; the palette falls
                    // back to DefaultSkinTone when there is no SKIN cosmetic, it has no
                    // CosmeticSkin value, the load fails or the result is null.
                    Texture3D skin = DefaultSkinTone;

                    // The old skin handle is released and cleared, so it is never released twice.
                    if (_texture3DHandle.HasValue)
                    {
                        Addressables.Release(_texture3DHandle.Value);
                        _texture3DHandle = null;
                    }

                    if (Character.Cosmetics.ContainsKey(CosmeticSlots.SKIN) &&
                        Character.Cosmetics[CosmeticSlots.SKIN].Values.ContainsKey("CosmeticSkin"))
                    {
                        AsyncOperationHandle<Texture3D> handle = CharacterSpriteReferencesFlat.LoadResource<Texture3D>(
                            Character.Cosmetics[CosmeticSlots.SKIN].Values["CosmeticSkin"]);

                        if (handle.Status == AsyncOperationStatus.Succeeded)
                        {
                            skin = handle.Result ?? DefaultSkinTone;
                            // The handle is kept only on success, to be released on the next
                            // rebuild or in OnDestroy.
                            _texture3DHandle = handle;
                        }
                        else
                        {
                            Addressables.Release(handle);
                        }
                    }

                    mat.SetTexture("_Mask", BabyMask);
                    mat.SetTexture("_Palette", skin);
                    BabyImage.material = mat;
                    // White leaves the masked palette colours as they are, unlike the black
                    // silhouette used for hidden babies.
                    BabyImage.color = Color.white;
                }
            }
        }
        else
        {
            // Hidden branch: the name is masked and the sprite is hidden, but position and baby
            // setup still follow the character, so the layout matches the shown case.
            Sprite.HideCharacter = true;
            Sprite.Character = _character;
            TextBox.text = "???";

            RectTransform rt = (RectTransform) Sprite.transform;
            if (!_originalPositionSet)
            {
                _originalPositionSet = true;
                _originalPosition = rt.localPosition;
            }

            rt.localPosition = _originalPosition + new Vector3(0, _character != null && _character.Cosmetics.ContainsKey(CosmeticSlots.AGE) && _character.Cosmetics[CosmeticSlots.AGE] != null ? ChildYOffset : 0, 0);

            // A null character counts as a non-baby here, so an empty slot keeps the hidden sprite
            // active.
            if (_character == null || !_character.IsBaby())
            {
                Sprite.gameObject.SetActive(true);
                BabyImage.gameObject.SetActive(false);
            }
            else
            {
                Sprite.gameObject.SetActive(false);
                BabyImage.gameObject.SetActive(true);
                BabyImage.sprite = (int) _character.Gender == 0 ? FemaleBaby : MaleBaby;

                Material mat = null;
                ClearMaterial();
                AsyncOperationHandle<Material> materialHandle =
                    CharacterSpriteReferencesFlat.LoadResource<Material>("Character/Materials/OneWithMaskUI.mat");

                if (materialHandle.Status == AsyncOperationStatus.Succeeded)
                {
                    mat = new Material(materialHandle.Result);
                    _materialHandle = new Tuple<Material, AsyncOperationHandle<Material>?>(mat, materialHandle);
                }
                else Addressables.Release(materialHandle);

                Texture3D skin = DefaultSkinTone;

                if (_texture3DHandle.HasValue)
                {
                    Addressables.Release(_texture3DHandle.Value);
                    _texture3DHandle = null;
                }

                if (Character.Cosmetics.ContainsKey(CosmeticSlots.SKIN) &&
                    Character.Cosmetics[CosmeticSlots.SKIN].Values.ContainsKey("CosmeticSkin"))
                {
                    AsyncOperationHandle<Texture3D> handle = CharacterSpriteReferencesFlat.LoadResource<Texture3D>(
                        Character.Cosmetics[CosmeticSlots.SKIN].Values["CosmeticSkin"]);

                    if (handle.Status == AsyncOperationStatus.Succeeded)
                    {
                        skin = handle.Result ?? DefaultSkinTone;
                        _texture3DHandle = handle;
                    }
                    else
                    {
                        Addressables.Release(handle);
                    }
                }

                mat.SetTexture("_Mask", BabyMask);
                mat.SetTexture("_Palette", skin);
                BabyImage.material = mat;
                // A black tint turns the baby image into a silhouette for a character that is not
                // shown.
                BabyImage.color = Color.black;
            }
        }

        // _oldAge is refreshed only for a non-null character; Update doesn't read it while
        // _character is null.
        if (_character != null)
        {
            bool hasAge = _character.Cosmetics.ContainsKey(CosmeticSlots.AGE);
            _oldAge = hasAge ? _character.Cosmetics[CosmeticSlots.AGE] : null;
        }
        
        // Sprite.Start runs on every rebuild, before the face state is set.
        Sprite.Start();
        if (_character != null)
            Sprite.SetFaceState(WalkingScript.SetDefaultFaceState(_character), _character.IsKid(), _character.Gender);
        // Marks setup as done even for a null character, so Start won't repeat it.
        _startCalled = true;
    }

    /// <summary>
    /// Sets up the sprite only when no rebuild has run yet and a character is assigned; otherwise a
    /// later assignment does the setup.
    /// </summary>
    public void Start()
    {
        if (!_startCalled)
        {
            if (_character != null)
            {
                Sprite.Start();
                Sprite.SetFaceState(WalkingScript.SetDefaultFaceState(_character), _character.IsKid(),
                    _character.Gender);
                _startCalled = true;
            }
        }
    }

    /// <summary>
    /// Each frame, rebuilds when the age cosmetic differs from the one seen at the last rebuild,
    /// then keeps the info hover in step with the input mode; nothing runs while GameData.Instance
    /// is missing.
    /// </summary>
    void Update()
    {
        if (GameData.Instance != null)
        {
            if (_character != null)
            {
                bool hasAge = _character.Cosmetics.ContainsKey(CosmeticSlots.AGE);
                BaseItem age = hasAge ? _character.Cosmetics[CosmeticSlots.AGE] : null;

                if (_oldAge != age)
                {
                    UpdateCharacter();
                }
            }

            if (GameInputManager.GamepadActive)
            {
                // Inside the family tree overlay the hover follows the overlay's HoverCharacter
                // instead of the EventSystem selection, and is placed at the overlay's cursor.
                if (GameData.Instance.FamilyTreeOverlay.isActiveAndEnabled)
                {
                    if (transform.IsChildOf(GameData.Instance.FamilyTreeOverlay.transform))
                    {
                        if (GameData.Instance.FamilyTreeOverlay.HoverCharacter == _character && HoverInfo &&
                            !ShouldBeHovered)
                        {
                            ShouldBeHovered = true;
                            GameData.Instance.CharacterInfoHover.transform.position =
                                GameData.Instance.FamilyTreeOverlay.ContentZoom.Cursor.transform.position;
                            GameData.Instance.CharacterInfoHover.SetCharacter(_character);
                            GameData.Instance.ActivateCharacterInfoHover(_character);
                        }
                        else if (GameData.Instance.FamilyTreeOverlay.HoverCharacter == null)
                        {
                            ShouldBeHovered = false;
                            GameData.Instance.DeactivateCharacterInfoHover();
                        }
                        else if (GameData.Instance.FamilyTreeOverlay.HoverCharacter != _character)
                        {
                            // Hovering another character only clears this portrait's flag; the
                            // popup stays open for that character's portrait to retarget.
                            ShouldBeHovered = false;
                        }
                    }
                    else if (GameData.Instance.FamilyTreeOverlay.HoverCharacter == null)
                    {
                        // A portrait outside the overlay closes the popup only when the overlay
                        // hovers nothing.
                        ShouldBeHovered = false;
                        GameData.Instance.DeactivateCharacterInfoHover();
                    }
                }
                else if (Selectable)
                {
                    // Outside the overlay, a gamepad opens the hover at the portrait's own
                    // position while this portrait's object is the selected one.
                    if (EventSystem.current.currentSelectedGameObject == gameObject)
                    {
                        if (HoverInfo && !ShouldBeHovered)
                        {
                            ShouldBeHovered = true;
                            GameData.Instance.CharacterInfoHover.transform.position = transform.position;
                            GameData.Instance.CharacterInfoHover.SetCharacter(_character);
                            GameData.Instance.ActivateCharacterInfoHover(_character);
                        }
                    }
                    else
                    {
                        // Losing the selection only clears the flag; VillagersTab.Update closes
                        // the popup when the selection leaves the grid.
                        ShouldBeHovered = false;
                    }
                }
            }
            else if (ShouldBeHovered)
            {
                // With the mouse, an open hover closes once the input mode has changed since the
                // last frame or the pointer is over no UI object.
                if (GameInputManager.GamepadActive != _prevGamepad || !EventSystem.current.IsPointerOverGameObject() || GameInputManager.GamepadActive)
                {
                    ShouldBeHovered = false;
                    GameData.Instance.DeactivateCharacterInfoHover();
                }
            }

            // Stored after the checks so the next frame can detect a switch between gamepad and
            // mouse.
            _prevGamepad = GameInputManager.GamepadActive;
        }
    }

    bool _prevGamepad;

    /// <summary>
    /// Closes the popup this portrait opened, so it doesn't stay up after the portrait is hidden.
    /// </summary>
    protected void OnDisable()
    {
        if (ShouldBeHovered)
        {
            ShouldBeHovered = false;
            GameData.Instance.DeactivateCharacterInfoHover();
        }
    }

    /// <summary>
    /// Releases every loaded asset still held by this portrait.
    /// </summary>
    void OnDestroy()
    {
        ClearMaterial();
        ClearBackplateMaterial();
        
        if (_texture3DHandle.HasValue)
        {
            Addressables.Release(_texture3DHandle.Value);
        }
    }
    
    /// <summary>
    /// Destroys the baby material copy and releases its handle; clearing the field makes later
    /// calls do nothing until a new material is stored.
    /// </summary>
    void ClearMaterial()
    {
        if (_materialHandle != null)
        {
            if (_materialHandle.Item1 != null) Destroy(_materialHandle.Item1);

            if (_materialHandle.Item2.HasValue)
            {
                Addressables.Release(_materialHandle.Item2.Value);
            }

            _materialHandle = null;
        }
    }
    
    /// <summary>
    /// Same pattern for the backplate material, called before its load in UpdateCharacter and in
    /// OnDestroy.
    /// </summary>
    void ClearBackplateMaterial()
    {
        if (_backplateMaterialHandle != null)
        {
            if (_backplateMaterialHandle.Item1 != null) Destroy(_backplateMaterialHandle.Item1);

            if (_backplateMaterialHandle.Item2.HasValue)
            {
                Addressables.Release(_backplateMaterialHandle.Item2.Value);
            }

            _backplateMaterialHandle = null;
        }
    }

    /// <summary>
    /// Pointer hover applies only in mouse mode; with a gamepad, Update drives the hover instead.
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (HoverInfo && !GameInputManager.GamepadActive)
        {
            ShouldBeHovered = true;
            GameData.Instance.ActivateCharacterInfoHover(_character);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (HoverInfo && !GameInputManager.GamepadActive)
        {
            ShouldBeHovered = false;
            GameData.Instance.DeactivateCharacterInfoHover();
        }
    }
}
