/*
 * Holds the fixed layout settings for a banner carousel: the template for each item, its height
 * and margins, and the sizes of the shimmer placeholder area. Every value is set once in the
 * constructor and exposed through get-only properties.
 */
using PropertyChanged;
using Xamarin.Forms;

namespace TalvoTia.Vue.HomeSubcomponents
{
    /// <summary>
    /// The PropertyChanged attribute adds INotifyPropertyChanged to this class at build time.
    /// </summary>
    [AddINotifyPropertyChangedInterface]
    public class BannerCarouselConfiguration
    {
        public DataTemplate ItemTemplate { get; }

        public double Height { get; }

        public Thickness CarouselMargin { get; }
        public Thickness ItemMargin { get; }
        public double ShimmerPrimaryItemWidth { get; }
        public double ShimmerSecondaryItemWidth { get; }
        public double ShimmerAreaHeight { get; }
        public Thickness ShimmerAreaMargin { get; }

        /// <summary>
        /// Each argument maps onto one property. Height is the only optional argument, so callers
        /// that omit it get 80.
        /// </summary>
        public BannerCarouselConfiguration(
            DataTemplate itemTemplate,
            double shimmerPrimaryItemWidth,
            double shimmerSecondaryItemWidth,
            double shimmerAreaHeight,
            Thickness shimmerAreaMargin,
            Thickness carouselMargin,
            Thickness itemMargin,
            double height = 80)
        {
            ItemTemplate = itemTemplate;
            Height = height;
            ShimmerPrimaryItemWidth = shimmerPrimaryItemWidth;
            ShimmerSecondaryItemWidth = shimmerSecondaryItemWidth;
            ShimmerAreaHeight = shimmerAreaHeight;
            ShimmerAreaMargin = shimmerAreaMargin;
            ItemMargin = itemMargin;
            CarouselMargin = carouselMargin;
        }
    }
}
