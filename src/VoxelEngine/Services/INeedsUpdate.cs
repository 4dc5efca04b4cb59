namespace VoxelEngine.Services {
	/// <summary>
	/// Use with <see cref="GameEngine.Service&lt;TMessage&gt;"/>
	/// </summary>
	public interface INeedsUpdate {
		/// <summary>
		/// The Update method
		/// </summary>
		void Update();
	}
}
