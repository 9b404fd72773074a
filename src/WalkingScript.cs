/*
 * Drives one character's body in the scene each frame from its simulation Character record. It
 * moves the NavMeshAgent along the route, or slides the transform by hand along off-grid segments,
 * and detours to closed gates and opens them. It turns the current speech bubble, task, cutscene
 * entry or destination idle into an animator task number, held items, facing and face state.
 * Update runs these steps in a fixed order: movement and task choice first, then sounds triggered
 * by animator transitions, then walk and idle types from conditions and diseases, then cutscene
 * and stat overrides, and finally the animator writes and the visual extras (quest icon, collider,
 * blink, easel, bird). IdleLocationAnimation and MoveToNextPlace share the idle-cycle fields and
 * item-group indices, which persist across frames. Addressable handles gathered during play are
 * released in OnDestroy and ClearBirdHandles.
 */
using FMODUnity;
using System;
using System.Collections.Generic;
using UnityEngine.AI;
using System.Linq;
using UnityEngine.ResourceManagement.AsyncOperations;
using FMOD.Studio;
using SocialSimulator.Data;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class WalkingScript : MonoBehaviour
{
    /// <summary>
    /// Simulation record this body mirrors. When it is null, Update skips task selection, condition
    /// lookups and every animator parameter write, but still runs sound cleanup, the quest icon and
    /// the collider steps.
    /// </summary>
    public SocialSimulator.Data.Character Character;
    /// <summary>
    /// Serialized reference; nothing in this class reads it.
    /// </summary>
    public Transform _playerTrans;
    /// <summary>
    /// Sprite scalers for the front and back views. Their flip flags are kept equal by Update.
    /// FrontCharacterScale.CurrentEffect is treated as a pending sound request: Update plays it
    /// once and then resets it to NONE.
    /// </summary>
    public CharacterScale FrontCharacterScale, BackCharacterScale;
    /// <summary>
    /// Public so it can be set in the inspector, but Start replaces it with the NavMeshAgent found
    /// on this GameObject.
    /// </summary>
    public NavMeshAgent _agent;
    /// <summary>
    /// Every Animator under this object. Each one receives the same parameter values every frame,
    /// so front and back rigs stay in step.
    /// </summary>
    Animator[] _animators;
    /// <summary>
    /// Front-view and back-view sprite roots. Update swaps which one is active to show the
    /// character from the front or from the back. Most swaps only happen when the view that must be
    /// hidden is currently active.
    /// </summary>
    public GameObject FrontWalk, BackWalk;
    /// <summary>
    /// Copy of the last task number written to the animators, exposed for other scripts to read.
    /// </summary>
    public int CurrentAnimation;
    /// <summary>
    /// -1 means no override. Any other value replaces the computed face state. Once the
    /// OverrideFaceState stat sets it, it stays set, because Update only ever writes a value other
    /// than -1 here.
    /// </summary>
    public int OverrideFaceState = -1;
    /// <summary>
    /// -1 means unset. Any other value is looked up in BaseItem.AllItemsById every frame and
    /// written into the held slots of the player's sprite references, not this object's.
    /// </summary>
    public int OverrideItemId = -1;
    public int OverrideItemId2 = -1;
    /// <summary>
    /// Gate close delay written when an NPC opens a gate, multiplied by 60 and stored as the gate's
    /// TimeToClose status. For example, the default 3 is stored as 180.
    /// </summary>
    public float TimeToClose = 3;
    /// <summary>
    /// Clip names playing on the previous animator pass. A clip name missing from this list counts
    /// as newly started.
    /// </summary>
    string[] CurrentAnimations = new string[0];
    /// <summary>
    /// Read cursor into Character.AllTasks. -1 means Update has not run yet.
    /// </summary>
    int _taskIndex = -1;
    /// <summary>
    /// Set while travelling, so that arriving at a destination restarts the idle cycle with a fresh
    /// wait.
    /// </summary>
    bool _idleReset = true;
    /// <summary>
    /// Index into the current destination's Animations array, or -1 while no destination animation
    /// is playing.
    /// </summary>
    int _currentAnimationIndex = -1;
    /// <summary>
    /// Per-instance random source for idle waits, animation picks and item-group picks.
    /// </summary>
    System.Random _r = new System.Random();
    /// <summary>
    /// Idle blend index taken from the destination. -1 falls back to IdleType when the animator
    /// value is written.
    /// </summary>
    int _idleOverride = -1;
    /// <summary>
    /// Base agent speed for the directly controlled player character. Update multiplies it by every
    /// applicable condition's speed modifier.
    /// </summary>
    public float PLAYER_SPEED = 4;
    /// <summary>
    /// Ghost materials loaded for quest icon renderers. They are kept so OnDestroy can release
    /// them.
    /// </summary>
    List<UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Material>> MaterialHandles = new List<UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Material>>();
    /// <summary>
    /// Sprites loaded for the bake-off judge icon. They are kept so OnDestroy can release them.
    /// </summary>
    List<UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Sprite>> SpriteHandles = new List<UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<Sprite>>();
    /// <summary>
    /// Handles for instantiated bird prefabs. ClearBirdHandles releases them when the bird changes,
    /// disappears or this object is destroyed.
    /// </summary>
    List<UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<GameObject>> BirdHandles = new List<UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<GameObject>>();
    /// <summary>
    /// Addressable path of the bird currently shown. Empty means none. Update compares against it
    /// so the bird is only rebuilt when the path changes.
    /// </summary>
    string _currentBird = string.Empty;
    /// <summary>
    /// Task and destination that the agent was last sent toward. The agent only gets a new
    /// SetDestination call when either one differs, which avoids repathing every frame.
    /// </summary>
    public CurrentTask PreviousTask;
    public UnityDestination PreviousDestination;
    /// <summary>
    /// Default blend indices for the animator's walk, idle and talk trees. WalkType can be
    /// overwritten from the WalkType stats or from cutscene data.
    /// </summary>
    public int WalkType;
    public int IdleType;
    public int TalkType;
    /// <summary>
    /// Recomputed every frame: true while a speech bubble is talking, for tasks 5 and 19, or when
    /// TalkingOverride is set.
    /// </summary>
    public bool Talking;
    public bool TalkingOverride;
    /// <summary>
    /// A non-zero value is written straight to the animator's Speed parameter. With zero and no
    /// enabled agent, Speed is written as zero.
    /// </summary>
    public float SpeedOverride;
    /// <summary>
    /// Nullable so that null can mean no talk sound is playing. Every stop also releases the
    /// instance and resets the field to null.
    /// </summary>
    EventInstance? _talkingSoundEffect;
    public CharacterSpriteReferences SpriteReferences;
    /// <summary>
    /// Attachment points for bird props. Each one receives its own instance of the bird prefab.
    /// </summary>
    public GameObject[] BirdParents;

    /// <summary>
    /// Creates the shared blink random source and the first blink delay, creates the sound list,
    /// and fetches the agent and the animators. It then stops the agent so the character stays put
    /// until Update gives it a destination.
    /// </summary>
    void Start()
    {
        // r is static and shared by every instance, so only the first instance to start creates
        // it.
        if (r == null)
        {
            r = new System.Random();
        }

        SetBlinkTime();
        _currentSounds = new List<WalkingSoundInfo>();
        _agent = gameObject.GetComponent<NavMeshAgent>();
        _animators = GetComponentsInChildren<Animator>();
        // Only an enabled agent is touched here; a disabled agent, as used for off-grid placement,
        // is left alone.
        if (_agent && _agent.enabled)
        {
            _agent.isStopped = true;
        }

    }

    /// <summary>
    /// Stops and releases the talk sound and every looping location sound. It then releases the
    /// material and sprite handles, destroys the easel, and removes the bird instances together
    /// with their handles.
    /// </summary>
    private void OnDestroy()
    {
        if (_talkingSoundEffect != null)
        {
            // ALLOWFADEOUT lets the sound fade out; release then frees the instance once playback
            // ends.
            _talkingSoundEffect.Value.stop(STOP_MODE.ALLOWFADEOUT);
            _talkingSoundEffect.Value.release();
        }

        if (_currentSounds != null)
        {
            foreach (WalkingSoundInfo info in _currentSounds)
            {
                info.EventInstance.stop(STOP_MODE.ALLOWFADEOUT);
                info.EventInstance.release();
            }
        }
        foreach (var a in MaterialHandles)
        {
            Addressables.Release(a);
        }
        foreach (var a in SpriteHandles)
        {
            Addressables.Release(a);
        }
        if (CurrentEasel != null)
        {
            DestroyImmediate(CurrentEasel);
            CurrentEasel = null;
        }
        ClearBirdHandles();
    }

    /// <summary>
    /// Name of the most recently started clip, recorded when a clip name is seen that was absent on
    /// the previous pass.
    /// </summary>
    string LatestAnimation;
    /// <summary>
    /// Set once the animator's HeldItem curve rises above 0.01. When the curve later falls back
    /// below 0.01, the held item is cleared for the directly controlled character, and the flag
    /// resets.
    /// </summary>
    bool _heldItemTrigger;
    /// <summary>
    /// Task shown on the previous frame, compared by reference to detect task changes.
    /// </summary>
    CurrentTask _previousTask;
    /// <summary>
    /// Seconds left in the current idle gap or destination animation. It is counted down with
    /// unscaled time.
    /// </summary>
    float _countdownToNext;
    SpeechBubble2 _currentBubble;
    /// <summary>
    /// True while the agent is walking to a point in front of a closed gate instead of to its real
    /// destination.
    /// </summary>
    bool _partial;
    /// <summary>
    /// Path corner next to the blocking gate that the agent was sent to.
    /// </summary>
    private Vector3 _partialLocation;
    /// <summary>
    /// Gate being approached or waited on. It is read for OpenTime and for its entity status.
    /// </summary>
    private GateInteractable _gate;
    /// <summary>
    /// True while the agent stands still, waiting for a gate it just opened.
    /// </summary>
    private bool _partialStop;
    /// <summary>
    /// Seconds waited at the gate so far, compared against the gate's OpenTime.
    /// </summary>
    private float _afterPartialStop;
    /// <summary>
    /// Task and target-entity state captured when the current task began. They are passed to
    /// PlayLocationSound so location sounds can depend on the state from the start of the task. The
    /// strict copy is nulled for tasks with no target, while _lastEntityState keeps its old value.
    /// </summary>
    private CurrentTask _lastTask;
    Entity _lastEntity;
    EntityState _lastEntityState;
    EntityState _lastEntityStateStrict;
    List<WalkingSoundInfo> _currentSounds;
    public CookingFinishedIcon QuestNotifier;
    public Sprite QuestNotifierQuestion;
    public Sprite QuestNotifierExclamation;
    public Sprite QuestNotifierBackplateNormal, QuestNotifierBackplateSpecial;
    /// <summary>
    /// Local offsets for the quest icon and sizes for the body collider, chosen by whether the
    /// character is a kid.
    /// </summary>
    static Vector3 _adultQuestIconHeight = new Vector3(0, 1.3f, 0);
    static Vector3 _childQuestIconHeight = new Vector3(0, 0.9f, 0);
    static Vector3 _adultBoxSize = new Vector3(1, 2f, 1);
    static Vector3 _childBoxSize = new Vector3(0.7f, 1.4f, 0.7f);
    static Vector3 _adultBoxOffset = new Vector3(0, 0.0f, 0);
    static Vector3 _childBoxOffset = new Vector3(0, -0.3f, 0);
    public BoxCollider Collider;
    public GameObject PEFollow;
    public ParticleFollow PEPrefab;
    /// <summary>
    /// Funeral mood flags for the graveyard scene. They are decided once per object when
    /// _graveyardSet is first handled, then feed SetDefaultFaceState and the GraveyardSad idle tag.
    /// </summary>
    bool _graveyardSet;
    bool _graveyardSad;
    bool _graveyardMeh;
    bool _graveyardHappy;
    /// <summary>
    /// Guards the wedding check so it runs only once per object.
    /// </summary>
    bool _weddingSet;


    /// <summary>
    /// Particle follower spawned while PEFollow is active. _peInit records whether one exists.
    /// </summary>
    private ParticleFollow _pe;
    /// <summary>
    /// When true, animator transitions still choose the next sound effect but do not stop running
    /// sounds.
    /// </summary>
    public bool IgnoreAnimationStoppingEffects;

    public SpriteRenderer ItemPrefab;

    public PetPositions PetPositions;

    public GameObject EaselPrefab;
    public Vector3 EaselOffest;
    public Vector3 EaselRotation;
    public GameObject CurrentEasel;
    /// <summary>
    /// Unscaled seconds since FrontCharacterScale last changed flip direction. It delays flips on
    /// diagonal movement.
    /// </summary>
    float _lastFlipTime;
    bool _lastFlipDirection;
    public Material GhostMaterial;
    /// <summary>
    /// Whether the character has the Robot tag. It is read from tags once and cached; _robotSet
    /// marks the cache as filled.
    /// </summary>
    bool _robot;
    bool _robotSet;


    // Update is called once per frame
    void Update()
    {
        // Everything below reads GameData, so without it the frame is skipped entirely, including
        // sound cleanup.
        if (GameData.Instance == null)
        {
            return;
        }

        // The hide flags are reset every frame. Only the task 7004 branch can set them again
        // before the sprites read them.
        if (this.SpriteReferences)
        {
            this.SpriteReferences.HideHeldOverride = false;
            this.SpriteReferences.HideHeldOverride2 = false;
        }

        // A follower is created while PEFollow is active, except for Ghost-tagged characters. It
        // is destroyed once PEFollow goes inactive or missing. _peInit stops a second follower
        // from being created.
        if (PEFollow && PEFollow.activeSelf && !_peInit)
        {
            if (Character == null || !GameData.Instance.Tags.ContainsKey(Character) || !GameData.Instance.Tags[Character].Contains("Ghost"))
            {
                _pe = Instantiate(PEPrefab);
                _pe.ToFollow = PEFollow;
                _peInit = true;
            }
        }
        else if (_peInit)
        {
            if ((!PEFollow || !PEFollow.activeSelf))
            {
                Destroy(_pe.gameObject);
                _pe = null;
                _peInit = false;
            }
        }
        
        // Per-frame outputs. task becomes the animator's CurrentTask value. scaleDirection is -1
        // or 1 to force a facing, or 0 to let velocity decide. The three state numbers feed the
        // face and the eyes.
        int task = 0;
        // true for the bare null-Character case. When Character is set it is recomputed below.
        bool player = true;
        float scaleDirection = 0;
        int eyeState = 0;
        int mouthState = 0;
        int faceState = 0;
        UnityLocation ul = null;
        // Once set, this blocks the destination facing and the velocity-based front/back swap
        // later in the frame.
        bool facingPlayer = false;
        bool isghost = false;
        if (Character != null)
        {
            // Marks the character used by the follow-ghost quest. That character faces the player
            // while the quest waits, and its stopped flag does not count as walking.
            isghost = Character == GameData.Instance.FollowGhostQuest.Ghost;
            // Tags are read once; later tag changes do not update _robot.
            if (!_robotSet)
            {
                if (GameData.Instance.Tags.ContainsKey(Character))
                {
                    _robot = GameData.Instance.Tags[Character].Contains("Robot");
                }
                _robotSet = true;
            }

            ul = Character.Location;
            // player is true when the simulation drives this body: any character other than the
            // player character, or the player character during a TOTAL, CHARACTER or DRESS_UP
            // cutscene. It is false only for the directly controlled player.
            player = GameData.Instance.PlayerCharacter != Character || GameData.Instance.CutsceneMode == CutsceneMode.TOTAL
                     || GameData.Instance.CutsceneMode == CutsceneMode.CHARACTER || GameData.Instance.CutsceneMode == CutsceneMode.DRESS_UP;
            if (Character.Location != null)
            {
                // Writes the current world position back to the simulation every frame.
                Character.Location.LastKnownLocation = new SerializableVector3(transform.position);
            }

            // On the first frame the cursor starts at the end of AllTasks. The RemoveRange below
            // then discards every task queued before this body existed.
            if (_taskIndex == -1)
                _taskIndex = Character.AllTasks.Count;
            // At most one queued task is consumed per frame and shown in place of CurrentTask for
            // that frame. Example: with the cursor at 0 and three queued tasks, this frame shows
            // AllTasks[0], the cursor becomes 1, and RemoveRange removes that one entry, so the
            // next frame shows the following task.
            var t = Character.CurrentTask;
            if (_taskIndex < Character.AllTasks.Count)
            {
                t = Character.AllTasks[_taskIndex];
                _taskIndex++;
            }

            // Reference comparison with last frame's task. Task 4 uses it to set the held item
            // only on the first frame of a task.
            var changed = t != _previousTask;
            _previousTask = t;
            // Trims what has been consumed, so AllTasks always starts with unseen entries and the
            // cursor returns to 0.
            if (_taskIndex > 0)
            {
                Character.AllTasks.RemoveRange(0, _taskIndex);
                _taskIndex = 0;
            }

            // The waiting quest ghost turns toward the player. It uses the normalized vector from
            // the player to this body, with a 0.1 dead zone on each axis. Example: nd.x = 0.6
            // means the ghost stands to the player's right, so it gets scaleDirection -1.
            if (GameData.Instance.CutsceneMode == CutsceneMode.NONE && isghost)
            {
                if (GameData.Instance.FollowGhostQuest.Waiting)
                {
                    var p = GameData.Instance.PlayerScript();
                    if (p)
                    {
                        var d = transform.position - p.transform.position;
                        var nd = d.normalized;
                        if (nd.x > 0.1f)
                        {
                            scaleDirection = -1;
                            facingPlayer = true;
                        }
                        else
                        if (nd.x < -0.1f)
                        {
                            scaleDirection = 1;
                            facingPlayer = true;
                        }

                        if (nd.z < -0.1f)
                        {
                            BackWalk.SetActive(false);
                            FrontWalk.SetActive(true);
                            facingPlayer = true;
                        }
                        else
                        if (nd.z > 0.1f)
                        {
                            FrontWalk.SetActive(false);
                            BackWalk.SetActive(true);
                            facingPlayer = true;
                        }
                    }
                }
            }
            else
            if (player && _agent)
            {
                // CharacterSpeed is scaled by 60 into agent units. It is only written outside
                // cutscenes and only when it differs by more than 0.01, so cutscene speeds and
                // small float noise do not reset the agent.
                var newSpeed = Character.CharacterSpeed * 60f;
                if (Mathf.Abs(newSpeed - _agent.speed) > 0.01f && GameData.Instance.CutsceneMode == CutsceneMode.NONE)
                {
                    _agent.speed = newSpeed;
                }
                // Characters that are in neither the simulation nor the cutscene list stop in
                // place. Such characters are also given task 33 further down.
                if (!GameData.Instance.CurrentSimulation.Characters.Contains(Character)
                   && !GameData.Instance.CurrentSimulation.CutsceneCharacters.Contains(Character)
                   && _agent.enabled)
                {
                    _agent.isStopped = true;
                }

                // Travelling along a segment from First to Second. _idleReset makes the next
                // arrival restart the idle cycle.
                if (ul.Traveling && ul.First != null && ul.Second != null)
                {
                    _idleReset = true;
                    // A segment that touches an off-grid point skips the NavMesh. The agent is
                    // disabled and the transform is moved in a straight line, with
                    // DistanceFromFirst and DistanceToNextPoint as the progress record.
                    if (ul.First.OffGrid || ul.Second.OffGrid)
                    {
                        _agent.enabled = false;

                        // Off-grid walking runs at 1.5 times agent speed. When timeScale is zero,
                        // unscaled time is used, so the step still advances while the game clock
                        // is paused. Example: speed 4 and a 0.02 s frame give 0.12 units.
                        float distanceToMove = Time.deltaTime * _agent.speed * 1.5f;
                        if (Time.timeScale < float.Epsilon)
                        {
                            distanceToMove = Time.unscaledDeltaTime * _agent.speed * 1.5f;
                        }
                        // The step overshoots the remaining distance, so the body snaps to Second
                        // and the segment is marked finished. For a Move task the atlas is asked
                        // to advance the route, with zero extra distance.
                        if (distanceToMove > ul.DistanceToNextPoint)
                        {
                            ul.DistanceFromFirst += ul.DistanceToNextPoint;
                            ul.DistanceToNextPoint = 0;

                            // Off-grid points are used exactly as stored. On-grid points are
                            // raised by the agent's baseOffset so the height matches agent-driven
                            // placement.
                            transform.position = ul.Second.Position
                                                    + (ul.Second.OffGrid
                                                        ? Vector3.zero
                                                        : Vector3.up * _agent.baseOffset);

                            if (Character.CurrentTask != null && Character.CurrentTask.BaseTask == BaseTask.Move)
                            {
                                GameData.Instance._atlas.Move(Character.Location, Character.CurrentTask.Destination,
                                    0, Character.Allowances);
                            }
                        }
                        else
                        {
                            // Partial step: progress moves forward and the position is
                            // interpolated by the travelled fraction. Example: after the step
                            // DistanceFromFirst is 1 and DistanceToNextPoint is 3, so the body
                            // sits 25% of the way from First to Second.
                            ul.DistanceFromFirst += distanceToMove;
                            ul.DistanceToNextPoint -= distanceToMove;

                            var to = ul.First.Position;
                            if (ul.First.OffGrid)
                            {
                                to += Vector3.zero;
                            }
                            else
                            {
                                to += Vector3.up * _agent.baseOffset;
                            }

                            var next = ul.Second.Position;
                            if (ul.Second.OffGrid)
                            {
                                next += Vector3.zero;
                            }
                            else
                            {
                                next += Vector3.up * _agent.baseOffset;
                            }
                            transform.position = to +
                                                 (next - to) *
                                                 (ul.DistanceFromFirst /
                                                  (ul.DistanceFromFirst + ul.DistanceToNextPoint));
                        }

                        // At an off-grid point, the stored Facing chooses the sprite direction.
                        // The RIGHT variants give -1 and the LEFT variants give 1. The FRONT and
                        // BACK variants swap views only if the wrong view is currently active.
                        if (ul.Second != null && ul.Second.OffGrid)
                        {
                            switch (ul.Second.Facing)
                            {
                                case Facing.RIGHT:
                                case Facing.RIGHT_FRONT:
                                case Facing.RIGHT_BACK:
                                    scaleDirection = -1;
                                    break;
                                case Facing.LEFT:
                                case Facing.LEFT_BACK:
                                case Facing.LEFT_FRONT:
                                    scaleDirection = 1;
                                    break;
                            }

                            switch (ul.Second.Facing)
                            {
                                case Facing.FRONT:
                                case Facing.RIGHT_FRONT:
                                case Facing.LEFT_FRONT:
                                    if (BackWalk && BackWalk.activeInHierarchy)
                                    {
                                        BackWalk.SetActive(false);
                                        FrontWalk.SetActive(true);
                                    }

                                    break;
                                case Facing.BACK:
                                case Facing.RIGHT_BACK:
                                case Facing.LEFT_BACK:
                                    if (FrontWalk && FrontWalk.activeInHierarchy)
                                    {
                                        FrontWalk.SetActive(false);
                                        BackWalk.SetActive(true);
                                    }

                                    break;
                            }
                        }
                    }

                    else
                    {
                        if (_agent)
                        {
                            // Only a new path target or a new task triggers SetDestination, so the
                            // agent does not repath every frame.
                            if (ul.TravelingTo[ul.PathIndex] != PreviousDestination || t != PreviousTask)
                            {
                                if (!_agent.enabled)
                                {
                                    // Leaving an off-grid segment re-enables the agent at First.
                                    // It is set before enabling, so the agent starts at the route
                                    // point.
                                    _agent.transform.position = ul.First.Position + Vector3.up * _agent.height / 2;
                                    _agent.enabled = true;
                                }
                                // Destinations in other scenes are not planned here, and
                                // PreviousDestination stays unset so the check repeats until the
                                // scene matches.
                                if (ul.TravelingTo[ul.PathIndex].Scene == GameData.Instance._atlas.CurrentScene)
                                {
                                    // The agent's foot position is snapped onto the NavMesh,
                                    // searching within 5 units, before the distance check. A
                                    // destination already within 0.01 units stops the agent
                                    // instead of starting a zero-length path.
                                    var position = _agent.transform.position - Vector3.up * _agent.height / 2;
                                    NavMeshHit sampleResult;
                                    if (NavMesh.SamplePosition(position, out sampleResult, 5, -1 /*Everything*/))
                                    {
                                        position = sampleResult.position;
                                    }

                                    if (Vector3.Distance(position, ul.TravelingTo[ul.PathIndex].Position) > 0.01f)                                    {
                                        _agent.isStopped = false;
                                        _agent.SetDestination(ul.TravelingTo[ul.PathIndex].Position);
                                        _agent.autoBraking = true;
                                        _partial = false;
                                    }
                                    else
                                    {
                                        _agent.isStopped = true;
                                    }

                                    PreviousDestination = ul.TravelingTo[ul.PathIndex];
                                    PreviousTask = t;
                                }
                            }
                        }
                    }

                    // Waiting at a gate this character opened. After the gate's OpenTime, counted
                    // in scaled seconds, the agent resumes toward the real destination.
                    if (_partialStop && _agent)
                    {
                        _afterPartialStop += Time.deltaTime;
                        if (_afterPartialStop > _gate.OpenTime)
                        {
                            _agent.isStopped = false;
                            _agent.SetDestination(ul.TravelingTo[ul.PathIndex].Position);
                            _partialStop = false;
                        }
                    }
                    else if (_partial && _agent)
                    {
                        // Arrival at the gate corner is tested against the NavMesh-snapped
                        // position, within 0.1 units (0.01 squared). The gate check is then
                        // repeated, because the route may have changed meanwhile.
                        NavMesh.SamplePosition(_agent.transform.position, out var result, 2, -1 /*Everything*/);
                        if ((_partialLocation - result.position).sqrMagnitude < 0.01f)
                        {
                            var destinationGate = IsGateBlocking(ul.TravelingTo[ul.PathIndex].Position);
                            // The gate no longer blocks the way, so the agent heads straight to
                            // the destination.
                            if (destinationGate.Item1 == null)
                            {
                                _partial = false;
                                _agent.SetDestination(ul.TravelingTo[ul.PathIndex].Position);
                            }
                            else if (destinationGate.Item1 != _gate)
                            {
                                // A different closed gate now blocks the way, so the detour is
                                // retargeted to that gate's corner.
                                _partial = true;
                                _partialLocation = destinationGate.Item2;
                                _gate = destinationGate.Item1;
                                _agent.SetDestination(_partialLocation);
                            }
                            else
                            {
                                // Same gate: the character opens it. The status is copied, Open
                                // and NPCOpened are set to 1, TimeToClose is set in the scaled
                                // units (default 3 gives 180), and the new status is applied. The
                                // simulation is notified only when the resulting state differs
                                // from oldState. The agent then stops and waits.
                                var oldState = _gate.EntityData.Entity.EntityState;
                                var status = _gate.EntityData.Entity.EntityState.Status.ToDictionary(
                                    kvp => kvp.Key, kvp => kvp.Value);
                                status["Open"] = 1;
                                status["NPCOpened"] = 1;
                                status["TimeToClose"] = (long) (TimeToClose * 60);
                                _gate.EntityData.Entity.SetStatus(status);

                                if (!oldState.Equals(_gate.EntityData.Entity.EntityState))
                                {
                                    GameData.Instance.CurrentSimulation.SetSingleEntityState(
                                        oldState, _gate.EntityData.Entity);
                                }

                                _afterPartialStop = 0;
                                _partialStop = true;
                                _agent.isStopped = true;
                                _partial = false;
                            }
                        }
                    }

                    // An invalid or partial path may be caused by a closed gate. If IsGateBlocking
                    // finds one on the jump-inclusive route, the agent detours to that gate's
                    // corner and the arrival check above takes over.
                    if (_agent && _agent.enabled && (_agent.pathStatus == NavMeshPathStatus.PathInvalid || _agent.pathStatus == NavMeshPathStatus.PathPartial))
                    {
                        var destinationGate = IsGateBlocking(ul.TravelingTo[ul.PathIndex].Position);
                        if (destinationGate.Item1 != null)
                        {
                            _partial = true;
                            _partialLocation = destinationGate.Item2;
                            _gate = destinationGate.Item1;
                            _agent.SetDestination(_partialLocation);
                        }
                    }
                }
                else
                {
                    // Not travelling: the remembered target is cleared, so the next trip always
                    // issues SetDestination.
                    PreviousTask = null;
                    PreviousDestination = null;
                    if (_agent && _agent.enabled)
                    {
                        _agent.isStopped = true;
                    }
                }
            }

            // A new task captures its target entity's state once. That state is used for every
            // location sound played during the task.
            if (Character.CurrentTask != null && _lastTask != Character.CurrentTask)
            {
                _lastTask = Character.CurrentTask;
                _lastEntity = Character.CurrentTask.TargetEntity;
                if (_lastEntity != null)
                {
                    _lastEntityState = _lastEntity.EntityState;
                    _lastEntityStateStrict = _lastEntity.EntityState;
                }
                else
                {
                    _lastEntityStateStrict = null;
                }
            }

            // Items the chosen animation wants held. They are applied to the sprites at the end of
            // the branch below, for simulation-driven characters or when there is no task.
            BaseItem itemOverride = null;
            BaseItem itemOverride2 = null;
            if (player)
            {
                // Standing at a destination uses that destination's idle override. Travelling, or
                // having no First, clears it to -1.
                _idleOverride = ul.Traveling || ul.First == null ? -1 : ul.First.IdleTypeOverride;
            }
            
            // The bubble is gone, so the talk sound is stopped and released.
            if (!GameData.Instance._speechBubbles.ContainsKey(Character) && _talkingSoundEffect != null)
            {
                _talkingSoundEffect.Value.stop(STOP_MODE.ALLOWFADEOUT);
                _talkingSoundEffect.Value.release();
                _talkingSoundEffect = null;
            }

            Talking = false;
            var skipOffset = false;
            // Task 33 wins over bubbles and tasks when the character has a Death task or belongs
            // to neither the simulation nor the cutscene.
            if (GameData.Instance != null && ((Character.CurrentTask != null && Character.CurrentTask.BaseTask == BaseTask.Death)
                                              || (GameData.Instance.CurrentSimulation != null && !GameData.Instance.CurrentSimulation.Characters.Contains(Character) && !GameData.Instance.CurrentSimulation.CutsceneCharacters.Contains(Character)) ))
            {
                task = 33;
            }
            else if (GameData.Instance != null && GameData.Instance._speechBubbles.ContainsKey(Character))
            {
                // Speech bubble branch. It comes before task mapping, so a character with a bubble
                // ignores its current task's pose.
                var bub = GameData.Instance._speechBubbles[Character];
                // A new bubble stops the old talk sound, so each bubble starts its own sound
                // below.
                if (_currentBubble == null || _currentBubble != bub)
                {
                    _currentBubble = bub;

                    // stop previous sound effect
                    if (_talkingSoundEffect != null)
                    {
                        _talkingSoundEffect.Value.stop(STOP_MODE.ALLOWFADEOUT);
                        _talkingSoundEffect.Value.release();
                        _talkingSoundEffect = null;
                    }
                }

                if (_currentBubble.Talking)
                {
                    Talking = true;
                    // Talking keeps the destination animation but suppresses picking a new one;
                    // one with no destination (the player back from the tailor's, who says a
                    // cutscene's line) has none to keep, as the idle branches below also check.
                    // Task 0 becomes 5, the talk pose, and task 1 also sets eyeState 1.
                    if (ul.First != null)
                    {
                        // repressAnimations is true, so the current destination animation is kept
                        // but no new one is picked while talking.
                        IdleLocationAnimation(ul, ref itemOverride, ref itemOverride2, ref task, true);
                    }
                    if (task == 1)
                    {
                        eyeState = 1;
                    }
                    if (task == 0)
                    {
                        task = 5;
                    }

                    _currentBubble = GameData.Instance._speechBubbles[Character];
                    // The talk sound starts once per bubble, with the Ghost tag for ghosts. On
                    // later frames only the 3D position is updated, so the sound follows the body.
                    if (_talkingSoundEffect == null)
                    {
                        var isGhost = GameData.Instance.Tags.ContainsKey(Character) && GameData.Instance.Tags[Character].Contains("Ghost");
                        List<string> tags = null;
                        if (isGhost)
                        {
                            tags = new List<string>
                            {
                                "Ghost"
                            };
                        }

                        var effectInfo = SoundEffectManager.Instance.PlayLocationSound(LocationSoundEffect.TALK, gameObject, Character.Location, false, null, tags, null, null, true);
                        if (effectInfo != null)
                        {
                            _talkingSoundEffect = effectInfo.Item2;
                        }
                    }

                    else
                    {
                        _talkingSoundEffect.Value.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
                    }
                }

                else if (!ul.Traveling && ul.First != null)
                {
                    // A bubble that is shown but not talking keeps the destination pose. Task 1
                    // also closes the eyes here.
                    IdleLocationAnimation(ul, ref itemOverride, ref itemOverride2, ref task, true);
                    if (task == 1)
                    {
                        eyeState = 1;
                    }
                }

                // The talk sound stops as soon as the bubble stops talking, even though the bubble
                // stays.
                if (!_currentBubble.Talking && _talkingSoundEffect != null)
                {
                    _talkingSoundEffect.Value.stop(STOP_MODE.ALLOWFADEOUT);
                    _talkingSoundEffect.Value.release();
                    _talkingSoundEffect = null;
                }

                // Outside cutscenes, a human in the neutral or talk pose (task 0 or 5) turns
                // toward the player. It uses the same 0.1 dead zones as the waiting ghost.
                if (Character.Type == AnimalType.HUMAN && GameData.Instance.CutsceneMode == CutsceneMode.NONE && (task == 0 || task == 5))
                {
                    var p = GameData.Instance.PlayerScript();
                    if (p)
                    {
                        var d = transform.position - p.transform.position;
                        var nd = d.normalized;
                        if (nd.x > 0.1f)
                        {
                            scaleDirection = -1;
                            facingPlayer = true;
                        }
                        else if (nd.x < -0.1f)
                        {
                            scaleDirection = 1;
                            facingPlayer = true;
                        }

                        if (nd.z < -0.1f)
                        {
                            BackWalk.SetActive(false);
                            FrontWalk.SetActive(true);
                            facingPlayer = true;
                        }
                        else if (nd.z > 0.1f)
                        {
                            FrontWalk.SetActive(false);
                            BackWalk.SetActive(true);
                            facingPlayer = true;
                        }
                    }
                }
            }
            else if (t != null)
            {
                // A task target in slot 1 becomes the held item for simulation-driven characters,
                // through itemOverride.
                if (player && t.Targets != null && t.Targets.ContainsKey(1))
                {
                    itemOverride = t.Targets[1].BaseItem;
                }

                // The PickUp tag takes priority over the id mapping and always gives task 2.
                if (t.BaseTask.Tags != null && t.BaseTask.Tags.Contains("PickUp"))
                {
                    task = 2;
                }
                else
                {
                    // Maps the simulation's BaseTask id to an animator task number. Ids not listed
                    // leave task at 0, and some cases also set held objects directly on the sprite
                    // references.
                    switch (t.BaseTask.Id)
                    {
                        case 2:
                            task = 1;
                            eyeState = 1;
                            break;
                        case 3:
                            // Task id 3 animates only non-player characters; for the player
                            // character task stays 0.
                            if (Character != GameData.Instance.PlayerCharacter)
                            {
                                task = 4;
                                eyeState = 1;
                            }
                            break;
                        case 4:
                            // Task id 4 shows either the drinks pose (held in slot 2) or the
                            // generic pose (held in slot 1). The held item is written only on the
                            // first frame of the task, and _heldItemTrigger is reset so the end of
                            // the HeldItem curve clears it.
                            if (t != null && t.Targets.Count > 0 && t.Targets[1].BaseItem.Tags.Contains("Drinks"))
                            {
                                task = 60;
                                if (changed)
                                {
                                    this.SpriteReferences.HeldObjectOverride2 = t.Targets[1].BaseItem;
                                    _heldItemTrigger = false;
                                }
                            }
                            else
                            {
                                task = 6;
                                if (changed)
                                {
                                    this.SpriteReferences.HeldObjectOverride = t.Targets[1].BaseItem;
                                    _heldItemTrigger = false;
                                }
                            }

                            break;
                        case 7:
                        case 309:
                            task = 17;
                            break;
                        case 8:
                            task = 34;
                            break;
                        case 105:
                            task = 3;
                            break;
                        // Ids 201 and 202 force the front view and hold fixed item ids.
                        case 201:
                            task = 63;
                            BackWalk.SetActive(false);
                            FrontWalk.SetActive(true);
                            this.SpriteReferences.HeldObjectOverride = SocialSimulator.Data.BaseItem.AllItemsById[2541L];
                            break;
                        case 202:
                            task = 62;
                            BackWalk.SetActive(false);
                            FrontWalk.SetActive(true);
                            this.SpriteReferences.HeldObjectOverride = SocialSimulator.Data.BaseItem.AllItemsById[2541L];
                            this.SpriteReferences.HeldObjectOverride2 = SocialSimulator.Data.BaseItem.AllItemsById[2543L];
                            break;
                        case 301:
                            task = 77;
                            break;
                        case 302:
                            task = 54;
                            break;
                        case 303:
                            task = 33;
                            break;
                        case 304:
                            task = 75;
                            break;
                        case 305:
                            task = 45;
                            break;
                        case 306:
                            task = 80;
                            break;
                        case 307:
                            task = 81;
                            break;
                        case 308:
                            task = 76;
                            break;
                        case 412:
                        case 420:
                        case 424:
                        case 427:
                        case 428:
                        case 429:
                        case 431:
                        case 441:
                        case 3000:
                        case 3001:
                        case 3002:
                        case 3003:
                        case 5001:
                        case 5002:
                        case 6001:
                        case 6002:
                        case 6101:
                            task = 2;
                            break;
                        // These cases read Targets[1], so such tasks need a target in slot 1.
                        case 423:
                        case 438:
                        case 439:
                            task = 7;
                            this.SpriteReferences.HeldObjectOverride = t.Targets[1].BaseItem;
                            break;
                        case 425:
                        case 436:
                        case 437:
                        case 442:
                        case 3004:
                        case 4003:
                        case 4004:
                        case 4005:
                        case 4006:
                        case 4012:
                        case 5201:
                        case 5202:
                        case 5203:
                            task = 8;
                            this.SpriteReferences.HeldObjectOverride = t.Targets[1].BaseItem;
                            break;
                        case 426:
                        case 434:
                        case 435:
                        case 440:
                        case 4008:
                        case 4009:
                            task = 4;
                            this.SpriteReferences.HeldObjectOverride = t.Targets[1].BaseItem;
                            break;
                        case 432:
                        case 433:
                        case 4007:
                            task = 9;
                            this.SpriteReferences.HeldObjectOverride = t.Targets[1].BaseItem;
                            break;
                        case 501:
                        case 505:
                        case 507:
                            task = 59;
                            this.SpriteReferences.HeldObjectOverride = t.Targets[1].BaseItem;
                            break;
                        case 502:
                            task = 10;
                            break;
                        // The directly controlled character copies the facing of the player's
                        // water spot, using the same mapping as off-grid points.
                        case 503:
                        case 506:
                            if (!player && GameData.Instance.PlayerWaterSpot)
                            {
                                var waterFacing = GameData.Instance.PlayerWaterSpot.CurrentFacing;
                                switch (waterFacing)
                                {
                                    case Facing.RIGHT:
                                    case Facing.RIGHT_FRONT:
                                    case Facing.RIGHT_BACK:
                                        scaleDirection = -1;
                                        break;
                                    case Facing.LEFT:
                                    case Facing.LEFT_BACK:
                                    case Facing.LEFT_FRONT:
                                        scaleDirection = 1;
                                        break;
                                }

                                switch (waterFacing)
                                {
                                    case Facing.FRONT:
                                    case Facing.RIGHT_FRONT:
                                    case Facing.LEFT_FRONT:
                                        if (BackWalk && BackWalk.activeInHierarchy)
                                        {
                                            BackWalk.SetActive(false);
                                            FrontWalk.SetActive(true);
                                        }

                                        break;
                                    case Facing.BACK:
                                    case Facing.RIGHT_BACK:
                                    case Facing.LEFT_BACK:
                                        if (FrontWalk && FrontWalk.activeInHierarchy)
                                        {
                                            FrontWalk.SetActive(false);
                                            BackWalk.SetActive(true);
                                        }

                                        break;
                                }
                            }

                            task = 12;
                            break;
                        case 504:
                            task = 13;
                            break;
                        case 3005:
                        case 3006:
                        case 3007:
                        case 3008:
                        case 4011:
                        case 4013:
                            task = 16;
                            break;
                        case 7001:
                            task = 14;
                            // Ids 7001, 7002 and 7004 are scripted poses. skipOffset makes them
                            // face according to the task's Facing status and skip the destination
                            // facing later in the frame.
                            skipOffset = true;
                            break;
                        case 7002:
                            task = 5;
                            skipOffset = true;
                            break;
                        case 7004:
                            skipOffset = true;
                            // Id 7004 reads everything from status strings. AnimationTask sets the
                            // animator task. The item ids fill the held slots, and an id missing
                            // from AllItemsById hides that slot instead. Non-numeric text makes
                            // Parse throw.
                            if (t.Status.ContainsKey("AnimationTask"))
                            {
                                task = int.Parse(t.Status["AnimationTask"]);
                            }

                            if (t.Status.ContainsKey("HeldObjectOverride"))
                            {
                                var p = long.Parse(t.Status["HeldObjectOverride"]);
                                if (BaseItem.AllItemsById.ContainsKey(p))
                                {
                                    this.SpriteReferences.HeldObjectOverride = BaseItem.AllItemsById[p];
                                }
                                else
                                {
                                    this.SpriteReferences.HideHeldOverride = true;
                                }
                            }

                            if (t.Status.ContainsKey("HeldObjectOverride2"))
                            {
                                var p = long.Parse(t.Status["HeldObjectOverride2"]);
                                if (BaseItem.AllItemsById.ContainsKey(p))
                                {
                                    this.SpriteReferences.HeldObjectOverride2 = BaseItem.AllItemsById[p];
                                }
                                else
                                {
                                    this.SpriteReferences.HideHeldOverride2 = true;
                                }
                            }

                            break;
                    }
                }

                if (skipOffset)
                {
                    // Needs a Facing entry in the task status whose value is a key of
                    // GameData.Facings.
                    var dir = GameData.Instance.Facings[t.Status["Facing"]];
                    switch (dir)
                    {
                        case Facing.RIGHT:
                        case Facing.RIGHT_FRONT:
                        case Facing.RIGHT_BACK:
                            scaleDirection = -1;
                            break;
                        case Facing.LEFT:
                        case Facing.LEFT_BACK:
                        case Facing.LEFT_FRONT:
                            scaleDirection = 1;
                            break;
                    }

                    switch (dir)
                    {
                        case Facing.FRONT:
                        case Facing.RIGHT_FRONT:
                        case Facing.LEFT_FRONT:
                            if (BackWalk && BackWalk.activeInHierarchy)
                            {
                                BackWalk.SetActive(false);
                                FrontWalk.SetActive(true);
                            }

                            break;
                        case Facing.BACK:
                        case Facing.RIGHT_BACK:
                        case Facing.LEFT_BACK:
                            if (FrontWalk && FrontWalk.activeInHierarchy)
                            {
                                FrontWalk.SetActive(false);
                                BackWalk.SetActive(true);
                            }

                            break;
                    }
                }
            }
            else if (player && !ul.Traveling && ul.First != null)
            {
                // No bubble and no task: a simulation-driven character at rest at a destination
                // plays that destination's animations and idles.
                IdleLocationAnimation(ul, ref itemOverride, ref itemOverride2, ref task);
                if (task == 1)
                {
                    eyeState = 1;
                }
            }
            else if (player && _agent && _agent.enabled && Character != GameData.Instance.PlayerCharacter)
            {
                // A simulation-driven NPC with no task that is still travelling or has no First is
                // halted.
                _agent.isStopped = true;
            }

            if (GameData.Instance.IsHolidayTrickOrTreat(Character))
            {
                // Trick-or-treating characters hold a fixed item, whatever earlier steps chose.
                itemOverride = SocialSimulator.Data.BaseItem.AllItemsById[25422L];
            }

            // For simulation-driven characters, or when there is no task, the held slots are
            // overwritten with itemOverride values, replacing any case writes above. For the
            // directly controlled character with a task, the case writes stay.
            if (player || t == null)
            {
                if (this.SpriteReferences)
                {
                    this.SpriteReferences.HeldObjectOverride = itemOverride;
                    this.SpriteReferences.HeldObjectOverride2 = itemOverride2;
                }
            }

            // Destination facing applies only if nothing above chose a facing. It covers NPCs, and
            // the player character during non-fishing cutscenes, once the agent is disabled or has
            // stopped with zero velocity. Facing.EITHER leaves the sprite free.
            if (!facingPlayer
                && !skipOffset
                && ul is {First: { }})
            {
                if (Character != GameData.Instance.PlayerCharacter ||
                    (GameData.Instance.CutsceneMode != CutsceneMode.NONE &&
                     GameData.Instance.CutsceneMode != CutsceneMode.FISHING))
                {
                    if (_agent
                        && (!_agent.enabled || (_agent.isStopped && _agent.velocity.magnitude == 0))
                        && ul.First.Facing != Facing.EITHER)
                    {
                        if (ul.First.Facing == Facing.RIGHT
                            || ul.First.Facing == Facing.RIGHT_FRONT
                            || ul.First.Facing == Facing.RIGHT_BACK)
                        {
                            scaleDirection = -1;
                        }
                        else if (ul.First.Facing == Facing.LEFT
                                 || ul.First.Facing == Facing.LEFT_BACK
                                 || ul.First.Facing == Facing.LEFT_FRONT)
                        {
                            scaleDirection = 1;
                        }

                        if (ul.First.Facing == Facing.FRONT
                            || ul.First.Facing == Facing.RIGHT_FRONT
                            || ul.First.Facing == Facing.LEFT_FRONT)
                        {
                            if (BackWalk && BackWalk.activeInHierarchy)
                            {
                                BackWalk.SetActive(false);
                                FrontWalk.SetActive(true);
                            }
                        }
                        else if (ul.First.Facing == Facing.BACK
                                 || ul.First.Facing == Facing.RIGHT_BACK
                                 || ul.First.Facing == Facing.LEFT_BACK)
                        {
                            if (FrontWalk && FrontWalk.activeInHierarchy)
                            {
                                FrontWalk.SetActive(false);
                                BackWalk.SetActive(true);
                            }
                        }
                    }
                }
            }
        }

        // fx receives the sound named by the next clip's first event, when that event calls
        // PlaySoundEffect. Only the first animator found in transition is inspected, because of
        // the break below.
        var fx = LocationSoundEffect.NONE;
        var changedEffect = false;
        foreach (var animator in _animators)
        {
            int currentState = animator.GetLayerIndex("Base Layer");
            if (animator.IsInTransition(currentState))
            {
                var effects = animator.GetNextAnimatorClipInfo(currentState);
                if (effects.Length > 0)
                {
                    if (effects[0].clip.events.Length > 0
                        && effects[0].clip.events[0].functionName == "PlaySoundEffect")
                    {
                        fx = (LocationSoundEffect)effects[0].clip.events[0].intParameter;
                    }
                }

                changedEffect = true;

                // With this flag set, running sounds survive the transition, and changedEffect is
                // still reported.
                if (IgnoreAnimationStoppingEffects)
                {
                    break;
                }

                // A transition stops sounds that were started under another task and are marked
                // StopOnTaskChange. A zero StopOnTaskChangedBefore stops them at once; otherwise
                // they stop only after that many seconds have passed since they started. Example:
                // limit 2, start 10. At time 11 the sound keeps playing; at 12.5 it stops.
                for (int j = 0; j < _currentSounds.Count; j++)
                {
                    if (_currentSounds[j].Task != task && _currentSounds[j].Info.StopOnTaskChange)
                    {
                        if (_currentSounds[j].Info.StopOnTaskChangedBefore < float.Epsilon
                            || (_currentSounds[j].TimeStart + _currentSounds[j].Info.StopOnTaskChangedBefore < Time.unscaledTime))
                        {
                            _currentSounds[j].EventInstance.stop(STOP_MODE.ALLOWFADEOUT);
                            _currentSounds[j].EventInstance.release();
                            _currentSounds.RemoveAt(j);
                            // Removing shifts later entries down, so j steps back to avoid
                            // skipping one.
                            j--;
                        }
                    }
                }

                break;
            }
        }

        // Instances whose playback has finished are released and removed, so the list only holds
        // live sounds.
        for (int j = 0; j < _currentSounds.Count; j++)
        {
            _currentSounds[j].EventInstance.getPlaybackState(out var state);
            if (state == PLAYBACK_STATE.STOPPED)
            {
                _currentSounds[j].EventInstance.stop(STOP_MODE.ALLOWFADEOUT);
                _currentSounds[j].EventInstance.release();
                _currentSounds.RemoveAt(j);
                j--;
            }
        }

        // A pending effect request is played unless a transition this frame chose a different
        // effect. Tags come from the current destination animation (after preset lookup) plus
        // Ghost. The request is cleared either way.
        if (FrontCharacterScale.CurrentEffect != LocationSoundEffect.NONE)
        {
            if (!changedEffect || fx == FrontCharacterScale.CurrentEffect)
            {
                List<string> localTags = null;

                if (ul != null && _currentAnimationIndex != -1 && ul.First != null
                    && ul.First.Animations.Length > _currentAnimationIndex)
                {
                    var anim = ul.First.Animations[_currentAnimationIndex];
                    if (GameData.Instance.DestinationAnimationPresets.ContainsKey(anim.Preset))
                    {
                        anim = GameData.Instance.DestinationAnimationPresets[anim.Preset];
                    }

                    if (anim.LocationTags.Length > 0)
                    {
                        localTags = anim.LocationTags.ToList();
                    }

                }

                if (Character != null && GameData.Instance.Tags.ContainsKey(Character)
                    && GameData.Instance.Tags[Character].Contains("Ghost"))
                {
                    if (localTags == null)
                    {
                        localTags = new List<string>();
                    }

                    localTags.Add("Ghost");
                }

                var effectInfo = SoundEffectManager.Instance.PlayLocationSound(
                    FrontCharacterScale.CurrentEffect, gameObject, Character == null ? null : Character.Location, GameData.Instance.PlayerCharacter == Character, _lastEntityState, localTags,
                    _lastTask, _lastEntityStateStrict, true);
                if (effectInfo != null)
                {
                    _currentSounds.Add(new WalkingSoundInfo{EventInstance = effectInfo.Item2, Task = task, Info = effectInfo.Item1, TimeStart = Time.unscaledTime});
                }
            }

            FrontCharacterScale.CurrentEffect = LocationSoundEffect.NONE;
        }

        // Both stats must exist. A WalkTypeOverride of -1 means use the base WalkType stat.
        if (Character != null && Character.Stats != null && Character.HasStat("WalkType") && Character.HasStat("WalkTypeOverride"))
        {
            if (Character.GetStat("WalkTypeOverride") == -1)
            {
                WalkType = (int) Character.GetStat("WalkType");
            }
            else
            {
                WalkType = (int) Character.GetStat("WalkTypeOverride");
            }
        }

        

        // conditions

        var walkType = -1;
        // -1 means no condition chose a type. Each later source replaces the value only with a
        // strictly higher priority, so among equal priorities the first one checked wins.
        var idleType = -1;

        var walkPriority = -1;
        var idlePriority = -1;

        // The directly controlled character reads the player character's conditions and diseases,
        // and its speed from PLAYER_SPEED.
        if (!player)
        {
            var speedModifier = 1f;
            foreach (var condition in GameData.Instance.PlayerCharacter.Conditions)
            {
                // Speed modifiers multiply together. A pregnant walk (type 1) that ShowPregnant
                // hides also drops that condition's speed modifier. Example: modifiers 0.8 and 0.5
                // give 0.4, so speed is 4 × 0.4 = 1.6.
                var check = true;
                if (condition.BaseCondition.WalkType != -1 && condition.BaseCondition.WalkTypePriority > walkPriority)
                {
                    if (condition.BaseCondition.WalkType == 1)
                    {
                        if (ShowPregnant(Character))
                        {
                            walkType = condition.BaseCondition.WalkType;
                            walkPriority = condition.BaseCondition.WalkTypePriority;
                        }
                        else
                        {
                            check = false;
                        }
                    }
                    else
                    {
                        walkType = condition.BaseCondition.WalkType;
                        walkPriority = condition.BaseCondition.WalkTypePriority;
                    }
                }

                if (condition.BaseCondition.IdleType != -1 && condition.BaseCondition.IdleTypePriority > idlePriority)
                {
                    idleType = condition.BaseCondition.IdleType;
                    idlePriority = condition.BaseCondition.IdleTypePriority;
                }

                if (check)
                {
                    speedModifier *= condition.BaseCondition.SpeedModifier;
                }
            }
            foreach (var disease in GameData.Instance.Diseases)
            {
                if (disease.Character == GameData.Instance.PlayerCharacter)
                {
                    if (disease.Disease.Phases != null)
                    {
                        // A phase applies once the disease Duration reaches the phase's
                        // MinDuration, so several phases can be active at once. For the player the
                        // phases are checked before the disease-level values; the NPC branch below
                        // checks them in the opposite order.
                        for (int i = 0; i < disease.Disease.Phases.Length; i++)
                        {
                            if (disease.Disease.Phases[i].MinDuration <= disease.Duration)
                            {
                                if (disease.Disease.Phases[i].WalkType != -1 &&
                                    disease.Disease.Phases[i].WalkTypePriority > walkPriority)
                                {
                                    walkType = disease.Disease.Phases[i].WalkType;
                                    walkPriority = disease.Disease.Phases[i].WalkTypePriority;
                                }

                                if (disease.Disease.Phases[i].IdleType != -1 &&
                                    disease.Disease.Phases[i].IdleTypePriority > idlePriority)
                                {
                                    idleType = disease.Disease.Phases[i].IdleType;
                                    idlePriority = disease.Disease.Phases[i].IdleTypePriority;
                                }
                            }
                        }
                    }


                    if (disease.Disease.WalkType != -1 && disease.Disease.WalkTypePriority > walkPriority)
                    {
                        walkType = disease.Disease.WalkType;
                        walkPriority = disease.Disease.WalkTypePriority;
                    }

                    if (disease.Disease.IdleType != -1 && disease.Disease.IdleTypePriority > idlePriority)
                    {
                        idleType = disease.Disease.IdleType;
                        idlePriority = disease.Disease.IdleTypePriority;
                    }
                }
            }

            if (_agent)
            {
                // Written every frame for the directly controlled character. The CharacterSpeed
                // path above only serves simulation-driven ones.
                _agent.speed = PLAYER_SPEED * speedModifier;
            }
        }
        else if (Character != null && Character.Conditions != null)
        {
            // Same priority rules for simulation-driven characters. A hidden pregnancy condition
            // here has no speed side effect to drop.
            foreach (var condition in Character.Conditions)
            {
                if (condition.BaseCondition.WalkType != -1 && condition.BaseCondition.WalkTypePriority > walkPriority)
                {
                    if (condition.BaseCondition.WalkType == 1)
                    {
                        if (ShowPregnant(Character))
                        {
                            walkType = condition.BaseCondition.WalkType;
                            walkPriority = condition.BaseCondition.WalkTypePriority;
                        }
                    }
                    else
                    {
                        walkType = condition.BaseCondition.WalkType;
                        walkPriority = condition.BaseCondition.WalkTypePriority;
                    }
                }

                if (condition.BaseCondition.IdleType != -1 && condition.BaseCondition.IdleTypePriority > idlePriority)
                {
                    idleType = condition.BaseCondition.IdleType;
                    idlePriority = condition.BaseCondition.IdleTypePriority;
                }
            }

            foreach (var disease in GameData.Instance.Diseases)
            {
                if (disease.Character == Character)
                {
                    if (disease.Disease.WalkType != -1 && disease.Disease.WalkTypePriority > walkPriority)
                    {
                        walkType = disease.Disease.WalkType;
                        walkPriority = disease.Disease.WalkTypePriority;
                    }

                    if (disease.Disease.IdleType != -1 && disease.Disease.IdleTypePriority > idlePriority)
                    {
                        idleType = disease.Disease.IdleType;
                        idlePriority = disease.Disease.IdleTypePriority;
                    }

                    if (disease.Disease.Phases != null)
                    {
                        for (int i = 0; i < disease.Disease.Phases.Length; i++)
                        {
                            if (disease.Disease.Phases[i].MinDuration <= disease.Duration)
                            {
                                if (disease.Disease.Phases[i].WalkType != -1 &&
                                    disease.Disease.Phases[i].WalkTypePriority > walkPriority)
                                {
                                    walkType = disease.Disease.Phases[i].WalkType;
                                    walkPriority = disease.Disease.Phases[i].WalkTypePriority;
                                }

                                if (disease.Disease.Phases[i].IdleType != -1 &&
                                    disease.Disease.Phases[i].IdleTypePriority > idlePriority)
                                {
                                    idleType = disease.Disease.Phases[i].IdleType;
                                    idlePriority = disease.Disease.Phases[i].IdleTypePriority;
                                }
                            }
                        }
                    }
                }
            }
        }

        // end conditions
        if (task == 5 || task == 19)
        {
            // Task numbers 5 and 19 always count as talking, even without a bubble.
            Talking = true;
        }

        if (TalkingOverride)
        {
            Talking = true;
        }

        // Decided once per object when the graveyard scene is loaded, and only for characters
        // whose current or next slot is there. At a funeral the mood comes from the relation score
        // to the day's deceased: 60 or more is sad, -60 or less is happy, then related is sad,
        // Cruel is happy, and anything else is meh. Away from the funeral the character is sad.
        // Example: a score of 70 gives sad.
        if (!_graveyardSet && Character != null && GameData.Instance && GameData.Instance._atlas.CurrentScene == "Section_05_Graveyard")
        {
            if ((GameData.Instance.CurrentSlot.ContainsKey(Character) && GameData.Instance.CurrentSlot[Character].Scene == "Section_05_Graveyard")
                || (GameData.Instance.NextSlot.ContainsKey(Character) && GameData.Instance.NextSlot[Character].Scene == "Section_05_Graveyard"))
            {
                if (GameData.Instance.IsFuneralAdjacent(Character))
                {
                    this.SpriteReferences.FuneralOverride = true;
                    var d = GameData.Instance.CurrentSimulation.CurrentTime.GetTotalDay();
                    var deceased = GameData.Instance.Funerals.ContainsKey(d) ? GameData.Instance.Funerals[d] : null;

                    var cruel = GameData.Instance.Traits.ContainsKey(Character) && GameData.Instance.Traits[Character].Contains("Cruel");
                    var related= false;
                    var dislikes = false;
                    var likes = false;
                    if (deceased != null
                        && GameData.Instance.AllRelationsScore.ContainsKey(Character)
                        && GameData.Instance.AllRelationsScore[Character].ContainsKey(deceased))
                    {
                        related = GameData.Instance.TagMatches("Related", deceased, Character);
                        dislikes = GameData.Instance.AllRelationsScore[Character][deceased] <= -60;
                        likes= GameData.Instance.AllRelationsScore[Character][deceased] >= 60;
                    }

                    if (likes)
                    {
                        _graveyardSad = true;
                    }
                    else if (dislikes)
                    {
                        _graveyardHappy = true;
                    }
                    else if (related)
                    {
                        _graveyardSad = true;
                    }
                    else if (cruel)
                    {
                        _graveyardHappy = true;
                    }
                    else
                    {
                        _graveyardMeh = true;
                    }
                }
                else
                {
                    _graveyardSad = true;
                }
            }

            // Set even when the character is not scheduled there, so the check never repeats for
            // this object.
            _graveyardSet = true;
        }
        
        if (!_weddingSet && Character != null && GameData.Instance && GameData.Instance._atlas.CurrentScene == "Section_01_TownHall")
        {
            // Day index from the simulation time divided by SECONDS_IN_A_DAY, used as the key into
            // Weddings.
            var d = GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime / GameData.SECONDS_IN_A_DAY;
            if (GameData.Instance.Weddings.ContainsKey(d))
            {
                if (GameData.Instance.Weddings[d].Item1 == Character || GameData.Instance.Weddings[d].Item2 == Character)
                {
                    if (GameData.Instance.IsWeddingAdjacent(Character))
                    {
                        this.SpriteReferences.WeddingOverride = 1;
                    }
                }
            }

            _weddingSet = true;
        }
        
        // Builds the skin effects for this frame: disease effects, unless smallpox is hidden and
        // the disease asks to hide, plus a tint while death is imminent.
        if (Character != null && GameData.Instance && this.SpriteReferences)
        {
            List<SkinEffect> effects = null;
            foreach (var disease in GameData.Instance.Diseases)
            {
                if (disease.Character == Character && disease.Disease.SkinEffect != null)
                {
                    if (GameData.Instance.SmallpoxVisible || !disease.Disease.HideEffectOnSmallpoxNotVisible)
                    {
                        if (effects == null)
                        {
                            effects = new List<SkinEffect>();
                        }

                        effects.Add(disease.Disease.SkinEffect);
                    }
                }
            }

            if (Character.HasCondition(SocialSimulator.Data.Condition.DeathImminent))
            {
                if (effects == null)
                {
                    effects = new List<SkinEffect>();
                }

                // The tint blends from the poison colour toward white as health rises. Example: at
                // half of FullHealth it sits midway between the two.
                effects.Add(new SkinEffect
                {
                    Tint = Color.Lerp(GameData.Instance.ConfigData.DiseaseInfo.PoisonColor, Color.white,
                        (float) Character.GetStat("Health") / (float) SocialSimulator.Data.Character.FullHealth)
                });
            }

            // The list is reassigned and flagged as updated only when its count or its members
            // differ, so the sprites do not rebuild every frame.
            if (effects != null || this.SpriteReferences.SkinEffects != null)
            {
                var skinChanged = (effects == null && this.SpriteReferences.SkinEffects != null)
                               || (effects != null && this.SpriteReferences.SkinEffects == null)
                               || effects.Count != this.SpriteReferences.SkinEffects.Count;
                if (!skinChanged)
                {
                    for (int i = 0; i < this.SpriteReferences.SkinEffects.Count; i++)
                    {
                        var match = false;
                        for (int j = 0; j < effects.Count; j++)
                        {
                            if (this.SpriteReferences.SkinEffects[i] == effects[j])
                            {
                                match = true;
                                break;
                            }
                        }

                        if (!match)
                        {
                            skinChanged = true;
                            break;
                        }
                    }
                }

                if (skinChanged)
                {
                    this.SpriteReferences.SkinEffects = effects;
                    this.SpriteReferences.SkinEffectsUpdated = true;
                }
            }
        }
        var kid = false;
        if (Character != null && GameData.Instance)
        {
            kid = Character.IsKid();
        }

        var faceStateSet = false;
        // Per-character cutscene data outside fishing. It overrides task, held objects, animator
        // speed (above 0.01 only), face values for humans, and WalkType. The face state is applied
        // right away and its result suppresses blinking.
        if (Character != null && GameData.Instance
                               && GameData.Instance.CutsceneMode != CutsceneMode.NONE
                               && GameData.Instance.CutsceneMode != CutsceneMode.FISHING
                               && GameData.Instance.CurrentCutscene != null
                               && GameData.Instance.CurrentCutscene.Animation != null
                               && GameData.Instance.CurrentCutscene.Animation.ContainsKey(Character))
        {
            var cAnim = GameData.Instance.CurrentCutscene.Animation[Character];
            if (cAnim.Animation != -1)
            {
                task = cAnim.Animation;
            }

            if (cAnim.HeldObject1 != 0)
            {
                var item = cAnim.HeldObject1;
                this.SpriteReferences.HeldObjectOverride = BaseItem.AllItemsById[item];
            }

            if (cAnim.HeldObject2 != 0)
            {
                this.SpriteReferences.HeldObjectOverride2 = BaseItem.AllItemsById[cAnim.HeldObject2];
            }

            // The speed stays on the animators afterwards; this class sets animator.speed nowhere
            // else.
            if (cAnim.Speed > 0.01f)
            {
                foreach (var animator in _animators)
                {
                    animator.speed = cAnim.Speed;
                }
            }

            if (Character.Type == AnimalType.HUMAN)
            {
                eyeState = cAnim.EyeState;
                mouthState = cAnim.MouthState;
                faceState = cAnim.FaceState;
            }

            if (cAnim.WalkType != -1)
            {
                WalkType = cAnim.WalkType;
            }

            if (OverrideFaceState != -1)
            {
                faceState = OverrideFaceState;
            }

            faceStateSet = this.SpriteReferences.SetFaceState(faceState,
                kid, Character.Gender);
        }
        else if (GameData.Instance && GameData.Instance.CutsceneMode == CutsceneMode.DRESS_UP && Character != null)
        {
            // Dress-up mode only applies the face, with OverrideFaceState taking precedence.
            if (OverrideFaceState != -1)
            {
                faceState = OverrideFaceState;
            }

            faceStateSet = this.SpriteReferences.SetFaceState(faceState, kid, Character.Gender);
        }

        // Stat overrides come after the cutscene values, so an AnimationOverride stat beats
        // cutscene and task choices.
        if (Character != null && Character.Stats != null)
        {
            if (Character.HasStat("IdleIndexOverride"))
            {
                _idleOverride = (int) Character.GetStat("IdleIndexOverride");
            }

            if (Character.HasStat("AnimationOverride"))
            {
                task = (int) Character.GetStat("AnimationOverride");
            }
        }

        // These overrides write to the player's sprite references from any instance, once every
        // frame.
        if (OverrideItemId != -1)
        {
            GameData.Instance.PlayerScript().SpriteReferences.HeldObjectOverride =
                SocialSimulator.Data.BaseItem.AllItemsById[OverrideItemId];
        }

        if (OverrideItemId2 != -1)
        {
            GameData.Instance.PlayerScript().SpriteReferences.HeldObjectOverride2 =
                SocialSimulator.Data.BaseItem.AllItemsById[OverrideItemId2];
        }

        // A WalkState stat beats every condition. Without it, a visible pregnancy gives walk type
        // 1 when nothing else chose one.
        if (Character != null && Character.Stats != null && Character.HasStat("WalkState"))
        {
            walkType = (int) Character.GetStat("WalkState");
        }
        else if ( walkType == -1 && Character != null && Character.Stats != null && Character.HasStat("Pregnant") && ShowPregnant(Character))
        {
            walkType = 1;
        }

        if (Character != null)
        {
            foreach (var animator in _animators)
            {
                // AnimationTrigger fires only when the task number changes. PreviousTask lets
                // animator transitions depend on where they came from.
                var previous = animator.GetInteger("CurrentTask");
                if (previous != task)
                {
                    animator.SetTrigger("AnimationTrigger");
                }

                animator.SetInteger("PreviousTask", previous);
                animator.SetInteger("CurrentTask", task);
                CurrentAnimation = task;
                // Fallbacks: condition walk type, else WalkType. For idle: condition idle type,
                // else the destination's override, else IdleType.
                animator.SetFloat("WalkIndexF", walkType == -1 ? WalkType : walkType);
                animator.SetFloat("IdleIndexF",
                    idleType == -1 ? (_idleOverride != -1 ? _idleOverride : IdleType) : idleType);
                animator.SetFloat("TalkIndexF", TalkType);
                animator.SetBool("Talking", Talking);
                if (Character != null && Character.Type == AnimalType.HUMAN)
                {
                    animator.SetInteger("EyeState", eyeState);
                    animator.SetInteger("MouthState", mouthState);
                }

                // Two-step edge detection on the HeldItem curve: the first test arms the flag when
                // the curve rises, the second clears the held item when it falls back.
                if (!_heldItemTrigger && animator.GetFloat("HeldItem") > 0.01f)
                {
                    _heldItemTrigger = true;
                }

                if (_heldItemTrigger && animator.GetFloat("HeldItem") < 0.01f)
                {
                    if (!player)
                        this.SpriteReferences.HeldObjectOverride = null;
                    _heldItemTrigger = false;
                }

                // New clip names are those absent from last pass's list. A newly started Idle clip
                // clears the held item for the directly controlled character. The list is rebuilt
                // from each animator in turn.
                var states = animator.GetCurrentAnimatorClipInfo(0);
                var names = new string[states.Length];
                for (int i = 0; i < states.Length; i++)
                {
                    var state = states[i];
                    names[i] = state.clip.name;
                    var match = false;
                    foreach (var anim in CurrentAnimations)
                    {
                        if (anim == state.clip.name)
                        {
                            match = true;
                            break;
                        }
                    }

                    if (!match)
                    {
                        LatestAnimation = state.clip.name;

                        if (LatestAnimation.Contains("Idle"))
                        {
                            if (!player)
                                this.SpriteReferences.HeldObjectOverride = null;
                        }
                    }
                }

                CurrentAnimations = names;

                if (SpeedOverride != 0)
                {
                    animator.SetFloat("Speed", SpeedOverride);
                }
                else if (_agent && _agent.enabled)
                {
                    // Speed is 1 while time runs and the agent either is not stopped or is still
                    // moving. For the quest ghost only actual velocity counts.
                    animator.SetFloat("Speed",
                        Time.timeScale > 0
                           && ((!_agent.isStopped && !isghost) || _agent.velocity.magnitude > 0)
                            ? 1
                            : 0);
                }
                else
                {
                    animator.SetFloat("Speed", SpeedOverride);
                }

                // Resets the timer on every flip, so _lastFlipTime measures how long the current
                // direction has held.
                if (_lastFlipDirection != FrontCharacterScale.flip)
                {
                    _lastFlipTime = 0;
                    _lastFlipDirection = FrontCharacterScale.flip;
                }
                else
                {
                    _lastFlipTime += Time.unscaledDeltaTime;
                }

                // Strongly horizontal movement (|normalized x| above 0.7) sets the direction
                // immediately. Diagonal movement (above 0.3) only does so once the last flip is
                // over a second old, which stops rapid flipping. Example: velocity (0.5, 0, 0.866)
                // has normalized x 0.5, so it waits for the timer. A forced scaleDirection wins.
                float walkDirection = 0;
                if (_agent && Mathf.Abs(_agent.velocity.normalized.x) > 0.7f)
                {
                    walkDirection = _agent.velocity.x;
                }
                else if (_agent && Mathf.Abs(_agent.velocity.normalized.x) > 0.3f && _lastFlipTime > 1)
                {
                    walkDirection = _agent.velocity.x;
                }
                animator.SetFloat("Direction", scaleDirection != 0 ? scaleDirection : walkDirection);

                // The hidden view's scale is flipped to match the visible one, so swapping views
                // keeps the direction. When both scales exist, the back scale's flag is the final
                // Flip value.
                if (FrontCharacterScale != null)
                {
                    animator.SetBool("Flip", FrontCharacterScale.flip);
                    if (FrontWalk != null && FrontWalk.activeInHierarchy &&
                        BackCharacterScale.flip != FrontCharacterScale.flip)
                    {
                        BackCharacterScale.Flip();
                    }
                }

                if (BackCharacterScale != null)
                {
                    animator.SetBool("Flip", BackCharacterScale.flip);
                    if (BackWalk != null && BackWalk.activeInHierarchy &&
                        BackCharacterScale.flip != FrontCharacterScale.flip)
                    {
                        FrontCharacterScale.Flip();
                    }
                }
            }
        }

        // Unless facing the player, vertical velocity picks the view: z above 0.2 shows FrontWalk,
        // below -0.2 shows BackWalk, and values in between keep the current view.
        if (!facingPlayer && FrontWalk != null && BackWalk != null && _agent)
        {
            if (_agent.velocity.z > 0.2 && BackWalk.activeInHierarchy)
            {
                BackWalk.SetActive(false);
                FrontWalk.SetActive(true);
            }
            else if (_agent.velocity.z < -0.2 && FrontWalk.activeInHierarchy)
            {
                FrontWalk.SetActive(false);
                BackWalk.SetActive(true);
            }
        }

        // The quest icon is computed outside cutscenes and in fishing mode, and hidden otherwise.
        // Priority for the sprite: judge item image, then the special exclamation, then the normal
        // question mark.
        if (QuestNotifier && GameData.Instance)
        {
            var showQuestNotifier = false;

            if (GameData.Instance.CutsceneMode == CutsceneMode.NONE
                || GameData.Instance.CutsceneMode == CutsceneMode.FISHING)
            {
                var special = false;
                Sprite image = null;

                // Bake-off judges show their assigned item's image. An addressable load is kept
                // only on success, and a failed handle is released immediately.
                if (GameData.Instance.BakeOffData != null && GameData.Instance.BakeOffData.Running)
                {
                    var judge = -1;
                    for (int i = 0; i < GameData.Instance.BakeOffData.Judges.Length; i++)
                    {
                        if (GameData.Instance.BakeOffData.Judges[i] == Character)
                        {
                            judge = i;
                            break;
                        }
                    }

                    if (judge != -1)
                    {
                        showQuestNotifier = true;
                        var result = global::SpriteReferences.Load(
                            BaseItem.AllItemsById[GameData.Instance.BakeOffData.JudgeItems[judge]].Values["Image"]);
                        if (result != null)
                        {
                            if (result.Item2 != null)
                            {
                                if (result.Item2.Value.Status == AsyncOperationStatus.Succeeded)
                                {
                                    image = result.Item2.Value.Result;
                                    SpriteHandles.Add(result.Item2.Value);
                                }
                                else
                                {
                                    Addressables.Release(result.Item2.Value);
                                }
                            }
                            else
                            {
                                image = result.Item1;
                            }
                        }
                    }
                }

                // Event hosts get the special icon during their sign-up windows: crafting contest
                // between hours 9 and 15 until accepted, lantern festival between 20 and 21 until
                // its cutscene has played.
                if (GameData.Instance.CraftingContestData != null
                    && !GameData.Instance.CraftingContestData.Accepted
                    && GameData.Instance.CraftingContestData.Host == Character
                    && GameData.Instance.IsHoliday() == "CraftingContest"
                    && GameData.Instance.CurrentSimulation.CurrentTime.GetHour() >= 9
                    && GameData.Instance.CurrentSimulation.CurrentTime.GetHour() < 15)
                {
                    showQuestNotifier = true;
                    special = true;
                }

                if (GameData.Instance.LanternFestivalData != null
                    && !GameData.Instance.LanternFestivalData.CutscenePlayed
                    && GameData.Instance.LanternFestivalData.Host == Character
                    && GameData.Instance.IsHoliday() == "LanternFestival"
                    && GameData.Instance.CurrentSimulation.CurrentTime.GetHour() >= 20
                    && GameData.Instance.CurrentSimulation.CurrentTime.GetHour() < 21)
                {
                    showQuestNotifier = true;
                    special = true;
                }

                // Fall festival judges show the special icon during sign-up, and again after
                // judging ends until results or rewards are given. The windows come from config
                // time-of-day values.
                if (GameData.Instance.FallFestivalData != null
                    && GameData.Instance.FallFestivalData.GrangeJudge == Character
                    && !GameData.Instance.FallFestivalData.GrangeAccepted
                    && GameData.Instance.ConfigData.FallFestivalInfo.GrangeSignupTimeStart <= GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay()
                    && GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay() <= GameData.Instance.ConfigData.FallFestivalInfo.GrangeSignupTimeEnd
                    && GameData.Instance.IsHoliday() == "FallFestival")
                {
                    showQuestNotifier = true;
                    special = true;
                }

                if (GameData.Instance.FallFestivalData != null
                    && GameData.Instance.FallFestivalData.GrangeJudge == Character
                    && GameData.Instance.FallFestivalData.GrangeAccepted
                    && !GameData.Instance.FallFestivalData.GrangeReward
                    && GameData.Instance.ConfigData.FallFestivalInfo.GrangeJudgeEnd <= GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay()
                    && GameData.Instance.IsHoliday() == "FallFestival")
                {
                    showQuestNotifier = true;
                    special = true;
                }

                if (GameData.Instance.FallFestivalData != null
                    && GameData.Instance.FallFestivalData.AnimalJudge == Character
                    && GameData.Instance.FallFestivalData.AnimalChosen == null
                    && GameData.Instance.ConfigData.FallFestivalInfo.AnimalSignupTimeStart <= GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay()
                    && GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay() <= GameData.Instance.ConfigData.FallFestivalInfo.AnimalSignupTimeEnd
                    && GameData.Instance.IsHoliday() == "FallFestival")
                {
                    showQuestNotifier = true;
                    special = true;
                }

                if (GameData.Instance.FallFestivalData != null
                    && GameData.Instance.FallFestivalData.AnimalJudge == Character
                    && GameData.Instance.FallFestivalData.AnimalChosen != null
                    && !GameData.Instance.FallFestivalData.AnimalResults
                    && GameData.Instance.ConfigData.FallFestivalInfo.AnimalJudgeEnd <= GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay()
                    && GameData.Instance.IsHoliday() == "FallFestival")
                {
                    showQuestNotifier = true;
                    special = true;
                }

                // Reads Judges[0], so Judges must be non-empty whenever BakeOffData exists.
                if (GameData.Instance.BakeOffData != null
                    && GameData.Instance.BakeOffData.Judges[0] == Character
                    && !GameData.Instance.BakeOffData.Accepted
                    && GameData.Instance.ConfigData.BakeOffInfo.SignUpStart <= GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay()
                    && GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay() <= GameData.Instance.ConfigData.BakeOffInfo.StartTime
                    && GameData.Instance.IsHoliday() == "BakeOff")
                {
                    showQuestNotifier = true;
                    special = true;
                }

                // Pending gifts show the normal icon, but not during a running bake-off or for
                // trick-or-treaters.
                if (GameData.Instance.BakeOffData == null || !GameData.Instance.BakeOffData.Running)
                {
                    if (!showQuestNotifier && GameData.Instance.Gifts.ContainsKey(Character) && !GameData.Instance.IsHolidayTrickOrTreat(Character))
                    {
                        showQuestNotifier = true;
                    }
                }

                if (!showQuestNotifier)
                {
                    // The loop condition also requires no cutscene, so quest givers only get the
                    // icon in free play.
                    for (int i = 0; GameData.Instance.CutsceneMode == CutsceneMode.NONE && i < GameData.Instance.PeopleQuests.Count; i++)
                    {
                        if (GameData.Instance.PeopleQuests[i].Quest.QuestGiver == Character)
                        {
                            showQuestNotifier = true;
                        }
                    }
                }


                if (showQuestNotifier)
                {
                    // Kids get a lower icon position, matching their smaller collider.
                    if (kid)
                    {
                        QuestNotifier.transform.localPosition = _childQuestIconHeight;
                    }
                    else
                    {
                        QuestNotifier.transform.localPosition = _adultQuestIconHeight;
                    }

                    if (image != null)
                    {
                        QuestNotifier.Backplate.sprite = QuestNotifierBackplateNormal;
                        QuestNotifier.ItemSprite.sprite = image;
                    }
                    else if (special)
                    {
                        QuestNotifier.Backplate.sprite = QuestNotifierBackplateSpecial;
                        QuestNotifier.ItemSprite.sprite = QuestNotifierExclamation;
                    }
                    else
                    {
                        QuestNotifier.Backplate.sprite = QuestNotifierBackplateNormal;
                        QuestNotifier.ItemSprite.sprite = QuestNotifierQuestion;
                    }
                }
            }

            // popped holds the active state before this frame's update. Ghost characters load the
            // ghost material for each icon renderer while it was inactive, and each successful
            // handle is kept for OnDestroy.
            var popped = QuestNotifier.gameObject.activeInHierarchy;
            QuestNotifier.gameObject.SetActive(showQuestNotifier);
            if (!popped && GameData.Instance.Tags.ContainsKey(Character) && GameData.Instance.Tags[Character].Contains("Ghost"))
            {
                var renderers = QuestNotifier.GetComponentsInChildren<SpriteRenderer>();
                foreach (var renderer in renderers)
                {
                    var handle = FarmSceneManager.LoadResourceImmediate<Material>("Character/Materials/NormalGhost.mat");
                    if (handle.Status == AsyncOperationStatus.Succeeded)
                    {
                        renderer.material = handle.Result;
                        MaterialHandles.Add(handle);
                    }
                    else
                    {
                        Addressables.Release(handle);
                    }
                }
            }
        }


        // Kids use a smaller, lowered box. Both are reapplied every frame, so a change in age
        // resizes the collider.
        if (Collider && GameData.Instance)
        {
            if (kid)
            {
                Collider.center = _childBoxOffset;
                Collider.size = _childBoxSize;
            }
            else
            {
                Collider.center = _adultBoxOffset;
                Collider.size = _adultBoxSize;
            }
        }


        // Outside cutscenes, a human's face comes from OverrideFaceState, either the field or the
        // stat copied into it, or else from SetDefaultFaceState with the graveyard mood flags.
        if (Character != null && Character.Type == AnimalType.HUMAN && GameData.Instance)
        {
            if (GameData.Instance.CutsceneMode == CutsceneMode.NONE
                || GameData.Instance.CutsceneMode == CutsceneMode.FISHING)
            {
                var of = (int)Character.GetStat("OverrideFaceState", -1);
                if (of != -1)
                {
                    OverrideFaceState = of;
                }

                if (OverrideFaceState != -1)
                {
                    faceStateSet =  this.SpriteReferences.SetFaceState(OverrideFaceState, kid, Character.Gender);
                }
                else
                {
                    faceStateSet = this.SpriteReferences.SetFaceState(SetDefaultFaceState(Character, _graveyardSad, _graveyardMeh,
                            _graveyardHappy),
                        kid, Character.Gender, Character);
                }
            }
        }

        // The blink timer runs on unscaled time. It is reset even when the blink is skipped
        // because a face state was applied this frame.
        _timeUntilBlink -= Time.unscaledDeltaTime;
        if (Character != null && Character.Type == AnimalType.HUMAN && _timeUntilBlink < 0)
        {
            SetBlinkTime();
            foreach (var animator in _animators)
            {
                if (!faceStateSet)
                {
                    animator.SetTrigger("Blink");
                }
            }
        }

        bool easelPresent = false;
        bool easelFlip = false;
        Vector3 easelPosition = Vector3.zero;
        // An easel is shown while the character stands with a stopped agent at a destination
        // offering the Painting_Start preset. RIGHT-type facings mirror it by negating the
        // offset's x and the rotation's y.
        if (Character != null && Character.Location != null && !Character.Location.Traveling
            && Character.Location.First != null && Character.Location.First.Animations != null
            && _agent != null && _agent.enabled && _agent.isStopped)
        {
            bool matching = false;
            foreach (var anim in Character.Location.First.Animations)
            {
                if (anim.Preset == "Painting_Start")
                {
                    matching = true;
                    break;
                }
            }
            if (matching)
            {
                easelPosition = Character.Location.First.Position;
                easelPresent = true;
                if (Character.Location.First.Facing == Facing.RIGHT || Character.Location.First.Facing == Facing.RIGHT_FRONT ||
                    Character.Location.First.Facing == Facing.RIGHT_BACK)
                {
                    easelFlip = true;
                }

            }
        }
        // Created once and destroyed as soon as the conditions lapse, so at most one easel exists
        // per character.
        if (easelPresent && CurrentEasel == null)
        {
            CurrentEasel = Instantiate(EaselPrefab, easelPosition + new Vector3(EaselOffest.x*(easelFlip ? -1 : 1), EaselOffest.y, EaselOffest.z), Quaternion.Euler(EaselRotation.x, EaselRotation.y * (easelFlip ? -1 : 1), EaselRotation.z));
            if (GameData.Instance != null && GameData.Instance.Tags.ContainsKey(Character))
            {
                if (GameData.Instance.Tags[Character].Contains("Ghost"))
                {
                    var r = CurrentEasel.GetComponentsInChildren<Renderer>();
                    foreach (var rr in r)
                    {
                        rr.material = GhostMaterial;
                    }
                }

                // Seeing a simulation character paint records Painting as a known hobby for it.
                if (!Character.LivesOff && GameData.Instance.CurrentSimulation.Characters.Contains(Character))
                {
                    if (!GameData.Instance.KnownHobbies.ContainsKey(Character))
                    {
                        GameData.Instance.KnownHobbies[Character] = new HashSet<string>();
                    }

                    GameData.Instance.KnownHobbies[Character].Add("Painting");
                }
            }
        }
        else if (!easelPresent && CurrentEasel != null)
        {
            DestroyImmediate(CurrentEasel);
            CurrentEasel = null;
        }

        // Decides which bird prefab, if any, sits on this character. The player's bird comes from
        // the BirdEntity stat, but only in Farmhouse scenes and only when that entity has a
        // BirdPrefab value. Hecate-tagged characters get an owl.
        var bird = false;
        var birdP = string.Empty;
        if (GameData.Instance != null && Character != null)
        {
            if (GameData.Instance.PlayerCharacter == Character)
            {
                var bid = Character.GetStat("BirdEntity");
                if (bid != 0)
                {
                    if (GameData.Instance._atlas == null || !GameData.Instance._atlas.CurrentScene.Contains("Farmhouse"))
                    {
                        bird = false;
                    }
                    else if (GameData.Instance.CurrentSimulation.EntitiesById.ContainsKey(bid) &&
                        GameData.Instance.CurrentSimulation.EntitiesById[bid].EntityState.Base.Values.ContainsKey("BirdPrefab"))
                    {
                        bird = true;
                        birdP = GameData.Instance.CurrentSimulation.EntitiesById[bid].EntityState.Base
                            .Values["BirdPrefab"];
                    }
                    else
                    {
                        bird = false;
                    }
                }
            }
            else
            if (GameData.Instance.Tags.ContainsKey(Character) && GameData.Instance.Tags[Character].Contains("Hecate"))
            {
                bird = true;
                birdP = "Assets/Animals/Prefabs/Owl.prefab";
            }

            if (bird)
            {
                // Rebuilt only when the prefab path changes. Old instances and handles are cleared
                // first, then each parent gets its own instance and handle.
                if (birdP != _currentBird)
                {
                    foreach (var t in BirdParents)
                    {
                        t.SetActive(false);
                    }

                    _currentBird = string.Empty;
                    ClearBirdHandles();
                    foreach (var t in BirdParents)
                    {
                        if (GameData.Instance.PrefabReferences.AllPrefabPaths.ContainsKey(birdP))
                        {
                            var handle = FarmSceneManager.LoadAddressableImmediate<GameObject>(birdP);
                            if (handle.Status == AsyncOperationStatus.Succeeded)
                            {
                                Instantiate(handle.Result, t.transform);
                                t.SetActive(true);
                                _currentBird = birdP;
                                BirdHandles.Add(handle);
                            }
                            else
                            {
                                Addressables.Release(handle);
                            }
                        }
                    }
                }
            }
            else
            {
                // Any frame without a bird zeroes the BirdEntity stat, including a player outside
                // Farmhouse scenes, and removes the bird props.
                Character.SetStat("BirdEntity", 0);
                foreach (var t in BirdParents)
                {
                    if (t.activeSelf)
                    {
                        t.SetActive(false);
                    }
                }

                _currentBird = string.Empty;
                ClearBirdHandles();
            }
        }
    }

    /// <summary>
    /// Returns true when the visibility setting is not OFF and either it is not FAMILY_ONLY, or the
    /// character is the player or has the player recorded as Spouse in Family. It returns false
    /// when GameData is missing.
    /// </summary>
    public static bool ShowPregnant(SocialSimulator.Data.Character c)
    {
        if (GameData.Instance)
        {
            if (GameData.Instance.VisiblePregnancy != VisiblePregnancy.OFF)
            {
                if (GameData.Instance.VisiblePregnancy == VisiblePregnancy.FAMILY_ONLY)
                {
                    var isPlayer = c == GameData.Instance.PlayerCharacter;
                    if (!isPlayer && GameData.Instance.Family.ContainsKey(c))
                    {
                        foreach (var rel in GameData.Instance.Family[c])
                        {
                            if (rel.Item1 == GameData.Instance.PlayerCharacter && rel.Item2 == "Spouse")
                            {
                                return true;
                            }
                        }
                    }

                    if (isPlayer)
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
        }

        return false;
    }


    /// <summary>
    /// Chooses a default face number by a priority chain in which the first match wins, through
    /// setDefault: player death, vomiting, fishing, sickness conditions, drunk, sleepy, graveyard
    /// mood, named diseases, proposals, insults, gifts, the FaceState stat, then NPC-only traits.
    /// No match gives 0.
    /// </summary>
    public static int SetDefaultFaceState(SocialSimulator.Data.Character c, bool graveyardSad = false, bool graveyardMeh = false, bool graveyardHappy = false)
    {
        var setDefault = false;
        var defaultFaceState = 0;
        var tags = GameData.Instance.Tags.ContainsKey(c)
                       ? GameData.Instance.Tags[c]
                       : new List<string>();
        var traits = GameData.Instance.Traits.ContainsKey(c) ? GameData.Instance.Traits[c] : new string[0];

        {
            if (!setDefault && c.CurrentTask != null && c.CurrentTask.BaseTask == BaseTask.Death
                             && GameData.Instance != null && c == GameData.Instance.PlayerCharacter)
            {
                defaultFaceState = 10;
                setDefault = true;
            }

            // Vomiting needs the stat above nine tenths of its range maximum (Item3) and still
            // rising. Example: a maximum of 100 puts the threshold at 90.
            if (!setDefault && c.GetStat("Vomit") > SocialSimulator.Data.Character.GetStatRange("Vomit").Item3 / 10 * 9
                            && c.GetStatDelta("Vomit", 0) > 0)
            {
                defaultFaceState = 8;
                setDefault = true;
            }

            // The two fishing checks ignore setDefault, so they replace a death or vomit face for
            // the player. The surprise check comes last, so it beats the plain fishing face.
            if (c == GameData.Instance.PlayerCharacter && GameData.Instance.CutsceneMode == CutsceneMode.FISHING)
            {
                defaultFaceState = 12;
                setDefault = true;
            }

            if (c == GameData.Instance.PlayerCharacter && GameData.Instance.IsFishingSuprised())
            {
                defaultFaceState = 11;
                setDefault = true;
            }

            if (!setDefault)
            {
                if (c.HasCondition(SocialSimulator.Data.Condition.DeathImminent) ||
                    c.HasCondition(SocialSimulator.Data.Condition.Dizzy)
                    || c.HasCondition(SocialSimulator.Data.Condition.Nauseated) ||
                    c.HasCondition(SocialSimulator.Data.Condition.Hungry)
                    || c.HasCondition(SocialSimulator.Data.Condition.Starving))
                {
                    defaultFaceState = 7;
                    setDefault = true;
                }
            }

            if (!setDefault)
            {
                if (c.HasCondition(SocialSimulator.Data.Condition.Drunk))
                {
                    defaultFaceState = 15;
                    setDefault = true;
                }
            }

            if (!setDefault)
            {
                if (c.HasCondition(SocialSimulator.Data.Condition.Sleepy) ||
                    c.HasCondition(SocialSimulator.Data.Condition.Exhausted))
                {
                    defaultFaceState = 14;
                    setDefault = true;
                }
            }

            // Graveyard moods rank below conditions: sad first, then meh, then happy.
            if (!setDefault && graveyardSad)
            {
                defaultFaceState = 4;
                setDefault = true;
            }
            if (!setDefault && graveyardMeh)
            {
                defaultFaceState = 13;
                setDefault = true;
            }
            if (!setDefault && graveyardHappy)
            {
                defaultFaceState = 15;
                setDefault = true;
            }
            

            // Only the first matching disease for this character is used. Diseases not named here
            // fall through to the later rules.
            if (!setDefault)
            {
                foreach (var disease in GameData.Instance.Diseases)
                {
                    if (disease.Character == c)
                    {
                        if (disease.Disease.Name == "Smallpox" || disease.Disease.Name == "Dysentery")
                        {
                            defaultFaceState = 4;
                            setDefault = true;
                            break;
                        }

                        if (disease.Disease.Name == "Influenza")
                        {
                            defaultFaceState = 7;
                            setDefault = true;
                            break;
                        }

                        if (disease.Disease.Name == "TB" || disease.Disease.Name == "Malaria")
                        {
                            defaultFaceState = 6;
                            setDefault = true;
                            break;
                        }
                    }
                }
            }

            if (!setDefault)
            {
                // A proposal counts only if the character is married; Married decides this.
                if (GameData.Instance.Proposed.ContainsKey(c) &&
                    GameData.Instance.Proposed[c] > 0 && GameData.Instance.Married(c))
                {
                    defaultFaceState = 1;
                    setDefault = true;
                }

                // Insulted characters look different by tag: Friendly, then Polite, then any
                // other.
                if (!setDefault && GameData.Instance.Insulted.ContainsKey(c) &&
                    GameData.Instance.Insulted[c] > 0)
                {
                    if (tags.Contains("Friendly"))
                    {
                        defaultFaceState = 4;
                        setDefault = true;
                    }
                    else if (tags.Contains("Polite"))
                    {
                        defaultFaceState = 9;
                        setDefault = true;
                    }
                    else
                    {
                        defaultFaceState = 3;
                        setDefault = true;
                    }
                }

                if (!setDefault
                    && GameData.Instance.GivenGoodGift.Contains(c))
                {
                    defaultFaceState = 1;
                    setDefault = true;
                }

                if (!setDefault
                    && GameData.Instance.GivenBadGift.Contains(c))
                {
                    defaultFaceState = 9;
                    setDefault = true;
                }

                if (!setDefault
                    && c.HasStat("FaceState"))
                {
                    defaultFaceState = (int)c.GetStat("FaceState");
                    setDefault = true;
                }

                // Trait-based faces are never used for the player character.
                if (c != GameData.Instance.PlayerCharacter)
                {
                    if (!setDefault && traits.Contains("Cruel"))
                    {
                        if (tags.Contains("Elderly"))
                        {
                            defaultFaceState = 3;
                            setDefault = true;
                        }
                        else
                        {
                            defaultFaceState = 2;
                            setDefault = true;
                        }
                    }

                    if (!setDefault && tags.Contains("Frustrated"))
                    {
                        defaultFaceState = 13;
                        setDefault = true;
                    }

                    if (!setDefault && traits.Contains("Dull"))
                    {
                        defaultFaceState = 9;
                        setDefault = true;
                    }

                    if (!setDefault && traits.Contains("Shy"))
                    {
                        defaultFaceState = 5;
                        setDefault = true;
                    }
                }
            }
        }
        return defaultFaceState;
    }

    void SetBlinkTime()
    {
        // Uniform delay between MinTime and MaxTime. Example: 1 + (5 − 1) × 0.5 = 3 seconds.
        _timeUntilBlink = MinTime + (MaxTime - MinTime) * (float) r.NextDouble();
    }

    /// <summary>
    /// Wandering state used by robots: _locationIndex walks the scene's destinations,
    /// _nextAnimation steps through a destination's animations in order, _moveOnReset requests a
    /// move at the next idle reset, and _wait times destinations that have no animations.
    /// </summary>
    int _locationIndex = 0;
    int _nextAnimation = 0;
    bool _moveOnReset;
    float _wait;

    const float _waitTime = 1.0f;
    float _timeUntilBlink;
    /// <summary>
    /// Shared by every instance; only the blink delay uses it.
    /// </summary>
    static System.Random r;
    private bool _peInit;
    public float MinTime = 1f;
    public float MaxTime = 5f;

    /// <summary>
    /// Checks whether a closed gate explains a failed path. It plans once over Walkable only and
    /// once over Walkable plus Jump. If only the second succeeds in the gates' scene, it returns
    /// the gate next to the first matching corner of the jump route, together with that corner.
    /// Otherwise it returns (null, Vector3.zero).
    /// </summary>
    Tuple<GateInteractable, Vector3> IsGateBlocking(Vector3 destination)
    {

        var playerPath = new NavMeshPath();
        var doorPath = new NavMeshPath();
        // Starts from the agent position snapped onto the NavMesh within 2 units, so both paths
        // begin on the mesh.
        NavMesh.SamplePosition(_agent.transform.position, out var adjustedPosition, 2, -1 /*Everything*/);
        // Area masks are bit sets indexed by area number; mask2 adds the Jump area on top of
        // Walkable.
        var mask = 1 << NavMesh.GetAreaFromName("Walkable");
        var mask2 = mask | (1 << NavMesh.GetAreaFromName("Jump"));

        NavMesh.CalculatePath(adjustedPosition.position, destination,
            new NavMeshQueryFilter {areaMask = mask, agentTypeID = 0}, playerPath);
        NavMesh.CalculatePath(adjustedPosition.position, destination,
            new NavMeshQueryFilter {areaMask = mask2, agentTypeID = 0}, doorPath);

        if (GameData.Instance)
        {
            if (GameData.Instance.CurrentGatesScene == gameObject.scene.name
                && playerPath.status != NavMeshPathStatus.PathComplete
                && doorPath.status == NavMeshPathStatus.PathComplete)
            {
                int bestPoint = -1;
                GateInteractable gate = null;
                // Corners are scanned in path order, so the gate nearest the start of the route
                // wins. A corner matches a closed gate when it lies within about 0.22 units (0.05
                // squared) of either of the gate's two stored points.
                for (int i = 0; i < doorPath.corners.Length; i++)
                {
                    foreach (var doorData in GameData.Instance.CurrentGates)
                    {
                        // Every gate entity needs an Open status entry; gates marked open are
                        // ignored.
                        if (doorData.Item1.EntityData.Entity.EntityState.Status["Open"] == 0)
                        {
                            if ((doorPath.corners[i] - doorData.Item2).sqrMagnitude < 0.05f)
                            {
                                bestPoint = i;
                                gate = doorData.Item1;
                                break;
                            }
                            else if ((doorPath.corners[i] - doorData.Item3).sqrMagnitude < 0.05f)
                            {
                                bestPoint = i;
                                gate = doorData.Item1;
                                break;
                            }
                        }
                    }

                    if (bestPoint != -1)
                    {
                        break;
                    }
                }

                if (gate != null)
                {
                    return new Tuple<GateInteractable, Vector3>(gate, doorPath.corners[bestPoint]);
                }
            }
        }

        return new Tuple<GateInteractable, Vector3>(null, Vector3.zero);
    }

    /// <summary>
    /// Robot wandering: picks the next destination in the current scene, skipping any without local
    /// distance data. It teleports there if the atlas reports no route, and otherwise starts a Move
    /// task toward it.
    /// </summary>
    void MoveToNextPlace()
    {
        _locationIndex++;
        // The index wraps around. Example: with 5 destinations, index 4 advances to 0.
        _locationIndex = _locationIndex % GameData.Instance._atlas
            .DestinationsBySceneAndName[
                GameData.Instance._atlas.CurrentScene].Count;

        // Indexing relies on the dictionary's Values order, which must stay the same between calls
        // for the sequence to advance steadily.
        var locationKey =  new List<UnityDestination>(GameData.Instance._atlas
            .DestinationsBySceneAndName[
                GameData.Instance._atlas.CurrentScene].Values)[_locationIndex];

        while (!GameData.Instance._atlas.LocalDistances.ContainsKey(locationKey)
               || GameData.Instance._atlas.LocalDistances[locationKey].Count == 0)
        {
            _locationIndex++;
            _locationIndex = _locationIndex % GameData.Instance._atlas
                .DestinationsBySceneAndName[
                    GameData.Instance._atlas.CurrentScene].Count;
            
            locationKey =  new List<UnityDestination>(GameData.Instance._atlas
                .DestinationsBySceneAndName[
                    GameData.Instance._atlas.CurrentScene].Values)[_locationIndex];
        }

        var path = GameData.Instance._atlas.Distance(Character.Location, locationKey, Character.Allowances);
        // No route: the character's location is replaced outright and the transform snapped to the
        // destination. The agent is enabled only for on-grid spots, and _wait and _moveOnReset are
        // left unchanged.
        if (path.Item2 == null)
        {
            Character.Location = new UnityLocation()
            {
                First = locationKey,
                DistanceFromFirst = 0,
                Traveling = false,
                LastKnownLocation = new SerializableVector3(locationKey.Position),
                Scene = locationKey.Scene
            };
            transform.position = locationKey.Position;
            if (locationKey.OffGrid)
            {
                _agent.enabled = false;
            }
            else
            {
                _agent.enabled = true;
            }
        }

        else
        {
            // The current task is cancelled before the Move task is set, so the simulation drops
            // whatever it was doing. Only this branch resets the wait timer and the pending move.
            Character.CancelTask();
            Character.CurrentTask = new CurrentTask
            {
                BaseTask = BaseTask.Move, Destination = locationKey, Status = new Dictionary<string, string>(),
                TargetEntity = null, Targets = new Dictionary<int, Item>()
            };

            GameData.Instance._atlas.StartTravel(Character.Location, locationKey, Character.Allowances);
            _wait = 0;
            _moveOnReset = false;
        }
    }

    /// <summary>
    /// Fills currentTask and the two item slots from the destination for this frame. With
    /// repressAnimations set, no new animation is chosen and robots do not move on, but an
    /// animation already picked and the alternate or default idles still apply.
    /// </summary>
    void IdleLocationAnimation(UnityLocation unityLocation, ref BaseItem itemOverride, ref BaseItem itemOverride2,
        ref int currentTask, bool repressAnimations = false)
    {
        if (!repressAnimations)
        {
            // Idle animations freeze while a menu is open, except in fishing mode.
            if (!GameData.Instance.MenuOpen || GameData.Instance.CutsceneMode == CutsceneMode.FISHING)
            {
                if (unityLocation.First.Animations != null && unityLocation.First.Animations.Length > 0)
                {
                    _countdownToNext -= Time.unscaledDeltaTime;

                    // Resets the cycle on arrival, or when a playing animation has timed out. It
                    // clears the choice and waits a random gap between IdleMinTime and
                    // IdleMaxTime, for example 2 + 0.25 × (6 − 2) = 3 seconds, then runs a pending
                    // robot move.
                    if (_idleReset || (_countdownToNext <= 0 && _currentAnimationIndex != -1))
                    {
                        _idleReset = false;
                        _currentAnimationIndex = -1;
                        _countdownToNext = unityLocation.First.IdleMinTime +
                                          (float) _r.NextDouble() *
                                          (unityLocation.First.IdleMaxTime - unityLocation.First.IdleMinTime);
                        
                        if (_moveOnReset)
                        {
                            MoveToNextPlace();
                        }
                    }

                    // Once the gap runs out with nothing chosen, a destination animation is picked
                    // and its own MinTime..MaxTime duration is drawn.
                    if (_currentAnimationIndex == -1 && _countdownToNext <= 0)
                    {
                        // Robots play the animations in order. When the sequence wraps to 0, they
                        // move on at the next reset. Example: with three animations, picking index
                        // 2 makes _nextAnimation 0 and sets _moveOnReset.
                        if (_robot)
                        {
                            if (unityLocation.First.Animations.Length > 0)
                            {
                                _nextAnimation = _nextAnimation % unityLocation.First.Animations.Length;
                                _currentAnimationIndex = _nextAnimation;
                                _nextAnimation++;
                                _nextAnimation = _nextAnimation % unityLocation.First.Animations.Length;
                                if (_nextAnimation == 0)
                                {
                                    _moveOnReset = true;
                                }

                                var anim = unityLocation.First.Animations[_currentAnimationIndex];
                                if (GameData.Instance.DestinationAnimationPresets.ContainsKey(anim.Preset))
                                {
                                    anim = GameData.Instance.DestinationAnimationPresets[anim.Preset];
                                }

                                _countdownToNext = anim.MinTime + (float) _r.NextDouble() * (anim.MaxTime - anim.MinTime);
                            }
                        }
                        else
                        {
                            // Other characters pick uniformly among the animations whose tags
                            // match. The tags checked are the character's own plus context tags:
                            // social tags from the location, Wedding during wedding hours,
                            // GraveyardSad, and Lantern once the festival release applies.
                            var charTags = GameData.Instance.Tags.ContainsKey(Character)
                                               ? GameData.Instance.Tags[Character]
                                               : new List<string>();
                            var matches = new bool[unityLocation.First.Animations.Length];
                            var totalMatches = 0;
                            var lTags = GameData.Instance.GetSocialTags(unityLocation);
                            var tags = lTags == null ? null : lTags.ToList();

                            if (GameData.Instance._atlas.CurrentScene == "Section_01_TownHall"
                                && GameData.Instance.ConfigData.SocialParameters.WeddingStartTime <= GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay()
                                && GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay() < GameData.Instance.ConfigData.SocialParameters.WeddingEndTime
                                && GameData.Instance.Weddings.ContainsKey(GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime / GameData.SECONDS_IN_A_DAY))
                            {
                                if (tags == null)
                                {
                                    tags = new List<string>();
                                }

                                tags.Add("Wedding");
                            }

                            if (_graveyardSad)
                            {
                                if (tags == null)
                                {
                                    tags = new List<string>();
                                }

                                tags.Add("GraveyardSad");
                            }

                            if (GameData.Instance.LanternFestivalData != null)
                            {
                                if (Character == GameData.Instance.PlayerCharacter)
                                {
                                    if (GameData.Instance.CutsceneMode == CutsceneMode.TOTAL
                                        && !GameData.Instance.LanternFestivalData.PlayerReleased
                                        && GameData.Instance.CurrentCutscene.LanternTime > 0
                                        && Time.time - GameData.Instance.CurrentCutscene.LanternTime > 5)
                                    {
                                        if (tags == null)
                                        {
                                            tags = new List<string>();
                                        }

                                        tags.Add("Lantern");
                                    }
                                }
                                else
                                {
                                    var index = -1;
                                    for (int i = 0; i < GameData.Instance.LanternFestivalData.Participants.Length; i++)
                                    {
                                        if (GameData.Instance.LanternFestivalData.Participants[i] == Character)
                                        {
                                            index = i;
                                            break;
                                        }
                                    }

                                    if (GameData.Instance.CutsceneMode == CutsceneMode.TOTAL)
                                    {
                                        if (index != -1 && GameData.Instance.LanternFestivalData.ReleaseTime[index] != 0
                                            && GameData.Instance.CurrentCutscene.LanternTime > 0
                                            && (Time.time - GameData.Instance.CurrentCutscene.LanternTime) * 60 > GameData.Instance.LanternFestivalData.ReleaseTime[index] - 75600)
                                        {
                                            if (tags == null)
                                            {
                                                tags = new List<string>();
                                            }

                                            tags.Add("Lantern");
                                        }
                                    }
                                    else
                                    {
                                        if (index != -1 && GameData.Instance.LanternFestivalData.ReleaseTime[index] != 0
                                            && GameData.Instance.LanternFestivalData.ReleaseTime[index] <=
                                            GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay())
                                        {
                                            if (tags == null)
                                            {
                                                tags = new List<string>();
                                            }

                                            tags.Add("Lantern");
                                        }
                                    }
                                }
                            }

                            // Context tags are placed before the character tags in one list only
                            // when there are any. Otherwise the character's own tag list is used
                            // unchanged.
                            if (tags != null && tags.Count > 0)
                            {
                                tags.AddRange(charTags);
                                charTags = tags;
                            }

                            // Preset names are resolved to their shared definitions before
                            // matching, so presets carry the tags.
                            for (int i = 0; i < matches.Length; i++)
                            {
                                var anim = unityLocation.First.Animations[i];
                                if (GameData.Instance.DestinationAnimationPresets.ContainsKey(anim.Preset))
                                {
                                    anim = GameData.Instance.DestinationAnimationPresets[anim.Preset];
                                }

                                matches[i] = TagsMatch(anim.Tags, charTags);
                                if (matches[i])
                                {
                                    totalMatches++;
                                }
                            }

                            if (totalMatches > 0)
                            {
                                _currentAnimationIndex = 0;
                                // which counts down over the matching entries only. Example:
                                // matches [F, T, F, T] with which = 1 gives index 3.
                                var which = _r.Next(totalMatches);

                                for (int i = 0; i < matches.Length; i++)
                                {
                                    if (matches[i])
                                    {
                                        if (which == 0)
                                        {
                                            _currentAnimationIndex = i;
                                            break;
                                        }

                                        which--;
                                    }
                                }

                                var anim = unityLocation.First.Animations[_currentAnimationIndex];
                                if (GameData.Instance.DestinationAnimationPresets.ContainsKey(anim.Preset))
                                {
                                    anim = GameData.Instance.DestinationAnimationPresets[anim.Preset];
                                }

                                _countdownToNext = anim.MinTime + (float) _r.NextDouble() * (anim.MaxTime - anim.MinTime);
                            }
                            else
                            {
                                // No match: wait another idle gap and try again later.
                                _countdownToNext = unityLocation.First.IdleMinTime +
                                                  (float) _r.NextDouble() *
                                                  (unityLocation.First.IdleMaxTime -
                                                   unityLocation.First.IdleMinTime);
                            }
                        }
                    }

                    // While a destination animation is chosen, AnimationTrigger is set every
                    // frame.
                    if (_currentAnimationIndex != -1)
                    {
                        foreach (var animator in _animators)
                        {
                            animator.SetTrigger("AnimationTrigger");
                        }

                        var anim = unityLocation.First.Animations[_currentAnimationIndex];
                        // A different animation entry (compared by reference) forgets the previous
                        // idle choice and item indices, so the new entry draws fresh items.
                        if (_previousAnimations != anim)
                        {
                            _previousAnimations = anim;
                            _previousIdle = null;
                            _previousDestination = null;
                            ItemGroupIndex = -1;
                            ItemGroupIndex2 = -1;
                        }

                        if (GameData.Instance.DestinationAnimationPresets.ContainsKey(anim.Preset))
                        {
                            anim = GameData.Instance.DestinationAnimationPresets[anim.Preset];
                        }

                        currentTask = anim.Animation;

                        if (anim.ItemGroup != ItemGroup.NONE)
                        {
                            // During the lantern festival the player's lantern group uses the
                            // festival's chosen item, found by id. Otherwise a random member is
                            // drawn once and kept until the animation changes.
                            if (anim.ItemGroup == ItemGroup.EVENT_LANTERN && Character == GameData.Instance.PlayerCharacter
                                                                          && GameData.Instance.LanternFestivalData != null
                                                                          && GameData.Instance.LanternFestivalData.ItemId != 0)
                            {
                                if (ItemGroupIndex == -1)
                                {
                                    for (int i = 0; i < GameData.ItemGroups[anim.ItemGroup].Length; i++)
                                    {
                                        if (GameData.ItemGroups[anim.ItemGroup][i].Id == GameData.Instance.LanternFestivalData.ItemId)
                                        {
                                            ItemGroupIndex = i;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            if (ItemGroupIndex == -1)
                            {
                                ItemGroupIndex = _r.Next(GameData.ItemGroups[anim.ItemGroup].Length);
                            }

                            itemOverride = GameData.ItemGroups[anim.ItemGroup][ItemGroupIndex];
                        }
                        else if (BaseItem.AllItemsById.ContainsKey(anim.ItemId))
                        {
                            itemOverride = BaseItem.AllItemsById[anim.ItemId];
                        }

                        // Same selection for the second hand, with its own index.
                        if (anim.ItemGroup2 != ItemGroup.NONE)
                        {
                            if (anim.ItemGroup2 == ItemGroup.EVENT_LANTERN && Character == GameData.Instance.PlayerCharacter
                                                                           && GameData.Instance.LanternFestivalData != null
                                                                           && GameData.Instance.LanternFestivalData.ItemId != 0)
                            {
                                if (ItemGroupIndex2 == -1)
                                {
                                    for (int i = 0; i < GameData.ItemGroups[anim.ItemGroup2].Length; i++)
                                    {
                                        if (GameData.ItemGroups[anim.ItemGroup2][i].Id == GameData.Instance.LanternFestivalData.ItemId)
                                        {
                                            ItemGroupIndex2 = i;
                                            break;
                                        }
                                    }
                                }
                            }
                            else
                            if (ItemGroupIndex2 == -1)
                            {
                                ItemGroupIndex2 = _r.Next(GameData.ItemGroups[anim.ItemGroup2].Length);
                            }

                            itemOverride2 = GameData.ItemGroups[anim.ItemGroup2][ItemGroupIndex2];
                        }
                        else if (BaseItem.AllItemsById.ContainsKey(anim.ItemId2))
                        {
                            itemOverride2 = BaseItem.AllItemsById[anim.ItemId2];
                        }
                    }
                }
            }
        }

        // Robots at a destination with no animations move on after _waitTime unscaled seconds.
        // _wait is only reset when MoveToNextPlace starts travel.
        if (_robot && !repressAnimations && !GameData.Instance.MenuOpen && unityLocation.First.Animations != null
            && unityLocation.First.Animations.Length == 0)
        {
            _wait += Time.unscaledDeltaTime;
            if (_wait > _waitTime)
            {
                MoveToNextPlace();
            }
        }

        if (unityLocation.First.AlternateIdles != null)
        {
            // Alternate idles apply whenever no destination animation is active: none chosen,
            // repressed, menu open, or the destination has none. The first one whose tags match
            // wins.
            if (_currentAnimationIndex == -1 || repressAnimations || GameData.Instance.MenuOpen
                || unityLocation.First.Animations == null
                || unityLocation.First.Animations.Length == 0)
            {
                AlternateIdle use = null;
                for (int i = 0; i < unityLocation.First.AlternateIdles.Length; i++)
                {
                    var charTags = GameData.Instance.Tags.ContainsKey(Character)
                                       ? GameData.Instance.Tags[Character]
                                       : new List<string>();
                    var test = unityLocation.First.AlternateIdles[i];
                    if (TagsMatch(test.Tags, charTags))
                    {
                        use = test;
                        break;
                    }
                }

                if (use != null)
                {
                    // A different alternate idle resets the remembered choices and item indices,
                    // as the animation path does.
                    if (!use.Equals(_previousIdle))
                    {
                        _previousAnimations = null;
                        _previousIdle = use;
                        _previousDestination = null;
                        ItemGroupIndex = -1;
                        ItemGroupIndex2 = -1;
                    }

                    // The check is on the destination's IdleAnimation, but the value written is
                    // the alternate idle's own Animation.
                    if (unityLocation.First.IdleAnimation != -1)
                    {
                        currentTask = use.Animation;
                    }

                    if (use.ItemGroup != ItemGroup.NONE)
                    {
                        if (ItemGroupIndex == -1)
                        {
                            ItemGroupIndex = _r.Next(GameData.ItemGroups[use.ItemGroup].Length);
                        }

                        itemOverride = GameData.ItemGroups[use.ItemGroup][ItemGroupIndex];
                    }
                    else if (BaseItem.AllItemsById.ContainsKey(use.ItemId))
                    {
                        itemOverride = BaseItem.AllItemsById[use.ItemId];
                    }

                    if (use.ItemGroup2 != ItemGroup.NONE)
                    {
                        if (ItemGroupIndex2 == -1)
                        {
                            ItemGroupIndex2 = _r.Next(GameData.ItemGroups[use.ItemGroup2].Length);
                        }

                        itemOverride2 = GameData.ItemGroups[use.ItemGroup2][ItemGroupIndex2];
                    }
                    else if (BaseItem.AllItemsById.ContainsKey(use.ItemId2))
                    {
                        itemOverride2 = BaseItem.AllItemsById[use.ItemId2];
                    }
                }
                else
                {
                    // Without a matching alternate, the destination's plain idle is used. A new
                    // destination resets the item indices so its item group draws fresh.
                    if (_previousDestination != unityLocation.First)
                    {
                        _previousAnimations = null;
                        _previousIdle = null;
                        _previousDestination = unityLocation.First;
                        ItemGroupIndex = -1;
                        ItemGroupIndex2 = -1;
                    }

                    // The plain idle pose and its items apply only when not travelling.
                    if (!unityLocation.Traveling)
                    {
                        if (unityLocation.First.IdleAnimation != -1)
                        {
                            currentTask = unityLocation.First.IdleAnimation;
                        }

                        if (unityLocation.First.IdleItemGroup != ItemGroup.NONE)
                        {
                            if (ItemGroupIndex == -1)
                            {
                                ItemGroupIndex = _r.Next(GameData.ItemGroups[unityLocation.First.IdleItemGroup].Length);
                            }

                            itemOverride = GameData.ItemGroups[unityLocation.First.IdleItemGroup][ItemGroupIndex];
                        }
                        else if (BaseItem.AllItemsById.ContainsKey(unityLocation.First.IdleItemId))
                        {
                            itemOverride = BaseItem.AllItemsById[unityLocation.First.IdleItemId];
                        }

                        if (unityLocation.First.IdleItemGroup2 != ItemGroup.NONE)
                        {
                            if (ItemGroupIndex2 == -1)
                            {
                                ItemGroupIndex2 =
                                    _r.Next(GameData.ItemGroups[unityLocation.First.IdleItemGroup2].Length);
                            }

                            itemOverride2 = GameData.ItemGroups[unityLocation.First.IdleItemGroup2][ItemGroupIndex2];
                        }
                        else if (BaseItem.AllItemsById.ContainsKey(unityLocation.First.IdleItemId2))
                        {
                            itemOverride2 = BaseItem.AllItemsById[unityLocation.First.IdleItemId2];
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Every tag must hold for the result to be true. A leading '!' means the character must not
    /// have that tag. Example: ["Adult", "!Ghost"] matches ["Adult"] but not ["Adult", "Ghost"]. An
    /// empty tag array matches everyone.
    /// </summary>
    bool TagsMatch(string[] tags, List<string> characterTags)
    {
        for (int i = 0; i < tags.Length; i++)
        {
            var tag = tags[i];
            var inverted = false;
            if (tag[0] == '!')
            {
                tag = tag.Substring(1);
                inverted = true;
            }

            // For an inverted tag, contains starts true and becomes false on a match. For a normal
            // tag, it starts false and becomes true on a match.
            var contains = inverted;
            for (int j = 0; j < characterTags.Count; j++)
            {
                if (inverted)
                {
                    if (tag == characterTags[j])
                    {
                        contains = false;
                        break;
                    }
                }
                else
                {
                    if (tag == characterTags[j])
                    {
                        contains = true;
                        break;
                    }
                }
            }

            if (!contains)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Chosen members of the item groups in use. -1 means pick again on the next use. They are
    /// reset whenever the animation, alternate idle or destination changes.
    /// </summary>
    int ItemGroupIndex = -1;
    int ItemGroupIndex2 = -1;

    /// <summary>
    /// The last animation entry, alternate idle and destination used. They are compared to decide
    /// when the item indices reset.
    /// </summary>
    DestinationAnimations _previousAnimations;
    AlternateIdle _previousIdle;
    UnityDestination _previousDestination;

    /// <summary>
    /// Lets the lantern go at most once. For the player this is guarded by PlayerReleased; for a
    /// participant, ReleaseTime is zeroed. Setting _currentAnimationIndex to 1 switches to the
    /// destination's second animation. A copy of the held sprite is spawned under the
    /// LanternController and added to its Lanterns list.
    /// </summary>
    public void ReleaseLamp()
    {
        if (GameData.Instance.LanternFestivalData != null)
        {
            if (Character == GameData.Instance.PlayerCharacter
                && !GameData.Instance.LanternFestivalData.PlayerReleased)
            {
                GameData.Instance.LanternFestivalData.PlayerReleased = true;
                _currentAnimationIndex = 1;

                var festival = FindObjectOfType<LanternController>();
                if (festival)
                {
                    // The visible held renderer, front or back, supplies both the spawn pose and
                    // the sprite.
                    var renderer = SpriteReferences.FrontHeld.gameObject.activeInHierarchy ? SpriteReferences.FrontHeld : SpriteReferences.BackHeld;
                    var lamp = Instantiate(ItemPrefab, renderer.transform.position, renderer.transform.rotation,
                        festival.transform);
                    lamp.sprite = renderer.sprite;
                    festival.Lanterns.Add(lamp.gameObject);
                }
            }
            else
            {
                // Participants are looked up by position in Participants; that index also selects
                // their ReleaseTime.
                var index = -1;
                for (int i = 0; i < GameData.Instance.LanternFestivalData.Participants.Length; i++)
                {
                    if (GameData.Instance.LanternFestivalData.Participants[i] == Character)
                    {
                        index = i;
                        break;
                    }
                }

                if (index != -1)
                {
                    if (GameData.Instance.CutsceneMode == CutsceneMode.NONE
                        || GameData.Instance.CutsceneMode == CutsceneMode.TOTAL)
                    {
                        if (GameData.Instance.LanternFestivalData.ReleaseTime[index] != 0)
                        {
                            var release = false;
                            // Outside cutscenes the release waits for the time of day; in the
                            // total cutscene it happens once the cutscene's lantern time has
                            // started.
                            if (GameData.Instance.CutsceneMode == CutsceneMode.NONE)
                            {
                                release = GameData.Instance.LanternFestivalData.ReleaseTime[index] <= GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay();
                            }
                            else if (GameData.Instance.CurrentCutscene.LanternTime > 0)
                            {
                                release = true;
                            }

                            if (release)
                            {
                                GameData.Instance.LanternFestivalData.ReleaseTime[index] = 0;
                                _currentAnimationIndex = 1;

                                var festival = FindObjectOfType<LanternController>();
                                if (festival)
                                {
                                    var renderer = SpriteReferences.FrontHeld.gameObject.activeInHierarchy
                                                       ? SpriteReferences.FrontHeld
                                                       : SpriteReferences.BackHeld;
                                    var lamp = Instantiate(ItemPrefab, renderer.transform.position,
                                        renderer.transform.rotation,
                                        festival.transform);
                                    lamp.sprite = renderer.sprite;
                                    festival.Lanterns.Add(lamp.gameObject);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Destroys every child under each bird parent, then releases the stored handles and empties
    /// the list, so the next bird starts with no handles held.
    /// </summary>
    private void ClearBirdHandles()
    {
        foreach (var t in BirdParents)
        {
            foreach (Transform f in t.transform)
            {
                Destroy(f.gameObject);
            }
        }
        foreach (var a in BirdHandles)
        {
            Addressables.Release(a);
        }
        BirdHandles.Clear();
    }
}
