/*
 * Shows an optional selected-account block above a list of selectable accounts, and reports size
 * changes and close taps back through callbacks. Configure stores the two callbacks, and the
 * Initialize overloads fill the child controls. The overloads that fill the list also mark the
 * panel data as changed. OnSizeAllocated passes the size to the size callback once per such
 * change, then clears the mark. Configure should come before Initialize, or the first layout after
 * new data finds no callback and clears the mark anyway.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Veltalix.Model.Core;
using NGettext;
using TalvoTia.ViewModel;
using TalvoTia.Ux.PanelsControls;
using VueSharp;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Xamarin.Forms.Xaml;

namespace TalvoTia.Ux
{
    public partial class AccountSelectorPanelContent : ContentView, Presenter, LocalizableElement
    {
        /// <summary>
        /// Set when the list is filled and cleared once a size is reported, so later layout passes
        /// with unchanged data do not report their size again.
        /// </summary>
        private bool _isPanelDataChanged;
        private Action<double, double> _actOnSizeChanged;
        private Func<Task> _actOnClose;
        /// <summary>
        /// Blocks HandleCloseAreaTapped from starting a second close while an awaited one is still
        /// running.
        /// </summary>
        private bool _isActing;

        public AccountSelectorPanelContent() : base()
        {
            InitializeComponent();
        }
        public AccountSelectedPanelControl AccountSelectedControl => AccountSelected;
        public SelectableAccountsPanelControl AccountsControl => SelectableAccounts;

        private bool IsPanelDataChanged
        {
            get => _isPanelDataChanged;
            set
            {
                if (_isPanelDataChanged == value)
                    return;

                _isPanelDataChanged = value;
                OnPropertyChanged(nameof(IsPanelDataChanged));
            }
        }

        private Action<double, double> ActOnSizeChanged
        {
            get => _actOnSizeChanged;
            set
            {
                // Delegate equality compares target and method, so assigning the same handler
                // again raises no change notification.
                if (Equals(ActOnSizeChanged, value))
                    return;

                _actOnSizeChanged = value;
                OnPropertyChanged(nameof(ActOnSizeChanged));
            }
        }

        private Func<Task> ActOnClose
        {
            get => _actOnClose;
            set
            {
                if (Equals(ActOnClose, value))
                    return;

                _actOnClose = value;
                OnPropertyChanged(nameof(ActOnClose));
            }
        }

        private bool IsActing
        {
            get => _isActing;
            set
            {
                if (_isActing == value)
                    return;

                _isActing = value;
                OnPropertyChanged(nameof(IsActing));
            }
        }

        public void Configure(Action<double, double> actOnSizeChanged, Func<Task> actOnClose)
        {
            ActOnSizeChanged = actOnSizeChanged;
            ActOnClose = actOnClose;
        }

        public void Initialize(DisplayAccount selectedAccount, State state)
        {
            // With no selected account the block is hidden but still receives the state through
            // Update.
            AccountSelected.IsVisible = selectedAccount != null;

            if (selectedAccount != null)
            {
                AccountSelected.Initialize(selectedAccount.Name,
                                           selectedAccount.HasCampaign,
                                           selectedAccount.CampaignName,
                                           selectedAccount.FormattedExpirationMessage,
                                           selectedAccount.FormattedAmount,
                                           state);
            }
            else
            {
                AccountSelected.Update(state);
            }
        }
        /// <summary>
        /// Refreshes only the list and leaves the selected-account block as it was, but still flags
        /// the data so the next layout reports its size.
        /// </summary>
        public void Initialize(IEnumerable<DisplayAccountSelectorItem> items, State state)
        {
            SelectableAccounts.Initialize(items, state);
            IsPanelDataChanged = true;
        }
        /// <summary>
        /// Does the work of both other overloads: the selected block first, then the list, then the
        /// changed flag.
        /// </summary>
        public void Initialize(IEnumerable<DisplayAccountSelectorItem> items, DisplayAccount selectedAccount, State state)
        {
            AccountSelected.IsVisible = selectedAccount != null;

            if (selectedAccount != null)
            {
                AccountSelected.Initialize(selectedAccount.Name,
                                           selectedAccount.HasCampaign,
                                           selectedAccount.CampaignName,
                                           selectedAccount.FormattedExpirationMessage,
                                           selectedAccount.FormattedAmount,
                                           state);
            }
            else
            {
                AccountSelected.Update(state);
            }

            SelectableAccounts.Initialize(items, state);
            IsPanelDataChanged = true;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            // Xamarin uses -1 for a height that has not been measured yet. For example, after new
            // data an allocation of (320, -1) is skipped and keeps the flag set. A later (320,
            // 480) invokes the callback with those values and clears the flag.
            if (height != -1 && IsPanelDataChanged)
            {
                ActOnSizeChanged?.Invoke(width, height);
                IsPanelDataChanged = false;
            }
        }

        /// <summary>
        /// Taps that arrive while IsActing is true are dropped rather than queued.
        /// </summary>
        private async void HandleCloseAreaTapped(object sender, EventArgs e)
        {
            if (IsActing)
                return;

            IsActing = true;

            try
            {
                if (ActOnClose != null)
                    await ActOnClose();
            }
            finally
            {
                // Runs even if the close callback throws, so later taps are not blocked forever.
                IsActing = false;
            }
        }

        /// <summary>
        /// Only the selected-account block receives the catalog here.
        /// </summary>
        public void ApplyLocalization(ICatalog catalog)
        {
            AccountSelected.ApplyLocalization(catalog);
        }
    }
}
