namespace TileEngine {
	// Do not change the order of these values.

	/// <summary>
	/// Facing face of a tile
	/// </summary>
	public enum TileFacing {
		/// <summary>
		/// This is not normal facing and mainly used for special tiles such as displacement boards or doors
		/// </summary>
		None,
		/// <summary>
		/// This is +X, East facing, the default facing of most tiles.
		/// </summary>
		East,
		/// <summary>
		/// This is  +Z, South facing
		/// </summary>
		South,
		/// <summary>
		/// This is -X, West facing
		/// </summary>
		West,
		/// <summary>
		/// This is -Z, North facing
		/// </summary>
		North,
	}


	/// <summary>
	/// Used for holding the mirror flipping of a tile to get rid of additional values
	/// </summary>
	public enum TileMirror {
		/// <summary>
		/// Tile is not mirrored
		/// </summary>
		None = 0b000,

		/// <summary>
		/// Tile is mirrored on the X axis (north-south)
		/// </summary>
		FlipX = 0b001,

		/// <summary>
		/// Tiles is mirrored on the Z axis (east-west)
		/// </summary>
		FlipZ = 0b010,

		/// <summary>
		/// Tile is mirrored on the Y axis (top-bottom)
		/// </summary>
		FlipY = 0b100,

		/// <summary>
		/// Lateral mirror, mirrors across both X and Z
		/// </summary>
		FlipXZ = 0b011,

	}
}
