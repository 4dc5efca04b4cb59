namespace VoxelEngine {
	/// <summary>
	/// Color using HSV instead of RGBA
	/// </summary>
	public struct HSVColor {
		/// <summary>
		/// Hue
		/// </summary>
		public float h;
		/// <summary>
		/// Saturation
		/// </summary>
		public float s;
		/// <summary>
		/// Value
		/// </summary>
		public float v;
		/// <summary>
		/// Alpha
		/// </summary>
		public float a;
	}
}
