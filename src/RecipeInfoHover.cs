/*
 * A tooltip that lists a recipe's ingredients with how many of each the player holds.
 * SetAttributes runs on Start and on each OnEnable; it resets the delay, hides Child and fills the
 * ingredient boxes. Update then places the tooltip and decides when Child shows.
 */
using System.Linq;
using SocialSimulator;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class RecipeInfoHover : MonoBehaviour
{
    public RecipeListItem Item;
    public Recipe Recipe;

    public TradeItemBox[] IngredientBoxes;
    public TextMeshProUGUI[] IngredientNames;

    public TextMeshProUGUI Title;
    public GameObject Child;

    public float WaitTime;

    public Vector3 HoverOffset;

    void Start()
    {
        SetAttributes();
    }

    void OnEnable()
    {
        SetAttributes();
    }

    void Update()
    {

        // With a gamepad, the tooltip sits at HoverOffset from the selected list item and appears
        // at once. When Item is not the selected object, it asks GameData to deactivate it.
        if (GameInputManager.GamepadActive)
        {
            if (Item != null && Item.gameObject == EventSystem.current.currentSelectedGameObject)
            {
                Child.SetActive(true);
                transform.position = Item.transform.position + HoverOffset;
            }
            else if (GameData.Instance)
            {
                GameData.Instance.DeactivateRecipeInfoHover();
            }
        }
        else
        {
            Vector2 screenPosition = Mouse.current.position.ReadValue();
            Vector3 vec = new Vector3(screenPosition.x, screenPosition.y, 0);

            if (GameData.Instance != null)
            {
                // The mouse position is converted to a world point on the UI canvas plane, so the
                // tooltip follows the cursor.
                if (RectTransformUtility.ScreenPointToWorldPointInRectangle(GameData.Instance.UICanvas.transform as RectTransform, vec, GameData.Instance.UICamera, out var result))
                {
                    transform.position = result;
                }
            }
            // Unscaled time keeps the delay running even while the game's time scale is 0.
            WaitTime += Time.unscaledDeltaTime;
            if (WaitTime > GameData.Instance.ItemInfoWaitTime)
            {
                Child.SetActive(true);
            }
        }
    }

    public void SetAttributes()
    {
        WaitTime = 0;
        Child.SetActive(false);
        // Calling Update here positions the tooltip before the first frame it is shown.
        Update();
        if (Recipe != null)
        {
            Title.text = Recipe.Name;

            // Only as many ingredients as there are boxes are shown, and IngredientNames must be
            // at least as long as IngredientBoxes.
            for (int i = 0; i < Recipe.IngredientIds.Count && i < IngredientBoxes.Length; ++i)
            {
                var ingredient = BaseItem.AllItemsById[Recipe.IngredientIds[i]];
                // All matching inventory stacks are counted for the quantity shown.
                var items = GameData.Instance.PlayerCharacter.Inventory.Where(item => item.Key.BaseItem == ingredient).ToArray();

                IngredientBoxes[i].gameObject.SetActive(true);

                IngredientNames[i].gameObject.SetActive(true);
                IngredientNames[i].text = ingredient.GetDisplayName();

                IngredientBoxes[i].StaticItem = new StaticItem(ingredient);
                // When the player holds none of an ingredient, the quantity is blank, the box's
                // button is disabled and its image is drawn at half alpha.
                IngredientBoxes[i].QuantityText.text = items.Length > 0 ? items.Sum(item => item.Value).ToString() : string.Empty;
                IngredientBoxes[i].ThisButton.interactable = items.Length > 0;
                IngredientBoxes[i].ItemImage.color = items.Length > 0 ? Color.white : new Color(1, 1, 1, 0.5f);
                IngredientBoxes[i].Update();
            }
            for (int i = Recipe.IngredientIds.Count; i < IngredientBoxes.Length; ++i)
            {
                IngredientBoxes[i].gameObject.SetActive(false);
                IngredientNames[i].gameObject.SetActive(false);
            }
        }
    }
}
