// Stands in for Xamarin.Forms.GoogleMaps' positions, bounds and camera: where the camera looks and how an update moves it.
using System;

namespace Xamarin.Forms.GoogleMaps
{
    public readonly struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    public class Bounds
    {
        public Bounds(Position southWest, Position northEast)
        {
            SouthWest = southWest;
            NorthEast = northEast;
        }

        public Position SouthWest { get; }

        public Position NorthEast { get; }
    }

    public class CameraPosition
    {
        public CameraPosition(Position target, double zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public Position Target { get; }

        public double Zoom { get; }
    }

    public class CameraUpdate
    {
        readonly Func<CameraPosition, CameraPosition> apply;

        internal CameraUpdate(Func<CameraPosition, CameraPosition> apply) => this.apply = apply;

        internal CameraPosition Apply(CameraPosition current) => apply(current);
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewPositionZoom(Position position, double zoom) =>
            new CameraUpdate(_ => new CameraPosition(position, zoom));

        // Centres the camera on the bounds, at the closest zoom that shows them whole: at zoom z the
        // 360 x 640 screen spans 360 * 360 / (256 * 2^z) degrees of longitude, less the padding.
        public static CameraUpdate NewBounds(Bounds bounds, int padding) =>
            new CameraUpdate(_ =>
            {
                var center = new Position((bounds.SouthWest.Latitude + bounds.NorthEast.Latitude) / 2,
                                          (bounds.SouthWest.Longitude + bounds.NorthEast.Longitude) / 2);
                var span = Math.Max(Math.Abs(bounds.NorthEast.Longitude - bounds.SouthWest.Longitude),
                                    Math.Abs(bounds.NorthEast.Latitude - bounds.SouthWest.Latitude));
                var zoom = span <= 0 ? 21 : Math.Log((360.0 - 2 * padding) * 360.0 / (256.0 * span), 2);
                return new CameraPosition(center, Math.Max(0, Math.Min(21, zoom)));
            });
    }
}
