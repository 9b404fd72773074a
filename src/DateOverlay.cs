/*
 * Lets the player pick a day and a location for a date with a character, then records the choice.
 * Initialize sets the character and resets both choices. The plus and minus buttons step the
 * offsets, and UpdateDate and UpdateLocation refresh the labels, disable the buttons at the ends
 * of each range and rebuild gamepad navigation through UpdateSelectables. Accept removes the
 * character's CanDate stat, stores the character and location under the chosen absolute day in
 * GameData.Instance.Dates, closes the overlay and rewrites the first speech bubble. Cancel closes
 * it with a true flag.
 */
using System;
using System.Linq;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DateOverlay : MonoBehaviour
{
    public Button[] CancelButtons;
    public Button AcceptButton;
    public Button CancelButton;
    public Button DatePlus;
    public Button DateMinus;
    public Button LocationPlus;
    public Button LocationMinus;
    public TextMeshProUGUI Date;
    public TextMeshProUGUI Location;
    public SelectableMenu Menu;
    
    /// <summary>
    /// Day offset from tomorrow, kept within 0 to 6 only by disabling the plus and minus buttons at
    /// those ends.
    /// </summary>
    private int _date;
    /// <summary>
    /// Index into the configured DatesInfo.All array. The buttons keep it between 0 and the last
    /// index.
    /// </summary>
    private int _location;
    private Character _character;
    private void Start()
    {
        foreach (Button b in CancelButtons)
        {
            b.onClick.AddListener(OnCancelClicked);
        }

        AcceptButton.onClick.AddListener(OnAcceptClicked);
        // Each arrow changes its offset by one, then refreshes the label, the button states and
        // the navigation.
        DateMinus.onClick.AddListener(delegate
        {
            _date--;
            UpdateDate();
        });
        DatePlus.onClick.AddListener(delegate
        {
            _date++;
            UpdateDate();
        });
        LocationMinus.onClick.AddListener(delegate
        {
            _location--;
            UpdateLocation();
        });
        LocationPlus.onClick.AddListener(delegate
        {
            _location++;
            UpdateLocation();
        });
    }


    private void UpdateDate()
    {
        DateMinus.interactable = _date > 0;
        DatePlus.interactable = _date < 6;
        // Offset 0 means the day after today. With total day 10 and _date 2 this gives 13, so the
        // weekday index is 13 % 7 = 6 and the number shown is 13 % 21 + 1 = 14.
        int totalDays = GameData.Instance.CurrentSimulation.CurrentTime.GetTotalDay() + 1 + _date;
        string dayOfWeek = GameData.GetLocalizedCommonToken("" + FarmTime._dayOfWeek[(totalDays % 7)]);
        string week = "" + (totalDays % 21 + 1);
        Date.text = dayOfWeek + " " + week;
        UpdateSelectables();
    }

    private void UpdateLocation()
    {
        LocationMinus.interactable = _location > 0;
        // The upper bound follows the configured location count, so a single location leaves both
        // location arrows disabled.
        LocationPlus.interactable = _location < GameData.Instance.ConfigData.DatesInfo.All.Length - 1;

        DateInfo di = GameData.Instance.ConfigData.DatesInfo.All[_location];
        Location.text = String.Format(GameData.GetLocalizedUIString("Date - Location and Time"), 
            GameData.GetLocalizedUIString(di.Name), TimeDisplay.Format(di.Time));
        UpdateSelectables();
    }
    
    private void OnAcceptClicked()
    {    
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_TRADE);
        // Clears the stat before booking the date.
        _character.RemoveStat("CanDate");

        // Uses the same absolute-day formula as UpdateDate, so the stored key matches the day the
        // label showed.
        int totalDays = GameData.Instance.CurrentSimulation.CurrentTime.GetTotalDay() + 1 + _date;
        // Assigning through the indexer replaces any character and location already stored for
        // that day.
        GameData.Instance.Dates[totalDays] = new Tuple<Character, int>(_character, _location);
        GameData.Instance.CloseDateOverlay();
        
        // The overlay is closed first, and then the first open speech bubble gets the confirmation
        // line and refreshed buttons.
        if (GameData.Instance._speechBubbles.Count > 0)
        {
            GameData.Instance._speechBubbles.First().Value.SetTextWithName(
                GameData.GetLocalizedUIStringWithTags("Dialogue - Date - Time Chosen", _character));
            GameData.Instance._speechBubbles.First().Value.UpdateButtons();
        }
        
    }

    private void OnEnable()
    {
        UpdateSelectables();
        // Runs on every activation, so the menu is registered again each time the overlay is
        // shown.
        MenuManager.RegisterMenu(Menu);
    }

    public void Update()
    {
        
    }

    private void OnCancelClicked()
    {
        GameData.Instance.CloseDateOverlay(true);
    }

    /// <summary>
    /// Resets both choices to zero. UpdateDate and UpdateLocation each call UpdateSelectables, so
    /// the last call rebuilds the same navigation again.
    /// </summary>
    public void Initialize(Character c)
    {
        _character = c;
        _location = 0;
        _date = 0;
        UpdateDate();
        UpdateLocation();
        UpdateSelectables();

    }
    /// <summary>
    /// Clears the menu and re-adds all six buttons with explicit navigation. Each link falls
    /// through a chain of alternatives, so focus never lands on a disabled arrow.
    /// </summary>
    public void UpdateSelectables()
    {
        Menu.Clear();
        Menu.Add(DateMinus);
        // For example, when _date is 6 and DatePlus is disabled, moving right from DateMinus goes
        // to LocationPlus, or to Accept if that arrow is also disabled.
        DateMinus.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnDown = LocationMinus.interactable ? LocationMinus : CancelButton,
            selectOnRight = DatePlus.interactable ? DatePlus : LocationPlus.interactable ? LocationPlus : AcceptButton
        };
        Menu.Add(DatePlus);
        DatePlus.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnDown = LocationPlus.interactable ? LocationPlus : CancelButton,
            selectOnLeft = DateMinus.interactable ? DateMinus : LocationMinus.interactable ? LocationMinus : AcceptButton
        };
        Menu.Add(LocationMinus);
        LocationMinus.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnDown = AcceptButton,
            selectOnRight = LocationPlus.interactable ? LocationPlus : CancelButton,
            selectOnUp = DateMinus.interactable ? DateMinus : DatePlus
        };
        Menu.Add(LocationPlus);
        LocationPlus.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnDown = CancelButton,
            selectOnLeft = LocationMinus.interactable ? LocationMinus : AcceptButton,
            selectOnUp = DatePlus.interactable ? DatePlus : DateMinus
        };
        Menu.Add(AcceptButton);
        // Moving up from Accept tries LocationMinus, then DateMinus, then LocationPlus, and ends
        // on DatePlus as the final fallback.
        AcceptButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = LocationMinus.interactable ? LocationMinus : DateMinus.interactable ? DateMinus : 
                LocationPlus.interactable ? LocationPlus : DatePlus,
            selectOnRight = CancelButton
        };
        Menu.Add(CancelButton);
        CancelButton.navigation = new Navigation()
        {
            mode = Navigation.Mode.Explicit,
            selectOnUp = LocationPlus.interactable ? LocationPlus : DatePlus.interactable ? DatePlus : 
                LocationMinus.interactable ? LocationMinus : DateMinus,
            selectOnLeft = AcceptButton
        };
    }
}
