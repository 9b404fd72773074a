/*
 * Opens the tabbed menu at tab 0 when its Button is clicked, and paints its background green while
 * the inventory has focus.
 */
using UnityEngine;
using UnityEngine.UI;

public class MenuButton : MonoBehaviour
{
	public Image					BackgroundImage;

	void Start()
	{
		// Needs a Button on the same GameObject.
		Button myButton = GetComponent<Button>();

		myButton.onClick.AddListener(() =>
		{
			GameData.Instance.OpenTabbedMenu(0);
		});
	}

	void Update()
    {
		if (BackgroundImage)
		{
			if (GameData.Instance && GameData.Instance.InventoryFocused)
				BackgroundImage.color = Color.green;
			else
				BackgroundImage.color = Color.white;
		}
	}
}
