/*
 * Voxel modification that affects exactly the points inside its axis-aligned bounds.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

namespace TileEngine.TileMap
{
	public class CubeShape : VoxelModification
	{
		public CubeShape(Bounds bounds)
		{
			this.bounds = bounds;
		}

		public sealed override bool HitTest(ref Vector3 pos)
		{
			return bounds.Contains(pos);
		}
	}
}
