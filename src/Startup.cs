using SocialSimulator.Data;
using UnityEngine;

/// <summary>
/// Empty behaviour; nothing runs at start or per frame.
/// </summary>
public class Startup : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
