using UnityEngine;

// Follow object without LookAt
public class SimpleListener : MonoBehaviour
{
    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        // Places the follow camera at this object each frame, using its position and rotation with
        // no LookAt.
        if (FollowCamera.Instance != null)
        {
            FollowCamera.Instance.transform.position = this.transform.position;
            FollowCamera.Instance.transform.rotation = this.transform.rotation;
        }
    }
}
