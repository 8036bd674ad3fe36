/*
 * Resolves a location in three tiers: a location set with SetUserLocation comes first, then a
 * device position cached from Geolocation, then the default map center of a MapConfiguration, or
 * null when the configuration is not one. The cache is filled by the first lookup that has the
 * location permission and lasts until InvalidateCache; a failed lookup leaves it null, so the next
 * call tries again. Subclasses keep the record of whether the permission popup was shown and
 * denied.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Forms.Model.Core;
using Veltalix.Model.Core;
using Veltalix.Provider.Core;
using Xamarin.Essentials;

namespace Veltalix.Forms.Service.Core
{
    /// <summary>
    /// Where the customer is: the address they chose, else the device position, else the default
    /// map center of the configuration.
    /// </summary>
    public interface CustomerLocator
    {
        /// <summary>
        /// Asks for the location permission once when it is not granted.
        /// </summary>
        Task<Location> GetUserLocation();

        Task<Location> GetUserLocationDontAskPermissions();

        /// <summary>
        /// Null goes back to the device position.
        /// </summary>
        void SetUserLocation(Location location);

        void InvalidateCache();
    }

    public abstract class BaseCustomerLocator : CustomerLocator
    {
        private ConfigurationProvider ConfigurationProvider { get; }

        /// <summary>
        /// Set by SetUserLocation; while it is non-null, lookups skip the permission check and the
        /// device cache.
        /// </summary>
        private Location ChosenLocation { get; set; }

        private Location CachedLocation { get; set; }

        protected BaseCustomerLocator(ConfigurationProvider configurationProvider)
        {
            ConfigurationProvider = configurationProvider;
        }

        protected abstract LocationPreferences GetCurrentLocationPreferences();

        protected abstract Task StoreLocationPreferences(bool didDenyLocation, bool didShowLocationPermissionPopup);

        public Task<Location> GetUserLocation() => GetLocation(true);

        public Task<Location> GetUserLocationDontAskPermissions() => GetLocation(false);

        public void SetUserLocation(Location location) => ChosenLocation = location;

        public void InvalidateCache() => CachedLocation = null;

        private async Task<Location> GetLocation(bool mayAskPermission)
        {
            if (ChosenLocation != null)
            {
                return ChosenLocation;
            }

            if (CachedLocation == null)
            {
                var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

                // The permission popup is shown once: after that the stored answer stands.
                if (status != PermissionStatus.Granted && mayAskPermission && GetCurrentLocationPreferences()?.DidShowLocationPermissionPopup != true)
                {
                    // The answer is stored as denied (when not granted) and as popup shown, so
                    // later calls that may ask skip the request.
                    status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                    await StoreLocationPreferences(status != PermissionStatus.Granted, true);
                }

                if (status == PermissionStatus.Granted)
                {
                    try
                    {
                        // A last known fix is used when there is one; only a null goes on to a
                        // fresh GetLocationAsync request.
                        CachedLocation = await Geolocation.GetLastKnownLocationAsync() ?? await Geolocation.GetLocationAsync();
                    }
                    catch (Exception)
                    {
                        CachedLocation = null;
                    }
                }
            }

            // The default center is not cached, so without permission or a fix it is read from the
            // configuration on each call.
            return CachedLocation ?? await GetDefaultLocation();
        }

        private async Task<Location> GetDefaultLocation()
        {
            var configuration = await ConfigurationProvider.GetAppConfiguration() as MapConfiguration;

            return configuration == null ? null : new Location(configuration.DefaultMapCenterLatitude, configuration.DefaultMapCenterLongitude);
        }
    }
}
