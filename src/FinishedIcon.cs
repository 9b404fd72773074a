using SocialSimulator.Data;
using System;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// Controls a bobbing object to indicate that a quest is finished
/// </summary>
public class FinishedIcon : MonoBehaviour
{
    /// <summary>
    /// Reference to the interactable to retrieve the entity data
    /// </summary>
    public InteractableData Data;
    /// <summary>
    /// Reference to the target to bob on and off
    /// </summary>
    public GameObject Child;
    /// <summary>
    /// Reference to the sprite of the item to show the transaction
    /// </summary>
    public SpriteRenderer ItemSprite;
    /// <summary>
    /// For an entity, generic key reference to the status flag that indicates that task is complete
    /// </summary>
    public string StatusCompleted;
    /// <summary>
    /// For an entity, generic key reference for the item to show in the transaction
    /// </summary>
    public string StatusItem;
    /// <summary>
    /// Whether the task complete status flag must equal the completed value to show the finished animation
    /// </summary>
    public bool ValueComplete;
    /// <summary>
    /// When compare value completed, the value that must be set when complete
    /// </summary>
    public long CompletedValue;
    /// <summary>
    /// The handle to a sprite for an item
    /// </summary>
    private AsyncOperationHandle<Sprite>? _spriteHandle;
    /// <summary>
    /// The period of the floating transaction
    /// </summary>
    public float Period = 5.0f;
    /// <summary>
    /// The amplitude of the floating transaction
    /// </summary>
    public float Amplitude = 1.0f;

    // Start is called before the first frame update
    void Start()
    {
        if(Data == null)
        {
            Data = GetComponentInParent<InteractableData>();
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Data != null && Data.Entity != null && Data.Entity.EntityState != null && GameData.Instance != null)
        {
            Child.SetActive(true);
            // During a cutscene, done is forced to 0, which hides the icon.
            var done = GameData.Instance.CutsceneMode == CutsceneMode.NONE && Data.Entity.EntityState.Status.ContainsKey(StatusCompleted) ? Data.Entity.EntityState.Status[StatusCompleted] : 0;
            var showingTransaction = done != 0;
            // Normally any non-zero flag shows the icon; with ValueComplete set, only an exact
            // match with CompletedValue does.
            if (ValueComplete)
            {
                showingTransaction = done == CompletedValue;
            }
            if (!showingTransaction)
            {
                Child.SetActive(false);
            }
            else
            {
                Child.SetActive(true);
                if (!String.IsNullOrWhiteSpace(StatusItem))
                {
                    var item = Data.Entity.EntityState.Status.ContainsKey(StatusItem) ? Data.Entity.EntityState.Status[StatusItem] : 0;
                    var baseItem = BaseItem.AllItemsById.ContainsKey(item) ? BaseItem.AllItemsById[item] : null;
                    // This assumes every base item has an "Image" value.
                    if (baseItem != null && GameData.Instance && SpriteReferences.ValidPath(baseItem.Values["Image"]))
                    {
                        var spriteResult = SpriteReferences.Load(baseItem.Values["Image"]);
                        if (spriteResult != null)
                        {
                            if (spriteResult.Item2 == null)
                            {
                                ItemSprite.sprite = spriteResult.Item1;
                            }
                            else
                            {
                                if (spriteResult.Item2.Value.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
                                {
                                    ItemSprite.sprite = spriteResult.Item2.Value.Result;
                                    if (_spriteHandle != null)
                                    {
                                        Addressables.Release(_spriteHandle.Value);
                                    }
                                    // Only the latest successful handle is kept, and the previous
                                    // one is released.
                                    _spriteHandle = spriteResult.Item2;
                                }
                                else
                                {
                                    Addressables.Release(spriteResult.Item2.Value);
                                }
                            }
                        }
                    }
                }
            }
            Child.transform.localPosition = Vector3.up * (Mathf.Sin(Time.time * 2 * (float)Math.PI / Period) * Amplitude);
            // World rotation is reset so the icon stays upright whatever its parent's orientation.
            Child.transform.rotation = Quaternion.identity;
            // The z scale is kept negative in world space; the local z sign is flipped whenever
            // the world scale turns positive.
            if (Child.transform.lossyScale.z > 0.0f)
            {
                Child.transform.localScale = new Vector3(Child.transform.localScale.x, Child.transform.localScale.y, -Child.transform.localScale.z);
            }
        }
        else
        {
            Child.SetActive(false);
        }
    }

    private void OnDestroy()
    {
        if (_spriteHandle != null)
        {
            Addressables.Release(_spriteHandle.Value);
        }
    }
}
