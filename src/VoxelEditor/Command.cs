namespace VoxelEditor
{
    /// <summary>
    /// Base class for all editor commands
    /// </summary>
    public abstract class Command
    {
        /// <summary>
        /// Tooltip description of the command
        /// </summary>
        public string tooltip;

        /// <summary>
        /// Path to small icon asset
        /// </summary>
        public string smallIcon;

        /// <summary>
        /// Path to large icon asset
        /// </summary>
        public string largeIcon;

        /// <summary>
        /// Key used by CommandCollection to register and look up this command, matched without
        /// regard to case.
        /// </summary>
        private string mapping;

        /// <summary>
        /// Creates new instance
        /// </summary>
        public Command(string tooltip, string smallIcon, string largeIcon, string mapping)
        {
            this.tooltip = tooltip;
            this.smallIcon = smallIcon;
            this.largeIcon = largeIcon;
            this.mapping = mapping;
        }

        /// <summary>
        /// Apply command
        /// </summary>
        public abstract void Apply(CommandInfo info);

        /// <summary>
        /// Rollback command
        /// </summary>
        public abstract void Rollback(CommandInfo info);

        /// <summary>
        /// Get command mapping
        /// </summary>
        public string Mapping { get { return mapping; } }
    }
}
