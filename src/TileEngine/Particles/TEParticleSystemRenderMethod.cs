namespace TileEngine.Particles {
	/// <summary>
	/// How to render the particle system
	/// </summary>
	public enum TEParticleSystemRenderMethod {
		/// <summary>
		/// A simple cube method
		/// </summary>
		Cube,
		/// <summary>
		/// Unity billboard and quads with out any local axis
		/// </summary>
		Billboard,
		/// <summary>
		/// Uses Dx11 shaders
		/// </summary>
		Dx11
	}
}
