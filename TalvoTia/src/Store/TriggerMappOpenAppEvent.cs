/*
 * Sends an event named "Open App" through the inbox provider; the store context and payload are
 * unused, and no state is changed.
 */
using System;
using System.Threading.Tasks;

using VuexSharp;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Model;
using Veltalix.Extension;

namespace TalvoTia.Store
{
	public class TriggerMappOpenAppEvent: VuexSharp.Action<InboxState, TalvoTiaState>
	{
		InboxProvider InboxProvider { get; }

		public TriggerMappOpenAppEvent(InboxProvider inboxProvider)
		{
			InboxProvider = inboxProvider;
		}

		public async Task Execute(ActionContext<InboxState, TalvoTiaState> context, object payload)
		{
			InboxProvider.TriggerEvent(eventName: "Open App");
		}
	}
}
