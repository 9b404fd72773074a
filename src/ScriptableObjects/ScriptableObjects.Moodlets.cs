/*
 * Defines a moodlet entry with image, base id, texts, a disease flag and related ids in Also, and
 * the Moodlets asset that stores them in its items array.
 */
using System;
using UnityEngine;

namespace ScriptableObjects
{
	[Serializable]
	public class Moodlet
	{
		/// <summary>
		/// Returns Name, which is "New Moodlet" on fresh entries until edited.
		/// </summary>
		public override string ToString()
		{
			return this.Name;
		}

		public Sprite Image;

		public long BaseId;

		public string Description;

		public string DurationText;

		public bool Disease;

		public long[] Also;

		public string Name = "New Moodlet";
	}

	[CreateAssetMenuAttribute(fileName = "Moodlets", menuName = "ScriptableObjects/Moodlets", order = 1)]
	public class Moodlets : ScriptableObject
	{
		public Moodlet[] items;
	}
}
