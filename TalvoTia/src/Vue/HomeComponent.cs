/*
 * Builds the home tab from a template configuration fetched from TemplateConfigurationProvider.
 * ActuateHomeConfiguration walks the template elements in order, creates a subcomponent and its
 * Xamarin.Forms views for each known element kind, and appends those views to HomePresenter.
 * Configure or Enroll build the content; PresentInternal either presents every subcomponent in the
 * background the first time, or refreshes the balance and rebuilds through ReloadSubcomponents
 * when the current account has changed. The flags WasEnrolled, WasInitialized,
 * WasFirstHomeConfigActuated and IsHomeConfigActuating, together with HomeConfigPresentationCts,
 * are shared by these paths and reset by Dispose. Tap handlers send a tagging event and then open
 * a browser, switch to the Store tab, or present a modal; HandleChangeAccount switches account
 * through store dispatches and restores the previous one if that fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Controls;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Service;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.ViewModel;
using Veltalix.Model;
using Veltalix.Model.Core;
using VueSharp;
using TalvoTia.Model;
using TalvoTia.Provider.Core;
using TalvoTia.Store;
using TalvoTia.Vue.HomeSubcomponents;
using TalvoTia.Ux;
using TalvoTia.Ux.HomePageControls;
using TalvoTia.ViewModel;
using Veltalix.Forms.Extensions;
using Veltalix.Provider.Core;
using NGettext;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TalvoTia.Vue
{
    /// <summary>
    /// Tab component driven by HomeState. It implements Taggable so that it can pass itself as the
    /// source of every Tagger.TagEvent call below.
    /// </summary>
    public class HomeComponent : TabComponent<HomeState>, Taggable
    {
        private Router Router { get; }

        private TemplateConfigurationProvider TemplateConfigurationProvider { get; }

        /// <summary>
        /// Null until the first ActuateHomeConfiguration and replaced by an empty list in
        /// ReloadSubcomponents. It holds only the elements that produced a subcomponent, in
        /// template order. PresentInternal, ApplyLocalization and HandleReloadAllStoresCarousel
        /// enumerate it.
        /// </summary>
        private List<HomeSubcomponent> HomePageSubcomponents { get; set; }

        private TalvoTiaStore Store { get; }

        private CustomerLocator CustomerLocator { get; }

        private ConfigurationProvider ConfigurationProvider { get; }

        private RetailerProvider<TalvoTiaRetailerSearchFilters> RetailerProvider { get; set; }

        private Iconography Iconography { get; }

        private EntityTranslator EntityTranslator { get; }

        private LocaleProvider LocaleProvider { get; }

        private TalvoTiaTabBarComponent TabBarComponent { get; }

        private StoreComponent StoreComponent { get; }

        private BannerProvider BannersProvider { get; }

        private Tagger Tagger { get; }

        private CatalogProvider CatalogProvider { get; }

        private GiftCardProvider GiftCardProvider { get; }

        private SystemAppLevelSettings SystemAppLevelSettings { get; }

        private TealiumWebViewBridge TealiumWebViewBridge { get; }

        /// <summary>
        /// Set by Enroll once its Prepare has completed. While it is true, Configure does not build
        /// the content again. Dispose clears it.
        /// </summary>
        bool WasEnrolled { get; set; }

        /// <summary>
        /// Guards the one-time greeting and refresh setup in Initialize. It also decides whether a
        /// MustUpdateHome flag needs its own balance refresh.
        /// </summary>
        bool WasInitialized { get; set; }

        /// <summary>
        /// Becomes true after the first full presentation of the subcomponents. PresentInternal
        /// takes its first-presentation path only while this is false.
        /// </summary>
        bool WasFirstHomeConfigActuated { get; set; }

        /// <summary>
        /// Written only by MarkFirstHomePresentationRaised and cleared by Dispose.
        /// </summary>
        bool IsFirstHomePresentationRaised { get; set; }

        /// <summary>
        /// True while subcomponents are being rebuilt or presented. It keeps PresentInternal from
        /// starting a second first-presentation run on top of one in progress.
        /// </summary>
        bool IsHomeConfigActuating { get; set; }

        /// <summary>
        /// Identifies the presentation run that currently owns the actuation flags.
        /// ReloadSubcomponents and Dispose cancel it and drop it, and the background run in
        /// PresentInternal compares its captured instance against it to learn whether it has been
        /// superseded.
        /// </summary>
        System.Threading.CancellationTokenSource HomeConfigPresentationCts { get; set; }

        /// <summary>
        /// The account last shown in the balance box, recorded by ActuateBalanceInfoFromState.
        /// PresentInternal compares its Id with the store's current account to detect an account
        /// switch.
        /// </summary>
        Account? LoadedAccount { get; set; }

        /// <summary>
        /// The state from the latest Configure or Initialize call; PresentInternal reads
        /// MustOpenNotifications from it.
        /// </summary>
        HomeState InitialState { get; set; }

        /// <summary>
        /// Null when Presenter is not a HomePresenter, which is why every presenter call below uses
        /// the null-conditional operator.
        /// </summary>
        HomePresenter HomePresenter => Presenter as HomePresenter;

        /// <summary>
        /// Null when the injected router is not a TalvoTiaRouter; in that case Enroll skips
        /// registering the tab presenter.
        /// </summary>
        TalvoTiaRouter TalvoTiaRouter
        {
            get { return Router as TalvoTiaRouter; }
        }

        /// <summary>
        /// Makes sure TriggerMappOpenAppEvent is dispatched at most once per instance. Dispose does
        /// not reset it.
        /// </summary>
        bool OpenAppTriggered { get; set; }

        /// <summary>
        /// Only stores the dependencies. The home content is built later, by Configure or Enroll.
        /// </summary>
        public HomeComponent(TalvoTiaStore store, Router router, TemplateConfigurationProvider templateConfigurationProvider, CustomerLocator customerLocator, ConfigurationProvider configurationProvider, RetailerProvider<TalvoTiaRetailerSearchFilters> retailerProvider, Iconography iconography, EntityTranslator entityTranslator, LocaleProvider localeProvider, TalvoTiaTabBarComponent tabBarComponent, StoreComponent storeComponent, BannerProvider bannersProvider, Tagger tagger, CatalogProvider catalogProvider, SystemAppLevelSettings systemAppLevelSettings, GiftCardProvider giftCardProvider, TealiumWebViewBridge tealiumWebViewBridge)
        {
            TealiumWebViewBridge = tealiumWebViewBridge;
            SystemAppLevelSettings = systemAppLevelSettings;
            Store = store;
            Router = router;
            TemplateConfigurationProvider = templateConfigurationProvider;
            CustomerLocator = customerLocator;
            ConfigurationProvider = configurationProvider;
            RetailerProvider = retailerProvider;
            Iconography = iconography;
            EntityTranslator = entityTranslator;
            LocaleProvider = localeProvider;
            TabBarComponent = tabBarComponent;
            StoreComponent = storeComponent;
            BannersProvider = bannersProvider;
            Tagger = tagger;
            CatalogProvider = catalogProvider;
            GiftCardProvider = giftCardProvider;
        }

        /// <summary>
        /// Reloads every store carousel, but only when location permission is granted and the
        /// context says the app is returning from system settings. The ComesFromSystemSettings flag
        /// is read here, not cleared.
        /// </summary>
        public override async Task Resume()
        {
            var currentLocationPermissionStatus = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (currentLocationPermissionStatus == PermissionStatus.Granted)
            {
                if (Store.TcContextModule.State.ComesFromSystemSettings)
                {
                    HandleReloadAllStoresCarousel();
                }
            }
        }

        /// <summary>
        /// Records the state and wires the notifications and change-account callbacks into the
        /// presenter. It then builds the content on the main thread when the template is a
        /// HomeContentTemplate and Enroll has not already built it. A template of any other type
        /// builds nothing.
        /// </summary>
        protected override async Task Configure(HomeState state)
        {
            InitialState = state;
            HomePresenter?.Configure(HandleNotificationsButtonTapped, HandleChangeAccount);
            var homeConfiguration = await TemplateConfigurationProvider.GetHomeConfiguration();
            // The content is built by Enroll's Prepare; the router's Prepare on each presentation
            // keeps it.
            if (homeConfiguration is HomeContentTemplate config && !WasEnrolled)
            {
                await MainThread.InvokeOnMainThreadAsync(async () => { await ActuateHomeConfiguration(config); });
            }
        }

        protected override Presenter CreatePresenter() 
        {
            return new HomePresenter();
        }

        /// <summary>
        /// First handles the return-from-online-service flag, then performs the one-time setup.
        /// Both steps read the current store state, so the order of dispatch and read matters.
        /// </summary>
        protected override async Task Initialize(HomeState state)
        {
            InitialState = state;

            var navigationFlag = Store.TcContextModule.State.ComesFromOnlineServiceBrowserUri;
            if (navigationFlag is OnlineServiceNavigationFlag flagValue)
            {
                if (flagValue.MustUpdateHome)
                {
                    // Il faut recharger les données du compte courant
                    await Store.Dispatch("UpdateCurrentAccount");
                    // On the very first Initialize the block below already starts a balance
                    // refresh, so an extra one is only needed once the component has been
                    // initialized.
                    if (WasInitialized)
                    {
                        Task.Run(() => ActuateBalanceInfoFromState());
                    }
                    // Commits a copy of the flag with MustUpdateHome cleared, so later Initialize
                    // calls do not reload the account again.
                    Store.Commit("SetComesFromOnlineServiceBrowserUri", flagValue.WithMustUpdateHome(false));
                }
            }

            if (!WasInitialized)
            {
                // Set before the work starts, so any repeated call skips this block.
                WasInitialized = true;

                // The greeting falls back to an empty name when the current user is not a
                // TalvoTiaCustomer.
                var userName = string.Empty;
                var currentUtilizer = Store.ProfileModule.State.CurrentUtilizer;
                if (currentUtilizer is TalvoTiaCustomer talvoTiaCustomer)
                {
                    userName = talvoTiaCustomer.FirstName;
                }

                HomePresenter?.Initialize(userName, true, false);
                HomePresenter?.UpdateUserInfoState(Veltalix.Forms.Model.ControlState.None);
                // Neither refresh is awaited. Each one posts its own presenter update to the main
                // thread.
                Task.Run(() => ActuateBalanceInfoFromState());
                Task.Run(() => ShowNotificationBadgeIfNeeded());
            }
        }

        /// <summary>
        /// Chooses between the first presentation and an account-change rebuild. It then opens
        /// notifications if the state asks for it, runs the base presentation, and dispatches the
        /// open-app event once.
        /// </summary>
        protected override async Task PresentInternal()
        {
            var currentAccount = Store.TcContextModule.State.CurrentAccount;
            // False whenever either side is null. For example, before any balance refresh has run,
            // LoadedAccount is null, so no rebuild is triggered.
            var accountHasChanged = currentAccount != null && LoadedAccount != null && (LoadedAccount.Value.Id != currentAccount.Value.Id);
            if (!WasFirstHomeConfigActuated && !IsHomeConfigActuating)
            {
                IsHomeConfigActuating = true;
                HomeConfigPresentationCts = new System.Threading.CancellationTokenSource();
                // Captured locally so the background run can later tell whether
                // ReloadSubcomponents or Dispose replaced or dropped the shared instance.
                var presentationCts = HomeConfigPresentationCts;

                // Let the animation start first
                await Task.Delay(500);

                // Not awaited, so base.PresentInternal runs without waiting for the subcomponents
                // to finish presenting.
                Task.Run(async () =>
                {
                    await Task.WhenAll(HomePageSubcomponents.Select(subcomponent => subcomponent.Present()).ToArray());
                    // A mismatch means another path now owns the token and the flags; this run
                    // then returns and leaves them alone. For example, if ReloadSubcomponents
                    // creates a new token meanwhile, this run does not mark the first actuation.
                    if (HomeConfigPresentationCts != presentationCts)
                    {
                        return;
                    }
                    presentationCts.Dispose();
                    HomeConfigPresentationCts = null;
                    IsHomeConfigActuating = false;
                    WasFirstHomeConfigActuated = true;

                    MarkFirstHomePresentationRaised();
                });
            }
            else if (accountHasChanged)
            {
                Task.Run(() => ActuateBalanceInfoFromState());
                Task.Run(() => ShowNotificationBadgeIfNeeded());
                // Not awaited. ReloadSubcomponents refreshes the balance again itself, which also
                // updates LoadedAccount to the new account.
                ReloadSubcomponents();
            }

            // InitialState comes from Configure or Initialize, so one of them must have run before
            // this point.
            if (InitialState.MustOpenNotifications)
            {
                await OpenNotifications();
            }

            await base.PresentInternal();

            if (!OpenAppTriggered)
            {
                await Store.Dispatch(nameof(TriggerMappOpenAppEvent));
                OpenAppTriggered = true;
            }
        }

        /// <summary>
        /// Forwards the catalog to each subcomponent that is a LocalizableElement before localizing
        /// the component itself. It does nothing for the subcomponents while the list is still
        /// null.
        /// </summary>
        public override void ApplyLocalization(ICatalog catalog)
        {
            if (HomePageSubcomponents != null)
            {
                if (HomePageSubcomponents.Any(s => s is LocalizableElement))
                {
                    // Select followed by ToList is used only to run the lambda for each element;
                    // the resulting list is discarded.
                    HomePageSubcomponents.Where(s => s is LocalizableElement).Select(s =>
                    {
                        if (s is LocalizableElement localizable)
                        {
                            localizable.ApplyLocalization(catalog);
                        }

                        return s;
                    }).ToList();
                }
            }

            base.ApplyLocalization(catalog);
        }

        /// <summary>
        /// Cancels and releases the token only while a presentation run is active. It then resets
        /// the lifecycle flags, so that a later Enroll, Configure or Initialize on this instance
        /// starts from scratch.
        /// </summary>
        public override void Dispose()
        {
            if (HomeConfigPresentationCts != null && IsHomeConfigActuating)
            {
                if (!HomeConfigPresentationCts.IsCancellationRequested)
                {
                    HomeConfigPresentationCts.Cancel();
                }

                HomeConfigPresentationCts.Dispose();
                HomeConfigPresentationCts = null;
            }

            LoadedAccount = null;

            WasEnrolled = false;
            WasFirstHomeConfigActuated = false;
            WasInitialized = false;
            IsFirstHomePresentationRaised = false;
            IsHomeConfigActuating = false;

            // Dispose from base Component
            base.Dispose();
        }

        /// <summary>
        /// Returns at once if already enrolled. WasEnrolled is set only after Prepare completes, so
        /// a Configure reached during that Prepare still sees false and builds the content.
        /// Afterwards the presenter is registered as a tab presenter when the router is a
        /// TalvoTiaRouter.
        /// </summary>
        public async Task Enroll()
        {
            if (WasEnrolled)
            {
                return;
            }

            await Prepare(default(HomeState));
            WasEnrolled = true;
            TalvoTiaRouter?.EnrollTabPresenter(HomePresenter);
        }

        /// <summary>
        /// Public, synchronous way to refresh the balance box from the store; the presenter update
        /// itself is posted to the main thread.
        /// </summary>
        public void UpdateBalanceInfo()
        {
            ActuateBalanceInfoFromState();
        }

        /// <summary>
        /// Rebuilds the home content from scratch. It stops any running presentation, disposes the
        /// old subcomponents and clears the presenter's children so the new views are not appended
        /// after the old ones. It then fetches the template again, builds and presents the new
        /// subcomponents, and finally releases the token and marks the first actuation. The list
        /// must already exist, because it is enumerated before being replaced.
        /// </summary>
        public async Task ReloadSubcomponents()
        {
            // Ensure actuating home config isnt being done
            if (HomeConfigPresentationCts != null && IsHomeConfigActuating)
            {
                if (!HomeConfigPresentationCts.IsCancellationRequested)
                {
                    HomeConfigPresentationCts.Cancel();
                }

                HomeConfigPresentationCts.Dispose();
                HomeConfigPresentationCts = null;
            }

            // First we cancel & dispose all already actuated subcomponents
            HomePageSubcomponents.Select(subcomponent =>
            {
                // Entries may be null; the null-conditional call skips them. ToList forces the
                // lambda to run for each entry.
                subcomponent?.Dispose();
                return subcomponent;
            }).ToList();

            HomePageSubcomponents = new List<HomeSubcomponent>();

            // Besides updating the box, this records the current account as LoadedAccount. That is
            // what stops PresentInternal from seeing the same account change again.
            ActuateBalanceInfoFromState();

            HomePresenter?.ClearChildren();

            await Task.Delay(250);

            // The new token marks this run as the owner, so an older PresentInternal background
            // run that finishes later sees a mismatch and stops.
            HomeConfigPresentationCts = new System.Threading.CancellationTokenSource();

            IsHomeConfigActuating = true;

            // Now we can actuate the new one...
            var homeConfiguration = await TemplateConfigurationProvider.GetHomeConfiguration();
            // If the template is not a HomeContentTemplate the list stays empty, and the
            // Task.WhenAll below completes immediately.
            if (homeConfiguration is HomeContentTemplate config)
            {
                await ActuateHomeConfiguration(config);
            }

            await Task.Delay(500);

            // ... and present it
            await Task.WhenAll(HomePageSubcomponents.Select(subcomponent => subcomponent.Present()).ToArray());

            HomeConfigPresentationCts.Dispose();
            HomeConfigPresentationCts = null;
            IsHomeConfigActuating = false;

            if (!WasFirstHomeConfigActuated)
            {
                WasFirstHomeConfigActuated = true;
            }

            MarkFirstHomePresentationRaised();
        }

        /// <summary>
        /// Raises the flag only once, and only when the first actuation has finished and no run is
        /// active.
        /// </summary>
        void MarkFirstHomePresentationRaised()
        {
            if (WasFirstHomeConfigActuated && !IsHomeConfigActuating && !IsFirstHomePresentationRaised)
            {
                IsFirstHomePresentationRaised = true;
            }
        }

        /// <summary>
        /// Reads the store on the calling thread, which may be a thread-pool thread, and posts the
        /// result to the presenter. Without a current account the box shows amount 0, an empty
        /// name, DateTime.MinValue and no campaign. The balance state is always reset to None,
        /// which also clears the Loading state set by HandleChangeAccount.
        /// </summary>
        void ActuateBalanceInfoFromState()
        {
            decimal currentAccountAmount;
            // IsDefault is checked first because enumerating a default ImmutableArray throws. With
            // 2 accounts this gives true, with 1 it gives false.
            var hasMorePlans = !Store.TcContextModule.State.Accounts.IsDefault && Store.TcContextModule.State.Accounts.Count() > 1;
            bool hasCampaign = false;
            string currentAccountCampaignName = null;
            string currentAccountName = "";
            currentAccountAmount = 0;
            DateTime currentAccountExpiration = DateTime.MinValue;
            Veltalix.Forms.Model.ControlState newState = Veltalix.Forms.Model.ControlState.None;

            // Recorded even when it is null, so PresentInternal's comparison then treats the
            // account as unknown.
            LoadedAccount = Store.TcContextModule.State.CurrentAccount;

            if (Store.TcContextModule.State.CurrentAccount != null)
            {
                var currentAccount = Store.TcContextModule.State.CurrentAccount.Value;
                hasCampaign = currentAccount.HasCampaign;
                // The campaign name is passed only when HasCampaign is true; otherwise it stays
                // null.
                currentAccountCampaignName = currentAccount.HasCampaign ? currentAccount.CampaignName : null;
                currentAccountName = currentAccount.Name;
                currentAccountExpiration = currentAccount.ExpirationDate;
                currentAccountAmount = currentAccount.ResidualAmount;
            }

            // The lambda captures the local snapshot taken above, not live store state.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                HomePresenter?.Update(currentAccountAmount, currentAccountName, hasCampaign, currentAccountCampaignName, currentAccountExpiration, hasMorePlans, AccountBalanceBox.Type.Home);
                HomePresenter?.UpdateBalanceState(newState);
            });
        }

        /// <summary>
        /// Refreshes the inbox through the PopulateInbox dispatch, then sets the badge from the
        /// unread count. If the dispatch throws, the badge is left as it was. For example, 3
        /// notifications with 1 unread give Update(true, true); all read gives Update(true, false).
        /// </summary>
        private async void ShowNotificationBadgeIfNeeded()
        {
            try
            {
                await Store.Dispatch("PopulateInbox");
            }
            catch (Exception)
            {
                return;
            }
            // Reads the inbox state only after the dispatch has completed, so the count reflects
            // the refreshed inbox.
            if (Store.State.InboxState.Notifications.Count(b => !b.IsRead) > 0)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    HomePresenter?.Update(true, true);
                });
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    HomePresenter?.Update(true, false);
                });
            }
        }

        /// <summary>
        /// Creates the subcomponent off the main thread and builds its view on the main thread.
        /// Because ActuateHomeConfiguration awaits each element in turn, the views are appended in
        /// template order.
        /// </summary>
        async Task<HomeSubcomponent> ActuateInfoBox(InfoBox infoBoxElement)
        {
            var subcomponent = new InfoBoxSubcomponent();
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                var infoBox = new MaterialInfoBox();
                var config = new InfoBoxConfiguration
                (
                    title: infoBoxElement.Title,
                    text: infoBoxElement.Text,
                    isClosable: infoBoxElement.Closable,
                    margin: new Thickness(StaticUi.HOME_ELEMENT_HORIZONTAL_MARGIN, 0, StaticUi.HOME_ELEMENT_HORIZONTAL_MARGIN, StaticUi.HOME_ELEMENT_VERTICAL_MARGIN)
                );

                subcomponent.Configure(this, Tagger);
                subcomponent.Prepare(config, infoBox);
                HomePresenter?.AddChildren(infoBox);
            });
            return subcomponent;
        }

        /// <summary>
        /// Builds a banner carousel whose banners come through BannersProvider. Taps on a banner
        /// are routed to HandleBannerItemTapped.
        /// </summary>
        async Task<HomeSubcomponent> ActuateBannerCarousel(BannerCarousel bannerCarouselElement)
        {
            var subcomponent = new BannerCarouselSubcomponent();
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                var carousel = new GenericCarousel()
                {
                    ShowScrollIndicator = false,
                };

                var config = new BannerCarouselConfiguration
                (
                    new DataTemplate(typeof(BannerCarouselTemplate)),
                    shimmerPrimaryItemWidth: 290,
                    shimmerSecondaryItemWidth: 35,
                    shimmerAreaHeight: 80,
                    shimmerAreaMargin: new Thickness(StaticUi.HOME_ELEMENT_HORIZONTAL_MARGIN, 0, 0, StaticUi.HOME_ELEMENT_VERTICAL_MARGIN),
                    carouselMargin: new Thickness(StaticUi.HOME_ELEMENT_HORIZONTAL_MARGIN, 0, 0, StaticUi.HOME_ELEMENT_VERTICAL_MARGIN),
                    itemMargin: new Thickness(0, 0, StaticUi.HOME_BANNER_CAROUSEL_ITEM_HORIZONTAL_MARGIN, 0),
                    height: 80
                );

                subcomponent.Configure(this, HandleBannerItemTapped, BannersProvider, Tagger);
                subcomponent.Prepare(config, carousel);
                HomePresenter?.AddChildren(carousel);
            });
            return subcomponent;
        }

        /// <summary>
        /// Only category-filtered carousels are created. None is created while the context
        /// categories have not been loaded. A non-wildcard filter must share at least one id with
        /// the loaded categories: given [4, 9] against available [1, 9] it passes on 9, while given
        /// [4] alone it fails.
        /// </summary>
        bool MustCreateStoreCarousel(StoreCarousel storeCarouselElement)
        {
            bool result = true;

            if (storeCarouselElement.FilterType != StoreFilterType.Category)
            {
                result = false;
            }
            else
            {
                var availableCategories = Store.State.TcContextState.Categories;

                // A default ImmutableArray here means the categories have not been loaded into the
                // context state.
                if (availableCategories == default(ImmutableArray<Category>))
                {
                    result = false;
                }
                else
                {
                    var givenFilters = storeCarouselElement.GivenFilter;

                    if (!storeCarouselElement.IsWildcardFilter())
                    {
                        var availableCategoryIds = availableCategories.Select(c => c.Id);
                        if (!givenFilters.Intersect(availableCategoryIds).Any())
                        {
                            result = false;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Returns null when MustCreateStoreCarousel rejects the element, and
        /// ActuateHomeConfiguration drops null results. When the preceding template element is a
        /// StoreCarousel, a one-unit separator line goes above this one; previousElement is that
        /// element whether or not it produced a subcomponent.
        /// </summary>
        async Task<HomeSubcomponent> ActuateStoreCarousel(StoreCarousel storeCarouselElement, HomeTemplateElement previousElement)
        {
            HomeSubcomponent returnedSubcomponent = null;
            if (MustCreateStoreCarousel(storeCarouselElement))
            {
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    returnedSubcomponent = null;

                    if (previousElement is StoreCarousel)
                    {
                        var boxView = new BoxView()
                        {
                            Color = (Color)Application.Current.Resources["whiteFour"],
                            HeightRequest = 1,
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            Margin = new Thickness(StaticUi.HOME_ELEMENT_HORIZONTAL_MARGIN, 0, 0, StaticUi.HOME_ELEMENT_VERTICAL_MARGIN),
                        };

                        HomePresenter?.AddChildren(boxView);
                    }

                    var config = new StoreCarouselConfiguration
                    (
                        title: storeCarouselElement.Title,
                        actionTitle: storeCarouselElement.ActionTitle,
                        filterType: storeCarouselElement.FilterType,
                        givenFilter: storeCarouselElement.GivenFilter,
                        itemTemplate: new DataTemplate(typeof(StoreCarouselTemplate)),
                        height: 200,
                        carouselMargin: new Thickness(StaticUi.HOME_ELEMENT_HORIZONTAL_MARGIN, 0, 0, StaticUi.HOME_ELEMENT_VERTICAL_MARGIN),
                        itemMargin: new Thickness(0, 0, StaticUi.HOME_STORE_CAROUSEL_ITEM_HORIZONTAL_MARGIN, 0),
                        headlineMargin: new Thickness(StaticUi.HOME_ELEMENT_HORIZONTAL_MARGIN, 0, StaticUi.HOME_ELEMENT_HORIZONTAL_MARGIN, StaticUi.HOME_HEADING_VERTICAL_MARGIN),
                        errorMargin: new Thickness(StaticUi.HOME_ELEMENT_HORIZONTAL_MARGIN, 0, StaticUi.HOME_ELEMENT_HORIZONTAL_MARGIN, StaticUi.HOME_ERROR_VERTICAL_MARGIN),
                        shimmerPrimaryItemWidth: 230,
                        shimmerSecondaryItemWidth: 95,
                        shimmerAreaHeight: 200,
                        shimmerAreaMargin: new Thickness(StaticUi.HOME_ELEMENT_HORIZONTAL_MARGIN, 0, 0, StaticUi.HOME_ELEMENT_VERTICAL_MARGIN),
                        numberOfElements: storeCarouselElement.NumberOfElements,
                        isOnlineStores: storeCarouselElement.IsOnlineStores);

                    var subcomponent = new StoreCarouselSubcomponent();

                    // HandleReloadAllStoresCarousel is passed in so that one carousel can ask for
                    // every store carousel to reload.
                    subcomponent.Configure(
                        this, 
                        HandleStoreItemTapped,
                        HandleStoreHeadlineActionLinkTapped,
                        CustomerLocator, 
                        ConfigurationProvider, 
                        Store, 
                        RetailerProvider, 
                        Iconography, 
                        EntityTranslator, 
                        SystemAppLevelSettings,
                        LocaleProvider,
                        CatalogProvider,
                        Tagger,
                        HandleReloadAllStoresCarousel);

                    var headline = new Headline();
                    var loadingError = new MaterialLoadingError { IsVisible = false };
                    var carousel = new GenericCarousel()
                    {
                        ShowScrollIndicator = false,
                    };

                    // The subcomponent must be prepared with the views before they are appended to
                    // the presenter in headline, error, carousel order.
                    subcomponent.Prepare(config, headline, loadingError, carousel);

                    HomePresenter?.AddChildren(headline);
                    HomePresenter?.AddChildren(loadingError);
                    HomePresenter?.AddChildren(carousel);
                    returnedSubcomponent = subcomponent;
                });
            }

            return returnedSubcomponent;
        }

        /// <summary>
        /// Wraps the headline, error view and coverflow between two separators in one StackLayout,
        /// so the presenter receives a single child for the whole section.
        /// </summary>
        async Task<HomeSubcomponent> ActuateGiftCardCarousel(GiftCardCarousel giftCardCarouselElement)
        {
            var subcomponent = new GiftCardCoverflowSubcomponent();

            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                var topSeparator = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Color = (Color)Application.Current.Resources["whiteThree"],
                    HeightRequest = 1,
                    Margin = new Thickness(0, 0, 0, StaticUi.HOME_ELEMENT_VERTICAL_MARGIN),
                };

                var bottomSeparator = new BoxView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Color = (Color)Application.Current.Resources["whiteThree"],
                    HeightRequest = 1,
                    Margin = new Thickness(0, StaticUi.HOME_ELEMENT_VERTICAL_MARGIN, 0, 0),
                };

                var stackLayout = new StackLayout()
                {
                    Margin = 0,
                    BackgroundColor = (Color)Application.Current.Resources["whiteTwo"],
                    Spacing = 0,
                    Padding = 0,
                };

                var headline = new Headline();
                var loadingError = new MaterialLoadingError()
                {
                    IsVisible = false,
                };

                var carousel = new MaterialCoverflow();

                var displayInfo = DeviceDisplay.MainDisplayInfo;
                var itemWidth = 260;
                var itemHeight = 164;
                var itemInCoverflowExtendedSpace = 30;
                // Dividing the pixel width by the density gives the width in device-independent
                // units, which centres an item of itemWidth. For example, 1080 px at density 2.75
                // is about 392.7; (392.7 − 260) / 2 ≈ 66.4, plus 30 gives about 96.4.
                var leftMarginForCenterBasedPositioning = (displayInfo.Width / displayInfo.Density - itemWidth) / 2 + itemInCoverflowExtendedSpace;

                var config = new GiftCardCoverflowConfiguration
                (
                    giftCardCarouselElement.Title,
                    giftCardCarouselElement.ActionTitle,
                    giftCardCarouselElement.Subtitle,
                    giftCardCarouselElement.ActionUri,
                    new DataTemplate(typeof(GiftCardCoverFlowTemplate)),
                    false,
                    new Thickness(StaticUi.HOME_ELEMENT_HORIZONTAL_MARGIN, 0, StaticUi.HOME_ELEMENT_HORIZONTAL_MARGIN, StaticUi.HOME_HEADING_VERTICAL_MARGIN),
                    new Thickness(StaticUi.HOME_ELEMENT_HORIZONTAL_MARGIN, 0, StaticUi.HOME_ELEMENT_HORIZONTAL_MARGIN, StaticUi.HOME_ERROR_VERTICAL_MARGIN),
                    itemWidth,
                    itemHeight,
                    itemInCoverflowExtendedSpace,
                    0.8232,
                    leftMarginForCenterBasedPositioning,
                    new Thickness(0)
                    );

                // Replaces the zero margin set in the initializer with a bottom margin.
                stackLayout.Margin = new Thickness(0, 0, 0, StaticUi.HOME_ELEMENT_VERTICAL_MARGIN);

                // Configure receives the stackLayout as well as the handlers, and runs before
                // Prepare.
                subcomponent.Configure(this, stackLayout, HandleGiftCardItemTapped, HandleGiftCardHeadlineActionLinkTapped, Store, GiftCardProvider, Tagger, CatalogProvider);
                subcomponent.Prepare(config, headline, loadingError, carousel);

                stackLayout.Children.Add(topSeparator);
                stackLayout.Children.Add(headline);
                stackLayout.Children.Add(loadingError);
                stackLayout.Children.Add(carousel);
                stackLayout.Children.Add(bottomSeparator);

                HomePresenter?.AddChildren(stackLayout);
            });

            return subcomponent;
        }

        /// <summary>
        /// Appends to the existing list rather than replacing it, so a rebuild must clear the list
        /// first, as ReloadSubcomponents does. Element kinds without a case are skipped. At the end
        /// a transparent spacer is added whose height is the ScreensBottomInset resource, but only
        /// when that resource is a double.
        /// </summary>
        async Task ActuateHomeConfiguration(HomeContentTemplate homeConfiguration)
        {
            if (HomePageSubcomponents == null)
            {
                HomePageSubcomponents = new List<HomeSubcomponent>();
            }

            HomeTemplateElement previousElement = null;
            foreach (var homeElement in homeConfiguration.HomePageElements)
            {
                HomeSubcomponent subcomponent = null;
                switch (homeElement)
                {
                    case InfoBox infoBoxElement:
                        subcomponent = await ActuateInfoBox(infoBoxElement);
                        break;
                    case BannerCarousel bannerCarouselElement:
                        subcomponent = await ActuateBannerCarousel(bannerCarouselElement);
                        break;
                    case StoreCarousel storeCarouselElement:
                        subcomponent = await ActuateStoreCarousel(storeCarouselElement, previousElement);
                        break;
                    case GiftCardCarousel giftCardCarouselElement:
                        subcomponent = await ActuateGiftCardCarousel(giftCardCarouselElement);
                        break;
                    default:
                        break;
                }

                if (subcomponent != null)
                {
                    // Only elements that produced a subcomponent are kept, so the list can be
                    // shorter than the template.
                    HomePageSubcomponents.Add(subcomponent);
                }
                // Updated for every element, including skipped ones, so the separator check in
                // ActuateStoreCarousel sees the raw template order.
                previousElement = homeElement;
            }

            if (Application.Current.Resources.ContainsKey("ScreensBottomInset"))
            {
                var bottomInsetRawValue = Application.Current.Resources["ScreensBottomInset"];
                if (bottomInsetRawValue is double)
                {
                    var bottomInset = (double) bottomInsetRawValue;

                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        var spaceToKeepInBottomOfEveryHomeScreen = new BoxView
                        {
                            BackgroundColor = Color.Transparent,
                            HeightRequest = bottomInset
                        };

                        HomePresenter?.AddChildren(spaceToKeepInBottomOfEveryHomeScreen);

                    });
                }
            }
        }

        /// <summary>
        /// Tags the tap, pushes the notifications screen and waits for it to be dismissed. The
        /// badge is then recomputed, because notifications may have been read in the meantime.
        /// </summary>
        async Task OpenNotifications()
        {
            var tagData = new TaggingEventDefinition(new[] {"action"}, "tap", "home", "notification");
            Tagger.TagEvent(tagData, this);

            await Router.PushFullScreenComponent<NotificationsComponent, bool, bool>(true);
            await Task.Run(() => ShowNotificationBadgeIfNeeded());
        }

        /// <summary>
        /// Posts a Reload of each store carousel to the main thread without awaiting it, and
        /// returns a completed task immediately.
        /// </summary>
        Task HandleReloadAllStoresCarousel()
        {
            var storeCarouselTemplates = HomePageSubcomponents.Where(s => s is StoreCarouselSubcomponent)?.ToList();
            if (storeCarouselTemplates != null && storeCarouselTemplates.Any())
            {
                foreach (var subcomponent in storeCarouselTemplates)
                {
                    MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await (subcomponent as StoreCarouselSubcomponent).Reload();
                    });
                }
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Tags the tap with the lowercased retailer name and its id; for example, name "Foo" with
        /// id 12 gives "home_store_foo_12". An online retailer opens its website, or shows a
        /// localized error snackbar when the URL is empty. Otherwise the carousel's distance is
        /// copied onto a non-emerchant retailer, and the Store tab opens on that retailer's page.
        /// </summary>
        async Task HandleStoreItemTapped(DisplayStoreCarouselItem itemTapped)
        {
            var tagData = new TaggingEventDefinition(new[] {"action"}, "tap", "home", "home_store_" + itemTapped.Retailer?.Name.ToLower() + "_" + itemTapped.Retailer?.Id);
            Tagger.TagEvent(tagData, this);
            if (itemTapped.IsOnlineRetailer)
            {
                if (!string.IsNullOrEmpty(itemTapped.RetailerWebSiteUrl))
                {
                    await Browser.OpenAsync(itemTapped.RetailerWebSiteUrl);
                }
                else
                {
                    var catalog = await CatalogProvider.GetLocalCatalog();
                    var error = catalog.GetString("Pagina store online non disponibile.");
                    var snackbarConfiguration = new SnackbarConfiguration(error);
                    Router.PresentComponent<TalvoTiaErrorSnackbarComponent, SnackbarConfiguration, bool>(snackbarConfiguration);
                }
            }
            else
            {
                var displayRetailer = itemTapped.Retailer;
                if (!displayRetailer.IsEmerchant)
                {
                    // The carousel item carries the distance it displayed, so the retailer page
                    // shows the same value.
                    if (displayRetailer.DistanceKm != itemTapped.DistanceKm)
                    {
                        displayRetailer.DistanceKm = itemTapped.DistanceKm;
                    }
                }

                var configuration = new TalvoTiaRetailerPageConfiguration(displayRetailer, false);
                TabBarComponent.SelectTab("Store", configuration);
            }
        }

        /// <summary>
        /// Tags the tap with the lowercased item id. Nothing opens when ActionUri is empty. When
        /// HasToken is set, the URI is rewritten into a web-view root URI carrying the token and
        /// the tracking bridge parameter.
        /// </summary>
        async Task HandleGiftCardItemTapped(DisplayGiftCardCoverFlowItem itemTapped)
        {
            var tagData = new TaggingEventDefinition(new[] { "action" }, "tap", "home", "home_giftcard_" + itemTapped.Id.ToLower());
            Tagger.TagEvent(tagData, this);

            if(!string.IsNullOrEmpty(itemTapped.ActionUri))
            {
                // A web-view token is attached only when the item asks for one and the credentials
                // are CustomerCredentials. Otherwise the token is null.
                var token = (itemTapped.HasToken && Store.ProfileModule.State.CurrentCustomerCredentials is CustomerCredentials credentials) ? credentials.WebViewToken : null;

                var uri = itemTapped.ActionUri;
                if(itemTapped.HasToken)
                {
                    uri = uri.ComposeWebViewRootUri(true, token, TealiumWebViewBridge?.BridgeParameter);
                }
                await Browser.OpenAsync(uri);
            }
        }

        /// <summary>
        /// Does nothing for banners without an action. The token is resolved once, before the
        /// switch, and the same rule applies as for gift cards. Action types without a case are
        /// ignored.
        /// </summary>
        async Task HandleBannerItemTapped(DisplayBanner itemTapped)
        {
            if (itemTapped.HasAction)
            {
                var token = itemTapped.MustUseTokenWithAction && Store.ProfileModule.State.CurrentCustomerCredentials is CustomerCredentials credentials ? credentials.WebViewToken : null;

                switch(itemTapped.ActionType)
                {
                    case BannerActionType.DeepLink:
                        await Launcher.TryOpenAsync(itemTapped.ActionContent);
                        break;
                    case BannerActionType.OpenExternalBrowserLink:
                        var uriToOpen = itemTapped.ActionContent;
                        // The URI is rewritten only when the banner asks for a token; otherwise
                        // ActionContent is opened unchanged.
                        if (itemTapped.MustUseTokenWithAction)
                        {
                            uriToOpen = uriToOpen.ComposeWebViewRootUri(true, token, TealiumWebViewBridge?.BridgeParameter);
                        }

                        await Browser.OpenAsync(uriToOpen);
                        break;
                    case BannerActionType.OpenInternalWebViewLink:
                        var pageUri = itemTapped.ActionContent;
                        var webViewBridgeParameter = TealiumWebViewBridge?.BridgeParameter;

                        // The internal web view receives the token flag and the token itself, and
                        // performs the token handling on its own side.
                        var webViewState = new TalvoTiaWebViewState(itemTapped.MustUseTokenWithAction, token, pageUri, webViewBridgeParameter: webViewBridgeParameter);
                        await Router.PresentComponent<TalvoTiaWebViewModalComponent, TalvoTiaWebViewState, TalvoTiaWebViewResult>(webViewState);
                        break;
                    case BannerActionType.OpenInternalWebViewLocalHtml:

                        // Local HTML content is base64 and decoded as ASCII. Invalid base64 makes
                        // FromBase64String throw FormatException.
                        var data = Convert.FromBase64String(itemTapped.ActionContent);
                        var htmlText = System.Text.Encoding.ASCII.GetString(data);

                        // The decoded HTML is passed as raw content, not as a URI.
                        var overlayState = new TalvoTiaWebViewState(source: htmlText, webViewSourceType: VeltalixWebViewSourceType.RawContent);
                        await Router.PresentComponent<TalvoTiaWebViewModalComponent, TalvoTiaWebViewState, TalvoTiaWebViewResult>(overlayState);
                        break;
                    default: 
                        break;
                }
            }
        }

        /// <summary>
        /// Tags the tap with the localized action label. A physical-store carousel opens the Store
        /// tab in its default state; an online carousel opens it with a configuration that has no
        /// retailer and the online flag set.
        /// </summary>
        async void HandleStoreHeadlineActionLinkTapped(bool isOnlineStoreCarousel)
        {
            var catalog = await CatalogProvider.GetLocalCatalog();

            var tagData = new TaggingEventDefinition(new[] { "action" }, "tap", "home", catalog.GetString("vedi tutti"));
            Tagger.TagEvent(tagData, this);

            if (!isOnlineStoreCarousel)
            {
                TabBarComponent.SelectTab("Store");
            }
            else
            {
                var storeConfiguration = new TalvoTiaRetailerPageConfiguration(null, true);
                TabBarComponent.SelectTab("Store", storeConfiguration);
            }
        }

        /// <summary>
        /// Tags the tap the same way, then opens the action URI in the browser; nothing opens when
        /// it is empty.
        /// </summary>
        async void HandleGiftCardHeadlineActionLinkTapped(string actionUri)
        {
            var catalog = await CatalogProvider.GetLocalCatalog();
            var tagData = new TaggingEventDefinition(new[] { "action" }, "tap", "home", catalog.GetString("vedi tutti"));
            Tagger.TagEvent(tagData, this);

            if (!string.IsNullOrEmpty(actionUri))
            {
                await Browser.OpenAsync(actionUri);
            }
        }

        /// <summary>
        /// Lets the user choose an account; a null result from the selector means no change. The
        /// chosen account is looked up by Id in the store's accounts. The switch then runs in the
        /// background: it shows the balance loader, dispatches StoreCurrentAccount, commits
        /// SetAccount and reloads categories. On success the home content is rebuilt; on failure an
        /// error snackbar is shown and the previous account is restored.
        /// </summary>
        async Task HandleChangeAccount()
        {
            var catalog = await CatalogProvider.GetLocalCatalog();
            var tagData = new TaggingEventDefinition(new[] { "action" }, "tap", "home", catalog.GetString("Cambia conto")?.ToLower());
            Tagger.TagEvent(tagData, this);

            var selectedAccount = await Router.PresentComponent<TalvoTiaAccountSelectorPanelComponent, bool, DisplayAccount>(true);
            if(selectedAccount == null)
            {
                return;
            }

            if (!Store.TcContextModule.State.Accounts.IsDefault)
            {
                // The Cast to Account? makes FirstOrDefault return null when no account matches,
                // instead of a default struct value.
                var account = Store.TcContextModule.State.Accounts.Where(candidate => candidate.Id == selectedAccount.Id).Cast<Account?>().FirstOrDefault();
                if (account != null)
                {
                    Task.Run(async () =>
                    {
                        // Captured before the switch so it can be restored if any later step
                        // throws.
                        var previousAccount = Store.TcContextModule.State.CurrentAccount;
                        var accountHasChanged = false;

                        Action showLoaderAction = () =>
                        {
                            HomePresenter?.UpdateBalanceState(Veltalix.Forms.Model.ControlState.Loading);
                        };
                        Action hideLoaderAction = () =>
                        {
                            HomePresenter?.UpdateBalanceState(Veltalix.Forms.Model.ControlState.None);
                        };
                        MainThread.BeginInvokeOnMainThread(showLoaderAction);
                        try
                        {
                            await Store.Dispatch("StoreCurrentAccount", account.Value);
                            Store.Commit("SetAccount", account);
                            // Categories are reloaded before the rebuild, because
                            // MustCreateStoreCarousel filters the store carousels against them.
                            await Store.Dispatch("LoadCategories");
                            accountHasChanged = true;

                            var tabBarCenterButtonIsEnabled = false;
                            {
                                var accountValue = Store.TcContextModule.State.CurrentAccount;
                                // The centre button is enabled only for an account whose
                                // expiration is now or later. An account that expired yesterday
                                // disables it, and so does having no account.
                                tabBarCenterButtonIsEnabled = accountValue != null && accountValue.Value.ExpirationDate >= DateTime.Now;
                            }

                            MainThread.BeginInvokeOnMainThread(() =>
                            {
                                if (tabBarCenterButtonIsEnabled)
                                {
                                    TabBarComponent.EnableCenterButton();
                                }
                                else
					            {
                                    TabBarComponent.DisableCenterButton();
                                }
                            });
                        }
                        catch (Exception)
                        {
                            accountHasChanged = false;

                            // Réaffiche l'info de l'account précédent
                            var errorCatalog = await CatalogProvider.GetLocalCatalog();
                            var snackbarConfiguration = new SnackbarConfiguration(errorCatalog.GetString("Cambio account non riuscito"));
                            Router.PresentComponent<TalvoTiaErrorSnackbarComponent, SnackbarConfiguration, bool>(snackbarConfiguration);
                            if(previousAccount.HasValue)
                            {
                                await Store.Dispatch("StoreCurrentAccount", previousAccount.Value);
                                Store.Commit("SetAccount", previousAccount);
                            }
                        }

                        if (accountHasChanged)
                        {
                            // ReloadSubcomponents refreshes the balance, which resets the balance
                            // state to None and removes the loader. Only the failure path has to
                            // hide the loader explicitly.
                            ReloadSubcomponents();
                        }
                        else
                        {
                            MainThread.BeginInvokeOnMainThread(hideLoaderAction);
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Public callback handed to the presenter in Configure; the Task returned by
        /// OpenNotifications is not awaited.
        /// </summary>
        public void HandleNotificationsButtonTapped()
        {
            OpenNotifications();
        }

        /// <summary>
        /// Supplies no extra tag data for any variable definition.
        /// </summary>
        public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition)
        {
            return null;
        }
    }
}
