/*
 * Provides a horizontally scrolling filter picker that wraps the XAML-declared `CollectionView`
 * built by `InitializeComponent`. The items source, item template, scroll-indicator flag and
 * selection mode are bindable properties, and each one's change callback copies the new value onto
 * the inner `CollectionView`. `SelectionChangedCommand` and `SelectedItems` are plain fields that
 * raise change notifications. `CollectionView_SelectionChanged` passes the view's current
 * selection to `SelectionChangedCommand`, which is set directly or through `Configure`.
 */
using Veltalix.Forms.Controls.Internal;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Veltalix.Forms
{
    [System.Obsolete("Non usare questo fino alla fix della CollectionView su Xamarin.Forms, usare invece MrHorizontalFiltersSelector")]
    public partial class HorizontalFiltersSelector : ContentView
    {
        public static BindableProperty ItemsSourceProperty =
            BindableProperty.Create(
                propertyName: nameof(ItemsSource),
                returnType: typeof(ICollection),
                declaringType: typeof(HorizontalFiltersSelector),
                defaultValue: default(ICollection),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldVal, newVal) =>
                {
                    // Only non-null `ICollection` values are forwarded, so setting null leaves the
                    // inner view showing its previous items.
                    if (bindable is HorizontalFiltersSelector picker && newVal is ICollection list)
                    {
                        picker.CollectionView.ItemsSource = list;
                    }
                });

        public ICollection<object> ItemsSource
        {
            // A stored value that already implements `ICollection<object>` is returned as is.
            // Otherwise the value is copied; for example, an `ArrayList` of 3 strings becomes a
            // new 3-element `List<object>`, so edits to it don't reach the stored collection. A
            // null value gives null.
            get => GetValue(ItemsSourceProperty) is ICollection<object> items
                ? items
                : (GetValue(ItemsSourceProperty) as IEnumerable)?.Cast<object>().ToList();
            set
            {
                // Skipping equal values avoids a redundant `SetValue` and a repeated change
                // notification.
                if (Equals(GetValue(ItemsSourceProperty), value))
                    return;

                SetValue(ItemsSourceProperty, value);
                // The parameterless call raises `PropertyChanged` under this property's name
                // through the caller-member-name default.
                OnPropertyChanged();
            }
        }

        public static BindableProperty ItemTemplateProperty =
            BindableProperty.Create(
                propertyName: nameof(ItemTemplate),
                returnType: typeof(DataTemplate),
                declaringType: typeof(HorizontalFiltersSelector),
                defaultValue: default(DataTemplate),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldVal, newVal) =>
                {
                    // A null template is not forwarded, so the inner view keeps its last template.
                    if (bindable is HorizontalFiltersSelector picker
                        && newVal is DataTemplate itemTemplate)
                    {
                        picker.CollectionView.ItemTemplate = itemTemplate;
                    }
                });

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set
            {
                if (Equals(ItemTemplate, value))
                    return;

                SetValue(ItemTemplateProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The default of true leaves the inner view on its own default visibility until the flag
        /// first changes.
        /// </summary>
        public static BindableProperty ShowScrollIndicatorProperty =
            BindableProperty.Create(
                propertyName: nameof(ShowScrollIndicator),
                returnType: typeof(bool),
                declaringType: typeof(HorizontalFiltersSelector),
                defaultValue: true,
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldVal, newVal) =>
                {
                    if (bindable is HorizontalFiltersSelector picker && newVal is bool showScrollIndicator)
                    {
                        // One flag drives both axes, so false hides the horizontal and the
                        // vertical bars alike.
                        picker.CollectionView.HorizontalScrollBarVisibility = showScrollIndicator ? ScrollBarVisibility.Default : ScrollBarVisibility.Never;
                        picker.CollectionView.VerticalScrollBarVisibility = showScrollIndicator ? ScrollBarVisibility.Default : ScrollBarVisibility.Never;
                    }
                });

        public bool ShowScrollIndicator
        {
            get => (bool)GetValue(ShowScrollIndicatorProperty);
            set
            {
                if (ShowScrollIndicator == value)
                    return;

                SetValue(ShowScrollIndicatorProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// `default(SelectionMode)` is `SelectionMode.None`, so selection stays off until a
        /// different mode is set and forwarded.
        /// </summary>
        public static BindableProperty SelectionModeProperty =
            BindableProperty.Create(
                propertyName: nameof(SelectionMode),
                returnType: typeof(SelectionMode),
                declaringType: typeof(HorizontalFiltersSelector),
                defaultValue: default(SelectionMode),
                defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (bindable, oldVal, newVal) =>
                {
                    if (bindable is HorizontalFiltersSelector picker && newVal is SelectionMode selectionMode)
                    {
                        picker.CollectionView.SelectionMode = selectionMode;
                    }
                });

        public SelectionMode SelectionMode
        {
            get => (SelectionMode)GetValue(SelectionModeProperty);
            set
            {
                if (SelectionMode == value)
                    return;

                SetValue(SelectionModeProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is not backed by a `BindableProperty`, so it can be assigned in code or through
        /// `Configure` but cannot be a binding target.
        /// </summary>
        private Command<IEnumerable<object>> selectionChangedCommand;
        public Command<IEnumerable<object>> SelectionChangedCommand
        {
            get => selectionChangedCommand;
            set
            {
                if (Equals(SelectionChangedCommand, value))
                    return;

                selectionChangedCommand = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// This is a plain field with change notification, not a `BindableProperty`.
        /// </summary>
        private IList selectedItems;
        public IList SelectedItems
        {
            get => selectedItems;
            set
            {
                if (Equals(selectedItems, value))
                    return;

                selectedItems = value;
                OnPropertyChanged();
            }
        }

        public HorizontalFiltersSelector()
        {
            InitializeComponent();

            // The horizontal linear layout is created in code and replaces whatever layout the
            // inner view had.
            var itemLayout = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);

            CollectionView.ItemsLayout = itemLayout;
            // Setting the snap type after assignment still applies, because the view holds this
            // same layout object; `None` means scrolling stops without snapping to items.
            itemLayout.SnapPointsType = SnapPointsType.None;
        }

        /// <summary>
        /// This is an alternative to assigning `SelectionChangedCommand` directly, and it runs the
        /// same equality check and notification.
        /// </summary>
        public void Configure(Command<IEnumerable<object>> selectionChangedCommand)
        {
            SelectionChangedCommand = selectionChangedCommand;
        }

        public void Initialize()
        {

        }

        private void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // `CurrentSelection` holds every currently selected item, not just the items added
                // or removed by this change.
                SelectionChangedCommand?.Execute(e.CurrentSelection);
            }
            catch
            {
                // If the command throws, it runs again with an empty list, so the receiver sees no
                // selection. A second exception propagates out of the catch block.
                SelectionChangedCommand?.Execute(new List<object>());
            }
        }
    }
}
