using System.Collections.Generic;
using System.Threading.Tasks;
using VuexSharp.Core;

namespace VuexSharp
{
    /// <summary>
    /// Holds the root state and the modules. Commit and Dispatch find the mutation or action by
    /// its class name in the modules, and throw KeyNotFoundException when no module holds it.
    /// </summary>
    public abstract class Store<TState> where TState : RootState
    {
        public TState State { get; protected set; }

        public List<Module> Modules { get; protected set; } = new List<Module>();

        public abstract void InitializeStore();

        protected abstract void BindModules();

        /// <summary>
        /// Gives the bound modules their first states.
        /// </summary>
        protected void BootstrapModules()
        {
            InitState();
        }

        public abstract void InitState();

        public void Commit(string mutationName, object payload = null)
        {
            foreach (var module in Modules)
            {
                if (module.TryCommit(mutationName, payload))
                {
                    return;
                }
            }

            throw new KeyNotFoundException($"No module holds the mutation {mutationName}");
        }

        public Task Dispatch(string actionName, object payload = null)
        {
            foreach (var module in Modules)
            {
                if (module.TryDispatch(actionName, payload, out var execution))
                {
                    return execution;
                }
            }

            throw new KeyNotFoundException($"No module holds the action {actionName}");
        }
    }
}
