/*
 * Registers the inbox state slice with the store. The slice starts empty, built from null
 * notifications, and nothing is released on disposal.
 */
using Veltalix.Forms.Model;
using VuexSharp;
using Veltalix.Extension;

namespace TalvoTia.Store
{
	public class InboxModule : ModuleBase<InboxState, TalvoTiaState>
	{
		public InboxModule(TalvoTiaStore store, MutationFactory mutationFactory, ActionFactory actionFactory) : base(store, mutationFactory, actionFactory)
		{
		}

		public override void CreateState() 
		{
			State = new InboxState(null);
		}

		public override void DisposeState()
		{
		}
	}
}
