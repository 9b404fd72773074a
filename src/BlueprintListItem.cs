/*
 * Shows one blueprint as a list entry in a crafting screen: on start it looks up the blueprint's
 * product item, tints the entry white when the blueprint is known or black when it is not, and
 * loads the item's image. Clicks and pointer hovers are passed on to the parent screen and to
 * GameData's blueprint info hover. Any sprite handle kept during loading is released when the
 * entry is destroyed.
 */
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BlueprintListItem : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    public Blueprint ThisBlueprint;
    public Image ItemImage;
    public TextMeshProUGUI ItemName;
    public Button ThisButton;

    public CraftingScreen ParentScreen;

    /// <summary>
    /// Decides both the tint used in Start and whether hovering shows the info popup, so it must be
    /// set before Start runs.
    /// </summary>
    public bool KnownBlueprint = false;

    void Start()
    {
        // Nothing is loaded unless the blueprint's ProductId is in BaseItem.AllItemsById; the
        // click listener is still added below.
        if (ThisBlueprint != null && BaseItem.AllItemsById.ContainsKey(ThisBlueprint.ProductId))
        {
            // Both branches load the same image and differ only in the tint applied to ItemImage.
            if (KnownBlueprint)
            {
                BaseItem theItem = BaseItem.AllItemsById[ThisBlueprint.ProductId];
                if (theItem.Values.ContainsKey("Image") && SpriteReferences.ValidPath(theItem.Values["Image"]))
                {
                    ItemImage.color = Color.white;
                    var result = SpriteReferences.Load(theItem.Values["Image"]);
                    if (result != null)
                    {
                        // A non-null Item2 means the sprite came through an Addressables handle,
                        // which must either be kept for release or released now; otherwise Item1
                        // is used directly.
                        if (result.Item2 != null)
                        {
                            var handle = result.Item2.Value;
                            if (handle.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
                            {
                                ItemImage.sprite = handle.Result;
                                // Keeping the handle lets OnDestroy release it; a failed handle is
                                // released at once instead.
                                SpriteHandle = handle;
                            }
                            else
                                UnityEngine.AddressableAssets.Addressables.Release(result.Item2.Value);
                        }
                        else
                            ItemImage.sprite = result.Item1;
                    }
                }
            }
            else
            {
                BaseItem theItem = BaseItem.AllItemsById[ThisBlueprint.ProductId];
                if (theItem.Values.ContainsKey("Image") && SpriteReferences.ValidPath(theItem.Values["Image"]))
                {
                    ItemImage.color = Color.black;
                    var result = SpriteReferences.Load(theItem.Values["Image"]);
                    if (result != null)
                    {
                        if (result.Item2 != null)
                        {
                            var handle = result.Item2.Value;
                            if (handle.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
                            {
                                ItemImage.sprite = handle.Result;
                                SpriteHandle = handle;
                            }
                            else
                                UnityEngine.AddressableAssets.Addressables.Release(result.Item2.Value);
                        }
                        else
                            ItemImage.sprite = result.Item1;
                    }
                }
            }
        }

        // The button route and OnPointerClick below both lead to OnClick, so either input path
        // reaches ParentScreen.ClickBlueprint.
        ThisButton.onClick.AddListener(() => { OnClick(); });
    }

    public virtual void OnPointerClick(PointerEventData eventData)
    {
        // Only the left mouse button counts; right and middle clicks are ignored.
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnClick();
        }
    }

    public void OnClick()
    {
        ParentScreen.ClickBlueprint(this);
    }

    void Update()
    {
    }

    public bool ShouldBeHovered;
    public void OnPointerEnter(PointerEventData eventData)
    {
        ShouldBeHovered = true;

        // Unknown blueprints get no info popup, yet leaving the entry still calls
        // DeactivateBlueprintInfoHover in every case.
        if (KnownBlueprint)
        {
            GameData.Instance.ActivateBlueprintInfoHover(ThisBlueprint);
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        ShouldBeHovered = false;
        GameData.Instance.DeactivateBlueprintInfoHover();
    }

    /// <summary>
    /// Stays null unless Start stored a successfully loaded Addressables handle; OnDestroy releases
    /// it only when set.
    /// </summary>
    public System.Nullable<UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<UnityEngine.Sprite>> SpriteHandle = null;
    void OnDestroy()
    {
        if (SpriteHandle != null)
            UnityEngine.AddressableAssets.Addressables.Release(SpriteHandle.Value);
    }
}
