/*
 * Spins a wheel sprite to a random resting angle, then awards the item of the section containing
 * that angle. Setup must run first to pick the angle and reset the timers. Update animates the
 * spin on unscaled time. CloseDialog either skips the spin or, once the wheel has stopped, grants
 * the prize, reports the result in the first speech bubble and hides the dialog.
 */
using FMODUnity;
using SocialSimulator.Data;
using System;
using System.Linq;
using UnityEngine;

[Serializable]
public class SpinWheelSection
{
    /// <summary>
    /// Inclusive angle range in degrees, compared against a resting angle between 0 and 360.
    /// </summary>
    public float Min;
    public float Max;
    public int ItemId;
    public int ItemNum;

}

public class SpinWheelDialog : MonoBehaviour
{
    public GameObject Spinner;
    public SpinWheelSection[] Sections;
    public float SpinTime;
    public float SpinAmount;
    public AnimationCurve SpinCurve;

    public float WaitAfterStop;
    public StudioEventEmitter Emitter;
    private float _time;
    private float _end;
    float _waitTime;
    public void Start()
    {
    }
    public void Setup()
    {
        _time = 0.0f;
        _end = (float)(new System.Random().NextDouble() * 360);
        // Example: if SpinCurve is 1 at 1 and SpinAmount is 3, a resting angle of 100 starts the
        // wheel at 100 + 3 * 360 = 1180 degrees.
        Spinner.transform.rotation = Quaternion.Euler(0,0,_end + (SpinCurve.Evaluate(1.0f - (_time / SpinTime)) * SpinAmount * 360));
        _waitTime = 0.0f;
    }

    // Update is called once per frame
    public void Update()
    {
        if (_time < SpinTime)
        {
            // Unscaled time keeps the wheel turning even when the time scale is zero.
            _time += Time.unscaledDeltaTime;
            Spinner.transform.rotation = Quaternion.Euler(0, 0, _end + (SpinCurve.Evaluate(1.0f - (_time / SpinTime)) * SpinAmount * 360));
        }
        else
        {
            // Snapping here makes the final angle exactly the resting angle, whatever the curve
            // returns at 0.
            Spinner.transform.rotation = Quaternion.Euler(0, 0, _end);
            _waitTime += Time.unscaledDeltaTime;
            if (_waitTime > WaitAfterStop)
            {
                CloseDialog();
            }
        }
    }

    public void CloseDialog()
    {
        // A call made during the spin only stops the wheel at the resting angle and silences the
        // emitter; a later call handles the prize.
        if (_time < SpinTime)
        {
            _time = SpinTime;
            Spinner.transform.rotation = Quaternion.Euler(0, 0, _end);
            Emitter.Stop();
        }
        else
        {
            int foundIndex = -1;
            for (int i = 0; i < Sections.Length; ++i)
            {
                // The first section whose range includes the angle wins, so on a shared boundary
                // the earlier section takes it; no match means a loss.
                if (Sections[i].Min <= _end && _end <= Sections[i].Max)
                {
                    foundIndex = i;
                    break;
                }
            }

            if(foundIndex != -1)
            {
                StaticItem item = new StaticItem(BaseItem.AllItemsById[Sections[foundIndex].ItemId], null);
                if (!GameData.Instance.PlayerCharacter.Inventory.ContainsKey(item))
                {
                    // Starts the count at zero so the += below works for an item not yet owned.
                    GameData.Instance.PlayerCharacter.Inventory[item] = 0;
                }
                GameData.Instance.PlayerCharacter.Inventory[item] += Sections[foundIndex].ItemNum;
                GameData.Instance.ItemDropOverlay.AddItem(item, Sections[foundIndex].ItemNum);
                
            }
            if (GameData.Instance._speechBubbles.Count > 0)
            {
                if (foundIndex != -1)
                {
                    GameData.Instance._speechBubbles.First().Value.SetTextWithName(string.Format(GameData.GetLocalizedUIString("Dialogue - Wheel Won"), Sections[foundIndex].ItemNum, BaseItem.AllItemsById[Sections[foundIndex].ItemId].GetDisplayName()));
                    GameData.Instance._speechBubbles.First().Value.UpdateButtons();
                }
                else
                {
                    GameData.Instance._speechBubbles.First().Value.SetTextWithName(GameData.GetLocalizedUIString("Dialogue - Wheel Lose"));
                    GameData.Instance._speechBubbles.First().Value.UpdateButtons();
                }

            }
            GameData.Instance.MenuOpen = false;
            gameObject.SetActive(false);
        }
    }
}
