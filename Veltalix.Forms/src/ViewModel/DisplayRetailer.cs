/*
 * Holds the display data for one retailer in a list, with its name, address, category, coordinates
 * and distance, and derives the text the list shows from those values. Fody's PropertyChanged
 * weaving makes each setter raise change notifications.
 */
using Veltalix.Forms.Model.Core;
using PropertyChanged;

namespace Veltalix.Forms.ViewModel
{
    [AddINotifyPropertyChangedInterface]
    public class DisplayRetailer : DisplayListItem, GeolocalizableEntity
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string City { get; set; }

        public string Address { get; set; }

        public double DistanceKm { get; set; }

        public DisplayCategory Category { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public string WebSiteUrl { get; set; }

        public bool IsEmerchant { get; set; }

        public bool IsVisible { get; set; }

        public string FormattedAddress => Address + ", " + City;

        /// <summary>
        /// E-merchants get null here; others are shown with at most two decimals, so 3.456 becomes
        /// "3.46 km" and 5 becomes "5 km", using the current culture's decimal separator.
        /// </summary>
        public string FormattedDistance => IsEmerchant ? null : $"{DistanceKm:0.##} km";

        /// <summary>
        /// For an e-merchant the null distance interpolates as empty text, leaving "Address, City |
        /// ".
        /// </summary>
        public string FormattedAddressDistance => $"{FormattedAddress} | {FormattedDistance}";

        public bool HasCategory => Category != null;

        /// <summary>
        /// Clicks are tied to visibility alone.
        /// </summary>
        public bool IsClickable => IsVisible;
    }
}
