/*
 * Checks how VoxelAsset stores a grid and rebuilds it through ToVoxelData. Only the occupied box
 * is stored, yet the full size and content bounds come back. A rebuild can turn by quarter turns,
 * mirror before turning, cut out a named part, shade a copy along a part's centerOffset direction,
 * and resample by EngineSettings.voxelResolutionScale. Small grids with two marked values make
 * each case traceable by where those values land.
 */
using TileEngine;
using UnityEngine;
using VoxelEngine;
using VoxelEngine.VoxelDataStructures;
using Xunit;

namespace Tests
{
    /// <summary>
    /// VoxelAsset: stored voxels back out whole, by part, turned, mirrored, shaded and rescaled.
    /// </summary>
    public class VoxelAssetTests
    {
        /// <summary>
        /// Two distinct nonzero voxel values, so each voxel's new position can be told apart.
        /// </summary>
        const int A = 11, B = 22;

        /// <summary>A dx*dy*dz asset holding the given voxels (x, y, z, value each).</summary>
        static VoxelAsset Asset(int dx, int dy, int dz, params int[] voxels)
        {
            var data = new ArrayVoxelData(dx, dy, dz);
            // The params list is read four at a time as x, y, z, value.
            for (int i = 0; i < voxels.Length; i += 4)
                data.SetData(voxels[i], voxels[i + 1], voxels[i + 2], voxels[i + 3]);
            return TestWorld.Asset("asset", data);
        }

        [Fact]
        public void StoresTheContentBoundsAndGivesTheWholeGridBack()
        {
            // Voxels at (1,1,2), (3,1,2) and (3,2,4) in a 5x4x6 grid.
            var asset = Asset(5, 4, 6, 1, 1, 2, A, 3, 1, 2, B, 3, 2, 4, A);
            Assert.Equal(3 * 3 * 3, asset.data.Length);  // x 1..3, y 1..3 (one above the top), z 2..4

            VoxelData data = asset.ToVoxelData();
            // The rebuilt grid has the asset's full size, not the size of the stored box.
            Assert.Equal(new[] { 5, 4, 6 }, new[] { data.Dx, data.Dy, data.Dz });
            Assert.Equal(A, data.GetData(1, 1, 2));
            Assert.Equal(B, data.GetData(3, 1, 2));
            Assert.Equal(A, data.GetData(3, 2, 4));
            Assert.Equal(0, data.GetData(2, 1, 2));
            Assert.Equal(new[] { 1, 1, 2, 3, 3, 4 }, new[] { data.bounds.x1, data.bounds.y1, data.bounds.z1, data.bounds.x2, data.bounds.y2, data.bounds.z2 });
        }

        /// <summary>
        /// One quarter turn of the 3x2 grid moves A from (0,0) to (0,2) and leaves B at (1,1), so
        /// (x, z) goes to (z, 2 - x); -3 turns land the same as 1.
        /// </summary>
        [Theory]
        [InlineData(1, 0, 2, 1, 1)]
        [InlineData(-3, 0, 2, 1, 1)]
        [InlineData(2, 2, 1, 1, 0)]
        [InlineData(3, 1, 0, 0, 1)]
        public void RotationTurnsTheGridAndSwapsItsSidesOnOddTurns(int rotate, int ax, int az, int bx, int bz)
        {
            // 3 wide on x, 2 deep on z: A in a corner, B beside the middle.
            VoxelData data = Asset(3, 1, 2, 0, 0, 0, A, 1, 0, 1, B).ToVoxelData(rotate);
            // In C# -3 % 2 is -1, not 1, so the -3 row also expects the swapped 2x3 size.
            Assert.Equal(rotate % 2 == 0 ? 3 : 2, data.Dx);
            Assert.Equal(rotate % 2 == 0 ? 2 : 3, data.Dz);
            Assert.Equal(A, data.GetData(ax, 0, az));
            Assert.Equal(B, data.GetData(bx, 0, bz));
        }

        /// <summary>
        /// FlipX sends A from x=0 to x=2 and leaves B at (1,1); FlipZ sends A to z=1 and B to
        /// (1,0). In the last row A is flipped to (2,0) and then turned to (0,0), whereas turning
        /// first would leave it at (1,2).
        /// </summary>
        [Theory]
        [InlineData(TileMirror.FlipX, 0, 2, 0, 1, 1)]
        [InlineData(TileMirror.FlipZ, 0, 0, 1, 1, 0)]
        [InlineData(TileMirror.FlipXZ, 0, 2, 1, 1, 0)]
        [InlineData(TileMirror.FlipX, 1, 0, 0, 1, 1)]  // flipped before it is turned
        public void MirrorFlipsAcrossItsAxes(TileMirror mirror, int rotate, int ax, int az, int bx, int bz)
        {
            VoxelData data = Asset(3, 1, 2, 0, 0, 0, A, 1, 0, 1, B).ToVoxelData(rotate, mirror);
            Assert.Equal(A, data.GetData(ax, 0, az));
            Assert.Equal(B, data.GetData(bx, 0, bz));
            // Exactly two nonzero voxels remain, counted over a box that reaches one cell beyond
            // the grid on every side.
            Assert.Equal(2, Count(data));
        }

        static int Count(VoxelData data)
        {
            int n = 0;
            new IntRect(-1, -1, -1, data.Dx, data.Dy, data.Dz).ForEach((x, y, z) => { if (data.GetData(x, y, z) != 0) n++; });
            return n;
        }

        [Fact]
        public void PartExcludesOnlyTheOverlapOfPartsListedBeforeIt()
        {
            var data = new ArrayVoxelData(7, 1, 2);
            // Each voxel's value is x + 1, so a value names its source column: 6 is x=5 and 7 is
            // x=6.
            data.bounds.ForEach((x, y, z) => data.SetData(x, y, z, x + 1));
            var asset = TestWorld.Asset("parts", data);
            // before covers x 0..5, part x 5..6, and after only (6,0,1); part shares column x=5
            // with before and cell (6,0,1) with after.
            var before = new VoxelAssetPart { name = "before", bounds = new IntRect(0, 0, 0, 5, 0, 1) };
            var part = new VoxelAssetPart { name = "part", bounds = new IntRect(5, 0, 0, 6, 0, 1) };
            var after = new VoxelAssetPart { name = "after", bounds = new IntRect(6, 0, 1, 6, 0, 1) };
            asset.parts = new[] { before, part, after };

            // Without the second argument the part comes out whole and 2 wide.
            VoxelData whole = asset.ToVoxelData(part);
            Assert.Equal(new[] { 6, 7, 6, 7 }, new[] { whole.GetData(0, 0, 0), whole.GetData(1, 0, 0), whole.GetData(0, 0, 1), whole.GetData(1, 0, 1) });
            Assert.Equal(2, whole.Dx);

            // With it, column x=5, shared with the part listed earlier, is cleared, while (6,0,1),
            // shared only with the part listed later, stays.
            VoxelData own = asset.ToVoxelData(part, true);
            Assert.Equal(new[] { 0, 7, 0, 7 }, new[] { own.GetData(0, 0, 0), own.GetData(1, 0, 0), own.GetData(0, 0, 1), own.GetData(1, 0, 1) });
        }

        [Fact]
        public void AutoshadeDarkensVoxelsBehindOthersOnACopy()
        {
            var grey = new Color32(100, 100, 100, 255);
            int g = HelperFunctions.ColorToInt(ref grey), flag = 0x1000000;
            var data = new ArrayVoxelData(3, 4, 3);
            // Every voxel is grey 100, and layer y=1 also carries the extra bit 0x1000000.
            data.bounds.ForEach((x, y, z) => data.SetData(x, y, z, g | (y == 1 ? flag : 0)));
            var asset = TestWorld.Asset("shade", data);
            // A part named Shade whose centerOffset points along +z sets the shading direction.
            var shade = new VoxelAssetPart { name = "Shade", bounds = new IntRect(0), centerOffset = new Vector3(0, 0, 1) };
            asset.parts = new[] { shade };

            // Along +z: the first voxel keeps its colour, the next is at 80%, the third at 64%.
            VoxelData z = asset.ToVoxelData(0, TileMirror.None, true);
            // Red reads only the red channel, which starts at 100 in every voxel, so each value
            // shows the shading alone.
            Assert.Equal(new[] { 100, 80, 64 }, new[] { Red(z, 1, 1, 0), Red(z, 1, 1, 1), Red(z, 1, 1, 2) });
            Assert.Equal(100, Red(z, 0, 1, 2));  // edges are left alone
            // The flag bit on layer 1 survives shading.
            Assert.Equal(flag, z.GetData(1, 1, 1) & flag);

            // From the top down at 95% a voxel, keeping flag bits too.
            shade.centerOffset = new Vector3(0, -1, 0);
            VoxelData y = asset.ToVoxelData(0, TileMirror.None, true);
            // 95% of 95 is 90.25, which comes out as 90.
            Assert.Equal(new[] { 100, 95, 90 }, new[] { Red(y, 1, 3, 1), Red(y, 1, 2, 1), Red(y, 1, 1, 1) });
            Assert.Equal(flag, y.GetData(1, 1, 1) & flag);

            // The unshaded rebuild still reads 100 where the shaded copy read 64, so shading
            // leaves the asset's own data unchanged.
            Assert.Equal(100, Red(asset.ToVoxelData(), 1, 1, 2));
        }

        static int Red(VoxelData data, int x, int y, int z) { return HelperFunctions.IntToColor(data.GetData(x, y, z)).r; }

        /// <summary>
        /// Scale 2 doubles the 4 cells on each side to 8, and 0.5 halves them to 2.
        /// </summary>
        [Theory]
        [InlineData(2f)]
        [InlineData(0.5f)]
        public void ResolutionScaleResamplesTheGrid(float scale)
        {
            var asset = Asset(4, 4, 4, 0, 0, 0, A, 2, 2, 2, B);
            try
            {
                EngineSettings.voxelResolutionScale = scale;
                VoxelData data = asset.ToVoxelData();
                // For scale 2: n=8, b=4 and last=1, so A is expected at (1,1,1) and B at (5,5,5).
                // For 0.5: n=2, b=1 and last=0, so A is at the origin and B at (1,1,1).
                int n = (int)(4 * scale), b = (int)(2 * scale), last = scale > 1 ? 1 : 0;
                Assert.Equal(new[] { n, n, n }, new[] { data.Dx, data.Dy, data.Dz });
                Assert.Equal(A, data.GetData(last, last, last));
                Assert.Equal(B, data.GetData(b + last, b + last, b + last));
                // (n-1, 0, 0) holds neither marked voxel and stays empty.
                Assert.Equal(0, data.GetData(n - 1, 0, 0));
            }
            finally
            {
                // voxelResolutionScale is a static setting, so it is reset even on failure, before
                // the tests that follow.
                EngineSettings.voxelResolutionScale = 1f;
            }
        }
    }
}
