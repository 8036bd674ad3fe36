/*
 * Loads inbox content from the provider and commits it through the SetNotifications mutation,
 * which replaces the whole list and re-sorts it; the payload is ignored.
 */
using System;
using System.Threading.Tasks;
using VuexSharp;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Model;
using Veltalix.Extension;

namespace TalvoTia.Store
{
	public class PopulateInbox : VuexSharp.Action<InboxState, TalvoTiaState>
	{
		InboxProvider InboxProvider { get; }

		public PopulateInbox(InboxProvider inboxProvider)
		{
			InboxProvider = inboxProvider;
		}

		public async Task Execute(ActionContext<InboxState, TalvoTiaState> context, object payload)
		{
			var notifications = await InboxProvider.GetInboxContent();

			context.Commit(nameof(SetNotifications), notifications);
		}
	}
}
