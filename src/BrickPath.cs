/*
 * Picks four quarter-tile soil sprites for a brick path cell by comparing its 3×3 neighbourhood on
 * the spawner plot's floor with the patterns in GroundPatterns. OnEnable finds the entity data in
 * a parent if none is set and refreshes at once. Update then rebuilds the neighbourhood and
 * reselects sprites every frame, taking the first pattern that matches.
 */
using System.Linq;
using SocialSimulator.Data;
using UnityEngine;
using ScriptableObjects;

public class BrickPath : MonoBehaviour
{
    public InteractableData EntityData;
    public SpriteRenderer SoilRendererTL;
    public SpriteRenderer SoilRendererTR;
    public SpriteRenderer SoilRendererBL;
    public SpriteRenderer SoilRendererBR;
    public GroundPatterns2 GroundPatterns;

    void OnEnable()
    {
        if (EntityData == null)
        {
            EntityData = GetComponentInParent<InteractableData>();
        }

        if (EntityData != null)
        {
            Update();
        }
    }

    void Update()
    {
        if (GroundPatterns != null)
        {
            var dim = EntityData.Entity.SpawnerPlot.GetDimensionFromIdFloor(EntityData.Entity.UId);

            // The row index is the z offset plus one and the column is the x offset plus one.
            // Cells outside the plot stay false, and a cell counts only if it holds an entity with
            // the same base Id whose UId is the one the plot reports for that cell.
            bool[][] aroundNumbers = new bool[3][];
            for (int i = -1; i <= 1; i++)
            {
                aroundNumbers[i + 1] = new bool[3];
                for (int j = -1; j <= 1; j++)
                {
                    if (dim.z + i >= 0 && dim.x + j >= 0 && dim.z + i < EntityData.Entity.SpawnerPlot.Base.DimensionZ && dim.x + j < EntityData.Entity.SpawnerPlot.Base.DimensionX)
                    {
                        var sideEntity = EntityData.Entity.SpawnerPlot.Floor[dim.z + i][dim.x + j];
                        if (sideEntity != null && sideEntity.EntityState.Base.Id == EntityData.Entity.EntityState.Base.Id && sideEntity.UId == sideEntity.SpawnerPlot.GetIdFromDimensionFloor(dim.x + j, dim.z + i))
                        {
                            aroundNumbers[i + 1][j + 1] = true;
                        }
                    }
                }
            }

            bool foundMatch = false;
            foreach (var sprite in GroundPatterns.Patterns)
            {
                bool match = true;
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        // Pattern columns are stored mirrored: for row i, neighbour column j reads
                        // slot i * 3 + (2 - j), so the cell at z - 1, x - 1 (i 0, j 0) reads
                        // Types[2].
                        int type = sprite.Types[i * 3 + (2 - j)];
                        if (type != (int)TILE_TYPE.EITHER)
                        {
                            // EITHER matches anything; otherwise a marked neighbour needs MARKED
                            // and an unmarked one needs UNMARKED.
                            if (aroundNumbers[i][j]?(type != (int)TILE_TYPE.MARKED) :(type != (int)TILE_TYPE.UNMARKED))
                            {
                                match = false;
                                break;
                            }
                        }
                    }

                    if (!match)
                    {
                        break;
                    }
                }

                if (match)
                {
                    SoilRendererTL.sprite = sprite.SpriteTL;
                    SoilRendererTR.sprite = sprite.SpriteTR;
                    SoilRendererBL.sprite = sprite.SpriteBL;
                    SoilRendererBR.sprite = sprite.SpriteBR;
                    foundMatch = true;
                    break;
                }
            }

            if (!foundMatch)
            {
                Debug.LogWarning("Could not find match for: " + string.Join("", aroundNumbers.Select((aroundRow) => string.Join("", aroundRow))));
            }
        }
    }
}
