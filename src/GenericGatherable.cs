/*
 * Sets up a gatherable's sprite, material, scale and offset once, from the item it yields. The
 * item id comes from the entity's base values or its status and is looked up in
 * BaseItem.AllItemsById. That item's Values and Tags then drive the sprite, the ghost material and
 * the transform. An addressable sprite handle is held until OnDestroy releases it.
 */
using SocialSimulator.Data;
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

public class GenericGatherable : MonoBehaviour
{
    public SpriteRenderer Renderer;
    public InteractableData EntityData;
    public Material GhostMaterial;

    AsyncOperationHandle<Sprite>? _spriteHandle;

    private void Start()
    {
        if (EntityData == null)
        {
            EntityData = GetComponentInParent<InteractableData>();
        }

        if (EntityData != null)
        {
            Update();
        }
    }

    bool _initialized = false;

    // Update is called once per frame
    void Update()
    {
        // Runs only once, on the first frame GameData.Instance and EntityData both exist. Start calls it directly so
        // setup can happen before the first frame.
        if (!_initialized && EntityData != null && GameData.Instance) {
            _initialized = true;

            // A CollectItem entry in the base values takes precedence over the Status entry; the
            // base string goes through Int64.Parse, which throws on non-numeric text.
            long code = EntityData.Entity.EntityState.Base.Values.ContainsKey("CollectItem") ? Int64.Parse(EntityData.Entity.EntityState.Base.Values["CollectItem"]) : EntityData.Entity.EntityState.Status["CollectItem"];

            BaseItem item = BaseItem.AllItemsById[code];

            var sprite = SpriteReferences.Load(item.Values["Image"]);

            if (sprite != null) {
                if (sprite.Item2 != null) {
                    // The status is checked at once, so a handle that failed or has not finished
                    // yet is released straight away and the renderer keeps its current sprite.
                    if (sprite.Item2.Value.Status == AsyncOperationStatus.Succeeded) {
                        Renderer.sprite = sprite.Item2.Value.Result;
                        // Releasing any earlier handle before storing the new one leaves only one
                        // handle for OnDestroy to free.
                        if (_spriteHandle.HasValue) {
                            Addressables.Release(_spriteHandle.Value);
                        }
                        _spriteHandle = sprite.Item2;
                    }
                    else {
                        Addressables.Release(sprite.Item2.Value);
                    }
                }
                else {
                    Renderer.sprite = sprite.Item1;
                }
            }

            if (item.Tags.Contains("Ghost")) {
                Renderer.material = GhostMaterial;
            }

            // Missing keys leave a neutral scale of 1 and an offset of 0; parsing with the
            // invariant culture reads "1.5" the same under every system locale.
            float xScalar = 1f;
            if (item.Values.ContainsKey("GatherableScalarX")) {
                xScalar = float.Parse(item.Values["GatherableScalarX"], CultureInfo.InvariantCulture);
            }

            float yScalar = 1f;
            if (item.Values.ContainsKey("GatherableScalarY")) {
                yScalar = float.Parse(item.Values["GatherableScalarY"], CultureInfo.InvariantCulture);
            }

            float yOffset = 0f;
            if (item.Values.ContainsKey("GatherableOffsetY")) {
                yOffset = float.Parse(item.Values["GatherableOffsetY"], CultureInfo.InvariantCulture);
            }

            // The factors multiply the existing local scale and the offset adds to the position: a
            // localScale of (2,2,1) with a GatherableScalarX of 1.5 becomes (3,2,1). The
            // _initialized flag keeps this from compounding on later frames.
            Renderer.transform.localScale = new Vector3(Renderer.transform.localScale.x * xScalar, Renderer.transform.localScale.y * yScalar, Renderer.transform.localScale.z);
            Renderer.transform.localPosition += new Vector3(0f, yOffset, 0f);
        }
    }

    private void OnDestroy()
    {
        if (_spriteHandle != null) {
            Addressables.Release(_spriteHandle.Value);
        }
    }
}
