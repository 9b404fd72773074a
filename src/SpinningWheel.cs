using UnityEngine;

public class SpinningWheel : MonoBehaviour
{

    /// <summary>
    /// the object to rotate
    /// </summary>
    public GameObject ToRotate;
    /// <summary>
    /// the rotate speed
    /// </summary>
    public Vector3 RotateSpeed;

    /// <summary>
    /// the time accumulator
    /// </summary>
    private float _time;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Unscaled time keeps the wheel turning even when the game is paused or time-scaled.
        _time += Time.unscaledDeltaTime;
        // The angle is recomputed from total elapsed time rather than added per frame, so
        // RotateSpeed is in degrees per second on each axis.
        ToRotate.transform.localRotation = Quaternion.Euler(RotateSpeed * _time);
    }
}
