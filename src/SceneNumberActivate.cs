/*
 * Turns ToActivate on and ToDeactivate off once at least NumScenes scenes are loaded, and does the
 * reverse below that, checking every frame.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneNumberActivate : MonoBehaviour
{
    public GameObject[] ToActivate;
    public GameObject[] ToDeactivate;
    public int NumScenes;

    private bool _oldState;
    private bool _once;

    // Start is called before the first frame update
    void Start()
    {
        Update();
    }

    // Update is called once per frame
    void Update()
    {
        var sceneCount = 0;

        for (int i = 0; i < SceneManager.sceneCount; ++i)
        {
            var scene = SceneManager.GetSceneAt(i);
            if (scene.isLoaded)
            {
                sceneCount++;
            }
        }

        // Example: with NumScenes 2, one loaded scene gives false, and a second loaded scene flips
        // it to true. Scenes that are not yet loaded are not counted.
        var shouldBeOn = sceneCount >= NumScenes;

        // _once forces the first frame to apply the state even when it matches the default false.
        if (_oldState != shouldBeOn || !_once)
        {
            _once = true;
            _oldState = shouldBeOn;

            foreach (GameObject go in ToDeactivate)
            {
                go.SetActive(!_oldState);
            }
            foreach (GameObject go in ToActivate)
            {
                go.SetActive(_oldState);
            }
        }
    }
}
