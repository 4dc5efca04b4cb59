/*
 * Describes a cube item for the editor's node tree: it is named "Cube", has no icon, and offers
 * one Size property of type Vector3 that defaults to (1, 1, 1).
 */
using System.Collections.Generic;
using VoxelEditor.Nodes;
using VoxelEngine.VoxelEditor.Scenes;
using VoxelEngine;
using UnityEngine;

namespace VoxelEditor.Nodes.Primitives
{
	public class CubeNode : INodeItem
	{
		string INodeItem.Name
		{
			get { return "Cube"; }
		}

		string INodeItem.Icon {
			get { return null; }
		}

		void INodeItem.Process(ModelTreeNode node, VoxelData voxelData)
		{
		}

		IEnumerable<NodeProperty> INodeItem.GetProperties()
		{
			return new NodeProperty[] {
				new NodeProperty("Size", typeof (Vector3), Vector3.one)
			};
		}
	}
}
