namespace TileEngine.Particles {
	/// <summary>
	/// Called when a Particle is added to the ParticleSystem
	/// </summary>
	public delegate void AddParticleHandler( ref Particle particle );
}
