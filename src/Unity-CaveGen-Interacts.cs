/*
 * Shows a construction entity in stages and keeps its destinations in step with the visible stage.
 * BuildInteractable reads the entity's starting "DaysToMake" once and works out the elapsed build
 * days from the current status. It shows the objects of every stage up to that day and hides later
 * ones, then copies the current stage's LocationData onto the entity's destinations by index. Each
 * location is snapped to the NavMesh and given path distances to every destination of the current
 * scene. A failed snap reruns the stage on the next frame, up to a fixed number of tries.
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

/// <summary>
/// Objects shown and locations used for one build stage, indexed by elapsed day in
/// BuildInteractable.Days.
/// </summary>
[Serializable]
public class BuildInteractableState {
    public GameObject[] Objects;
    public LocationData[] Locations;
}

public class BuildInteractable : MonoBehaviour
{
    InteractableData EntityData;
    public BuildInteractableState[] Days;
    /// <summary>
    /// -1 means no stage has been applied, so the first frame with an entity always applies one;
    /// resetting it to -1 forces a retry.
    /// </summary>
    long _currentDay = -1;
    bool _initialized = false;
    int _maxTries = 5;
    /// <summary>
    /// Starting "DaysToMake", read once from the base type's default status.
    /// </summary>
    long _maxDaysLeft;
    /// <summary>
    /// Counts failed samples across all frames and locations and is never reset, so the limit
    /// covers the component's whole life.
    /// </summary>
    int _tries = 0;

    // Start is called before the first frame update
    void Start()
    {
        if (EntityData == null)
            EntityData = GetComponentInParent<InteractableData>();
    }

    // Update is called once per frame
    void Update()
    {
        if (EntityData != null && EntityData.Entity != null)
        {
            if (!_initialized)
            {
                _initialized = true;
                
                
                 _maxDaysLeft = (long)EntityData.Entity.EntityState.Base.DefaultStatus["DaysToMake"];
            }

            // Elapsed days: with a default of 3 and a remaining status of 1, day is 2.
            var day = _maxDaysLeft - EntityData.Entity.EntityState.Status["DaysToMake"];
           
            if (day != _currentDay)
            {
                List<LocationData> locs = new List<LocationData>();

                _currentDay = day;
                // Stages 0 through day are shown and later ones hidden; with 3 stages and day 5,
                // the bound on Days.Length stops at stage 2.
                for (int i = 0; i <= _currentDay && i < Days.Length; i++)
                {
                    for (int j = 0; j < Days[i].Objects.Length; j++)
                        Days[i].Objects[j].SetActive(true);
                }
                for (int i = (int)_currentDay + 1; i < Days.Length; i++)
                {
                    for (int j = 0; j < Days[i].Objects.Length; j++)
                        Days[i].Objects[j].SetActive(false);
                }
                // Only the current day's locations (the last stage's once all are built) are synced,
                // and their count must equal the entity's "Locations" value.
                var stage = Days[Math.Min(_currentDay, Days.Length - 1)];
                for (int i = 0; i < stage.Locations.Length; i++)
                    locs.Add(stage.Locations[i]);

                 // Without a "Locations" value only the objects change and no destinations are
                 // touched.
                 if (EntityData.Entity.EntityState.Base.Values.ContainsKey("Locations"))
                {
                    if (locs.Count != int.Parse(EntityData.Entity.EntityState.Base.Values["Locations"]))
                    {
                        throw new Exception("Number of locations on construction prefab did not match entity's values");
                    }
                    
                    if (!GameData.Instance.EntityDestinations.ContainsKey((EntityData.Entity)))
                    {
                        throw new Exception("Could not find created entity destinations");
                    }

                    var destinations = GameData.Instance.EntityDestinations[EntityData.Entity];
                    // Local NavMeshes are rebuilt after this frame's objects were switched, before
                    // any location is sampled.
                    LocalNavMeshBuilder.UpdateAllMeshes();
                    for (int i = 0; i < locs.Count; i++)
                    {
                        // The radius here is 1 unit, so a location must sit close to the rebuilt
                        // NavMesh.
                        if (NavMesh.SamplePosition(locs[i].transform.position, out var hit, 1, NavMesh.AllAreas))
                        {
                            var position = hit.position;
                           
                            destinations[i].Tags = locs[i].Tags;
                            destinations[i].AlternateIdles = locs[i].AlternateIdles;
                            destinations[i].Facing = locs[i].Facing;
                            destinations[i].Animations = locs[i].Animations;
                            destinations[i].IdleAnimation = locs[i].IdleAnimation;
                            destinations[i].IdleItemGroup = locs[i].IdleItemGroup;
                            destinations[i].IdleItemGroup2 = locs[i].IdleItemGroup2;
                            destinations[i].IdleItemId = locs[i].IdleItemId;
                            destinations[i].IdleItemId2 = locs[i].IdleItemId2;
                            destinations[i].IdleMaxTime = locs[i].IdleMaxTime;
                            destinations[i].IdleMinTime = locs[i].IdleMinTime;
                            destinations[i].IdleTypeOverride = locs[i].IdleTypeOverride;
                            destinations[i].OffGrid = locs[i].OffMesh;
                            destinations[i].Position = position;
                            // Build locations are always marked as non-transitions, whatever
                            // components they carry.
                            destinations[i].IsTransition = false;
                            destinations[i].Allowances = locs[i].Allowances;

                            var path = new NavMeshPath();
                            foreach(var kp in GameData.Instance._atlas.DestinationsBySceneAndName[GameData.Instance._atlas.CurrentScene])
                            {
                                    var filter = new NavMeshQueryFilter();
                                    filter.areaMask = -1;
                                    filter.agentTypeID = 0;
                                    // The path to the destination itself is still calculated and
                                    // is only then skipped by the check below.
                                    if(NavMesh.CalculatePath(kp.Value.Position, position, filter, path)) {
                                        if (kp.Value != destinations[i]) {
                                            var pos = kp.Value.Position;
                                            float total = 0;
                                            // Corners (0,0,0), (0,0,2), (1,0,2) from (0,0,0) to
                                            // (1,0,2) give 0 + 2 + 1 + 0 = 3.
                                            foreach(var corn in path.corners) {
                                                total += Vector3.Distance(pos, corn);
                                                pos = corn;
                                            }
                                            total += Vector3.Distance(pos, position);

                                            // Stored in both directions so either destination can
                                            // look up the other.
                                            if(!GameData.Instance._atlas.LocalDistances.ContainsKey(destinations[i]))
                                                GameData.Instance._atlas.LocalDistances[destinations[i]] = new Dictionary<UnityDestination, float>();
                                            GameData.Instance._atlas.LocalDistances[destinations[i]][kp.Value] = total;
                                            if(!GameData.Instance._atlas.LocalDistances.ContainsKey(kp.Value))
                                                GameData.Instance._atlas.LocalDistances[kp.Value] = new Dictionary<UnityDestination, float>();
                                            GameData.Instance._atlas.LocalDistances[kp.Value][destinations[i]] = total;
                                        }

                                    } else {

                                        Debug.Log("Could not find path between " + kp.Key + " and " + name);
                                    }
                            }

                        } else
                        {
                            _tries++;
                            // Resetting makes the next frame see a changed day and redo the whole
                            // stage, toggles included; the loop still goes on to the remaining
                            // locations this frame.
                            _currentDay = -1;
                            
                            
                            // _tries rises once per failing location, so the sixth failure overall
                            // throws.
                            if(_tries > _maxTries)
                            {
                                throw new Exception("Could not sample positions for construction prefab location");
                            }
                        }
                    }
                }
            }
        }
    }
}
