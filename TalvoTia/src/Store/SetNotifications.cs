/*
 * Replaces the inbox list wholesale; the new state's constructor does the sorting.
 */
using VuexSharp;
using Veltalix.Forms.Model;
using System.Collections.Generic;

namespace TalvoTia.Store
{
	public class SetNotifications : Mutation<InboxState, IEnumerable<InboxItem>>
	{
		public InboxState Apply(InboxState state, IEnumerable<InboxItem> notifications)
		{
			return state.WithNotifications(notifications);
		}
	}
}
