/*
 * Hands out consecutive long ids starting at StartingId; the other fields only hold test plot
 * walls and entity ids set in the inspector.
 */
using UnityEngine;

public class EntitySpawnerIder : MonoBehaviour
{
    public long StartingId;
    private long? NextId;

    public GameObject TestPlotWallParent;
    public TestPlotWall[] TestPlotWalls;

    public long[] TestEntityIds;
    
    void Start()
    {
        NextId = StartingId;
    }

    /// <summary>
    /// Works even before Start: with NextId still null, it returns StartingId and sets NextId to
    /// StartingId + 1, e.g. 100, then 101.
    /// </summary>
    public long GetNextId()
    {
        if (NextId.HasValue)
        {
            long output = NextId.Value;
            NextId = output + 1;
            
            return output;
        }
        else
        {
            NextId = StartingId + 1;
            
            return StartingId;
        }
    }
}

[System.Serializable]
public class TestPlotWall
{
    public GameObject TestPrefab;
    public long Index;
}
