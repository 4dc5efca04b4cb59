/*
 * Global, mutable generation options kept in static fields: one decoration amount and two toggles.
 */
namespace VoxelEngine.TileEngine.Generators
{
    public static class GenerationSettings
    {
        public static float decoration = 1;
        public static bool LowQualitySplatter = false;
        public static bool shellCasings = true;
    }
}
