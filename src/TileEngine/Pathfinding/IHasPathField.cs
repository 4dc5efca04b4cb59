namespace TileEngine.Pathfinding {
	/// <summary>
	/// A simple interface for something that contains a <see cref="PathField"/>
	/// </summary>
	public interface IHasPathField {
		/// <summary>
		/// Exposes the owner's PathField so pathfinding code can read it.
		/// </summary>
		PathField PathField { get; }
	}
}
