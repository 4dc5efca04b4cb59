/*
 * A removal shape for one fracture cell. Its bounds are the voxel bounds turned into world space
 * by the tile, and a world point hits when its truncated voxel coordinates belong to that cell.
 */
using TileEngine.TileMap;
using UnityEngine;

namespace VoxelEngine.FractureGenerators
{
	public class FractureShape : VoxelModification
	{
		private IFractureGenerator generator;
		private Tile tile;
		private int cellId;

		public FractureShape (IFractureGenerator generator, Tile tile, int cellId, IntRect bounds)
		{
			this.bounds = tile.VoxelToWorldBounds(bounds);

			type = VoxelModificationType.Remove;

			this.generator = generator;
			this.tile = tile;
			this.cellId = cellId;
		}

		public override bool HitTest (ref Vector3 pos)
		{
			Vector3 p = tile.WorldToVoxel(pos);
			return generator.GetCellId((int)p.x, (int)p.y, (int)p.z) == cellId;
		}
	}
}
