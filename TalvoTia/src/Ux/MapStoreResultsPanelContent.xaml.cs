/*
 * Shows retailer search results in a rounded bottom panel with a filter strip, a list, a close
 * region, and loading, empty and error states. The owner pushes data in through `Initialize` and
 * the `Update` overloads, and registers callbacks with `Configure`, which the UI event handlers
 * later invoke. The bindable state lives in the nested `Context`, which is the panel's
 * `BindingContext`. Every list this class builds starts with a `DisplaySpacingRow` of
 * `LIST_ANIMATION_RESERVED_AREA_HEIGHT`. `_latestScrollY`, shared by the scroll handler, the tap
 * handler and `ScrollToTop`, lets taps be mapped to list rows by arithmetic.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Veltalix.Extension;
using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.ViewModel;
using Veltalix.Model.Core;
using NGettext;
using TalvoTia.ViewModel;
using VueSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.StateSquid;
using Xamarin.Forms.Xaml;
using ListView = MR.Gestures.ListView;
using ScrollToPosition = Xamarin.Forms.ScrollToPosition;


namespace TalvoTia.Ux
{
    public partial class MapStoreResultsPanelContent : PancakeView, Presenter, LocalizableElement
    {
        #region Constants

        /// <summary>
        /// Height of the blank row placed at the top of the list. `GetHitRegion` also adds it to
        /// the list's Y, so the area above the first retailer counts as the filter region.
        /// </summary>
        private const int LIST_ANIMATION_RESERVED_AREA_HEIGHT = 122;
        private const double SCROLL_FIX_IOS15 = 22; // LISTS: IOS 15 around 23 points of vertical marign appears that are not recalculated. This is a temporal fix

        #endregion

        #region Fields

        /// <summary>
        /// Last vertical scroll offset of the list. It stays null until the first scroll event, is
        /// reset to 0 by `ScrollToTop`, and is added to tap positions to turn them into list
        /// coordinates.
        /// </summary>
        private double? _latestScrollY;
        /// <summary>
        /// Set by the first positive scroll; nothing in this class sets it back to false. While it
        /// is true on iOS 15, the tap handler shifts row edges by `SCROLL_FIX_IOS15`.
        /// </summary>
        private bool _isScrolledAtLeastOnce;

        private Context _OwnContext;
        private Action<GeolocalizableEntity> _ActOnRetailerTapped;
        private Func<IEnumerable<DisplayCategory>, Task> _ActOnFilterSelectionChanged;
        private Action _ActOnCloseRegionTapped;
        private Func<Task> _ActOnRetry;
        private PanelVisualState _CurrentPanelVisualState;

        #endregion

        #region Types

        public enum PanelVisualComponents
        {
            DragRegion,
            Filters,
            List,
        }

        public enum PanelVisualState
        {
            Collapsed,
            Normal,
            Expanded
        }

        #endregion

        #region Properties

        private Context OwnContext
        {
            get => _OwnContext;
            set
            {
                if (Equals(_OwnContext, value))
                    return;

                _OwnContext = value;
                OnPropertyChanged();
            }
        }

        private Action<GeolocalizableEntity> ActOnRetailerTapped
        {
            get => _ActOnRetailerTapped;
            set
            {
                if (Equals(ActOnRetailerTapped, value))
                    return;

                _ActOnRetailerTapped = value;
                OnPropertyChanged();
            }
        }

        private Func<IEnumerable<DisplayCategory>, Task> ActOnFilterSelectionChanged
        {
            get => _ActOnFilterSelectionChanged;
            set
            {
                if (Equals(ActOnFilterSelectionChanged, value))
                    return;

                _ActOnFilterSelectionChanged = value;
                OnPropertyChanged();
            }
        }

        private Action ActOnCloseRegionTapped
        {
            get => _ActOnCloseRegionTapped;
            set
            {
                if (Equals(_ActOnCloseRegionTapped, value))
                    return;

                _ActOnCloseRegionTapped = value;
                OnPropertyChanged();
            }
        }

        private Func<Task> ActOnRetry
        {
            get => _ActOnRetry;
            set
            {
                if (Equals(ActOnRetry, value))
                    return;

                _ActOnRetry = value;
                OnPropertyChanged();
            }
        }
        
        private PanelVisualState CurrentPanelVisualState
        {
            get => _CurrentPanelVisualState;
            set
            {
                if (_CurrentPanelVisualState == value)
                    return;

                _CurrentPanelVisualState = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// `InitializeComponent` must run first so the named XAML elements exist. The panel starts
        /// collapsed, bound to a fresh `Context` that is in the loading state with an empty list.
        /// </summary>
        public MapStoreResultsPanelContent()
            : base()
        {
            InitializeComponent();

            CurrentPanelVisualState = PanelVisualState.Collapsed;
            OwnContext              = new Context();

            BindingContext = OwnContext;
        }

        #endregion

        #region Presenter

        /// <summary>
        /// Passes the categories to the filter control, along with the names of two
        /// `DisplayCategory` properties for the control to read from each item.
        /// </summary>
        public void Initialize(IEnumerable<DisplayCategory> categories)
        {
            Filters.Initialize(categories, nameof(DisplayCategory.RetailerIdEquatable), nameof(DisplayCategory.LocalizedName));
        }

        /// <summary>
        /// A null or empty sequence gives `State.Empty`; otherwise it gives `State.Success`. State
        /// and the loading flag are set on the main thread, while the list is set on the calling
        /// thread. `Count()` enumerates the sequence before it is copied.
        /// </summary>
        public void Update(IEnumerable<DisplayRetailer> retailers)
        {
            var newState = retailers != null && retailers.Count() > 0
                ? State.Success
                : State.Empty;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                OwnContext.CurrentState = newState;
                OwnContext.IsLoading    = false;
            });

            if (newState == State.Success)
            {
                // On success, the context's dispose command runs, if one has been assigned.
                OwnContext.DisposeCommand?.Execute(null);
            }


            if (retailers != null)
            {
                // A non-null sequence replaces `Retailers` with a new collection whose first item
                // is the spacing row. For example, three retailers give four items. The setter
                // raises `PropertyChanged`, so the list rebinds.
                var items = new ObservableCollection<DisplayListItem>(retailers);
                items.Insert(0, (new DisplaySpacingRow{ Height = LIST_ANIMATION_RESERVED_AREA_HEIGHT}));
                OwnContext.Retailers = new ObservableCollection<DisplayListItem>(items);
            }
            else
            {
                // A null sequence keeps the same collection instance and leaves only the spacing
                // row in it.
                OwnContext.Retailers.Clear();
                OwnContext.Retailers.Add(new DisplaySpacingRow{ Height = LIST_ANIMATION_RESERVED_AREA_HEIGHT });
            }
        }

        /// <summary>
        /// Leaves only the spacing row in the list and does not change `CurrentState` or
        /// `IsLoading`.
        /// </summary>
        internal void ClearRetailers()
        {
            OwnContext.Retailers.Clear();
            OwnContext.Retailers.Add((new DisplaySpacingRow { Height = LIST_ANIMATION_RESERVED_AREA_HEIGHT }));
        }

        /// <summary>
        /// Expanded squares all corners. Collapsed and Normal round the top two corners to 10 and
        /// leave the bottom ones square.
        /// </summary>
        public void Update(PanelVisualState visualState)
        {
            CurrentPanelVisualState = visualState;
            CornerRadius            = visualState == PanelVisualState.Expanded ? new CornerRadius(0) : new CornerRadius(10, 10, 0, 0);

            // At normal state, list is visible but not responsible of taps. There is a non visible blank area to prevent
            // tabbing before
            Stores.InputTransparent = visualState == PanelVisualState.Normal;
        }

        /// <summary>
        /// Stores the owner's callbacks and routes filter changes through
        /// `HandleFilterSelectionChanged`. Until this runs, every handler finds a null callback and
        /// does nothing.
        /// </summary>
        public void Configure(Action<GeolocalizableEntity> actOnRetailerTapped,
                              Func<IEnumerable<DisplayCategory>, Task> actOnFilterSelectionChanged,
                              Action actOnCloseRegionTapped,
                              Func<Task> actOnRetry)
        {
            ActOnRetry                 = actOnRetry;
            ActOnRetailerTapped        = actOnRetailerTapped;
            ActOnFilterSelectionChanged = actOnFilterSelectionChanged;
            ActOnCloseRegionTapped     = actOnCloseRegionTapped;

            Filters.Configure(HandleFilterSelectionChanged);
        }

        /// <summary>
        /// Returns a new list of the selected categories cast to `DisplayCategory`, or null when
        /// the filter control returns no selection object.
        /// </summary>
        public IEnumerable<DisplayCategory> GetCurrentFilters()
        {
            var selection = Filters.GetSelectedItems();

            return selection != null ? selection.Cast<DisplayCategory>().ToList() : null;
        }

        internal void ResetFilters()
        {
            Filters.ClearSelection();
        }

        #endregion

        #region Functions

        /// <summary>
        /// Maps a point to a panel region, or returns null when the point lies more than 10 units
        /// above the panel top. For example, with hit Y 500, panel Y 300 and TranslationY 100, the
        /// adjusted Y is 100. If `FiltersArea.Y` is 40 and `StoresSquidView.Y` is 90, then 100 is
        /// not below 40 but is below 90 + 122 = 212, so the result is Filters.
        /// </summary>
        internal PanelVisualComponents? GetHitRegion(Point hitPoint)
        {
            PanelVisualComponents? result = null;

            double adjustedHitY = hitPoint.Y - this.Y - this.TranslationY;

            if (adjustedHitY > -10)
            {
                if (FiltersArea.Y > adjustedHitY)
                {
                    result = PanelVisualComponents.DragRegion;
                }
                else if ((StoresSquidView.Y + LIST_ANIMATION_RESERVED_AREA_HEIGHT) > adjustedHitY)
                {
                    result = PanelVisualComponents.Filters;
                }
                else
                {
                    result = PanelVisualComponents.List;
                }
            }

            return result;
        }

        /// <summary>
        /// Makes the close region visible before fading it in, so the fade can be seen. `async
        /// void` returns to the caller before the fade ends.
        /// </summary>
        public async void PresentCloseRegion(uint animationDuration = 150)
        {
            CloseRegion.IsVisible = true;

            await CloseRegion.FadeTo(1, animationDuration);
        }

        /// <summary>
        /// Hides the close region only after the fade-out completes, so the fade runs on a visible
        /// element.
        /// </summary>
        public async void DismissCloseRegion(uint animationDuration = 150)
        {
            await CloseRegion.FadeTo(0, animationDuration);

            CloseRegion.IsVisible = false;
        }

        /// <summary>
        /// Does nothing on an empty list. Otherwise it resets the header translation and the cached
        /// offset to 0, then scrolls to the first item, which is the spacing row whenever this
        /// class filled the list.
        /// </summary>
        public void ScrollToTop(bool animated = true, bool preventRaiseEvent = true)
        {
            if (OwnContext.Retailers != null && OwnContext.Retailers.Count > 0)
            {
                AnimatableContainer.TranslationY = 0;
                _latestScrollY = 0;
                Stores.ScrollTo(OwnContext.Retailers?.First(), ScrollToPosition.Start, animated);
            }
        }

        /// <summary>
        /// Runs on the main thread. Completed runs the dispose command and shows the list;
        /// Searching shows the loading state; Error shows the error state. Any value not listed
        /// leaves the state unchanged.
        /// </summary>
        public void Update(ActivityState activityState)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                switch (activityState)
                {
                    case ActivityState.Completed:
                        OwnContext.IsLoading = false;
                        OwnContext.DisposeCommand?.Execute(null);
                        OwnContext.CurrentState = State.Success;
                        break;
                    case ActivityState.Searching:
                        OwnContext.IsLoading    = true;
                        OwnContext.CurrentState = State.Loading;
                        break;
                    case ActivityState.Error:
                        OwnContext.IsLoading    = false;
                        OwnContext.CurrentState = State.Error;
                        break;
                }
            });
        }

        #endregion

        #region UI Events

        /// <summary>
        /// Finds the tapped row by adding the cached scroll offset to the tap Y and walking the
        /// templated cells, which are read by reflection from the list's `TemplatedItems`. The
        /// "View" property info is taken from the first cell and reused for every cell. Any
        /// exception ends the handler without calling back.
        /// </summary>
        private void HandleStoresContainerTapped(object sender, MR.Gestures.TapEventArgs e)
        {
            try
            {
                // There is no simple way to achive the element at specific position.

                var hitPosition = e.Center.Y;

                if (_latestScrollY != null)
                {
                    hitPosition += _latestScrollY.Value;
                }

                var templatedItems = Stores.GetPropertyInfo("TemplatedItems")?.GetValue(Stores) as IEnumerable;
                VisualElement tappedItem = null;

                if (templatedItems != null)
                {
                    var enumerator = templatedItems.GetEnumerator();

                    if (enumerator != null)
                    {
                        // Move cursor to first element
                        enumerator.MoveNext();
                        var dataCell = enumerator.Current;

                        if (dataCell != null)
                        {
                            var viewProperty = dataCell.GetPropertyInfo("View");

                            var i = 0;
                            var top = 0d;

                            // The extra offset is added only after the list has scrolled past 0 at
                            // least once, and only on iOS major version 15.
                            if (_isScrolledAtLeastOnce && DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version.Major == 15)
                            {
                                top = SCROLL_FIX_IOS15;
                            }
                            // Checks the bound items, not the cells, for a spacing row. When one
                            // is present, cell 0 only adds its height to `top` and is never itself
                            // a hit target.
                            bool itemsContainsSpacingRow = OwnContext.Retailers != null && OwnContext.Retailers.Any(r => r is DisplaySpacingRow);
                            foreach (var element in templatedItems)
                            {
                                var cell = (Xamarin.Forms.View)viewProperty.GetValue(element);
                                if (i == 0 && itemsContainsSpacingRow)
                                {
                                    top += cell.Bounds.Height;
                                }
                                if (i > 0 ||(!itemsContainsSpacingRow))
                                {
                                    // Row edges assume every row has the current cell's height.
                                    // For example, with a 122 spacing row, 80-high rows and a hit
                                    // at 250: i=1 spans 122 to 202, and i=2 spans 202 to 282, so
                                    // the hit selects the second retailer.
                                    var cellTopEdge = top + (cell.Bounds.Height * (i - 1));
                                    var cellBottomEdge = cellTopEdge + cell.Bounds.Height;

                                    if (hitPosition >= cellTopEdge && hitPosition < cellBottomEdge)
                                    {
                                        tappedItem = cell;
                                        break;
                                    }
                                }
                                i++;
                            }
                        }
                    }
                }

                if (tappedItem != null)
                {
                    // Only a tapped cell whose binding context is a `GeolocalizableEntity` is
                    // reported to the owner.
                    var retailer = tappedItem.BindingContext as GeolocalizableEntity;

                    if (retailer != null && ActOnRetailerTapped != null)
                    {
                        ActOnRetailerTapped(retailer);
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Registered with the filter control in `Configure`. A null selection is ignored;
        /// otherwise the selected items are cast to categories and the owner's callback is awaited.
        /// </summary>
        private async Task HandleFilterSelectionChanged(IEnumerable<object> items)
        {
            if (items != null)
            {
                var filters = items.Cast<DisplayCategory>().ToList();

                if (ActOnFilterSelectionChanged != null && filters != null)
                {
                    await ActOnFilterSelectionChanged(filters);
                }
            }
        }

        private void HandleCloseRegionTapped(object sender, EventArgs e)
        {
            if (ActOnCloseRegionTapped != null)
            {
                ActOnCloseRegionTapped();
            }
        }

        /// <summary>
        /// Direction comes from comparing the offset with the previous one, or with 0 on the first
        /// event. Only in the expanded state with a positive offset does the header container move;
        /// otherwise it snaps back to 0.
        /// </summary>
        private void HandleStoresListScrolled(object sender, ScrolledEventArgs e)
        {
            var scrollY = e.ScrollY;

            if (scrollY > 0)
            {
                _isScrolledAtLeastOnce = true;
            }

            ScrollDirection currentDirection;

            if (_latestScrollY != null)
            {
                currentDirection = scrollY > _latestScrollY.Value ? ScrollDirection.Down
                                 : scrollY < _latestScrollY.Value ? ScrollDirection.Up
                                 : ScrollDirection.None;
            }
            else
            {
                currentDirection = scrollY > 0.0 ? ScrollDirection.Down
                                 : scrollY < 0.0 ? ScrollDirection.Up
                                 : ScrollDirection.None;
            }

            _latestScrollY = scrollY;

            if (scrollY > 0 && CurrentPanelVisualState == PanelVisualState.Expanded)
            {
                // The order of the following 2 stamements are critic, otherwhise some headers are miscalculated
                // on IOS

                if (scrollY <= AnimatableContainer.Height)
                {
                    // Within the header's height, the header tracks the scroll exactly. For
                    // example, with height 60, scrolling down to 40 sets TranslationY to -40.
                    // Scrolling up only updates it when the header sits higher than -scrollY.
                    if (currentDirection == ScrollDirection.Down || (currentDirection == ScrollDirection.Up && AnimatableContainer.TranslationY < -scrollY))
                    {
                        AnimatableContainer.TranslationY = (-scrollY);
                    }
                }
                else
                {
                    // Past the header's height, scrolling up animates the header back to 0 over
                    // 100 ms, and scrolling down animates it fully off to -Height. For example,
                    // with height 60, scrolling down to 100 moves it to -60, and scrolling up to
                    // 90 brings it back to 0.
                    switch (currentDirection)
                    {
                        case ScrollDirection.Up:
                            {
                                if (AnimatableContainer.TranslationY < 0)
                                {
                                    AnimatableContainer.TranslateTo(0, 0, 100);
                                }
                                break;
                            }
                        case ScrollDirection.Down:
                            {
                                if (scrollY > AnimatableContainer.Height && AnimatableContainer.TranslationY > -AnimatableContainer.Height)
                                {
                                    AnimatableContainer.TranslateTo(0, -AnimatableContainer.Height, 100);
                                }
                                break;
                            }
                    }
                }
            }
            else
            {
                AnimatableContainer.TranslationY = 0;
            }
        }

        /// <summary>
        /// Awaits the owner's retry callback if one is configured; `async void` because it is an
        /// event handler.
        /// </summary>
        private async void HandleRetryTapped(object sender, EventArgs e)
        {
            if (ActOnRetry != null)
            {
                await ActOnRetry();
            }
        }

        #endregion

        #region LocalizableElement

        /// <summary>
        /// The literal strings are the catalog lookup keys; `GetString` supplies the text for the
        /// current language.
        /// </summary>
        public void ApplyLocalization(ICatalog catalog)
        {
            ErrorTitle.Text  = catalog.GetString("Impossibile caricare i risultati");
            ErrorText.Text   = catalog.GetString("Si è verificato un errore durante il caricamento dei risultati.");
            RetryText.Text   = catalog.GetString("Riprova");
            EmptyTitle.Text  = catalog.GetString("Nessun risultato trovato");
            EmptyText.Text   = catalog.GetString("Purtroppo in quest’area non sono presenti esercizi convenzionati, esplora la mappa o effettua una ricerca.");
        }

        #endregion

        #region Types

#pragma warning disable 8618
        /// <summary>
        /// Bindable state for the panel's XAML. Each setter raises `PropertyChanged` only when the
        /// value actually changes.
        /// </summary>
        public class Context : INotifyPropertyChanged
        {
            #region Fields

            private bool _IsLoading;
            private Command _DisposeCommand;
            private State _CurrentState;
            private ObservableCollection<DisplayListItem> _Retailers;

            #endregion

            #region Events

            public event PropertyChangedEventHandler PropertyChanged;

            #endregion

            #region Properties

            public bool IsLoading
            {
                get => _IsLoading;
                set
                {
                    if (_IsLoading == value)
                        return;

                    _IsLoading = value;
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Run by the panel when results succeed or a search completes. The panel only reads
            /// this property, so it stays null until something else assigns it.
            /// </summary>
            public Command DisposeCommand
            {
                get => _DisposeCommand;
                set
                {
                    if (Equals(_DisposeCommand, value))
                        return;

                    _DisposeCommand = value;
                    OnPropertyChanged();
                }
            }

            public State CurrentState
            {
                get => _CurrentState;
                set
                {
                    if (_CurrentState == value)
                        return;

                    _CurrentState = value;
                    OnPropertyChanged();
                }
            }

            public ObservableCollection<DisplayListItem> Retailers
            {
                get => _Retailers;
                set
                {
                    // Compares with `Equals`, so assigning the same collection instance raises no
                    // notification. Contents changes are reported by the collection itself.
                    if (Equals(Retailers, value))
                        return;

                    _Retailers = value;
                    OnPropertyChanged();
                }
            }

            #endregion

            #region Constructors

            /// <summary>
            /// Starts in the loading state with an empty, non-null list, so `ClearRetailers` and
            /// the null path of `Update` can call `Clear` right away.
            /// </summary>
            public Context()
            {
                CurrentState = State.Loading;
                IsLoading    = true;
                Retailers    = new ObservableCollection<DisplayListItem>();
            }

            #endregion

            #region Functions

            protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            #endregion
        }
#pragma warning restore 8618

        #endregion
    }
}
