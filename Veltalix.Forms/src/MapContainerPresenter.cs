/*
 * Hosts a Google map behind a retailer search panel and forwards map and panel gestures to
 * callbacks supplied by the owner. Configure fits or creates the map for the given bounds, stores
 * the callbacks and subscribes to the map's camera, pin and map-click events, and Dispose removes
 * those same three handlers, so Configure must run first. Initialize refits the map and pushes the
 * first activity, search-area and autocomplete state. The Update overloads then route later state
 * into abstract hooks that subclasses implement to draw pins, panels and autocomplete, while the
 * protected handlers turn control events into calls to the stored callbacks.
 */
using VueSharp;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.ViewModel;
using Veltalix.Model.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Map = Xamarin.Forms.GoogleMaps.Map;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Xaml;
namespace Veltalix.Forms
{
    /// <summary>
    /// Immutable wrapper around one batch of autocomplete results; Update reads Results only when
    /// the update carries the ResultUpdate flag.
    /// </summary>
    public readonly struct AutocompleteResult
    {
        public IEnumerable<object> Results { get; }

        public AutocompleteResult(IEnumerable<object> results)
        {
            Results = results;
        }
    }

    /// <summary>
    /// Describes one change to the autocomplete area. Update tests UpdateType flag by flag and each
    /// set flag reads only its own field, so fields for unset flags are ignored; for example
    /// TextUpdate together with VisibilityUpdate uses AutocompleteText and MustShowAutocomplete
    /// only.
    /// </summary>
    public readonly struct AutocompleteUpdate
    {
        public AutocompleteUpdateType UpdateType { get; }
        /// <summary>
        /// Must hold a value whenever UpdateType includes ResultUpdate, because Update reads
        /// .Value, which throws InvalidOperationException on a null nullable.
        /// </summary>
        public AutocompleteResult? AutocompleteResult { get; }
        
        public AutocompleteSearchType? SearchType { get; }
        public string AutocompleteText { get; }
        /// <summary>
        /// Must hold a value whenever UpdateType includes VisibilityUpdate, since Update reads
        /// .Value.
        /// </summary>
        public bool? MustShowAutocomplete { get; }

        /// <summary>
        /// Every argument but the type defaults to null, so callers fill in only the fields their
        /// flags need; isVisible becomes MustShowAutocomplete.
        /// </summary>
        public AutocompleteUpdate(AutocompleteUpdateType type,
                                  bool? isVisible = null,
                                  AutocompleteSearchType? autocompleteSearchType = null,
                                  string autocompleteText = null,
                                  AutocompleteResult? autocompleteResult = null)
        {
            MustShowAutocomplete = isVisible;
            UpdateType = type;
            SearchType = autocompleteSearchType;
            AutocompleteText = autocompleteText;
            AutocompleteResult = autocompleteResult;
        }
    }

    /// <summary>
    /// Displays a map with a search panel.
    /// </summary>

    public abstract class MapContainerPresenter : ContentView, Presenter, IDisposable
    {
        /// <summary>
        /// Layout that EnsureMap inserts the map into; subclasses supply it, and it must exist
        /// before Configure or Initialize runs.
        /// </summary>
        public abstract AbsoluteLayout ContainerRoot { get; }
        /// <summary>
        /// Null until EnsureMap has created the map; the OwnMap setter raises a change notification
        /// for this property too.
        /// </summary>
        public CameraPosition CameraPosition => OwnMap?.CameraPosition;

        /// <summary>
        /// Created once by EnsureMap and reused by every later Configure or Initialize call.
        /// </summary>
        Map ownMap;
        /// <summary>
        /// Set only by Configure; Initialize uses its own bounds argument without storing it.
        /// </summary>
        Bounds initialBounds;
        /// <summary>
        /// Callbacks stored by Configure and invoked by the event handlers below.
        /// </summary>
        Action actOnCameraIdled;
        Action<Position> actOnMapTapped;
        Action<GeolocalizableEntity> actOnPinTapped;
        Action<GeolocalizableEntity> actOnRetailerInListTapped;
        Action actOnLocateTapped;
        Func<Task> actOnSearchInThisArea;
        Func<Task> actOnFilterTapped;
        Action actOnBackTapped;
        Action actOnDeleteTapped;
        Action<string> actOnTextChanged;
        Action<string> actOnSearchTypeTapped;
        Action actOnAutocompleteTapped;
        Action<string> actOnAutocompletePlaceTapped;
        Action<GeolocalizableEntity> actOnAutocompleteRetailerTapped;

        #region Update methods

        /// <summary>
        /// Render state pushed in by the owner; Initialize calls the activity and search-area
        /// overloads with its initial values.
        /// </summary>
        public abstract void Update(ActivityState activityState, AutocompleteSearchType? searchType);
        public abstract void Update(bool mustShowSearchInThisArea);
        public abstract void Update(TipToShow tipToShow);
        #endregion

        #region Underlying presenter methods
        /// <summary>
        /// Hooks that subclasses implement to draw selection, retailer lists, pins and
        /// autocomplete; the public Update overloads and SelectRetailer decide which ones to call.
        /// </summary>
        protected abstract void SelectRetailerPin(GeolocalizableEntity entity);
        protected abstract void DeselectRetailerPin(GeolocalizableEntity entity);

        protected abstract void PresentSelectedRetailer(GeolocalizableEntity entity);
        protected abstract void DismissSelectedRetailer(GeolocalizableEntity entity);

        protected abstract void FillRetailersPanel(IEnumerable<GeolocalizableEntity> retailers, AutocompleteSearchType? searchType);
        protected abstract void EmptyRetailersPanel(AutocompleteSearchType? searchType);
        /// <summary>
        /// Update passes null here when it receives no retailers, so implementations must accept
        /// null as a request to clear the pins.
        /// </summary>
        protected abstract void SetRetailerPins(IEnumerable<GeolocalizableEntity> retailers);

        protected abstract void SetAutocompleteText(string text);
        protected abstract void FillAutocompleteResults(IEnumerable<object> results, AutocompleteSearchType? searchType);
        protected abstract void SetAutocompleteType(AutocompleteUpdate autocompleteUpdate);
        protected abstract void ShowHideAutocomplete(bool mustShow);
        #endregion

        #region Accessors
        /// <summary>
        /// Both notifications fire because CameraPosition is computed from the map; the equality
        /// check skips notifying when the same map is assigned again.
        /// </summary>
        protected Map OwnMap
        {
            get => ownMap;
            set
            {
                if (Equals(ownMap, value)) return;

                ownMap = value;

                OnPropertyChanged(nameof(CameraPosition));
                OnPropertyChanged(nameof(OwnMap));
            }
        }

        /// <summary>
        /// This accessor and those below share one pattern: return on an equal value, store it,
        /// then raise PropertyChanged under the property's own name through the caller-member-name
        /// default.
        /// </summary>
        protected Bounds InitialBounds
        {
            get => initialBounds;
            set
            {
                if (Equals(initialBounds, value)) return;

                initialBounds = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Delegate equality compares target and method, so assigning the same delegate or the same
        /// method group on the same target again raises no notification.
        /// </summary>
        protected Action ActOnCameraIdled
        {
            get => actOnCameraIdled;
            set
            {
                if (Equals(actOnCameraIdled, value)) return;

                actOnCameraIdled = value;

                OnPropertyChanged();
            }
        }

        protected Action<Position> ActOnMapTapped
        {
            get => actOnMapTapped;
            set
            {
                if (Equals(ActOnMapTapped, value)) return;

                actOnMapTapped = value;

                OnPropertyChanged();
            }
        }

        protected Action<GeolocalizableEntity> ActOnPinTapped
        {

            get => actOnPinTapped;
            set
            {
                if (Equals(ActOnPinTapped, value)) return;

                actOnPinTapped = value;

                OnPropertyChanged();
            }
        }

        protected Action<GeolocalizableEntity> ActOnRetailerInListTapped
        {
            get => actOnRetailerInListTapped;
            set
            {
                if (Equals(ActOnRetailerInListTapped, value)) return;

                actOnRetailerInListTapped = value;

                OnPropertyChanged();
            }
        }

        protected Action ActOnLocateTapped
        {
            get => actOnLocateTapped;
            set
            {
                if (Equals(actOnLocateTapped, value)) return;

                actOnLocateTapped = value;

                OnPropertyChanged();
            }
        }

        protected Func<Task> ActOnSearchInThisArea
        {
            get => actOnSearchInThisArea;
            set
            {
                if (Equals(ActOnSearchInThisArea, value)) return;

                actOnSearchInThisArea = value;

                OnPropertyChanged();
            }
        }

        protected Func<Task> ActOnFilterTapped
        {
            get => actOnFilterTapped;
            set
            {
                if (Equals(ActOnFilterTapped, value)) return;

                actOnFilterTapped = value;

                OnPropertyChanged();
            }
        }

        protected Action ActOnBackTapped
        {
            get => actOnBackTapped;
            set
            {
                if (Equals(actOnBackTapped, value)) return;

                actOnBackTapped = value;

                OnPropertyChanged();
            }
        }

        protected Action ActOnDeleteTapped
        {
            get => actOnDeleteTapped;
            set
            {
                if (Equals(actOnDeleteTapped, value)) return;

                actOnDeleteTapped = value;

                OnPropertyChanged();
            }
        }

        protected Action<string> ActOnTextChanged
        {
            get => actOnTextChanged;
            set
            {
                if (Equals(ActOnTextChanged, value)) return;

                actOnTextChanged = value;

                OnPropertyChanged();
            }
        }

        protected Action<string> ActOnSearchTypeTapped
        {
            get => actOnSearchTypeTapped;
            set
            {
                if (Equals(ActOnSearchTypeTapped, value)) return;

                actOnSearchTypeTapped = value;

                OnPropertyChanged();
            }
        }

        protected Action ActOnAutocompleteTapped
        {
            get => actOnAutocompleteTapped;
            set
            {
                if (Equals(actOnAutocompleteTapped, value)) return;

                actOnAutocompleteTapped = value;

                OnPropertyChanged();
            }
        }

        protected Action<string> ActOnAutocompletePlaceTapped
        {
            get => actOnAutocompletePlaceTapped;
            set
            {
                if (Equals(ActOnAutocompletePlaceTapped, value)) return;

                actOnAutocompletePlaceTapped = value;

                OnPropertyChanged();
            }
        }

        protected Action<GeolocalizableEntity> ActOnAutocompleteRetailerTapped
        {
            get => actOnAutocompleteRetailerTapped;
            set
            {
                if (Equals(ActOnAutocompleteRetailerTapped, value)) return;

                actOnAutocompleteRetailerTapped = value;

                OnPropertyChanged();
            }
        }
        #endregion

        /// <summary>
        /// Removes the three map handlers that Configure added; it reads OwnMap, which exists only
        /// after EnsureMap has run.
        /// </summary>
        public void Dispose()
        {
            OwnMap.CameraIdled -= HandleCameraIdled;
            OwnMap.PinClicked -= HandlePinClicked;
            OwnMap.MapClicked -= HandleMapClicked;
        }


        /// <summary>
        /// Prepares the presenter's behavior.
        /// </summary>
        /// <param name="initialBounds">The bounds to which the camera will be fitted when first presenting the map.</param>
        /// <param name="actOnCameraIdled">Code which will be executed when the camera stops moving.</param>
        /// <param name="actOnMapTapped">Code which will be executed when the user taps the map.</param>
        /// <param name="actOnPinTapped">Code which will be executed when the user taps a pin on the map.</param>
        /// <param name="onSearchInThisAreaTapped">Code which will be executed when the users chooses to search retailers in the current area.</param>
        /// <param name="actOnFilterTapped">Code which will be executed when the user requests the retailer filter.</param>
        /// <param name="actOnBackTapped">Code which will be executed when the user taps on the back button.</param>
        /// <param name="actOnDeleteTapped">Code which will be executed when the user wants to delete the autocomplete text.</param>
        /// <param name="actOnTextChanged">Code which will be executed when the user modifies the autocomplete text.</param>
        /// <param name="actOnSearchTypeTapped">Code which will be executed when the user changes the autocomplete search type.</param>
        /// <param name="actOnAutocompletePlaceTapped">Code which will be executed when the user selects a place in the autocomplete.</param>
        /// <param name="actOnAutocompleteRetailerTapped">Code which will be executed when the user selects a retailer in the autocomplete.</param>
        public void Configure(Bounds initialBounds,
                              Action actOnCameraIdled,
                              Action<Position> onMapTapped,
                              Action<GeolocalizableEntity> onPinTapped,
                              Action<GeolocalizableEntity> onRetailerInListTapped,
                              Action onLocateTapped,
                              Func<Task> onSearchInThisAreaTapped,
                              Func<Task> onFiltersTapped,
                              Action onBackTapped,
                              Action onDeleteTapped,
                              Action<string> onTextChanged,
                              Action<string> onSearchTypeTapped,
                              Action onAutocompleteTapped,
                              Action<string> onPlaceTapped,
                              Action<GeolocalizableEntity> onAutocompleteRetailerTapped)
        {
            // Stored before the map is touched; EnsureMap then either moves the existing map's
            // camera to these bounds or builds the map with them as its first camera update.
            InitialBounds = initialBounds;

            EnsureMap(initialBounds);

            // All callbacks are stored before the map events are attached, so an event raised
            // right after subscription already finds its callback.
            ActOnCameraIdled = actOnCameraIdled;
            ActOnMapTapped = onMapTapped;
            ActOnPinTapped = onPinTapped;
            ActOnSearchInThisArea = onSearchInThisAreaTapped;
            ActOnRetailerInListTapped = onRetailerInListTapped;
            ActOnLocateTapped = onLocateTapped;
            ActOnFilterTapped = onFiltersTapped;
            ActOnBackTapped = onBackTapped;
            ActOnDeleteTapped = onDeleteTapped;
            ActOnTextChanged = onTextChanged;
            ActOnSearchTypeTapped = onSearchTypeTapped;
            ActOnAutocompleteTapped = onAutocompleteTapped;
            ActOnAutocompletePlaceTapped = onPlaceTapped;
            ActOnAutocompleteRetailerTapped = onAutocompleteRetailerTapped;

            // Subscribing after EnsureMap guarantees OwnMap is not null here; Dispose removes
            // exactly these three handlers.
            OwnMap.CameraIdled += HandleCameraIdled;
            OwnMap.PinClicked += HandlePinClicked;
            OwnMap.MapClicked += HandleMapClicked;
        }


        /// <summary>
        /// Initializes all the links that can possibly be updated later individually and initializes some of them.
        /// </summary>
        /// <param name="initialBounds">The bounds to which the map will be fitted to when first presented.</param>
        /// <param name="activityState">The fetching state to initialize with.</param>
        /// <param name="isSearchInThisAreaVisible">Indicates whether or not the search button should be shown or not.</param>
        public void Initialize(Bounds initialBounds, ActivityState activityState, bool isSearchInThisAreaVisible, AutocompleteUpdate autocompleteUpdate)
        {
            // Refits or creates the map without changing InitialBounds, then pushes state in the
            // order activity (with no search type), search-in-area button, autocomplete.
            EnsureMap(initialBounds);

            Update(activityState, null);
            Update(isSearchInThisAreaVisible);
            Update(autocompleteUpdate);
        }


        public void Update(CameraUpdate cameraUpdate)
        {
            // Dispatched through the main thread so background callers can move the camera; from
            // another thread the call returns before the camera moves.
            MainThread.BeginInvokeOnMainThread(() => OwnMap.MoveCamera(cameraUpdate));
        }

        #region Update methods
        public void Update(AutocompleteUpdate autocompleteUpdate)
        {
            // Flags are checked independently in the fixed order type, text, results, visibility,
            // so one update can change several parts; TypeUpdate combined with ResultUpdate calls
            // SetAutocompleteType and then fills the results.
            if ((autocompleteUpdate.UpdateType & AutocompleteUpdateType.TypeUpdate) == AutocompleteUpdateType.TypeUpdate)
                SetAutocompleteType(autocompleteUpdate);

            if ((autocompleteUpdate.UpdateType & AutocompleteUpdateType.TextUpdate) == AutocompleteUpdateType.TextUpdate)
                SetAutocompleteText(autocompleteUpdate.AutocompleteText);

            // Only the result fill goes through the main thread; Xamarin.Essentials runs it at
            // once when already on that thread, but from a background caller it is queued and can
            // run after the visibility change below.
            if ((autocompleteUpdate.UpdateType & AutocompleteUpdateType.ResultUpdate) == AutocompleteUpdateType.ResultUpdate)

                MainThread.BeginInvokeOnMainThread(() => FillAutocompleteResults(autocompleteUpdate.AutocompleteResult.Value.Results,
                                                                                 autocompleteUpdate.SearchType));

            if ((autocompleteUpdate.UpdateType & AutocompleteUpdateType.VisibilityUpdate) == AutocompleteUpdateType.VisibilityUpdate)
                ShowHideAutocomplete(autocompleteUpdate.MustShowAutocomplete.Value);
        }

        /// <summary>
        /// Updates the retailers displayed in the sales panel.
        /// </summary>
        /// <param name="entities">The retailers to display.</param>
        /// <param name="searchType">The actual search type.</param>
        public void Update(IEnumerable<GeolocalizableEntity> entities, AutocompleteSearchType? searchType)
        {

#nullable enable
            // A null sequence means no retailers: the panel is emptied for the given search type
            // and the pins are cleared with null. An empty but non-null sequence goes through
            // FillRetailersPanel and SetRetailerPins instead.
            if (entities is not null)
#nullable restore
            {
                FillRetailersPanel(entities, searchType);

                SetRetailerPins(entities);
            }
            else
            {
                EmptyRetailersPanel(searchType);
                SetRetailerPins(null);
            }
        }


        /// <summary>
        /// Updates the displayed retailer.
        /// </summary>
        /// <param name="entity">The entity to display or to dismiss if there is no other retailer queued for presentation instead.</param>
        /// <param name="mustSelectEntity">Indicates whether or not the entity should be selected or deselected.</param>
        /// <param name="hasQueuedEntityToSelect">Indicates whether or not there is a new retailer that will be presented instead.</param>
        public void Update(GeolocalizableEntity entity, bool mustSelectEntity, bool hasQueuedEntityToSelect)
        {
            // Routes through the virtual SelectRetailer, so subclasses can change selection
            // behavior while callers keep this signature.
            SelectRetailer(entity, mustSelectEntity, hasQueuedEntityToSelect);
        }
        #endregion

        void EnsureMap(Bounds bounds)
        {
            // Both branches fit the camera to the bounds with zero padding; an existing map is
            // moved rather than recreated.
            if (OwnMap is not null)
            {
                var cameraUpdate = CameraUpdateFactory.NewBounds(bounds, 0);

                OwnMap.MoveCamera(cameraUpdate);
            }
            else
            {
                var cameraUpdate = CameraUpdateFactory.NewBounds(bounds, 0);

                // The map starts hidden and is shown only after it has been positioned, added and
                // lowered.
                OwnMap = new Map
                {
                    InitialCameraUpdate = cameraUpdate,
                    IsVisible = false
                };
                // The proportional rectangle 0,0,1,1 with the All flags makes the map span the
                // full width and height of the container.
                AbsoluteLayout.SetLayoutBounds(OwnMap, new Rectangle(0, 0, 1, 1));
                AbsoluteLayout.SetLayoutFlags(OwnMap, AbsoluteLayoutFlags.All);

                ContainerRoot.Children.Add(OwnMap);
                // LowerChild puts the map at the back of the child order, so panels and buttons
                // already in ContainerRoot draw above it.
                ContainerRoot.LowerChild(OwnMap);

                OwnMap.IsVisible = true;
            }
        }


        /// <summary>
        /// Selecting marks the pin and presents the retailer. Deselecting unmarks the pin but
        /// dismisses the retailer view only when no other entity is queued, so a following
        /// selection can replace the view without it closing in between.
        /// </summary>
        protected virtual void SelectRetailer(GeolocalizableEntity entity, bool mustSelectEntity, bool hasQueuedEntityToSelect)
        {
            if (mustSelectEntity)
            {
                SelectRetailerPin(entity);
                PresentSelectedRetailer(entity);
            }
            else
            {
                DeselectRetailerPin(entity);

                if (!hasQueuedEntityToSelect)
                    DismissSelectedRetailer(entity);
            }
        }

        #region Event handlers

        /// <summary>
        /// The camera idle event carries nothing to forward, and the null-conditional call makes
        /// the callback optional.
        /// </summary>
        void HandleCameraIdled(object sender, CameraIdledEventArgs e)
        {
            ActOnCameraIdled?.Invoke();
        }

        void HandlePinClicked(object sender, PinClickedEventArgs e)
        {
            // Marking the click handled, clearing the pin's label and address and resetting
            // SelectedPin suppress the map's own pin handling, leaving selection display to
            // SelectRetailerPin.
            e.Handled = true;

            e.Pin.Label = null;
            e.Pin.Address = null;

            OwnMap.SelectedPin = null;

            // Only pins tagged with a GeolocalizableEntity are forwarded, and only when a pin
            // callback exists. A clickable entity goes to the pin callback; a non-clickable one is
            // treated as a map tap at the entity's latitude and longitude.
            if (ActOnPinTapped is not null)
                if (e.Pin.Tag is GeolocalizableEntity entity)
                    if (entity.IsClickable)
                        ActOnPinTapped(entity);
                    else
                        ActOnMapTapped(new Position(entity.Latitude, entity.Longitude));
        }

        void HandleMapClicked(object sender, MapClickedEventArgs e)
        {
            if (ActOnMapTapped is not null)
                ActOnMapTapped(e.Point);
        }

        protected void HandleFilterTapped(object sender, EventArgs e)
        {
            if (ActOnFilterTapped is not null)
                ActOnFilterTapped();
        }

        protected void HandleAutocompleteTapped(object sender, EventArgs e)
        {
            if (ActOnAutocompleteTapped is not null)
                ActOnAutocompleteTapped();
        }

        protected void HandleLocateTapped(object sender, EventArgs e)
        {
            if (ActOnLocateTapped is not null)
                ActOnLocateTapped();
        }

        /// <summary>
        /// The tapped row's parameter carries the entity; an event that is not TappedEventArgs, or
        /// a parameter of another type, is ignored.
        /// </summary>
        protected void RetailerInListTapped(object sender, EventArgs e)
        {
            if ((e as TappedEventArgs)?.Parameter is GeolocalizableEntity entity and not null)
                if (ActOnRetailerInListTapped is not null)
                    ActOnRetailerInListTapped(entity);
        }

        /// <summary>
        /// Declared async void to fit the event signature while awaiting the Task-returning search
        /// callback.
        /// </summary>
        protected async void SearchInThisAreaTapped(object sender, EventArgs e)
        {
            if (ActOnSearchInThisArea is not null)
                await ActOnSearchInThisArea();
        }

        protected void HandleBackTapped(object sender, EventArgs e)
        {
            if (ActOnBackTapped is not null)
                ActOnBackTapped();
        }

        protected void HandleDeleteTapped(object sender, EventArgs e)
        {
            if (ActOnDeleteTapped is not null)
                ActOnDeleteTapped();
        }

        protected void HandleTextChanged(object sender, TextChangedEventArgs e)
        {
            // Forwards the text after the change, not the previous value.
            if (ActOnTextChanged is not null)
                ActOnTextChanged(e.NewTextValue);
        }

        protected void HandleSearchTypeTapped(object sender, EventArgs e)
        {
            if (ActOnSearchTypeTapped is not null)
            {
                // Requires TappedEventArgs with a string Parameter; any other shape makes these
                // casts throw.
                var args = (TappedEventArgs)e;

                ActOnSearchTypeTapped((string)args.Parameter);
            }
        }

        protected void HandleAutocompletePlaceTapped(object sender, EventArgs e)
        {
            // Forwards only the place's Id, not the DisplayPlace itself.
            if ((e as TappedEventArgs).Parameter is DisplayPlace autocompletePlaceItem and not null)
                if (ActOnAutocompletePlaceTapped is not null)
                    ActOnAutocompletePlaceTapped(autocompletePlaceItem.Id);
        }

        protected void HandleAutocompleteRetailerTapped(object sender, EventArgs e)
        {
            // Unlike the place handler, this forwards the whole entity.
            if ((e as TappedEventArgs).Parameter is GeolocalizableEntity retailer and not null)
                if (ActOnAutocompleteRetailerTapped is not null)
                    ActOnAutocompleteRetailerTapped(retailer);
        }
        #endregion
    }
}
