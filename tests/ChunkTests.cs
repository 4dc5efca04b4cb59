/*
 * Checks how chunks batch tile meshes: each cell's tile mesh is moved to where the tile stands,
 * and a tile with its own mesh is added as is. Physics objects leave the mesh while
 * ChunkManager.usePhysicsObjects is set, and a chunk's mesh is rebuilt only when dirty and goes to
 * a pool on ClearMesh. The static ChunkManager flags are restored in finally blocks.
 */
using TileEngine;
using TileEngine.Batching;
using TileEngine.TileMap;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class ChunkTests
    {
        /// <summary>
        /// Builds an 8 by dy by 8 block asset of one colour with the test helpers and returns its
        /// resource, looked up by name.
        /// </summary>
        static VoxelResource Res(string name, int dy)
        {
            return TestWorld.Manager(TestWorld.Block(name, 8, dy, 8, new Color32(40, 80, 120, 255))).GetResource(name);
        }

        [Fact]
        public void ChunksBatchTheTileMeshesOfTheirCellsWhereTheTilesStand()
        {
            VoxelResource floor = Res("floor", 2), wall = Res("wall", 16);
            Map map = TestWorld.Floor(6, 2, 5, floor);
            map[0, 1, 0].AddTile(wall);
            ChunkManager chunks = map.Chunks;

            // Chunks span four cells in x and z and one in y here: 6 by 2 by 5 cells give 2 by 2
            // by 2 chunks, the last along x covering x 4 to 5.
            Assert.Equal((2, 2, 2), (chunks.Dx, chunks.Dy, chunks.Dz));
            Chunk edge = chunks.GetChunkAtMapCoords(5, 0, 4);
            Assert.Same(edge, map[5, 0, 4].chunk);
            Assert.Equal((4, 0, 4, 5, 0, 4), (edge.x1, edge.y1, edge.z1, edge.x2, edge.y2, edge.z2));
            Vector3[] vertices = edge.Mesh.vertices;
            Assert.Equal(2 * floor.mesh.vertexCount, vertices.Length);
            Assert.Contains(floor.mesh.vertices[0] + map[5, 0, 4][0].bounds.center, vertices);
            Assert.All(vertices, v => Assert.True(v.x >= 4 && v.x <= 6 && v.z >= 4 && v.z <= 5));
            // The first chunk batches 4 by 4 floor tiles; the one above it holds only the wall.
            Assert.Equal(16 * floor.mesh.vertexCount, chunks[0, 0, 0].Mesh.vertexCount);
            Assert.Equal(wall.mesh.vertexCount, chunks[0, 1, 0].Mesh.vertexCount);
        }

        [Fact]
        public void ATileWithItsOwnMeshJoinsTheChunkUntranslated()
        {
            VoxelResource floor = Res("floor", 2);
            var map = new Map(2, 1, 1);
            map[0, 0, 0].AddTile(floor);
            Tile tile = map[1, 0, 0].AddTile(floor);
            // The tile gets its own copy of the resource with a one-vertex mesh, which joins the
            // chunk at (9, 9, 9) with no offset.
            tile.resource = floor.CloneBase();
            tile.resource.mesh = new Mesh { vertices = new[] { new Vector3(9, 9, 9) } };
            Vector3[] vertices = map.Chunks[0, 0, 0].Mesh.vertices;
            Assert.Equal(floor.mesh.vertexCount + 1, vertices.Length);
            Assert.Contains(new Vector3(9, 9, 9), vertices);
        }

        [Fact]
        public void PhysicsObjectsAreKeptOutOfTheMeshWhenInUse()
        {
            VoxelResource floor = Res("floor", 2), crate = Res("crate", 8), ghost = Res("ghost", 8);
            crate.asset.physicsObject = ghost.asset.physicsObject = true;
            ghost.asset.ignorePhysics = true;
            var map = new Map(2, 1, 1);
            map[0, 0, 0].AddTile(floor);
            Tile box = map[0, 0, 0].AddTile(crate);
            map[1, 0, 0].AddTile(ghost);
            Chunk chunk = map.Chunks[0, 0, 0];
            Assert.Equal(floor.mesh.vertexCount + 2 * crate.mesh.vertexCount, chunk.Mesh.vertexCount);
            Assert.Null(chunk.physicsObjects);

            ChunkManager.usePhysicsObjects = true;
            try
            {
                // With the flag on, the dirty chunk rebuilds without the crate and the ghost, and
                // lists only the crate, which does not ignore physics.
                chunk.dirty = true;
                Assert.Equal(floor.mesh.vertexCount, chunk.Mesh.vertexCount);
                Assert.Equal(new[] { box }, chunk.physicsObjects);
            }
            finally
            {
                ChunkManager.usePhysicsObjects = false;
            }
        }

        [Fact]
        public void MeshIsRebuiltWhenDirtyIntoAPooledMeshUnlessDirtIsIgnored()
        {
            VoxelResource floor = Res("floor", 2);
            Map map = TestWorld.Floor(5, 1, 1, floor);
            Chunk chunk = map.Chunks[0, 0, 0];
            int n = floor.mesh.vertexCount;
            // Clearing a chunk whose mesh was never built puts nothing in the pool.
            map.Chunks[1, 0, 0].ClearMesh();
            Assert.Empty(map.Chunks.meshpool);

            Mesh mesh = chunk.Mesh;
            map[0, 0, 0].AddTile(floor);
            // Adding a tile leaves the built mesh as it is until the chunk is dirty, and
            // ignoreDirty keeps even a dirty chunk's mesh.
            Assert.Equal(4 * n, chunk.Mesh.vertexCount);
            chunk.dirty = true;
            ChunkManager.ignoreDirty = true;
            try
            {
                Assert.Equal(4 * n, chunk.Mesh.vertexCount);
            }
            finally
            {
                ChunkManager.ignoreDirty = false;
            }
            // The rebuild reuses the same Mesh object, now holding five tiles.
            Assert.Same(mesh, chunk.Mesh);
            Assert.Equal(5 * n, mesh.vertexCount);

            chunk.ClearMesh();
            Assert.Equal(0, mesh.vertexCount);
            Assert.Single(map.Chunks.meshpool);
            // The cleared mesh goes to the next chunk that needs one, filled with its single tile,
            // while the cleared chunk builds a fresh mesh.
            Assert.Same(mesh, map.Chunks[1, 0, 0].Mesh);
            Assert.Empty(map.Chunks.meshpool);
            Assert.Equal(n, mesh.vertexCount);
            Assert.NotSame(mesh, chunk.Mesh);
            Assert.Equal(5 * n, chunk.Mesh.vertexCount);
        }
    }
}
