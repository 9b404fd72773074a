/*
 * Each frame, places this object at the follow camera and then clamps it into the oriented box
 * described by Bounds' position, rotation and scale. This keeps it inside that volume and leaves
 * it on the box's closest face when the camera is outside.
 */
using UnityEngine;

public class FollowAudioListener : MonoBehaviour
{
    public GameObject Bounds;
    
    void Start()
    {
    }

    void Update()
    {
        if(FollowCamera.Instance)
        {
            transform.position = FollowCamera.Instance.transform.position;
            // Rotates the offset into the box's unrotated frame, around the box's center.
            Vector3 rotated = Quaternion.Inverse(Bounds.transform.rotation) * (transform.position - Bounds.transform.position) + Bounds.transform.position;
            // Treats localScale as the box's full size: for example, scale x of 10 at center x of
            // 0 clamps x to the range -5 to 5. Parent scaling is ignored.
            Vector3 clamped = new Vector3(Mathf.Clamp(rotated.x, -Bounds.transform.localScale.x/2f + Bounds.transform.position.x, Bounds.transform.localScale.x/2f + Bounds.transform.position.x), 
                Mathf.Clamp(rotated.y, -Bounds.transform.localScale.y/2f + Bounds.transform.position.y, Bounds.transform.localScale.y/2f + Bounds.transform.position.y), 
                Mathf.Clamp(rotated.z, -Bounds.transform.localScale.z/2f + Bounds.transform.position.z, Bounds.transform.localScale.z/2f + Bounds.transform.position.z));
            // Rotates the clamped point back into world orientation.
            transform.position = Bounds.transform.rotation * (clamped - Bounds.transform.position) + Bounds.transform.position;
        }
    }
}
