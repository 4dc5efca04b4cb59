/*
 * Declares an editor view type with no members of its own.
 */
using VoxelEngine;
using VoxelEngine.Renderers;

namespace VoxelEditor
{
	public class View
	{
	}
}
