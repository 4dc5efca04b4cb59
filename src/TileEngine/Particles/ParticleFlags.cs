using System;

namespace TileEngine.Particles {
	// Do not move since this is stored and saved

	/// <summary>
	/// Used to determine how to process a particle
	/// </summary>
	[Flags]
	public enum ParticleFlags : byte {
		/// <summary>
		/// None
		/// </summary>
		None = 0,
		/// <summary>
		/// If the particle is alive, if not this particle will be re-used
		/// </summary>
		IsAlive = 0b00_00_00_01,
		/// <summary>
		/// Whether or not to ignore gravity
		/// </summary>
		NoGravity = 0b0_000_0010,
		/// <summary>
		/// If it's a splatter type particle, such as a bullet that breaks itself to create damage
		/// </summary>
		IsSplatter = 0b00_00_0100,
		/// <summary>
		/// If the particle should not collide with anything
		/// </summary>
		NoCollisions = 0b00_00_1000,
		/// <summary>
		/// Collide with props as well as any tileMap or terrain collision
		/// </summary>
		CollideWithProps = 0b00_01_00_00,
		/// <summary>
		/// Destroy this particle on collisions
		/// </summary>
		DestroyOnCollision = 0b00_10_00_00,
		/// <summary>
		/// Does not move at all
		/// </summary>
		IsStatic = 0b01_00_00_00,
	}

	/// <summary>
	/// Special flags to handle Particles
	/// </summary>
	[Flags]
	public enum TEParticleFlag {
		/// <summary>
		/// None
		/// </summary>
		None = 0,
		/// <summary>
		/// Is Alive
		/// </summary>
		Alive = 1,
		/// <summary>
		/// is Splatter
		/// </summary>
		Splatter = 2,
		/// <summary>
		/// ignores movement calculations
		/// </summary>
		Static = 4,
		/// <summary>
		/// destroy it on any collision detection
		/// </summary>
		DestroyOnCollision = 8,
		/// <summary>
		/// No collision detection
		/// </summary>
		NoCollisions = 16,
		/// <summary>
		/// ignore gravity
		/// </summary>
		NoGravity = 32,
		/// <summary>
		/// Should collide with props when tilemap checks
		/// </summary>
		CollidesWithProps = 64,
	}
}
