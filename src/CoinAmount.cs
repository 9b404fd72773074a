using UnityEngine;
using TMPro;

/// <summary>
/// Shows the player's coin count, rewriting the text only when the amount changes so the label is
/// not rebuilt every frame.
/// </summary>
public class CoinAmount : MonoBehaviour
{
    private GameData _gameData;
    private TextMeshProUGUI _text;

    private SocialSimulator.Data.StaticItem _coin;

    private int _oldCoin;

    // Start is called before the first frame update
    void Start()
    {
        _gameData = FindObjectOfType<GameData>();
        _text = GetComponent<TextMeshProUGUI>();

        // Runs once right away so the label is filled before the first frame is drawn.
        Update();
    }

    // Update is called once per frame
    void Update()
    {
        if(_gameData.PlayerCharacter.Inventory.ContainsKey(GameData.Coin))
        {
            int c = _gameData.PlayerCharacter.Inventory[GameData.Coin];
            if(c != _oldCoin)
            {
                _text.text = c.ToString();
                _oldCoin = c;
            }
        }
        else
        {
            // With no coin entry this is set every frame and the cached amount is reset to match.
            _text.text = "0";
            _oldCoin = 0;
        }
    }
}
