using UnityEngine;

/// <summary>
/// Each frame moves the follow camera to the parent of MagnetLocation, not to MagnetLocation
/// itself.
/// </summary>
public class SetCameraLocation : MonoBehaviour
{
    public Transform MagnetLocation;

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        if (FollowCamera.Instance != null)
        {
            FollowCamera.Instance.transform.position = MagnetLocation.parent.position;
            FollowCamera.Instance.transform.rotation = MagnetLocation.parent.rotation;
        }
    }
}
