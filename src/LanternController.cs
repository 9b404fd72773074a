using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The lantern festival's holder of released lanterns; characters add the lanterns they let go.
/// </summary>
public class LanternController : MonoBehaviour
{
    public List<GameObject> Lanterns = new List<GameObject>();
}
