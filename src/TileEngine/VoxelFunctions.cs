/*
 * Provides two kinds of helpers. The first samples a voxel volume's faces and centre into TilePart
 * flags for what the volume blocks and hides. The second is a set of composable SetData wrappers
 * that remap coordinates (rotate, mirror, flip, scale up) before passing a write on. SetValueOn
 * sits innermost and writes to a VoxelData; each wrapper transforms coordinates and then calls the
 * function it wraps.
 */
#region

using UnityEngine;
using VoxelEngine;

#endregion

namespace TileEngine
{
    public static class VoxelFunctions
    {
        public delegate void SetData(int x, int y, int z, int dx, int dz, int value);

        public static void GetBlockingInfo(VoxelData data, out TilePart blocked, out TilePart hides)
        {
            int bx;
            int by;
            int bz;
            blocked = TilePart.None;
            hides = TilePart.None;
            int x = data.Dx;
            int y = data.Dy;
            int z = data.Dz;
            // Each axis is split into quarters, and the side and centre slabs take the middle two
            // quarters across. Example: Dx 24 gives bx 6 and bdx 12, so slabs span x 6..17, and
            // the North slab starts at z 18 with depth 6.
            bx = x/4;
            int bdx = bx*2;
            by = y/4;
            int bdy = by*2;
            bz = z/4;
            int bdz = bz*2;

            GetBlockingInfo(data, TilePart.North, bx, by, z - bz, bdx, bdy, bz, ref blocked, ref hides);
            GetBlockingInfo(data, TilePart.South, bx, by, 0, bdx, bdy, bz, ref blocked, ref hides);
            GetBlockingInfo(data, TilePart.East, x - bx, by, bz, bx, bdy, bdz, ref blocked, ref hides);
            GetBlockingInfo(data, TilePart.West, 0, by, bz, bx, bdy, bdz, ref blocked, ref hides);
            GetBlockingInfo(data, TilePart.Top, bx, y - by, bz, bdx, by, bdz, ref blocked, ref hides);
            GetBlockingInfo(data, TilePart.Bottom, bx, 0, bz, bdx, by, bdz, ref blocked, ref hides);

            GetBlockingInfo(data, TilePart.Center, bx, by, bz, bdx, bdy, bdz, ref blocked, ref hides);
        }

        static void GetBlockingInfo(VoxelData data, TilePart part, int ox, int oy, int oz, int dx, int dy, int dz,
            ref TilePart block, ref TilePart hides)
        {
            int dim;
            int rise;
            int move;

            //calculate directions based on which edge we analyse
            switch (part)
            {
                // For North and South the count runs over y and x and probes depth along z; East
                // and West probe along x; Top, Bottom and Center probe along y.
                case TilePart.North:
                case TilePart.South:
                    dim = 1;
                    rise = 0;
                    move = 2;
                    break;
                case TilePart.East:
                case TilePart.West:
                    dim = 1;
                    rise = 2;
                    move = 0;
                    break;
                default: // TOP, BOTTOM, CENTER:
                    dim = 0;
                    rise = 2;
                    move = 1;
                    break;
            }

            int[] dims = {dx, dy, dz};

            // The lower limit moves the content bounds' start into slab-local coordinates, floored
            // at zero.
            int[] min = {
                Mathf.Max(0, data.bounds.x1 - ox),
                Mathf.Max(0, data.bounds.y1 - oy),
                Mathf.Max(0, data.bounds.z1 - oz)
            };
            int[] max = {
                Mathf.Min(dx - 1, data.bounds.x2),
                Mathf.Min(dy - 1, data.bounds.y2),
                Mathf.Min(dz - 1, data.bounds.z2)
            };
            int[] pos = new int[3];

            int result = 0;
            for (pos[dim] = min[dim]; pos[dim] <= max[dim]; ++pos[dim])
            {
                for (pos[rise] = min[rise]; pos[rise] <= max[rise]; ++pos[rise])
                {
                    for (pos[move] = min[move]; pos[move] <= max[move]; ++pos[move])
                    {
                        if (data.GetData(ox + pos[0], oy + pos[1], oz + pos[2]) != 0)
                        {
                            result++;
                            // Stops at the first solid voxel, so result counts the lines through
                            // the slab that contain any solid voxel, not the voxels.
                            break;
                        }
                    }
                }
            }

            if ((result > 0))
            {
                block = block | part;
                // Any hit marks the part as blocked, and more than 90% of lines hit marks it as
                // hiding. Example: a 12 by 24 face has 288 lines, so at least 260 must hit.
                if (result > (dims[dim]*dims[rise])*0.9f)
                {
                    hides = hides | part;
                }
            }
        }

        public static SetData ScaleUp(SetData func)
        {
            // Writes each voxel as a 2x2x2 block with doubled dimensions. Example: (1,0,2) fills x
            // 2..3, y 0..1, z 4..5.
            return (x, y, z, dx, dz, value) =>
            {
                int basex = x*2;
                int basey = y*2;
                int basez = z*2;

                for (int xi = 0; xi < 2; ++xi)
                {
                    for (int yi = 0; yi < 2; ++yi)
                    {
                        for (int zi = 0; zi < 2; ++zi)
                        {
                            func(basex + xi, basey + yi, basez + zi, dx*2, dz*2, value);
                        }
                    }
                }
            };
        }

        internal static SetData Mirrored(SetData dodata)
        {
            // Reverses z inside dz: with dz 24, z 0 becomes 23.
            return (x, y, z, dx, dz, value) => dodata(x, y, dz - z - 1, dx, dz, value);
        }

        internal static SetData Flipped(SetData dodata)
        {
            // Reverses x inside dx: with dx 24, x 0 becomes 23.
            return (x, y, z, dx, dz, value) => dodata(dx - x - 1, y, z, dx, dz, value);
        }

        public static SetData SetValueOn(VoxelData data)
        {
            return (x, y, z, dx, dz, value) => data.SetData(x, y, z, value);
        }

        public static SetData Rotate90(SetData func)
        {
            return delegate(int x, int y, int z, int dx, int dz, int value)
            {
                // New x is the old z and new z is dx - x - 1, and the inner function gets dx and
                // dz swapped. Example: dx 4, dz 2, (0,y,0) goes to (0,y,3) with dims 2 by 4.
                func(z, y, dx - x - 1, dz, dx, value);
            };
        }

        public static SetData Rotate180(SetData func)
        {
            return delegate(int x, int y, int z, int dx, int dz, int value)
            {
                func(dx - x - 1, y, dz - z - 1, dx, dz, value);
            };
        }

        public static SetData Rotate270(SetData func)
        {
            return delegate(int x, int y, int z, int dx, int dz, int value)
            {
                // New x is dz - z - 1 and new z is the old x, again swapping dims for the inner
                // function.
                func(dz - z - 1, y, x, dz, dx, value);
            };
        }
    }
}
