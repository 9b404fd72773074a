/*
 * Plain data holders: HoverPlotData gathers the entities, plot, grid coordinates and offsets for a
 * hovered cell, with wall facing and index starting at -1, and WallColliderInfo links a collider
 * to plot and wall numbers.
 */
using SocialSimulator.Data;
using UnityEngine;

public class HoverPlotData
{
    public Entity Entity;
    public Entity FloorEntity;
    public Entity WallEntity;
    public Plot Plot;
    public bool WallAllowed;
    public int WallFacing = -1;
    public int WallIndex = -1;

    public int X;
    public int Z;
    public int MidX;
    public int MidZ;
    public int PivotX;
    public int PivotZ;
    public int FloorPivotX;
    public int FloorPivotZ;
    public Vector3 Offset;
    public Vector3 PlotPosition;
}

[System.Serializable]
public class WallColliderInfo
{
    public Collider Collider;
    public int Plot;
    public int Wall;
}
