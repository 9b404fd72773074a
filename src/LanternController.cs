using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The lantern festival's holder of released lanterns; characters add the lanterns they let go,
/// and each one rises every frame from its release.
/// </summary>
public class LanternController : MonoBehaviour
{
    public List<GameObject> Lanterns = new List<GameObject>();
    public float RiseSpeed = 1f;

    void Update()
    {
        foreach (GameObject lantern in Lanterns)
        {
            lantern.transform.position += Vector3.up * RiseSpeed * Time.deltaTime;
        }
    }
}
