/*
 * Each frame, shows or hides a progress bar for the player's current task and writes the fraction
 * done into the bar material's _Progress float. Start caches GameData and the material. Update
 * then chooses between tagged tasks that have a length and the crafting task, hiding the bar in
 * every other case.
 */
using UnityEngine;

public class PlayerTaskProgressBar : MonoBehaviour
{
    public GameObject ProgressBar;
    public Renderer ProgressBarRenderer;

    GameData _gameData;
    Material _progressBarMaterial;

    // Start is called before the first frame update
    private void Start()
    {
        _gameData = FindObjectOfType<GameData>();
        // Reading .material gives this renderer its own material instance, so setting _Progress
        // affects only this bar.
        _progressBarMaterial = ProgressBarRenderer.material;
    }
    
    // Update is called once per frame
    private void Update()
    {
        // The tag check comes first, so a tagged task without a Length hides the bar even when it
        // is also the crafting task.
        if (_gameData != null && _gameData.PlayerCharacter.CurrentTask != null 
                              && _gameData.PlayerCharacter.CurrentTask.BaseTask.Tags != null 
                              && _gameData.PlayerCharacter.CurrentTask.BaseTask.Tags.Contains("ShowProgressBar"))
        {
            if (_gameData.PlayerCharacter.CurrentTask.BaseTask.Length.HasValue)
            {
                ProgressBar.SetActive(true);
                // Elapsed TaskTime over the task Length: 30 of 120 gives 0.25.
                var progress = (float)_gameData.PlayerCharacter.TaskTime / (float)_gameData.PlayerCharacter.CurrentTask.BaseTask.Length.Value;
                _progressBarMaterial.SetFloat("_Progress", progress);
            }
            else
            {
                ProgressBar.SetActive(false);
            }
        }
        else if (_gameData != null && _gameData.PlayerCharacter.CurrentTask != null && _gameData.PlayerCharacter.CurrentTask.BaseTask.Id == CraftingScreen.CraftingTaskId)
        {
            ProgressBar.SetActive(true);
            // Crafting counts down, so progress is one minus the remaining share: 20 left of 80
            // gives 1 - 0.25 = 0.75.
            var progress = 1f - (float)_gameData.CurrentCraftingData.RemainingTime / (float)_gameData.CurrentCraftingData.Blueprint.TimeToMake;
            _progressBarMaterial.SetFloat("_Progress", progress);
        }
        else
        {
            ProgressBar.SetActive(false);
        }
    }
}
