/*
 * Drives a searchable, paged list of online retailers shown through OnlineServicesPresenter.
 * Configure wires the presenter's callbacks to the handlers here, and Initialize gives it the
 * category filters (led by an "all" entry), the stored or default filter configuration, and the
 * account name. PresentInternal loads the first page until one load succeeds. Every load goes
 * through Load, which reads the filter configuration back from the store, builds a search
 * configuration from the app's MapConfiguration, and queries RetailerProvider using LoadPage as
 * offset. LoadPage is shared state: searches and retries reset it to 1, and load-more increments
 * it and rolls it back on failure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.ViewModel;
using Veltalix.Forms.Xform;
using Veltalix.Provider.Core;
using NGettext;
using TalvoTia.Model;
using TalvoTia.Store;
using TalvoTia.Ux;
using TalvoTia.ViewModel;
using TalvoTia.Xform;
using VueSharp;
using Xamarin.Essentials;

namespace TalvoTia.Vue.StoreSubcomponents
{
    public partial class OnlineServicesSubcomponent : AbstractSubcomponent, Taggable
    {
        EntityTranslator EntityTranslator { get; }
        TalvoTiaStore Store { get; }
        CatalogProvider CatalogProvider { get; }
        ConfigurationProvider ConfigurationProvider { get; }
        Router Router { get; }
        RetailerProvider<TalvoTiaRetailerSearchFilters> RetailerProvider { get; }
        Iconography Iconography { get; }
        LocaleProvider LocaleProvider { get; }
        Tagger Tagger { get; }
        /// <summary>
        /// Set only after a successful first load in PresentInternal, so a failed first load is
        /// attempted again the next time the subcomponent is presented.
        /// </summary>
        bool WasInitialized { get; set; }
        /// <summary>
        /// Read at call time by HandleCloseContext, so ConfigureExternal may be called before or
        /// after Configure; while it is unset, closing does nothing.
        /// </summary>
        Action ActOnCloseContext { get; set; }
        /// <summary>
        /// Sends entry text to GetOnlineServices and hands that method's non-null results to
        /// SetOnlineServices.
        /// </summary>
        SimpleDebouncer<DisplayOnlineService> OnlineServicesDebouncer { get; set; }
        bool MustTaggingFilters { get; set; }

        /// <summary>
        /// CreatePresenter returns an OnlineServicesPresenter, and this cast relies on that; the
        /// as-cast would give null for any other presenter type, and every handler here
        /// dereferences it.
        /// </summary>
        OnlineServicesPresenter OnlineServicesPresenter => Presenter as OnlineServicesPresenter;
        /// <summary>
        /// Read from the store on every access rather than cached, so category filters and display
        /// conversions use the categories current at that moment.
        /// </summary>
        protected IEnumerable<Category> Categories => Store.State.TcContextState.Categories;
        /// <summary>
        /// Page number starting at 1, passed as the offset argument of the search configuration,
        /// not as an item count.
        /// </summary>
        int LoadPage { get; set; }
        TalvoTiaRouter TalvoTiaRouter => Router as TalvoTiaRouter;

        public OnlineServicesSubcomponent(
            Router router,
            EntityTranslator entityTranslator,
            TalvoTiaStore store,
            CatalogProvider catalogProvider,
            ConfigurationProvider configurationProvider,
            RetailerProvider<TalvoTiaRetailerSearchFilters> retailerProvider,
            Iconography iconography,
            LocaleProvider localeProvider,
            Tagger tagger)
        {
            ConfigurationProvider = configurationProvider;
            EntityTranslator = entityTranslator;
            Store = store;
            CatalogProvider = catalogProvider;
            Router = router;
            RetailerProvider = retailerProvider;
            Iconography = iconography;
            LocaleProvider = localeProvider;
            Tagger = tagger;
        }

        /// <summary>
        /// Each nested definition only supplies a tagging variable name; TagLoadResponse pairs the
        /// list type, list name and list id definitions with values.
        /// </summary>
        public class OnlineServicesTaggingFilterTypeDefinition : TaggingVariableDefinition
        {
            public string VariableName => "TaggingPageFilterType";
        }

        public class OnlineServicesTaggingFiltersValueDefinition : TaggingVariableDefinition
        {
            public string VariableName => "TaggingPageFiltersValue";
        }

        public class OnlineServicesTaggingListTypeDefinition : TaggingVariableDefinition
        {
            public string VariableName => "TaggingMerchantListType";
        }

        public class OnlineServicesTaggingListNameDefinition : TaggingVariableDefinition
        {
            public string VariableName => "TaggingMerchantListName";
        }

        public class OnlineServicesTaggingListIdDefinition : TaggingVariableDefinition
        {
            public string VariableName => "TaggingMerchantListId";
        }

        public void ConfigureExternal(Action actOnCloseContext)
        {
            ActOnCloseContext = actOnCloseContext;
        }

        protected override void Configure()
        {
            InitDebouncer();

            // Each presenter callback routes a user action back to a handler here: close, text
            // change, tap, load-more and retry.
            OnlineServicesPresenter.Configure(
                actOnCloseContext: HandleCloseContext,
                actOnEntryTextChanged: HandleEntryTextChanged,
                actOnOnlineServiceTapped: HandleOnlineServiceTapped,
                actOnLoadMoreServices: HandleLoadMoreServices,
                actOnRetry: HandleRetry);
        }

        protected override Presenter CreatePresenter() => new OnlineServicesPresenter();

        protected override async Task Initialize()
        {
            IEnumerable<DisplayCategory> displayCategories = await GetCategoryFiltersWithWildcard();
            // When the store holds no configuration yet, this also commits a default with an empty
            // name, so later loads find it there.
            OnlineServiceFilterConfiguration filterConfiguration = await GetLatestFilterConfigurationOrDefault();
            // No current account gives an empty account name rather than null.
            string accountName = Store.TcContextModule.State.CurrentAccount.HasValue
                ? Store.TcContextModule.State.CurrentAccount.Value.Name
                : string.Empty;

            OnlineServicesPresenter.Initialize(displayCategories, filterConfiguration, accountName);
        }

        protected override async Task PresentInternal()
        {
            // Fetched before loading so the error tag below has its localized label available.
            ICatalog catalog = await CatalogProvider.GetLocalCatalog();
            OnlineServicesPresenter.Update(Segment.Right);

            if (!WasInitialized)
            {
                // The first load always starts from page 1.
                LoadPage = 1;
                CallResult<IEnumerable<DisplayOnlineService>> response = await Load();
                TagLoadResponse(response);

                if (response.CallStatus == CallStatus.Ok)
                {
                    // The list is pushed before the Ok state, and both are queued to the main
                    // thread because this code runs after awaits.
                    MainThread.BeginInvokeOnMainThread(() => OnlineServicesPresenter.Update(response.Data));
                    WasInitialized = true;
                    MainThread.BeginInvokeOnMainThread(() => OnlineServicesPresenter.Update(ControlState.Ok));
                }
                else
                {
                    // WasInitialized stays false here, so the next presentation loads again.
                    MainThread.BeginInvokeOnMainThread(() => OnlineServicesPresenter.Update(ControlState.Error));

                    TaggingEventDefinition tagError = new TaggingEventDefinition(
                        new[] { "error" },
                        "update",
                        "lista locali online",
                        catalog.GetString("errore update lista locali online"));
                    Tagger.TagEvent(tagError, ParentComponent, this, null);
                }
            }

            // Search is enabled on every presentation, whether the load succeeded, failed or was
            // skipped.
            MainThread.BeginInvokeOnMainThread(() => OnlineServicesPresenter.Update(enableSearch: true));
        }

        /// <summary>
        /// Async void: Configure does not wait for it, so OnlineServicesDebouncer stays null until
        /// the configuration has been read. Text typed before then is not searched.
        /// </summary>
        async void InitDebouncer()
        {
            MapConfiguration mapConfiguration = (await ConfigurationProvider.GetAppConfiguration()) as MapConfiguration;
            // Falls back to 400 ms only when the app configuration is not a MapConfiguration;
            // otherwise the configured interval is used, e.g. 250 gives a 250 ms debounce.
            int debounceIntervalMs = mapConfiguration?.AutocompleteDebounceIntervalMs ?? 400;
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            OnlineServicesDebouncer = new SimpleDebouncer<DisplayOnlineService>(
                cancellationTokenSource.Token,
                GetOnlineServices,
                SetOnlineServices,
                TimeSpan.FromMilliseconds(debounceIntervalMs),
                3);
        }

        /// <summary>
        /// Converts the store's categories for the current two-letter locale and inserts the
        /// wildcard category at index 0, with its name replaced by the catalog string; three store
        /// categories give four entries, wildcard first.
        /// </summary>
        async Task<IEnumerable<DisplayCategory>> GetCategoryFiltersWithWildcard()
        {
            ICatalog catalog = await CatalogProvider.GetLocalCatalog();
            string locale = await LocaleProvider.GetTwoLetterIsoLanguageName();

            List<DisplayCategory> displayCategories = Categories
                .ToDisplayCategories(EntityTranslator, Iconography, locale)
                .ToList();
            DisplayCategory wildcardDisplayCategory = Category.WildcardCategory.ToDisplayCategory(EntityTranslator, Iconography, locale);
            wildcardDisplayCategory.LocalizedName = catalog.GetString("Tutti");
            displayCategories.Insert(0, wildcardDisplayCategory);

            return displayCategories;
        }

        /// <summary>
        /// Returns the stored configuration only when it is an OnlineServiceFilterConfiguration;
        /// otherwise it creates one with an empty name and commits it, so a second call returns
        /// that same instance from the store.
        /// </summary>
        async Task<OnlineServiceFilterConfiguration> GetLatestFilterConfigurationOrDefault()
        {
            if (Store.State.TcContextState.LatestOnlineServiceFilterConfiguration is OnlineServiceFilterConfiguration configuration)
            {
                return configuration;
            }
            string locale = await LocaleProvider.GetTwoLetterIsoLanguageName();
            OnlineServiceFilterConfiguration defaultFilters = new OnlineServiceFilterConfiguration(string.Empty);

            Store.Commit("SetOnlineServiceFilterConfiguration", defaultFilters);

            return defaultFilters;
        }


        /// <summary>
        /// Scrolling is disabled first so no load-more fires while this request is in flight;
        /// UpdateInfiniteScrollingState sets it again once a request completes. Status starts as
        /// Error with an empty list, so a missing MapConfiguration yields Error with an empty,
        /// non-null list.
        /// </summary>
        async Task<CallResult<IEnumerable<DisplayOnlineService>>> Load()
        {
            OnlineServicesPresenter.SetInfiniteScrollingState(InfiniteScrollingState.Disabled);

            IEnumerable<DisplayOnlineService> services = new List<DisplayOnlineService>();
            CallStatus callStatus = CallStatus.Error;

            OnlineServiceFilterConfiguration filterConfiguration = await GetLatestFilterConfigurationOrDefault();
            // The name of the stored filter configuration becomes the search text, which is why
            // callers commit the presenter's configuration before calling Load.
            TalvoTiaRetailerSearchFilters searchFilters = TalvoTiaRetailerSearchFilters.GetEmerchantAutocompleteFilters(Store, null, filterConfiguration.Name);

            // Se non ci sono categorie non mi serve più di tanto che 
            // siano in searchFilters in quanto si tratta di ricerca nominativa 
            // e le categorie non comportano differenze nella visulizzazione

            RetailerSearchConfiguration<TalvoTiaRetailerSearchFilters>? searchConfiguration = await GetSearchConfiguration(searchFilters);

            if (searchConfiguration != null)
            {
                CallResult<IEnumerable<Retailer>> result = await RetailerProvider.GetRetailers(searchConfiguration.Value);

                // Scrolling state is decided from the raw retailer result, before conversion to
                // display items.
                await UpdateInfiniteScrollingState(result);

                callStatus = result.CallStatus;
                if (result.CallStatus == CallStatus.Ok)
                {
                    string locale = await LocaleProvider.GetTwoLetterIsoLanguageName();
                    // Only a successful result is converted; on failure the empty list from above
                    // is returned with the provider's status.
                    services = result.Data.ToDisplayOnlineServices(Categories, EntityTranslator, Iconography, locale);
                }
            }

            CallResult<IEnumerable<DisplayOnlineService>> response = new CallResult<IEnumerable<DisplayOnlineService>>(callStatus, services);
            return response;
        }

        /// <summary>
        /// Returns null when the app configuration is not a MapConfiguration; otherwise the page
        /// size comes from MaxNumberOfRetailers and the offset from LoadPage, e.g. 20 and page 2
        /// give limit 20, offset 2.
        /// </summary>
        async Task<RetailerSearchConfiguration<TalvoTiaRetailerSearchFilters>?> GetSearchConfiguration(TalvoTiaRetailerSearchFilters searchFilters)
        {
            RetailerSearchConfiguration<TalvoTiaRetailerSearchFilters>? searchConfiguration = null;
            MapConfiguration mapConfiguration = (await ConfigurationProvider.GetAppConfiguration()) as MapConfiguration;
            if (mapConfiguration != null)
            {
                searchConfiguration = new RetailerSearchConfiguration<TalvoTiaRetailerSearchFilters>(
                cancellationToken: default,
                retailerSearchFilters: searchFilters,
                limit: mapConfiguration.MaxNumberOfRetailers,
                offset: LoadPage);
            }

            return searchConfiguration;
        }

        /// <summary>
        /// Fetch step of the debouncer: the search text is taken from the presenter's filter
        /// configuration, and null is returned after showing the error state when the load fails.
        /// </summary>
        async Task<IEnumerable<DisplayOnlineService>> GetOnlineServices(string p = null)
        {
            MainThread.BeginInvokeOnMainThread(() => OnlineServicesPresenter.Update(ControlState.Loading));

            OnlineServiceFilterConfiguration filterConfiguration = OnlineServicesPresenter.GetFilterConfiguration();
            // Must precede Load, which reads the filter configuration from the store rather than
            // from the presenter.
            Store.Commit("SetOnlineServiceFilterConfiguration", filterConfiguration);
            // A new search starts again from the first page.
            LoadPage = 1;

            CallResult<IEnumerable<DisplayOnlineService>> response = await Load();
            TagLoadResponse(response);

            if (response.CallStatus == CallStatus.Ok)
            {
                return response.Data;
            }

            MainThread.BeginInvokeOnMainThread(() => OnlineServicesPresenter.Update(ControlState.Error));
            return null;
        }

        /// <summary>
        /// Result step of the debouncer, also used by HandleRetry; the list update runs on the
        /// calling thread, while the Ok state is queued to the main thread.
        /// </summary>
        protected Task SetOnlineServices(IEnumerable<DisplayOnlineService> onlineServices)
        {
            OnlineServicesPresenter.Update(onlineServices);
            MainThread.BeginInvokeOnMainThread(() => OnlineServicesPresenter.Update(ControlState.Ok));

            return Task.CompletedTask;
        }

        /// <summary>
        /// Same steps as GetOnlineServices, but it applies the result itself instead of going
        /// through the debouncer.
        /// </summary>
        async Task HandleRetry()
        {
            MainThread.BeginInvokeOnMainThread(() => OnlineServicesPresenter.Update(ControlState.Loading));

            OnlineServiceFilterConfiguration filterConfiguration = OnlineServicesPresenter.GetFilterConfiguration();
            Store.Commit("SetOnlineServiceFilterConfiguration", filterConfiguration);
            // The list is loaded anew, so from the first page.
            LoadPage = 1;

            CallResult<IEnumerable<DisplayOnlineService>> response = await Load();

            TagLoadResponse(response);

            if (response.CallStatus == CallStatus.Ok)
            {
                await SetOnlineServices(response.Data);
            }
            else
            {
                MainThread.BeginInvokeOnMainThread(() => OnlineServicesPresenter.Update(ControlState.Error));
            }
        }

        void HandleCloseContext()
        {
            ActOnCloseContext?.Invoke();
        }

        void HandleEntryTextChanged(string text)
        {
            // Text typed while the debouncer is still null is dropped here.
            OnlineServicesDebouncer?.Debounce(text);
        }

        /// <summary>
        /// A null service or empty URL skips the browser; any exception from opening it is treated
        /// as unavailable, and the navigation flag is committed after every attempt, even a failed
        /// one.
        /// </summary>
        async Task HandleOnlineServiceTapped(DisplayOnlineService service)
        {
            bool canGo = service != null && !string.IsNullOrEmpty(service.WebSiteUrl);

            if (canGo)
            {
                try
                {
                    await Browser.OpenAsync(service.WebSiteUrl);
                }
                catch (Exception)
                {
                    canGo = false;
                }

                Store.Commit("SetComesFromOnlineServiceBrowserUri", new OnlineServiceNavigationFlag(true, true));
            }

            // The error snackbar covers all three cases: no service, no URL, or a browser failure.
            if (!canGo)
            {
                ICatalog catalog = await CatalogProvider.GetLocalCatalog();
                SnackbarConfiguration snackbarConfiguration = new SnackbarConfiguration(catalog.GetString("Pagina store online non disponibile."));
                Router.PresentComponent<TalvoTiaErrorSnackbarComponent, SnackbarConfiguration, bool>(snackbarConfiguration);
            }
        }

        /// <summary>
        /// Only reached from Load after a MapConfiguration was found, so the cast here yields one.
        /// A successful result that is empty or shorter than a full page marks the end of the list;
        /// with a limit of 20, 20 items give CanLoadMore and 7 give OutOfStock. A failed call gives
        /// NotLoadMore.
        /// </summary>
        async Task UpdateInfiniteScrollingState(CallResult<IEnumerable<Retailer>> callResult)
        {
            if (callResult.CallStatus == CallStatus.Ok)
            {
                MapConfiguration mapConfiguration = (await ConfigurationProvider.GetAppConfiguration()) as MapConfiguration;
                if (callResult.Data == null || (callResult.Data != null && callResult.Data.Count() == 0))
                {
                    OnlineServicesPresenter.SetInfiniteScrollingState(InfiniteScrollingState.OutOfStock);
                }
                else
                {
                    if (callResult.Data.Count() < mapConfiguration.MaxNumberOfRetailers)
                    {
                        OnlineServicesPresenter.SetInfiniteScrollingState(InfiniteScrollingState.OutOfStock);
                    }
                    else
                    {
                        OnlineServicesPresenter.SetInfiniteScrollingState(InfiniteScrollingState.CanLoadMore);
                    }
                }
            }
            else
            {
                OnlineServicesPresenter.SetInfiniteScrollingState(InfiniteScrollingState.NotLoadMore);
            }
        }

        /// <summary>
        /// Advances to the next page before loading; returns the items only on success with at
        /// least one item, and null when the page is empty or the call failed.
        /// </summary>
        async Task<IEnumerable<DisplayOnlineService>> HandleLoadMoreServices()
        {
            CallResult<IEnumerable<DisplayOnlineService>> response;
            LoadPage++;
            response = await Load();
            TagLoadResponse(response);

            if (response.CallStatus == CallStatus.Ok)
            {
                if (response.Data != null && response.Data.Count() > 0)
                {
                    return response.Data;
                }
            }
            else
            {
                // On failure the page number goes back, so the next load-more asks for the same
                // page again instead of skipping one; a retry loads the list anew from the first.
                LoadPage--;
                MainThread.BeginInvokeOnMainThread(
                    () => OnlineServicesPresenter.Update(ControlState.Error));
            }

            return null;
        }


        /// <summary>
        /// Async void, so callers continue without waiting for the tag to be sent. Only successful
        /// loads are tagged here; PresentInternal tags its own first-load error separately.
        /// </summary>
        async void TagLoadResponse(CallResult<IEnumerable<DisplayOnlineService>> loadResponse)
        {
            if (loadResponse.CallStatus == CallStatus.Ok)
            {
                ICatalog catalog = await CatalogProvider.GetLocalCatalog();
                IEnumerable<DisplayOnlineService> services = loadResponse.Data;

                List<OnlineServicesTagData> tagsList = new List<OnlineServicesTagData>();
                tagsList.Add(new OnlineServicesTagData
                {
                    Value = new List<string> { "online" },
                    Definition = new OnlineServicesTaggingListTypeDefinition()
                });
                // Names and ids are kept in list order, so each name lines up with the id at the
                // same index.
                tagsList.Add(new OnlineServicesTagData
                {
                    Value = services?.Select(r => r.Name).ToList(),
                    Definition = new OnlineServicesTaggingListNameDefinition()
                });
                tagsList.Add(new OnlineServicesTagData
                {
                    Value = services?.Select(vm => vm.Id).ToList(),
                    Definition = new OnlineServicesTaggingListIdDefinition()
                });

                // The zero-results key is the default, replaced by page_search when at least one
                // service came back; a null Data also keeps the zero-results key.
                string[] errorsKeys = new[] { "page_search_zero_results" };
                if (services != null && services.Count() > 0)
                {
                    errorsKeys = new[] { "page_search" };
                }

                TaggingEventDefinition tag = new TaggingEventDefinition(
                errorsKeys,
                "update",
                "lista locali online",
                catalog.GetString("Online services"));

                Tagger.TagEvent(tag, ParentComponent, this, tagsList);
            }
        }

        /// <summary>
        /// Returns null for every definition; the values for this subcomponent's tags are passed
        /// directly to TagEvent in TagLoadResponse instead.
        /// </summary>
        public TagData GetTagData(TaggingVariableDefinition taggingVariableDefinition) => null;
    }
}
