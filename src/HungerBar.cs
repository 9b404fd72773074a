/*
 * Each frame, once GameData exists, sets the attached BarFill to the player's Hunger stat divided
 * by the third value of its stat range.
 */
using UnityEngine;
using UnityEngine.UI;

public class HungerBar : MonoBehaviour
{
	private BarFill _barFill;

	private void Start()
	{
		_barFill = GetComponent<BarFill>();
	}

	private void Update()
	{
		if (GameData.Instance)
		{
			_barFill.CurrentValue = (float)GameData.Instance.PlayerCharacter.GetStat("Hunger") / (float)SocialSimulator.Data.Character.GetStatRange("Hunger").Item3;
		}
	}
}
