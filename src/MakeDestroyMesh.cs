using UnityEngine;

public class MakeDestroyMesh : MonoBehaviour
{
	public MeshFilter quad;
	
	// Start is called before the first frame update
	void Start()
	{
		// The copy is parented to this object and placed at its position and rotation.
		MeshFilter mesh = Instantiate(quad, transform.position + new Vector3(0, 0, 0), transform.rotation, transform);
		
		Collider collider = mesh.GetComponent<MeshCollider>();
		collider.enabled = false;
		// The collider is removed before the filter component itself.
		DestroyImmediate(mesh.GetComponent<MeshCollider>());
		DestroyImmediate(mesh);
	}

	// Update is called once per frame
	void Update()
	{
		
	}
}
