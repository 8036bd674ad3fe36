/*
 * Holds the settings for one store carousel as a single immutable value: its titles, item
 * template, height and margins for the carousel, headline, error view and shimmer area, plus the
 * store filter, an element count and an online-stores flag.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using TalvoTia.Model;

namespace TalvoTia.Vue.HomeSubcomponents
{
    /// <summary>
    /// As a readonly struct it is passed by value and can't be changed after construction; a
    /// default instance has null strings, template and filter and zero for every number.
    /// </summary>
    public readonly struct StoreCarouselConfiguration
    {
        public string Title { get; }
        public string ActionTitle { get; }
        public DataTemplate ItemTemplate { get; }
        public Thickness CarouselMargin { get; }
        public Thickness ItemMargin { get; }
        public double Height { get; }
        public Thickness HeadlineMargin { get; }
        public Thickness ErrorMargin { get; }
        public double ShimmerPrimaryItemWidth { get; }
        public double ShimmerSecondaryItemWidth { get; }
        public double ShimmerAreaHeight { get; }
        public Thickness ShimmerAreaMargin { get; }
        public StoreFilterType FilterType { get; }
        public IEnumerable<string> GivenFilter { get; }
        public int NumberOfElements { get; }
        public bool IsOnlineStores { get; }
        /// <summary>
        /// Chaining to this() zero-initializes the struct first, so older C# definite-assignment
        /// rules accept the auto-property assignments below.
        /// </summary>
        public StoreCarouselConfiguration(string title, string actionTitle, StoreFilterType filterType, IEnumerable<string> givenFilter, DataTemplate itemTemplate, double height, Thickness carouselMargin, Thickness itemMargin, Thickness headlineMargin, Thickness errorMargin, double shimmerPrimaryItemWidth, double shimmerSecondaryItemWidth, double shimmerAreaHeight, Thickness shimmerAreaMargin, int numberOfElements, bool isOnlineStores) : this()
        {
            Title = title;
            ActionTitle = actionTitle;
            FilterType = filterType;
            // The sequence reference is stored as passed, so later changes to the caller's
            // collection show through GivenFilter.
            GivenFilter = givenFilter;
            ItemTemplate = itemTemplate;
            Height = height;
            CarouselMargin = carouselMargin;
            ItemMargin = itemMargin;
            HeadlineMargin = headlineMargin;
            ErrorMargin = errorMargin;
            ShimmerPrimaryItemWidth = shimmerPrimaryItemWidth;
            ShimmerSecondaryItemWidth = shimmerSecondaryItemWidth;
            ShimmerAreaHeight = shimmerAreaHeight;
            ShimmerAreaMargin = shimmerAreaMargin;
            NumberOfElements = numberOfElements;
            IsOnlineStores = isOnlineStores;
        }
    }
}
