/*
 * Physics constants plus a ray walk through voxel cells. SendRay steps cell by cell along a
 * segment and asks a callback for each cell's value. It stops at the first nonzero value and
 * reports that cell and the cell visited before it. The WalkRay overloads wrap SendRay for callers
 * that need only the walk, or also the step back out of the hit face.
 */
using System;
using UnityEngine;
using VoxelEngine;
using VoxelEngine.TileEngine;
using VoxelEngine.VoxelDataStructures;
namespace VoxelPhysics
{
    public class PhysicsHelper
    {
        public const float gravity = 9.8f;
        public const float bounceFactor = 0.5f;
        public const float floorDrag = 0.95f;
        public const float airDrag = 0.999f;
        public const float bloodDragCoefficient = 2.5f;
        public static void WalkRay(ref Vector3 start, ref Vector3 end, Func<int, int, int, int> action)
        {
            SendRay(ref start, ref end, out var hit, out var nonhit, out var data, (x, y, z) =>
            {
                return action(x, y, z);
            });
        }

        public static void WalkRay(ref Vector3 start, ref Vector3 end, out Vector3 nrm, Func<int, int, int, int> action)
        {
            SendRay(ref start, ref end, out var hit, out var nonhit, out var data, (x, y, z) =>
            {
                return action(x, y, z);
            });

            // Points from the solid cell back to the cell the ray came from. It is zero when
            // nothing is hit, and also when the start cell is already solid.
            nrm = nonhit - hit;
        }

        public static bool SendRay(ref Vector3 v3dStart, ref Vector3 v3dEnd, out Vector3 hit, out Vector3 nonhit, out int data, Func<int, int, int, int> GetData)
        {
            // This modified Bresenham's Line Algorithm approximates a line 
            // to find all possible intersections.
            var x1 = v3dStart.x;
            var y1 = v3dStart.y;
            var z1 = v3dStart.z;
            int cube_x, cube_y, cube_z;
            var x2 = v3dEnd.x;
            var y2 = v3dEnd.y;
            var z2 = v3dEnd.z;
            cube_x = (int)Mathf.Floor(x1);
            cube_y = (int)Mathf.Floor(y1);
            cube_z = (int)Mathf.Floor(z1);
            var max_x = (int)Mathf.Floor(x2);
            var max_y = (int)Mathf.Floor(y2);
            var max_z = (int)Mathf.Floor(z2);

            // An axis with no movement gets step 0 and an infinite inverse delta. Its crossing
            // time is then infinite, so it is chosen only once no other axis is.
            var stepX = x1 < x2 ? 1 : x1 > x2 ? -1 : 0;
            var stepY = y1 < y2 ? 1 : y1 > y2 ? -1 : 0;
            var stepZ = z1 < z2 ? 1 : z1 > z2 ? -1 : 0;

            var invDeltaX = 1f / Mathf.Abs(x2 - x1);
            var invDeltaY = 1f / Mathf.Abs(y2 - y1);
            var invDeltaZ = 1f / Mathf.Abs(z2 - z1);

            var floorX = Mathf.Floor(x1);
            // t1 is the fraction of the segment travelled before the next x boundary. Going from x
            // 2.25 towards 4.25, the distance 0.75 over a length of 2 gives 0.375.
            var t1 = (x1 > x2 ? x1 - floorX : floorX + 1 - x1) * invDeltaX;

            var floorY = Mathf.Floor(y1);
            var t2 = (y1 > y2 ? y1 - floorY : floorY + 1 - y1) * invDeltaY;

            var floorZ = Mathf.Floor(z1);
            var t3 = (z1 > z2 ? z1 - floorZ : floorZ + 1 - z1) * invDeltaZ;

            var oldcube_x = cube_x;
            var oldcube_y = cube_y;
            var oldcube_z = cube_z;

            // The walk visits at most 1000 cells, so a longer segment is cut short and reported as
            // a miss.
            const int number_of_intersections = 1000;

            int i;
            for (i = 0; i < number_of_intersections; ++i)
            {
                // Check the cube the ray is currently in
                data = GetData(cube_x, cube_y, cube_z);
                if (data != 0) { hit = new Vector3(cube_x, cube_y, cube_z); nonhit = new Vector3(oldcube_x, oldcube_y, oldcube_z); return true; }
                oldcube_x = cube_x;
                oldcube_y = cube_y;
                oldcube_z = cube_z;
                // Choose the next nearest cube on the line
                if (t1 <= t2 && t1 <= t3)
                {
                    // Once the axis due to cross next is already at its end cell, the walk stops
                    // rather than stepping past the segment's end.
                    if (cube_x == max_x) break;
                    t1 += invDeltaX;
                    cube_x += stepX;
                }
                else if (t2 <= t3)
                {
                    if (cube_y == max_y) break;
                    t2 += invDeltaY;
                    cube_y += stepY;
                }
                else
                {
                    if (cube_z == max_z) break;
                    t3 += invDeltaZ;
                    cube_z += stepZ;
                }
            }
            // A miss sets every out value to zero.
            data = 0;
            nonhit.x = nonhit.y = nonhit.z = hit.x = hit.y = hit.z = 0;
            return false;
        }
        public PhysicsHelper()
        {
        }
    }
}
