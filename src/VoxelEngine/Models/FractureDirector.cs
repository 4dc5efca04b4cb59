using TileEngine.TileMap;

namespace VoxelEngine.Models
{
    /// <summary>
    /// Prepares the fracture work volume of a FracturedModelManager before it is cut into debris.
    /// </summary>
    class FractureDirector
    {
        public FractureDirector(FracturedModelManager manager, int dx, int dy, int dz)
        {
        }

        public void UpdateLightData(VoxelData data)
        {
        }

        public void UpdateSurroundings(Tile tile, VoxelData data)
        {
        }

        public void UpdateLightData(Tile tile, VoxelData data)
        {
        }
    }
}
