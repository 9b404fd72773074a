/*
 * Pulses a UI element's scale between Min and Max. When Child is set, it also shows a quest
 * counter, and a count of zero stops the pulse. It uses unscaled time, so the pulse runs even at a
 * timeScale of 0.
 */
using TMPro;
using UnityEngine;

public class ScalePulse : MonoBehaviour
{
    public float Min = 1f;
    public float Max = 2f;
    public float Period = 1f;
    public bool Active = true;
    public GameObject Child;
    public TextMeshProUGUI Text;

    RectTransform _rectTranform;
    float _time = 0f;
    int _previousNumber = 0;
    void Start()
    {
        _rectTranform = transform as RectTransform;
    }

    void Update()
    {
        if (GameData.Instance)
        {
            bool realActive = Active;
            if (Child)
            {
                var newNumber = 0;
                // Counts quests awaiting rewards plus unread quests with status 0.
                foreach (var item in GameData.Instance.Quests)
                {
                    if (item.Status == QuestStatus.REWARDS)
                    {
                        newNumber++;
                    }
                    else if (item.Status == 0 && !item.Read)
                    {
                        newNumber++;
                    }
                }
                // Text is written only when the count changes. Because the last count starts at 0,
                // a first count of 0 leaves Text as authored.
                if (newNumber != _previousNumber)
                {
                    Text.text = newNumber.ToString();
                    _previousNumber = newNumber;
                }
                realActive = realActive && newNumber != 0;

                if (realActive != Child.activeInHierarchy)
                    Child.SetActive(realActive);
            }

            if (realActive)
            {
                _time += Time.unscaledDeltaTime;
                // Period multiplies time, so it acts as pulses per second. With Min 1, Max 2 and
                // Period 1, time 0 gives cos(π) = -1 and scale 1, and time 0.5 gives scale 2.
                float scale = Mathf.Cos(Mathf.PI + _time * 2f * Mathf.PI * Period) * (Max / 2 - Min / 2) + Min / 2 + Max / 2;
                _rectTranform.localScale = Vector3.one * scale;
            }
            else
            {
                // Resetting the time makes the next pulse start at Min.
                _time = 0f;
                _rectTranform.localScale = Vector3.one;
            }
        }
    }
}
