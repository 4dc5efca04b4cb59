using UnityEngine;

namespace VoxelEngine {
	/// <summary>
	/// Used with an <see cref="ISurfaceExtractor"/> to store a temporary mesh set.
	/// </summary>
	public interface IRenderBuffer {
		/// <summary>
		/// <para>Original center of the <see cref="Models.VoxelModel"/></para>
		/// <para>Required to adjust cells</para>
		/// </summary>
		Vector3 Center { get; }

		/// <summary>
		/// Start a new set of faces
		/// </summary>
		/// <param name="center">Original offset</param>
		void Begin(Vector3 center);

		/// <summary>
		/// Add face(s) to the color buffer
		/// </summary>
		/// <param name="position">Position</param>
		/// <param name="face">Face direction</param>
		/// <param name="color">Color</param>
		void AddFace(ref Vector3 position, BlockFace face, ref Color32 color, float dx=1, float dy=1,float dz=1 );

		/// <summary>
		/// Create a new set of <see cref="MeshData"/> based on the <see cref="IRenderBuffer"/>
		/// </summary>
		/// <returns></returns>
		MeshData[] CreateMeshData();

		/// <summary>
		/// Update a <see cref="Mesh"/>
		/// </summary>
		/// <param name="mesh"></param>
		void UpdateMesh(Mesh mesh);
	}
}
