/*
 * Runs voxel edits through Map.AddModification on rows of 8x8x8 grey blocks that share one
 * resource. The tests check that a hit tile gets its own resource holding ModifiedVoxelData, while
 * untouched tiles keep the shared one. Remeshing happens on another thread, so each test waits
 * until meshData arrives and the chunk is dirty before it reads meshes. Raycasts, vertex counts
 * and colours then confirm what changed.
 */
using System;
using System.Linq;
using System.Threading;
using TileEngine;
using TileEngine.Batching;
using TileEngine.TileMap;
using UnityEngine;
using VoxelEngine.VoxelDataStructures;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Voxel edits: Map.AddModification, copy-on-write tile data, the remesh thread and chunk rebatching.
    /// </summary>
    public class VoxelEditTests : IDisposable
    {
        /// <summary>
        /// Clean tiles keep red 100, which the paint test checks.
        /// </summary>
        static readonly Color32 Grey = new Color32(100, 100, 100, 255);

        // xunit disposes the class after every test: this stops the remesh thread.
        public void Dispose() { ResourceUpdater.Stop(); }

        // A row of dx 8x8x8 grey blocks on layer 0, all sharing one resource from a VoxelResourceManager.
        static Map Row(int dx, out VoxelResource res, VoxelAsset asset = null)
        {
            // The asset passed in must be named "wall" for GetResource to find it.
            res = TestWorld.Manager(asset ?? TestWorld.Block("wall", 8, 8, 8, Grey)).GetResource("wall");
            return TestWorld.Floor(dx, 1, 1, res);
        }

        static void WaitFor(Func<bool> done)
        {
            // SpinUntil gives up after 5000 ms, failing with the message.
            Assert.True(SpinWait.SpinUntil(done, 5000), "remesh thread gave no result");
        }

        // Waits until the remesh thread has handed each tile new meshData and marked its chunk dirty.
        static void Remeshed(params Tile[] tiles)
        {
            WaitFor(() => tiles.All(t => t.resource.meshData != null && t.cell.chunk.dirty));
        }

        static float Cast(Map map, Vector3 from, Vector3 dir)
        {
            var ray = new Ray(from, dir);
            float d; Vector3 n;
            // A miss returns -1, so a test can assert that nothing was hit.
            return map.IntersectRay(ref ray, 5, out d, out n) ? d : -1;
        }

        [Fact]
        public void RemoveCarvesOneTileAndRebatchesItsChunk()
        {
            Map map = Row(2, out var res);
            Tile hit = map[0, 0, 0][0], other = map[1, 0, 0][0];
            Chunk chunk = hit.cell.chunk;
            // A whole block meshes to 20 vertices, so two give 40.
            Assert.Equal(40, chunk.Mesh.vertexCount);
            Vector3 above = new Vector3(0.5f, 3, 0.5f);
            float top = Cast(map, above, Vector3.down);

            // The sphere is centred on the middle of tile 0's top face. With radius 0.4 it stays
            // inside that tile.
            map.AddModification(new SphereShape(new Vector3(0.5f, 1f, 0.5f), 0.4f));

            var data = Assert.IsType<ModifiedVoxelData>(hit.resource.voxelData);
            Assert.NotSame(res, hit.resource);
            Assert.Same(res, other.resource);
            // Voxel (4, 7, 4) in the top centre is removed, while (4, 0, 4) at the bottom is kept.
            Assert.Equal(0, data.GetData(4, 7, 4));
            Assert.NotEqual(0, data.GetData(4, 0, 4));
            Remeshed(hit);
            Assert.True(Cast(map, above, Vector3.down) > top + 0.2f);

            Vector3[] verts = chunk.Mesh.vertices;
            Vector3[] own = hit.resource.mesh.vertices, shared = other.GetMesh().vertices;
            // Rebuilding the chunk when its Mesh is read consumes the tile's meshData.
            Assert.Null(hit.resource.meshData);
            // The chunk mesh is exactly the two tile meshes put together.
            Assert.Equal(own.Length + shared.Length, verts.Length);
            Assert.True(own.Length > 20);
            // The crater walls are in the chunk mesh, and the tile's own mesh sits where the shared one would.
            Assert.Contains(verts, v => v.x > 0.2f && v.x < 0.8f && v.y < 0.8f && v.y > 0.1f);
            // Tile 1 lies one unit further along x. The y extents match because the crater reaches
            // neither the bottom nor the top-face corners.
            Assert.Equal(shared.Min(v => v.x) - 1, own.Min(v => v.x), 3);
            Assert.Equal(shared.Max(v => v.y), own.Max(v => v.y), 3);
            Assert.Equal(shared.Min(v => v.y), own.Min(v => v.y), 3);
        }

        // Each shape's own HitTest (and the beam's Intersects, which limits it by length) decides the voxels.
        [Theory]
        [InlineData("cube")]
        [InlineData("beam")]
        public void RemoveShapesHideOnlyTheirVoxels(string kind)
        {
            Map map = Row(2, out var res);
            Tile hit = map[0, 0, 0][0], other = map[1, 0, 0][0];
            Vector3 from, dir;
            VoxelModification shape;
            if (kind == "cube")
            {
                // The box spans y 0.7 to 1.1 and x 0.25 to 0.75. The downward hit drops from the
                // top to about 0.7, and the y = 4 layer, below 0.7, stays.
                shape = new CubeShape(new Bounds(new Vector3(0.5f, 0.9f, 0.5f), new Vector3(0.5f, 0.4f, 0.5f)));
                from = new Vector3(0.5f, 3, 0.5f); dir = Vector3.down;
            }
            else
            {
                // Ends, radius included, before tile 1.
                from = new Vector3(-1, 0.5f, 0.5f); dir = Vector3.right;
                // The line ends at x 0.75, and adding the radius 0.2 reaches only 0.95, short of
                // tile 1.
                shape = new BeamShape(new Ray(from, dir), 1.75f, 0.2f);
            }
            float before = Cast(map, from, dir);

            map.AddModification(shape);

            Assert.Same(res, other.resource);
            var data = Assert.IsType<ModifiedVoxelData>(hit.resource.voxelData);
            // Corner voxel (0, 7, 0) lies outside both shapes, so it survives.
            Assert.NotEqual(0, data.GetData(0, 7, 0));
            Remeshed(hit);
            float after = Cast(map, from, dir);
            if (kind == "cube")
            {
                Assert.Equal(0, data.GetData(4, 7, 4));
                Assert.NotEqual(0, data.GetData(4, 4, 4));
                Assert.InRange(after, before + 0.3f, before + 0.5f);
            }
            else
            {
                Assert.Equal(0, data.GetData(7, 3, 4));
                Assert.NotEqual(0, data.GetData(4, 7, 4));
                Assert.InRange(after, before + 0.9f, before + 1.1f);
            }
            // The hit tile no longer meshes as the plain 20-vertex block.
            Assert.NotEqual(20, hit.GetMesh().vertexCount);
        }

        [Fact]
        public void BeamRemovesVoxelsWithinItsRadiusOfTheLine()
        {
            Map map = Row(1, out var res);
            // The top voxels lie 0.18 below the line: within the radius, past half of it.
            map.AddModification(new BeamShape(new Ray(new Vector3(-1, 1.15f, 0.5f), Vector3.right), 3, 0.2f));

            var data = Assert.IsType<ModifiedVoxelData>(map[0, 0, 0][0].resource.voxelData);
            Assert.Equal(0, data.GetData(4, 7, 4));
            // One layer lower is kept, so only the top layer goes.
            Assert.NotEqual(0, data.GetData(4, 6, 4));
        }

        [Fact]
        public void AddPutsVoxelsIntoTheRebuiltMesh()
        {
            var data = new ArrayVoxelData(8, 8, 8);
            // Only the lower half is filled, so the top face sits at y 0.5.
            data.bounds.ForEach((x, y, z) => data.SetData(x, y, z, y < 4 ? HelperFunctions.ToInt(Grey) : 0));
            Map map = Row(1, out var res, TestWorld.Asset("wall", data));
            Tile tile = map[0, 0, 0][0];
            float top = tile.GetMesh().vertices.Max(v => v.y);

            // One layer of voxels on top.
            map.AddModification(new CubeShape(new Bounds(new Vector3(0.5f, 0.55f, 0.5f), new Vector3(1, 0.1f, 1))) { type = VoxelModificationType.Add, color = HelperFunctions.ToInt(Grey) });
            Remeshed(tile);

            Assert.Equal(top + 0.125f, tile.GetMesh().vertices.Max(v => v.y), 3);
        }

        [Fact]
        public void PaintRecoloursTheRebuiltMesh()
        {
            Map map = Row(3, out var res);
            Tile burned = map[0, 0, 0][0], splat = map[1, 0, 0][0], clean = map[2, 0, 0][0];
            Vector3 at = new Vector3(1.5f, 0.97f, 0.5f), up = Vector3.up;

            // The burn stays clear of the splat's tile, so each tile is remeshed once.
            map.AddModification(new BurnedSphereShape(new Vector3(0.5f, 1f, 0.5f), 0.45f, 1f));
            map.AddModification(new SplatterShape(ref at, 0.3f, ref up) { type = VoxelModificationType.Paint, color = HelperFunctions.ToInt(new Color32(255, 0, 0, 255)) });
            Remeshed(burned, splat);
            Mesh mesh = burned.cell.chunk.Mesh;

            Assert.Same(res, clean.resource);
            Assert.All(clean.GetMesh().colors32, c => Assert.Equal(100, c.r));
            Color32[] dark = burned.resource.mesh.colors32, red = splat.resource.mesh.colors32;
            // Burning darkens grey evenly: r equals b and drops below 100.
            Assert.Contains(dark, c => c.r < 100 && c.r > 20 && c.r == c.b);
            Assert.Contains(red, c => c.r > 200 && c.g < 40);
            // The 20 extra vertices are the untouched third tile.
            Assert.Equal(dark.Length + red.Length + 20, mesh.vertexCount);
            // Painting keeps the voxels: the surface is still hit at the top.
            Assert.Equal(Cast(map, new Vector3(2.5f, 3, 0.5f), Vector3.down), Cast(map, new Vector3(1.5f, 3, 0.5f), Vector3.down), 3);

            // A later removal drops the paint of the voxels it takes, so they stay removed in the mesh.
            map.AddModification(new SphereShape(at, 0.3f));
            // Only the splat tile is hit by the sphere at at.
            Remeshed(splat);
            Assert.DoesNotContain(splat.GetMesh().colors32, c => c.r > 200);
        }

        [Fact]
        public void PaintOverACraterLeavesItEmpty()
        {
            Map map = Row(1, out var res);
            Tile tile = map[0, 0, 0][0];

            // The removal waits for the paint's remesh, so the mesh is built once from both.
            tile.AddModification(new SphereShape(new Vector3(0.5f, 1f, 0.5f), 0.4f), false);
            map.AddModification(new BurnedSphereShape(new Vector3(0.5f, 1f, 0.5f), 0.5f, 1f));
            Remeshed(tile);

            // The crater's floor is still in the mesh.
            Assert.Contains(tile.GetMesh().vertices, v => v.y < 0.7f && Mathf.Abs(v.x - 0.5f) < 0.2f && Mathf.Abs(v.z - 0.5f) < 0.2f);
        }

        [Fact]
        public void EmptiedTileLeavesItsCellAndDisposeReleasesTheMap()
        {
            Map map = Row(2, out var res);
            Tile gone = map[0, 0, 0][0], other = map[1, 0, 0][0];
            Chunk chunk = gone.cell.chunk;
            MapCell cell = gone.cell;
            Assert.Equal(40, chunk.Mesh.vertexCount);
            Tile raised = null;
            map.TileDestroyed += t => raised = t;

            // The box covers x and z 0.025 to 0.975 and y -0.1 to 1.1. That holds every voxel
            // centre of tile 0 and none of tile 1.
            map.AddModification(new CubeShape(new Bounds(new Vector3(0.5f, 0.5f, 0.5f), new Vector3(0.95f, 1.2f, 0.95f))));
            WaitFor(() => (gone.flags & TileFlags.Destroyed) != 0 && chunk.dirty);

            // Only tile 1's 20 vertices are left.
            Assert.Equal(20, chunk.Mesh.vertexCount);
            Assert.Same(gone, raised);
            Assert.Same(res, other.resource);
            Assert.Equal(0, cell.TileCount);
            Assert.Null(gone.cell);
            Assert.Equal(-1, Cast(map, new Vector3(0.5f, 3, 0.5f), Vector3.down));

            // Dispose clears the cells, tile links, chunks and their meshes. The shared resource's
            // mesh is left in place, as the last assertion shows.
            map.Dispose();
            Assert.Null(other.cell);
            Assert.Null(other.resource);
            Assert.Null(map.Chunks);
            Assert.Null(chunk.Mesh);
            Assert.Null(map.Enumerate);
            Assert.NotNull(res.mesh);
        }

        [Fact]
        public void IndestructibleTileKeepsSharedData()
        {
            var data = new ArrayVoxelData(8, 8, 8);
            // Every voxel carries IndestructibleMask, so no voxel qualifies for removal.
            data.bounds.ForEach((x, y, z) => data.SetData(x, y, z, HelperFunctions.ToInt(Grey) | VoxelResource.IndestructibleMask));
            Map map = Row(1, out var res, TestWorld.Asset("wall", data));
            Tile tile = map[0, 0, 0][0];

            map.AddModification(new SphereShape(new Vector3(0.5f, 1f, 0.5f), 0.4f));

            // Nothing changed, so the tile keeps the shared resource instead of a copy.
            Assert.Same(res, tile.resource);
            Assert.NotEqual(0, tile.resource.voxelData.GetData(4, 7, 4));
        }
    }
}
