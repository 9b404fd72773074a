/*
 * Decides each frame whether a pillar counts as fixed and switches its scene pieces between a
 * broken and a fixed look. Every PillarFragmentTest entry must match the CutscenePlayed flag of
 * its entry in GameData's pillar list. With AllFixed set, the global PlayedCutscene flag must also
 * be true. SetActiveState then toggles objects, emitters, materials and sprites, but only on its
 * first call or when the result changes. Start calls Update directly, so the state is applied at
 * startup instead of waiting for the first Update.
 */
using System;
using UnityEngine;

[Serializable]
public class PillarFragmentTest
{
    public int Index;
    /// <summary>
    /// Expected value of that entry's CutscenePlayed; false makes the test require that the
    /// cutscene has not been played.
    /// </summary>
    public bool Active;
}

[Serializable]
public class PillarMaterialChange
{
    public Renderer Renderer;
    public Material Broken;
    public Material Fixed;
}

[Serializable]
public class PillarSpriteChange
{
    public SpriteRenderer Renderer;
    public Sprite Broken;
    public Sprite Fixed;
}

public class PillarActivate : MonoBehaviour
{
    public PillarFragmentTest[] PillarFragmentTest;
    public GameObject[] ToActivate;
    public GameObject[] ToDeactivate;
    public ParticleSystem[] ToEnableEmmiters;
    public PillarMaterialChange[] MaterialChanges;
    public PillarSpriteChange[] SpriteChanges;
    public bool AllFixed;

    /// <summary>
    /// _once forces the first SetActiveState call to apply, even when its value equals _oldState's
    /// default of false.
    /// </summary>
    private bool _once;
    private bool _oldState;

    void Start()
    {
        Update();
    }

    void Update()
    {
        if (GameData.Instance != null)
        {
            bool testStateTo = true;

            foreach (PillarFragmentTest pft in PillarFragmentTest)
            {
                if (GameData.Instance.PillarsData.All[pft.Index].CutscenePlayed != pft.Active)
                {
                    testStateTo = false;
                    break;
                }
            }

            // An empty PillarFragmentTest array passes on its own, so with AllFixed the result
            // then depends only on PlayedCutscene.
            if (testStateTo && AllFixed)
                testStateTo = GameData.Instance.PillarsData.PlayedCutscene;

            SetActiveState(testStateTo);
        }
    }

    private void SetActiveState(bool setActive)
    {
        if (!_once || _oldState != setActive)
        {
            _once = true;
            _oldState = setActive;
            
            foreach (GameObject obj in ToActivate)
            {
                obj.SetActive(setActive);
            }
            
            foreach (GameObject obj in ToDeactivate)
            {
                obj.SetActive(!setActive);
            }

            if (ToEnableEmmiters != null)
            {
                foreach (ParticleSystem ps in ToEnableEmmiters)
                {
                    if (setActive)
                        ps.Play();
                    else
                        ps.Stop();
                }
            }

            foreach (PillarMaterialChange materialChange in MaterialChanges)
            {
                if (!setActive)
                    materialChange.Renderer.material = materialChange.Broken;
                else
                    materialChange.Renderer.material = materialChange.Fixed;
            }

            foreach (PillarSpriteChange spriteChange in SpriteChanges)
            {
                if (!setActive)
                    spriteChange.Renderer.sprite = spriteChange.Broken;
                else
                    spriteChange.Renderer.sprite = spriteChange.Fixed;
            }
        }
    }
}
