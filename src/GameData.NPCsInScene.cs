/*
 * Spawns NPC and animal GameObjects into the current scene from their stored location and keeps
 * their UI speech bubbles pointing at them. CreateNPCInScene picks a spawn point: the last known
 * position, a point part-way along a navmesh path between two destinations, or a destination
 * itself. Unless the location is off-grid, it snaps that point onto the navmesh, and if that fails
 * it can fall back to a transition destination. It then instantiates the matching prefab and
 * registers the result in _walkingScripts, _charactersPrefab and _navAgents. UpdateSpeechBubbles
 * reads those last two maps on every call, so a bubble only follows characters that
 * CreateNPCInScene has registered.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Random = System.Random;
using SocialSimulator.Data;
using System.Linq;

public partial class GameData : MonoBehaviour {
    /// <summary>
    /// Moves each speech bubble's arrow toward its character by projecting the character's world
    /// position through camera c to the screen, then into the UI canvas as seen by UICamera.
    /// </summary>
    public void UpdateSpeechBubbles(Camera c) {
        List<Character> toRemove = new List<Character>();
        foreach (KeyValuePair<Character, SpeechBubble2> speechBubble in _speechBubbles) {
            Vector3 pos = Vector3.zero;
            // The spawned GameObject takes precedence over the nav agent's transform; a character
            // found in neither map leaves its bubble untouched.
            if (_charactersPrefab.ContainsKey(speechBubble.Key)) {
                pos = _charactersPrefab[speechBubble.Key].transform.position;
                var screenPos = c.WorldToScreenPoint(pos);

                // When the screen point does not fall on the canvas plane the call returns false
                // and the arrow keeps its previous direction for this call.
                if (RectTransformUtility.ScreenPointToWorldPointInRectangle(UICanvas.transform as RectTransform, screenPos, UICamera,
                    out var wPos)) {
                    speechBubble.Value.PointArrowAt(wPos, UICamera);
                }
            } else if (_navAgents.ContainsKey(speechBubble.Key)) {
                pos = _navAgents[speechBubble.Key].transform.position;
                var screenPos = c.WorldToScreenPoint(_navAgents[speechBubble.Key].transform.position);

                if (RectTransformUtility.ScreenPointToWorldPointInRectangle(UICanvas.transform as RectTransform, screenPos,
                    UICamera, out var wPos)) {
                    speechBubble.Value.PointArrowAt(wPos, UICamera);
                }
            }
        }

        // Entries are destroyed and removed only after the enumeration above, because a Dictionary
        // cannot be changed while it is being iterated.
        foreach (Character c2 in toRemove) {
            Destroy(_speechBubbles[c2].gameObject);
            _speechBubbles.Remove(c2);
        }
    }

    /// <summary>
    /// Returns the new GameObject, or null when the character is already spawned. It may write
    /// location.First and location.LastKnownLocation, and can replace character.Location. It throws
    /// when no navmesh path or placement can be found.
    /// </summary>
    private GameObject CreateNPCInScene(Character character, UnityLocation location,
        bool overrideWithLastKnown = false) {
        //Already exists in this scene, don't duplicate
        if (_walkingScripts.ContainsKey(character)) {
            return null;
        }

        Vector3 newPos;
        bool navmeshSampled = false;
        // A location with no First but a travel list starts at the first travel stop, and this
        // write persists on the passed location.
        if (location.First == null && location.TravelingTo != null && location.TravelingTo.Count > 0) {
            location.First = location.TravelingTo[0];
        }
        // Off-grid at either end skips every navmesh step below and leaves the agent not enabled
        // by this method.
        bool offGrid = location.First.OffGrid || (location.Second is {OffGrid: true});
        // The ghost always spawns facing right, and spawning it clears the quest's waiting flag.
        bool facingRight = character == FollowGhostQuest.Ghost;
        if (facingRight) {
            FollowGhostQuest.Waiting = false;
        }

        if (overrideWithLastKnown && location.LastKnownLocation != null) {
            newPos = location.LastKnownLocation.ToVector3();
        } else if (location.Traveling) {
            // When travelling between scenes the NPC appears at First, and that spot is recorded
            // as its last known location.
            if (location.First.Scene != location.Second.Scene) {
                newPos = location.First.Position;
                location.LastKnownLocation = new SerializableVector3(location.First.Position);
            } else {
                if (offGrid) {
                    // Straight-line placement: First (0,0,0), Second (10,0,0) and
                    // DistanceFromFirst 4 give (4,0,0).
                    newPos = location.First.Position + (location.Second.Position - location.First.Position).normalized * location.DistanceFromFirst;
                    Debug.Log("Distance from position from either direction: " + Vector3.Magnitude(location.First.Position + (location.Second.Position - location.First.Position).normalized * location.DistanceFromFirst - (location.Second.Position + (location.First.Position - location.First.Position).normalized * location.DistanceToNextPoint)));
                } else {
                    NavMeshQueryFilter navMeshFilter = new NavMeshQueryFilter();
                    navMeshFilter.areaMask = NavMesh.AllAreas;
                    navMeshFilter.agentTypeID = 0;
                    NavMeshPath navMeshPath = new NavMeshPath();
                    // Each endpoint is snapped to the navmesh within 5 units; if snapping misses,
                    // the raw position is used for the path query.
                    NavMesh.SamplePosition(location.First.Position, out NavMeshHit p1, 5f, navMeshFilter);
                    NavMesh.SamplePosition(location.Second.Position, out NavMeshHit p2, 5f, navMeshFilter);
                    Vector3 start = p1.hit ? p1.position : location.First.Position;
                    Vector3 end = p2.hit ? p2.position : location.Second.Position;
                    if (NavMesh.CalculatePath(start, end, navMeshFilter, navMeshPath)) {
                        var path = navMeshPath.corners.ToList();
                        // The raw destination positions bracket the navmesh corners, so the walk
                        // below covers the exact endpoints.
                        path.Insert(0, location.First.Position);
                        path.Add(location.Second.Position);
                        // After reversing, the path runs from Second back to First, so
                        // DistanceToNextPoint is measured backward from the destination.
                        path.Reverse();
                        var distTravel = location.DistanceToNextPoint;
                        float d = 0f;
                        var i = 0;
                        // Consumes whole segments until one is longer than the distance left. With
                        // segments 3 and 4 and DistanceToNextPoint 5, the first segment uses 3,
                        // leaving 2, and the loop ends with i = 1.
                        for (; i < path.Count - 2; i++) {
                            d = Vector3.Distance(path[i], path[i + 1]);
                            if (d > distTravel) {
                                break;
                            }

                            distTravel -= d;
                        }

                        // When the loop runs out without breaking, d still holds an earlier
                        // segment, so the final segment's length is measured here.
                        if (i == path.Count - 2) {
                            d = Vector3.Distance(path[i], path[i + 1]);
                        }

                        // Overshooting the whole path clamps the NPC to path[i + 1], which after a
                        // full walk is First.Position.
                        if (distTravel > d) {
                            Debug.Log("Distance to point is further than to the point itself");
                            newPos = path[i + 1];
                        } else if (distTravel == d) {
                            newPos = path[i + 1];
                        } else {
                            // The division only happens when distTravel is below d. Continuing the
                            // example, bf = 2 / 4 = 0.5, which places the NPC halfway along the
                            // last segment.
                            var bf = distTravel / d;
                            newPos = path[i] * (1 - bf) + path[i + 1] * bf;
                        }
                    } else {
                        Debug.LogWarning("Positions: " + location.First.Position + " " + location.Second.Position);
                        Debug.LogError($"Could not place {character.FullName}, was moving between {string.Join(", ", location.TravelingTo.Select(travelPart => travelPart.Name))}");
                        throw new Exception($"Could not find path between: {location.First.Scene} - {location.First.Name} and {location.Second.Scene} - {location.Second.Name}");
                    }
                }
            }
        } else if (location.First != null && location.DistanceFromFirst < 0.01f) {
            // An NPC standing on its destination takes that destination's position and turns right
            // if the spot faces any left direction.
            newPos = location.First.Position;
            if (location.First.Facing is Facing.LEFT or Facing.LEFT_BACK or Facing.LEFT_FRONT) {
                facingRight = true;
            }
        } else {
            // Neither travelling nor at First, so the stored last known location is used.
            newPos = location.LastKnownLocation.ToVector3();
        }

        // Facing is also taken from First for NPCs within 1 unit of it, even when their position
        // came from another branch.
        if (location.First != null && location.DistanceFromFirst < 1f) {
            if (location.First.Facing is Facing.LEFT or Facing.LEFT_BACK or Facing.LEFT_FRONT) {
                facingRight = true;
            }
        }

        //Attempt to get position on navmesh
        if (!offGrid) {
            // The position is raised by one unit above the sampled navmesh point; non-human agents
            // are lowered again after spawning.
            NavMesh.SamplePosition(newPos, out var navMeshHit, 5f, NavMesh.AllAreas);
            if (navMeshHit.hit) {
                newPos = navMeshHit.position + Vector3.up;
                navmeshSampled = true;
            } else if (overrideWithLastKnown) {
                if (location.Traveling) {
                    if (location.First.Scene != location.Second.Scene) {
                        newPos = location.First.Position;
                        location.LastKnownLocation = new SerializableVector3(location.First.Position);

                    } else {
                        if (offGrid) {
                            newPos = location.First.Position + (location.Second.Position - location.First.Position).normalized * location.DistanceFromFirst;
                            Debug.Log("Distance from position from either direction: " + Vector3.Magnitude(location.First.Position + (location.Second.Position - location.First.Position).normalized * location.DistanceFromFirst - (location.Second.Position + (location.First.Position - location.First.Position).normalized * location.DistanceToNextPoint)));
                        } else {
                            NavMeshPath path = new NavMeshPath();
                            NavMeshQueryFilter navMeshFilter = new NavMeshQueryFilter();
                            navMeshFilter.areaMask = NavMesh.AllAreas;
                            navMeshFilter.agentTypeID = 0;
                            NavMesh.SamplePosition(location.First.Position, out NavMeshHit p1, 5f, navMeshFilter);
                            NavMesh.SamplePosition(location.Second.Position, out NavMeshHit p2, 5f, navMeshFilter);
                            Vector3 start = p1.hit ? p1.position : location.First.Position;
                            Vector3 end = p2.hit ? p2.position : location.Second.Position;
                            if (NavMesh.CalculatePath(start, end, navMeshFilter, path)) {
                                var p = path.corners.ToList();
                                p.Insert(0, location.First.Position);
                                p.Add(location.Second.Position);

                                p.Reverse();
                                var distTravel = location.DistanceToNextPoint;
                                float d = 0f;
                                var i = 0;
                                for (; i < p.Count - 2; i++) {
                                    d = Vector3.Distance(p[i], p[i + 1]);
                                    if (d > distTravel) {
                                        break;
                                    }

                                    distTravel -= d;
                                }

                                if (i == p.Count - 2) {
                                    d = Vector3.Distance(p[i], p[i + 1]);
                                }

                                if (distTravel > d) {
                                    Debug.Log("Distance to point is further than to the point itself");
                                    newPos = p[i + 1];
                                } else if (distTravel == d) {
                                    newPos = p[i + 1];
                                } else {
                                    var bf = distTravel / d;
                                    newPos = p[i] * (1 - bf) + p[i + 1] * bf;
                                }
                            } else {
                                Debug.LogError($"sCould not place {character.FullName}, was moving between {string.Join(", ", location.TravelingTo.Select(travelPart => travelPart.Name))}");
                                throw new Exception($"Could not find path between: {location.First.Scene} - {location.First.Name} and {location.Second.Scene} - {location.Second.Name}");
                            }
                        }
                    }
                } else if (location.DistanceFromFirst < 0.01f) {
                    newPos = location.First.Position;
                    if (location.First.Facing is Facing.LEFT or Facing.LEFT_BACK or Facing.LEFT_FRONT) {
                        facingRight = true;
                    }
                }

                // The second snapping attempt is final: a miss here aborts the spawn.
                NavMesh.SamplePosition(newPos, out var navMeshHit2, 5f, NavMesh.AllAreas);
                if (navMeshHit2.hit) {
                    newPos = navMeshHit2.position + Vector3.up;
                    navmeshSampled = true;
                } else {
                    throw new Exception("Could not place npc in scene");
                }
            } else {
                //The NPC is off the navmesh and we can't override it with the last known position, we should move them to a known transition location instead
                if (character.Location.First != null) {
                    Debug.LogWarning($"Could not place npc {character} at {location.First.Name}.");
                    UnityDestination place = null;
                    foreach (var kvp in _atlas.DestinationsBySceneAndName[_currentScene]) {
                        if (kvp.Value.IsTransition) {
                            NavMesh.SamplePosition(kvp.Value.Position, out var temp, 5f, NavMesh.AllAreas);
                            // A transition point that is itself off the navmesh is skipped and
                            // the next transition is tried.
                            if (!temp.hit) {
                                continue;
                            }

                            // NextMove must capture character.Location.First before the location
                            // is replaced, so that a minute later the NPC heads back to its
                            // original destination.
                            NextSlot[character] = CurrentSlot[character];
                            NextMove[character] = new Tuple<long, UnityDestination, int, float>(CurrentSimulation.CurrentTime.CurrentTime + 60, character.Location.First, 0, 0);
                            place = kvp.Value;
                            // The NPC's stored location becomes the transition itself, at distance
                            // zero, with its last known position set to the transition point.
                            character.Location = new UnityLocation {First = place, Allowances = character.Allowances, DistanceFromFirst = 0f, Scene = _currentScene, LastKnownLocation = new SerializableVector3(place.Position)};
                            newPos = temp.position + Vector3.up;
                            navmeshSampled = true;
                            break;
                        }
                    }
                    // No transition in the scene could be snapped to the navmesh.
                    if (place == null)
                        throw new Exception("Could not place npc in scene");
                }
            }
        }

        // Each existing NPC within 0.01 of the spawn point pushes it 0.05 units further along a
        // random horizontal direction. Because NextDouble is non-negative, that direction always
        // lies in the +x/+z quadrant.
        foreach (KeyValuePair<Character, GameObject> npc in _charactersPrefab) {
            if (Vector3.Magnitude(npc.Value.transform.position - newPos) < 0.01f) {
                var difference = new Vector3((float) r.NextDouble(), 0, (float) r.NextDouble());
                if (difference.magnitude < 0.01f) {
                    difference = Vector3.right;
                }

                difference = Vector3.Normalize(difference);
                newPos += difference / 20f;
            }
        }
        GameObject spawnObj;
        // Humans share one prefab; animals pick a prefab from their type info, with variation
        // defaulting to 0.
        if (character.Type == AnimalType.HUMAN) {
            spawnObj = Instantiate(NPCPrefab, newPos, Quaternion.identity);
        } else {
            var info = AnimalTypeToInfo[character.Type];
            var toSpawn = info.Prefab;
            var variation = character.GetStat("Variation", 0L);
            // With AdultAge 3, an animal younger than 3 * TICKS_IN_DAY ticks uses its child
            // variation, then the child prefab, then the adult prefab, in that order of
            // availability.
            if (info.AdultAge > 0 && character.GetStat("Age") < info.AdultAge * FarmTime.TICKS_IN_DAY) {
                if (info.ChildVariations.Length > variation && info.ChildVariations[variation] != null) {
                    toSpawn = info.ChildVariations[variation];
                }
                else if (info.ChildPrefab != null) {
                    toSpawn = info.ChildPrefab;
                }
            }
            else if (info.Variations.Length > variation && info.Variations[variation] != null) {
                toSpawn = info.Variations[variation];
            }
            spawnObj = Instantiate(toSpawn, newPos, Quaternion.identity);
        }

        // Registering in _walkingScripts is what makes later calls for this character return null.
        WalkingScript wss = spawnObj.GetComponent<WalkingScript>();
        _walkingScripts[character] = wss;
        wss.Character = character;
        spawnObj.name = character.FullName;
        //Get overrides for specificed actions since npcs can have custom ones
        var idleType = character.GetStat("IdleType", -1);
        if (idleType != -1) {
            wss.IdleType = (int) idleType;
        }

        var walkType = character.GetStat("WalkType", -1);
        if (walkType != -1) {
            wss.WalkType = (int) walkType;
        }

        var talkType = character.GetStat("TalkType", -1);
        if (talkType != -1) {
            wss.TalkType = (int) talkType;
        }

        // The back scale is optional, so it is only turned when the prefab has one.
        if (facingRight) {
            wss.FrontCharacterScale.LookRight();
            if (wss.BackCharacterScale) {
                wss.BackCharacterScale.LookRight();
            }
        }

        // Registering here lets UpdateSpeechBubbles track the object and lets later spawns nudge
        // away from it.
        _charactersPrefab[character] = spawnObj;
        var navAgent = spawnObj.GetComponent<NavMeshAgent>();
        // Non-human agents are lowered back by the unit added during navmesh sampling, while
        // humans keep the raised position.
        if (navmeshSampled && navAgent != null && character.Type != AnimalType.HUMAN) {
            spawnObj.transform.position -= Vector3.up;
        }

        // Off-grid NPCs still get registered, but their agent keeps whatever enabled state the
        // prefab gave it.
        if (navAgent != null) {
            _navAgents[character] = navAgent;
            if (!offGrid) {
                _navAgents[character].enabled = true;
            }
        }

        return spawnObj;
    }

}
