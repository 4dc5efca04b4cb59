using TileEngine.TileMap;
using UnityEngine;

namespace VoxelEngine {
	/// <summary>
	/// Allows extracting surfaces from a VoxelData
	/// </summary>
	public interface ISurfaceExtractor {
		/// <summary>
		/// Extract Full VoxelData to a set of meshes
		/// </summary>
		/// <param name="renderer">Renderer Buffer</param>
		/// <param name="voxelData">Voxel Data</param>
		/// <param name="centerOnBounds">Center on bounds of center of voxel data</param>
		/// <param name="centerOffset">Center Offset if centerOnBounds is false</param>
		void ExtractSurface( IRenderBuffer renderer, VoxelData voxelData, bool centerOnBounds = true, Vector3? centerOffset = null );

		/// <summary>
		/// Extract a segment of the VoxelData
		/// </summary>
		/// <param name="renderer">Renderer Buffer</param>
		/// <param name="voxelData">Voxel Data</param>
		/// <param name="bounds">Bounds of voxels to generate mesh for</param>
		/// <param name="centerOnBounds">Center on bounds of center of voxel data</param>
		/// <param name="centerOffset">Center Offset if centerOnBounds is false</param>
		void ExtractSurfaceSegment( IRenderBuffer renderer, VoxelData voxelData, IntRect bounds, bool centerOnBounds = true, Vector3? centerOffset = null );
	}
}
