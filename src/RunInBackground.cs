/*
 * Keeps the application running while it lacks focus, set once on start.
 */
using UnityEngine;

public class RunInBackground : MonoBehaviour
{
    void Start()
    {
        Application.runInBackground = true;
    }

    void Update()
    {
        
    }
}
