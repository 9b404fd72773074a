/*
 * Shows ToActivate and hides ToDeactivate while Scene is in GameData's ScenesAlwaysAllowed list,
 * and does the reverse otherwise, checking every frame.
 */
using UnityEngine;

public class SceneAllowedActivate : MonoBehaviour
{
    public string Scene;
    public GameObject[] ToActivate;
    public GameObject[] ToDeactivate;

    private bool _once;
    private bool _oldState;

    // Start is called before the first frame update
    void Start()
    {
        Update();
    }

    // Update is called once per frame
    void Update()
    {
        if (GameData.Instance != null)
        {
            SetActiveState(GameData.Instance.ScenesAlwaysAllowed.Contains(Scene));
        }
    }

    private void SetActiveState(bool setActive)
    {
        // _once makes the first call apply even when the state equals the default false. After
        // that, objects are only touched when the state changes.
        if (!_once || _oldState != setActive)
        {
            _once = true;
            _oldState = setActive;

            foreach (GameObject go in ToActivate)
            {
                go.SetActive(setActive);
            }
            foreach (GameObject go in ToDeactivate)
            {
                go.SetActive(!setActive);
            }
        }
    }
}
