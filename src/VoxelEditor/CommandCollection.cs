using System;
using System.Collections.Generic;

namespace VoxelEditor
{
    /// <summary>
    /// Holds a collection of commands
    /// </summary>
    public class CommandCollection
    {
        Dictionary<string, Command> commands;

        /// <summary>
        /// Creates new instance
        /// </summary>
        public CommandCollection() 
        {
            this.commands = new Dictionary<string, Command>();
        }

        /// <summary>
        /// Add a command by instance
        /// </summary>
        public void Add(Command command)
        {
            // Keys are lowercased, and a second command with the same mapping silently replaces
            // the first.
            commands[command.Mapping.ToLowerInvariant()] = command;
        }

        /// <summary>
        /// Get command by mapping
        /// </summary>
        public Command GetByMapping(string mapping)
        {
            Command result;
            if (!commands.TryGetValue(mapping.ToLowerInvariant(), out result))
            {
                // Throws instead of returning null when nothing is registered for the mapping.
                throw new UnknownCommandException("Failed to find command by mapping '" + mapping + "'");
            }
            return result;
        }
    }
}
