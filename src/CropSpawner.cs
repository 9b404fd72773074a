/*
 * At Start, lays out an xCrops by zCrops grid of interactable tiles, spaced by the offsets in the
 * spawner's local space. Ids come from the sibling EntitySpawnerIder. A cell is spawned only when
 * the current simulation has no entity with that id that already has an interactable.
 */
using SocialSimulator.Data;
using UnityEngine;

public class CropSpawner : MonoBehaviour
{
    public int xCrops;
    public int zCrops;
    public float xOffset;
    public float zOffset;
    public GameObject crop;
    public Interactable interactablePrefab;

    private EntitySpawnerIder _ider;

    // Start is called before the first frame update
    void Start()
    {
        var gameData = FindObjectOfType<GameData>();
        _ider = GetComponent<EntitySpawnerIder>();
        for (int i = 0; i < xCrops; i++)
        {
            for (int j = 0; j < zCrops; j++)
            {
                // An id is drawn for every cell, skipped ones included, so ids follow loop order:
                // i is the outer loop and j the inner.
                long id = _ider.GetNextId();
                if (gameData.CurrentSimulation == null || 
                    !gameData.CurrentSimulation.EntitiesById.ContainsKey(id) ||
                    !gameData.EntityToInteractable.ContainsKey(gameData.CurrentSimulation.EntitiesById[id]))
                {
                    // For example, i = 2 with xOffset = 1.5 places the tile at local x = 3 before
                    // converting to world space.
                    var position = transform.TransformPoint(new Vector3(i * xOffset, 0, j * zOffset));
                    var newObj = Instantiate(interactablePrefab, position, Quaternion.identity, transform);
                    
                    InteractableData objData = newObj.GetComponent<InteractableData>();
                    // The tile records this spawner's starting id and its own id so it can be
                    // matched to its entity.
                    objData.SpawnerId = _ider.StartingId;
                    objData.BaseId = 6000;
                    objData.EntityId = id;
                }
            }
        }
    }

    // Update is called once per frame
    private void Update()
    {
    }
}
