/*
 * Column-compressed voxel storage for one sub-region of a larger grid. Each x-z column of the
 * region holds an array of (length, value) run pairs along y. Create builds these arrays from any
 * VoxelData and can take a filter that drops solid cells. Callers pass coordinates in the larger
 * grid's space, which are shifted by the region origin. Reads outside the region return 0.
 */
using VoxelEngine.Compression;
using System;
using System.Collections.Generic;

namespace VoxelEngine.VoxelDataStructures
{
    public class RLEVoxelData : VoxelData
    {
        private int[][] Data;
        private int[] Height;
        private int zStride;
        private IntRect region;
        /// <summary>
        /// These hide the base fields and hold the region's size, not the full size given to the
        /// base constructor.
        /// </summary>
        int dx, dy, dz;
        public RLEVoxelData(int dx, int dy, int dz, IntRect region) : base(dx, dy, dz)
        {
            this.region = region;
            Data = new int[region.Dx * region.Dz][];
            Height = new int[region.Dx * region.Dz];
            zStride = region.Dx;
            this.dx = region.Dx;
            this.dy = region.Dy;
            this.dz = region.Dz;
        }

        public override void Clear()
        {
            Array.Clear(Data, 0, Data.Length);
        }

        public override int GetData(int x, int y, int z)
        {
            x -= region.x1;
            z -= region.z1;
            y -= region.y1;
            if (x < 0 || y < 0 || z < 0 || x >= dx || y >= dy || z >= dz)
                return 0;
            return RLE.GetValue(Data[x + z * zStride], y);
        }

        public override void SetData(int x, int y, int z, int value)
        {
            x -= region.x1;
            z -= region.z1;
            y -= region.y1;
            // Unlike GetData, there is no range check: the shifted position must lie inside the
            // region.
            RLE.SetValue(ref Data[x + z * zStride], y, value);
        }

        public override int GetHeight(int x, int z)
        {
            x -= region.x1;
            z -= region.z1;
            if (x < 0 || z < 0 || x >= dx || z >= dz)
                return 0;
            return Height[x + z * zStride];
        }

        public static RLEVoxelData Create(VoxelData source, IntRect region, Func<int, int, int, bool> hittest = null)
        {
            RLEVoxelData result = new RLEVoxelData(source.Dx, source.Dy, source.Dz, region);
            // The result's bounds are the whole region; destructableBounds is the source's box
            // clipped to it.
            result.bounds = region.Clone();
            result.destructableBounds = source.destructableBounds.Clone();
            result.destructableBounds.Clip(result.bounds);
            List<int> data = new List<int>();
            for (int x = 0; x < region.Dx; x++)
                for (int z = 0; z < region.Dz; z++)
                {
                    data.Clear();
                    int prev = 0;
                    int length = 0;
                    int y;
                    int voxel;
                    int height = 0;
                    for (y = 0; y < region.Dy; y++)
                    {
                        voxel = source.GetData(x + region.x1, y + region.y1, z + region.z1);
                        // A solid cell that the filter rejects is stored as empty.
                        if (hittest != null && voxel != 0 && !hittest(x + region.x1, y + region.y1, z + region.z1))
                            voxel = 0;
                        // A run is written whenever the value changes. For example, the column
                        // 0,0,5,5,5,0 gives pairs (2,0) and (3,5), and the trailing empty run is
                        // dropped.
                        if (voxel != prev)
                        {
                            if (length > 0)
                            {
                                data.Add(length);
                                data.Add(prev);
                            }
                            prev = voxel;
                            length = 0;
                        }
                        // height is the top solid y relative to the region's y1, or 0 for an empty
                        // column.
                        if (voxel != 0)
                            height = y;
                        length++;
                    }
                    if (length > 0 && prev != 0)
                    {
                        data.Add(length);
                        data.Add(prev);
                    }
                    result.Data[x + z * result.zStride] = data.ToArray();
                    result.Height[x + z * result.zStride] = height;
                }
            return result;
        }
    }
}
