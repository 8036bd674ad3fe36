/*
 * Shows a retailer's details in a panel over the map, with close, directions and pay actions, and
 * reports the retailer for tagging. Initialize stores the retailer and tells the presenter whether
 * the current account is still valid, while Configure wires the three handlers. Pay hides the
 * panel and opens the full-screen voucher flow. Depending on that flow's result, it reloads
 * transactions, returns to the Home tab, or shows the panel again. The owner can show and hide the
 * panel directly and register a callback that runs when the panel is closed.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.ViewModel;
using TalvoTia.Model;
using TalvoTia.Store;
using TalvoTia.Ux;
using TalvoTia.Xform;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TalvoTia.Vue
{
    public class TalvoTiaMapRetailerDetailPanelComponent : PanelContentComponent<DisplayRetailer, bool>, Taggable
    {
        private VueSharp.Router Router { get; }
        /// <summary>
        /// Set by Initialize and cleared by HandleClose; while it is null, GetTagData returns null
        /// and directions do nothing.
        /// </summary>
        private DisplayRetailer Retailer { get; set; }
        private TalvoTiaRouter TalvoTiaRouter => this.Router as TalvoTiaRouter;
        private Func<Task> ActOnPanelDismiss { get; set; }
        private Tagger Tagger { get; }
        private TalvoTiaStore Store { get; }
        private TalvoTiaTabBarComponent TabBarComponent { get; }
        private MapRetailerDetailPanel PanelPresenter => this.Presenter as MapRetailerDetailPanel;

        public TalvoTiaMapRetailerDetailPanelComponent(TalvoTiaStore store, VueSharp.Router router, Tagger tagger, TalvoTiaTabBarComponent tabBarComponent)
        {
            this.Store = store;
            this.Router = router;
            this.Tagger = tagger;
            this.TabBarComponent = tabBarComponent;
        }

        public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition)
        {
            TagData result = null;
            if(this.Retailer != null)
            {
                if (taggingVariableDefinition is TaggingMerchantDistanceMeters)
                {
                    // Distance is reported in meters; for example, 1.25 km gives 1250.
                    result = new TaggingVariable<Double>(taggingVariableDefinition, this.Retailer.DistanceKm * 1000);
                }
                else if (taggingVariableDefinition is TaggingMerchantId)
                {
                    result = new TaggingVariable<string>(taggingVariableDefinition, this.Retailer.Id);
                }
            }
            return result;
        }

        protected override VueSharp.Presenter CreatePanelContentPresenter()
        {
            return new MapRetailerDetailPanel();
        }

        protected override Task PresentInternal()
        {
            return Task.CompletedTask;
        }

        protected override Task Configure(DisplayRetailer state)
        {
            this.PanelPresenter?.Configure(HandleClose, HandleShowDirections, HandlePay);
            return base.Configure(state);
        }

        protected override Task Initialize(DisplayRetailer state)
        {
            Retailer = state;
            // An account counts as valid while its expiration date is not before now; with no
            // current account the panel gets false.
            var isValidCurrentAccount = Store.TcContextModule.State.CurrentAccount != null && Store.TcContextModule.State.CurrentAccount.Value.ExpirationDate >= DateTime.Now;

            this.PanelPresenter?.Initialize(state, isValidCurrentAccount);

            return Task.CompletedTask;
        }

        protected override bool IsDraggableHitRegion(Point hitPoint)
        {
            return false;
        }

        protected override PanelConfiguration CreatePanelConfiguration()
        {
            return new PanelConfiguration(
                panStepConfigurations: null,
                terminationStep: null,
                shouldCompleteTaskWhenGoingBelowLastPanStep: false,
                shouldCompleteTaskWhenGoingUpPastFirstPanStep: false,
                panListenThreshold: 0.9
            );
        }

        /// <summary>
        /// Backdrop taps are ignored, so only the panel's own actions close it.
        /// </summary>
        protected override Task OnBackdropTapped()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Separate from the overridden Configure(DisplayRetailer): it registers the callback that
        /// HandleClose runs after it starts hiding the panel.
        /// </summary>
        public void Configure(Func<Task> actOnPanelDismiss)
        {
            this.ActOnPanelDismiss = actOnPanelDismiss;
        }

        public async Task Show(uint animationDuration = 150)
        {
            await ShowPanel(animationDuration);
        }

        public async Task Hide(uint animationDuration = 150)
        {
            await HidePanel(animationDuration);
        }

        private async Task HandleClose()
        {
            Retailer = null;
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // The 60 ms hide is started but not awaited, so the dismiss callback runs while
                // the panel animates out.
                _ = HidePanel(60);
                if (ActOnPanelDismiss != null)
                {
                    await ActOnPanelDismiss();
                }
            });
        }

        private async Task HandlePay()
        {
            // Hiding is started without waiting, so the voucher screen is pushed while the panel
            // animates away.
            _ = MainThread.InvokeOnMainThreadAsync(async () =>
            {
                await Hide(60);
            });

            var voucherOwnerInfo = Retailer.ToDisplayVoucherOwnerInfo();

            var nextState = new RawVoucherState(voucherOwnerInfo);
            // Waits for the voucher screen to finish; a null result means no reload, and the panel
            // is shown again.
            var result = await Router.PushFullScreenComponent<RawVoucherComponent, RawVoucherState, VoucherGenerationResult?>(nextState);
            if(result != null)
            {
                if (result.Value.MustReloadTransactions)
                {
                    await Store.Dispatch("ReloadTransactionsList");
                }
            }

            // Going home closes the panel, which clears the retailer and runs the dismiss
            // callback, then switches the tab bar to Home; any other outcome shows the panel again
            // over 60 ms.
            if (result != null && result.Value.MustBackToHome)
            {
                await HandleClose();
                TabBarComponent.SelectTab("Home");
            }
            else
            {
                _ = MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await Show(60);
                });
            }
        }

        private async Task HandleShowDirections()
        {
            if (Retailer != null)
            {
                // Opens the device map app at the retailer's coordinates, labelled with its name.
                var location = new Location(Retailer.Latitude, Retailer.Longitude);
                var options = new MapLaunchOptions { Name = Retailer.Name };

                await Map.OpenAsync(location, options);
            }
        }
    }
}
