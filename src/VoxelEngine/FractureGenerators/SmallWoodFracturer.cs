/*
 * A stone fracturer that weights y distances by 0.2, with mass per volume 0.1 and drag 0.5.
 */
namespace VoxelEngine.FractureGenerators
{
	public class SmallWoodFracturer : StoneFracturer
	{
		public SmallWoodFracturer (int dx, int dy, int dz, float cellVolume) : base(dx, dy, dz, cellVolume, 0.2f)
		{
			massPerVolume = 0.1f;
			drag = 0.5f;
		}
	}
}
