/*
 * Keeps Unity NavMesh obstacles in step with fence pieces placed on a plot grid. Runs of same-type
 * neighbours share one stretched obstacle per axis instead of having one obstacle per piece. Each
 * FenceEntity registers with the singleton manager when enabled and unregisters when disabled. Add
 * finds grid neighbours through GetConnections, then either spawns a solo obstacle or calls
 * Combine to join or merge runs along z (north/south) and x (east/west); Remove splits or shrinks
 * those runs. After each membership change, UpdateDimensions recentres the shared obstacle and
 * resizes it from the member positions.
 */
using UnityEngine;
using UnityEngine.AI;
using System.Collections.Generic;
using SocialSimulator.Data;

public class FenceEntityManager
{
	/// <summary>
	/// Per-fence record of which obstacles currently stand for the fence. Combine clears a border's
	/// solo Obstacle whenever it takes the border into a run, and Remove gives one back only to a
	/// fence left in no run on either axis.
	/// </summary>
	private class ObstacleInfo
	{
		/// <summary>
		/// Obstacle owned by this fence alone while it is in no run; set to null once the fence
		/// joins a run.
		/// </summary>
		public NavMeshObstacle Obstacle;
		/// <summary>
		/// Shared obstacle of the east/west run this fence belongs to; it is also a key in
		/// ObstaclesX.
		/// </summary>
		public NavMeshObstacle ObstacleX;
		/// <summary>
		/// Shared obstacle of the north/south run this fence belongs to; it is also a key in
		/// ObstaclesZ.
		/// </summary>
		public NavMeshObstacle ObstacleZ;
		/// <summary>
		/// World position captured in Add. UpdateDimensions uses its x or z to size runs, and
		/// Remove uses it to decide which side of a split each member falls on.
		/// </summary>
		public Vector3 OriginalTransform;
	}

	private static FenceEntityManager _instance;
	/// <summary>
	/// Created on first access; the private constructor makes this the only instance.
	/// </summary>
	public static FenceEntityManager Instance
	{
		get
		{
			if (_instance == null)
				_instance = new FenceEntityManager();
			return _instance;
		}
	}

	/// <summary>
	/// Parent object for every spawned obstacle.
	/// </summary>
	private GameObject NavigationObstacleFolder;
	
	private List<Entity> Entities = new List<Entity>();
	/// <summary>
	/// Record for every added fence; presence here is what InObstacles and every neighbour check
	/// test.
	/// </summary>
	private Dictionary<Entity, ObstacleInfo> Obstacles = new Dictionary<Entity, ObstacleInfo>();
	/// <summary>
	/// Member list of each east/west run obstacle; each member's ObstacleX points back to its key.
	/// </summary>
	private Dictionary<NavMeshObstacle, List<Entity>> ObstaclesX = new Dictionary<NavMeshObstacle, List<Entity>>();
	/// <summary>
	/// Member list of each north/south run obstacle; each member's ObstacleZ points back to its
	/// key.
	/// </summary>
	private Dictionary<NavMeshObstacle, List<Entity>> ObstaclesZ = new Dictionary<NavMeshObstacle, List<Entity>>();
	/// <summary>
	/// Base obstacle size per fence type Id, recorded when Add first spawns a solo obstacle for
	/// that type; UpdateDimensions adds the run length to it.
	/// </summary>
	private Dictionary<long, Vector3> EntityTypeToParameters = new Dictionary<long, Vector3>();

	private FenceEntityManager()
	{
	}

	/// <summary>
	/// True for fences that have been added and not yet removed; a null neighbour counts as absent.
	/// </summary>
	public bool InObstacles(Entity entity)
	{
		return entity != null && Obstacles.ContainsKey(entity);
	}

	public void Add(FenceEntity fenceEntity)
	{
		Entity entity = fenceEntity.EntityData.Entity;
		Entities.Add(entity);
		// Unity's implicit bool check is also false for a destroyed object, so the folder is
		// recreated in that case.
		if (!NavigationObstacleFolder)
		{
			NavigationObstacleFolder = new GameObject("NavigationObstacles");
		}
		// Refreshes the four neighbour fields before they are tested.
		fenceEntity.GetConnections();
		// Evaluated before this fence's own record exists, so only neighbours that are already
		// registered count.
		bool connected = InObstacles(fenceEntity.NorthEntity) || InObstacles(fenceEntity.EastEntity) || InObstacles(fenceEntity.SouthEntity) || InObstacles(fenceEntity.WestEntity);
		// The record must exist before Combine, which writes this fence's ObstacleX/ObstacleZ into
		// it.
		Obstacles[entity] = new ObstacleInfo() { OriginalTransform = fenceEntity.transform.position };
		if (!connected)
		{
			// With no registered neighbour, the fence gets its own copy of the prefab obstacle
			// under the shared folder.
			NavMeshObstacle obstacle = Object.Instantiate(fenceEntity.Obstacle, fenceEntity.transform.position, fenceEntity.transform.rotation, NavigationObstacleFolder.transform);
			Obstacles[entity].Obstacle = obstacle;
			// Recorded once per type Id; later fences of the same type reuse this entry.
			if (!EntityTypeToParameters.ContainsKey(entity.EntityState.Base.Id))
			{
				EntityTypeToParameters[entity.EntityState.Base.Id] = obstacle.size;
			}
		}
		else
		{
			// North/south neighbours form a run along z (xDir false). Passing both neighbours lets
			// Combine bridge two runs through this fence.
			if (InObstacles(fenceEntity.NorthEntity) || InObstacles(fenceEntity.SouthEntity))
			{
				if (InObstacles(fenceEntity.NorthEntity) && InObstacles(fenceEntity.SouthEntity))
				{
					Combine(false, fenceEntity, fenceEntity.NorthEntity, fenceEntity.SouthEntity);
				}
				else if (InObstacles(fenceEntity.NorthEntity))
				{
					Combine(false, fenceEntity, fenceEntity.NorthEntity, null);
				}
				else
				{
					Combine(false, fenceEntity, fenceEntity.SouthEntity, null);
				}
			}
			// Checked independently of the z case, so a corner or crossing fence can join one run
			// on each axis.
			if (InObstacles(fenceEntity.EastEntity) || InObstacles(fenceEntity.WestEntity))
			{
				if (InObstacles(fenceEntity.EastEntity) && InObstacles(fenceEntity.WestEntity))
				{
					Combine(true, fenceEntity, fenceEntity.EastEntity, fenceEntity.WestEntity);
				}
				else if (InObstacles(fenceEntity.EastEntity))
				{
					Combine(true, fenceEntity, fenceEntity.EastEntity, null);
				}
				else
				{
					Combine(true, fenceEntity, fenceEntity.WestEntity, null);
				}
			}
		}
	}

	/// <summary>
	/// Undoes Add: detaches the fence from any runs on both axes, splitting a run in two when the
	/// fence sat in its middle. It then destroys the fence's solo obstacle and drops its record. A
	/// fence that was never added is only taken out of Entities.
	/// </summary>
	public void Remove(FenceEntity fenceEntity)
	{
		Entity entity = fenceEntity.EntityData.Entity;
		Entities.Remove(entity);
		if (Obstacles.ContainsKey(entity))
		{
			// Neighbours are recomputed from the grid at removal time.
			fenceEntity.GetConnections();
			if (InObstacles(fenceEntity.NorthEntity) || InObstacles(fenceEntity.EastEntity) || InObstacles(fenceEntity.SouthEntity) || InObstacles(fenceEntity.WestEntity))
			{
				// Registered neighbours on both sides mean the fence sits inside a z run, which
				// must be cut in two.
				if (InObstacles(fenceEntity.NorthEntity) && InObstacles(fenceEntity.SouthEntity))
				{
					List<Entity> disconnectedList = new List<Entity>();

					// The removed fence's recorded z is the cut point.
					float originalTransform = Obstacles[entity].OriginalTransform.z;
					NavMeshObstacle originalNavMeshObstacle = Obstacles[entity].ObstacleZ;
					List<Entity> navMeshObstacleElements = ObstaclesZ[Obstacles[entity].ObstacleZ];

					navMeshObstacleElements.Remove(entity);
					// Members with a smaller z go to a new group, and the rest stay with the
					// original obstacle. For example, with members at z 1, 2, 4 and 5 after
					// removing the fence at 3, members 1 and 2 move while 4 and 5 stay.
					foreach (Entity e in navMeshObstacleElements)
					{
						if (Obstacles[e].OriginalTransform.z < originalTransform)
						{
							disconnectedList.Add(e);
						}
					}

					// This is a second pass because the first loop is still enumerating the list.
					foreach (Entity e in disconnectedList)
					{
						navMeshObstacleElements.Remove(e);
					}

					// A lone piece is no longer a run. It drops its z link and, if it has no x run
					// either, gets a fresh solo obstacle at its recorded position.
					if (disconnectedList.Count == 1)
					{
						Obstacles[disconnectedList[0]].ObstacleZ = null;
						if (Obstacles[disconnectedList[0]].ObstacleX == null)
						{
							Obstacles[disconnectedList[0]].Obstacle = Object.Instantiate(fenceEntity.Obstacle, Obstacles[disconnectedList[0]].OriginalTransform, fenceEntity.transform.rotation, NavigationObstacleFolder.transform);
						}
					}
					else
					{
						// Two or more pieces get a new run obstacle, which UpdateDimensions then
						// positions and sizes.
						NavMeshObstacle newNavMeshObstacle = Object.Instantiate(fenceEntity.Obstacle, Obstacles[disconnectedList[0]].OriginalTransform, fenceEntity.transform.rotation, NavigationObstacleFolder.transform);
						foreach (Entity e in disconnectedList)
						{
							Obstacles[e].ObstacleZ = newNavMeshObstacle;
						}
						ObstaclesZ.Add(newNavMeshObstacle, disconnectedList);
						UpdateDimensions(false, newNavMeshObstacle);
					}
					// Shrinks the original run to the members left on the other side. This runs
					// before the single-member check, so a reused obstacle already has the base
					// size at the survivor's position.
					UpdateDimensions(false, originalNavMeshObstacle);

					// With one survivor the run dissolves: the obstacle becomes the survivor's
					// solo obstacle, or is destroyed if the survivor still belongs to an x run.
					if (navMeshObstacleElements.Count == 1)
					{
						ObstaclesZ.Remove(originalNavMeshObstacle);
						Obstacles[navMeshObstacleElements[0]].ObstacleZ = null;
						if (Obstacles[navMeshObstacleElements[0]].ObstacleX == null)
						{
							Obstacles[navMeshObstacleElements[0]].Obstacle = originalNavMeshObstacle;
						}
						else
						{
							Object.DestroyImmediate(originalNavMeshObstacle.gameObject);
						}
					}
				}
				else if (Obstacles[entity].ObstacleZ)
				{
					// At the end of a z run: drop this fence, shrink the run, and dissolve the run
					// if a single member remains.
					NavMeshObstacle originalNavMeshObstacle = Obstacles[entity].ObstacleZ;
					List<Entity> navMeshObstacleElements = ObstaclesZ[Obstacles[entity].ObstacleZ];
					navMeshObstacleElements.Remove(entity);

					UpdateDimensions(false, originalNavMeshObstacle);

					if (navMeshObstacleElements.Count == 1)
					{
						ObstaclesZ.Remove(originalNavMeshObstacle);
						Obstacles[navMeshObstacleElements[0]].ObstacleZ = null;
						if (Obstacles[navMeshObstacleElements[0]].ObstacleX == null)
						{
							Obstacles[navMeshObstacleElements[0]].Obstacle = originalNavMeshObstacle;
						}
						else
						{
							Object.DestroyImmediate(originalNavMeshObstacle.gameObject);
						}
					}
				}

				// Same split logic along x, comparing recorded x positions and swapping the roles
				// of ObstacleX and ObstacleZ.
				if (InObstacles(fenceEntity.EastEntity) && InObstacles(fenceEntity.WestEntity))
				{
					List<Entity> disconnectedList = new List<Entity>();

					float originalTransform = Obstacles[entity].OriginalTransform.x;
					NavMeshObstacle originalNavMeshObstacle = Obstacles[entity].ObstacleX;
					List<Entity> navMeshObstacleElements = ObstaclesX[Obstacles[entity].ObstacleX];

					navMeshObstacleElements.Remove(entity);
					foreach (Entity e in navMeshObstacleElements)
					{
						if (Obstacles[e].OriginalTransform.x < originalTransform)
						{
							disconnectedList.Add(e);
						}
					}

					foreach (Entity e in disconnectedList)
					{
						navMeshObstacleElements.Remove(e);
					}

					if (disconnectedList.Count == 1)
					{
						Obstacles[disconnectedList[0]].ObstacleX = null;
						if (Obstacles[disconnectedList[0]].ObstacleZ == null)
						{
							Obstacles[disconnectedList[0]].Obstacle = Object.Instantiate(fenceEntity.Obstacle, Obstacles[disconnectedList[0]].OriginalTransform, fenceEntity.transform.rotation, NavigationObstacleFolder.transform);
						}
					}
					else
					{
						NavMeshObstacle newNavMeshObstacle = Object.Instantiate(fenceEntity.Obstacle, Obstacles[disconnectedList[0]].OriginalTransform, fenceEntity.transform.rotation, NavigationObstacleFolder.transform);
						foreach (Entity e in disconnectedList)
						{
							Obstacles[e].ObstacleX = newNavMeshObstacle;
						}
						ObstaclesX.Add(newNavMeshObstacle, disconnectedList);
						UpdateDimensions(true, newNavMeshObstacle);
					}
					UpdateDimensions(true, originalNavMeshObstacle);

					if (navMeshObstacleElements.Count == 1)
					{
						ObstaclesX.Remove(originalNavMeshObstacle);
						Obstacles[navMeshObstacleElements[0]].ObstacleX = null;
						if (Obstacles[navMeshObstacleElements[0]].ObstacleZ == null)
						{
							Obstacles[navMeshObstacleElements[0]].Obstacle = originalNavMeshObstacle;
						}
						else
						{
							Object.DestroyImmediate(originalNavMeshObstacle.gameObject);
						}
					}
				}
				else if (Obstacles[entity].ObstacleX)
				{
					// At the end of an x run, mirroring the z case above.
					NavMeshObstacle originalNavMeshObstacle = Obstacles[entity].ObstacleX;
					List<Entity> navMeshObstacleElements = ObstaclesX[Obstacles[entity].ObstacleX];
					navMeshObstacleElements.Remove(entity);

					UpdateDimensions(true, originalNavMeshObstacle);

					if (navMeshObstacleElements.Count == 1)
					{
						ObstaclesX.Remove(originalNavMeshObstacle);
						Obstacles[navMeshObstacleElements[0]].ObstacleX = null;
						if (Obstacles[navMeshObstacleElements[0]].ObstacleZ == null)
						{
							Obstacles[navMeshObstacleElements[0]].Obstacle = originalNavMeshObstacle;
						}
						else
						{
							Object.DestroyImmediate(originalNavMeshObstacle.gameObject);
						}
					}
				}
			}
			// A remaining solo obstacle is destroyed immediately, so it stops affecting navigation
			// at once.
			if (Obstacles[entity].Obstacle)
			{
				Object.DestroyImmediate(Obstacles[entity].Obstacle.gameObject);
			}
			Obstacles.Remove(entity);
		} 
	}

	/// <summary>
	/// Joins the new fence into the run on one axis, where xDir true means east/west and false
	/// means north/south. The fence joins either one neighbour (border0) or two neighbours on
	/// opposite sides (border0 and border1). The run's obstacle is an existing run first, then a
	/// border's solo obstacle, and otherwise a new instance at this fence's position. Ends by
	/// resizing the chosen obstacle.
	/// </summary>
	private void Combine(bool xDir, FenceEntity fenceEntity, Entity border0, Entity border1)
	{
		Entity entity = fenceEntity.EntityData.Entity;
		// Membership map for the axis; every later lookup and insert goes through it.
		Dictionary<NavMeshObstacle, List<Entity>> dictionaryToUse = xDir ? ObstaclesX : ObstaclesZ;
		if (border1 != null)
		{
			NavMeshObstacle navMeshObstacle;
			NavMeshObstacle navMeshObstacle0 = xDir ? Obstacles[border0].ObstacleX : Obstacles[border0].ObstacleZ;
			NavMeshObstacle navMeshObstacle1 = xDir ? Obstacles[border1].ObstacleX : Obstacles[border1].ObstacleZ;
			// When both borders lead runs, the second run is merged into the first through this
			// fence and its obstacle is destroyed.
			if (navMeshObstacle0 != null && navMeshObstacle1 != null)
			{
				navMeshObstacle = navMeshObstacle0;
				dictionaryToUse[navMeshObstacle].Add(entity);
				if (xDir)
				{
					Obstacles[entity].ObstacleX = navMeshObstacle;
				}
				else
				{
					Obstacles[entity].ObstacleZ = navMeshObstacle;
				}
				// The list is taken before its key is removed, so its members can still be moved
				// over.
				List<Entity> navMeshObstacleElements = dictionaryToUse[navMeshObstacle1];
				dictionaryToUse.Remove(navMeshObstacle1);
				foreach (Entity e in navMeshObstacleElements)
				{
					dictionaryToUse[navMeshObstacle].Add(e);
					if (xDir)
					{
						Obstacles[e].ObstacleX = navMeshObstacle;
					}
					else
					{
						Obstacles[e].ObstacleZ = navMeshObstacle;
					}
				}
				Object.DestroyImmediate(navMeshObstacle1.gameObject);
			}
			else if (navMeshObstacle0 != null)
			{
				// Only border0 is in a run: this fence and border1 join it, and border1's solo
				// obstacle, if any, is destroyed.
				navMeshObstacle = navMeshObstacle0;
				dictionaryToUse[navMeshObstacle].Add(entity);
				dictionaryToUse[navMeshObstacle].Add(border1);
				if (xDir)
				{
					Obstacles[entity].ObstacleX = navMeshObstacle;
					Obstacles[border1].ObstacleX = navMeshObstacle;
				}
				else
				{
					Obstacles[entity].ObstacleZ = navMeshObstacle;
					Obstacles[border1].ObstacleZ = navMeshObstacle;
				}
				if (Obstacles[border1].Obstacle != null)
				{
					Object.DestroyImmediate(Obstacles[border1].Obstacle.gameObject);
				}
				Obstacles[border1].Obstacle = null;
			}
			else if (navMeshObstacle1 != null)
			{
				// Mirror of the previous case, using border1's run.
				navMeshObstacle = navMeshObstacle1;
				dictionaryToUse[navMeshObstacle].Add(entity);
				dictionaryToUse[navMeshObstacle].Add(border0);
				if (xDir)
				{
					Obstacles[entity].ObstacleX = navMeshObstacle;
					Obstacles[border0].ObstacleX = navMeshObstacle;
				}
				else
				{
					Obstacles[entity].ObstacleZ = navMeshObstacle;
					Obstacles[border0].ObstacleZ = navMeshObstacle;
				}
				if (Obstacles[border0].Obstacle != null)
				{
					Object.DestroyImmediate(Obstacles[border0].Obstacle.gameObject);
				}
				Obstacles[border0].Obstacle = null;
			}
			else if (Obstacles[border0].Obstacle != null && Obstacles[border1].Obstacle != null)
			{
				// When neither border is in a run but both have solo obstacles, border0's is
				// reused as the run obstacle and border1's is destroyed.
				navMeshObstacle = Obstacles[border0].Obstacle;
				dictionaryToUse[navMeshObstacle = navMeshObstacle] = new List<Entity>() { border0, entity, border1 };
				if (xDir)
				{
					Obstacles[entity].ObstacleX = navMeshObstacle;
					Obstacles[border0].ObstacleX = navMeshObstacle;
					Obstacles[border1].ObstacleX = navMeshObstacle;
				}
				else
				{
					Obstacles[entity].ObstacleZ = navMeshObstacle;
					Obstacles[border0].ObstacleZ = navMeshObstacle;
					Obstacles[border1].ObstacleZ = navMeshObstacle;
				}
				Obstacles[border0].Obstacle = null;
				Obstacles[border0].Obstacle = null;
				// The reference is kept in a local so the record can be cleared before the object
				// is destroyed.
				NavMeshObstacle disabledNavMeshObstacle = Obstacles[border1].Obstacle;
				Obstacles[border1].Obstacle = null;
				Object.DestroyImmediate(disabledNavMeshObstacle.gameObject);
			}
			else if (Obstacles[border0].Obstacle != null)
			{
				// Only border0 has a solo obstacle; it is reused, and border1 simply joins.
				navMeshObstacle = Obstacles[border0].Obstacle;
				dictionaryToUse[navMeshObstacle = navMeshObstacle] = new List<Entity>() { border0, entity, border1 };
				if (xDir)
				{
					Obstacles[entity].ObstacleX = navMeshObstacle;
					Obstacles[border0].ObstacleX = navMeshObstacle;
					Obstacles[border1].ObstacleX = navMeshObstacle;
				}
				else
				{
					Obstacles[entity].ObstacleZ = navMeshObstacle;
					Obstacles[border0].ObstacleZ = navMeshObstacle;
					Obstacles[border1].ObstacleZ = navMeshObstacle;
				}
				Obstacles[border0].Obstacle = null;
			}
			else if (Obstacles[border1].Obstacle != null)
			{
				// Only border1 has a solo obstacle; it is reused, and border0 joins.
				navMeshObstacle = Obstacles[border1].Obstacle;
				dictionaryToUse[navMeshObstacle = navMeshObstacle] = new List<Entity>() { border1, entity, border0 };
				if (xDir)
				{
					Obstacles[entity].ObstacleX = navMeshObstacle;
					Obstacles[border0].ObstacleX = navMeshObstacle;
					Obstacles[border1].ObstacleX = navMeshObstacle;
				}
				else
				{
					Obstacles[entity].ObstacleZ = navMeshObstacle;
					Obstacles[border0].ObstacleZ = navMeshObstacle;
					Obstacles[border1].ObstacleZ = navMeshObstacle;
				}
				Obstacles[border1].Obstacle = null;
			}
			else
			{
				// With no reusable obstacle, a new one is spawned at this fence and stretched to
				// the three-piece span.
				navMeshObstacle = Object.Instantiate(fenceEntity.Obstacle, fenceEntity.transform.position, fenceEntity.transform.rotation, NavigationObstacleFolder.transform);
				if (xDir)
				{
					Obstacles[entity].ObstacleX = navMeshObstacle;
					Obstacles[border0].ObstacleX = navMeshObstacle;
					Obstacles[border1].ObstacleX = navMeshObstacle;
				}
				else
				{
					Obstacles[entity].ObstacleZ = navMeshObstacle;
					Obstacles[border0].ObstacleZ = navMeshObstacle;
					Obstacles[border1].ObstacleZ = navMeshObstacle;
				}
				dictionaryToUse[navMeshObstacle = navMeshObstacle] = new List<Entity>() { border0, entity, border1 };
			}
			// Recentres and resizes the run for its new members.
			UpdateDimensions(xDir, navMeshObstacle);
		}
		else
		{
			// With a single border, the fence joins that border's run on this axis if one exists.
			NavMeshObstacle navMeshObstacle = xDir ? Obstacles[border0].ObstacleX : Obstacles[border0].ObstacleZ;
			if (navMeshObstacle != null)
			{
				dictionaryToUse[navMeshObstacle].Add(entity);
				if (xDir)
				{
					Obstacles[entity].ObstacleX = navMeshObstacle;
				}
				else
				{
					Obstacles[entity].ObstacleZ = navMeshObstacle;
				}
			}
			else if (Obstacles[border0].Obstacle != null)
			{
				// Otherwise the border's solo obstacle becomes the obstacle of a two-member run.
				navMeshObstacle = Obstacles[border0].Obstacle;
				dictionaryToUse[navMeshObstacle = navMeshObstacle] = new List<Entity>() { border0, entity };
				if (xDir)
				{
					Obstacles[entity].ObstacleX = navMeshObstacle;
					Obstacles[border0].ObstacleX = navMeshObstacle;
				}
				else
				{
					Obstacles[entity].ObstacleZ = navMeshObstacle;
					Obstacles[border0].ObstacleZ = navMeshObstacle;
				}
				Obstacles[border0].Obstacle = null;
			} 
			else
			{
				// Otherwise a new obstacle is spawned for the pair.
				navMeshObstacle = Object.Instantiate(fenceEntity.Obstacle, fenceEntity.transform.position, fenceEntity.transform.rotation, NavigationObstacleFolder.transform);
				if (xDir)
				{
					Obstacles[entity].ObstacleX = navMeshObstacle;
					Obstacles[border0].ObstacleX = navMeshObstacle;
				}
				else
				{
					Obstacles[entity].ObstacleZ = navMeshObstacle;
					Obstacles[border0].ObstacleZ = navMeshObstacle;
				}
				dictionaryToUse[navMeshObstacle = navMeshObstacle] = new List<Entity>() { entity, border0 };
			}
			UpdateDimensions(xDir, navMeshObstacle);
		}
	}

	/// <summary>
	/// Recentres a run obstacle on its axis at the midpoint of its members' recorded positions,
	/// keeping the other two position components. The size becomes the type's base size plus the
	/// span. For x positions 2, 3 and 4 with a base size of (1, 2, 1), the centre becomes 3 and the
	/// size becomes (3, 2, 1).
	/// </summary>
	private void UpdateDimensions(bool xDir, NavMeshObstacle obstacle)
	{
		// Bounds start at the extremes so the first member sets both of them.
		float minX = float.MaxValue;
		float maxX = float.MinValue;
		Dictionary<NavMeshObstacle, List<Entity>> dictionaryToUse = xDir ? ObstaclesX : ObstaclesZ;
		long entityId = -1;
		foreach (Entity entity in dictionaryToUse[obstacle])
		{
			float value = xDir ? Obstacles[entity].OriginalTransform.x : Obstacles[entity].OriginalTransform.z;
			minX = Mathf.Min(value, minX);
			maxX = Mathf.Max(value, maxX);
			// The type Id comes from the last member; members share a type because GetConnections
			// links only fences with the same Id.
			entityId = entity.EntityState.Base.Id;
		}
		if (xDir)
		{
			obstacle.transform.position = new Vector3((maxX + minX) / 2, obstacle.transform.position.y, obstacle.transform.position.z);
			obstacle.size = EntityTypeToParameters[entityId] + new Vector3(maxX - minX, 0, 0);
		}
		else
		{
			obstacle.transform.position = new Vector3(obstacle.transform.position.x, obstacle.transform.position.y, (maxX + minX) / 2);
			obstacle.size = EntityTypeToParameters[entityId] + new Vector3(0, 0, maxX - minX);
		}
	}
}

/// <summary>
/// Component on a fence piece: finds its same-type grid neighbours, toggles the matching connection
/// visuals, and is registered with FenceEntityManager while enabled.
/// </summary>
public class FenceEntity : MonoBehaviour
{
	public InteractableData EntityData;

	/// <summary>
	/// Visual pieces that are shown only while a neighbour exists on that side.
	/// </summary>
	public GameObject EastConnection;
	public GameObject SouthConnection;
	public GameObject WestConnection;
	public GameObject NorthConnection;
	/// <summary>
	/// Prefab the manager copies whenever it spawns an obstacle for this fence.
	/// </summary>
	public NavMeshObstacle Obstacle;

	/// <summary>
	/// Filled by GetConnections; null when no same-type neighbour exists on that side.
	/// </summary>
	public Entity NorthEntity;
	public Entity EastEntity;
	public Entity SouthEntity;
	public Entity WestEntity;

    /// <summary>
    /// Looks up InteractableData in the parents if it is not assigned, then refreshes the
    /// connection visuals.
    /// </summary>
    void Start()
    {
		if (EntityData == null)
			EntityData = GetComponentInParent<InteractableData>();
		if (EntityData != null)
			Update();
    }

    void OnEnable()
	{
		// Unity runs OnEnable before Start, so Start is called here to set EntityData before the
		// manager reads it.
		Start();
		FenceEntityManager.Instance.Add(this);
	}

	void OnDisable()
	{
		// Lets the manager shrink or split any runs this fence belonged to.
		FenceEntityManager.Instance.Remove(this);
	}

	/// <summary>
	/// Turns the entity's UId into row-major grid coordinates, using its offset from the plot's
	/// first Id and DimensionX cells per row. For example, DimensionX 5 and offset 12 give z 2 and
	/// x 2.
	/// </summary>
	private Vector2Int GetDimensions()
	{
		long firstId = EntityData.Entity.SpawnerPlot.GetFirstId();
		int z = (int)((EntityData.Entity.UId - firstId) / EntityData.Entity.SpawnerPlot.Base.DimensionX);
		int x = (int)((EntityData.Entity.UId - firstId) % EntityData.Entity.SpawnerPlot.Base.DimensionX);
		return new Vector2Int(x, z);
	}

	/// <summary>
	/// Looks up the four grid neighbours, indexed as Entities[z][x], and keeps only those with this
	/// fence's type Id. North is z − 1 and south is z + 1; east is x − 1 and west is x + 1. Each
	/// index is checked against zero or the plot's DimensionZ/DimensionX first.
	/// </summary>
	public void GetConnections()
	{
		long entityId = EntityData.Entity.EntityState.Base.Id;
		Vector2Int dimensions = GetDimensions();
		int z = dimensions.y;
		int x = dimensions.x;
		// Each field is cleared first, so a neighbour from an earlier call never survives.
		NorthEntity = null;
		if (z - 1 >= 0)
		{
			Entity entity = EntityData.Entity.SpawnerPlot.Entities[z - 1][x];
			if (entity != null && entity.EntityState.Base.Id == entityId)
			{
				NorthEntity = entity;
			}
		}
		EastEntity = null;
		if (x - 1 >= 0)
		{
			Entity entity = EntityData.Entity.SpawnerPlot.Entities[z][x - 1];
			if (entity != null && entity.EntityState.Base.Id == entityId)
			{
				EastEntity = entity;
			}
		}
		SouthEntity = null;
		if (z + 1 < EntityData.Entity.SpawnerPlot.Base.DimensionZ)
		{
			Entity entity = EntityData.Entity.SpawnerPlot.Entities[z + 1][x];
			if (entity != null && entity.EntityState.Base.Id == entityId)
			{
				SouthEntity = entity;
			}
		}
		WestEntity = null;
		if (x + 1 < EntityData.Entity.SpawnerPlot.Base.DimensionX)
		{
			Entity entity = EntityData.Entity.SpawnerPlot.Entities[z][x + 1];
			if (entity != null && entity.EntityState.Base.Id == entityId)
			{
				WestEntity = entity;
			}
		}
	}

	/// <summary>
	/// Runs every frame, so the visuals follow neighbours as they appear or disappear.
	/// </summary>
	void Update()
	{
		GetConnections();
		NorthConnection.SetActive(NorthEntity != null);
		EastConnection.SetActive(EastEntity != null);
		SouthConnection.SetActive(SouthEntity != null);
		WestConnection.SetActive(WestEntity != null);
	}

}
