namespace GameEngine.States
{
    /// <summary>
    /// Game state held on an IStateMachine's stack.
    /// </summary>
    public class State
    {
    }
}
