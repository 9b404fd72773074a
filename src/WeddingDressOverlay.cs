/*
 * Lets the player pick between two wedding outfits shown on portraits of their own character, by
 * clicking a button or pressing interact on a gamepad while a portrait is selected. The pick
 * appears in Chosen, which stays -1 until then; Initialize resets it and shows the overlay.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WeddingDressOverlay : MonoBehaviour
{
    public Button LeftButton;
    public VillagerPortrait Left;

    public Button RightButton;
    public VillagerPortrait Right;

    public int Chosen = -1;

    private void Start()
    {
        LeftButton.onClick.AddListener(() => { Chosen = (int)Outfit.WEDDING_1; });
        RightButton.onClick.AddListener(() => { Chosen = (int)Outfit.WEDDING_2; });
    }

    void Update()
    {
        if (GameInputManager.GamepadActive)
        { 
            if (GameInputManager.InteractPressed)
            {
                // Compares against the portrait objects, not the buttons, so gamepad selection
                // must land on those objects.
                if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == Left.gameObject)
                {
                    Chosen = (int)Outfit.WEDDING_1;
                }
                if (UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject == Right.gameObject)
                {
                    Chosen = (int)Outfit.WEDDING_2;
                }
            }
        }
    }

    public void Initialize()
    {
        Left.Character = GameData.Instance.PlayerCharacter;
        Right.Character = GameData.Instance.PlayerCharacter;

        Left.Sprite.WeddingOverride = (int)Outfit.WEDDING_1;
        Right.Sprite.WeddingOverride = (int)Outfit.WEDDING_2;

        Chosen = -1;

        gameObject.SetActive(true);
    }
}
