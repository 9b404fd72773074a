/*
 * Builds a key-binding screen: for each configured entry it clones a row prefab, resolves three
 * input actions from the player's action asset, and wires rebind, clear and reset buttons for two
 * keyboard-and-mouse bindings and one gamepad binding. Interactive rebinding goes through one
 * shared RebindingOperation field. Starting a new rebind cancels the running one, and completion
 * or cancellation disposes it, re-enables the action and clears GameInputManager.IsRebinding.
 * UpdateDisplay turns each binding's effective path into a readable name and swaps it for a
 * TextMeshPro sprite tag from a table chosen by locale or device. UpdateSelection builds an
 * explicit navigation grid and registers the buttons with the parent tabbed menu; OnEnable
 * rebuilds it and OnDisable removes the row buttons again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

public class ControlsMenu : MonoBehaviour
{
	/// <summary>
	/// Cloned once per entry in Infos during Start, under ButtonListParent.
	/// </summary>
	public RebindControl RebindControlPrefab;

	public Transform ButtonListParent;

	public TabbedMenu Parent;

	/// <summary>
	/// Each entry names three actions and, for each, which binding to show, counted only among that
	/// action's bindings in the matching group. Start fills in the resolved InputAction fields and
	/// the RebindControl row.
	/// </summary>
	public RebindButtonInfo[] Infos;

	public ScrollRect ScrollRect;

	public Button ResetBindingsButton;

	/// <summary>
	/// Start appends one row per Infos entry in order, and UpdateSelection treats each element as
	/// one row of the navigation grid.
	/// </summary>
	public List<RebindControl> LeftColumn;

	/// <summary>
	/// The one interactive rebind in progress, or null; shared by every row, so at most one rebind
	/// is tracked at a time.
	/// </summary>
	private InputActionRebindingExtensions.RebindingOperation rebindOperation;

	/// <summary>
	/// Keys are the upper-cased result of ToHumanReadableString with OmitDevice, and values are
	/// sprite tags for the default sprite asset. A name with no key is shown as plain text; for
	/// example "Space" becomes "SPACE" and maps to the Space sprite.
	/// </summary>
	private Dictionary<string, string> KeyboardStrings = new Dictionary<string, string>()
	{
		// Numbers
		{
			"0",
			"<sprite name=\"0\">"
		},
		{
			"1",
			"<sprite name=\"1\">"
		},
		{
			"2",
			"<sprite name=\"2\">"
		},
		{
			"3",
			"<sprite name=\"3\">"
		},
		{
			"4",
			"<sprite name=\"4\">"
		},
		{
			"5",
			"<sprite name=\"5\">"
		},
		{
			"6",
			"<sprite name=\"6\">"
		},
		{
			"7",
			"<sprite name=\"7\">"
		},
		{
			"8",
			"<sprite name=\"8\">"
		},
		{
			"9",
			"<sprite name=\"9\">"
		},
		// Numpad
		{
			"NUMPAD 0",
			"<sprite name=\"0\">"
		},
		{
			"NUMPAD 1",
			"<sprite name=\"1\">"
		},
		{
			"NUMPAD 2",
			"<sprite name=\"2\">"
		},
		{
			"NUMPAD 3",
			"<sprite name=\"3\">"
		},
		{
			"NUMPAD 4",
			"<sprite name=\"4\">"
		},
		{
			"NUMPAD 5",
			"<sprite name=\"5\">"
		},
		{
			"NUMPAD 6",
			"<sprite name=\"6\">"
		},
		{
			"NUMPAD 7",
			"<sprite name=\"7\">"
		},
		{
			"NUMPAD 8",
			"<sprite name=\"8\">"
		},
		{
			"NUMPAD 9",
			"<sprite name=\"9\">"
		},
		// Function keys
		{
			"F1",
			"<sprite name=\"F1\">"
		},
		{
			"F2",
			"<sprite name=\"F2\">"
		},
		{
			"F3",
			"<sprite name=\"F3\">"
		},
		{
			"F4",
			"<sprite name=\"F4\">"
		},
		{
			"F5",
			"<sprite name=\"F5\">"
		},
		{
			"F6",
			"<sprite name=\"F6\">"
		},
		{
			"F7",
			"<sprite name=\"F7\">"
		},
		{
			"F8",
			"<sprite name=\"F8\">"
		},
		{
			"F9",
			"<sprite name=\"F9\">"
		},
		{
			"F10",
			"<sprite name=\"F10\">"
		},
		{
			"F11",
			"<sprite name=\"F11\">"
		},
		{
			"F12",
			"<sprite name=\"F12\">"
		},
		// Modifier keys
		{
			"LEFT ALT",
			"<sprite name=\"Alt\">"
		},
		{
			"RIGHT ALT",
			"<sprite name=\"Alt\">"
		},
		{
			"CONTROL",
			"<sprite name=\"Ctrl\">"
		},
		{
			"LEFT CONTROL",
			"<sprite name=\"Ctrl\">"
		},
		{
			"RIGHT CONTROL",
			"<sprite name=\"Ctrl\">"
		},
		// Mouse buttons
		{
			"LEFT BUTTON",
			"<sprite name=\"LeftMouse\">"
		},
		{
			"RIGHT BUTTON",
			"<sprite name=\"RightMouse\">"
		},
		{
			"MIDDLE BUTTON",
			"<sprite name=\"CenterMouse\">"
		},
		// System keys
		{
			"LEFT SYSTEM",
			"<sprite name=\"Window\">"
		},
		{
			"RIGHT SYSTEM",
			"<sprite name=\"Window\">"
		},
		// Letters
		{
			"A",
			"<sprite name=\"A\">"
		},
		{
			"B",
			"<sprite name=\"B\">"
		},
		{
			"C",
			"<sprite name=\"C\">"
		},
		{
			"D",
			"<sprite name=\"D\">"
		},
		{
			"E",
			"<sprite name=\"E\">"
		},
		{
			"F",
			"<sprite name=\"F\">"
		},
		{
			"G",
			"<sprite name=\"G\">"
		},
		{
			"H",
			"<sprite name=\"H\">"
		},
		{
			"I",
			"<sprite name=\"I\">"
		},
		{
			"J",
			"<sprite name=\"J\">"
		},
		{
			"K",
			"<sprite name=\"K\">"
		},
		{
			"L",
			"<sprite name=\"L\">"
		},
		{
			"M",
			"<sprite name=\"M\">"
		},
		{
			"N",
			"<sprite name=\"N\">"
		},
		{
			"O",
			"<sprite name=\"O\">"
		},
		{
			"P",
			"<sprite name=\"P\">"
		},
		{
			"Q",
			"<sprite name=\"Q\">"
		},
		{
			"R",
			"<sprite name=\"R\">"
		},
		{
			"S",
			"<sprite name=\"S\">"
		},
		{
			"T",
			"<sprite name=\"T\">"
		},
		{
			"U",
			"<sprite name=\"U\">"
		},
		{
			"V",
			"<sprite name=\"V\">"
		},
		{
			"W",
			"<sprite name=\"W\">"
		},
		{
			"X",
			"<sprite name=\"X\">"
		},
		{
			"Y",
			"<sprite name=\"Y\">"
		},
		{
			"Z",
			"<sprite name=\"Z\">"
		},
		// Special Ones
		{
			"SPACE",
			"<sprite name=\"Space\">"
		},
		{
			"-",
			"<sprite name=\"-\">"
		},
		{
			"NUMPAD -",
			"<sprite name=\"-\">"
		},
		{
			"NUMPAD +",
			"<sprite name=\"+\">"
		},
		{
			"NUMPAD *",
			"<sprite name=\"*\">"
		},
		{
			"[",
			"<sprite name=\"[\">"
		},
		{
			"]",
			"<sprite name=\"]\">"
		},
		{
			";",
			"<sprite name=\";\">"
		},
		{
			"\\",
			"<sprite name=\"\\\">"
		},
		{
			"NUMPAD \\",
			"<sprite name=\"\\\">"
		},
		{
			"PAGE UP",
			"<sprite name=\"Page Up\">"
		},
		{
			"PAGE DOWN",
			"<sprite name=\"Page Down\">"
		},
		{
			"HOME",
			"<sprite name=\"Home\">"
		},
		{
			"END",
			"<sprite name=\"End\">"
		},
		{
			"LEFT SHIFT",
			"<sprite name=\"Shift\">"
		},
		{
			"RIGHT SHIFT",
			"<sprite name=\"Shift\">"
		},
		{
			"SHIFT",
			"<sprite name=\"Shift\">"
		},
		{
			"ENTER",
			"<sprite name=\"Enter\">"
		},
		{
			"NUMPAD ENTER",
			"<sprite name=\"Enter\">"
		},
		{
			"BACKSPACE",
			"<sprite name=\"Backspace\">"
		},
		{
			"CAPS LOCK",
			"<sprite name=\"Caps Lock\">"
		},
		{
			"TAB",
			"<sprite name=\"Tab\">"
		},
		{
			"NUM LOCK",
			"<sprite name=\"Num Lock\">"
		},
		// Arrow Keys
		{
			"UP ARROW",
			"<sprite name=\"Up\">"
		},
		{
			"DOWN ARROW",
			"<sprite name=\"Down\">"
		},
		{
			"LEFT ARROW",
			"<sprite name=\"Left\">"
		},
		{
			"RIGHT ARROW",
			"<sprite name=\"Right\">"
		},
		// Misc Keys
		{
			"ESCAPE",
			"<sprite name=\"Escape\">"
		}
	};

	/// <summary>
	/// Checked first only when the locale code is exactly "zh"; names missing here fall back to
	/// KeyboardStrings. These tags name the Keyboard_Chinese sprite asset.
	/// </summary>
	private Dictionary<string, string> KeyboardStringsChinese = new Dictionary<string, string>
	{
		{
			"PAGE UP",
			"<sprite=\"Keyboard_Chinese\" name=\"Page Up\">"
		},
		{
			"PAGE DOWN",
			"<sprite=\"Keyboard_Chinese\" name=\"Page Down\">"
		},
		{
			"NUM LOCK",
			"<sprite=\"Keyboard_Chinese\" name=\"Num Lock\">"
		},
		{
			"CAPS LOCK",
			"<sprite=\"Keyboard_Chinese\" name=\"Caps Lock\">"
		}
	};

	/// <summary>
	/// Default gamepad table, used when neither the Steam Deck check nor a PlayStation or Switch
	/// device name matches.
	/// </summary>
	private Dictionary<string, string> XboxStrings = new Dictionary<string, string>
	{
		{
			"LEFT STICK",
			"<sprite=\"Xbox\" name=\"LS\">"
		},
		{
			"RIGHT STICK",
			"<sprite=\"Xbox\" name=\"RS\">"
		},
		{
			"LEFT STICK PRESS",
			"<sprite=\"Xbox\" name=\"L3\">"
		},
		{
			"RIGHT STICK PRESS",
			"<sprite=\"Xbox\" name=\"R3\">"
		},
		{
			"PRIMARYACTION",
			"<sprite=\"Xbox\" name=\"A\">"
		},
		{
			"CANCEL",
			"<sprite=\"Xbox\" name=\"B\">"
		},
		{
			"BUTTON SOUTH",
			"<sprite=\"Xbox\" name=\"A\">"
		},
		{
			"BUTTON EAST",
			"<sprite=\"Xbox\" name=\"B\">"
		},
		{
			"BUTTON NORTH",
			"<sprite=\"Xbox\" name=\"Y\">"
		},
		{
			"BUTTON WEST",
			"<sprite=\"Xbox\" name=\"X\">"
		},
		{
			"LEFT SHOULDER",
			"<sprite=\"Xbox\" name=\"LB\">"
		},
		{
			"RIGHT SHOULDER",
			"<sprite=\"Xbox\" name=\"RB\">"
		},
		{
			"START",
			"<sprite=\"Xbox\" name=\"Start\">"
		},
		{
			"SELECT",
			"<sprite=\"Xbox\" name=\"Select\">"
		},
		{
			"LEFT TRIGGER",
			"<sprite=\"Xbox\" name=\"LT\">"
		},
		{
			"RIGHT TRIGGER",
			"<sprite=\"Xbox\" name=\"RT\">"
		},
		{
			"BACK",
			"<sprite=\"Xbox\" name=\"B\">"
		},
		{
			"D-PAD/UP",
			"<sprite=\"Xbox\" name=\"DU\">"
		},
		{
			"D-PAD/DOWN",
			"<sprite=\"Xbox\" name=\"DD\">"
		},
		{
			"D-PAD/LEFT",
			"<sprite=\"Xbox\" name=\"DL\">"
		},
		{
			"D-PAD/RIGHT",
			"<sprite=\"Xbox\" name=\"DR\">"
		}
	};

	/// <summary>
	/// Has no entries, so on a Steam Deck the gamepad button shows the readable control name
	/// unchanged.
	/// </summary>
	private Dictionary<string, string> SteamdeckStrings = new Dictionary<string, string>();

	/// <summary>
	/// Has no entries, so on a PlayStation device the readable control name is shown unchanged.
	/// </summary>
	private Dictionary<string, string> PlaystationStrings = new Dictionary<string, string>();

	/// <summary>
	/// Face buttons map differently from XboxStrings: BUTTON SOUTH gives the B sprite and BUTTON
	/// EAST the A sprite. The stick direction entries append an arrow character after the stick
	/// sprite.
	/// </summary>
	private Dictionary<string, string> SwitchStrings = new Dictionary<string, string>
	{
		{
			"LEFT STICK",
			"<sprite=\"Switch\" name=\"LS\">"
		},
		{
			"RIGHT STICK",
			"<sprite=\"Switch\" name=\"RS\">"
		},
		{
			"LEFT STICK PRESS",
			"<sprite=\"Switch\" name=\"L3\">"
		},
		{
			"RIGHT STICK PRESS",
			"<sprite=\"Switch\" name=\"R3\">"
		},
		{
			"PRIMARYACTION",
			"<sprite=\"Switch\" name=\"A\">"
		},
		{
			"CANCEL",
			"<sprite=\"Switch\" name=\"B\">"
		},
		{
			"BUTTON SOUTH",
			"<sprite=\"Switch\" name=\"B\">"
		},
		{
			"BUTTON EAST",
			"<sprite=\"Switch\" name=\"A\">"
		},
		{
			"BUTTON NORTH",
			"<sprite=\"Switch\" name=\"X\">"
		},
		{
			"BUTTON WEST",
			"<sprite=\"Switch\" name=\"Y\">"
		},
		{
			"LEFT SHOULDER",
			"<sprite=\"Switch\" name=\"LB\">"
		},
		{
			"RIGHT SHOULDER",
			"<sprite=\"Switch\" name=\"RB\">"
		},
		{
			"START",
			"<sprite=\"Switch\" name=\"Plus\">"
		},
		{
			"SELECT",
			"<sprite=\"Switch\" name=\"Minus\">"
		},
		{
			"LEFT TRIGGER",
			"<sprite=\"Switch\" name=\"ZL\">"
		},
		{
			"RIGHT TRIGGER",
			"<sprite=\"Switch\" name=\"ZR\">"
		},
		{
			"BACK",
			"<sprite=\"Switch\" name=\"B\">"
		},
		{
			"D-PAD/UP",
			"<sprite=\"Switch\" name=\"DU\">"
		},
		{
			"D-PAD/DOWN",
			"<sprite=\"Switch\" name=\"DD\">"
		},
		{
			"D-PAD/LEFT",
			"<sprite=\"Switch\" name=\"DL\">"
		},
		{
			"D-PAD/RIGHT",
			"<sprite=\"Switch\" name=\"DR\">"
		},
		{
			"D-PAD",
			"<sprite=\"Switch\" name=\"Dpad\">"
		},

		{
			"LEFT STICK/LEFT",
			"<sprite=\"Xbox\" name=\"LS\">←"
		},
		{
			"LEFT STICK/RIGHT",
			"<sprite=\"Xbox\" name=\"LS\">→"
		},
		{
			"LEFT STICK/UP",
			"<sprite=\"Xbox\" name=\"LS\">↑"
		},
		{
			"LEFT STICK/DOWN",
			"<sprite=\"Xbox\" name=\"LS\">↓"
		},
		{
			"RIGHT STICK/LEFT",
			"<sprite=\"Xbox\" name=\"RS\">←"
		},
		{
			"RIGHT STICK/RIGHT",
			"<sprite=\"Xbox\" name=\"RS\">→"
		},
		{
			"RIGHT STICK/UP",
			"<sprite=\"Xbox\" name=\"RS\">↑"
		},
		{
			"RIGHT STICK/DOWN",
			"<sprite=\"Xbox\" name=\"RS\">↓"
		}
	};

	/// <summary>
	/// Last selected object seen by Update while a gamepad is active, so scrolling happens once per
	/// selection change rather than every frame.
	/// </summary>
	private GameObject _old;

	/// <summary>
	/// Exactly the row buttons this menu added to Parent.Menu, so OnDisable can remove them again.
	/// </summary>
	private List<Selectable> _selectables = new List<Selectable>();

	/// <summary>
	/// Unity calls this after the first OnEnable, so rows and their listeners are created here and
	/// the navigation grid is rebuilt at the end.
	/// </summary>
	private void Start()
	{
		PlayerInput playerInput = GameInputManager.Instance.PlayerInput;
		ResetBindingsButton.onClick.AddListener(ResetBindings);

		RebindButtonInfo[] infos = Infos;
		foreach (RebindButtonInfo info in infos)
		{
			// FindAction returns null for an unknown name; the click handlers and UpdateDisplay
			// dereference these actions, so every name in Infos must exist in the asset.
			info.InputActionKeyboard0 = playerInput.actions.FindAction(info.ActionKeyboard0);
			info.InputActionKeyboard1 = playerInput.actions.FindAction(info.ActionKeyboard1);
			info.InputActionGamepad = playerInput.actions.FindAction(info.ActionGamepad);

			int bindingsCount = 3;
			// Bindings are picked with string.Contains on each binding's groups string, so these
			// names must match the control scheme groups used in the asset.
			string groupKeyboard0 = "Mouse And Keyboard";
			string groupKeyboard1 = "Mouse And Keyboard";
			string groupGamepad = "Gamepad";
			// Declared inside the loop body, so each row's handlers capture that row's own actions
			// and indices.
			int indexKeyboard0 = info.IndexKeyboard0;
			int indexKeyboard1 = info.IndexKeyboard1;
			int indexGamepad = info.IndexGamepad;
			InputAction actionKeyboard0 = info.InputActionKeyboard0;
			InputAction actionKeyboard1 = info.InputActionKeyboard1;
			InputAction actionGamepad = info.InputActionGamepad;
			info.RebindControl = Instantiate(RebindControlPrefab, ButtonListParent);
			LeftColumn.Add(info.RebindControl);
			// Fills the row's texts before any button can be pressed.
			UpdateDisplay(info);
			RebindButtonInfo thisInfo = info;
			info.RebindControl.ButtonKeyboard0Rebind.onClick.AddListener(delegate
			{
				// Cancel runs the old operation's OnCancel callback, CancelRebind, which
				// re-enables its action, disposes it and sets the field to null before the new
				// operation is assigned.
				if (rebindOperation != null)
				{
					GameInputManager.IsRebinding = false;
					rebindOperation.Cancel();
				}

				// Pairs each binding with its absolute position, keeps those whose groups contain
				// the keyboard group, and takes the indexKeyboard0-th match. For bindings [Space
				// kb, buttonSouth gamepad, Enter kb] and index 1, the matches sit at 0 and 2, so 2
				// is used; ElementAt throws if there are too few matches.
				int bindingIndexKeyboard = actionKeyboard0.bindings.Select((InputBinding x, int n) => new { x, n }).Where(binding => binding.x.groups.Contains(groupKeyboard0)).ElementAt(indexKeyboard0)
					.n;
				// The Input System will not start an interactive rebind on an enabled action;
				// RebindCompleted or CancelRebind enables it again.
				actionKeyboard0.Disable();
				// Only a value action bound directly, with no composite involved, may pick up
				// individual stick axes; buttons and composite parts take the other branch, which
				// also excludes the four stick axis controls.
				if (actionKeyboard0.type == InputActionType.Value && !actionKeyboard0.bindings[bindingIndexKeyboard].isComposite && !actionKeyboard0.bindings[bindingIndexKeyboard].isPartOfComposite)
				{
					// Mouse position and delta are excluded so moving the mouse does not complete
					// the rebind; after a match the operation waits 0.1 s for a better candidate.
					rebindOperation = actionKeyboard0.PerformInteractiveRebinding(bindingIndexKeyboard).WithControlsExcluding("<Mouse>/position").WithControlsExcluding("<Mouse>/delta")
						.OnMatchWaitForAnother(0.1f)
						.OnComplete(delegate
						{
							RebindCompleted(thisInfo);
						})
						.OnCancel(delegate
						{
							CancelRebind(thisInfo);
						});
				}
				else
				{
					rebindOperation = actionKeyboard0.PerformInteractiveRebinding(bindingIndexKeyboard).WithControlsExcluding("<Mouse>/position").WithControlsExcluding("<Mouse>/delta")
						.WithControlsExcluding("<Gamepad>/leftStick/x")
						.WithControlsExcluding("<Gamepad>/leftStick/y")
						.WithControlsExcluding("<Gamepad>/rightStick/x")
						.WithControlsExcluding("<Gamepad>/rightStick/y")
						.OnMatchWaitForAnother(0.1f)
						.OnComplete(delegate
						{
							RebindCompleted(thisInfo);
						})
						.OnCancel(delegate
						{
							CancelRebind(thisInfo);
						});
				}

				// Set just before Start so other code sees rebinding as active; RebindCompleted
				// and CancelRebind clear it.
				GameInputManager.IsRebinding = true;
				rebindOperation.Start();
			});
			// Clear applies an override with an empty path, leaving the slot unbound; it does not
			// save, since only RebindCompleted and ResetBindings call SaveKeyBindings.
			info.RebindControl.ButtonKeyboard0Clear.onClick.AddListener(delegate
			{
				int bindingIndex = actionKeyboard0.bindings.Select((InputBinding x, int n) => new { x, n }).Where(binding => binding.x.groups.Contains(groupKeyboard0)).ElementAt(indexKeyboard0)
					.n;
				actionKeyboard0.ApplyBindingOverride(bindingIndex, "");
				UpdateDisplay(info);
			});
			// Removing the override restores the path from the asset; this is also not saved here.
			info.RebindControl.ButtonKeyboard0Reset.onClick.AddListener(delegate
			{
				int bindingIndex2 = actionKeyboard0.bindings.Select((InputBinding x, int n) => new { x, n }).Where(binding => binding.x.groups.Contains(groupKeyboard0)).ElementAt(indexKeyboard0)
					.n;
				actionKeyboard0.RemoveBindingOverride(bindingIndex2);
				UpdateDisplay(info);
			});
			if (bindingsCount > 1)
			{
				info.RebindControl.ButtonKeyboard1Rebind.onClick.AddListener(delegate
				{
					if (rebindOperation != null)
					{
						GameInputManager.IsRebinding = false;
						rebindOperation.Cancel();
					}

					// The second keyboard slot uses the same index lookup but has no value-action
					// branch, so only mouse position and delta are excluded.
					int bindingIndexKeyboard2 = actionKeyboard1.bindings.Select((InputBinding x, int n) => new { x, n }).Where(binding => binding.x.groups.Contains(groupKeyboard1)).ElementAt(indexKeyboard1)
						.n;
					actionKeyboard1.Disable();
					rebindOperation = actionKeyboard1.PerformInteractiveRebinding(bindingIndexKeyboard2).WithControlsExcluding("<Mouse>/position").WithControlsExcluding("<Mouse>/delta")
						.OnMatchWaitForAnother(0.1f)
						.OnComplete(delegate
						{
							RebindCompleted(thisInfo);
						})
						.OnCancel(delegate
						{
							CancelRebind(thisInfo);
						});
					GameInputManager.IsRebinding = true;
					rebindOperation.Start();
				});
				info.RebindControl.ButtonKeyboard1Clear.onClick.AddListener(delegate
				{
					int bindingIndex3 = actionKeyboard1.bindings.Select((InputBinding x, int n) => new { x, n }).Where(binding => binding.x.groups.Contains(groupKeyboard1)).ElementAt(indexKeyboard1)
						.n;
					actionKeyboard1.ApplyBindingOverride(bindingIndex3, "");
					UpdateDisplay(thisInfo);
				});
				info.RebindControl.ButtonKeyboard1Reset.onClick.AddListener(delegate
				{
					int bindingIndex4 = actionKeyboard1.bindings.Select((InputBinding x, int n) => new { x, n }).Where(binding => binding.x.groups.Contains(groupKeyboard1)).ElementAt(indexKeyboard1)
						.n;
					actionKeyboard1.RemoveBindingOverride(bindingIndex4);
					UpdateDisplay(thisInfo);
				});
				info.RebindControl.ButtonGamepadRebind.onClick.AddListener(delegate
				{
					if (rebindOperation != null)
					{
						GameInputManager.IsRebinding = false;
						rebindOperation.Cancel();
					}

					// The gamepad slot is chosen among bindings whose groups contain "Gamepad",
					// counted by indexGamepad.
					int bindingIndexGamepad = actionGamepad.bindings.Select((InputBinding x, int n) => new { x, n }).Where(binding => binding.x.groups.Contains(groupGamepad)).ElementAt(indexGamepad)
						.n;
					actionGamepad.Disable();
					rebindOperation = actionGamepad.PerformInteractiveRebinding(bindingIndexGamepad).WithControlsExcluding("<Mouse>/position").WithControlsExcluding("<Mouse>/delta")
						.OnMatchWaitForAnother(0.1f)
						.OnComplete(delegate
						{
							RebindCompleted(thisInfo);
						})
						.OnCancel(delegate
						{
							CancelRebind(thisInfo);
						});
					GameInputManager.IsRebinding = true;
					rebindOperation.Start();
				});
				info.RebindControl.ButtonGamepadClear.onClick.AddListener(delegate
				{
					int bindingIndex5 = actionGamepad.bindings.Select((InputBinding x, int n) => new { x, n }).Where(binding => binding.x.groups.Contains(groupGamepad)).ElementAt(indexGamepad)
						.n;
					actionGamepad.ApplyBindingOverride(bindingIndex5, "");
					UpdateDisplay(thisInfo);
				});
				info.RebindControl.ButtonGamepadReset.onClick.AddListener(delegate
				{
					int bindingIndex6 = actionGamepad.bindings.Select((InputBinding x, int n) => new { x, n }).Where(binding => binding.x.groups.Contains(groupGamepad)).ElementAt(indexGamepad)
						.n;
					actionGamepad.RemoveBindingOverride(bindingIndex6);
					UpdateDisplay(thisInfo);
				});
			}
			else
			{
				info.RebindControl.ButtonKeyboard1Rebind.gameObject.SetActive(value: false);
				info.RebindControl.ButtonKeyboard1Clear.gameObject.SetActive(value: false);
				info.RebindControl.ButtonKeyboard1Reset.gameObject.SetActive(value: false);
				info.RebindControl.ButtonGamepadRebind.gameObject.SetActive(value: false);
				info.RebindControl.ButtonGamepadClear.gameObject.SetActive(value: false);
				info.RebindControl.ButtonGamepadReset.gameObject.SetActive(value: false);
			}
		}

		// Runs again here because the OnEnable call before Start saw no rows; LeftColumn now holds
		// every row.
		UpdateSelection();
		// A normalized position of 1 scrolls the list to the top.
		ScrollRect.verticalNormalizedPosition = 1f;
	}

	/// <summary>
	/// Removes every override in the whole action asset, not only the bindings listed in Infos,
	/// then saves and refreshes every row.
	/// </summary>
	private void ResetBindings()
	{
		GameInputManager.Instance.PlayerInput.actions.RemoveAllBindingOverrides();
		GameInputManager.SaveKeyBindings();
		RebindButtonInfo[] infos = Infos;
		foreach (RebindButtonInfo info in infos)
		{
			UpdateDisplay(info);
		}
	}

	/// <summary>
	/// Uses the action stored in the finished operation, which is the one disabled when the rebind
	/// started, and falls back to the row's first keyboard action if the field is already null. The
	/// new binding is shown and saved before the flag is cleared.
	/// </summary>
	private void RebindCompleted(RebindButtonInfo info)
	{
		InputAction disabledAction = info.InputActionKeyboard0;
		if (rebindOperation != null)
		{
			disabledAction = rebindOperation.action ?? disabledAction;
			rebindOperation.Dispose();
			rebindOperation = null;
		}

		disabledAction.Enable();
		UpdateDisplay(info);
		GameInputManager.SaveKeyBindings();
		GameInputManager.IsRebinding = false;
	}

	/// <summary>
	/// Same cleanup as RebindCompleted but without refreshing or saving, since a cancelled rebind
	/// leaves the binding as it was.
	/// </summary>
	private void CancelRebind(RebindButtonInfo info)
	{
		InputAction disabledAction = info.InputActionKeyboard0;
		if (rebindOperation != null)
		{
			disabledAction = rebindOperation.action ?? disabledAction;
			rebindOperation.Dispose();
			rebindOperation = null;
		}

		disabledAction.Enable();
		GameInputManager.IsRebinding = false;
	}

	/// <summary>
	/// Returns early for entries whose row has not been created yet.
	/// </summary>
	private void UpdateDisplay(RebindButtonInfo info)
	{
		if (info.RebindControl == null)
		{
			return;
		}

		if (!string.IsNullOrEmpty(info.ControlStringId))
		{
			// The localized string is used as a format string with info.Parameters filling its
			// placeholders.
			info.RebindControl.Title.text = string.Format(GameData.GetLocalizedUIString(info.ControlStringId), info.Parameters);
		}

		int bindingIndexKeyboard0 = info.InputActionKeyboard0.bindings.Select((InputBinding x, int n) => new { x, n }).Where(binding => binding.x.groups.Contains("Mouse And Keyboard")).ElementAt(info.IndexKeyboard0)
			.n;
		// effectivePath includes any override, so a cleared slot has an empty path and the button
		// shows an empty string.
		string stringKeyboard0 = InputControlPath.ToHumanReadableString(info.InputActionKeyboard0.bindings[bindingIndexKeyboard0].effectivePath, InputControlPath.HumanReadableStringOptions.OmitDevice);

		// Exact match only; a code such as "zh-Hans" uses the default keyboard table.
		if (LocalizationSettings.SelectedLocale.Identifier.Code == "zh")
		{
			// For example "Caps Lock" upper-cases to "CAPS LOCK" and takes the Chinese sprite,
			// while "A" is missing there and falls through to KeyboardStrings.
			if (KeyboardStringsChinese.ContainsKey(stringKeyboard0.ToUpper()))
			{
				stringKeyboard0 = KeyboardStringsChinese[stringKeyboard0.ToUpper()];
			}
			else if (KeyboardStrings.ContainsKey(stringKeyboard0.ToUpper()))
			{
				stringKeyboard0 = KeyboardStrings[stringKeyboard0.ToUpper()];
			}
		}
		else if (KeyboardStrings.ContainsKey(stringKeyboard0.ToUpper()))
		{
			stringKeyboard0 = KeyboardStrings[stringKeyboard0.ToUpper()];
		}

		// Whatever the lookup produced, sprite tag or plain name, becomes the button text.
		info.RebindControl.ButtonKeyboard0Text.text = stringKeyboard0;
		// The second keyboard slot is resolved the same way but from InputActionKeyboard1 and
		// IndexKeyboard1.
		int bindingIndexKeyboard = info.InputActionKeyboard1.bindings.Select((InputBinding x, int n) => new { x, n }).Where(binding => binding.x.groups.Contains("Mouse And Keyboard")).ElementAt(info.IndexKeyboard1)
			.n;
		string stringKeyboard = InputControlPath.ToHumanReadableString(info.InputActionKeyboard1.bindings[bindingIndexKeyboard].effectivePath, InputControlPath.HumanReadableStringOptions.OmitDevice);

		if (LocalizationSettings.SelectedLocale.Identifier.Code == "zh")
		{
			if (KeyboardStringsChinese.ContainsKey(stringKeyboard.ToUpper()))
			{
				stringKeyboard = KeyboardStringsChinese[stringKeyboard.ToUpper()];
			}
			else if (KeyboardStrings.ContainsKey(stringKeyboard.ToUpper()))
			{
				stringKeyboard = KeyboardStrings[stringKeyboard.ToUpper()];
			}
		}
		else if (KeyboardStrings.ContainsKey(stringKeyboard.ToUpper()))
		{
			stringKeyboard = KeyboardStrings[stringKeyboard.ToUpper()];
		}

		info.RebindControl.ButtonKeyboard1Text.text = stringKeyboard;
		int bindingIndexGamepad = info.InputActionGamepad.bindings.Select((InputBinding x, int n) => new { x, n }).Where(binding => binding.x.groups.Contains("Gamepad")).ElementAt(info.IndexGamepad)
			.n;
		string stringGamepad = InputControlPath.ToHumanReadableString(info.InputActionGamepad.bindings[bindingIndexGamepad].effectivePath, InputControlPath.HumanReadableStringOptions.OmitDevice);

		// The controller type is judged from the first paired device's ToString; with no devices
		// the name is empty and the Xbox table applies unless the Steam Deck check matches.
		var input = GameInputManager.Instance.PlayerInput;
		var device = input.devices.Count > 0 ? input.devices[0].ToString() : string.Empty;
		Dictionary<string, string> dict = XboxStrings;
		// The Steam Deck check comes first and overrides any device name match.
		if (FarmSceneManager.IsSteamDeck())
		{
			dict = SteamdeckStrings;
		}
		else if (device == GameInputManager.PlaystationControllerDeviceName || device == GameInputManager.PlaystationControllerDualSense)
		{
			dict = PlaystationStrings;
		}
		else if (device == GameInputManager.SwitchControllerDeviceName)
		{
			dict = SwitchStrings;
		}

		if (dict.ContainsKey(stringGamepad.ToUpper()))
		{
			stringGamepad = dict[stringGamepad.ToUpper()];
		}
		info.RebindControl.ButtonGamepadText.text = stringGamepad;
	}

	/// <summary>
	/// Refreshes every row on each frame where GameInputManager reports a scheme switch; the flag
	/// is only read here.
	/// </summary>
	private void Update()
	{
		if (GameInputManager.SwitchedControlScheme)
		{
			RebindButtonInfo[] infos = Infos;
			foreach (RebindButtonInfo info in infos)
			{
				UpdateDisplay(info);
			}
		}

		// With a gamepad, a newly selected button is scrolled into view, but only if it lies under
		// the scroll rect.
		if (GameInputManager.GamepadActive && _old != EventSystem.current.currentSelectedGameObject)
		{
			_old = EventSystem.current.currentSelectedGameObject;
			if (_old != null)
			{
				RectTransform component = _old.GetComponent<RectTransform>();
				// The bool cast is Unity's null check, which also treats a destroyed component as
				// missing.
				if ((bool)component && _old.transform.IsChildOf(ScrollRect.transform))
				{
					GameData.PutItemInContentInView(component, ScrollRect.content, ScrollRect.viewport);
				}
			}
		}
	}

	private void Awake()
	{
	}

	/// <summary>
	/// Rebuilds Parent.Menu from scratch: reset button first, then nine buttons per row in
	/// row-major order. Up leads to the same column in the row above, or to the reset button from
	/// the first row; left, right and down are null at the edges. For row 1, column 4 that gives up
	/// row 0 column 4, left column 3, right column 5 and down row 2 column 4 if that row exists.
	/// </summary>
	private void UpdateSelection()
	{
		// Clearing drops anything else Parent.Menu held, so the menu afterwards contains only this
		// screen's buttons.
		Parent.Menu.Clear();
		_selectables.Clear();
		Parent.Menu.Add(ResetBindingsButton);
		Selectable[][] array = new Selectable[LeftColumn.Count][];
		for (int i = 0; i < array.Length; i++)
		{
			if (i == 0)
			{
				// Set only inside the loop, so with no rows the reset button's navigation is left
				// unchanged; Parent.TabButtons needs at least four entries.
				ResetBindingsButton.navigation = new Navigation
				{
					mode = Navigation.Mode.Explicit,
					selectOnUp = Parent.TabButtons[3],
					selectOnDown = LeftColumn[0].ButtonKeyboard0Rebind
				};
			}

			// This order fixes the column index used for left, right and same-column up and down
			// links.
			array[i] = new Selectable[9]
			{
				LeftColumn[i].ButtonKeyboard0Rebind,
				LeftColumn[i].ButtonKeyboard0Clear,
				LeftColumn[i].ButtonKeyboard0Reset,
				LeftColumn[i].ButtonKeyboard1Rebind,
				LeftColumn[i].ButtonKeyboard1Clear,
				LeftColumn[i].ButtonKeyboard1Reset,
				LeftColumn[i].ButtonGamepadRebind,
				LeftColumn[i].ButtonGamepadClear,
				LeftColumn[i].ButtonGamepadReset
			};
		}

		for (int j = 0; j < array.Length; j++)
		{
			for (int k = 0; k < array[j].Length; k++)
			{
				array[j][k].navigation = new Navigation
				{
					mode = Navigation.Mode.Explicit,
					selectOnUp = ((j == 0) ? ResetBindingsButton : array[j - 1][k]),
					selectOnLeft = ((k == 0) ? null : array[j][k - 1]),
					selectOnRight = ((k + 1 >= array[j].Length) ? null : array[j][k + 1]),
					selectOnDown = ((j + 1 >= array.Length) ? null : array[j + 1][k])
				};
				Parent.Menu.Add(array[j][k]);
				_selectables.Add(array[j][k]);
			}
		}

		Parent.SetDownSelectable(ResetBindingsButton);
	}

	/// <summary>
	/// On first activation this runs before Start, when no rows exist yet, so only the reset button
	/// is registered until Start rebuilds the grid.
	/// </summary>
	private void OnEnable()
	{
		UpdateSelection();
		ScrollRect.verticalNormalizedPosition = 1f;
	}

	/// <summary>
	/// Cancelling fires CancelRebind, so the action being rebound is enabled again before the
	/// screen hides; then the row buttons added in UpdateSelection are removed from the shared
	/// menu.
	/// </summary>
	private void OnDisable()
	{
		if (rebindOperation != null)
		{
			GameInputManager.IsRebinding = false;
			rebindOperation.Cancel();
		}

		foreach (Selectable selectable in _selectables)
		{
			Parent.Menu.Remove(selectable);
		}
	}
}
