/*
 * Shows a crafting blueprint tooltip that follows the mouse and lists each ingredient with the
 * amount held against the amount required. SetAttributes runs on Start and on each OnEnable. It
 * resets the delay, hides the content, positions the panel and fills one row per ingredient, up to
 * the number of slots. Update moves the panel to the mouse on the UI canvas and reveals Child once
 * WaitTime exceeds GameData.Instance.ItemInfoWaitTime. Blueprints with four or fewer ingredients
 * shrink both panels by a fixed height.
 */
using UnityEngine;
using SocialSimulator.Data;
using TMPro;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using System.Linq;

public class BlueprintInfoHover : MonoBehaviour
{
    public Blueprint Blueprint;

    public GameObject[] Children;
    public TradeItemBox[] IngredientBoxes;
    public TextMeshProUGUI[] IngredientNames;
    public TextMeshProUGUI[] IngredientQuantities;
    public TextMeshProUGUI Title;

    public Color NeedMoreTextColor = Color.red;
    public Color HaveEnoughTextColor = Color.black;

    public GameObject Child;
    public float WaitTime;

    public RectTransform HoverRect;
    public RectTransform IngredientsRect;
    
    private float _origHoverHeight;
    private float _origIngredientsHeight;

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
        if (Mouse.current != null && Mouse.current.position != null)
        {
            Vector2 mousePos = Mouse.current.position.ReadValue();
            var vPos = new Vector3(mousePos.x, mousePos.y, 0f);

            // Converts the screen point to a world point on the UI canvas plane through the UI
            // camera; if the conversion fails, the panel keeps its last position.
            if (GameData.Instance != null && RectTransformUtility.ScreenPointToWorldPointInRectangle(GameData.Instance.UICanvas.transform as RectTransform, vPos, GameData.Instance.UICamera, out Vector3 matrixWorldPos))
            {
                transform.position = matrixWorldPos;
            }
        }

        // Unscaled time keeps the delay running even while Time.timeScale is zero.
        WaitTime += Time.unscaledDeltaTime;
        if(WaitTime > GameData.Instance.ItemInfoWaitTime)
        {
            Child.SetActive(true);
        }
    }

    private void SetAttributes()
    {
        // Zero means the original heights have not been recorded yet. Capturing them only once
        // stops repeated shrinking from compounding across enables.
        if (_origHoverHeight == 0f)
        {
            _origHoverHeight = HoverRect.rect.size.y;
            _origIngredientsHeight = IngredientsRect.rect.size.y;
        }

        WaitTime = 0f;
        Child.SetActive(false);
        // Running Update here places the panel at the mouse before it is first drawn.
        Update();
        if(Blueprint != null)
        {
            Title.text = BaseItem.AllItemsById[Blueprint.ProductId].GetDisplayName();

            // Bounded by both the ingredient count and the slot count, so ingredients beyond the
            // last slot are not shown.
            for (int q = 0; q < Blueprint.IngredientIdAndAmounts.Count && q < IngredientBoxes.Length; q++)
            {
                BaseItem ingredient = BaseItem.AllItemsById[Blueprint.IngredientIdAndAmounts[q].Item1];
                // All matching inventory entries are counted. With stacks of 3 and 2, the
                // tooltip shows 5.
                var me = GameData.Instance.PlayerCharacter.Inventory.Where((item) => item.Key.BaseItem == ingredient).ToArray();

                Children[q].SetActive(true);
                IngredientBoxes[q].gameObject.SetActive(true);
                IngredientNames[q].gameObject.SetActive(true);
                IngredientNames[q].text = ingredient.GetDisplayName();
                IngredientBoxes[q].StaticItem = new StaticItem(ingredient);

                IngredientQuantities[q].text = $"{me.Sum((item) => item.Value)} / {Blueprint.IngredientIdAndAmounts[q].Item2}";

                // Needing 4 while holding 5 shows "5 / 4" in the have-enough color; holding 3
                // shows the need-more color.
                if (me.Sum((item) => item.Value) >= Blueprint.IngredientIdAndAmounts[q].Item2)
                {
                    IngredientBoxes[q].QuantityText.color = HaveEnoughTextColor;
                }
                else
                {
                    IngredientBoxes[q].QuantityText.color = NeedMoreTextColor;
                }
                // With no matching stack, the box is not clickable and its image is drawn at half
                // alpha.
                IngredientBoxes[q].ThisButton.interactable = me.Length > 0;
                IngredientBoxes[q].ItemImage.color = me.Length == 0 ? new Color(1f, 1f, 1f, 0.5f) : Color.white;
                IngredientBoxes[q].Update();
            }

            // Hide the unused ones
            for (int q = Blueprint.IngredientIdAndAmounts.Count; q < IngredientBoxes.Length; q++)
            {
                Children[q].SetActive(false);
                IngredientBoxes[q].gameObject.SetActive(false);
                IngredientNames[q].gameObject.SetActive(false);
            }
        }

        if (Blueprint != null)
        {
		    // With an original height of 400, a blueprint with three ingredients sets the height
		    // to 300, while one with five keeps 400.
		    HoverRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Blueprint.IngredientIdAndAmounts.Count <= 4 ? _origHoverHeight - _sizeDelta : _origHoverHeight);
		    IngredientsRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Blueprint.IngredientIdAndAmounts.Count <= 4 ? _origIngredientsHeight - _sizeDelta : _origIngredientsHeight);
        }
    }

	/// <summary>
	/// The height removed from both panels for short ingredient lists.
	/// </summary>
	float _sizeDelta = 100;
}
