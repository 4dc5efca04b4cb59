/*
 * Paint modification that darkens voxels toward black inside a sphere, strongest at the centre and
 * fading to the original colour at the edge. GetColor blends between black and the voxel's base
 * colour using the squared distance ratio, with amount setting the strength.
 */
using VoxelEngine;
using UnityEngine;

namespace TileEngine.TileMap
{
	public class BurnedSphereShape : SphereShape
	{		
		protected float invSqrRadius;
		float amount;
		    
		public BurnedSphereShape (Vector3 center, float radius, float amount)
			: base(center, radius)
		{
			this.amount = amount;
			color = HelperFunctions.ToInt(new Color32(0, 0, 0, 0));
			invSqrRadius = 1.0f / sqrRadius;
			this.type = VoxelModificationType.Paint;
		}

        static System.Random rand = new System.Random();

        public sealed override int GetColor (ref Vector3 position, int basecolor)
		{
			float sqrMag = (position - bounds.center).sqrMagnitude;
			
			// Squared distance over squared radius, truncated to two decimals: 0 at the centre and
			// 1 at the edge.
			float multipl = (int)((sqrMag * invSqrRadius) * 100.0f) / 100.0f;
			
			Color32 basecol = HelperFunctions.IntToColor(basecolor);
			// The blend weight is t = (1 - amount) + ratio * amount toward the base colour. With
			// amount 0.5 at half the radius the ratio is 0.25, so t is 0.625 and the result keeps
			// 62.5% of the base colour.
			Color32 newcol = Color32.Lerp(HelperFunctions.IntToColor(color), basecol, (1.0f - amount) + multipl * amount);

			// A result with every channel at 20 or below leaves the voxel's original colour
			// unchanged.
			if(newcol.r <= 20 && newcol.g <= 20 && newcol.b <= 20)
			{
				return basecolor;
			}

			return HelperFunctions.ColorToInt(ref newcol);
		}

	}

}
