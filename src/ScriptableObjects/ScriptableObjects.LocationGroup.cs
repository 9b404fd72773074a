/*
 * Named group of scenes and locations; both arrays start empty rather than null on new instances.
 */
using System;

namespace ScriptableObjects
{
	[Serializable]
	public class LocationGroup
	{
		public string Name = "(new location group)";

		public string[] Scenes = new string[0];

		public string[] Locations = new string[0];
	}
}
