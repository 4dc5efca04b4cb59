/*
 * Kinds of voxel change, implicitly numbered 0 Remove, 1 Add, 2 Paint.
 */
namespace TileEngine.TileMap {
	public enum VoxelModificationType {
		Remove,
		Add,
		Paint
	}
}
