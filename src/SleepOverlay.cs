/*
 * Drives a sleep overlay whose slider sets the sleep length in half-hour steps. Every frame,
 * Update redraws the duration and wake-up time from the slider. The Dawn and Rested buttons only
 * move the slider, and SleepClicked closes the overlay and gives the player a sleep task of the
 * chosen length.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SleepOverlay : MonoBehaviour
{
    public Button[] CancelButtons;
    public Button DawnButton;
    public Button RestedButton;
    public TextMeshProUGUI RestedButtonText;
    public Button SleepButton;
    public SliderPointerUp Slider;
    public TextMeshProUGUI Hours;
    public TextMeshProUGUI Wakeup;

    // Start is called before the first frame update
    void Start()
    {
        foreach (var cancelButton in CancelButtons)
        {
            cancelButton.onClick.AddListener(OnCancelClicked);
        }
        DawnButton.onClick.AddListener(DawnClicked);

        SleepButton.onClick.AddListener(SleepClicked);
        RestedButton.onClick.AddListener(RestedClicked);
    }

    void OnEnable()
    {
        // Each opening starts at one step, which is half an hour.
        Slider.value = 1;
        RestedButtonText.text = GameData.GetLocalizedUIStringWithTags("Sleep Overlay - Until Rested", GameData.Instance.PlayerCharacter);
    }

    public void Update()
    {
        var format = new GameData.DialogFormat();
        // Each slider step is half an hour, so a value of 16 gives 8 hours.
        var hours = Slider.value * 0.5f;
        // Singular wording is used only for exactly one hour.
        format.SupressPluralize = hours == 1;
        Hours.text = string.Format(format, GameData.GetLocalizedUIString("Sleep Overlay - Time"), hours.ToString(), GameData.GetLocalizedCommonToken("Hour"));

        var wakeupTime = GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime + (long)(hours * SocialSimulator.Data.FarmTime.TICKS_IN_HOUR);
        Wakeup.text = string.Format(GameData.GetLocalizedUIString("Sleep Overlay - Wakeup"), TimeDisplay.Format(wakeupTime, false));
    }

    private void OnCancelClicked()
    {
        GameData.Instance.CloseSleepOverlay(true);
    }
    
    private void SleepClicked()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.MENU_TRADE);
        // Unlike the cancel buttons, this closes with false. It then replaces any running task
        // with a sleep task whose TaskTime uses the same step-to-tick conversion as the wake-up
        // preview.
        GameData.Instance.CloseSleepOverlay(false);

        GameData.Instance.PlayerCharacter.CancelTask();
        var task = new SocialSimulator.Data.CurrentTask { BaseTask = SocialSimulator.Data.BaseTask.Sleep };
        GameData.Instance.PlayerCharacter.CurrentTask = task;
        GameData.Instance.PlayerCharacter.TaskTime = (long)(Slider.value * 0.5f * SocialSimulator.Data.FarmTime.TICKS_IN_HOUR);

        GameInputManager.Instance.ClearInteract();
    }

    private void RestedClicked()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        // Dividing by 200 for Energy increase, divide by 1800 for 30min periods
        var fill = (12960000 - GameData.Instance.PlayerCharacter.GetStat("Energy")) / 200 / 1800;

        // Adds one step on top of the computed periods. For example, an Energy shortfall of 720000
        // gives 720000 / 200 / 1800 = 2, so the slider is set to 3.
        Slider.value = fill+1;
    }

    private void DawnClicked()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        var time = GameData.Instance.CurrentSimulation.CurrentTime.CurrentTime;

        // Counts the half-hour periods elapsed today and the steps left until period 12. At period
        // 4 this gives 8; at period 20 it gives -8.
        var hours = 12 - ((time % SocialSimulator.Data.FarmTime.TICKS_IN_DAY) / 1800);

        // A value of zero or below means period 12 has already passed today, so -8 becomes 40
        // steps.
        if (hours <= 0)
        {
            hours += 48;    // One day forward
        }

        Slider.value = hours;
    }
}
