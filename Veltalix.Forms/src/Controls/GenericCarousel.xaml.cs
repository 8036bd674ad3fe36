/*
 * A horizontal carousel that snaps to items. It is built on a CollectionView with a page
 * indicator, plus shimmer and error placeholder areas whose sizes follow the bindable properties
 * below. ItemsSource is copied into a private Context, and the CollectionView binds to it; the
 * same Context also holds the loading flag and the squid state that the layout binds to.
 * Initialize and Update do their work on the main thread. Each scroll stamps a time and starts
 * Detect, which waits until the finger is up and 500 ms have passed since the last scroll or
 * release, then reports the visible item.
 */
using System.ComponentModel;
using System;
using Xamarin.Forms;
using System.Collections;
using System.Timers;
using Xamarin.Essentials;
using System.Collections.Generic;
using Veltalix.Forms.Model;
using Veltalix.Forms.Controls.Internal;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms.StateSquid;

namespace Veltalix.Forms.Controls
{
    public partial class GenericCarousel : Core.SquidContentView
    {
        /// <summary>
        /// Setting a template also sizes the CollectionView: one instance of the template's content
        /// is created only to read its HeightRequest, so the carousel is as tall as the template
        /// declares (-1, the auto value, if it declares none).
        /// </summary>
        public static BindableProperty ItemTemplateProperty = BindableProperty.Create(
            propertyName: "ItemTemplate",
            returnType: typeof(DataTemplate),
            defaultValue: default(DataTemplate),
            declaringType: typeof(GenericCarousel),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                // A null template does not match the pattern, so clearing the property leaves the
                // previous template on the CollectionView.
                if (bindable is GenericCarousel v && newVal is DataTemplate d)
                {
                    v.CollectionView.ItemTemplate = d;

                    v.CollectionView.HeightRequest = (d.CreateContent() as View).HeightRequest;
                }
            }
        );
        /// <summary>
        /// A null collection does not match the pattern below, so clearing ItemsSource leaves the
        /// old items displayed.
        /// </summary>
        public static BindableProperty ItemsSourceProperty = BindableProperty.Create(
            propertyName: "ItemsSource",
            returnType: typeof(ICollection),
            defaultValue: default(ICollection),
            declaringType: typeof(GenericCarousel),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                if (bindable is GenericCarousel v && newVal is ICollection ic)
                {
                    // The collection is kept on OwnContext because Detect indexes into it to find
                    // the snapped item.
                    v.OwnContext.ItemsSource = ic;

                    var binding = new Binding
                    {
                        Source = v.OwnContext,
                        Path = "ItemsSource",
                        Mode = BindingMode.TwoWay
                    };

                    // SetBinding replaces any earlier binding on this property, so rebinding on
                    // every change leaves exactly one binding to the context.
                    v.CollectionView.SetBinding(ItemsView.ItemsSourceProperty, binding);
                }
            }
        );
        /// <summary>
        /// Both scroll bar axes follow the one flag, even though the layout only scrolls
        /// horizontally.
        /// </summary>
        public static BindableProperty ShowScrollIndicatorProperty = BindableProperty.Create(
            propertyName: "ShowScrollIndicator",
            returnType: typeof(bool),
            defaultValue: true,
            declaringType: typeof(GenericCarousel),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                if (bindable is GenericCarousel v && newVal is bool visible)
                {
                    v.CollectionView.HorizontalScrollBarVisibility = visible
                        ? ScrollBarVisibility.Default
                        : ScrollBarVisibility.Never;

                    v.CollectionView.VerticalScrollBarVisibility = visible
                        ? ScrollBarVisibility.Default
                        : ScrollBarVisibility.Never;
                }
            }
        );
        /// <summary>
        /// The shimmer and error areas always receive the same height, so switching between loading
        /// and error does not resize the control; the default is 200.
        /// </summary>
        public static BindableProperty ShimmerAreaHeightProperty = BindableProperty.Create(
            propertyName: "ShimmerAreaHeight",
            returnType: typeof(double),
            defaultValue: 200d,
            declaringType: typeof(GenericCarousel),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                if (bindable is GenericCarousel v)
                {
                    v.MyShimmerArea.HeightRequest =
                            (double)newVal;
                    v.MyErrorArea.HeightRequest =
                            (double)newVal;
                }
            }
        );
        /// <summary>
        /// Like the height, one margin is applied to both the shimmer and the error area.
        /// </summary>
        public static BindableProperty ShimmerAreaMarginProperty = BindableProperty.Create(
            propertyName: "ShimmerAreaMargin",
            returnType: typeof(Thickness),
            defaultValue: new Thickness(0),
            declaringType: typeof(GenericCarousel),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                if (bindable is GenericCarousel v)
                {
                    v.MyShimmerArea.Margin =
                            (Thickness)newVal;
                    v.MyErrorArea.Margin =
                            (Thickness)newVal;
                }
            }
        );
        /// <summary>
        /// Width of the large placeholder item, shared by the shimmer and error layouts; defaults
        /// to 230.
        /// </summary>
        public static BindableProperty ShimmerPrimaryItemWidthProperty = BindableProperty.Create(
            propertyName: "ShimmerPrimaryItemWidth",
            returnType: typeof(double),
            defaultValue: 230d,
            declaringType: typeof(GenericCarousel),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                if (bindable is GenericCarousel v)
                {
                    v.ShimmerPrimaryItem.WidthRequest =
                        (double)newVal;
                    v.ErrorPrimaryPlaceholderItem.WidthRequest =
                        (double)newVal;
                }
            }
        );
        /// <summary>
        /// Width of the smaller placeholder item, shared by the shimmer and error layouts; defaults
        /// to 95.
        /// </summary>
        public static BindableProperty ShimmerSecondaryItemWidthProperty = BindableProperty.Create(
            propertyName: "ShimmerSecondaryItemWidth",
            returnType: typeof(double),
            defaultValue: 95d,
            declaringType: typeof(GenericCarousel),
            defaultBindingMode: BindingMode.OneWay,
            propertyChanged: (bindable, oldVal, newVal) =>
            {
                if (bindable is GenericCarousel v)
                {
                    v.ShimmerSecondaryItem.WidthRequest =
                        (double)newVal;
                    v.ErrorSecondaryPlaceholderItem.WidthRequest =
                        (double)newVal;
                }
            }
        );

        /// <summary>
        /// Binding context for MySquidLayout. Each setter raises PropertyChanged only when the
        /// value really changes, so bound views are not refreshed by repeated equal assignments.
        /// </summary>
        internal class Context : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;

            public bool IsLoading
            {
                get => _IsLoading;
                set
                {
                    if (_IsLoading == value) return;
        
                    _IsLoading = value;
        
                    OnPropertyChanged();
                }
            }

            /// <summary>
            /// DestroyLoading executes whatever command is held here, if any, after loading has
            /// stopped.
            /// </summary>
            public Command DisposeCommand
            {
                get => _DisposeCommand;
                set
                {
                    if (Equals(_DisposeCommand, value)) return;
        
                    _DisposeCommand = value;
        
                    OnPropertyChanged();
                }
            }

            public State CurrentState
            {
                get => _CurrentState;
                set
                {
                    if (_CurrentState == value) return;
        
                    _CurrentState = value;
        
                    OnPropertyChanged();
                }
            }

            public ICollection ItemsSource
            {
                get => _ItemsSource;
                set
                {
                    if (Equals(_ItemsSource, value)) return;
        
                    _ItemsSource = value;
        
                    OnPropertyChanged();
                }
            }
        
            /// <summary>
            /// A new context starts in the loading state, so the shimmer shows until Update reports
            /// another state.
            /// </summary>
            public Context()
            {
                IsLoading = true;
                CurrentState = State.Loading;
            }

            protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        
            #region - private fields -
            bool _IsLoading;
            Command _DisposeCommand;
            State _CurrentState;
            ICollection _ItemsSource;
            #endregion
        }
        /// <summary>
        /// Created once in the constructor; it is both the layout's binding context and the source
        /// the CollectionView's items are bound from.
        /// </summary>
        Context OwnContext
        {
            get => _OwnContext;
            set
            {
                if (Equals(_OwnContext, value)) return;
                _OwnContext = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// These overrides hand the base view the layout and shimmer area it drives; ShimmerMatches
        /// is null because no view-to-placeholder pairs are supplied.
        /// </summary>
        internal override Layout<View> SquidLayout => MySquidLayout;
        internal override ShimmerLayout ShimmerArea => MyShimmerArea;
        internal override Dictionary<VisualElement, BoxView> ShimmerMatches => null;

        #region - events -

        /// <summary>
        /// Raised only when ActOnSnapCompleted is null; the argument carries the snapped item and
        /// its index.
        /// </summary>
        public event EventHandler<SelectedItemChangedEventArgs> OnSnapCompleted;
        #endregion

        #region - Properties -
        /// <summary>
        /// When set, this callback receives the snapped item instead of the OnSnapCompleted event
        /// being raised.
        /// </summary>
        public Action<object> ActOnSnapCompleted
        {
            get => _ActOnSnapCompleted;
            set
            {
                if (Equals(_ActOnSnapCompleted, value)) return;
                _ActOnSnapCompleted = value;
                OnPropertyChanged();
            }
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set
            {
                // Equal values return early; SetValue runs the bindable property's changed
                // callback, which pushes the value to the inner views.
                if (Equals(ItemTemplate, value)) return;
                SetValue(ItemTemplateProperty, value);
                OnPropertyChanged();
            }
        }

        public ICollection ItemsSource
        {
            get => (ICollection)GetValue(ItemsSourceProperty);
            set
            {
                // Collections compare with Equals, which for most collection types is reference
                // equality, so mutating the same collection in place does not pass this guard.
                if (Equals(ItemsSource, value)) return;
                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged();
            }
        }

        public bool ShowScrollIndicator
        {
            get => (bool)GetValue(ShowScrollIndicatorProperty);
            set
            {
                if (ShowScrollIndicator == value) return;
                SetValue(ShowScrollIndicatorProperty, value);
                OnPropertyChanged();
            }
        }

        public double ShimmerAreaHeight
        {
            get => (double)GetValue(ShimmerAreaHeightProperty);
            set
            {
                // Doubles are compared exactly; any different value, however small the difference,
                // reaches SetValue.
                if (ShimmerAreaHeight == value) return;
                SetValue(ShimmerAreaHeightProperty, value);
                OnPropertyChanged();
            }
        }

        public Thickness ShimmerAreaMargin
        {
            get => (Thickness)GetValue(ShimmerAreaMarginProperty);
            set
            {
                if (ShimmerAreaMargin == value) return;
                SetValue(ShimmerAreaMarginProperty, value);
                OnPropertyChanged();
            }
        }

        public double ShimmerPrimaryItemWidth
        {
            get => (double)GetValue(ShimmerPrimaryItemWidthProperty);
            set
            {
                if (ShimmerPrimaryItemWidth == value) return;
                SetValue(ShimmerPrimaryItemWidthProperty, value);
                OnPropertyChanged();
            }
        }

        public double ShimmerSecondaryItemWidth
        {
            get => (double)GetValue(ShimmerSecondaryItemWidthProperty);
            set
            {
                if (ShimmerSecondaryItemWidth == value) return;
                SetValue(ShimmerSecondaryItemWidthProperty, value);
                OnPropertyChanged();
            }
        }
        #endregion

        #region - Constructor -
        public GenericCarousel()
        {
            // The named XAML elements only exist after InitializeComponent, and every property
            // callback above relies on them.
            InitializeComponent();

            OwnContext = new Context();
            // The context must exist before it becomes the binding context, otherwise the layout
            // would bind to null.
            MySquidLayout.BindingContext = OwnContext;

            // Mandatory snap points make every scroll come to rest on an item; CollectionDidScroll
            // later switches the alignment between start, centre and end.
            var layout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);
            CollectionView.ItemsLayout = layout;
            layout.SnapPointsType = SnapPointsType.Mandatory;
        }
        #endregion

        #region - Public Method -

        /// <summary>
        /// Only stores the callback; it takes effect on the next completed snap.
        /// </summary>
        public void Configure(Action<object> actOnSnapCompleted)
        {
            ActOnSnapCompleted = actOnSnapCompleted;
        }

        public void Initialize(
            ICollection collection,
            bool isPageIndicatorVisible,
            Color unselectedIndicatorColor,
            Color selectedIndicatorColor)
        {
            // Runs on the main thread, so it may be called from a background thread, but the
            // assignments may not have happened yet when the method returns.
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The colours go into the control's own resource dictionary under these two keys
                // rather than onto the indicator directly.
                Resources["SelectedIndicatorColor"] = selectedIndicatorColor;
                Resources["UnselectedIndicatorColor"] = unselectedIndicatorColor;

                ItemsSource = collection;
                PageIndicatorView.IsVisible = isPageIndicatorVisible;
                // The indicator shares the carousel's collection, so its number of dots matches
                // the number of items.
                PageIndicatorView.ItemsSource = collection;
            });
        }


        public void Initialize(
            ICollection collection,
            ControlState state)
        {
            // This overload hides the indicator and passes default colours; Update follows so the
            // items are set before the state is applied, as both steps go through the main thread
            // in call order.
            Initialize(collection, false, default, default);
            Update(state);
        }

        public void Initialize(
            ICollection collection,
            ControlState state,
            bool isPageIndicatorVisible,
            Color unselectedIndicatorColor,
            Color selectedIndicatorColor)
        {
            Initialize(collection, isPageIndicatorVisible, unselectedIndicatorColor, selectedIndicatorColor);
            Update(state);
        }

        /// <summary>
        /// Success, None and Empty end loading for good, Error only stops the shimmer, and Loading
        /// restarts it; CurrentState is set after the loading flag so the layout sees both
        /// together.
        /// </summary>
        public override void Update(
            ControlState state)
        {
            MainThread.BeginInvokeOnMainThread(() =>
            {
                switch (state)
                {
                    case ControlState.Success:
                        DestroyLoading();
                        break;
                    case ControlState.Error:
                        StopLoading();
                        break;
                    case ControlState.Loading:
                        ResumeLoading();
                        break;
                    case ControlState.None:
                    case ControlState.Empty:
                        DestroyLoading();
                        break;
                }

                OwnContext.CurrentState = state.ToSquidState();
            });
        }

        public override void StopLoading()
        {
            OwnContext.IsLoading = false;
        }

        public override void ResumeLoading()
        {
            OwnContext.IsLoading = true;
        }

        /// <summary>
        /// Stops loading first, then executes the context's dispose command if one is set.
        /// </summary>
        public override void DestroyLoading()
        {
            StopLoading();

            OwnContext.DisposeCommand?.Execute(null);
        }
        #endregion

        #region - Private Method -
        /// <summary>
        /// True between a touch-down and touch-up on the StackLayout; Detect keeps waiting while it
        /// is true.
        /// </summary>
        bool IsUserInteracted
        {
            get => _IsUserInteracted;
            set
            {
                if (_IsUserInteracted == value) return;
                _IsUserInteracted = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Guards Detect so that only one wait loop runs at a time, however many scroll events
        /// arrive.
        /// </summary>
        bool DidStartDetection
        {
            get => _DidStartDetection;
            set
            {
                if (_DidStartDetection == value) return;
                _DidStartDetection = value;
                OnPropertyChanged();
            }
        }

        int VisibleItemIndex
        {
            get => _VisibleItemIndex;
            set
            {
                if (_VisibleItemIndex == value) return;
                _VisibleItemIndex = value;
                OnPropertyChanged();
            }
        }

        object VisibleItemObject
        {
            get => _VisibleItemObject;
            set
            {
                if (Equals(_VisibleItemObject, value)) return;
                _VisibleItemObject = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// An async void wait started by each scroll event. The loop continues while the finger is
        /// down or while no more than 500 ms have passed since scrollTimestamp, polling every 100
        /// ms. Example: a scroll at t=0 and a release at t=300 move the stamp to 300, so the loop
        /// ends at the first poll past t=800.
        /// </summary>
        async void Detect()
        {
            if (DidStartDetection) return;
            
            DidStartDetection = true;

            if (scrollTimestamp != null)
            {
                const double targetMs = 500f;

                var interval = (DateTime.Now - scrollTimestamp.Value).TotalMilliseconds;

                // The condition reduces to IsUserInteracted || interval <= targetMs.
                while ((IsUserInteracted || (!IsUserInteracted && interval <= targetMs)))
                {
                    await Task.Delay(100);

                    // A null timestamp ends the wait early.
                    if (scrollTimestamp == null) break;

                    interval = (DateTime.Now - scrollTimestamp.Value).TotalMilliseconds;
                }

                // Clearing the stamp marks that no detection is pending, which StackLayout_Up
                // relies on.
                scrollTimestamp = null;

                try
                {
                    // If the source is null or the index is out of range, the exception is
                    // swallowed and the previously reported item is kept.
                    VisibleItemObject = OwnContext.ItemsSource.Cast<object>().ToList()[VisibleItemIndex];
                }
                catch (Exception)
                {
                }

                // The callback takes precedence; the event fires only when no callback is
                // configured.
                if (ActOnSnapCompleted != null)
                {
                    ActOnSnapCompleted(VisibleItemObject);
                }
                else
                {
                    OnSnapCompleted?.Invoke(this, new SelectedItemChangedEventArgs(VisibleItemObject, VisibleItemIndex));
                }

                // Clearing the flag lets the next scroll start a new detection.
                DidStartDetection = false;
            }
        }

        /// <summary>
        /// On every scroll event this refreshes the timestamp, starts Detect (which returns at once
        /// if one is already waiting), moves the page indicator, and picks the visible index and
        /// snap alignment.
        /// </summary>
        void CollectionDidScroll(object sender, ItemsViewScrolledEventArgs e)
        {
            if (sender is CollectionView c)
            {
                if (c.ItemsLayout is LinearItemsLayout layout)
                {
                    scrollTimestamp = DateTime.Now;

                    Detect();

                    // The count comes from the CollectionView's own items, which are bound to
                    // OwnContext.ItemsSource.
                    var totalCount = (c.ItemsSource as ICollection).Count;
        
                    var currentAlignment = layout.SnapPointsAlignment;
        
                    // The indicator follows the centre item during the scroll, not only after the
                    // snap.
                    PageIndicatorView.Position = e.CenterItemIndex;
        
                    // The first item snaps to the start and the last to the end, so both edge
                    // items can rest flush against the edge. Every other item snaps to the centre.
                    // The alignment is set only when it actually changes.
                    if (e.CenterItemIndex == 0)
                    {
                        // With five items, a centre index of 0 takes this branch and uses the
                        // first visible index; a single-item list also lands here, as 0 is both
                        // first and last.
                        VisibleItemIndex = e.FirstVisibleItemIndex;
                        if (currentAlignment != SnapPointsAlignment.Start)
                            layout.SnapPointsAlignment = SnapPointsAlignment.Start;
                        return;
                    }
        
                    if (e.CenterItemIndex == totalCount - 1)
                    {
                        // With five items, a centre index of 4 takes this branch and reports the
                        // last visible index; a centre index of 2 falls through to the centre
                        // case.
                        VisibleItemIndex = e.LastVisibleItemIndex;
                        if (currentAlignment != SnapPointsAlignment.End)
                            layout.SnapPointsAlignment = SnapPointsAlignment.End;
                        return;
                    }
        
                    VisibleItemIndex = e.CenterItemIndex;
                    if (currentAlignment != SnapPointsAlignment.Center)
                    {
                        layout.SnapPointsAlignment = SnapPointsAlignment.Center;
                    }
                }
            }
        }

        /// <summary>
        /// Touch events come from the MR.Gestures library. The stamp is refreshed only while a
        /// detection is pending, so the 500 ms wait counts from the release instead of from the
        /// last scroll.
        /// </summary>
        void StackLayout_Up(object sender, MR.Gestures.DownUpEventArgs e)
        {
            if (scrollTimestamp != null)
            {
                scrollTimestamp = DateTime.Now;
            }

            IsUserInteracted = false;
        }

        /// <summary>
        /// Holding a finger down keeps Detect waiting, even if no scroll events arrive.
        /// </summary>
        void StackLayout_Down(object sender, MR.Gestures.DownUpEventArgs e)
        {
            IsUserInteracted = true;
        }
        #endregion

        #region - private fields -
        Context _OwnContext;
        Action<object> _ActOnSnapCompleted;
        /// <summary>
        /// Time of the last scroll or release; null when no detection is pending.
        /// </summary>
        DateTime? scrollTimestamp;
        bool _IsUserInteracted;
        bool _DidStartDetection;
        int _VisibleItemIndex;
        object _VisibleItemObject;

        #endregion
    }
}
