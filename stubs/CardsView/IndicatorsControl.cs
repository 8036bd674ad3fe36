// Stands in for CardsView's indicators: a row of dots, one per card of the cards view that holds it, the selected one filled.
using System.ComponentModel;
using Xamarin.Forms;

namespace PanCardView.Controls
{
    public class CircleFrame : Frame
    {
        public CircleFrame()
        {
            HasShadow = false;
            Padding = 0;
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            if (width > 0 && height > 0)
            {
                CornerRadius = (float)(System.Math.Min(width, height) / 2);
            }
        }
    }

    public class IndicatorsControl : StackLayout
    {
        CoverFlowView cardsView;

        public IndicatorsControl()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.End;
            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0.5, 1, -1, -1));
            AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.PositionProportional);
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (cardsView != null)
            {
                cardsView.PropertyChanged -= HandleCardsViewChanged;
            }
            cardsView = Parent as CoverFlowView;
            if (cardsView != null)
            {
                cardsView.PropertyChanged += HandleCardsViewChanged;
            }
            Refresh();
        }

        void HandleCardsViewChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == CoverFlowView.SelectedIndexProperty.PropertyName ||
                e.PropertyName == CoverFlowView.ItemsSourceProperty.PropertyName)
            {
                Refresh();
            }
        }

        /// <summary>
        /// The dots' size and colours are fixed in this stub, unlike the real control, which lets
        /// the styles of selected and unselected indicators be set.
        /// </summary>
        void Refresh()
        {
            Children.Clear();
            var count = cardsView?.ItemsCount ?? 0;
            for (var i = 0; i < count; i++)
            {
                var selected = i == cardsView.SelectedIndex;
                Children.Add(new CircleFrame
                {
                    WidthRequest = 8,
                    HeightRequest = 8,
                    BackgroundColor = selected ? Color.Black : Color.Transparent,
                    BorderColor = Color.Black
                });
            }
        }
    }
}
