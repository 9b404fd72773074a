using UnityEngine;

/// <summary>
/// Only stores OriginalPosition; Start and Update are empty.
/// </summary>
public class FixPolygonCollider : MonoBehaviour
{
    public Vector2 OriginalPosition;
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
