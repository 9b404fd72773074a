/*
 * Contract for tab pages: they add and remove their buttons in Parent's menu.
 */
using UnityEngine;

public abstract class CharacterCreationPage : MonoBehaviour
{
	public CharacterCreationOverlay Parent;

	public abstract void InitSelectables();
	public abstract void ClearSelectables();
}
