/*
 * Immutable value pairing a map position and zoom with the local DateTime.Now captured at
 * construction, marking when the camera update was requested.
 */
namespace Veltalix.Forms {
    using System;
    using Xamarin.Forms.GoogleMaps;

    public readonly struct CameraUpdateInfo {
        public Position Position { get; }
        public double Zoom { get; }
        public DateTime RequestTimestamp { get; }

        public CameraUpdateInfo(Position position, double zoom) {
            this.Position = position;
            this.Zoom = zoom;
            this.RequestTimestamp = DateTime.Now;
        }
    }
}
