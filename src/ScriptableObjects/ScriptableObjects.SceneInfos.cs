/*
 * Defines a scene entry with tags and a door tag, and the SceneInfos asset that holds every entry.
 */
using System;
using UnityEngine;

namespace ScriptableObjects
{
	[Serializable]
	public class SceneInfo
	{
		/// <summary>
		/// Returns Scene, so an entry prints as its scene name.
		/// </summary>
		public override string ToString()
		{
			return this.Scene;
		}

		public string Scene;

		public string[] Tags;

		public string DoorTag;
	}

	[CreateAssetMenuAttribute(fileName = "SceneInfos", menuName = "ScriptableObjects/SceneInfos", order = 1)]
	public class SceneInfos : ScriptableObject
	{
		public SceneInfo[] All;
	}
}
