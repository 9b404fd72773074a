/*
 * Serializable pattern entry that pairs an integer Types list with four corner sprites.
 */
using System;
using UnityEngine;

namespace ScriptableObjects
{
	[Serializable]
	public class Pattern2
	{
		public int[] Types;

		public Sprite SpriteTL;

		public Sprite SpriteTR;

		public Sprite SpriteBL;

		public Sprite SpriteBR;
	}
}
