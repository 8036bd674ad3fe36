/*
 * Home page layout model. A HomeContentTemplate holds an ordered, immutable array of
 * HomeTemplateElement items; the kinds defined here are a banner carousel, a gift card carousel,
 * an info box and a store carousel. Every kind reports its class name as ElementName and builds
 * ElementId from that name plus its mutable Idx, so ids differ only when callers assign distinct
 * indexes. Element data is set through constructors or internal setters. A static extension
 * decides whether a store carousel's filter matches everything.
 */
using Veltalix.Extension;
using Veltalix.Forms.Model;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using TalvoTia.Globals;
using TalvoTia.Model.Core;

namespace TalvoTia.Model
{
    public class BannerCarousel : HomeTemplateElement
    {
        public override string ElementName => nameof(BannerCarousel);
        /// <summary>
        /// Example: Idx 3 gives "BannerCarousel_3"; two elements of one kind with the same Idx get
        /// the same id.
        /// </summary>
        public override string ElementId => $"{ElementName}_{Idx}";
    }

    public class GiftCardCarousel : HomeTemplateElement
    {
        public override string ElementName => nameof(GiftCardCarousel);
        public override string ElementId => $"{ElementName}_{Idx}";

        public string Title { get; internal set; }
        public string ActionTitle { get; internal set; }
        public string Subtitle { get; internal set; }
        public string ActionUri { get; internal set; }

        public IEnumerable<string> AvailableServices { get; internal set; }
        public IList<GiftCard> GiftCards { get; internal set; }

        public GiftCardCarousel(
            string title,
            string actionTitle,
            string subtitle,
            IEnumerable<string> availableServices,
            IList<GiftCard> giftCards,
            string actionUri)
        {
            Title = title;
            ActionTitle = actionTitle;
            Subtitle = subtitle;
            AvailableServices = availableServices;
            GiftCards = giftCards;
            ActionUri = actionUri;
        }
    }

    public readonly struct HomeContentTemplate
    {
        public ImmutableArray<HomeTemplateElement> HomePageElements { get; }

        public HomeContentTemplate(IList<HomeTemplateElement> homePageElements)
        {
            HomePageElements = homePageElements.ToSafeImmutableArray();
        }
    }

    public abstract class HomeTemplateElement : TemplateElement
    {
        #region TemplateElement

        public abstract string ElementName { get; }
        public abstract string ElementId { get; }

        #endregion

        /// <summary>
        /// Idx is the only publicly settable member. ElementId is recomputed from it on every read,
        /// so changing Idx changes the id.
        /// </summary>
        public int Idx { get; set; }
    }

    public class InfoBox : HomeTemplateElement
    {
        public override string ElementName => nameof(InfoBox);
        public override string ElementId => $"{ElementName}_{Idx}";

        public string Title { get; internal set; }
        public string Text { get; internal set; }
        public bool Closable { get; internal set; }
        public IEnumerable<string> AvailableServices { get; internal set; }

        public InfoBox(string title, string text, bool closable, IEnumerable<string> availableServices)
        {
            Title = title;
            Text = text;
            Closable = closable;
            AvailableServices = availableServices;
        }
    }

    public class StoreCarousel : HomeTemplateElement
    {
        public override string ElementName => nameof(StoreCarousel);
        public override string ElementId => $"{ElementName}_{Idx}";

        public string Title { get; internal set; }
        public string ActionTitle { get; internal set; }
        public StoreFilterType FilterType { get; internal set; }
        public IEnumerable<string> GivenFilter { get; internal set; }
        public int NumberOfElements { get; internal set; }
        public IEnumerable<string> AvailableServices { get; internal set; }
        /// <summary>
        /// Unlike the other properties, IsOnlineStores has no setter and is fixed at construction.
        /// </summary>
        public bool IsOnlineStores { get; }

        public StoreCarousel(
            string title,
            string actionTitle,
            StoreFilterType filterType,
            IEnumerable<string> givenFilter,
            int numberOfElements,
            IEnumerable<string> availableServices,
            bool isOnlineStores)
        {
            Title = title;
            ActionTitle = actionTitle;
            FilterType = filterType;
            GivenFilter = givenFilter;
            NumberOfElements = numberOfElements;
            AvailableServices = availableServices;
            IsOnlineStores = isOnlineStores;
        }
    }

    public static class StoreCarouselExtension
    {
        /// <summary>
        /// Returns false for a null carousel. Otherwise the filter counts as a wildcard when
        /// GivenFilter is null, is empty, or contains Filter.WildcardSymbol anywhere. For example,
        /// a filter holding one ordinary value plus the wildcard symbol still matches everything,
        /// while one holding only ordinary values does not.
        /// </summary>
        public static bool IsWildcardFilter(this StoreCarousel data)
        {
            if (data == null)
            {
                return false;
            }
            return data.GivenFilter == null
                   || (data.GivenFilter != null
                       && (!data.GivenFilter.Any()
                           || data.GivenFilter.Contains(Filter.WildcardSymbol)));
        }
    }
}
