/*
 * Declares an internal contract for a tweened value: progress, duration, time-scale choice, target
 * check.
 */
using UnityEngine;


namespace TMPro
{
    interface ITweenValue
    {
        void TweenValue(float floatPercentage);

        bool ignoreTimeScale { get; }

        float duration { get; }

        bool ValidTarget();
    }
}
