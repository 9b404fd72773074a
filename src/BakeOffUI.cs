/*
 * Shows a countdown object while the BakeOff holiday's contest is running and hides it otherwise.
 * The holiday name is looked up again only when the day of year changes.
 */
using TMPro;
using UnityEngine;

public class BakeOffUI : MonoBehaviour
{
	public TextMeshProUGUI TimerText;
	public GameObject ToActivate;
	private long _cachedDayOfYear;
	private bool _isBakeOff;
	private bool _init;
	private bool _active;
	
	// Start is called before the first frame update
	private void Start()
	{
	}

	// Update is called once per frame
	private void Update()
	{
		if (GameData.Instance)
		{
			long day = GameData.Instance.CurrentSimulation.CurrentTime.GetDayOfYear();
			if (day != _cachedDayOfYear)
			{
				_isBakeOff = GameData.Instance.IsHoliday() == "BakeOff";
				_cachedDayOfYear = day;
			}
			if (_isBakeOff && GameData.Instance.BakeOffData.Running)
			{
				SetActive(true);
				if (_active)
				{
					// The remaining ticks until EndTime are split into hours and a two-digit
					// remainder. For example, if TICKS_IN_HOUR were 3600, 5400 ticks would display
					// "1:30".
					var seconds = GameData.Instance.ConfigData.BakeOffInfo.EndTime - GameData.Instance.CurrentSimulation.CurrentTime.GetTimeOfDay();
					var hours = seconds / SocialSimulator.Data.FarmTime.TICKS_IN_HOUR;
					string s = ((seconds % SocialSimulator.Data.FarmTime.TICKS_IN_HOUR) / 60).ToString(); 
					s = s.Length == 1 ? "0" + s : s;
					TimerText.text = $"<mspace=.6em>{hours}</mspace>:<mspace=.6em>{s}";		
				}
			}
			else
			{
				SetActive(false);
			}
		}
	}

	
	private void SetActive(bool active)
	{
		// The object is toggled only on the first call or when the state changes.
		if (!_init || (active != _active))
		{
			ToActivate.SetActive(active);
			
			_init = true;
			_active = active;
		}
	}
}
