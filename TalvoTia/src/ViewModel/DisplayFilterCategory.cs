/*
 * Holds one filter category's identifiers, display name and outer margin for data binding. Each
 * setter raises PropertyChanged only when the new value differs from the stored one.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace TalvoTia.ViewModel
{
	public class DisplayFilterCategory : INotifyPropertyChanged
	{
		#region Fields
		string _id;
		string _displayName;
		string _invariantName;
		Thickness _externalMargin;
		string _retailerIdEquatable;
		#endregion

		#region Properties
		public string Id {
			get { return _id; }
			set {
				if (String.Equals(_id, value)) return;
				_id = value;
				OnPropertyChanged(nameof(Id));
			}
		}

		public string DisplayName {
			get { return _displayName; }
			set {
				if (String.Equals(_displayName, value)) return;
				_displayName = value;
				OnPropertyChanged(nameof(DisplayName));
			}
		}

		public string InvariantName {
			get { return _invariantName; }
			set {
				if (String.Equals(_invariantName, value)) return;
				_invariantName = value;
				OnPropertyChanged(nameof(InvariantName));
			}
		}

		public Thickness ExternalMargin {
			get { return _externalMargin; }
			set {
				// Thickness is compared side by side, so assigning an equal margin does not
				// notify.
				if (_externalMargin == value) return;
				_externalMargin = value;
				OnPropertyChanged(nameof(ExternalMargin));
			}
		}

		public string RetailerIdEquatable {
			get { return _retailerIdEquatable; }
			set {
				// Like the other string properties, this compares by value, with null equal only
				// to null.
				if (String.Equals(_retailerIdEquatable, value)) return;
				_retailerIdEquatable = value;
				OnPropertyChanged(nameof(RetailerIdEquatable));
			}
		}
		#endregion

		#region Property Changed
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			// Raising is skipped when nothing has subscribed to PropertyChanged.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
