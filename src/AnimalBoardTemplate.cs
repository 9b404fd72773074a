/*
 * Holds the references of one animal's panel on the animal board. AnimalBoard.Initialize sets its
 * texts, icons and bar widths, and picks from each sprite pair by gender or house type.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class AnimalBoardTemplate : MonoBehaviour
{
    public TMP_InputField2 Name;
    public TextMeshProUGUI Age;
    public TextMeshProUGUI Price;
    public Button Move;
    public Button Rename;
    public Image Pregnant;
    public Image Gender;
    public RectTransform Health;
    public RectTransform Food;
    public Image AnimalBackground;
    public RectTransform AnimalContainer;
    public Sprite FemaleSymbol;
    public Sprite MaleSymbol;
    public Sprite NotBirdBackground;
    public Sprite BirdBackground;
}
