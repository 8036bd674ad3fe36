/*
 * Decides whether two camera states count as the same view. Zoom levels must lie within 0.5 of
 * each other, and the target points must lie within a distance given in kilometres.
 */
using System;
using Veltalix.Forms.Model.Core;

namespace Veltalix.Forms.Extensions
{
    using Xamarin.Essentials;
    using Xamarin.Forms.GoogleMaps;
    using CameraPosition = Xamarin.Forms.GoogleMaps.CameraPosition;

    public static class GoogleMapsExtensions
    {
        /// <summary>
        /// Example: zooms 12 and 12.4 with targets 0.5 km apart give true, because 0.4 is not above
        /// 0.5 and 0.5 is below 1.
        /// </summary>
        public static bool IsSameAs(this CameraPosition cameraPosition, CameraPosition other)
        {
            if (Math.Abs(cameraPosition.Zoom - other.Zoom) > 0.5)
            {
                return false;
            }

            var dist = cameraPosition.Target.ToLocation().CalculateDistance(other.Target.ToLocation(), DistanceUnits.Kilometers);
            return dist < 1;
        }

        /// <summary>
        /// Same zoom rule as the overload above, but the distance limit is 0.1 km, so the same 0.5
        /// km example gives false here.
        /// </summary>
        public static bool IsSameAs(this CameraUpdateInfo cameraUpdate, CameraPosition other)
        {
            if (Math.Abs(cameraUpdate.Zoom - other.Zoom) > 0.5)
            {
                return false;
            }

            var dist = cameraUpdate.Position.ToLocation().CalculateDistance(other.Target.ToLocation(), DistanceUnits.Kilometers);
            return dist < 0.1;
        }
    }
}
