/*
 * Holds the fixed settings for a gift card coverflow section on the home screen. These cover the
 * headline texts and action link, the item template and whether scrolling wraps around, the
 * headline and error margins, the shimmer placeholder sizes, the coverflow scale and shift, and
 * the outer margin. Because it is a readonly struct, the values cannot change after construction.
 * GiftCardCoverflowSubcomponent.Prepare copies them onto the headline, error and coverflow
 * controls.
 */
using Xamarin.Forms;

namespace TalvoTia.Vue.HomeSubcomponents
{
    public readonly struct GiftCardCoverflowConfiguration
    {
        #region Constructor

        public GiftCardCoverflowConfiguration(
            string title, string actionTitle, string description, string actionUri, DataTemplate itemTemplate, bool isCyclical,
            Thickness headlineMargin, Thickness errorMargin, 
            double shimmerForemostItemWidth, double shimmerForemostItemHeight, double shimmerBackwardItemWidth,
            double scaleFactor, double positionShift,
            Thickness margin)
        {
            this.Title = title;
            this.ActionTitle = actionTitle;
            this.Description = description;
            // ActionUri is what the subcomponent passes to its headline action handler when the
            // headline link is tapped.
            this.ActionUri = actionUri;

            this.ItemTemplate = itemTemplate;
            this.IsCyclical = isCyclical;

            this.HeadlineMargin = headlineMargin;
            this.ErrorMargin = errorMargin;

            this.ShimmerForemostItemWidth = shimmerForemostItemWidth;
            this.ShimmerForemostItemHeight = shimmerForemostItemHeight;
            this.ShimmerBackwardItemWidth = shimmerBackwardItemWidth;

            // ScaleFactor and PositionShift are passed unchanged to the MaterialCoverflow
            // properties of the same names.
            this.ScaleFactor = scaleFactor;
            this.PositionShift = positionShift;

            this.Margin = margin;
        }

        #endregion

        #region Properties

        public string Title { get; }
        public string ActionTitle { get; }
        public string Description { get; }
        public string ActionUri { get; }

        public DataTemplate ItemTemplate { get; }
        public bool IsCyclical { get; }

        public Thickness HeadlineMargin { get; }
        public Thickness ErrorMargin { get; }

        public double ShimmerForemostItemWidth { get; }
        public double ShimmerForemostItemHeight { get; }
        public double ShimmerBackwardItemWidth { get; }

        public double ScaleFactor { get; }
        public double PositionShift { get; }

        public Thickness Margin { get; }

        #endregion
    }
}
