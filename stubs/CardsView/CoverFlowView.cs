// Stands in for CardsView's CoverFlowView: keeps its items and selected index and shows the selected item's card, built from the item template.
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using PanCardView.Processors;
using Xamarin.Forms;

namespace PanCardView
{
    /// <summary>
    /// Only the selected card is built and shown, and nothing here reacts to swipes; the real
    /// CoverFlowView also lays out the cards beside it and moves between them on pan gestures.
    /// </summary>
    public class CoverFlowView : AbsoluteLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CoverFlowView),
                propertyChanged: (b, o, n) => ((CoverFlowView)b).OnItemsSourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CoverFlowView),
                propertyChanged: (b, o, n) => ((CoverFlowView)b).ShowSelectedCard());

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CoverFlowView), -1, BindingMode.TwoWay,
                coerceValue: (b, v) => ((CoverFlowView)b).Coerce((int)v),
                propertyChanged: (b, o, n) => ((CoverFlowView)b).ShowSelectedCard());

        public static readonly BindableProperty IsCyclicalProperty =
            BindableProperty.Create(nameof(IsCyclical), typeof(bool), typeof(CoverFlowView), false);

        public static readonly BindableProperty PositionShiftValueProperty =
            BindableProperty.Create(nameof(PositionShiftValue), typeof(double), typeof(CoverFlowView), 0d);

        public static readonly BindableProperty IsHorizontalOrientationProperty =
            BindableProperty.Create(nameof(IsHorizontalOrientation), typeof(bool), typeof(CoverFlowView), true);

        readonly IProcessor processor;
        View card;

        /// <summary>
        /// This is the only constructor here, so XAML cannot create this view; the real
        /// CoverFlowView also has a parameterless one that uses a CoverFlowProcessor.
        /// </summary>
        public CoverFlowView(IProcessor processor)
        {
            this.processor = processor;
        }

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        // Whether moving past the last card comes back to the first.
        public bool IsCyclical
        {
            get => (bool)GetValue(IsCyclicalProperty);
            set => SetValue(IsCyclicalProperty, value);
        }

        // How far the cards beside the selected one show in from the edges.
        public double PositionShiftValue
        {
            get => (double)GetValue(PositionShiftValueProperty);
            set => SetValue(PositionShiftValueProperty, value);
        }

        public bool IsHorizontalOrientation
        {
            get => (bool)GetValue(IsHorizontalOrientationProperty);
            set => SetValue(IsHorizontalOrientationProperty, value);
        }

        internal int ItemsCount => ItemsSource?.Cast<object>().Count() ?? 0;

        int Coerce(int index)
        {
            var count = ItemsCount;
            if (count == 0)
            {
                return -1;
            }
            if (IsCyclical)
            {
                return ((index % count) + count) % count;
            }
            return index < 0 ? 0 : index >= count ? count - 1 : index;
        }

        void OnItemsSourceChanged(INotifyCollectionChanged oldItems, INotifyCollectionChanged newItems)
        {
            if (oldItems != null)
            {
                oldItems.CollectionChanged -= HandleItemsChanged;
            }
            if (newItems != null)
            {
                newItems.CollectionChanged += HandleItemsChanged;
            }
            HandleItemsChanged(this, null);
        }

        void HandleItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var index = Coerce(SelectedIndex < 0 ? 0 : SelectedIndex);
            if (index == SelectedIndex)
            {
                ShowSelectedCard();
            }
            else
            {
                SelectedIndex = index;
            }
            if (e != null)
            {
                // The items changed in place: those who show the count hear of it.
                OnPropertyChanged(ItemsSourceProperty.PropertyName);
            }
        }

        void ShowSelectedCard()
        {
            if (card != null)
            {
                Children.Remove(card);
                card = null;
            }

            var item = SelectedIndex >= 0 ? ItemsSource?.Cast<object>().ElementAtOrDefault(SelectedIndex) : null;
            if (item == null || ItemTemplate == null)
            {
                return;
            }

            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            card = (View)template.CreateContent();
            card.BindingContext = item;
            SetLayoutBounds(card, new Rectangle(0, 0, 1, 1));
            SetLayoutFlags(card, AbsoluteLayoutFlags.All);
            processor?.Process(card, this);
            // The card goes under the controls added on top of it, such as the indicators.
            Children.Insert(0, card);
        }
    }
}
