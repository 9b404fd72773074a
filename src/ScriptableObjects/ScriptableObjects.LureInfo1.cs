/*
 * Asset listing every LureInfo entry together with an array of NotJunkLevels integers.
 */
using UnityEngine;

namespace ScriptableObjects
{
	[CreateAssetMenuAttribute(fileName = "LureInfos", menuName = "ScriptableObjects/LureInfos", order = 1)]
	public class LureInfos : ScriptableObject
	{
		public LureInfo[] All;

		public int[] NotJunkLevels;
	}
}
