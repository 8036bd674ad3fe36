// Stands in for Xamarin.Essentials' Geolocation: the device position comes from the setting TALVOTIA_LOCATION ("latitude,longitude"); without it the position is unknown (null).
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Geolocation
    {
        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Read());

        public static Task<Location> GetLocationAsync() => Task.FromResult(Read());

        static Location Read()
        {
            var parts = Environment.GetEnvironmentVariable("TALVOTIA_LOCATION")?.Split(',');
            return parts?.Length == 2
                   && double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                   && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude)
                ? new Location(latitude, longitude)
                : null;
        }
    }
}
