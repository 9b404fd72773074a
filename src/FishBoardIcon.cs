using System;
using UnityEngine;

/// <summary>
/// The floating object above Kanami's house indicating fishsigning times
/// </summary>
public class FishBoardIcon : MonoBehaviour
{
    /// <summary>
    /// Object to float above Kanami's house indicating fishsigning times
    /// </summary>
    public CookingFinishedIcon ToHide;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        var hour = GameData.Instance.CurrentSimulation.CurrentTime.GetHour();

        // The sign-up icon shows from 8:00 to 14:59 until it is hidden.
        if(!GameData.Instance.FishingData.HideSignup && hour < 15 && hour > 7) 
        {
            ToHide.gameObject.SetActive(true);
            return;
        } else if(GameData.Instance.FishingData.Accepted && !GameData.Instance.FishingData.HideTokens && hour >= 16) 
        {
            ToHide.gameObject.SetActive(true);
            return;
        }
        ToHide.gameObject.SetActive(false);
    }
}
