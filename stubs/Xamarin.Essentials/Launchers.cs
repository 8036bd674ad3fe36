// Stands in for Xamarin.Essentials' Browser, Launcher, Map and PhoneDialer: each prints what the phone would open; the launcher hands an address of the app's own scheme back to the app.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Browser
    {
        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));

        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"[browser] {uri}");
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        // Set by the phone: the scheme that the app declares as its own and the app's entry for such an address.
        public static (string Scheme, Action<Uri> Open) OwnLinks { get; set; }

        // An address of the app's own scheme the system hands back to the app, once this call is done.
        public static Task OpenAsync(Uri uri)
        {
            Console.WriteLine($"[launcher] {uri}");
            if (OwnLinks.Open != null && uri.Scheme == OwnLinks.Scheme)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(() => OwnLinks.Open(uri));
            }
            return Task.CompletedTask;
        }

        public static async Task<bool> TryOpenAsync(string uri)
        {
            if (!Uri.TryCreate(uri, UriKind.Absolute, out var parsed))
            {
                return false;
            }
            await OpenAsync(parsed);
            return true;
        }
    }

    public class MapLaunchOptions
    {
        public string Name { get; set; }
    }

    public static class Map
    {
        public static Task OpenAsync(Location location, MapLaunchOptions options)
        {
            Console.WriteLine(FormattableString.Invariant($"[maps] {options?.Name} at {location.Latitude},{location.Longitude}"));
            return Task.CompletedTask;
        }
    }

    public static class PhoneDialer
    {
        public static void Open(string number)
        {
            if (string.IsNullOrWhiteSpace(number))
            {
                throw new ArgumentNullException(nameof(number));
            }
            Console.WriteLine($"[phone] {number}");
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
    }
}
