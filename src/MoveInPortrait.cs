/// <summary>
/// Serializable bundle of UI references for one portrait: image, button and selectable.
/// </summary>
[System.Serializable]
public class MoveInPortrait
{
	public VillagerPortrait			Portrait;

	public UnityEngine.UI.Image		Icon;

	public UnityEngine.UI.Button	Button;
	public UnityEngine.UI.Selectable	Selectable;
}
