/*
 * Holds a place's name, coordinates, address and optional distance for display as a list entry.
 */
using PropertyChanged;

namespace Veltalix.Forms.ViewModel
{
    [AddINotifyPropertyChangedInterface]
    public class DisplayPlace
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public double? Latitude { get; set; }
        public double? Longitude { get; set; }

        public string Municipality { get; set; }

        public double? Distance { get; set; }
        public string FormattedDistance { get; set; }

        public string Address { get; set; }

        /// <summary>
        /// Writes both coordinates together onto the given instance.
        /// </summary>
        public static void SetCoordinate(ref DisplayPlace displayPlace, double? latitude, double? longitude)
        {
            displayPlace.Latitude = latitude;
            displayPlace.Longitude = longitude;
        }

        public string Icon { get; set; }

        public bool IsLastElementInList { get; set; }

        /// <summary>
        /// Checks Distance, not FormattedDistance: Distance 2.5 with "2.5 km" gives "Lund 2.5 km",
        /// while a null Distance gives just "Lund".
        /// </summary>
        public string Description => Distance.HasValue ? $"{Municipality} {FormattedDistance}" : Municipality;

        public string CtaIcon => "arrowTopLeft";
    }
}
