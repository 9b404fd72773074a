using System;
using System.Collections.Generic;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.AsyncOperations;

/// <summary>
/// Drops are launched, then after a delay go kinematic and are pulled to Magnet with SmoothDamp
/// until they come within CollectionRadius, at which point OnCollect fires and the object is
/// destroyed.
/// </summary>
public class ItemDrop : MonoBehaviour
{
    /// <summary>
    /// Generic component referencing the sprite renderer
    /// </summary>
    public SpriteRenderer SpriteRenderer;
    /// <summary>
    /// Generic component referencing the rigid body
    /// </summary>
    public Rigidbody Rigidbody;
    /// <summary>
    /// Generic component referencing the sphere collider
    /// </summary>
    public SphereCollider Sphere;
    /// <summary>
    /// Generic component referencing the transform magnet
    /// </summary>
    public Transform Magnet;
    /// <summary>
    /// Action to call when collected
    /// </summary>
    public Action OnCollect;
    /// <summary>
    /// the distance to the magnet at which the item is collected
    /// </summary>
    public float CollectionRadius;
    /// <summary>
    /// initial speed of the drop item
    /// </summary>
    public float InitialSpeed;
    /// <summary>
    /// the time untill the item turns on magnet on the magnet
    /// </summary>
    public float TimeUntilMagnet;
    /// <summary>
    /// the time until the items are pushed towards the magnet after colliding with the ground
    /// </summary>
    public float TimeUntilMagnetAfterCollide;
    /// <summary>
    /// how long the item remains when collected
    /// </summary>
    public float TimeUntilCollect;
    /// <summary>
    /// time when pushed by the magnet, the item should be collected
    /// </summary>
    public float MaxCollectTime;
    /// <summary>
    /// seconds after being dropped the item can be colleted
    /// </summary>
    public float FirstCollisionWait;
    /// <summary>
    /// Start collection phase
    /// </summary>
    public bool StartCollecting;
    /// <summary>
    /// the item being collected and if items should be checked at all
    /// </summary>
    public List<Tuple<StaticItem, int>> Items;
    /// <summary>
    /// the day of game day the item was created
    /// </summary>
    public int DayCreated;
    /// <summary>
    /// The last position this object was at
    /// </summary>
    public Vector3 LastPosition;
    /// <summary>
    /// The first position this object should be at
    /// </summary>
    public Vector3 FirstPosition;

    /// <summary>
    /// Time to freeze the item in place
    /// </summary>
    public float FreezeTime;

    /// <summary>
    /// Determines if we should check that the items are close before collecting them
    /// </summary>
    public bool WaitForClose;

    /// <summary>
    /// Determines if we should limit the distance of this item from it's spawn
    /// </summary>
    public bool LimitDistance;


    public float CollectRadius = 4.0f;

    public PlayerScript PlayerScript;

    public AsyncOperationHandle<Sprite>? SpriteHandle;

    /// <summary>
    /// The time this drop has been around
    /// </summary>
    private float _Time;
    /// <summary>
    /// The current speed of the drop
    /// </summary>
    private Vector3 _Speed;
    /// <summary>
    /// if the drop has collided against terrain
    /// </summary>
    private bool _Collided;
    /// <summary>
    /// the past navmesh position this item was in
    /// </summary>
    private NavMeshHit _Hit;
    /// <summary>
    /// if this body has been set to kinematic due to location
    /// </summary>
    private bool _KinematicSet;


    // Start is called before the first frame update
    void Start()
    {

        // Snap the spawn point to the nearest navmesh point within CollectRadius, so later
        // distance checks compare navmesh positions with navmesh positions; off the navmesh the
        // raw position is kept.
        if (NavMesh.SamplePosition(transform.position, out _Hit, CollectRadius, NavMesh.AllAreas))
        {
            FirstPosition = _Hit.position;
        }
        else
        {
            FirstPosition = transform.position;
        }
    }

    private void OnDestroy()
    {
        if (SpriteHandle != null)
        {
            // The sprite handle is owned by this drop, so it is released exactly once, when the
            // drop goes away.
            Addressables.Release(SpriteHandle.Value);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // With LimitDistance on, the drop may only wander CollectRadius from its navmesh spawn
        // point, and this check stops once the body has been made kinematic.
        if (NavMesh.SamplePosition(transform.position, out _Hit, CollectRadius, NavMesh.AllAreas) && !_KinematicSet && LimitDistance)
        {
            if ((_Hit.position - FirstPosition).sqrMagnitude > (CollectRadius * CollectRadius))
            {
                // Out of range: go back to the last accepted position and freeze the body so
                // physics cannot push it out again.
                transform.position = LastPosition;
                Rigidbody.isKinematic = true;
                _KinematicSet = true;
            }
            else
            {
                // Keep the physics height but pin x and z to the navmesh, so drops do not slide
                // off walkable ground.
                transform.position = new Vector3(_Hit.position.x, transform.position.y, _Hit.position.z);
                LastPosition = transform.position;
            }
        }

        _Time += Time.deltaTime;
        // The first ground hit resets _Time and switches to the shorter or longer after-collision
        // delay.
        float time = _Collided ? TimeUntilMagnetAfterCollide : TimeUntilMagnet;
        if (_Time >= time + FreezeTime)
        {
            Rigidbody.isKinematic = true;
            if (!StartCollecting)
            {
                bool shouldStart = true;
                if (WaitForClose)
                {
                    // Compares against LastPosition, which is only set when LimitDistance is on;
                    // otherwise the current position is used.
                    shouldStart = (Magnet.position - (LimitDistance ? LastPosition : transform.position)).sqrMagnitude < (CollectRadius * CollectRadius);
                }
                if (shouldStart)
                {
                    if (Items != null && Items.Count > 0)
                    {
                        // Collection only starts once the inventory accepts at least one entry; on
                        // failure the clock is held at the start of the pull phase so the attempt
                        // is retried each frame.
                        StartCollecting = GameData.Instance.AddAtLeastOne(Items);
                        _Time = time + FreezeTime;
                    }
                    else
                    {
                        StartCollecting = true;
                    }
                }
            }
            if (StartCollecting)
            {
                // smoothTime shrinks linearly from TimeUntilCollect to 0 over MaxCollectTime, so
                // the pull speeds up. Example: TimeUntilCollect 0.5 and MaxCollectTime 2, one
                // second into the pull gives 0.25. MaxCollectTime must be non-zero.
                var smoothTime = TimeUntilCollect * Mathf.Max(0.0f, MaxCollectTime - (_Time - time - FreezeTime)) / MaxCollectTime;
                transform.position = Vector3.SmoothDamp(transform.position, Magnet.position, ref _Speed, smoothTime);

                if ((transform.position - Magnet.position).magnitude < CollectionRadius)
                {
                    OnCollect?.Invoke();
                    Destroy(gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Detects if collided with the terrain and set collided to true
    /// </summary>
    /// <param name="collision"></param>
    private void OnCollisionEnter(Collision collision)
    {
        // Hits during the first FirstCollisionWait seconds are ignored, and only the first hit
        // after that counts.
        if (!_Collided && _Time > FirstCollisionWait)
        {
            _Collided = true;
            _Time = 0;
        }
    }

    public void OnClick(UnityEngine.EventSystems.BaseEventData data)
    {
        if (!PlayerScript)
        {
            // Resolved lazily and cached, because drops are spawned at runtime without a scene
            // reference.
            PlayerScript = FindObjectOfType<PlayerScript>();
        }
        if (PlayerScript)
        {
            PlayerScript.OnClick(data);
        }
    }
}
