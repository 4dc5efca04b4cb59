namespace TileEngine {
	/// <summary>
	/// What part of a tile something is targeting.
	/// </summary>
	public enum TilePart {
		/// <summary>
		/// No part of a tile. A calculation result.
		/// </summary>
		None = 0,
		/// <summary>
		/// +Y top face of a tile
		/// </summary>
		Top = 0b00_0001, 
		/// <summary>
		/// +Z north face of a tile
		/// </summary>
		North = 0b00_0010,
		/// <summary>
		/// +X east face of a tile
		/// </summary>
		East = 0b00_0100,
		/// <summary>
		/// -Z south face of a tile
		/// </summary>
		South = 0b00_1000,
		/// <summary>
		/// -X west face of the tile
		/// </summary>
		West = 0b01_0000,
		/// <summary>
		/// -Y bottom face of a tile
		/// </summary>
		Bottom = 0b10_0000,
		/// <summary>
		/// A whole tile of types that have one. Anything but a Full tile type or walkable type.
		/// </summary>
		Center = 0b100_0000,
		/// <summary>
		/// All faces and non-walkable center of a tile.
		/// </summary>
		All = Top | North | East | South | West | Bottom | Center
	}
}
