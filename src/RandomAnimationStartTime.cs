/*
 * Starts the Animator at a random normalized time between 0 and 1 when the object starts.
 */
using System;
using UnityEngine;

public class RandomAnimationStartTime : MonoBehaviour
{
    public Animator anim;
    void Start()
    {
        anim.Play(0, -1, (float)new System.Random().NextDouble());
    }

    void Update()
    {
    }
}
