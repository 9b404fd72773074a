using UnityEngine;
using UnityEngine.UI;

public class RadialCamera2 : MonoBehaviour
{
    public float distanceToPlayer = 10;

    public GameObject player;
    public float angleToPlayer;

    Vector3 offset;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void LateUpdate()
    {
        // Only Y and Z are used, so the world curves around the X axis; a player exactly on that
        // axis gives a zero normal.
        Vector3 normal = new Vector3(0, player.transform.position.y, player.transform.position.z).normalized;
        // Tilting the outward normal by -angleToPlayer about X places the camera behind or ahead
        // of the player along the curve.
        Vector3 proper = Quaternion.Euler(-angleToPlayer, 0, 0) * (normal * distanceToPlayer);
        transform.position = player.transform.position + proper;

        // Using the normal as up keeps the camera upright relative to the curved ground.
        transform.LookAt(player.transform, normal);
    }
}
