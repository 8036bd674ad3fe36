/*
 * Holds one gift card item's image, action target, token flag and tap command for data binding.
 * Every setter raises PropertyChanged only when the value changes.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace TalvoTia.ViewModel
{
	public class DisplayGiftCardCoverFlowItem : INotifyPropertyChanged
	{
		#region Fields
		string _id;
		string _cardImageUri;
		string _actionUri;
		bool _hasToken;
		Command _tapCommand;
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

		public string CardImageUri {
			get { return _cardImageUri; }
			set {
				if (String.Equals(_cardImageUri, value)) return;
				_cardImageUri = value;
				OnPropertyChanged(nameof(CardImageUri));
			}
		}

		public string ActionUri {
			get { return _actionUri; }
			set {
				if (String.Equals(_actionUri, value)) return;
				_actionUri = value;
				OnPropertyChanged(nameof(ActionUri));
			}
		}

		public bool HasToken {
			get { return _hasToken; }
			set {
				// A bool comparison, so only a real flip from false to true, or back, notifies
				// listeners.
				if (_hasToken == value) return;
				_hasToken = value;
				OnPropertyChanged(nameof(HasToken));
			}
		}

		public Command TapCommand {
			get { return _tapCommand; }
			set
			{
				// The static Equals treats two nulls as equal and checks the command's own Equals
				// otherwise, so reassigning the same command is ignored.
				if (Equals(_tapCommand, value)) return;
				_tapCommand = value;
				OnPropertyChanged(nameof(TapCommand));
			}
		}
		#endregion

		#region Property Changed
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
