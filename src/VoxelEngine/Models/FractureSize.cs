namespace VoxelEngine.Models {
	/// <summary>
	/// Export ModelSize hint
	/// </summary>
	public enum FractureSize {
		/// <summary>
		/// Normal block size
		/// </summary>
		Normal,
		/// <summary>
		/// Smaller
		/// </summary>
		Smaller,
		/// <summary>
		/// Larger
		/// </summary>
		Larger,
	}
}
