/*
 * Splits a large grid into square segments over x and y, each a separate VoxelData built by the
 * given constructor with full depth dz. Calls go to the segment holding (x, y) with local
 * coordinates. For example, x = 70, y = 10 with segment size 32 reaches segment (2, 0) at local
 * (6, 10).
 */
using System;
namespace VoxelEngine.VoxelDataStructures
{
    public class SegmentedVoxelData : VoxelData
    {
        VoxelData[] Segments;
        int SSX, SSY, segmentSize;
        public SegmentedVoxelData(int dx, int dy, int dz, int segmentsize, Func<int, int, int, VoxelData> constructor)
            : base(dx, dy, dz)
        {
            segmentSize = segmentsize;
            // Rounding up makes the last segment full size: dx 100 with size 32 gives 4 segments
            // covering 128.
            SSX = (int)Math.Ceiling((float)dx / segmentsize);
            SSY = (int)Math.Ceiling((float)dy / segmentsize);
            Segments = new VoxelData[SSX * SSY];
            for (int i = 0; i < Segments.Length; i++)
                Segments[i] = constructor(segmentsize, segmentsize, dz);
        }
        public int SegmentsDx { get { return SSX; } }
        public int SegmentsDy { get { return SSY; } }
        public int SegmentSize { get { return segmentSize; } }
        public VoxelData GetSegment(int cx, int cy) { return Segments[cx + cy * SSX]; }
        VoxelData GetSegmentAt(int x, int y)
        {
            return Segments[x / segmentSize + y / segmentSize * SSX];
        }
        public override int GetData(int x, int y, int z)
        {
            return GetSegmentAt(x, y).GetData(x % segmentSize, y % segmentSize, z);
        }
        public override void SetData(int x, int y, int z, int value)
        {
            GetSegmentAt(x, y).SetData(x % segmentSize, y % segmentSize, z, value);
        }
        /// <summary>
        /// Here the two height coordinates are x and y, matching how segments are split.
        /// </summary>
        public override int GetHeight(int x, int y)
        {
            return GetSegmentAt(x, y).GetHeight(x % segmentSize, y % segmentSize);
        }

        public override void Clear()
        {
            throw new NotSupportedException();
        }
    }
}
