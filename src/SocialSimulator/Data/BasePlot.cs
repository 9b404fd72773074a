/*
 * Describes a plot template: grid size in X and Z, the first id of its id block, grid cells
 * removed from use, wall data, and a static registry of templates by id. Floor and wall ids are
 * formed by adding FLOOR_ID_OFFSET or WALL_ID_OFFSET to a cell-based id. The wall-index lookup
 * walks the grid edge in three runs, treating a cell as present when it is not listed in
 * RemovedCoordinates.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace SocialSimulator.Data
{
    public class BasePlot
    {
        public int DimensionX;
        public int DimensionZ;
        public long FirstId;
        public long DefaultEntity;
        public string Name;
        public long Id;
        public Dictionary<string, long> DefaultStatus;
        public List<Tuple<int, int>> RemovedCoordinates;
        public List<int> RemovedCoordinatesWall;
        public List<Tuple<int, float, float, float>> WallOffsets;
        public bool NPCOwner;
        public bool HasWalls;
        public const int FLOOR_ID_OFFSET = 100000;
        public const int WALL_ID_OFFSET = 200000;


        public static Dictionary<long, BasePlot> BasePlotsById;


        /// <summary>
        /// Checks to see if wall at index is a wall existing at the coordinates. If it is, those coordinates are returned, if not, (-1,-1)
        /// 
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        internal Dim2 GetDimensionFromWallIndex(long index)
        {
            // Indexes below DimensionZ map to rows from z = DimensionZ - 1 downward, scanning x
            // from the high end for the first cell not removed; with DimensionZ = 3, index 0 gives
            // row z = 2.
            if (index < DimensionZ)
            {
                int x = DimensionX - 1;
                for (; x >= 0 && RemovedCoordinates.Contains(new Tuple<int, int>(x, (int)(DimensionZ - index - 1))); x--) { }

                if (x >= 0)
                {
                    return new Dim2(_z: (int)(DimensionZ - index - 1), _x: x);
                }
            }
            else if (index < DimensionZ + DimensionX)
            {
                // The next DimensionX indexes map to columns counting down from x = DimensionX -
                // 1, scanning z up from 0; with DimensionX = 4 and DimensionZ = 3, index 3 gives x
                // = 3.
                long x = (DimensionX - (index - DimensionZ) - 1);
                int z = 0;
                for (; z < DimensionZ && RemovedCoordinates.Contains(new Tuple<int, int>((int)x, z)); z++) { }

                if (z < DimensionZ)
                {
                    return new Dim2(_z: z, _x: (int)x);
                }
            }
            else
            {
                // Remaining indexes climb rows from z = 0 and scan x up from 0; index 7 with the
                // same sizes gives z = 0.
                long z = (index - DimensionX - DimensionZ);
                int x = 0;
                for (; x < DimensionX && RemovedCoordinates.Contains(new Tuple<int, int>(x, (int)z)); x++) { }

                if (x < DimensionX)
                {
                    return new Dim2(_z: (int)z, _x: x);
                }
            }
            // A run whose cells are all removed falls through to (-1, -1).
            return new Dim2(-1, -1);
        }
    }
}
