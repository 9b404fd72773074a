/*
 * Cycles a set of bird animators between the default idle (Animation 0) and a randomly chosen
 * entry of OtherIdles, timing each phase with a countdown in unscaled seconds. Start creates the
 * random generator. OnEnable resets to the default phase only after Start has run, because Reset
 * needs that generator.
 */
using System;
using UnityEngine;

[Serializable]
public class BirdIdleInfo
{
    public int Id;
    public float TimeMin = 5;
    public float TimeMax = 10;
}
public class BirdAnimator : MonoBehaviour
{
    public Animator[] Animators;
    public float IdleMin = 5;
    public float IdleMax = 10;
    public BirdIdleInfo[] OtherIdles = Array.Empty<BirdIdleInfo>();
    private float _nextEvent;
    private System.Random _r;
    private BirdIdleInfo _idle;
    private bool _init = false;
    // Start is called before the first frame update
    void Start()
    {
        foreach (var animator in Animators)
        {
            animator.keepAnimatorStateOnDisable = true;
        }
        _r = new System.Random();
        _nextEvent = (float)(_r.NextDouble() * IdleMax);
        _init = true;
    }

    private void OnEnable()
    {
        if (_init)
        {
            Reset();
        }
    }

    public void Reset()
    {
        _idle = null;
        // Picks a default-idle length in [IdleMin, IdleMax): with 5 and 10 and a draw of 0.4 the
        // phase lasts 5 + 0.4 × 5 = 7 seconds.
        _nextEvent = (float)(_r.NextDouble() * (IdleMax - IdleMin) + IdleMin);
    }

    void Update()
    {
        _nextEvent -= Time.unscaledDeltaTime;

        if (_nextEvent < 0)
        {
            // When a default phase expires, a special idle takes over if any exist; when a special
            // phase expires, or when there are no special idles, the default returns.
            if (_idle == null && OtherIdles.Length != 0)
            {
                _idle = OtherIdles[_r.Next(OtherIdles.Length)];
                _nextEvent = (float)(_r.NextDouble() * (_idle.TimeMax - _idle.TimeMin) + _idle.TimeMin);
            }
            else
            {
                Reset();
            }
        }

        int idle = 0;
        if (_idle != null)
        {
            idle = _idle.Id;
        }

        foreach (var animator in Animators)
        {
            animator.SetInteger("Animation", idle);
        }
    }
}
