/*
 * Copies the follow camera's position every frame, once FollowCamera.Instance exists.
 */
using UnityEngine;

public class FollowPlayer : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
        if(FollowCamera.Instance)
        {
            transform.position = FollowCamera.Instance.transform.position;
        }
    }
}
