using System.Collections.Generic;
using UnityEngine;
using TileEngine.TileMap;
using VoxelEngine.FractureGenerators;

namespace VoxelEngine.Models
{
	public partial class FracturedModelManager
	{
		private void FractureCell(MapCell cell, VoxelModification shape, FractureSize size, bool changeShapeToFractures, List<GameObject> fracturedObjects)
		{
		}

		private IntRectForEachHandler CreateSegmentHandler(Tile tile, VoxelData voxelData, VoxelModification shape)
		{
			return delegate(int x, int y, int z) { };
		}

		internal void Queue(Vector3 position, Exploder exploder, float scale)
		{
		}
	}
}
