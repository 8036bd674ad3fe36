/*
 * Drives one home-screen carousel of nearby or online stores: Configure stores the services and
 * callbacks, Prepare binds the headline, error and carousel views and styles them from State, and
 * Present or Reload runs TryLoadAndPresent. That method checks the saved location preference, then
 * either searches retailers through TryLoadStores or shows a permission error. TryLoadStores
 * builds filters, takes the customer location, gets a search configuration and maps each retailer
 * to a DisplayStoreCarouselItem with margins and a tap command. The error view's retry goes to
 * HandleReload, which may ask for location permission, open system settings, reload the whole home
 * or reload only this carousel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Controls;
using Veltalix.Forms.Controls.Core;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Model;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Xform;
using Veltalix.Model.Core;
using Veltalix.Provider.Core;
using NGettext;
using TalvoTia.Model;
using TalvoTia.Store;
using TalvoTia.ViewModel;
using VueSharp;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TalvoTia.Vue.HomeSubcomponents
{
    public class StoreCarouselSubcomponent : HomeSubcomponent<StoreCarouselConfiguration>, LocalizableElement
    {
        #region Layout members

        internal override SquidContentView HeadlineElement { get; set; }
        internal override MaterialLoadingError ErrorElement { get; set; }
        internal override SquidContentView ContentElement { get; set; }

        #endregion

        #region Services

        public CustomerLocator CustomerLocator { get; set; }
        public ConfigurationProvider ConfigurationProvider { get; set; }
        public TalvoTiaStore Store { get; set; }
        public RetailerProvider<TalvoTiaRetailerSearchFilters> RetailerProvider { get; set; }
        public Iconography Iconography { get; set; }
        public EntityTranslator EntityTranslator { get; set; }
        public LocaleProvider LocaleProvider { get; set; }
        private CatalogProvider CatalogProvider { get; set; }
        public Tagger Tagger { get; set; }
        private SystemAppLevelSettings SystemAppLevelSettings { get; set; }

        #endregion

        #region Actions

        private Func<DisplayStoreCarouselItem, Task> ActOnItemTapped { get; set; }
        private Action<bool> ActOnHeadlineActionLinkTapped { get; set; }
        private Func<Task> ActOnReloadAllCarousel { get; set; }

        #endregion

        #region State

        private bool IsActing { get; set; }

        #endregion

        #region Configure, Prepare

        /// <summary>
        /// Stores every dependency and callback; it has to run before Present, Reload or any tap,
        /// because those paths call CatalogProvider, Store, RetailerProvider, Tagger and the
        /// callbacks without further setup.
        /// </summary>
        public void Configure(Component parentComponent,
            Func<DisplayStoreCarouselItem, Task> actOnItemTapped,
            Action<bool> actOnHeadlineActionLinkTapped,
            CustomerLocator customerLocator,
            ConfigurationProvider configurationProvider,
            TalvoTiaStore store,
            RetailerProvider<TalvoTiaRetailerSearchFilters> retailerProvider,
            Iconography iconography,
            EntityTranslator entityTranslator,
            SystemAppLevelSettings systemAppLevelSettings,
            LocaleProvider localeProvider,
            CatalogProvider catalogProvider,
            Tagger tagger,
            Func<Task> actOnReloadAllCarousel)
        {
            ParentComponent = parentComponent;
            ActOnItemTapped = actOnItemTapped;
            ActOnReloadAllCarousel = actOnReloadAllCarousel;
            ActOnHeadlineActionLinkTapped = actOnHeadlineActionLinkTapped;
            CustomerLocator = customerLocator;
            ConfigurationProvider = configurationProvider;
            Store = store;
            RetailerProvider = retailerProvider;
            Iconography = iconography;
            EntityTranslator = entityTranslator;
            LocaleProvider = localeProvider;
            CatalogProvider = catalogProvider;
            SystemAppLevelSettings = systemAppLevelSettings;
            Tagger = tagger;
        }

        public void Prepare(StoreCarouselConfiguration state,
            SquidContentView headlineElement,
            MaterialLoadingError errorElement,
            SquidContentView contentElement)
        {
            // The base overload receives the configuration, and every block below reads State, so
            // this call comes first.
            Prepare(state);

            HeadlineElement = headlineElement;
            ErrorElement = errorElement;
            ContentElement = contentElement;

            // Configure elements

            if (HeadlineElement is Headline subcomponentHeadlineElement)
            {
                // Passing HandleHeadlineActionLinkTapped here is what makes the headline link
                // report State.IsOnlineStores to the parent callback.
                subcomponentHeadlineElement.Configure(HandleHeadlineActionLinkTapped);
                subcomponentHeadlineElement.Initialize(State.Title, actionLinkTitle: State.ActionTitle);
                subcomponentHeadlineElement.Margin = State.HeadlineMargin;
                subcomponentHeadlineElement.Style =
                    (Style) Xamarin.Forms.Application.Current.Resources["TalvoTiaHomeHeadline"];
            }

            // The empty property pattern only checks for null; the error view starts hidden and
            // its retry is wired to HandleReload.
            if (ErrorElement is { } errorElementCasted)
            {
                errorElementCasted.Configure(HandleReload);
                errorElementCasted.Margin = State.ErrorMargin;
                errorElementCasted.IsVisible = false;
                errorElementCasted.Style =
                    (Style) Xamarin.Forms.Application.Current.Resources["TalvoTiaHomeErrorRetry"];
            }

            if (ContentElement is GenericCarousel carousel)
            {
                carousel.ItemTemplate = State.ItemTemplate;
                carousel.HeightRequest = State.Height;
                // Only the bottom of CarouselMargin is applied to the whole carousel; the left and
                // right spacing is put on the first and last items in TryLoadStores instead.
                carousel.Margin = new Thickness(0, 0, 0, State.CarouselMargin.Bottom);
                carousel.ShimmerPrimaryItemWidth = State.ShimmerPrimaryItemWidth;
                carousel.ShimmerSecondaryItemWidth = State.ShimmerSecondaryItemWidth;
                carousel.ShimmerAreaHeight = State.ShimmerAreaHeight;
                carousel.ShimmerAreaMargin = State.ShimmerAreaMargin;
            }
        }

        #endregion

        #region Wording

        /// <summary>
        /// Placeholder wording used until the first load; TryLoadAndPresent overwrites all four
        /// from the local catalog on each run.
        /// </summary>
        private string _loadErrorText = "*Caricamento non riuscito";
        private string _loadErrorRetryText = "*Riprova";
        private string _permissionErrorText = "*Permesso negato";
        private string _permissionErrorRetryText = "*Abilita";

        #endregion

        #region Actions

        /// <summary>
        /// Runs the same load as Present but leaves the headline state unchanged.
        /// </summary>
        internal async Task Reload()
        {
            await TryLoadAndPresent();
        }

        #endregion

        public override async Task Present()
        {
            // The headline is marked presented at once, before any data arrives, so the title
            // shows while the carousel is still loading.
            MainThread.BeginInvokeOnMainThread(() => HeadlineElement?.Update(ControlState.Presented));

            await TryLoadAndPresent();
        }

        /// <summary>
        /// Initialize the carousel from State, and present the resulting stores
        /// </summary>
        private async Task TryLoadAndPresent()
        {
            // BeginInvokeOnMainThread only queues this work, so the loading state and the busy
            // retry button are set while the catalog and store fetches carry on here.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                ContentElement?.Update(ControlState.Loading);
                ErrorElement?.SetIsActing(true);
            });

            // Get stores around the current location, or the default search location
            if (ContentElement is GenericCarousel carousel)
            {
                // Translations are fetched again on every load, so the error wording follows the
                // current catalog.
                var catalog = await CatalogProvider.GetLocalCatalog();
                _loadErrorText = catalog.GetString("Caricamento non riuscito");
                _loadErrorRetryText = catalog.GetString("Riprova");
                _permissionErrorText = catalog.GetString("Permesso negato");
                _permissionErrorRetryText = catalog.GetString("Abilita");

                // Stores load only when preferences exist and DidDenyLocation is false. Otherwise
                // the permission error shows, and its retry goes through HandleReload.
                // A null DidDenyLocation while preferences exist also shows the permission error.
                if (Store.ProfileModule.State.CustomerPreferences.HasValue &&
                    Store.ProfileModule.State.CustomerPreferences.Value.DidDenyLocation == false)
                {
                    var itemsResult = await TryLoadStores();
                    // Success with at least one item gives Presented, success with null or no
                    // items gives Placeholder, and any other status gives Error; for example a
                    // search that returns an empty list ends as Placeholder and hides the whole
                    // block.
                    var newState = itemsResult.CallStatus == CallStatus.Succeed
                        ? (itemsResult.Data != null && itemsResult.Data.Any()
                            ? ControlState.Presented
                            : ControlState.Placeholder)
                        : ControlState.Error;
                    var isInError = newState == ControlState.Error;
                    // On failure TryLoadStores returns null data, so the carousel receives null
                    // together with the Error state.
                    var collection = itemsResult.Data != null
                        ? new ObservableCollection<DisplayStoreCarouselItem>(itemsResult.Data)
                        : null;

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // Set carousel's items and show loading result
                        carousel.Initialize(collection, newState);
                    });

                    // The error event is tagged on a background task with the current error text
                    // and is not awaited, so tagging does not delay the view updates below.
                    if (isInError)
                        Task.Run(() =>
                            Tagger.TagEvent(
                                new TaggingEventDefinition(new[] {"page_error"}, "error", "home",
                                    ErrorElement.ErrorText), ParentComponent, this));

                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // A Placeholder result hides both headline and carousel; Presented and
                        // Error keep them visible.
                        if (HeadlineElement != null)
                            HeadlineElement.IsVisible = newState != ControlState.Placeholder;

                        if (ContentElement != null)
                            ContentElement.IsVisible = newState != ControlState.Placeholder;

                        // The load-error wording is set even on success, which swaps out any
                        // permission wording left by an earlier run; the next call passes whether
                        // this load failed.
                        ErrorElement?.Update(_loadErrorText, _loadErrorRetryText);
                        ErrorElement?.Update(isInError);
                        ErrorElement?.SetIsActing(false);
                    });
                }
                else
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // Set carousel's items and show loading result
                        carousel.Initialize(null, ControlState.Error);
                        // This branch is taken when there are no preferences or DidDenyLocation is
                        // not false, and it never calls the retailer search.
                        ErrorElement?.Update(_permissionErrorText, _permissionErrorRetryText);
                        ErrorElement?.Update(true);
                        ErrorElement?.SetIsActing(false);
                    });
                }
            }
        }

        private DisplayStoreCarouselItem CreateCarouselItem(Retailer retailer,
            Location distanceCenterLocation, string locale)
        {
            // Online retailers keep a distance of zero; only physical stores measure from the
            // given center.
            var distanceKm = 0.0;

            if (!retailer.IsEmerchant)
                distanceKm = new Location(retailer.Latitude, retailer.Longitude).CalculateDistance(
                    distanceCenterLocation, DistanceUnits.Kilometers);

            var categoryImage = Iconography.GetCategoryCarouselImage(retailer.CategoryId);
            // The category is first matched by Id and then by Name against the retailer's
            // CategoryId; the cast to a nullable makes FirstOrDefault return null when nothing
            // matches, which the null check below depends on.
            var category = Store.State.TcContextState.Categories.Where(c => c.Id == retailer.CategoryId)
                .Cast<Category?>().FirstOrDefault();
            if (category == null)
                category = Store.State.TcContextState.Categories.Where(c => c.Name == retailer.CategoryId)
                    .Cast<Category?>().FirstOrDefault();

            // Stays null when neither lookup finds a category, so the item then has no category
            // name.
            string localizedCategoryName = null;
            if (category != null)
            {
                localizedCategoryName =
                    EntityTranslator.TranslateEntityName((LocalizableEntity) category, locale);
            }

            var carouselItem = new DisplayStoreCarouselItem
            {
                Title = retailer.Name,
                CategoryName = localizedCategoryName,
                DistanceKm = retailer.IsEmerchant ? 0 : distanceKm,
                Distance = retailer.IsEmerchant
                    ? null
                    : string.Format("{0:0.00} km", distanceKm),
                ImageSource = categoryImage,
                IsOnlineRetailer = retailer.IsEmerchant,
                RetailerWebSiteUrl = retailer.WebSiteUrl,
                Retailer = retailer.ToDisplayRetailer(Store.State.TcContextState.Categories, EntityTranslator,
                    Iconography, locale)
            };

            return carouselItem;
        }

        /// <summary>
        /// Searches for all stores in the configured giving the configured category or keyword, and create a corresponding list of <see cref="DisplayStoreCarouselItem"/> to represent them
        /// </summary>
        /// <returns>Returns a list of <see cref="DisplayStoreCarouselItem"/>, or <c>null</c> if any error has happened while searching for stores</returns>
        private async Task<CallResult<IEnumerable<DisplayStoreCarouselItem>>> TryLoadStores()
        {
            // The configured filter text doubles as the keywords for the product-category filter
            // below.
            var keywords = State.GivenFilter;
            var filters = TalvoTiaRetailerSearchFilters.GetDefaultFilters(Store)
                .WithIsEmerchant(State.IsOnlineStores);

            // A StoreCarousel is built from the current state only to ask whether its filter is a
            // wildcard.
            var isWildcardFilter = new StoreCarousel(null, null, State.FilterType, State.GivenFilter,
                    State.NumberOfElements, null, State.IsOnlineStores)
                .IsWildcardFilter();
            // Keywords are turned into a product-category filter only for physical stores with a
            // non-wildcard filter; online or wildcard carousels search with the default filters
            // alone.
            if (!State.IsOnlineStores && !isWildcardFilter)
            {
                var productCategories = new ProductCategories(filters.SupportedProducts, keywords);
                filters = filters.WithProductCategories(new[] {productCategories});
            }

            // Get current location if OS has location sensor enabled, otherwise use the default location
            var customerLocation = await CustomerLocator.GetUserLocationDontAskPermissions();

            // Search with current location as search center
            var searchConfiguration = await GetSearchConfiguration(
                customerLocation,
                customerLocation,
                filters,
                State.NumberOfElements);
            var carouselItems = new List<DisplayStoreCarouselItem>();
            // When no search configuration is built, the search is skipped and an empty list is
            // returned as a success, which TryLoadAndPresent shows as Placeholder.
            if (searchConfiguration.HasValue)
            {
                var retailersResult = default(CallResult<IEnumerable<Retailer>>);
                
                // The local function stores the provider result in the outer variable, so the
                // value read below is the one produced by the call marshalled to the main thread.
                async Task<CallResult<IEnumerable<Retailer>>> RunTask()
                {
                    return retailersResult = await RetailerProvider.GetRetailers(searchConfiguration.Value);
                }

                await MainThread.InvokeOnMainThreadAsync(RunTask);
                
                if (retailersResult.CallStatus == CallStatus.Succeed)
                {
                    // Convert Retailers to DisplayStoreCarouselItem
                    var locale = await LocaleProvider.GetTwoLetterIsoLanguageName();
                    foreach (var retailer in retailersResult.Data)
                    {
                        var carouselItem = CreateCarouselItem(retailer, customerLocation, locale);
                        carouselItems.Add(carouselItem);
                    }

                    // Manage margins and command
                    carouselItems = carouselItems.Select((item, index) =>
                    {
                        var isFirstEl = index == 0;
                        var isLastEl = index == carouselItems.Count - 1;

                        // Margins by position: with three items, index 0 gets the carousel's left
                        // margin on its left and ItemMargin.Right on its right, index 2 gets the
                        // carousel's left margin on its right, and index 1 gets ItemMargin; a
                        // single item counts as first, so the first rule wins.
                        item.CustomMargin = isFirstEl
                            ? new Thickness(State.CarouselMargin.Left, 0, State.ItemMargin.Right, 0)
                            : isLastEl
                                ? new Thickness(0, 0, State.CarouselMargin.Left, 0)
                                : State.ItemMargin;

                        return item;
                    }).ToList();
                    // ToList forces the lazy Select to run, which is what actually assigns the tap
                    // command to every item.
                    carouselItems.Select((item) => item.TapCommand =
                        new Command<DisplayStoreCarouselItem>(OnStoreItemTapCommand)).ToList();
                }
                else
                {
                    // In case of error, return null
                    return new CallResult<IEnumerable<DisplayStoreCarouselItem>>(retailersResult.CallStatus, null);
                }
            }
            

            // Return what we've got
            return new CallResult<IEnumerable<DisplayStoreCarouselItem>>(CallStatus.Succeed, carouselItems);
        }

        /// <summary>
        /// Create the payload for the search
        /// </summary>
        /// <param name="searchFilters">The shorthand to build the payload from generic text</param>
        /// <returns>Builds the payload of search query for Eureka Api</returns>
        protected async Task<RetailerSearchConfiguration<TalvoTiaRetailerSearchFilters>?>
            GetSearchConfiguration(Location centerLocation,
                Location distanceCenterLocation,
                TalvoTiaRetailerSearchFilters searchFilters,
                int numberOfElements)
        {
            // Stays null unless the app configuration is a MapConfiguration, and then
            // TryLoadStores returns an empty result.
            RetailerSearchConfiguration<TalvoTiaRetailerSearchFilters>? searchConfiguration = null;

            var appConfiguration = await ConfigurationProvider.GetAppConfiguration();
            switch (appConfiguration)
            {
                case MapConfiguration mapConfiguration:
                    // Initialize Retailer search parameters
                    searchConfiguration =
                        new RetailerSearchConfiguration<TalvoTiaRetailerSearchFilters>(
                            centerLocation.Latitude,
                            centerLocation.Longitude,
                            1000,
                            numberOfElements,
                            1,
                            cancellationToken: default,
                            retailerSearchFilters: searchFilters,
                            distanceCenterPointLatitude: distanceCenterLocation.Latitude,
                            distanceCenterPointLongitude: distanceCenterLocation.Longitude);
                    break;
            }

            return searchConfiguration;
        }

        private async void OnStoreItemTapCommand(DisplayStoreCarouselItem tappedItem)
        {
            // The flag drops taps that arrive while a previous tap's callback is still running,
            // and the finally block clears it even if that callback throws.
            if (IsActing) // prevents multi-taps
                return;
            IsActing = true;

            try
            {
                // Try to get the Retailer associated with the selected item
                if (ActOnItemTapped != null)
                    await ActOnItemTapped(tappedItem);
            }
            finally
            {
                IsActing = false;
            }
        }

        private void HandleHeadlineActionLinkTapped()
        {
            var isOnlineStores = State.IsOnlineStores;
            // The parent gets State.IsOnlineStores, so it can tell which kind of carousel's link
            // was tapped.
            if (ActOnHeadlineActionLinkTapped != null) ActOnHeadlineActionLinkTapped(isOnlineStores);
        }

        /// <summary>
        /// Retry for both error kinds: without saved preferences it simply reloads this carousel; a
        /// location choice that is unknown, or a denial made before the permission popup was shown,
        /// leads to a system permission request; a denial after the popup opens the app settings
        /// and skips the reload.
        /// </summary>
        private async Task HandleReload()
        {
            var granted = true;
            var mustReloadAllHome = false;
            if (Store.ProfileModule.State.CustomerPreferences.HasValue)
            {
                var preferences = Store.ProfileModule.State.CustomerPreferences.Value;
                if (!preferences.DidDenyLocation.HasValue
                    || (preferences.DidDenyLocation.HasValue
                        && preferences.DidDenyLocation.Value
                        && !preferences.DidShowLocationPermissionPopup))
                {
                    var permission = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                    granted = permission == PermissionStatus.Granted;

                    // The new choice is dispatched to the store, so the next TryLoadAndPresent
                    // sees DidDenyLocation as the opposite of the permission result.
                    preferences = preferences.WithLocationPreferences(!granted, true);
                    await Store.Dispatch("StoreCustomerPreferences", preferences);
                    // A fresh grant reloads the whole home through ActOnReloadAllCarousel when one
                    // was given, since other blocks may also depend on location; without that
                    // callback only this carousel reloads.
                    mustReloadAllHome = granted;
                }
                else if (preferences.DidDenyLocation.HasValue && preferences.DidDenyLocation.Value)
                {
                    // The flag is committed before the settings page opens; granted is set to
                    // false so nothing reloads now.
                    Store.Commit("SetComesFromSystemSettings", true);
                    granted = false;
                    SystemAppLevelSettings.Open();
                }
            }

            // Reached with granted still true when no preferences exist or DidDenyLocation is
            // false, so both of those cases reload only this carousel.
            if (granted)
            {
                if (mustReloadAllHome && ActOnReloadAllCarousel != null)
                    await ActOnReloadAllCarousel();
                else
                    await TryLoadAndPresent();
            }
        }

        public void ApplyLocalization(ICatalog catalog)
        { }
    }
}
