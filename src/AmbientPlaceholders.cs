/*
 * Declares serializable data for baked locations and destination pools, plus ScriptableObject
 * types that store that data as assets. BakedLocations groups BakedScene assets, each listing
 * BakedLocation entries, together with processed pool and transition data. DestinationReference
 * addresses an entry by a scene number and an index. EntityLocationEntrance holds matching idle,
 * item, facing and tag settings on a scene object, and it throws from both Start and Update, so an
 * enabled instance raises an exception on its first frame.
 */
using System;
using UnityEngine;
using UnityEngine.AI;

[Serializable]
public class BakedLocation
{
	public string Name;
	public string Scene;
	public Vector3 Position;
	public bool OffGrid;
	public Facing Facing;
	public int[] DestinationIds;
	public float[] Distances;
	public FLAGGED_LOCATION_ALLOWANCES Allowances;
	public float IdleMinTime;
	public float IdleMaxTime;
	public int IdleAnimation = -1;
	public int IdleTypeOverride = -1;
	[Header("Right Arm Item")]
	public int IdleItemId;
	public ItemGroup IdleItemGroup;
	[Header("Left Arm Item")]
	public int IdleItemId2;
	public ItemGroup IdleItemGroup2;
	public AlternateIdle[] AlternateIdles;
	public DestinationAnimations[] Animations;
	public bool Transition;
	public string TransitionName;
	public string TransitionScene;
	public long[] EntityIds;
	public string[] Tags;
}

[Serializable]
public class ToDestinationDistanceAndPath
{
	public DestinationReference Destination;
	public float Distance;
	public DestinationReference[] Path;
}

[Serializable]
public struct DestinationReference
{
    /// <summary>
    /// Because this is a struct, it is copied on assignment, and changing a copy leaves the stored
    /// reference unchanged.
    /// </summary>
    public int Scene;
    public int Index;

    public DestinationReference(int scene, int index)
    {
        Scene = scene;
        Index = index;
    }
}

[Serializable]
public class ProcessedLocationInfo
{
    public PoolData[] Pools;
    public DestinationPool Transitions;
}

[CreateAssetMenu(fileName = "BakedLocations", menuName = "ScriptableObjects/BakedLocations", order = 1)]
public class BakedLocations : ScriptableObject
{
    public BakedScene[] BakedScenes;
	public ProcessedLocationInfo ProcessedLocationInfo;
}

[CreateAssetMenu(fileName = "BakedScene", menuName = "ScriptableObjects/BakedScene", order = 1)]
public class BakedScene : ScriptableObject
{
	public string Scene;
	public BakedLocation[] Locations;
}

[CreateAssetMenu(fileName = "DestinationPool", menuName = "ScriptableObjects/DestinationPool", order = 1)]
public class DestinationPool : ScriptableObject
{
    public PoolDistance[] All;
}

public class EntityLocationEntrance : MonoBehaviour
{
	public float IdleMinTime;
    public float IdleMaxTime;
    public int IdleAnimation;
    public int IdleTypeOverride = -1;
    [Header("Right Arm Item")]
    public int IdleItemId;
    public ItemGroup IdleItemGroup;
    [Header("Left Arm Item")]
    public int IdleItemId2;
    public ItemGroup IdleItemGroup2;
    public AlternateIdle[] AlternateIdles;
    public DestinationAnimations[] Animations;

	public Facing Facing = Facing.RIGHT_FRONT;
	public Vector3 SeatPosition = new Vector3(0.8f,1.7f,0);

	public string[] Tags;

    // Start is called before the first frame update
    void Start()
    {
        // Throws as soon as the object starts in play mode; Update throws the same exception.
        throw new Exception("EntityIder should not be running");
    }

    // Update is called once per frame
    void Update()
    {
        throw new Exception("EntityIder should not be running");
    }
}
