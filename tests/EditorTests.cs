/*
 * Tests the editor's command lookup by mapping, and how a model tree's group item processes child
 * nodes and lists properties. Two small test classes supply a command and a node item.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using VoxelEditor;
using VoxelEditor.Nodes;
using VoxelEditor.Nodes.Primitives;
using VoxelEngine;
using VoxelEngine.VoxelEditor.Scenes;
using Xunit;

namespace Tests
{
    public class EditorTests
    {
        class NamedCommand : Command
        {
            /// <summary>
            /// Apply and Rollback do nothing; only the mapping is used.
            /// </summary>
            public NamedCommand(string mapping) : base("tip", null, null, mapping) { }
            public override void Apply(CommandInfo info) { }
            public override void Rollback(CommandInfo info) { }
        }

        [Fact]
        public void CommandCollectionFindsByMappingWithoutCaseAndThrowsForUnknown()
        {
            var commands = new CommandCollection();
            var first = new NamedCommand("Edit.Undo");
            var second = new NamedCommand("EDIT.UNDO");
            commands.Add(first);
            Assert.Same(first, commands.GetByMapping("edit.undo"));
            commands.Add(second);
            // Mappings match ignoring case, and a later command with the same mapping is returned
            // in place of the earlier one.
            Assert.Same(second, commands.GetByMapping("Edit.Undo"));
            // An unknown mapping throws UnknownCommandException, whose message names it.
            var e = Assert.Throws<UnknownCommandException>(() => commands.GetByMapping("Edit.Redo"));
            Assert.Contains("Edit.Redo", e.Message);
        }

        class Recorder : INodeItem
        {
            public readonly List<ModelTreeNode> seen = new List<ModelTreeNode>();
            public string Name { get { return "Recorder"; } }
            public string Icon { get { return null; } }
            /// <summary>
            /// Records each node the group hands it, in call order.
            /// </summary>
            public void Process(ModelTreeNode node, VoxelData data) { seen.Add(node); }
            public IEnumerable<NodeProperty> GetProperties() { return new NodeProperty[0]; }
        }

        [Fact]
        public void ModelTreeGroupsNodesAndListsProperties()
        {
            var tree = new ModelTree();
            Assert.IsType<GroupNode>(tree.item);
            Assert.Equal("Group", tree.item.Name);
            Assert.Empty(tree.item.GetProperties());

            var recorder = new Recorder();
            var cube = new ModelTreeNode(new CubeNode());
            tree.Add(new ModelTreeNode(recorder));
            tree.Add(cube);
            Assert.Equal(2, tree.Nodes.Count());

            // The group hands each child's item its own node; a group inside a group ends.
            var inner = new ModelTreeNode(new GroupNode());
            inner.Add(new ModelTreeNode(recorder));
            tree.Add(inner);
            // Children are visited in the order added: the recorder node first, then the inner
            // group's recorder child; the cube adds nothing to seen.
            tree.item.Process(tree, null);
            Assert.Equal(new[] { tree.Nodes.First(), inner.Nodes.Single() }, recorder.seen);

            Assert.Equal("Cube", cube.item.Name);
            // A cube has one property, Size, a Vector3 that defaults to one.
            var size = Assert.Single(cube.item.GetProperties());
            Assert.Equal("Size", size.name);
            Assert.Equal(typeof(Vector3), size.type);
            Assert.Equal(Vector3.one, size.defaultvalue);
        }
    }
}
