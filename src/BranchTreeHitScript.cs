/*
 * Drives a tree branch's hit reaction and fruit drops from the simulation entity set on it or
 * found on a parent. Start records where each fruit object sits and subscribes to the entity's
 * task-change and delete events. Each task change is appended to a history that later decides
 * which item a drop grants. Update compares the entity's state object with the previous frame's,
 * and a change in "Punched" plays the hit feedback and may spawn one item drop at the next fruit
 * slot. When the entity is marked for delete, the listed components are switched off, the branch
 * is detached and one final drop is spawned.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;
using System;

public class BranchTreeHitScript : MonoBehaviour {

    public Component[] ToDeactivate;
    public InteractableData EntityData;
    public List<GameObject> fruits;
    public float TimeUntilMagnet = 0f;
    public float MagnitudeUntilCollected;

    //Used within the update loop
    public bool TestHit = false;

    public float BaseSpeed = 0.05f;
    public float ScalarSpeed = 0.1f;

    private Animator anim;  //Cashed version of gameobject animator.
    public LocationSoundEffect HitEffect = LocationSoundEffect.SHAKE_FOLIAGE;

    /// <summary>
    /// Tasks reported by the entity, oldest first; CollectNextFruit scans from the end to find the
    /// latest task that changed the player's items.
    /// </summary>
    private List<CurrentTask> _lastTasks = new List<CurrentTask>();
    /// <summary>
    /// State object from the previous frame; null until the first frame with an entity, which is
    /// what triggers the initial shuffle.
    /// </summary>
    private EntityState _oldState = null;
    private struct Fruit
    {
        public GameObject GameObject;
        public Rigidbody RigidBody;
        public Vector3 OriginalPositon;
        public Quaternion OriginalRotation;
        public Vector3 OriginalScale;
    }

    
    /// <summary>
    /// Spawn slots captured in Start; RandomizeFruits reorders them and _nextFruit picks the slot
    /// for the next drop.
    /// </summary>
    private Fruit[] _fruitData;
    private int _nextFruit = 0;

    
    private bool _markedForDelete;
    
    void Start ()
    {
        
        anim = GetComponent<Animator>();    //Adds the gameobject animator to cashed version.

        if (EntityData == null)
        {
            EntityData = GetComponentInParent<InteractableData>();
        }

        // Handlers are hooked whether EntityData is set in the inspector or found here.
        if (EntityData != null)
        {
            EntityData.CurrentTaskChanged += EntityData_CurrentTaskChanged;
            EntityData.EntityMarkedForDelete += EntityData_EntityMarkedForDelete;

        }

        _fruitData = new Fruit[fruits.Count];
        for (var i = 0; i < fruits.Count; ++i)
        {
            _fruitData[i].GameObject = fruits[i];
            _fruitData[i].OriginalPositon = fruits[i].transform.position;
            _fruitData[i].OriginalRotation = fruits[i].transform.rotation;
            // lossyScale is world scale; it is later written to the drop's localScale, which
            // matches because drops are instantiated without a parent.
            _fruitData[i].OriginalScale = fruits[i].transform.lossyScale;
            _fruitData[i].RigidBody = fruits[i].GetComponent<Rigidbody>();
            

        }
        

    }

    private void EntityData_EntityMarkedForDelete(object sender, EventArgs e)
    {
        //deactivate some stuff
        foreach(var x in ToDeactivate)
        {
            // Only behaviours, renderers and colliders can be switched off; any other component
            // throws, leaving the entries after it still enabled.
            if(x is Behaviour)
            {
                (x as Behaviour).enabled = false;
            }
            else if(x is Renderer)
            {
                (x as Renderer).enabled = false;
            }
            else if(x is Collider)
            {
                (x as Collider).enabled = false;
            }
            else
            {
                throw new Exception("Could not deactivate: " + x);
            }
        }

        // worldPositionStays true keeps the branch at its current world pose after it leaves its
        // parent.
        transform.SetParent(null, true);
        _markedForDelete = true;

        if(EntityData != null)
        {
            // The final drop is spawned before the handlers are removed; clearing EntityData then
            // makes UpdateEntityData skip all further work.
            CollectNextFruit();
            EntityData.CurrentTaskChanged -= EntityData_CurrentTaskChanged;
            EntityData.EntityMarkedForDelete -= EntityData_EntityMarkedForDelete;

            EntityData = null;
        }

    }

    private void RandomizeFruits()
    {

        var r = new System.Random();

        // Shuffles by sorting on a fresh random key per slot; the unseeded generator gives a
        // different order each call.
        _fruitData = _fruitData.OrderBy(fruit => r.Next()).ToArray();
    }

    private void EntityData_CurrentTaskChanged(object sender, EventArgs e)
    {
        _lastTasks.Add(EntityData.CurrentTask);
    }

    private void CollectNextFruit()
    {
        var r = new System.Random();

        var imageName = string.Empty;
        StaticItem item = null;
        var count = 0;

        bool any = false;

        // Walks tasks newest first and stops at the first task whose item change has at least one
        // positive amount; tasks with only losses are passed over.
        for (var i = _lastTasks.Count - 1; i >= 0; --i)
        {
            if (GameData.Instance.PlayerCharacter.ItemChange.ContainsKey(_lastTasks[i]))
            {
                foreach (var kvp in GameData.Instance.PlayerCharacter.ItemChange[_lastTasks[i]])
                {
                    if (kvp.Value > 0)
                    {
                        item = kvp.Key;
                        imageName = kvp.Key.BaseItem.Values["Image"];
                        any = true;
                        // Positive amounts are summed, but item and image keep the last positive
                        // entry seen, so with A:2, B:-1, C:1 the drop shows C and grants 3 of C.
                        count += kvp.Value;
                    }
                }

                if (any)
                {
                    break;
                }
            }

        }

        if (!any)
        {
            return;
        }

        
        if (GameData.Instance.PlayerCharacter.ItemChange != null)
        {

            if (item != null)
            {

                var newDrop = Instantiate(GameData.Instance.DropPrefab, _fruitData[_nextFruit].OriginalPositon, _fruitData[_nextFruit].OriginalRotation);
                newDrop.transform.localScale = _fruitData[_nextFruit].OriginalScale;

                var dropData = newDrop.GetComponent<ItemDrop>();

                var spriteResult = CharacterSpriteReferences.LoadSprite(imageName);

                // LoadSprite yields either a direct sprite in Item1 or an addressable handle in
                // Item2; a succeeded handle is handed to the drop to own, a failed one is released
                // here.
                if (spriteResult != null)
                {
                    if (spriteResult.Item2.HasValue)
                    {
                        if (spriteResult.Item2.Value.Status == AsyncOperationStatus.Succeeded)
                        {
                            dropData.SpriteRenderer.sprite = spriteResult.Item2.Value.Result;
                            dropData.SpriteHandle = spriteResult.Item2;
                        }
                        else
                        {
                            Addressables.Release(spriteResult.Item2.Value);
                        }
                    }
                    else
                    {
                        dropData.SpriteRenderer.sprite = spriteResult.Item1;
                    }
                }

                // Random x in [-0.5, 0.5), y in [0.01, 1.01), z in [0, 0.5), normalised and
                // scaled, so each drop launches upward at speed 3; (0, 0.5, 0) becomes (0, 3, 0).
                dropData.Rigidbody.velocity = new Vector3((float)r.NextDouble() - 0.5f, (float)r.NextDouble() + 0.01f, (float)r.NextDouble() / 2f).normalized * 3;

                dropData.Magnet = PlayerScript.Instance.transform;
                dropData.OnCollect = () =>
                {

                    if (item != null)
                    {
                        // The closure captures item and count from this call, so one collection
                        // grants the whole summed amount.
                        GameData.Instance.CollectItemDrop(item, count);
                    }

                };
            }
        }
    }

    void UpdateEntityData()
    {
        if(EntityData != null && EntityData.Entity != null)
        {
            
            // Compared by reference, so the body runs only when the entity has been given a new
            // state object.
            if(_oldState != EntityData.Entity.EntityState)
            {
                if (_oldState == null)
                {
                    this.RandomizeFruits();
                }
                else if (EntityData.Entity.EntityState.Status.ContainsKey("Punched") && _oldState.Status["Punched"] != EntityData.Entity.EntityState.Status["Punched"])
                {
                    TreePunch();

                    // A drop needs the branch present before the punch and then either gone or
                    // holding fewer fruits.
                    if (_oldState.Status["HasBranch"] == 1)
                    {
                        if (EntityData.Entity.EntityState.Status["HasBranch"] == 0 ||
                            _oldState.Status["Fruits"] > EntityData.Entity.EntityState.Status["Fruits"])
                        {
                            CollectNextFruit();
                        }
                    }

                    // The slot index advances on every punch, dropped or not, wrapping at the
                    // upper bound of the "Fruits" range; with a bound of 3 it cycles 0, 1, 2, 0.
                    ++_nextFruit;
                    _nextFruit %= (int) EntityData.Entity.EntityState.Base.StatusRange["Fruits"].Item2;


                }
            }


            
            _oldState = EntityData.Entity.EntityState;
        }
    }
    
    
    // Update is called once per frame
    void Update () {

        this.UpdateEntityData();


        //Used within the update loop
        if ( TestHit == true){

            TreePunch();

            //debugging action
            TestHit = false;
        }
    }

    public void TreePunch()
    {
        

        // The sound plays only together with the animation, so an object without an Animator
        // punches silently.
        if (anim != null){   //Checks that the gameobject has an animator.
            anim.Play("Hit");               //Plays the animation within the gameobject animator named "Hit".

            SoundEffectManager.Instance.PlayLocationSound(this.HitEffect, this.gameObject, null, false, EntityData.Entity.EntityState);
        }

    }
}
