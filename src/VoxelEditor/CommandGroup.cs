using System.Collections.Generic;

namespace VoxelEditor
{
    /// <summary>
    /// Used to describe which commands are shown in ui.
    /// 
    /// Registry contains shared commands for all editors, commands describe an implementation of the commands in different editors.
    /// </summary>
    public class CommandGroup
    {
        /// <summary>
        /// The commands this group shows, in display order.
        /// </summary>
        private List<CommandInfo> commands;
    }
}
