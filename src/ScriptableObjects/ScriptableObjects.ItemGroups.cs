/*
 * Serializable mapping from one ItemGroup value to the item ids it contains.
 */
using System;
using UnityEngine;

namespace ScriptableObjects
{
	[Serializable]
	public class ItemGroupInfo
	{
		public ItemGroup Group;

		public long[] ItemIds;
	}
}
