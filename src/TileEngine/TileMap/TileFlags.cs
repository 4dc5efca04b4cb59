/*
 * Bit flags for a tile's state; setting both gives the value 3.
 */
using System;

namespace TileEngine.TileMap {
	[Flags]
	public enum TileFlags : int {
		None=0b00,
		Destroyed = 1,
		IgnoreBlockingInfo = 2,
	}

}
