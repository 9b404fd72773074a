/*
 * Holds per-object offset and facing arrays plus three int settings that default to -1, all set in
 * the inspector. In the editor, the selected object's offsets are drawn as half-transparent
 * spheres, red for Offsets and green for GatherOffsets, each converted to world space through this
 * transform.
 */
using SocialSimulator.Data;
using UnityEngine;

public class PetPositions : MonoBehaviour
{
    public Vector3[] Offsets;
    public Facing[] Facings;
    public Facing[] PlayerFacings;

    public Vector3[] GatherOffsets;
    public Facing[] GatherFacings;
    public Facing[] GatherPlayerFacings;

    public int AnimationTask = -1;
    public int HeldObjectOverride = -1;
    public int HeldObjectOverride2 = -1;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = new Color(1f, 0, 0, 0.5f);
        for (var i = 0; i < Offsets.Length; i++)
        {
            Gizmos.DrawSphere(transform.TransformPoint(Offsets[i]), 0.5f);
        }
        
        Gizmos.color = new Color(0, 1f, 0f, 0.5f);

        // GatherOffsets may be left unset; the gather spheres are then skipped.
        if (GatherOffsets != null)
        {
            for (var i = 0; i < GatherOffsets.Length; i++)
            {
                Gizmos.DrawSphere(transform.TransformPoint(GatherOffsets[i]), 0.5f);
            }
        }
    }
}
