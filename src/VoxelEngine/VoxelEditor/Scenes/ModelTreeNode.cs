/*
 * Tree node holding one INodeItem and an ordered list of child nodes. The parameterless
 * constructor wraps a new GroupNode. Children can only be appended, and are exposed as an
 * enumeration.
 */
using System.Collections.Generic;
using VoxelEngine.Renderers;
using VoxelPhysics;
using VoxelEngine;
using VoxelEngine.VoxelDataStructures;
using UnityEngine;
using VoxelEditor.Nodes;

namespace VoxelEngine.VoxelEditor.Scenes
{
    public class ModelTreeNode
    {
        public INodeItem item;
        private List<ModelTreeNode> children;
        string readableName;
        Vector3 min, max, center;
        public ModelTreeNode() : this(new GroupNode()) { }
        public ModelTreeNode(INodeItem item)
        {
            this.item = item;
            children = new List<ModelTreeNode>();
        }

        public IEnumerable<ModelTreeNode> Nodes { get { return children; } }

        public void Add(ModelTreeNode node) { children.Add(node); }
    }
}
