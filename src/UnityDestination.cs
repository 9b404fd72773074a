/*
 * Describes destinations. AlternateIdle and DestinationAnimations are inspector-serializable
 * entries with time ranges, animations, held items and tags, and a destination groups them in
 * arrays. UnityDestination holds its position as a Unity Vector3, while UnityDestinationSave
 * mirrors it and holds the position as three plain floats. The constructors convert between the
 * two forms and copy one destination into another. Arrays are passed by reference, so a copy
 * shares the idle, animation and tag arrays of its source.
 */
using System;
using Newtonsoft.Json;
using SocialSimulator.Data;
using UnityEngine;

[Serializable]
public class AlternateIdle
{
	public string[] Tags;
	public long StartTime;
	public long EndTime;
	public int Animation;
	[Header("Right Arm Item")]
	public int ItemId;
	public ItemGroup ItemGroup;
	[Header("Left Arm Item")]
	public int ItemId2;
	public ItemGroup ItemGroup2;
	public float MinTime;
	public float MaxTime;
	public string[] LocationTags;

	public AlternateIdle() { }
}

[Serializable]
public class DestinationAnimations
{
	[HideInInspector] public string name;
	public string Preset;
	public string[] Tags;
	public long DayMinTime;
	public long DayMaxTime;
	public int Animation;
	public float MinTime;
	public float MaxTime;
	[Header("Right Arm Item")]
	public int ItemId;
	public ItemGroup ItemGroup;
	[Header("Left Arm Item")]
	public int ItemId2;
	public ItemGroup ItemGroup2;
	public string[] LocationTags;
	public DestinationAnimations() { }
}

public class UnityDestination
{
	public string Name;
	public string Scene;
	public Vector3 Position;
	public bool OffGrid;
	public Facing Facing;
	public FLAGGED_LOCATION_ALLOWANCES Allowances;
	public float IdleMinTime;
	public float IdleMaxTime;
	public int IdleItemId;
	public ItemGroup IdleItemGroup;
	public int IdleItemId2;
	public ItemGroup IdleItemGroup2;
	public AlternateIdle[] AlternateIdles;
	public DestinationAnimations[] Animations;
	public bool IsTransition;
	public string TransitionScene;
	public string TransitionName;
	public string[] Tags;
	/// <summary>
	/// The -1 default applies only when the parameterless constructor is used; both copying
	/// constructors overwrite it from the source.
	/// </summary>
	public int IdleTypeOverride = -1;
	public int IdleAnimation = -1;
	public bool OnPlot;

	public UnityDestination() { }

	/// <summary>
	/// Copies field by field. Position is a struct, so it is copied by value, but AlternateIdles,
	/// Animations and Tags are arrays shared with toCopy, so editing an element through one
	/// destination shows in the other.
	/// </summary>
	public UnityDestination(UnityDestination toCopy)
	{
		this.AlternateIdles = toCopy.AlternateIdles;
		this.Animations = toCopy.Animations;
		this.Facing = toCopy.Facing;
		this.IdleAnimation = toCopy.IdleAnimation;
		this.IdleItemGroup = toCopy.IdleItemGroup;
		this.IdleItemGroup2 = toCopy.IdleItemGroup2;
		this.IdleItemId = toCopy.IdleItemId;
		this.IdleItemId2 = toCopy.IdleItemId2;
		this.IdleMaxTime = toCopy.IdleMaxTime;
		this.IdleMinTime = toCopy.IdleMinTime;
		this.IdleTypeOverride = toCopy.IdleTypeOverride;
		this.IsTransition = toCopy.IsTransition;
		this.Name = toCopy.Name;
		this.OffGrid = toCopy.OffGrid;
		this.Position = toCopy.Position;
		this.Scene = toCopy.Scene;
		this.Tags = toCopy.Tags;
		this.TransitionName = toCopy.TransitionName;
		this.TransitionScene = toCopy.TransitionScene;
		this.Allowances = toCopy.Allowances;
	}

	/// <summary>
	/// Rebuilds a runtime destination from saved data by turning the saved x, y and z floats into a
	/// new Vector3; the arrays are taken from the save object by reference.
	/// </summary>
	public UnityDestination(UnityDestinationSave toCopy)
	{
		this.AlternateIdles = toCopy.AlternateIdles;
		this.Animations = toCopy.Animations;
		this.Facing = toCopy.Facing;
		this.IdleAnimation = toCopy.IdleAnimation;
		this.IdleItemGroup = toCopy.IdleItemGroup;
		this.IdleItemGroup2 = toCopy.IdleItemGroup2;
		this.IdleItemId = toCopy.IdleItemId;
		this.IdleItemId2 = toCopy.IdleItemId2;
		this.IdleMaxTime = toCopy.IdleMaxTime;
		this.IdleMinTime = toCopy.IdleMinTime;
		this.IdleTypeOverride = toCopy.IdleTypeOverride;
		this.IsTransition = toCopy.IsTransition;
		this.Name = toCopy.Name;
		this.OffGrid = toCopy.OffGrid;
		this.Position = new Vector3(toCopy.Position.x, toCopy.Position.y, toCopy.Position.z);
		this.OnPlot = toCopy.OnPlot;
		this.Scene = toCopy.Scene;
		this.Tags = toCopy.Tags;
		this.TransitionName = toCopy.TransitionName;
		this.TransitionScene = toCopy.TransitionScene;
		this.Allowances = toCopy.Allowances;
	}

	/// <summary>
	/// Joins scene and name with a colon: Scene "Town" and Name "Well" give "Town:Well"; under C#
	/// concatenation, a null part becomes empty.
	/// </summary>
	public override string ToString()
	{
		return Scene + ":" + Name;
	}
}

/// <summary>
/// Mirrors UnityDestination but stores the position as a SerializableVector3. A field added to
/// either type must also be added to the other type and to both converting constructors, or it is
/// lost on conversion.
/// </summary>
public class UnityDestinationSave
{
	public string Name;
	public string Scene;
	public SerializableVector3 Position;
	public bool OffGrid;
	public Facing Facing;
	public FLAGGED_LOCATION_ALLOWANCES Allowances;
	public float IdleMinTime;
	public float IdleMaxTime;
	public int IdleItemId;
	public ItemGroup IdleItemGroup;
	public int IdleItemId2;
	public ItemGroup IdleItemGroup2;
	public AlternateIdle[] AlternateIdles;
	public DestinationAnimations[] Animations;
	public bool IsTransition;
	public string TransitionScene;
	public string TransitionName;
	public string[] Tags;
	public int IdleTypeOverride = -1;
	public int IdleAnimation = -1;
	public bool OnPlot;

	public UnityDestinationSave() { }

	public UnityDestinationSave(UnityDestination toCopy)
	{
		this.AlternateIdles = toCopy.AlternateIdles;
		this.Animations = toCopy.Animations;
		this.Facing = toCopy.Facing;
		this.IdleAnimation = toCopy.IdleAnimation;
		this.IdleItemGroup = toCopy.IdleItemGroup;
		this.IdleItemGroup2 = toCopy.IdleItemGroup2;
		this.IdleItemId = toCopy.IdleItemId;
		this.IdleItemId2 = toCopy.IdleItemId2;
		this.IdleMaxTime = toCopy.IdleMaxTime;
		this.IdleMinTime = toCopy.IdleMinTime;
		this.IdleTypeOverride = toCopy.IdleTypeOverride;
		this.IsTransition = toCopy.IsTransition;
		this.Name = toCopy.Name;
		this.OffGrid = toCopy.OffGrid;
		// Captures the three components at this moment, so later changes to the destination's
		// Vector3 do not reach the save.
		this.Position = new SerializableVector3(toCopy.Position);
		this.OnPlot = toCopy.OnPlot;
		this.Scene = toCopy.Scene;
		this.Tags = toCopy.Tags;
		this.TransitionName = toCopy.TransitionName;
		this.TransitionScene = toCopy.TransitionScene;
		this.Allowances = toCopy.Allowances;
	}

	public override string ToString()
	{
		return Scene + ":" + Name;
	}
}

/// <summary>
/// Holds x, y and z as public floats. Because it is a class, assigning it shares one instance
/// instead of copying the numbers.
/// </summary>
public class SerializableVector3
{
	public float x;
	public float y;
	public float z;

	public SerializableVector3(Vector3 vector3)
	{
		x = vector3.x;
		y = vector3.y;
		z = vector3.z;
	}

	/// <summary>
	/// Returns a new Vector3 built from the stored components, the inverse of the constructor: (1,
	/// 2, 3) in gives (1, 2, 3) back.
	/// </summary>
	public Vector3 ToVector3()
	{
		return new Vector3(x, y, z);
	}
}
