/*
 * Inspector data only: spawner records of name, scene, position and starting spawn id.
 */
using UnityEngine;


[System.Serializable]
public class SpawnerInfo
{
    public string Name;
    public string Scene;
    public Vector3 Position;
    public long FirstSpawnId;
}

public class SpawnIds : MonoBehaviour
{
    public SpawnerInfo[] Infos;
}
