/*
 * Scene and location pair naming a shop visit spot.
 */
using System;

namespace ScriptableObjects
{
	[Serializable]
	public class ShopVisitSpot
	{
		public string VisitScene;

		public string VisitLocation;
	}
}
