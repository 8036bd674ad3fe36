namespace VuexSharp
{
    /// <summary>
    /// The state of a whole store, which reads the states of its modules.
    /// </summary>
    public interface RootState
    {
    }
}
