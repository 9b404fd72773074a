/*
 * Registers the most recently started instance as Instance, which the follower scripts read, and
 * warns when there is more than one.
 */
using UnityEngine;

public class FollowCamera : MonoBehaviour
{
    public static FollowCamera Instance;
    
    void Start()
    {
        if (Instance != null)
            Debug.LogWarning("More than one instance of Follow Camera detected");
        Instance = this; 
    }

    void Update()
    {
    }
}
