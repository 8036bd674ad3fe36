/*
 * Marks an item read through the provider, then commits SetNotificationAsRead with its id so local
 * state matches. Payloads that are not an InboxItem are ignored.
 */
using System;
using System.Threading.Tasks;
using VuexSharp;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Model;
using Veltalix.Extension;

namespace TalvoTia.Store
{
	public class StoreNotificationAsRead : VuexSharp.Action<InboxState, TalvoTiaState>
	{
		InboxProvider InboxProvider { get; }

		public StoreNotificationAsRead(InboxProvider inboxProvider)
		{
			InboxProvider = inboxProvider;
		}

		public Task Execute(ActionContext<InboxState, TalvoTiaState> context, object payload)
		{
			if (payload is InboxItem item)
			{
				InboxProvider.MarkInboxItemAsRead(item);
				context.Commit(nameof(SetNotificationAsRead), item.Id);
			}
			return Task.CompletedTask;
		}
	}
}
