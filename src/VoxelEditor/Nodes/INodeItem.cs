/*
 * Contract for a named editor node: Process works on VoxelData for a ModelTreeNode, and
 * GetProperties lists its NodeProperty values.
 */
using System.Collections.Generic;
using VoxelEngine;
using VoxelEngine.VoxelEditor.Scenes;

namespace VoxelEditor.Nodes {
	public interface INodeItem {
		string Name { get; }
		string Icon { get; }
		void Process( ModelTreeNode node, VoxelData data );

		IEnumerable<NodeProperty> GetProperties();
	}
}
