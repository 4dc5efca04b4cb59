/*
 * Declares an editor toolbar type with no members of its own.
 */
using VoxelEngine.VoxelDataStructures;

namespace VoxelEditor
{
	public class Toolbar
	{
	}
	
}
