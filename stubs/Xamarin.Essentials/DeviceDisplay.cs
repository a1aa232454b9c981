// Stand-in for Xamarin.Essentials DeviceDisplay (the phone's screen): a size the host may set.
namespace Xamarin.Essentials
{
    public enum DisplayOrientation
    {
        Portrait,
        Landscape
    }

    public struct DisplayInfo
    {
        public DisplayInfo(double width, double height, DisplayOrientation orientation)
        {
            Width = width;
            Height = height;
            Orientation = orientation;
        }

        public double Width { get; }

        public double Height { get; }

        public DisplayOrientation Orientation { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// Settable here, with a fixed portrait default; in Xamarin.Essentials it is read-only.
        /// </summary>
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 1920, DisplayOrientation.Portrait);
    }
}
