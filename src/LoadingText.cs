/*
 * Shows "Loading" with animated dots while the fade image is at least 0.9 opaque. The text waits
 * ShowWhenFaded seconds unless MainFade is set or the player is sleeping. It stays hidden while
 * any listed dialog is open or a cutscene plays in one of three named scenes. UICamera
 * post-processing is turned off while the text is visible and restored when it hides.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Rendering.Universal;

public class LoadingText : MonoBehaviour
{

  public float BetweenDots = .25f;
  public float ShowWhenFaded = 1.5f;
  public Image CurrentFadeout;
  public TextMeshProUGUI Text;
  public bool MainFade;
  public Camera UICamera;

  private float _currentTime;
  private int _currentDots;
  private float _timeSinceFade;

  private void Start()
  {
  }

  private void Update()
  {
    if (GameData.Instance)
    {
      // These dialogs and cutscenes hide the text and reset the fade timer, so the full delay
      // starts over once they close.
      if (GameData.Instance.SkillUpDialog.gameObject.activeInHierarchy || GameData.Instance.SkillUpDialog.MightReload || GameData.Instance.BabyDialog.gameObject.activeInHierarchy || GameData.Instance.BirthDialog.gameObject.activeInHierarchy || GameData.Instance.DeathDialog.gameObject.activeInHierarchy || GameData.Instance.WeddingDressOverlay.gameObject.activeInHierarchy || GameData.Instance.MoveInDialog.gameObject.activeInHierarchy || (GameData.Instance.CutsceneMode != CutsceneMode.NONE && GameData.Instance._atlas != null && GameData.Instance._atlas.CurrentScene != null && (GameData.Instance._atlas.CurrentScene.Equals("Intro_Storm") || GameData.Instance._atlas.CurrentScene.Equals("Section_07_Lighthouse_Bedroom") || GameData.Instance._atlas.CurrentScene.Equals("Section_08_Limbo"))))
      {
        // Post-processing is restored only if the text was visible, matching the point where it
        // was turned off.
        if (Text.gameObject.activeInHierarchy && UICamera)
        {
          UICamera.GetUniversalAdditionalCameraData().renderPostProcessing = true;
        }
        Text.gameObject.SetActive(false);
        _timeSinceFade = 0;
        return;
      }
    }

    if (CurrentFadeout.color.a >= .9f)
    {
      if (!Text.gameObject.activeInHierarchy)
      {
        _timeSinceFade += Time.unscaledDeltaTime;
        // For example, with ShowWhenFaded at 1.5, the text appears on the first frame after 1.5
        // seconds of unscaled time at full fade.
        if (MainFade || ShowWhenFaded < _timeSinceFade || (GameData.Instance && GameData.Instance.Sleeping))
        {
          if (UICamera)
          {
            UICamera.GetUniversalAdditionalCameraData().renderPostProcessing = false;
          }
          Text.text = $"{GameData.GetLocalizedUIString("Loading")}...";
          Text.gameObject.SetActive(true);
          // Starts with all three dots visible.
          Text.maxVisibleCharacters = Text.text.Length;
          _currentDots = 3;
          _currentTime = 0;
        }
      }
      else
      {
        _currentTime += Time.unscaledDeltaTime;
        if (_currentTime >= BetweenDots)
        {
          _currentTime = 0;
          // The dot count cycles 3, 0, 1, 2, 3. The text is rebuilt each step, so a locale change
          // shows up, and trailing dots are hidden through maxVisibleCharacters; for example, a
          // 10-character string with one dot shows 8 characters.
          _currentDots++;
          _currentDots %= 4;
          Text.text = $"{GameData.GetLocalizedUIString("Loading")}...";
          Text.maxVisibleCharacters = (Text.text.Length - 3) + _currentDots;
        }
      }
    }
    else
    {
      if (Text.gameObject.activeInHierarchy && UICamera)
      {
        UICamera.GetUniversalAdditionalCameraData().renderPostProcessing = true;
      }
      Text.gameObject.SetActive(false);
      _timeSinceFade = 0;
    }
  }
}
