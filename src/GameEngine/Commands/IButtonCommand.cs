using UnityEngine;
namespace GameEngine.Commands
{
    /// <summary>
    /// Provides access to a GUIButton
    /// </summary>
    public interface IButtonCommand
    {
        /// <summary>
        /// Value this button sends with its command.
        /// </summary>
        int value { get; }
        object button { get; }
    }
}
