/*
 * Fades out scene geometry that stands between the camera and the player or highlighted objects.
 * Each frame Update casts a 3x3 fan of rays from the camera toward every target and collects the
 * renderers on the hideable layer that those rays cross. It swaps each such renderer's material
 * once for a dithered shadow material, then lowers a per-renderer dither value while the renderer
 * still blocks and raises it when it no longer does. When the value is back at 1, the original
 * material is restored and the bookkeeping dropped. The three dictionaries share renderers as keys
 * and are created in Start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HideBlocking : MonoBehaviour
{
    /// <summary>
    /// Set in Start to the camera on this object and to this component, so a later instance
    /// replaces them.
    /// </summary>
    public static Camera CurrentCamera = null;
    public static HideBlocking Current = null;

    public Transform player;
    public Material shadowMaterial;
    public Shader[] specialShaders;
    public Material specialShadowMaterial;
    /// <summary>
    /// Per-renderer dither strength between 0.5 and 1; a renderer stays in this map from the frame
    /// it first blocks until it has faded fully back in.
    /// </summary>
    public Dictionary<Renderer, FloatContainer> madeInvisible;
    /// <summary>
    /// The material each renderer had before the swap, put back when the renderer is removed.
    /// </summary>
    public Dictionary<Renderer, Material> originalMaterials;
    /// <summary>
    /// The original _Saturation value, kept only for renderers whose material has that property,
    /// and copied onto the replacement material.
    /// </summary>
    public Dictionary<Renderer, float> saturation;
    /// <summary>
    /// Material instances created by this component, destroyed on removal or in OnDestroy.
    /// </summary>
    public List<Material> newMaterials;
    /// <summary>
    /// Only colliders on this layer can be hidden.
    /// </summary>
    public static int CanBeHiddenLayer = 9;

    // Start is called before the first frame update
    private void Start()
    {
        HideBlocking.CurrentCamera = GetComponent<Camera>();
        HideBlocking.Current = this;
        madeInvisible = new Dictionary<Renderer, FloatContainer>();
        originalMaterials = new Dictionary<Renderer, Material>();
        saturation = new Dictionary<Renderer, float>();
        // Global physics setting: rays also register back faces, for every query in the scene and
        // not just these.
        Physics.queriesHitBackfaces = true;
        newMaterials = new List<Material>();
        _player = GameObject.Find("Player");
    }

    private void OnDestroy()
    {
        // Releases every material instance still tracked; swapped renderers are not restored here.
        foreach (Material m in newMaterials)
        {
            GameObject.Destroy(m);
        }
    }

    private GameObject _player;

    public Highlighter Highlighter;

    // Update is called once per frame
    private void Update()
    {
        List<Tuple<GameObject, bool>> toTest = new List<Tuple<GameObject, bool>>();
        // The player is tested only when game data exists and the cutscene mode is not placement;
        // its true flag makes its rays require a hit on the player itself.
        if (GameData.Instance != null && GameData.Instance.CutsceneMode != CutsceneMode.PLACEMENT)
        {
            toTest.Add(new Tuple<GameObject, bool>(_player, true));
        }
        if (Highlighter == null)
        {
            Highlighter = GetComponent<Highlighter>();
        }
        if (Highlighter  != null)
        {
            // Drops destroyed entries before their gameObject is read.
            Highlighter._highlighted.RemoveAll(highlighted => highlighted == null);
            toTest.AddRange(Highlighter._highlighted.Select(highlighted => new Tuple<GameObject, bool>(highlighted.gameObject, false)));
            for (int i = 0; i < Highlighter.Plots.Count; i++)
            {
                toTest.Add(new Tuple<GameObject, bool>(Highlighter.Plots[i], false));
            }
        }

        List<Renderer> toMakeTransparent = new List<Renderer>();
        List<Renderer> toMakeInvisible = new List<Renderer>();
        foreach (Tuple<GameObject, bool> target in toTest)
        {
            // which positions to test, this is to test the middle and the corners of the object's collider
            // Nine rays per target on a 3x3 grid, spaced 0.5 apart in world X and Y; index
            // (x+1)*3+(y+1) runs 0..8, so (-1,-1) lands at 0 and (1,1) at 8.
            Vector3[] offsets = new Vector3[9];
            float xSize = 0.5f;
            float ySize = 0.5f;
            for (int x = -1; x < 2; x++)
            {
                for (int y = -1; y < 2; y++)
                {
                    offsets[(x+1)*3 + (y+1)] = new Vector3(xSize * x, ySize * y, 0);
                }
            }

            foreach (Vector3 offset in offsets)
            {
                // The direction is not normalized and no length is given, so each ray runs on past
                // the target; RaycastAll returns hits in no fixed order, which is why distances
                // are compared below.
                RaycastHit[] arr = Physics.RaycastAll(transform.position, target.Item1.transform.position - transform.position + offset);
                // default to false if this is a hit test for the center of the object (when we want to hide blocking objects), else default to true because we need the object itself to be hit or else it's row in madeInvisible won't get reset
                bool hit = !target.Item2;
                // Stays at MaxValue for targets flagged false, so every hideable collider along
                // the ray counts, even one behind the target.
                float distance = Single.MaxValue;
                if (!hit)
                {
                    foreach (RaycastHit hit2 in arr)
                    {
                        GameObject go = hit2.collider.gameObject;
                        if (go == target.Item1)
                        {
                            hit = true;
                            // Keeps the nearest hit on the target itself, so that for the player
                            // only things in front of it are hidden.
                            distance = hit2.distance < distance ? hit2.distance : distance;
                        }
                    }
                }
                if (hit)
                {
                    foreach (RaycastHit hit2 in arr)
                    {
                        GameObject go = hit2.collider.gameObject;
                        bool shouldSkip = false;
                        if (Highlighter != null)
                        {
                            // Anything under a highlighted entity is never hidden.
                            foreach (var data in Highlighter.EntityHighlighted)
                            {
                                if (data && hit2.transform.IsChildOf(data.transform))
                                {
                                    shouldSkip = true;
                                }
                            }
                        }
                        if (!shouldSkip && go.layer == CanBeHiddenLayer && go != target.Item1&& hit2.distance < distance)
                        {
                            // Every renderer under the blocking object is affected, not just the
                            // one that owns the hit collider.
                            foreach (Renderer r in go.GetComponentsInChildren<Renderer>())
                            {

                                // First time only: record the original material and saturation and
                                // queue the renderer for the material swap; on later frames it is
                                // only kept blocked.
                                if (!madeInvisible.ContainsKey(r))
                                {
                                    madeInvisible[r] = new FloatContainer(1);
                                    originalMaterials[r] = r.material;
                                    if (originalMaterials[r].HasProperty("_Saturation"))
                                    {
                                        saturation[r] = originalMaterials[r].GetFloat("_Saturation");
                                    }
                                    toMakeTransparent.Add(r);
                                }
                                // Nine rays and several targets can cross the same object, so
                                // duplicates are filtered.
                                if (!toMakeInvisible.Contains(r))
                                {
                                    toMakeInvisible.Add(r);
                                }
                            }
                        }
                    }
                }
            }
        }
        foreach (Renderer r in toMakeInvisible)
        {
            // Fades out at 2 per second down to 0.5: at 60 frames per second a new blocker goes
            // from 1 to about 0.967 in one frame and reaches 0.5 after a quarter second.
            madeInvisible[r].Value = Mathf.Clamp(madeInvisible[r].Value - 2 * Time.deltaTime, 0.5f, 1);

        }
        List<Renderer> toRemove = new List<Renderer>();
        // Only the container's value changes in this loop, not the dictionary, so iterating is
        // allowed; removals wait in toRemove. A key that compares equal to null is a destroyed
        // renderer.
        foreach (var kv in madeInvisible)
        {
            if (kv.Key == null)
            {
                toRemove.Add(kv.Key);
            }
            else if (!toMakeInvisible.Contains(kv.Key))
            {
                // Fades back in twice as fast: from 0.5 it takes about 0.125 seconds to reach 1,
                // at which point the renderer is queued for restore.
                madeInvisible[kv.Key].Value += 4 * Time.deltaTime;
                if (madeInvisible[kv.Key].Value >= 1)
                {
                    madeInvisible[kv.Key].Value = 1;
                    toRemove.Add(kv.Key);
                }
            }
        }
        foreach (Renderer r in madeInvisible.Keys)
        {
            if (r != null)
            {
                if (toMakeTransparent.Contains(r))
                {
                    Material newM;
                    // Renderers whose original shader is in specialShaders get the special shadow
                    // material.
                    if (specialShaders.Contains(originalMaterials[r].shader))
                    {
                        newM = specialShadowMaterial;
                    }
                    else
                    {
                        newM = shadowMaterial;
                    }
                    // Copies the main texture across, using _BaseMap when the material has it and
                    // _MainTex otherwise.
                    string texName = "_MainTex";
                    if (r.material.HasProperty("_BaseMap"))
                    {
                        texName = "_BaseMap";
                    }
                    Texture tex = r.material.GetTexture(texName);

                    Material oldM = r.material;

                    r.material = newM;
                    // Reading material after assigning the shared one gives this renderer its own
                    // instance, so the property changes below leave the shared asset untouched.
                    Material newM2 = r.material; // sheltering from material references
                    newMaterials.Add(newM2); // sheltering from material references

                    // The replaced material is destroyed only if it is not one of the stored
                    // originals, which must survive so they can be restored.
                    if (!originalMaterials.ContainsValue(oldM))
                    {
                        Destroy(oldM);
                    }

                    r.material.SetTexture(texName, tex);
                    if (saturation.ContainsKey(r))
                    {
                        r.material.SetFloat("_Saturation", saturation[r]);
                    }
                }
                // Runs every frame for each tracked renderer, pushing the current fade value into
                // the shader.
                r.material.SetFloat("_DitherStrength", madeInvisible[r].Value);
            }
        }

        // Destroyed renderers skip the restore but are still dropped from all three maps.
        foreach (Renderer r in toRemove)
        {

            if (r != null)
            {
                Material m = r.material;
                r.material = originalMaterials[r];
                // Only instances this component created are destroyed.
                if (newMaterials.Contains(m)) // sheltering from material references
                {
                    newMaterials.Remove(m);
                    Destroy(m);
                }
            }    
            madeInvisible.Remove(r);
            originalMaterials.Remove(r);
            if (saturation.ContainsKey(r))
            {
                saturation.Remove(r);
            }
        }
    }
}
