/*
 * Asset pairing a Plot value with the HouseEntityInfo placements that make up the layout.
 */
using UnityEngine;

namespace ScriptableObjects
{
	[CreateAssetMenuAttribute(fileName = "HouseLayout", menuName = "ScriptableObjects/HouseLayout", order = 1)]
	public class HouseLayout : ScriptableObject
	{
		public long Plot;

		public HouseEntityInfo[] Infos;
	}
}
