/*
 * Requests the delayed save of key bindings and player config whenever this object is disabled.
 */
using UnityEngine;

public class SaveConfigOnDisable : MonoBehaviour
{
    private void OnDisable()
    {
        FarmSceneManager.DelayedSaveKeyBindings();
        FarmSceneManager.DelayedSavePlayerConfig();
    }
}
