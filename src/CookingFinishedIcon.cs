/*
 * Drives a bobbing bubble above an interactable entity and picks what to show each frame from the
 * entity's base Id. For base Id 35 it shows a configured bake-off storage icon. For base Id 33 it
 * shows or hides the bubble from grange state and inventory totals. For any other entity with an
 * inventory slot keyed 0, it shows that slot's first item, loads its sprite and plays a success or
 * fail sound once. This component owns the held Addressables sprite handle, which is replaced on
 * each successful load and released in OnDestroy, and the wasActive flag marks hidden-to-shown
 * transitions so the sound check runs only on them.
 */
using SocialSimulator.Data;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// Controls the finished animation for finished cooking or baking
/// </summary>
public class CookingFinishedIcon : MonoBehaviour
{
    /// <summary>
    /// Generic reference to the interactable to grab the entity data status
    /// </summary>
    public InteractableData Data;
    /// <summary>
    /// Generic reference to the bobbing object
    /// </summary>
    public GameObject Child;
    /// <summary>
    /// Generic reference to the item sprite
    /// </summary>
    public SpriteRenderer ItemSprite;
    /// <summary>
    /// Generic reference to the backplate of the item sprite
    /// </summary>
    public SpriteRenderer Backplate;
    /// <summary>
    /// the stored sprite handle to verify when removing the handle 
    /// </summary>
    private AsyncOperationHandle<Sprite>? _spriteHandle;
    /// <summary>
    /// The last item we displayed 
    /// </summary>
    private BaseItem _oldItem;
    /// <summary>
    /// Wether the bubble was showing or not last time
    /// </summary>
    private bool wasActive;
    /// <summary>
    /// the period for the bobbing up and down
    /// </summary>
    public float Period = 5.0f;
    /// <summary>
    /// The amplitude for the bobbing up and down
    /// </summary>
    public float Amplitude = 1.0f;

    // Start is called before the first frame update
    void Start()
    {
       
    }

    // Update is called once per frame
    void Update()
    {
        // Each branch ends with return, so only one of the three cases runs per frame, and the
        // null checks on Data and its entity guard every branch.
        if(Data && Data.Entity != null && Data.Entity.EntityState != null && Data.Entity.EntityState.Base.Id == 35)
        {
            if(GameData.Instance.BakeOffData != null && GameData.Instance.BakeOffData.Running)
            {
                var index = -1;
                // Linear search for the config storage entry whose EntityId matches this
                // interactable; index stays -1 when none matches, which hides the bubble.
                for(int i = 0; i < GameData.Instance.ConfigData.BakeOffInfo.Storage.Length; i++)
                {
                    if (Data.EntityId == GameData.Instance.ConfigData.BakeOffInfo.Storage[i].EntityId)
                    {
                        index = i;
                        break;
                    }
                }
                if (index != -1)
                {
                    Child.SetActive(true);
                    ItemSprite.sprite = GameData.Instance.ConfigData.BakeOffInfo.Storage[index].Icon;
                }
                else
                {
                    Child.SetActive(false);
                }
            }
            else
            {
                Child.SetActive(false);
            }
            // The vertical bob offset is Sin(2π·t/Period)·Amplitude; with Period 5 and Amplitude
            // 1, at t = 1.25 s the offset is sin(π/2) = 1, its peak.
            Child.transform.localPosition = Vector3.up * (Mathf.Sin(Time.time * 2 * (float)Math.PI / Period) * Amplitude);
            return;
        }
        else if(Data && Data.Entity != null && Data.Entity.EntityState != null && Data.Entity.EntityState.Base.Id == 33)
        {
            if(GameData.Instance.FallFestivalData != null && GameData.Instance.FallFestivalData.GrangeAccepted)
            {
                // The bubble can show only while the time of day is at or before the configured
                // grange setup end, or at any time once GrangeReward is set.
                if(GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay() <= GameData.Instance.ConfigData.FallFestivalInfo.GrangeSetupTimeEnd || GameData.Instance.FallFestivalData.GrangeReward)
                {
                    var reward = GameData.Instance.FallFestivalData.GrangeReward;
                    if (Data.Entity.EntityState.Inventory.Count > 0)
                    {
                        // Sums the quantities (Item2) of every stack in every inventory slot, so a
                        // slot that exists but holds only zero-quantity stacks still counts as
                        // empty.
                        var total = 0;
                        foreach (var pair in Data.Entity.EntityState.Inventory)
                        {
                            foreach (var items in pair.Value)
                            {
                                total += items.Item2;
                            }
                        }
                        // With reward false the bubble shows only when the total is zero, and with
                        // reward true only when it is positive; for example, total 3 with reward
                        // false hides it.
                        if(total > 0)
                        {
                            Child.SetActive(reward);
                        }
                        else
                        {
                            Child.SetActive(!reward);
                        }
                    }
                    else
                    {
                        Child.SetActive(!reward);
                    }
                }
                else
                {
                    Child.SetActive(false);
                }
            }
            else
            {
                Child.SetActive(false);
            }
            Child.transform.localPosition = Vector3.up * (Mathf.Sin(Time.time * 2 * (float)Math.PI / Period) * Amplitude);
            return;
        }
        else if (Data && Data.Entity != null && Data.Entity.EntityState != null && Data.Entity.EntityState.Inventory != null && Data.Entity.EntityState.Inventory.ContainsKey(0))
        {
            // Base Id 34 shows only while bake-off data is absent or running; every other Id
            // passes this check.
            if(Data.Entity.EntityState.Base.Id != 34 || GameData.Instance.BakeOffData == null || GameData.Instance.BakeOffData.Running)
            {
                Child.SetActive(true);
                // Takes the first stack of inventory slot 0, which the branch condition guarantees
                // exists as a key.
                var item = Data.Entity.EntityState.Inventory[0][0].Item1.BaseItem;
                // The sprite is loaded only when the item differs from the one shown last frame,
                // so an unchanged item does not trigger a repeated load.
                if(item != _oldItem && item.Values.ContainsKey("Image") && GameData.Instance && SpriteReferences.ValidPath(item.Values["Image"]))
                {
                    var spriteResult = SpriteReferences.Load(item.Values["Image"]);
                    if (spriteResult != null)
                    {
                        // A null handle means the sprite came back directly and needs no release.
                        if (spriteResult.Item2 == null)
                        {
                            ItemSprite.sprite = spriteResult.Item1;
                        }
                        else
                        {
                            // On success the new handle is kept and the previous one released, so
                            // at most one handle is held; any other status releases the new handle
                            // at once and leaves the current sprite unchanged.
                            if (spriteResult.Item2.Value.Status == UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationStatus.Succeeded)
                            {
                                ItemSprite.sprite = spriteResult.Item2.Value.Result;
                                if (_spriteHandle != null)
                                {
                                    Addressables.Release(_spriteHandle.Value);
                                }
                                _spriteHandle = spriteResult.Item2;
                            }
                            else
                            {
                                Addressables.Release(spriteResult.Item2.Value);
                            }
                        }
                    }
                }
                // The sound runs only on the frame the bubble turns on, and only if the entity's
                // SoundPlayed status is not already 1.
                if (!wasActive)
                {
                    if (!Data.Entity.EntityState.Status.ContainsKey("SoundPlayed") || Data.Entity.EntityState.Status["SoundPlayed"] != 1)
                    {
                        // A display name of Inedible Goop selects the fail sound; every other item
                        // plays the success sound.
                        if (item.GetDisplayName() == "Inedible Goop")
                        {
                            SoundEffectManager.Instance.PlayLocationSound(LocationSoundEffect.FOOD_FAIL, gameObject);
                        }
                        else
                        {
                            SoundEffectManager.Instance.PlayLocationSound(LocationSoundEffect.FOOD_SUCCESS, gameObject);
                        }
                        // The old state is kept before writing because SetStatus may replace
                        // EntityState, and the comparison below needs the prior object.
                        var oldState = Data.Entity.EntityState;
                        // The status dictionary is copied so the write goes through SetStatus
                        // instead of changing the existing dictionary in place.
                        var status = Data.Entity.EntityState.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                        status["SoundPlayed"] = 1;
                        Data.Entity.SetStatus(status);
                        // SetSingleEntityState receives the previous state only when the state
                        // actually changed; the persisted SoundPlayed = 1 then keeps the check
                        // above from replaying the sound for this entity.
                        if (!oldState.Equals(Data.Entity.EntityState))
                        {
                            GameData.Instance.CurrentSimulation.SetSingleEntityState(oldState, Data.Entity);
                        }
                    }
                }
                wasActive = true;
                _oldItem = item;
                Child.transform.localPosition = Vector3.up * (Mathf.Sin(Time.time * 2 * (float)Math.PI / Period) * Amplitude);
                return;
            }
        }
        // With no Data the bubble keeps bobbing and its visibility is left unchanged; otherwise it
        // is hidden and wasActive is cleared so the next show rechecks the sound.
        if(Data == null){
            Child.transform.localPosition = Vector3.up * (Mathf.Sin(Time.time * 2 * (float)Math.PI / Period) * Amplitude);
        }
        else
        {
            Child.SetActive(false);
            wasActive = false;
        }
    }

    /// <summary>
    /// Releases the last successfully loaded sprite handle held by this component.
    /// </summary>
    private void OnDestroy()
    {
        if (_spriteHandle != null)
        {
            Addressables.Release(_spriteHandle.Value);
        }
    }
}
