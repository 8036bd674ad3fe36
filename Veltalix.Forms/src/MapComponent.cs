/*
 * Runs a map tab that finds retailers near the user, near the map centre, near a chosen address or
 * around a chosen retailer, and shows them as pins, a list and an autocomplete panel. Configure
 * and Initialize load the starting bounds from the app configuration and connect every page event
 * to a Handle method. Typed text goes through one of two debouncers to place or retailer
 * autocomplete, and the results are pushed to MapPage as AutocompleteUpdate values. Every search
 * builds a RetailerSearchConfiguration through GetSearchConfiguration and runs through
 * LoadNearbyRetailers, which records LastSearchConfiguration and replaces Retailers. Camera moves
 * started by code are logged in CameraUpdateInfos so that HandleCameraIdled can tell them apart
 * from user pans.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms.GoogleMaps;

using Veltalix.Provider.Core;
using Veltalix.Model.Core;
using Veltalix.Forms.Provider.Core;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.ViewModel;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Xform;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Xamarin.Forms;

namespace Veltalix.Forms
{
    /// <summary>
    /// Base for a map tab over a tab state and a filter type; subclasses supply the page, the
    /// categories, the default and current filters, the address pin and the filter reset.
    /// </summary>
    public abstract class MapComponent<TState, TSearchFilter>: TabComponent<TState>
    where TSearchFilter: RetailerSearchFilters, new()
    {
        protected ConfigurationProvider ConfigurationProvider { get; }

        protected Service.Core.EntityTranslator EntityTranslator { get; }
        protected PlacesProvider PlacesProvider { get; }
        protected RetailerProvider<TSearchFilter> RetailerProvider { get; }
        protected Iconography Iconography { get; }
        protected LocaleProvider LocaleProvider { get; }
        protected CustomerLocator CustomerLocator { get; }

        /// <summary>
        /// Holds the camera update most recently issued by code; Configure, Initialize and
        /// UpdateMap write it.
        /// </summary>
        protected CameraUpdate CurrentCameraUpdate { get; set; }
        /// <summary>
        /// Camera position of the last idle that code did not cause; it stays null until the first
        /// such idle, which only sets this baseline.
        /// </summary>
        protected CameraPosition LastCameraPosition { get; set; }
        /// <summary>
        /// Log of camera moves started by UpdateMap, each with its request time; HandleCameraIdled
        /// consumes matching entries and GarbageCollectCameraUpdateInfos drops entries older than
        /// two seconds.
        /// </summary>
        protected List<CameraUpdateInfo> CameraUpdateInfos { get; set; } = new List<CameraUpdateInfo>();
        /// <summary>
        /// When set, the next camera idle recentres the map here and clears it, instead of running
        /// the usual idle handling.
        /// </summary>
        protected Position? FirstDetectedUserPosition { get; set; } = null;
        protected abstract MapContainerPresenter MapPage { get; }

        protected AutocompleteSearchType AutocompleteSearchType {get;set;}

        protected abstract IEnumerable<Category> Categories { get; }

        /// <summary>
        /// The single highlighted retailer; SelectRetailer always unmarks the previous one before
        /// setting a new one.
        /// </summary>
        protected DisplayRetailer? SelectedRetailer { get; set; }

        /// <summary>
        /// Retailers currently on the map, sorted by distance after a search; null until the first
        /// search or selection.
        /// </summary>
        protected List<DisplayRetailer>? Retailers { get; set; }

        /// <summary>
        /// Last search sent by LoadNearbyRetailers; locate, place and area searches reuse its
        /// filters, and its centre is the reference point for the search-in-this-area button.
        /// </summary>
        protected RetailerSearchConfiguration<TSearchFilter>? LastSearchConfiguration { get; set; }

        /// <summary>
        /// User location read once in InitAutocomplete; both autocomplete searches are centred on
        /// it and retailer suggestions measure their distance from it.
        /// </summary>
        protected Position AutocompleteCenterPosition { get; set; }

        /// <summary>
        /// Assigned in InitAutocomplete; HandleTextChanged uses these, so they must be set before
        /// text arrives.
        /// </summary>
        protected SimpleDebouncer<Place> PlacesDebouncer { get; set; } = null!;
        protected SimpleDebouncer<Retailer> RetailerDebouncer { get; set; } = null!;

        /// <summary>
        /// Builds the filter for the retailer autocomplete from the typed query.
        /// </summary>
        protected abstract TSearchFilter GetAutocompleteRetailerFilter(string autocompleteQuery);

        // filters that should be used by default when the user enter in the given tab
        protected abstract Task<TSearchFilter> GetCurrentFilters();

        // default foilters alwost always overriden by subcomponents
        protected abstract TSearchFilter GetDefaultFilters();

        protected abstract bool GetRefresh();

        protected MapComponent(   
            ConfigurationProvider configurationProvider,
            Service.Core.EntityTranslator entityTranslator,
            PlacesProvider placesProvider,
            RetailerProvider<TSearchFilter> retailerProvider,
            Iconography iconography,
            LocaleProvider localeProvider,
            CustomerLocator customerLocator
        ) 
        { 
            ConfigurationProvider = configurationProvider;
            EntityTranslator = entityTranslator;
            PlacesProvider = placesProvider;
            RetailerProvider = retailerProvider;
            Iconography = iconography;
            LocaleProvider = localeProvider;
            CustomerLocator = customerLocator;
        }
        /// <summary>
        /// InitAutocomplete is async void, so it returns at its first await and assigns the
        /// debouncers later, on its own, while this method goes on to load the bounds.
        /// </summary>
        protected async override Task Configure(TState state)
        {
            InitAutocomplete();
            Bounds? initialBounds = await GetInitialBounds();
            // A padding of 0 fits the bounds to the map edges; the same bounds are passed to the
            // page below.
            CurrentCameraUpdate = CameraUpdateFactory.NewBounds(initialBounds, 0);
            // Camera idle is passed by position and every other event by name, so each page
            // gesture maps to exactly one handler here.
            MapPage.Configure(
                initialBounds,
                HandleCameraIdled,
                onMapTapped: HandleMapTapped,
                onPinTapped: HandlePinTapped,
                onRetailerInListTapped: HandleRetailerInListTapped,
                onLocateTapped: HandleLocateTapped,
                onSearchInThisAreaTapped: HandleSearchInThisArea,
                onFiltersTapped: HandleFilters,
                onBackTapped: HandleBackTapped,
                onDeleteTapped: HandleDeleteTapped,
                onTextChanged: HandleTextChanged,
                onSearchTypeTapped: HandleSearchTypeTapped,
                onAutocompleteTapped: HandleAutocompleteTapped,
                onPlaceTapped: HandleAutocompletePlaceTapped,
                onAutocompleteRetailerTapped: HandleAutocompleteRetailerTapped
            );
        }

        /// <summary>
        /// Resets the page to its starting state: initial bounds, idle activity, hidden
        /// search-in-this-area button, hidden autocomplete, and address search as the active type.
        /// </summary>
        protected override async Task Initialize(TState state)
        {
            Bounds? initialBounds = await GetInitialBounds();

            AutocompleteUpdate autocompleteUpdate = new AutocompleteUpdate(
                type: AutocompleteUpdateType.VisibilityUpdate,
                isVisible: false
            );

            AutocompleteSearchType = AutocompleteSearchType.AddressSearch;
            
            CurrentCameraUpdate = CameraUpdateFactory.NewBounds(initialBounds, 0);
            MapPage.Initialize(
                initialBounds: initialBounds,
                activityState: ActivityState.Idle,
                isSearchInThisAreaVisible: false,
                autocompleteUpdate: autocompleteUpdate
            );
        }

        /// <summary>
        /// Adds the retailer only when no entry with the same Id exists, creating the list if
        /// needed, and then selects it; for example, a retailer with Id 7 already in the list is
        /// selected without being added a second time.
        /// </summary>
        private void CheckAndSelectRetailer(DisplayRetailer retailer)
        {
            if (Retailers == null)
            {
                Retailers = new List<DisplayRetailer>();
            }
            if (!Retailers.Any(r => r.Id == retailer.Id))
            {
                Retailers.Add(retailer);
            }
            SelectRetailer(retailer);
        }

        /// <summary>
        /// Returns null when the app configuration is not a MapConfiguration; callers pass that
        /// null on to the camera and the page.
        /// </summary>
        protected async Task<Bounds?> GetInitialBounds()
        {
            Bounds? bounds = null;
            MapConfiguration? configuration = await ConfigurationProvider.GetAppConfiguration() as MapConfiguration;
            if (configuration != null)
            {
                // The south-west corner comes from the SW fields, and the other corner from the
                // InitialMapBoundNW fields.
                Position southWest = new Position(configuration.InitialMapBoundSWLatitude, configuration.InitialMapBoundSWLongitude);
                Position northEast = new Position(configuration.InitialMapBoundNWLatitude, configuration.InitialMapBoundNWLongitude);
                bounds = new Bounds(southWest, northEast);
            }
            return bounds;
        }

        // methods to move the map

        protected async void CenterMapInPosition(Position mapCenter)
        {
            // Every recentre uses the configured initial zoom, so selecting a retailer or an
            // address also resets the zoom level.
            MapConfiguration? configuration = await ConfigurationProvider.GetAppConfiguration() as MapConfiguration;
            UpdateMap(mapCenter, configuration!.InitialMapZoomLevel);
        }

        /// <summary>
        /// Reads the user location and recentres on it at the initial zoom.
        /// </summary>
        protected async void CenterMapInUserPosition()
        {
            Position position = (await CustomerLocator.GetUserLocation()).ToPosition();
            CenterMapInPosition(position);
        }

        /// <summary>
        /// A move is sent only when no code-issued move from the last two seconds is still
        /// unmatched; for example, a second call 500 ms after the first is dropped unless an idle
        /// has already consumed the first entry.
        /// </summary>
        protected void UpdateMap(Position mapCenter, double zoom)
        {
            GarbageCollectCameraUpdateInfos();
            if (!CameraUpdateInfos.Any())
            {
                // The entry is logged before the page moves, so the idle event caused by this move
                // can be matched in HandleCameraIdled and is not taken for a user pan.
                CameraUpdateInfo cameraUpdateInfo = new CameraUpdateInfo(mapCenter, zoom);
                CameraUpdateInfos.Add(cameraUpdateInfo);
                CameraUpdate cameraUpdate = Xamarin.Forms.GoogleMaps.CameraUpdateFactory.NewPositionZoom(mapCenter, zoom);
                CurrentCameraUpdate = cameraUpdate;
                MapPage.Update(cameraUpdate);
            }
        }

        /// <summary>
        /// Drops log entries requested more than 2000 ms before DateTime.Now; the ToList copy lets
        /// entries be removed while the filtered set is walked.
        /// </summary>
        private void GarbageCollectCameraUpdateInfos()
        {
            // the camera infos stay for 2 seconds to match with camera idle updates
            // after 2seconds, all camera infos are dropped
            foreach (CameraUpdateInfo cameraUpdateInfo in CameraUpdateInfos.Where(cui => DateTime.Now - cui.RequestTimestamp > TimeSpan.FromMilliseconds(2000)).ToList())
            {
                CameraUpdateInfos.Remove(cameraUpdateInfo);
            }
        }

        // methods to manage retailers

        protected void SelectRetailer(DisplayRetailer? retailer)
        {
            // The previous retailer is unmarked first, and the third argument tells the page
            // whether another retailer is about to replace it.
            if (SelectedRetailer != null)
            {
                bool retailerSelected = retailer != null;
                MapPage.Update(SelectedRetailer, false, retailerSelected);
                SelectedRetailer = null;
            }
            // A non-null retailer is stored, the map recentres on its coordinates, and it is
            // marked as selected; passing null only clears the selection.
            if (retailer != null)
            {
                SelectedRetailer = retailer;
                CenterMapInPosition(new Position(retailer.Latitude, retailer.Longitude));
                MapPage.Update(retailer, true, false);
            }
        }

        /// <summary>
        /// Shows the search-in-this-area button when the camera target lies farther than
        /// SearchInThisAreaTriggerKm from the last search centre; with a 2 km trigger, 3.1 km shows
        /// it and 1.5 km hides it. Nothing changes without a previous search centre or a
        /// MapConfiguration.
        /// </summary>
        protected async void ChanceToShowSearchInThisArea(CameraPosition cameraPosition)
        {
            if (LastSearchConfiguration != null && LastSearchConfiguration.Value.CenterLatitude != null && LastSearchConfiguration.Value.CenterLongitude != null)
            {
                Location centerPoint = new Location((double)LastSearchConfiguration.Value.CenterLatitude, (double)LastSearchConfiguration.Value.CenterLongitude);
                double distanceFromLastSearchCenter = centerPoint.CalculateDistance(cameraPosition.Target.ToLocation(), DistanceUnits.Kilometers);
                MapConfiguration? configuration = await ConfigurationProvider.GetAppConfiguration() as MapConfiguration;
                if (configuration != null)
                {
                    if (configuration.SearchInThisAreaTriggerKm < distanceFromLastSearchCenter)
                    {
                        this.MapPage.Update(true);
                    }
                    else
                    {
                        this.MapPage.Update(false);
                    }
                }
            }
        }

        #region autocomplete

        /// <summary>
        /// Sets up autocomplete: it fixes the autocomplete centre at the current user location and
        /// creates one debouncer for places and one for retailers.
        /// </summary>
        protected async void InitAutocomplete()
        {
            Configuration configuration = await ConfigurationProvider.GetAppConfiguration();
            MapConfiguration? mapConfiguration = configuration as MapConfiguration;
            AutocompleteCenterPosition = (await CustomerLocator.GetUserLocation()).ToPosition();
            // Falls back to 400 ms when the configuration is not a MapConfiguration.
            int autocompleteDebounceInterval = mapConfiguration != null ? mapConfiguration.AutocompleteDebounceIntervalMs : 400;
            // Both debouncers share this token and use the same interval and minLength of 3.
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            PlacesDebouncer = new SimpleDebouncer<Place>(
                autoCompleteCancellationToken: cancellationTokenSource.Token,
                autoCompleteFunction: GetAutocompletePlaces,
                showAutocompleteUpdatesFunction: SetAutocompletePlaces,
                debounceInterval: TimeSpan.FromMilliseconds(autocompleteDebounceInterval),
                minLength: 3
            );
            RetailerDebouncer = new SimpleDebouncer<Retailer>(
                autoCompleteCancellationToken: cancellationTokenSource.Token,
                autoCompleteFunction: GetAutocompleteRetailers,
                showAutocompleteUpdatesFunction: SetAutocompleteRetailers,
                debounceInterval: TimeSpan.FromMilliseconds(autocompleteDebounceInterval),
                minLength: 3
            );
        }

        /// <summary>
        /// Requests places for the query near the autocomplete centre, with a 5 second timeout.
        /// </summary>
        private async Task<IEnumerable<Place>> GetAutocompletePlaces(string query)
        {
            return await this.PlacesProvider.GetPlaces(
                searchQuery: query,
                centerLatitude: this.AutocompleteCenterPosition.Latitude,
                centerLongitude: this.AutocompleteCenterPosition.Longitude,
                requestTimeout: TimeSpan.FromMilliseconds(5000)
            );
        }

        /// <summary>
        /// Shows at most five places, always tagged as address search; it is also called with an
        /// empty list to clear the results panel.
        /// </summary>
        protected Task SetAutocompletePlaces(IEnumerable<Place> places)
        {
            IEnumerable<DisplayPlace> displayPlaces = places.Take(5).ToDisplayPlaces();
            AutocompleteResult autocompleteResult = new AutocompleteResult(displayPlaces);
            AutocompleteUpdate autocompleteUpdate = new AutocompleteUpdate(
                type: AutocompleteUpdateType.ResultUpdate,
                autocompleteSearchType: AutocompleteSearchType.AddressSearch,
                autocompleteResult: autocompleteResult
            );
            MapPage.Update(autocompleteUpdate);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Searches retailers with the autocomplete centre as both the search centre and the
        /// distance point, then replaces the radius with 1500 and the limit with 5.
        /// </summary>
        protected async Task<IEnumerable<Retailer>> GetAutocompleteRetailers(string query)
        {
            IEnumerable<Retailer> retailers = new List<Retailer>();
            double latitude = this.AutocompleteCenterPosition.Latitude;
            double longitude = this.AutocompleteCenterPosition.Longitude;
            Position position = new Position(latitude, longitude);
            RetailerSearchConfiguration<TSearchFilter>? configuration = await GetSearchConfiguration(
                position,
                position,
                GetAutocompleteRetailerFilter(query)
            );
            configuration = configuration!.Value
                .WithRadius(1500)
                .WithLimit(5);
            CallResult<IEnumerable<Retailer>> result = await RetailerProvider.GetRetailers(configuration!.Value);
            // Any status other than Ok yields the empty list created above, so the panel shows no
            // suggestions rather than an error.
            if (result.CallStatus == CallStatus.Ok)
            {
                retailers = result.Data;
            }
            return retailers;
        }

        /// <summary>
        /// Shows at most five retailers, with distances computed from the autocomplete centre
        /// because calculateDistance is true.
        /// </summary>
        private async Task SetAutocompleteRetailers(IEnumerable<Retailer> retailers)
        {
            String locale = await LocaleProvider.GetTwoLetterIsoLanguageName();
            IEnumerable<DisplayRetailer> displayRetailers = ToDisplayRetailers(
                retailers.Take(5), locale, true,
                new Location(AutocompleteCenterPosition.Latitude, AutocompleteCenterPosition.Longitude));
            AutocompleteResult autocompleteResult = new AutocompleteResult(displayRetailers);
            AutocompleteUpdate autocompleteUpdate = new AutocompleteUpdate(
                type: AutocompleteUpdateType.ResultUpdate,
                autocompleteSearchType: AutocompleteSearchType.RetailerSearch,
                autocompleteResult: autocompleteResult
            );
            MapPage.Update(autocompleteUpdate);
        }

        #endregion
        #region filters

        /// <summary>
        /// Applies the current filters: a search that has already run keeps its centres and swaps
        /// only the filters; otherwise a search around the user is built. In both cases the map
        /// recentres on the user first.
        /// </summary>
        protected async Task HandleFilters()
        {
            TSearchFilter filters = await GetCurrentFilters();
            RetailerSearchConfiguration<TSearchFilter>? configuration;
            if (LastSearchConfiguration.HasValue)
            {
                configuration =  LastSearchConfiguration.Value.WithFilters(filters);
            }
            else
            {
                configuration = await GetUserBasedSearchConfiguration(filters);
            }
            Position position = (await CustomerLocator.GetUserLocation()).ToPosition();
            CenterMapInPosition(position);
            await LoadNearbyRetailers(configuration!.Value);
        }

        #region search configurations

        /// <summary>
        /// Returns null when there is no MapConfiguration. The radius and the limit come from the
        /// configuration and the offset is fixed at 1; centerPosition is where the search runs, and
        /// distanceCenterPosition is where LoadNearbyRetailers measures DistanceKm from.
        /// </summary>
        protected async Task<RetailerSearchConfiguration<TSearchFilter>?> GetSearchConfiguration(Position centerPosition, Position distanceCenterPosition, TSearchFilter searchFilters)
        {
            RetailerSearchConfiguration<TSearchFilter>? searchConfiguration = null;
            MapConfiguration? configuration = await ConfigurationProvider.GetAppConfiguration() as MapConfiguration;
            if (configuration != null)
            {
                searchConfiguration = new RetailerSearchConfiguration<TSearchFilter>(
                    centerLatitude: centerPosition.Latitude,
                    centerLongitude: centerPosition.Longitude,
                    maxRadius: configuration.MapSearchRadiusKm,
                    limit: configuration.MaxNumberOfRetailers,
                    offset: 1,
                    retailerSearchFilters: searchFilters,
                    distanceCenterPointLatitude: distanceCenterPosition.Latitude,
                    distanceCenterPointLongitude: distanceCenterPosition.Longitude    
                );
            }
            return searchConfiguration;
        }

        /// <summary>
        /// Searches around the user and measures distances from the user.
        /// </summary>
        protected async Task<RetailerSearchConfiguration<TSearchFilter>?> GetUserBasedSearchConfiguration(TSearchFilter searchFilters)
        {
            Position centerPosition = (await CustomerLocator.GetUserLocation()).ToPosition();
            return await GetSearchConfiguration(centerPosition, centerPosition, searchFilters);
        }

        /// <summary>
        /// Searches around the current camera target but still measures distances from the user.
        /// </summary>
        protected async Task<RetailerSearchConfiguration<TSearchFilter>?> GetMapBasedSearchConfiguration(TSearchFilter searchFilters)
        {
            Position distanceCenterPosition = (await CustomerLocator.GetUserLocation()).ToPosition();
            Position centerPosition = MapPage.CameraPosition.Target;
            return await GetSearchConfiguration(centerPosition, distanceCenterPosition, searchFilters);
        }

        /// <summary>
        /// Searches around the given retailer and measures distances from the user.
        /// </summary>
        protected async Task<RetailerSearchConfiguration<TSearchFilter>?> GetRetailerBasedSearchConfiguration(DisplayRetailer retailer, TSearchFilter searchFilters)
        {
            Position retailerPosition = new Position(retailer.Latitude, retailer.Longitude);
            Position userPosition = (await CustomerLocator.GetUserLocation()).ToPosition();
            return await GetSearchConfiguration(retailerPosition, userPosition, searchFilters);
        }

        /// <summary>
        /// Searches around an arbitrary position, such as a picked address, and measures distances
        /// from the user location.
        /// </summary>
        protected async Task<RetailerSearchConfiguration<TSearchFilter>?> GetPositionBasedSearchConfiguration(Position position, TSearchFilter searchFilters)
        {
            Position userPosition = (await CustomerLocator.GetUserLocation()).ToPosition();
            return await GetSearchConfiguration(position, userPosition, searchFilters);
        }

        #endregion search configurations

        /// <summary>
        /// Virtual hook that turns retailers into display items using this tab's categories,
        /// translator and icons.
        /// </summary>
        protected virtual IEnumerable<DisplayRetailer> ToDisplayRetailers(IEnumerable<Retailer> retailers, String locale, Boolean calculateDistance = false, Location? centerPoint = null)
        {
            return retailers.ToDisplayRetailers(Categories, EntityTranslator, Iconography, locale, calculateDistance, centerPoint);
        }

        /// <summary>
        /// Runs a search and publishes it: it clears or keeps the pins, shows the searching state,
        /// stores the configuration, fetches the retailers, fills and sorts Retailers, and reports
        /// idle or error.
        /// </summary>
        protected async Task LoadNearbyRetailers(RetailerSearchConfiguration<TSearchFilter> searchConfiguration, Boolean preserveSelectedRetailer = false, AutocompleteSearchType? searchType = null)
        {
            // An explicit search type overrides the active autocomplete type for every page update
            // in this call.
            AutocompleteSearchType? initialLoadSearchType = searchType != null ? searchType : this.AutocompleteSearchType;
            
            MapConfiguration? configuration = await ConfigurationProvider.GetAppConfiguration() as MapConfiguration;

            if (configuration != null)
            {
                // With preserveSelectedRetailer, only the selected retailer's pin stays during the
                // search; otherwise all pins and the selection are cleared.
                if (preserveSelectedRetailer && SelectedRetailer != null)
                {
                    MapPage.Update(new List<GeolocalizableEntity>{ SelectedRetailer }, initialLoadSearchType);
                }
                else
                {
                    MapPage.Update((IEnumerable<GeolocalizableEntity>?) null, initialLoadSearchType);
                    SelectRetailer(null);
                }

                MapPage.Update(ActivityState.Searching, initialLoadSearchType);
                // Stored before the request, so a failed search still becomes the last search
                // whose filters and centre are reused.
                LastSearchConfiguration = searchConfiguration;
                CallResult<IEnumerable<Retailer>> callResult = await RetailerProvider.GetRetailers(searchConfiguration);
                if (callResult.CallStatus == CallStatus.Ok)
                {
                    String locale = await LocaleProvider.GetTwoLetterIsoLanguageName();
                    IEnumerable<Retailer> retailers = callResult.Data!;
                    IEnumerable<DisplayRetailer> displayRetailers = ToDisplayRetailers(retailers, locale);
                    // With a distance point set, each DistanceKm is measured from it; for example,
                    // a retailer 1.2 km from the user gets 1.2 even when the search was centred on
                    // the camera.
                    if (searchConfiguration.DistanceCenterPointLatitude != null && searchConfiguration.DistanceCenterPointLongitude != null)
                    {
                        Retailers = new List<DisplayRetailer>();
                        Location centerPoint = new Location((double) searchConfiguration.DistanceCenterPointLatitude, (double) searchConfiguration.DistanceCenterPointLongitude);
                        foreach (DisplayRetailer displayRetailer in displayRetailers)
                        {
                            displayRetailer.DistanceKm = displayRetailer.CalculateDistance(centerPoint);
                            Retailers.Add(displayRetailer);
                        }
                    }
                    else
                    {
                        // Without a distance point, the DistanceKm values come from
                        // ToDisplayRetailers, called here with calculateDistance false.
                        Retailers = displayRetailers.ToList();
                    }
                        
                    // Sorts nearest first; Retailers has been replaced at this point, so entries
                    // added earlier are gone unless the results contain them again.
                    Retailers.Sort((r1, r2) => r1.DistanceKm.CompareTo(r2.DistanceKm));
                    MapPage.Update(Retailers, initialLoadSearchType);
                    MapPage.Update(ActivityState.Idle, initialLoadSearchType);
                }
                else
                {
                    // On failure the page shows the error state with no pins, and Retailers keeps
                    // its previous contents.
                    MapPage.Update(ActivityState.Error, initialLoadSearchType);
                    MapPage.Update((IEnumerable<GeolocalizableEntity>?) null, initialLoadSearchType);
                }
            }
        }

        /// <summary>
        /// Clears the selection and searches around the camera target, using the last search's
        /// filters or the defaults when no search has run yet.
        /// </summary>
        protected virtual async Task HandleSearchInThisArea()
        {
            CameraPosition currentCameraPosition = MapPage.CameraPosition;

            SelectRetailer(null);
            TSearchFilter filters;
            if (LastSearchConfiguration != null)
            {
                filters = LastSearchConfiguration.Value.RetailerSearchFilters;
            }
            else
            {
                filters = GetDefaultFilters();
            }
            RetailerSearchConfiguration<TSearchFilter>? searchConfiguration = await GetMapBasedSearchConfiguration(filters);
            if (searchConfiguration != null)
            {
                await LoadNearbyRetailers(searchConfiguration.Value);
            }
        }

        #endregion retailers

        #region callbacks

        /// <summary>
        /// Tapping empty map space only clears the selection.
        /// </summary>
        protected void HandleMapTapped(Position entity)
        {
            SelectRetailer(null);
        }

        /// <summary>
        /// A list tap behaves exactly like tapping that retailer's pin.
        /// </summary>
        protected void HandleRetailerInListTapped(GeolocalizableEntity entity)
        {
            HandlePinTapped(entity);
        }

        /// <summary>
        /// Handles three cases: a pending first user position recentres the map once; an idle
        /// matching a logged code move consumes that entry; any other idle at a new position is
        /// treated as a user pan.
        /// </summary>
        protected void HandleCameraIdled()
        {
            CameraPosition cameraPosition = MapPage.CameraPosition;
            if (FirstDetectedUserPosition.HasValue)
            {
                CenterMapInPosition(FirstDetectedUserPosition.Value);
                FirstDetectedUserPosition = null;
            }
            else
            {
                // The earliest matching entry is taken; the cast to a nullable type makes
                // FirstOrDefault return null when nothing matches, instead of a default value.
                CameraUpdateInfo? cameraUpdateInfo = CameraUpdateInfos.Where(cui => cui.IsSameAs(cameraPosition)).OrderBy(cui => cui.RequestTimestamp).ToList().Cast<CameraUpdateInfo?>().FirstOrDefault();
                if (cameraUpdateInfo != null)
                {
                    CameraUpdateInfos.Remove((CameraUpdateInfo) cameraUpdateInfo);
                }
                else
                {
                    // The first user idle only records the baseline position; later idles at a
                    // different position may show the search-in-this-area button.
                    if (LastCameraPosition == null || !LastCameraPosition.IsSameAs(cameraPosition))
                    {
                        if (LastCameraPosition != null)
                        {
                            ChanceToShowSearchInThisArea(cameraPosition);
                        }
                        LastCameraPosition = cameraPosition;
                    }
                }
            }
        }

        /// <summary>
        /// Only display retailers are selectable; other entity types are ignored.
        /// </summary>
        protected void HandlePinTapped(GeolocalizableEntity entity)
        {
            DisplayRetailer? retailer = entity as DisplayRetailer;

            if (retailer != null)
            {
                SelectRetailer(retailer);
            }
        }

        /// <summary>
        /// Clears the selection and the location stored through SetUserLocation before reading the
        /// user location again, then searches around the user and recentres after the results have
        /// loaded.
        /// </summary>
        protected async void HandleLocateTapped()
        {
            SelectRetailer(null);
            CustomerLocator.SetUserLocation(null);
            Position position = (await CustomerLocator.GetUserLocation()).ToPosition();
            // If no filter was selected in any previous research, restore default filters
            TSearchFilter filters = LastSearchConfiguration != null
                ? LastSearchConfiguration.Value.RetailerSearchFilters
                : GetDefaultFilters();
            RetailerSearchConfiguration<TSearchFilter>? searchConfiguration = await GetUserBasedSearchConfiguration(filters);
            if (searchConfiguration != null)
            {
                await LoadNearbyRetailers(searchConfiguration.Value);
                CenterMapInPosition(position);
            }
        }

        /// <summary>
        /// Sends the text to the debouncer that matches the active search type.
        /// </summary>
        protected void HandleTextChanged(string text)
        {
            switch (AutocompleteSearchType)
            {
                case AutocompleteSearchType.AddressSearch:
                    PlacesDebouncer.Debounce(text);
                    break;

                case AutocompleteSearchType.RetailerSearch:
                    RetailerDebouncer.Debounce(text);
                    break;
            }
        }

        /// <summary>
        /// Sends a text update with no text and clears the shown results.
        /// </summary>
        protected void HandleDeleteTapped()
        {
            AutocompleteUpdate autocompleteUpdate = new AutocompleteUpdate(
                type: AutocompleteUpdateType.TextUpdate
            );
            MapPage.Update(autocompleteUpdate);
            SetAutocompletePlaces(new List<Place>());
            
        }

        /// <summary>
        /// Hides the autocomplete panel and leaves the search type and the results unchanged.
        /// </summary>
        protected void HandleBackTapped()
        {
            AutocompleteUpdate autocompleteUpdate = new AutocompleteUpdate(
                type: AutocompleteUpdateType.VisibilityUpdate,
                isVisible: false
            );
            MapPage.Update(autocompleteUpdate);
        }

        /// <summary>
        /// The selector "Address" chooses address search and any other string chooses retailer
        /// search; the page is updated and the results cleared only when the type actually changes.
        /// </summary>
        protected virtual void HandleSearchTypeTapped(string selector)
        {
            AutocompleteSearchType? newAutocompleteSearchType = null;
            if (selector == "Address")
            {
                if (AutocompleteSearchType != AutocompleteSearchType.AddressSearch)
                {
                    newAutocompleteSearchType = AutocompleteSearchType.AddressSearch;
                }
            }
            else
            {
                if (AutocompleteSearchType != AutocompleteSearchType.RetailerSearch)
                {
                    newAutocompleteSearchType = AutocompleteSearchType.RetailerSearch;
                }
            }
            if (newAutocompleteSearchType != null)
            {
                AutocompleteSearchType = (AutocompleteSearchType)newAutocompleteSearchType;
                AutocompleteUpdate autocompleteUpdate = new AutocompleteUpdate(
                    type: AutocompleteUpdateType.TypeUpdate | AutocompleteUpdateType.TextUpdate,
                    autocompleteSearchType: newAutocompleteSearchType
                );
                MapPage.Update(autocompleteUpdate);
                SetAutocompletePlaces(new List<Place>());
            }
        }

        /// <summary>
        /// Opens the panel with an empty result list and the current search type, clearing any map
        /// selection first.
        /// </summary>
        protected void HandleAutocompleteTapped()
        {
            AutocompleteResult result = new AutocompleteResult(new object[0]);
            AutocompleteUpdate autocompleteUpdate = new AutocompleteUpdate(
                type: AutocompleteUpdateType.TypeUpdate | AutocompleteUpdateType.TextUpdate | AutocompleteUpdateType.VisibilityUpdate | AutocompleteUpdateType.ResultUpdate,
                isVisible: true,
                autocompleteSearchType: AutocompleteSearchType,
                autocompleteResult: result
            );
            SelectRetailer(null);
            MapPage.Update(autocompleteUpdate);
        }

        /// <summary>
        /// Hides the panel and fetches the place details with a 5 second timeout; a place without
        /// coordinates ends the handler here.
        /// </summary>
        protected async void HandleAutocompletePlaceTapped(string placeId)
        {
            AutocompleteUpdate autocompleteUpdate = new AutocompleteUpdate(
                type: AutocompleteUpdateType.VisibilityUpdate,
                isVisible: false
            );
            MapPage.Update(autocompleteUpdate);
            Place? detailedPlace = await this.PlacesProvider.GetDetailedPlace(placeId, TimeSpan.FromMilliseconds(5000));
            if (detailedPlace != null && detailedPlace.Value.Latitude != null && detailedPlace.Value.Longitude != null)
            {
                {
                    Position position = new Position((double) detailedPlace.Value.Latitude, (double) detailedPlace.Value.Longitude);
                    // The picked address is stored as the user location, so later user-based
                    // searches and distances use it until locate clears it.
                    CustomerLocator.SetUserLocation(position.ToLocation());
                    CenterMapInPosition(position);
                    DisplayAddressPin(detailedPlace.Value);

                    // If searching the retailers neary an address 
                    TSearchFilter filters = LastSearchConfiguration != null
                        ? LastSearchConfiguration.Value.RetailerSearchFilters
                        : GetDefaultFilters();
                    // Searches around the address with the last filters, or with the defaults when
                    // no search has run yet.
                    RetailerSearchConfiguration<TSearchFilter>? searchConfiguration = await GetPositionBasedSearchConfiguration(position, filters);
                    if (searchConfiguration != null)
                    {
                        await LoadNearbyRetailers(searchConfiguration.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Subclasses draw the pin for a picked address.
        /// </summary>
        protected abstract void DisplayAddressPin(Place place);

        /// <summary>
        /// Shows the retailer alone and selected, resets the filters to their defaults, and then
        /// searches around it while keeping its pin and selection during the load.
        /// </summary>
        protected async void PresentRetailerAndSearchNearby(GeolocalizableEntity entity, AutocompleteSearchType searchType = AutocompleteSearchType.AddressSearch)
        {
            DisplayRetailer? retailer = entity as DisplayRetailer;
            if (retailer != null)
            {
                CheckAndSelectRetailer(retailer);

                AutocompleteUpdate autocompleteUpdate = new AutocompleteUpdate(
                    type: AutocompleteUpdateType.VisibilityUpdate,
                    isVisible: false,
                    autocompleteSearchType: searchType
                );
                MapPage.Update(autocompleteUpdate);
                Retailers = new List<DisplayRetailer> { retailer };
                MapPage.Update(Retailers, searchType);
                TSearchFilter filters = GetDefaultFilters();
                ResetFilters();
                RetailerSearchConfiguration<TSearchFilter>? searchConfiguration = await GetRetailerBasedSearchConfiguration(retailer, filters);
                if (searchConfiguration != null)
                {
                    await LoadNearbyRetailers(searchConfiguration.Value, true);
                    // LoadNearbyRetailers replaces Retailers, so the retailer is added back if the
                    // results lack it and is selected again.
                    CheckAndSelectRetailer(retailer);
                }
            }
        }

        /// <summary>
        /// Works like PresentRetailerAndSearchNearby, but every page update is forced to address
        /// search and the selection is not preserved during the load.
        /// </summary>
        protected async void HandleAutocompleteRetailerTapped(GeolocalizableEntity entity)
        {
            DisplayRetailer? retailer = entity as DisplayRetailer;
            if (retailer != null)
            {
                AutocompleteSearchType forceSearchType = AutocompleteSearchType.AddressSearch;

                AutocompleteUpdate autocompleteUpdate = new AutocompleteUpdate(
                    type: AutocompleteUpdateType.VisibilityUpdate,
                    isVisible: false
                );
                MapPage.Update(autocompleteUpdate);
                Retailers = new List<DisplayRetailer> { retailer };
                MapPage.Update(Retailers, forceSearchType);
                // Selecting the retailer below also recentres on the same position.
                CenterMapInPosition(new Position(retailer.Latitude, retailer.Longitude));
                SelectRetailer(retailer);

                TSearchFilter filters = GetDefaultFilters();
                ResetFilters();
                RetailerSearchConfiguration<TSearchFilter>? searchConfiguration = await GetRetailerBasedSearchConfiguration(retailer, filters);
                if (searchConfiguration != null)
                {
                    // With preserveSelectedRetailer false, this call clears the selection, so the
                    // retailer is selected again after the search.
                    await LoadNearbyRetailers(searchConfiguration.Value, false, forceSearchType);
                    // When the results omit the tapped retailer, it is appended and the list is
                    // sent again; for example, results with Ids 3 and 5 plus a tap on Id 9 give
                    // three pins.
                    if (!Retailers.Any(r => r.Id == retailer.Id))
                    {
                        Retailers.Add(retailer);
                        MapPage.Update(Retailers, forceSearchType);
                    }
                    SelectRetailer(retailer);
                }
            }
        }

        /// <summary>
        /// Subclasses return their filter state to the defaults; both retailer handlers call this
        /// just after reading GetDefaultFilters.
        /// </summary>
        protected abstract void ResetFilters();

        #endregion
    }
}
