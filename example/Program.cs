/*
 * Builds a map without a running Unity editor and prints a summary of it. Every voxel name gets a
 * generated one-colour block, and every template spec gets a generated two-layer template. Both
 * resource managers are filled before MapController.Start, because Start builds the Map from them.
 * Main then advances Time by three frames and calls Update each frame. It reads the chunk meshes
 * and the map's tiles, and disposes the controller and the voxel manager at the end.
 */
using System;
using System.Linq;
using Assets.Scripts.TileEngine;
using TileEngine;
using UnityEngine;
using VoxelEngine.VoxelDataStructures;

/// <summary>
/// Plays Unity's part: builds the scene, hands the resource managers a placeholder asset for every
/// name the map generators ask for, starts the MapController, runs a few frames and prints what
/// came out. The argument "outdoor" picks RandomOutdoorMap instead of RandomZombieMap.
/// </summary>
static class Program
{
    // Every voxel asset name RandomZombieMap, RandomOutdoorMap and the templates below ask for.
    static readonly string[] VoxelNames =
    {
        "GrassVoxel", "TreeStack1", "SmallGreens1", "SmallGreens2", "SmallGreens3", "SlopeTile", "LargeFoliage", "MapCore",
        "ground", "water", "decorations_1", "decorations_2", "decorations_3",
        "bricks_furnace_1", "bricks_chimney_1", "bricks_furnace_top_1",
    };

    // name, size (dx = dz), floor tile on layer 0, wall tile on layer 1 along the edges (or null).
    static readonly string[][] Templates =
    {
        new[] { "RenerPraxisMainRoom", "9", "MapCore", "bricks_furnace_1" },
        new[] { "river_g", "10", "water", null },
        new[] { "dungeon_ufo_1", "9", "ground", "bricks_chimney_1" },
        new[] { "cave", "6", "ground", "decorations_1" },
    };

    static void Main(string[] args)
    {
        var voxels = new GameObject("VoxelResourceManager").AddComponent<VoxelResourceManager>();
        // The index also picks the block's colour in Block, so each name gets its own colour.
        for (int i = 0; i < VoxelNames.Length; i++)
            voxels.Resources.Add(new VoxelResource { name = VoxelNames[i], asset = Block(VoxelNames[i], i), facing = TileFacing.North, scale = 1 });

        var templates = new GameObject("TemplateResourceManager").AddComponent<TemplateResourceManager>();
        templates.voxelResourceManager = voxels;
        // Group ids start at 1: template i stamps tiles tagged i + 1, which the count below
        // matches.
        for (int i = 0; i < Templates.Length; i++)
            templates.Resources.Add(new TemplateResource { name = Templates[i][0], asset = Template(Templates[i], i + 1) });

        // MapController.Update draws to Camera.main, so a camera must exist before the first
        // Update.
        new GameObject("Main Camera").AddComponent<Camera>();
        var controller = new GameObject("Map").AddComponent<MapController>();
        controller.voxelResourceManager = voxels;
        controller.templateResourceManager = templates;
        controller.material = new Material { name = "placeholder" };
        controller.outdoor = args.Contains("outdoor");

        // Start creates the Map; controller.Map is null until it has run.
        controller.Start();
        var map = controller.Map;
        const int frames = 3;
        for (int frame = 0; frame < frames; frame++)
        {
            // Each pass advances the clock one 60 Hz frame, so three frames add 0.05 s to
            // timeSinceLevelLoad.
            Time.deltaTime = 1f / 60;
            Time.timeSinceLevelLoad += Time.deltaTime;
            controller.Update();
        }
        // Summed after the frames, when reading Mesh has rebuilt any dirty chunks. The sum is the
        // total for one frame, not for all three.
        int vertices = map.Chunks.Enumerate.Sum(c => c.Mesh.vertexCount);

        Console.WriteLine((controller.outdoor ? "RandomOutdoorMap" : "RandomZombieMap") + ": " + map.Dx + " x " + map.Dy + " x " + map.Dz + " cells");
        var tiles = map.Enumerate.SelectMany(c => Enumerable.Range(0, c.TileCount).Select(i => c[i])).ToList();
        for (int y = 0; y < map.Dy; y++)
            Console.WriteLine("layer " + y + ": " + tiles.Count(t => t.cell.mapposition.y == y) + " tiles");
        for (int i = 0; i < Templates.Length; i++)
        {
            // A template's tiles are counted by the groupId it was built with.
            int stamped = tiles.Count(t => t.groupId == i + 1);
            if (stamped > 0)
                Console.WriteLine("template " + Templates[i][0] + " stamped: " + stamped / TileCount(templates.GetResource(Templates[i][0])));
        }
        Console.WriteLine("chunks: " + map.Chunks.Enumerate.Count() + ", vertices drawn per frame: " + vertices + " (" + frames + " frames)");

        controller.OnDestroy();
        voxels.OnDestroy();
    }

    /// <summary>A plain 8x4x8 block of one colour.</summary>
    static VoxelAsset Block(string name, int index)
    {
        var data = new ArrayVoxelData(8, 4, 8);
        // The channels stay in byte range for all 16 names. The last, index 15, gives r 240, g 80
        // and b 115.
        Color32 color = new Color32((byte)(60 + index * 12), (byte)(200 - index * 8), (byte)(40 + index * 5), 255);
        int value = HelperFunctions.ColorToInt(ref color);
        // ColorToInt never returns 0, so all 256 voxels of the 8x4x8 block are solid.
        data.bounds.ForEach((x, y, z) => data.SetData(x, y, z, value));
        var asset = ScriptableObject.CreateInstance<VoxelAsset>();
        asset.name = name;
        asset.ReadVoxelData(data);
        return asset;
    }

    /// <summary>A size x 2 x size template: the floor tile in every layer-0 cell, the wall tile on the layer-1 edge cells.</summary>
    static TemplateAsset Template(string[] spec, int groupId)
    {
        int size = int.Parse(spec[1]);
        var asset = ScriptableObject.CreateInstance<TemplateAsset>();
        asset.name = spec[0];
        asset.dx = asset.dz = size;
        asset.dy = 2;
        // The index on the line below follows TemplateAsset's x + y*dx + z*dx*dy with dy = 2.
        asset.cells = new TemplateCell[size * 2 * size];
        for (int z = 0; z < size; z++)
            for (int y = 0; y < 2; y++)
                for (int x = 0; x < size; x++)
                {
                    bool edge = x == 0 || z == 0 || x == size - 1 || z == size - 1;
                    // A null wall name, as for "river_g", leaves layer-1 cells with an empty tile
                    // array.
                    string tile = y == 0 ? spec[2] : edge ? spec[3] : null;
                    asset.cells[x + y * size + z * size * 2] = new TemplateCell
                    {
                        tiles = tile == null ? new TemplateTile[0] : new[]
                        {
                            new TemplateTile { tile = tile, offset = new Vector3(0.5f, 0.5f, 0.5f), facing = y == 0 ? TileFacing.None : TileFacing.North, resourceScale = 1, groupId = groupId }
                        }
                    };
                }
        return asset;
    }

    static int TileCount(TemplateAsset asset)
    {
        // Floor tiles plus edge walls: size 9 gives 81 + 32 = 113.
        return asset.cells.Sum(c => c.tiles.Length);
    }
}
