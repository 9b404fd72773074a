/*
 * Tracks a relationship total and a list of int values, which starts empty.
 */
using System.Collections.Generic;

public class HalloweenData
{
    public int TotalRelationship;
    public List<int> Given = new List<int>();
}
