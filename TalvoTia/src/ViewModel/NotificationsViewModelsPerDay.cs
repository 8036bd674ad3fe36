/*
 * Observable list of notification cells for one day, labelled by DateString, so a bound view
 * refreshes as cells are added or the label changes.
 */
using System;
using System.Collections.Generic;

namespace TalvoTia.ViewModel
{
	public class NotificationsViewModelsPerDay : System.Collections.ObjectModel.ObservableCollection<DisplayNotificationCell>
	{
		private string _DateString;
		public string DateString
		{
			get => _DateString;
			private set
			{
				// Raises PropertyChanged only on an ordinal difference, so setting the same label
				// again notifies nothing.
				if (!String.Equals(_DateString, value, StringComparison.Ordinal))
				{
					_DateString = value;
					OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(nameof(DateString)));
				}
			}
		}

		public NotificationsViewModelsPerDay() : base() { }
		public NotificationsViewModelsPerDay(string dateString) : base()
		{
			DateString = dateString;
		}

		public NotificationsViewModelsPerDay(string dateString, IEnumerable<DisplayNotificationCell> source) : base(source)
		{
			DateString = dateString;
		}

		public void ConcatenateWith(NotificationsViewModelsPerDay newVms)
		{
			// Adds cells one at a time, so each appended cell raises its own collection change;
			// this group keeps its own DateString.
			foreach(var item in newVms)
			{
				base.Add(item);
			}
		}
	}
}
