namespace GameEngine.Commands
{
    /// <summary>
    /// Input command passed to a command processor or state machine.
    /// </summary>
    public class Command
    {
    }
}
