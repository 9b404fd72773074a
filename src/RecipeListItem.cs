/*
 * Represents one cell of the recipe list. Start shows the product's sprite, tinted white with the
 * item name for a known recipe or black with no name for an unknown one, then wires the button.
 * Clicks go to ParentScreen.ClickRecipe. Pointer enter, or gamepad selection in Update, asks
 * GameData to show recipe details for known recipes, and pointer exit hides them. A sprite
 * obtained through an Addressables handle is kept in SpriteHandle and released in OnDestroy.
 */
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;

public class RecipeListItem : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public Recipe ThisRecipe;
    public Image ItemImage;
    public TextMeshProUGUI ItemName;
    public Button ThisButton;
    public CookingScreen2 ParentScreen;
    public bool KnownRecipe;
    public bool ShouldBeHovered = false;
    public bool ItemEnabled;
    public AsyncOperationHandle<Sprite>? SpriteHandle;
    public ColorBlock[] Colors;

    private void Start()
    {
        // When the recipe is null or its product id is missing from BaseItem.AllItemsById, nothing
        // is set up, not even the click listener.
        if (ThisRecipe != null && BaseItem.AllItemsById.ContainsKey(ThisRecipe.ProductId))
        {
            if (KnownRecipe)
            {
                var item = BaseItem.AllItemsById[ThisRecipe.ProductId];
                if (item.Values.ContainsKey("Image") && SpriteReferences.ValidPath(item.Values["Image"]))
                {
                    ItemImage.color = Color.white;
                    // Load returns either a direct sprite in Item1 or an Addressables handle in
                    // Item2. A handle whose status is Succeeded is kept for OnDestroy to release.
                    // Any other status is released at once, and the image keeps its current
                    // sprite.
                    var spriteResult = SpriteReferences.Load(item.Values["Image"]);
                    if (spriteResult != null)
                    {
                        if (spriteResult.Item2 != null)
                        {
                            if (spriteResult.Item2.Value.Status == AsyncOperationStatus.Succeeded)
                            {
                                ItemImage.sprite = spriteResult.Item2.Value.Result;
                                SpriteHandle = spriteResult.Item2.Value;
                            }
                            else
                            {
                                Addressables.Release(spriteResult.Item2.Value);
                            }
                        }
                        else
                        {
                            ItemImage.sprite = spriteResult.Item1;
                        }
                    }  
                }
                ItemName.text = item.GetDisplayName();
            }
            else
            {
                var item = BaseItem.AllItemsById[ThisRecipe.ProductId];
                if (item.Values.ContainsKey("Image") && SpriteReferences.ValidPath(item.Values["Image"]))
                {
                    // An unknown recipe gets the same sprite loading, but tinted black, and
                    // ItemName is left untouched.
                    ItemImage.color = Color.black;
                    var spriteResult = SpriteReferences.Load(item.Values["Image"]);
                    if (spriteResult != null)
                    {
                        if (spriteResult.Item2 != null)
                        {
                            if (spriteResult.Item2.Value.Status == AsyncOperationStatus.Succeeded)
                            {
                                ItemImage.sprite = spriteResult.Item2.Value.Result;
                                SpriteHandle = spriteResult.Item2.Value;
                            }
                            else
                            {
                                Addressables.Release(spriteResult.Item2.Value);
                            }
                        }
                        else
                        {
                            ItemImage.sprite = spriteResult.Item1;
                        }
                    }
                }
            }

            ThisButton.onClick.AddListener(OnClick);
        }
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnClick();
        }
    }
    
    public void OnClick()
    {
        ParentScreen.ClickRecipe(this);
    }

    private void Update()
    {
        if (GameInputManager.GamepadActive)
        {
            // This is re-sent every frame while the cell is the selected object, because gamepad
            // navigation raises no pointer enter.
            if (KnownRecipe && EventSystem.current.currentSelectedGameObject == gameObject)
            {
                GameData.Instance.ActivateRecipeInfoHover(ThisRecipe, this);
            }
        }
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        ShouldBeHovered = true;
        if (KnownRecipe)
        {
            GameData.Instance.ActivateRecipeInfoHover(ThisRecipe, this);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ShouldBeHovered = false;
        // The details are hidden for unknown recipes too, even though enter never showed them.
        GameData.Instance.DeactivateRecipeInfoHover();
    }

    private void OnDestroy()
    {
        if (SpriteHandle != null)
        {
            Addressables.Release(SpriteHandle.Value);
        }
    }
}
