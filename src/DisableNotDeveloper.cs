/*
 * Shows objects in developer mode outside demo mode. ToDisable objects are active exactly when
 * that holds, and ToEnable objects are active otherwise. When both lists are empty or null, this
 * component's own GameObject is toggled by developer mode alone. Once that GameObject is inactive,
 * its Update stops running.
 */
using UnityEngine;

public class DisableNotDeveloper : MonoBehaviour
{
    public GameObject[] ToDisable;
    public GameObject[] ToEnable;
    private bool _current;
    private bool _once;

    // Start is called before the first frame update
    void Start()
    {
        Update();
    }

    // Update is called once per frame
    void Update()
    {
        // The condition is recomputed every frame, but objects are touched only on the first pass
        // or when it changes.
        if (!_once || _current != (!FarmSceneManager.Singleton.DemoMode && GameData.DEVELOPER_MODE))
        {
            _current = !FarmSceneManager.Singleton.DemoMode && GameData.DEVELOPER_MODE;
            if (ToDisable != null && ToDisable.Length > 0 || ToEnable != null && ToEnable.Length > 0)
            {
                if (ToDisable != null && ToDisable.Length > 0)
                {
                    for (int i = 0; i < ToDisable.Length; i++)
                    {
                        ToDisable[i].SetActive(_current);
                    }
                }

                if (ToEnable != null && ToEnable.Length > 0)
                {
                    for (int i = 0; i < ToEnable.Length; i++)
                    {
                        ToEnable[i].SetActive(!_current);
                    }
                }
            }
            else
            {
                gameObject.SetActive(GameData.DEVELOPER_MODE);
            }
        }

        // Set after the first pass, so later frames act only on changes.
        _once = true;
    }

    /// <summary>
    /// Clearing _once forces the current state to be reapplied even if the condition has not
    /// changed.
    /// </summary>
    public void Refresh()
    {
        _once = false;
        Update();
    }
}
