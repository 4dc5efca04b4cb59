/*
 * Holds the undo history as a private list of command groups.
 */
using System.Collections.Generic;
using VoxelEngine;

namespace VoxelEditor
{
	public class UndoBuffer
	{
		private List<CommandGroup> _buffer;
	}
	
}
