/*
 * Mirrors a character sideways by negating the x scale of pivot, or of this object when no pivot
 * is set, and records the facing in flip. The flipFlop and resetOnFlipFlop pair turns a held bool
 * into one toggle per rising edge. The class also chooses a step sound variant from the active
 * scene's info tags and passes lamp release on to a linked WalkingScript.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;
using ScriptableObjects;

public class CharacterScale : MonoBehaviour
{
    public bool flipFlop;
    public bool flip = false;
    public bool resetOnFlipFlop;
    public LocationSoundEffect CurrentEffect;
    public GameObject pivot;
    public WalkingScript WalkingScript;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // The latch makes the toggle run once on the frame flipFlop turns true, and the next check
        // re-arms it when flipFlop turns false.
        if (flipFlop && !resetOnFlipFlop)
        {
            resetOnFlipFlop = true;

            if (!flip)
            {
                LookRight();
            }
            else
            {
                LookLeft();
            }
        }

        if (!flipFlop && resetOnFlipFlop)
        {
            resetOnFlipFlop = false;
        }
    }

    /// <summary>
    /// Each call negates x once more, so a localScale x of 2 becomes -2 and then 2 again.
    /// </summary>
    public void Flip()
    {
        if (!flip)
        {
            LookRight();
        }
        else
        {
            LookLeft();
        }
    }

    /// <summary>
    /// LookRight and LookLeft both negate the current x scale rather than assigning a sign, so the
    /// on-screen facing depends on alternating calls, and the two methods differ only in the flip
    /// value they store.
    /// </summary>
    public void LookRight()
    {
        Vector3 vec = (pivot ? pivot : this.gameObject).transform.localScale;
        vec.Scale(new Vector3(-1f, 1f, 1f));
        (pivot ? pivot : this.gameObject).transform.localScale = vec;
        flip = true;
    }

    public void LookLeft()
    {
        Vector3 vec = (pivot ? pivot : this.gameObject).transform.localScale;
        vec.Scale(new Vector3(-1f, 1f, 1f));
        (pivot ? pivot : this.gameObject).transform.localScale = vec;
        flip = false;
    }

    /// <summary>
    /// This is a linear exact string match, and it reads array.Length, so the array must be
    /// non-null.
    /// </summary>
    private bool Contains(string[] array, string tag)
    {
        for (int i = 0; i < array.Length; ++i)
        {
            if (array[i] == tag)
                return true;
        }

        return false;
    }

    public void ReleaseLamp()
    {
        // If no WalkingScript is assigned, the call does nothing.
        if (this.WalkingScript)
        {
            this.WalkingScript.ReleaseLamp();
        }
    }
    
    /// <summary>
    /// The chosen effect is stored in CurrentEffect rather than played, and only STEP is refined.
    /// The checks run in order: the Limbo scene below y 0.3 gives water, then the Inside tag, then
    /// the Outside tag. Missing data logs a warning and keeps plain STEP. For example, a scene
    /// tagged both Inside and Outside gets STEP_INSIDE.
    /// </summary>
    public void PlaySoundEffect(LocationSoundEffect effect)
    {
        if (effect == LocationSoundEffect.STEP)
        {
            if (GameData.Instance)
            {
                string sceneName = SceneManager.GetActiveScene().name;
                if (GameData.Instance && GameData.Instance.SceneInfos != null &&
                    GameData.Instance.GetSceneInfos(sceneName) != null)
                {
                    SceneInfo sceneInfo = GameData.Instance.GetSceneInfos(sceneName);
                    if (sceneName == "Section_08_Limbo" && transform.position.y < 0.3f)
                    {
                        CurrentEffect = LocationSoundEffect.STEP_WATER;
                        return;
                    }

                    if (Contains(sceneInfo.Tags, "Inside"))
                    {
                        CurrentEffect = LocationSoundEffect.STEP_INSIDE;
                        return;
                    }
                    if (Contains(sceneInfo.Tags, "Outside"))
                    {
                        CurrentEffect = LocationSoundEffect.STEP_OUTSIDE;
                        return;
                    }

                    Debug.LogWarning(
                        "Cannot determine step sound type: scene info does not have inside or outside tag");
                    CurrentEffect = effect;
                    return;
                }

                Debug.LogWarning("Cannot determine step sound type: scene does not have info");
                CurrentEffect = effect;
                return;
            }

            Debug.LogWarning("Cannot determine step sound type: gameData instance not initialized");
            CurrentEffect = effect;
            return;
        }

        CurrentEffect = effect;
    }
}
