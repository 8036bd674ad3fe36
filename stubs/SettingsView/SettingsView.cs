// Stands in for AiForms' SettingsView: a vertical stack of sections, each showing the views of its cells.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace AiForms.Renderers
{
    /// <summary>
    /// Drawn here as plain stacked views; the real SettingsView is a TableView drawn by native
    /// renderers.
    /// </summary>
    public class SettingsView : StackLayout
    {
        public static readonly BindableProperty HeaderHeightProperty =
            BindableProperty.Create(nameof(HeaderHeight), typeof(double), typeof(SettingsView), -1d);

        public static readonly BindableProperty HeaderBackgroundColorProperty =
            BindableProperty.Create(nameof(HeaderBackgroundColor), typeof(Color), typeof(SettingsView), Color.Default);

        public static readonly BindableProperty RowHeightProperty =
            BindableProperty.Create(nameof(RowHeight), typeof(double), typeof(SettingsView), -1d);

        /// <summary>
        /// Stored but never read in this stub, while the real view draws its row separators in this
        /// colour.
        /// </summary>
        public static readonly BindableProperty SeparatorColorProperty =
            BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(SettingsView), Color.Default);

        public static readonly BindableProperty HasUnevenRowsProperty =
            BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(SettingsView), false);

        public SettingsView()
        {
            Spacing = 0;
        }

        public double HeaderHeight
        {
            get => (double)GetValue(HeaderHeightProperty);
            set => SetValue(HeaderHeightProperty, value);
        }

        public Color HeaderBackgroundColor
        {
            get => (Color)GetValue(HeaderBackgroundColorProperty);
            set => SetValue(HeaderBackgroundColorProperty, value);
        }

        public double RowHeight
        {
            get => (double)GetValue(RowHeightProperty);
            set => SetValue(RowHeightProperty, value);
        }

        public Color SeparatorColor
        {
            get => (Color)GetValue(SeparatorColorProperty);
            set => SetValue(SeparatorColorProperty, value);
        }

        // When false every row takes RowHeight.
        public bool HasUnevenRows
        {
            get => (bool)GetValue(HasUnevenRowsProperty);
            set => SetValue(HasUnevenRowsProperty, value);
        }
    }

    // A section's header is a spacer of HeaderHeight (the settings view's, unless the section sets its own).
    [ContentProperty(nameof(Cells))]
    public class Section : StackLayout
    {
        public static readonly BindableProperty HeaderHeightProperty =
            BindableProperty.Create(nameof(HeaderHeight), typeof(double), typeof(Section), -1d,
                propertyChanged: (b, o, n) => ((Section)b).UpdateHeader());

        /// <summary>
        /// This stub's header is a blank spacer with no text, while the real section shows its
        /// Title in the header.
        /// </summary>
        readonly BoxView header = new BoxView { HeightRequest = 0 };

        public Section()
        {
            Spacing = 0;
            Children.Add(header);
            Cells.CollectionChanged += HandleCellsChanged;
        }

        public double HeaderHeight
        {
            get => (double)GetValue(HeaderHeightProperty);
            set => SetValue(HeaderHeightProperty, value);
        }

        public ObservableCollection<Cell> Cells { get; } = new ObservableCollection<Cell>();

        SettingsView Owner => Parent as SettingsView;

        protected override void OnParentSet()
        {
            base.OnParentSet();
            UpdateHeader();
            foreach (var cell in Cells)
            {
                UpdateRow(cell);
            }
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var cell in Cells)
            {
                SetInheritedBindingContext(cell, BindingContext);
            }
        }

        void UpdateHeader()
        {
            var height = HeaderHeight >= 0 ? HeaderHeight : Owner?.HeaderHeight ?? -1;
            header.HeightRequest = height > 0 ? height : 0;
            header.IsVisible = height > 0;
            header.Color = Owner?.HeaderBackgroundColor ?? Color.Default;
        }

        void UpdateRow(Cell cell)
        {
            if (cell is ViewCell viewCell && viewCell.View != null && Owner != null && !Owner.HasUnevenRows && Owner.RowHeight > 0)
            {
                viewCell.View.HeightRequest = Owner.RowHeight;
            }
        }

        void HandleCellsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (Cell cell in e.OldItems ?? new Cell[0])
            {
                if (cell is ViewCell viewCell && viewCell.View != null)
                {
                    Children.Remove(viewCell.View);
                }
            }
            var index = e.NewStartingIndex < 0 ? Cells.Count - (e.NewItems?.Count ?? 0) : e.NewStartingIndex;
            foreach (Cell cell in e.NewItems ?? new Cell[0])
            {
                SetInheritedBindingContext(cell, BindingContext);
                // Only a ViewCell with a view is shown; other cells stay in Cells but are never
                // drawn, unlike the real SettingsView, which draws its own cell kinds.
                if (cell is ViewCell viewCell && viewCell.View != null)
                {
                    // The row's view is shown in the section; index 0 is the header.
                    Children.Insert(1 + index++, viewCell.View);
                    UpdateRow(cell);
                }
            }
        }
    }
}
