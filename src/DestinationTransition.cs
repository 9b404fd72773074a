using UnityEngine;

public class DestinationTransition : MonoBehaviour
{
    /// <summary>
    /// Scene name and destination read by other code.
    /// </summary>
    public string Scene;
    public string DestinationName;

    // Start is called before the first frame update
    void Start()
    {
        // Warns because this component is meant to hold data only.
        Debug.Log("Destination Transtion should not be running", gameObject);
    }
}
