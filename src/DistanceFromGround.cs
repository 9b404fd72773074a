/*
 * Keeps an editable height above the active terrain, also in edit mode. Moving the object
 * recomputes Distance, and editing Distance moves the object vertically.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DistanceFromGround : MonoBehaviour
{
    public float Distance;

    private Vector3 _oldPosition = Vector3.zero;
    private float _oldDistance = -1;

    // Start is called before the first frame update
    void Start()
    {
        // For example, with y = 12 and a terrain height of 10, Distance is 2.
        Distance = transform.position.y - Terrain.activeTerrain.SampleHeight(transform.position);
        _oldPosition = transform.position;
        _oldDistance = Distance;
    }

    // Update is called once per frame
    void Update()
    {
        // If both changed in the same frame, the position change wins and Distance is recomputed.
        if (_oldPosition != transform.position)
        {
            Distance = transform.position.y - Terrain.activeTerrain.SampleHeight(transform.position);
        } else if (_oldDistance != Distance)
        {
            // Keeps x and z and sets y to the terrain height plus Distance.
            transform.position = new Vector3(transform.position.x, Terrain.activeTerrain.SampleHeight(transform.position) + Distance, transform.position.z);
        }

        _oldPosition = transform.position;
        _oldDistance = Distance;
    }
}
