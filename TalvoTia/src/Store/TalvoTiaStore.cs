/*
 * Root store that owns the profile, context and inbox modules and builds the root state over them.
 * The constructor calls InitState before BindModules has run in the shown code. InitializeStore
 * then binds the modules and calls BootstrapModules. Each module is created with this store and
 * the shared mutation and action factories.
 */
using System.Collections.Generic;
using System.Linq;
using VuexSharp;
using VuexSharp.Core;

namespace TalvoTia.Store
{
    public class TalvoTiaStore : Store<TalvoTiaState>
    {
        public ProfileModule ProfileModule { get; private set; }

        public TcContextModule TcContextModule { get; private set; }

        public InboxModule InboxModule { get; private set; }

        private MutationFactory MutationFactory { get; }

        private ActionFactory ActionFactory { get; }

        public TalvoTiaStore(MutationFactory mutationFactory, ActionFactory actionFactory)
        {
            MutationFactory = mutationFactory;
            ActionFactory = actionFactory;

            InitState();
        }

        public override void InitializeStore()
        {
            BindModules();

            BootstrapModules();
        }

        protected override void BindModules()
        {
            ProfileModule = new ProfileModule(this, MutationFactory, ActionFactory);

            TcContextModule = new TcContextModule(this, MutationFactory, ActionFactory);

            InboxModule = new InboxModule(this, MutationFactory, ActionFactory);

            // The order of this list is the order in which InitState creates module states.
            Modules = new List<Module> { ProfileModule, TcContextModule, InboxModule };
        }

        public override void InitState()
        {
            // Module states are skipped when no modules are bound; the root state below is still
            // created.
            if (Modules != null && Modules.Any())
            {
                foreach (Module module in Modules)
                {
                    module.CreateState();
                }
            }

            State = new TalvoTiaState(this);
        }
    }
}
