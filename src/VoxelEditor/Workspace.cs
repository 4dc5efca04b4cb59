/*
 * Holds the workspace's open scenes, views, toolbars and tool windows in lists, plus one command
 * collection.
 */
using System.Collections.Generic;
using VoxelEngine;
using VoxelEngine.VoxelEditor.Scenes;

namespace VoxelEditor
{
	public class Workspace
	{
		List<Scene> _openScenes;
		List<View> _views;
		List<Toolbar> _toolbars;
		List<ToolWindow> _toolWindows;
		CommandCollection _commandCollection;
	}
}
