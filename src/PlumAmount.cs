/*
 * Shows how much GameData.Mana the player holds, but only once the "Section_08_PotionRoom"
 * cutscene has played. Visibility is checked on each enable, and the text is rewritten only when
 * the count changes.
 */
using SocialSimulator;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;

public class PlumAmount : MonoBehaviour
{
    public TextMeshProUGUI Text;
    public GameObject Child;
    private StaticItem _plum;
    private bool _playedCutscene = false;
    private int _oldPlum;
    private void OnEnable()
    {
        Child.SetActive(GameData.Instance.PlayedCutscenes.Contains("Section_08_PotionRoom"));
        // Calling Update here refreshes the text before the first frame.
        Update();
    }

    void Update()
    {
        if (Child.activeInHierarchy)
        {
            if (GameData.Instance.PlayerCharacter.Inventory.ContainsKey(GameData.Mana))
            {
                int newPlum = GameData.Instance.PlayerCharacter.Inventory[GameData.Mana];
                if (newPlum != _oldPlum)
                {
                    Text.text = newPlum.ToString();
                    _oldPlum = newPlum;
                }
            }
            else
            {
                Text.text = "0";
                _oldPlum = 0;
            }
        }
    }
}
