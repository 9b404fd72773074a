/*
 * Serializable named preset wrapping one DestinationAnimations value.
 */
using System;
using UnityEngine;

namespace ScriptableObjects
{
	[Serializable]
	public class LocationAnimationPreset
	{
		public string Name;

		public DestinationAnimations Info;
	}
}
