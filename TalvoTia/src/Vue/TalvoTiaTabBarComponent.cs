/*
 * Builds the app's four-tab bar with a center action button and routes tab events through the
 * Router. CreateTabBar loads the local catalog for the labels and wires each bar command to a
 * handler. A tab change presents the matching component, a tap on a disabled or restricted tab
 * shows a snackbar, and the center button pushes a full-screen voucher flow.
 * CurrentTabComponentName is the only state kept between events, and it stops the same tab from
 * being presented twice in a row. After the voucher flow, its result decides whether to switch
 * back to Home and how the store reloads the transaction list.
 */
namespace TalvoTia.Vue
{
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Veltalix.Forms;
    using Veltalix.Forms.Core;
    using Veltalix.Forms.ViewModel;
    using Veltalix.Provider.Core;
    using Veltalix.Service;
    using TalvoTia.Model;
    using TalvoTia.Store;
    using VueSharp;
    using Xamarin.Forms;

    public class TalvoTiaTabBarComponent : TabBarComponent
    {
        private Router Router { get; }

        private UxTracker UxTracker { get; }

        private CatalogProvider CatalogProvider { get; }

        private TalvoTiaStore Store { get; }

        /// <summary>
        /// Id of the tab last presented by OnTabChangeCommand; it is null before any selection and
        /// after an unknown id.
        /// </summary>
        private string CurrentTabComponentName { get; set; }

        /// <summary>
        /// Cast of the injected Router; it is null if the router is not a TalvoTiaRouter.
        /// </summary>
        private TalvoTiaRouter TalvoTiaRouter => this.Router as TalvoTiaRouter;

        public TalvoTiaTabBarComponent(TalvoTiaStore store, Router router, UxTracker uxTracker, CatalogProvider catalogProvider)
        {
            this.Store = store;
            this.Router = router;
            this.UxTracker = uxTracker;
            this.CatalogProvider = catalogProvider;
        }

        protected override async Task<TabBarDefinition> CreateTabBar()
        {
            var catalog = await CatalogProvider.GetLocalCatalog();

            // The center button is enabled only when a current account exists and its
            // ExpirationDate is not before DateTime.Now; because the check is >=, an expiration
            // equal to now still counts as valid. The value is computed once, when the bar is
            // built.
            var tabs = new TabBarDefinition
            {
                TabChangeCommand = new Command<TabSelectEventArgs>(this.OnTabChangeCommand),
                TabDisabledClickCommand = new Command<TabSelectEventArgs>(this.OnTabDisabledClickCommand),
                TabRestrictedClickCommand = new Command<TabSelectEventArgs>(this.OnTabRestrictedClickCommand),
                CenterButtonCommand = new Command(this.OnCenterButtonClickedCommand),
                HasCenterButton = true,
                CenterButtonIsEnabled = this.Store.TcContextModule.State.CurrentAccount != null && this.Store.TcContextModule.State.CurrentAccount.Value.ExpirationDate >= System.DateTime.Now,
                CenterButtonTitle = catalog.GetString("Paga").ToUpper(),
                Items = new List<TabBarItem>(new List<TabBarItem>
                {
                    new TabBarItem
                    {
                        // These ids must match the case labels in the three tab handlers; a tab
                        // whose id is missing there gets the error snackbar instead.
                        Id = "Home",
                        ItemName = catalog.GetString("Home"),
                        Icon = "tab_home",
                        IconSelected = "tab_home_selected",
                    },
                    new TabBarItem
                    {
                        Id = "Store",
                        ItemName = catalog.GetString("Store"),
                        Icon = "tab_vicino_a_me",
                        IconSelected = "tab_vicino_a_me_selected",
                    },
                    new TabBarItem
                    {
                        Id = "Transactions",
                        ItemName = catalog.GetString("Movimenti"),
                        Icon = "tab_movimenti",
                        IconSelected = "tab_movimenti_selected",
                    },
                    new TabBarItem
                    {
                        Id = "Profile",
                        ItemName = catalog.GetString("Profilo"),
                        Icon = "tab_profile",
                        IconSelected = "tab_profile_selected",
                    },
                }),
            };

            return tabs;
        }

        private async void OnTabChangeCommand(TabSelectEventArgs e)
        {
            // Reselecting the tab that is already shown does nothing, so its component is not
            // presented again.
            if (this.CurrentTabComponentName == e.TabId)
            {
                return;
            }

            // Recorded before the switch; the default branch clears it again so that an unknown id
            // does not block the next selection.
            this.CurrentTabComponentName = e.TabId;
            switch (e.TabId)
            {
                case "Home":
                    // The as-cast to HomeState? gives null when the event carries no HomeState,
                    // and a fresh HomeState is used in that case.
                    var homeState = e.State as HomeState? ?? new HomeState();
                    // The presentation task is discarded, so the handler returns without waiting
                    // for the component.
                    _ = this.Router.PresentComponent<HomeComponent, HomeState, bool>(homeState);
                    break;
                case "Store":
                    // No default is substituted here: a missing or mismatched state reaches
                    // StoreComponent as null.
                    var retailerPageConfiguration = e.State as RetailerPageConfiguration;
                    _ = this.Router.PresentComponent<StoreComponent, RetailerPageConfiguration, bool>(retailerPageConfiguration);
                    break;
                case "Profile":
                    _ = this.Router.PresentComponent<ProfileComponent, bool, bool>(true);
                    break;
                case "Transactions":
                    _ = this.Router.PresentComponent<TransactionsComponent, bool, bool>(true);
                    break;
                default:
                    this.CurrentTabComponentName = null;
                    var snackbarConfiguration = new SnackbarConfiguration("Tab ID non trovato");
                    await this.Router.PresentComponent<TalvoTiaErrorSnackbarComponent, SnackbarConfiguration, bool>(snackbarConfiguration);
                    break;
            }
        }

        /// <summary>
        /// Handles taps on a disabled tab: the four known ids get an informational snackbar and any
        /// other id gets the error snackbar. The method is async void so it fits the Command
        /// delegate, and nothing awaits it.
        /// </summary>
        private async void OnTabDisabledClickCommand(TabSelectEventArgs e)
        {
            switch (e.TabId)
            {
                case "Home":
                case "Store":
                case "Profile":
                case "Transactions":
                    var snackbarConfiguration = new SnackbarConfiguration("Tab disabilitata");
                    await this.Router.PresentComponent<TalvoTiaSnackbarComponent, SnackbarConfiguration, bool>(snackbarConfiguration);
                    break;
                default:
                    var snackbarConfigurationError = new SnackbarConfiguration("Tab ID non trovato");
                    await this.Router.PresentComponent<TalvoTiaErrorSnackbarComponent, SnackbarConfiguration, bool>(snackbarConfigurationError);
                    break;
            }
        }

        /// <summary>
        /// Same structure as the disabled-tab handler, with the message used for tabs that require
        /// authorization.
        /// </summary>
        private async void OnTabRestrictedClickCommand(TabSelectEventArgs e)
        {
            switch (e.TabId)
            {
                case "Home":
                case "Store":
                case "Profile":
                case "Transactions":
                    var snackbarConfiguration = new SnackbarConfiguration("Tab richiede autorizzazione");
                    await this.Router.PresentComponent<TalvoTiaSnackbarComponent, SnackbarConfiguration, bool>(snackbarConfiguration);
                    break;
                default:
                    var snackbarConfigurationError = new SnackbarConfiguration("Tab ID non trovato");
                    await this.Router.PresentComponent<TalvoTiaErrorSnackbarComponent, SnackbarConfiguration, bool>(snackbarConfigurationError);
                    break;
            }
        }

        private async void OnCenterButtonClickedCommand()
        {
            // Waits for the full-screen voucher flow to finish; a null result leaves both the tabs
            // and the transaction list untouched.
            var result = await this.Router.PushFullScreenComponent<RawVoucherComponent, RawVoucherState, VoucherGenerationResult?>(new RawVoucherState());

            if (result != null)
            {
                // Switches to Home only when the flow asks for it and Home is not already the
                // current tab; that path passes true to ReloadTransactionsList, while every other
                // non-null result reloads without that argument.
                if (result.Value.MustBackToHome && !(this.TalvoTiaRouter.CurrentTcTabComponent is HomeComponent))
                {
                    this.SelectTab("Home");
                    await this.Store.Dispatch("ReloadTransactionsList", true);
                }
                else
                {
                    await this.Store.Dispatch("ReloadTransactionsList");
                }
            }
        }
    }
}
