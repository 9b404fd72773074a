/*
 * Turns inspector-set local offsets into world-space interaction points on the nearest
 * Interactable in this object or its parents. It does this once in Start, so later movement of the
 * interactable does not update them. In the editor, it draws each offset twice, red and green, to
 * compare two ways of placing it.
 */
using UnityEngine;

public class SetInteractablePositions : MonoBehaviour
{
    public Vector3[] Offsets;

    private Interactable _interactable;
    
    // Start is called before the first frame update
    void Start()
    {
        // Without an Interactable, an error is logged and InteractionPositions is left untouched.
        _interactable = GetComponentInParent<Interactable>();

        if (_interactable == null)
        {
            Debug.LogError("Can not find interactable in parent");
            return;
        }

        // Each offset goes through the interactable's full transform (position, rotation and
        // scale), not this object's.
        var newOffsetss = new Vector3[Offsets.Length];
        for (int i = 0; i < Offsets.Length; i++)
        {
            newOffsetss[i] = _interactable.transform.TransformPoint(Offsets[i]);
        }
        
        // The whole array is replaced, one point per offset in the same order.
        _interactable.InteractionPositions = newOffsetss;
    }

    private void OnDrawGizmosSelected()
    {
        _interactable = GetComponentInParent<Interactable>();

        if (_interactable == null)
        {
            for (var i = 0; i < Offsets.Length; i++)
            {
                // A new GameObject sits at the origin with an identity transform, so
                // TransformPoint returns the offset unchanged and both spheres coincide. It is
                // destroyed at once so none pile up in the scene.
                var g = new GameObject();
                
                var newOffset = new Vector3(Offsets[i].x * transform.lossyScale.x, Offsets[i].y * transform.lossyScale.y, Offsets[i].z * transform.lossyScale.z);
        
                Gizmos.color = new Color(1f, 0, 0, 0.5f);
                Gizmos.DrawSphere(g.transform.TransformPoint(Offsets[i]), 0.5f);
                Gizmos.color = new Color(0, 1f, 0f, 0.5f);
                Gizmos.DrawSphere(Offsets[i], 0.5f);
                
                DestroyImmediate(g);
            }
            
            return;
        }
        
        for (var i = 0; i < Offsets.Length; i++)
        {
            var newOffset = new Vector3(Offsets[i].x * transform.lossyScale.x, Offsets[i].y * transform.lossyScale.y, Offsets[i].z * transform.lossyScale.z);
        
            Gizmos.color = new Color(1f, 0, 0, 0.5f);
            Gizmos.DrawSphere(_interactable.transform.TransformPoint(Offsets[i]), 0.5f);
            Gizmos.color = new Color(0, 1f, 0f, 0.5f);
            // The green sphere only adds the interactable's position, so it drifts from the red
            // one whenever the interactable is rotated or scaled.
            Gizmos.DrawSphere(Offsets[i] + _interactable.transform.position, 0.5f);
        }
    }
}
