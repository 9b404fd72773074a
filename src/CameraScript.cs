using UnityEngine;

public class CameraScript : MonoBehaviour
{

    public GameObject player;
    private Vector3 offset;

    // Start is called before the first frame update
    void Start()
    {
        // The starting offset from the player is kept fixed.
        offset = transform.position - player.transform.position;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // LateUpdate follows after the player has moved this frame.
        transform.position = player.transform.position + offset;
    }
}
