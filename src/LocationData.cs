/*
 * Holds per-location settings edited in the inspector, such as idle timing, idle items,
 * animations, allowances and tags.
 */
using System;
using UnityEngine;

public class LocationData : MonoBehaviour
{
	public int[] DistanceWeb;
	public bool OffMesh;
	public Facing Facing;
	public FLAGGED_LOCATION_ALLOWANCES Allowances;
	public float IdleMinTime;
	public float IdleMaxTime;
	[Header("Right Arm Item")]
	public int IdleItemId;
	public ItemGroup IdleItemGroup;
	[Header("Left Arm Item")]
	public int IdleItemId2;
	public ItemGroup IdleItemGroup2;
	public int IdleAnimation = -1;
	public int IdleTypeOverride = -1;
	public AlternateIdle[] AlternateIdles;
	public DestinationAnimations[] Animations;
	public string[] Tags;

	private void Start()
	{
		// Start and Update both throw, so an enabled LocationData on an active object raises an
		// exception.
		throw new Exception("LocationData should not be running");
	}

	private void Update()
	{
		throw new Exception("LocationData should not be running");
	}
}
