/*
 * Each frame, once GameData exists, fills the attached BarFill with the player's Energy divided by
 * the third item of Energy's stat range.
 */
using UnityEngine;

public class EnergyBar : MonoBehaviour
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
            _barFill.CurrentValue = (float)GameData.Instance.PlayerCharacter.GetStat("Energy")/(float)SocialSimulator.Data.Character.GetStatRange("Energy").Item3;
        }
    }
}
