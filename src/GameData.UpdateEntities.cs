/*
 * Keeps the Unity-side bookkeeping in step with the simulation's entity list. One pass over
 * CurrentSimulation.Entities handles three cases. Entities marked for delete have their scene
 * object, destinations, interior scene copy, building info and owned plots torn down. Entities
 * flagged NeedsLocation are spawned or positioned if their scene is loaded. Entities whose
 * InitializedAs differs from their current base id are rebuilt: interior scenes are cloned from
 * templates, plots are filled with placeholder entities, and location destinations are wired into
 * the atlas distance graph. Removals, additions and house upgrades are deferred until after the
 * pass, and an upgrade moves plot contents, swaps entity states and repoints PlayerHouse and
 * characters to the new scene.
 */
using System.Collections.Generic;
using UnityEngine;
using SocialSimulator.Data;
using System.Linq;
using System;
using Steamworks;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;
using UnityEngine.AI;
using ScriptableObjects;

public partial class GameData : MonoBehaviour
{
	/// <summary>
	/// Removals and additions to the simulation are collected in local lists and applied only after
	/// the foreach ends, so CurrentSimulation.Entities is not changed while it is being enumerated.
	/// </summary>
	public void UpdateEntities()
	{
		// Fetched with GetComponent on first need and reused for the rest of the call by the
		// Locations block and the house upgrade.
		SpawnIds spawnIds = null;
		// Entities to remove from the simulation after the loop; stays null unless some entity is
		// marked for delete.
		List<SocialSimulator.Data.Entity> list = null;
		// New entities created for cloned interiors and plot cells, added to the simulation after
		// the loop.
		List<SocialSimulator.Data.Entity> list2 = new List<SocialSimulator.Data.Entity>();
		// Entities whose base defines HouseScene, checked for a house upgrade after the loop.
		List<SocialSimulator.Data.Entity> list3 = new List<SocialSimulator.Data.Entity>();
		foreach (SocialSimulator.Data.Entity entity in CurrentSimulation.Entities)
		{
			// Delete
			if (entity.MarkedForDelete)
			{
				if (this.EntityToInteractable.ContainsKey(entity)) 
				{
					// Unity's overloaded bool test is false for destroyed objects, so this skips
					// components or GameObjects that are already gone.
					if (this.EntityToInteractable[entity] && this.EntityToInteractable[entity].gameObject) 
					{
						UnityEngine.Object.Destroy(this.EntityToInteractable[entity].gameObject);
					}
					
					// The mapping is dropped even when the GameObject was already destroyed.
					this.EntityToInteractable.Remove(entity);
				}

				if (this.EntityDestinations.ContainsKey(entity)) 
				{
					// Each destination the entity owns is removed from its scene's name index and
					// from the distance graph in both directions: first from every neighbour's
					// row, then its own row. Each destination is expected to have a row in
					// LocalDistances.
					List<UnityDestination> destinations = this.EntityDestinations[entity];
					for (int i = 0; i < destinations.Count; i++) 
					{
						UnityDestination destination = destinations[i];
						this._atlas.DestinationsBySceneAndName[destination.Scene].Remove(destination.Name);
						foreach (KeyValuePair<UnityDestination, float> kvp in this._atlas.LocalDistances[destination]) 
						{
							this._atlas.LocalDistances[kvp.Key].Remove(destination);
						}

						this._atlas.LocalDistances.Remove(destination);
					}

					this.EntityDestinations.Remove(entity);
				}

				if (this.EntityScenes.ContainsKey(entity)) 
				{
					// The interior key is built from InitializedAs, the base the interior was
					// created from, not the current base. With template scene "Barn" and UId 7 the
					// key is "Barn:7", the same format used for sceneUid when the interior is
					// built.
					string scene = BaseEntity.BaseEntityById[entity.InitializedAs].Values["Scene"];
					string key = string.Format("{0}:{1}", scene, entity.UId);
					// Drops the distance row of every copied destination in this interior before
					// the whole interior entry is removed.
					foreach (KeyValuePair<string, UnityDestination> kvp in this._atlas.DestinationsBySceneAndName[key])
					{
						this._atlas.LocalDistances.Remove(kvp.Value);
					}

					this._atlas.DestinationsBySceneAndName.Remove(key);
					this.EntityScenes.Remove(entity);
				}

				if (this.BuildingInfos.ContainsKey(entity)) 
				{
					this.BuildingInfos.Remove(entity);
				}
				
				// Owned plots are collected first because CurrentSimulation.Plots is modified
				// further down.
				List<Plot> deedsToDelete = new List<Plot>();
				foreach (Plot plot in CurrentSimulation.Plots)
				{
					if (plot.ParentEntity == entity) 
					{
						deedsToDelete.Add(plot);
					}
				}

				// Removes the deleted entity from every interior's id map. Ids are gathered first
				// because a dictionary cannot be changed while it is enumerated.
				foreach (KeyValuePair<SocialSimulator.Data.Entity, GameData.EntitySceneInfo> kvp in this.EntityScenes) 
				{
					List<long> idsToRemove = new List<long>();
					foreach (KeyValuePair<long, SocialSimulator.Data.Entity> kvp2 in kvp.Value.Entities) 
					{
						if (kvp2.Value == entity) 
						{
							idsToRemove.Add(kvp2.Key);
						}
					}

					foreach (long id in idsToRemove) 
					{
						kvp.Value.Entities.Remove(id);
					}
				}

				// Every cell entity, floor and wall of an owned plot is only flagged. It is torn
				// down when the outer loop reaches it later in this pass, or on a later call if it
				// was already passed.
				foreach (Plot deedToDelete in deedsToDelete) 
				{
					// Entities and Floor are indexed [z][x], so the outer loop runs over
					// DimensionZ.
					for (int i = 0; i < deedToDelete.Base.DimensionZ; i++) 
					{
						for (int j = 0; j < deedToDelete.Base.DimensionX; j++) 
						{
							if (deedToDelete.Entities[i][j] != null) 
							{
								deedToDelete.Entities[i][j].MarkedForDelete = true;
							}

							if (deedToDelete.Floor[i][j] != null) 
							{
								deedToDelete.Floor[i][j].MarkedForDelete = true;
							}
						}
					}

					// Walls is a flat array of DimensionZ + DimensionX + DimensionZ entries, as
					// allocated when a plot is built.
					for (int i = 0; i < deedToDelete.Walls.Length; i++) 
					{
						if (deedToDelete.Walls[i] != null) 
						{
							deedToDelete.Walls[i].MarkedForDelete = true;
						}
					}

					CurrentSimulation.Plots.Remove(deedToDelete);
				}

				if (list == null) 
				{
					list = new List<SocialSimulator.Data.Entity>();
				}
				list.Add(entity);
				// Deleted entities skip the spawn and rebuild steps below.
				continue;
			}

			// Spawn new
			if (entity.NeedsLocation)
			{
				// Cleared before spawning, so an entity is handled once even if its scene is not
				// loaded now and nothing is spawned.
				entity.NeedsLocation = false;
				// Without a spawn area the entity appears at its own destination, but only when
				// that destination's scene is the loaded one.
				if (entity.SpawnArea == null) 
				{
					if (this._currentScene == entity.Destination.Scene) 
					{
						this.SpawnEntityAtLocation(entity, entity.Destination.Position, null, Quaternion.identity);
					}
				}
				else 
				{
					// An unknown spawn area is a hard error, not a silent skip.
					if (!GameData.SpawnZoneLocations.ContainsKey(entity.SpawnArea)) 
					{
						throw new Exception("Spawn Zone " + entity.SpawnArea + " does not exist");
					}

					string scene = GameData.SpawnZoneLocations[entity.SpawnArea].Scene;
					// Plots owned by an entity live in that entity's interior copy, so the scene
					// gets the ":UId" suffix. A spawn zone in "Barn" on a plot owned by entity 7
					// compares against "Barn:7".
					if (entity.SpawnerPlot != null && entity.SpawnerPlot.ParentEntity != null) 
					{
						scene = string.Format("{0}:{1}", scene, entity.SpawnerPlot.ParentEntity.UId);
					}

					if (this._currentScene == scene) 
					{
						PositionEntity(entity);
					}
				}
			}

			// Holds copies of chest inventory slots from the old interior so they can be put into
			// the rebuilt one.
			List<List<Tuple<StaticItem, int>>> moveChestItems = null;

			// Update from sync
			if (entity.InitializedAs != entity.EntityState.Base.Id)
			{
				// This block runs when the entity's base id differs from InitializedAs, including
				// the first time it is seen. It ends by setting InitializedAs, so it runs once per
				// change. The old destinations are removed as in the delete path, except that null
				// entries are skipped.
				if (this.EntityDestinations.ContainsKey(entity)) 
				{
					List<UnityDestination> destinations = this.EntityDestinations[entity];
					for (int i = 0; i < destinations.Count; i++) 
					{
						UnityDestination destination = destinations[i];
						if (destination != null) 
						{
							this._atlas.DestinationsBySceneAndName[destination.Scene].Remove(destination.Name);
							foreach (KeyValuePair<UnityDestination, float> kvp in this._atlas.LocalDistances[destination]) 
							{
								this._atlas.LocalDistances[kvp.Key].Remove(destination);
							}

							this._atlas.LocalDistances.Remove(destination);
						}
					}

					this.EntityDestinations.Remove(entity);
				}

				if (this.EntityScenes.ContainsKey(entity)) 
				{
					// The new base carries MoveChestItems: every inventory slot of every Chest in
					// the old interior is copied with ToList before the interior is torn down.
					if (entity.EntityState.Base.Tags.Contains("MoveChestItems")) 
					{
						moveChestItems = new List<List<Tuple<StaticItem, int>>>();
						foreach (KeyValuePair<long, SocialSimulator.Data.Entity> kvp2 in this.EntityScenes[entity].Entities) 
						{
							if (kvp2.Value.EntityState.Base.Tags.Contains("Chest")) 
							{
								foreach (KeyValuePair<int, IReadOnlyList<Tuple<SocialSimulator.Data.StaticItem, int>>> kvp3 in kvp2.Value.EntityState.Inventory) 
								{
									moveChestItems.Add(kvp3.Value.ToList());
								}
							}
						}
					}

					// The old interior key comes from the old base, and here its presence is
					// checked before use.
					string scene = BaseEntity.BaseEntityById[entity.InitializedAs].Values["Scene"];
					string key = string.Format("{0}:{1}", scene, entity.UId);
					if (this._atlas.DestinationsBySceneAndName.ContainsKey(key)) 
					{
						foreach (KeyValuePair<string, UnityDestination> kvp2 in this._atlas.DestinationsBySceneAndName[key])
						{
							this._atlas.LocalDistances.Remove(kvp2.Value);
						}

						this._atlas.DestinationsBySceneAndName.Remove(key);
					}

					this.EntityScenes.Remove(entity);
				}
			
				// Old plots owned by the entity are emptied and dropped as in the delete path; if
				// the new base has a Scene, fresh plots are built below.
				List<Plot> deedsToDelete = new List<Plot>();
				foreach (Plot plot in CurrentSimulation.Plots)
				{
					if (plot.ParentEntity == entity) 
					{
						deedsToDelete.Add(plot);
					}
				}

				foreach (Plot deedToDelete in deedsToDelete) 
				{
					for (int i = 0; i < deedToDelete.Base.DimensionZ; i++) 
					{
						for (int j = 0; j < deedToDelete.Base.DimensionX; j++) 
						{
							if (deedToDelete.Entities[i][j] != null) 
							{
								deedToDelete.Entities[i][j].MarkedForDelete = true;
							}

							if (deedToDelete.Floor[i][j] != null) 
							{
								deedToDelete.Floor[i][j].MarkedForDelete = true;
							}
						}
					}

					for (int i = 0; i < deedToDelete.Walls.Length; i++) 
					{
						if (deedToDelete.Walls[i] != null) 
						{
							deedToDelete.Walls[i].MarkedForDelete = true;
						}
					}

					CurrentSimulation.Plots.Remove(deedToDelete);
				}

				// Building info survives only while the new base is still a Building or
				// Construction; the later block either creates it or resets animal positions.
				if (!entity.EntityState.Base.Tags.Contains("Building") && !entity.EntityState.Base.Tags.Contains("Construction") && this.BuildingInfos.ContainsKey(entity)) 
				{
					this.BuildingInfos.Remove(entity);
				}

				// The scene the entity stands in: its spawner plot's zone scene, else its
				// destination's scene. If both are null it stays empty, and the Scene and
				// Locations blocks below throw.
				string newScene = string.Empty;
				if (entity.SpawnerPlot != null) 
				{
					newScene = GameData.SpawnZoneLocations[entity.SpawnerPlot.Base.Name].Scene;
				}
				else if (entity.Destination != null) 
				{
					newScene = entity.Destination.Scene;
				}
				
				// Both values are filled by the Scene block and read by the Locations block for
				// the transition location, so the Scene block must run first.
				string transitionFrom = string.Empty;
				string sceneUid = string.Empty;
				if (entity.EntityState.Base.Values.ContainsKey("Scene")) 
				{
					// Add Scene
					if (string.IsNullOrEmpty(newScene)) 
					{
						throw new Exception("Could not find scene for entity with newScene");
					}

					// Builds a fresh interior: destinations copied from the template scene,
					// entities keyed by id.
					EntitySceneInfo info = new EntitySceneInfo 
					{
						Destinations = new List<UnityDestination>(),
						Entities = new Dictionary<long, SocialSimulator.Data.Entity>()
					};
					string templateScene = entity.EntityState.Base.Values["Scene"];
					sceneUid = string.Format("{0}:{1}", templateScene, entity.UId);
					this._atlas.DestinationsBySceneAndName[sceneUid] = new Dictionary<string, UnityDestination>();
					Dictionary<UnityDestination, UnityDestination> oldToNewDestinations = new Dictionary<UnityDestination, UnityDestination>();
					// Each template destination is cloned into the new scene. At most one may be a
					// transition; its exit leads to newScene and to the location named
					// "UId:Transition". With UId 7 and Transition "2" the exit is "7:2", the name
					// the Locations block gives location index 2.
					foreach (KeyValuePair<string, UnityDestination> kvp in this._atlas.DestinationsBySceneAndName[templateScene]) 
					{
						UnityDestination copy = new UnityDestination(kvp.Value);
						oldToNewDestinations[kvp.Value] = copy;
						copy.Scene = sceneUid;
						if (kvp.Value.IsTransition) 
						{
							if (!string.IsNullOrEmpty(transitionFrom)) 
							{
								throw new Exception("More than one transition in template scene");
							}

							copy.TransitionScene = newScene;
							copy.TransitionName = string.Format("{0}:{1}", entity.UId, entity.EntityState.Base.Values["Transition"]);
							transitionFrom = kvp.Value.Name;
						}

						this._atlas.DestinationsBySceneAndName[sceneUid][kvp.Key] = copy;
						info.Destinations.Add(copy);
					}

					// The template's distance graph is copied onto the clones, remapping both
					// ends. Every neighbour of a template destination must itself be in the
					// template scene, or the lookup in oldToNewDestinations throws.
					foreach (KeyValuePair<UnityDestination, UnityDestination> kvp in oldToNewDestinations)
					{
						this._atlas.LocalDistances[kvp.Value] = new Dictionary<UnityDestination, float>();
						foreach (KeyValuePair<UnityDestination, float> kvp2 in this._atlas.LocalDistances[kvp.Key])
						{
							this._atlas.LocalDistances[kvp.Value][oldToNewDestinations[kvp2.Key]] = kvp2.Value;
						}
					}

					this.EntityScenes[entity] = info;
					if (this._entityInfos == null) 
					{
						this._entityInfos = GetComponent<AllSceneEntities>();
					}
					// Each entity authored in the template scene gets a fresh Entity with uid 0.
					// LocationId indexes the template's destinations in dictionary enumeration
					// order and is mapped to its clone; -1 means no destination. The new entity is
					// stored under its authored EntityId.
					for (int i = 0; i < this._entityInfos.Entities.Length; i++) 
					{
						EntityInfo entityInfo = this._entityInfos.Entities[i];
						if (entityInfo.Scene == templateScene)
						{
							SocialSimulator.Data.Entity toCopy = new SocialSimulator.Data.Entity(BaseEntity.BaseEntityById[entityInfo.EntityType], 0L, entityInfo.OwnedByPlayer ? this.PlayerCharacter : null, null, null)
							{
								Destination = entityInfo.LocationId == -1 ? null : oldToNewDestinations[this._atlas.DestinationsBySceneAndName[entityInfo.Scene].ElementAt(entityInfo.LocationId).Value]
							};
							SocialSimulator.Data.Entity copy = toCopy;
							list2.Add(copy);
							if (entityInfo.OwnedByPlayer) 
							{
								this.PlayerCharacter.OwnedEntities.Add(copy);
							}
							
							info.Entities[entityInfo.EntityId] = copy;
						}
					}

					// Each spawner in the template scene whose FirstSpawnId matches a base plot's
					// FirstId yields a new plot owned by this entity.
					for (int i = 0; i < this.SpawnIds.Infos.Length; i++) 
					{
						SpawnerInfo spawnerInfo = this.SpawnIds.Infos[i];
						if (spawnerInfo.Scene == templateScene) 
						{
							foreach (SocialSimulator.Data.BasePlot basePlot in BasePlot.BasePlotsById.Values) 
							{
								if (spawnerInfo.FirstSpawnId == basePlot.FirstId) 
								{
									Plot plot = new Plot(basePlot);
									plot.ParentEntity = entity;
									// Cell uids start at UId times BETWEEN_SCENE and advance once
									// per cell, removed cells included. With DimensionX 3 the cell
									// at z=1, x=2 gets start + 5.
									long uid = entity.UId * EntityIder.BETWEEN_SCENE;
									BaseEntity baseEntity = BaseEntity.BaseEntityById[plot.Base.DefaultEntity];
									plot.Entities = new SocialSimulator.Data.Entity[plot.Base.DimensionZ][];
									plot.Destinations = new UnityDestination[plot.Base.DimensionZ][];
									plot.Floor = new SocialSimulator.Data.Entity[plot.Base.DimensionZ][];
									plot.Walls = new SocialSimulator.Data.Entity[plot.Base.DimensionZ + plot.Base.DimensionX + plot.Base.DimensionZ];
									Dictionary<string, long> cachedNpcStatus = null;
									// Cells of NPC-owned plots have no owner; otherwise the player
									// owns each cell entity.
									SocialSimulator.Data.Character character = plot.Base.NPCOwner ? null : this.PlayerCharacter;  
									for (int i2 = 0; i2 < plot.Base.DimensionZ; i2++) 
									{
										plot.Destinations[i2] = new UnityDestination[plot.Base.DimensionX];
										plot.Entities[i2] = new SocialSimulator.Data.Entity[plot.Base.DimensionX];
										plot.Floor[i2] = new SocialSimulator.Data.Entity[plot.Base.DimensionX];
										for (int j2 = 0; j2 < plot.Base.DimensionX; j2++) 
										{
											// RemovedCoordinates holds (x, z) pairs; listed cells
											// stay null but still use up a uid.
											if (!basePlot.RemovedCoordinates.Contains(new Tuple<int, int>(j2, i2))) 
											{
												SocialSimulator.Data.Entity entity2 = new SocialSimulator.Data.Entity(baseEntity, uid, character, plot, null) 
												{
													NeedsLocation = true,
													SpawnArea = plot.Base.Name,
													SpawnerId = plot.Base.Id,
													SpawnerPlot = plot
												};
												if (character != null) 
												{
													character.OwnedEntities.Add(entity2);
												}

												// The status overlay is built once, from the first
												// cell entity's status with the plot's DefaultStatus
												// written over it, and reused for later cells. If
												// DefaultStatus is empty, no status is set.
												if (plot.Base.DefaultStatus.Count > 0 && cachedNpcStatus == null)
												{
													cachedNpcStatus = entity2.EntityState.Status.ToDictionary(kvp => kvp.Key, kvp => kvp.Value);
													foreach (KeyValuePair<string, long> kvp in plot.Base.DefaultStatus)
													{
														cachedNpcStatus[kvp.Key] = kvp.Value;
													}

													entity2.SetStatus(cachedNpcStatus);
												}
												else if (cachedNpcStatus != null) 
												{
													entity2.SetStatus(cachedNpcStatus);
												}

												plot.Entities[i2][j2] = entity2;
												// Each cell destination is centred in its cell. With
												// PlotOffset 2, the cell at z=0, x=1 sits at spawner
												// position + (3, 0, 1).
												UnityDestination destination = new UnityDestination 
												{
													Allowances = FLAGGED_LOCATION_ALLOWANCES.NONE,
													AlternateIdles = new AlternateIdle[0],
													Animations = new DestinationAnimations[0],
													Facing = Facing.EITHER,
													IdleAnimation = -1,
													IdleItemGroup = ItemGroup.NONE,
													IdleItemGroup2 = ItemGroup.NONE,
													IdleItemId = -1,
													IdleItemId2 = -1,
													IdleMaxTime = 0f,
													IdleMinTime = 0f,
													IdleTypeOverride = -1,
													IsTransition = false,
													Name = string.Format("EntityPlot{0}:{1},{2}", entity.UId, i2, j2),
													OffGrid = false,
													Position = spawnerInfo.Position + new Vector3((j2 + 0.5f) * Instance.PlotOffset, 0f, (i2 + 0.5f) * Instance.PlotOffset),
													Scene = sceneUid,
													Tags = null,
													TransitionScene = string.Empty,
													OnPlot = true
												};
												plot.Destinations[i2][j2] = destination;
												entity2.Destination = plot.Destinations[i2][j2];
												info.Entities[entity2.UId] = entity2;
												list2.Add(entity2);
											}

											uid++;
										}
									}

									// Plots are added at once; only Entities is being enumerated,
									// and the new cell entities wait in list2.
									CurrentSimulation.Plots.Add(plot);
								}
							}
						}
					}


					// Saved chest slots go into the first Chest of the new interior only. Each one
					// goes to the lowest slot index not already present.
					if (moveChestItems != null) 
					{
						if (moveChestItems.Count > 0) 
						{
							foreach (KeyValuePair<long, SocialSimulator.Data.Entity> kvp in info.Entities) 
							{
								if (kvp.Value.EntityState.Base.Tags.Contains("Chest")) 
								{
									int index = 0;
									foreach (List<Tuple<StaticItem, int>> moveChestItem in moveChestItems) 
									{
										while (kvp.Value.EntityState.Inventory.ContainsKey(index)) 
										{
											index++;
										}

										kvp.Value.UpdateInventory(index, moveChestItem);
									}

									break;
								}
							}
						}
					}
				}

				// Creates Locations destinations named "UId:i" in newScene and links each one into
				// newScene's distance graph and name index.
				if (entity.EntityState.Base.Values.ContainsKey("Locations"))
				{
					// Add locations
					if (string.IsNullOrEmpty(newScene)) 
					{
						throw new Exception("Could not find scene for entity with locations");
					}
					
					// A spawner is looked up only for plot-spawned entities, and positions are set
					// only when one matches by name.
					SpawnerInfo spawnerInfo = null;
					if (entity.SpawnerPlot != null) 
					{
						if (spawnIds == null) 
						{
							spawnIds = GetComponent<SpawnIds>();
						}

						for (int i = 0; i < spawnIds.Infos.Length; i++) 
						{
							if (entity.SpawnerPlot.Base.Name == spawnIds.Infos[i].Name) 
							{
								spawnerInfo = spawnIds.Infos[i];
								break;
							}
						}
					}
					int numLocations = int.Parse(entity.EntityState.Base.Values["Locations"]);
					List<UnityDestination> newLocations = new List<UnityDestination>();
					this.EntityDestinations[entity] = newLocations;
					long transitionLocationIndex = entity.EntityState.Base.Values.ContainsKey("Transition") ? long.Parse(entity.EntityState.Base.Values["Transition"]) : -1;
					for (int i = 0; i < numLocations; i++) 
					{
						string name = string.Format("{0}:{1}", entity.UId, i);
						UnityDestination destination = new UnityDestination 
						{
							Name = name,
							Scene = newScene
						};
						if (spawnerInfo != null) 
						{
							Dim2 dim = entity.SpawnerPlot.GetDimensionFromId(entity.UId);
							// Subtracting Vector3.back adds +z. Plot cell (x 2, z 1) with
							// PlotOffset 2 gives spawner + (4, 0, 2), the cell corner and not its
							// centre. All locations of one entity share this position.
							Vector3 position = spawnerInfo.Position + dim.x * this.PlotOffset * Vector3.right - dim.z * this.PlotOffset * Vector3.back;
							destination.Position = position;
						}
						// The transition location is the interior's entrance and needs the
						// interior data from the Scene block.
						if (i == transitionLocationIndex)
						{
							if (string.IsNullOrEmpty(sceneUid) || string.IsNullOrEmpty(transitionFrom)) 
							{
								throw new Exception("Transition locations does not have entity scene target info");
							}

							destination.IsTransition = true;
							destination.TransitionScene = sceneUid;
							destination.TransitionName = transitionFrom;
						}

						newLocations.Add(destination);
						this._atlas.LocalDistances[destination] = new Dictionary<UnityDestination, float>();
						// Links the new location to every destination already in newScene,
						// including earlier locations of this entity. The real distance is used
						// when the entity has a spawner and the other destination's position is
						// non-zero; otherwise the distance is 0. The self check matters only in
						// the 0 branch, since the location is not yet in the index.
						foreach (KeyValuePair<string, UnityDestination> kvp in this._atlas.DestinationsBySceneAndName[newScene])
						{
							if (spawnerInfo != null && kvp.Value.Position != Vector3.zero) 
							{
								float distance = Vector3.Distance(kvp.Value.Position, destination.Position);
								this._atlas.LocalDistances[destination][kvp.Value] = distance;
								this._atlas.LocalDistances[kvp.Value][destination] = distance;
							}
							else if (destination != kvp.Value) 
							{
								this._atlas.LocalDistances[destination][kvp.Value] = 0f;
								this._atlas.LocalDistances[kvp.Value][destination] = 0f;
							}
						}

						this._atlas.DestinationsBySceneAndName[newScene][name] = destination;
					}
				}

				// House entities are queued; a MaxPeople value that fails to parse sets MaxPeople
				// to 0.
				if (entity.EntityState.Base.Values.ContainsKey("HouseScene")) 
				{
					list3.Add(entity);
					if (entity.EntityState.Base.Values.ContainsKey("MaxPeople")) 
					{
						int.TryParse(entity.EntityState.Base.Values["MaxPeople"], out this.PlayerHouse.MaxPeople);
					}
				}

				// A first-time building gets a name from DefaultBuildingName, else the base item's
				// DisplayName value or GetDisplayName, else the base's Name. An existing building
				// instead has its animal positions reset.
				if (entity.EntityState.Base.Tags.Contains("Building") || entity.EntityState.Base.Tags.Contains("Construction")) 
				{
					if (!this.BuildingInfos.ContainsKey(entity)) 
					{
						string baseItemName = string.Empty;
						long baseItemId = entity.EntityState.Base.Values.ContainsKey("BaseItemId") ? long.Parse(entity.EntityState.Base.Values["BaseItemId"]) : -1;
						if (baseItemId != -1 && BaseItem.AllItemsById.ContainsKey(baseItemId)) 
						{
							baseItemName = BaseItem.AllItemsById[baseItemId].Values.ContainsKey("DisplayName") ? BaseItem.AllItemsById[baseItemId].Values["DisplayName"] : BaseItem.AllItemsById[baseItemId].GetDisplayName();
						}

						string name = entity.EntityState.Base.Values.ContainsKey("DefaultBuildingName") ? entity.EntityState.Base.Values["DefaultBuildingName"] : string.IsNullOrWhiteSpace(baseItemName) ? entity.EntityState.Base.Name : baseItemName;
						BuildingInfo buildingInfo = new BuildingInfo 
						{
							Name = name,
							StringTable = StringTableId.ITEM_STRINGS,
							IsStringId = true
						};
						this.BuildingInfos[entity] = buildingInfo;
					}
					else
					{
						ResetAnimalPositions(entity);
					}
				}

				// Marks the entity as built for this base, so the rebuild runs again only when the
				// base changes.
				entity.InitializedAs = entity.EntityState.Base.Id;
			}
		}

		if (list != null) 
		{
			foreach (SocialSimulator.Data.Entity entity in list) 
			{
				CurrentSimulation.RemoveEntity(entity);
			}
		}

		// New interior and plot entities join the simulation only now, after enumeration.
		for (int i = 0; i < list2.Count; i++) 
		{
			CurrentSimulation.AddEntity(list2[i], false, 0L, false);
		}

		// A house whose HouseScene differs from the current one is an upgrade; an equal scene does
		// nothing.
		foreach (SocialSimulator.Data.Entity house in list3) 
		{
			string toScene = house.EntityState.Base.Values["HouseScene"];
			if (HouseScene != toScene) 
			{
				// house upgrade
				ClaimAchievement(Achievement.ACH_UPGRADE_HOUSE);
				// Reaching this particular target scene also claims the completion achievement.
				if (toScene == "Section_02_Interior_Farmhouse_Stage03_MainFloor") 
				{
					ClaimAchievement(Achievement.ACH_COMPLETE_HOUSE);
				}
				// Old house scenes are the current HouseScene plus every HouseSceneExtra value of
				// the first base that uses it.
				List<string> houseScenes = new List<string>();
				houseScenes.Add(HouseScene);
				foreach (KeyValuePair<long, BaseEntity> kvp in BaseEntity.BaseEntityById) 
				{
					if (kvp.Value.Values.ContainsKey("HouseScene") && kvp.Value.Values["HouseScene"] == HouseScene) 
					{
						foreach (KeyValuePair<string, string> kvp2 in kvp.Value.Values) 
						{
							if (kvp2.Key.StartsWith("HouseSceneExtra")) 
							{
								houseScenes.Add(kvp2.Value);
							}
						}
						break;
					}
				}
				
				// A player inside any old house scene is sent to a fixed scene before the scenes
				// change.
				if (houseScenes.Contains(this._currentScene)) 
				{
					this.LoadScene("Section_02_Interior_Farmhouse");
				}

				if (spawnIds == null) 
				{
					spawnIds = GetComponent<SpawnIds>();
				}

				// Old plots are those whose base name matches a spawner placed in any old house
				// scene.
				List<SocialSimulator.Data.Plot> oldPlots = new List<Plot>();
				for (int i = 0; i < spawnIds.Infos.Length; i++) 
				{
					if (houseScenes.Contains(spawnIds.Infos[i].Scene)) 
					{
						for (int j = 0; j < CurrentSimulation.Plots.Count; j++) 
						{
							if (CurrentSimulation.Plots[j].Base.Name == spawnIds.Infos[i].Name) 
							{
								oldPlots.Add(CurrentSimulation.Plots[j]);
							}
						}
					}
				}

				if (oldPlots.Count > 0) 
				{
					// The target is the first plot matching a spawner in the new scene; with none,
					// nothing is moved.
					Plot toPlot = null;
					for (int i = 0; i < spawnIds.Infos.Length; i++) 
					{
						if (spawnIds.Infos[i].Scene == toScene) 
						{
							for (int j = 0; j < CurrentSimulation.Plots.Count; j++) 
							{
								if (CurrentSimulation.Plots[j].Base.Name == spawnIds.Infos[i].Name) 
								{
									toPlot = CurrentSimulation.Plots[j];
									break;
								}
							}
						}

						if (toPlot != null) 
						{
							break;
						}
					}

					if (toPlot != null) 
					{
						// Contents of each old plot are collected: non-default cell entities,
						// floors and walls. The Contains checks keep an entity that fills several
						// cells only once.
						for (int m = 0; m < oldPlots.Count; m++) 
						{
							Plot oldPlot = oldPlots[m];
							List<SocialSimulator.Data.Entity> toPlace = new List<SocialSimulator.Data.Entity>();
							List<SocialSimulator.Data.Entity> floorToPlace = new List<SocialSimulator.Data.Entity>();
							List<SocialSimulator.Data.Entity> wallsToPlace = new List<SocialSimulator.Data.Entity>();
							for (int i = 0; i < oldPlot.Entities.Length; i++) 
							{
								if (oldPlot.Entities[i] != null) 
								{
									for (int j = 0; j < oldPlot.Entities[i].Length; j++) 
									{
										if (oldPlot.Entities[i][j] != null && oldPlot.Entities[i][j].EntityState.Base.Id != oldPlot.Base.DefaultEntity && !toPlace.Contains(oldPlot.Entities[i][j])) 
										{
											toPlace.Add(oldPlot.Entities[i][j]);
										}
										if (oldPlot.Floor[i][j] != null && !floorToPlace.Contains(oldPlot.Floor[i][j])) 
										{
											floorToPlace.Add(oldPlot.Floor[i][j]);
										}
									}
								}
							}
							if (oldPlot.Walls != null) 
							{
								for (int i = 0; i < oldPlot.Walls.Length; i++) 
								{
									if (oldPlot.Walls[i] != null && !wallsToPlace.Contains(oldPlot.Walls[i]))
									{
										wallsToPlace.Add(oldPlot.Walls[i]);
									}
								}
							}

							List<SocialSimulator.Data.Entity> placed = new List<SocialSimulator.Data.Entity>();
							// First pass: each entity tries the same coordinates on the new plot.
							// On success the created entity takes over the old EntityState, the
							// simulation is told which state it replaced, and the old entity
							// leaves the old plot.
							foreach (SocialSimulator.Data.Entity entity in toPlace) 
							{
								Dim2 dim = oldPlot.GetDimensionFromId(entity.UId);
								SocialSimulator.Data.Entity createdEntity = PlaceIfPlaceable(entity.EntityState.Base, toPlot, dim.x, dim.z, 0);
								if (createdEntity != null) 
								{
									SocialSimulator.Data.EntityState oldCreatedState = createdEntity.EntityState;
									createdEntity.EntityState = entity.EntityState;
									CurrentSimulation.SetSingleEntityState(oldCreatedState, createdEntity);
									RemoveEntity(oldPlot, entity);
									placed.Add(entity);
								}
							}

							foreach (SocialSimulator.Data.Entity entity in placed) 
							{
								toPlace.Remove(entity);
							}

							List<SocialSimulator.Data.Entity> floorPlaced = new List<SocialSimulator.Data.Entity>();
							foreach (SocialSimulator.Data.Entity entity in floorToPlace) 
							{
								// Floors use the floor lookup for their coordinates.
								Dim2 dim = oldPlot.GetDimensionFromIdFloor(entity.UId);
								SocialSimulator.Data.Entity createdEntity = PlaceIfPlaceable(entity.EntityState.Base, toPlot, dim.x, dim.z, 0);
								if (createdEntity != null) 
								{
									SocialSimulator.Data.EntityState oldCreatedState = createdEntity.EntityState;
									createdEntity.EntityState = entity.EntityState;
									CurrentSimulation.SetSingleEntityState(oldCreatedState, createdEntity);
									RemoveEntity(oldPlot, entity);
									floorPlaced.Add(entity);
								}
							}

							foreach (SocialSimulator.Data.Entity entity in floorPlaced) 
							{
								floorToPlace.Remove(entity);
							}

							// Second pass: unplaced entities and floors try every non-null cell of
							// the new plot in row order, with any saved Rotation, stopping at the
							// first success.
							toPlace.AddRange(floorToPlace);

							foreach (SocialSimulator.Data.Entity entity in toPlace) 
							{
								SocialSimulator.Data.Entity createdEntity = null;
								for (int i = 0; i < toPlot.Entities.Length; i++) 
								{
									if (toPlot.Entities[i] != null) 
									{
										for (int j = 0; j < toPlot.Entities[i].Length; j++) 
										{
											if (toPlot.Entities[i][j] != null) 
											{
												createdEntity = PlaceIfPlaceable(entity.EntityState.Base, toPlot, j, i, entity.EntityState.Status.ContainsKey("Rotation") ? (int)entity.EntityState.Status["Rotation"] : 0);
												if (createdEntity != null) 
												{
													SocialSimulator.Data.EntityState oldCreatedState = createdEntity.EntityState;
													createdEntity.EntityState = entity.EntityState;
													CurrentSimulation.SetSingleEntityState(oldCreatedState, createdEntity);
													RemoveEntity(oldPlot, entity);
													placed.Add(entity);
													break;
												}
											}
										}

										if (createdEntity != null) 
										{
											break;
										}
									}
								}
							}

							foreach (SocialSimulator.Data.Entity entity in placed) 
							{
								toPlace.Remove(entity);
							}

							// Walls are never placed. They join the leftovers, and only leftovers
							// tagged Removable are refunded and removed; others stay on the old
							// plot.
							toPlace.AddRange(wallsToPlace);

							foreach (SocialSimulator.Data.Entity entity in toPlace) 
							{
								SocialSimulator.Data.BaseEntity baseEntity = entity.EntityState.Base;
								if (baseEntity.Tags.Contains("Removable"))
								{
									// The refund is the entity's own item, its inventory and every
									// Surface status holding a known item id. With no chest, or
									// when the entity is the chest, each becomes a drop in the new
									// scene at its first destination's position; otherwise it goes
									// into the chest.
									SocialSimulator.Data.Entity chest = FindChest();
									SocialSimulator.Data.StaticItem staticItem = new SocialSimulator.Data.StaticItem(BaseItem.AllItemsById[long.Parse(baseEntity.Values["BaseItemId"])]);
									if (chest == null || entity == chest) 
									{
										this._itemDrops.Add(new ItemDropInfo 
										{
											DayCreated = CurrentSimulation.CurrentTime.GetTotalDay(),
											Items = new List<Tuple<StaticItem, int>> 
											{
												new Tuple<StaticItem, int>(staticItem, 1),
											},
											Location = Instance._atlas.DestinationsBySceneAndName[toScene].First().Value.Position,
											Scene = toScene
										});
										if (entity.EntityState.Inventory != null) 
										{
											foreach (KeyValuePair<int, IReadOnlyList<Tuple<SocialSimulator.Data.StaticItem, int>>> kvp in entity.EntityState.Inventory) 
											{
												foreach (Tuple<SocialSimulator.Data.StaticItem, int> item in kvp.Value) 
												{
													this._itemDrops.Add(new ItemDropInfo 
													{
														DayCreated = CurrentSimulation.CurrentTime.GetTotalDay(),
														Items = new List<Tuple<StaticItem, int>> 
														{
															new Tuple<StaticItem, int>(item.Item1, item.Item2),
														},
														Location = Instance._atlas.DestinationsBySceneAndName[toScene].First().Value.Position,
														Scene = toScene
													});
												}
											}
										}

										if (entity.EntityState.Status != null) 
										{
											foreach (KeyValuePair<string, long> kvp in entity.EntityState.Status) 
											{
												if (kvp.Key.StartsWith("Surface") && BaseItem.AllItemsById.ContainsKey(kvp.Value))
												{
													this._itemDrops.Add(new ItemDropInfo 
													{
														DayCreated = CurrentSimulation.CurrentTime.GetTotalDay(),
														Items = new List<Tuple<StaticItem, int>> 
														{
															new Tuple<StaticItem, int>(new SocialSimulator.Data.StaticItem(BaseItem.AllItemsById[kvp.Value]), 1),
														},
														Location = Instance._atlas.DestinationsBySceneAndName[toScene].First().Value.Position,
														Scene = toScene
													});
												}
											}
										}
									}
									else 
									{
										AddToChest(chest, staticItem, 1);
										if (entity.EntityState.Inventory != null) 
										{
											foreach (KeyValuePair<int, IReadOnlyList<Tuple<SocialSimulator.Data.StaticItem, int>>> kvp in entity.EntityState.Inventory) 
											{
												foreach (Tuple<SocialSimulator.Data.StaticItem, int> item in kvp.Value) 
												{
													AddToChest(chest, item.Item1, item.Item2);
												}
											}
										}

										if (entity.EntityState.Status != null) 
										{
											foreach (KeyValuePair<string, long> kvp in entity.EntityState.Status) 
											{
												if (kvp.Key.StartsWith("Surface") && BaseItem.AllItemsById.ContainsKey(kvp.Value))
												{
													AddToChest(chest, new SocialSimulator.Data.StaticItem(BaseItem.AllItemsById[kvp.Value]), 1);
												}
											}
										}
									}
									
									RemoveEntity(oldPlot, entity);
								} 
							}
						}
					}
				}

				// For this target scene, the inventory of the first entity with base id 29 is
				// moved slot by slot onto the first entity with base id 30.
				if (toScene == "Section_02_Interior_Farmhouse_Stage03_MainFloor") 
				{
					// chores do not move with house upgrades, swap them allll
					SocialSimulator.Data.Entity provisionJobsBoard = CurrentSimulation.Entities.FirstOrDefault(e => e.EntityState.Base.Id == 29);
					SocialSimulator.Data.Entity unlockProvjob = CurrentSimulation.Entities.FirstOrDefault(e => e.EntityState.Base.Id == 30);
					SocialSimulator.Data.EntityState cachedProvisionJobsBoardState = provisionJobsBoard.EntityState;
					SocialSimulator.Data.EntityState cachedUnlockProvjobState = unlockProvjob.EntityState;
					foreach (KeyValuePair<int, IReadOnlyList<Tuple<SocialSimulator.Data.StaticItem, int>>> kvp in provisionJobsBoard.EntityState.Inventory) 
					{
						provisionJobsBoard.UpdateInventory(kvp.Key, (List<Tuple<StaticItem, int>>)null);
						unlockProvjob.UpdateInventory(kvp.Key, kvp.Value.ToList());
					}

					// States were cached before the changes and passed as the replaced states.
					CurrentSimulation.SetSingleEntityState(cachedProvisionJobsBoardState, provisionJobsBoard);
					CurrentSimulation.SetSingleEntityState(cachedUnlockProvjobState, unlockProvjob);
				}

				if (this._entityInfos == null) 
				{
					this._entityInfos = GetComponent<AllSceneEntities>();
				}

				// swap first beds of old scene to the first bed in the new scene
				List<SocialSimulator.Data.Entity> oldBeds = CurrentSimulation.Entities.Where(e => e.EntityState.Base.Id == 20 && this._entityInfos.Entities.Any(info => e.UId == info.EntityId && info.Scene == HouseScene)).ToList();
				List<SocialSimulator.Data.Entity> newBeds = CurrentSimulation.Entities.Where(e => e.EntityState.Base.Id == 20 && this._entityInfos.Entities.Any(info => e.UId == info.EntityId && info.Scene == toScene)).ToList();
				for (int i = 0; i < oldBeds.Count && i < newBeds.Count; i++) 
				{
					SocialSimulator.Data.EntityState oldState = oldBeds[i].EntityState;
					SocialSimulator.Data.EntityState newState = newBeds[i].EntityState;

					newBeds[i].EntityState = oldState;
					oldBeds[i].EntityState = newState;

					this.CurrentSimulation.SetSingleEntityState(oldState, oldBeds[i]);
					this.CurrentSimulation.SetSingleEntityState(newState, newBeds[i]);
				}

				// The new scene's first destination, in dictionary order, becomes the bed, food
				// and chore location.
				UnityDestination newBedLocation = this._atlas.DestinationsBySceneAndName[toScene].First().Value;

				this.PlayerHouse.BedScene = toScene;
				this.PlayerHouse.BedLocation = newBedLocation.Name;
				this.PlayerHouse.FoodScene = toScene;
				this.PlayerHouse.FoodLocation = newBedLocation.Name;

				// Chore slots shrink to a copy of the first, so at least one slot must exist.
				ChoreSlot cachedFirstSlot = this.PlayerHouse.ChoreSlots[0].Copy();
    			this.PlayerHouse.ChoreSlots = new ChoreSlot[1];
				this.PlayerHouse.ChoreSlots[0] = cachedFirstSlot;

				this.PlayerHouse.ChoreSlots[0].Scene = toScene;
				this.PlayerHouse.ChoreSlots[0].Location = newBedLocation.Name;

				// Only characters in the exact old HouseScene are moved, not those in its extra
				// scenes.
				foreach (SocialSimulator.Data.Character character in this.CurrentSimulation.AllCharacters) 
				{
					if (character.Location != null && character.Location.Scene == HouseScene) 
					{
						character.Location.Scene = toScene;
						character.Location.First = newBedLocation;
					}
				}

				// Updated only after the bed and character steps, which match against the old
				// value.
				this.HouseScene = toScene;

				// The transition is set up again and animals are reset for the new scene.
				this.SetUpHouseTransition();
				ResetAnimalPositions(house);

				SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.HOUSE_UPGRADE);
			}
		}
	}
}
