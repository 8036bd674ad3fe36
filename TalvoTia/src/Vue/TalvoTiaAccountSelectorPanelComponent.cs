/*
 * Shows an account-switching panel and completes with the account the user taps, or with null when
 * the panel is closed from the backdrop or the close handler. Configure hands the presenter the
 * size and close callbacks. Initialize builds the list off the main thread from the local catalog
 * and the store's account state, then fills the presenter on the main thread. When more than four
 * accounts are listed, the size callback animates the panel height to fit four rows plus the
 * selected-account area. Every exit path hides the panel before setting the result, so the
 * awaiting caller resumes after the panel is gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Provider.Core;
using TalvoTia.Extension;
using TalvoTia.Model;
using TalvoTia.Store;
using TalvoTia.Ux;
using TalvoTia.ViewModel;
using TalvoTia.Xform;
using Xamarin.Essentials;
using Xamarin.Forms;
using VueSharp;

namespace TalvoTia.Vue
{
    public class TalvoTiaAccountSelectorPanelComponent : PanelContentComponent<bool, DisplayAccount>, Taggable
    {
        /// <summary>
        /// Number of rows the panel sizes itself to show; longer lists get the height of this many
        /// rows.
        /// </summary>
        private const int PANEL_MAX_ITEMS = 4;
        private const int PANEL_HEIGHT_REFERENCE_UI = 482;

        private TalvoTiaStore Store { get; }
        private CatalogProvider CatalogProvider { get; }
        /// <summary>
        /// Last height applied by the size callback, starting at PANEL_HEIGHT_REFERENCE_UI. It
        /// feeds the minimal allowed height in CreatePanelConfiguration and keeps the same height
        /// from being animated twice.
        /// </summary>
        private int? LatestPanelHeight { get; set; }

        public TalvoTiaAccountSelectorPanelComponent(
            TalvoTiaStore store,
            CatalogProvider catalogProvider
            )
        {
            Store = store;
            CatalogProvider = catalogProvider;
            LatestPanelHeight = PANEL_HEIGHT_REFERENCE_UI;
        }

        protected override Presenter CreatePanelContentPresenter()
        {
            return new AccountSelectorPanelContent();
        }

        protected override Task PresentInternal()
        {
            return Task.CompletedTask;
        }

        protected override Task Configure(bool state)
        {
            base.Configure(state);

            (this.Presenter as AccountSelectorPanelContent).Configure(HandlePanelSizeChanged, HandleClose);

            return Task.CompletedTask;
        }

        protected override Task Initialize(bool state)
        {
            // The work is not awaited, so Initialize returns at once and the presenter is filled
            // later, once the catalog load finishes.
            _ = Task.Run(async () =>
            {
                var catalog = await CatalogProvider.GetLocalCatalog();
                var tcContextState = Store.TcContextModule.State;

                var accounts = tcContextState.Accounts;
                IEnumerable<DisplayAccount> displayAccounts = null;

                // The current account is left out of the list and passed separately as the
                // selected account, so it is not offered as a choice to switch to.
                if (tcContextState.CurrentAccount != null)
                {
                    displayAccounts = accounts.Where(a => a.Id != tcContextState.CurrentAccount.Value.Id).ToDisplayAccounts(catalog);
                }
                else
                {
                    displayAccounts = accounts.ToDisplayAccounts(catalog);
                }

                var selectedAccount = tcContextState.CurrentAccount == null ? null : tcContextState.CurrentAccount.Value.ToDisplayAccount(catalog);

                var selectorItems = displayAccounts.ToSelectorItems(
                    new Command<DisplayAccount>(OnAccountItemTapCommand),
                    catalog);

                // Presenter updates are sent to the main thread because this block runs on a
                // thread-pool thread.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    (Presenter as AccountSelectorPanelContent).Initialize(
                        selectorItems,
                        selectedAccount,
                        TalvoTiaStateConstants.AccountSelectorPanelState.List
                    );
                });
            });

            return Task.CompletedTask;
        }

        protected override bool IsDraggableHitRegion(Point hitPoint)
        {
            return false;
        }

        protected override View CreateBackdrop()
        {
            return new BoxView
            {
                Color = (Color)Application.Current.Resources["black"],
                Opacity = 0.9
            };
        }

        protected override PanelConfiguration CreatePanelConfiguration()
        {
            return new PanelConfiguration(
                panStepConfigurations: null,
                terminationStep: null,
                shouldCompleteTaskWhenGoingBelowLastPanStep: false,
                shouldCompleteTaskWhenGoingUpPastFirstPanStep: false,
                minimalAllowedPanelHeight: LatestPanelHeight,
                panelCompletionCommand: null,
                maximalAllowedPanelHeight: null,
                shouldStopAtNextPanStep: false,
                shouldUseDifferentSpeedAccordingToScrollContentPosition: true,
                lockHorizontalPan: true,
                panListenThreshold: 0.9
            );
        }

        protected override async Task OnBackdropTapped()
        {
            // The panel hides over 150 ms first, then the task completes with null so the caller
            // sees a dismissal with no chosen account; TrySetResult does nothing if a result was
            // already set.
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await HidePanel(150);
            });

            CompletionSource?.TrySetResult(null);
        }

        private void HandlePanelSizeChanged(double width, double height)
        {

            var presenter = this.Presenter;
            if (presenter is AccountSelectorPanelContent selector)
            {
                var currentPanelHeight = selector.Height;
                var currentPanelStackHeight = selector.AccountsControl.AccountStack.Height;
                var currentAccountHeight = selector.AccountSelectedControl.Height;

                // Only lists longer than PANEL_MAX_ITEMS resize the panel; shorter lists keep
                // their current height.
                if (selector.AccountsControl.AccountStack.Children.Count > PANEL_MAX_ITEMS)
                {
                    double heightSum = 0;
                    for (int i = 0; i < PANEL_MAX_ITEMS; i++)
                    {
                        heightSum += selector.AccountsControl.AccountStack.Children[i].Height;
                    }

                    // Adds the first four row heights, the selected-account area and a fixed 31.
                    // Example: rows of 60 each and a selected area of 80 give 240 + 80 + 31 = 351.
                    int newPanelHeight = (int)(heightSum + currentAccountHeight + 31);
                    if (newPanelHeight != LatestPanelHeight)
                    {
                        LatestPanelHeight = newPanelHeight;

                        void SetPanelHeight(double v) => selector.HeightRequest = v;
                        var heightAnimation = new Animation(SetPanelHeight, currentPanelHeight, newPanelHeight);
                        // Animates HeightRequest from the current height to the new one over 150
                        // ms in 32 ms steps, owned by the selector view under a fixed name.
                        heightAnimation.Commit(selector, "TalvoTiaAccountSelectorPanelComponentAnimation", 32, 150);
                    }

                }
            }
        }

        private async Task HandleClose()
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await HidePanel(150);
            });

            CompletionSource?.TrySetResult(null);
        }

        /// <summary>
        /// Command bound to each list row in Initialize; it completes with the tapped account after
        /// the panel has hidden.
        /// </summary>
        private async void OnAccountItemTapCommand(DisplayAccount displayAccount)
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await HidePanel(150);
            });

            CompletionSource?.TrySetResult(displayAccount);
        }

        public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition)
        {
            TagData result = null;
            // Only the page-name variable is answered; every other definition gets null.
            if (taggingVariableDefinition is TaggingPageName)
            {
                result = new TaggingVariable<string>(taggingVariableDefinition, "cambia conto");
            }
            return result;
        }
    }
}
