/*
 * Module that owns the TcContextState used by the actions and mutations in this store. CreateState
 * gives it a fresh, empty instance, and DisposeState does nothing.
 */
using TalvoTia.Model;
using VuexSharp;

namespace TalvoTia.Store
{
    public class TcContextModule : ModuleBase<TcContextState, TalvoTiaState>
    {
        public TcContextModule(TalvoTiaStore store, MutationFactory mutationFactory, ActionFactory actionFactory)
            : base(store, mutationFactory, actionFactory)
        {
        }

        public override void CreateState()
        {
            State = new TcContextState();
        }

        public override void DisposeState()
        {
        }
    }
}
