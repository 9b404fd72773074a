/*
 * Serializable entity records (name, scene, type, id, location, ownership, version), collected as
 * an inspector array on a scene component.
 */
using SocialSimulator.Data;
using System;
using UnityEngine;

[Serializable]
public class EntityInfo
{
    public string Name;
    public string Scene;
    public long EntityType;
    public long EntityId;
    public int LocationId;
    public bool OwnedByPlayer;
    public int Version;
}

public class AllSceneEntities : MonoBehaviour
{
    public EntityInfo[] Entities;
}
