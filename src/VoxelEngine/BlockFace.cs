namespace VoxelEngine {
	/// <summary>
	/// Block Face information for shading and other orientation requirements
	/// </summary>
	public enum BlockFace {
		/// <summary>
		/// -Z direction
		/// </summary>
		North = 0,
		/// <summary>
		/// +Z direction
		/// </summary>
		South = 1,
		/// <summary>
		/// +X direction
		/// </summary>
		East = 2,
		/// <summary>
		/// +Y direction
		/// </summary>
		Top = 3,
		/// <summary>
		/// -X direction
		/// </summary>
		West = 4,
		/// <summary>
		/// -Y direction
		/// </summary>
		Bottom = 5,
		/// <summary>
		/// Not Used
		/// </summary>
		Unknown = 6
	}
}
