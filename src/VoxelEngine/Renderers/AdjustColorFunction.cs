using UnityEngine;

namespace VoxelEngine.Renderers {
	/// <summary>
	/// Delegate for modifying a color
	/// </summary>
	public delegate Color32 AdjustColorFunction( ref Color32 color );
}
