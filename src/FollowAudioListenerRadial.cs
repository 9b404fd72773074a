/*
 * Each frame, moves to the point of the sphere collider nearest the camera. Inside the sphere,
 * that point is the camera position itself.
 */
using UnityEngine;

public class FollowAudioListenerRadial : MonoBehaviour
{
    public SphereCollider Bounds;
    
    void Start()
    {
    }

    void Update()
    {
        if(FollowCamera.Instance)
        {
            transform.position = Bounds.ClosestPoint(FollowCamera.Instance.transform.position);
        }
    }
}
