/*
 * Runs the family tab of a tabbed menu. Each time the tab is enabled, it lists the player and the
 * other residents of the player's house in portrait slots and shows the player in the detail pane.
 * Initialize(c) fills that pane for one character: relation label, cosmetics, favorites, a
 * profession dropdown of next-day choices, farmhand task toggles, status bars and, for babies, a
 * tinted portrait material. Because the layout depends on who is shown, explicit gamepad
 * navigation is rebuilt after every change. Each selectable is recorded in _selectables and added
 * to Parent.Menu, and OnDisable removes them again. Addressable handles for the lure icon, baby
 * material and skin palette are kept in fields and released when replaced or on destroy.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using FMODUnity;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.UI;
using ScriptableObjects;
using static SocialParameters;

/// <summary>
/// Start wires the button listeners once. OnEnable and Initialize rebuild the content each time the
/// tab opens or a member is picked.
/// </summary>
public class FamilyTab : MonoBehaviour
{
	/// <summary>
	/// Inspector-set widgets for one member slot. Members[i] always shows _characters[i].
	/// </summary>
	[Serializable]
	public class VillagerUI
	{
		public GameObject Outer;

		public VillagerPortrait Portrait;

		public TextMeshProUGUI Name;

		public VillagerScore Score;

		public Button Button;

		/// <summary>
		/// Its alpha is 0 for the character shown in detail and 0.5 for every other listed member.
		/// </summary>
		public Image Fade;

		/// <summary>
		/// Optional per slot. It is checked with Unity's bool conversion before use, and it is
		/// hidden for babies.
		/// </summary>
		public Button MapButton;
	}

	/// <summary>
	/// One status row. Fill is scaled along x by a ratio, and Icon is only swapped for the
	/// happiness bar.
	/// </summary>
	[Serializable]
	public class StatusBar
	{
		public GameObject Bar;

		public RectTransform Fill;

		public Image Icon;
	}

	/// <summary>
	/// Owning menu. Parent.Menu collects this tab's selectables, and Parent.TabButtons[1] is the up
	/// target for the top of most columns.
	/// </summary>
	public TabbedMenu Parent;

	/// <summary>
	/// Fixed slot array. Characters beyond its length are not shown, and unused slots are hidden in
	/// OnEnable.
	/// </summary>
	public VillagerUI[] Members;

	public TextMeshProUGUI Name;

	public TextMeshProUGUI Relation;

	public CosmeticItemBox[] Cosmetics;

	/// <summary>
	/// Second cosmetics column. Cosmetics2[k] sits to the right of Cosmetics[k] in the navigation
	/// grid, so Cosmetics must be at least as long.
	/// </summary>
	public CosmeticItemBox[] Cosmetics2;

	public InkItemBox[] CosmeticInks;

	public CosmeticItemBox[] DebugCosmetics;

	public Selectable[] BeltIcons;

	/// <summary>
	/// Parallel to BeltIcons and at least as long. A null entry makes that belt icon move down
	/// straight to SkillButton.
	/// </summary>
	public Selectable[] BeltSubIcons;

	public CharacterSpriteReferences FullSprite;

	public Image BabyImage;

	public Sprite BabyBoy;

	public Sprite BabyGirl;

	public Texture BabyMask;

	public Texture3D DefaultSkinTone;

	public GameObject CosmeticsContainer;

	public GameObject CosmeticsContainer2;

	public GameObject StatusPanel;

	public StatusBar HappinessBar;

	public StatusBar HealthBar;

	public StatusBar HungerBar;

	public StatusBar SleepBar;

	public TextMeshProUGUI AgeGroup;

	public RectTransform AgeFill;

	public GameObject AgeBar;

	public GameObject FavoritesContainer;

	public TradeItemBox[] Favorites;

	public GameObject ProfessionPanel;

	public TextMeshProUGUI JobName;

	public TextMeshProUGUI Hours;

	public TextMeshProUGUI Description;

	public TMP_Dropdown2 Dropdown;

	public GameObject FarmTasksPanel;

	public GameObject FarmTasksContent;

	public FarmWorkButton FarmWorkButtonPrefab;

	/// <summary>
	/// Grows by instantiating FarmWorkButtonPrefab when the config lists more farmhand tasks than
	/// there are buttons. Surplus buttons are hidden, not destroyed.
	/// </summary>
	public List<FarmWorkButton> FarmWorkButtons;

	/// <summary>
	/// Every selectable this tab has handed to Parent.Menu, keyed by GameObject so that registering
	/// again overwrites the entry instead of duplicating it. OnDisable removes them all from the
	/// menu.
	/// </summary>
	private Dictionary<GameObject, Selectable> _selectables = new Dictionary<GameObject, Selectable>();

	/// <summary>
	/// Lets Update tell when a farm task button gains selection and must be scrolled into view.
	/// </summary>
	private List<GameObject> _farmWorkObjects = new List<GameObject>();

	/// <summary>
	/// Set after the first farmhand setup so each button gets its click listener only once. Buttons
	/// created later get theirs when they are instantiated.
	/// </summary>
	private bool _buttonsInitialized;

	/// <summary>
	/// Character shown in the detail pane. Initialize sets it, and the dropdown, kick-out, family
	/// tree and farm task handlers read it.
	/// </summary>
	public SocialSimulator.Data.Character DetailCharacter;

	public GameObject PlayerOverlay;

	public GameObject SkillOverlay;

	public SkillsPage SkillsPage;

	public GameObject ExtraCosmetics;

	public GameObject FamilyOverlay;

	/// <summary>
	/// Player first, then the other residents of the player's house in dictionary order. Index i
	/// matches Members[i].
	/// </summary>
	private List<SocialSimulator.Data.Character> _characters;

	public Sprite HappyIcon;

	public Sprite AngryIcon;

	public ScrollRect ScrollRect;

	public ScrollRect FamilyScrollRect;

	public Button SkillButton;

	public Button CalenderButton;

	public Button KickOutButton;

	public Button FamilyTreeButton;

	public Button LureButton;

	public Image LureIcon;

	public Sprite DefaultLureIcon;

	public GameObject LureBarBackground;

	public RectTransform LureBarTransform;

	/// <summary>
	/// Index 0 is applied to map buttons of untracked characters, index 1 to tracked ones.
	/// </summary>
	public ColorBlock[] ColorBlocks;

	/// <summary>
	/// Dropdown options in the same order, so the dropdown value indexes straight into this list.
	/// </summary>
	private List<Profession> _jobs;

	/// <summary>
	/// Handle of the current lure icon. It is released when a new icon succeeds and in OnDestroy.
	/// </summary>
	private AsyncOperationHandle<Sprite>? _spriteHandle;

	private AsyncOperationHandle<Texture3D>? _texture3DHandle;

	/// <summary>
	/// Pairs the baby's material copy with the handle of the asset it was copied from.
	/// ClearMaterial destroys and releases both.
	/// </summary>
	private Tuple<Material, AsyncOperationHandle<Material>?> _materialHandle;

	/// <summary>
	/// Skill boxes registered by UpdateSkillSelectables, kept so that the next call can unregister
	/// them first.
	/// </summary>
	private List<Selectable> SkillButtons = new List<Selectable>();

	/// <summary>
	/// Selection seen in the previous frame, so scrolling only happens on the frame the selection
	/// changes.
	/// </summary>
	private GameObject _prevSelected;

	/// <summary>
	/// Listeners are added only here, so enabling the tab again does not stack handlers.
	/// </summary>
	private void Start()
	{
		for (int i = 0; i < Members.Length; i++)
		{
			// Copy of the loop index so each lambda captures its own slot number rather than the
			// shared loop variable.
			int iLocal = i;
            Members[i].Button.onClick.AddListener(() => ClickCharacter(iLocal));
			if (Members[i].MapButton)
			{
                Members[i].MapButton.onClick.AddListener(() => ClickMapButton(iLocal));
			}
		}
		Dropdown.onValueChanged.AddListener(OnDropdownChanged);
        SkillButton.onClick.AddListener(() => SkillPageClicked());
        KickOutButton.onClick.AddListener(() => KickOutButtonClicked());
		LureButton.onClick.AddListener(() => LureButtonClicked());
        CalenderButton.onClick.AddListener(() => GameData.Instance.OpenCalendarOverlay());
        // DetailCharacter is read at click time, so the tree opens for whoever is shown at that
        // moment.
        FamilyTreeButton.onClick.AddListener(() => GameData.Instance.OpenFamilyTreeOverlay(DetailCharacter));
	}

	/// <summary>
	/// Records a pending job for the next day. Picking the current profession removes the pending
	/// entry, and an out-of-range index or no detail character is ignored. Example: with _jobs =
	/// [current, Farmhand, Retired], value 0 clears NextDayProfessions[c] and value 1 stores
	/// Farmhand.
	/// </summary>
	private void OnDropdownChanged(int value)
	{
		if (_jobs != null && DetailCharacter != null && _jobs.Count > value)
		{
			Profession profession = _jobs[value];
			// The dropdown is only filled when Initialize found DetailCharacter in Professions, so
			// the key is expected here.
			if (profession == GameData.Instance.Professions[DetailCharacter])
			{
				GameData.Instance.NextDayProfessions.Remove(DetailCharacter);
			}
			else
			{
				GameData.Instance.NextDayProfessions[DetailCharacter] = profession;
			}
		}
	}

	/// <summary>
	/// Rebuilds the tab from scratch each time it is shown. It scrolls both lists to the top, shows
	/// the family view instead of skills, rebuilds the member list, shows the player and registers
	/// navigation.
	/// </summary>
	private void OnEnable()
	{
		FamilyScrollRect.verticalNormalizedPosition = 1f;
		ScrollRect.verticalNormalizedPosition = 1f;
		// The entries were removed from Parent.Menu by OnDisable. Everything is registered again
		// below.
		_selectables.Clear();
		SkillOverlay.SetActive(value: false);
		FamilyOverlay.SetActive(value: true);
		_characters = new List<SocialSimulator.Data.Character>();
		// The player always comes first, so Members[0] holds the player and serves as the default
		// right-hand target of many links.
		_characters.Add(GameData.Instance.PlayerCharacter);
		foreach (KeyValuePair<SocialSimulator.Data.Character, House> item in GameData.Instance.CharacterToHouses)
		{
			// The Contains check keeps the player from being listed twice when the player is also
			// mapped to the player house.
			if (GameData.Instance.PlayerHouse == item.Value && !_characters.Contains(item.Key))
			{
				_characters.Add(item.Key);
			}
		}
		int num;
		// num carries over into the next loop, which hides every slot past the last character.
		// With 3 characters and 6 slots, slots 3 to 5 are hidden.
		for (num = 0; num < _characters.Count && num < Members.Length; num++)
		{
			Members[num].Outer.SetActive(value: true);
			Members[num].Name.text = _characters[num].FullName;
			Members[num].Portrait.Character = _characters[num];
			// Characters with no RelationsScore entry show a score of 0.
			Members[num].Score.ShowScore(GameData.Instance.RelationsScore.ContainsKey(_characters[num]) ? GameData.Instance.RelationsScore[_characters[num]] : 0);
			if (Members[num].MapButton)
			{
				if (_characters[num].IsBaby())
				{
					Members[num].MapButton.gameObject.SetActive(value: false);
				}
				else
				{
					Members[num].MapButton.gameObject.SetActive(value: true);
					if (GameData.Instance.Tracking.Contains(_characters[num]))
					{
						Members[num].MapButton.colors = ColorBlocks[1];
					}
					else
					{
						Members[num].MapButton.colors = ColorBlocks[0];
					}
				}
			}
		}
		for (; num < Members.Length; num++)
		{
			Members[num].Outer.SetActive(value: false);
		}
		// Runs before the navigation builders because it sets DetailCharacter and the interactable
		// states they read.
		Initialize(GameData.Instance.PlayerCharacter);
		UpdateBeltSelectables();
		UpdatePlayerSelectables();
		// Farm task buttons form a grid three wide. Up goes three back, or to the dropdown from
		// the first row, and down goes three ahead. Left and right step along the list without
		// stopping at row edges. With 7 buttons, button 4 goes up to 1, down to null because 7 is
		// not less than 7, left to 3 and right to 5.
		if (FarmWorkButtons != null)
		{
			for (int i = 0; i < FarmWorkButtons.Count; i++)
			{
				_selectables[FarmWorkButtons[i].gameObject] = FarmWorkButtons[i].Button;
				_farmWorkObjects.Add(FarmWorkButtons[i].Button.gameObject);
				FarmWorkButtons[i].Button.navigation = new Navigation
				{
					mode = Navigation.Mode.Explicit,
					selectOnUp = ((i >= 3) ? FarmWorkButtons[i - 3].Button : Dropdown),
					selectOnDown = ((i + 3 < FarmWorkButtons.Count) ? FarmWorkButtons[i + 3].Button : null),
					selectOnRight = ((i + 1 < FarmWorkButtons.Count) ? FarmWorkButtons[i + 1].Button : null),
					selectOnLeft = ((i > 0) ? FarmWorkButtons[i - 1].Button : null)
				};
			}
		}
		// Hands every collected selectable to the parent menu.
		foreach (KeyValuePair<GameObject, Selectable> item2 in _selectables)
		{
			Parent.Menu.Add(item2.Value);
		}
		UpdateLureIcon();
	}

	/// <summary>
	/// Prefers the kick-out button while it is visible, otherwise the first usable cosmetic button.
	/// </summary>
	public Selectable GetFirstCosmeticOrKickOut()
	{
		if (KickOutButton.gameObject.activeInHierarchy)
		{
			return KickOutButton;
		}
		return GetFirstCosmetic();
	}

	public Selectable GetLastCosmeticButtonOrKickOut()
	{
		if (KickOutButton.gameObject.activeInHierarchy)
		{
			return KickOutButton;
		}
		return GetLastCosmetic();
	}

	/// <summary>
	/// Returns the first Cosmetics button that is active, enabled and interactable, or null. For a
	/// baby the container is inactive, so every button fails isActiveAndEnabled and the result is
	/// null.
	/// </summary>
	public Selectable GetFirstCosmetic()
	{
		Selectable result = null;
		for (int i = 0; i < Cosmetics.Length; i++)
		{
			if (Cosmetics[i].ThisButton.isActiveAndEnabled && Cosmetics[i].ThisButton.interactable)
			{
				return Cosmetics[i].ThisButton;
			}
		}
		return result;
	}

	/// <summary>
	/// Same scan over Cosmetics2, falling back to GetFirstCosmetic, so the result can still be
	/// null.
	/// </summary>
	public Selectable GetFirstCosmetic2()
	{
		Selectable result = null;
		for (int i = 0; i < Cosmetics2.Length; i++)
		{
			if (Cosmetics2[i].ThisButton.isActiveAndEnabled && Cosmetics2[i].ThisButton.interactable)
			{
				return Cosmetics2[i].ThisButton;
			}
		}
		return result ?? GetFirstCosmetic();
	}

	/// <summary>
	/// Same test as GetFirstCosmetic, scanning from the end, so it returns the lowest usable button
	/// or null.
	/// </summary>
	public Selectable GetLastCosmetic()
	{
		Selectable result = null;
		for (int num = Cosmetics.Length - 1; num >= 0; num--)
		{
			if (Cosmetics[num].ThisButton.isActiveAndEnabled && Cosmetics[num].ThisButton.interactable)
			{
				return Cosmetics[num].ThisButton;
			}
		}
		return result;
	}

	public Selectable GetLastCosmetic2()
	{
		Selectable result = null;
		for (int num = Cosmetics2.Length - 1; num >= 0; num--)
		{
			if (Cosmetics2[num].ThisButton.isActiveAndEnabled && Cosmetics2[num].ThisButton.interactable)
			{
				return Cosmetics2[num].ThisButton;
			}
		}
		return result;
	}

	/// <summary>
	/// Rebuilds explicit navigation for both cosmetic columns and for the family tree, kick-out and
	/// dropdown controls. Each column links up and down to its nearest usable neighbour and skips
	/// slots that are disabled or not interactable. The top of a column falls back to
	/// Parent.TabButtons[1]. The bottom falls back to the first belt icon for the player, or to the
	/// dropdown for anyone else.
	/// </summary>
	public void UpdateCosmeticSelectables()
	{
		// Old entries are dropped first so that the registry and the menu only hold the current
		// set.
		for (int i = 0; i < Cosmetics.Length; i++)
		{
			if (_selectables.ContainsKey(Cosmetics[i].gameObject))
			{
				_selectables.Remove(Cosmetics[i].gameObject);
				Parent.Menu.Remove(Cosmetics[i].gameObject);
			}
		}
		for (int j = 0; j < Cosmetics2.Length; j++)
		{
			if (_selectables.ContainsKey(Cosmetics2[j].gameObject))
			{
				_selectables.Remove(Cosmetics2[j].gameObject);
				Parent.Menu.Remove(Cosmetics2[j].gameObject);
			}
		}
		for (int k = 0; k < Cosmetics.Length; k++)
		{
			_selectables[Cosmetics[k].gameObject] = Cosmetics[k].ThisButton;
			// Example: if Cosmetics[1] is not interactable, Cosmetics[2] goes up to Cosmetics[0].
			// If nothing above is usable, up leads to the tab button.
			Button selectOnUp = Parent.TabButtons[1];
			for (int num = k - 1; num >= 0; num--)
			{
				if (Cosmetics[num].ThisButton.isActiveAndEnabled && Cosmetics[num].ThisButton.interactable)
				{
					selectOnUp = Cosmetics[num].ThisButton;
					break;
				}
			}
			Selectable selectOnDown = ((DetailCharacter == GameData.Instance.PlayerCharacter) ? BeltIcons[0] : Dropdown);
			for (int l = k + 1; l < Cosmetics.Length; l++)
			{
				if (Cosmetics[l].ThisButton.isActiveAndEnabled && Cosmetics[l].ThisButton.interactable)
				{
					selectOnDown = Cosmetics[l].ThisButton;
					break;
				}
			}
			// Right goes to the same row of Cosmetics2 when that slot is visible and interactable,
			// otherwise to the family tree button. Left is left unset, so there is no left move.
			Cosmetics[k].ThisButton.navigation = new Navigation
			{
				mode = Navigation.Mode.Explicit,
				selectOnUp = selectOnUp,
				selectOnDown = selectOnDown,
				selectOnRight = ((k < Cosmetics2.Length && Cosmetics2[k].gameObject.activeInHierarchy && Cosmetics2[k].ThisButton.interactable) ? Cosmetics2[k].ThisButton : FamilyTreeButton)
			};
			Parent.Menu.Add(Cosmetics[k].ThisButton);
			_selectables[Cosmetics[k].gameObject] = Cosmetics[k].ThisButton;
		}
		for (int m = 0; m < Cosmetics2.Length; m++)
		{
			_selectables[Cosmetics2[m].gameObject] = Cosmetics2[m].ThisButton;
			Button selectOnUp = Parent.TabButtons[1];
			for (int num2 = m - 1; num2 >= 0; num2--)
			{
				if (Cosmetics2[num2].ThisButton.isActiveAndEnabled && Cosmetics2[num2].ThisButton.interactable)
				{
					selectOnUp = Cosmetics2[num2].ThisButton;
					break;
				}
			}
			Selectable selectOnDown = ((DetailCharacter == GameData.Instance.PlayerCharacter) ? BeltIcons[0] : Dropdown);
			for (int num3 = m + 1; num3 < Cosmetics2.Length; num3++)
			{
				if (Cosmetics2[num3].ThisButton.isActiveAndEnabled && Cosmetics2[num3].ThisButton.interactable)
				{
					selectOnDown = Cosmetics2[num3].ThisButton;
					break;
				}
			}
			// Every Cosmetics2 row goes right to the family tree button and left to the Cosmetics
			// entry at the same index.
			Cosmetics2[m].ThisButton.navigation = new Navigation
			{
				mode = Navigation.Mode.Explicit,
				selectOnUp = selectOnUp,
				selectOnDown = selectOnDown,
				selectOnRight = FamilyTreeButton,
				selectOnLeft = Cosmetics[m].ThisButton
			};
			Parent.Menu.Add(Cosmetics2[m].ThisButton);
			_selectables[Cosmetics2[m].gameObject] = Cosmetics2[m].ThisButton;
		}
		_selectables[FamilyTreeButton.gameObject] = FamilyTreeButton;
		// Down goes to the first belt icon for the player, otherwise to the kick-out button if
		// visible, else to the dropdown. Right enters the skill boxes while the skill overlay is
		// open, otherwise the first member portrait.
		FamilyTreeButton.navigation = new Navigation
		{
			mode = Navigation.Mode.Explicit,
			selectOnUp = Parent.TabButtons[1],
			selectOnLeft = GetFirstCosmetic2(),
			selectOnRight = (SkillOverlay.activeInHierarchy ? GetFirstSkillBox() : Members[0].Portrait.Selectable),
			selectOnDown = ((DetailCharacter != GameData.Instance.PlayerCharacter) ? ((!KickOutButton.gameObject.activeInHierarchy) ? Dropdown : ((Selectable)KickOutButton)) : ((Selectable)BeltIcons[0]))
		};
		_selectables[KickOutButton.gameObject] = KickOutButton;
		KickOutButton.navigation = new Navigation
		{
			mode = Navigation.Mode.Explicit,
			selectOnLeft = GetLastCosmetic(),
			selectOnRight = Members[0].Portrait.Selectable,
			selectOnDown = Dropdown,
			selectOnUp = FamilyTreeButton
		};
		_selectables[Dropdown.gameObject] = Dropdown;
		// Up mirrors the family tree's down choice. Down enters the farm task grid when it has any
		// buttons.
		Dropdown.navigation = new Navigation
		{
			mode = Navigation.Mode.Explicit,
			selectOnUp = (KickOutButton.gameObject.activeInHierarchy ? KickOutButton : FamilyTreeButton),
			selectOnDown = ((FarmWorkButtons != null && FarmWorkButtons.Count > 0) ? FarmWorkButtons[0].Button : null),
			selectOnRight = Members[0].Portrait.Selectable,
			selectOnLeft = GetLastCosmetic()
		};
	}

	/// <summary>
	/// Up from every belt icon goes to the last Cosmetics button that is active and enabled. Unlike
	/// GetLastCosmetic, this does not check interactable, and the result may be null. The last icon
	/// continues right to the first skill box when the skill overlay is open, else to the first
	/// member portrait.
	/// </summary>
	public void UpdateBeltSelectables()
	{
		Button button = Cosmetics.LastOrDefault((CosmeticItemBox button) => button.ThisButton.isActiveAndEnabled)?.ThisButton;
		for (int i = 0; i < BeltIcons.Length; i++)
		{
			_selectables[BeltIcons[i].gameObject] = BeltIcons[i];
			BeltIcons[i].navigation = new Navigation
			{
				mode = Navigation.Mode.Explicit,
				selectOnUp = button,
				selectOnLeft = ((i - 1 >= 0) ? BeltIcons[i - 1] : null),
				selectOnRight = ((i + 1 < BeltIcons.Length) ? BeltIcons[i + 1] : (SkillOverlay.activeInHierarchy ? GetFirstSkillBox() : Members[0].Portrait.Selectable)),
				selectOnDown = ((BeltSubIcons[i] == null) ? SkillButton : BeltSubIcons[i])
			};
		}
		// The skills and calendar buttons lie below the belt and its sub-icons, side by side.
		_selectables[SkillButton.gameObject] = SkillButton;
		SkillButton.navigation = new Navigation
		{
			mode = Navigation.Mode.Explicit,
			selectOnUp = BeltIcons[0],
			selectOnRight = CalenderButton
		};
		_selectables[CalenderButton.gameObject] = CalenderButton;
		CalenderButton.navigation = new Navigation
		{
			mode = Navigation.Mode.Explicit,
			selectOnUp = BeltIcons[0],
			selectOnLeft = SkillButton
		};
		// Null sub-icon entries are skipped. A sub-icon's left and right point at the neighbouring
		// belt icons, not at neighbouring sub-icons.
		for (int j = 0; j < BeltSubIcons.Length; j++)
		{
			if (!(BeltSubIcons[j] == null))
			{
				_selectables[BeltSubIcons[j].gameObject] = BeltSubIcons[j];
				BeltSubIcons[j].navigation = new Navigation
				{
					mode = Navigation.Mode.Explicit,
					selectOnUp = BeltIcons[j],
					selectOnLeft = ((j - 1 >= 0) ? BeltIcons[j - 1] : null),
					selectOnRight = ((j + 1 < BeltIcons.Length) ? BeltIcons[j + 1] : (SkillOverlay.activeInHierarchy ? GetFirstSkillBox() : Members[0].Portrait.Selectable)),
					selectOnDown = SkillButton
				};
			}
		}
	}

	/// <summary>
	/// Portraits are laid out two per row. Slot i goes up to i-2 and down to i+2, and the first row
	/// goes up to the tab button. Slots 0 and 2 go left to the family tree button. Other slots go
	/// left to the previous slot's map button when it is visible, else to that slot's portrait.
	/// Right goes to the slot's own map button if visible, else to the next portrait. Example: slot
	/// 3, with slot 2's map button shown, goes left to that map button.
	/// </summary>
	public void UpdatePlayerSelectables()
	{
		for (int i = 0; i < Members.Length; i++)
		{
			_selectables[Members[i].Portrait.gameObject] = Members[i].Portrait.Selectable;
			Members[i].Portrait.Selectable.navigation = new Navigation
			{
				mode = Navigation.Mode.Explicit,
				selectOnUp = ((i == 0 || i == 1) ? Parent.TabButtons[1] : Members[i - 2].Portrait.Selectable),
				selectOnLeft = ((i == 0 || i == 2) ? ((Selectable)FamilyTreeButton) : ((!Members[i - 1].MapButton || !Members[i - 1].MapButton.gameObject.activeInHierarchy) ? ((Selectable)Members[i - 1].Portrait.Selectable) : ((Selectable)Members[i - 1].MapButton))),
				selectOnDown = ((i + 2 < Members.Length) ? Members[i + 2].Portrait.Selectable : null),
				selectOnRight = (((bool)Members[i].MapButton && Members[i].MapButton.gameObject.activeInHierarchy) ? ((Selectable)Members[i].MapButton) : ((i + 1 < Members.Length) ? Members[i + 1].Portrait.Selectable : null))
			};
			// A visible map button sits between portrait i and portrait i+1 and shares the
			// portrait's up and down targets.
			if ((bool)Members[i].MapButton && Members[i].MapButton.gameObject.activeInHierarchy)
			{
				_selectables[Members[i].MapButton.gameObject] = Members[i].MapButton;
				Members[i].MapButton.navigation = new Navigation
				{
					mode = Navigation.Mode.Explicit,
					selectOnUp = ((i == 0 || i == 1) ? Parent.TabButtons[1] : Members[i - 2].Portrait.Selectable),
					selectOnDown = ((i + 2 < Members.Length) ? Members[i + 2].Portrait.Selectable : null),
					selectOnRight = ((i + 1 < Members.Length) ? Members[i + 1].Portrait.Selectable : null),
					selectOnLeft = Members[i].Portrait.Selectable
				};
			}
		}
	}

	/// <summary>
	/// Returns the first box of the first skill row whose first box has a perk sprite, or null when
	/// no row has one.
	/// </summary>
	private Selectable GetFirstSkillBox()
	{
		Selectable result = null;
		for (int i = 0; i < SkillsPage.Infos.Length; i++)
		{
			Button button = SkillsPage.Infos[i].Boxes[0].Button;
			if (SkillsPage.Infos[i].Boxes[0].PerkImage.sprite != null)
			{
				result = button;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Shows the lure named by the player's Lure stat, an item id where 0 means none. Its image
	/// path goes through SpriteReferences. A succeeded handle replaces the stored one after the old
	/// handle is released, and a failed handle is released at once. When no handle is returned, the
	/// sprite is used directly.
	/// </summary>
	private void UpdateLureIcon()
	{
		long stat = GameData.Instance.PlayerCharacter.GetStat("Lure", 0L);
		if (GameData.Instance.PlayerCharacter.GetStat("Lure", 0L) != 0L)
		{
			LureIcon.color = new Color(1f, 1f, 1f, 1f);
			BaseItem baseItem = BaseItem.AllItemsById[stat];
			string text = AbstractItemBox.BaseValue(baseItem, "Image", string.Empty);
			if (SpriteReferences.ValidPath(text))
			{
				Tuple<Sprite, AsyncOperationHandle<Sprite>?> tuple = SpriteReferences.Load(text);
				if (tuple != null)
				{
					if (tuple.Item2.HasValue)
					{
						if (tuple.Item2.Value.Status == AsyncOperationStatus.Succeeded)
						{
							LureIcon.sprite = tuple.Item2.Value.Result;
							if (_spriteHandle.HasValue)
							{
								Addressables.Release(_spriteHandle.Value);
							}
							_spriteHandle = tuple.Item2;
						}
						else
						{
							Addressables.Release(tuple.Item2.Value);
						}
					}
					else
					{
						LureIcon.sprite = tuple.Item1;
					}
				}
			}
			else
			{
				LureIcon.sprite = null;
			}
			LureBarBackground.SetActive(value: true);
			// Bar width is LureDurability over the item's base Durability. Example: 30 of 120
			// gives a scale of 0.25.
			LureBarTransform.localScale = new Vector3((float)GameData.Instance.PlayerCharacter.GetStat("LureDurability") / (float)baseItem.BaseStats["Durability"], 1f, 1f);
		}
		else
		{
			// A half-transparent default icon with no bar marks that no lure is equipped.
			LureIcon.color = new Color(1f, 1f, 1f, 0.5f);
			LureIcon.sprite = DefaultLureIcon;
			LureBarBackground.SetActive(value: false);
		}
	}

	/// <summary>
	/// Takes every registered selectable out of the parent menu. _selectables itself is cleared on
	/// the next OnEnable.
	/// </summary>
	private void OnDisable()
	{
		foreach (KeyValuePair<GameObject, Selectable> selectable in _selectables)
		{
			Parent.Menu.Remove(selectable.Value);
		}
	}

	/// <summary>
	/// On the frame the selection changes, scrolls a newly selected farm task button into the task
	/// scroll view, and a newly selected member or map button into the family list.
	/// </summary>
	private void Update()
	{
		if (_prevSelected != EventSystem.current.currentSelectedGameObject && _farmWorkObjects.Contains(EventSystem.current.currentSelectedGameObject))
		{
			GameData.PutItemInContentInView(EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>(), FarmTasksContent.GetComponent<RectTransform>(), ScrollRect.GetComponent<RectTransform>());
		}
		if (_prevSelected != EventSystem.current.currentSelectedGameObject)
		{
			bool flag = false;
			VillagerUI[] members = Members;
			foreach (VillagerUI vUI in members)
			{
				// Either a member button or a map button being selected triggers the family list
				// scroll.
				if ((bool)vUI.Button && vUI.Button.gameObject == EventSystem.current.currentSelectedGameObject)
				{
					flag = true;
				}
				if ((bool)vUI.MapButton && vUI.MapButton.gameObject == EventSystem.current.currentSelectedGameObject)
				{
					flag = true;
				}
			}
			if (flag)
			{
				GameData.PutItemInContentInView(EventSystem.current.currentSelectedGameObject.GetComponent<RectTransform>(), FamilyScrollRect.content.GetComponent<RectTransform>(), FamilyScrollRect.GetComponent<RectTransform>());
			}
		}
		_prevSelected = EventSystem.current.currentSelectedGameObject;
	}

	/// <summary>
	/// Fills the detail pane for c and sets DetailCharacter. The steps run in order: header, full
	/// sprite and cosmetics, member fades, kick-out visibility, favorites, profession and farm
	/// tasks, status bars, then the baby view. Navigation is rebuilt last because it depends on
	/// which widgets those steps left active and interactable.
	/// </summary>
	public void Initialize(SocialSimulator.Data.Character c)
	{
		DetailCharacter = c;
		Name.text = c.FullName;
		// Stays empty when c is neither the player nor in the player's family list.
		Relation.text = string.Empty;
		if (c == GameData.Instance.PlayerCharacter)
		{
			Relation.text = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(GameData.GetLocalizedCommonToken("Self"));
		}
		else if (GameData.Instance.Family.ContainsKey(GameData.Instance.PlayerCharacter))
		{
			// Finds c in the player's family list. Its relation type is mapped to the display name
			// matching both the type and c's gender. When no entry matches, the raw type string is
			// shown.
			Tuple<SocialSimulator.Data.Character, string> tuple = GameData.Instance.Family[GameData.Instance.PlayerCharacter].FirstOrDefault((Tuple<SocialSimulator.Data.Character, string> kvp) => kvp.Item1 == c);
			if (tuple != null)
			{
				string text = tuple.Item2;
				RelationshipDisplayName[] relationshipDisplayNames = GameData.Instance.ConfigData.SocialParameters.RelationshipDisplayNames;
				foreach (RelationshipDisplayName relationshipDisplayName in relationshipDisplayNames)
				{
					if (relationshipDisplayName.Type == tuple.Item2 && relationshipDisplayName.Gender == tuple.Item1.Gender)
					{
						text = CultureInfo.CurrentCulture.TextInfo.ToTitleCase(GameData.GetLocalizedCommonToken(relationshipDisplayName.DisplayText));
						break;
					}
				}
				Relation.text = text;
			}
		}
		FullSprite.Character = c;
		FullSprite.Start();
		for (int j = 0; j < Cosmetics.Length; j++)
		{
			Cosmetics[j].Character = c;
			Cosmetics[j].Update();
			// Clothes, shoes and hats are locked for kids. Every other slot stays interactable.
			if (Cosmetics[j].CosmeticSlot == CosmeticSlots.CLOTHES || Cosmetics[j].CosmeticSlot == CosmeticSlots.SHOES || Cosmetics[j].CosmeticSlot == CosmeticSlots.HAT)
			{
				if (c.IsKid())
				{
					Cosmetics[j].ThisButton.interactable = false;
				}
				else
				{
					Cosmetics[j].ThisButton.interactable = true;
				}
			}
			else
			{
				Cosmetics[j].ThisButton.interactable = true;
			}
			// Cycling enabled off and on reruns the Selectable's OnDisable and OnEnable after the
			// interactable change.
			Cosmetics[j].ThisButton.enabled = false;
			Cosmetics[j].ThisButton.enabled = true;
		}
		for (int k = 0; k < Cosmetics2.Length; k++)
		{
			Cosmetics2[k].Character = c;
			Cosmetics2[k].Update();
			// For kids the whole second column is also left disabled, so the isActiveAndEnabled
			// checks in the navigation builders skip it.
			if (c.IsKid())
			{
				Cosmetics2[k].ThisButton.interactable = false;
				Cosmetics2[k].ThisButton.enabled = false;
			}
			else
			{
				Cosmetics2[k].ThisButton.interactable = true;
				Cosmetics2[k].ThisButton.enabled = false;
				Cosmetics2[k].ThisButton.enabled = true;
			}
		}
		for (int l = 0; l < DebugCosmetics.Length; l++)
		{
			DebugCosmetics[l].Character = c;
			DebugCosmetics[l].Update();
		}
		// Ink boxes are only refreshed in developer mode.
		if (GameData.DEVELOPER_MODE)
		{
			for (int m = 0; m < CosmeticInks.Length; m++)
			{
				CosmeticInks[m].Character = c;
				CosmeticInks[m].Update();
			}
		}
		for (int n = 0; n < _characters.Count && n < Members.Length; n++)
		{
			if (_characters[n] == c)
			{
				Members[n].Fade.color = new Color(Members[n].Fade.color.r, Members[n].Fade.color.g, Members[n].Fade.color.b, 0f);
			}
			else
			{
				Members[n].Fade.color = new Color(Members[n].Fade.color.r, Members[n].Fade.color.g, Members[n].Fade.color.b, 0.5f);
			}
		}
		// Holds the Weddings key of a wedding between c and the player, or -1 when there is none,
		// and the last match wins. The key is compared with GetTotalDay(). Example: key 12 keeps
		// kick-out hidden on day 12 and shows it on day 13, while -1 passes the check on any
		// non-negative day.
		long num = -1L;
		foreach (KeyValuePair<long, Tuple<SocialSimulator.Data.Character, SocialSimulator.Data.Character>> wedding in GameData.Instance.Weddings)
		{
			if ((wedding.Value.Item1 == DetailCharacter && wedding.Value.Item2 == GameData.Instance.PlayerCharacter) || (wedding.Value.Item1 == GameData.Instance.PlayerCharacter && wedding.Value.Item2 == DetailCharacter))
			{
				num = wedding.Key;
			}
		}
		KickOutButton.gameObject.SetActive((num < GameData.Instance.CurrentSimulation.CurrentTime.GetTotalDay()) && c != GameData.Instance.PlayerCharacter && !c.IsBaby() && !c.IsKid() && !c.HasStat("Pregnant"));
		// Favorites are hidden for the player and babies. Otherwise they fill the boxes in order
		// and leftover boxes are hidden. With 2 favorites and 4 boxes, boxes 2 and 3 are hidden.
		if (c == GameData.Instance.PlayerCharacter || c.IsBaby())
		{
			FavoritesContainer.gameObject.SetActive(value: false);
		}
		else if (GameData.Instance.Favorites != null && GameData.Instance.Favorites.ContainsKey(c))
		{
			FavoritesContainer.SetActive(value: true);
			BaseItem[] array = GameData.Instance.Favorites[c];
			for (int i = 0; i < Favorites.Length; i++)
			{
				if (i < array.Length)
				{
					Favorites[i].StaticItem = new StaticItem(array[i]);
					Favorites[i].gameObject.SetActive(value: true);
					Favorites[i].Start();
				}
				else
				{
					Favorites[i].gameObject.SetActive(value: false);
				}
			}
		}
		else
		{
			FavoritesContainer.SetActive(value: false);
		}
		if (c == GameData.Instance.PlayerCharacter || c.IsBaby())
		{
			ProfessionPanel.SetActive(value: false);
			if (c == GameData.Instance.PlayerCharacter)
			{
				PlayerOverlay.SetActive(value: true);
				ExtraCosmetics.SetActive(GameData.DEVELOPER_MODE);
			}
			else
			{
				PlayerOverlay.SetActive(value: false);
				ExtraCosmetics.SetActive(value: false);
			}
		}
		else
		{
			PlayerOverlay.SetActive(value: false);
			// Non-player characters get extra cosmetics only in developer mode outside BetaMode.
			ExtraCosmetics.SetActive(GameData.DEVELOPER_MODE && !FarmSceneManager.Singleton.BetaMode);
			if (GameData.Instance.Professions.ContainsKey(c))
			{
				ProfessionPanel.SetActive(value: true);
				PlayerOverlay.SetActive(value: false);
				Profession profession = GameData.Instance.Professions[c];
				JobName.text = GameData.GetLocalizedProfession(string.IsNullOrWhiteSpace(profession.ProfessionName) ? string.Empty : profession.ProfessionName, c.Gender);
				// The range starts inverted at the extreme long values, so any matching slot
				// replaces it. If nothing matches today, val stays at or above val2 and the
				// rest-day text is shown.
				long val = long.MaxValue;
				long val2 = long.MinValue;
				if (profession.name == "Student")
				{
					// For students, today's day flag must be fully contained in the mask 31. When
					// it is, the fixed range 32400 to 54000 is shown.
					int any = 31;
					SocialSimulator.Data.FLAGGED_DAY_OF_WEEK fLAGGED_DAY_OF_WEEK = SocialSimulator.Data.FarmTime.DaysOfWeek[GameData.Instance.CurrentSimulation.CurrentTime.GetDay()];
					if ((any & (int)fLAGGED_DAY_OF_WEEK) == (int)fLAGGED_DAY_OF_WEEK)
					{
						val = 32400L;
						val2 = 54000L;
					}
				}
				else
				{
					ProfessionSlot[] professionSlots = profession.ProfessionSlots;
					if (GameData.Instance.ProfessionData.ContainsKey(profession) && GameData.Instance.ProfessionData[profession].CharacterData.ContainsKey(c))
					{
						_ = GameData.Instance.ProfessionData[profession].CharacterData[c].Ranking;
					}
					// Combines every profession slot whose DaysOfWeek includes today's flag,
					// taking the earliest start and latest end. Slots 100–200 and 150–300 give
					// 100–300.
					SocialSimulator.Data.FLAGGED_DAY_OF_WEEK fLAGGED_DAY_OF_WEEK2 = SocialSimulator.Data.FarmTime.DaysOfWeek[GameData.Instance.CurrentSimulation.CurrentTime.GetDay()];
					ProfessionSlot[] array2 = professionSlots;
					foreach (ProfessionSlot professionSlot in array2)
					{
						if ((professionSlot.DaysOfWeek & fLAGGED_DAY_OF_WEEK2) == fLAGGED_DAY_OF_WEEK2)
						{
							val = Math.Min(val, GameData.Instance.GetStartTime(c, professionSlot));
							val2 = Math.Max(val2, GameData.Instance.GetEndTime(c, professionSlot));
						}
					}
				}
				if (val < val2)
				{
					Hours.text = TimeDisplay.Format(val, false) + " — " + TimeDisplay.Format(val2, false);
				}
				else
				{
					Hours.text = GameData.GetLocalizedUIString("Professional Rest Day");
				}
				// The current profession is always option 0. After it come Farmhand, Student for
				// kids, Retired for adults and elders, the pending next-day job and any offered
				// choices, each added only once.
				_jobs = new List<Profession> { profession };
				if (profession.name != "Farmhand")
				{
					_jobs.Add(GameData.Instance.ConfigData.SocialParameters.Farmhand);
				}
				if (c.IsKid() && profession.name != "Student")
				{
					_jobs.Add(GameData.Instance.Student);
				}
				if ((c.IsAdult() || c.IsElder()) && profession.name != GameData.Instance.Retired.name)
				{
					_jobs.Add(GameData.Instance.Retired);
				}
				if (GameData.Instance.NextDayProfessions.ContainsKey(c) && !_jobs.Contains(GameData.Instance.NextDayProfessions[c]))
				{
					_jobs.Add(GameData.Instance.NextDayProfessions[c]);
				}
				if (GameData.Instance.NextDayProfessionChoices.ContainsKey(c))
				{
					foreach (Profession item in GameData.Instance.NextDayProfessionChoices[c])
					{
						if (!_jobs.Contains(item))
						{
							_jobs.Add(item);
						}
					}
				}
				// For adults the Retired entry is labelled with the look-for-job string, and a
				// blank profession name gives empty text. The third argument picks the string
				// table that goes with the chosen text.
				Dropdown.options = _jobs.Select((Profession job) => new TMP_Dropdown2.OptionData((c.IsAdult() && job.name == GameData.Instance.Retired.name) ? GameData.GetLocalizedUIString("Family - Job - Look for Job") : (string.IsNullOrWhiteSpace(job.ProfessionName) ? string.Empty : GameData.GetLocalizedProfession(job.ProfessionName, c.Gender)), (c.IsAdult() && job.name == GameData.Instance.Retired.name) ? "Family - Job - Look for Job" : (string.IsNullOrWhiteSpace(job.ProfessionName) ? string.Empty : GameData.GetLocalizedProfession(job.ProfessionName, c.Gender)), (c.IsAdult() && job.name == GameData.Instance.Retired.name) ? StringTableId.UI_STRINGS : (string.IsNullOrWhiteSpace(job.ProfessionName) ? StringTableId.UI_STRINGS : StringTableId.PROFESSION_STRINGS))).ToList();
				// Preselects the pending next-day job if there is one, else the current profession
				// at index 0.
				if (GameData.Instance.NextDayProfessions.ContainsKey(c))
				{
					Dropdown.value = _jobs.IndexOf(GameData.Instance.NextDayProfessions[c]);
				}
				else
				{
					Dropdown.value = 0;
				}
				if (profession.name == "Farmhand")
				{
					FarmTasksPanel.SetActive(value: true);
					// Matches the number of buttons to the configured task count. Surplus buttons
					// are hidden and missing ones are instantiated under FarmTasksContent.
					if (GameData.Instance.ConfigData.SocialParameters.FarmhandTasks.Length < FarmWorkButtons.Count)
					{
						for (int num2 = GameData.Instance.ConfigData.SocialParameters.FarmhandTasks.Length; num2 < FarmWorkButtons.Count; num2++)
						{
							FarmWorkButtons[num2].gameObject.SetActive(value: false);
						}
					}
					else if (GameData.Instance.ConfigData.SocialParameters.FarmhandTasks.Length > FarmWorkButtons.Count)
					{
						for (int num3 = FarmWorkButtons.Count; num3 < GameData.Instance.ConfigData.SocialParameters.FarmhandTasks.Length; num3++)
						{
							FarmWorkButtons.Add(UnityEngine.Object.Instantiate(FarmWorkButtonPrefab, FarmTasksContent.transform));
							// Before the first setup, the loop below adds the listeners instead.
							// Buttons created here only get one once that setup has run.
							if (_buttonsInitialized)
							{
								FarmWorkButton farmWorkButton = FarmWorkButtons[num3];
								FarmWorkButtons[num3].Button.onClick.AddListener(() => ClickWorkButton(farmWorkButton));
							}
						}
					}
					for (int num4 = 0; num4 < GameData.Instance.ConfigData.SocialParameters.FarmhandTasks.Length; num4++)
					{
						FarmhandTask farmhandTask = GameData.Instance.ConfigData.SocialParameters.FarmhandTasks[num4];
						// Each task lives on the character as a stat named Farmhand: plus the task
						// name. A missing stat is created as 1, so new tasks start switched on.
						string text2 = "Farmhand:" + farmhandTask.Name;
						if (!DetailCharacter.HasStat(text2))
						{
							DetailCharacter.SetStat(text2, 1L);
						}
						if (!_buttonsInitialized)
						{
							// Local copy so that each listener captures its own button.
							FarmWorkButton farmWorkButton = FarmWorkButtons[num4];
							FarmWorkButtons[num4].Button.onClick.AddListener(() => ClickWorkButton(farmWorkButton));
						}
						FarmWorkButtons[num4].Text.text = GameData.GetLocalizedUIString(farmhandTask.DisplayName);
						FarmWorkButtons[num4].Task = farmhandTask;
						FarmWorkButtons[num4].Image.sprite = farmhandTask.Sprite;
						// The icon is white while the task is on and fully transparent while it is
						// off.
						FarmWorkButtons[num4].Image.color = ((DetailCharacter.GetStat(text2, 0L) > 0) ? Color.white : Color.clear);
					}
					_buttonsInitialized = true;
				}
				else
				{
					FarmTasksPanel.SetActive(value: false);
				}
			}
			else
			{
				ProfessionPanel.SetActive(value: false);
			}
		}
		if (c == GameData.Instance.PlayerCharacter)
		{
			StatusPanel.SetActive(value: true);
			HealthBar.Bar.SetActive(value: true);
			HungerBar.Bar.SetActive(value: true);
			SleepBar.Bar.SetActive(value: true);
			HappinessBar.Bar.SetActive(value: false);
			AgeGroup.gameObject.SetActive(value: true);
			// Age fill is (Age − AdultAge) / (OldAge − AdultAge). With AdultAge 20, OldAge 60 and
			// Age 30 it is 0.25. The bar is hidden when aging is off.
			if (c.IsAdult())
			{
				AgeGroup.text = GameData.GetLocalizedUIString("Character - Age - Adult");
				float num5 = ((float)c.GetStat("Age", 0L) - (float)SocialSimulator.Data.Character.AdultAge) / ((float)SocialSimulator.Data.Character.OldAge - (float)SocialSimulator.Data.Character.AdultAge);
				AgeFill.localScale = new Vector3(num5, 1f, 1f);
				AgeBar.SetActive(GameData.Instance.AgingMode != AgingMode.OFF);
			}
			else if (c.IsElder())
			{
				AgeGroup.text = GameData.GetLocalizedUIString("Character - Age - Elder");
				AgeBar.SetActive(value: false);
			}
			// Each fill is the stat divided by Item3 of its range. Health 50 with an Item3 of 100
			// gives 0.5.
			HealthBar.Fill.localScale = new Vector3((float)c.GetStat("Health") / (float)SocialSimulator.Data.Character.GetStatRange("Health").Item3, 1f, 1f);
			HungerBar.Fill.localScale = new Vector3((float)c.GetStat("Hunger") / (float)SocialSimulator.Data.Character.GetStatRange("Hunger").Item3, 1f, 1f);
			SleepBar.Fill.localScale = new Vector3((float)c.GetStat("Energy") / (float)SocialSimulator.Data.Character.GetStatRange("Energy").Item3, 1f, 1f);
		}
		else if (c.IsBaby())
		{
			StatusPanel.SetActive(value: true);
			HappinessBar.Bar.SetActive(value: true);
			HealthBar.Bar.SetActive(value: false);
			HungerBar.Bar.SetActive(value: true);
			SleepBar.Bar.SetActive(value: false);
			AgeGroup.text = GameData.GetLocalizedUIString("Character - Age - Baby");
			AgeGroup.gameObject.SetActive(value: true);
			AgeBar.gameObject.SetActive(value: false);
			// Baby values come from the crib entity. With no crib, both bars show full with the
			// happy icon. Happiness is 1 − LastCuddle/28800 and hunger is Hunger/43200, both
			// clamped to 0..1. LastCuddle 7200 gives 0.75 and the happy icon, while 21600 gives
			// 0.25 and the angry one.
			Entity entity = GameData.Instance.FindCrib(false);
			if (entity == null)
			{
				HungerBar.Fill.localScale = Vector3.one;
				HappinessBar.Fill.localScale = Vector3.one;
				HappinessBar.Icon.sprite = HappyIcon;
			}
			else
			{
				float num6 = 1f - (float)entity.EntityState.Status["LastCuddle"] / 28800f;
				float num7 = (float)entity.EntityState.Status["Hunger"] / 43200f;
				HungerBar.Fill.localScale = new Vector3(Mathf.Clamp01(num7), 1f, 1f);
				HappinessBar.Fill.localScale = new Vector3(Mathf.Clamp01(num6), 1f, 1f);
				if (num6 > 0.5f)
				{
					HappinessBar.Icon.sprite = HappyIcon;
				}
				else
				{
					HappinessBar.Icon.sprite = AngryIcon;
				}
			}
		}
		else
		{
			// Other characters get a hidden status panel with the bars reset to full and happy.
			StatusPanel.SetActive(value: false);
			HappinessBar.Bar.SetActive(value: true);
			HealthBar.Bar.SetActive(value: true);
			HungerBar.Bar.SetActive(value: true);
			SleepBar.Bar.SetActive(value: false);
			HealthBar.Fill.localScale = Vector3.one;
			HungerBar.Fill.localScale = Vector3.one;
			HappinessBar.Fill.localScale = Vector3.one;
			HappinessBar.Icon.sprite = HappyIcon;
		}
		// The baby portrait uses a fresh copy of the mask material with _Mask and _Palette set.
		// The previous copy and the previous skin handle are released first. The palette comes
		// from the SKIN cosmetic's CosmeticSkin value, falling back to DefaultSkinTone when that
		// value is absent, fails to load or loads null.
		if (c.IsBaby())
		{
			CosmeticsContainer.SetActive(value: false);
			CosmeticsContainer2.SetActive(value: false);
			BabyImage.gameObject.SetActive(value: true);
			BabyImage.sprite = ((c.Gender == Gender.FEMALE) ? BabyGirl : BabyBoy);
			BabyImage.material = null;
			ClearMaterial();
			Material material = null;
			AsyncOperationHandle<Material> asyncOperationHandle = CharacterSpriteReferencesFlat.LoadResource<Material>("Character/Materials/OneWithMaskUI.mat");
			// The status is checked immediately without waiting, and anything other than Succeeded
			// releases the handle.
			if (asyncOperationHandle.Status == AsyncOperationStatus.Succeeded)
			{
				// new Material makes a copy, so setting textures does not change the shared asset.
				// The copy is destroyed later by ClearMaterial.
				material = new Material(asyncOperationHandle.Result);
				_materialHandle = new Tuple<Material, AsyncOperationHandle<Material>?>(material, asyncOperationHandle);
			}
			else
			{
				Addressables.Release(asyncOperationHandle);
			}
			Texture3D texture3D = DefaultSkinTone;
			if (_texture3DHandle.HasValue)
			{
				Addressables.Release(_texture3DHandle.Value);
				_texture3DHandle = null;
			}
			if (c.Cosmetics.ContainsKey(CosmeticSlots.SKIN) && c.Cosmetics[CosmeticSlots.SKIN].Values.ContainsKey("CosmeticSkin"))
			{
				AsyncOperationHandle<Texture3D> asyncOperationHandle2 = CharacterSpriteReferencesFlat.LoadResource<Texture3D>(c.Cosmetics[CosmeticSlots.SKIN].Values["CosmeticSkin"]);
				if (asyncOperationHandle2.Status == AsyncOperationStatus.Succeeded)
				{
					texture3D = asyncOperationHandle2.Result ?? DefaultSkinTone;
					_texture3DHandle = asyncOperationHandle2;
				}
				else
				{
					Addressables.Release(asyncOperationHandle2);
				}
			}
			material.SetTexture("_Mask", BabyMask);
			material.SetTexture("_Palette", texture3D);
			BabyImage.material = material;
			BabyImage.color = Color.white;
			FullSprite.gameObject.SetActive(value: false);
		}
		else
		{
			CosmeticsContainer.SetActive(value: true);
			CosmeticsContainer2.SetActive(value: true);
			BabyImage.gameObject.SetActive(value: false);
			FullSprite.gameObject.SetActive(value: true);
		}
		// Once the navigation is rebuilt, the parent's down target becomes the first usable
		// cosmetic, then the second column, then the first portrait, which is what babies get
		// since their cosmetics are hidden.
		UpdateCosmeticSelectables();
		UpdatePlayerSelectables();
		Parent.SetDownSelectable(GetFirstCosmetic() ?? GetFirstCosmetic2() ?? Members[0].Portrait.Selectable);
	}

	/// <summary>
	/// Clicking the character already shown opens its family tree. Any other member is loaded into
	/// the detail pane.
	/// </summary>
	private void ClickCharacter(int i)
	{
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
		if (DetailCharacter == _characters[i])
		{
			GameData.Instance.OpenFamilyTreeOverlay(_characters[i]);
		}
		else
		{
			Initialize(_characters[i]);
		}
	}

	/// <summary>
	/// Toggles map tracking for the slot's character and swaps the button between the untracked and
	/// tracked colour blocks.
	/// </summary>
	private void ClickMapButton(int i)
	{
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
		if (GameData.Instance.Tracking.Contains(_characters[i]))
		{
			GameData.Instance.Tracking.Remove(_characters[i]);
			Members[i].MapButton.colors = ColorBlocks[0];
		}
		else
		{
			GameData.Instance.Tracking.Add(_characters[i]);
			Members[i].MapButton.colors = ColorBlocks[1];
		}
	}

	/// <summary>
	/// Flips the task stat: any value of 0 or less becomes 1, and any positive value becomes 0.
	/// </summary>
	private void ClickWorkButton(FarmWorkButton button)
	{
		FarmhandTask task = button.Task;
		string name = "Farmhand:" + task.Name;
		int num = ((DetailCharacter.GetStat(name, 0L) <= 0) ? 1 : 0);
		DetailCharacter.SetStat(name, num);
		button.Image.color = ((num > 0) ? Color.white : Color.clear);
	}

	/// <summary>
	/// The second SetActive reads the state just set, so the two overlays always end up opposite.
	/// Navigation is rebuilt because several links point into the skill boxes while that overlay is
	/// open.
	/// </summary>
	private void SkillPageClicked()
	{
		SkillOverlay.SetActive(!SkillOverlay.activeInHierarchy);
		FamilyOverlay.SetActive(!SkillOverlay.activeInHierarchy);
		SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
		UpdateCosmeticSelectables();
		UpdateBeltSelectables();
		UpdateSkillSelectables();
	}

	/// <summary>
	/// Unregisters the previous skill boxes, then returns early if the overlay is closed. Otherwise
	/// each row's first box is registered when it has a perk sprite, and its second box only when
	/// both boxes have one. array[i] holds the [first, second] boxes per row, with null where a box
	/// is absent.
	/// </summary>
	private void UpdateSkillSelectables()
	{
		foreach (Selectable skillButton in SkillButtons)
		{
			_selectables.Remove(skillButton.gameObject);
			Parent.Menu.Remove(skillButton.gameObject);
		}
		SkillButtons.Clear();
		if (!SkillOverlay.activeInHierarchy)
		{
			return;
		}
		Selectable[][] array = new Selectable[SkillsPage.Infos.Length][];
		for (int i = 0; i < SkillsPage.Infos.Length; i++)
		{
			array[i] = new Selectable[2];
			if ((bool)SkillsPage.Infos[i].Boxes[0].PerkImage.sprite)
			{
				array[i][0] = SkillsPage.Infos[i].Boxes[0].Button;
				_selectables[SkillsPage.Infos[i].Boxes[0].gameObject] = SkillsPage.Infos[i].Boxes[0].Button;
				SkillButtons.Add(SkillsPage.Infos[i].Boxes[0].Button);
				Parent.Menu.Add(SkillsPage.Infos[i].Boxes[0].Button);
				if ((bool)SkillsPage.Infos[i].Boxes[1].PerkImage.sprite)
				{
					array[i][1] = SkillsPage.Infos[i].Boxes[1].Button;
					_selectables[SkillsPage.Infos[i].Boxes[1].gameObject] = SkillsPage.Infos[i].Boxes[1].Button;
					SkillButtons.Add(SkillsPage.Infos[i].Boxes[1].Button);
					Parent.Menu.Add(SkillsPage.Infos[i].Boxes[1].Button);
				}
			}
		}
		// Rows without a first box get no navigation. First boxes link up and down to the nearest
		// row that has a first box, with the tab button above the topmost. Left goes to the
		// cosmetics column and right to the same row's second box.
		for (int j = 0; j < SkillsPage.Infos.Length; j++)
		{
			if (!(array[j][0] != null))
			{
				continue;
			}
			Selectable selectOnUp = Parent.TabButtons[1];
			for (int num = j - 1; num >= 0; num--)
			{
				if (array[num][0] != null)
				{
					selectOnUp = array[num][0];
					break;
				}
			}
			Selectable selectOnDown = null;
			for (int k = j + 1; k < array.Length; k++)
			{
				if (array[k][0] != null)
				{
					selectOnDown = array[k][0];
					break;
				}
			}
			array[j][0].navigation = new Navigation
			{
				mode = Navigation.Mode.Explicit,
				selectOnLeft = GetFirstCosmetic2(),
				selectOnRight = array[j][1],
				selectOnDown = selectOnDown,
				selectOnUp = selectOnUp
			};
			if (!(array[j][1] != null))
			{
				continue;
			}
			// A second box goes up to the nearest row above with a second box, else to the tab
			// button. Down goes to the next row's second box, or failing that the next row's first
			// box.
			Selectable selectOnUp2 = Parent.TabButtons[1];
			for (int l = j - 1; l >= 0; l--)
			{
				if (array[l][1] != null)
				{
					selectOnUp2 = array[l][1];
					break;
				}
			}
			if (selectOnUp2 == null)
			{
				for (int num2 = j - 1; num2 >= 0; num2--)
				{
					if (array[num2][0] != null)
					{
						selectOnUp2 = array[num2][0];
						break;
					}
				}
			}
			Selectable selectOnDown2 = null;
			for (int m = j + 1; m < array.Length; m++)
			{
				if (array[m][1] != null)
				{
					selectOnDown2 = array[m][1];
					break;
				}
			}
			if (selectOnDown2 == null)
			{
				for (int n = j + 1; n < array.Length; n++)
				{
					if (array[n][0] != null)
					{
						selectOnDown2 = array[n][0];
						break;
					}
				}
			}
			array[j][1].navigation = new Navigation
			{
				mode = Navigation.Mode.Explicit,
				selectOnLeft = array[j][0],
				selectOnDown = selectOnDown2,
				selectOnUp = selectOnUp2
			};
		}
	}

	/// <summary>
	/// Chooses the married or relative prompt by whether DetailCharacter is listed as Spouse in the
	/// player's family. The prompt is formatted with the character's first name and asks for
	/// confirmation.
	/// </summary>
	private void KickOutButtonClicked()
	{
		bool spouse = false;
		foreach (Tuple<SocialSimulator.Data.Character, string> member in GameData.Instance.Family[GameData.Instance.PlayerCharacter])
		{
			if (member.Item1 == DetailCharacter)
			{
				spouse = member.Item2 == "Spouse";
				break;
			}
		}
		string msg;
		if (spouse)
		{
			msg = GameData.GetLocalizedUIString("Family - Kick Out - Married");
		}
		else
		{
			msg = GameData.GetLocalizedUIString("Family - Kick Out - Relative");
		}
		GameData.Instance.OpenYesNoDialog(string.Format(msg, DetailCharacter.DisplayFirstName), KickOutDialogCallback, canClickYes: true);
	}

	/// <summary>
	/// Acts only on a confirmed yes. For a spouse, the Spouse link is removed from both characters'
	/// family lists. The character then gets a temp housing entry for the player's house, a new
	/// house is searched using their profession if any, and the tab is rebuilt.
	/// </summary>
	private void KickOutDialogCallback(bool yes, bool cancel)
	{
		if (!cancel && yes)
		{
			bool flag = false;
			Tuple<SocialSimulator.Data.Character, string> tuple = new Tuple<SocialSimulator.Data.Character, string>(null, string.Empty);
			foreach (Tuple<SocialSimulator.Data.Character, string> member in GameData.Instance.Family[GameData.Instance.PlayerCharacter])
			{
				if (member.Item1 == DetailCharacter)
				{
					tuple = member;
					flag = member.Item2 == "Spouse";
					break;
				}
			}
			if (flag)
			{
				GameData.Instance.Family[GameData.Instance.PlayerCharacter].Remove(tuple);
				foreach (Tuple<SocialSimulator.Data.Character, string> item in GameData.Instance.Family[DetailCharacter])
				{
					if (item.Item1 == GameData.Instance.PlayerCharacter)
					{
						tuple = item;
						break;
					}
				}
				GameData.Instance.Family[DetailCharacter].Remove(tuple);
			}
			if (!GameData.Instance.TempHousing.ContainsKey(DetailCharacter))
			{
				GameData.Instance.TempHousing[DetailCharacter] = new List<Tuple<House, long>>();
			}
			// The day is the tick counter divided by TICKS_IN_DAY with integer division, so 250
			// ticks at 100 per day gives day 2.
			GameData.Instance.TempHousing[DetailCharacter].Add(new Tuple<House, long>(GameData.Instance.PlayerHouse, GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime / FarmTime.TICKS_IN_DAY));
			GameData.Instance.FindHouse(DetailCharacter, GameData.Instance.Professions.ContainsKey(DetailCharacter) ? GameData.Instance.Professions[DetailCharacter] : null);
			// Called directly because the tab stays enabled, so this rebuilds the member list
			// without a disable cycle.
			OnEnable();
		}
	}

	/// <summary>
	/// Offers every inventory item with a positive count and the Lure tag. When a lure is equipped,
	/// a None item is appended as an unequip choice.
	/// </summary>
	private void LureButtonClicked()
	{
		List<StaticItem> list = GameData.Instance.PlayerCharacter.Inventory.Where((KeyValuePair<StaticItem, int> kvp) => kvp.Value > 0 && kvp.Key.BaseItem.Tags.Contains("Lure")).Select((KeyValuePair<StaticItem, int> kvp) => kvp.Key).ToList();
		GameData.Instance.PlayerCharacter.GetStat("Lure", 0L);
		if (GameData.Instance.PlayerCharacter.GetStat("Lure", 0L) != 0L)
		{
			list.Add(new StaticItem(BaseItem.AllItemsById[BaseItem.NoneId]));
		}
		GameData.Instance.OpenWithItemsAndStopTime(list, LureButtonCallback);
	}

	/// <summary>
	/// A null selection changes nothing. Choosing the None item passes null to EquipLure, and the
	/// icon is refreshed after either change.
	/// </summary>
	private void LureButtonCallback(StaticItem item)
	{
		if (item != null)
		{
			if (item.BaseItem.Id == BaseItem.NoneId)
			{
				item = null;
			}
			GameData.Instance.EquipLure(item);
			UpdateLureIcon();
		}
	}

	/// <summary>
	/// Releases whatever the lure icon, baby material and skin palette fields still hold.
	/// </summary>
	private void OnDestroy()
	{
		if (_spriteHandle.HasValue)
		{
			Addressables.Release(_spriteHandle.Value);
		}
		ClearMaterial();
		if (_texture3DHandle.HasValue)
		{
			Addressables.Release(_texture3DHandle.Value);
		}
	}

	/// <summary>
	/// Destroys the material copy, releases the asset handle it came from and clears the field, so
	/// a second call does nothing.
	/// </summary>
	private void ClearMaterial()
	{
		if (_materialHandle != null)
		{
			if (_materialHandle.Item1 != null)
			{
				UnityEngine.Object.Destroy(_materialHandle.Item1);
			}
			if (_materialHandle.Item2.HasValue)
			{
				Addressables.Release(_materialHandle.Item2.Value);
			}
			_materialHandle = null;
		}
	}
}
