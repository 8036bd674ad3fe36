/*
 * Converts latitude and longitude between Xamarin.Essentials Location and GoogleMaps Position, and
 * measures kilometre distances for located entities.
 */
using Veltalix.Forms.Model.Core;
using Veltalix.Forms.ViewModel;
using Xamarin.Essentials;

namespace Veltalix.Forms.Extensions
{
    using Position = Xamarin.Forms.GoogleMaps.Position;

    public static class LocationExtensions
    {
        public static Position ToPosition(this Location location) =>
            new Position(location.Latitude, location.Longitude);

        public static Location ToLocation(this Position position) =>
            new Location(position.Latitude, position.Longitude);

        /// <summary>
        /// Builds a Location from the entity, passes it through Position and back so that only
        /// latitude and longitude remain, then returns the distance to centerPoint in kilometres.
        /// </summary>
        public static double CalculateDistance(this GeolocalizableEntity entity, Location centerPoint) =>
            new Location(entity.Latitude, entity.Longitude).ToPosition().ToLocation().CalculateDistance(centerPoint, DistanceUnits.Kilometers);
    }
}
