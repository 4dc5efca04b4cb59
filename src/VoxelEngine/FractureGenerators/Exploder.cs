/*
 * Presents one fracture cell of a voxel volume as its own VoxelData. GetData passes a source voxel
 * through only where the generator reports this cell id and returns 0 elsewhere, while heights
 * come straight from the source. It keeps the cell's bounds, half-extents and voxel count for code
 * that spawns the piece.
 */
using TileEngine.TileMap;
using UnityEngine;

namespace VoxelEngine.FractureGenerators
{
	sealed class Exploder : VoxelData
	{
		internal readonly VoxelModification modification;
		public readonly Vector3 halfExtents;

		VoxelData source;
		int cellId;
		IFractureGenerator fractureGenerator;
		Tile tile;
		int bondCount;

		public Exploder(IFractureGenerator fractureGenerator, VoxelData source, Tile tile, VoxelModification modification, IntRect bounds, int cellId, int bondCount)
			: base(source.Dx, source.Dy, source.Dz)
		{
			this.source = source;
			this.cellId = cellId;
			this.bounds = bounds.Clone();
			this.fractureGenerator = fractureGenerator;
			this.modification = modification;
			this.tile = tile;
			this.bondCount = bondCount;
			// Half the span between the min and max corners, so a box one voxel wide gets 0 on
			// that axis.
			halfExtents = new Vector3((bounds.x2 - bounds.x1) * 0.5f, (bounds.y2 - bounds.y1) * 0.5f, (bounds.z2 - bounds.z1) * 0.5f);
		}

		public int GetBondCount()
		{
			return bondCount;
		}

		public IFractureGenerator GetFractureGenerator()
		{
			return fractureGenerator;
		}

		public override void Clear()
		{
		}

		public override int GetData(int x, int y, int z)
		{
			int id = fractureGenerator.GetCellId(x, y, z);
			if (id != cellId)
				return 0;
			return source.GetData(x, y, z);
		}

		/// <summary>
		/// Writes and Clear are ignored; the piece reflects changes only through source and the
		/// generator.
		/// </summary>
		public override void SetData(int x, int y, int z, int data)
		{
		}

		public override int GetHeight(int x, int z)
		{
			return source.GetHeight(x, z);
		}
	}
}
