/*
 * Shows a scrollable list of online services with a search box, a two-segment switch, a header
 * that slides away while scrolling, and loading, empty and error states. Configure wires in the
 * controller's callbacks and must run before the list can load further pages. Initialize, Update,
 * Insert and Clear then push data into the bound Context's OnlineServices collection, which also
 * drives infinite scrolling. A spacing row at index 0 is kept as tall as the header laid over the
 * list, so items start below it. Scroll events move AnimatableContainer and toggle the nav bar,
 * and list taps are ignored while an earlier tap callback is still awaited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Veltalix.Forms;
using Veltalix.Forms.Model;
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.ViewModel;
using Veltalix.Model.Core;
using DownUpEventArgs = MR.Gestures.DownUpEventArgs;
using NGettext;
using TalvoTia.ViewModel;
using VueSharp;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Extended;
using DisplayOnlineService = TalvoTia.ViewModel.DisplayOnlineService;
using DisplayCategory = Veltalix.Forms.ViewModel.DisplayCategory;
namespace TalvoTia.Ux
{
    public partial class OnlineServicesPresenter : ContentView, Presenter, LocalizableElement, OverlayHost
    {
        /// <summary>
        /// The ScrollY of the previous scroll event. It is null until the first event, and
        /// HandleListScrolled compares against it to find the direction.
        /// </summary>
        private double? _latestScrollY;
        private Context _ownContext;
        private Action<string> _actOnEntryTextChanged;
        private Action _actOnCloseContext;
        private Func<DisplayOnlineService, Task> _actOnOnlineServiceTapped;
        private Func<Task> _actOnRetry;
        /// <summary>
        /// Backs IsActing, which HandleOnlineServiceTapped sets while a tap callback is awaited so
        /// that further taps are dropped.
        /// </summary>
        private bool _isActing;
        /// <summary>
        /// Backs IsUserInteractedList, which is true between a touch down and the next touch up on
        /// the list.
        /// </summary>
        private bool _isUserInteractedList;

        /// <summary>
        /// This and the properties below raise OnPropertyChanged only when the stored value
        /// actually changes, so assigning the same value again notifies nothing.
        /// </summary>
        private Context OwnContext
        {
            get => _ownContext;
            set
            {
                if (_ownContext == value)
                {
                    return;
                }

                _ownContext = value;
                OnPropertyChanged(nameof(OwnContext));
            }
        }
        private Action<string> ActOnEntryTextChanged
        {
            get => _actOnEntryTextChanged;
            set
            {
                if (_actOnEntryTextChanged == value)
                {
                    return;
                }

                _actOnEntryTextChanged = value;
                OnPropertyChanged(nameof(ActOnEntryTextChanged));
            }
        }

        private Action ActOnCloseContext
        {
            get => _actOnCloseContext;
            set
            {
                if (_actOnCloseContext == value)
                {
                    return;
                }

                _actOnCloseContext = value;
                OnPropertyChanged(nameof(ActOnCloseContext));
            }
        }

        private Func<DisplayOnlineService, Task> ActOnOnlineServiceTapped
        {
            get => _actOnOnlineServiceTapped;
            set
            {
                if (_actOnOnlineServiceTapped == value)
                {
                    return;
                }

                _actOnOnlineServiceTapped = value;
                OnPropertyChanged(nameof(ActOnOnlineServiceTapped));
            }
        }

        private Func<Task> ActOnRetry
        {
            get => _actOnRetry;
            set
            {
                if (_actOnRetry == value)
                {
                    return;
                }

                _actOnRetry = value;
                OnPropertyChanged(nameof(ActOnRetry));
            }
        }

        private bool IsActing
        {
            get => _isActing;
            set
            {
                if (_isActing == value)
                {
                    return;
                }

                _isActing = value;
                OnPropertyChanged(nameof(IsActing));
            }
        }
        
        private bool IsUserInteractedList
        {
            get => _isUserInteractedList;
            set
            {
                if (_isUserInteractedList == value)
                {
                    return;
                }

                _isUserInteractedList = value;
                OnPropertyChanged(nameof(IsUserInteractedList));
            }
        }
        
        /// <summary>
        /// Exposes the Root layout as the container that overlays are added to, as the OverlayHost
        /// contract requires.
        /// </summary>
        public AbsoluteLayout OverlayContainer => Root;

        public OnlineServicesPresenter()
        {
            InitializeComponent();
            // Extends the footer's bottom padding by the tab bar height and button shift so the
            // last rows are not hidden behind the tab bar. For example, a bottom padding of 16, a
            // bar of 50 and a shift of 10 give 76.
            var padding = ListFooterGrid.Padding.Bottom + StaticUi.TAB_BAR_HEIGHT + StaticUi.TAB_BAR_BUTTON_SHIFT_Y;
            ListFooterGrid.Padding = new Thickness(ListFooterGrid.Padding.Left, ListFooterGrid.Padding.Top, ListFooterGrid.Padding.Right, padding);
            // The Context must exist before anything else, because every other method reads
            // OwnContext. It also becomes the binding source for the XAML.
            OwnContext = new Context();
            BindingContext = OwnContext;
        }

        /// <summary>
        /// Stores the controller callbacks and hooks the segment switch and search box to the local
        /// handlers. Calling it again replaces the stored callbacks and reassigns the
        /// infinite-scroll delegates.
        /// </summary>
        internal void Configure(Action actOnCloseContext, 
                                Action<string> actOnEntryTextChanged, 
                                Func<DisplayOnlineService, Task> actOnOnlineServiceTapped,
                                Func<Task<IEnumerable<DisplayOnlineService>>> actOnLoadMoreServices,
                                Func<Task> actOnRetry)
        {
            ActOnRetry = actOnRetry;
            ActOnCloseContext = actOnCloseContext;
            ActOnEntryTextChanged = actOnEntryTextChanged;
            ActOnOnlineServiceTapped = actOnOnlineServiceTapped;
            MapContextTarget.Configure(HandleContextSegmentChanged);
            OnlineServiceSearch.Configure(HandleTextChanged);
            ConfigureInfiniteScrolling(actOnLoadMoreServices);
        }

        /// <summary>
        /// Sets the nav bar subtitle to the plan name and refreshes the spacing row. That refresh
        /// only does something if layout has happened and the list already holds items.
        /// </summary>
        internal void Initialize(IEnumerable<DisplayCategory> categories, 
                                 OnlineServiceFilterConfiguration filterConfiguration, 
                                 string userPlanName)
        {
            OnlineServicesNavBar.Subtitle = userPlanName;
            CheckAndMakeSpacingRow();
        }
        
        /// <summary>
        /// Runs the basic Initialize first, then replaces the whole list with the given items.
        /// </summary>
        internal void Initialize(IEnumerable<DisplayCategory> categories, 
                                 OnlineServiceFilterConfiguration filterConfiguration, 
                                 IEnumerable<DisplayListItem> onlineServices,
                                 string userPlanName)
        {
            Initialize(categories, filterConfiguration, userPlanName);
            Update(onlineServices);
        }

        internal void Update(string userPlanName)
        {
            OnlineServicesNavBar.Subtitle = userPlanName;
        }

        internal void Update(Segment segment)
        {
            MapContextTarget.SelectedValue = segment;
        }

        /// <summary>
        /// Appends after the existing items without clearing them and without touching the spacing
        /// row. A null or empty sequence is ignored.
        /// </summary>
        internal void Insert(IEnumerable<DisplayListItem> onlineServices)
        {
            if (onlineServices != null && onlineServices.Count() > 0)
            {
                OwnContext.OnlineServices.AddRange(onlineServices);
            }
        }

        /// <summary>
        /// Removes every item, including the spacing row. The next CheckAndMakeSpacingRow on a
        /// non-empty list inserts a fresh one.
        /// </summary>
        internal void Clear()
        {
            OwnContext.OnlineServices.Clear();
        }

        internal void Update(bool enableSearch)
        {
            OnlineServiceSearch.IsEnabled = enableSearch;
        }
        
        /// <summary>
        /// Replaces the list. For null or empty input the list stays empty and gets no spacing row,
        /// so the empty state has nothing above it.
        /// </summary>
        internal void Update(IEnumerable<DisplayListItem> onlineServices)
        {
            OwnContext.OnlineServices.Clear();
            
            if (onlineServices != null && onlineServices.Count() > 0)
            {
                OwnContext.OnlineServices.AddRange(onlineServices);
                CheckAndMakeSpacingRow();
            }
        }
        
        /// <summary>
        /// Only the current search text is captured into the filter configuration.
        /// </summary>
        internal OnlineServiceFilterConfiguration GetFilterConfiguration()
        {
            return new OnlineServiceFilterConfiguration(OnlineServiceSearch.GetText());
        }

        /// <summary>
        /// Every listed state except Loading ends the loading indicator, Loading restarts it, and
        /// Loaded also resizes or adds the spacing row. CurrentState is then set for any value,
        /// listed or not, through ToSquidState.
        /// </summary>
        internal void Update(ControlState state)
        {
            switch (state)
            {
                case ControlState.Loaded:
                    CheckAndMakeSpacingRow();
                    DestroyLoading();
                    break;

                case ControlState.NoData:
                    DestroyLoading();
                    break;

                case ControlState.Error:
                    DestroyLoading();
                    break;
                
                case ControlState.Loading:
                    ResumeLoading();
                    break;
            }
            OwnContext.CurrentState = state.ToSquidState();
        }

        internal void StopLoading()
        {
            OwnContext.IsLoading = false;
        }

        internal void ResumeLoading()
        {
            OwnContext.IsLoading = true;
        }

        /// <summary>
        /// Stops loading first, then runs the bound DisposeCommand if one has been set on the
        /// Context.
        /// </summary>
        internal void DestroyLoading()
        {
            StopLoading();
            
            OwnContext.DisposeCommand?.Execute(null);
        }

        /// <summary>
        /// HandleInfiniteScrollCanLoadMore reads this state, so the controller must set CanLoadMore
        /// before the list will ask for another page.
        /// </summary>
        public void SetInfiniteScrollingState(InfiniteScrollingState value)
        {
            OwnContext.InfiniteScrollingState = value;
        }

        /// <summary>
        /// Keeps a spacing row first in a non-empty list, as high as the header laid over the
        /// list, so the first service starts below the header. Before layout it does nothing.
        /// </summary>
        private void CheckAndMakeSpacingRow()
        {
            // A height of zero or less means the header has not been laid out yet, and an empty
            // list needs no spacing row.
            if (AnimatableContainer.Height <= 0 || OwnContext.OnlineServices.Count == 0)
            {
                return;
            }

            // An existing spacing row is resized rather than duplicated. For example, a header 120
            // high gives the row a height of 120, whether it is reused or newly inserted.
            if (OwnContext.OnlineServices[0] is DisplaySpacingRow spacingRow)
            {
                spacingRow.Height = AnimatableContainer.Height;
            }
            else
            {
                OwnContext.OnlineServices.Insert(0, new DisplaySpacingRow { Height = AnimatableContainer.Height });
            }
        }
        
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            
            // Skips the work when the header control is missing or still reports the unlaid-out
            // height of -1. Otherwise the header's real height is known and the spacing row is
            // matched to it.
            if (AnimatableContainer == null || AnimatableContainer.Height == -1)
            {
                return;
            }
            CheckAndMakeSpacingRow();
        }

        /// <summary>
        /// Looks up each visible text by its Italian source string, and the catalog returns the
        /// translation for the current language.
        /// </summary>
        public void ApplyLocalization(ICatalog catalog)
        {
            OnlineServiceSearch.SetPlaceholder(catalog.GetString("Cerca servizi online"));
            MapContextTarget.LeftSegmentText = catalog.GetString("Vicino a te");
            MapContextTarget.RightSegmentText = catalog.GetString("Servizi online");
            OutOfStockText.Text = catalog.GetString("Non ci sono altri Servizi online da mostrare");
            ErrorTitle.Text = catalog.GetString("Impossibile caricare i risultati");
            ErrorText.Text = catalog.GetString("Si è verificato un errore durante il caricamento dei risultati.");
            RetryText.Text = catalog.GetString("Riprova");
            EmptyTitle.Text = catalog.GetString("Nessun risultato trovato");
            EmptyText.Text = catalog.GetString("Purtroppo in quest’area non sono presenti esercizi convenzionati, esplora la mappa o effettua una ricerca.");
            OnlineServicesNavBar.Title = catalog.GetString("Servizi online");
        }
        
        /// <summary>
        /// Lets the collection ask whether more may load and fetch the next page through the
        /// controller's callback.
        /// </summary>
        private void ConfigureInfiniteScrolling(Func<Task<IEnumerable<DisplayOnlineService>>> actOnLoadMoreServices)
        {
            OwnContext.OnlineServices.OnCanLoadMore = HandleInfiniteScrollCanLoadMore;
            OwnContext.OnlineServices.OnLoadMore = async () =>
            {
                return await actOnLoadMoreServices();
            };
        }

        private bool HandleInfiniteScrollCanLoadMore()
        {
            return OwnContext.InfiniteScrollingState == InfiniteScrollingState.CanLoadMore;
        }

        /// <summary>
        /// The old text is dropped, and only the new text is forwarded to the entry-changed
        /// callback.
        /// </summary>
        private void HandleTextChanged(string oldText, string newText)
        {
            ActOnEntryTextChanged?.Invoke(newText);
        }

        /// <summary>
        /// Only picking the left segment reaches the controller, through the close callback. The
        /// right segment is the list already on screen.
        /// </summary>
        private void HandleContextSegmentChanged(Segment segment)
        {
            if (segment == Segment.Left)
            {
                ActOnCloseContext?.Invoke();
            }
        }
        
        /// <summary>
        /// This is an async void event handler, so the finally block is what resets IsActing when
        /// the awaited callback ends or throws.
        /// </summary>
        private async void HandleOnlineServiceTapped(object sender, ItemTappedEventArgs e)
        {
            if (IsActing)
            {
                return;
            }
            IsActing = true;
            try
            {
                // Items that are not services, such as the spacing row, are ignored when tapped.
                if (e.Item is DisplayOnlineService displayOnlineService)
                {
                    if (ActOnOnlineServiceTapped != null)
                    {
                        await ActOnOnlineServiceTapped(displayOnlineService);
                    }
                }
            }
            finally
            {
                // Runs even if the callback throws, so later taps are still handled.
                IsActing = false;
            }
        }
        
        private void HandleListScrolled(object sender, ScrolledEventArgs e)
        {
            var latestScrollY = e.ScrollY; 
            ScrollDirection direction;
            // Compares the new offset with the previous one, or with 0 on the first event. For
            // example, going from 40 to 55 is Down, from 55 to 40 is Up, and no change is None.
            if (_latestScrollY != null)
            {
                direction = latestScrollY > _latestScrollY
                        ? ScrollDirection.Down
                        : latestScrollY < _latestScrollY
                                ? ScrollDirection.Up
                                : ScrollDirection.None;
            }
            else
            {
                direction = latestScrollY > 0
                        ? ScrollDirection.Down
                        : latestScrollY < 0
                                ? ScrollDirection.Up
                                : ScrollDirection.None;
            }
            
            
            _latestScrollY = latestScrollY;
            
            // Offsets of 0 or below fall to the else branch, which resets the header.
            if (latestScrollY > 0)
            {
                // Within the header's height the header follows the scroll one to one. For
                // example, with ScrollY 30 and a header of 120 it moves to -30. On the way up it
                // only moves when it is hidden further than the offset, which pulls it back down.
                if (latestScrollY <= AnimatableContainer.Height)
                {
                    if (direction == ScrollDirection.Down
                        || (direction == ScrollDirection.Up
                            && AnimatableContainer.TranslationY < -latestScrollY))
                    {
                        AnimatableContainer.TranslationY = -latestScrollY;
                        return;
                    }
                }
                else
                {
                    // Past the header's height, scrolling up with any part of the header hidden
                    // hides the nav bar and slides the header fully back in over 100 ms.
                    switch (direction)
                    {
                        case ScrollDirection.Up:
                            if (AnimatableContainer.TranslationY < 0)
                            {
                                OnlineServicesNavBar.IsVisible = false;
                                AnimatableContainer.TranslateTo(0, 0, 100);
                                return;
                            }

                            break;
                        case ScrollDirection.Down:
                            // Scrolling down past the header while it is not fully hidden shows
                            // the nav bar transparent, then slides the header up by its full
                            // height. The two TranslateTo and FadeTo calls are not awaited, so
                            // after 50 ms the 75 ms fade overlaps the 100 ms slide.
                            if (latestScrollY > AnimatableContainer.Height
                                && AnimatableContainer.TranslationY > -AnimatableContainer.Height)
                            {
                                OnlineServicesNavBar.Opacity = 0;
                                OnlineServicesNavBar.IsVisible = true;

                                MainThread.InvokeOnMainThreadAsync(async () =>
                                {
                                    AnimatableContainer.TranslateTo(0, -AnimatableContainer.Height, 100);
                                    await Task.Delay(50);
                                    OnlineServicesNavBar.FadeTo(1, 75);
                                });
                                return;
                            }
                            break;
                    }
                }
            }
            else
            {
                // At or above the top of the list, the header snaps into place and the nav bar is
                // hidden.
                AnimatableContainer.TranslationY = 0;
                OnlineServicesNavBar.IsVisible = false;
            }
        }
        
        /// <summary>
        /// A touch up marks the end of the user's interaction with the list.
        /// </summary>
        private void HandleOnlineServiceListUp(object sender, DownUpEventArgs e)
        {
            IsUserInteractedList = false;
        }

        /// <summary>
        /// A touch down marks the start of the user's interaction with the list.
        /// </summary>
        private void HandleOnlineServiceListDown(object sender, DownUpEventArgs e)
        {
            IsUserInteractedList = true;
        }
        
        /// <summary>
        /// Forwards the retry tap to the configured callback if there is one, and awaits it.
        /// </summary>
        private async void HandleRetryTapped(object sender, EventArgs e)
        {
            if (ActOnRetry != null)
            {
                await ActOnRetry();
            }
        }
    }
}
