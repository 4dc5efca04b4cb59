using UnityEngine;

namespace VoxelEngine.FractureGenerators {
	/// <summary>
	/// Used by VoxelExtractor to fracture a object into sub segments
	/// </summary>
	public interface IFractureGenerator {
		/// <summary>
		/// Number of cells to generate
		/// </summary>
		int Cells { get; }
		/// <summary>
		/// Retrieve the ordered order of a cell
		/// </summary>
		/// <param name="x"></param>
		/// <param name="y"></param>
		/// <param name="z"></param>
		/// <returns></returns>
		int GetCellId( int x, int y, int z );
		/// <summary>
		/// Bounds of all cells
		/// </summary>
		IntRect[] CellBounds { get; }
		/// <summary>
		/// Rigidbody Mass
		/// </summary>
		float MassPerVolume { get; }
		/// <summary>
		/// Drag
		/// </summary>
		float Drag { get; }

		/// <summary>
		/// Shuffles current randomness
		/// </summary>
		void Reseed();
	}
}
