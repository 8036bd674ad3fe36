/*
 * Shows an account's available balance, plan name, optional campaign name and an expiry line, and
 * runs a caller-supplied action when change-account is tapped. The constructor makes a Context the
 * binding context, and Update drives its loading flag and StateSquid state. Initialize stores the
 * expiration date and ApplyLocalization stores the format strings, and both call
 * UpdateExpirationUI, so the expiry text appears once both are present, in either call order.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Model.Core;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Xamarin.Forms.Xaml;
using NGettext;

namespace TalvoTia.Ux.HomePageControls
{
    public partial class AccountBalanceBox : ContentView, LocalizableElement
    {
        public enum Type
        {
            Home,
            Transactions
        }

        /// <summary>
        /// Bindable state for the view; each setter raises PropertyChanged only when the value
        /// actually changes.
        /// </summary>
        public class Context : INotifyPropertyChanged
        {
            State _currentState; public State CurrentState { get => _currentState; set { if (_currentState == value) return; _currentState = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentState))); } }
            bool _isLoading; public bool IsLoading { get => _isLoading; set { if (_isLoading == value) return; _isLoading = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsLoading))); } }
            Command _disposeCommand; public Command DisposeCommand { get => _disposeCommand; set { if (Equals(_disposeCommand, value)) return; _disposeCommand = value; OnPropertyChanged(new PropertyChangedEventArgs(nameof(DisposeCommand))); } }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// A new context starts in the Loading state with IsLoading true, so the view shows
            /// loading until Update is called.
            /// </summary>
            public Context()
            {
                CurrentState = State.Loading;
                IsLoading = true;
            }

            protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
            {
                PropertyChanged?.Invoke(this, eventArgs);
            }
        }

        Context _ownContext; public Context OwnContext { get => _ownContext; set { if (Equals(_ownContext, value)) return; _ownContext = value; OnPropertyChanged(); } }
        /// <summary>
        /// Null until Initialize runs, which makes UpdateExpirationUI leave the expiry text
        /// untouched.
        /// </summary>
        DateTime? _expirationDate; DateTime? ExpirationDate { get => _expirationDate; set { if (Nullable.Equals(_expirationDate, value)) return; _expirationDate = value; OnPropertyChanged(); } }
        string _expirationDateLocalizedFormatString; string ExpirationDateLocalizedFormatString { get => _expirationDateLocalizedFormatString; set { if (string.Equals(_expirationDateLocalizedFormatString, value, StringComparison.Ordinal)) return; _expirationDateLocalizedFormatString = value; OnPropertyChanged(); } }
        string _expiredDateLocalizedFormatString; string ExpiredDateLocalizedFormatString { get => _expiredDateLocalizedFormatString; set { if (string.Equals(_expiredDateLocalizedFormatString, value, StringComparison.Ordinal)) return; _expiredDateLocalizedFormatString = value; OnPropertyChanged(); } }
        bool _isActing; bool IsActing { get => _isActing; set { if (_isActing == value) return; _isActing = value; OnPropertyChanged(); } }
        Func<Task> _actOnChangeAccount; Func<Task> ActOnChangeAccount { get => _actOnChangeAccount; set { if (Equals(_actOnChangeAccount, value)) return; _actOnChangeAccount = value; OnPropertyChanged(); } }

        public AccountBalanceBox()
        {
            ExpirationDate = null;
            ExpirationDateLocalizedFormatString = null;
            ExpiredDateLocalizedFormatString = null;
            InitializeComponent();
            OwnContext = new Context();
            // Bindings in the view resolve against the Context's CurrentState, IsLoading and
            // DisposeCommand.
            BindingContext = OwnContext;
        }

        public void Configure(Func<Task> actOnChangeAccount)
        {
            ActOnChangeAccount = actOnChangeAccount;
        }

        public void Initialize(decimal amount, string planName, bool hasCampaign, string accountCampaignName, DateTime expirationDate, bool changeAccountIsEnabled, Type type = Type.Home)
        {
            AmountValue.Text = $"{amount.withThousandSeparatorFormatted()} €";
            AccountNameValue.Text = planName;
            ChangeAccountContainer.IsVisible = changeAccountIsEnabled;
            // The campaign label needs all three conditions; with type Transactions it stays
            // hidden even when a campaign name is given.
            AccountCampaignName.IsVisible = hasCampaign && !string.IsNullOrEmpty(accountCampaignName) && type == Type.Home;
            // The text is set whenever a name is given, even if the label is hidden; an empty name
            // leaves the previous text in place.
            if (!string.IsNullOrEmpty(accountCampaignName))
            {
                AccountCampaignName.Text = accountCampaignName;
            }
            ExpirationDate = expirationDate;
            
            UpdateExpirationUI();
        }

        /// <summary>
        /// States other than the three handled cases skip the switch.
        /// </summary>
        public void Update(ControlState state)
        {
            switch (state)
            {
                case ControlState.Destroyed: DestroyLoading(); break;
                case ControlState.Idle: StopLoading(); break;
                case ControlState.Loading: ResumeLoading(); break;
            }
            // Runs after the switch for every state, so the squid state always follows the given
            // ControlState.
            OwnContext.CurrentState = state.ToSquidState();
        }

        public void StopLoading() => OwnContext.IsLoading = false;
        public void ResumeLoading() => OwnContext.IsLoading = true;
        public void DestroyLoading()
        {
            StopLoading();
            // DisposeCommand may be null, in which case only the loading flag is cleared.
            OwnContext.DisposeCommand?.Execute(null);
        }

        public void ApplyLocalization(ICatalog catalog)
        {
            // The translated title is uppercased after lookup, so the catalog entry can stay in
            // normal case.
            TitleLabel.Text = catalog.GetString("Credito disponibile").ToUpper();
            ChangeAccountLabel.Text = catalog.GetString("Cambia conto");
            // The translated strings keep a {0:dd/MM/yyyy} placeholder that string.Format fills
            // with the expiration date.
            ExpirationDateLocalizedFormatString = catalog.GetString("Valido fino al {0:dd/MM/yyyy}");
            ExpiredDateLocalizedFormatString = catalog.GetString("Scaduto il {0:dd/MM/yyyy}");
            
            UpdateExpirationUI();
        }

        async void HandleChangeAccountTapped(object sender, EventArgs e)
        {
            // While a previous tap's action is still awaited, further taps are ignored.
            if (IsActing)
            {
                return;
            }
            IsActing = true;
            try
            {
                if (ActOnChangeAccount != null)
                {
                    await ActOnChangeAccount();
                }
            }
            finally
            {
                // Reset in finally so a throwing action does not leave taps blocked for good.
                IsActing = false;
            }
        }

        void UpdateExpirationUI()
        {
            if (ExpirationDate != null)
            {
                // The comparison includes time of day: an expiration of today at 00:00 checked at
                // 10:00 today takes the expired branch.
                if (ExpirationDate >= DateTime.Now)
                {
                    // If the matching format string has not arrived yet, the label keeps its
                    // current text until ApplyLocalization calls this again.
                    if (ExpirationDateLocalizedFormatString != null)
                    {
                        ExpirationValue.Text = string.Format(ExpirationDateLocalizedFormatString, ExpirationDate);
                    }
                }
                else
                {
                    if (ExpiredDateLocalizedFormatString != null)
                    {
                        ExpirationValue.Text = string.Format(ExpiredDateLocalizedFormatString, ExpirationDate);
                    }
                }
            }
        }
    }
}
