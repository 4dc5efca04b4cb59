using System;
using VoxelEditor;

namespace VoxelEditor.Nodes
{
    /// <summary>
    /// Describes one editable property of a node: its name, the type the user edits and passes to
    /// run-time, and its default value.
    /// </summary>
    public class NodeProperty
    {
        public readonly string name;
        public readonly Type type;
        public readonly object defaultvalue;

        /// <summary>
        /// Describes a property of a node
        /// </summary>
        /// <param name="name">Name of the property</param>
        /// <param name="type">Value's type which user should edit and pass to run-time</param>
        /// <param name="defaultvalue">Default value for the property</param>
        public NodeProperty(string name, System.Type type, object defaultvalue)
        {
            this.name = name;
            this.type = type;
            this.defaultvalue = defaultvalue;
        }
    }
}
