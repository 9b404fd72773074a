// Stand-in for the NavMeshComponents example script LocalNavMeshBuilder (global namespace): there is no mesh to rebuild.
using UnityEngine;

public class LocalNavMeshBuilder : MonoBehaviour
{
    public static void UpdateAllMeshes()
    {
    }
}
