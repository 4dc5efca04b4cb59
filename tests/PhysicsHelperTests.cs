/*
 * Checks PhysicsHelper's grid ray walkers, which step a segment cell by cell and ask a callback
 * (x, y, z) about each integer cell they enter. SendRay returns true on the first nonzero answer
 * and hands back that cell as hit, the cell before it as nonhit and the answer as data; on a miss
 * it returns false with every out value zero. WalkRay stops on any nonzero answer, negative ones
 * included, and one overload reports the normal of the face entered.
 */
using System.Collections.Generic;
using UnityEngine;
using VoxelPhysics;
using Xunit;

namespace Tests
{
    public class PhysicsHelperTests
    {
        [Fact]
        public void SendRayStopsAtTheFirstSolidCellAlongTheSegment()
        {
            // x rises 3 while y rises 1, so x crosses 1 and 2 at t=1/6 and 1/2 and y crosses 1 at
            // t=1/2; on that tie the x step comes first, giving (2,0,0) before (2,1,0).
            Vector3 start = new Vector3(0.5f, 0.5f, 0.5f), end = new Vector3(3.5f, 1.5f, 0.5f);
            var seen = new List<Vector3>();
            Assert.True(PhysicsHelper.SendRay(ref start, ref end, out Vector3 hit, out Vector3 nonhit, out int data,
                (x, y, z) => { seen.Add(new Vector3(x, y, z)); return x == 2 && y == 1 ? 7 : 0; }));
            Assert.Equal(new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(2, 0, 0), new Vector3(2, 1, 0) }, seen);
            Assert.Equal((new Vector3(2, 1, 0), new Vector3(2, 0, 0), 7), (hit, nonhit, data));
        }

        /// <summary>
        /// Coordinates are floored, so -0.5 lies in cell -1; in the second case x and z both cross
        /// at t=0.25 and 0.75 and x again steps first. The last case starts and ends in one cell
        /// and visits only that cell.
        /// </summary>
        [Theory]
        [InlineData(0.5f, 0.5f, 0.5f, 3.5f, 1.5f, 0.5f, "0,0,0 1,0,0 2,0,0 2,1,0 3,1,0")]
        [InlineData(-0.5f, 0.5f, 0.5f, -2.5f, 0.5f, -1.5f, "-1,0,0 -2,0,0 -2,0,-1 -3,0,-1 -3,0,-2")]
        [InlineData(0.5f, 2.5f, 0.5f, 0.5f, 0.2f, 0.5f, "0,2,0 0,1,0 0,0,0")]
        [InlineData(0.5f, 0.5f, 0.5f, 0.5f, 0.5f, 0.5f, "0,0,0")]
        public void SendRayVisitsEveryCellUpToTheEndCellOnAMiss(float sx, float sy, float sz, float ex, float ey, float ez, string cells)
        {
            Vector3 start = new Vector3(sx, sy, sz), end = new Vector3(ex, ey, ez);
            var seen = new List<string>();
            Assert.False(PhysicsHelper.SendRay(ref start, ref end, out Vector3 hit, out Vector3 nonhit, out int data,
                (x, y, z) => { seen.Add(x + "," + y + "," + z); return 0; }));
            // The end cell is visited on a miss: y=0.2 floors to cell 0, the last cell listed in
            // the third case.
            Assert.Equal(cells, string.Join(" ", seen));
            Assert.Equal((Vector3.zero, Vector3.zero, 0), (hit, nonhit, data));
        }

        [Fact]
        public void SendRayGivesUpAfter1000Cells()
        {
            // The segment spans 2000 cells and the solid one at x=1500 lies past the 1000-cell
            // limit, so the ray reports a miss.
            Vector3 start = new Vector3(0.5f, 0.5f, 0.5f), end = new Vector3(2000.5f, 0.5f, 0.5f);
            int count = 0;
            Assert.False(PhysicsHelper.SendRay(ref start, ref end, out Vector3 hit, out Vector3 nonhit, out int data,
                (x, y, z) => { count++; return x == 1500 ? 1 : 0; }));
            Assert.Equal(1000, count);
        }

        [Fact]
        public void WalkRayStopsOnANonzeroAnswerAndReportsTheSideEntered()
        {
            Vector3 start = new Vector3(0.5f, 0.5f, 0.5f), end = new Vector3(3.5f, 0.5f, 0.5f);
            int last = 0;
            // A negative answer stops the walk too; last shows x=1 was the final cell asked.
            PhysicsHelper.WalkRay(ref start, ref end, (x, y, z) => { last = x; return x == 1 ? -1 : 0; });
            Assert.Equal(1, last);
            // Moving along +x into cell 2 enters that cell's -x face, reported as Vector3.left.
            PhysicsHelper.WalkRay(ref start, ref end, out Vector3 normal, (x, y, z) => x == 2 ? 1 : 0);
            Assert.Equal(Vector3.left, normal);
            // A hit in the start cell enters no face, and a full miss also leaves the normal at
            // zero.
            PhysicsHelper.WalkRay(ref start, ref end, out normal, (x, y, z) => x == 0 ? 1 : 0);
            Assert.Equal(Vector3.zero, normal);
            PhysicsHelper.WalkRay(ref start, ref end, out normal, (x, y, z) => 0);
            Assert.Equal(Vector3.zero, normal);
        }
    }
}
