/*
 * Generates a 100 by 3 by 100 outdoor Map. It lays a river across the middle, then one
 * dungeon_ufo_1 template with a clear margin on the far x side. Cave templates and furnaces are
 * then tried at random empty spots. Finally, every base cell still empty gets ground and, by
 * chance, scenery or a furnace top on layer 1. The furnace, chimney and furnace-top arrays share
 * one facing order, so a single index picks a matching furnace and chimney.
 */
using TileEngine.TileMap;
using UnityEngine;

namespace TileEngine.Generators
{
    public class RandomOutdoorMap
    {
        private VoxelResource groundTile;
        private VoxelResource waterTile;
        private TemplateResourceManager templateResources;

        private VoxelResource[] scenery;
        private VoxelResource[] furnaces;
        private VoxelResource[] chimneys;
        private VoxelResource[] furnaceTops;
        private Map map;

        private RandomOutdoorMap(VoxelResourceManager resources, TemplateResourceManager templates)
        {
            templateResources = templates;
            // Every decoration and ground lookup passes TileFacing.None and scale 1.
            groundTile = resources.GetResource("ground", TileFacing.None, TileMirror.None, true, null, 1f);
            scenery = new VoxelResource[]
            {
                resources.GetResource("decorations_1", TileFacing.None, TileMirror.None, true, null, 1f),
                resources.GetResource("decorations_2", TileFacing.None, TileMirror.None, true, null, 1f),
                resources.GetResource("decorations_3", TileFacing.None, TileMirror.None, true, null, 1f),
            };

            // Order North, South, East, West, matched index for index by chimneys and furnaceTops.
            furnaces = new VoxelResource[]
            {
                resources.GetResource("bricks_furnace_1", TileFacing.North, TileMirror.None, true, TileFacing.North, 1.4f),
                resources.GetResource("bricks_furnace_1", TileFacing.South, TileMirror.None, true, TileFacing.North, 1.4f),
                resources.GetResource("bricks_furnace_1", TileFacing.East, TileMirror.None, true, TileFacing.North, 1.4f),
                resources.GetResource("bricks_furnace_1", TileFacing.West, TileMirror.None, true, TileFacing.North, 1.4f),
            };

            chimneys = new VoxelResource[]
            {
                resources.GetResource("bricks_chimney_1", TileFacing.North, TileMirror.None, true, TileFacing.North, 2.5f),
                resources.GetResource("bricks_chimney_1", TileFacing.South, TileMirror.None, true, TileFacing.North, 2.5f),
                resources.GetResource("bricks_chimney_1", TileFacing.East, TileMirror.None, true, TileFacing.North, 2.5f),
                resources.GetResource("bricks_chimney_1", TileFacing.West, TileMirror.None, true, TileFacing.North, 2.5f),
            };
            furnaceTops = new VoxelResource[]
            {
                resources.GetResource("bricks_furnace_top_1", TileFacing.North, TileMirror.None, true, TileFacing.North, 1f),
                resources.GetResource("bricks_furnace_top_1", TileFacing.South, TileMirror.None, true, TileFacing.North, 1f),
                resources.GetResource("bricks_furnace_top_1", TileFacing.East, TileMirror.None, true, TileFacing.North, 1f),
                resources.GetResource("bricks_furnace_top_1", TileFacing.West, TileMirror.None, true, TileFacing.North, 1f),
            };
            waterTile = resources.GetResource("water", TileFacing.None, TileMirror.None, true, null, 1f);
        }

        public static Map Create(VoxelResourceManager resources, TemplateResourceManager templates)
        {
            return new RandomOutdoorMap(resources, templates).Create();
        }
        public Map Create()
        {
            map = new Map(100, 3, 100);
            int x, z;

            var river = templateResources.GetResource("river_g");
            z = map.Dz / 2;
            // Stamps a segment every river.dz cells. With dz 10 the last one starts at 90 and
            // reaches the far edge.
            for (var d = 0; d <= map.Dx - river.dz; d += river.dz)
            {
                // With rotate 1 the template's dz runs along x, which is why the loop steps d by
                // river.dz.
                templateResources.CopyToMap(map, river, 1, new Vector3(d, 0, z));
            }

            var dungeon = templateResources.GetResource("dungeon_ufo_1");
            int rx;
            // Random.Range on ints excludes its maximum, so rx falls between Dx - 50 - dx and Dx -
            // 6 - dx. There is no attempt limit, and drawing repeats until a two-layer region with
            // a 2-cell margin is empty.
            do
            {
                z = Random.Range(2, map.Dz - 5 - dungeon.dz);
                rx = Random.Range(map.Dx - 50 - dungeon.dx, map.Dx - 5 - dungeon.dx);
            } while (!map.IsEmptyRegion(rx - 2, 0, z - 2, dungeon.dx + 4, 2, dungeon.dz + 4));
            templateResources.CopyToMap(map, dungeon, 0, new Vector3(rx, 0, z));
            // The cell four steps into the dungeon on both axes, one layer up.
            map.UfoCoreLocation = map[rx + 4, 1, z + 4];

            var tunnel = templateResources.GetResource("cave");
            // Integer division: 10000 / 550 gives 18 tries, and spots that fail the margin check
            // are skipped rather than retried.
            var caveAttempts = map.Dx * map.Dz / 550;
            for (var n = 0; n < caveAttempts; n++)
            {
                x = Random.Range(2, map.Dx - 4 - tunnel.dx);
                z = Random.Range(2, map.Dz - 4 - tunnel.dz);
                if (map.IsEmptyRegion(x - 2, 0, z - 2, tunnel.dx + 4, 2, tunnel.dz + 4))
                {
                    // Random.Range(0, 4) picks one of the four rotations.
                    templateResources.CopyToMap(map, tunnel, Random.Range(0, 4), new Vector3(x, 0, z));
                }
            }

            // 10000 / 20 gives 500 tries, each needing a free 6 by 6 area starting 3 cells before
            // the spot.
            var furnaceAttempts = map.Dx * map.Dz / 20;
            for (var h = 0; h < furnaceAttempts; h++)
            {
                x = Random.Range(3, map.Dx - 3);
                z = Random.Range(3, map.Dz - 3);
                if (map.IsEmptyRegion(x - 3, 0, z - 3, 6, 2, 6))
                {
                    AddRandomFurnace(x, z);
                }
            }

            // Runs after all templates, so only cells whose layer 0 is still empty get ground.
            // Furnace cells qualify as well, since a furnace sits on layers 1 and 2.
            for (var i = 0; i < map.Dx; i++)
            {
                for (var j = 0; j < map.Dz; j++)
                {
                    if (map[i, 0, j].TileCount == 0)
                    {
                        map[i, 0, j].AddTile(groundTile, null, true);
                        Vector3 offset;
                        // Roughly a one-in-five chance of scenery, shifted up to half a cell on x
                        // and z.
                        if (Random.Range(0, 5) == 0)
                        {
                            offset = new Vector3(Random.Range(-0.5f, 0.5f), 0, Random.Range(-0.5f, 0.5f));
                            map[i, 1, j].AddTile(scenery[Random.Range(0, scenery.Length)], offset, false);
                        }
                        // Roughly a one-in-three chance of a furnace top, with a small vertical
                        // jitter of up to 0.1.
                        if (Random.Range(0, 3) == 0)
                        {
                            offset = new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.1f, 0.1f), Random.Range(-0.5f, 0.5f));
                            map[i, 1, j].AddTile(furnaceTops[Random.Range(0, furnaceTops.Length)], offset, false);
                        }
                    }
                }
            }
            return map;
        }

        private void AddRandomFurnace(int x, int z)
        {
            // One index for both arrays keeps the chimney facing the same way as its furnace.
            var index = Random.Range(0, furnaces.Length);
            map[x, 1, z].AddTile(furnaces[index], null, true);
            map[x, 2, z].AddTile(chimneys[index], null, true);
        }
    }
}
