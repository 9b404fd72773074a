/*
 * Displays the first item in inventory slot Slot of the parent entity as a sprite, scaled by the
 * image's pixel size and optional DropScalarX/DropScalarY values. A new image is loaded only when
 * that item changes. The sprite comes either directly from SpriteReferences.Load or through an
 * Addressables handle, which is kept until it is replaced or the component is destroyed.
 */
using System.Globalization;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class GrangeDisplayPiece : MonoBehaviour
{
    public InteractableData Data;
    public int Slot;
    public SpriteRenderer ItemSprite;
    /// <summary>
    /// Handle behind the sprite on display, held so it can be released when replaced and in
    /// OnDestroy.
    /// </summary>
    private AsyncOperationHandle<Sprite>? _spriteHandle = null;
    /// <summary>
    /// Item whose image was last handled; compared by reference to skip reloading every frame.
    /// </summary>
    private BaseItem _oldItem = null;
    private bool wasActive;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Only the first entry of the slot is shown; an absent slot key or an empty list falls
        // through to hiding the renderer.
        if (Data && Data.Entity is { EntityState: {Inventory: { }} } && Data.Entity.EntityState.Inventory.ContainsKey(Slot) && Data.Entity.EntityState.Inventory[Slot].Count > 0)
        {
            ItemSprite.enabled = true;
            var baseItem = Data.Entity.EntityState.Inventory[Slot][0].Item1.BaseItem;
            if (baseItem != _oldItem && baseItem.Values.ContainsKey("Image") && GameData.Instance && SpriteReferences.ValidPath(baseItem.Values["Image"]))
            {
                var result = SpriteReferences.Load(baseItem.Values["Image"]);
                if (result != null)
                {
                    if (result.Item2 != null)
                    {
                        // The status is checked right away; a handle with any other status is
                        // released and the current sprite is kept.
                        if (result.Item2.Value.Status == AsyncOperationStatus.Succeeded)
                        {
                            ItemSprite.sprite = result.Item2.Value.Result;
                            if (ItemSprite.sprite != null)
                            {
                                float xScalar = 1.0f;
                                if (baseItem.Values.ContainsKey("DropScalarX"))
                                {
                                    xScalar = float.Parse(baseItem.Values["DropScalarX"], CultureInfo.InvariantCulture);
                                }
                                float yScalar = 1.0f;
                                if (baseItem.Values.ContainsKey("DropScalarY"))
                                {
                                    yScalar = float.Parse(baseItem.Values["DropScalarY"], CultureInfo.InvariantCulture);
                                }
                                // Scale is normalised by the sprite's pixel rect: a 128-pixel-wide
                                // image with no DropScalarX gets 1 / 128 × 256 × 0.4 = 0.8 on x,
                                // and a 256-pixel one gets 0.4.
                                ItemSprite.transform.localScale = new Vector3(xScalar / ItemSprite.sprite.rect.width * 256 * 0.4f, yScalar / ItemSprite.sprite.rect.height * 256 * 0.4f, 1.0f);
                            }
                            if (_spriteHandle is {} individualSprite)
                            {
                                Addressables.Release(individualSprite);
                            }
                            _spriteHandle = result.Item2;
                        }
                        else
                        {
                            Addressables.Release(result.Item2.Value);
                        }
                    }
                    else
                    {
                        ItemSprite.sprite = result.Item1;
                        
                        if (ItemSprite.sprite != null)
                        {
                            
                            float xScalar = 1.0f;
                            if (baseItem.Values.ContainsKey("DropScalarX"))
                            {
                                xScalar = float.Parse(baseItem.Values["DropScalarX"], CultureInfo.InvariantCulture);
                            }
                            float yScalar = 1.0f;

                            if (baseItem.Values.ContainsKey("DropScalarY"))
                            {
                                yScalar = float.Parse(baseItem.Values["DropScalarY"], CultureInfo.InvariantCulture);
                            }

                            ItemSprite.transform.localScale = new Vector3(xScalar / ItemSprite.sprite.rect.width * 256 * 0.4f, yScalar / ItemSprite.sprite.rect.height * 256 * 0.4f, 1.0f);
                        }
                    }
                }
            }
            // The item is recorded only when GameData exists, since the load condition also needs
            // it. The same item is not loaded again afterwards, even if no sprite resulted.
            if (GameData.Instance)
            {
                _oldItem = baseItem;
            }
            return;
        }
        // _oldItem is kept while the slot is empty, so if the same item comes back its earlier
        // sprite is shown again without a reload.
        ItemSprite.enabled = false;
    }

    void OnDestroy()
    {
        if (_spriteHandle is {} individualSprite)
        {
            Addressables.Release(individualSprite);
        }
    }
}
