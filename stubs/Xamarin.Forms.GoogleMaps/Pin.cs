// Stand-in for Xamarin.Forms.GoogleMaps Pin, PinType, BitmapDescriptor and BitmapDescriptorFactory: a marker on the map.
namespace Xamarin.Forms.GoogleMaps
{
    public enum PinType
    {
        Generic,
    }

    public class Pin
    {
        public string Label { get; set; }

        public string Address { get; set; }

        public PinType Type { get; set; }

        public Position Position { get; set; }

        public BitmapDescriptor Icon { get; set; }

        /// <summary>
        /// Any value the caller keeps with the pin.
        /// </summary>
        public object Tag { get; set; }
    }

    /// <summary>
    /// A marker picture from the app's bundled files.
    /// </summary>
    public class BitmapDescriptor
    {
        internal BitmapDescriptor(string bundleName)
        {
            BundleName = bundleName;
        }

        public string BundleName { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromBundle(string bundleName) => new BitmapDescriptor(bundleName);
    }
}
