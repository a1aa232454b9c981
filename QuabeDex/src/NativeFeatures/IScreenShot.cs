using System.Threading.Tasks;
using Xamarin.Forms;

namespace QuabeDex.NativeFeatures
{
    public interface IScreenShot
    {
        /// <summary>
        /// A PNG of the given view, or of the whole screen when view is null.
        /// </summary>
        Task<byte[]> Capture(View view = null);

        /// <summary>
        /// Captures as Capture does and saves the picture to the device's pictures; gives the saved
        /// file's path, or on failure false with the error message.
        /// </summary>
        Task<(bool success, string messageOrPath)> CaptureAndSave(View view = null, string fileName = null);
    }
}
