/*
 * Drives the animator's IdleIndex float in a loop while this state runs. It waits, ramps from 0 to
 * 1 over transitionTime, holds at 1 for lengthInOther, ramps back to 0, then waits timeUntilOther
 * again. All timing uses unscaled time, so Time.timeScale doesn't affect it.
 */
using UnityEngine;

public class SitIdleBehavior : StateMachineBehaviour
{
    private float transitionTime = 2f;

    //Play animation every 10 seconds
    private float timeUntilOther = 10f;

    private float timeUntilOtherCounter = 10f;

    //Play other animation for 2 seconds
    private float lengthInOther = 2f;
    private float lengthInOtherCounter = 2f;
    private bool _decreasing;
    private bool _showOtherAnimation;

    private bool _transitionAnimations;

    private void OnEnable()
    {
        // Scales the first wait by a random factor from 0 to 1, so the 10-second wait becomes
        // anywhere from 0 to 10 seconds and instances don't start in step.
        timeUntilOtherCounter *= (float)new System.Random().NextDouble();
    }

    /// <summary>
    /// Seconds into the ramp; divided by transitionTime, it gives IdleIndex.
    /// </summary>
    float transitionTimeCount;

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (_showOtherAnimation)
        {
            lengthInOtherCounter -= Time.unscaledDeltaTime;

            if (lengthInOtherCounter < 0)
            {
                _showOtherAnimation = false;
                _transitionAnimations = false;
                _decreasing = true;
            }
        }
        else if (_transitionAnimations)
        {
            if (!_decreasing)
            {
                transitionTimeCount += Time.unscaledDeltaTime;
                if (transitionTimeCount > transitionTime)
                {
                    transitionTimeCount = transitionTime;
                    lengthInOtherCounter = lengthInOther;
                    _showOtherAnimation = true;
                }
            }
            else
            {
                transitionTimeCount -= Time.unscaledDeltaTime;

                if (transitionTimeCount < 0)
                {
                    transitionTimeCount = 0;
                    _decreasing = false;
                    timeUntilOtherCounter = timeUntilOther;
                    _transitionAnimations = false;
                }
            }
        }
        else
        {
            timeUntilOtherCounter -= Time.unscaledDeltaTime;

            if (timeUntilOtherCounter < 0)
            {
                _transitionAnimations = true;
            }
        }

        // One second into the 2-second ramp, IdleIndex is 0.5.
        animator.SetFloat("IdleIndex", transitionTimeCount / transitionTime);
    }
}
