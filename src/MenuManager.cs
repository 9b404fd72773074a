using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps a stack of selectable menus and updates only the topmost live one each frame.
/// </summary>
public class MenuManager : MonoBehaviour
{
	public Stack<SelectableMenu>			Menus;

    // Start is called before the first frame update
    private void Start()
    {
		Menus = new Stack<SelectableMenu>();
		Instance = this;
    }

    // Update is called once per frame
    private void Update()
    {
		while (_toRegister.Count > 0)
		{
			Menus.Push(_toRegister.Dequeue());
		}

		// Destroyed or inactive menus are popped until a live one is on top.
		while (Menus.Count > 0 && (!Menus.Peek() || !Menus.Peek().isActiveAndEnabled))
		{
			Menus.Pop();
		}

		if (Menus.Count > 0)
			Menus.Peek().UpdateIfTop();
	}

	private static Queue<SelectableMenu>			_toRegister = new Queue<SelectableMenu>();
	/// <summary>
	/// Static, so menus can register before the manager's Start has run. Entries wait in a queue
	/// until the next Update pushes them, and the last one registered ends up on top.
	/// </summary>
	public static void RegisterMenu(SelectableMenu menu)
	{
		_toRegister.Enqueue(menu);
	}

	public static MenuManager Instance;
}
