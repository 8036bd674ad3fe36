/*
 * Turns model objects into display objects for the view layer. Retailers get their category by
 * matching against the supplied category list, and ToDisplayCategory localizes that category and
 * gives it icons. Distance is computed only on request, and only when a center point is supplied.
 * The plural helpers use Select, so they convert lazily on each enumeration.
 */
using System.Collections.Generic;
using System.Linq;
using Veltalix.Forms.Extensions;
using Veltalix.Forms.Model;
using Veltalix.Forms.Service.Core;
using Veltalix.Forms.ViewModel;
using Xamarin.Essentials;
using DtoCustomer = Veltalix.Model.Core.Customer;

namespace Veltalix.Forms.Xform
{
    public static class BaseFormsDisplayXformExtensions
    {
        /// <summary>
        /// A null customer yields the default value of DisplayCustomer instead of throwing.
        /// </summary>
        public static DisplayCustomer ToDisplayCustomer(this DtoCustomer customer) => customer == null ? default(DisplayCustomer) : new DisplayCustomer
        {
            Id = customer.Id,
            FirstName = customer.FirstName,
            LastName = customer.LastName,
            Email = customer.Email
        };

        /// <summary>
        /// Both Name and Address take the place name, and Municipality takes the subtitle.
        /// FormattedDistance uses one decimal and the current culture's separators: 1234.56 becomes
        /// "1,234.6 km" under an English culture. It stays null when there is no distance.
        /// </summary>
        public static DisplayPlace ToDisplayPlace(this Place place) => new DisplayPlace
        {
            Id = place.Id,
            Name = place.Name,
            Latitude = place.Latitude,
            Longitude = place.Longitude,
            Distance = place.Distance,
            FormattedDistance = place.Distance != null ? $"{place.Distance:N1} km" : null,
            Address = place.Name,
            Municipality = place.SubSpecification,
            Icon = "placeSearchResultIcon"
        };

        public static IEnumerable<DisplayPlace> ToDisplayPlaces(this IEnumerable<Place> places) => places.Select(p => p.ToDisplayPlace());

        public static DisplayRetailer ToDisplayRetailer(this Retailer retailer, IEnumerable<Category> categories,
            EntityTranslator translator, Iconography iconography, string locale,
            bool calculateDistance = false, Location centerPoint = null)
        {
            DisplayCategory category = null;
            if(retailer.CategoryId != null)
            {
                // The category is the first one whose RetailerIdEquatable equals the retailer's
                // CategoryId. With no match, or a null CategoryId, Category stays null. The query
                // is enumerated twice, once by Any and once by First.
                var cats = categories.Where(c => c.RetailerIdEquatable == retailer.CategoryId);
                if(cats.Any())
                    category = cats.First().ToDisplayCategory(translator, iconography, locale);
            }

            var displayRetailer = new DisplayRetailer()
            {
                Id = retailer.Id,
                Address = retailer.Address,
                City = retailer.City,
                Name = retailer.Name,
                Category = category,
                Latitude = retailer.Latitude,
                Longitude = retailer.Longitude,
                WebSiteUrl = retailer.WebSiteUrl,
                IsEmerchant = retailer.IsEmerchant
            };

            // DistanceKm keeps its default unless calculateDistance is true and centerPoint is
            // non-null.
            if(calculateDistance && centerPoint != null)
                displayRetailer.DistanceKm = displayRetailer.CalculateDistance(centerPoint);

            return displayRetailer;
        }

        public static IEnumerable<DisplayRetailer> ToDisplayRetailers(this IEnumerable<Retailer> retailers,
            IEnumerable<Category> categories, EntityTranslator translator, Iconography iconography, string locale,
            bool calculateDistance = false, Location centerPoint = null)
            => retailers.Select(r => r.ToDisplayRetailer(categories, translator, iconography, locale, calculateDistance, centerPoint));

        /// <summary>
        /// Both icons are looked up by category id. The localized name depends on locale, while
        /// InvariantName keeps the raw name.
        /// </summary>
        public static DisplayCategory ToDisplayCategory(this Category category, EntityTranslator entityTranslator, Iconography iconography, string locale)
            => new DisplayCategory()
            {
                Id = category.Id,
                InvariantName = category.Name,
                LocalizedName = entityTranslator.TranslateEntityName(category, locale),
                RetailerIdEquatable = category.RetailerIdEquatable,
                Icon = iconography.GetCategoryIcon(category.Id),
                OutlineIcon = iconography.GetProductCategoryIcon(category.Id)
            };
    }
}
