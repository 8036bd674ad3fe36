// Stands in for Xamarin.Essentials' Location: a point on the earth and the great-circle distance between two.
using System;

namespace Xamarin.Essentials
{
    public enum DistanceUnits
    {
        Kilometers
    }

    public class Location
    {
        const double EarthRadiusKm = 6371.0;

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        // Haversine formula.
        public double CalculateDistance(Location other, DistanceUnits units)
        {
            double Rad(double degrees) => degrees * Math.PI / 180.0;
            var dLat = Rad(other.Latitude - Latitude);
            var dLon = Rad(other.Longitude - Longitude);
            var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) +
                    Math.Cos(Rad(Latitude)) * Math.Cos(Rad(other.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }
}
