namespace VuexSharp
{
    /// <summary>
    /// A named change of a module's state: Apply returns the new state, which replaces the state of
    /// the module holding TState. It is found by its class name.
    /// </summary>
    public interface Mutation<TState, TPayload> where TState : State
    {
        TState Apply(TState state, TPayload payload);
    }
}
