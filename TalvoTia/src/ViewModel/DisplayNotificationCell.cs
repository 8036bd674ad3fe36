/*
 * Holds one notification row's texts, sent date, read flag and optional colors for data binding.
 * The colors are nullable System.Drawing colors, so null means no color is set. Each setter raises
 * this class's PropertyChanged only when the new value differs from the current one.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Veltalix.Forms.ViewModel;

namespace TalvoTia.ViewModel
{
    public class DisplayNotificationCell : DisplayListItem, INotifyPropertyChanged
    {
        #region Fields
        string _id;
        string _title;
        string _subtitle;
        DateTime? _sentDate;
        bool _hasBeenRead;
        Color? _badgeColor;
        Color? _backgroundColor;
        #endregion

        #region Properties
        public string Id {
            get { return _id; }
            set
            {
                if (String.Equals(_id, value)) return;
                _id = value;
                OnPropertyChanged(nameof(Id));
            }
        }

        public string Title {
            get { return _title; }
            set
            {
                if (String.Equals(_title, value)) return;
                _title = value;
                OnPropertyChanged(nameof(Title));
            }
        }

        public string Subtitle {
            get { return _subtitle; }
            set
            {
                if (String.Equals(_subtitle, value)) return;
                _subtitle = value;
                OnPropertyChanged(nameof(Subtitle));
            }
        }

        public DateTime? SentDate {
            get { return _sentDate; }
            set {
                // Nullable.Equals treats two nulls as equal and null versus a date as different,
                // so clearing a set date still notifies. The current value is read through the
                // getter, which returns the field.
                if (Nullable.Equals(SentDate, value)) return;
                _sentDate = value;
                OnPropertyChanged(nameof(SentDate));
            }
        }

        public bool HasBeenRead {
            get { return _hasBeenRead; }
            set
            {
                if (_hasBeenRead == value) return;
                // The read flag changes only on a real flip, so marking an already read cell as
                // read raises no event.
                _hasBeenRead = value;
                OnPropertyChanged(nameof(HasBeenRead));
            }
        }

        public Color? BadgeColor {
            get { return _badgeColor; }
            set
            {
                // The same nullable rule holds for colors: null versus a color counts as a change,
                // and two equal colors do not.
                if (Nullable.Equals(BadgeColor, value)) return;
                _badgeColor = value;
                OnPropertyChanged(nameof(BadgeColor));
            }
        }

        public Color? BackgroundColor {
            get { return _backgroundColor; }
            set
            {
                if (Nullable.Equals(BackgroundColor, value)) return;
                _backgroundColor = value;
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }

        #endregion

        #region Property Changed
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call raises nothing when no listener is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
