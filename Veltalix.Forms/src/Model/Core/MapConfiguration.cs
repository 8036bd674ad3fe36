/*
 * Read-only settings for the map: an initial bounding box, a default center and zoom level, a
 * search radius and a cap on the number of retailers, a distance threshold in kilometres and an
 * autocomplete debounce interval in milliseconds.
 */
namespace Veltalix.Forms.Model.Core
{
    /// <summary>
    /// The part of the app configuration that drives the map.
    /// </summary>
    public interface MapConfiguration
    {
        double InitialMapBoundSWLatitude { get; }

        double InitialMapBoundSWLongitude { get; }

        double InitialMapBoundNWLatitude { get; }

        double InitialMapBoundNWLongitude { get; }

        double DefaultMapCenterLatitude { get; }

        double DefaultMapCenterLongitude { get; }

        double InitialMapZoomLevel { get; }

        double MapSearchRadiusKm { get; }

        int MaxNumberOfRetailers { get; }

        double SearchInThisAreaTriggerKm { get; }

        int AutocompleteDebounceIntervalMs { get; }
    }
}
