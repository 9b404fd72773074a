/*
 * Drives a code-redeem popup. The redeem button trims the typed code and reports the result
 * through Message and a sound. The code "mods" asks GameData to grant modded items. Any other code
 * is rejected if it was already redeemed; otherwise it is matched against the configured redeem
 * codes, and the matched code's items go into the player's inventory. OnEnable clears the input
 * and message each time the popup opens.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class RedeemOverlay : MonoBehaviour
{
    public Button[] CloseButtons;
    public Button RedeemButton;
    public TextMeshProUGUI Message;
    public TMP_InputField2 Input;
    
    void Start()
    {
        RedeemButton.onClick.AddListener(RedeemButtonClicked);
        foreach (var closeButton in CloseButtons)
        {
            closeButton.onClick.AddListener(Close);
        }
    }

    void RedeemButtonClicked()
    {
        var id = Input.text.Trim();

        if (GameData.Instance)
        {
            // "mods" is checked before the redeemed list, so it can be used repeatedly and is
            // never recorded.
            if (id == "mods")
            {
                if (GameData.Instance.GiveModdedItems())
                {
                    Message.gameObject.SetActive(true);
                    Message.text = GameData.GetLocalizedUIString("Options - Redeem - Success");
                    SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SAVE_SUCCESS);
                }
                else
                {
                    Message.gameObject.SetActive(true);
                    Message.text = GameData.GetLocalizedUIString("Options - Redeem - Fail - Unknown");
                    SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.FAIL);
                }
                return;
            }
            
            if (GameData.Instance.RedeemedCodes.Contains(id))
            {
                Message.gameObject.SetActive(true);
                Message.text = GameData.GetLocalizedUIString("Options - Redeem - Fail - Duplicate");
                SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.FAIL);
                return;
            }
            
            if (!GameData.Instance.RedeemedCodes.Contains(id))
            {
                bool success = false;
                // The match is exact and case-sensitive on the trimmed text, and the first
                // matching entry ends the loop.
                foreach (var redeemCode in GameData.Instance.ConfigData.RedeemCodes.All)
                {
                    if (redeemCode.Code == id)
                    {
                        foreach (var info in redeemCode.Items.Items)
                        {
                            // Each listed item id is looked up in BaseItem.AllItemsById and added
                            // as a new StaticItem with its amount.
                            GameData.Instance.AddToPlayerInventory(new Tuple<StaticItem, int>(new StaticItem(BaseItem.AllItemsById[info.Item]), info.Amount));
                        }
                        
                        Message.gameObject.SetActive(true);
                        Message.text = GameData.GetLocalizedUIString("Options - Redeem - Success");
                        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SAVE_SUCCESS);
                        // Only limited codes are recorded, so an Unlimited code passes the
                        // duplicate check every time.
                        if (!redeemCode.Unlimited)
                        {
                            GameData.Instance.RedeemedCodes.Add(id);
                        }

                        success = true;
                        break;
                    }
                }
                
                if (!success)
                {
                    Message.gameObject.SetActive(true);
                    Message.text = GameData.GetLocalizedUIString("Options - Redeem - Fail - Unknown");
                    SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.FAIL);
                    return;
                }
            }
        }
        else
        {
            // Without a GameData instance, every code reports the unknown-code failure.
            Message.gameObject.SetActive(true);
            Message.text = GameData.GetLocalizedUIString("Options - Redeem - Fail - Unknown");
            SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.FAIL);
        }
    }

    private void OnEnable()
    {
        Input.text = string.Empty;
        Message.gameObject.SetActive(false);
        RedeemButton.interactable = true;
    }

    private void Close()
    {
        gameObject.SetActive(false);
    }

    void Update()
    {
    }

    IEnumerator Upload()
    {
        yield return null;
    }
    string uploadUrl = "https://saves.example/saves/upload.php";
}
