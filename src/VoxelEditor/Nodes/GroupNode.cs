using VoxelEditor;
using System.Collections.Generic;

namespace VoxelEditor.Nodes
{
    /// <summary>
    /// Groups nodes together
    /// </summary>
    public class GroupNode : INodeItem
    {
        public string Name { get { return "Group"; } }

        public string Icon{ get { return null; } }

        public void Process(VoxelEngine.VoxelEditor.Scenes.ModelTreeNode node, VoxelEngine.VoxelData data)
        {
            foreach (var childNode in node.Nodes)
            {
                // Each child's item is handed its own node; all of them share the same voxel data.
                childNode.item.Process(childNode, data);
            }
        }

        IEnumerable<NodeProperty> INodeItem.GetProperties()
        {
            return new NodeProperty[0];
        }
    }
}
