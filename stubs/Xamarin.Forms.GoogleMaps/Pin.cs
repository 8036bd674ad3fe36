// Stands in for Xamarin.Forms.GoogleMaps' Pin and its icons: a marker at a position with its label, address, icon and tag.
namespace Xamarin.Forms.GoogleMaps
{
    public enum PinType
    {
        Place
    }

    public class BitmapDescriptor
    {
        readonly string bundleName;

        internal BitmapDescriptor(string bundleName) => this.bundleName = bundleName;

        public override string ToString() => bundleName;
    }

    public static class BitmapDescriptorFactory
    {
        // An image shipped with the app, by file name.
        public static BitmapDescriptor FromBundle(string bundleName) => new BitmapDescriptor(bundleName);
    }

    public class Pin
    {
        public PinType Type { get; set; }

        public string Label { get; set; }

        public string Address { get; set; }

        public Position Position { get; set; }

        public object Tag { get; set; }

        public BitmapDescriptor Icon { get; set; }

        public bool IsVisible { get; set; } = true;
    }
}
