/*
 * Exercises the VuexSharp store, both through a small counter store built here and through the
 * app's own store. NewStore binds the counter module, bootstraps it and builds a root state whose
 * CounterState reads the module's current state through the store, so every assertion sees the
 * latest commit. Mutations return a new CounterState rather than changing the old one. Actions
 * reach mutations by name through their context, and names are looked up separately per kind.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VuexSharp;
using Xunit;

namespace TalvoTia.Tests
{
    public class StoreTests
    {
        public readonly struct CounterState : State
        {
            public int Count { get; }

            public CounterState(int count)
            {
                Count = count;
            }
        }

        public class CounterRootState : RootState
        {
            public CounterStore Store { get; }

            public CounterState CounterState => Store.CounterModule.State;

            public CounterRootState(CounterStore store)
            {
                Store = store;
            }
        }

        public class AddToCounter : Mutation<CounterState, int>
        {
            /// <summary>
            /// Builds a new struct from the old count; for example, a count of 1 plus an amount of
            /// 2 gives 3.
            /// </summary>
            public CounterState Apply(CounterState state, int amount) => new CounterState(state.Count + amount);
        }

        public class AddTwiceToCounter : Action<CounterState, CounterRootState>
        {
            /// <summary>
            /// With a payload of 2 on the starting count of 1, the first commit leaves 3 and the
            /// second adds that 3, which is where the test's 6 comes from.
            /// </summary>
            public async Task Execute(ActionContext<CounterState, CounterRootState> context, object payload)
            {
                context.Commit(nameof(AddToCounter), payload);
                // Both commits must finish before the test asserts, and the test gets that by
                // awaiting Dispatch.
                await Task.Yield();
                // context.State is read after the first commit, so it already holds the updated
                // count.
                context.Commit(nameof(AddToCounter), context.State.Count);
            }
        }

        public class CounterModule : ModuleBase<CounterState, CounterRootState>
        {
            public CounterModule(CounterStore store) : base(store, new MutationFactoryActivator(), new ActivatorActionFactory())
            {
            }

            /// <summary>
            /// The starting value of 1 is what NamesThatNoModuleHoldsThrow expects to find
            /// unchanged.
            /// </summary>
            public override void CreateState() => State = new CounterState(1);

            public override void DisposeState()
            {
            }
        }

        public class ActivatorActionFactory : ActionFactory
        {
            /// <summary>
            /// Needs a parameterless constructor on each action type, which AddTwiceToCounter has.
            /// </summary>
            public object CreateAction(System.Type actionType) => System.Activator.CreateInstance(actionType);
        }

        public class CounterStore : Store<CounterRootState>
        {
            public CounterModule CounterModule { get; private set; }

            public override void InitializeStore()
            {
                // BindModules sets Modules, so it has to run before the bootstrap that uses them.
                BindModules();
                BootstrapModules();
            }

            protected override void BindModules()
            {
                CounterModule = new CounterModule(this);
                Modules = new List<VuexSharp.Core.Module> { CounterModule };
            }

            public override void InitState()
            {
                foreach (var module in Modules)
                {
                    module.CreateState();
                }
                // The root state is built after the module states exist and holds the store
                // itself, so later commits show through it.
                State = new CounterRootState(this);
            }
        }

        private static CounterStore NewStore()
        {
            var store = new CounterStore();
            store.InitializeStore();
            return store;
        }

        [Fact]
        public void CommitAppliesTheAppsNamedMutationToItsModuleState()
        {
            // The app's real store, given the same factories as the test store.
            var store = new TalvoTia.Store.TalvoTiaStore(new MutationFactoryActivator(), new ActivatorActionFactory());
            store.InitializeStore();

            store.Commit("SetComesFromSystemSettings", true);

            Assert.True(store.State.TcContextState.ComesFromSystemSettings);
        }

        [Fact]
        public async Task DispatchRunsTheNamedActionWhichCommitsThroughItsContext()
        {
            var store = NewStore();

            await store.Dispatch("AddTwiceToCounter", 2);

            Assert.Equal(6, store.State.CounterState.Count);
        }

        [Fact]
        public async Task NamesThatNoModuleHoldsThrow()
        {
            var store = NewStore();

            // An action name is not a mutation name and a mutation name is not an action name, so
            // both calls fail and the count keeps its starting value.
            Assert.Throws<KeyNotFoundException>(() => store.Commit("AddTwiceToCounter", 1));
            await Assert.ThrowsAsync<KeyNotFoundException>(() => store.Dispatch("AddToCounter"));
            Assert.Equal(1, store.State.CounterState.Count);
        }
    }
}
