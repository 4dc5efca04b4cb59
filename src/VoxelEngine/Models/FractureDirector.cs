using TileEngine.TileMap;
using VoxelEngine.VoxelDataStructures;

namespace VoxelEngine.Models
{
    /// <summary>
    /// Prepares the fracture work volume of a FracturedModelManager before it is cut into debris.
    /// </summary>
    class FractureDirector
    {
        /// <summary>
        /// The tile's voxels that stay around the work volume.
        /// </summary>
        ArrayVoxelData surroundings;

        public FractureDirector(FracturedModelManager manager, int dx, int dy, int dz)
        {
            surroundings = new ArrayVoxelData(dx, dy, dz);
        }

        /// <summary>
        /// Lights the work volume on its own.
        /// </summary>
        public void UpdateLightData(VoxelData data)
        {
            ((ArrayVoxelData)data).UpdateLightMap(data.bounds);
        }

        /// <summary>
        /// Fills the surroundings with the tile's voxels that are not in the work volume.
        /// </summary>
        public void UpdateSurroundings(Tile tile, VoxelData data)
        {
            VoxelData tileData = tile.resource.voxelData;
            IntRect bounds = tileData.bounds.Clone();
            bounds.Clip(surroundings.bounds);
            surroundings.Clear();
            bounds.ForEach(delegate(int x, int y, int z)
            {
                if (data.GetData(x, y, z) == 0)
                    surroundings.SetData(x, y, z, tileData.GetData(x, y, z));
            });
        }

        /// <summary>
        /// Lights the surroundings over the tile and darkens the work volume's light to theirs, so the
        /// voxels staying in the tile shade the pieces.
        /// </summary>
        public void UpdateLightData(Tile tile, VoxelData data)
        {
            IntRect bounds = tile.resource.voxelData.bounds.Clone();
            bounds.Clip(surroundings.bounds);
            surroundings.UpdateLightMap(bounds);
            byte[] light = ((ArrayVoxelData)data).Lightmap;
            for (int i = 0; i < light.Length; i++)
                if (surroundings.Lightmap[i] < light[i])
                    light[i] = surroundings.Lightmap[i];
        }
    }
}
