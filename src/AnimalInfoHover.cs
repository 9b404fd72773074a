/*
 * Shows a hover card for one animal: its name, whole years of age, gender, type description and a
 * value. Each frame it follows the mouse, or with a gamepad sits on the trade item box. It mirrors
 * itself when its test box would run past the right or top screen edge. Its content stays hidden
 * until the card has been up longer than the configured wait time, and Start and OnEnable both
 * reset it, so Animal must be set before it is enabled.
 */
using SocialSimulator;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class AnimalInfoHover : MonoBehaviour
{
    private void Start()
    {
        SetAttributes();
    }

    private void OnEnable()
    {
        SetAttributes();
    }

    void Update()
    {
        if (GameData.Instance != null)
        {
            if (GameInputManager.GamepadActive)
            {
                // With a gamepad the card only shows while the trade item box is active. Returning
                // early also stops the wait timer for that frame.
                if (!TradeItemBox.gameObject.activeInHierarchy)
                {
                    Child.SetActive(false);
                    return;
                }
                else
                {
                    transform.position = TradeItemBox.transform.position;
                    Child.SetActive(true);
                }
            }
            else
            {
                UnityEngine.Vector2 vector2 = Mouse.current.position.ReadValue();
                UnityEngine.Vector3 vector = new UnityEngine.Vector3(vector2.x, vector2.y, 0);
                UnityEngine.Vector3 worldPoint;
                // The mouse's screen point is projected onto the UI canvas plane through the UI
                // camera; if that fails, the card stays where it was.
                if (RectTransformUtility.ScreenPointToWorldPointInRectangle((GameData.Instance.UICanvas.transform as RectTransform), vector, GameData.Instance.UICamera, out worldPoint))
                {
                    transform.position = worldPoint;
                }
            }

            bool shouldFlip = false;
            bool shouldFlipY = false;
            // The test box's corners are converted to screen space, and their largest x and y are
            // compared with the screen size. Only the right and top edges are checked.
            TestBox.GetWorldCorners(_worldCorners);
            float max = 0f;
            float maxY = 0f;
            for (int i = 0; i < _worldCorners.Length; ++i)
            {
                float x = RectTransformUtility.WorldToScreenPoint(GameData.Instance.UICamera, _worldCorners[i]).x;
                if (x > max)
                {
                    max = x;
                }
                float y = RectTransformUtility.WorldToScreenPoint(GameData.Instance.UICamera, _worldCorners[i]).y;
                if (y > maxY)
                {
                    maxY = y;
                }
            }
            if (max > Screen.width)
            {
                shouldFlip = true;
            }
            if (maxY > Screen.height)
            {
                shouldFlipY = true;
            }

            // Scale is negated only when the wanted state differs from IsFlipped, so a flip holds
            // across frames instead of toggling each frame. SetAttributes resets the scale to 1,
            // so the flags start in step with it.
            if (shouldFlip != IsFlipped)
            {
                IsFlipped = shouldFlip;
                Flip.localScale = new Vector3(Flip.localScale.x * -1, Flip.localScale.y, 1);
                SecondFlip.localScale = new Vector3(SecondFlip.localScale.x * -1, SecondFlip.localScale.y, 1);
            }

            if (shouldFlipY != IsFlippedVert)
            {
                IsFlippedVert = shouldFlipY;
                Flip.localScale = new Vector3(Flip.localScale.x, Flip.localScale.y * -1, 1);
                SecondFlip.localScale = new Vector3(SecondFlip.localScale.x, SecondFlip.localScale.y * -1, 1);
            }
        }

        // Unscaled time lets the delay run even while the game's time scale is zero.
        WaitTime += Time.unscaledDeltaTime;

        if (WaitTime > GameData.Instance.ItemInfoWaitTime)
        {
            Child.SetActive(true);
        }
    }

    private void SetAttributes()
    {
        IsFlipped = false;
        IsFlippedVert = false;
        Flip.localScale = new UnityEngine.Vector3(1, 1, 1);
        SecondFlip.localScale = new UnityEngine.Vector3(1, 1, 1);
        WaitTime = 0;
        Child.SetActive(false);
        Title.text = Animal.DisplayFirstName;
        Years.text = (Animal.GetStat("Age") / FarmTime.TICKS_IN_YEAR).ToString();
        Gender.sprite = Animal.Gender == SocialSimulator.Data.Gender.FEMALE ? FemaleSymbol : MaleSymbol;
        // The first config entry with the animal's type supplies the description; with no match,
        // the previous text is left as it was.
        int index = -1;
        for (int i = 0; i < GameData.Instance.ConfigData.AnimalPrefabs.Items.Length; ++i)
        {
            if (GameData.Instance.ConfigData.AnimalPrefabs.Items[i].Type == Animal.Type)
            {
                index = i;
                break;
            }
        }
        if (index != -1)
        {
            Description.text = GameData.GetLocalizedAnimalString(GameData.Instance.ConfigData.AnimalPrefabs.Items[index].Description);
        }

        // An animal the player owns is valued at half its unscaled buy price; any other animal
        // shows its full buy price.
        Value.text = Animal.Owner == GameData.Instance.PlayerCharacter ? (Shop.UnscaledBuyPrice(new ItemOrAnimal(Animal)) / 2).ToString() : Shop.BuyPrice(new ItemOrAnimal(Animal)).ToString();
        // Calling Update here places and flips the card at once, before its first frame.
        Update();
    }

    public Character Animal;
    public TextMeshProUGUI Title;
    public TextMeshProUGUI Description;
    public TextMeshProUGUI Years;
    public TextMeshProUGUI Value;
    public Image Gender;
    public GameObject Child;
    public float WaitTime;
    public bool IsFlipped;
    public bool IsFlippedVert;
    public Transform Flip;
    public RectTransform SecondFlip;
    public RectTransform TestBox;
    public Sprite FemaleSymbol;
    public Sprite MaleSymbol;
    public TradeItemBox TradeItemBox;
    Vector3[] _worldCorners = new Vector3[4];
}
