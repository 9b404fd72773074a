using UnityEngine;

public class CreateMeshFromTerrain : MonoBehaviour
{
    /// <summary>
    /// Terrain and boxes that bound the area to use.
    /// </summary>
    public Terrain Terrain;
    public BoxCollider[] Bounds;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
