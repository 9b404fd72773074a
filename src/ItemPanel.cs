/*
 * Holds the text and image references that make up a single item panel's display.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SocialSimulator.Data;

public class ItemPanel : MonoBehaviour
{
  public TextMeshProUGUI AmountText;
  public Image BackImage;
  public Image Image;
  public Image FrontImage;
  public TextMeshProUGUI ItemText;
  public Image BackplateImage;
}
