/*
 * Computes the screen's physical diagonal in inches from the real display's pixel counts and
 * per-axis densities.
 */
using System;
using Android.Util;
using QuabeDex.NativeFeatures;
using Plugin.CurrentActivity;

namespace QuabeDex.Droid.NativeFeatures
{
    public class DeviceDisplay : IDeviceDisplay
    {
        /// <summary>
        /// Get the display size of the device.
        /// </summary>
        public double GetScreenSizeInInches()
        {
            DisplayMetrics dm = new DisplayMetrics();
            CrossCurrentActivity.Current.Activity.WindowManager.DefaultDisplay.GetRealMetrics(dm);

            // Pixels divided by dots per inch gives inches per axis. For example, 1080 px at 400
            // dpi is 2.7 in and 1920 px at 400 dpi is 4.8 in, so the diagonal is about 5.51.
            float width = dm.WidthPixels / dm.Xdpi;                           // x
            float height = dm.HeightPixels / dm.Ydpi;                         // y

            return Math.Sqrt(Math.Pow(width, 2) + Math.Pow(height, 2));
        }
    }
}
