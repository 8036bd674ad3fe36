/*
 * Drives a map screen that lists nearby retailers and can switch to an online-services view. The
 * screen's callbacks and the subcomponent callbacks are wired once each, behind their own flags;
 * Configure and Initialize record the requested RetailerPageConfiguration in CurrentState. Each
 * presentation mounts the results panel and then runs TryLoadAndPresent. That method runs a
 * location-based search when there is no navigation state, applies a requested retailer,
 * online-services or store view when there is one, and otherwise only re-applies the camera. The
 * Was* flags, CurrentState, CurrentContext and LoadedAccount are shared by all of these steps, and
 * Dispose clears the flags so the next lifecycle repeats setup. Filter and retailer-list events go
 * to Tagger, carrying StoresTagData built from the nested definition classes.
 */
#pragma warning disable CS4014 // Motivazione: False positive

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Core;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.ViewModel;
using Veltalix.Provider.Core;
using TalvoTia.Model;
using TalvoTia.Store;
using TalvoTia.Ux;
using TalvoTia.Vue;
using TalvoTia.Vue.StoreSubcomponents;
using VueSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Position = Xamarin.Forms.GoogleMaps.Position;
using static TalvoTia.Ux.Store;

namespace Veltalix.Forms
{
    public partial class StoreComponent : MapComponent<RetailerPageConfiguration, TalvoTiaRetailerSearchFilters>, Taggable
    {
        protected TalvoTiaStore Store { get; }

        private Router Router { get; }

        private TalvoTiaMapStoreResultsPanelSubcomponent StoreResultsPanelSubcomponent { get; }

        private TalvoTiaMapRetailerDetailPanelComponent RetailerDetailPanelComponent { get; }

        private SystemAppLevelSettings SystemAppLevelSettings { get; }

        private OnlineServicesSubcomponent OnlineServicesContextSubcomponent { get; }

        private Tagger Tagger { get; }

        private CatalogProvider CatalogProvider { get; }

        /// <summary>
        /// Navigation request from the last Configure or Initialize call. Null selects the default
        /// nearby-search path in TryLoadAndPresent, and Dispose resets it to null.
        /// </summary>
        private RetailerPageConfiguration CurrentState { get; set; }

        /// <summary>
        /// Each Was* flag guards a one-time step and is set once that step runs. Dispose clears
        /// them all, so the steps run again after a dispose.
        /// </summary>
        private bool WasStoreResultsPanelMounted { get; set; }

        private bool WasConfigured { get; set; }

        private bool WasSubcomponentsConfigured { get; set; }

        private bool WasInitialized { get; set; }

        private bool WasLoaded { get; set; }

        /// <summary>
        /// True from the end of OpenOnlineServices until CloseOnlineServices or the retailer branch
        /// of TryLoadAndPresent dismisses the subcomponent. CloseOnlineServices does nothing while
        /// it is false.
        /// </summary>
        private bool WasOnlineServicesPresented { get; set; }

        private bool WasEnrolled { get; set; }

        /// <summary>
        /// Set by HandleFilterSelectionChanged and cleared by the next HandleFillRetailersPanel, so
        /// only the first panel fill after a filter change sends a filter tagging event.
        /// </summary>
        private bool MustTaggingFilters { get; set; } = false;

        /// <summary>
        /// Updated by HandleMapContextChanged after the switch has run. TryLoadAndPresent only
        /// starts the default location search while it is NearBy.
        /// </summary>
        private ContextTarget CurrentContext { get; set; } = ContextTarget.NearBy;

        /// <summary>
        /// Account recorded after a search load. GetRefresh compares its id with the current
        /// account to decide whether to reload.
        /// </summary>
        private Account? LoadedAccount { get; set; }

        private IList<Subcomponent> _subcomponents;

        #region Components

        /// <summary>
        /// The `as` cast yields null when Router is another type, which is why callers use `?.` on
        /// it.
        /// </summary>
        private TalvoTiaRouter TalvoTiaRouter => Router as TalvoTiaRouter;

        #endregion Components

        public AbsoluteLayout StoreRootLayout => StorePage.ContainerRoot;

        /// <summary>
        /// The casted presenter.
        /// </summary>
        private TalvoTia.Ux.Store StorePage => Presenter as TalvoTia.Ux.Store;

        /// <summary>
        /// The shared map providers go to the base class, and this constructor keeps the rest.
        /// CameraUpdateInfos starts as an empty list.
        /// </summary>
        public StoreComponent(
            Router                      router,
            ConfigurationProvider       configurationProvider,
            TalvoTiaStore               store,
            RetailerProvider<TalvoTiaRetailerSearchFilters> retailerProvider,
            EntityTranslator            entityTranslator,
            PlacesProvider              placesProvider,
            TalvoTiaMapStoreResultsPanelSubcomponent storeResultsPanelSubcomponent,
            TalvoTiaMapRetailerDetailPanelComponent retailerDetailPanelComponent,
            OnlineServicesSubcomponent  onlineServicesSubcomponent,
            CustomerLocator             customerLocator,
            SystemAppLevelSettings      systemAppLevelSettings,
            Iconography                 iconography,
            LocaleProvider localeProvider,
            Tagger                      tagger,
            CatalogProvider             catalogProvider) : base(configurationProvider, entityTranslator, placesProvider, retailerProvider,
                                                                iconography, localeProvider, customerLocator)
        {
            SystemAppLevelSettings = systemAppLevelSettings;
            Router = router;
            Store = store;
            CameraUpdateInfos = new List<CameraUpdateInfo>();
            Tagger = tagger;
            CatalogProvider = catalogProvider;
            StoreResultsPanelSubcomponent = storeResultsPanelSubcomponent;
            RetailerDetailPanelComponent = retailerDetailPanelComponent;
            OnlineServicesContextSubcomponent = onlineServicesSubcomponent;
        }

        protected override MapContainerPresenter MapPage => Presenter as MapContainerPresenter;

        protected override IEnumerable<Category> Categories => Store.State.TcContextState.Categories as IEnumerable<Category>;

        /// <summary>
        /// Built on first read and then reused: the results panel first, then online services.
        /// Dispose does not reset this list.
        /// </summary>
        public override IList<Subcomponent> Subcomponents
        {
            get
            {
                if (_subcomponents == null)
                {
                    _subcomponents = new List<Subcomponent>
                    {
                        StoreResultsPanelSubcomponent,
                        OnlineServicesContextSubcomponent
                    };
                }

                return _subcomponents;
            }
        }

        /// <summary>
        /// Prepare runs only on the first call. The flag is set before the tab presenter is
        /// registered, and TryLoadAndPresent also checks it before restoring the camera.
        /// </summary>
        public async Task Enroll()
        {
            if (!WasEnrolled)
            {
                await Prepare();
                WasEnrolled = true;
                TalvoTiaRouter?.EnrollTabPresenter(StorePage);
            }
        }

        /// <summary>
        /// CurrentState is replaced on every call. The screen and detail-panel callbacks are wired
        /// only on the first call, and ConfigureSubcomponents has its own guard.
        /// </summary>
        protected override async Task Configure(RetailerPageConfiguration state)
        {
            CurrentState = state;

            if (!WasConfigured)
            {
                await base.Configure(CurrentState);

                // Task-returning handlers hand their tasks back to the screen, while the others
                // are called without giving back a task.
                StorePage.Configure(
                    (context) => { HandleMapContextChanged(context); },
                    (retailer) => { return HandlePresentSelectedRetailer(retailer); },
                    (retailer) => { return HandleDismissSelectedRetailer(retailer); },
                    () => { HandleOpenSettings(); },
                    (isShown) => { HandleOnShowHideAutocomplete(isShown); },
                    (categories) => { HandleFillRetailersPanel(categories); },
                    () => { HandleEmptyRetailersPanel(); },
                    (activityState) => { HandleActivityStateUpdating(activityState); }
                );

                RetailerDetailPanelComponent.Configure(() => { return HandleRetailerDetailPanelClosed(); });

                WasConfigured = true;
            }

            ConfigureSubcomponents();
        }

        protected override Presenter CreatePresenter()
        {
            return new TalvoTia.Ux.Store();
        }

        /// <summary>
        /// base.Initialize runs once, but InitializeInternal runs on every call so the shown
        /// account name follows account changes.
        /// </summary>
        protected override async Task Initialize(RetailerPageConfiguration state)
        {
            CurrentState = state;

            if (!WasInitialized)
            {
                await base.Initialize(CurrentState);
                WasInitialized = true;
            }

            InitializeInternal();
        }

        /// <summary>
        /// Starts the one-time results panel mount, then runs the load or present logic.
        /// </summary>
        protected override async Task PresentInternal()
        {
            MountResultPanel();

            await TryLoadAndPresent();
        }

        /// <summary>
        /// Example: no loaded account gives true. A loaded account with id A while the current
        /// account is A gives false, and the same loaded account while the current account is B
        /// gives true.
        /// </summary>
        protected override bool GetRefresh()
        {
            if (!LoadedAccount.HasValue)
                return true;
            else if (LoadedAccount.Value.Id != Store.TcContextModule.State.CurrentAccount.Value.Id)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Converts the results panel's selected display categories into category filters.
        /// WithIsEmerchant(false) is applied, and the result is wrapped in an already completed
        /// task.
        /// </summary>
        protected override Task<TalvoTiaRetailerSearchFilters> GetCurrentFilters()
        {
            var displayCategory = StoreResultsPanelSubcomponent.GetCurrentFilters();
            
            return Task.FromResult(TalvoTiaRetailerSearchFilters.GetCategoryFilters(Store, displayCategory)
                                                .WithIsEmerchant(false));
        }

        /// <summary>
        /// Same default filters as the store, with WithIsEmerchant(false) applied as in
        /// GetCurrentFilters.
        /// </summary>
        protected override TalvoTiaRetailerSearchFilters GetDefaultFilters()
        {
            return TalvoTiaRetailerSearchFilters.GetDefaultFilters(Store).WithIsEmerchant(false);
        }

        /// <summary>
        /// Unlike the other filter builders, the autocomplete filters get no WithIsEmerchant
        /// override here.
        /// </summary>
        protected override TalvoTiaRetailerSearchFilters GetAutocompleteRetailerFilter(string autocompleteQuery)
        {
            return TalvoTiaRetailerSearchFilters.GetAutocompleteFilters(Store, autocompleteQuery);
        }

        protected override void ResetFilters()
        {
            StoreResultsPanelSubcomponent.ResetFilters();
        }

        protected override void DisplayAddressPin(Place place)
        {
            
        }

        /// <summary>
        /// Clears the lifecycle flags and the navigation state before base cleanup. LoadedAccount,
        /// CurrentContext, MustTaggingFilters and the subcomponent list keep their values.
        /// </summary>
        public override void Dispose()
        {
            WasStoreResultsPanelMounted = false;
            WasConfigured = false;
            WasSubcomponentsConfigured = false;
            WasInitialized = false;
            WasLoaded = false;
            WasOnlineServicesPresented = false;
            WasEnrolled = false;
            CurrentState = null;

            base.Dispose();
        }

        /// <summary>
        /// Tags the tap using the lowercased button text as label, then runs the base area search.
        /// </summary>
        protected override Task HandleSearchInThisArea() 
        {
            TaggingEventDefinition event_tag = new TaggingEventDefinition(
                new string[]{ "action" },
                "tap",
                "mappa locali",
                StorePage.SearchInThisAreaText.ToLower());

            Tagger.TagEvent(event_tag, this);

            return base.HandleSearchInThisArea();
        }

        /// <summary>
        /// Passing null with searchNearby false only clears the selection; OpenOnlineServices and
        /// HandleRetailerDetailPanelClosed use it that way.
        /// </summary>
        public void SelectRetailer(
            DisplayRetailer retailer,
            bool searchNearby)
        {
            base.SelectRetailer(retailer);

            if (searchNearby)
                base.PresentRetailerAndSearchNearby(retailer as GeolocalizableEntity, AutocompleteSearchType.AddressSearch);
        }

        /// <summary>
        /// Resumes the results panel only when no retailer is selected. The subcomponent is
        /// dismissed without animation, and then the flag is cleared.
        /// </summary>
        public void CloseOnlineServices()
        {
            if (WasOnlineServicesPresented)
            {
                StorePage.SetSegmentContext(ContextTarget.NearBy);

                if (SelectedRetailer == null)
                    StoreResultsPanelSubcomponent.Resume(60);

                TalvoTiaRouter?.DismissSubcomponent<OnlineServicesSubcomponent, StoreComponent>(
                    animated: false
                );

                WasOnlineServicesPresented = false;
            }
        }
        /// <summary>
        /// Clears the retailer selection and hides the results panel before presenting the
        /// subcomponent. The flag is set only after presentation completes.
        /// </summary>
        public async Task OpenOnlineServices()
        {
            StorePage.SetSegmentContext(ContextTarget.OnlineServices);
            SelectRetailer(null);

            StoreResultsPanelSubcomponent.Hide(0);
            StorePage.SetSegmentContext(ContextTarget.OnlineServices);

            await TalvoTiaRouter?.PresentSubcomponent<OnlineServicesSubcomponent, StoreComponent>();

            WasOnlineServicesPresented = true;
        }
        /// <summary>
        /// Picks one of three paths. The default search runs when there is no navigation state and
        /// either nothing has loaded yet or the account changed. Navigation-driven handling runs
        /// whenever CurrentState is set. Otherwise the camera is only re-applied. Example: with
        /// CurrentState null, WasLoaded true and the same account, only the delayed camera update
        /// runs.
        /// </summary>
        private async Task TryLoadAndPresent()
        {
            if ((!WasLoaded || GetRefresh()) && CurrentState == null)
            {
                // Set before the awaits below, so a call made while this search is still running
                // already sees the screen as loaded.
                WasLoaded = true;
                
                // The stored camera is only re-applied after Enroll has run.
                if ((WasEnrolled) && (CurrentCameraUpdate != null))
                   MapPage.Update(CurrentCameraUpdate);

                // In the online-services context nothing is loaded and LoadedAccount stays
                // unchanged.
                if (CurrentContext == ContextTarget.NearBy)
                {
                    Position userPosition = (await CustomerLocator.GetUserLocation()).ToPosition();

                    FirstDetectedUserPosition = userPosition;

                    CheckInfoBoxes();

                    // The map is centered only when a position was obtained.
                    if (FirstDetectedUserPosition.HasValue)    
                        CenterMapInPosition(FirstDetectedUserPosition.Value);

                    // When no search configuration comes back, no retailers are loaded, but the
                    // account is still recorded below.
                    var searchConfiguration = await GetUserBasedSearchConfiguration(GetDefaultFilters());

                    if (searchConfiguration.HasValue)
                        await LoadNearbyRetailers(searchConfiguration.Value);
                    
                    LoadedAccount = Store.TcContextModule.State.CurrentAccount;
                }
            }
            else if (CurrentState != null)
            {
                // Info boxes are checked only on the first load, even when later navigation states
                // arrive.
                if (!WasLoaded)
                {
                    WasLoaded = true;
                    CheckInfoBoxes();
                }

                // A requested retailer takes precedence over the online-services and stores flags.
                if (CurrentState.Retailer != null)
                {
                    // Online services are closed without animation before the retailer is shown.
                    if (WasOnlineServicesPresented)
                    {
                        StorePage.SetSegmentContext(ContextTarget.NearBy);

                        TalvoTiaRouter?.DismissSubcomponent<OnlineServicesSubcomponent, StoreComponent>(
                            animated: false
                        );

                        WasOnlineServicesPresented = false;
                    }
                    
                    base.PresentRetailerAndSearchNearby(CurrentState.Retailer as GeolocalizableEntity, 
                                                        AutocompleteSearchType.AddressSearch);

                    LoadedAccount = Store.TcContextModule.State.CurrentAccount;
                    
                    // Runs on the main thread without being awaited. After 2500 ms it recenters on
                    // the retailer only if one is still selected, so a selection cleared during
                    // the wait leaves the map as it is.
                    MainThread.InvokeOnMainThreadAsync(async () => 
                    {
                        await Task.Delay(2500);
                        
                        if (SelectedRetailer != null)
                        {
                            var newPosition = new Position(SelectedRetailer.Latitude,
                                                    SelectedRetailer.Longitude);
                        
                            CenterMapInPosition(newPosition);
                        }
                    });
                }
                else
                {
                    // MustShowOnlineServices wins over MustShowStores. With neither set, this call
                    // does nothing more.
                    if (CurrentState.MustShowOnlineServices)
                    {
                        await OpenOnlineServices();
                    }
                    else if (CurrentState.MustShowStores)
                    {
                        if (WasOnlineServicesPresented)
                            CloseOnlineServices();
                        
                        // Repeats the default location search, but without the info-box check or
                        // initial centering. The results panel is opened only when the search
                        // returned at least one retailer.
                        Position userPosition = (await CustomerLocator.GetUserLocation()).ToPosition();

                        FirstDetectedUserPosition = userPosition;
                    
                        var searchConfiguration = await GetUserBasedSearchConfiguration(GetDefaultFilters());

                        if (searchConfiguration.HasValue)
                            await LoadNearbyRetailers(searchConfiguration.Value);

                        if (Retailers != null && Retailers.Any())
                            await StoreResultsPanelSubcomponent.Open(150);
                        
                        LoadedAccount = Store.TcContextModule.State.CurrentAccount;
                    }
                }
            }
            else
            {
                // Re-applies the current camera 1000 ms later on the main thread, without awaiting
                // it.
                if (CurrentCameraUpdate != null)
                {
                    MainThread.InvokeOnMainThreadAsync(async () =>
                    {
                        await Task.Delay(1000);
                        MapPage.Update(CurrentCameraUpdate);
                    });
                }
            }
        }

        private void InitializeInternal()
        {
            // An empty name is shown when no account is present.
            string accountName = Store.TcContextModule.State.CurrentAccount.HasValue ? Store.TcContextModule.State.CurrentAccount.Value.Name : String.Empty;
            StorePage.Update(accountName);
            
            WasInitialized = true;
        }

        /// <summary>
        /// The panel is presented through the router on the main thread, and the flag is set only
        /// after presentation completes.
        /// </summary>
        private async Task MountResultPanel()
        {
            if (!WasStoreResultsPanelMounted)
            {
                await MainThread.InvokeOnMainThreadAsync(async () =>
                {
                    await TalvoTiaRouter?.PresentSubcomponent<TalvoTiaMapStoreResultsPanelSubcomponent, StoreComponent>();
                });
                
                WasStoreResultsPanelMounted = true;
            }
        }

        /// <summary>
        /// Wires the panel and online-services callbacks once. Dispose clears the flag, so they are
        /// wired again after a dispose.
        /// </summary>
        private void ConfigureSubcomponents()
        {
            if (!WasSubcomponentsConfigured)
            {
                StoreResultsPanelSubcomponent.ConfigureExternal(
                    (retailer) => { HandleRetailerInListTapped(retailer); },
                    (category) => { return HandleFilterSelectionChanged(category); },
                    (panelVisualState) => { HandlePanelStateChanged(panelVisualState); },
                    () => { HandleExpandedPanelCloseTapped(); },
                    () => { return HandleRetry(); }
                );
                OnlineServicesContextSubcomponent.ConfigureExternal(() => { HandleCloseOnlineServicesContext(); });
                
                WasSubcomponentsConfigured = true;
            }
        }

        /// <summary>
        /// The navigation tip wins over the location-denied tip, and that tip wins over none.
        /// Example: with the tip not yet presented and DidDenyLocation true, this call shows
        /// Navigation and stores the tip as presented, so the next call shows Permissions. Without
        /// stored preferences, None is shown.
        /// </summary>
        private void CheckInfoBoxes()
        {
            var talvoTiaCustomerPreferences = Store.State.ProfileState.CustomerPreferences;

            var showNavigationTip    = false;
            var showLocationDeniedTip = false;

            if (talvoTiaCustomerPreferences.HasValue)
            {
                if (!talvoTiaCustomerPreferences.Value.WasNavigationTipPresented)
                {
                    showNavigationTip = true;
                    // The local is reassigned so the location check below reads the updated
                    // preferences. The dispatch stops the tip from showing again on later calls.
                    talvoTiaCustomerPreferences = talvoTiaCustomerPreferences.Value.WithNavigationTips(true);

                    Store.Dispatch("StoreCustomerPreferences", talvoTiaCustomerPreferences);
                }
                
                if (talvoTiaCustomerPreferences.Value.DidDenyLocation.HasValue)
                {
                    if (talvoTiaCustomerPreferences.Value.DidDenyLocation.Value == true)
                    {
                        showLocationDeniedTip = true;
                    }
                }
            }

            if (showNavigationTip)
                MapPage.Update(TipToShow.Navigation);
            else if (showLocationDeniedTip)
                MapPage.Update(TipToShow.Permissions);
            else
                MapPage.Update(TipToShow.None);
        }

        /// <summary>
        /// Manda ulteriormente una ricerca di punti di interesse, riproponendo l'ultima chiave utilizzata
        /// dall'utente
        /// </summary>
        private async Task HandleRetry()
        {
            // The last search area is kept and only its filters are replaced. A user-based
            // configuration is built only when no earlier search exists.
            var filters = await GetCurrentFilters();
            var searchConfiguration = (LastSearchConfiguration.HasValue) ?
              LastSearchConfiguration.Value.WithFilters(filters)
              : await GetUserBasedSearchConfiguration(filters);
        
            await LoadNearbyRetailers(searchConfiguration.Value);
        }
        
        private void HandleActivityStateUpdating(ActivityState activityState)
        {
            StoreResultsPanelSubcomponent.Update(activityState);    
        }

        /// <summary>
        /// The optional filter event is sent first, then the retailer-list event, and finally the
        /// panel is updated with the retailers.
        /// </summary>
        private async void HandleFillRetailersPanel(IEnumerable<GeolocalizableEntity> retailers)
        {
            // The tag data has two entries with the same definition: the literal "category" and
            // the selected category ids, or an empty list when none are selected.
            if (MustTaggingFilters)
            {
                MustTaggingFilters = false;
                IEnumerable<DisplayCategory> displayCategories = StoreResultsPanelSubcomponent.GetCurrentFilters();

                List<StoresTagData> filters = new List<StoresTagData>();

                filters.Add(new StoresTagData
                {
                    Value = new List<string>
                    {
                        "category"
                    },
                    Definition = new StoresTaggingFiltersValueDefinition()
                });
                filters.Add(new StoresTagData
                {
                    Value = (displayCategories != null && displayCategories.Count() > 0) ? displayCategories.Select(c => c.Id).ToList() : new List<string>(),
                    Definition = new StoresTaggingFiltersValueDefinition()
                });

                // The zero-results variant is used when no category is selected, not when no
                // retailers were found, and its label stays null.
                string[] allElements = new string[]{"action", "page_filter_zero_results"};
                string label = null;

                if (displayCategories != null && displayCategories.Any())
                {
                    allElements = new string[]{"action", "page_filter"};
                    // The label comes from the last selected category's localized name,
                    // lowercased.
                    label = displayCategories.Last().LocalizedName.ToLower();
                }
                
                TaggingEventDefinition event_tag = new TaggingEventDefinition(
                       allElements,
                       "tap",
                       "mappa locali",
                       label);

                Tagger.TagEvent(event_tag, this, data: filters);
                
            }

            // The catalog provides the localized label for the list event.
            var catalog = await CatalogProvider.GetLocalCatalog();

            List<StoresTagData> tag_data = new List<StoresTagData>();

            // The list type is a fixed value. The name and id lists below are null when retailers
            // is null.
            tag_data.Add(new StoresTagData
            {
                Value = new List<string>
                {
                    "fisico;online"
                },
                Definition = new StoresTaggingListTypeDefinition()
            });
            tag_data.Add(new StoresTagData
            {
                Value = retailers?.Select(r => r.Name).ToList(),
                Definition = new StoresTaggingListNameDefinition()
            });
            tag_data.Add(new StoresTagData
            {
                Value = retailers?.Select(r => r.Id).ToList(),
                Definition = new StoresTaggingListIdDefinition()
            });
            
            // Zero results applies when retailers is null or empty.
            string[] allEvents = new string[]{"page_search_zero_results"};

            if (retailers != null && retailers.Count() > 0)
            {
                allEvents = new string[]{"page_search"};
            }

            TaggingEventDefinition event_string = new TaggingEventDefinition(
                    allEvents,
                    "update",
                    "lista locali",
                    catalog.GetString("loading of merchant list"));

            Tagger.TagEvent(event_string, this, data: tag_data);
            StoreResultsPanelSubcomponent.Update(retailers as IEnumerable<DisplayRetailer>);
        }

        private void HandleEmptyRetailersPanel()
        {
            StoreResultsPanelSubcomponent.ClearRetailers();
        }
        
        /// <summary>
        /// The flag is set before HandleFilters so that the panel fill it causes sends the filter
        /// event.
        /// </summary>
        private async Task HandleFilterSelectionChanged(IEnumerable<DisplayCategory> category)
        {
            MustTaggingFilters = true;
            
            await HandleFilters();
        }
        
        /// <summary>
        /// Values other than NearBy and OnlineServices only update CurrentContext. For
        /// OnlineServices, the context changes only after the subcomponent has been presented.
        /// </summary>
        private async void HandleMapContextChanged(ContextTarget context)
        {
            switch (context)
            {
                case ContextTarget.NearBy:
                    CloseOnlineServices();
                    break;
                case ContextTarget.OnlineServices:
                    await OpenOnlineServices();
                    break;
            }

            CurrentContext = context;
        }

        /// <summary>
        /// The results panel is hidden before the detail component is presented with the retailer.
        /// </summary>
        private async Task HandlePresentSelectedRetailer(DisplayRetailer retailer)
        {
            StoreResultsPanelSubcomponent.Hide(60);
            await Router.PresentComponent<TalvoTiaMapRetailerDetailPanelComponent,
                DisplayRetailer, bool>(retailer);
        }
        
        /// <summary>
        /// The detail panel is hidden and the results panel resumed before the detail component is
        /// unpresented.
        /// </summary>
        private async Task HandleDismissSelectedRetailer(DisplayRetailer retailer)
        {
            RetailerDetailPanelComponent.Hide(60);
            await StoreResultsPanelSubcomponent.Resume(150);
            RetailerDetailPanelComponent.Unpresent();
        }

        /// <summary>
        /// Closing the detail panel clears the selection, which runs the base deselection logic.
        /// </summary>
        private Task HandleRetailerDetailPanelClosed()
        {
            SelectRetailer(null);

            return Task.CompletedTask;
        }

        /// <summary>
        /// The expanded state shows the close region and nav bar. Every other state scrolls the
        /// list to the top and hides both.
        /// </summary>
        private void HandlePanelStateChanged(MapStoreResultsPanelContent.PanelVisualState panelVisualState)
        {
            if (panelVisualState == MapStoreResultsPanelContent.PanelVisualState.Expanded)
            {
                StoreResultsPanelSubcomponent.PresentCloseRegion(150);
                StorePage.PresentNavBar(150);
            }
            else
            {
                StoreResultsPanelSubcomponent.ScrollToTop(false);
                StorePage.DismissNavBar(150);

                StoreResultsPanelSubcomponent.DismissCloseRegion(150);
            }
        }

        /// <summary>
        /// Runs the same collapse steps as the non-expanded branch of HandlePanelStateChanged.
        /// </summary>
        private void HandleExpandedPanelCloseTapped()
        {
            StoreResultsPanelSubcomponent.ScrollToTop(false);
            StorePage.DismissNavBar(150);
            StoreResultsPanelSubcomponent.DismissCloseRegion(150);
        }
        
        /// <summary>
        /// The flag is committed to the store before the system settings are opened.
        /// </summary>
        private void HandleOpenSettings()
        {
            Store.Commit("SetComesFromSystemSettings", true);
            
            SystemAppLevelSettings.Open();
        }
        
        /// <summary>
        /// Hides or resumes the results panel immediately, passing 0, while autocomplete is shown
        /// or hidden.
        /// </summary>
        private async void HandleOnShowHideAutocomplete(bool isShown)
        {
            if (isShown)
                await StoreResultsPanelSubcomponent.Hide(0);
            else
                await StoreResultsPanelSubcomponent.Resume(0);
        }
        
        /// <summary>
        /// Goes through HandleMapContextChanged so CurrentContext also becomes NearBy.
        /// </summary>
        private void HandleCloseOnlineServicesContext()
        {
            HandleMapContextChanged(ContextTarget.NearBy);
        }
        
        public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition)
        {
            return null;
        }
        
        public class StoresTaggingFilterTypeDefinition : TaggingVariableDefinition
        {
            public string VariableName
            {
                get { return "TaggingPageFilterType"; }
            }
        }

        /// <summary>
        /// Used as the definition for both filter entries built in HandleFillRetailersPanel.
        /// </summary>
        public class StoresTaggingFiltersValueDefinition : TaggingVariableDefinition
        {
            public string VariableName
            {
                get { return "TaggingPageFiltersValue"; }
            }
        }

        /// <summary>
        /// This type and the name and id definitions below describe the three entries of the
        /// retailer-list event.
        /// </summary>
        public class StoresTaggingListTypeDefinition : TaggingVariableDefinition
        {
            public string VariableName
            {
                get { return "TaggingMerchantListType"; }
            }
        }

        public class StoresTaggingListNameDefinition : TaggingVariableDefinition
        {
            public string VariableName
            {
                get { return "TaggingMerchantListName"; }
            }
        }

        public class StoresTaggingListIdDefinition : TaggingVariableDefinition
        {
            public string VariableName
            {
                get { return "TaggingMerchantListId"; }
            }
        }
    }
}
