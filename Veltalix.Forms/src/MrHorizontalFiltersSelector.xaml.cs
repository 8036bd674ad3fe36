/*
 * Shows a horizontal row of filter buttons built from arbitrary objects, and hands the chosen
 * objects to a callback once taps settle. Initialize wraps each object in a SelectableItem by
 * reading the named id and display properties through reflection, and stores the list in the
 * private Context that serves as binding context. The tap handler and the other methods read that
 * list back from CollectionView.ItemsSource. Each tap updates IsSelected according to
 * SelectionMode, records the time and starts ArbitrateSelection, which waits for a one-second
 * quiet period and then awaits the delegate given to Configure.
 */
using Veltalix.Core.ViewModels;
using Veltalix.Forms.Controls.Internal;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Veltalix.Forms
{
    public partial class MrHorizontalFiltersSelector : ContentView
    {
        #region details selection

        /// <summary>
        /// Time of the most recent tap that changed the selection, or null when no wait is pending.
        /// Each tap overwrites it, which pushes back the moment the callback fires.
        /// </summary>
        private DateTime? _selectionTimestamp = null;
        /// <summary>
        /// True while an ArbitrateSelection loop is running, so later taps only refresh the
        /// timestamp instead of starting a second loop.
        /// </summary>
        private bool _didStartDetection = false;
        /// <summary>
        /// Quiet period in milliseconds that must pass after the last tap before the callback runs.
        /// </summary>
        private const double _targetMs = 1000;
        /// <summary>
        /// True while the callback is being awaited. HandleItemTapped ignores taps during that
        /// time, so the selection cannot change under a running callback.
        /// </summary>
        private bool _selectionIsActing = false;

        #endregion

        public bool ShowScrollIndicator
        {
            get => (bool)GetValue(ShowScrollIndicatorProperty);
            set
            {
                // Returns early on an equal value so no redundant change event is raised. The
                // scroll bars themselves are switched in the property-changed callback of
                // ShowScrollIndicatorProperty.
                if (ShowScrollIndicator == value)
                    return;

                SetValue(ShowScrollIndicatorProperty, value);
                OnPropertyChanged();
            }
        }

        public SelectionMode SelectionMode
        {
            get => (SelectionMode)GetValue(SelectionModeProperty);
            set
            {
                // The mode is read by SetSelectedItems and HandleItemTapped at the moment they
                // run. Changing it does not touch the current selections.
                if (SelectionMode == value)
                    return;

                SetValue(SelectionModeProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Set by Configure and awaited by ArbitrateSelection with the list of selected underlying
        /// objects.
        /// </summary>
        private Func<IEnumerable<object>, Task> _actOnSelectionChanged;

        private Func<IEnumerable<object>, Task> ActOnSelectionChanged
        {
            get => _actOnSelectionChanged;
            set
            {
                if (Equals(ActOnSelectionChanged, value))
                    return;
                _actOnSelectionChanged = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// View model created in the constructor and used as the binding context. Initialize
        /// replaces its Items.
        /// </summary>
        private Context _ownContext;

        private Context OwnContext
        {
            get => _ownContext;
            set
            {
                if (Equals(_ownContext, value))
                    return;
                _ownContext = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Defaults to true. Because the callback runs only on a change, the default leaves the
        /// CollectionView's scroll bars at their own setting until the value is first changed.
        /// </summary>
        public static BindableProperty ShowScrollIndicatorProperty = BindableProperty.Create(
            "ShowScrollIndicator", typeof(bool), typeof(MrHorizontalFiltersSelector), true,
            BindingMode.TwoWay,
            null,
            (bindable, oldVal, newVal) =>
            {
                if (bindable is MrHorizontalFiltersSelector selector && newVal is bool show)
                {
                    // Both orientations are switched together, so hiding the indicator also hides
                    // the vertical bar.
                    selector.CollectionView.HorizontalScrollBarVisibility = show
                        ? ScrollBarVisibility.Default
                        : ScrollBarVisibility.Never;
                    selector.CollectionView.VerticalScrollBarVisibility = show
                        ? ScrollBarVisibility.Default
                        : ScrollBarVisibility.Never;
                }
            }
        );

        /// <summary>
        /// Defaults to None. In that mode a tap only clears the tapped item and no callback fires.
        /// </summary>
        public static BindableProperty SelectionModeProperty = BindableProperty.Create(
            "SelectionMode", typeof(SelectionMode), typeof(MrHorizontalFiltersSelector), SelectionMode.None,
            BindingMode.TwoWay,
            null,
            (bindable, oldVal, newVal) => _ = bindable as MrHorizontalFiltersSelector is MrHorizontalFiltersSelector &&
                                              newVal is SelectionMode mode
        );

        #region public methods

        public MrHorizontalFiltersSelector()
        {
            // InitializeComponent must run first so that CollectionView exists before its layout
            // is set below.
            InitializeComponent();
            OwnContext = new Context();
            BindingContext = OwnContext;
            // A horizontal linear layout puts the buttons in one scrolling row. With snapping off,
            // scrolling stops wherever the user lets go.
            var itemsLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);
            CollectionView.ItemsLayout = itemsLayout;
            itemsLayout.SnapPointsType = SnapPointsType.None; // SNAP
        }

        /// <summary>
        /// Must be called before the first tap that leads to a callback. Otherwise
        /// ArbitrateSelection invokes a null delegate, and the resulting exception is caught and
        /// dropped.
        /// </summary>
        public void Configure(Func<IEnumerable<object>, Task> actOnSelectionChanged)
        {
            ActOnSelectionChanged = actOnSelectionChanged;
        }

        /// <summary>
        /// Replaces the whole item list; every new item starts unselected and no callback is
        /// raised. Example: three objects with Code as id and Label as display give items with Id
        /// from Code and Name from Label, IsFirst on the first and IsLast on the third.
        /// </summary>
        public void Initialize(IEnumerable<object> items, string idPropertyName, string displayPropertyName)
        {
            IEnumerable<SelectableItem> selectableItems = items.ToSelectableItems(idPropertyName, displayPropertyName);
            OwnContext.Items = new ObservableCollection<SelectableItem>(selectableItems);
        }

        public void SetSelectedItems(Func<object, bool> isSelectedPredicate)
        {
            // In None mode every item is left untouched. A null predicate clears every item.
            // Selection is set directly here, so no timestamp is recorded and no callback fires.
            if (SelectionMode != SelectionMode.None)
            {
                // Example with a predicate matching the first and third of four items: Multiple
                // mode selects those two and clears the others, while Single mode selects only the
                // first.
                IEnumerable<SelectableItem> collection = ((IEnumerable<SelectableItem>)CollectionView.ItemsSource);
                int numberOfSelectedItems = 0;
                foreach (SelectableItem sItem in collection)
                {
                    // Only items selected earlier in this pass are counted. In Single mode, this
                    // means that once any item is selected, every later item is cleared, so the
                    // first item matching the predicate wins.
                    if (SelectionMode == SelectionMode.Single && numberOfSelectedItems == 0 ||
                        SelectionMode == SelectionMode.Multiple)
                    {
                        sItem.IsSelected = isSelectedPredicate?.Invoke(sItem.Item) ?? false;
                        if (sItem.IsSelected)
                            numberOfSelectedItems++;
                    }
                    else
                    {
                        sItem.IsSelected = false;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a new list of the underlying objects of the selected items, or an empty list
        /// when none are selected. It returns null when ItemsSource is null, or when the cast fails
        /// and the exception is caught.
        /// </summary>
        public IEnumerable<object> GetSelectedItems()
        {
            try
            {
                IEnumerable<SelectableItem> collection = ((IEnumerable<SelectableItem>)CollectionView.ItemsSource);
                if (collection != null)
                {
                    return (collection?.Where(item => item.IsSelected).Select(item => item.Item)).ToList();
                }
            }
            catch (Exception)
            {
            }

            return null;
        }


        #endregion

        #region events handling

        /// <summary>
        /// Debounces taps. Only the first call of a burst runs the loop; later calls find
        /// _didStartDetection set and return at once. Example: taps at 0 ms and 600 ms keep the
        /// loop polling every 100 ms until more than 1000 ms have passed since the 600 ms tap. The
        /// callback then runs once, around 1600 to 1700 ms, with the final selection.
        /// </summary>
        private async void ArbitrateSelection()
        {
            if (!_didStartDetection)
            {
                _didStartDetection = true;
                if (_selectionTimestamp.HasValue)
                {
                    var msDiff = (DateTime.Now - _selectionTimestamp.Value).TotalMilliseconds;

                    // The timestamp is re-read after each 100 ms delay, so a tap during the wait
                    // extends it. The loop stops early if the timestamp becomes null.
                    while (msDiff <= _targetMs)
                    {
                        await Task.Delay(100);

                        if (!_selectionTimestamp.HasValue)
                            break;

                        msDiff = (DateTime.Now - _selectionTimestamp.Value).TotalMilliseconds;
                    }

                    // Taps are blocked and the timestamp is cleared before the callback runs. Taps
                    // arriving during the await are therefore ignored rather than starting a new
                    // wait.
                    _selectionIsActing = true;
                    _selectionTimestamp = null;

                    try
                    {
                        IEnumerable<SelectableItem> collection = ((IEnumerable<SelectableItem>)CollectionView.ItemsSource);
                        if (collection != null)
                        {
                            // The payload reflects the selection at the end of the quiet period,
                            // not at the first tap.
                            List<object> payload = (collection?.Where(item => item.IsSelected).Select(item => item.Item))?.ToList();
                            // Exceptions thrown by the callback are caught and dropped, so the
                            // flags below are still reset.
                            await ActOnSelectionChanged(payload);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // Reset on every path, including when no timestamp was set, so the next tap can
                // start a new loop.
                _didStartDetection = false;
                _selectionIsActing = false;
            }
        }

        /// <summary>
        /// Acts only when the tap's parameter is a SelectableItem; any other parameter is ignored.
        /// </summary>
        void HandleItemTapped(object sender, EventArgs e)
        {
            if (_selectionIsActing)
                return;

            if (e is TappedEventArgs tappedArgs)
            {
                var paramItem = tappedArgs.Parameter;
                if (paramItem is SelectableItem itemTapped)
                {
                    IEnumerable<SelectableItem> collection = ((IEnumerable<SelectableItem>)CollectionView.ItemsSource);

                    switch (SelectionMode)
                    {
                        case SelectionMode.Multiple:
                            try
                            {
                                // If ANY is hit.
                                if (itemTapped.Id == ApiCollectionViewModel.ANY_OPTION)
                                {
                                    // Selects every item whose Id equals ANY_OPTION and clears all
                                    // others. ToList forces the lazy Select to run, since its
                                    // lambda does the assignments. Tapping ANY again keeps it
                                    // selected, because nothing is toggled here.
                                    if (collection != null)
                                        _ = collection.Select(item => item.IsSelected = item.Id == ApiCollectionViewModel.ANY_OPTION).ToList();
                                }
                                else
                                {
                                    // Toggle selection.
                                    itemTapped.IsSelected = !itemTapped.IsSelected;
                                    // Example: with ANY selected, tapping filter A selects A, the
                                    // count becomes 2 and ANY is cleared, leaving only A. Tapping
                                    // A again clears it, the count drops to 0 and ANY is selected
                                    // again.
                                    if (collection != null)
                                    {
                                        // When other items are selected, the 'any' option must not stay selected.
                                        int nSelected = collection.Count(it => it.IsSelected);
                                        if (nSelected > 0)
                                        {
                                            bool hasSelectedAnyOption = collection.Any(it => it.Id == ApiCollectionViewModel.ANY_OPTION && it.IsSelected);
                                            if (hasSelectedAnyOption)
                                            {
                                                _ = collection.Select(item =>
                                                {
                                                    if (item.Id == ApiCollectionViewModel.ANY_OPTION)
                                                    {
                                                        item.IsSelected = false;
                                                    }

                                                    return item;
                                                }).ToList();
                                            }
                                        }
                                        else if (!collection.Any(item => item.IsSelected))
                                        { // No item is selected, so I gotta pick the 'any'
                                            _ = collection.Select(item => item.IsSelected = item.Id == ApiCollectionViewModel.ANY_OPTION).ToList();
                                        }
                                    }
                                }
                            }
                            catch (Exception)
                            {
                            }

                            break;

                        case SelectionMode.Single:
                            try
                            {
                                // Tapping the already selected item keeps it selected, so in
                                // Single mode a tap cannot clear the last choice.
                                if (collection != null)
                                {
                                    // Compared by reference, so exactly one item stays selected
                                    // even when two items share an Id.
                                    // Only the hit one is selected.
                                    if (collection != null)
                                        _ = collection.Select(item => item.IsSelected = item == itemTapped).ToList();
                                }
                            }
                            catch (Exception)
                            {
                            }

                            break;

                        case SelectionMode.None:
                            // This should be a disabled button, so, it does nothing.
                            itemTapped.IsSelected = false;
                            break;
                    }

                    // Every Single or Multiple tap restarts the quiet period, even when the
                    // selection did not change, as when ANY is tapped twice.
                    if (SelectionMode != SelectionMode.None)
                    {
                        _selectionTimestamp = DateTime.Now;
                        ArbitrateSelection();
                    }
                }
            }
        }

        /// <summary>
        /// Clears every item without recording a timestamp, so no callback fires. Failures while
        /// reading ItemsSource are caught and ignored.
        /// </summary>
        public void ClearSelection()
        {
            try
            {
                IEnumerable<SelectableItem> collection = ((IEnumerable<SelectableItem>)CollectionView.ItemsSource);
                if (collection != null)
                {
                    _ = collection.Select(item => item.IsSelected = false).ToList();
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region style transform type and extension methods

        /// <summary>
        /// Wraps one source object with the id and display text read from it, plus selection and
        /// position flags that the style and margin properties derive from.
        /// </summary>
        internal class SelectableItem :
            INotifyPropertyChanged
        {
            private string _id;
            private object _item;
            private bool _isSelected;
            private string _name;
            private bool _isFirst;
            private bool _isLast;

            public event PropertyChangedEventHandler PropertyChanged;

            public string Id
            {
                get => _id;
                set
                {
                    if (string.Equals(_id, value, StringComparison.Ordinal))
                        return;

                    _id = value;
                    OnPropertyChanged();
                }
            }

            public object Item
            {
                get => _item;
                set
                {
                    if (Equals(_item, value))
                        return;

                    _item = value;
                    OnPropertyChanged();
                }
            }

            public bool IsSelected
            {
                get => _isSelected;
                set
                {
                    if (_isSelected == value)
                        return;

                    _isSelected = value;
                    // The two style properties are computed from IsSelected and have no setters,
                    // so they are announced here to make bound buttons restyle.
                    OnPropertyChanged(nameof(ButtonViewStyle));
                    OnPropertyChanged(nameof(ButtonTextStyle));
                    OnPropertyChanged();
                }
            }

            public string Name
            {
                get => _name;
                set
                {
                    if (string.Equals(_name, value, StringComparison.Ordinal))
                        return;

                    _name = value;
                    OnPropertyChanged();
                }
            }

            public bool IsFirst
            {
                get => _isFirst;
                set
                {
                    if (_isFirst == value)
                        return;

                    _isFirst = value;
                    // ButtonMargin is computed from IsFirst and IsLast, so it is announced
                    // whenever either flag changes.
                    OnPropertyChanged(nameof(ButtonMargin));
                    OnPropertyChanged();
                }
            }

            public bool IsLast
            {
                get => _isLast;
                set
                {
                    if (_isLast == value)
                        return;

                    _isLast = value;
                    OnPropertyChanged(nameof(ButtonMargin));
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// Styles are looked up in the application resources on each read, so these four keys
            /// are expected to be present there.
            /// </summary>
            public Style ButtonViewStyle =>
                !IsSelected
                    ? (Style)Application.Current.Resources["UnselectedFilterButtonViewStyle"]
                    : (Style)Application.Current.Resources["SelectedFilterButtonViewStyle"];

            public Style ButtonTextStyle =>
                !IsSelected
                    ? (Style)Application.Current.Resources["UnselectedFilterButtonTextStyle"]
                    : (Style)Application.Current.Resources["SelectedFilterButtonTextStyle"];

            /// <summary>
            /// Thickness(8, 16) gives 8 left and right and 16 top and bottom, the same as the
            /// IsLast value. Only the first item differs, with 16 on the left. An item that is both
            /// first and last gets the first-item margin.
            /// </summary>
            public Thickness ButtonMargin =>
                !IsFirst
                    ? !IsLast
                        ? new Thickness(8, 16)
                        : new Thickness(8, 16, 8, 16)
                    : new Thickness(16, 16, 8, 16);

            protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Binding context of the control. It starts with an empty list, so bindings see no items
        /// rather than null before Initialize runs.
        /// </summary>
        internal class Context :
            INotifyPropertyChanged
        {
            private ObservableCollection<SelectableItem> _items;

            public event PropertyChangedEventHandler PropertyChanged;

            public ObservableCollection<SelectableItem> Items
            {
                get => _items;
                set
                {
                    if (Equals(Items, value))
                        return;

                    _items = value;
                    OnPropertyChanged();
                }
            }

            public Context()
            {
                Items = new ObservableCollection<SelectableItem>();
            }

            protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }

    /// <summary>
    /// Extension methods that turn arbitrary objects into SelectableItem instances by reading their
    /// properties through reflection.
    /// </summary>
    internal static class MrHorizontalFiltersSelectorXform
    {
        #region style transform methods

        private static MrHorizontalFiltersSelector.SelectableItem ToSelectableItem(this object item,
            string idPropertyName, string displayPropertyName, bool isFirst = false, bool isLast = false)
        {
            // Only public properties are found, matched by exact, case-sensitive name. A missing
            // id property or a null value gives a null Id; a missing display property or a null
            // value gives the text ".".
            PropertyInfo[] properties = item.GetType().GetProperties();
            string selectableId = properties.FirstOrDefault(p => p.Name == idPropertyName)?.GetValue(item)?.ToString();
            string selectableDisplayText = properties.FirstOrDefault(p => p.Name == displayPropertyName)?.GetValue(item)
                ?.ToString() ?? ".";
            return new MrHorizontalFiltersSelector.SelectableItem
            {
                Id = selectableId,
                Name = selectableDisplayText,
                Item = item,
                IsSelected = false,
                IsFirst = isFirst,
                IsLast = isLast
            };
        }

        internal static IEnumerable<MrHorizontalFiltersSelector.SelectableItem> ToSelectableItems(
            this IEnumerable<object> items, string idPropertyName, string displayPropertyName)
        {
            // The sequence is lazy and calls items.Count() for each element, so the source must
            // yield the same elements on every enumeration. Example with three items: index 0 gets
            // IsFirst and index 2, equal to 3 - 1, gets IsLast. A single item gets both flags.
            return items.Select((item, index) =>
                item.ToSelectableItem(idPropertyName, displayPropertyName, index == 0,
                    index == items.Count() - 1));
        }

        #endregion
    }
}
