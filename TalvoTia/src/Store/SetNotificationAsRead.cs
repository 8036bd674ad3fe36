/*
 * Marks one notification as read by its id and returns the state unchanged when no item matches.
 */
using System;
using System.Linq;

using VuexSharp;
using Veltalix.Forms.Model;
using System.Collections.Immutable;
using Veltalix.Forms.Model.Core;

namespace TalvoTia.Store
{
	public class SetNotificationAsRead : Mutation<InboxState, string>
	{
		public InboxState Apply(InboxState state, string id)
		{
			var maybeNotificationToReplace = state.Notifications.Where(n => n.Id == id)
												   .Cast<InboxItem?>()
												   .FirstOrDefault();
			if (maybeNotificationToReplace is InboxItem notificationToReplace)
			{
				var replacedNotification = notificationToReplace.WithIsRead(true);
				// Swaps the first equal element; WithNotifications then re-sorts, so the item's
				// position follows SentDate, not its old index.
				var updatedNotifications = state.Notifications.Replace(notificationToReplace, replacedNotification);
				state = state.WithNotifications(updatedNotifications);
			}
			return state;
		}
	}
}
