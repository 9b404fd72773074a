/*
 * Moves the object along a local x-y path made by adding two circular motions, each with its own
 * start angle in radians, angular speed and per-axis radii; z is held at 0.
 */
using UnityEngine;

public class RotateOcean : MonoBehaviour
{
    public float InitialRotation;
    public float InitialRotation2;

    public float TimeScalar = 1f;
    public Vector2 DistanceDot = new(1, 1);

    public float TimeScalar2 = 1f;
    public Vector2 DistanceDot2 = new(1, 1);

    private float _rotation;
    private float _rotation2;

    private void Start()
    {
        _rotation = InitialRotation;
        _rotation2 = InitialRotation2;
    }

    private void Update()
    {
        // Angles grow without wrapping; TimeScalar is in radians per second, so about 6.28 gives
        // one loop per second.
        _rotation += Time.deltaTime * TimeScalar;
        _rotation2 += Time.deltaTime * TimeScalar2;
        transform.localPosition =
            new Vector3(
                Mathf.Cos(_rotation) * DistanceDot.x + Mathf.Cos(_rotation2) * DistanceDot2.x,
                Mathf.Sin(_rotation) * DistanceDot.y + Mathf.Sin(_rotation2) * DistanceDot2.y,
                0);
    }
}
