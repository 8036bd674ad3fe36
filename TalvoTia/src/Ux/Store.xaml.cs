/*
 * Hosts the store map screen: it draws retailer pins, swaps their icons when a retailer is
 * selected, and drives the search-in-this-area button, the tips, the nearby nav bar and the
 * autocomplete overlay. Configure stores callbacks from the owning page and wires the child
 * controls to this class's handlers. Until Configure has run, every stored callback is null and
 * the hooks that forward to them do nothing. Pins carry their entity in Tag, which is how
 * selection later finds the matching pin by retailer Id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.ViewModel;
using Veltalix.Model.Core;
using NGettext;
using TalvoTia.Ux.MapControls;
using TalvoTia.Ux.StoreControls;
using Xamarin.Essentials;
using Xamarin.Forms;
using Pin = Xamarin.Forms.GoogleMaps.Pin;

namespace TalvoTia.Ux {
    public partial class Store : MapContainerPresenter, LocalizableElement {
        /// <summary>
        /// Backing fields for the callbacks passed to Configure; each stays null until Configure
        /// sets it.
        /// </summary>
        Action<ContextTarget> actOnContextChanged;
        Func<DisplayRetailer, Task> actOnPresentSelectedRetailer;
        Func<DisplayRetailer, Task> actOnDismissSelectedRetailer;
        Action<bool> actOnShowHideAutocomplete;
        Action<IEnumerable<GeolocalizableEntity>> actOnFillRetailersPanel;
        Action actOnEmptyRetailersPanel;
        Action<ActivityState> actOnActivityStateUpdating;
        bool wasSearchInThisAreaVisible;

        /// <summary>
        /// Skips the change notification when the same delegate is assigned again, so calling
        /// Configure twice with the same handlers raises no extra property changes.
        /// </summary>
        Action<ContextTarget> ActOnContextChanged {
            get { return actOnContextChanged; }
            set {
                if (object.Equals(ActOnContextChanged, value)) {
                    return;
                }
                actOnContextChanged = value;
                OnPropertyChanged();
            }
        }

        Func<DisplayRetailer, Task> ActOnPresentSelectedRetailer {
            get { return actOnPresentSelectedRetailer; }
            set {
                if (object.Equals(ActOnPresentSelectedRetailer, value)) {
                    return;
                }
                actOnPresentSelectedRetailer = value;
                OnPropertyChanged();
            }
        }

        Func<DisplayRetailer, Task> ActOnDismissSelectedRetailer {
            get { return actOnDismissSelectedRetailer; }
            set {
                if (object.Equals(ActOnDismissSelectedRetailer, value)) {
                    return;
                }
                actOnDismissSelectedRetailer = value;
                OnPropertyChanged();
            }
        }

        Action<bool> ActOnShowHideAutocomplete {
            get { return actOnShowHideAutocomplete; }
            set {
                if (object.Equals(ActOnShowHideAutocomplete, value)) {
                    return;
                }
                actOnShowHideAutocomplete = value;
                OnPropertyChanged();
            }
        }

        Action<IEnumerable<GeolocalizableEntity>> ActOnFillRetailersPanel {
            get { return actOnFillRetailersPanel; }
            set {
                if (object.Equals(ActOnFillRetailersPanel, value)) {
                    return;
                }
                actOnFillRetailersPanel = value;
                OnPropertyChanged();
            }
        }

        Action ActOnEmptyRetailersPanel {
            get { return actOnEmptyRetailersPanel; }
            set {
                if (object.Equals(actOnEmptyRetailersPanel, value)) {
                    return;
                }

                actOnEmptyRetailersPanel = value;
                OnPropertyChanged();
            }
        }

        Action<ActivityState> ActOnActivityStateUpdating {
            get { return actOnActivityStateUpdating; }
            set {
                if (object.Equals(ActOnActivityStateUpdating, value)) {
                    return;
                }
                actOnActivityStateUpdating = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Mirrors the search button's visibility as a notifying property; Update(ActivityState)
        /// and Update(bool) keep it in step with SearchInThisArea.IsVisible.
        /// </summary>
        bool WasSearchInThisAreaVisible {
            get { return wasSearchInThisAreaVisible; }
            set {
                if (wasSearchInThisAreaVisible == value) {
                    return;
                }
                wasSearchInThisAreaVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Reads the button's current text, so it only shows the localized string after
        /// ApplyLocalization has run.
        /// </summary>
        public string SearchInThisAreaText {
            get { return SearchInThisArea.ButtonText; }
        }


        /// <summary>
        /// Gives the base presenter the layout it places its content into.
        /// </summary>
        public override AbsoluteLayout ContainerRoot {
            get { return Root; }
        }


        public enum ContextTarget {
            NearBy,
            OnlineServices
        }


        public Store() {
            InitializeComponent();
        }

        /// <summary>
        /// The catalog keys are the source-language strings; the left segment and the nav bar title
        /// share one key, so they always show the same translation.
        /// </summary>
        public void ApplyLocalization(ICatalog catalog) {
            MapContextTarget.LeftSegmentText = catalog.GetString("Vicino a te");
            MapContextTarget.RightSegmentText = catalog.GetString("Servizi online");
            SearchInThisArea.ButtonText = catalog.GetString("Cerca in quest'area");
            NearbyPanelNavBar.Title = catalog.GetString("Vicino a te");
            SearchContextEntranceControl.SetPlaceholder(catalog.GetString("Cerca"));
            AutocompleteContext.ApplyLocalization(catalog);
            NavigationTip.ApplyLocalization(catalog);
            PermissionTip.ApplyLocalization(catalog);
        }

        /// <summary>
        /// Store the callbacks before wiring the child controls, so a child event raised during
        /// wiring already finds its callback set. actOnOpenSettings is not stored here; only the
        /// permission tip receives it.
        /// </summary>
        public void Configure(
            Action<ContextTarget> actOnContextChanged,
            Func<DisplayRetailer, Task> actOnPresentSelectedRetailer,
            Func<DisplayRetailer, Task> actOnDismissSelectedRetailer,
            Action actOnOpenSettings,
            Action<bool> actOnShowHideAutocomplete,
            Action<IEnumerable<GeolocalizableEntity>> actOnFillRetailersPanel,
            Action actOnEmptyRetailersPanel,
            Action<ActivityState> actOnActivityStateUpdating) {

            ActOnActivityStateUpdating = actOnActivityStateUpdating;
            ActOnFillRetailersPanel = actOnFillRetailersPanel;
            ActOnEmptyRetailersPanel = actOnEmptyRetailersPanel;
            ActOnContextChanged = actOnContextChanged;
            ActOnPresentSelectedRetailer = actOnPresentSelectedRetailer;
            ActOnDismissSelectedRetailer = actOnDismissSelectedRetailer;
            ActOnShowHideAutocomplete = actOnShowHideAutocomplete;

            MapContextTarget.Configure(HandleContextSegmentChanged);
            AutocompleteContext.Configure(
                HandleSearchTargetChanged,
                HandleBackTapped,
                HandleTextChanged,
                HandleDeleteTapped,
                HandleAutocompletePlaceTappedInternal,
                HandleAutocompleteRetailerTappedInternal
            );
            SearchInThisArea.Configure(HandleSearchInThisArea, highContrast: true);

            PermissionTip.Configure(actOnOpenSettings);
        }

        /// <summary>
        /// Rebuilds every pin on the main thread because it changes the map's pin collection. The
        /// pins are cleared first, so passing null leaves the map empty. Each entity becomes a pin
        /// whose Tag holds the entity, and DisplayRetailer entries are marked visible. A failure on
        /// one entity skips that pin and the loop goes on with the rest.
        /// </summary>
        protected override void SetRetailerPins(IEnumerable<GeolocalizableEntity> entities){
            MainThread.BeginInvokeOnMainThread(() => {
                OwnMap.Pins.Clear();
                if (entities == null) {
                    return;
                }
                foreach (var entity in entities) {
                    try {
                        if (entity is DisplayRetailer displayRetailer) {
                            displayRetailer.IsVisible = true;
                        }
                        var pin = new Pin {
                            Type = Xamarin.Forms.GoogleMaps.PinType.Place,
                            Label = entity.Name,
                            Position = new Xamarin.Forms.GoogleMaps.Position(entity.Latitude, entity.Longitude),
                            Tag = entity,
                            Icon = Xamarin.Forms.GoogleMaps.BitmapDescriptorFactory.FromBundle("pin.png"),
                            IsVisible = true
                        };
                        OwnMap.Pins.Add(pin);
                    } catch (Exception) {
                    }
                }
            });
        }

        /// <summary>
        /// The callback hears the raw state before the button reacts. Idle and Error hide the
        /// button and stop its spinner, Searching shows it loading, and any other state leaves it
        /// as it is. AreaSearchInitiated re-enters as Searching, so the callback runs twice: first
        /// with AreaSearchInitiated, then with Searching.
        /// </summary>
        public override void Update(ActivityState activityState, AutocompleteSearchType? searchType) {

            ActOnActivityStateUpdating?.Invoke(activityState);
            switch (activityState) {
                case ActivityState.Idle:
                case ActivityState.Error:
                    WasSearchInThisAreaVisible = false;
                    SearchInThisArea.IsLoading = false;
                    SearchInThisArea.IsVisible = false;
                    break;
                case ActivityState.Searching:
                    WasSearchInThisAreaVisible = true;
                    SearchInThisArea.IsLoading = true;
                    SearchInThisArea.IsVisible = true;
                    break;
                case ActivityState.AreaSearchInitiated:
                    Update(ActivityState.Searching, searchType);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Changes only visibility; the loading flag keeps whatever value the last activity state
        /// gave it.
        /// </summary>
        public override void Update(bool mustShowSearchInThisArea) {

            WasSearchInThisAreaVisible = mustShowSearchInThisArea;
            SearchInThisArea.IsVisible = mustShowSearchInThisArea;
        }

        /// <summary>
        /// None dismisses both tips, but Navigation and Permissions each present one tip without
        /// dismissing the other, so both can be showing at once.
        /// </summary>
        public override void Update(TipToShow tipToShow) {
            switch (tipToShow) {
                case TipToShow.None:
                    NavigationTip.Dismiss();
                    PermissionTip.Dismiss();
                    break;
                case TipToShow.Navigation:
                    NavigationTip.Present();
                    break;
                case TipToShow.Permissions:
                    PermissionTip.Present();
                    break;
                default:
                    break;

            }
        }

        /// <summary>
        /// The bar is made visible before fading in, or the fade would run on a hidden view. As an
        /// async void method it cannot be awaited, and overlapping calls may interleave.
        /// </summary>
        public async void  PresentNavBar(uint animationDuration = 150) {
            NearbyPanelNavBar.IsVisible = true;
            await NearbyPanelNavBar.FadeTo(1, animationDuration);
        }

        /// <summary>
        /// Fades out first and hides afterwards, so the bar is hidden only once the fade is done.
        /// </summary>
        public async void DismissNavBar(uint animationDuration = 150) {
            await NearbyPanelNavBar.FadeTo(0, animationDuration);
            NearbyPanelNavBar.IsVisible = false;
        }

        internal void DeselectPin(GeolocalizableEntity entity) {
            DeselectRetailerPin(entity);
        }

        /// <summary>
        /// NearBy maps to the left segment and every other value to the right one, the reverse of
        /// HandleContextSegmentChanged.
        /// </summary>
        internal void SetSegmentContext(ContextTarget contextTarget) {
            MapContextTarget.SelectedValue = contextTarget == ContextTarget.NearBy ? Segment.Left : Segment.Right;
        }

        /// <summary>
        /// Shows the given plan name as the nearby nav bar's subtitle.
        /// </summary>
        internal void Update(string userPlanName) {
            NearbyPanelNavBar.Subtitle = userPlanName;
        }

        /// <summary>
        /// Entities that are not DisplayRetailer are ignored. Every retailer pin is dimmed to the
        /// transparent icon and its retailer hidden, then the pin whose retailer Id matches is
        /// given the selected icon and shown again. Matching is by Id, so a different instance with
        /// the same Id still matches; if no pin matches, all pins stay dimmed.
        /// </summary>
        protected override void SelectRetailerPin(GeolocalizableEntity entity) {
            if (entity is DisplayRetailer retailer) {
                foreach (var pin in OwnMap.Pins.Where(p => p.Tag is DisplayRetailer)) {
                    pin.Icon = Xamarin.Forms.GoogleMaps.BitmapDescriptorFactory.FromBundle("pinTransparent.png");
                    if (pin.Tag is DisplayRetailer pinnedRetailer) {
                        pinnedRetailer.IsVisible = false;
                    }
                }
                var selectedPin = OwnMap.Pins.FirstOrDefault(p => (p.Tag as DisplayRetailer)?.Id == retailer.Id);
                if (selectedPin != null) {
                    selectedPin.Icon = Xamarin.Forms.GoogleMaps.BitmapDescriptorFactory.FromBundle("pinSelected.png");
                    if (selectedPin.Tag is DisplayRetailer selectedRetailer) {
                        selectedRetailer.IsVisible = true;
                    }
                }
            }
        }

        /// <summary>
        /// Restores every retailer pin to the normal icon and makes each retailer visible,
        /// whichever retailer was passed; the argument only has to be a DisplayRetailer.
        /// </summary>
        protected override void DeselectRetailerPin(GeolocalizableEntity entity) {
            if (entity is DisplayRetailer retailer) {
                foreach (var pin in OwnMap.Pins.Where(p => p.Tag is DisplayRetailer)) {
                    pin.Icon = Xamarin.Forms.GoogleMaps.BitmapDescriptorFactory.FromBundle("pin.png");
                    if (pin.Tag is DisplayRetailer pinnedRetailer) {
                        pinnedRetailer.IsVisible = true;
                    }
                }
            }
        }

        /// <summary>
        /// The as cast gives null for entities that are not DisplayRetailer, and the callback then
        /// receives null. Being async void, the base caller does not wait for the callback to
        /// finish.
        /// </summary>
        protected override async void PresentSelectedRetailer(GeolocalizableEntity entity)
        {
            var retailer = entity as DisplayRetailer;
            if (ActOnPresentSelectedRetailer != null)
            {
                await ActOnPresentSelectedRetailer.Invoke(retailer);
            }
        }

        protected override async void DismissSelectedRetailer(GeolocalizableEntity entity)
        {
            var retailer = entity as DisplayRetailer;
            if (ActOnDismissSelectedRetailer != null)
            {
                await ActOnDismissSelectedRetailer.Invoke(retailer);
            }
        }

        /// <summary>
        /// The search type is not used; the retailers go to the callback unchanged.
        /// </summary>
        protected override void FillRetailersPanel(IEnumerable<GeolocalizableEntity> retailers, AutocompleteSearchType? searchType)
        {
            if (ActOnFillRetailersPanel != null)
            {
                ActOnFillRetailersPanel.Invoke(retailers);
            }
        }

        /// <summary>
        /// Forwards to the empty-panel callback if one is set; the search type is not used.
        /// </summary>
        protected override void EmptyRetailersPanel(AutocompleteSearchType? searchType)
        {
            if (ActOnEmptyRetailersPanel != null) {
                ActOnEmptyRetailersPanel.Invoke();
            }
        }

        protected override void SetAutocompleteText(string text) {
            AutocompleteContext.SetText(text);
        }

        protected override void FillAutocompleteResults(IEnumerable<object> results, AutocompleteSearchType? searchType)
        {
            AutocompleteContext.SetItems(results);
        }

        /// <summary>
        /// Sets the placeholder before taking focus, so the field shows the placeholder for the new
        /// search type as soon as it is focused.
        /// </summary>
        protected override void SetAutocompleteType(AutocompleteUpdate autocompleteUpdate)
        {
            AutocompleteContext.SetPlaceholder(autocompleteUpdate.SearchType);
            AutocompleteContext.Focus();
        }

        /// <summary>
        /// The callback runs before the overlay's visibility changes, so the owner can adjust its
        /// layout first.
        /// </summary>
        protected override void ShowHideAutocomplete(bool mustShow)
        {
            if (ActOnShowHideAutocomplete != null) {
                ActOnShowHideAutocomplete.Invoke(mustShow);
            }
            AutocompleteContext.IsVisible = mustShow;
        }

        /// <summary>
        /// Expects TappedEventArgs; when the tapped item is a place, its address is copied into the
        /// entrance field before the base handler runs the selection.
        /// </summary>
        void HandleAutocompletePlaceTappedInternal(object sender, EventArgs e) {
            if ((e as TappedEventArgs).Parameter is DisplayPlace place) {
                SearchContextEntranceControl.SetText(place.Address);
            }
            HandleAutocompletePlaceTapped(sender, e);
        }

        /// <summary>
        /// When the tapped item is a geolocalizable entity, its name is copied into the entrance
        /// field before the base handler runs.
        /// </summary>
        void HandleAutocompleteRetailerTappedInternal(object sender, EventArgs e) {
            if ((e as TappedEventArgs).Parameter is GeolocalizableEntity retailer) {
                SearchContextEntranceControl.SetText(retailer.Name);
            }
            HandleAutocompleteRetailerTapped(sender, e);
        }

        /// <summary>
        /// Clears the entrance field text, then hands the tap to the base handler.
        /// </summary>
        void HandleAutocompleteTappedInternal(object sender, EventArgs e) {
            SearchContextEntranceControl.SetText(null);
            HandleAutocompleteTapped(sender, e);
        }

        /// <summary>
        /// Left means NearBy, right means OnlineServices; the result goes to the owner's context
        /// callback.
        /// </summary>
        void HandleContextSegmentChanged(Segment segment) {
            var contextTarget = segment == Segment.Left ? ContextTarget.NearBy : ContextTarget.OnlineServices;
            if (ActOnContextChanged != null) {
                ActOnContextChanged.Invoke(contextTarget);
            }
        }

        /// <summary>
        /// Translates the segment into the string parameter the base search-type handler takes:
        /// left gives "Address" and right gives "Name".
        /// </summary>
        void HandleSearchTargetChanged(object sender, Segment segment) {
            var searchType = segment == Segment.Left ? "Address" : "Name";
            HandleSearchTypeTapped(sender, new TappedEventArgs(searchType));
        }

        /// <summary>
        /// Passed to the search-in-this-area button as its action; it awaits the area-search
        /// callback only when one is set.
        /// </summary>
        async Task HandleSearchInThisArea() {
            if (ActOnSearchInThisArea != null) {
                await ActOnSearchInThisArea.Invoke();
            }
        }

    }
}
