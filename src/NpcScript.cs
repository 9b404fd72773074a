/*
 * Walks a NavMeshAgent through Locations in order and loops back to the first. The next
 * destination is set only after the agent arrives within its stopping distance.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class NpcScript : MonoBehaviour
{
	public List<GameObject> Locations;

	private NavMeshAgent _agent;
	private int _nextLocation;
	private bool _moving;

	private const float stopDistanceProportion = 1;

	private void Start()
	{
		_agent = gameObject.GetComponent<NavMeshAgent>();
	}

	private void Update()
	{
		if (!_moving)
		{
			if (Locations.Count > 0)
			{
				// Wraps to the first location after the last one.
				if (Locations.Count == _nextLocation)
				{
					_nextLocation = 0;
				}

				_agent.SetDestination(Locations[_nextLocation].transform.position);
				_moving = true;
				_nextLocation++;
			}
		}
		else
		{
			if (!_agent.pathPending && _agent.remainingDistance <= _agent.stoppingDistance * stopDistanceProportion)
			{
				_moving = false;
			}
		}
	}
}
