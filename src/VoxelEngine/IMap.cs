using TileEngine;
using TileEngine.Particles;
using TileEngine.TileMap;
using UnityEngine;

namespace VoxelEngine {
	/// <summary>
	/// Allows models to check and update a tilemap
	/// </summary>
	public interface IMap {
		/// <summary>
		/// Add a <see cref="VoxelModification"/> to the <see cref="IMap"/>
		/// </summary>
		/// <param name="shape"></param>
		void AddModification( VoxelModification shape );

		/// <summary>
		/// Adjust the <see cref="Vector3"/> for movement based on <see cref="Bounds"/> and step height
		/// </summary>
		/// <param name="movement"></param>
		/// <param name="bounds"></param>
		/// <param name="allowedStep"></param>
		void AdjustMovementToAllowed( ref Vector3 movement, Bounds bounds, float allowedStep = 0.14f );

		/// <summary>
		/// Checks if an API tile can be moved in direction
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		/// <param name="part">Direction</param>
		/// <returns></returns>
		bool CanMove( int x, int y, int z, TilePart part );

		/// <summary>
		/// Converts a <see cref="VoxelModification"/> to a <see cref="VEParticleSystem"/>
		/// </summary>
		/// <param name="system">ParticleSystem</param>
		/// <param name="shape">Modification</param>
		/// <param name="downSample"> Step, 1 is step by 1 ( one particle per voxel ), 2 is step by 2 (2x2x2) </param>
		/// <param name="action">Provides particle information and allows modification before adding to Particle System</param>
		/// <param name="downSampleFloor">Minimum # of Voxels to sample, -1 disables and always uses <see paramref="downSample"/> </param>
		void ConvertToParticles( VEParticleSystem system, VoxelModification shape, int downSample, AddParticleHandler action, int downSampleFloor = -1 );

		/// <summary>
		/// Size of X
		/// </summary>
		int Dx { get; }
		/// <summary>
		/// Size of Y
		/// </summary>
		int Dy { get; }
		/// <summary>
		/// Size of Z
		/// </summary>
		int Dz { get; }

		/// <summary>
		/// Check if an intersection happens with a ray up to maxDistance, distance, and normal outputs if true
		/// </summary>
		/// <param name="ray">Ray to use</param>
		/// <param name="maxDistance">Max distance the ray can travel</param>
		/// <param name="distance">Distance the ray traveled on a hit</param>
		/// <param name="normal">Normal of the face on the hit</param>
		/// <param name="ignoreInvisible">If it should intersect with air or ignore it</param>
		/// <param name="ignoreProps">If it should check against props or not</param>
		/// <param name="intersectCeiling">If true, it will intersect the top of the voxels to make <see cref="Models.VoxelModel"/> easier to select</param>
		/// <returns>True if a hit happened, false otherwise</returns>
		bool IntersectRay( ref Ray ray, float maxDistance, out float distance, out Vector3 normal, bool ignoreInvisible = false, bool ignoreProps = true, bool intersectCeiling = false );

		/// <summary>
		/// Checks if a <see cref="Bounds"/> intersects with air (any non Solid type) in the <see cref="IMap"/>
		/// </summary>
		/// <param name="bounds"></param>
		/// <returns></returns>
		bool IsAir( ref Bounds bounds );

		/// <summary>
		/// Checks if a region is all <see cref="VoxelShapeType.Empty"/>
		/// </summary>
		/// <param name="sx">start X</param>
		/// <param name="sy">start Y</param>
		/// <param name="sz">start Z</param>
		/// <param name="dx">End X</param>
		/// <param name="dy">End Y</param>
		/// <param name="dz">End Z</param>
		/// <returns></returns>
		bool IsEmptyRegion( int sx, int sy, int sz, int dx, int dy, int dz );
	}
}
