/*
 * Serializable placement of one entity id at integer X and Z coordinates.
 */
using System;
using UnityEngine;

namespace ScriptableObjects
{
	[Serializable]
	public class HouseEntityInfo
	{
		public long EntityId;

		public int X;

		public int Z;
	}
}
