using UnityEngine;
using UnityEngine.SceneManagement;

// This just tags the spawn location objects, doesn't do anything in Start/Update
public class SpawnLocation : MonoBehaviour
{
    /// <summary>
    /// Marks a spawn point with the entity types allowed there.
    /// </summary>
    public long[] EntityTypes;
}
