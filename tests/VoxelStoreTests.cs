/*
 * Tests for run-length columns and the voxel stores. Each test builds a small grid or run array,
 * writes cells and reads them back. The cases check region and hit-test clipping, run splitting
 * and merging, dense decoding, bounds, segment routing, and how a removal overlay treats flagged
 * voxels.
 */
using System;
using TileEngine.TileMap;
using UnityEngine;
using VoxelEngine.Compression;
using VoxelEngine.VoxelDataStructures;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Run-length columns and the voxel stores.
    /// </summary>
    public class VoxelStoreTests
    {
        [Fact]
        public void RLEVoxelDataKeepsTheRegionCellsTheHitTestAccepts()
        {
            var source = new ArrayVoxelData(4, 6, 4);
            // Each column x is filled from y 0 up to 1+x with value 10+y, so column 3 holds 10 to
            // 14.
            source.bounds.ForEach((x, y, z) => { if (y < 2 + x) source.SetData(x, y, z, 10 + y); });
            source.UpdateBounds(true);
            // The region spans x 1 to 3, y 1 to 5 and z 0 to 3, and the hit test refuses every
            // cell with z equal to 2.
            var rle = RLEVoxelData.Create(source, new IntRect(1, 1, 0, 3, 5, 3), (x, y, z) => z != 2);

            Assert.Equal(11, rle.GetData(1, 1, 0));
            Assert.Equal(14, rle.GetData(3, 4, 3));
            Assert.Equal(0, rle.GetData(3, 5, 3));
            Assert.Equal(0, rle.GetData(2, 2, 2));  // refused by the hit test
            Assert.Equal(0, rle.GetData(0, 1, 0));  // outside the region
            Assert.Equal(3, rle.GetHeight(3, 0));   // top solid y, counted from region.y1

            // (2,1,2) sat in a column the hit test left empty, so this write must create it
            // without filling y 2 above.
            rle.SetData(2, 1, 2, 7);
            rle.SetData(2, 5, 0, 8);
            Assert.Equal(7, rle.GetData(2, 1, 2));
            Assert.Equal(0, rle.GetData(2, 2, 2));
            Assert.Equal(8, rle.GetData(2, 5, 0));
            Assert.Equal(13, rle.GetData(2, 3, 0));
        }

        [Fact]
        public void GetValueWalksTheRuns()
        {
            // Runs are count and value pairs: three cells of 5, then two of 7, and anything after
            // five cells reads 0.
            int[] runs = { 3, 5, 2, 7 };
            Assert.Equal(new[] { 5, 5, 5, 7, 7, 0 }, Array.ConvertAll(new[] { 0, 1, 2, 3, 4, 5 }, p => RLE.GetValue(runs, p)));
            Assert.Equal(0, RLE.GetValue(null, 0));
        }

        [Theory]
        [InlineData(new[] { 3, 5, 2, 7 }, 1, 9, new[] { 1, 5, 1, 9, 1, 5, 2, 7 })]  // split inside a run
        [InlineData(new[] { 3, 5, 2, 7 }, 0, 9, new[] { 1, 9, 2, 5, 2, 7 })]        // first cell of a run
        [InlineData(new[] { 3, 5, 2, 7 }, 2, 7, new[] { 2, 5, 3, 7 })]              // joins the next run
        [InlineData(new[] { 3, 5, 2, 7 }, 3, 5, new[] { 4, 5, 1, 7 })]              // joins the previous run
        [InlineData(new[] { 3, 5, 1, 9 }, 3, 4, new[] { 3, 5, 1, 4 })]              // a one-cell run is rewritten
        [InlineData(new[] { 3, 5, 2, 7 }, 4, 7, new[] { 3, 5, 2, 7 })]              // same value
        [InlineData(new[] { 3, 5 }, 5, 6, new[] { 3, 5, 2, 0, 1, 6 })]              // past the end
        [InlineData(new[] { 3, 5 }, 5, 0, new[] { 3, 5 })]                          // zero past the end
        public void SetValueSplitsAndMergesRuns(int[] runs, int position, int value, int[] expected)
        {
            // The array goes by ref because a split or a gap can change its length and replace it.
            RLE.SetValue(ref runs, position, value);
            Assert.Equal(expected, runs);
            Assert.Equal(value, RLE.GetValue(runs, position));
        }

        [Fact]
        public void SetValueMatchesAPlainColumn()
        {
            // The fixed seed keeps the sequence repeatable, and values 0 to 2 make zero writes and
            // merges frequent; runs starts as null.
            var random = new System.Random(7);
            int[] runs = null;
            int[] plain = new int[40];
            for (int i = 0; i < 400; i++)
            {
                int p = random.Next(40), v = random.Next(3);
                plain[p] = v;
                RLE.SetValue(ref runs, p, v);
            }
            for (int p = 0; p < 40; p++)
                Assert.Equal(plain[p], RLE.GetValue(runs, p));
        }

        [Fact]
        public void EncodeVoxelsStacksEachColumnFromTheFirstLayer()
        {
            // dx 2, dy 1, dz 3: column 0 holds 4 then 5, 5; column 1 is empty.
            var dense = RLE.EncodeVoxels(new[] { new[] { 1, 4, 2, 5 }, null }, 2, 1, 3);
            // The output lists both columns at level 0, then at level 1, then at level 2, and the
            // empty column gives zeros.
            Assert.Equal(new[] { 4, 0, 5, 0, 5, 0 }, dense);
        }

        [Fact]
        public void ArrayVoxelDataPadsTheGridAndBoundsShrinkToContent()
        {
            var data = new ArrayVoxelData(3, 4, 3);
            data.SetData(1, 2, 1, 5);
            data.SetData(2, 0, 0, 6 | 0x2000000);
            data.SetData(-1, 0, 0, 9);
            data.SetData(3, 3, 2, 9);
            data.SetData(1, 0, 1, 4);
            Assert.Equal(5, data.GetData(1, 2, 1));
            Assert.Equal(6 | 0x2000000, data.GetData(2, 0, 0));
            // Column (1,1) holds y 0 and y 2, so its top solid y is 2.
            Assert.Equal(2, data.GetHeight(1, 1));
            Assert.Equal(0, data.GetData(0, 0, 0));
            Assert.Equal(0, data.GetData(2, 3, 2));

            data.UpdateBounds(true);
            // y2 reaches one above the top voxel; flagged voxels are not destructable.
            Assert.Equal(new[] { 1, 0, 0, 2, 3, 1 }, Rect(data.bounds));
            // Leaving out the flagged voxel at (2,0,0) narrows x and z to the single column at 1.
            Assert.Equal(new[] { 1, 0, 1, 1, 3, 1 }, Rect(data.destructableBounds));

            data.Clear();
            Assert.Equal(0, data.GetData(1, 2, 1));
            Assert.Equal(0, data.GetHeight(1, 1));
        }

        /// <summary>
        /// Flattens a rect so one assert can compare all six bounds.
        /// </summary>
        static int[] Rect(IntRect r) { return new[] { r.x1, r.y1, r.z1, r.x2, r.y2, r.z2 }; }

        [Fact]
        public void OldArrayKeepsEachCellApartAndIgnoresCellsOutside()
        {
            var data = new ArrayVoxelData_Old(2, 3, 4);
            data.SetData(1, 0, 0, 1);
            data.SetData(0, 1, 0, 2);
            data.SetData(0, 0, 1, 3);
            data.SetData(1, 2, 3, 4);
            data.SetData(2, 0, 0, 9);
            data.SetData(0, -1, 0, 9);
            Assert.Equal(new[] { 1, 2, 3, 4, 0, 0 }, new[] { data.GetData(1, 0, 0), data.GetData(0, 1, 0), data.GetData(0, 0, 1), data.GetData(1, 2, 3), data.GetData(0, 0, 0), data.GetData(2, 0, 0) });
            // Only (1,2,3) is set in this column, so the height is its y.
            Assert.Equal(2, data.GetHeight(1, 3));
            data.Clear();
            Assert.Equal(0, data.GetData(1, 2, 3));
        }

        [Fact]
        public void SegmentedVoxelDataSendsCellsToTheirSegment()
        {
            // Segments are 32 cells wide, so (69,39) lands in segment (2,1) at local (5,7) and z
            // is not split.
            var data = new SegmentedVoxelData(70, 40, 3, 32, (x, y, z) => new ArrayVoxelData_Old(x, y, z));
            data.SetData(69, 39, 2, 5);
            data.SetData(31, 0, 0, 6);
            Assert.Equal(5, data.GetData(69, 39, 2));
            Assert.Equal(5, data.GetSegment(2, 1).GetData(5, 7, 2));
            Assert.Equal(6, data.GetSegment(0, 0).GetData(31, 0, 0));
            Assert.Equal(0, data.GetSegment(1, 0).GetData(0, 0, 0));
        }

        [Fact]
        public void ModifiedVoxelDataHidesRemovedVoxelsButNotFlaggedOnes()
        {
            var block = new ArrayVoxelData(4, 4, 4);
            // Voxels with x equal to 3 carry the 0x2000000 flag, which marks them as not
            // destructable.
            block.bounds.ForEach((x, y, z) => block.SetData(x, y, z, x == 3 ? 7 | 0x2000000 : 7));
            var res = TestWorld.Manager(TestWorld.Asset("store", block)).GetResource("store");
            Tile tile = TestWorld.Floor(1, 1, 1, res)[0, 0, 0][0];
            // The radius reaches the direct neighbours of (2,1,1), but not (0,1,1) two cells away,
            // as the asserts show.
            var sphere = new SphereShape(tile.VoxelToWorld(2, 1, 1), 1.2f / 4);  // a Remove

            tile.AddModification(sphere, false);

            // After the change the resource holds a ModifiedVoxelData that wraps the unchanged
            // base data.
            var data = Assert.IsType<ModifiedVoxelData>(tile.resource.voxelData);
            Assert.True(data.needsRebuild);
            Assert.Same(res.voxelData, data.baseData);
            Assert.Equal(0, data.GetData(2, 1, 1));
            Assert.Equal(0, data.GetData(1, 1, 1));
            Assert.Equal(7 | 0x2000000, data.GetData(3, 1, 1));
            Assert.Equal(7, data.GetData(0, 1, 1));
            Assert.Equal(7, res.voxelData.GetData(2, 1, 1));
            // The overlay can only be read; writes through it throw.
            Assert.Throws<NotSupportedException>(() => data.SetData(0, 0, 0, 1));
        }
    }
}
