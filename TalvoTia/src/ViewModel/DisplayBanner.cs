/*
 * Holds one banner's content, layout, colors and optional action for data binding. Each setter
 * stores a new value and raises PropertyChanged only when it differs, so reassigning the same
 * value triggers no refresh. The class stores these values without checking them against each
 * other; for example, ActionContent and TapCommand are kept whatever HasAction holds.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Veltalix.Forms.Model;

namespace TalvoTia.ViewModel
{
    public class DisplayBanner : INotifyPropertyChanged
    {
        #region Fields
        string _id;
        string _iconName;
        string _title;
        string _body;
        Thickness _customMargin;
        bool _hasAction;
        BannerActionType _actionType;
        string _actionContent;
        bool _mustUseTokenWithAction;
        Command _tapCommand;
        Color _backgroundColor;
        Color _textColor;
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

        public string IconName {
            get { return _iconName; }
            set
            {
                if (String.Equals(_iconName, value)) return;
                _iconName = value;
                OnPropertyChanged(nameof(IconName));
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

        public string Body {
            get { return _body; }
            set
            {
                if (String.Equals(_body, value)) return;
                _body = value;
                OnPropertyChanged(nameof(Body));
            }
        }

        public Thickness CustomMargin {
            get { return _customMargin; }
            set
            {
                // Thickness is a struct compared by its four sides, so a margin with equal sides
                // counts as unchanged.
                if (_customMargin == value) return;
                _customMargin = value;
                OnPropertyChanged(nameof(CustomMargin));
            }
        }

        public bool HasAction {
            get { return _hasAction; }
            set
            {
                if (_hasAction == value) return;
                _hasAction = value;
                OnPropertyChanged(nameof(HasAction));
            }
        }

        public BannerActionType ActionType {
            get { return _actionType; }
            set
            {
                // BannerActionType is compared with ==, which for an enum means by underlying
                // value.
                if (_actionType == value) return;
                _actionType = value;
                OnPropertyChanged(nameof(ActionType));
            }
        }

        public string ActionContent {
            get { return _actionContent; }
            set
            {
                if (String.Equals(_actionContent, value)) return;
                _actionContent = value;
                OnPropertyChanged(nameof(ActionContent));
            }
        }

        public bool MustUseTokenWithAction {
            get { return _mustUseTokenWithAction; }
            set
            {
                if (_mustUseTokenWithAction == value) return;
                _mustUseTokenWithAction = value;
                OnPropertyChanged(nameof(MustUseTokenWithAction));
            }
        }

        public Command TapCommand {
            get { return _tapCommand; }
            set
            {
                // The static object.Equals returns true when both are null or the same instance;
                // otherwise it defers to Command's own Equals.
                if (Equals(_tapCommand, value)) return;
                _tapCommand = value;
                OnPropertyChanged(nameof(TapCommand));
            }
        }

        public Color BackgroundColor {
            get { return _backgroundColor; }
            set
            {
                // Xamarin.Forms Color compares its components, so a new Color with the same values
                // raises no notification.
                if (_backgroundColor == value) return;
                _backgroundColor = value;
                OnPropertyChanged(nameof(BackgroundColor));
            }
        }

        public Color TextColor {
            get { return _textColor; }
            set
            {
                if (_textColor == value) return;
                _textColor = value;
                OnPropertyChanged(nameof(TextColor));
            }
        }
        #endregion

        #region Property Changed
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
