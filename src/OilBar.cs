/*
 * Drives the lamp-oil bar each frame. Its children are shown only when game data and a player
 * exist, the player has the Lantern condition or ShowWhenOff is set, and some inventory item
 * carries the "Light" tag. Otherwise they are hidden.
 */
using SocialSimulator.Data;
using UnityEngine;

public class OilBar : MonoBehaviour
{
    public GameObject Children;
    public RectTransform BarParent;
    public RectTransform Bar;
    public bool ShowWhenOff;
    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (GameData.Instance != null && GameData.Instance.PlayerCharacter != null)
        {
            if (GameData.Instance.PlayerCharacter.HasCondition(Condition.Lantern) || ShowWhenOff)
            {
                //One of the items in the player's inventory must have light tags'
                bool hasLight = false;
                // Stops at the first tagged item; stack counts play no part.
                foreach (StaticItem key in GameData.Instance.PlayerCharacter.Inventory.Keys)
                {
                    if (key.BaseItem.Tags.Contains("Light"))
                    {
                        hasLight = true;
                        break;
                    }
                }
                if (!hasLight)
                {
                    Children.SetActive(false);
                }
                else
                {
                    Children.SetActive(true);
                    float max = Character.GetStatRange("LampOil").Item3;
                    long value = GameData.Instance.PlayerCharacter.GetStat("LampOil");
                    // Width scales with the fill ratio: a 200-unit-wide parent with 30 oil out of
                    // a max of 100 gives 200 * 30 / 100 = 60 units.
                    Bar.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, BarParent.rect.size.x * value / max);
                }
            }
            else
            {
                Children.SetActive(false);
            }
        }
        else
        {
            Children.SetActive(false);
        }
    }
}
