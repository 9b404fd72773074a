/*
 * Rocks each listed object back and forth around the rotation it had at Start, following Curve as
 * a repeating wave, and pushes each listed rigidbody along the first object's up axis every frame.
 */
using System;
using UnityEngine;

[Serializable]
public class WaveRotateInfo
{
    public GameObject GameObject;
    public Vector3 Amount;
}

[Serializable]
public class WaveRotateRigidBodyInfo
{
    public Rigidbody Rigidbody;
    public float Amount;
}

public class WaveRotate : MonoBehaviour
{
    public AnimationCurve Curve = AnimationCurve.Linear(0, 0, 1, 1);
    public WaveRotateInfo[] ToRotate;
    public WaveRotateRigidBodyInfo[] ApplyForce;
    public float Magnitude = 1;
    public float Period = 1.0f;
    public float BaseRotation = 0.0f;

    private float _current;

    /// <summary>
    /// Captured once in Start so each frame sets rotation relative to the starting pose instead of
    /// accumulating.
    /// </summary>
    private Quaternion[] _originalRotations;

    private void Start()
    {
        _current = 0;
        _originalRotations = new Quaternion[ToRotate.Length];
        for (int i = 0; i < ToRotate.Length; i++)
        {
            _originalRotations[i] = ToRotate[i].GameObject.transform.rotation;
        }
    }

    private void Update()
    {
        _current += Time.deltaTime;
        // One cycle spans 2 * Period: the first half plays Curve forward, the second half
        // backward. Example: Period 1 and _current 1.5 give modTime 1.5, so Curve is evaluated at
        // 1 - 0.5 = 0.5.
        float modTime = _current % (Period * 2);
        float value = 0.0f;
        if (modTime > Period)
        {
            value += Curve.Evaluate(1 - (modTime - Period) / Period);
        }
        else
        {
            value += Curve.Evaluate(modTime / Period);
        }

        // Centres the wave so the default linear curve swings from -0.5 to 0.5 before Magnitude
        // scales it.
        value -= 0.5f;
        value *= Magnitude;
        for (int i = 0; i < ToRotate.Length; i++)
        {
            ToRotate[i].GameObject.transform.rotation =
                _originalRotations[i] *
                Quaternion.Euler(ToRotate[i].Amount * (value + BaseRotation));
        }

        for (int i = 0; i < ApplyForce.Length; i++)
        {
            // Uses ToRotate[0] for the direction, so ApplyForce needs at least one ToRotate entry;
            // the impulse is scaled by deltaTime so the push per second does not depend on frame
            // rate.
            ApplyForce[i].Rigidbody.AddForce(ToRotate[0].GameObject.transform.up * (ApplyForce[i].Amount * Time.deltaTime), ForceMode.Impulse);
        }
    }
}
