/*
 * Plays one flash: each frame, elapsed time over Period samples Curve, scaled by Intensity, into
 * the renderer's "_Intensity" property, and the object deactivates itself once Period has passed.
 */
using UnityEngine;

public class Lightning : MonoBehaviour
{
    public AnimationCurve Curve;
    public BoxCollider Collider;

    public float Period = 1;
    public float Intensity = 1;

    private float _current;

    Renderer _renderer;
    MaterialPropertyBlock _propertyBlock;

    void Start()
    {
        _renderer = GetComponent<Renderer>();
        _propertyBlock = new MaterialPropertyBlock();

        _renderer.GetPropertyBlock(_propertyBlock);
    }

    void OnEnable()
    {
        // Reset on each enable so a reactivated flash replays the curve from its start.
        _current = 0;
    }

    // Update is called once per frame
    void Update()
    {
        _current += Time.deltaTime;

        float value = Mathf.Clamp(_current / Period, 0, 1);

        _propertyBlock.SetFloat("_Intensity", Curve.Evaluate(value) * Intensity);
        _renderer.SetPropertyBlock(_propertyBlock);

        if (_current > Period)
        {
            gameObject.SetActive(false);
        }

    }
}
