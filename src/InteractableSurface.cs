/*
 * Shows the items placed on an entity's surfaces. Whenever the entity gets a different EntityState
 * object, Update reads the status keys SurfaceN, whose values are item ids. It keeps children
 * whose item is unchanged, replaces or destroys the rest, and creates new ones through
 * InstantiateItem, which puts each item on its plot cell relative to the entity's origin cell.
 */
using SocialSimulator.Data;
using System;
using System.Collections.Generic;
using UnityEngine;

public class InteractableSurface : MonoBehaviour
{
    /// <summary>
    /// Maps a surface index to the item id shown there and the object showing it.
    /// </summary>
    private Dictionary<int, Tuple<long, GameObject>> ChildInteractables = new Dictionary<int, Tuple<long, GameObject>>();
    public InteractableData InteractableData;
    public Vector3 Offset;
    private EntityState _oldState;
    // Start is called before the first frame update
    void Start()
    {        
    }

    private void OnEnable()
    {
        InteractableData = GetComponentInParent<InteractableData>();
        Update();
    }

    // Update is called once per frame
    void Update()
    {
        if (InteractableData != null && InteractableData.Entity != null)
        {
            // The states are compared by reference, so work is redone only when the entity gets a
            // different EntityState object.
            if (InteractableData.Entity.EntityState != _oldState)
            {
                _oldState = InteractableData.Entity.EntityState;
                List<int> surfaces = new List<int>();
                foreach (KeyValuePair<string, long> kvp in InteractableData.Entity.EntityState.Status)
                {
                    if (kvp.Key.StartsWith("Surface"))
                    {
                        // SurfaceN keys must end in an integer; Surface2 gives index 2.
                        surfaces.Add(int.Parse(kvp.Key.Substring("Surface".Length)));
                    }
                }
                List<int> keys = new List<int>();
                Dictionary<int, Tuple<long, GameObject>> add = new Dictionary<int, Tuple<long, GameObject>>();
                // Changes are gathered in add and keys and applied after the loop, because
                // changing ChildInteractables while enumerating it would throw.
                foreach (KeyValuePair<int, Tuple<long, GameObject>> existing in ChildInteractables)
                {
                    if (surfaces.Contains(existing.Key))
                    {
                        surfaces.Remove(existing.Key);
                        BaseItem baseItem = BaseItem.AllItemsById[InteractableData.Entity.EntityState.Status["Surface" + existing.Key]];
                        if (baseItem.Id != existing.Value.Item1)
                        {
                            DestroyImmediate(existing.Value.Item2);
                            add[existing.Key] = InstantiateItem(baseItem, existing.Key);
                        }
                    }
                    else
                    {
                        keys.Add(existing.Key);
                        DestroyImmediate(existing.Value.Item2);
                    }
                }
                // Indices still left in surfaces have no object yet.
                foreach (int newIndex in surfaces)
                {
                    BaseItem baseItem = BaseItem.AllItemsById[InteractableData.Entity.EntityState.Status["Surface" + newIndex]];
                    add[newIndex] = InstantiateItem(baseItem, newIndex);
                }
                foreach (KeyValuePair<int, Tuple<long, GameObject>> child in add)
                {
                    ChildInteractables[child.Key] = child.Value;
                }
                foreach (int key in keys)
                {
                    ChildInteractables.Remove(key);
                }
            }
        }
    }

    private Tuple<long, GameObject> InstantiateItem(BaseItem baseItem, int key)
    {
        BaseEntity baseEntity = InteractableData.Entity.EntityState.Base;
        // corners
        long rotation = InteractableData.Entity.EntityState.Status.ContainsKey("Rotation") ? InteractableData.Entity.EntityState.Status["Rotation"] : 0;
        int xLength = baseEntity.Values.ContainsKey($"Rotation{rotation}X") ? int.Parse(baseEntity.Values[$"Rotation{rotation}X"]) : 1;
        string shape = baseEntity.Values.ContainsKey($"Rotation{rotation}") ? baseEntity.Values[$"Rotation{rotation}"] : "P";
        // shape is read row by row, xLength cells wide, with P marking the entity's own cell, and
        // key indexes the same grid. With xLength 2, P at index 1 and key 2, the origin is (1,0)
        // and the item cell (0,1), so the item sits one PlotOffset toward -x and one toward +z.
        int xOrigin = shape.IndexOf('P') % xLength;
        int xPlot = key % xLength;
        int zOrigin = shape.IndexOf('P') / xLength;
        int zPlot = key / xLength;
        // current plots are based on rotate 0, positions should be changed by rotation
        int xDiff = xPlot - xOrigin;
        int zDiff = zPlot - zOrigin;
        long entityId = long.Parse(baseItem.Values["EntityId"]);
        GameObject gameObject = Instantiate(GameData.Instance.PrefabDictionary[entityId].Prefab, transform);
        gameObject.transform.position = transform.parent.position + Offset + new Vector3(xDiff * GameData.Instance.PlotOffset, 0, zDiff * GameData.Instance.PlotOffset);
        // The inverse of the parent's local rotation cancels the entity's turn. RotationPlaced for
        // this key then adds its own stored angle.
        gameObject.transform.localRotation = Quaternion.Inverse(transform.parent.localRotation);
        if (InteractableData.Entity.EntityState.Status.ContainsKey($"RotationPlaced{key}"))
        {
            long rotationPlaced = InteractableData.Entity.EntityState.Status[$"RotationPlaced{key}"];
            string rotationKey = $"Rotation{rotationPlaced}Degrees";
            if (BaseEntity.BaseEntityById[entityId].Values.ContainsKey(rotationKey))
            {
                gameObject.transform.localRotation *= Quaternion.Euler(0, int.Parse(BaseEntity.BaseEntityById[entityId].Values[rotationKey]), 0);
            }
        }
        return new Tuple<long, GameObject>(baseItem.Id, gameObject);
    }
}
