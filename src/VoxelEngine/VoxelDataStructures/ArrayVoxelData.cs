/*
 * Dense voxel grid in a flat int array padded by two cells on every side, plus a height per column
 * and a flood-filled light map. getIndex shifts every coordinate by 2, so positions from -2 up to
 * size+1 fall inside the array. UpdateLightMap seeds full light just above a region and spreads it
 * through empty cells breadth-first. It alternates between two lists until a pass changes nothing.
 */
using System.Collections.Generic;
using System;
using VoxelEngine.Compression;

namespace VoxelEngine.VoxelDataStructures
{
    public class ArrayVoxelData : VoxelData
    {
        public int[] Data;
        public byte[] Heightmap;
        public byte[] Lightmap;
        public int yScan, zScan, hOffset;
        byte maxLight;
        IntRect lightbounds;
        public ArrayVoxelData(int dx, int dy, int dz)
            : base(dx, dy, dz)
        {
            maxLight = EngineSettings.MaxLight;
            // zScan steps one z row of the padded x width, and yScan steps one padded x-z layer.
            // With dx = dz = 32, zScan is 36 and yScan is 1296.
            zScan = dx + 4;
            yScan = zScan * (dz + 4);
            // Shifts height map indices by two rows and two columns, the same padding getIndex
            // adds.
            hOffset = (zScan* 2 + 2);
            bounds = new IntRect(0, 0, 0, dx - 1, dy - 1, dz - 1);
            Data = new int[(Dx + 4) * (Dy + 4) * (Dz + 4)];
            Heightmap = new byte[(Dx + 4) * (Dz + 4)];
        }

        public sealed override int GetData(int x, int y, int z)
        {
            return Data[getIndex(x, y, z)];
        }

        public sealed override void SetData(int x, int y, int z, int value)
        {
            Data[getIndex(x, y, z)] = value;
            // The stored height only rises: clearing a cell or writing below the top leaves it as
            // it was.
            if (value > 0 && Heightmap[hOffset + x + z * zScan] < y)
                Heightmap[hOffset + x + z * zScan] = (byte)y;
        }

        public sealed override int GetHeight(int x, int z)
        {
            return Heightmap[hOffset + x + z * zScan];
        }

        public override void Clear()
        {
            Array.Clear(Data, 0, Data.Length);
            Array.Clear(Heightmap, 0, Heightmap.Length);
        }

        public void UpdateLightMap(IntRect bounds)
        {
            List<int> oldList = new List<int>(dx * 2 * dz);
            List<int> newList = new List<int>(dx * 2 * dz);
            lightbounds = bounds.Clone();
            if (Lightmap == null)
                Lightmap = new byte[Data.Length];
            else
                Array.Clear(Lightmap, 0, Lightmap.Length);
            int maxLightIndex, x, z;
            // Full light is placed one layer above the region's top, over the region widened by
            // one cell on each side.
            int maxLightHeight = lightbounds.y2 + 1;
            for (x = lightbounds.x1 - 1; x <= lightbounds.x2 + 1; x++)
                for (z = lightbounds.z1 - 1; z <= lightbounds.z2 + 1; z++)
                {
                    maxLightIndex = getIndex(x, maxLightHeight, z);
                    Lightmap[maxLightIndex] = maxLight;
                    oldList.Add(maxLightIndex);

                }


            // Each pass spreads from the cells brightened in the previous pass. The lists then
            // swap, and the loop ends once a pass brightens nothing.
            do
            {
                ProcessList(oldList, newList);
                var tmp = oldList;
                oldList = newList;
                newList = tmp;
            } while (oldList.Count > 0);
        }

        private void ProcessList(List<int> oldList, List<int> newList)
        {
            int i;
            for (i = 0; i < oldList.Count; i++)
            {
                int index = oldList[i];
                int light = Lightmap[index];
                // Decodes the index back to coordinates with the same strides, removing the
                // padding of 2.
                int ly = (index / yScan) - 2;
                int lz = (index % yScan) / zScan - 2;
                int lx = index % zScan - 2;
                // Light moving down keeps its full level, so open columns stay fully lit to the
                // region's floor; every other direction loses one level.
                if (ly > lightbounds.y1) GenerateLightData(index - yScan, (byte)light, newList);
                if (ly < lightbounds.y2) GenerateLightData(index + yScan, (byte)(light - 1), newList);

                // The >= and <= checks let light step one cell past the region sideways, into the
                // ring seeded around it.
                if (lx >= lightbounds.x1) GenerateLightData(index - 1, (byte)(light - 1), newList);
                if (lx <= lightbounds.x2) GenerateLightData(index + 1, (byte)(light - 1), newList);

                if (lz >= lightbounds.z1) GenerateLightData(index - zScan, (byte)(light - 1), newList);
                if (lz <= lightbounds.z2) GenerateLightData(index + zScan, (byte)(light - 1), newList);
            }
            oldList.Clear();
        }

        void GenerateLightData(int index, byte light, List<int> newList)
        {
            {
                // Solid cells block light and never join the queue.
                if (Data[index] != 0) return;
                if (Lightmap[index] < light)
                {
                    Lightmap[index] = light;
                    // A level of 0 is stored but not spread further.
                    if (light > 0)
                        newList.Add(index);
                }
            }
        }

        int getIndex(int x, int y, int z)
        {
            return (x + 2) + ((y + 2) * yScan + (z + 2) * zScan);
        }

        public Byte GetLightData(int x, int y, int z)
        {
            return Lightmap[getIndex(x, y, z)];
        }
    }
}
