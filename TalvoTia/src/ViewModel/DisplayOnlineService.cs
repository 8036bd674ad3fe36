/*
 * Holds one online service's id, name, website address and category for data binding, raising
 * PropertyChanged only when a setter receives a different value.
 */
using System;
using System.ComponentModel;
using Veltalix.Forms.ViewModel;

namespace TalvoTia.ViewModel
{
	public class DisplayOnlineService : DisplayListItem, INotifyPropertyChanged
	{
		#region Fields
		string _id;
		string _name;
		string _webSiteUrl;
		DisplayCategory _category;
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

		public string Name {
			get { return _name; }
			set {
				if (String.Equals(_name, value)) return;
				_name = value;
				OnPropertyChanged(nameof(Name));
			}
		}

		public string WebSiteUrl {
			get { return _webSiteUrl; }
			set {
				if (String.Equals(_webSiteUrl, value)) return;
				_webSiteUrl = value;
				OnPropertyChanged(nameof(WebSiteUrl));
			}
		}

		public DisplayCategory Category {
			get { return _category; }
			set {
				// The static Equals accepts nulls and otherwise uses DisplayCategory's own Equals
				// to decide whether the category changed.
				if (Equals(_category, value)) return;
				_category = value;
				OnPropertyChanged(nameof(Category));
			}
		}
		#endregion

		#region Property Changed
		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propertyName)
		{
			// The event is raised only when a listener is attached.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
		#endregion
	}
}
