/*
 * Runs MapController.Start and Update against hand-built voxel and template managers for both
 * generators, then checks map size, ground coverage, where the core template lands and that every
 * chunk was drawn. The other tests cover VoxelResourceManager lookups: names in any case, loading
 * on demand through UnityEngine.Resources, turned and mirrored variants that are built once and
 * reused, and one logged error for a missing name. TemplateResourceManager.CopyToMap is checked
 * for how it turns a template with its tile facings and offsets, and for logging unknown templates
 * and tiles. Errors are read by redirecting Console.Error.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Assets.Scripts.TileEngine;
using TileEngine;
using UnityEngine;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The start (MapController on both generators) and the two resource managers it builds from.
    /// </summary>
    public class StartTests
    {
        /// <summary>
        /// Each name becomes a plain 4x2x4 green block in the voxel manager that the start test
        /// uses.
        /// </summary>
        static readonly string[] VoxelNames =
        {
            "GrassVoxel", "TreeStack1", "SmallGreens1", "SmallGreens2", "SmallGreens3", "SlopeTile", "LargeFoliage", "MapCore",
            "ground", "water", "decorations_1", "decorations_2", "decorations_3", "bricks_furnace_1", "bricks_chimney_1", "bricks_furnace_top_1",
        };

        /// <summary>
        /// The indoor case expects a 150 by 150 map two layers high and the outdoor case 100 by 100
        /// three layers high, each with its own template name as the core.
        /// </summary>
        [Theory]
        [InlineData(false, 150, 2, "RenerPraxisMainRoom")]
        [InlineData(true, 100, 3, "dungeon_ufo_1")]
        public void StartBuildsTheRandomMapAndUpdateDrawsEveryChunk(bool outdoor, int size, int layers, string core)
        {
            var voxels = TestWorld.Manager(VoxelNames.Select(n => TestWorld.Block(n, 4, 2, 4, new Color32(0, 200, 0, 255))).ToArray());
            // The core template is 7 cells wide and marks its tiles with group 1; the others are 5 wide.
            var templates = Templates(voxels, new[] { "RenerPraxisMainRoom", "river_g", "dungeon_ufo_1", "cave" }
                .Select(n => new TemplateResource { name = n, asset = n == core ? Template(7, 1, 7, (x, y, z) => Tile("MapCore", group: 1)) : Template(5, 1, 5, (x, y, z) => Tile("water")) })
                .ToArray());
            new GameObject("Main Camera").AddComponent<Camera>();
            var controller = new GameObject("map").AddComponent<MapController>();
            controller.voxelResourceManager = voxels;
            controller.templateResourceManager = templates;
            controller.material = new Material();
            controller.outdoor = outdoor;
            try
            {
                // Start builds the map; Update then draws the chunks, which the last two
                // assertions check.
                controller.Start();
                controller.Update();
                var map = controller.Map;
                Assert.Equal(new[] { size, layers, size }, new[] { map.Dx, map.Dy, map.Dz });
                // Every cell on layer 0 holds at least one tile.
                for (int x = 0; x < size; x++)
                    for (int z = 0; z < size; z++)
                        Assert.NotEqual(0, map[x, 0, z].TileCount);
                // The outdoor river's last segment reaches the far edge.
                Assert.Equal(outdoor, map[size - 1, 0, size / 2][0].resource.name == "water");
                // Both generators stamp the core template at UfoCoreLocation less 4 cells on x and z, first.
                var o = map.UfoCoreLocation.mapposition;
                // With o from UfoCoreLocation, the 7x7 core covers x from o.x-4 to o.x+2 and z
                // from o.z-4 to o.z+2.
                for (int x = 0; x < 7; x++)
                    for (int z = 0; z < 7; z++)
                        Assert.Equal(1, map[o.x - 4 + x, 0, o.z - 4 + z][0].groupId);
                // Exactly 49 tiles on the whole map carry group 1, so the core template is stamped
                // only once; every other template here uses group 0.
                Assert.Equal(7 * 7, map.Enumerate.Sum(c => Enumerable.Range(0, c.TileCount).Count(i => c[i].groupId == 1)));
                // After Update no chunk is left dirty, and each chunk starting on layer 0 has a
                // mesh with vertices.
                Assert.All(map.Chunks.Enumerate, c => Assert.False(c.dirty));
                Assert.All(map.Chunks.Enumerate.Where(c => c.y1 == 0), c => Assert.True(c.Mesh.vertexCount > 0));
            }
            finally
            {
                // Tearing both components down in finally runs even when an assertion fails.
                controller.OnDestroy();
                voxels.OnDestroy();
            }
        }

        [Fact]
        public void VoxelResourcesLoadByNameInAnyCaseAndBuildTurnedVariants()
        {
            // start_crate is only in UnityEngine.Resources and not in the manager's list, so it
            // has to be loaded on demand.
            UnityEngine.Resources.Add("start_crate", TestWorld.Block("start_crate", 8, 4, 4, new Color32(200, 0, 0, 255)));
            var manager = TestWorld.Manager(TestWorld.Block("Stone", 8, 4, 8, new Color32(90, 90, 90, 255)));
            // Lookup ignores case: STONE finds the listed Stone entry.
            Assert.Same(manager.Resources[0], manager.GetResource("STONE"));

            var crate = manager.GetResource("Start_Crate");
            Assert.Same(crate, manager.GetResource("START_CRATE"));
            // Loaded as 8 wide, 4 high and 4 deep, with a built mesh, and marked as blocking and
            // hiding every part.
            Assert.Equal(new[] { 8, 4, 4 }, Size(crate.voxelData));
            Assert.True(crate.mesh.vertexCount > 0);
            Assert.Equal(TilePart.All, crate.blocks);
            Assert.Equal(TilePart.All, crate.hides);

            // Asking for East turns the crate a quarter, swapping x and z to 4x4x8; the variant is
            // cached per name and facing regardless of case and has a mesh of its own.
            var east = manager.GetResource("start_crate", TileFacing.East);
            Assert.Same(east, manager.GetResource("Start_Crate", TileFacing.East));
            Assert.Equal(new[] { 4, 4, 8 }, Size(east.voxelData));
            Assert.NotSame(crate.mesh, east.mesh);
            Assert.True(east.mesh.vertexCount > 0);

            // A mirrored request makes a separate cached resource even at the resource's own
            // facing, North.
            var flipped = manager.GetResource("start_crate", TileFacing.North, TileMirror.FlipX);
            Assert.NotSame(crate, flipped);
            Assert.Same(flipped, manager.GetResource("start_crate", TileFacing.North, TileMirror.FlipX));
            Assert.True(flipped.mesh.vertexCount > 0);

            // With AutoLoad, an asset also listed in the inspector keeps that entry, and a name loaded
            // on demand takes the resource facing it is first asked with.
            var stone = TestWorld.Block("Start_Stone", 8, 4, 8, new Color32(90, 90, 90, 255));
            // The asset sits under Sprites/VoxelAssets as well as in the list; with AutoLoad the
            // list entry is still returned.
            UnityEngine.Resources.Add("Sprites/VoxelAssets/start_stone", stone);
            var auto = TestWorld.Manager(stone);
            auto.AutoLoad = true;
            Assert.Same(auto.Resources[0], auto.GetResource("start_stone"));
            // Asked for East on its first load, the resource itself faces East, so no turn is
            // needed and the grid stays 8x4x4 instead of 4x4x8.
            var turned = auto.GetResource("start_crate", TileFacing.East, TileMirror.None, true, TileFacing.East);
            Assert.Equal(TileFacing.East, turned.facing);
            Assert.Equal(new[] { 8, 4, 4 }, Size(turned.voxelData));
        }

        [Fact]
        public void AMissingVoxelResourceIsLoggedOnceAndGivesNull()
        {
            var manager = TestWorld.Manager();
            var errors = CaptureErrors(() =>
            {
                Assert.Null(manager.GetResource("start_nothing"));
                Assert.Null(manager.GetResource("Start_Nothing", TileFacing.East));
            });
            // Two lookups that differ in case and facing produce the name only once in the
            // captured output.
            Assert.Single(Regex.Matches(errors, "start_nothing"));
        }

        /// <summary>
        /// Each row gives a turn count, where a and b land relative to (2,0,1), their expected
        /// facings and a's in-cell offset. a's offset (0.3, 0.4) reads (0.2, 0.1) unturned, and
        /// each quarter turn maps (u, v) to (v, -u): (0.1, -0.2), then (-0.2, -0.1), then (-0.1,
        /// 0.2).
        /// </summary>
        [Theory]
        [InlineData(0, 0, 0, 1, 0, TileFacing.East, TileFacing.North, 0.2f, 0.1f)]
        [InlineData(1, 0, 2, 0, 1, TileFacing.South, TileFacing.East, 0.1f, -0.2f)]
        [InlineData(2, 2, 1, 1, 1, TileFacing.West, TileFacing.South, -0.2f, -0.1f)]
        [InlineData(3, 1, 0, 1, 1, TileFacing.North, TileFacing.West, -0.1f, 0.2f)]
        public void CopyToMapStampsTheTemplateTurnedWithItsFacings(int rotate, int ax, int az, int bx, int bz, TileFacing aFacing, TileFacing bFacing, float ox, float oz)
        {
            // A 3x1x2 template: "a" facing east at cell (0,0,0), "b" taking its resource's facing at (1,0,0).
            // Odd turns cover 2x3 cells; the in-cell offset from the centre turns with them.
            var voxels = TestWorld.Manager(TestWorld.Block("a", 8, 4, 4, new Color32(200, 0, 0, 255)), TestWorld.Block("b", 8, 4, 4, new Color32(0, 0, 200, 255)));
            // Only the z=0 row holds tiles: a has facing East and group 7, while b has no facing
            // of its own.
            var asset = Template(3, 1, 2, (x, y, z) => z == 0 && x == 0 ? Tile("a", TileFacing.East, 7) : z == 0 && x == 1 ? Tile("b") : null);
            // cells[0] is template cell (0,0,0), so this sets a's offset.
            asset.cells[0].tiles[0].offset = new Vector3(0.3f, 0.5f, 0.4f);
            var templates = Templates(voxels, new TemplateResource { name = "hall", asset = asset });
            // A 6 by 5 map leaves room for either the 3x2 or the 2x3 footprint placed at (2,0,1).
            var map = new TileEngine.TileMap.Map(6, 1, 5);

            // Hall differs in case from the registered name hall, so template lookup ignores case
            // too.
            templates.CopyToMap(map, "Hall", rotate, new Vector3(2, 0, 1));

            // Exactly the two tiles are placed; the empty template cells add nothing.
            Assert.Equal(2, map.Enumerate.Sum(c => c.TileCount));
            var a = map[2 + ax, 0, 1 + az][0];
            // a's resource is the same cached variant that a direct lookup with the turned facing
            // returns.
            Assert.Same(voxels.GetResource("a", aFacing), a.resource);
            Assert.Equal(7, a.groupId);
            Assert.Equal(ox, a.tileOffset.x, 4);
            Assert.Equal(oz, a.tileOffset.z, 4);
            // "b" gets a variant turned like the resource asked for with that facing.
            Assert.Equal((int)bFacing % 4, (map[2 + bx, 0, 1 + bz][0].resource.rotation + 4) % 4);
        }

        [Fact]
        public void UnknownTemplatesAndTilesAreLoggedAndPlaceNothing()
        {
            var voxels = TestWorld.Manager();
            var ghost = Template(1, 1, 1, (x, y, z) => Tile("start_ghost"));
            // ghost's template names a voxel tile no manager knows, and empty has no asset at all.
            var templates = Templates(voxels, new TemplateResource { name = "ghost" , asset = ghost }, new TemplateResource { name = "empty" });
            var map = new TileEngine.TileMap.Map(2, 1, 2);
            var errors = CaptureErrors(() =>
            {
                // Template lookup ignores case; an unknown name and an entry without an asset both
                // give null.
                Assert.Same(ghost, templates.GetResource("GHOST"));
                Assert.Null(templates.GetResource("nowhere"));
                Assert.Null(templates.GetResource("empty"));
                templates.CopyToMap(map, "nowhere", 0, Vector3.zero);
                templates.CopyToMap(map, "ghost", 0, Vector3.zero);
            });
            // Each failure is logged with its name, and neither copy places a tile.
            Assert.Contains("Template not found: nowhere", errors);
            Assert.Contains("Missing template resource: empty", errors);
            Assert.Contains("Missing resource: start_ghost", errors);
            Assert.Equal(0, map.Enumerate.Sum(c => c.TileCount));
        }

        static int[] Size(VoxelEngine.VoxelData data)
        {
            return new[] { data.Dx, data.Dy, data.Dz };
        }

        /// <summary>
        /// Swaps Console.Error for a StringWriter while the action runs and restores the old writer
        /// in finally even if the action throws, then returns everything written.
        /// </summary>
        static string CaptureErrors(Action action)
        {
            var old = Console.Error;
            var errors = new StringWriter();
            Console.SetError(errors);
            try { action(); }
            finally { Console.SetError(old); }
            return errors.ToString();
        }

        static TemplateResourceManager Templates(VoxelResourceManager voxels, params TemplateResource[] resources)
        {
            // A new template manager on its own GameObject, wired to the given voxel manager and
            // holding the given entries.
            var templates = new GameObject("templates").AddComponent<TemplateResourceManager>();
            templates.voxelResourceManager = voxels;
            templates.Resources.AddRange(resources);
            return templates;
        }

        /// <summary>A dx*dy*dz template whose cell x,y,z holds the tile given for it, if any.</summary>
        static TemplateAsset Template(int dx, int dy, int dz, Func<int, int, int, TemplateTile> tile)
        {
            var asset = ScriptableObject.CreateInstance<TemplateAsset>();
            asset.dx = dx;
            asset.dy = dy;
            asset.dz = dz;
            asset.cells = new TemplateCell[dx * dy * dz];
            for (int i = 0; i < asset.cells.Length; i++)
            {
                // Cells are laid out with x varying fastest, then y, then z: with dx=3 and dy=1,
                // index 4 is (1,0,1).
                var t = tile(i % dx, i / dx % dy, i / (dx * dy));
                asset.cells[i] = new TemplateCell { tiles = t == null ? new TemplateTile[0] : new[] { t } };
            }
            return asset;
        }

        static TemplateTile Tile(string name, TileFacing facing = TileFacing.None, int group = 0)
        {
            // Tiles default to the cell-centre offset, scale 1, no facing and group 0.
            return new TemplateTile { tile = name, facing = facing, groupId = group, offset = new Vector3(0.5f, 0.5f, 0.5f), resourceScale = 1 };
        }
    }
}
