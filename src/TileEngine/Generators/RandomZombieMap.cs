/*
 * Builds a random outdoor map. The constructor looks up voxel and template resources once. Create
 * then sizes a two-layer map, stamps a house template near the high-x side, scatters slope tiles
 * and fills every empty layer-0 cell with noise-shaped terrain plus random grass and trees. The
 * house position sets mapCenter, which SampleHeight reads, so the house must be placed before any
 * height is sampled. Terrain goes on layer 0 and everything scattered or decorative on layer 1.
 */
using System;
using SimplexNoise;
using TileEngine.Particles;
using TileEngine.TileMap;
using UnityEngine;
using VoxelEngine.TileEngine.Generators;

namespace TileEngine.Generators
{
    public class RandomZombieMap
    {
        #region Private Members

        #region TileResource
        // terrain
        private VoxelResource terrainResource;
        private VoxelResource mapCoreResource;
        private TemplateResourceManager templateManager;

        // slope
        private VoxelResource[] slopeResources;
        
        // grass
        private VoxelResource[] smallGrassResources;

        // large foliage
        private VoxelResource[] largeFoliageResources;

        // foliage
        private VoxelResource[] foliageResources;
        #endregion
            
        // the map
        private Map map;
        /// <summary>
        /// Grid x/z of the cell four cells into the house from its corner; SampleHeight flattens
        /// the ground around this point.
        /// </summary>
        private Vector2 mapCenter;
        #endregion

        /// <summary>
        /// Private, so instances come only through the static Create. Each array holds one resource
        /// per facing or variant, so a uniform random index picks one of them.
        /// </summary>
        private RandomZombieMap(VoxelResourceManager resourceManager, TemplateResourceManager templates)
        {
            templateManager = templates;
            terrainResource = resourceManager.GetResource("GrassVoxel");

            // The same tree stack in four facings, so a random index gives each placed tree a
            // random orientation.
            foliageResources = new VoxelResource[]
                                   {
                                       resourceManager.GetResource("TreeStack1", TileFacing.East),
                                       resourceManager.GetResource("TreeStack1", TileFacing.West),
                                       resourceManager.GetResource("TreeStack1", TileFacing.South),
                                       resourceManager.GetResource("TreeStack1", TileFacing.North),
                                   };

            smallGrassResources = new VoxelResource[]
                                  {
                                      resourceManager.GetResource("SmallGreens1"),
                                      resourceManager.GetResource("SmallGreens2"),
                                      resourceManager.GetResource("SmallGreens3"),
                                  };
            
            // One slope per facing; GenerateFoliage chooses among them with a uniform random
            // index.
            slopeResources = new VoxelResource[]
                                 {
                                     resourceManager.GetResource("SlopeTile", TileFacing.North, TileMirror.None, true, TileFacing.North),
                                     resourceManager.GetResource("SlopeTile", TileFacing.South, TileMirror.None, true, TileFacing.North),
                                     resourceManager.GetResource("SlopeTile", TileFacing.East, TileMirror.None, true, TileFacing.North),
                                     resourceManager.GetResource("SlopeTile", TileFacing.West, TileMirror.None, true, TileFacing.North),
                                 };

            largeFoliageResources = new VoxelResource[]
                                        {
                                            resourceManager.GetResource("LargeFoliage", TileFacing.North, TileMirror.None, true, TileFacing.North, 2.5f),
                                            resourceManager.GetResource("LargeFoliage", TileFacing.South, TileMirror.None, true, TileFacing.North, 2.5f),
                                            resourceManager.GetResource("LargeFoliage", TileFacing.East, TileMirror.None, true, TileFacing.North, 2.5f),
                                            resourceManager.GetResource("LargeFoliage", TileFacing.West, TileMirror.None, true, TileFacing.North, 2.5f),
                                        };
            mapCoreResource = resourceManager.GetResource("MapCore");
        }

        /// <summary>
        /// Makes a new generator for each call, so no map or center state carries over between
        /// generated maps.
        /// </summary>
        public static Map Create(VoxelResourceManager resources, TemplateResourceManager templates)
        {
            return new RandomZombieMap(resources, templates).Create();
        }
        
        /// <summary>
        /// Create the random zombie map
        /// </summary>
        /// <returns></returns>
        public Map Create()
        {
            // The map is 50x50 on Android and 150x150 elsewhere, with two layers in y either way;
            // the foliage attempt count below scales with this area.
            if (TEParticleSystem.IsAndroid)
            {
                // looks like there's an even lower particle limit for texture arrays
                // also really slow fps
                map = new Map(50, 2, 50);
            }
            else
            {
                map = new Map(150, 2, 150);
            }
            
            int houseX;
            int houseZ;

            // The template's dx and dz footprint bounds the placement ranges and the emptiness
            // check below.
            var renerCenterHouse = templateManager.GetResource("RenerPraxisMainRoom");

            // Retries random positions until the footprint plus a two-cell margin on every side
            // (dx+4 by dz+4 over layers 0 and 1) is empty. Integer Random.Range excludes its upper
            // bound, so on a 150-wide map a 10-wide house gets x from 90 to 134.
            do
            {
                houseZ = UnityEngine.Random.Range(2, map.Dz - 5 - renerCenterHouse.dz);
                houseX = UnityEngine.Random.Range(map.Dx - 50 - renerCenterHouse.dx, map.Dx - 5 - renerCenterHouse.dx);
            } while (!map.IsEmptyRegion(houseX - 2, 0, houseZ - 2, renerCenterHouse.dx + 4, 2, renerCenterHouse.dz + 4));

            templateManager.CopyToMap(map, renerCenterHouse, 0, new Vector3(houseX, 0, houseZ));
            // The core marker is the layer-1 cell four cells into the house on x and z, the same
            // point used as mapCenter.
            map.UfoCoreLocation = map[houseX + 4, 1, houseZ + 4];

            mapCenter = new Vector2(houseX + 4, houseZ + 4);

            // One slope attempt per 20 cells: 150*150/20 = 1125 tries, or 125 on a 50x50 map.
            // Rejected tries are not repeated, so at most that many slopes are placed.
            int n = (map.Dx*map.Dz)/20;
            for (int i = 0; i < n; i++)
            {
                // Keeping three cells from each edge keeps the 6x6 check starting at x-3 and z-3
                // inside the map.
                int x = UnityEngine.Random.Range(3, map.Dx - 3);
                int z = UnityEngine.Random.Range(3, map.Dz - 3);

                // skip points that are too close to the map's center lines
                int hX = map.Dx/2;
                int hZ = map.Dz/2;

                // Drops points within two cells of the middle column or row; on a 150 map x from
                // 73 to 77 is rejected, leaving two crossing strips free of slopes.
                if (Mathf.Abs(hX - x) < 3 || Mathf.Abs(hZ - z) < 3)
                {
                    continue;
                }

                // A slope is placed only where the 6x6 area from (x-3, z-3) across both layers has
                // nothing in it yet, which keeps slopes off the house and its margin.
                if (map.IsEmptyRegion(x - 3, 0, z - 3, 6, 2, 6))
				{
					GenerateFoliage(x, z);
				}

            }

            // Both densities scale linearly with the decoration setting. At 1.0 about 20% of
            // filled cells get grass and 40% a tree, rolled independently, so one cell can get
            // both.
            float grassDensity = GenerationSettings.decoration*0.2f;
            float foliageDensity = GenerationSettings.decoration*0.4f;
            for (int x = 0; x < map.Dx; x++)
                for (int z = 0; z < map.Dz; z++)
                {
                    // Only layer 0 is tested, so cells under a slope on layer 1 still get terrain
                    // and decorations, while house cells are skipped.
                    if (map[x, 0, z].TileCount == 0)
                    {
                        // The height becomes the tile's y offset rather than a grid layer, so
                        // terrain stays on layer 0 and decorations reuse it to sit on the ground.
                        float height = SampleHeight(x, z);

                        // terrain
                        map[x, 0, z].AddTile(terrainResource, new Vector3(0, height, 0), true);

                        if (UnityEngine.Random.Range(0f, 1f) <= grassDensity)
                        {
                            // Scatters the grass anywhere within the cell on x and z and sinks it
                            // up to 0.1 below the ground.
                            Vector3 tilePosition =
                                new Vector3(
                                    UnityEngine.Random.Range(-0.5f, 0.5f),
                                    height + UnityEngine.Random.Range(-0.1f, 0f),
                                    UnityEngine.Random.Range(-0.5f, 0.5f));
                            
                            // Decorations pass false as the last AddTile argument, whereas terrain
                            // and slopes pass true.
                            map[x, 1, z].AddTile(
                                smallGrassResources[UnityEngine.Random.Range(0, smallGrassResources.Length)],
                                tilePosition, false);
                        }

                        if (UnityEngine.Random.Range(0f, 1f) <= foliageDensity)
                        {
                            Vector3 tilePosition = new Vector3(
                                UnityEngine.Random.Range(-0.5f, 0.5f),
                                height,
                                UnityEngine.Random.Range(-0.5f, 0.5f));

                            map[x, 1, z].AddTile(
                                foliageResources[UnityEngine.Random.Range(0, foliageResources.Length)],
                                tilePosition, false);
                        }
                    }
                }

            return map;
        }
	
        /// <summary>
        /// Sample the height at a tile
        /// </summary>
        /// <param name="x"></param>
        /// <param name="z"></param>
        /// <returns></returns>
        private float SampleHeight(int x, int z)
        {
            float dst = (mapCenter - new Vector2(x, z)).magnitude;
            // For a noise value n between -1 and 1, (n-1)*0.4 spans -0.8 to 0, so the ground only
            // dips below the flat level. Dividing coordinates by 20 stretches features over
            // roughly 20 cells.
            float noise = (Noise.Generate(x/20f,z/20f)-1)*0.4f;

            // lerp towards flat in the center
            if (dst < 14)
            {
                // Within 4 cells of mapCenter the height is 0. From 4 to 14 it blends linearly
                // toward the noise: at distance 9 the factor is (9-4)/10 = 0.5, giving half the
                // depth. From 14 on, the full noise applies.
                return Mathf.Lerp(0, noise, Mathf.Max(0f, (dst - 4))/10);
            }

            return noise;
        }

        /// <summary>
        /// Generate the foliage at a specified point
        /// </summary>
        /// <param name="x"></param>
        /// <param name="z"></param>
        private void GenerateFoliage(int x, int z)
        {
            // Sits the random slope at the terrain height of its cell. This relies on mapCenter
            // being set, since it runs before the terrain fill.
            Vector3 p = new Vector3(0, SampleHeight(x, z), 0);
            map[x, 1, z].AddTile(slopeResources[UnityEngine.Random.Range(0, slopeResources.Length)], p, true);
        }
    }
}
