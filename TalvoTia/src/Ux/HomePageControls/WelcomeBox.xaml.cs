/*
 * A home-page header view that shows a localized greeting with a name, a notifications button with
 * a badge, and a loading state. The host supplies the tap callback through Configure, the name
 * through Initialize or Update(name), and the format string through ApplyLocalization. The
 * greeting text is rebuilt whenever one of these two values arrives and the other is already
 * present, so name and localization may come in either order. Loading state lives in the nested
 * Context, which is the view's BindingContext, and Update(ControlState) drives its flags.
 */
using System;
using System.ComponentModel;
using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Model.Core;
using NGettext;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux.HomePageControls
{
    public partial class WelcomeBox : ContentView, LocalizableElement
    {
        /// <summary>
        /// Callback stored by Configure; while it is null, a tap on the notifications button does
        /// nothing.
        /// </summary>
        private PushablePresenter.PushDelegate OnNotificationsButtonTapped;
        
        #region Visual Behavior (Normal)

        /// <summary>
        /// Set only for the duration of the tap callback, so a tap raised again from inside that
        /// call is dropped.
        /// </summary>
        private bool _isActing;

        bool IsActing
        {
            get => _isActing;
            set
            {
                if( _isActing == value ) return;
                _isActing = value;
                OnPropertyChanged(nameof(IsActing));
            }
        }
        #endregion

        #region Data Behavior (LocalizedWelcomeFormatString)

        private string _localizedWelcomeFormatString = null;

        private string LocalizedWelcomeFormatString
        {
            get => _localizedWelcomeFormatString;
            set
            {
                // The ordinal check skips the change notification when an identical string is
                // assigned again.
                if (string.Equals(_localizedWelcomeFormatString, value, StringComparison.Ordinal))
                    return;

                _localizedWelcomeFormatString = value;
                OnPropertyChanged(nameof(LocalizedWelcomeFormatString));
            }
        }

        #endregion

        #region Data Behavior (WelcomeValue)

        private string _welcomeValue = null;

        private string WelcomeValue
        {
            get => _welcomeValue;
            set
            {
                if (string.Equals(_welcomeValue, value, StringComparison.Ordinal))
                    return;

                _welcomeValue = value;
                OnPropertyChanged(nameof(WelcomeValue));
            }
        }

        #endregion
        
        #region Data Behavior (OwnContext)

        private Context _ownContext;

        private Context OwnContext
        {
            get => _ownContext;
            set
            {
                if (Equals(_ownContext, value))
                    return;

                _ownContext = value;
                OnPropertyChanged(nameof(OwnContext));
            }
        }

        #endregion

        public WelcomeBox()
        {
            // Both fields already start null, so these assignments return early and raise no
            // notification.
            LocalizedWelcomeFormatString = null;
            WelcomeValue = null;
            InitializeComponent();

            // Assigned after InitializeComponent, so bindings declared in the view resolve against
            // this Context.
            OwnContext = new Context();
            BindingContext = OwnContext;
        }

        public void Configure(PushablePresenter.PushDelegate onNotificationsButtonTapped)
        {
            OnNotificationsButtonTapped = onNotificationsButtonTapped;
        }

        public void Initialize(string name, bool notificationsButtonIsVisible, bool notificationsBadgeIsVisible)
        {
            WelcomeValue = name;
            // Formats only once localization has arrived; if it has not, ApplyLocalization builds
            // the text later. For example, "Ciao {0}" with "Guest" gives "Ciao Guest".
            if( !string.IsNullOrEmpty(LocalizedWelcomeFormatString) )
                WelcomeText.Text = string.Format(LocalizedWelcomeFormatString, WelcomeValue);
            
            NotificationsButton.IsVisible = notificationsButtonIsVisible;
            NotificationsBadge.IsVisible = notificationsBadgeIsVisible;
        }

        public void Update(string name)
        {
            WelcomeValue = name;
            
            if( !string.IsNullOrEmpty(LocalizedWelcomeFormatString) )
                WelcomeText.Text = string.Format(LocalizedWelcomeFormatString, WelcomeValue);
        }

        /// <summary>
        /// Changes only the visibility of the button and badge and leaves the greeting text as it
        /// is.
        /// </summary>
        public void Update(bool notificationsButtonIsVisible, bool notificationsBadgeIsVisible)
        {
            NotificationsButton.IsVisible = notificationsButtonIsVisible;
            NotificationsBadge.IsVisible = notificationsBadgeIsVisible;
            
        }

        public void SetBadgeVisibility(bool notificationsBadgeIsVisible)
        {
            NotificationsBadge.IsVisible = notificationsBadgeIsVisible;
        }

        public void Update( ControlState state )
        {
            // Any other ControlState value skips the loading calls, yet CurrentState below is
            // still updated.
            switch (state)
            {
                case ControlState.Destroyed: DestroyLoading(); break;
                case ControlState.Idle: StopLoading(); break;
                case ControlState.Loading: ResumeLoading(); break;
            }

            // Runs for every state after the loading flag is set, so both bound values change
            // together.
            OwnContext.CurrentState = state.ToSquidState();
        }
        
        public void StopLoading()
        {
            OwnContext.IsLoading = false;
        }

        public void ResumeLoading()
        {
            OwnContext.IsLoading = true;
        }
        
        public void DestroyLoading()
        {
            StopLoading();
            // Stops loading before running the dispose command; the null-conditional call makes
            // this a no-op when no command is set.
            OwnContext.DisposeCommand?.Execute(null);
        }

        #region Visual Behaviors
        

        /// <summary>
        /// Runs synchronously, so IsActing is true only while the callback executes.
        /// </summary>
        private void HandleNotificationsButtonTapped(object sender, EventArgs e)
        {
            if( IsActing ) return;

            IsActing = true;

            OnNotificationsButtonTapped?.Invoke();

            IsActing = false;
        }
        

        #endregion

        public void ApplyLocalization(ICatalog catalog)
        {
            // The catalog must be non-null. The translated format is kept so that later Initialize
            // and Update(name) calls can reuse it, with {0} receiving the name.
            LocalizedWelcomeFormatString = catalog.GetString("Ciao {0}");
            
            // Checks the name rather than the format, so the text is not built before any name is
            // known.
            if( !string.IsNullOrEmpty(WelcomeValue) )
                WelcomeText.Text = string.Format(LocalizedWelcomeFormatString, WelcomeValue);
        }


        // Nested Types:
        internal class Context : INotifyPropertyChanged
        {
            
            /// <summary>
            /// Starts in the Loading state with IsLoading true, so the view shows loading until
            /// Update(ControlState) or StopLoading changes it.
            /// </summary>
            public Context()
            {
                CurrentState = Xamarin.Forms.StateSquid.State.Loading;
                IsLoading = true;
            }

            #region Binding Data: CurrentState
            
            private Xamarin.Forms.StateSquid.State _currentState;

            public Xamarin.Forms.StateSquid.State CurrentState
            {
                get => _currentState;
                set
                {
                    // Equal values return early, so bindings are notified only on a real change.
                    if (_currentState == value)
                        return;

                    _currentState = value;
                    RaisePropertyChanged(new PropertyChangedEventArgs(nameof(CurrentState)));
                }
            }
            #endregion

            #region Binding Data: IsLoading
            
            private bool _isLoading;

            public bool IsLoading
            {
                get => _isLoading;
                set
                {
                    if (_isLoading == value)
                        return;

                    _isLoading = value;
                    RaisePropertyChanged(new PropertyChangedEventArgs(nameof(IsLoading)));
                }
            }
            #endregion
            
            #region Binding Data: DisposeCommand
            
            private Command _disposeCommand;

            public Command DisposeCommand
            {
                get => _disposeCommand;
                set
                {
                    // Uses object Equals, so assigning the same Command instance again raises
                    // nothing.
                    if (Equals(_disposeCommand, value))
                        return;

                    _disposeCommand = value;
                    RaisePropertyChanged(new PropertyChangedEventArgs(nameof(DisposeCommand)));
                }
            }
            #endregion

            #region PropertyChanged Support

            public event PropertyChangedEventHandler PropertyChanged;
            
            /// <summary>
            /// Forwards the caller's event args unchanged; when there are no subscribers the
            /// null-conditional call does nothing.
            /// </summary>
            protected void RaisePropertyChanged( PropertyChangedEventArgs eventArgs )
            {
                PropertyChanged?.Invoke(this, eventArgs);
            }
            #endregion
        }
    }
}
