/*
 * Drives how one farm-plot tile looks, based on its simulation entity's state. It shows or hides
 * the soil, loads the crop sprite through Addressables (with fall and winter variants), shades the
 * crop brown, wet or fertilized, and fits a box collider to the sprite's physics shape. Start
 * calls SingleUpdate once, and the instance is registered with CropUpdater on enable and
 * unregistered on destroy. The sprite and shading work runs only when the entity state differs
 * from the last one seen. The soil tile is chosen again on every call from a 3x3 grid of hoed
 * neighbours, matched against the shared GroundPatterns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using EntityState = SocialSimulator.Data.EntityState;

public class Crop2 : MonoBehaviour
{
    public InteractableData EntityData;
    /// <summary>
    /// Name of the sprite last applied to CropRenderer; comparing against it keeps an unchanged
    /// name from being loaded again.
    /// </summary>
    public string CurrentSprite;
    public SpriteRenderer SoilRenderer;
    public SpriteRenderer CropRenderer;
    /// <summary>
    /// Resized to the bounding rectangle of the crop sprite's first physics shape whenever a new
    /// sprite is loaded.
    /// </summary>
    public BoxCollider Box;

    public Highlighted Highlighted;
    
    /// <summary>
    /// Shared by every instance and read but never assigned in this class, so it must be set before
    /// the first hoed update.
    /// </summary>
    public static GroundPatterns GroundPatterns;
    /// <summary>
    /// Hoed flags of the 3x3 neighbourhood: the first index is the z offset plus 1, the second is
    /// the x offset plus 1, and the centre cell is included.
    /// </summary>
    private bool[][] _around = { new bool[3], new bool[3], new bool[3] };
    public Color BrownTint;
    
    /// <summary>
    /// Last entity state processed; an Equals match with the current state skips the whole sprite
    /// and shading block.
    /// </summary>
    private EntityState _oldState;
    /// <summary>
    /// Base.Id of the entity last seen; it starts at 0.
    /// </summary>
    private long _lastId;
    
    /// <summary>
    /// Sprite names treated as ground rather than crop: they are never browned and do take the wet
    /// tint.
    /// </summary>
    private static List<string> GroupSprites = new List<string>() { "Soil_Patch" };
    /// <summary>
    /// The Addressables handle this instance currently holds for its crop sprite; it is released
    /// when a newer sprite succeeds or when the object is destroyed.
    /// </summary>
    private AsyncOperationHandle<Sprite>? _spriteHandle;
    
    private bool _isWinter;
    
    /// <summary>
    /// Kept between calls, so the soil pattern is recomputed every update even when the entity
    /// state has not changed.
    /// </summary>
    private bool _hoed;

    void Start()
    {
        // GetComponentInParent also searches this GameObject itself; without any InteractableData
        // the initial update is skipped.
        if (EntityData == null)
        {
            EntityData = GetComponentInParent<InteractableData>();
        }

        if (EntityData != null)
        {
            SingleUpdate();
        }
    }

    public void OnEnable()
    {
        CropUpdater.Register(this);
    }

    /// <summary>
    /// Releases the held sprite handle so the loaded asset is not kept alive after the tile is
    /// gone.
    /// </summary>
    public void OnDestroy()
    {
        CropUpdater.Unregister(this);
        if (_spriteHandle.HasValue) Addressables.Release(_spriteHandle.Value);
    }

    /// <summary>
    /// The state block below updates renderers and the collider, and the soil block after it picks
    /// the soil sprite from hoed neighbours.
    /// </summary>
    public void SingleUpdate()
    {
        // A frame with no entity yet leaves the plot as it is.
        if (EntityData.Entity != null && (_oldState == null || !EntityData.Entity.EntityState.Equals(_oldState)))
        {
            // A new id means the plot holds a different entity, so the crop is hidden and
            // CurrentSprite is cleared to force the next sprite to load even if its name matches.
            if(EntityData.Entity != null && _lastId != EntityData.Entity.EntityState.Base.Id)
            {
                _lastId = EntityData.Entity.EntityState.Base.Id;
                CropRenderer.enabled = false;
                CurrentSprite = string.Empty;
            }

            // Stored before any work, so a state that ends in the exception below is not retried
            // until the state changes.
            _oldState = EntityData.Entity.EntityState;

            // Only an explicit Hoed of 0 counts as unhoed; a missing Hoed key takes the hoed
            // branch. Unhoed soil shows pattern index 22 while highlighted, otherwise the soil and
            // the crop object are hidden.
            if (EntityData.Entity.EntityState.Status.ContainsKey("Hoed") && EntityData.Entity.EntityState.Status["Hoed"] == 0)
            {
                _hoed = false;
                if (Highlighted.isHighlighted)
                {
                    SoilRenderer.enabled = true;
                    SoilRenderer.sprite = GroundPatterns.Patterns[22].Sprite;
                }
                else
                {
                    SoilRenderer.enabled = false;
                    CropRenderer.gameObject.SetActive(false);
                }
            }
            else
            {
                _hoed = true;
                CropRenderer.gameObject.SetActive(true);
                SoilRenderer.enabled = true;
                // Month 2 picks the fall variant and month 3 the winter variant; without
                // GameData.Instance both stay false.
                var isFall = (bool)GameData.Instance && GameData.Instance.CurrentSimulation.CurrentTime.GetMonth() == 2;
                var isWinter = (bool)GameData.Instance && GameData.Instance.CurrentSimulation.CurrentTime.GetMonth() == 3;
                
                if (isWinter != _isWinter)
                {
                    _isWinter = isWinter;
                }
                
                // The Status["Sprite"] number is appended to the key, so stage 3 looks up
                // "Sprite3", then "FallSprite3" or "WinterSprite3" when in season. A missing
                // variant keeps the base name.
                if (EntityData.Entity.EntityState.Status.ContainsKey("Sprite") && EntityData.Entity.EntityState.Base.Values != null)
                {
                    if (EntityData.Entity.EntityState.Base.Values.ContainsKey("Sprite" + EntityData.Entity.EntityState.Status["Sprite"]))
                    {
                        var newSprite = EntityData.Entity.EntityState.Base.Values["Sprite" + EntityData.Entity.EntityState.Status["Sprite"]];
                        if (isFall)
                        {
                            if (EntityData.Entity.EntityState.Base.Values.ContainsKey("FallSprite" + EntityData.Entity.EntityState.Status["Sprite"]))
                            {
                                newSprite = EntityData.Entity.EntityState.Base.Values["FallSprite" + EntityData.Entity.EntityState.Status["Sprite"]];
                            }
                        }

                        if (_isWinter)
                        {
                            if (EntityData.Entity.EntityState.Base.Values.ContainsKey("WinterSprite" + EntityData.Entity.EntityState.Status["Sprite"]))
                            {
                                newSprite = EntityData.Entity.EntityState.Base.Values["WinterSprite" + EntityData.Entity.EntityState.Status["Sprite"]];
                            }
                        }
                        
                        // The empty-name case and the load below run only when the chosen name
                        // differs from the one already shown.
                        if (CurrentSprite != newSprite)
                        {
                            // An empty sprite name hides the crop and records the empty name, so
                            // a later non-empty name is loaded and shown again.
                            if (string.IsNullOrEmpty(newSprite))
                            {
                                CropRenderer.enabled = false;
                                CurrentSprite = newSprite;
                            }
                            else
                            {
                                CurrentSprite = newSprite;
                                
                                // An unknown path hides the crop and throws. A known path that
                                // fails to load still leaves the renderer enabled, with its
                                // previous sprite.
                                if (SpriteReferences.ValidPath(CurrentSprite))
                                {
                                    var spriteData = SpriteReferences.Load(CurrentSprite);
                                    if (spriteData != null)
                                    {
                                        // A handle is used only if it has already succeeded, since
                                        // its status is checked right away without waiting. The
                                        // old handle is released only after the new sprite is
                                        // assigned, so the renderer never points at a released
                                        // asset; a handle that has not succeeded is released at
                                        // once.
                                        if (spriteData.Item2 != null)
                                        {
                                            if (spriteData.Item2.Value.Status ==
                                                AsyncOperationStatus.Succeeded)
                                            {
                                                CropRenderer.sprite = spriteData.Item2.Value.Result;

                                                if (_spriteHandle.HasValue)
                                                {
                                                    Addressables.Release(_spriteHandle.Value);
                                                }

                                                _spriteHandle = spriteData.Item2;
                                            }
                                            else
                                            {
                                                Addressables.Release(spriteData.Item2.Value);
                                            }
                                        }
                                        else
                                        {
                                            // Without a handle, the directly returned sprite is
                                            // used and nothing needs releasing.
                                            CropRenderer.sprite = spriteData.Item1;
                                        }
                                    }

                                    CropRenderer.enabled = true;
                                
                                    // Fits the collider to the min/max of the first physics
                                    // shape's points. For example, points (-0.5,0) and (0.5,1.2)
                                    // give a size of 1 x 1.2 and a centre of (0, 0.6 minus the
                                    // local y position, 0.5).
                                    if (CropRenderer.sprite != null && CropRenderer.sprite.GetPhysicsShapeCount() > 0)
                                    {
                                        List<Vector2> physicsShape = new List<Vector2>();
                                        CropRenderer.sprite.GetPhysicsShape(0, physicsShape);

                                        var topX = float.MaxValue;
                                        var topY = float.MaxValue;
                                        var bottomX = float.MinValue;
                                        var bottomY = float.MinValue;

                                        for (int i = 0; i < physicsShape.Count; i++)
                                        {
                                            topX = Mathf.Min(topX, physicsShape[i].x);
                                            topY = Mathf.Min(topY, physicsShape[i].y);
                                            bottomX = Mathf.Max(bottomX, physicsShape[i].x);
                                            bottomY = Mathf.Max(bottomY, physicsShape[i].y);
                                        }

                                        var size = CropRenderer.sprite.bounds.max - CropRenderer.sprite.bounds.min;
                                        
                                        // The collider depth comes from the sprite's bounds; only
                                        // x and y come from the physics shape.
                                        Box.size = new Vector3(bottomX - topX, bottomY - topY, size.z);
                                        Box.center = new Vector3((bottomX + topX) / 2, ((bottomY - topY) / 2) - Box.transform.transform.localPosition.y, 0.5f);
                                    }
                                }
                                else
                                {
                                    CropRenderer.enabled = false;
                                    throw new Exception("Could not find sprite: " + newSprite);
                                }
                            }
                        }
                    }
                }

                // The tint starts white. A browned crop sprite gets BrownTint and zero saturation,
                // and a wet ground sprite gets WetTint. Since one case excludes GroupSprites and
                // the other requires them, the two never compete.
                var tint = Color.white;

                // Browned counts only when equal to 1; any other value restores full saturation.
                if (EntityData.Entity.EntityState.Status.ContainsKey("Browned") && CropRenderer != null)
                {
                    if (EntityData.Entity.EntityState.Status["Browned"] == 1 && CropRenderer.sprite != null && !GroupSprites.Contains(CropRenderer.sprite.name))
                    {
                        CropRenderer.material.SetFloat("_Saturation", 0);
                        tint = BrownTint;
                    }
                    else
                    {
                        CropRenderer.material.SetFloat("_Saturation", 1);
                    }
                }

                // Water above 0 tints the soil wet, and a Water of 0 resets it to white. A missing
                // Water key leaves the soil colour as it was.
                if (EntityData.Entity.EntityState.Status.ContainsKey("Water"))
                {
                    if (EntityData.Entity.EntityState.Status["Water"] > 0)
                    {
                        if (CropRenderer != null && CropRenderer.sprite != null  && GroupSprites.Contains(CropRenderer.sprite.name))
                        {
                            tint = Crop2.GroundPatterns.WetTint;
                        }

                        if (SoilRenderer != null)
                        {
                            SoilRenderer.color = Crop2.GroundPatterns.WetTint;
                        }
                    }
                    else if (SoilRenderer != null)
                    {
                        SoilRenderer.color = Color.white;
                    }
                }
                
                // Fertilized above 0 turns the fertilizer blend on; 0, a negative value or a
                // missing key turns it off.
                if (EntityData.Entity.EntityState.Status.ContainsKey("Fertilized"))
                {
                    if (EntityData.Entity.EntityState.Status["Fertilized"] > 0)
                    {
                        SoilRenderer.material.SetFloat("_FertBlend", 1);
                    }
                    else
                    {
                        SoilRenderer.material.SetFloat("_FertBlend", 0);
                    }
                }
                else
                {
                    SoilRenderer.material.SetFloat("_FertBlend", 0);
                }

                // The tint is applied last, after browning and wetness have both had their say.
                if (CropRenderer != null)
                {
                    CropRenderer.color = tint;
                }
            }
        }

        //Do Soil
        if (_hoed)
        {
            // Neighbours are read from the spawner plot's grid, rows by z and columns by x. Cells
            // outside the plot are never written here, so they keep their previous value, false
            // from the initializer.
            var center = EntityData.Entity.SpawnerPlot.GetDimensionFromId(EntityData.Entity.UId);
            for (int i = -1; i <= 1; i++)
            {
                for (int j = -1; j <= 1; j++)
                {
                    if (center.z + i >= 0 && center.x + j >= 0 && center.z + i < EntityData.Entity.SpawnerPlot.Base.DimensionZ && center.x + j < EntityData.Entity.SpawnerPlot.Base.DimensionX)
                    {
                        _around[i + 1][j + 1] = false;
                        var around = EntityData.Entity.SpawnerPlot.Entities[center.z + i][center.x + j];
                        // Unlike this tile's own check, a neighbour with no Hoed key counts as
                        // unhoed. Its UId must also equal the id GetIdFromDimension gives for that
                        // cell.
                        if (around != null && around.EntityState.Status.ContainsKey("Hoed") && around.EntityState.Status["Hoed"] != 0 && around.UId == around.SpawnerPlot.GetIdFromDimension(center.x + j, center.z + i))
                        {
                            _around[i + 1][j + 1] = true;
                        }
                    }
                }
            }
        
            var patternFound = false;
            // The first matching pattern wins, so the order of GroundPatterns.Patterns matters.
            foreach (var pattern in GroundPatterns.Patterns)
            {
                var match = true;
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        // Types holds 9 entries row by row with columns mirrored: neighbour (i=0,
                        // j=0) reads Types[2], and the centre reads Types[4]. A value of 0 ignores
                        // the cell, 1 requires it unhoed, and 2 requires it hoed.
                        var val = pattern.Types[i * 3 + (2 - j)];
                        if (val != 0)
                        {
                            var area = _around[i][j];

                            if (area && val == 1 || !area && val == 2)
                            {
                                match = false;
                                break;
                            }
                        }
                    }

                    if (!match)
                    {
                        break;
                    }
                }

                if (match)
                {
                    SoilRenderer.sprite = pattern.Sprite;
                    patternFound = true;
                    break;
                }
            }

            // With no match, the soil sprite stays as it was and the nine flags are logged as
            // "True"/"False" joined row by row.
            if (!patternFound)
            {
                Debug.LogWarning("Could not find match for: " + string.Join("", _around.Select(aroundRow =>
                {
                    return string.Join("", aroundRow);
                })));
            }
        }
    }
}
