/*
 * Drives the player: each frame Update either moves the body directly while a building is placed
 * on the Section_02 plot, or steers a NavMeshAgent from stick input and click-started walks, then
 * refreshes the hover cursor and highlighter. The click handlers pick a target by raycast or grid
 * hover, choose a task the player character can run there, and pass it to GotoPoint. GotoPoint
 * picks the shortest reachable approach point and stores the pending work in _currentTask,
 * _currentInteractable or _actionAfter, which Update runs on arrival. A request for the task
 * already running, with matching target items, is parked in _afterTask and rechecked once that
 * task ends.
 */
using SocialSimulator.Data;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using System;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.SceneManagement;

/// <summary>
/// Expects a NavMeshAgent and a WalkingScript on the same object, both reached through
/// GetComponent. The pending-work fields below are shared by Update, GotoPoint, the click handlers
/// and the pet and gather helpers, and are cleared together whenever a walk is cancelled or
/// finished.
/// </summary>
public class PlayerScript : MonoBehaviour
{
    /// <summary>
    /// Set in Start rather than on load, so it is null until this component's first frame; a second
    /// PlayerScript would overwrite it when its own Start runs.
    /// </summary>
    public static PlayerScript Instance;

    /// <summary>
    /// Its position becomes the agent's first destination in Start, so the agent stays where it is
    /// until a click or stick input moves it.
    /// </summary>
    public Transform _playerTrans;
    public Terrain terrainMesh;

    public GameObject FrontWalk;
    public GameObject BackWalk;

    public PlayerStatusChange PlayerStatusChange;
    private static string _oldScene;
    private static Dictionary<string, string> SCENE_NAMES = new Dictionary<string, string>() { { "Section_00", "Debug Area" }, { "Section_01", "Town" }, { "Section_02", "Farm" }, { "Section_02_Cellar_01", "Cellar" }, { "Section_02_Interior_Farmhouse", "House" }, { "Section_01_Apothecary", "Apothecary" }, { "Section_01_Bakery", "Bakery" }, { "Section_01_Tavern", "Tavern" } };
    /// <summary>
    /// While true, stick input does not cancel a click-started walk or a running task; Update reads
    /// it only in that cancel test, so arrival handling still runs normally.
    /// </summary>
    public bool ForcedMove = false;
    public float gravity = 1.0F;

    /// <summary>
    /// Seconds of continuous stick input during a walk or task. It is reset to zero whenever the
    /// stick is idle, a blocking mode is on, or nothing is walking, so only unbroken input adds up.
    /// </summary>
    private float _currentMoveInputTime;
    /// <summary>
    /// Threshold for _currentMoveInputTime. With the default 0.15, a stick push held longer than
    /// 0.15 seconds (about ten frames at 60 fps) aborts the walk, while a shorter tap leaves it
    /// running.
    /// </summary>
    public float TimeToCancelClickedMove = 0.15f;
    /// <summary>
    /// Lower z limit for the placement cursor, in steps of PlotOffset from the spawner's z. With 7
    /// and an offset of 2 the cursor cannot go below spawner z plus 14.
    /// </summary>
    public int PlacementMinZ = 7;
    /// <summary>
    /// Placement-mode cursor speed in units per unscaled second; ordinary walking uses the agent's
    /// own speed instead.
    /// </summary>
    public float Speed = 5f;
    
    
    private Vector3 velocity;
    /// <summary>
    /// Fetched in Start and again in GotoPoint if still null; Update reads it every frame and
    /// relies on Start having run first.
    /// </summary>
    NavMeshAgent _agent;
    Vector3 _desVelocity;
    /// <summary>
    /// Target whose Interact receives _currentTask on arrival; the two are set together in
    /// GotoPoint and cleared together once Interact runs.
    /// </summary>
    Interactable _currentInteractable;
    /// <summary>
    /// Point actually sent to the agent after navmesh snapping. The arrival checks compare against
    /// it on the horizontal plane only, with its height replaced by the player's.
    /// </summary>
    Vector3 _actualDestination;
    /// <summary>
    /// Seconds after SpeechBubble2.LastUpdate during which DisallowInput rejects every click. With
    /// 0.2, a click 0.15 seconds after a bubble update is ignored and one 0.25 seconds after is
    /// handled.
    /// </summary>
    public float SpeechBubbleBuffer = 0.2f;


    /// <summary>
    /// Task to hand to _currentInteractable on arrival: the BaseTask, its target items by slot
    /// number, and extra status strings such as PlotTile, Rotation, Wall, X and Z.
    /// </summary>
    Tuple<BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>> _currentTask;
    /// <summary>
    /// A parked walk request: approach points, interactable, task, targets and status strings.
    /// Update replays it through GotoPoint once the player character's CurrentTask is null and no
    /// walk is running.
    /// </summary>
    Tuple<Vector3[], Interactable, BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>> _afterTask;
    /// <summary>
    /// Callback run on arrival when no interactable task is pending. GotoPoint writes it last, so a
    /// call without a callback clears any earlier one.
    /// </summary>
    Action _actionAfter;

    /// <summary>
    /// Path length at or under which a pet or gather spot counts as reached, so Pet or Gather
    /// starts at once instead of walking there first.
    /// </summary>
    public float PetDistance = 0.1f;
    /// <summary>
    /// Upper bound on the path length to a pet or gather spot. The searches start their best
    /// distance at this value, so spots whose complete path is this long or longer are never
    /// chosen.
    /// </summary>
    public float MaxToPetDistance = 5.0f;

    /// <summary>
    /// Radius that NavMesh.SamplePosition searches around a requested point. In GotoPoint a point
    /// with no navmesh within 4 units is used unsnapped; in the pet and gather searches it is
    /// skipped.
    /// </summary>
    const float navMeshSampleDistance = 4f;
    /// <summary>
    /// Multiplier on stoppingDistance for the remainingDistance arrival test; at 1 the agent counts
    /// as arrived once its remaining path is no longer than the stopping distance.
    /// </summary>
    const float stopDistanceProportion = 1f;

    /// <summary>
    /// True from GotoPoint until arrival or cancel. While it is true, or while the player character
    /// has a task, Update runs the walk branch instead of free stick movement.
    /// </summary>
    bool _walkingPath = false;
    /// <summary>
    /// NPC to start talking to once in range; Update keeps re-aiming the agent at it while it moves
    /// and clears it when the talk starts or the walk ends.
    /// </summary>
    WalkingScript _startTalk;

    Tuple<Material, AsyncOperationHandle<Material>> MaterialHandle = null;

    private float _leftClickLastTime = 0f;
    /// <summary>
    /// Used as a 0.1 distance margin: the floor for the stopping distance in GotoPoint, and the
    /// padding added to the arrival radius in Update.
    /// </summary>
    const float _leftClickRefresh = 0.1f;

    /// <summary>
    /// Pointing the agent at the player's own position keeps it from heading for any earlier
    /// destination. A disabled agent is left untouched here.
    /// </summary>
    void Start()
    {
        Instance = this;
        _agent = gameObject.GetComponent<NavMeshAgent>();
        if(_agent.enabled)
            _agent.destination = _playerTrans.position;
    }

    

    /// <summary>
    /// Records that placement mode switched the agent off, so Update switches it back on, stopped,
    /// exactly once after the mode ends.
    /// </summary>
    bool wasAgentEnabled;
    // Update is called once per frame
    void Update()
    {
        // Fills the WalkingScript's Character from GameData on the first frame where GameData
        // exists; before that the walking script has no character.
        if(GetComponent<WalkingScript>().Character == null && GameData.Instance != null)
        {
            GetComponent<WalkingScript>().Character = GameData.Instance.PlayerCharacter;
        }
        // Placement mode on the farm scene: the agent is disabled and the transform itself is
        // moved as a cursor over the plot. The return at the end of this block skips walking,
        // arrival and hover raycasts for the whole frame.
        if (GameData.Instance != null && GameData.Instance.CutsceneMode == CutsceneMode.PLACEMENT && GameData.Instance._atlas.CurrentScene == "Section_02")
        {
            if (_agent.enabled)
            {
                _agent.enabled = false;
                wasAgentEnabled = true;
            }
            // While the scene unloads, a building is already placed or a fade runs,
            // SetEnabled(true) is passed and the cursor does not move or test placement.
            if (GameData.Instance.UnloadingScene || GameData.Instance.Placed || GameData.Instance.Fading)
            {
                SetCursorTexture.SetEnabled(true);
                return;
            }
            float x = 0;
            float z = 0;
            // Both stick axes are negated, so pushing the stick right moves toward -X and pushing
            // up moves toward -Z. Free walking further down uses the same mapping.
            x = -GameInputManager.LeftStick.x;
            z = -GameInputManager.LeftStick.y;
            Vector3 movement = new Vector3(x, 0, z);
            // Diagonal input is cut to length 1 so it is not faster than straight input; a half
            // push keeps its smaller length.
            if (movement.magnitude > 1)
            {
                movement = movement.normalized;
            }
            // Unscaled time keeps the cursor moving even when Time.timeScale is 0 during
            // placement.
            transform.position += movement * Speed * Time.unscaledDeltaTime;
            // Defaults describe a 0 by 0 plot at the origin, which stay in use when no spawner of
            // this scene matches a plot.
            SpawnIds ids = GameData.Instance.GetComponent<SpawnIds>();
            Dim2 d2 = new Dim2(0, 0);
            float plotOffset = GameData.Instance.PlotOffset;
            Vector3 plotPosition = new Vector3(0, 0, 0);
            string currentScene = GameData.Instance._atlas.CurrentScene;
            // Scene names may carry a colon and a parent entity id, as in the barn and coop names
            // built in OnInteractableClick; only the part before the colon is the scene name used
            // for matching.
            if (GameData.Instance._atlas.CurrentScene.Contains(":"))
            {
                currentScene = GameData.Instance._atlas.CurrentScene.Substring(0, GameData.Instance._atlas.CurrentScene.IndexOf(":"));
            }
            // Only spawners in the current scene are looked at, and a plot matches when its first
            // spawn id equals the spawner's. When several plots match, the last one found sets
            // both the size and the position.
            foreach (var spawner in ids.Infos)
            {
                if (currentScene == spawner.Scene)
                {
                    foreach (var plot in GameData.Instance.CurrentSimulation.Plots)
                    {
                        if (plot.Base.FirstId == spawner.FirstSpawnId)
                        {
                            d2 = new Dim2(plot.Base.DimensionX, plot.Base.DimensionZ);
                            plotPosition = spawner.Position;
                        }
                    }
                }
            }
            // Keeps the cursor on the plot. Example: spawner x 10, plot width 4 and PlotOffset 2
            // keep x between 10 and 18.
            float clampedX = Mathf.Clamp(transform.position.x, plotPosition.x, plotPosition.x + d2.x * plotOffset);
            // Example continued: spawner z 3, PlacementMinZ 7, offset 2 and depth 12 keep z
            // between 17 and 27.
            float clampedZ = Mathf.Clamp(transform.position.z, plotPosition.z + PlacementMinZ * plotOffset, plotPosition.z + d2.z * plotOffset);
            transform.position = new Vector3(clampedX, transform.position.y, clampedZ);
            var equippedItem = GameData.Instance.GetEquippedItem();
            // With no equipped item the id stays -1 and nothing is placeable. An equipped item
            // needs values that contain EntityId.
            long EntityId = equippedItem != null ? long.Parse(equippedItem.BaseItem.Values["EntityId"]) : -1L;
            // Wall hover is used only for items tagged WallPlaceable. SetEnabled(true) is passed
            // only when a tile is hovered, an item is equipped, and CanPlaceable accepts its
            // entity on that cell and wall facing.
            HoverPlotData placementHover = Highlighter.FindHoverPlot(equippedItem != null && equippedItem.BaseItem.Tags != null && equippedItem.BaseItem.Tags.Contains("WallPlaceable"), false);
            // BaseEntityById is indexed without a ContainsKey test here, so whenever a tile is
            // hovered the equipped item's EntityId has to name a known entity.
            if (placementHover != null && EntityId != -1 && GameData.Instance.CanPlaceable(BaseEntity.BaseEntityById[EntityId], placementHover.Plot, placementHover.Z, placementHover.X, placementHover.WallFacing))
            {
                SetCursorTexture.SetEnabled(true);
                if (HideBlocking.Current && HideBlocking.Current.Highlighter)
                {
                    // The highlighter gets the same verdict as the cursor, together with the hover
                    // data, so both show the same tile state.
                    HideBlocking.Current.Highlighter.PlayerUpdate(true, placementHover);
                }
            }
            else
            {
                SetCursorTexture.SetEnabled(false);
                if (HideBlocking.Current && HideBlocking.Current.Highlighter)
                {
                    HideBlocking.Current.Highlighter.PlayerUpdate(false, placementHover);
                }
            }
            // The pad's confirm places the building on the highlighted tile, as the mouse's click does.
            if (GameInputManager.GamepadActive && GameInputManager.InteractPressed) { OnFarmClick((PointerEventData)null); }
            return;
        }
        else
        {
            // First frame after placement ends: the agent comes back enabled but stopped, so it
            // does not carry on along a path from before placement.
            if (wasAgentEnabled)
            {
                _agent.enabled = true;
                _agent.isStopped = true;
                wasAgentEnabled = false;
            }
            
        }
        
        // While a path is still being computed, remainingDistance and desiredVelocity are not
        // ready, so the whole frame is skipped, hover update included.
        if (_agent.pathPending)
            return;
        // Walk branch: runs during a click-started walk or while the player character has any
        // task, and chooses between cancelling by stick input and checking for arrival.
        if (GameData.Instance != null && (_walkingPath || GameData.Instance.PlayerCharacter.CurrentTask != null))
        {
            // Stick time only counts outside the blocking modes, and any nonzero axis counts, so
            // even slight stick drift adds time.
            if (!GameData.Instance.GameOver && !GameData.Instance.Fading && GameData.Instance.CutsceneMode != CutsceneMode.TOTAL && GameData.Instance.CutsceneMode != CutsceneMode.CHARACTER && GameData.Instance.CutsceneMode != CutsceneMode.FISHING && GameData.Instance.CutsceneMode != CutsceneMode.TAILOR && GameData.Instance.CutsceneMode != CutsceneMode.DRESS_UP && (Mathf.Abs(GameInputManager.LeftStick.x) > 0 || Mathf.Abs(GameInputManager.LeftStick.y) > 0))
            {
                _currentMoveInputTime += Time.deltaTime;
            }
            else
            {
                _currentMoveInputTime = 0;
            }
            // Cancelling drops every piece of queued work and stops the agent. ForcedMove blocks
            // this path entirely.
            if (_currentMoveInputTime > TimeToCancelClickedMove && !ForcedMove)
            {
                _toPet = null;
                _toGather = null;
                _currentTask = null;
                _afterTask = null;
                _currentInteractable = null;
                _actionAfter = null;
                _walkingPath = false;
                _agent.isStopped = true;
                _startTalk = null;
                // Only tasks of priority 2 or more are cancelled. A lower-priority task keeps
                // running, and while any task runs the stick still does not move the player,
                // because free movement lives in the other branch.
                if (GameData.Instance.PlayerCharacter.CurrentTask != null && GameData.Instance.PlayerCharacter.CurrentTask.BaseTask.Priority >= 2)
                {
                    GameData.Instance.PlayerCharacter.CancelTask();
                }
            }
            else if (_agent.isActiveAndEnabled && GameData.Instance.CutsceneMode != CutsceneMode.TOTAL)
            {
                Vector3 x = _agent.desiredVelocity;
                if (_startTalk != null)
                {
                    // If the NPC's object is gone or inactive, the talk target is dropped and the
                    // walk carries on as a plain walk.
                    if (_startTalk.isActiveAndEnabled)
                    {
                        x = _startTalk.transform.position - transform.position;
                        // Mermaids use SpeechStartMaxDistanceMermaid and all other characters
                        // SpeechStartMaxDistance. Once inside that range the talk bubble opens,
                        // bubbles are refreshed for the CameraMagnet's camera, and the walk stops.
                        if (x.magnitude < (_startTalk.Character != null && _startTalk.Character.Type == AnimalType.MERMAID ? GameData.Instance.SpeechStartMaxDistanceMermaid : GameData.Instance.SpeechStartMaxDistance))
                        {
                            GameData.Instance.AddSpeechBubble(_startTalk.Character, "", SpeechBubbleType.TALK);
                            GameData.Instance.UpdateSpeechBubbles(UnityEngine.Object.FindObjectOfType<CameraMagnet>().GetComponent<Camera>());
                            _walkingPath = false;
                            _agent.isStopped = true;
                            _startTalk = null;
                        }
                        else
                        {
                            // The agent is re-aimed only when the NPC has drifted more than a
                            // twentieth of SpeechStartMaxDistance from the current destination.
                            // With 2.0 that is 0.1 units, so a nearly still NPC does not cause a
                            // new path every frame.
                            x = _startTalk.transform.position - _agent.destination;
                            if (x.magnitude > GameData.Instance.SpeechStartMaxDistance / 20.0f)
                            {
                                // _actualDestination follows the NPC, so the arrival test below
                                // aims at the NPC rather than at the first click point.
                                _agent.SetDestination(_startTalk.transform.position);
                                _actualDestination = _startTalk.transform.position;
                            }
                        }
                    }
                    else
                    {
                        _startTalk = null;
                    }
                }
                // Arrival radius is the stopping distance plus 0.1. Example: stoppingDistance 0.5
                // gives 0.6, so being within 0.6 units horizontally (0.36 squared) counts as
                // arrived.
                float StoppingDistance = _agent.stoppingDistance + _leftClickRefresh;
                // The destination is lifted to the player's height, so a navmesh snap that changed
                // its y does not keep the player from arriving.
                Vector3 _propActualDestination = new Vector3(_actualDestination.x, transform.position.y, _actualDestination.z);
                x = _propActualDestination - transform.position;
                // Arrival is either the horizontal gap inside the radius, or the agent's own
                // remaining path within its stopping distance. The second case can hold while the
                // player is still outside the radius, for example when the path ends short of an
                // unreachable point.
                if (x.sqrMagnitude < StoppingDistance * StoppingDistance || _agent.remainingDistance <= _agent.stoppingDistance * stopDistanceProportion)
                {
                    x = _agent.velocity;
                    // Finishing waits until the agent has nearly stopped (speed under 0.1, 0.01
                    // squared) or there is no task to wait for; with a task, a still-moving agent
                    // keeps walking this frame.
                    if (x.sqrMagnitude < 0.01f || _currentTask == null)
                    {
                        x = _propActualDestination - transform.position;
                        // Stored work runs only if the player really is within the radius.
                        // Reaching the path end short of it stops the walk without running
                        // anything, and _currentTask and _actionAfter are not cleared here.
                        if (x.sqrMagnitude < StoppingDistance * StoppingDistance)
                        {
                            // A task with id 500 opens the sleep overlay instead of calling
                            // Interact; being tested first, it wins even when an interactable is
                            // set.
                            if (_currentTask != null && _currentTask.Item1.Id == 500L)
                            {
                                GameData.Instance.OpenSleepOverlay();
                                _currentTask = null;
                            }
                            else if (_currentInteractable != null && _currentTask != null)
                            {
                                // Interact gets the whole task tuple. Both fields are cleared
                                // afterwards, so it cannot fire again on the next frame.
                                _currentInteractable.Interact(_currentTask);
                                _currentInteractable = null;
                                _currentTask = null;
                            }
                            else if (_actionAfter != null)
                            {
                                // The callback is cleared after it runs, so a callback stored by a
                                // GotoPoint call made from inside this callback is discarded as
                                // well.
                                _actionAfter.Invoke();
                                _actionAfter = null;
                            }
                        }
                        // Every arrival, whether or not work ran, ends the walk and clears the
                        // talk, pet and gather targets.
                        _walkingPath = false;
                        _agent.isStopped = true;
                        _startTalk = null;
                        _toPet = null;
                        _toGather = null;
                    }
                }
            }
        }
        else
        {
            // Not walking and no task: stick time is reset, so input held from earlier cannot
            // cancel the next walk at once.
            _currentMoveInputTime = 0;
            // Replays the parked request now that the player's task has ended. Its task must still
            // be available and still fit the parked interactable and items; if not, the walk still
            // happens but without a task.
            if (GameData.Instance != null && GameData.Instance.PlayerCharacter.CurrentTask == null && _afterTask != null)
            {
                // Availability is asked without an entity but with the parked status strings, and
                // the entity checks are then redone here by hand against the parked interactable.
                List<BaseTask> availible = GameData.Instance.PlayerCharacter.TasksWithRequirementsMet(GameData.Instance.CurrentSimulation, null, _afterTask.Item5);
                bool has = false;
                foreach (var task in availible)
                {
                    // Tasks are compared by reference, so only the same BaseTask instance counts
                    // as a match.
                    if (task == _afterTask.Item3)
                    {
                        if (task.Requirements != null && task.Requirements.EntityRequirement != null)
                        {
                            Interactable interactable = _afterTask.Item2;
                            // Entity tag rule: a tag starting with "!" must be absent and any
                            // other tag must be present. Example: the list ["A", "!B"] passes an
                            // entity tagged A only while it lacks B.
                            if (task.Requirements.EntityRequirement.Value.EntityTags != null)
                            {
                                // An entity with no tag list fails any tag rule, even a rule made
                                // only of "!" tags.
                                if (interactable.Data.Entity.EntityState.Base.Tags == null)
                                    continue;
                                bool flag = false;
                                foreach (string ss in task.Requirements.EntityRequirement.Value.EntityTags)
                                {
                                    if (ss.StartsWith("!"))
                                    {
                                        string ss2 = ss.Substring(1);
                                        if (interactable.Data.Entity.EntityState.Base.Tags.Contains(ss2))
                                        {
                                            flag = true;
                                            break;
                                        }
                                    }
                                    else if (!interactable.Data.Entity.EntityState.Base.Tags.Contains(ss))
                                    {
                                        flag = true;
                                        break;
                                    }
                                }
                                if (flag)
                                    continue;
                            }
                            // EntityType 0 accepts any entity; any other value must equal the
                            // entity's base id, and the entity must also match the task's plot
                            // type.
                            if ((task.Requirements.EntityRequirement.Value.EntityType == 0 || task.Requirements.EntityRequirement.Value.EntityType == interactable.Data.Entity.EntityState.Base.Id) && interactable.Data.Entity.EntityState.EntityMatchesPlotType(task.Requirements.EntityRequirement.Value.PlotType))
                            {
                                if (task.Requirements.EntityRequirement.Value.EntityStatus != null)
                                {
                                    bool flag = true;
                                    // Status rules are checked in order and the first failure
                                    // drops the task. A plain rule maps a status name to a pair
                                    // (flag, limit): the status must exist and (value <= limit)
                                    // must equal flag. Example: (true, 3) passes values up to 3,
                                    // while (false, 0) passes only values above 0.
                                    foreach (var statusName in task.Requirements.EntityRequirement.Value.EntityStatus)
                                    {
                                        // The rule Inventory:Status:PlotTile needs the entity's
                                        // inventory to hold an entry keyed by the tile index
                                        // parsed from the PlotTile status string, so PlotTile has
                                        // to be present in the parked status.
                                        if (statusName.Key == "Inventory:Status:PlotTile")
                                        {
                                            if (_afterTask.Item5 == null || interactable.Data.Entity == null)
                                            {
                                                flag = false;
                                                break;
                                            }
                                            int _ = int.Parse(_afterTask.Item5["PlotTile"]);
                                            if (!interactable.Data.Entity.EntityState.Inventory.ContainsKey(_))
                                            {
                                                flag = false;
                                                break;
                                            }
                                        }
                                        else if (statusName.Key.StartsWith("StatusPrefix:"))
                                        {
                                            // StatusPrefix rules need both the status strings and
                                            // the entity; lacking either fails the rule.
                                            if (_afterTask.Item5 == null || interactable.Data.Entity == null)
                                            {
                                                flag = false;
                                                break;
                                            }
                                            // For StatusPrefix:P:R, P is the text up to the next
                                            // colon and R the text after the last colon. The rule
                                            // fails only when status R parses to a number n and
                                            // the entity lacks status P followed by n. Example:
                                            // StatusPrefix:Surface:PlotTile with PlotTile 4 needs
                                            // status Surface4.
                                            string prefix = statusName.Key.Substring("StatusPrefix:".Length, statusName.Key.Substring("StatusPrefix:".Length).IndexOf(":"));
                                            string idxRef = statusName.Key.Substring(statusName.Key.LastIndexOf(":") + 1);
                                            int value;
                                            if (!_afterTask.Item5.ContainsKey(idxRef) || !int.TryParse(_afterTask.Item5[idxRef], out value) || interactable.Data.Entity.EntityState.Status.ContainsKey(prefix + value.ToString()))
                                            {
                                                continue;
                                            }
                                            flag = false;
                                            break;
                                        }
                                        else if (!interactable.Data.Entity.EntityState.Status.ContainsKey(statusName.Key) || (interactable.Data.Entity.EntityState.Status[statusName.Key] <= statusName.Value.Item2) != statusName.Value.Item1)
                                        {
                                            flag = false;
                                            break;
                                        }
                                    }
                                    if (!flag)
                                        continue;
                                }
                                // For DEFAULT plot tasks, the first STATIC entity reward names
                                // what the task would create, and the task is dropped if
                                // CanPlaceable rejects that entity on the interactable's entity.
                                if (task.Requirements.EntityRequirement.Value.PlotType == PlotType.DEFAULT)
                                {
                                    long EntityId = -1;
                                    for (int i = 0; i < task.FinishingRewards.EntityRewards.Count; i++)
                                    {
                                        EntityReward convert = task.FinishingRewards.EntityRewards[i];
                                        if (convert.Convert.Which == ValueSource.STATIC)
                                        {
                                            EntityId = convert.Convert.Value;
                                            break;
                                        }
                                    }
                                    // An unknown or unset reward id skips the placement test and
                                    // keeps the task.
                                    if (EntityId != -1 && BaseEntity.BaseEntityById.ContainsKey(EntityId))
                                    {
                                        if(!GameData.Instance.CanPlaceable(BaseEntity.BaseEntityById[EntityId], interactable.Data.Entity))
                                        {
                                            continue;
                                        }
                                        
                                    }
                                }
                                // Tasks tagged NoFloor are dropped when the interactable's cell in
                                // its spawner plot already has a floor.
                                if (interactable.Data.Entity != null && interactable.Data.Entity.SpawnerPlot != null && interactable.Data.Entity.SpawnerPlot.Floor != null && task.Tags != null && task.Tags.Contains("NoFloor"))
                                {
                                    Dim2 dim2 = interactable.Data.Entity.SpawnerPlot.GetDimensionFromId(interactable.Data.Entity.UId);
                                    if (interactable.Data.Entity.SpawnerPlot.Floor[dim2.z][dim2.x] != null)
                                    {
                                        continue;
                                    }
                                }
                                has = true;
                            }
                        }
                        else
                        {
                            // Tasks without an entity requirement are accepted as they are.
                            has = true;
                        }
                        // Item check: for each target slot TaskItems lists for this month, the
                        // parked item in that slot must be among the allowed items, or else the
                        // equipped item must be; one miss drops the task.
                        if (has)
                        {
                            StaticItem _equippedItem = GameData.Instance.GetEquippedItem();
                            foreach (var targetInfo in GameData.Instance.PlayerCharacter.TaskItems(task, GameData.Instance.CurrentSimulation.CurrentTime.GetMonth()))
                            {
                                // The parked item is tried first and the equipped item is the
                                // fallback, so an equipped item that fits can stand in for a
                                // parked one that no longer does.
                                if (!_afterTask.Item4.ContainsKey(targetInfo.Key) || !targetInfo.Value.Contains(_afterTask.Item4[targetInfo.Key]))
                                {
                                    if (!targetInfo.Value.Contains(_equippedItem))
                                    {
                                        has = false;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // The walk to the parked points happens either way; the task goes along only if a
                // matching task passed every check above.
                GotoPoint(_afterTask.Item1, _afterTask.Item2, has ? new Tuple<BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>>(_afterTask.Item3, _afterTask.Item4, _afterTask.Item5) : null);
                // The parked request is used up whether or not its task survived.
                _afterTask = null;
                _toPet = null;
                _toGather = null;
            }
            else if (GameData.Instance == null ||
            (
            (!GameData.Instance.UnloadingScene && GameData.Instance.PlayerCharacter.CurrentTask == null && !GameData.Instance.MenuOpen && GameData.Instance.CutsceneMode != CutsceneMode.TOTAL && GameData.Instance.CutsceneMode != CutsceneMode.CHARACTER && GameData.Instance.CutsceneMode != CutsceneMode.FISHING && GameData.Instance.CutsceneMode != CutsceneMode.DRESS_UP
            && !GameData.Instance.GameOver && !GameData.Instance.Fading)))
            {
                // Free stick walking runs when there is no GameData, or when no scene unload,
                // task, open menu, blocking cutscene, game over or fade is active.
                float x = 0;
                float z = 0;
                x = -GameInputManager.LeftStick.x;
                z = -GameInputManager.LeftStick.y;
                Vector3 movement = new Vector3(x, 0, z);
                if (movement.magnitude > 1)
                {
                    movement = movement.normalized;
                }
                // With no path the agent is stopped, its path reset and auto braking turned off;
                // an existing path is left in place. Either way velocity is then written straight
                // to the agent every frame.
                if (!_agent.hasPath)
                {
                    _agent.autoBraking = false;
                    _agent.ResetPath();
                    _agent.isStopped = true;
                }
                // Speed comes from the agent, scaled by stick deflection; an idle stick writes
                // zero velocity.
                _agent.velocity = movement * _agent.speed;
                // Any stored task is dropped while walking freely.
                _currentTask = null;
            }
        }
        // Hover code needs GameData; with no GameData, an open menu or a TOTAL cutscene, the
        // cursor gets SetEnabled(true) and nothing is highlighted.
        if (!GameData.Instance || GameData.Instance.MenuOpen || GameData.Instance.CutsceneMode == CutsceneMode.TOTAL)
        {
            SetCursorTexture.SetEnabled(true);
            return;
        }
        //test mouse vs UI
        bool hittingUI = false;
        // hittingUI starts true and turns false only when the top EventSystem raycast result is
        // outside UICanvas; with no result at all it stays true.
        if (Mouse.current != null && Mouse.current.position != null)
        {
            PointerEventData pData = new PointerEventData(EventSystem.current) { pointerId = -1 };
            pData.position = Mouse.current.position.ReadValue();
            List<RaycastResult> results = new List<RaycastResult>();
            EventSystem.current.RaycastAll(pData, results);
            hittingUI = true;
            if (results.Count > 0)
            {
                // Only children of UICanvas count as UI; a top result on any other object is
                // treated as the world.
                if (!results[0].gameObject.transform.IsChildOf(GameData.Instance.UICanvas.transform)) { hittingUI = false; }
            }
        }

        // Stays null outside grid hover, and the highlighter is then told there is no tile.
        HoverPlotData hoverPlotData = null;
        // Gamepad hover uses the grid cell in front of the player rather than a screen raycast.
        if (GameInputManager.GamepadActive)
        {
            bool foundHover = true;

            // All of these must hold before the scene's tags can be read; otherwise foundHover
            // stays true and the highlighter gets no tile.
            if (GameData.Instance != null && GameData.Instance._atlas != null && GameData.Instance.SceneInfos != null && GameData.Instance._atlas.CurrentScene != null && !string.IsNullOrWhiteSpace(GameData.Instance._atlas.CurrentScene))
            {
                var currentScene = GameData.Instance._atlas.CurrentScene;
                if (GameData.Instance._atlas.CurrentScene.Contains(":"))
                {
                    currentScene = GameData.Instance._atlas.CurrentScene.Substring(0, GameData.Instance._atlas.CurrentScene.IndexOf(":"));
                    string parentEntity = GameData.Instance._atlas.CurrentScene.Substring(GameData.Instance._atlas.CurrentScene.IndexOf(":") + 1);
                }
                // Grid scenes are those whose SceneInfos entry carries the Grid tag; only they use
                // cell hover.
                if (GameData.Instance.SceneInfos.ContainsKey(currentScene) && GameData.Instance.SceneInfos[currentScene].Tags.Contains("Grid"))
                {
                    
                    StaticItem _equippedItem = GameData.Instance.GetEquippedItem();
                    BaseItem _equippedBaseItem = _equippedItem?.BaseItem;
                    bool wall = _equippedBaseItem != null && _equippedBaseItem.Tags != null && _equippedBaseItem.Tags.Contains("WallPlaceable");
                    bool surface = _equippedBaseItem != null && _equippedBaseItem.Id == 2524L;//surface means wall or floor
                    // The pad turns on wall hover only for WallPlaceable items, while the mouse
                    // path below also turns it on for item 2524.
                    hoverPlotData = Highlighter.FindHoverPlot(wall, surface);
                    // A hovered entity with base id 100 shows the action state without any task
                    // search.
                    if (hoverPlotData != null && hoverPlotData.Entity.EntityState.Base.Id == 100L)
                    {
                        foundHover = true;
                    }
                    else if (hoverPlotData != null && GameData.Instance.EntityToInteractable.ContainsKey(hoverPlotData.Entity) && GameData.Instance.EntityToInteractable[hoverPlotData.Entity] != null)
                    {
                        // status stays null when the entity has no spawner plot, and PlotTile
                        // rules then fail inside EntityHasAction.
                        Dictionary<string, string> status = null;

                        if (hoverPlotData.Entity.SpawnerPlot != null && hoverPlotData != null)
                        {
                            // PlotTile is the hovered cell's index inside the entity's footprint.
                            // The footprint string for the current rotation is read row by row,
                            // Rotation<r>X cells per row, and its P marks the cell that
                            // GetDimensionFromId reports for the entity.
                            int rotation = GameData.Instance.ItemRotation;
                            string rot = rotation == 0 ? "Rotation0" : $"Rotation{rotation}";
                            string rot_x = rotation == 0 ? "Rotation0X" : $"Rotation{rotation}X";
                            BaseEntity entityInfo = hoverPlotData.Entity.EntityState.Base;
                            // With item 2524 over a tile that holds the plot's default entity and
                            // a floor, the floor entity's cell is used instead of the entity's.
                            bool useFloor = !surface || hoverPlotData.Entity.EntityState.Base.Id != hoverPlotData.Plot.Base.DefaultEntity || hoverPlotData.FloorEntity == null;
                            Entity ent = useFloor ? hoverPlotData.Entity : hoverPlotData.FloorEntity;
                            // With no Rotation<r>X value the footprint is one cell wide, and with
                            // no footprint string it is the single cell P, which gives PlotTile 0
                            // on the entity's own cell.
                            int width = entityInfo.Values.ContainsKey(rot_x) ? int.Parse(entityInfo.Values[rot_x]) : 1;
                            string base_dimension_data = entityInfo.Values.ContainsKey(rot) ? entityInfo.Values[rot] : "P";
                            // A floor entity's cell comes from GetDimensionFromIdFloor instead of
                            // GetDimensionFromId.
                            Dim2 d2 = useFloor ? hoverPlotData.Entity.SpawnerPlot.GetDimensionFromId(ent.UId) : hoverPlotData.Entity.SpawnerPlot.GetDimensionFromIdFloor(ent.UId);
                            // Worked example: footprint ..P... with width 3 puts P at index 2, so
                            // eX is 2 and eZ 0. With the entity at x 5, z 4 and hover Z 4, X 5, x
                            // is 2 + 4 - 5 = 1, z is 0 + 5 - 4 = 1, and PlotTile is 1 + 1 * 3 = 4.
                            // The hover's Z pairs with d2.x and its X with d2.z.
                            int eX = base_dimension_data.IndexOf('P') % width;
                            int eZ = base_dimension_data.IndexOf('P') / width;
                            int x = eX + hoverPlotData.Z - d2.x;
                            int z = eZ + hoverPlotData.X - d2.z;
                            status = new Dictionary<string, string>() { { "PlotTile", (x + z * width).ToString() } };
                        }
                        // The action state shows only if EntityHasAction finds a task for the
                        // entity with that PlotTile.
                        foundHover = EntityHasAction(hoverPlotData.Entity, status);
                    }
                    // The pad's confirm works the tile in front of the player.
                    if (GameInputManager.InteractPressed) { OnFarmClick(); }
                }
                
            }
            // Highlighter and cursor get the same verdict for the pad.
            if (HideBlocking.Current && HideBlocking.Current.Highlighter)
                HideBlocking.Current.Highlighter.PlayerUpdate(foundHover, hoverPlotData);
            SetCursorTexture.SetEnabled(foundHover);
        }
        else if (!hittingUI && HideBlocking.CurrentCamera && Mouse.current != null && Mouse.current.position != null)
        {
            // Mouse hover runs only when the pointer is off the UI, a hide-blocking camera exists
            // and a mouse is present.
            RaycastHit[] mouseXZHits = Physics.RaycastAll(HideBlocking.CurrentCamera.ScreenPointToRay(Mouse.current.position.ReadValue()));
            if (mouseXZHits.Length != 0)
            {
                // Starts true, so scenes without SceneInfos tags, and Section_03, pass true to the
                // highlighter and cursor.
                bool foundHover = true;

                if (GameData.Instance != null && GameData.Instance._atlas != null && GameData.Instance.SceneInfos != null && GameData.Instance._atlas.CurrentScene != null && !string.IsNullOrWhiteSpace(GameData.Instance._atlas.CurrentScene))
                {
                    var currentScene = GameData.Instance._atlas.CurrentScene;
                    if (GameData.Instance._atlas.CurrentScene.Contains(":"))
                    {
                        currentScene = GameData.Instance._atlas.CurrentScene.Substring(0, GameData.Instance._atlas.CurrentScene.IndexOf(":"));
                        string parentEntity = GameData.Instance._atlas.CurrentScene.Substring(GameData.Instance._atlas.CurrentScene.IndexOf(":") + 1);
                    }
                    if (GameData.Instance.SceneInfos.ContainsKey(currentScene) && GameData.Instance.SceneInfos[currentScene].Tags.Contains("Grid"))
                    {
                        StaticItem _equippedItem = GameData.Instance.GetEquippedItem();
                        BaseItem _equippedBaseItem = _equippedItem?.BaseItem;
                        bool wall = _equippedBaseItem != null && _equippedBaseItem.Tags != null && _equippedBaseItem.Tags.Contains("WallPlaceable");
                        bool surface = _equippedBaseItem != null && _equippedBaseItem.Id == 2524L;//surface means wall or floor
                        // Here wall hover also covers item 2524, so that item can hover both walls
                        // and floors.
                        hoverPlotData = Highlighter.FindHoverPlot(wall || surface, surface);
                        if (hoverPlotData != null && hoverPlotData.Entity.EntityState.Base.Id == 100L)
                        {
                            foundHover = true;
                        }
                        else if (hoverPlotData != null && GameData.Instance.EntityToInteractable.ContainsKey(hoverPlotData.Entity) && GameData.Instance.EntityToInteractable[hoverPlotData.Entity] != null)
                        {
                            Dictionary<string, string> status = null;
                        
                            if (hoverPlotData.Entity.SpawnerPlot != null && hoverPlotData != null)
                            {
                                int rotation = GameData.Instance.ItemRotation;
                                string rot = rotation == 0 ? "Rotation0" : $"Rotation{rotation}";
                                string rot_x = rotation == 0 ? "Rotation0X" : $"Rotation{rotation}X";
                                Entity ent;
                                if(!surface || hoverPlotData.Entity.EntityState.Base.Id != hoverPlotData.Plot.Base.DefaultEntity || hoverPlotData.FloorEntity == null)
                                {
                                    ent = hoverPlotData.Entity;
                                }
                                else
                                {
                                    ent = hoverPlotData.FloorEntity;
                                }
                                BaseEntity entityInfo = hoverPlotData.Entity.EntityState.Base;
                            
                                int width = entityInfo.Values.ContainsKey(rot_x) ? int.Parse(entityInfo.Values[rot_x]) : 1;
                                string base_dimension_data = entityInfo.Values.ContainsKey(rot) ? entityInfo.Values[rot] : "P";

                                Dim2 d2 = hoverPlotData.Entity.SpawnerPlot.GetDimensionFromId(hoverPlotData.Entity.UId);
                                int eX = base_dimension_data.IndexOf('P') % width;
                                int eZ = base_dimension_data.IndexOf('P') / width;
                                int x = eX + hoverPlotData.Z - d2.x;
                                int z = eZ + hoverPlotData.X - d2.z;
                                // PlotTile is built the same way as in the pad branch above.
                                status = new Dictionary<string, string>() { { "PlotTile", (x + z * width).ToString() } };
                            }
                            foundHover = EntityHasAction(hoverPlotData.Entity, status);
                        
                        }
                    }
                    
                    else if (GameData.Instance._atlas.CurrentScene != "Section_03")
                    {
                    // Non-grid scenes other than Section_03 use the collider raycast; Section_03
                    // keeps foundHover true without checks.
                    var hoverHits = FindFirstHiddenAndNonHiddenInteractable(mouseXZHits);
                    // An NPC under the pointer always gives the action state; otherwise the
                    // visible interactable is preferred over a hidden one.
                    if (hoverHits.Item3)
                    {
                        foundHover = true;
                    }
                    else if (hoverHits.Item2 != null)
                    {
                        foundHover = EntityHasAction(hoverHits.Item2.Data.Entity);
                    }
                    else if (hoverHits.Item1 != null)
                    {
                        foundHover = EntityHasAction(hoverHits.Item1.Data.Entity);
                    }
                    }
                }
                if (HideBlocking.Current && HideBlocking.Current.Highlighter)
                    HideBlocking.Current.Highlighter.PlayerUpdate(foundHover, hoverPlotData);

                SetCursorTexture.SetEnabled(foundHover);
            }
            else
            {
                // A ray that hits nothing clears the highlighter and passes true to the cursor.
                if (HideBlocking.Current && HideBlocking.Current.Highlighter)
                    HideBlocking.Current.Highlighter.PlayerUpdate(false, hoverPlotData);
                SetCursorTexture.SetEnabled(true);
            }
        }
        else
        {
            if (HideBlocking.Current && HideBlocking.Current.Highlighter)
                HideBlocking.Current.Highlighter.PlayerUpdate(false, hoverPlotData);
            SetCursorTexture.SetEnabled(true);
        }

        
    }
    /// <summary>
    /// Single-point overload; wraps the point in an array for the approach-point search.
    /// </summary>
    public void GotoPoint(Vector3 position, Interactable interactable = null, Tuple<BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>> currentTask = null, Action actionAfter = null)
    {
        GotoPoint(new Vector3[] { position }, interactable, currentTask, actionAfter);
    }
    /// <summary>
    /// Starts a walk toward the best of several approach points and stores what to do on arrival. A
    /// repeat of the exact running task is ignored; the same task with matching target item ids is
    /// parked in _afterTask; anything else cancels a running task of priority 2 or more.
    /// </summary>
    public void GotoPoint(Vector3[] positions, Interactable interactable = null, Tuple<BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>> currentTask = null, Action actionAfter = null)
    {
        // Any pending talk is dropped; OnNPCClick sets _startTalk again after calling here.
        _startTalk = null;

        // Exact-repeat test: the same BaseTask instance as the running task, the same target
        // entity when an interactable is given, and the same target items in both directions.
        if (currentTask != null && GameData.Instance.PlayerCharacter.CurrentTask != null && GameData.Instance.PlayerCharacter.CurrentTask.BaseTask == currentTask.Item1)
        {
            bool same = true;
            if (interactable != null && GameData.Instance.PlayerCharacter.CurrentTask.TargetEntity != interactable.Data.Entity)
            {
                same = false;
            }
            if (same)
            {
                // With no targets requested, it is a repeat only if the running task has no
                // targets either.
                if (currentTask.Item2 == null)
                {
                    same = GameData.Instance.PlayerCharacter.CurrentTask.Targets.Count == 0;
                }
                else
                {
                    foreach (var existingTarget in GameData.Instance.PlayerCharacter.CurrentTask.Targets)
                    {
                        // Running targets are rebuilt as StaticItem from base item and status so
                        // they compare with the requested StaticItems; checking both directions
                        // makes the two slot sets equal.
                        if (!currentTask.Item2.ContainsKey(existingTarget.Key) || !new StaticItem(existingTarget.Value.BaseItem, existingTarget.Value.Status).Equals(currentTask.Item2[existingTarget.Key]))
                        {
                            same = false;
                            break;
                        }
                    }
                    if (same)
                    {
                        foreach (var currentTarget in currentTask.Item2)
                        {
                            if (!GameData.Instance.PlayerCharacter.CurrentTask.Targets.ContainsKey(currentTarget.Key) || !new StaticItem(GameData.Instance.PlayerCharacter.CurrentTask.Targets[currentTarget.Key].BaseItem, GameData.Instance.PlayerCharacter.CurrentTask.Targets[currentTarget.Key].Status).Equals(currentTarget.Value))
                            {
                                same = false;
                                break;
                            }
                        }
                    }
                }
            }
            if (same)
            {
                return;
            }
        }

        // Same task but different exact targets: if every running target slot has an item with the
        // same base id in the request, the request waits in _afterTask instead of interrupting.
        if (currentTask != null)
        {
            if (GameData.Instance.PlayerCharacter.CurrentTask != null)
            {
                if (GameData.Instance.PlayerCharacter.CurrentTask.BaseTask == currentTask.Item1)
                {
                    bool any = true;
                    foreach (var val in GameData.Instance.PlayerCharacter.CurrentTask.Targets)
                    {

                        // A null request map fails as soon as the running task has any target; a
                        // running task with no targets always passes.
                        if (currentTask.Item2 == null || !currentTask.Item2.ContainsKey(val.Key) || val.Value.BaseItem.Id != currentTask.Item2[val.Key].BaseItem.Id)
                        {
                            any = false;
                        }
                    }
                    if (any)
                    {
                        // Parked with the new points and status; the running task is left alone,
                        // and Update replays this request when it ends.
                        _afterTask = new Tuple<Vector3[], Interactable, BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>>(
                            positions,
                            interactable,
                            currentTask.Item1,
                            currentTask.Item2,
                            currentTask.Item3);
                        return;
                    }
                }
               
            }
            else if (_currentTask != null && _currentTask.Item1 == currentTask.Item1)
            {
                bool any = true;
                // The id comparison runs only when both sides have target maps; otherwise the
                // request is parked without it.
                if (currentTask.Item1 != null && _currentTask.Item2 != null && currentTask.Item2 != null)
                {
                    foreach (var val in _currentTask.Item2)
                    {
                        if (!currentTask.Item2.ContainsKey(val.Key) || val.Value.BaseItem.Id != currentTask.Item2[val.Key].BaseItem.Id)
                        {
                            any = false;
                        }
                    }
                }
                if (any)
                {
                    _afterTask = new Tuple<Vector3[], Interactable, BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>>(
                        positions,
                        interactable,
                        currentTask.Item1,
                        currentTask.Item2,
                        currentTask.Item3);
                    return;
                }
                
            }
        }

        // From here the request replaces whatever was queued.
        _afterTask = null;
        _toPet = null;
        // Tasks below priority 2 keep running while the player walks.
        if (GameData.Instance.PlayerCharacter.CurrentTask != null && GameData.Instance.PlayerCharacter.CurrentTask.BaseTask.Priority >= 2)
        {
            GameData.Instance.PlayerCharacter.CancelTask(); 
        }
        // Set only for Place tasks whose entity has a prefab; when set it overrides the usual
        // stopping distance.
        float? customRadius = null;

        // Place tasks, found by name, get approach points around the placed footprint instead of
        // the given points.
        if(currentTask != null && currentTask.Item1.Name == "Place")
        {
            StaticItem item = currentTask.Item2[1];
            // A Place task must carry an item in slot 1 whose EntityId value is a known entity.
            BaseEntity ent = BaseEntity.BaseEntityById[long.Parse(item.BaseItem.Values["EntityId"])];
            // PlaceAnyTile entities with a prefab use the prefab's radius and its
            // SetInteractablePositions offsets, rotated and then added to the first given point.
            if (ent.Tags.Contains("PlaceAnyTile"))
            {
                SetInteractablePositions prefabPositions = null;
                if (GameData.Instance.PrefabDictionary.ContainsKey(ent.Id))
                {
                    EntityToPrefabInfo prefab = GameData.Instance.PrefabDictionary[ent.Id];
                    customRadius = prefab.Radius;
                    // Rotation comes from the task's status strings and is 0 when absent.
                    var rot = currentTask.Item3 != null && currentTask.Item3.ContainsKey("Rotation") ? int.Parse(currentTask.Item3["Rotation"]) : 0;
                    // Rotation 0 reads Rotation0Degrees and rotation r reads Rotation<r>Degrees;
                    // with no such value the offsets are not rotated.
                    string rot2 = rot == 0 ? "Rotation0Degrees" : $"Rotation{rot}Degrees";
                    Quaternion rotationVector;
                    if (ent.Values.ContainsKey(rot2))
                    {
                        rotationVector = Quaternion.Euler(0, int.Parse(ent.Values[rot2]), 0);
                    }
                    else
                    {
                        rotationVector = Quaternion.identity;
                    }
                    prefabPositions = prefab.Prefab.GetComponent<SetInteractablePositions>();
                    if (prefabPositions)
                    {
                        // The lambda reads positions[0] while ToArray runs, before the array is
                        // replaced, so every offset is placed relative to the first original
                        // point.
                        positions = prefabPositions.Offsets.Select(pos => (rotationVector * pos) + positions[0]).ToArray();
                    }
                }
                // Without prefab offsets, every footprint cell's interactable adds its first
                // interaction point. Example: a 2 by 1 footprint with P at index 1 gives eX 1, so
                // cells d2.x - 1 and d2.x on row d2.z are used.
                if (!prefabPositions)
                {
                    // Footprint keys follow the Rotation<r>, Rotation<r>X and Rotation<r>Z
                    // pattern, all falling back to rotation 0 when the status has no Rotation.
                    string rot = currentTask.Item3 != null && currentTask.Item3.ContainsKey("Rotation") ? int.Parse(currentTask.Item3["Rotation"]) == 0 ? "Rotation0" : $"Rotation{int.Parse(currentTask.Item3["Rotation"])}" : "Rotation0";
                    //dimensions of placeable item
                    string rot_x = currentTask.Item3 != null && currentTask.Item3.ContainsKey("Rotation") ? int.Parse(currentTask.Item3["Rotation"]) == 0 ? "Rotation0X" : $"Rotation{int.Parse(currentTask.Item3["Rotation"])}X" : "Rotation0X";
                    string rot_z = currentTask.Item3 != null && currentTask.Item3.ContainsKey("Rotation") ? int.Parse(currentTask.Item3["Rotation"]) == 0 ? "Rotation0Z" : $"Rotation{int.Parse(currentTask.Item3["Rotation"])}Z" : "Rotation0Z";
                    List<InteractableData> foundInteractables = new List<InteractableData>();
                    // This path needs a clicked interactable whose entity sits in a spawner plot.
                    Entity intEntity = interactable.Data.Entity;
                    Plot plot = interactable.Data.Entity.SpawnerPlot;
                    Dim2 d2 = plot.GetDimensionFromId(intEntity.UId);
                    int x = ent.Values.ContainsKey(rot_x) ? int.Parse(ent.Values[rot_x]) : 1;
                    int z = ent.Values.ContainsKey(rot_z) ? int.Parse(ent.Values[rot_z]) : 1;
                    // With no footprint string P is at index 0, so the footprint starts at the
                    // clicked cell.
                    int PIdx = ent.Values.ContainsKey(rot) ? ent.Values[rot].IndexOf("P") : 0;
                    int eX = PIdx % x;
                    int eZ = PIdx / x;
                    for (int m = 0; m < z; m++)
                    {
                        for(int n = 0; n < x; n++)
                        {
                            // plot.Entities is indexed row (z) first; every footprint cell needs
                            // an interactable in EntityToInteractable, and each of those needs at
                            // least one interaction position.
                            foundInteractables.Add(GameData.Instance.EntityToInteractable[plot.Entities[d2.z + m - eZ][d2.x + n - eX]]);
                        }
                    }
                    positions = new Vector3[foundInteractables.Count];
                    for (int p = 0; p < foundInteractables.Count; p += 1)
                    {
                        positions[p] = foundInteractables[p].GetComponent<Interactable>().InteractionPositions[0];
                    }
                }
                
            }
            else
            {
                // Other Place targets with a prefab use its radius and its unrotated offsets
                // around the first point.
                if (GameData.Instance.PrefabDictionary.ContainsKey(ent.Id))
                {
                    EntityToPrefabInfo prefab = GameData.Instance.PrefabDictionary[ent.Id];
                    customRadius = prefab.Radius;
                    SetInteractablePositions prefabPositions = prefab.Prefab.GetComponent<SetInteractablePositions>();
                    if (prefabPositions)
                    {
                        positions = prefabPositions.Offsets.Select(pos => pos + positions[0]).ToArray();
                    }
                }
            }
        }
        
        // The agent is fetched here if Start has not run yet.
        if (_agent == null)
        {
            _agent = GetComponent<NavMeshAgent>();
        }
        // The new task and interactable replace earlier ones even if no path is found below.
        _currentInteractable = interactable;
        _currentTask = currentTask;
        // Stopping distance is the Place prefab radius when set; otherwise the interactable's
        // radius, never below 0.1, or 0.1 for a plain ground walk.
        _agent.stoppingDistance = customRadius ?? (_toPet != null ? 0f : Math.Max(interactable != null ? interactable.Data.Radius : _leftClickRefresh, _leftClickRefresh));
        // Fallback destination when no point gives a complete or partial path: the interactable's
        // own position, or staying in place.
        Vector3 dest = interactable != null ? interactable.transform.position : transform.position;

        // distance starts at infinity so the first partial path is always taken as a candidate.
        float distance = float.PositiveInfinity;
        bool success = false;
        // Each point is snapped to the navmesh within 4 units and a path is computed. Complete
        // paths beat partial ones, and within each kind the shortest total corner length wins.
        // Example: corners (0,0,0), (3,0,0), (3,0,4) measure 3 + 4 = 7.
        foreach (Vector3 pos in positions)
        {
            Vector3 pos2;
            if (NavMesh.SamplePosition(pos, out var navMeshHit, navMeshSampleDistance, NavMesh.AllAreas))
            {
                pos2 = navMeshHit.position;
            }
            else
            {
                pos2 = pos;
            }

            var path = new NavMeshPath();
            _agent.CalculatePath(pos2, path);

            if (path.status == NavMeshPathStatus.PathComplete)
            {
                float tempDistance = 0;
                for (int i = 1; i < path.corners.Length; i++)
                {
                    tempDistance += Vector3.Magnitude(path.corners[i - 1] - path.corners[i]);
                }
                // The first complete path always replaces a partial candidate, whatever the
                // lengths.
                if (!success)
                {
                    distance = tempDistance;
                    dest = pos2;
                    success = true;
                }
                else if (tempDistance < distance)
                {
                    distance = tempDistance;
                    dest = pos2;
                }
            }
            else if (path.status == NavMeshPathStatus.PathPartial && !success)
            {
                // A partial path counts only while no complete one has been found.
                float tempDistance = 0;
                for (int i = 1; i < path.corners.Length; i++)
                {
                    tempDistance += Vector3.Magnitude(path.corners[i - 1] - path.corners[i]);
                }
                if (tempDistance < distance)
                {
                    distance = tempDistance;
                    dest = pos2;
                }
            }
        }
        // The walk starts even when no point was reachable; the agent then heads for the fallback.
        _agent.SetDestination(dest);
        _actualDestination = dest;
        Vector3 _capPropActualDestination = new Vector3(_actualDestination.x, transform.position.y, _actualDestination.z);
        // If the flattened distance is already inside the stopping radius the agent stays stopped,
        // and Update's arrival check runs the work on a later frame, since _walkingPath is still
        // set.
        if ((_capPropActualDestination - transform.position).sqrMagnitude < _agent.stoppingDistance * _agent.stoppingDistance)
        {
            _agent.isStopped = true;
        }
        else
        {
            _agent.isStopped = false;
        }
        // Auto braking is turned back on for click walks, after free stick walking turned it off.
        _agent.autoBraking = true;
        _walkingPath = true;
        // Set last, so a call with no callback clears any earlier one.
        _actionAfter = actionAfter;
    }
    /// <summary>
    /// EventTrigger entry point; the event data must be a PointerEventData.
    /// </summary>
    public void OnFarmClick(BaseEventData data)
    {
        PointerEventData pData = (PointerEventData)data;
        OnFarmClick(pData);
    }
    /// <summary>
    /// Gamepad click: uses grid hover only and passes no pointer data. Returns false when input is
    /// blocked, nothing is hovered, or the hovered entity is tagged NoHighlight.
    /// </summary>
    public bool OnFarmClick()
    {
        if (DisallowInput()) { return false; }
        StaticItem _equippedItem = GameData.Instance.GetEquippedItem();
        BaseItem _equippedBaseItem = _equippedItem?.BaseItem;
        // Wall hover is used for item 2524 and for WallPlaceable items, as in the mouse path.
        bool surface = _equippedBaseItem != null && _equippedBaseItem.Id == 2524L;
        HoverPlotData hoverPlotData = Highlighter.FindHoverPlot(surface || (_equippedBaseItem != null && _equippedBaseItem.Tags != null && _equippedBaseItem.Tags.Contains("WallPlaceable")), surface);
        // The hovered entity needs an interactable in EntityToInteractable; the call is flagged as
        // a farm click so it is not routed back here.
        return hoverPlotData != null && !hoverPlotData.Entity.EntityState.Base.Tags.Contains("NoHighlight") && OnInteractableClick(GameData.Instance.EntityToInteractable[hoverPlotData.Entity].GetComponent<Interactable>(), null, hoverPlotData, true);
    }
    /// <summary>
    /// Mouse click, and pad confirm during placement. Returns true when the click was used for an
    /// action or a walk.
    /// </summary>
    public bool OnFarmClick(PointerEventData pData)
    {
        if (DisallowInput()) { return false; }
        // During farm placement the equipped building is placed on the hovered cell and reported
        // through PlacementFinished; once Placed is set, further clicks do nothing.
        if (GameData.Instance.CutsceneMode == CutsceneMode.PLACEMENT && GameData.Instance._atlas.CurrentScene == "Section_02")
        {
            if (GameData.Instance.Placed || GameData.Instance.Fading)
            {
                return false;
            }
            StaticItem placingItem = GameData.Instance.GetEquippedItem();
            BaseItem placingBaseItem = placingItem?.BaseItem;
            HoverPlotData placementHover = Highlighter.FindHoverPlot(false, false);
            if (placementHover != null)
            {
                // The equipped item's Values must hold a numeric EntityId; with no item the id is
                // -1 and nothing is placed. This branch returns false whether or not anything was
                // placed.
                long entityId = placingBaseItem != null ? long.Parse(placingBaseItem.Values["EntityId"]) : -1L;
                if (entityId != -1 && BaseEntity.BaseEntityById.ContainsKey(entityId))
                {
                    // Placed with rotation 0; a null result means nothing was placed, and Placed
                    // stays false.
                    Entity placed = GameData.Instance.PlaceIfPlaceable(BaseEntity.BaseEntityById[entityId], placementHover.Plot, placementHover.Z, placementHover.X, 0);
                    if (placed != null)
                    {
                        GameData.Instance.Placed = true;
                        GameData.Instance.PlacementFinished(placed);
                    }
                }
            }
            return false;
        }
        // Outside placement the current mouse position is raycast; an NPC hit takes priority over
        // cells and objects.
        RaycastHit[] hits = Physics.RaycastAll(HideBlocking.CurrentCamera.ScreenPointToRay(Mouse.current.position.ReadValue()));
        var data2 = FindFirstHiddenAndNonHiddenInteractable(hits);
        if (data2.Item3)
        {
            return OnNPCClick(data2.Item3, pData);
        }
        // The pressed object's Interactable is the fallback target; a visible raycast hit
        // overrides it.
        Interactable hit = pData.pointerPress == null || pData.pointerPress.gameObject == null ? null : pData.pointerPress.gameObject.GetComponent<Interactable>();
        if (data2.Item2 != null)
        {
            hit = data2.Item2;
        }
        StaticItem _equippedItem = GameData.Instance.GetEquippedItem();
        BaseItem _equippedBaseItem = _equippedItem?.BaseItem;
        bool surface = _equippedBaseItem != null && _equippedBaseItem.Id == 2524L;
        HoverPlotData hoverPlotData = Highlighter.FindHoverPlot(surface || (_equippedBaseItem != null && _equippedBaseItem.Tags != null && _equippedBaseItem.Tags.Contains("WallPlaceable")), surface);
        // A hovered grid cell wins over both unless its entity is tagged NoHighlight.
        if (hoverPlotData != null && !hoverPlotData.Entity.EntityState.Base.Tags.Contains("NoHighlight"))
        {
            return OnInteractableClick(GameData.Instance.EntityToInteractable[hoverPlotData.Entity].GetComponent<Interactable>(), pData, hoverPlotData, true);
        }
        // The object target is skipped when tagged NoHighlight, and the click then becomes a
        // ground click.
        if (hit != null && !hit.Data.Entity.EntityState.Base.Tags.Contains("NoHighlight"))
        {
            return OnInteractableClick(hit, pData, null, true);
        }
        // With no target, the first terrain hit in raycast order is walked to; a right click
        // reaches OnGroundClick but does not move.
        foreach (RaycastHit raycastHit in hits)
        {
            if (raycastHit.collider is TerrainCollider)
            {
                OnGroundClick(raycastHit.point, pData.pressPosition, pData.button == PointerEventData.InputButton.Right);
                return true;
            }
        }
        // Without a terrain hit, the event's own raycast position is used.
        OnGroundClick((BaseEventData)pData);
        return true;
    }
    /// <summary>
    /// Routes a click on a world object: grid scenes go to OnFarmClick; elsewhere an NPC comes
    /// first, then the visible or hidden interactable, then a terrain hit as a ground click.
    /// </summary>
    public void OnInteractableClick(BaseEventData data)
    {
        if (DisallowInput()) { return; }
        PointerEventData pData = (PointerEventData)data;
        // Scene names are cut at the first colon.
        string currentScene = GameData.Instance._atlas.CurrentScene;
        if(currentScene.IndexOf(":") != -1)
        {
            currentScene = currentScene.Substring(0, currentScene.IndexOf(":"));
        }
        if (GameData.Instance.SceneInfos.ContainsKey(currentScene) && GameData.Instance.SceneInfos[currentScene].Tags.Contains("Grid"))
        {
            OnFarmClick(pData);
            return;
        }
        // The event's own target is not used here; the current mouse position is raycast again.
        RaycastHit[] hits = Physics.RaycastAll(HideBlocking.CurrentCamera.ScreenPointToRay(Mouse.current.position.ReadValue()));
        var data2 = FindFirstHiddenAndNonHiddenInteractable(hits);

        var firstHit = data2.Item2;
        if (data2.Item3 != null)
        {
            OnNPCClick(data2.Item3, pData);
        }
        else
        {
            // A visible interactable beats a hidden one.
            Interactable hit = data2.Item1;
            if (firstHit != null)
            {
                hit = firstHit;
            }
            if (hit != null)
            {
                OnInteractableClick(hit, pData);
            }
            else
            {
                // A made-up pointer event carries the terrain point and the original button into
                // OnGroundClick; with no terrain hit the click does nothing.
                if (data2.Item4 != null)
                {
                    PointerEventData pointerEventData = new PointerEventData(EventSystem.current)
                    {
                        pressPosition = Mouse.current.position.ReadValue(),
                        pointerCurrentRaycast = new RaycastResult()
                        {
                            worldPosition = data2.Item4.Value.point
                        },
                        button = pData.button
                    };
                    OnGroundClick(pointerEventData);
                }
            }
        }
    }

    /// <summary>
    /// Shared click gate: true during scene unload, game over, the TOTAL, CHARACTER, FISHING,
    /// TAILOR and DRESS_UP modes, or within SpeechBubbleBuffer seconds of the last speech bubble
    /// update.
    /// </summary>
    public bool DisallowInput() {
        return GameData.Instance.UnloadingScene || GameData.Instance.GameOver || GameData.Instance.CutsceneMode == CutsceneMode.TOTAL || GameData.Instance.CutsceneMode == CutsceneMode.CHARACTER || GameData.Instance.CutsceneMode == CutsceneMode.FISHING || GameData.Instance.CutsceneMode == CutsceneMode.TAILOR || GameData.Instance.CutsceneMode == CutsceneMode.DRESS_UP || (Time.unscaledTime - SpeechBubble2.LastUpdate) < SpeechBubbleBuffer; }

    /// <summary>
    /// Picks and starts the action for clicking an interactable, given grid hover data when there
    /// is any. Tool and decoration cases come first, known base ids open their screens on arrival,
    /// and everything else goes through a filtered and ranked task search. Returns true when a task
    /// or action was started.
    /// </summary>
    public bool OnInteractableClick(Interactable interactable, HoverPlotData hoverPlotData)
    {
        // Interactables without an entity do nothing and return false.
        if (DisallowInput() || interactable.Data.Entity == null) { return false; }
        StaticItem _equippedItem = GameData.Instance.GetEquippedItem();

        //Wall and floor hover/behavior
        if (hoverPlotData != null && _equippedItem != null && _equippedItem.BaseItem.Id == 2524L)
        {
            // Surface placement needs the hovered entity tagged Surface and the interactable
            // carrying status Surface<n> for the computed cell n.
            if (hoverPlotData.Entity != null && hoverPlotData.Entity.EntityState.Base.Tags != null && hoverPlotData.Entity.EntityState.Base.Tags.Contains("Surface"))
            {
                Dictionary<string, string> additionalInformation = null;
                // floorIndex stays -1 without a spawner plot, and then no Place task is offered.
                int floorIndex = -1;

                if (interactable.Data.Entity.SpawnerPlot != null && hoverPlotData != null)
                {
                    // This Rotation is the clicked entity's own status and picks its footprint
                    // string; the Rotation written into the status strings is the player's current
                    // ItemRotation.
                    long rotation = interactable.Data.Entity.EntityState.Status.ContainsKey("Rotation") ? interactable.Data.Entity.EntityState.Status["Rotation"] : 0;
                    string rot = rotation == 0 ? "Rotation0" : $"Rotation{rotation}";
                    string rot_x = rotation == 0 ? "Rotation0X" : $"Rotation{rotation}X";
                    string rot_z = rotation == 0 ? "Rotation0Z" : $"Rotation{rotation}Z";
                    BaseEntity entityInfo = interactable.Data.Entity.EntityState.Base;
                    // d2 is the entity's own cell in its spawner plot, the origin for the hovered
                    // cell's index.
                    Dim2 d2 = interactable.Data.Entity.SpawnerPlot.GetDimensionFromId(interactable.Data.Entity.UId);
                    //for index if it came from floor or not, minus item info
                    int width = entityInfo.Values.ContainsKey(rot_x) ? int.Parse(entityInfo.Values[rot_x]) : 1;
                    int depth = entityInfo.Values.ContainsKey(rot_z) ? int.Parse(entityInfo.Values[rot_z]) : 1;
                    string base_dimension_data = entityInfo.Values.ContainsKey(rot) ? entityInfo.Values[rot] : "P";
                    int eX = base_dimension_data.IndexOf('P') % width; int eZ = base_dimension_data.IndexOf('P') / width;
                    int x = eX + hoverPlotData.Z - d2.x;
                    int z = eZ + hoverPlotData.X - d2.z;
                    floorIndex = x + z * width;
                    additionalInformation = new Dictionary<string, string>() { { "PlotTile", (x + z * width).ToString() }, { "Rotation", GameData.Instance.ItemRotation.ToString() } };
                    // On a wall the facing and the cell are added, with Z taking the hover's X and
                    // X taking its Z.
                    if (hoverPlotData.WallFacing != -1)
                    {
                        additionalInformation["Wall"] = hoverPlotData.WallFacing.ToString();
                        additionalInformation["Z"] = hoverPlotData.X.ToString();
                        additionalInformation["X"] = hoverPlotData.Z.ToString();
                    }
                }
                // The Place task is offered only when the entity has a Surface status for this
                // exact cell; otherwise the removal cases below are tried.
                if (floorIndex != -1 && interactable.Data.Entity.EntityState.Status.ContainsKey("Surface" + floorIndex.ToString()))
                {
                    BaseTask baseTask = BaseTask.AllTasksById[3004L];//Place
                    Dictionary<int, StaticItem> target = new Dictionary<int, StaticItem>()
                    {
                        { 1, _equippedItem }
                    };
                    Tuple<BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>> currentTask = new Tuple<BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>>(baseTask, target, additionalInformation);

                    // The equipped item goes in target slot 1, which GotoPoint's Place branch
                    // reads to find the entity being placed.
                    GotoPoint(interactable.InteractionPositions, interactable, currentTask);
                    return true;
                }
            }
            // Order after surface placement: a Removable wall, then a Removable entity, then any
            // floor.
            if (hoverPlotData.WallEntity != null && hoverPlotData.WallEntity.EntityState.Base.Tags != null && hoverPlotData.WallEntity.EntityState.Base.Tags.Contains("Removable"))
            {
                BaseTask baseTask = BaseTask.AllTasksById[425L];
                Dictionary<int, StaticItem> target = new Dictionary<int, StaticItem>()
                    {
                        { 1, _equippedItem }
                    };
                // The wall is named by facing and by cell, with Z and X swapped as in the
                // placement status.
                Dictionary<string, string> additional = new Dictionary<string, string>() { { "Wall", hoverPlotData.WallFacing.ToString() }, { "Z", hoverPlotData.X.ToString() }, { "X", hoverPlotData.Z.ToString() } };

                Tuple<BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>> currentTask = new Tuple<BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>>(baseTask, target, additional);

                GotoPoint(interactable.InteractionPositions, interactable, currentTask);
                return true;
            }
            if (hoverPlotData.Entity != null && hoverPlotData.Entity.EntityState.Base.Tags != null && hoverPlotData.Entity.EntityState.Base.Tags.Contains("Removable"))
            {
                int removeTask = 425;
                // Refinery entities whose Done status equals 1 use task 442 instead of 425.
                if (hoverPlotData.Entity.EntityState.Base.Tags.Contains("Refinery") && hoverPlotData.Entity.EntityState.Status.ContainsKey("Done") && hoverPlotData.Entity.EntityState.Status["Done"] == 1)
                {
                    removeTask = 442;
                }
                BaseTask baseTask = BaseTask.AllTasksById[removeTask];
                Dictionary<int, StaticItem> target = new Dictionary<int, StaticItem>()
                    {
                        { 1, _equippedItem }
                    };

                Tuple<BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>> currentTask = new Tuple<BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>>(baseTask, target, new Dictionary<string, string>());

                GotoPoint(interactable.InteractionPositions, interactable, currentTask);
                return true;
            }
            // Any floor on the hovered cell is removed with task 425 and empty status.
            if (hoverPlotData.FloorEntity != null)
            {
                BaseTask baseTask = BaseTask.AllTasksById[425L];
                Dictionary<int, StaticItem> target = new Dictionary<int, StaticItem>()
                    {
                        { 1, _equippedItem }
                    };

                Tuple<BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>> currentTask = new Tuple<BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>>(baseTask, target, new Dictionary<string, string>());

                GotoPoint(interactable.InteractionPositions, interactable, currentTask);
                return true;
            }
        }
        // Decorating and known objects apply only off walls: with no hover data or a WallFacing of
        // -1.
        if (hoverPlotData == null || hoverPlotData.WallFacing == -1)
        {
            // Floor items work on any clicked entity that belongs to a spawner plot; the key is
            // per plot id, so each plot holds one floor choice.
            if (_equippedItem != null && _equippedItem.BaseItem.Tags.Contains("Floor") && interactable.Data.Entity.SpawnerPlot != null)
            {
                // Inside a child scene, one whose name has a colon, the choice is stored as status
                // Floor:<plot id> on the parent entity; otherwise it goes into HouseValues.
                bool hasParent = GameData.Instance._atlas.CurrentScene.Contains(":");
                string key = $"Floor:{interactable.Data.Entity.SpawnerPlot.Base.Id}";
                if (hasParent)
                {
                    string parentEntity = GameData.Instance._atlas.CurrentScene.Substring(GameData.Instance._atlas.CurrentScene.IndexOf(":") + 1);
                    // The work runs on arrival through OnClick and checks again that the item is
                    // still in the inventory and the plot id is not 0, so a change during the walk
                    // means nothing is applied.
                    OnClick(interactable, () => {
                        Entity parent = GameData.Instance.CurrentSimulation.EntitiesById[long.Parse(parentEntity)];
                        if (GameData.Instance.PlayerCharacter.Inventory.ContainsKey(_equippedItem) && interactable.Data.Entity.SpawnerPlot != null && interactable.Data.Entity.SpawnerPlot.Base.Id != 0)
                        {
                            // Only a different floor is applied, using up one item. The status map
                            // is copied before editing, and SetSingleEntityState gets the before
                            // and after states only when they differ.
                            if (!parent.EntityState.Status.ContainsKey(key) || parent.EntityState.Status[key] != _equippedItem.BaseItem.Id)
                            {
                                GameData.Instance.RemoveFromPlayerInventory(new Tuple<StaticItem, int>(_equippedItem, 1));
                                EntityState oldState = parent.EntityState;
                                Dictionary<string, long> newStatus = parent.EntityState.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                                newStatus[key] = _equippedItem.BaseItem.Id;
                                parent.SetStatus(newStatus);
                                if (!oldState.Equals(parent.EntityState))
                                {
                                    GameData.Instance.CurrentSimulation.SetSingleEntityState(oldState, parent);
                                }
                            }
                        }
                    });
                    // true is returned as soon as the walk is queued; whether the floor is applied
                    // is settled on arrival.
                    return true;
                }
                else if (!GameData.Instance.HouseValues.ContainsKey(key) || GameData.Instance.HouseValues[key] != _equippedItem.BaseItem.Id.ToString())
                {
                    // Without a parent, the click is taken only if HouseValues holds a different
                    // value; choosing the same floor again falls through to the task search below.
                    OnClick(interactable, () => {
                        if (GameData.Instance.PlayerCharacter.Inventory.ContainsKey(_equippedItem) && interactable.Data.Entity.SpawnerPlot != null && interactable.Data.Entity.SpawnerPlot.Base.Id != 0)
                        {
                            GameData.Instance.RemoveFromPlayerInventory(new Tuple<StaticItem, int>(_equippedItem, 1));
                            GameData.Instance.HouseValues[key] = _equippedItem.BaseItem.Id.ToString();
                        }
                    });
                    return true;
                }
            }
            //place wall paper here
            else if (_equippedItem != null && _equippedItem.BaseItem.Tags.Contains("Wallpaper") && interactable.Data.Entity.SpawnerPlot != null)
            {
                // Wallpaper follows the same rules as floors, keyed Wallpaper:<plot id>.
                bool hasParent = GameData.Instance._atlas.CurrentScene.Contains(":");
                string key = $"Wallpaper:{interactable.Data.Entity.SpawnerPlot.Base.Id}";
                if (hasParent)
                {
                    string parentEntity = GameData.Instance._atlas.CurrentScene.Substring(GameData.Instance._atlas.CurrentScene.IndexOf(":") + 1);
                    OnClick(interactable, () => {
                        Entity parent = GameData.Instance.CurrentSimulation.EntitiesById[long.Parse(parentEntity)];
                        if (GameData.Instance.PlayerCharacter.Inventory.ContainsKey(_equippedItem) && interactable.Data.Entity.SpawnerPlot != null && interactable.Data.Entity.SpawnerPlot.Base.Id != 0)
                        {
                            if(!parent.EntityState.Status.ContainsKey(key) || parent.EntityState.Status[key] != _equippedItem.BaseItem.Id)
                            {
                                GameData.Instance.RemoveFromPlayerInventory(new Tuple<StaticItem, int>(_equippedItem, 1));
                                EntityState oldState = parent.EntityState;
                                Dictionary<string, long> newStatus = parent.EntityState.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
                                newStatus[key] = _equippedItem.BaseItem.Id;
                                parent.SetStatus(newStatus);
                                if (!oldState.Equals(parent.EntityState))
                                {
                                    GameData.Instance.CurrentSimulation.SetSingleEntityState(oldState, parent);
                                }
                            }
                        }
                        });
                    return true;
                }
                else if (!GameData.Instance.HouseValues.ContainsKey(key) || GameData.Instance.HouseValues[key] != _equippedItem.BaseItem.Id.ToString())
                {
                    OnClick(interactable, () => {
                        if (GameData.Instance.PlayerCharacter.Inventory.ContainsKey(_equippedItem) && interactable.Data.Entity.SpawnerPlot != null && interactable.Data.Entity.SpawnerPlot.Base.Id != 0)
                        {
                            GameData.Instance.RemoveFromPlayerInventory(new Tuple<StaticItem, int>(_equippedItem, 1));
                            GameData.Instance.HouseValues[key] = _equippedItem.BaseItem.Id.ToString();
                        }
                    });
                    return true;
                }
            }
            else
            {
                //freebie if bridge
                if(interactable.Data.BaseId == 8 && !FarmSceneManager.Singleton.DemoMode)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.OpenBridgeDialog(interactable.Data.Entity);
                    });
                    return true;
                }
                //freebie if cookingpot
                else if (interactable.Data.BaseId == 20)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.OpenCookingScreen(interactable);
                    });
                    return true;
                }
                //freebie if quest board
                else if (interactable.Data.BaseId == 25)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.OpenQuestBoard();
                    });
                    return true;
                }
                //do nothing if Bulletin Board
                else if (interactable.Data.BaseId == 28)
                {

                    // Base id 28 takes the click and does nothing, not even walking.
                    return true;
                }
                else if (interactable.Data.BaseId == 31) //Fishing Board
                {
                    OnClick(interactable, () => {
                        GameData.Instance.OpenFishingBoard();
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 32) //Calendar
                {
                    OnClick(interactable, () => {
                        GameData.Instance.OpenTabbedMenu(4);
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 33) //Grange
                {

                    // The grange screen opens only after the grange was accepted, and only up to
                    // the setup end time or once its reward flag is set; otherwise the click falls
                    // through.
                    if (GameData.Instance.FallFestivalData != null && GameData.Instance.FallFestivalData.GrangeAccepted == true && (GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay() <= GameData.Instance.ConfigData.FallFestivalInfo.GrangeSetupTimeEnd || GameData.Instance.FallFestivalData.GrangeReward == true))
                    {
                        OnClick(interactable, () =>
                        {
                            GameData.Instance.OpenGrangeScreen(interactable);
                        });
                        return true;
                    }
                }
                else if (interactable.Data.BaseId == 35)
                {
                    // Base id 35 opens only during a running bake-off; otherwise the click falls
                    // through to the task search.
                    if (GameData.Instance.BakeOffData != null && GameData.Instance.BakeOffData.Running == true)
                    {
                        OnClick(interactable, () =>
                        {
                            GameData.Instance.OpenChestScreen(interactable);
                        });
                        return true;
                    }
                }
                //chest check here
                else if (interactable.Data.Entity.EntityState.Base.Tags.Contains("Chest") && !(_equippedItem != null && interactable.Data.Entity.EntityState.Base.Tags.Contains("Removable") && _equippedItem.BaseItem.Id == 2524L || _equippedItem != null && interactable.Data.Entity.EntityState.Base.Tags.Contains("Surface") && _equippedItem.BaseItem.Tags != null && _equippedItem.BaseItem.Tags.Contains("TablePlaceable")))
                {
                    // Chests open unless item 2524 is held on a Removable chest or a
                    // TablePlaceable item is held on a Surface chest; in those cases the task
                    // search runs instead.
                    OnClick(interactable, () => {
                        GameData.Instance.OpenChestScreen(interactable);
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 34) //Oven2
                {
                    // Same bake-off gate as base id 35.
                    if (GameData.Instance.BakeOffData != null && GameData.Instance.BakeOffData.Running == true)
                    {
                        OnClick(interactable, () =>
                        {
                            GameData.Instance.OpenCookingScreen(interactable);
                        });
                        return true;
                    }
                }
                else if (interactable.Data.BaseId == 23 && !(_equippedItem != null && _equippedItem.BaseItem.Id == 2524L)) //crafting unless the wall tool is equipped
                {
                    OnClick(interactable, () =>
                    {
                        GameData.Instance.OpenCraftingScreen(interactable);
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 36) //magicbook
                {
                    OnClick(interactable, () =>
                    {
                        GameData.Instance.OpenMagicScreen(interactable);
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 37) //altar
                {
                    OnClick(interactable, () =>
                    {
                        GameData.Instance.OpenPillarScreen(interactable);
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 38) //Boulder Quests
                {
                    // Holding item 25283 skips the boulder popup and falls through to the task
                    // search.
                    if(!(_equippedItem != null && _equippedItem.BaseItem.Id == 25283L))
                    {
                        OnClick(interactable, () => {
                            GameData.Instance.OpenBoulderPopup();
                        });
                        return true;
                    }
                }
                //Transition Door
                else if (interactable.Data.BaseId == 201)
                {
                    // Each door id maps to one scene name and one entry name; the load call runs
                    // on arrival, after the walk.
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_01_Bakery", "Section_01_Transition");
                    });
                    return true;
                }
                //Transition Door
                else if (interactable.Data.BaseId == 202)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_01_Tavern", "Section_01_Transition");
                    });
                    return true;
                }
                //Transition Door
                else if (interactable.Data.BaseId == 203)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_01_Apothecary", "Section_01_Transition");
                    });
                    return true;
                }
                //Transition Door
                else if (interactable.Data.BaseId == 204)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_01_Butcher", "Section_01_Transition");
                    });
                    return true;
                }
                //Transition Door
                else if (interactable.Data.BaseId == 205)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_03_SchoolHouse", "Section_03_Transition");
                    });
                    return true;
                }
                //Transition Door
                else if (interactable.Data.BaseId == 206)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_01_Milliner", "Section_01_Transition");
                    });
                    return true;
                }
                //Transition Door
                else if (interactable.Data.BaseId == 207)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_01_IceHouse", "Section_01_Transition");
                    });
                    return true;
                }
                //Transition Door
                else if (interactable.Data.BaseId == 208)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_01_MayorHouse", "Section_01_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 209)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_01_ApothecaryHouse", "Section_01_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 210)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_07_Lighthouse_MainRoom", "Section_07_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 211)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_07_Lighthouse_Bedroom", "Section_07_MainRoom_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 212)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_07_Lighthouse_MainRoom", "Section_07_Bedroom_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 213)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_01_TeacherHouse", "Section_01_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 214)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_01_TownHall", "Section_01_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 215)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_02_Interior_Farmhouse", "Section_02_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 216)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_01_FishShack", "Section_01_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 217)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_05_Trapper", "Section_05_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 218)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_05_AnimalFarmhouse", "Section_05_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 219)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_03_Sawmill", "Section_03_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 220)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_03_IndigoFarmhouse", "Section_03_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 221)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_03_HoneyFarmhouse", "Section_03_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 222)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_01_BlacksmithHouse", "Section_01_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 223)
                {
                    OnClick(interactable, () => {
                        // Cave doors use LoadSceneIfLanternOrShowSign instead of
                        // LoadSceneIfOpenOrShowSign.
                        GameData.Instance.LoadSceneIfLanternOrShowSign("Section_04_Cave_Interior_Middle", "Section_04_Cave_Interior_Center_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 224)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_04_Cave_Interior_Center", "MineEntrance");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 225)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_05_Graveyard_Mausoleum", "Section_05_Graveyard_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 226)
                {
                    OnClick(interactable, () => {
                        // Barn, coop and shed doors append the parent entity's UId after a colon,
                        // the form that Update and the hover code split to get the scene name.
                        GameData.Instance.LoadSceneIfOpenOrShowSign( interactable.Data.Entity.Parent != null ? $"Section_02_Interior_AnimalBarn_01:{interactable.Data.Entity.Parent.UId}" : "Section_02_Interior_AnimalBarn_01" , "Section_02_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 227)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign( interactable.Data.Entity.Parent != null ? $"Section_02_Interior_ChickenCoop_01:{interactable.Data.Entity.Parent.UId}" : "Section_02_Interior_ChickenCoop_01" , "Section_02_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 228)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_05_Special_WitchCottage_Interior", "Section_05_Special_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 229)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.ShowWitchSign();
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 230)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfLanternOrShowSign("Section_04_Cave_Interior_Iron", "Section_04_Cave_Interior_Middle_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 231)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfLanternOrShowSign("Section_04_Cave_Interior_Middle", "Section_04_Cave_Interior_Iron_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 232)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfLanternOrShowSign("Section_04_Cave_Interior_Clay", "Section_04_Cave_Interior_Middle_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 233)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfLanternOrShowSign("Section_04_Cave_Interior_Middle", "Section_04_Cave_Interior_Clay_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 234)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfLanternOrShowSign("Section_04_Cave_Interior_01", "Section_04_West_Spawn");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 235)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_02_Interior_Farmhouse_Stage02_Bedroom", "Section_02_Interior_Farmhouse_Stage02_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 236)
                {
                    // The cellar ladder leads to Section_02_Cellar_02 when HouseScene is the stage
                    // 3 main floor, else to Section_02_Cellar_01.
                    if (GameData.Instance.HouseScene == "Section_02_Interior_Farmhouse_Stage03_MainFloor")
                    {
                        OnClick(interactable, () => {
                            GameData.Instance.LoadSceneIfOpenOrShowSign("Section_02_Cellar_02", "CellarLadder");
                        });
                    }
                    else
                    {
                        OnClick(interactable, () => {
                            GameData.Instance.LoadSceneIfOpenOrShowSign("Section_02_Cellar_01", "CellarLadder");
                        });
                    }
                    return true;
                }
                else if (interactable.Data.BaseId == 237)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_02_Interior_Farmhouse", "CellarDoor");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 238)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_02_Interior_Farmhouse_Stage03_Bedroom01", "Section_02_Interior_Farmhouse_Stage03_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 239)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_02_Interior_Farmhouse_Stage03_Bedroom02", "Section_02_Interior_Farmhouse_Stage03_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 240)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_02_Interior_Farmhouse_Stage03_MainFloor_Room03", "Section_02_Interior_Farmhouse_Stage03_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 241)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.OpenCovenExitDialog(interactable.Data.Entity);
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 242)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign("Section_03_TentInterior", "Section_03_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 243)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.ShowPotionRoomSign();
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 10308 || interactable.Data.BaseId == 26558 || interactable.Data.BaseId == 26559)
                {
                    // Mail objects open mail unless item 2524 is held, in which case the task
                    // search runs.
                    if (!(_equippedItem != null && _equippedItem.BaseItem.Id == 2524L))
                    {
                        OnClick(interactable, () => {
                            GameData.Instance.OpenMail();
                        });
                        return true;
                    }
                }
                else if (interactable.Data.BaseId == 244)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfLanternOrShowSign("Section_04_Cave_Interior_JewelAccess", "Section_04_Cave_Interior_Middle_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 245)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfLanternOrShowSign("Section_04_Cave_Interior_Middle", "Section_04_Cave_Interior_JewelAccess_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 246)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign(interactable.Data.Entity.Parent != null ? $"Section_02_Interior_AnimalBarn_02:{interactable.Data.Entity.Parent.UId}" : "Section_02_Interior_AnimalBarn_02", "Section_02_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 247)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign( interactable.Data.Entity.Parent != null ? $"Section_02_Interior_ChickenCoop_02:{interactable.Data.Entity.Parent.UId}" : "Section_02_Interior_ChickenCoop_02" , "Section_02_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 248)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.ShowStumpHouseSign();
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 249)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfLanternOrShowSign("Section_04_Cave_Interior_Center", "Section_04_Cave_Interior_StumpHouse_Exterior_Transition");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 250)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfLanternOrShowSign("Section_04_Cave_Stumphouse_Interior", "Section_04_StumpHouse_Spawn");
                    });
                    return true;
                }
                else if (interactable.Data.BaseId == 251)
                {
                    OnClick(interactable, () => {
                        GameData.Instance.LoadSceneIfOpenOrShowSign( interactable.Data.Entity.Parent != null ? $"Section_02_Shed_Interior:{interactable.Data.Entity.Parent.UId}" : "Section_02_Shed_Interior" , "Section_02_Transition");
                    });
                    return true;
                }
            }
        }

        // Task search for everything else. With grid hover data the status strings carry PlotTile,
        // Rotation and the swapped cell coordinates, plus the facing on a wall.
        Dictionary<string, string> status = null;
        // Target for the task checks: the clicked entity, replaced below by the hovered wall
        // entity when there is one.
        Entity entityWtfFixWithoutBreakingEverything = interactable.Data.Entity;
        if (interactable.Data.Entity.SpawnerPlot != null && hoverPlotData != null)
        {
            long rotation = interactable.Data.Entity.EntityState.Status.ContainsKey("Rotation") ? interactable.Data.Entity.EntityState.Status["Rotation"] : 0;
            string rot = rotation == 0 ? "Rotation0" : $"Rotation{rotation}";
            string rot_x = rotation == 0 ? "Rotation0X" : $"Rotation{rotation}X";
            string rot_z = rotation == 0 ? "Rotation0Z" : $"Rotation{rotation}Z";
            BaseEntity entityInfo = interactable.Data.Entity.EntityState.Base;
            Dim2 d2 = interactable.Data.Entity.SpawnerPlot.GetDimensionFromId(interactable.Data.Entity.UId);
            int width = entityInfo.Values.ContainsKey(rot_x) ? int.Parse(entityInfo.Values[rot_x]) : 1;
            int depth = entityInfo.Values.ContainsKey(rot_z) ? int.Parse(entityInfo.Values[rot_z]) : 1;
            string base_dimension_data = entityInfo.Values.ContainsKey(rot) ? entityInfo.Values[rot] : "P";
            int eX = base_dimension_data.IndexOf('P') % width; int eZ = base_dimension_data.IndexOf('P') / width;
            int x = eX + hoverPlotData.Z - d2.x;
            int z = eZ + hoverPlotData.X - d2.z;
            // Status Z is the hover's X and status X its Z, matching the wall status built earlier
            // in this method.
            status = new Dictionary<string, string>() { { "PlotTile", (x + z * width).ToString() },{ "Rotation", GameData.Instance.ItemRotation.ToString() }, { "Z", hoverPlotData.X.ToString() },{ "X", hoverPlotData.Z.ToString() } };
            if (hoverPlotData.WallFacing != -1)
            {
                status["Wall"] = hoverPlotData.WallFacing.ToString();
                if (hoverPlotData.WallEntity != null)
                {
                    // When a wall entity is hovered, tasks are matched against the wall instead of
                    // the clicked entity.
                    entityWtfFixWithoutBreakingEverything = hoverPlotData.WallEntity;
                }
            }
        }
        // Candidates come from TasksWithRequirementsMet for the target and status; the checks
        // below narrow them by tags, entity rules, placement and items.
        List<BaseTask> availibleTasks = GameData.Instance.PlayerCharacter.TasksWithRequirementsMet(GameData.Instance.CurrentSimulation, entityWtfFixWithoutBreakingEverything, status);
        List<Tuple<BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>>> foundTasks = new List<Tuple<BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>>>();
        foreach (var task in availibleTasks)
        {
            // Tasks tagged NeverDefault or Debug are never picked by a click.
            if (task.Tags == null || (!task.Tags.Contains("NeverDefault") && !task.Tags.Contains("Debug")))
            {
                // Only tasks with an entity requirement are considered for a click on an entity.
                if (task.Requirements != null && task.Requirements.EntityRequirement != null)
                {
                    if (task.Requirements.EntityRequirement.Value.EntityTags != null)
                    {
                        // A target with no tag list fails any tag rule; the rule itself works as
                        // in Update's replay.
                        if (entityWtfFixWithoutBreakingEverything.EntityState.Base.Tags == null)
                            continue;
                        bool flag = false;
                        foreach (string ss in task.Requirements.EntityRequirement.Value.EntityTags)
                        {
                            if (ss.StartsWith("!"))
                            {
                                string ss2 = ss.Substring(1);
                                if (entityWtfFixWithoutBreakingEverything.EntityState.Base.Tags.Contains(ss2))
                                {
                                    flag = true;
                                    break;
                                }
                            }
                            else if (!entityWtfFixWithoutBreakingEverything.EntityState.Base.Tags.Contains(ss))
                            {
                                flag = true;
                                break;
                            }
                        }
                        if (flag)
                            continue;
                    }
                    // EntityType 0 matches any base id; the plot type must match as well.
                    if ((task.Requirements.EntityRequirement.Value.EntityType == 0 || task.Requirements.EntityRequirement.Value.EntityType == entityWtfFixWithoutBreakingEverything.EntityState.Base.Id) && entityWtfFixWithoutBreakingEverything.EntityState.EntityMatchesPlotType(task.Requirements.EntityRequirement.Value.PlotType))
                    {
                        // Tasks tagged IgnoreWithPlaceable are skipped while a Placeable item is
                        // equipped.
                        if (!(_equippedItem != null && _equippedItem.BaseItem.Tags.Contains("Placeable") && task.Tags != null && task.Tags.Contains("IgnoreWithPlaceable")))
                        {
                            // Status rules work as in Update's replay: PlotTile inventory,
                            // StatusPrefix and plain thresholds, each failure skipping the task.
                            if (task.Requirements.EntityRequirement.Value.EntityStatus != null)
                            {
                                bool flag = true;
                                foreach (var statusName in task.Requirements.EntityRequirement.Value.EntityStatus)
                                {
                                    if (statusName.Key == "Inventory:Status:PlotTile")
                                    {
                                        if (status == null || entityWtfFixWithoutBreakingEverything == null)
                                        {
                                            flag = false;
                                            break;
                                        }
                                        int _ = int.Parse(status["PlotTile"]);
                                        if (!entityWtfFixWithoutBreakingEverything.EntityState.Inventory.ContainsKey(_))
                                        {
                                            flag = false;
                                            break;
                                        }
                                    }
                                    else if (statusName.Key.StartsWith("StatusPrefix:"))
                                    {
                                        if (status == null || entityWtfFixWithoutBreakingEverything == null)
                                        {
                                            flag = false;
                                            break;
                                        }
                                        string prefix = statusName.Key.Substring("StatusPrefix:".Length, statusName.Key.Substring("StatusPrefix:".Length).IndexOf(":"));
                                        string idxRef = statusName.Key.Substring(statusName.Key.LastIndexOf(":") + 1);
                                        int value;
                                        if (!status.ContainsKey(idxRef) || !int.TryParse(status[idxRef], out value) || entityWtfFixWithoutBreakingEverything.EntityState.Status.ContainsKey(prefix + value.ToString()))
                                        {
                                            continue;
                                        }
                                        flag = false;
                                        break;
                                    }
                                    else if (!entityWtfFixWithoutBreakingEverything.EntityState.Status.ContainsKey(statusName.Key) || (entityWtfFixWithoutBreakingEverything.EntityState.Status[statusName.Key] <= statusName.Value.Item2) != statusName.Value.Item1)
                                    {
                                        flag = false;
                                        break;
                                    }
                                }
                                if (!flag)
                                    continue;
                            }
                            // With an item equipped, the entity the task would create comes from
                            // the first reward that is STATIC or whose SourceKey is in the item's
                            // Values; rewards matching neither are passed over.
                            if (_equippedItem != null && task.FinishingRewards.EntityRewards != null)
                            {
                                long EntityId = -1;
                                for (int p = 0; p < task.FinishingRewards.EntityRewards.Count; p++)
                                {
                                    EntityReward convert = task.FinishingRewards.EntityRewards[p];
                                    if (convert.Convert.Which == ValueSource.STATIC)
                                    {
                                        EntityId = convert.Convert.Value;
                                        break;
                                    }
                                    else if (_equippedItem.BaseItem.Values.ContainsKey(convert.Convert.SourceKey))
                                    {
                                        // A value that does not parse leaves EntityId at 0, not
                                        // -1.
                                        long.TryParse(_equippedItem.BaseItem.Values[convert.Convert.SourceKey], out EntityId);
                                        break;
                                    }
                                }
                                // Placement is tested for DEFAULT plot tasks and for any Placeable
                                // or WallPlaceable item: against the target entity with the
                                // current rotation when there is no hover, or against the hovered
                                // cell and wall facing otherwise.
                                if (task.Requirements.EntityRequirement.Value.PlotType == PlotType.DEFAULT || (_equippedItem.BaseItem.Tags != null && (_equippedItem.BaseItem.Tags.Contains("Placeable") || _equippedItem.BaseItem.Tags.Contains("WallPlaceable"))))
                                {
                                    if (EntityId != -1 && BaseEntity.BaseEntityById.ContainsKey(EntityId))
                                    {
                                        if (hoverPlotData == null)
                                        {
                                            if (!GameData.Instance.CanPlaceable(BaseEntity.BaseEntityById[EntityId], entityWtfFixWithoutBreakingEverything, GameData.Instance.ItemRotation))
                                            {
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            if (!GameData.Instance.CanPlaceable(BaseEntity.BaseEntityById[EntityId], hoverPlotData.Plot, hoverPlotData.Z, hoverPlotData.X, GameData.Instance.ItemRotation, hoverPlotData.WallFacing))
                                            {
                                                continue;
                                            }
                                        }

                                    }
                                }
                            }
                            // Item binding: each item in the first target slot's list that equals
                            // the equipped item adds one candidate, bound to it when the task has
                            // exactly one slot and unbound otherwise.
                            Dictionary<int, List<StaticItem>> targets = GameData.Instance.PlayerCharacter.TaskItems(task, GameData.Instance.CurrentSimulation.CurrentTime.GetMonth());

                            if (targets.Count >= 1)
                            {
                                // Only the first slot is compared with the equipped item; with
                                // more slots the task is added unbound, and its other slots are
                                // not resolved here.
                                int first = targets.Keys.First();
                                foreach (StaticItem item in targets.Values.First())
                                {
                                    if (item.Equals(_equippedItem) == true)
                                    {
                                        if (targets.Count == 1)
                                        {
                                            foundTasks.Add(new Tuple<BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>>(task, new Dictionary<int, StaticItem> { { first, item } }, status));
                                        }
                                        else
                                        {
                                            foundTasks.Add(new Tuple<BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>>(task, null, status));
                                        }
                                    }
                                }
                                // A task with slots but no matching item adds nothing; only a task
                                // without slots is added unbound below.
                                continue;
                            }
                            foundTasks.Add(new Tuple<BaseTask, Dictionary<int, StaticItem>, Dictionary<string, string>>(task, null, status));
                        }
                    }
                }
            }
        }

        // Ranking: 1000 when the task uses the equipped item with its conditions met, plus 1 for
        // any tag starting with PassivePriority. Example: a PassivePriority task scores 1 and an
        // equipped-item task 1000, so the latter comes first; equal scores keep their earlier
        // order, since OrderByDescending is stable.
        foundTasks = foundTasks.OrderByDescending(task =>
        {
            int additive = 0;
            if (task.Item1.Tags != null)
            {
                foreach(string tag in task.Item1.Tags)
                {
                    if(tag.StartsWith("PassivePriority"))
                    {
                        additive = 1;
                    }
                }
            }
            bool hasItem = false;
            if (_equippedItem != null)
            {
                // Stops at the first item requirement the equipped item meets, conditions
                // included.
                foreach (ItemRequirement req in task.Item1.Requirements.ItemRequirements)
                {
                    // An untagged requirement needs the exact item id; a tagged one needs the
                    // equipped item to carry the tag. Either way the task must have bound that
                    // slot to the equipped item.
                    if (string.IsNullOrEmpty(req.Tag))
                    {
                        if (_equippedItem.BaseItem.Id != req.Id || task.Item2 == null || !task.Item2.ContainsKey(req.Target) || !task.Item2[req.Target].Equals(_equippedItem))
                        {
                            continue;
                        }
                        hasItem = true;
                    }
                    else if (_equippedItem.BaseItem.Tags.Contains(req.Tag) && task.Item2 != null && task.Item2.ContainsKey(req.Target) && task.Item2[req.Target].Equals(_equippedItem))
                    {
                        hasItem = true;
                    }

                    // Conditions apply only once the requirement matched; one failed condition
                    // clears hasItem and the next requirement is tried.
                    if (hasItem && req.Requirements != null)
                    {
                        foreach (Conditional cond in req.Requirements)
                        {
                            // STATUS: the item's status must exist; with LessThanOrEqual it must
                            // be at most the value, otherwise above it.
                            if (cond.Type == ConditionalType.STATUS)
                            {
                                if (_equippedItem.Status.ContainsKey(cond.StatusName))
                                {
                                    long currentState = _equippedItem.Status[cond.StatusName];
                                    long value;
                                    if (cond.ValueOrSource.Which == ValueSource.STATIC)
                                    {
                                        value = cond.ValueOrSource.Value;
                                    }
                                    else if(cond.ValueOrSource.SourceKey.StartsWith("BaseStatMinusOne:"))
                                    {
                                        // BaseStatMinusOne:<stat> uses the item's base stat minus
                                        // 1. Example: base stat 5 gives 4, so a rule without
                                        // LessThanOrEqual needs status 5 or more.
                                        value = _equippedItem.BaseItem.BaseStats[cond.ValueOrSource.SourceKey.Substring("BaseStatMinusOne:".Length)] - 1;
                                    }
                                    else
                                    {
                                        value = long.Parse(_equippedItem.BaseItem.Values[cond.ValueOrSource.SourceKey]);
                                    }
                                    if (cond.LessThanOrEqual && currentState > value)
                                    {
                                        hasItem = false;
                                        break;
                                    }
                                    else if (!cond.LessThanOrEqual && currentState <= value)
                                    {
                                        hasItem = false;
                                        break;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    // A status the item lacks fails the condition.
                                    hasItem = false;
                                    break;
                                }
                            }
                            else if (cond.Type == ConditionalType.SEASON)
                            {
                                long value;
                                if (cond.ValueOrSource.Which == ValueSource.STATIC)
                                {
                                    value = cond.ValueOrSource.Value;
                                }
                                else
                                {
                                    value = long.Parse(_equippedItem.BaseItem.Values[cond.ValueOrSource.SourceKey]);
                                }
                                // == binds tighter than ^, so this is (value equals month) XOR
                                // LessThanOrEqual: the flag flips the test to pass only in other
                                // months.
                                if (value == GameData.Instance.CurrentSimulation.CurrentTime.GetMonth() ^ cond.LessThanOrEqual)
                                {
                                    continue;
                                }
                                else
                                {
                                    hasItem = false;
                                    break;

                                }
                            }
                            else if (cond.Type == ConditionalType.PERK)
                            {
                                long value;
                                if (cond.ValueOrSource.Which == ValueSource.STATIC)
                                {
                                    value = cond.ValueOrSource.Value;
                                }
                                else
                                {
                                    value = long.Parse(_equippedItem.BaseItem.Values[cond.ValueOrSource.SourceKey]);
                                }
                                // PERK passes when HasPerk is true for the value.
                                if (GameData.Instance.HasPerk((int)value))
                                {
                                    continue;
                                }
                                else
                                {
                                    hasItem = false;
                                    break;
                                }
                            }
                            else if (cond.Type == ConditionalType.BLESSING)
                            {
                                long value;
                                if (cond.ValueOrSource.Which == ValueSource.STATIC)
                                {
                                    value = cond.ValueOrSource.Value;
                                }
                                else
                                {
                                    value = long.Parse(_equippedItem.BaseItem.Values[cond.ValueOrSource.SourceKey]);
                                }
                                // BLESSING fails only when HasBlessing returns false.
                                if (GameData.Instance.HasBlessing((int)value) == false)
                                {
                                    hasItem = false;
                                    break;
                                }
                            }
                        }
                    }
                    if (hasItem)
                        break;
                }
            }
            return additive + (hasItem ? 1000 : 0);
        }).ToList();
        // The top-ranked task is walked to. With none, a mouse click still walks to the object and
        // returns false, while a pad click does nothing.
        if (foundTasks.Count > 0)
        {
            GotoPoint(interactable.InteractionPositions, interactable, foundTasks[0]);
            return true;
        }
        else
        {
            if (!GameInputManager.GamepadActive)
            {
                GotoPoint(interactable.InteractionPositions, interactable);
            }
        }
        return false;
    }
    /// <summary>
    /// Event-facing overload: in grid scenes a mouse click not coming from OnFarmClick is rerouted
    /// there, and right clicks do nothing.
    /// </summary>
    public bool OnInteractableClick(Interactable interactable, PointerEventData pData = null, HoverPlotData hoverPlotData = null, bool wasFarmClick = false)
    {
        if (DisallowInput() || interactable.Data.Entity == null) { return false; }
        // Split keeps the part before any colon, or the whole name when there is none.
        string currentScene = GameData.Instance._atlas.CurrentScene.Split(':')[0];
        // wasFarmClick stops OnFarmClick's own calls from looping back; a null pData, as from the
        // pad, also stays here.
        if(!wasFarmClick && GameData.Instance.SceneInfos.ContainsKey(currentScene) && GameData.Instance.SceneInfos[currentScene].Tags.Contains("Grid") && pData != null) { return OnFarmClick(pData); }
        PointerEventData.InputButton button = PointerEventData.InputButton.Left;
        if (pData != null)
        {
            button = pData.button;
        }
        // A right click does nothing here and returns false.
        if (button == PointerEventData.InputButton.Right) { return false; }
        return OnInteractableClick(interactable, hoverPlotData);
    }

    /// <summary>
    /// Decides whether hovering an entity shows the action state, using the task filters of a click
    /// but without the IgnoreWithPlaceable test, placement checks or ranking.
    /// </summary>
    public static bool EntityHasAction(Entity entity, Dictionary<string, string> status = null)
    {
        if (entity != null)
        {
            // Item 2524 over a cell that has a floor always counts as an action.
            if (entity.SpawnerPlot != null && entity.SpawnerPlot.Floor != null)
            {
                StaticItem equippedTool = GameData.Instance.GetEquippedItem();
                if (equippedTool != null && equippedTool.BaseItem.Id == 2524L)
                {
                    Dim2 dim2 = entity.SpawnerPlot.GetDimensionFromId(entity.UId);
                    if (entity.SpawnerPlot.Floor[dim2.z][dim2.x] != null)
                    {
                        return true;
                    }
                }
            }
            //shortcut for tools and stuff
            switch (entity.EntityState.Base.Id)
            {
                //tools
                case 100:
                case 8:
                case 20:
                case 21:
                case 23:
                case 24:
                case 25:
                case 28:
                case 29:
                case 30:
                case 31:
                case 32:
                case 33:
                case 34:
                case 35:
                case 36:
                case 37:
                case 201:
                case 202:
                case 203:
                case 204:
                case 205:
                case 206:
                case 207:
                case 208:
                case 209:
                case 210:
                case 211:
                case 212:
                case 213:
                case 214:
                case 215:
                case 216:
                case 217:
                case 218:
                case 219:
                case 220:
                case 221:
                case 222:
                case 223:
                case 224:
                case 225:
                case 226:
                case 227:
                case 228:
                case 229:
                case 230:
                case 231:
                case 232:
                case 233:
                case 234:
                case 235:
                case 236:
                case 237:
                case 238:
                case 239:
                case 240:
                case 241:
                case 242:
                case 243:
                case 244:
                case 245:
                case 246:
                case 247:
                case 248:
                case 249:
                case 250:
                case 251:
                    //mail
                case 10308:
                case 10326:
                case 10327:
                case 10330:
                case 26558:
                case 26559:
                    // Every base id listed above counts as an action without a task search.
                    return true;
            }
            // From here the filters match OnInteractableClick's task search, with the entity
            // itself as target.
            List<Tuple<BaseTask, Dictionary<int, StaticItem>>> foundTasks = new List<Tuple<BaseTask, Dictionary<int, StaticItem>>>();
            List<BaseTask> availibleTasks = GameData.Instance.PlayerCharacter.TasksWithRequirementsMet(GameData.Instance.CurrentSimulation, entity, status);
            StaticItem _equippedItem = GameData.Instance.GetEquippedItem();
            foreach (var task in availibleTasks)
            {
                if (task.Tags == null || (!task.Tags.Contains("NeverDefault") && !task.Tags.Contains("Debug")))
                {
                    // NoFloor tasks do not count on a cell with a floor.
                    if (entity != null && entity.SpawnerPlot != null && entity.SpawnerPlot.Floor != null && task.Tags != null && task.Tags.Contains("NoFloor"))
                    {
                        Dim2 dim2 = entity.SpawnerPlot.GetDimensionFromId(entity.UId);
                        if(entity.SpawnerPlot.Floor[dim2.z][dim2.x] != null)
                        {
                            continue;
                        }
                    }
                    if (task.Requirements != null && task.Requirements.EntityRequirement != null)
                    {
                        if (task.Requirements.EntityRequirement.Value.EntityTags != null)
                        {
                            if (entity.EntityState.Base.Tags == null)
                                continue;
                            bool flag = false;
                            foreach (string ss in task.Requirements.EntityRequirement.Value.EntityTags)
                            {
                                if (ss.StartsWith("!"))
                                {
                                    string ss2 = ss.Substring(1);
                                    if (entity.EntityState.Base.Tags.Contains(ss2))
                                    {
                                        flag = true;
                                        break;
                                    }
                                }
                                else if (!entity.EntityState.Base.Tags.Contains(ss))
                                {
                                    flag = true;
                                    break;
                                }
                            }
                            if (flag)
                                continue;
                        }
                        if ((task.Requirements.EntityRequirement.Value.EntityType == 0 || task.Requirements.EntityRequirement.Value.EntityType == entity.EntityState.Base.Id) && entity.EntityState.EntityMatchesPlotType(task.Requirements.EntityRequirement.Value.PlotType))
                        {
                            if (task.Requirements.EntityRequirement.Value.EntityStatus != null)
                            {
                                bool flag = true;
                                foreach (var statusName in task.Requirements.EntityRequirement.Value.EntityStatus)
                                {
                                    // A failed PlotTile rule returns false for the whole entity at
                                    // once, so later tasks are not examined.
                                    if (statusName.Key == "Inventory:Status:PlotTile")
                                    {
                                        if (status == null || entity == null)
                                        {
                                            return false;
                                        }
                                        int _ = int.Parse(status["PlotTile"]);
                                        if (!entity.EntityState.Inventory.ContainsKey(_))
                                        {
                                            return false;
                                        }
                                    }
                                    else if (statusName.Key.StartsWith("StatusPrefix:"))
                                    {
                                        // A failed StatusPrefix rule only skips this task.
                                        if (status == null || entity == null)
                                        {
                                            flag = false;
                                            break;
                                        }
                                        string prefix = statusName.Key.Substring("StatusPrefix:".Length, statusName.Key.Substring("StatusPrefix:".Length).IndexOf(":"));
                                        string idxRef = statusName.Key.Substring(statusName.Key.LastIndexOf(":") + 1);
                                        int value;
                                        if (!status.ContainsKey(idxRef) || !int.TryParse(status[idxRef], out value) || entity.EntityState.Status.ContainsKey(prefix + value.ToString()))
                                        {
                                            continue;
                                        }
                                        flag = false;
                                        break;
                                    }
                                    else if (!entity.EntityState.Status.ContainsKey(statusName.Key) || (entity.EntityState.Status[statusName.Key] <= statusName.Value.Item2) != statusName.Value.Item1)
                                    {
                                        flag = false;
                                        break;
                                    }
                                }
                                if (!flag)
                                    continue;
                            }

                            Dictionary<int, List<StaticItem>> targets = GameData.Instance.PlayerCharacter.TaskItems(task, GameData.Instance.CurrentSimulation.CurrentTime.GetMonth());
                            if (targets.Count >= 1)
                            {
                                int first = targets.Keys.First();
                                foreach (StaticItem item in targets.Values.First())
                                {
                                    if (item.Equals(_equippedItem) == true)
                                    {
                                        if (targets.Count == 1)
                                        {
                                            foundTasks.Add(new Tuple<BaseTask, Dictionary<int, StaticItem>>(task, new Dictionary<int, StaticItem> { { first, item } }));
                                        }
                                        else
                                        {
                                            foundTasks.Add(new Tuple<BaseTask, Dictionary<int, StaticItem>>(task, null));
                                        }
                                    }
                                }
                                continue;
                            }
                            foundTasks.Add(new Tuple<BaseTask, Dictionary<int, StaticItem>>(task, null));
                        }
                    }
                }
            }
            // A chest with no matching task still counts when nothing is equipped, or when the
            // item is not 2524 and either has no tags or is held over a Surface chest without the
            // TablePlaceable tag.
            if (foundTasks.Count == 0 && entity != null && entity.EntityState.Base.Tags != null && entity.EntityState.Base.Tags.Contains("Chest"))
            {
                if (_equippedItem == null || _equippedItem.BaseItem.Id != 2524L && (_equippedItem.BaseItem.Tags == null || entity.EntityState.Base.Tags.Contains("Surface") && !_equippedItem.BaseItem.Tags.Contains("TablePlaceable")))
                {
                    return true;
                }
            }
            // Any candidate, bound or not, counts as an action.
            return foundTasks.Count > 0;
        }
        // A null entity never has an action.
        return false;
    }
    /// <summary>
    /// Non-right clicks on characters. The ghost being followed is walked to. People and mermaids are
    /// talked to.
    /// </summary>
    public bool OnNPCClick(WalkingScript walkingScript, PointerEventData pData)
    {
        Character character = walkingScript.Character;
        // Right clicks on characters do nothing and return false.
        if (pData.button != PointerEventData.InputButton.Right)
        {
            // The follow-ghost test comes first; a click on that ghost only walks to where it
            // stands now, with no talk.
            if (character == GameData.Instance.FollowGhostQuest.Ghost)
            {
                GotoPoint(walkingScript.transform.position, null, null);
                return true;
            }
            if (character.Type == AnimalType.HUMAN || character.Type == AnimalType.MERMAID)
            {
                // Talking interrupts a task of priority 2 or more while keeping _startTalk; a
                // lower-priority task still running blocks the talk.
                if (GameData.Instance.PlayerCharacter.CurrentTask != null && GameData.Instance.PlayerCharacter.CurrentTask.BaseTask.Priority >= 2)
                {
                    _afterTask = null;
                    _currentTask = null;
                    _startTalk = walkingScript;
                    GameData.Instance.PlayerCharacter.CancelTask();
                }
                // When close enough the bubble opens at once and the method ends with false;
                // otherwise the player walks there and Update starts the talk once in range.
                if (GameData.Instance.PlayerCharacter.CurrentTask == null)
                {
                    Vector3 x = walkingScript.transform.position - transform.position;
                    if (x.magnitude < ((character != null && character.Type == AnimalType.MERMAID) ? GameData.Instance.SpeechStartMaxDistanceMermaid :  GameData.Instance.SpeechStartMaxDistance))
                    {
                        GameData.Instance.AddSpeechBubble(character, "", SpeechBubbleType.TALK);
                    }
                    else
                    {
                        // _startTalk is set after GotoPoint, because GotoPoint clears it.
                        GotoPoint(walkingScript.transform.position);
                        _startTalk = walkingScript;
                        return true;
                    }
                }
            }
            else
            {
                // Animals: with product at 1000 or more and either no extraction tool set or that
                // tool equipped, the player goes to gather instead of petting.
                AnimalPrefab animal = GameData.Instance.AnimalTypeToInfo[character.Type];
                // GetStat gives 0 when the animal has no Product stat.
                long product = character.GetStat("Product", 0);
                StaticItem _equippedItem = GameData.Instance.GetEquippedItem();
                if (product >= 1000 && (animal.ProductExtractionId <= 0 || (_equippedItem != null && _equippedItem.BaseItem.Id == animal.ProductExtractionId)))
                {
                    // Gathering needs PetPositions with at least one gather offset; otherwise the
                    // click goes on to the cooldown and petting checks.
                    if (walkingScript.PetPositions != null && walkingScript.PetPositions.GatherOffsets.Length > 0)
                    {
                        bool any = false;
                        if (walkingScript.PetPositions != null)
                        {
                            int minSpot = -1;
                            // Each gather offset is snapped to the navmesh and kept only with a
                            // complete path shorter than MaxToPetDistance; the shortest wins.
                            float minDist = MaxToPetDistance;
                            var minPos = Vector3.zero;
                            for (int i = 0; i < walkingScript.PetPositions.GatherOffsets.Length; i++)
                            {

                                // TransformPoint places each offset in world space around the
                                // animal, so the spots follow its position and rotation.
                                if (NavMesh.SamplePosition(walkingScript.transform.TransformPoint(walkingScript.PetPositions.GatherOffsets[i]), out var navMeshHit, navMeshSampleDistance, NavMesh.AllAreas))
                                {
                                    var NPath = new NavMeshPath();
                                    _agent.CalculatePath(navMeshHit.position, NPath);
                                    if (NPath.status == NavMeshPathStatus.PathComplete)
                                    {
                                        float dist = 0;
                                        for (int j = 1; j < NPath.corners.Length; j++)
                                        {
                                            dist += Vector3.Magnitude(NPath.corners[j - 1] - NPath.corners[j]);
                                        }
                                        if (dist < minDist)
                                        {
                                            minSpot = i;
                                            minDist = dist;
                                            minPos = navMeshHit.position;
                                        }
                                    }
                                }
                            }
                            if (minSpot != -1)
                            {
                                // A traveling animal gets a NextMove entry holding the current
                                // time and its last travel target, recorded before its travel flag
                                // is cleared.
                                if (walkingScript.Character.Location.Traveling)
                                {
                                    GameData.Instance.NextMove[walkingScript.Character] = new Tuple<long, UnityDestination, int, float>(GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime, walkingScript.Character.Location.TravelingTo.Last(), (int)walkingScript.Character.GetStat("WalkTypeOverride", -1), 0f);
                                }
                                any = true;
                                // Close enough: gather at once. Otherwise walk there with
                                // TryGather as the arrival callback.
                                if (minDist <= PetDistance)
                                {
                                    Gather(walkingScript, walkingScript.PetPositions.GatherPlayerFacings[minSpot], walkingScript.PetPositions.GatherFacings[minSpot], walkingScript.PetPositions.AnimationTask, walkingScript.PetPositions.HeldObjectOverride, walkingScript.PetPositions.HeldObjectOverride2);
                                }
                                else
                                {
                                    GotoPoint(minPos, null, null, () =>
                                    {
                                        TryGather(walkingScript);
                                    });
                                    walkingScript.Character.CancelTask();
                                    // The animal waits with task 7003 for that task's full length,
                                    // with its travel flag cleared and its agent velocity zeroed.
                                    walkingScript.Character.CurrentTask = new CurrentTask()
                                    {
                                        BaseTask = BaseTask.AllTasksById[7003L],
                                        Status = new Dictionary<string, string>() { },
                                        TargetEntity = null,
                                        Targets = new Dictionary<int, Item>() { }
                                    };
                                    walkingScript.Character.TaskTime = BaseTask.AllTasksById[7003L].Length.Value;
                                    walkingScript.Character.Location.Traveling = false;
                                    walkingScript._agent.velocity = Vector3.zero;
                                    // Zero stopping distance is set after GotoPoint, so the player
                                    // walks onto the spot itself before TryGather measures it.
                                    _agent.stoppingDistance = 0f;
                                    // Set last; Update clears it when the walk ends or is
                                    // cancelled.
                                    _toGather = walkingScript;
                                }
                            }
                        }
                        if (any)
                        {
                            // A found spot returns false, while the fallback plain walk returns
                            // true.
                            return false;
                        }
                        else
                        {
                            GotoPoint(walkingScript.transform.position);
                            return true;
                        }
                    }
                }
                // An owned animal still in its pet cooldown opens the animal overlay when PetMenu
                // is set or its house type is not 2; otherwise the pet search runs. Example:
                // PetTime 100, cooldown 50 and time 140 give 150 > 140, so the cooldown holds.
                if (character.Owner == GameData.Instance.PlayerCharacter && character.GetStat("PetTime", 0) + GameData.Instance.ConfigData.AnimalPrefabs.PetCooldown > GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime)
                {
                    if (GameData.Instance.PetMenu || GameData.Instance.AnimalTypeToInfo[character.Type].HouseType != 2)
                    {
                        GameData.Instance.OpenAnimalOverlay(character);
                        return true;
                    }
                }
                bool petted = false;
                if (walkingScript.PetPositions != null)
                {
                    int minSpot = -1;
                    // Same shortest-path search as for gathering, over the pet offsets.
                    float minDist = MaxToPetDistance;
                    var minPos = Vector3.zero;
                    for (int i = 0; i < walkingScript.PetPositions.Offsets.Length; i++)
                    {

                        if (NavMesh.SamplePosition(walkingScript.transform.TransformPoint(walkingScript.PetPositions.Offsets[i]), out var navMeshHit, navMeshSampleDistance, NavMesh.AllAreas))
                        {
                            var NPath = new NavMeshPath();
                            _agent.CalculatePath(navMeshHit.position, NPath);
                            if (NPath.status == NavMeshPathStatus.PathComplete)
                            {
                                float dist = 0;
                                for (int j = 1; j < NPath.corners.Length; j++)
                                {
                                    dist += Vector3.Magnitude(NPath.corners[j - 1] - NPath.corners[j]);
                                }
                                if (dist < minDist)
                                {
                                    minSpot = i;
                                    minDist = dist;
                                    minPos = navMeshHit.position;
                                }
                            }
                        }
                    }
                    if (minSpot != -1)
                    {
                        if (walkingScript.Character.Location.Traveling)
                        {
                            GameData.Instance.NextMove[walkingScript.Character] = new Tuple<long, UnityDestination, int, float>(GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime, walkingScript.Character.Location.TravelingTo.Last(), (int)walkingScript.Character.GetStat("WalkTypeOverride", -1), 0f);
                        }
                        petted = true;
                        // Close enough: pet at once; otherwise walk with TryPet as the callback
                        // and hold the animal with task 7003, as for gathering.
                        if (minDist <= PetDistance)
                        {
                            Pet(walkingScript, walkingScript.PetPositions.PlayerFacings[minSpot], walkingScript.PetPositions.Facings[minSpot]);
                        }
                        else
                        {
                            GotoPoint(minPos, null, null, () =>
                            {
                                TryPet(walkingScript);
                            });
                            walkingScript.Character.CancelTask();
                            walkingScript.Character.CurrentTask = new CurrentTask()
                            {
                                BaseTask = BaseTask.AllTasksById[7003L],
                                Status = new Dictionary<string, string>() { },
                                TargetEntity = null,
                                Targets = new Dictionary<int, Item>() { }
                            };
                            walkingScript.Character.TaskTime = BaseTask.AllTasksById[7003L].Length.Value;
                            walkingScript.Character.Location.Traveling = false;
                            walkingScript._agent.velocity = Vector3.zero;
                            _agent.stoppingDistance = 0f;
                            // Set after GotoPoint, which clears _toPet on entry.
                            _toPet = walkingScript;
                        }
                        // Any found pet spot returns true, whether petting started now or a walk
                        // did.
                        return true;
                    }
                }
                // No reachable pet spot: the player simply walks to the animal.
                if (!petted)
                {
                    GotoPoint(walkingScript.transform.position);
                    return true;
                }
            }
        }
        // Right clicks and talks started in range end here with false.
        return false;
    }

    /// <summary>
    /// Arrival callback: repeats the pet spot search from where the player now stands and pets only
    /// if a spot is within PetDistance; if the animal moved away, nothing happens.
    /// </summary>
    public void TryPet(WalkingScript walkingScript)
    {
        if (walkingScript.PetPositions != null)
        {
            int minSpot = -1;
            float minDist = MaxToPetDistance;
            for (int i = 0; i < walkingScript.PetPositions.Offsets.Length; i++)
            {
                if (NavMesh.SamplePosition(walkingScript.transform.TransformPoint(walkingScript.PetPositions.Offsets[i]), out var navMeshHit, navMeshSampleDistance, NavMesh.AllAreas))
                {
                    var NPath = new NavMeshPath();
                    _agent.CalculatePath(navMeshHit.position, NPath);
                    if (NPath.status == NavMeshPathStatus.PathComplete)
                    {
                        float dist = 0;
                        for (int j = 1; j < NPath.corners.Length; j++)
                        {
                            dist += Vector3.Magnitude(NPath.corners[j - 1] - NPath.corners[j]);
                        }
                        if (dist < minDist)
                        {
                            minSpot = i;
                            minDist = dist;
                        }
                    }
                }
            }
            // The spot must be within PetDistance here, not just under MaxToPetDistance.
            if (minSpot != -1 && minDist <= PetDistance)
            {
                Pet(walkingScript, walkingScript.PetPositions.PlayerFacings[minSpot], walkingScript.PetPositions.Facings[minSpot]);
            }
        }
    }

    /// <summary>
    /// Starts the pet: the player runs task 7001 facing the animal and the animal runs 7002 for its
    /// full length; the Character status is the animal's index in AllCharacters.
    /// </summary>
    private void Pet(WalkingScript walkingScript, Facing playerFacing, Facing petFacing)
    {
        _afterTask = null;
        _currentTask = null;
        _startTalk = null;
        // The player's current task is cancelled whatever its priority.
        GameData.Instance.PlayerCharacter.CancelTask();
        BaseTask petTask = BaseTask.AllTasksById[7001L];
        GameData.Instance.PlayerCharacter.CurrentTask = new CurrentTask()
        {
            BaseTask = petTask,
            Status = new Dictionary<string, string>()
            {
                { "Facing", playerFacing.ToString() },
                { "Character", GameData.Instance.CurrentSimulation.AllCharacters.IndexOf(walkingScript.Character).ToString() }
            },
            TargetEntity = null,
            Targets = new Dictionary<int, Item>()
        };
        // A pet task with no length gets time 0.
        GameData.Instance.PlayerCharacter.TaskTime = petTask.Length.HasValue ? petTask.Length.Value : 0;
        walkingScript.Character.CancelTask();
        walkingScript.Character.CurrentTask = new CurrentTask()
        {
            BaseTask = BaseTask.AllTasksById[7002L],
            Status = new Dictionary<string, string>() { { "Facing", petFacing.ToString() } },
            TargetEntity = null,
            Targets = new Dictionary<int, Item>()
        };
        walkingScript.Character.TaskTime = BaseTask.AllTasksById[7002L].Length.Value;
        walkingScript.Character.Location.Traveling = false;
        // PetTime is stamped on every pet and drives the cooldown in OnNPCClick.
        walkingScript.Character.SetStat("PetTime", GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime);
        int today = GameData.Instance.CurrentSimulation.CurrentTime.GetTotalDay();
        // Love rises at most once per day and is clamped between LoveMin and LoveMax. Example:
        // love 3, LovePerPet 2 and LoveMax 4 give 4; a second pet the same day adds nothing.
        if (today != walkingScript.Character.GetStat("LastPet", 0))
        {
            long love = walkingScript.Character.GetStat("Love", GameData.Instance.ConfigData.AnimalPrefabs.LoveMin);
            walkingScript.Character.SetStat("Love", Math.Clamp(love + GameData.Instance.ConfigData.AnimalPrefabs.LovePerPet, GameData.Instance.ConfigData.AnimalPrefabs.LoveMin, GameData.Instance.ConfigData.AnimalPrefabs.LoveMax));
        }
        walkingScript.Character.SetStat("LastPet", today);
        // Cleared here as well as by Update's arrival and cancel paths.
        _toPet = null;
        // The achievement counter goes up on every pet, including repeats on the same day.
        GameData.Instance.IncrementPetAchievement(walkingScript.Character.Type);
    }

    /// <summary>
    /// Same as TryPet, over the gather offsets and gather facings.
    /// </summary>
    public void TryGather(WalkingScript walkingScript)
    {
        if (walkingScript.PetPositions != null)
        {
            int minSpot = -1;
            float minDist = MaxToPetDistance;
            for (int i = 0; i < walkingScript.PetPositions.GatherOffsets.Length; i++)
            {
                if (NavMesh.SamplePosition(walkingScript.transform.TransformPoint(walkingScript.PetPositions.GatherOffsets[i]), out var navMeshHit, navMeshSampleDistance, NavMesh.AllAreas))
                {
                    var NPath = new NavMeshPath();
                    _agent.CalculatePath(navMeshHit.position, NPath);
                    if (NPath.status == NavMeshPathStatus.PathComplete)
                    {
                        float dist = 0;
                        for (int j = 1; j < NPath.corners.Length; j++)
                        {
                            dist += Vector3.Magnitude(NPath.corners[j - 1] - NPath.corners[j]);
                        }
                        if (dist < minDist)
                        {
                            minSpot = i;
                            minDist = dist;
                        }
                    }
                }
            }
            if (minSpot != -1 && minDist <= PetDistance)
            {
                Gather(walkingScript, walkingScript.PetPositions.GatherPlayerFacings[minSpot], walkingScript.PetPositions.GatherFacings[minSpot], walkingScript.PetPositions.AnimationTask, walkingScript.PetPositions.HeldObjectOverride, walkingScript.PetPositions.HeldObjectOverride2);
            }
        }
    }

    /// <summary>
    /// Like Pet, with task 7004 for the player and 7005 for the animal; no cooldown, love or
    /// achievement is touched.
    /// </summary>
    private void Gather(WalkingScript walkingScript, Facing playerFacing, Facing petFacing, int AnimationTask, int HeldObjectOverride, int HeldObjectOverride2)
    {
        _afterTask = null;
        _currentTask = null;
        _startTalk = null;
        GameData.Instance.PlayerCharacter.CancelTask();
        BaseTask gatherTask = BaseTask.AllTasksById[7004L];
        GameData.Instance.PlayerCharacter.CurrentTask = new CurrentTask()
        {
            BaseTask = gatherTask,
            Status = new Dictionary<string, string>()
            {
                { "Facing", playerFacing.ToString() },
                { "Character", GameData.Instance.CurrentSimulation.AllCharacters.IndexOf(walkingScript.Character).ToString() }
            },
            TargetEntity = null,
            Targets = new Dictionary<int, Item>()
        };
        GameData.Instance.PlayerCharacter.TaskTime = gatherTask.Length.HasValue ? gatherTask.Length.Value : 0;
        // The animation task is written only when it is not -1, while both held object overrides
        // are always written.
        if (AnimationTask != -1)
        {
            GameData.Instance.PlayerCharacter.CurrentTask.Status["AnimationTask"] = AnimationTask.ToString();
        }
        GameData.Instance.PlayerCharacter.CurrentTask.Status["HeldObjectOverride"] = HeldObjectOverride.ToString();
        GameData.Instance.PlayerCharacter.CurrentTask.Status["HeldObjectOverride2"] = HeldObjectOverride2.ToString();
        walkingScript.Character.CancelTask();
        walkingScript.Character.CurrentTask = new CurrentTask()
        {
            BaseTask = BaseTask.AllTasksById[7005L],
            Status = new Dictionary<string, string>() { { "Facing", petFacing.ToString() } },
            TargetEntity = null,
            Targets = new Dictionary<int, Item>()
        };
        walkingScript.Character.TaskTime = BaseTask.AllTasksById[7005L].Length.Value;
        walkingScript.Character.Location.Traveling = false;
        _toGather = null;
    }

    /// <summary>
    /// EventTrigger entry for clicks on an NPC's collider.
    /// </summary>
    public void OnNPCClick(BaseEventData data)
    {
        if (DisallowInput()) { return; }
        PointerEventData pData = (PointerEventData)data;
        // pointerPress must be set; the WalkingScript may sit on a parent of the pressed object.
        OnNPCClick(pData.pointerPress.gameObject.GetComponentInParent<WalkingScript>(), pData);
    }

    /// <summary>
    /// Sorts the hits by distance from the camera to each collider's transform, not to the hit
    /// point, then returns the nearest hidden interactable, the nearest visible interactable, an
    /// NPC found before any visible interactable, and the first terrain hit.
    /// </summary>
    private Tuple<Interactable, Interactable, WalkingScript, RaycastHit?> FindFirstHiddenAndNonHiddenInteractable(RaycastHit[] hits)
    {
        Interactable interactable1 = null;
        Interactable hiddenInteractable = null;
        WalkingScript NPC = null;
        RaycastHit? terrainHit = null;
        if (HideBlocking.CurrentCamera != null)
        {
            var orderedHits = hits.OrderBy(hit => Vector3.Distance(HideBlocking.CurrentCamera.transform.position, hit.collider.transform.position)).ToArray();
            foreach (var hit in orderedHits)
            {
                // Only the first terrain collider in the sorted order is kept.
                if (!terrainHit.HasValue && hit.collider is TerrainCollider)
                {
                    terrainHit = hit;
                }
                // An NPC is recorded only while neither an NPC nor a visible interactable has been
                // seen, so an object nearer than the NPC hides it.
                if (!interactable1 && !NPC)
                {
                    WalkingScript script = hit.collider.GetComponentInParent<WalkingScript>();
                    if (script && script.Character != GameData.Instance.PlayerCharacter)
                    {
                        NPC = script;
                    }
                }
                Interactable inter = hit.collider.GetComponentInParent<Interactable>();
                if (inter && inter.Data && inter.Data.Entity != null)
                {
                    // Only entities without a plot, or with an owner, are considered here.
                    if (inter.Data.Entity.EntityState.Plot == null || inter.Data.Entity.EntityState.Owner != null)
                    {
                        // A collider on the hideable layer whose renderer HideBlocking has made
                        // invisible becomes the hidden candidate, anything else the visible
                        // candidate; both must pass the sprite clickthrough test.
                        if (hit.collider.gameObject.layer == HideBlocking.CanBeHiddenLayer)
                        {
                            Renderer renderer = hit.collider.GetComponentInChildren<Renderer>();
                            if (renderer != null && HideBlocking.Current != null && HideBlocking.Current.madeInvisible.ContainsKey(renderer))
                            {
                                if (!hiddenInteractable && CheckSpriteClickthrough(hit))
                                {
                                    hiddenInteractable = inter;
                                }
                            }
                            else if (!interactable1 && CheckSpriteClickthrough(hit))
                            {
                                interactable1 = inter;
                            }
                        }
                        else if (!interactable1 && CheckSpriteClickthrough(hit))
                        {
                            interactable1 = inter;
                        }
                    }
                }
            }
        }
        // Tuple order is hidden interactable, visible interactable, NPC, terrain hit; callers
        // prefer Item2 over Item1.
        return new Tuple<Interactable, Interactable, WalkingScript, RaycastHit?>(hiddenInteractable, interactable1, NPC, terrainHit);
    }
    /// <summary>
    /// Objects under a SpriteClickthrough count as hit only where the ray lands inside an active
    /// sprite's physics shape; objects without one always count.
    /// </summary>
    bool CheckSpriteClickthrough(RaycastHit hit)
    {
        if(hit.collider.GetComponentInParent<SpriteClickthrough>())
        {
            // Every active, enabled sprite under the collider is tried, and the first whose shapes
            // contain the point returns true.
            var sprites = hit.collider.GetComponentsInChildren<SpriteRenderer>();
            foreach(var sprite in sprites)
            {
                if (sprite.gameObject.activeInHierarchy && sprite.enabled)
                {
                    var t = sprite.gameObject.transform;
                    bool found = false;
                    // The hit point is turned into sprite space by the local rotation; z is then
                    // dropped.
                    var v = t.localRotation * (new Vector3(hit.point.x, hit.point.y, hit.point.z) - new Vector3(t.position.x, t.position.y, t.position.z));
                    // Vector2 division is per component, so a sprite scaled 2 on x halves the
                    // local x.
                    var rayCastLocalPosition = (Vector2)v / (Vector2)t.localScale;
                    var vert = new List<Vector2>();
                    // A sprite with no physics shapes never counts as hit.
                    for (int i = 0; i < sprite.sprite.GetPhysicsShapeCount(); i++)
                    {
                        sprite.sprite.GetPhysicsShape(i, vert);
                        found = PointInPolygon(rayCastLocalPosition, vert);
                        if (found)
                            break;
                    }
                    if (found)
                        return true;
                }
            }
            return false;
        }
        // No SpriteClickthrough parent: the hit counts.
        return true;
    }
    /// <summary>
    /// Even-odd test: each edge crossing the point's height to the right of the point flips the
    /// result. Example: for the square (0,0), (2,0), (2,2), (0,2) and point (1,1), only the edge at
    /// x 2 is to the right, so one flip gives inside.
    /// </summary>
    static public bool PointInPolygon(Vector2 point, List<Vector2> vertices)
    {
        bool isInside = false;

        for (int i = 0; i < vertices.Count; i++)
        {
            Vector2 vertexA = vertices[i];
            Vector2 vertexB = vertices[(i + 1) % vertices.Count];

            // Strict comparisons skip horizontal edges and edges that only touch the point's
            // height at a vertex.
            if (vertexA.y < point.y && point.y < vertexB.y || vertexB.y < point.y && point.y < vertexA.y)
            {
                // The x where the edge meets the point's height; the division is safe from zero
                // because the test above rules out equal y values.
                if (point.x < vertexA.x + (point.y - vertexA.y) * (vertexA.x - vertexB.x) / (vertexA.y - vertexB.y))
                {
                    isInside = !isInside;
                }
            }
        }

        return isInside;
    }
    /// <summary>
    /// Array overload with the same crossing test.
    /// </summary>
    static public bool PointInPolygon(Vector2 point, Vector2[] vertices)
    {
        bool isInside = false;

        for (int i = 0; i < vertices.Length; i++)
        {
            Vector2 vertexA = vertices[i];
            Vector2 vertexB = vertices[(i + 1) % vertices.Length];

            if (vertexA.y < point.y && point.y < vertexB.y || vertexB.y < point.y && point.y < vertexA.y)
            {
                if (point.x < vertexA.x + (point.y - vertexA.y) * (vertexA.x - vertexB.x) / (vertexA.y - vertexB.y))
                {
                    isInside = !isInside;
                }
            }
        }

        return isInside;
    }
    /// <summary>
    /// Ground click from event data: the world point comes from the event's current raycast and the
    /// screen point from its press position.
    /// </summary>
    public void OnGroundClick(BaseEventData data)
    {
        if (DisallowInput()) { return; }
        PointerEventData pData = (PointerEventData)data;
        Vector3 position = pData.pointerCurrentRaycast.worldPosition;
        bool rightClick = pData.button == PointerEventData.InputButton.Right;
        Vector2 mousePos = pData.pressPosition;
        OnGroundClick(position, mousePos, rightClick);
    }
    /// <summary>
    /// Right clicks never move; other buttons walk to the point with no task.
    /// </summary>
    public void OnGroundClick(Vector3 worldPosition, Vector2 mousePosition, bool rightClick)
    {
        if (DisallowInput()) { return; }
        if (!rightClick)
        {
            GotoPoint(worldPosition);
        }
    }
    /// <summary>
    /// Same routing as OnInteractableClick(BaseEventData), with the scene name cut by Split.
    /// </summary>
    public void OnClick(BaseEventData data)
    {
        if (DisallowInput()) { return; }
        PointerEventData pData = (PointerEventData)data;
        string currentScene = GameData.Instance._atlas.CurrentScene.Split(':')[0];
        if((GameData.Instance.SceneInfos.ContainsKey(currentScene) && GameData.Instance.SceneInfos[currentScene].Tags.Contains("Grid")))
        {
            OnFarmClick(pData);
            return;
        }
        RaycastHit[] hits = Physics.RaycastAll(HideBlocking.CurrentCamera.ScreenPointToRay(Mouse.current.position.ReadValue()));
        var data2 = FindFirstHiddenAndNonHiddenInteractable(hits);
        
        var firstHit = data2.Item2;
        if (data2.Item3 != null)
        {
            OnNPCClick(data2.Item3, pData);
        }
        else
        {
            Interactable hit = data2.Item1;
            if(firstHit != null)
            {
                hit = firstHit;
            }
            if (hit != null)
            {
                OnInteractableClick(hit, pData);
            }
            else
            {
                if (data2.Item4 != null)
                {
                    PointerEventData pointerEventData = new PointerEventData(EventSystem.current)
                    {
                        pressPosition = Mouse.current.position.ReadValue(),
                        pointerCurrentRaycast = new RaycastResult()
                        {
                            worldPosition = data2.Item4.Value.point
                        },
                        button = pData.button
                    };
                    OnGroundClick(pointerEventData);
                }
            }
        }
    }

    /// <summary>
    /// Animal the player is walking to pet or gather; cleared when the walk ends or is cancelled,
    /// or when the pet or gather starts.
    /// </summary>
    WalkingScript _toPet;
    WalkingScript _toGather;

    /// <summary>
    /// Walks to an interactable with a callback and no task; ignored during a fade.
    /// </summary>
    void OnClick(Interactable interactable, Action actionAfter)
    {
        if (!GameData.Instance.Fading)
        {
            GotoPoint(interactable.InteractionPositions, interactable, null, actionAfter);
        }
    }

    /// <summary>
    /// Builds one menu entry per item-only task that the slot's first stack fits, plus a final
    /// Discard, and shows them in the scene's context menu at the event's position.
    /// </summary>
    public void OnItemClick(PointerEventData eventData, int inventorySlot)
    {
        // The slot's first stack decides which tasks show, and an empty slot shows no menu.
        if (DisallowInput()) { return; }
        GameData gameData = GameObject.FindObjectOfType<GameData>();
        List<Tuple<BaseTask, Dictionary<int, StaticItem>>> foundTasks = new List<Tuple<BaseTask, Dictionary<int, StaticItem>>>();
        List<BaseTask> availibleTasks = GameData.Instance.PlayerCharacter.TasksWithRequirementsMet(GameData.Instance.CurrentSimulation);
        if (gameData.InventorySlots[inventorySlot].Count == 0) return;

        List<Tuple<StaticItem, int>> values = gameData.InventorySlots[inventorySlot];
        foreach (var task in availibleTasks)
        {
            // Only item-only tasks, with item requirements and no entity requirement, are listed.
            if (task.Requirements != null && task.Requirements.EntityRequirement == null && task.Requirements.ItemRequirements != null)
            {
                Dictionary<int, List<StaticItem>> targets = GameData.Instance.PlayerCharacter.TaskItems(task, GameData.Instance.CurrentSimulation.CurrentTime.GetMonth());
                if (targets.Count >= 1)
                {
                    int first = targets.Keys.First();
                    // Each equal item in the first slot's list adds one entry.
                    foreach (StaticItem item in targets.Values.First())
                    {
                        if (item.Equals(values[0].Item1))
                        {
                            if (targets.Count == 1)
                            {
                                foundTasks.Add(new Tuple<BaseTask, Dictionary<int, StaticItem>>(task, new Dictionary<int, StaticItem> { { first, item } }));
                            }
                            else
                            {
                                foundTasks.Add(new Tuple<BaseTask, Dictionary<int, StaticItem>>(task, null));
                            }
                        }
                    }
                }
            }
        }
        List<string> displayNames = new List<string>();
        // Entry text is the task name, plus the bound item's display name when bound; Discard is
        // always last, so entry i maps to foundTasks[i].
        displayNames.AddRange(foundTasks.Select(task => task.Item1.Name + (task.Item2 == null ? string.Empty : " " + task.Item2.Values.First().BaseItem.GetDisplayName())));
        displayNames.Add("Discard");
        List<UnityEngine.Events.UnityAction> finishing = new List<UnityEngine.Events.UnityAction>();
        for (int i = 0; i < displayNames.Count; i++)
        {
            if (i == displayNames.Count - 1)
            {
                // Discard removes every inventory entry with the same base item as the first
                // stack, whatever its status, and every worked item equal to that stack's item.
                finishing.Add(() => {
                    List<StaticItem> found = new List<StaticItem>();
                    foreach (StaticItem item in GameData.Instance.PlayerCharacter.Inventory.Keys)
                    {
                        if (item.BaseItem == values[0].Item1.BaseItem)
                        {
                            found.Add(item);
                        }
                    }
                    foreach (var f in found)
                    {
                        GameData.Instance.PlayerCharacter.Inventory.Remove(f);
                    }
                    // Worked items are matched by rebuilding a StaticItem from base item and
                    // status.
                    GameData.Instance.PlayerCharacter.WorkedInventory.RemoveAll((Item item) =>
                    {
                        return new StaticItem(item.BaseItem, item.Status) == values[0].Item1;
                    });
                    GameData.Instance.CloseMenu(false);
                });
            }
            else
            {
                // Copied to a local so each closure keeps its own task instead of reading the loop
                // index when clicked.
                Tuple<BaseTask, Dictionary<int, StaticItem>> baseTask = foundTasks[i];
                finishing.Add(() => {
                        // Task time is set to 0 first; a task no longer available, or one without
                        // bound items, just closes the menu.
                        GameData.Instance.PlayerCharacter.TaskTime = 0;
                        if (GameData.Instance.PlayerCharacter.TasksWithRequirementsMet(GameData.Instance.CurrentSimulation).Contains(baseTask.Item1) && baseTask.Item2 != null)
                        {
                            var targets= baseTask.Item2;
                            var targets2 = new Dictionary<int, Item>();
                            // The new task replaces the current one only if the current one has
                            // equal or higher priority; that one is cancelled first, its worked
                            // items going back to the inventory. Otherwise the items are consumed
                            // but the task does not start.
                            bool replaces = GameData.Instance.PlayerCharacter.CurrentTask == null || GameData.Instance.PlayerCharacter.CurrentTask.BaseTask.Priority >= baseTask.Item1.Priority;
                            if (replaces)
                            {
                                GameData.Instance.PlayerCharacter.CancelTask();
                            }
                            foreach (var target in targets)
                            {
                                // Each bound item is taken from the inventory: a count below zero
                                // throws and a count of zero removes the entry. A copy with its
                                // own status dictionary goes into WorkedInventory and into the new
                                // task's targets.
                                GameData.Instance.PlayerCharacter.Inventory[target.Value]--;
                                if (GameData.Instance.PlayerCharacter.Inventory[target.Value] < 0)
                                {
                                    throw new Exception("Targeting item character does not have");
                                }
                                else if (GameData.Instance.PlayerCharacter.Inventory[target.Value] == 0)
                                {
                                    GameData.Instance.PlayerCharacter.Inventory.Remove(target.Value);
                                }
                                targets2[target.Key] = new Item()
                                {
                                    BaseItem = target.Value.BaseItem,
                                    Status = target.Value.Status.ToDictionary(kvp2 => kvp2.Key, kvp2 => kvp2.Value)
                                };
                                GameData.Instance.PlayerCharacter.WorkedInventory.Add(targets2[target.Key]);
                            }
                            // Only a replacing task clears the queued walk, talk, pet and gather
                            // state and starts with the bound items as targets and its full length
                            // as time.
                            if (replaces)
                            {
                                _afterTask = null;
                                _currentTask = null;
                                _startTalk = null;
                                _toPet = null;
                                _toGather = null;
                                GameData.Instance.PlayerCharacter.CurrentTask = new CurrentTask()
                                {
                                    BaseTask = baseTask.Item1,
                                    Targets = targets2
                                };
                                GameData.Instance.PlayerCharacter.TaskTime = baseTask.Item1.Length.HasValue ? baseTask.Item1.Length.Value : 0;
                            }
                        }
                        // The menu closes whether or not a task started.
                        GameData.Instance.CloseMenu(false);
                });
            }
        }
        // Entry names and actions are passed as parallel lists.
        GameObject.FindObjectOfType<ContextMenu>().CreateContextMenu(eventData.position, displayNames, finishing);
    }
}
