/*
 * Shows as many of a tree's fruit objects as its entity's "Fruits" status and turns them into
 * collectable item drops when the tree is punched. Visible slots come from a shuffle seeded by the
 * entity id, the day and the fruit count, so the same inputs pick the same slots. Each frame the
 * entity's state object is compared with the previous one: a change of "Punched" calls TreePunch,
 * and a change of "Fruits" updates which slots are active. Items come from the player's item
 * change for the latest recorded task that has one, shared across all drops of one punch.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using SocialSimulator.Data;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;


public class TreeHitScript : MonoBehaviour {

    public InteractableData EntityData;


    public List<GameObject> fruits;    //List of fruits to be spawned if bush supports them.
    public float TimeUntilMagnet = 0f;
    public float MagnitudeUntilCollected;

    //Used within the update loop
    public bool TestHit = false;

    public float BaseSpeed = 0.05f;
    public float ScalarSpeed = 0.1f;

    private Animator anim;  //Cashed version of gameobject animator.
    public LocationSoundEffect HitEffect = LocationSoundEffect.SHAKE_FOLIAGE;

    /// <summary>
    /// Tasks reported by the entity, oldest first; TreePunch reads them newest first.
    /// </summary>
    private List<CurrentTask> _lastTasks = new List<CurrentTask>();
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
    /// Fruit slots captured in Start; after shuffling, index order decides which slots show for a
    /// given fruit count.
    /// </summary>
    private Fruit[] _fruitData;


    // Use this for initialization
    void Start () {
        
        anim = GetComponent<Animator>();    //Adds the gameobject animator to cashed version.

        if (EntityData == null)
        {
            EntityData = GetComponentInParent<InteractableData>();
        }

        if (EntityData != null)
        {
            // Task changes are tracked whenever EntityData is set or found in a parent.
            EntityData.CurrentTaskChanged += EntityData_CurrentTaskChanged;

        }

        _fruitData = new Fruit[fruits.Count];
        for (var i = 0; i < fruits.Count; ++i)
        {
            _fruitData[i].GameObject = fruits[i];
            _fruitData[i].OriginalPositon = fruits[i].transform.position;
            _fruitData[i].OriginalRotation = fruits[i].transform.rotation;
            _fruitData[i].OriginalScale = fruits[i].transform.lossyScale;
            _fruitData[i].RigidBody = fruits[i].GetComponent<Rigidbody>();
            

        }
        

    }

    private void RandomizeFruits()
    {


        // The seed is the entity id times the day count minus the fruit count, hashed; id 7,
        // CurrentTime 172800 and 1 fruit give 7 times (2 - 1) before hashing.
        var r = new System.Random((this.EntityData.EntityId * ((GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime/86400L) - this.EntityData.Entity.EntityState.Status["Fruits"])).GetHashCode());

        _fruitData = _fruitData.OrderBy(fruit => r.Next()).ToArray();
    }

    private void EntityData_CurrentTaskChanged(object sender, EventArgs e)
    {
        _lastTasks.Add(EntityData.CurrentTask);
    }
    
    // Update is called once per frame
    void Update () {


        if (EntityData != null && EntityData.Entity != null)
        {
            if (_oldState != EntityData.Entity.EntityState)
            {
                // A missing previous state counts as zero fruit, so the first state seen always
                // shuffles.
                var oldFruits = (_oldState == null) ? 0 : _oldState.Status["Fruits"];

                // Reshuffling only when the tree was bare keeps visible fruits in place while the
                // count goes down.
                if (oldFruits == 0)
                {
                    this.RandomizeFruits();
                }
                if (_oldState != null && _oldState.Status["Punched"] != EntityData.Entity.EntityState.Status["Punched"])
                {
                    // TreePunch runs before visibility is refreshed, so it sees the fruits that
                    // were showing before this state.
                    TreePunch();
                }

                var newFruits = EntityData.Entity.EntityState.Status["Fruits"];

                // With 5 slots and 2 fruits, slots 0 and 1 of the shuffled order are shown and the
                // rest hidden.
                if (_oldState ==null || oldFruits != newFruits)
                {
                    for (var i = 0; i < _fruitData.Length; ++i)
                    {
                        _fruitData[i].GameObject.SetActive((i<newFruits));
                    }
                }
            }


            
            _oldState = EntityData.Entity.EntityState;
        }


        //Used within the update loop
        if ( TestHit == true){

            //test action
            TreePunch();

            //debugging action
            TestHit = false;
        }
    }

    public void TreePunch()
    {
        
        // Animation and sound need both an Animator and a sound manager; the drops below need
        // neither.
        if (anim != null && SoundEffectManager.Instance)
        {
            //Play Animation
            anim.Play("Hit");

            //Play Sound
            SoundEffectManager.Instance.PlayLocationSound(this.HitEffect, this.gameObject, null, false, EntityData.Entity.EntityState);
        }

        var r = new System.Random();


        List<KeyValuePair<StaticItem, int>> items = new List<KeyValuePair<StaticItem, int>>();
        var imageName = string.Empty;

        var any = false;

        // Takes every entry, gains and losses alike, from the newest task that has an item change
        // entry, then stops.
        for (var i = _lastTasks.Count - 1; i >= 0; --i)
        {
            if (GameData.Instance.PlayerCharacter.ItemChange != null && GameData.Instance.PlayerCharacter.ItemChange.ContainsKey(_lastTasks[i]))
            {
                foreach(var kvp in GameData.Instance.PlayerCharacter.ItemChange[_lastTasks[i]])
                {
                    items.Add(kvp);
                    // All drops from this punch use the image of the last entry listed.
                    imageName = kvp.Key.BaseItem.Values["Image"];
                    any = true;
                }

                if (any) {
                    break;
                }
            }
        
        }

        if (!any) {
            return;
        }



        // Every fruit still visible is hidden and replaced by a drop at its recorded pose.
        foreach (var fruit in _fruitData){

            if (fruit.GameObject.activeInHierarchy)
            {

                fruit.GameObject.SetActive(false);

                var newDrop = Instantiate(GameData.Instance.DropPrefab, fruit.OriginalPositon, fruit.OriginalRotation);
                newDrop.transform.localScale = fruit.OriginalScale;

                var dropData = newDrop.GetComponent<ItemDrop>();

                var spriteResult = CharacterSpriteReferences.LoadSprite(imageName);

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

                // Same launch as the branch: a random mostly upward direction scaled to speed 3.
                dropData.Rigidbody.velocity = new Vector3((float)r.NextDouble() - 0.5f, (float)r.NextDouble() + 0.01f, (float)r.NextDouble()/2f).normalized*3;

                dropData.Magnet = PlayerScript.Instance.transform;
                // All drops share the items list: each collection skips leading non-positive
                // entries, takes one unit of the first positive entry and removes it at zero; with
                // A:-1, B:2, two collections grant one B each and a third grants nothing.
                dropData.OnCollect = () =>
                {
                    while (items.Count > 0 && items[0].Value <= 0)
                    {
                        items.RemoveAt(0);
                    }
                    if (items.Count > 0)
                    {
                        var item = items[0].Key;

                        if (items[0].Value > 0)
                        {
                            items[0] = new KeyValuePair<StaticItem, int>(items[0].Key, items[0].Value - 1);
                        }
                        if (items[0].Value == 0)
                        {
                            items.RemoveAt(0);
                        }

                        if (item != null)
                        {
                            GameData.Instance.CollectItemDrop(item, 1);
                        }
                    }
                };

            }

        }
        


    }
}
