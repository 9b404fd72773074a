/*
 * Holds location state: a scene, a last known position, two destinations, and progress along a
 * traveled list of destinations with their distances.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SocialSimulator.Data;
using UnityEngine;

public class UnityLocation
{

	public string Scene;

	public SerializableVector3 LastKnownLocation;
	public UnityDestination First;
	public UnityDestination Second;
	
	public float DistanceFromFirst;
	public bool Traveling;
	public int PathIndex;
	public List<UnityDestination> TravelingTo;
	public float[] Distances;
	public float DistanceToNextPoint;
	public FLAGGED_LOCATION_ALLOWANCES Allowances;
	/// <summary>
	/// Makes a shallow copy: value fields are copied, but LastKnownLocation, First, Second,
	/// TravelingTo and Distances refer to the same objects as the original, so changing that list
	/// or array affects both.
	/// </summary>
	public UnityLocation Clone()
	{
		return new UnityLocation
		{
			Scene = Scene,
			LastKnownLocation = LastKnownLocation,
			First = First,
			Second = Second,
			DistanceFromFirst =  DistanceFromFirst,
			Traveling = Traveling,
			PathIndex = PathIndex,
			TravelingTo = TravelingTo,
			Distances = Distances,
			DistanceToNextPoint = DistanceToNextPoint,
			Allowances = Allowances
		};
	}
}
