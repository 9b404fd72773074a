/*
 * Shown when the player character dies, so that a successor can be picked. Initialize strips every
 * disease and condition from GameData.Instance.PlayerCharacter, cancels the dead character's task,
 * fills the portrait slots with the candidates and hides unused slots. Clicking a slot, or
 * pressing interact on one with a gamepad, goes through Choose, which moves the highlight by
 * toggling fade overlays. The yes button passes the highlighted slot's character to
 * GameData.Instance.DeathChoose.
 */
using System.Collections.Generic;
using SocialSimulator.Data;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DeathDialog : MonoBehaviour
{
    public Button YesButton;
    public TextMeshProUGUI Prompt;
    public VillagerGridPrefabInfo Player;
    public VillagerGridPrefabInfo[] Choices;

    /// <summary>
    /// Index of the highlighted slot. The highlighted slot is the only one whose Fade overlay is
    /// inactive.
    /// </summary>
    private int _selected = 0;
    public void Initialize(Character player, Character[] choices)
    {
        Prompt.text = string.Format(GameData.GetLocalizedUIString("Death Dialog"), player.FullName);

        // Update diseases
        List<DiseaseState> pendingRemoval = new List<DiseaseState>();
        // Matches are gathered first and removed afterwards, because removing from Diseases while
        // enumerating it would invalidate the enumerator.
        foreach (DiseaseState disease in GameData.Instance.Diseases)
        {
            if (disease.Character == GameData.Instance.PlayerCharacter)
            {
                pendingRemoval.Add(disease);
            }
        }
        foreach (DiseaseState disease in pendingRemoval)
        {
            GameData.Instance.Diseases.Remove(disease);
            GameData.Instance.RemoveDiseaseConditions(disease);
        }
        if (GameData.Instance.PlayerCharacter.HasCondition(Condition.DeathImminent))
        {
            GameData.Instance.PlayerCharacter.RemoveCondition(Condition.DeathImminent);
        }
        // ToArray takes a snapshot, since RemoveCondition changes Conditions while the loop runs.
        foreach (CurrentCondition c in GameData.Instance.PlayerCharacter.Conditions.ToArray())
        {
            GameData.Instance.PlayerCharacter.RemoveCondition(c.BaseCondition);
        }

        player.CancelTask();
        
        Player.Character = player;
        Player.VillagerPortrait.Character = player;
        Player.Name.text = player.FullName;

        _selected = 0;
        
        int i = 0;
        // Fills the smaller of the two counts. If there are more candidates than slots, the extra
        // candidates are dropped. The index i is kept for the next loop.
        for (i = 0; i < choices.Length && i < Choices.Length; i++)
        {
            if (_selected == i)
            {
                Choices[i].Fade.SetActive(false);
            }
            else
            {
                Choices[i].Fade.SetActive(true);
            }
            Choices[i].VillagerGridPrefab.SetActive(true);
            Choices[i].Character = choices[i];
            Choices[i].VillagerPortrait.Character = choices[i];
            Choices[i].Name.text = choices[i].FullName;
        }

        // Slots beyond the number of candidates are deactivated, so stale characters from an
        // earlier call are not shown.
        for (; i < Choices.Length; i++)
        {
            Choices[i].VillagerGridPrefab.SetActive(false);
        }
    }

    void Start()
    {
        YesButton.onClick.AddListener(CloseYes);

        for (int i = 0; i < Choices.Length; i++)
        {
            // Copies the index so that each listener captures its own value rather than the shared
            // loop variable.
            int j = i;
            Choices[i].Button.onClick.AddListener(delegate { Choose(j); });
        }
    }

    private void Update()
    {
        // Gamepad interact presses are matched against the event system's selected object to find
        // which slot to choose.
        if (GameInputManager.GamepadActive && GameInputManager.InteractPressed)
        {
            GameObject selectedGameObject = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            for (int i = 0; i < Choices.Length; i++)
            {
                if(selectedGameObject == Choices[i].Selectable.gameObject)
                {
                    Choose(i);
                }
            }
        }
    }

    private void Choose(int choice)
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        _selected = choice;
        for (int i = 0; i < Choices.Length; i++)
        {
            if (_selected == i)
            {
                Choices[i].Fade.SetActive(false);
            }
            else
            {
                Choices[i].Fade.SetActive(true);
            }
        }
    }

    private void CloseYes()
    {
        SoundEffectManager.Instance.PlayFreeSound(FreeSoundEffect.SELECT);
        // Uses the character stored in the highlighted slot. This assumes Initialize has filled
        // that slot.
        GameData.Instance.DeathChoose(Choices[_selected].Character);
    }
}
