/*
 * Opens a localized alert dialog the first time the parent entity's StatusCompleted status differs
 * from the value seen on the first frame with no menu open and no cutscene; a missing status
 * counts as 0. After it fires once, the component does nothing more.
 */
using UnityEngine;

public class ShowDialogOnChange : MonoBehaviour
{
    public string Dialog;
    public InteractableData Data;
    public string StatusCompleted;
    private bool _init = false;
    private long _old;
    private bool _once = false;

    private void OnEnable()
    {
        // Re-fetched on each enable, which replaces any reference assigned in the Inspector.
        Data = GetComponentInParent<InteractableData>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!_once && Data != null && Data.Entity?.EntityState != null && GameData.Instance != null && !GameData.Instance.MenuOpen && GameData.Instance.CutsceneMode == CutsceneMode.NONE)
        {
            if (!_init)
            {
                _old = GameData.Instance.CutsceneMode == CutsceneMode.NONE && Data.Entity.EntityState.Status.ContainsKey(StatusCompleted) ? Data.Entity.EntityState.Status[StatusCompleted] : 0;
                _init = true;
            }
            else
            {
                long state = GameData.Instance.CutsceneMode == CutsceneMode.NONE && Data.Entity.EntityState.Status.ContainsKey(StatusCompleted) ? Data.Entity.EntityState.Status[StatusCompleted] : 0;
                if (state != _old)
                {
                    _once = true;
                    GameData.Instance.OpenAlertDialogNormal(GameData.GetLocalizedUIString(Dialog));
                }
            }
        }
    }
}
