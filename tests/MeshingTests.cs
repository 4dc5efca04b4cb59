/*
 * Runs GreedySurfaceExtractor over small ArrayVoxelData grids into several IRenderBuffer kinds and
 * checks the Unity meshes that result. The checks cover face counts after merging and hiding,
 * where each quad sits and which way it faces, UV and alpha encoding, darkening by light, and
 * MeshData copies. Voxel values are colours packed with HelperFunctions.ToInt. Extract is the
 * shared path: extract into a buffer, then write the buffer into a fresh Mesh with UpdateMesh.
 */
using System.Linq;
using UnityEngine;
using VoxelEngine;
using VoxelEngine.Renderers;
using VoxelEngine.VoxelDataStructures;
using Xunit;

namespace Tests
{
    /// <summary>
    /// GreedySurfaceExtractor into the render buffers, light, and MeshData.
    /// </summary>
    public class MeshingTests
    {
        static readonly Color32 Red = new Color32(200, 10, 10, 255);
        /// <summary>
        /// The packed red stored in every voxel below; R + 1 serves as a second, different colour.
        /// </summary>
        static readonly int R = HelperFunctions.ToInt(Red);

        /// <summary>A dx*dy*dz grid holding the given voxels (x, y, z, value each), bounds fitted.</summary>
        static ArrayVoxelData Data(int dx, int dy, int dz, params int[] voxels)
        {
            var data = new ArrayVoxelData(dx, dy, dz);
            for (int i = 0; i < voxels.Length; i += 4)
                data.SetData(voxels[i], voxels[i + 1], voxels[i + 2], voxels[i + 3]);
            data.UpdateBounds(true);
            return data;
        }

        static Mesh Extract(IRenderBuffer buffer, VoxelData data, bool light = false)
        {
            // The extractor is sized to the data's grid. useLightData decides whether stored light
            // darkens the colours, as the light test shows.
            new GreedySurfaceExtractor(data.Dx, data.Dy, data.Dz) { useLightData = light }.ExtractSurface(buffer, data);
            var mesh = new Mesh();
            buffer.UpdateMesh(mesh);
            return mesh;
        }

        [Fact]
        public void ResourceMeshIsOneQuadPerVisibleSide()
        {
            var res = TestWorld.Manager(TestWorld.Block("cube", 2, 2, 2, Red)).GetResource("cube");
            // Five merged sides; the bottom is left out; open sky keeps every side at full colour.
            Assert.Equal(20, res.mesh.vertexCount);
            Assert.Equal(30, res.mesh.triangles.Length);
            Assert.DoesNotContain(Vector3.down, res.mesh.normals);
            Assert.All(res.mesh.colors32, c => Assert.Equal(new Color32(200, 10, 10, 0), c));
            // Pure white is a colour too, not an empty voxel.
            var white = TestWorld.Manager(TestWorld.Block("white", 2, 2, 2, new Color32(255, 255, 255, 255))).GetResource("white");
            Assert.Equal(20, white.mesh.vertexCount);
        }

        [Fact]
        public void NeighboursHideSharedFacesAndEqualFacesMerge()
        {
            // The second constructor argument keeps bottom faces, as the theory below shows.
            var buffer = new SimpleRenderBuffer(false, true);
            // Two equal voxels side by side hide their shared faces and merge into 6 faces. With
            // different colours, the four long sides each split in two, giving 10.
            Extract(buffer, Data(3, 2, 3, 0, 0, 0, R, 1, 0, 0, R));
            // FaceCount reads 6 again after the 10-face extraction, so each extraction replaces
            // what the buffer held before.
            Assert.Equal(6, buffer.FaceCount);
            Extract(buffer, Data(3, 2, 3, 0, 0, 0, R, 1, 0, 0, R + 1));
            Assert.Equal(10, buffer.FaceCount);
            var block = new ArrayVoxelData(4, 6, 4);
            block.bounds.ForEach((x, y, z) => block.SetData(x, y, z, R));
            block.UpdateBounds(true);
            Extract(buffer, block);
            // A solid 4x6x4 block still merges into one quad per side.
            Assert.Equal(6, buffer.FaceCount);
        }

        [Theory]
        [InlineData(true, 6)]
        [InlineData(false, 5)]
        public void EachFaceSitsOnItsSideAndFacesOut(bool bottoms, int faces)
        {
            // Centred on the bounds x 1..1, y 0..1 (one above the top), z 1..1: the voxel's middle is (0, -0.5, 0).
            var mesh = Extract(new SimpleRenderBuffer(false, bottoms), Data(3, 3, 3, 1, 0, 1, R));
            var v = mesh.vertices;
            var n = mesh.normals;
            Assert.Equal(faces, n.Distinct().Count());
            Assert.Equal(bottoms, n.Contains(Vector3.down));
            for (int q = 0; q < v.Length; q += 4)
            {
                // The mean of each quad's four corners, taken relative to the voxel's middle. A
                // dot product of 0.5 with the normal and a squared length of 0.25 place it exactly
                // half a voxel out, along its own normal.
                Vector3 middle = (v[q] + v[q + 1] + v[q + 2] + v[q + 3]) * 0.25f - new Vector3(0, -0.5f, 0);
                Assert.Equal(0.5f, Vector3.Dot(middle, n[q]), 4);
                Assert.Equal(0.25f, middle.sqrMagnitude, 4);
            }
        }

        [Fact]
        public void UvsTileMergedFacesAndFlagShadesByHeight()
        {
            var buffer = new SimpleRenderBuffer(true, true) { flag = 1, bottomY = 0 };
            // Both voxels carry the 0x08000000 bit, and the buffer's flag is 1.
            var mesh = Extract(buffer, Data(3, 2, 2, 0, 0, 0, R | 0x08000000, 1, 0, 0, R | 0x08000000));
            Assert.Contains(new Vector2(1, 2), mesh.uv);  // top: z across, x up
            Assert.Contains(new Vector2(2, 1), mesh.uv);  // +z side: x across, y up
            // Alpha: 2 at bottomY plus the low bit for flag bits, side tops (1 + 120 * (1 / 20)) * 2.
            Assert.Equal(new byte[] { 3, 14 }, mesh.colors32.Select(c => c.a).Distinct().OrderBy(a => a).ToArray());

            buffer.flag = 0;
            // With flag 0 and the bit set on only the first voxel, just the two alpha values 0 and
            // 1 remain.
            mesh = Extract(buffer, Data(3, 2, 2, 0, 0, 0, R | 0x08000000, 1, 0, 0, R));
            Assert.Equal(new byte[] { 0, 1 }, mesh.colors32.Select(c => c.a).Distinct().OrderBy(a => a).ToArray());
        }

        [Fact]
        public void LightFallsFullDownLosesOneSidewaysAndDarkensFaces()
        {
            // A roof voxel at the top left and a floor voxel at the bottom right.
            var data = Data(3, 3, 1, 0, 2, 0, R, 2, 0, 0, R);
            // Light is filled over the whole bounds. The floor-level cell keeps a full 15, the
            // cell under the roof gets 14 (one less from the side), and the roof voxel's own cell
            // gets 0.
            data.UpdateLightMap(data.bounds);
            Assert.Equal(15, data.GetLightData(1, 0, 0));
            Assert.Equal(14, data.GetLightData(0, 1, 0));
            Assert.Equal(0, data.GetLightData(0, 2, 0));

            var mesh = Extract(new SimpleRenderBuffer(false, true), data, true);
            var reds = mesh.colors32.Select(c => c.r).Distinct().ToList();
            Assert.Contains((byte)200, reds);
            // At light 14 the red becomes 200 * (1 - 0.07) = 186.
            Assert.Contains((byte)(200 * (1f - 1.05f / 15)), reds);  // under the roof, one step down
        }

        [Fact]
        public void OtherBuffersBuildTheirOwnShapes()
        {
            var one = Data(3, 3, 3, 1, 1, 1, R);
            // The adjust callback replaces every colour with green but keeps the alpha, which is 0
            // here as in the plain buffers.
            var adjusted = Extract(new AdjustableSimpleRenderBuffer((ref Color32 c) => new Color32(0, 255, 0, c.a), false, true), one);
            Assert.All(adjusted.colors32, c => Assert.Equal(new Color32(0, 255, 0, 0), c));

            // A whole box (without bottom) per face.
            var block = Extract(new BlockRenderBuffer(), one);
            // The single voxel has six faces, each turned into a bottomless box of 20 vertices:
            // 120 in all, indexed 0..119. Passing true adds a UV for each of those vertices.
            Assert.Equal(6 * 20, block.vertexCount);
            Assert.Equal(119, block.triangles.Max());
            Assert.DoesNotContain(Vector3.down, block.normals);
            Assert.Equal(6 * 20, Extract(new BlockRenderBuffer(true), one).uv.Length);

            var board = new BillboardRenderBuffer();
            // Billboard quads are laid out from the right and up axes given here, relative to the
            // Begin origin.
            board.SetTransform(Vector3.right, Vector3.up);
            board.Begin(Vector3.zero);
            Vector3 p = new Vector3(1, 0, 0);
            Color32 col = Red;
            board.AddFace(ref p, BlockFace.Top, ref col);
            var quad = board.CreateMeshData()[0].vertices;
            Assert.True((quad[1] - new Vector3(1, 1.8f, 0)).sqrMagnitude < 1e-8f);
            Assert.True((quad[3] - new Vector3(1, 0, -1.8f)).sqrMagnitude < 1e-8f);

            var points = new ParticleRenderBuffer();
            points.Begin(Vector3.zero);
            Vector3 speed = Vector3.up;
            // The third argument of Add becomes the point's normal; the second call passes p
            // there.
            points.Add(ref p, ref col, ref speed, 1);
            points.Add(ref speed, ref col, ref p, 2);
            var mesh = new Mesh();
            points.UpdateMesh(mesh);
            Assert.Equal(MeshTopology.Points, mesh.topology);
            Assert.Equal(new[] { 0, 1 }, mesh.triangles);
            Assert.Equal(2.6f, mesh.uv[1].x, 4);
            Assert.Equal(p, mesh.normals[1]);
        }

        [Fact]
        public void MeshDataKeepsItsCopyAndReplacesAMeshWhole()
        {
            var buffer = new SimpleRenderBuffer(false, true);
            var mesh = Extract(buffer, Data(3, 2, 3, 0, 0, 0, R, 1, 0, 0, R + 1));
            // The first extraction's 10 faces stay in the mesh. The buffer is then refilled with a
            // single voxel, copied out as MeshData, and cleared by Begin.
            new GreedySurfaceExtractor(3, 3, 3).ExtractSurface(buffer, Data(3, 3, 3, 1, 1, 1, R));
            MeshData one = buffer.CreateMeshData()[0];
            buffer.Begin(Vector3.zero);

            // Apply replaces the mesh whole: the 6 faces of the copy give 24 vertices and 36
            // indices, with nothing left of the earlier 10 faces.
            one.Apply(mesh);
            Assert.Equal(24, mesh.vertexCount);
            Assert.Equal(36, mesh.triangles.Length);
            Assert.Equal(23, mesh.triangles.Max());
            Assert.Equal(24, mesh.colors32.Length);

            // A slice of quads counts its indices from its own first vertex.
            one.Apply(mesh, 2, 3);
            Assert.Equal(12, mesh.vertexCount);
            Assert.Equal(new[] { 0, 11 }, new[] { mesh.triangles.Min(), mesh.triangles.Max() });
        }
    }
}
