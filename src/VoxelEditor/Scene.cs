/*
 * Keeps a scene's undo buffer and its list of model trees as private state.
 */
using System.Collections.Generic;
using VoxelEngine.VoxelEditor.Scenes;
using VoxelEngine;
using VoxelEngine.Renderers;
using UnityEngine;

namespace VoxelEditor
{
	public class Scene
	{
		private UndoBuffer _undoBuffer;
		private List<ModelTree> _modelTrees;
	}
}
