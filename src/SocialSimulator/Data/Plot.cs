/*
 * A live plot built on a BasePlot template: grids of entities (indexed [z][x]), destinations and
 * floor tiles, a wall array, and an optional parent entity. Every cell, floor tile and wall gets
 * an id inside a block that starts at GetFirstId, and the methods here convert between those ids,
 * grid coordinates and wall indexes. Walls are numbered in three runs around the grid edge, one
 * per facing, and GetDimensionFromWallIndex finds each wall's cell by scanning inward for the
 * first occupied entity slot. ToPlotSave flattens the grids to UIds for saving.
 */
using System.Linq;
using System.Collections.Generic;

namespace SocialSimulator.Data
{
    public class Plot
    {
        public BasePlot Base;
        public Entity[][] Entities;
        public UnityDestination[][] Destinations;
        public Entity[][] Floor;
        public Entity[] Walls;
        public Entity ParentEntity;

        public Plot(BasePlot basePlot)
        {
            Base = basePlot;
        }

        public PlotSave ToPlotSave()
        {
            // Null slots are saved as -1; Walls may be null and then WallIds is null too, while
            // Entities and Floor must be set or Select throws.
            return new PlotSave()
            {
                Base = Base.Id,
                EntityIds = Entities.Select(entities => entities.Select(entity => entity == null ? -1 : entity.UId).ToArray()).ToArray(),
                FloorIds  = Floor.Select(entities => entities.Select(entity => entity == null ? -1 : entity.UId).ToArray()).ToArray(),
                WallIds   = Walls?.Select(entity => entity == null ? -1 : entity.UId).ToArray(),
                ParentEntity = ParentEntity != null ? ParentEntity.UId : -1
            };
        }

        public long GetFirstId()
        {
            // A plot inside a parent entity takes its id block from the parent's UId times
            // EntityIder.BETWEEN_SCENE, otherwise from the template's FirstId.
            if (ParentEntity == null)
            {
                return Base.FirstId;
            }
            else
            {
                return ParentEntity.UId * EntityIder.BETWEEN_SCENE;
            }
        }

        internal Dim2 GetDimensionFromId(long uId)
        {
            long firstId = GetFirstId();
            // Inverse of GetIdFromDimension: with DimensionX = 4 and a first id of 1000, id 1009
            // gives offset 9, whose remainder 1 is the x column and quotient 2 the z row.
            return new Dim2((int)(uId - firstId) % Base.DimensionX, (int)((uId - firstId) / Base.DimensionX));
        }

        internal long GetIdFromDimension(int x, int z)
        {
            // Row-major: x varies fastest, so each row of DimensionX cells takes a run of
            // consecutive ids.
            return GetFirstId() + x + z * Base.DimensionX;
        }

        internal Dim2 GetDimensionFromIdFloor(long uId)
        {
            long firstId = GetFirstId();
            // Same split after removing FLOOR_ID_OFFSET, so it inverts GetIdFromDimensionFloor.
            return new Dim2((int)(uId - firstId - BasePlot.FLOOR_ID_OFFSET) % Base.DimensionX, (int)((uId - firstId - BasePlot.FLOOR_ID_OFFSET) / Base.DimensionX));
        }

        internal long GetIdFromDimensionFloor(int x, int z)
        {
            return BasePlot.FLOOR_ID_OFFSET + GetIdFromDimension(x, z);
        }

        internal long GetIdFromDimensionWall(int wall, int x, int z)
        {
            // An unknown wall value yields index -1, giving an id one below the wall block.
            return GetFirstId() + BasePlot.WALL_ID_OFFSET + GetWallIndexFromDimension(wall, x, z);
        }

        internal long GetIdFromWallId(long uId)
        {
            // Removes only WALL_ID_OFFSET, leaving the first id in the result, unlike
            // GetWallIndexFromId.
            return uId - BasePlot.WALL_ID_OFFSET;
        }

        internal Dim2 GetDimensionFromIdWall(long uId)
        {
            return GetDimensionFromWallIndex(uId - BasePlot.WALL_ID_OFFSET - GetFirstId());
        }

        internal long GetWallIndexFromId(long uId)
        {
            long wall = uId - BasePlot.WALL_ID_OFFSET - GetFirstId();
            // Valid indexes run from 0 to 2 * DimensionZ + DimensionX - 1; anything else, such as
            // an id outside this plot's wall block, gives -1.
            if (wall<0 || wall >= Base.DimensionZ + Base.DimensionX + Base.DimensionZ)
            {
                return -1;
            }
            return wall;
            
        }

        // returns the wall facing based on the index
        internal int GetWallFacingFromIndex(long index)
        {
            // Facing 0 covers the first DimensionZ indexes, 1 the next DimensionX, and 2 the rest;
            // a -1 index falls under facing 0.
            if (index < Base.DimensionZ)
            {
                return 0;
            }
            else if (index < Base.DimensionZ + Base.DimensionX)
            {
                return 1;
            }
            return 2;
        }

        internal int GetWallFacingFromId(long uId)
        {
            return GetWallFacingFromIndex(GetWallIndexFromId(uId));
        }

        // goes clockwise around to give you the correct coordinate from wall index
        internal Dim2 GetDimensionFromWallIndex(long index)
        {
            // Same three runs as the template's lookup, but a cell counts when Entities holds a
            // non-null entity there; negative or too-large indexes, and runs with no entity, give
            // (-1, -1).
            if (index >= 0)
            {
                if (index < Base.DimensionZ)
                {
                    int x = Base.DimensionX - 1;
                    for (; x >=0 && Entities[Base.DimensionZ - index - 1][x] == null; x--) { }

                    if (x >= 0)
                    {
                        return new Dim2(_z: (int)(Base.DimensionZ - index - 1), _x: x);
                    }
                }
                else if (index < Base.DimensionZ + Base.DimensionX)
                {
                    // x counts down as the index rises: with DimensionZ = 3 and DimensionX = 4,
                    // index 4 gives x = 2.
                    long x = (Base.DimensionX - (index - Base.DimensionZ) - 1);
                    int z = 0;
                    for (; z < Base.DimensionZ && Entities[z][x] == null; z++) { }

                    if (z < Base.DimensionZ)
                    {
                        return new Dim2(_z: z, _x: (int)x);
                    }
                }
                else if (index < Base.DimensionX + Base.DimensionZ * 2)
                {
                    // With the same sizes, index 8 gives z = 1.
                    long z = (index - Base.DimensionX - Base.DimensionZ);
                    int x = 0;
                    for (; x < Base.DimensionX && Entities[z][x] == null; x++) { }

                    if (x < Base.DimensionX)
                    {
                        return new Dim2(_z: (int)z, _x: x);
                    }
                }
            }
            return new Dim2(-1, -1);
        }

        internal int GetWallIndexFromDimension(int wall, int x,int z)
        {
            int index = -1;
            // Mirrors the index runs: wall 0 uses z only, wall 1 x only, wall 2 z only, other
            // values give -1; with DimensionZ = 3 and DimensionX = 4, wall 1 at x = 2 gives 3 + 4
            // - 2 - 1 = 4.
            if (wall == 0)
            {
                index = Base.DimensionZ - z - 1;

            }
            else if (wall == 1)
            {
                index = Base.DimensionZ + Base.DimensionX - x - 1;
            }
            else if (wall == 2)
            {
                index = Base.DimensionZ + Base.DimensionX + z;
            }
            return index;
        }

        internal Entity GetWallFromDimension(int wall, int x, int z)
        {
            int index = GetWallIndexFromDimension(wall, x, z);
            // Unknown facings return null without reading Walls.
            if (index != -1)
            {
                return Walls[index];
            }

            return null;
        }
    }

    /// <summary>
    /// Saved form of Plot: cells and walls as entity UIds, -1 for empty, and the template by id.
    /// </summary>
    public class PlotSave
    {
        public long Base;
        public long[][] EntityIds; // [z][x] format
        public long[][] FloorIds;
        public long[] WallIds;
        public long ParentEntity = -1;

        public Plot ToPlot(Dictionary<long, Entity> entitiesById)
        {
            // Indexing the registry throws KeyNotFoundException when Base is not a registered
            // template id.
            return new Plot(BasePlot.BasePlotsById[Base]);
        }


    }
}
