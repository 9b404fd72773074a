/*
 * Registers this scene's placed locations as destinations of the current scene in the shared atlas
 * and keeps their positions and distances current. On the first frame where GameData and the
 * atlas's current scene are ready, each LocationData is matched by GameObject name to an existing
 * destination or turned into a new one. Each one is snapped to the NavMesh. A new or moved
 * destination gets path distances to every other destination, stored in both directions in
 * LocalDistances.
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

public class LocationUpdater : MonoBehaviour
{
    public LocationData[] Locations;

    bool _initialized;

    // Update is called once per frame
    void Update()
    {
        if(!_initialized && GameData.Instance && GameData.Instance._atlas != null && !string.IsNullOrWhiteSpace(GameData.Instance._atlas.CurrentScene)) {
            // Set before the loop, so a location that fails to sample throws once and the
            // remaining locations are never processed by this component.
            _initialized = true;
            for(int i = 0;i<Locations.Length; i++) {
                UnityDestination d;
                // An existing destination keeps its stored tags, idles and other settings; only
                // its position can change below.
                if(GameData.Instance._atlas.DestinationsBySceneAndName[GameData.Instance._atlas.CurrentScene].ContainsKey(Locations[i].name)) {
                    d = GameData.Instance._atlas.DestinationsBySceneAndName[GameData.Instance._atlas.CurrentScene][Locations[i].name];
                } else {
                    // A new destination starts at Vector3.zero and gets its real position once
                    // sampling succeeds.
                    d = new UnityDestination() {
                        Tags = Locations[i].Tags,
                        AlternateIdles = Locations[i].AlternateIdles,
                        Facing = Locations[i].Facing,
                        Animations = Locations[i].Animations,
                        IdleAnimation = Locations[i].IdleAnimation,
                        IdleItemGroup = Locations[i].IdleItemGroup,
                        IdleItemGroup2 = Locations[i].IdleItemGroup2,
                        IdleItemId = Locations[i].IdleItemId,
                        IdleItemId2 = Locations[i].IdleItemId2,
                        IdleMaxTime = Locations[i].IdleMaxTime,
                        IdleMinTime = Locations[i].IdleMinTime,
                        IdleTypeOverride = Locations[i].IdleTypeOverride,
                        OffGrid = Locations[i].OffMesh,
                        Position = Vector3.zero,
                        Allowances = Locations[i].Allowances
                    };

                    // Transition data comes from a DestinationTransition on the same object, which
                    // names the target scene and destination.
                    var transition = Locations[i].GetComponent<DestinationTransition>();

                    if(transition) {
                        d.IsTransition = true;
                        d.TransitionScene = transition.Scene;
                        d.TransitionName = transition.DestinationName;
                    } else {
                        d.IsTransition = false;
                    }
                }
                
                
                // Sampling allows up to 5 units between the placed transform and the NavMesh.
                if(NavMesh.SamplePosition(Locations[i].transform.position, out var hit, 5, NavMesh.AllAreas)) {
                    // 0.01 squared distance is 0.1 units; smaller moves of a known spot skip the costly path
                    // recalculation.
                    if((d.Position - hit.position).sqrMagnitude > 0.01f || !GameData.Instance._atlas.DestinationsBySceneAndName[GameData.Instance._atlas.CurrentScene].ContainsKey(Locations[i].name)) {
                        d.Position = hit.position;

                        var path = new NavMeshPath();
                        foreach(var kp in GameData.Instance._atlas.DestinationsBySceneAndName[GameData.Instance._atlas.CurrentScene]) {
                            // Only an existing destination can match here, since a new one is not
                            // yet in the scene dictionary.
                            if(kp.Value == d)
                                continue;
                            var filter = new NavMeshQueryFilter();
                            filter.areaMask = -1;
                            filter.agentTypeID = 0;
                            if(NavMesh.CalculatePath(kp.Value.Position, hit.position, filter, path)) {
                                var pos = kp.Value.Position;
                                float total = 0;
                                // Path length sums straight segments from the other destination
                                // through each corner to the sampled point.
                                foreach(var corn in path.corners) {
                                    total += Vector3.Distance(pos, corn);
                                    pos = corn;
                                }
                                total += Vector3.Distance(pos, hit.position);

                                // Both directions are stored, so a lookup keyed by either
                                // destination finds the distance.
                                if(!GameData.Instance._atlas.LocalDistances.ContainsKey(d))
                                    GameData.Instance._atlas.LocalDistances[d] = new Dictionary<UnityDestination, float>();
                                GameData.Instance._atlas.LocalDistances[d][kp.Value] = total;
                                if(!GameData.Instance._atlas.LocalDistances.ContainsKey(kp.Value))
                                    GameData.Instance._atlas.LocalDistances[kp.Value] = new Dictionary<UnityDestination, float>();
                                GameData.Instance._atlas.LocalDistances[kp.Value][d] = total;

                            } else {
                                Debug.Log("Could not find path between " + kp.Key + " and " + name);
                            }
                        }

                        // The new destination is added only after the loop, because .NET throws if
                        // a dictionary changes while it is being enumerated.
                        if(!GameData.Instance._atlas.DestinationsBySceneAndName[GameData.Instance._atlas.CurrentScene].ContainsKey(Locations[i].name))
                            GameData.Instance._atlas.DestinationsBySceneAndName[GameData.Instance._atlas.CurrentScene][Locations[i].name] = d;
                    }
                    

                } else {
                    throw new Exception("Could not sample position to update");
                }
            }
        }
    }
}
