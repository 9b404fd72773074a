/*
 * Start and Update are empty, so the component adds no behavior by itself.
 */
using UnityEngine;

public class OpenMouth : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {
    }
}
