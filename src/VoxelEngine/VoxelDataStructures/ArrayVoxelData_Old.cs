/*
 * Unpadded dense voxel grid laid out x first, then z, then y, with a height per column. Reads
 * outside the grid return 0, and writes outside it are ignored.
 */
namespace VoxelEngine.VoxelDataStructures
{
    public class ArrayVoxelData_Old : VoxelData
    {
        public int[] Data;
        public byte[] Heightmap;
        int sxz, sx;
        public ArrayVoxelData_Old(int dx, int dy, int dz)
            : base(dx, dy, dz)
        {
            sx = dx;
            sxz = dx * dz;
            bounds = new IntRect(0, 0, 0, dx - 1, dy - 1, dz - 1);
            Clear();
        }

        public override int GetData(int x, int y, int z)
        {
            if (x < 0 || y < 0 || z < 0 || x >= Dx || y >= Dy || z >= Dz) return 0;
            // The index is x + z·dx + y·dx·dz. In a 4×4×4 grid, cell (1, 2, 3) is at 1 + 8 + 48 =
            // 57.
            return Data[x + y * sxz + z * sx];
        }

        public override void SetData(int x, int y, int z, int value)
        {
            if (x < 0 || y < 0 || z < 0 || x >= Dx || y >= Dy || z >= Dz) return;
            Data[x + y * sxz + z * sx] = value;
            // Any nonzero value, negative ones included, can raise the column height.
            if (value != 0 && Heightmap[x + z * sx] < y) Heightmap[x + z * sx] = (byte)y;
        }

        public override int GetHeight(int x, int z)
        {
            if (x < 0 || z < 0 || x >= Dx || z >= Dz) return 0;
            return Heightmap[x + z * sx];
        }

        public override void Clear()
        {
            Data = new int[Dx * Dy * Dz];
            Heightmap = new byte[Dx * Dz];
        }
    }
}
