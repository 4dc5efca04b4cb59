/*
 * Checks the spatial queries of Map on small worlds built for each test: lookup by cell and by
 * world position, layer heights, empty regions, movement permission, air checks, movement
 * adjustment and ray casts. It also checks the blocks and hides flags that a VoxelResource derives
 * from its voxels. Each test builds its own Map, either with TestWorld.Floor or as an empty new
 * Map, and places tiles with AddTile, so no state carries over between tests. Resources come from
 * a TestWorld.Manager that wraps a single block or asset and are fetched back by name.
 */
using System;
using TileEngine;
using TileEngine.TileMap;
using UnityEngine;
using VoxelEngine.VoxelDataStructures;
using Xunit;

namespace Tests
{
    public class MapQueryTests
    {
        /// <summary>
        /// Returns the resource the manager registers for a solid single-colour block of dx by dy
        /// by dz voxels. The ray distances below show that 8 voxels span one cell across, so 8x16x8
        /// makes a wall and 8x2x8 a low step.
        /// </summary>
        static VoxelResource Res(string name, int dx, int dy, int dz)
        {
            return TestWorld.Manager(TestWorld.Block(name, dx, dy, dz, new Color32(90, 60, 30, 255))).GetResource(name);
        }

        /// <summary>Blocking info of an 8x8x8 (or 8x8x4) asset holding only the voxels picked.</summary>
        static VoxelResource Part(int dz, Func<int, int, int, bool> solid)
        {
            var data = new ArrayVoxelData(8, 8, dz);
            // Only the voxels chosen by solid get a value, and the rest stay unset; the value 5
            // itself is not what the blocking flags are read from here.
            data.bounds.ForEach((x, y, z) => { if (solid(x, y, z)) data.SetData(x, y, z, 5); });
            return TestWorld.Manager(TestWorld.Asset("part", data)).GetResource("part");
        }

        [Fact]
        public void MapAnswersQueriesAboutTheTilesInItsCells()
        {
            // A 4x3x4 floor map with a wall in cell (2, 1, 1). The remaining assertions all probe
            // around that one wall.
            Map map = TestWorld.Floor(4, 3, 4, Res("floor", 8, 2, 8));
            Tile wall = map[2, 1, 1].AddTile(Res("wall", 8, 16, 8));

            // The world point (2.5, 2.5, 1.5) falls in cell (2, 1, 1), and index 0 of that cell is
            // the wall just added.
            Assert.Same(wall, map[new Vector3(2.5f, 2.5f, 1.5f)][0]);
            // The arguments are a start cell and then sizes: x 0..3, y 1..2, z 2..3 misses the
            // wall at z 1. The next call covers z 0..1, takes in the wall and is refused.
            Assert.True(map.IsEmptyRegion(0, 1, 2, 4, 2, 2));
            Assert.False(map.IsEmptyRegion(0, 1, 0, 4, 1, 2));
            // North leads to z + 1 and East to x + 1. Moving East from (1, 1, 1) would enter the
            // wall's cell.
            Assert.True(map.CanMove(1, 1, 2, TilePart.North));
            Assert.False(map.CanMove(1, 1, 1, TilePart.East));
            // Unity's Bounds takes a size, so this box spans 0.25..0.75 on x, 2..3 on y and
            // 1.25..1.75 on z, all inside the empty cell (0, 1, 1).
            var free = new Bounds(new Vector3(0.5f, 2.5f, 1.5f), new Vector3(.5f, 1, .5f));
            Assert.True(map.IsAir(ref free));
            // The ray starts at x 4.5 and travels left to the wall's east face at x 3, which gives
            // a distance of about 1.5 and a normal pointing +x.
            var ray = new Ray(new Vector3(4.5f, 2.5f, 1.5f), Vector3.left);
            Assert.True(map.IntersectRay(ref ray, 10, out float distance, out Vector3 normal));
            Assert.InRange(distance, 1.5f, 1.6f);
            Assert.Equal(Vector3.right, normal);
        }

        [Fact]
        public void IndexersAndLayersFollowTheLayerHeights()
        {
            var map = new Map(2, 4, 2);
            // Any index past an edge, whether negative or too large, gives null rather than
            // throwing.
            Assert.Null(map[-1, 0, 0]);
            Assert.Null(map[0, 4, 0]);
            Assert.Null(map[0, 0, 2]);
            Assert.Null(map[new Vector3(0.5f, 8f, 0.5f)]);
            Assert.Equal("(1, 2, 0)", map[1, 2, 0].ToString());
            Assert.Null(map[new Vector3(-0.5f, 0.5f, 1.5f)]);
            // The bottom of each layer plus that layer's height must equal the bottom of the next
            // layer. A point 0.1 below that top must still map to the same layer, both in GetLayer
            // and in the world-position indexer.
            for (int layer = 0; layer < 3; layer++)
            {
                float y = map[0, layer, 0].worldposition.y;
                Assert.Equal(y + map.GetLayerHeight(layer), map[0, layer + 1, 0].worldposition.y);
                Assert.Equal(layer, map.GetLayer(y + map.GetLayerHeight(layer) - .1f));
                Assert.Same(map[1, layer, 1], map[new Vector3(1.5f, y + map.GetLayerHeight(layer) - .1f, 1.5f)]);
            }
        }

        [Fact]
        public void IsEmptyRegionCountsSizesAndRefusesRegionsPastTheEdge()
        {
            var map = new Map(4, 2, 4);
            // The region from (2, 0, 2) with size 2 ends exactly on the last cells (x 3, z 3).
            // From (3, 0, 3) it would reach x 4, past the edge, so it is refused, and so is a
            // negative start.
            Assert.True(map.IsEmptyRegion(2, 0, 2, 2, 2, 2));
            Assert.False(map.IsEmptyRegion(3, 0, 3, 2, 1, 1));
            Assert.False(map.IsEmptyRegion(-1, 0, 0, 2, 1, 1));
        }

        [Fact]
        public void IsAirScansTheLayerAboveAndSkipsNonBlockingTiles()
        {
            var map = new Map(2, 2, 1);
            // A tile of layer 1 moved down one unit reaches into layer-0 heights.
            map[0, 1, 0].AddTile(Res("box", 8, 8, 8), new Vector3(0, -1, 0));
            // The trailing false adds the prop as a tile that IsAir passes over, as the second
            // assertion shows.
            map[1, 1, 0].AddTile(Res("prop", 8, 8, 8), new Vector3(0, -1, 0), false);
            // This box spans y 0.7..0.9 in layer 0. Only the box tile shifted down from layer 1
            // can reach it, so the layer above has to be scanned.
            var low = new Bounds(new Vector3(0.5f, 0.8f, 0.5f), new Vector3(.5f, .2f, .5f));
            Assert.False(map.IsAir(ref low));
            low.center += Vector3.right;
            Assert.True(map.IsAir(ref low));
        }

        [Theory]
        [InlineData(0.5f, 0.4f, 0.5f, 0.4f, 0f, 0f, 0.4f, 0.14f, 0f)]   // low step on x: climbed
        [InlineData(0.5f, 0.4f, 0.5f, 0f, 0f, 0.4f, 0f, 0.14f, 0.4f)]   // low step on z: climbed
        [InlineData(0.5f, 1f, 1.5f, 0.4f, 0f, 0f, 0f, 0f, 0f)]            // wall on x
        [InlineData(0.5f, 1f, 0.5f, 0.4f, 0f, 0.6f, 0.4f, 0f, 0f)]      // wall on z
        [InlineData(0.5f, 0.4f, 0.5f, 0.4f, 0f, 0.6f, 0.4f, 0.14f, 0f)] // x climbed, z blocked: one step only
        [InlineData(0.5f, 1f, 0.5f, -0.5f, 0f, 2f, 0f, 0f, 0f)]          // past the map edges
        public void AdjustMovementToAllowedClimbsLowStepsAndStopsAtWalls(float cx, float cy, float cz, float mx, float my, float mz, float ex, float ey, float ez)
        {
            // Cell (1, 0, 0) east and cell (0, 0, 1) north each hold a low step, and the diagonal
            // cell (1, 0, 1) holds a wall. The mover is 0.5x0.4x0.5 and starts in cell (0, 0, 0).
            var map = new Map(2, 2, 2);
            VoxelResource step = Res("step", 8, 2, 8);
            map[1, 0, 0].AddTile(step);
            map[0, 0, 1].AddTile(step);
            map[1, 0, 1].AddTile(Res("wall", 8, 16, 8));
            var movement = new Vector3(mx, my, mz);
            // Each expected vector is the whole result: an axis that is refused comes back as 0,
            // and a climbed step adds the same 0.14 on y whichever axis led onto it.
            map.AdjustMovementToAllowed(ref movement, new Bounds(new Vector3(cx, cy, cz), new Vector3(.5f, .4f, .5f)));
            Assert.Equal(new Vector3(ex, ey, ez), movement);
        }

        [Fact]
        public void IntersectRayHitsTheCeilingWithinReachOnly()
        {
            var map = new Map(1, 3, 1);
            var ray = new Ray(new Vector3(0.5f, 1f, 0.5f), Vector3.up);
            // With the trailing flags false, true, true, the top of this three-layer empty map
            // stops the ray 4.5 above its start, facing down. With a reach of 2, or with the
            // default flags, nothing is hit, and the distance is reported as -1.
            Assert.True(map.IntersectRay(ref ray, 10, out float distance, out Vector3 normal, false, true, true));
            Assert.Equal(4.5f, distance);
            Assert.Equal(Vector3.down, normal);
            Assert.False(map.IntersectRay(ref ray, 2, out distance, out normal, false, true, true));
            Assert.False(map.IntersectRay(ref ray, 10, out distance, out normal));
            Assert.Equal(-1, distance);
        }

        [Fact]
        public void IntersectRayGivesTheNormalOfTheFaceHitFromAnySide()
        {
            var map = new Map(3, 3, 3);
            Tile wall = map[1, 1, 1].AddTile(Res("wall", 8, 16, 8));
            foreach (Vector3 d in new[] { Vector3.right, Vector3.left, Vector3.up, Vector3.down, Vector3.forward, Vector3.back })
            {
                // Each ray starts 1.2 back from the wall's centre, which is outside the wall on
                // every axis and within the reach of 3. The face it hits must face back toward the
                // ray.
                var ray = new Ray(wall.bounds.center - d * 1.2f, d);
                Assert.True(map.IntersectRay(ref ray, 3, out float distance, out Vector3 normal));
                Assert.Equal(-d, normal);
            }
        }

        [Fact]
        public void IntersectRayIgnoresPropsOnlyWhenAsked()
        {
            var map = new Map(3, 2, 1);
            VoxelResource prop = Res("prop", 8, 16, 8);
            map[2, 1, 0].AddTile(prop, null, false);
            map[1, 1, 0].AddTile(prop, null, false);
            map[1, 1, 0].AddTile(Res("wall", 8, 16, 8));
            // The ray runs left at y 2.5 through the prop in cell 2 toward the prop and wall
            // sharing cell 1.
            var ray = new Ray(new Vector3(3.5f, 2.5f, 0.5f), Vector3.left);
            // The prop in front is passed; the wall sharing a cell with a prop still stops the ray.
            Assert.True(map.IntersectRay(ref ray, 10, out float distance, out Vector3 normal));
            Assert.InRange(distance, 1.5f, 1.6f);
            // With the last two flags false, props count as well, so the prop in cell 2 stops the
            // ray at x 3, 0.5 away.
            Assert.True(map.IntersectRay(ref ray, 10, out distance, out normal, false, false));
            Assert.InRange(distance, 0.5f, 0.6f);
        }

        [Fact]
        public void CanMoveNeedsTheSideHereAndTheFacingSideAndCentreNextDoor()
        {
            var map = new Map(2, 2, 2);
            // The overload taking a cell answers like the one taking indices. Moving Top from the
            // upper layer of a two-layer map leaves the map and is refused.
            Assert.True(map.CanMove(map[0, 0, 0], TilePart.Top));
            Assert.False(map.CanMove(0, 1, 0, TilePart.Top));
            // Asking for two sides at once is refused even on an empty map.
            Assert.False(map.CanMove(0, 0, 0, TilePart.North | TilePart.East));
            // The neighbour's own North side does not matter when moving into it from the south,
            // but its centre does. East and Bottom moves likewise need the neighbour's West and
            // Top sides.
            map[0, 0, 1].moveable = TilePart.All & ~TilePart.North;
            Assert.True(map.CanMove(0, 0, 0, TilePart.North));
            map[0, 0, 1].moveable = TilePart.All & ~TilePart.Center;
            Assert.False(map.CanMove(0, 0, 0, TilePart.North));
            map[1, 0, 0].moveable = TilePart.All & ~TilePart.West;
            Assert.False(map.CanMove(0, 0, 0, TilePart.East));
            map[0, 0, 0].moveable = TilePart.All & ~TilePart.Top;
            Assert.False(map.CanMove(0, 1, 0, TilePart.Bottom));
        }

        [Fact]
        public void GetBlockingInfoProbesEachFaceAndTheCentre()
        {
            VoxelResource full = Res("full", 8, 8, 8), flat = Res("flat", 8, 2, 8);
            // A full cube blocks and hides every part, while an 8x2x8 slab blocks and hides none.
            Assert.Equal((TilePart.All, TilePart.All), (full.blocks, full.hides));
            Assert.Equal((TilePart.None, TilePart.None), (flat.blocks, flat.hides));
            // Only the last x column of an asset narrower in z than in x.
            VoxelResource east = Part(4, (x, y, z) => x == 7);
            Assert.Equal((TilePart.East, TilePart.East), (east.blocks, east.hides));
            // The lower half of the south face: blocks it, too open to hide what is behind.
            VoxelResource half = Part(8, (x, y, z) => z == 0 && y < 4);
            Assert.Equal((TilePart.South, TilePart.None), (half.blocks, half.hides));
        }
    }
}
