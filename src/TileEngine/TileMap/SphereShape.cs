/*
 * Voxel modification shapes: a sphere tested by squared distance, plus splatter variants whose box
 * collapses along any axis where the hit normal is nonzero. The variants differ in colour: one
 * blends the shape colour with the voxel's own colour, the other two use the shape colour as is,
 * and one of those uses a cube in place of the sphere.
 */
using UnityEngine;

namespace TileEngine.TileMap
{
	public class SphereShape : VoxelModification
	{
		protected float sqrRadius;
		protected float radius;

		public SphereShape(Vector3 center, float radius)
		{
			bounds.center = center;
			SetRadius(radius);
		}
		public void SetRadius(float radius)
		{
			this.radius = radius;
			sqrRadius = radius * radius;
			// The box is the sphere's bounding cube, with side 2 * radius.
			this.bounds.size = new Vector3(radius * 2, radius * 2, radius * 2);
		}
		public sealed override bool HitTest(ref Vector3 point)
		{
			float dx = bounds.center.x - point.x;
			float dy = bounds.center.y - point.y;
			float dz = bounds.center.z - point.z;
			// Comparing squared distances avoids a square root, and a point exactly on the surface
			// counts as inside.
			return dx * dx + dy * dy + dz * dz <= sqrRadius;
		}
	}

	public class SplatterShape : SphereShape
	{
		protected float invSqrRadius;

		/// <summary>
		/// With normal (0, 1, 0) and radius 2, the box becomes 4 by 0 by 4, while HitTest remains
		/// the full sphere test.
		/// </summary>
		public SplatterShape(ref Vector3 center, float radius, ref Vector3 normal)
			: base(center, radius)
		{
			//make towards the normal flat
			this.bounds.size = new Vector3(normal.x != 0 ? 0 : bounds.size.x, normal.y != 0 ? 0 : bounds.size.y, normal.z != 0 ? 0 : bounds.size.z);
			invSqrRadius = 1f / sqrRadius;
		}

		public sealed override int GetColor(ref Vector3 position, int basecolor)
		{
			// Lerp at 0.3 keeps 70% of the shape colour and 30% of the voxel's existing colour.
			Color32 col = Color32.Lerp(HelperFunctions.IntToColor(color), HelperFunctions.IntToColor(basecolor),  .3f);
			return HelperFunctions.ColorToInt(ref col);
		}
	}

	public class SplatterShapeAndroid : SphereShape
	{
		protected float invSqrRadius;

		public SplatterShapeAndroid(ref Vector3 center, float radius, ref Vector3 normal)
			: base(center, radius)
		{
			//make towards the normal flat
			this.bounds.size = new Vector3(normal.x != 0 ? 0 : bounds.size.x, normal.y != 0 ? 0 : bounds.size.y, normal.z != 0 ? 0 : bounds.size.z);
			invSqrRadius = 1f / sqrRadius;
		}

		public sealed override int GetColor(ref Vector3 position, int basecolor)
		{
			// Uses the shape colour unchanged and ignores the voxel's colour.
			return color;
		}
	}
	public class SplatterShapeAndroid2 : CubeShape
	{
		protected float invSqrRadius;

		/// <summary>
		/// The cube side is 1.5 times the radius, flattened the same way; radius 2 with normal (1,
		/// 0, 0) gives 0 by 3 by 3.
		/// </summary>
		public SplatterShapeAndroid2(ref Vector3 center, float radius, ref Vector3 normal)
			: base(new Bounds(center, new Vector3(normal.x != 0 ? 0 : radius * 1.5f, normal.y != 0 ? 0 : radius * 1.5f, normal.z != 0 ? 0 : radius * 1.5f)))
		{
		}

		public sealed override int GetColor(ref Vector3 position, int basecolor)
		{
			return color;
		}
	}
}
