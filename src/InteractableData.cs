/*
 * Binds a GameObject to a simulation Entity and keeps its visuals in step. Start, retried from
 * SingleUpdate until it succeeds, asks GameData to spawn the entity or, when one is already set,
 * loads its prefab. SingleUpdate runs each frame through InteractableUpdater once OnEnable
 * registers it; it drives the progress bar and swaps the prefab when the entity's base id changes.
 * LoadPrefab places walls and rotated entities, recording what it applied so the next call can
 * undo it first.
 */
using System;
using System.Linq;
using UnityEngine;
using Humanizer;
using SocialSimulator.Data;

public class InteractableData : MonoBehaviour
{
	public int LocationId = -1;

    public long BaseId;
    public Entity Entity;
    public GameObject currentPrefab;
    public float Radius;

    public long EntityId;
    public long SpawnerId;
    public bool DebugOnly;

    public GameObject ProgressBar;
    public Material ProgressBarMaterial;

    public string ProgressNumerator;
    public string ProgressDenominator;
    public bool ProgressReverse;

    public bool OwnedByPlayer;

    public bool SavePrefabOnDestroy;
    /// <summary>
    /// Raised by OnEntityMarkedForDelete, which SingleUpdate calls before it destroys the old
    /// prefab.
    /// </summary>
    public event EventHandler EntityMarkedForDelete;

    public bool IsChild;

    public int Version;

    private GameData _gameData;
    private bool _initialized;
    /// <summary>
    /// The rotation and offset LoadPrefab added last time; both start as no change.
    /// </summary>
    private Quaternion _appliedRotation = Quaternion.identity;
    private Vector3 _appliedOffset = Vector3.zero;

    public CurrentTask CurrentTask;
    public event EventHandler CurrentTaskChanged;
    /// <summary>
    /// Interact calls this when the player starts a task on this entity.
    /// </summary>
    internal void SetLastTask(CurrentTask newTask)
    {
        CurrentTask = newTask;
        if (CurrentTaskChanged != null)
        {
            CurrentTaskChanged(this, EventArgs.Empty);
        }
    }

    public void Start()
    {
        // _initialized lets the body run only once. While GameData is missing or a scene is
        // unloading, nothing happens and SingleUpdate tries again next frame.
        if (!_initialized && GameData.Instance && !GameData.Instance.UnloadingScene)
        {
            _gameData = GameData.Instance;
            if (_gameData == null)
            {
                _gameData = FindObjectOfType<GameData>();
            }
            
            // DebugOnly objects are hidden outside debug mode and spawn no entity, yet
            // _initialized is still set.
            if (!_gameData.DebugMode && DebugOnly)
            {
                gameObject.SetActive(false);
            }
            else if (_gameData != null && Entity == null)
            {
                if (IsChild)
                {
                    // A child takes the UId of the parent entity's child whose base id equals
                    // BaseId, with the last match winning. When none match, it falls back to the
                    // first child.
                    InteractableData parentInteractableData = transform.parent.gameObject.GetComponentInParent<InteractableData>();
                    // Get the uid of the integractable data we belong to
                    long uid = parentInteractableData.Entity.Children[0].UId;
                    for (int index = 0; index < parentInteractableData.Entity.Children.Length; index++) 
                    {
                        if (BaseId == parentInteractableData.Entity.Children[index].EntityState.Base.Id)
                        {
                            uid = parentInteractableData.Entity.Children[index].UId;
                        }
                    }
                    EntityId = uid;

                }
                _gameData.SpawnEntity(this, EntityId, SpawnerId);
            } else
            {
                // With Entity already set, the prefab is loaded straight away.
                LoadPrefab();
            }
            
            if (ProgressBar != null && ProgressBarMaterial != null)
            {
                // Renderer.material gives this renderer its own material instance, so the
                // _Progress value set later affects only this bar. This happens only when a
                // material was assigned beforehand.
                ProgressBarMaterial = ProgressBar.GetComponent<Renderer>().material;
            }
            _initialized = true;
        }
    }

    private void Reset()
    {
        Radius = 0.1f;
    }

    public void SingleUpdate()
    {
        // Calling Start on each update retries initialization until it succeeds.
        Start();
        if (_initialized)
        {
            if (Entity != null && ProgressBarMaterial != null)
            {
                if (Entity.EntityState.Status.ContainsKey(ProgressNumerator) && Entity.EntityState.Status.ContainsKey(ProgressDenominator))
                {
                    long numerator = Entity.EntityState.Status[ProgressNumerator];
                    long denominator = Entity.EntityState.Status[ProgressDenominator];
                    // The bar hides at zero and when complete. Numerator 3 over denominator 4
                    // gives 0.75, or 0.25 when ProgressReverse is set.
                    if (numerator > 0 && numerator != denominator)
                    {
                        ProgressBar.SetActive(true);
                        float progressAmount = ((float)numerator) / ((float)denominator);
                        progressAmount = ProgressReverse ? 1 - progressAmount : progressAmount;
                        ProgressBarMaterial.SetFloat("_Progress", progressAmount);
                    } else
                    {
                        ProgressBar.SetActive(false);
                    }
                } else
                {
                    ProgressBar.SetActive(false);
                }
                
                
            }
            if (Entity != null && BaseId != Entity.EntityState.Base.Id)
            {
	            EntityToPrefabInfo oldInfo = GameData.Instance.PrefabDictionary.ContainsKey(BaseId) ? GameData.Instance.PrefabDictionary[BaseId] : null;
	            EntityToPrefabInfo newInfo = GameData.Instance.PrefabDictionary.ContainsKey(Entity.EntityState.Base.Id) ? GameData.Instance.PrefabDictionary[Entity.EntityState.Base.Id] : null;
	            // Prefabs are the same, don't delete
	            bool prefabIsSame = oldInfo == newInfo;
	            
	            // BaseId is updated first so that LoadPrefab below instantiates the new base's
	            // prefab.
	            BaseId = Entity.EntityState.Base.Id;
	            if (!prefabIsSame)
	            {
		            OnEntityMarkedForDelete();
		            // With SavePrefabOnDestroy the old prefab object stays in the scene. Either
		            // way currentPrefab is cleared, which LoadPrefab needs before it instantiates.
		            if (!SavePrefabOnDestroy)
		            {
			            Destroy(currentPrefab);
		            }

		            currentPrefab = null;
		            LoadPrefab();
	            }
            }
        }
    }

	public void OnEnable()
	{
        // Registration goes through InteractableUpdater, which may hold it in a queue while it is
        // updating.
        InteractableUpdater.Register(this);
    }

    public void OnDestroy()
    {
        InteractableUpdater.Unregister(this);
    }

	public void OnEntityMarkedForDelete()
	{
		if (EntityMarkedForDelete != null)
		{
			EntityMarkedForDelete(this, EventArgs.Empty);
		}
	}

	public void LoadPrefab()
    {
        if (Entity != null)
        {
            // A BaseId of 0 counts as unset and is taken from the entity; a nonzero BaseId is
            // kept.
            if (BaseId == 0)
            {
                BaseId = Entity.EntityState.Base.Id;
            }
            EntityId = Entity.UId;
        }
        if (GameData.Instance && currentPrefab == null && GameData.Instance.PrefabDictionary != null &&  GameData.Instance.PrefabDictionary.ContainsKey(BaseId))
        {
            // Undoing last time's rotation and offset returns the transform to its base pose, so
            // repeated loads do not stack.
            transform.localRotation *= Quaternion.Inverse(_appliedRotation);
            transform.localPosition -= _appliedOffset;
            Quaternion rotationBefore = transform.localRotation;
            Vector3 positionBefore = transform.localPosition;
            // Fix rotation:
            if (Entity.EntityState.Status.ContainsKey("Rotation"))
            {
                // a door is placed on an edge
                long rotation = Entity.EntityState.Status["Rotation"];
                string rotationKey = $"Rotation{rotation}Degrees";
                if (Entity.EntityState.Base.Values.ContainsKey(rotationKey))
                {
                    transform.localRotation *= Quaternion.Euler(0, int.Parse(Entity.EntityState.Base.Values[rotationKey]), 0);
                }
            }
            // Fix rotation and offset:
            if (Entity.SpawnerPlot != null)
            {
                long wallIndex = Entity.SpawnerPlot.GetWallIndexFromId(Entity.UId);
                if (Entity.SpawnerPlot != null && wallIndex >= 0)
                {
                    // a wall is placed
                    int wallFacing = Entity.SpawnerPlot.GetWallFacingFromId(Entity.UId);
                    // Each facing lifts the object by PlotOffset and shifts it half a plot
                    // sideways. With PlotOffset 2, facing 0 adds (1, 2, 0), facing 1 adds (0, 2,
                    // -1) and facing 2 adds (-1, 2, 0). Other facings get no wall turn or shift.
                    if (wallFacing == 0)
                    {
                        transform.localRotation *= Quaternion.Euler(90, 0, 90);
                        transform.localPosition += new Vector3(GameData.Instance.PlotOffset / 2, GameData.Instance.PlotOffset, 0);
                    }
                    else if (wallFacing == 1)
                    {
                        transform.localRotation *= Quaternion.Euler(90, 0, 0);
                        transform.localPosition += new Vector3(0, GameData.Instance.PlotOffset, -GameData.Instance.PlotOffset / 2);
                    }
                    else if (wallFacing == 2)
                    {
                        transform.localRotation *= Quaternion.Euler(90, 0, -90);
                        transform.localPosition += new Vector3(-GameData.Instance.PlotOffset / 2, GameData.Instance.PlotOffset, 0);
                    }

                    // This fixes the doors being at the correct locations on libraries and similar entities that aren't the exact offset from the walls
                    Tuple<int, float, float, float> offset = Entity.SpawnerPlot.Base.WallOffsets.FirstOrDefault(inner => inner.Item1 == wallIndex);
                    if (offset != null)
                    {
                        transform.localPosition += new Vector3(offset.Item2, offset.Item3, offset.Item4);
                    }
                }
            }
            // Stores the change this call made: going from R0 to R1 saves Inverse(R0) * R1, and
            // the next call multiplies R1 by its inverse to get R0 back.
            _appliedRotation = Quaternion.Inverse(rotationBefore) * transform.localRotation;
            _appliedOffset = transform.localPosition - positionBefore;
            // The prefab is parented without keeping its world position, so it takes the adjusted
            // transform. Radius and SavePrefabOnDestroy follow the prefab entry.
            currentPrefab = Instantiate(GameData.Instance.PrefabDictionary[BaseId].Prefab, transform, false);
            Radius = GameData.Instance.PrefabDictionary[BaseId].Radius;
            SavePrefabOnDestroy = GameData.Instance.PrefabDictionary[BaseId].SavePrefabOnDestroy;
        }

    }
}
