namespace GameEngine.Commands
{
    /// <summary>
    /// Interface for an object that can handle commands
    /// </summary>
    public interface ICommandProcessor
    {
        /// <summary>
        /// Handles an input command
        /// </summary>
        void HandleCommand(Command command);
    }
}
