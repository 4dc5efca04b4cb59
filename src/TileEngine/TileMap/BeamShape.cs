/*
 * Voxel modification covering a cylinder of the given radius around a ray. The constructor sets
 * the bounds to the box spanning the segment from origin to origin + direction * distance, grown
 * by twice the radius on each axis. Intersects tests a block's padded box against the ray within
 * distance, and HitTest keeps points whose perpendicular distance from the ray line is at most
 * radius.
 */
using UnityEngine;

namespace TileEngine.TileMap
{
	/// <summary>
	/// Starts from the ray and then goes toward the... ray-direction! Awesome!
	/// </summary>
	public class BeamShape : VoxelModification
	{
		UnityEngine.Ray ray;
		
		float distance;
		float radius;
		Vector3 boundsPadding;
		
		public BeamShape(Ray ray, float distance, float radius)
		{
			this.ray = ray;
			this.distance = distance;
			this.radius = radius;
			this.boundsPadding = new Vector3(radius, radius, radius) * 2;
			
			Vector3 start = ray.origin;
			Vector3 end = ray.origin + ray.direction * distance;
			
			float padding = radius * 2.0f;
			
			Vector3 center = (start + end) * 0.5f;
			
			Vector3 size = new Vector3(Mathf.Abs(start.x - end.x) + padding, Mathf.Abs(start.y - end.y) + padding, Mathf.Abs(start.z - end.z) + padding);
			this.bounds = new Bounds(center, size);
		}
		
		sealed public override bool Intersects (Bounds bounds)
		{
			// Bounds is a struct, so enlarging it here doesn't change the caller's copy.
			bounds.size += boundsPadding;
			
			float dist;
			
			return bounds.IntersectRay(ray, out dist) && dist <= distance;
		}
		
		public sealed override bool HitTest (ref Vector3 point)
		{
			// Unity keeps a Ray's direction normalized, so the cross product's magnitude is the
			// point's distance from the line. The test is not cut off at the segment's ends.
			return Vector3.Cross (ray.direction, point - ray.origin).magnitude <= radius;
		}
	}
}
