/*
 * Tests FracturedModelManager.Fracturize on one rock tile. Voxels a shape hits become debris
 * GameObjects whose Rigidbody mass counts their voxels at 0.15 each, and pieces no longer joined
 * to the ground fall as debris. Tiles without a registered fracturer are left alone, and the pool
 * size, collider choice and disabling are checked. Every test calls ResourceUpdater.Stop in a
 * finally block, and the one that changes the static Enabled flag sets it back there.
 */
using System;
using System.Linq;
using TileEngine.TileMap;
using UnityEngine;
using VoxelEngine.Models;
using VoxelEngine.VoxelDataStructures;
using Xunit;

namespace Tests
{
    public class FractureTests
    {
        /// <summary>A tile of the asset (a solid 24x48x24 block by default) at (0, layer, 0) whose one fracture part, the whole block, names the fracturer.</summary>
        static Tile RockTile(string fracturer, int layer, out Map map, VoxelAsset asset = null)
        {
            asset = asset ?? TestWorld.Block("rock", 24, 48, 24, new Color32(90, 90, 90, 255));
            // A null fracturer leaves fractureParts as the asset had them.
            if (fracturer != null)
                asset.fractureParts = new[] { new VoxelAssetFracture { fracturer = fracturer, bounds = new IntRect(0, 0, 0, 23, 47, 23) } };
            // The map is one column just tall enough to hold the tile at the given layer.
            map = new Map(1, layer + 1, 1);
            return map[0, layer, 0].AddTile(TestWorld.Manager(asset).GetResource("rock"));
        }

        static int Solid(Tile tile, Func<int, int, int, bool> where)
        {
            int n = 0;
            tile.resource.voxelData.bounds.ForEach((x, y, z) => { if (where(x, y, z) && tile.resource.voxelData.GetData(x, y, z) != 0) n++; });
            return n;
        }

        static float Voxels(GameObject go, float massPerVolume)
        {
            // Turns a piece's mass back into a voxel count and checks it is whole to two decimals;
            // for example, a mass of 3 at 0.15 per voxel gives 20.
            float n = go.GetComponent<Rigidbody>().mass / massPerVolume;
            Assert.Equal(Math.Round(n), n, 2);
            return (float)Math.Round(n);
        }

        [Theory]
        [InlineData(FractureSize.Normal, false, 45)]
        [InlineData(FractureSize.Smaller, false, 0)]
        [InlineData(FractureSize.Larger, false, 16)]
        [InlineData(FractureSize.Normal, true, 45)]
        [InlineData(FractureSize.Smaller, true, 0)]
        [InlineData(FractureSize.Larger, true, 16)]
        public void FracturizeTurnsTheHitVoxelsIntoDebris(FractureSize size, bool changeShapeToFractures, int maxCells)
        {
            try
            {
                // Registered as "Stoneder"; its smaller link is Stoned (686 cells), its larger Stonedest (16).
                Map map;
                Tile tile = RockTile("stoneder", 0, out map);
                var shape = new SphereShape(new Vector3(0.5f, 1.75f, 0.5f), 0.5f);
                Vector3 p = Vector3.zero;
                // A voxel is hit when its world position, from tile.VoxelToWorld, lies in the
                // sphere; p is reused for each voxel.
                Func<int, int, int, bool> hit = (x, y, z) => { tile.VoxelToWorld(x, y, z, ref p); return shape.HitTest(ref p); };
                int hitVoxels = Solid(tile, hit);

                GameObject[] debris = new FracturedModelManager(map, null).Fracturize(shape, size, changeShapeToFractures);

                // maxCells 0 marks the Smaller size, which must give many pieces, 46 to 500;
                // otherwise the count runs from 1 up to maxCells.
                if (maxCells > 0)
                    Assert.InRange(debris.Length, 1, maxCells);
                else
                    Assert.InRange(debris.Length, 46, 500);
                // Each piece is a different GameObject.
                Assert.Equal(debris.Length, debris.Distinct().Count());
                float voxels = 0;
                foreach (var go in debris)
                {
                    Assert.True(go.activeSelf);
                    Assert.True(go.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0);
                    Assert.Equal(0.5f, go.GetComponent<Rigidbody>().drag);
                    // A piece holds at least two voxels and at most the hit voxels, or the whole
                    // block when whole fracture cells break off.
                    Assert.InRange(Voxels(go, 0.15f), 2, changeShapeToFractures ? 24 * 48 * 24 : hitVoxels);
                    voxels += Voxels(go, 0.15f);
                }
                // Voxel (12, 41, 12) must be emptied in both modes.
                Assert.Equal(0, tile.resource.voxelData.GetData(12, 41, 12));
                if (!changeShapeToFractures)
                {
                    // The debris holds the hit voxels, less cells left with one voxel; the rest of the tile stays.
                    Assert.InRange(voxels, hitVoxels * 0.9f, hitVoxels);
                    Assert.Equal(0, Solid(tile, hit));
                    Assert.Equal(24 * 48 * 24 - hitVoxels, Solid(tile, (x, y, z) => true));
                }
                else // Whole cells break off, each weighing all its voxels; a few bits left off the ground fall apart.
                    Assert.Equal(24 * 48 * 24 - Solid(tile, (x, y, z) => true), voxels, 200f);
            }
            finally
            {
                ResourceUpdater.Stop();
            }
        }

        [Fact]
        public void PiecesLeftOffTheGroundFallAsDebris()
        {
            try
            {
                Map map;
                Tile tile = RockTile("Stoned", 1, out map);
                // Cuts voxel layers 12 to 23 across the whole tile, so layers 24 to 47 float.
                var slab = new CubeShape(new Bounds(new Vector3(0.5f, 2.25f, 0.5f), new Vector3(1.2f, 0.5f, 1.2f)));

                GameObject[] debris = new FracturedModelManager(map, null).Fracturize(slab);

                Assert.NotEmpty(debris);
                // Pieces live under the FractureModels object; the floating top is the active one
                // outside the returned debris whose mass, 1382.4, is 9216 voxels at 0.15 each.
                Transform pool = GameObject.Find("FractureModels").transform;
                GameObject top = Enumerable.Range(0, pool.childCount).Select(i => pool.GetChild(i).gameObject)
                    .Single(go => go.activeSelf && !debris.Contains(go) && Math.Abs(go.GetComponent<Rigidbody>().mass - 1382.4f) < 0.01f);
                Assert.True(top.GetComponent<MeshFilter>().sharedMesh.vertexCount > 0);
                // The tile keeps 6912 voxels, 24 by 12 by 24.
                Assert.Equal(24 * 12 * 24, Solid(tile, (x, y, z) => true));
                Assert.NotEqual(0, tile.resource.voxelData.GetData(12, 11, 12));
            }
            finally
            {
                ResourceUpdater.Stop();
            }
        }

        [Fact]
        public void PiecesJoinedFaceToFaceToTheGroundStay()
        {
            try
            {
                // A wall at x 0; a bar at z 2 fixes board b (x 4) to it, and a cover at y 2 joins
                // board a (x 2) to b. Board a's group is found before b's, b's joins the wall first.
                var data = new ArrayVoxelData(24, 48, 24);
                data.bounds.ForEach((x, y, z) => { if (x == 0 && z < 3) data.SetData(x, y, z, 1); });
                // Each group of three numbers is one x, y, z voxel set solid, ten in all beside
                // the wall.
                foreach (var v in new[] { 2, 1, 0, 4, 1, 0, 4, 1, 1, 1, 1, 2, 2, 1, 2, 3, 1, 2, 4, 1, 2, 2, 2, 0, 3, 2, 0, 4, 2, 0 }.Chunk(3))
                    data.SetData(v[0], v[1], v[2], 1);
                Map map;
                Tile tile = RockTile("Stoned", 0, out map, TestWorld.Asset("rock", data));

                // Chips voxels 28 to 33 off the wall's face at z 0.
                new FracturedModelManager(map, null).Fracturize(new CubeShape(new Bounds(new Vector3(0.04f, 1.3f, 0.02f), new Vector3(0.06f, 0.25f, 0.04f))));

                // The wall had 3 columns of 48 voxels and loses the 6 chipped; all ten joined
                // voxels stay, none falling as debris.
                Assert.Equal(3 * 48 - 6, Solid(tile, (x, y, z) => x == 0));
                Assert.Equal(10, Solid(tile, (x, y, z) => x > 0));
            }
            finally
            {
                ResourceUpdater.Stop();
            }
        }

        [Fact]
        public void TilesWithoutARegisteredFracturerStayWhole()
        {
            try
            {
                var shape = new SphereShape(new Vector3(0.5f, 1.75f, 0.5f), 0.5f);
                foreach (string fracturer in new[] { null, "Granite" })
                {
                    Map map;
                    Tile tile = RockTile(fracturer, 0, out map);
                    // A tile with no fracture parts, or naming a fracturer that is not registered,
                    // gives no debris and keeps its shared resource object.
                    Assert.Empty(new FracturedModelManager(map, null).Fracturize(shape));
                    Assert.Same(tile.sharedResource, tile.resource);
                }
            }
            finally
            {
                ResourceUpdater.Stop();
            }
        }

        [Fact]
        public void PoolSizeCollidersAndDisable()
        {
            var shape = new SphereShape(new Vector3(0.5f, 1.75f, 0.5f), 0.5f);
            try
            {
                Map map;
                Tile tile = RockTile("Stoned", 0, out map);
                // The third argument sets the pool to four objects.
                var manager = new FracturedModelManager(map, null, 4);

                // Round robin: more pieces than the pool reuse its four objects.
                GameObject[] debris = manager.Fracturize(new SphereShape(new Vector3(0.5f, 1.6f, 0.5f), 0.2f));
                GameObject[] pool = debris.Distinct().ToArray();
                Assert.True(debris.Length > 4);
                Assert.Equal(4, pool.Length);
                Assert.True(pool[0].GetComponent<MeshCollider>().enabled);

                // Lowering the limit deactivates the pool objects beyond it.
                manager.SetMaxModels(2);
                Assert.Equal(new[] { true, true, false, false }, pool.Select(go => go.activeSelf));
                // A limit of zero also clears the static Enabled flag, which all managers share.
                manager.SetMaxModels(0);
                Assert.False(FracturedModelManager.Enabled);
                // With no pooled objects left, making debris throws.
                Assert.ThrowsAny<System.Exception>(() => manager.Fracturize(shape));

                // Raising the limit sets Enabled again, and the next fracture uses three new
                // objects, none of the old four.
                manager.SetMaxModels(3);
                Assert.True(FracturedModelManager.Enabled);
                debris = manager.Fracturize(shape);
                Assert.Equal(3, debris.Distinct().Count());
                Assert.DoesNotContain(debris, pool.Contains);

                // Switching colliders deactivates the current debris; later pieces use an enabled
                // BoxCollider and a disabled MeshCollider.
                manager.SetUseMeshColliders(false);
                Assert.All(debris, go => Assert.False(go.activeSelf));
                debris = manager.Fracturize(new SphereShape(new Vector3(0.5f, 0.5f, 0.5f), 0.3f));
                Assert.All(debris, go =>
                {
                    Assert.True(go.GetComponent<BoxCollider>().enabled);
                    Assert.False(go.GetComponent<MeshCollider>().enabled);
                });

                // Disable clears Enabled and deactivates the pieces handed out.
                manager.Disable();
                Assert.False(FracturedModelManager.Enabled);
                Assert.All(debris, go => Assert.False(go.activeSelf));
            }
            finally
            {
                // Enabled is static, so it is restored here for the other tests.
                FracturedModelManager.Enabled = true;
                ResourceUpdater.Stop();
            }
        }
    }
}
