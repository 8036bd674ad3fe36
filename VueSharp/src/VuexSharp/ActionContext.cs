using System.Threading.Tasks;

namespace VuexSharp
{
    /// <summary>
    /// What an action sees: the live state of its module, the root state, and the store's commit
    /// and dispatch.
    /// </summary>
    public class ActionContext<TState, TRootState> where TState : State where TRootState : RootState
    {
        private ModuleBase<TState, TRootState> Module { get; }

        private Store<TRootState> Store { get; }

        public TState State => Module.State;

        public TRootState RootState => Store.State;

        public ActionContext(ModuleBase<TState, TRootState> module, Store<TRootState> store)
        {
            Module = module;
            Store = store;
        }

        public void Commit(string mutationName, object payload = null)
        {
            Store.Commit(mutationName, payload);
        }

        public Task Dispatch(string actionName, object payload = null)
        {
            return Store.Dispatch(actionName, payload);
        }
    }
}
