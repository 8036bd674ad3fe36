/*
 * Shows the current customer's gift cards in a home coverflow, together with a headline and a
 * retry view for errors. Configure stores collaborators, and Prepare creates the tap command and
 * sets up the three elements; both must run before Present. Present marks the headline Loaded and
 * then calls TryLoadAndPresent. That method maps the load result to Loaded, Empty or Error,
 * updates the controls on the main thread, hides the whole wrapper when the result is Empty, and
 * tags errors on a background task. Reload runs the same path, and IsActing stops overlapping tap
 * actions.
 */
using System;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Veltalix.Forms;
using Veltalix.Forms.Controls;
using Veltalix.Forms.Controls.Core;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Provider;
using Veltalix.Forms.Service.Core;

using TalvoTia.Model;
using TalvoTia.Store;
using TalvoTia.Provider.Core;
using TalvoTia.ViewModel;
using TalvoTia.Xform;
using Veltalix.Model.Core;
using Veltalix.Model;
using Veltalix.Provider.Core;

using Xamarin.Forms;
using Xamarin.Essentials;
using VueSharp;
using NGettext;

namespace TalvoTia.Vue.HomeSubcomponents
{
    public class GiftCardCoverflowSubcomponent : HomeSubcomponent<GiftCardCoverflowConfiguration>, LocalizableElement
    {
        #region Public methods

        public void Configure(
            Component parentComponent,
            StackLayout layoutWrapper,
            Func<DisplayGiftCardCoverFlowItem, Task> actOnItemTapped, Action<string> actOnHeadlineActionLinkTapped,
            TalvoTiaStore store, GiftCardProvider giftCardProvider,  
            Tagger tagger, CatalogProvider catalogProvider)
        {
            this.LayoutWrapper = layoutWrapper;

            this.CatalogProvider = catalogProvider;
            this.ParentComponent = parentComponent;
            this.ActOnItemTapped = actOnItemTapped;
            this.ActOnHeadlineActionLinkTapped = actOnHeadlineActionLinkTapped;
            this.Tagger = tagger;
            this.GiftCardProvider = giftCardProvider;  
            this.Store = store;
        }

        public void Prepare(
            GiftCardCoverflowConfiguration state,
            SquidContentView headlineElement,
            MaterialLoadingError errorElement,
            SquidContentView contentElement)
        {
            this.Prepare(state);

            // The command is created here because TryLoadGiftCards passes it into each display
            // item, so gift cards loaded before Prepare would have no command.
            this.TapCommand = new Command<DisplayGiftCardCoverFlowItem>(this.OnGiftCardItemTapCommand);

            this.HeadlineElement = headlineElement;
            this.ErrorElement = errorElement;
            this.ContentElement = contentElement;

            if (this.HeadlineElement is Headline headline)
            {
                headline.Configure(this.HandleHeadlineActionLinkTapped);

                headline.Initialize(
                    State.Title, State.Description, State.ActionTitle, true);

                headline.Margin = State.HeadlineMargin;
                headline.Style = (Style)Application.Current.Resources["TalvoTiaHomeHeadline"];
            }

            if (this.ErrorElement is MaterialLoadingError errorElementCasted)
            {
                errorElementCasted.Configure(this.HandleReload);

                errorElementCasted.Margin = State.ErrorMargin;
                // The error view starts hidden, and TryLoadAndPresent later shows it only for the
                // Error state.
                errorElementCasted.IsVisible = false;

                errorElementCasted.Style = (Style)Application.Current.Resources["TalvoTiaHomeErrorRetry"];
            }

            if (this.ContentElement is MaterialCoverflow coverflow)
            {
                coverflow.ItemTemplate = State.ItemTemplate;

                coverflow.ShimmerForemostItemWidth = State.ShimmerForemostItemWidth;
                coverflow.ShimmerForemostItemHeight = State.ShimmerForemostItemHeight;
                    
                coverflow.ShimmerBackwardItemWidth = State.ShimmerBackwardItemWidth;
                
                coverflow.ScaleFactor = State.ScaleFactor;
                coverflow.PositionShift = State.PositionShift;
                
                coverflow.Margin = State.Margin;

                coverflow.IsCyclical = State.IsCyclical;
            }
        }

        public override async Task Present()
        {
            // The headline shows as loaded at once, before gift cards arrive, and switches to
            // Empty only if the load finds nothing.
            this.HeadlineElement?.Update(ControlState.Loaded);

            await this.TryLoadAndPresent();
        }

        private async Task TryLoadAndPresent()
        {
            if (this.ContentElement is MaterialCoverflow coverflow)
            {
                var callLoadResult = await this.TryLoadGiftCards();

                // Example: a Completed call with two cards gives Loaded, and a Completed call with
                // null or zero cards gives Empty. Any other status, including the Failed status
                // returned when there is no customer or account, gives Error.
                var newState = callLoadResult.CallStatus == CallStatus.Completed ? 
                    
                    callLoadResult.Data != null && callLoadResult.Data.Any() ?
                        ControlState.Loaded : ControlState.Empty : ControlState.Error;

                var wantsErrorTagging = newState == ControlState.Error;

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    if (newState == ControlState.Empty)
                    {
                        this.HeadlineElement?.Update(ControlState.Empty);
                    }

                    coverflow.Initialize(callLoadResult.Data, newState);
                    // Only Empty hides the wrapper; Error keeps it visible so the retry view can
                    // be seen.
                    this.LayoutWrapper.IsVisible = newState != ControlState.Empty;
                });

                if (wantsErrorTagging)
                {
                    // Tagging runs on the thread pool without being awaited, so the UI updates
                    // below do not wait for the error text lookup.
                    Task.Run(async () =>
                    {
                        var currentErrorText = await this.GetCurrentErrorText();

                        var errorLoadingGiftCardsTaggingEventDefinition = new TaggingEventDefinition(
                            new[] { "page_error" },
                            "error", "home", $"{currentErrorText.ToLower()}"
                        );

                        this.Tagger.TagEvent(
                            errorLoadingGiftCardsTaggingEventDefinition, this.ParentComponent, this, null);
                    });
                }

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Update receives true only in the Error state, so the retry view is shown for
                    // errors and hidden otherwise.
                    this.ErrorElement?.Update(wantsErrorTagging);
                });
            }
        }

        private async Task<CallResult<IEnumerable<DisplayGiftCardCoverFlowItem>>> TryLoadGiftCards()
        {
            // The load is tried only when the store has both a TalvoTiaCustomer profile and an
            // Account context; otherwise the result is Failed.
            var hasCurrentCustomer = this.Store.State.ProfileState.CurrentUtilizer is TalvoTiaCustomer;
            var hasCurrentAccount = this.Store.TcContextModule.State.CurrentAccount is Account;

            if (hasCurrentCustomer && hasCurrentAccount)
            {
                var callGiftCardsResult = await this.GiftCardProvider.GetGiftCards();

                if (callGiftCardsResult.CallStatus == CallStatus.Completed)
                {
                    // If the provider returns null data, the collection stays null and the result
                    // is Completed with null, which the caller treats as Empty.
                    var giftCards = callGiftCardsResult.Data?.ToDisplayCoverflowItems(this.TapCommand);
                    var collection = giftCards != null ? new ObservableCollection<DisplayGiftCardCoverFlowItem>(giftCards) : null;

                    return new CallResult<IEnumerable<DisplayGiftCardCoverFlowItem>>(CallStatus.Completed, collection);
                }
                else
                {
                    // The provider's own non-completed status is passed through, with no data.
                    return new CallResult<IEnumerable<DisplayGiftCardCoverFlowItem>>(callGiftCardsResult.CallStatus, null);
                }
            }
            else
            {
                return new CallResult<IEnumerable<DisplayGiftCardCoverFlowItem>>(CallStatus.Failed, null);
            }
        }

        #endregion

        #region Generic handlers

        private async Task HandleReload()
        {
            // The content shows Loading while TryLoadAndPresent runs again; the headline is not
            // reset.
            this.ContentElement?.Update(ControlState.Loading);

            await this.TryLoadAndPresent();
        }

        #endregion

        #region Headline specific handlers

        private void HandleHeadlineActionLinkTapped()
        {
            // The configured ActionUri is forwarded, and the tap is ignored when no handler was
            // supplied.
            if (this.ActOnHeadlineActionLinkTapped != null)
                this.ActOnHeadlineActionLinkTapped.Invoke(State.ActionUri);
        }

        #endregion

        #region Gift card specific handlers

        /// <summary>
        /// IsActing prevents the same tap from being forwarded twice while navigation is pending.
        /// </summary>
        private async void OnGiftCardItemTapCommand(DisplayGiftCardCoverFlowItem tappedItem)
        {
            if (this.IsActing)
                return;

            // The flag is set before the action is awaited and cleared in finally, so a throwing
            // action does not leave taps blocked.
            this.IsActing = true;

            try
            {
                if (this.ActOnItemTapped != null)
                    await this.ActOnItemTapped.Invoke(tappedItem);
            }
            finally
            {
                this.IsActing = false;
            }
        }

        #endregion

        private async Task<string> GetCurrentErrorText()
        {
            // The text already set by ApplyLocalization is preferred, and the local catalog is
            // used only when that text is null or empty.
            var errorText = this.ErrorElement?.ErrorText;

            if (string.IsNullOrEmpty(errorText))
            {
                var localCatalogResult = await this.CatalogProvider.GetLocalCatalog();

                errorText = localCatalogResult.GetString("Caricamento non riuscito");
            }

            return errorText;
        }

        #region LocalizableElement

        /// <summary>
        /// This has an effect only after Prepare has assigned ErrorElement; called earlier, it does
        /// nothing.
        /// </summary>
        public void ApplyLocalization(ICatalog catalog)
        {
            if (ErrorElement != null)
            {
                ErrorElement.ErrorText = catalog.GetString("Caricamento non riuscito");
                ErrorElement.ReloadText = catalog.GetString("Riprova");
            }
        }
        
        #endregion

        #region Overrides

        internal override SquidContentView HeadlineElement { get; set; }
        internal override MaterialLoadingError ErrorElement { get; set; }
        internal override SquidContentView ContentElement { get; set; }

        #endregion

        #region Properties

        // Layouts...
        private StackLayout LayoutWrapper { get; set; }

        // Handlers...
        private Func<DisplayGiftCardCoverFlowItem, Task> ActOnItemTapped { get; set; }
        private Action<string> ActOnHeadlineActionLinkTapped { get; set; }

        private bool IsActing { get; set; } = false;

        // Services...
        private Tagger Tagger { get; set; }

        // Providers...
        private GiftCardProvider GiftCardProvider { get; set; }

        // Store...
        private TalvoTiaStore Store { get; set; }

        // Other providers...
        private CatalogProvider CatalogProvider { get; set; }

        // Commands...
        private Command<DisplayGiftCardCoverFlowItem> TapCommand { get; set; }

        #endregion
    }
}
