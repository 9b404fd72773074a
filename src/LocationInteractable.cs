/*
 * Copies a built entity's placed locations into the shared destination list the simulation keeps
 * for that entity, once the entity is initialized. Update finds the InteractableData above this
 * object and checks the prefab's location count against the entity's "Locations" value. It snaps
 * each location to the NavMesh, copies its settings and position into the destination with the
 * same index, and stores path distances to every destination of the current scene in the atlas's
 * LocalDistances. If the game was just loaded at one of these destinations, it also moves the
 * player there.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.AI;

using SocialSimulator.Data;
using SocialSimulator;
using Newtonsoft.Json;
using UnityEngine.Serialization;
using System.IO.Compression;

public class LocationInteractable : MonoBehaviour
{
    /// <summary>
    /// Looked up again on each Update until found, so a parent InteractableData that appears later
    /// is still picked up.
    /// </summary>
    InteractableData EntityData;
    public LocationData[] Locations;

    /// <summary>
    /// Set only after every location is handled; if the base values lack "Locations" or an
    /// exception is thrown partway, it stays false and a later Update repeats the work.
    /// </summary>
    bool _initialized;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    public void Update()
    {
        if (EntityData == null)
            EntityData = GetComponentInParent<InteractableData>();

        if (EntityData != null && EntityData.Entity != null && !_initialized)
        {
            // Until the entity reports it was initialized as its base type, everything below is
            // skipped on every frame.
            if (EntityData.Entity.InitializedAs == EntityData.Entity.EntityState.Base.Id)
            {
                if (EntityData.Entity.EntityState.Base.Values.ContainsKey("Locations"))
                {
                    if (Locations.Length != int.Parse(EntityData.Entity.EntityState.Base.Values["Locations"]))
                    {
                        throw new Exception("Number of locations on construction prefab did not match entity's values");
                    }
                    if (!GameData.Instance.EntityDestinations.ContainsKey((EntityData.Entity)))
                    {
                        throw new Exception("Could not find created entity destinations");
                    }
                    var destinations = GameData.Instance.EntityDestinations[EntityData.Entity];
                    for (int i = 0; i < Locations.Length; i++)
                    {
                        // A location must lie within 5 units of the NavMesh; the snapped point,
                        // not the transform, becomes the destination position.
                        if (NavMesh.SamplePosition(Locations[i].transform.position, out var hit, 5, NavMesh.AllAreas))
                        {
                            // The player is moved only within half a second of loading into this
                            // destination, so later frames never teleport them.
                            if (GameData.Instance.LoadedLocation == destinations[i].Name && Time.unscaledTime - GameData.Instance.TimeSinceLoaded < 0.5f)
                            {
                                var player = GameObject.Find("Player");
                                var agent = player.GetComponent<NavMeshAgent>();

                                // The NavMeshAgent is off while the transform moves, then turned
                                // back on and stopped so it does not follow an earlier path.
                                agent.enabled = false;
                                player.transform.position = hit.position;
                                agent.enabled = true;
                                agent.isStopped = true;

                                // An enabled CameraMagnet gets Start and Update(true) run at once
                                // so it works from the player's new position.
                                var magnet = FindObjectOfType<CameraMagnet>();
                                if (magnet.enabled)
                                {
                                    magnet.Start();
                                    magnet.Update(true);
                                }
                            }

                            var position = hit.position;

                            destinations[i].Tags = Locations[i].Tags;
                            destinations[i].AlternateIdles = Locations[i].AlternateIdles;
                            destinations[i].Facing = Locations[i].Facing;
                            destinations[i].Animations = Locations[i].Animations;
                            destinations[i].IdleAnimation = Locations[i].IdleAnimation;
                            destinations[i].IdleItemGroup = Locations[i].IdleItemGroup;
                            destinations[i].IdleItemGroup2 = Locations[i].IdleItemGroup2;
                            destinations[i].IdleItemId = Locations[i].IdleItemId;
                            destinations[i].IdleItemId2 = Locations[i].IdleItemId2;
                            destinations[i].IdleMaxTime = Locations[i].IdleMaxTime;
                            destinations[i].IdleMinTime = Locations[i].IdleMinTime;
                            destinations[i].IdleTypeOverride = Locations[i].IdleTypeOverride;
                            destinations[i].OffGrid = Locations[i].OffMesh;
                            destinations[i].Position = position;
                            destinations[i].Allowances = Locations[i].Allowances;

                            // A location with a DestinationTransition leaves the destination's
                            // existing IsTransition untouched; only plain locations are set to
                            // false.
                            if (!Locations[i].GetComponent<DestinationTransition>())
                            {
                                destinations[i].IsTransition = false;
                            }

                            var path = new NavMeshPath();
                            foreach (var kp in GameData.Instance._atlas.DestinationsBySceneAndName[GameData.Instance._atlas.CurrentScene])
                            {
                                // Reference comparison skips the destination itself, so no self
                                // distance is stored.
                                if (kp.Value == destinations[i])
                                    continue;

                                var filter = new NavMeshQueryFilter();
                                // An areaMask of -1 sets every bit, so all NavMesh areas are
                                // allowed.
                                filter.areaMask = -1;
                                filter.agentTypeID = 0;
                                if (NavMesh.CalculatePath(kp.Value.Position, position, filter, path))
                                {

                                    var pos = kp.Value.Position;
                                    float total = 0;
                                    // Length is the sum of straight segments from the other
                                    // destination through each corner to this position; corners
                                    // (0,0,0), (3,0,0), (3,4,0) from (0,0,0) to (3,4,0) give 0 + 3
                                    // + 4 + 0 = 7.
                                    foreach (var corn in path.corners)
                                    {
                                        total += Vector3.Distance(pos, corn);
                                        pos = corn;
                                    }
                                    total += Vector3.Distance(pos, position);

                                    // The distance is stored in both directions, creating each
                                    // inner dictionary on first use, so a lookup from either end
                                    // finds it.
                                    if (!GameData.Instance._atlas.LocalDistances.ContainsKey(destinations[i]))
                                        GameData.Instance._atlas.LocalDistances[destinations[i]] = new Dictionary<UnityDestination, float>();
                                    GameData.Instance._atlas.LocalDistances[destinations[i]][kp.Value] = total;
                                    if (!GameData.Instance._atlas.LocalDistances.ContainsKey(kp.Value))
                                        GameData.Instance._atlas.LocalDistances[kp.Value] = new Dictionary<UnityDestination, float>();
                                    GameData.Instance._atlas.LocalDistances[kp.Value][destinations[i]] = total;
                                }
                                else
                                {
                                    // An unreachable pair is only logged and gets no distance
                                    // entry.
                                    Debug.Log("Could not find path between " + kp.Key + " and " + name);
                                }
                            }

                        }
                        else
                        {
                            // Destinations before index i have already been updated when this is
                            // thrown.
                            throw new Exception("Could not sample positions for construction prefab location");
                        }
                    }


                    _initialized = true;
                }
            }
        }
    }
}
