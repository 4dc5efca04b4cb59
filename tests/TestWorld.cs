using System.Collections.Generic;
using TileEngine;
using TileEngine.TileMap;
using UnityEngine;
using VoxelEngine.VoxelDataStructures;
using Xunit;

// The stand-in's statics (Time, Camera.main, Resources) and the ResourceUpdater thread are shared.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Hand-made assets, resource managers and maps for the tests.
    /// </summary>
    static class TestWorld
    {
        /// <summary>A dx*dy*dz asset filled with one colour.</summary>
        public static VoxelAsset Block(string name, int dx, int dy, int dz, Color32 color)
        {
            var data = new ArrayVoxelData(dx, dy, dz);
            int value = HelperFunctions.ColorToInt(ref color);
            data.bounds.ForEach((x, y, z) => data.SetData(x, y, z, value));
            return Asset(name, data);
        }

        public static VoxelAsset Asset(string name, VoxelEngine.VoxelData data)
        {
            var asset = ScriptableObject.CreateInstance<VoxelAsset>();
            asset.name = name;
            asset.ReadVoxelData(data);
            return asset;
        }

        /// <summary>A VoxelResourceManager on its own GameObject serving the given assets.</summary>
        public static VoxelResourceManager Manager(params VoxelAsset[] assets)
        {
            var manager = new GameObject("resources").AddComponent<VoxelResourceManager>();
            foreach (var asset in assets)
                manager.Resources.Add(new VoxelResource { asset = asset, name = asset.name, facing = TileFacing.North, scale = 1 });
            return manager;
        }

        /// <summary>A map whose layer-0 cells each hold one tile of the resource.</summary>
        public static Map Floor(int dx, int dy, int dz, VoxelResource resource)
        {
            var map = new Map(dx, dy, dz);
            for (int x = 0; x < dx; x++)
                for (int z = 0; z < dz; z++)
                    map[x, 0, z].AddTile(resource);
            return map;
        }
    }
}
