/*
 * Polls an interactable's entity each frame until its "Fruits" status drops below 2, then swaps in
 * the cracked material. _once then stops all further checks, so the swap never reverts.
 */
using UnityEngine;

public class BoulderCrack : MonoBehaviour
{
    public InteractableData InteractableData;
    public Renderer Renderer;
    public Material CrackedMaterial;
    public bool _once;
    // Start is called before the first frame update
    void Start()
    {
        Check();
    }

    // Update is called once per frame
    void Update()
    {
        Check();
    }
    private void Check()
    {
        if (!_once)
        {
            if (InteractableData != null && InteractableData.Entity != null)
            {
                // With 2 fruits the material stays; 1 or 0 cracks it, and a missing key counts as
                // not cracked.
                if (InteractableData.Entity.EntityState.Status.ContainsKey("Fruits") && InteractableData.Entity.EntityState.Status["Fruits"] < 2)
                {
                    Renderer.material = CrackedMaterial;
                    _once = true;
                }
            }
        }
    }
}
