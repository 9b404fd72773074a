/*
 * Asset holding an array of RedeemCode entries, creatable from the ScriptableObjects asset menu.
 */
namespace ScriptableObjects
{
	[UnityEngine.CreateAssetMenuAttribute(fileName = "RedeemCodes", menuName = "ScriptableObjects/RedeemCodes", order = 1)]
	public class RedeemCodes : UnityEngine.ScriptableObject
	{
		public RedeemCode[] All;
	}
}
