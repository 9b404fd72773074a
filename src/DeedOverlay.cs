using UnityEngine;

/// <summary>
/// Placeholder overlay for deed signing; the signature and seal objects are not used yet.
/// </summary>
public class DeedOverlay : MonoBehaviour
{
    public GameObject Signature;
    public GameObject Seal;
    
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
    
    private void OnEnable()
    {
    }
}
