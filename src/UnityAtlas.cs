using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Answers cost-and-route queries between destinations and from a moving or standing location, and
/// advances locations along the routes it plans. It relies on lookup tables that are filled outside
/// this class.
/// </summary>
public class UnityAtlas
{
	/// <summary>
	/// Only the three lookup tables are created here. Pool, PoolTransitions and PoolDistances start
	/// null. FindPathAndDistance checks only Pool for null before taking its pooled shortcut.
	/// </summary>
	public UnityAtlas()
	{
		this.LocalDistances = new Dictionary<UnityDestination, Dictionary<UnityDestination, float>>();
		this.InterestingLocalDistances = new Dictionary<UnityDestination, Dictionary<UnityDestination, float>>();
		this.DestinationsBySceneAndName = new Dictionary<string, Dictionary<string, UnityDestination>>();
	}

	/// <summary>
	/// Returns a cost and an ordered list of destinations toward second. A start equal to the
	/// target costs 0 with the list [second]. A same-scene pair with a stored local entry returns
	/// that entry and [second]. Every other pair goes through the full search.
	/// </summary>
	public Tuple<float, List<UnityDestination>> Distance(UnityDestination first, UnityDestination second, FLAGGED_LOCATION_ALLOWANCES allowances)
	{
		second.Name.StartsWith("Plot30:0,0");
		if (first == second)
		{
			return new Tuple<float, List<UnityDestination>>(0f, new List<UnityDestination>
			{
				second
			});
		}
		// Both the row for first and its entry for second must exist. A cross-scene pair never
		// takes this shortcut, even if LocalDistances happens to hold an entry for it.
		if (first.Scene == second.Scene && this.LocalDistances.ContainsKey(first) && this.LocalDistances[first].ContainsKey(second))
		{
			return new Tuple<float, List<UnityDestination>>(this.LocalDistances[first][second], new List<UnityDestination>
			{
				second
			});
		}
		// These are the search state: best known cost per destination, the parent each was reached
		// from, and the queue still to expand. A null parent marks a seed, and rebuilding the path
		// stops there.
		Dictionary<UnityDestination, float> dictionary = new Dictionary<UnityDestination, float>();
		Dictionary<UnityDestination, UnityDestination> dictionary2 = new Dictionary<UnityDestination, UnityDestination>();
		Queue<UnityDestination> queue = new Queue<UnityDestination>();
		queue.Enqueue(first);
		dictionary[first] = 0f;
		dictionary2[first] = null;
		return this.FindPathAndDistance(second, dictionary, dictionary2, queue, allowances);
	}

	/// <summary>
	/// The location is either standing at First (DistanceFromFirst 0), sitting between First and
	/// Second, or following a planned route (Traveling, TravelingTo, PathIndex, Distances). Each
	/// branch below reads a different part of that state.
	/// </summary>
	public Tuple<float, List<UnityDestination>> Distance(UnityLocation location, UnityDestination destination, FLAGGED_LOCATION_ALLOWANCES allowances)
	{
		if (location.Scene == destination.Scene)
		{
			// In the live scene, a travelling walker is measured from its real world position,
			// LastKnownLocation, instead of from its progress along the legs.
			if (location.Scene == this.CurrentScene && !this.Simulating && location.Traveling)
			{
				// If any endpoint is off the grid, the cost is the straight-line distance. An
				// on-grid destination's point is raised by 1.05. For example, a destination at y 0
				// is measured to y 1.05.
				if (location.First.OffGrid || location.Second.OffGrid || destination.OffGrid)
				{
					float item = Vector3.Distance(location.LastKnownLocation.ToVector3(), destination.Position + Vector3.up * ((!destination.OffGrid) ? 1.05f : 0f));
					return new Tuple<float, List<UnityDestination>>(item, new List<UnityDestination>
					{
						destination
					});
				}
				NavMeshPath navMeshPath = new NavMeshPath();
				float num = 0f;
				NavMeshQueryFilter navMeshQueryFilter = default(NavMeshQueryFilter);
				// An area mask of -1 has every bit set, so every nav mesh area is allowed. Agent
				// type 0 is used.
				navMeshQueryFilter.areaMask = -1;
				navMeshQueryFilter.agentTypeID = 0;
				Vector3 vector;
				NavMeshHit navMeshHit;
				// The walker is snapped to the nav mesh within 5 units. If that fails, First's
				// position is tried instead. If both fail, the call throws.
				if (NavMesh.SamplePosition(location.LastKnownLocation.ToVector3(), out navMeshHit, 5f, navMeshQueryFilter))
				{
					vector = navMeshHit.position;
				}
				else
				{
					if (!NavMesh.SamplePosition(location.First.Position, out navMeshHit, 5f, navMeshQueryFilter))
					{
						throw new Exception("Could not find place for character to be on nav mesh");
					}
					vector = navMeshHit.position;
				}
				// The destination must also snap within 5 units, or the call throws.
				if (!NavMesh.SamplePosition(destination.Position, out navMeshHit, 5f, navMeshQueryFilter))
				{
					throw new Exception("Could not find place for location to be on nav mesh");
				}
				Vector3 position = navMeshHit.position;
				// The length is the sum of straight segments from the snapped start through each
				// corner, then on to the snapped end. If CalculatePath returns false, num stays 0.
				if (NavMesh.CalculatePath(vector, position, navMeshQueryFilter, navMeshPath))
				{
					Vector3 a = vector;
					foreach (Vector3 vector2 in navMeshPath.corners)
					{
						num += Vector3.Distance(a, vector2);
						a = vector2;
					}
					num += Vector3.Distance(a, position);
				}
				// MIN_DISTANCE is subtracted and the result clamped at zero. A path of 3.2 gives
				// 2.7, and one of 0.4 gives 0. A walker within 0.5 therefore counts as arrived,
				// which is the zero test that Move uses.
				float item2 = (num > UnityAtlas.MIN_DISTANCE) ? (num - UnityAtlas.MIN_DISTANCE) : 0f;
				return new Tuple<float, List<UnityDestination>>(item2, new List<UnityDestination>
				{
					destination
				});
			}
			float num2;
			// In simulation, a travelling location reads its planned route. The next waypoint
			// costs DistanceToNextPoint, and going back to First costs DistanceFromFirst.
			if (location.Traveling)
			{
				if (location.TravelingTo[location.PathIndex] == destination)
				{
					num2 = location.DistanceToNextPoint;
					return new Tuple<float, List<UnityDestination>>(num2, new List<UnityDestination>
					{
						destination
					});
				}
				if (location.First == destination)
				{
					num2 = location.DistanceFromFirst;
					return new Tuple<float, List<UnityDestination>>(num2, new List<UnityDestination>
					{
						location.First
					});
				}
				// Distances[i] is the leg ending at TravelingTo[i], so the sum runs forward from
				// the next waypoint. Example: PathIndex 0, DistanceToNextPoint 2, Distances
				// [5,3,4], destination TravelingTo[2]. The cost is 2+3+4 = 9.
				float num3 = location.DistanceToNextPoint;
				int num4 = location.PathIndex + 1;
				while (num4 < location.TravelingTo.Count)
				{
					num3 += location.Distances[num4];
					if (location.TravelingTo[num4] == destination)
					{
						break;
					}
					num4++;
				}
				if (num4 < location.TravelingTo.Count)
				{
					List<UnityDestination> list = new List<UnityDestination>();
					// The returned list holds the route from the next waypoint through the matched
					// one, both inclusive.
					for (int i = 0; i < num4 - location.PathIndex + 1; i++)
					{
						list.Add(location.TravelingTo[location.PathIndex + i]);
					}
					return new Tuple<float, List<UnityDestination>>(num3, list);
				}
				// When the destination is not on the route, the cost is the cheaper of backing up
				// to First or carrying on to Second, each plus that end's own distance to the
				// destination.
				if (location.Second != null)
				{
					Tuple<float, List<UnityDestination>> item3 = this.Distance(location.First, destination, allowances);
					Tuple<float, List<UnityDestination>> item4 = this.Distance(location.Second, destination, allowances);
					if (item3.Item1 + location.DistanceFromFirst < item4.Item1 + location.DistanceToNextPoint)
					{
						return new Tuple<float, List<UnityDestination>>(item3.Item1 + location.DistanceFromFirst, item3.Item2);
					}
					return new Tuple<float, List<UnityDestination>>(item4.Item1 + location.DistanceToNextPoint, item4.Item2);
				}
				else
				{
					// With no Second there is nothing to compare against. The location is
					// replanned toward the destination, and the question is asked again on the
					// fresh route.
					UnityEngine.Debug.LogError("LOCATION ERROR: DIRECTIONS MISSING: " + location.First.Scene + ":" + location.First.Name + " " + destination.Scene + ":" + destination.Name);
					this.StartTravel(location, destination, allowances);
					return this.Distance(location, destination, allowances);
				}
			}
			else
			{
				// A standing location is exactly at First, so its cost is First's cost to the
				// destination.
				if (location.DistanceFromFirst == 0f)
				{
					return this.Distance(location.First, destination, allowances);
				}
				// Between two ends, both are priced and the chosen end is put in front of its
				// path. Example: DistanceFromFirst 1, DistanceToNextPoint 4, First→dest 10,
				// Second→dest 6. That compares 11 against 10, so the route goes via Second at cost
				// 10.
				Tuple<float, List<UnityDestination>> tuple = this.Distance(location.First, destination, allowances);
				Tuple<float, List<UnityDestination>> tuple2 = this.Distance(location.Second, destination, allowances);
				if (tuple.Item1 + location.DistanceFromFirst < tuple2.Item1 + location.DistanceToNextPoint)
				{
					List<UnityDestination> list2 = new List<UnityDestination>();
					list2.Add(location.First);
					for (int j = 0; j < tuple.Item2.Count; j++)
					{
						list2.Add(tuple.Item2[j]);
					}
					return new Tuple<float, List<UnityDestination>>(tuple.Item1 + location.DistanceFromFirst, list2);
				}
				List<UnityDestination> list3 = new List<UnityDestination>();
				list3.Add(location.Second);
				for (int k = 0; k < tuple2.Item2.Count; k++)
				{
					list3.Add(tuple2.Item2[k]);
				}
				return new Tuple<float, List<UnityDestination>>(tuple2.Item1 + location.DistanceToNextPoint, list3);
			}
		}
		else
		{
			// Across scenes, a planned route is reused when it contains the destination. Here the
			// list runs from the matched waypoint to the end of the route.
			if (location.Traveling)
			{
				if (location.TravelingTo[location.PathIndex] == destination)
				{
					float distanceToNextPoint = location.DistanceToNextPoint;
					return new Tuple<float, List<UnityDestination>>(distanceToNextPoint, new List<UnityDestination>
					{
						destination
					});
				}
				if (location.First == destination)
				{
					float distanceFromFirst = location.DistanceFromFirst;
					return new Tuple<float, List<UnityDestination>>(distanceFromFirst, new List<UnityDestination>
					{
						location.First
					});
				}
				float num5 = location.DistanceToNextPoint;
				int num6 = location.PathIndex + 1;
				while (num6 < location.TravelingTo.Count)
				{
					num5 += location.Distances[num6];
					if (location.TravelingTo[num6] == destination)
					{
						break;
					}
					num6++;
				}
				if (num6 < location.TravelingTo.Count)
				{
					List<UnityDestination> list4 = new List<UnityDestination>();
					int num7 = num6;
					while (num7 < location.TravelingTo.Count)
					{
						list4.Add(location.TravelingTo[num7]);
						num7++;
					}
					return new Tuple<float, List<UnityDestination>>(num5, list4);
				}
			}
			// Otherwise the search starts from both ends at once. First is seeded at
			// DistanceFromFirst, and Second at DistanceToNextPoint when it is in the location's
			// scene. Either end can then win.
			Dictionary<UnityDestination, float> dictionary = new Dictionary<UnityDestination, float>();
			Dictionary<UnityDestination, UnityDestination> dictionary2 = new Dictionary<UnityDestination, UnityDestination>();
			Queue<UnityDestination> queue = new Queue<UnityDestination>();
			queue.Enqueue(location.First);
			dictionary[location.First] = location.DistanceFromFirst;
			dictionary2[location.First] = null;
			if (location.Second != null && location.Second.Scene == location.Scene)
			{
				queue.Enqueue(location.Second);
				dictionary[location.Second] = location.DistanceToNextPoint;
				dictionary2[location.Second] = null;
			}
			return this.FindPathAndDistance(destination, dictionary, dictionary2, queue, allowances);
		}
	}

	/// <summary>
	/// Exact same function as Distance, but only returns the float not the list of intermediate destinations
	/// </summary>
	public float JustDistance(UnityLocation location, UnityDestination destination, FLAGGED_LOCATION_ALLOWANCES allowances)
	{
		// It follows the same branches as Distance but keeps only the cost. The fallback with no
		// Second retries through JustDistance itself.
		if (location.Scene == destination.Scene)
		{
			if (location.Scene == this.CurrentScene && !this.Simulating && location.Traveling)
			{
				if (location.First.OffGrid || location.Second.OffGrid || destination.OffGrid)
				{
					float result = Vector3.Distance(location.LastKnownLocation.ToVector3(), destination.Position + Vector3.up * ((!destination.OffGrid) ? 1.05f : 0f));
					return result;
				}
				// The same nav mesh filter, 5-unit snapping and corner summing as Distance are
				// used, so both methods give the same live-scene cost.
				NavMeshQueryFilter navMeshQueryFilter = default(NavMeshQueryFilter);
				navMeshQueryFilter.areaMask = -1;
				navMeshQueryFilter.agentTypeID = 0;
				NavMeshPath navMeshPath = new NavMeshPath();
				float num = 0f;
				Vector3 vector;
				NavMeshHit navMeshHit;
				if (NavMesh.SamplePosition(location.LastKnownLocation.ToVector3(), out navMeshHit, 5f, navMeshQueryFilter))
				{
					vector = navMeshHit.position;
				}
				else
				{
					if (!NavMesh.SamplePosition(location.First.Position, out navMeshHit, 5f, navMeshQueryFilter))
					{
						throw new Exception("Could not find place for character to be on nav mesh");
					}
					vector = navMeshHit.position;
				}
				if (!NavMesh.SamplePosition(destination.Position, out navMeshHit, 5f, navMeshQueryFilter))
				{
					throw new Exception("Could not find place for location to be on nav mesh");
				}
				Vector3 position = navMeshHit.position;
				if (NavMesh.CalculatePath(vector, position, navMeshQueryFilter, navMeshPath))
				{
					Vector3 a = vector;
					foreach (Vector3 vector2 in navMeshPath.corners)
					{
						num += Vector3.Distance(a, vector2);
						a = vector2;
					}
					num += Vector3.Distance(a, position);
				}
				// The same MIN_DISTANCE clamp is applied, so this method and Distance agree on
				// when a walker has arrived.
				if (num > UnityAtlas.MIN_DISTANCE)
				{
					return num - UnityAtlas.MIN_DISTANCE;
				}
				return 0f;
			}
			else
			{
				// These are the route lookups: the next waypoint, First, or a forward sum of legs
				// through the matched waypoint.
				if (location.Traveling)
				{
					if (location.TravelingTo[location.PathIndex] == destination)
					{
						return location.DistanceToNextPoint;
					}
					if (location.First == destination)
					{
						return location.DistanceFromFirst;
					}
					float num2 = location.DistanceToNextPoint;
					int num3 = location.PathIndex + 1;
					while (num3 < location.TravelingTo.Count)
					{
						num2 += location.Distances[num3];
						if (location.TravelingTo[num3] == destination)
						{
							break;
						}
						num3++;
					}
					if (num3 < location.TravelingTo.Count)
					{
						List<UnityDestination> list = new List<UnityDestination>();
						for (int i = 0; i < num3 - location.PathIndex + 1; i++)
						{
							list.Add(location.TravelingTo[i]);
						}
						return num2;
					}
					// This picks the cheaper end when the destination is off the route.
					if (location.Second != null)
					{
						Tuple<float, List<UnityDestination>> tuple = this.Distance(location.First, destination, allowances);
						Tuple<float, List<UnityDestination>> tuple2 = this.Distance(location.Second, destination, allowances);
						if (tuple.Item1 + location.DistanceFromFirst < tuple2.Item1 + location.DistanceToNextPoint)
						{
							return tuple.Item1 + location.DistanceFromFirst;
						}
						return tuple2.Item1 + location.DistanceToNextPoint;
					}
					else
					{
						UnityEngine.Debug.LogError("LOCATION ERROR: DIRECTIONS MISSING: " + location.First.Scene + ":" + location.First.Name + " " + destination.Scene + ":" + destination.Name);
						this.StartTravel(location, destination, allowances);
						return this.JustDistance(location, destination, allowances);
					}
				}
				else
				{
					// A standing location costs First's cost. A location between ends costs the
					// cheaper of its two ends plus that end's offset.
					if (location.DistanceFromFirst == 0f)
					{
						return this.Distance(location.First, destination, allowances).Item1;
					}
					Tuple<float, List<UnityDestination>> tuple3 = this.Distance(location.First, destination, allowances);
					Tuple<float, List<UnityDestination>> tuple4 = this.Distance(location.Second, destination, allowances);
					if (tuple3.Item1 + location.DistanceFromFirst < tuple4.Item1 + location.DistanceToNextPoint)
					{
						List<UnityDestination> list2 = new List<UnityDestination>();
						list2.Add(location.First);
						for (int j = 0; j < tuple3.Item2.Count; j++)
						{
							list2.Add(tuple3.Item2[j]);
						}
						return tuple3.Item1 + location.DistanceFromFirst;
					}
					List<UnityDestination> list3 = new List<UnityDestination>();
					list3.Add(location.Second);
					for (int k = 0; k < tuple3.Item2.Count; k++)
					{
						list3.Add(tuple3.Item2[k]);
					}
					return tuple4.Item1 + location.DistanceToNextPoint;
				}
			}
		}
		else
		{
			// Across scenes, the planned route is used when it contains the destination. Otherwise
			// a two-seed search runs.
			if (location.Traveling)
			{
				if (location.TravelingTo[location.PathIndex] == destination)
				{
					return location.DistanceToNextPoint;
				}
				if (location.First == destination)
				{
					return location.DistanceFromFirst;
				}
				float num4 = location.DistanceToNextPoint;
				int num5 = location.PathIndex + 1;
				while (num5 < location.TravelingTo.Count)
				{
					num4 += location.Distances[num5];
					if (location.TravelingTo[num5] == destination)
					{
						break;
					}
					num5++;
				}
				if (num5 < location.TravelingTo.Count)
				{
					return num4;
				}
			}
			// Seeds are set as in Distance: First at its offset, and Second at its offset if it is
			// in the location's scene.
			Dictionary<UnityDestination, float> dictionary = new Dictionary<UnityDestination, float>();
			Dictionary<UnityDestination, UnityDestination> dictionary2 = new Dictionary<UnityDestination, UnityDestination>();
			Queue<UnityDestination> queue = new Queue<UnityDestination>();
			queue.Enqueue(location.First);
			dictionary[location.First] = location.DistanceFromFirst;
			dictionary2[location.First] = null;
			if (location.Second != null && location.Second.Scene == location.Scene)
			{
				queue.Enqueue(location.Second);
				dictionary[location.Second] = location.DistanceToNextPoint;
				dictionary2[location.Second] = null;
			}
			return this.FindPathAndDistance(destination, dictionary, dictionary2, queue, allowances).Item1;
		}
	}

	/// <summary>
	/// Searches from the seeds already placed in the three collections toward the target. The
	/// returned path starts at the seed it grew from and ends at the target. An unreached target
	/// yields PositiveInfinity and null. The caller's dictionaries and queue are changed in place.
	/// </summary>
	public Tuple<float, List<UnityDestination>> FindPathAndDistance(UnityDestination destinationCast, Dictionary<UnityDestination, float> minDistances, Dictionary<UnityDestination, UnityDestination> from, Queue<UnityDestination> activeDestinations, FLAGGED_LOCATION_ALLOWANCES allowances)
	{
		float num = float.MaxValue;
		// Pool maps a destination to a pool index. PoolTransitions[index] lists that pool's
		// transition destinations. PoolDistances[a][b] holds a cost and a stored path. The lookups
		// below are unchecked, so every pair they touch must exist.
		if (this.Pool != null && this.Pool.ContainsKey(destinationCast))
		{
			int num2 = this.Pool[destinationCast];
			bool flag = true;
			List<Tuple<UnityDestination, float>> list = new List<Tuple<UnityDestination, float>>();
			// The shortcut needs every seed to be pooled. One unpooled seed sends the call to the
			// search below.
			foreach (KeyValuePair<UnityDestination, float> keyValuePair in minDistances)
			{
				if (!this.Pool.ContainsKey(keyValuePair.Key))
				{
					flag = false;
					break;
				}
				list.Add(new Tuple<UnityDestination, float>(keyValuePair.Key, keyValuePair.Value));
			}
			if (flag)
			{
				List<UnityDestination> list2 = this.PoolTransitions[num2];
				float num3 = float.MaxValue;
				bool flag2 = false;
				int num4 = -1;
				int num5 = -1;
				int num6 = -1;
				for (int i = 0; i < list.Count; i++)
				{
					Tuple<UnityDestination, float> tuple = list[i];
					// A seed with a stored entry for the target is priced directly as its offset
					// plus the stored cost. Any other seed is priced through the four-part chain
					// below.
					if (this.PoolDistances[tuple.Item1].ContainsKey(destinationCast))
					{
						if (num3 > this.PoolDistances[tuple.Item1][destinationCast].Item1 + tuple.Item2)
						{
							num3 = this.PoolDistances[tuple.Item1][destinationCast].Item1 + tuple.Item2;
							num4 = i;
							flag2 = true;
						}
					}
					else
					{
						int num7 = this.Pool[tuple.Item1];
						List<UnityDestination> list3 = this.PoolTransitions[num7];
						for (int j = 0; j < list3.Count; j++)
						{
							for (int k = 0; k < list2.Count; k++)
							{
								// The chain is seed offset, then seed to a transition of its pool,
								// then to a transition of the target's pool, then to the target.
								// Example: 1+3+10+2 = 16. j and k record the winning transitions.
								float num8 = tuple.Item2 + this.PoolDistances[tuple.Item1][list3[j]].Item1 + this.PoolDistances[list3[j]][list2[k]].Item1 + this.PoolDistances[list2[k]][destinationCast].Item1;
								if (num8 < num3)
								{
									num3 = num8;
									num4 = i;
									num5 = j;
									num6 = k;
									flag2 = false;
								}
							}
						}
					}
				}
				// flag2 is true only when the cheapest candidate was a direct entry. In that case
				// num5 and num6 were not set for it.
				if (flag2)
				{
					return new Tuple<float, List<UnityDestination>>(num3, new List<UnityDestination>
					{
						list[num4].Item1
					}.Concat(this.PoolDistances[list[num4].Item1][destinationCast].Item2).ToList<UnityDestination>());
				}
				if (num4 >= 0)
				{
					// The path is the seed, then the three stored legs joined end to end.
					List<UnityDestination> item = new List<UnityDestination>
					{
						list[num4].Item1
					}.Concat(this.PoolDistances[list[num4].Item1][this.PoolTransitions[this.Pool[list[num4].Item1]][num5]].Item2).Concat(this.PoolDistances[this.PoolTransitions[this.Pool[list[num4].Item1]][num5]][list2[num6]].Item2).Concat(this.PoolDistances[list2[num6]][destinationCast].Item2).ToList<UnityDestination>();
					// Consecutive duplicates are removed, so a destination that ends one leg and
					// starts the next appears once. The index steps back after each removal so
					// chains of repeats collapse fully.
					for (int l = 0; l < item.Count - 1; l++)
					{
						if (item[l] == item[l + 1])
						{
							item.RemoveAt(l);
							l--;
						}
					}
					return new Tuple<float, List<UnityDestination>>(num3, item);
				}
			}
		}
		// If no pooled candidate was found, the queue search runs. A destination may be queued
		// again whenever its cost drops, so the order of expansion does not fix the result.
		while (activeDestinations.Count != 0)
		{
			UnityDestination unityDestination = activeDestinations.Dequeue();
			// A destination is expanded only if all of its flags are within allowances. For
			// example, flags 0101 pass with allowances 0111, but fail with 0100. Seeds are
			// filtered too.
			if ((unityDestination.Allowances & allowances) == unityDestination.Allowances)
			{
				float num9 = minDistances[unityDestination];
				// num is the best cost to the target so far. Any destination already costing more
				// cannot improve it, so it is skipped.
				if (num >= num9)
				{
					// A transition links to a destination named by scene and name, and crossing
					// adds no cost. A missing scene or name throws rather than leaving the link
					// silently unreachable.
					if (unityDestination.IsTransition)
					{
						UnityDestination unityDestination2 = null;
						if (!this.DestinationsBySceneAndName.ContainsKey(unityDestination.TransitionScene))
						{
							throw new Exception(string.Format("Error with destination: {0} ({1}) - Could not find transition scene {2}", unityDestination.Name, unityDestination.Scene, unityDestination.TransitionScene));
						}
						if (!this.DestinationsBySceneAndName[unityDestination.TransitionScene].ContainsKey(unityDestination.TransitionName))
						{
							throw new Exception(string.Format("Error with destination: {0} ({1}) - Could not find transition location {3} ({2})", new object[]
							{
								unityDestination.Name,
								unityDestination.Scene,
								unityDestination.TransitionScene,
								unityDestination.TransitionName
							}));
						}
						unityDestination2 = this.DestinationsBySceneAndName[unityDestination.TransitionScene][unityDestination.TransitionName];
						// Since num >= num9 here, reaching the target through a link never raises
						// the best cost.
						if (unityDestination2 == destinationCast)
						{
							num = num9;
							from[destinationCast] = unityDestination;
						}
						else if (!minDistances.ContainsKey(unityDestination2) || minDistances[unityDestination2] > num9)
						{
							if (num > minDistances[unityDestination])
							{
								minDistances[unityDestination2] = minDistances[unityDestination];
								from[unityDestination2] = unityDestination;
								// Queue.Contains is a linear scan. It keeps one queued copy of
								// each destination, whose latest cost is read when that copy is
								// dequeued.
								if (!activeDestinations.Contains(unityDestination2))
								{
									activeDestinations.Enqueue(unityDestination2);
								}
							}
						}
					}
					// When the target is on a plot, its cost from any destination in its scene is
					// straight-line distance. This replaces the local tables for that destination.
					if (destinationCast.OnPlot && unityDestination.Scene == destinationCast.Scene)
					{
						float num10 = num9 + Vector3.Distance(unityDestination.Position, destinationCast.Position);
						if (num > num10)
						{
							num = num10;
							from[destinationCast] = unityDestination;
						}
					}
					else if (unityDestination.OnPlot)
					{
						if (unityDestination.Scene == destinationCast.Scene)
						{
							float num11 = num9 + Vector3.Distance(unityDestination.Position, destinationCast.Position);
							if (num > num11)
							{
								num = num11;
								from[destinationCast] = unityDestination;
							}
						}
						else
						{
							// A plot destination away from the target's scene fans out to every
							// destination of its own scene by straight-line distance.
							foreach (KeyValuePair<string, UnityDestination> keyValuePair2 in this.DestinationsBySceneAndName[unityDestination.Scene])
							{
								float num12 = num9 + Vector3.Distance(unityDestination.Position, keyValuePair2.Value.Position);
								if (num > num12)
								{
									UnityDestination value = keyValuePair2.Value;
									if (!minDistances.ContainsKey(value) || minDistances[value] > num12)
									{
										minDistances[value] = num12;
										from[value] = unityDestination;
										if (!activeDestinations.Contains(value))
										{
											activeDestinations.Enqueue(value);
										}
									}
								}
							}
						}
					}
					else if (this.LocalDistances.ContainsKey(unityDestination) && this.LocalDistances[unityDestination].ContainsKey(destinationCast))
					{
						float num13 = num9 + this.LocalDistances[unityDestination][destinationCast];
						if (num > num13)
						{
							num = num13;
							from[destinationCast] = unityDestination;
						}
					}
					else
					{
						// Otherwise, neighbours come from InterestingLocalDistances when it has a
						// row for this destination, else from LocalDistances, else from nothing. A
						// relaxed neighbour is queued only if it beats both the best and its own
						// current cost.
						foreach (KeyValuePair<UnityDestination, float> keyValuePair3 in this.InterestingLocalDistances.ContainsKey(unityDestination) ? this.InterestingLocalDistances[unityDestination] : (this.LocalDistances.ContainsKey(unityDestination) ? this.LocalDistances[unityDestination] : new Dictionary<UnityDestination, float>()))
						{
							float num14 = num9 + keyValuePair3.Value;
							if (num > num14)
							{
								UnityDestination key = keyValuePair3.Key;
								if (!minDistances.ContainsKey(key) || minDistances[key] > num14)
								{
									minDistances[key] = num14;
									from[key] = unityDestination;
									if (!activeDestinations.Contains(key))
									{
										activeDestinations.Enqueue(key);
									}
								}
							}
						}
					}
				}
			}
		}
		if (from.ContainsKey(destinationCast))
		{
			List<UnityDestination> list4 = new List<UnityDestination>();
			// Parents are followed back from the target, and each is added, including the seed
			// whose parent is null. The walk also stops at a destination that is its own parent.
			// The reversed list runs from seed to target.
			for (UnityDestination unityDestination3 = destinationCast; unityDestination3 != null && from[unityDestination3] != unityDestination3; unityDestination3 = from[unityDestination3])
			{
				list4.Add(unityDestination3);
			}
			list4.Reverse();
			return new Tuple<float, List<UnityDestination>>(num, list4);
		}
		return new Tuple<float, List<UnityDestination>>(float.PositiveInfinity, null);
	}

	/// <summary>
	/// Runs the same queue search with logging at each decision. It has no pool shortcut and no
	/// plot handling. Its rebuild loop runs until a null parent.
	/// </summary>
	public Tuple<float, List<UnityDestination>> FindPathAndDistanceWithDebug(UnityDestination destinationCast, Dictionary<UnityDestination, float> minDistances, Dictionary<UnityDestination, UnityDestination> from, Queue<UnityDestination> activeDestinations, FLAGGED_LOCATION_ALLOWANCES allowances)
	{
		float num = float.MaxValue;
		while (activeDestinations.Count != 0)
		{
			Debug.Log("Processing " + activeDestinations.Peek().Scene + ":" + activeDestinations.Peek().Name);
			UnityDestination unityDestination = activeDestinations.Dequeue();
			if ((unityDestination.Allowances & allowances) != unityDestination.Allowances)
			{
				Debug.Log("Removed: Allowance");
			}
			else
			{
				float num2 = minDistances[unityDestination];
				if (num < num2)
				{
					Debug.Log("Removed: Current lowest is closer");
				}
				else
				{
					if (unityDestination.IsTransition)
					{
						UnityDestination unityDestination2 = null;
						if (!this.DestinationsBySceneAndName.ContainsKey(unityDestination.TransitionScene))
						{
							throw new Exception(string.Format("Error with destination: {0} ({1}) - Could not find transition scene {2}", unityDestination.Name, unityDestination.Scene, unityDestination.TransitionScene));
						}
						if (!this.DestinationsBySceneAndName[unityDestination.TransitionScene].ContainsKey(unityDestination.TransitionName))
						{
							throw new Exception(string.Format("Error with destination: {0} ({1}) - Could not find transition location {3} ({2})", new object[]
							{
								unityDestination.Name,
								unityDestination.Scene,
								unityDestination.TransitionScene,
								unityDestination.TransitionName
							}));
						}
						unityDestination2 = this.DestinationsBySceneAndName[unityDestination.TransitionScene][unityDestination.TransitionName];
						if (unityDestination2 == destinationCast)
						{
							num = num2;
							from[destinationCast] = unityDestination;
						}
						else if (!minDistances.ContainsKey(unityDestination2) || minDistances[unityDestination2] > num2)
						{
							if (num > minDistances[unityDestination])
							{
								minDistances[unityDestination2] = minDistances[unityDestination];
								from[unityDestination2] = unityDestination;
								if (!activeDestinations.Contains(unityDestination2))
								{
									Debug.Log("Added: Transition " + unityDestination2.Scene + ":" + unityDestination2.Name);
									activeDestinations.Enqueue(unityDestination2);
								}
							}
						}
					}
					if (this.LocalDistances.ContainsKey(unityDestination) && this.LocalDistances[unityDestination].ContainsKey(destinationCast))
					{
						Debug.Log("Found Destination");
						float num3 = num2 + this.LocalDistances[unityDestination][destinationCast];
						if (num > num3)
						{
							num = num3;
							from[destinationCast] = unityDestination;
						}
					}
					else
					{
						if (this.InterestingLocalDistances.ContainsKey(unityDestination))
						{
							Debug.Log("Adding: InterestingLocalDistances");
						}
						else
						{
							Debug.Log("Adding: LocalDistances");
						}
						foreach (KeyValuePair<UnityDestination, float> keyValuePair in this.InterestingLocalDistances.ContainsKey(unityDestination) ? this.InterestingLocalDistances[unityDestination] : (this.LocalDistances.ContainsKey(unityDestination) ? this.LocalDistances[unityDestination] : new Dictionary<UnityDestination, float>()))
						{
							float num4 = num2 + keyValuePair.Value;
							if (num > num4)
							{
								UnityDestination key = keyValuePair.Key;
								if (!minDistances.ContainsKey(key) || minDistances[key] > num4)
								{
									minDistances[key] = num4;
									from[key] = unityDestination;
									if (!activeDestinations.Contains(key))
									{
										Debug.Log("Added: Transition " + key.Scene + ":" + key.Name);
										activeDestinations.Enqueue(key);
									}
								}
							}
						}
					}
				}
			}
		}
		if (from.ContainsKey(destinationCast))
		{
			List<UnityDestination> list = new List<UnityDestination>();
			UnityDestination unityDestination3 = destinationCast;
			while (unityDestination3 != null)
			{
				list.Add(unityDestination3);
				unityDestination3 = from[unityDestination3];
			}
			list.Reverse();
			return new Tuple<float, List<UnityDestination>>(num, list);
		}
		return new Tuple<float, List<UnityDestination>>(float.PositiveInfinity, null);
	}

	/// <summary>
	/// Advances the location toward its route. In the live scene, it moves on by at most one
	/// waypoint, and only once the walker is measured as arrived. In simulation, it spends the
	/// given distance across as many legs as it covers.
	/// </summary>
	public void Move(UnityLocation location, UnityDestination destination, float distance, FLAGGED_LOCATION_ALLOWANCES allowances)
	{
		if (location.Scene == this.CurrentScene && !this.Simulating)
		{
			// Live movement is driven elsewhere. Until the next waypoint measures 0 (within
			// MIN_DISTANCE), nothing changes.
			if (this.Distance(location, location.TravelingTo[location.PathIndex], allowances).Item1 != 0f)
			{
				return;
			}
			// At the last waypoint, travel ends and the location stands at that waypoint with no
			// Second.
			if (location.PathIndex + 1 == location.TravelingTo.Count)
			{
				location.Traveling = false;
				location.First = location.TravelingTo[location.PathIndex];
				location.Scene = location.First.Scene;
				location.Second = null;
				location.DistanceFromFirst = 0f;
				return;
			}
			// At an intermediate waypoint, that waypoint becomes First. The leg to the following
			// waypoint is priced afresh, and it becomes Second.
			location.First = location.TravelingTo[location.PathIndex];
			location.Scene = location.First.Scene;
			location.DistanceFromFirst = 0f;
			distance -= location.DistanceToNextPoint;
			location.DistanceToNextPoint = this.Distance(location.TravelingTo[location.PathIndex], location.TravelingTo[location.PathIndex + 1], allowances).Item1;
			location.PathIndex++;
			location.Second = location.TravelingTo[location.PathIndex];
			return;
		}
		// A walk begun in the live scene (the walker led by its agent, not along legs) goes on in
		// simulation once that scene is left: its legs are planned from where the walker stands.
		if (!location.Traveling)
		{
			this.StartTravel(location, destination, allowances);
		}
		// Each pass either stops partway along the current leg or reaches its end. Example:
		// DistanceToNextPoint 3, distance 5, next leg 4. The waypoint is reached with 2 left, and
		// the walker ends 2 along the next leg with 2 to go.
		while (distance > 0f)
		{
			// The test is strict, so a distance exactly equal to the remaining leg reaches the
			// waypoint.
			if (location.DistanceToNextPoint > distance)
			{
				location.DistanceFromFirst += distance;
				location.DistanceToNextPoint -= distance;
				return;
			}
			// Any distance left over when the route ends is dropped.
			if (location.PathIndex + 1 == location.TravelingTo.Count)
			{
				location.Traveling = false;
				location.First = location.TravelingTo[location.PathIndex];
				location.Scene = location.First.Scene;
				location.Second = null;
				location.DistanceFromFirst = 0f;
				return;
			}
			location.First = location.TravelingTo[location.PathIndex];
			location.Scene = location.First.Scene;
			location.DistanceFromFirst = 0f;
			distance -= location.DistanceToNextPoint;
			location.DistanceToNextPoint = this.Distance(location.TravelingTo[location.PathIndex], location.TravelingTo[location.PathIndex + 1], allowances).Item1;
			location.PathIndex++;
			location.Second = location.TravelingTo[location.PathIndex];
		}
	}

	/// <summary>
	/// The location is set to stand at the destination. Second and the route are left as they were.
	/// With DistanceFromFirst 0, Distance treats it as standing at First.
	/// </summary>
	public void CompleteTravel(UnityLocation location, UnityDestination destination, FLAGGED_LOCATION_ALLOWANCES allowances)
	{
		location.Traveling = false;
		location.First = destination;
		location.DistanceFromFirst = 0f;
		location.Scene = destination.Scene;
	}

	/// <summary>
	/// Plans with NONE as the allowances passed to the search's flag test.
	/// </summary>
	public void StartTravel(UnityLocation location, UnityDestination destination)
	{
		this.StartTravel(location, destination, FLAGGED_LOCATION_ALLOWANCES.NONE);
	}

	public void StartTravel(UnityLocation location, UnityDestination destination, FLAGGED_LOCATION_ALLOWANCES allowances)
	{
		// Traveling is cleared first, so Distance plans from First and Second instead of reading
		// the old route.
		location.Traveling = false;
		Tuple<float, List<UnityDestination>> tuple = this.Distance(location, destination, allowances);
		if (tuple != null && tuple.Item2 != null)
		{
			location.Traveling = true;
			location.PathIndex = 0;
			List<UnityDestination> list = new List<UnityDestination>();
			for (int i = 0; i < tuple.Item2.Count; i++)
			{
				list.Add(tuple.Item2[i]);
			}
			// The path is copied into a new list before it is stored on the location.
			location.TravelingTo = list;
			location.Distances = new float[location.TravelingTo.Count];
			UnityDestination unityDestination = location.First;
			// Distances[0] is measured from First, and each later entry from the waypoint before
			// it. Example: First A, route [B,C] gives Distances [d(A,B), d(B,C)] and Second B.
			for (int j = 0; j < location.TravelingTo.Count; j++)
			{
				location.Distances[j] = this.Distance(unityDestination, location.TravelingTo[j], allowances).Item1;
				unityDestination = location.TravelingTo[j];
			}
			location.Second = location.TravelingTo[0];
			location.DistanceToNextPoint = location.Distances[0];
			return;
		}
		// A null path means the search never reached the destination. The names and scenes of both
		// ends go into the message.
		throw new Exception(string.Concat(new string[]
		{
			"Could not find a path between: ",
			location.First.Name,
			" (",
			location.First.Scene,
			") and ",
			destination.Name,
			" (",
			destination.Scene,
			")"
		}));
	}

	/// <summary>
	/// This static field holds an atlas instance for other code to reach.
	/// </summary>
	public static UnityAtlas CurrentAtlas;

	/// <summary>
	/// When true, Distance and Move ignore the live nav mesh and use only leg bookkeeping.
	/// </summary>
	public bool Simulating;

	/// <summary>
	/// Compared with a location's scene to decide whether live nav mesh measuring applies.
	/// </summary>
	public string CurrentScene;

	public BakedLocations BakedLocationsScenes;

	/// <summary>
	/// Maps a destination to stored costs to other destinations. It is used both as direct finishes
	/// and as search edges.
	/// </summary>
	public Dictionary<UnityDestination, Dictionary<UnityDestination, float>> LocalDistances;

	/// <summary>
	/// Maps scene to name to destination. It resolves transition links and lists a scene's
	/// destinations for plot fan-out.
	/// </summary>
	public Dictionary<string, Dictionary<string, UnityDestination>> DestinationsBySceneAndName;

	/// <summary>
	/// When it has a row for a destination, this row replaces LocalDistances as that destination's
	/// edge set during search.
	/// </summary>
	public Dictionary<UnityDestination, Dictionary<UnityDestination, float>> InterestingLocalDistances;

	/// <summary>
	/// Indexed by pool number, each entry lists that pool's transition destinations.
	/// </summary>
	public List<UnityDestination>[] PoolTransitions;

	/// <summary>
	/// Membership decides whether the pooled shortcut can be tried.
	/// </summary>
	public Dictionary<UnityDestination, int> Pool;

	/// <summary>
	/// Holds the stored cost and path between pooled destinations and transitions, read without
	/// existence checks.
	/// </summary>
	public Dictionary<UnityDestination, Dictionary<UnityDestination, Tuple<float, UnityDestination[]>>> PoolDistances;

	/// <summary>
	/// Subtracted from live nav mesh lengths. Any length within this value counts as zero, meaning
	/// arrived.
	/// </summary>
	public static float MIN_DISTANCE = 0.5f;
}
