/*
 * An item box tied to the player's Lantern condition: it shows item 2525 while the condition is
 * active and nothing otherwise, and a left click toggles it. Switching it off always succeeds,
 * while switching it on needs a LampOil stat above zero and at least one inventory item tagged
 * Light.
 */
using UnityEngine;
using SocialSimulator.Data;
using UnityEngine.EventSystems;

public class LampItemBox : AbstractItemBox
{
  public override void Start()
  {
    base.Start();
  }

  public override BaseItem GetBaseItem()
  {
    if (GameData.Instance.PlayerCharacter != null && GameData.Instance.PlayerCharacter.HasCondition(Condition.Lantern))
    {
      return BaseItem.AllItemsById[2525];
    }
    return null;
  }

  public override void OnPointerClick(PointerEventData eventData)
  {
    if (eventData.button == PointerEventData.InputButton.Left)
    {
      OnClick();
    }
  }

  public override void OnClick()
  {
    if (GameData.Instance.PlayerCharacter.HasCondition(Condition.Lantern))
    {
      GameData.Instance.PlayerCharacter.RemoveCondition(Condition.Lantern);
    }
    else
    {
      if (GameData.Instance.PlayerCharacter.GetStat("LampOil") > 0)
      {
        bool valid = false;
        foreach (var kvp in GameData.Instance.PlayerCharacter.Inventory)
        {
          if (kvp.Key.BaseItem.Tags.Contains("Light"))
          {
            valid = true;
          }
        }
        if (valid)
        {
          GameData.Instance.PlayerCharacter.AddCondition(Condition.Lantern);
        }
      }
    }
  }

  protected void Update()
  {
    base.Update();
  }

}
