namespace VuexSharp
{
    /// <summary>
    /// The state held by one module.
    /// </summary>
    public interface State
    {
    }
}
