/*
 * Global engine switches. MaxLight is 15 scaled by voxelResolutionScale and truncated, so a scale
 * of 2 gives 30.
 */
namespace VoxelEngine
{
	public static class EngineSettings
	{
		public static bool FractureEdges = false;
		public static float voxelResolutionScale = 1f;
		public static byte MaxLight
		{
			get { return (byte)(15f*voxelResolutionScale); }
		}
		public static bool UsePointLights	= true;
		public static bool PointLightShadows = true;
	}
}
