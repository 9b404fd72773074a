/*
 * Chooses a single soil sprite for a dirt path cell from the 3×3 mask of matching neighbours on
 * its spawner plot's floor. The pattern set is a static field shared by every instance, filled
 * from GameData's config on the first Update where GameData exists; until then Update does
 * nothing. OnEnable locates the entity data and refreshes immediately.
 */
using System.Linq;
using SocialSimulator.Data;
using UnityEngine;

public class DirtPath : MonoBehaviour
{
    public InteractableData EntityData;
    public SpriteRenderer SoilRenderer;
    /// <summary>
    /// Static, so one lookup serves all dirt paths; once set it is never reloaded.
    /// </summary>
    private static GroundPatterns GroundPatterns;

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
        if (GameData.Instance != null && GroundPatterns == null)
        {
            GroundPatterns = GameData.Instance.ConfigData.GroundPatterns;
        }
        
        if (GroundPatterns != null)
        {
            var dim = EntityData.Entity.SpawnerPlot.GetDimensionFromIdFloor(EntityData.Entity.UId);

            bool[][] aroundNumbers = new bool[3][];
            // Each neighbour at z offset i and x offset j lands in aroundNumbers[i + 1][j + 1]. It
            // is true only inside the plot, and only for an entity of the same base Id that is the
            // plot's own entry for that cell.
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
                        // Columns of a pattern are read right to left, so row 1, column 2 (the
                        // cell at x + 1) reads Types[3].
                        int type = sprite.Types[i * 3 + (2 - j)];
                        if (type != (int)TILE_TYPE.EITHER)
                        {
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
                    SoilRenderer.sprite = sprite.Sprite;
                    foundMatch = true;
                    break;
                }
            }

            if (!foundMatch)
            {
                // The nine values are logged row by row as True and False words joined with no
                // separator.
                Debug.LogWarning("Could not find match for: " + string.Join("", aroundNumbers.Select((aroundRow) => string.Join("", aroundRow))));
            }
        }
    }
}
