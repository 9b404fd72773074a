/*
 * Moves EventSystem focus on Tab from this selected object to FocusAfter, or to FocusBefore while
 * Shift is held. If the target is unset, nothing moves.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MoveFocusOnTab : MonoBehaviour
{
	private EventSystem m_EventSystem;
	/// <summary>
	/// Shared by every instance. Once one object passes focus in a frame, the newly selected object
	/// skips its own check that frame, so focus does not hop a second time on the same Tab.
	/// </summary>
	private static int s_LastTabFrame = -1;

	public GameObject FocusBefore;
	public GameObject FocusAfter;

	// Start is called before the first frame update
	void Start()
	{
		m_EventSystem = EventSystem.current;
	}

	// Update is called once per frame
	void Update()
	{
		if (GameInputManager.Tab && Time.frameCount != s_LastTabFrame && m_EventSystem.currentSelectedGameObject == gameObject)
		{
			s_LastTabFrame = Time.frameCount;
			if (GameInputManager.Shift)
			{
				if (FocusBefore)
					m_EventSystem.SetSelectedGameObject(FocusBefore);
			}
			else
			{
				if (FocusAfter)
					m_EventSystem.SetSelectedGameObject(FocusAfter);
			}
		}
	}
}
