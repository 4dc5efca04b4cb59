/*
 * Declares an editor tool window type with no members of its own.
 */
using VoxelEngine;
using UnityEngine;

namespace VoxelEditor
{
	public class ToolWindow 
	{
	}
}
