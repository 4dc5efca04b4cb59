namespace TileEngine.TileMap {
	/// <summary>
	/// Called with a <see cref="Tile"/> when a tile event happens
	/// </summary>
	public delegate void TileEvent( Tile tile );
}
