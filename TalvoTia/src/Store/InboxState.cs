/*
 * Immutable inbox state that keeps notifications in display order and is rebuilt whole whenever
 * the list changes, with a lookup by id.
 */
using System.Linq;

using VuexSharp;
using Veltalix.Forms.Model;
using System.Collections.Generic;
using System.Collections.Immutable;
using Veltalix.Extension;

namespace TalvoTia.Store
{
	public readonly struct InboxState : State
	{
		public ImmutableArray<InboxItem> Notifications { get; }

		public InboxState(IEnumerable<InboxItem> notifications)
		{
			if (notifications != null)
			{
				// Items with no SentDate come first, because true sorts above false when
				// descending, then newest SentDate first; e.g. dates 2 and 5 plus an unset one
				// give unset, 5, 2.
				Notifications = notifications.OrderByDescending(o => !o.SentDate.HasValue).ThenByDescending(o => o.SentDate).ToSafeImmutableArray();
			}
			else
			{
				Notifications = notifications.ToSafeImmutableArray();
			}
		}

		public InboxState WithNotifications(IEnumerable<InboxItem> notifications) => new InboxState(notifications);

		public InboxItem? GetInboxItemById(string itemId)
		{
			foreach (var notif in Notifications)
			{
				// Linear scan where the first match wins; null means no item has that id.
				if (notif.Id == itemId)
				{
					return notif;
				}
			}
			return null;
		}
	}
}
