/*
 * Letterbox bars are sized by SetScalar, and text is shown only while the bars are at least 0.95
 * open. A hold-to-fill mask reveals FrontText, and the text hides after HideTime without input.
 * UICamera post-processing is off while the text shows and back on when it hides.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;
using TMPro;

public class Letterbox : MonoBehaviour
{

  public float HideTime = 2;
  public float FillTime = 2;
  public Transform TopBar;
  public Transform BottomBar;
  public TextMeshProUGUI BackText;
  public TextMeshProUGUI FrontText;
  public Transform Mask;
  public bool TextVisible;
  public Camera UICamera;

  private float TimeToHide;
  private float TimeToFill;

  public void SetScalar(float scalar)
  {
    TopBar.localScale = new Vector3(1, scalar, 1);
    BottomBar.localScale = new Vector3(1, scalar, 1);
    if (scalar < 0.95f)
    {
      HideText();
    }
  }

  public void SetTextVisible()
  {
    if (TopBar.localScale.y >= 0.95f)
    {
      TimeToHide = 0;
      TextVisible = true;
      BackText.gameObject.SetActive(true);
      ClearFill(true);
      if (UICamera)
      {
        UICamera.GetUniversalAdditionalCameraData().renderPostProcessing = false;
      }
    }
  }

  public void HideText()
  {
    TimeToHide = 0;
    TimeToFill = 0;
    BackText.gameObject.SetActive(false);
    TextVisible = false;
    if (UICamera)
    {
      UICamera.GetUniversalAdditionalCameraData().renderPostProcessing = true;
    }
  }

  public void SetFill()
  {
    FrontText.transform.SetParent(null);
    // FrontText is detached while the mask is scaled, then given the inverse X scale so its width
    // holds; for example, with FillTime 2 and TimeToFill 1, the mask is 0.5 wide and the text is
    // scaled 2.
    Mask.localScale = new Vector3(Mathf.Min(1, TimeToFill / FillTime), 1, 1);
    FrontText.transform.SetParent(Mask);
    if (TimeToFill > 0)
    {
      FrontText.transform.localScale = new Vector3(FillTime / TimeToFill, 1, 1);
    }
    else
    {
      FrontText.transform.localScale = Vector3.one;
    }
    FrontText.rectTransform.anchoredPosition = Vector3.zero;
  }

  public bool Fill()
  {
    TimeToHide = 0;
    TimeToFill += Time.unscaledDeltaTime;
    SetFill();
    // Returns true once the held time reaches FillTime, and resets the hide countdown on every
    // call.
    return TimeToFill / FillTime >= 1;
  }

  public void ClearFill(bool input)
  {
    TimeToFill = 0;
    SetFill();
    if (!input)
    {
      // Only ClearFill(false) counts toward hiding, and it uses scaled time, unlike Fill.
      TimeToHide += Time.deltaTime;
      if (TimeToHide >= HideTime)
      {
        HideText();
      }
    }
  }

}
