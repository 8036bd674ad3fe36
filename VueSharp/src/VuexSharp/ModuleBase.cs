/*
 * Routes commits and dispatches by name to one module's mutation and action classes, found by
 * reflection. Each name-to-type map is built on first use and then reused. A commit replaces State
 * with what Apply returns from the current state and payload; a dispatch creates an action through
 * the factory. Both return false for an unknown name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VuexSharp.Core;
using VuexSharp.Extension;

namespace VuexSharp
{
    /// <summary>
    /// A module owns one state. It holds the mutations that implement Mutation&lt;TState, _&gt; and
    /// the actions that implement Action&lt;TState, TRootState&gt;, found by class name in the
    /// assemblies of the module and of its state.
    /// </summary>
    public abstract class ModuleBase<TState, TRootState> : Module where TState : State where TRootState : RootState
    {
        public TState State { get; protected set; }

        protected Store<TRootState> Store { get; }

        protected MutationFactory MutationFactory { get; }

        protected ActionFactory ActionFactory { get; }

        private Dictionary<string, Type> mutationTypes;

        private Dictionary<string, Type> actionTypes;

        protected ModuleBase(Store<TRootState> store, MutationFactory mutationFactory, ActionFactory actionFactory)
        {
            Store = store;
            MutationFactory = mutationFactory;
            ActionFactory = actionFactory;
        }

        public abstract void CreateState();

        public abstract void DisposeState();

        public bool TryCommit(string mutationName, object payload)
        {
            // A mutation belongs here when its Mutation interface's first type argument is TState;
            // the payload type may be anything.
            mutationTypes ??= FindTypes(typeof(Mutation<,>), i => i.GetGenericArguments()[0] == typeof(TState));

            if (!mutationTypes.TryGetValue(mutationName, out var mutationType))
            {
                return false;
            }

            // Apply is taken from the matching closed interface because the payload type is only
            // known at run time. FindTypes kept only types that have such an interface, so First
            // finds one.
            var apply = mutationType.GetInterfaces()
                .First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(Mutation<,>) && i.GetGenericArguments()[0] == typeof(TState))
                .GetMethod(nameof(Mutation<TState, object>.Apply));

            State = (TState)apply.Invoke(MutationFactory.CreateMutation(mutationType), new object[] { State, payload });

            return true;
        }

        public bool TryDispatch(string actionName, object payload, out Task execution)
        {
            // An action must implement exactly Action<TState, TRootState>, so one written for
            // another root state is not found.
            actionTypes ??= FindTypes(typeof(Action<,>), i => i == typeof(Action<TState, TRootState>));

            if (!actionTypes.TryGetValue(actionName, out var actionType))
            {
                execution = null;
                return false;
            }

            var action = (Action<TState, TRootState>)ActionFactory.CreateAction(actionType);

            execution = action.Execute(new ActionContext<TState, TRootState>(this, Store), payload);

            return true;
        }

        private Dictionary<string, Type> FindTypes(Type openType, Func<Type, bool> isForThisModule)
        {
            // Distinct keeps one assembly from being scanned twice when module and state share it;
            // ToDictionary throws if two matching classes share a short name.
            return new[] { GetType().Assembly, typeof(TState).Assembly }.Distinct()
                .SelectMany(a => openType.GetAllImplementingTypes(a))
                .Where(t => t.GetInterfaces().Any(i => i.IsGenericType && i.GetGenericTypeDefinition() == openType && isForThisModule(i)))
                .ToDictionary(t => t.Name);
        }
    }
}
