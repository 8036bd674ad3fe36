using System.Threading.Tasks;

namespace VuexSharp
{
    /// <summary>
    /// A named piece of work of the module holding TState; it changes state only by committing
    /// mutations through its context. It is found by its class name.
    /// </summary>
    public interface Action<TState, TRootState> where TState : State where TRootState : RootState
    {
        Task Execute(ActionContext<TState, TRootState> context, object payload);
    }
}
