/*
 * Saved scene data: a list of destinations and a map from long keys to long values.
 */
using System.Collections.Generic;
using UnityEngine;

public class EntitySceneInfoSave
{
    public List<UnityDestinationSave> Destinations;
    public Dictionary<long, long> Entities;
}
