/*
 * Item slot that refills the lamp. It reports the item with id 24019 as its contents while the
 * player holds any, and a left click tops LampOil up to the stat's upper bound at the cost of one
 * unit of that item.
 */
using SocialSimulator.Data;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class OilItemBox : AbstractItemBox
{
    public override void Start()
    {
        base.Start();
    }

    public bool HasOil()
    {
        foreach (KeyValuePair<StaticItem, int> item in GameData.Instance.PlayerCharacter.Inventory)
        {
            //Lantern Oil
            if (item.Key.BaseItem.Id == 24019)
            {
                return true;
            }
        }
        return false;
    }

    public override BaseItem GetBaseItem()
    {
        if (HasOil())
        {
            return BaseItem.AllItemsById[24019];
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
        // Refills only when oil is held and the lamp is below its upper bound, so clicking a full
        // lamp consumes nothing.
        if (HasOil() && GameData.Instance.PlayerCharacter.GetStat("LampOil") < Character.GetStatRange("LampOil").Item3)
        {
            GameData.Instance.PlayerCharacter.SetStat("LampOil", Character.GetStatRange("LampOil").Item3);
            StaticItem key = null;
            foreach (KeyValuePair<StaticItem, int> item in GameData.Instance.PlayerCharacter.Inventory)
            {
                //Lantern Oil
                if (item.Key.BaseItem.Id == 24019)
                {
                    key = item.Key;
                    break;
                }
            }
            // key is non-null here because HasOil just found a matching stack; if several stacks
            // share id 24019, the first enumerated one is spent. Removing the entry at zero keeps
            // empty stacks out of the inventory.
            GameData.Instance.PlayerCharacter.Inventory[key]--;
            if (GameData.Instance.PlayerCharacter.Inventory[key] == 0)
            {
                GameData.Instance.PlayerCharacter.Inventory.Remove(key);
            }
        }
    }
}
