/*
 * Keeps the stored location-permission preferences in step with the operating system's when-in-use
 * location permission. BindPermissions first makes sure preferences exist in the store. It then
 * asks Xamarin.Essentials for the current status and, when that status is usable, dispatches
 * preferences rebuilt through WithLocationPreferences. SyncTrackingPreferences is dispatched at
 * the end of every run.
 */
using System;
using System.Threading.Tasks;
using Veltalix.Model.Core;
using TalvoTia.Model;
using TalvoTia.Store;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace TalvoTia.Extension
{
    public static class TalvoTiaPermissionsExtensions
	{
        /// <summary>
        /// A null flag means the user was never asked, and it counts as not granted. Only an
        /// explicit false for "did deny" returns true.
        /// </summary>
        public static bool ArePositionPermissionGranted(this CustomerPreferences preferences)
        {
            //Launch permissions.
            if (preferences.DidDenyLocation.HasValue)
                return !preferences.DidDenyLocation.Value;
            else
                return false;
        }

        public static async Task BindPermissions(this TalvoTiaStore store)
        {
            //First, initialize empty if needed.
            TalvoTiaCustomerPreferences? preferences = store.State.ProfileState.CustomerPreferences;
            if (preferences == null)
            {
                // The default struct leaves DidDenyLocation null, so the rest of the method treats
                // the user as never asked.
                preferences = default(TalvoTiaCustomerPreferences);
                store.Commit(nameof(SetCurrentCustomerPreferences), preferences);
            }

            bool didBind = false;
            PermissionStatus? locationStatus = null;

            TalvoTiaCustomerPreferences p = preferences.Value;

            // If the user was asked before, any status is taken. Otherwise only Granted is
            // recorded, so a user who was never asked is not stored as denied.
            if (p.DidDenyLocation.HasValue)
            {
                //Already has a value, will get that for the next check.
                var status = await Permissions.CheckStatusAsync<LocationWhenInUse>();
                locationStatus = status;
            }
            else
            {
                //Does not have a value, will get if already granted for some reason.
                var status = await Permissions.CheckStatusAsync<LocationWhenInUse>();
                if (status == PermissionStatus.Granted)
                    locationStatus = status;
            }

            if (locationStatus.HasValue)
            {
                if (locationStatus == PermissionStatus.Granted)
                {
                    didBind = true;
                    p = preferences.Value;
                    // Granted is stored as not denied and known.
                    preferences = p.WithLocationPreferences(false, true);
                }
                else
                {
                    didBind = true;
                    var isKnown = locationStatus.Value != PermissionStatus.Unknown;
                    // Any status other than Unknown, for example Denied, gives (true, true).
                    // Unknown, which can only get here when a flag already existed, gives (null,
                    // false).
                    var denyLocation = locationStatus.Value != PermissionStatus.Unknown ? true : (bool?)null;
                    p = preferences.Value;
                    preferences = p.WithLocationPreferences(denyLocation, isKnown);
                }
            }

            // Preferences are stored only when a status was taken.
            if (didBind)
                await store.Dispatch(nameof(StoreCustomerPreferences), preferences);
            

            await store.Dispatch(nameof(SyncTrackingPreferences));
        }
    }
}
