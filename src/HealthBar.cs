/*
 * Each frame, once GameData exists, sets the attached BarFill to the player's Health stat divided
 * by the third value of its stat range.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthBar : MonoBehaviour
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
			_barFill.CurrentValue = (float)GameData.Instance.PlayerCharacter.GetStat("Health") / (float)SocialSimulator.Data.Character.GetStatRange("Health").Item3;
		}
	}
}
