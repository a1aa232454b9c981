/*
 * Captures a view, or the whole window of the current activity, as PNG bytes and can also save
 * that image into the public Pictures folder. Capture finds the activity through
 * CrossCurrentActivity, draws the chosen native view onto a bitmap of its size and compresses it.
 * CaptureAndSave calls Capture, writes the bytes to a file and then registers that file with the
 * Android media store.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using QuabeDex;
using QuabeDex.NativeFeatures;
using QuabeDex.Droid.NativeFeatures;
using Plugin.CurrentActivity;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: Dependency(typeof(ScreenShot))]
namespace QuabeDex.Droid.NativeFeatures
{
    public class ScreenShot : IScreenShot
    {
        /// <summary>
        /// This is read again on every use and throws when CrossCurrentActivity holds no activity,
        /// so each call below needs a current activity.
        /// </summary>
        private Activity _Context => CrossCurrentActivity.Current.Activity ?? throw new NullReferenceException("Current Context/Activity is null, ensure that the MainApplication.cs file is setting the CurrentActivity in your source code so the Screenshot can use it.");

        public async Task<byte[]> Capture(View view = null)
        {
            if (_Context == null)
            {
                throw new Exception("You have to set Screenshot.Activity in your Android project");
            }

            await Task.Delay(250);

            // With no view, the window's decor view is drawn, which covers all the screen content;
            // otherwise the Forms view's renderer supplies the native view, so that view must
            // already be rendered.
            Android.Views.View v1 = view == null ? _Context.Window.DecorView : view.GetRenderer().View;

            // Android rejects a zero width or height here, so a view that has not been laid out
            // yet cannot be captured.
            using (var screenshot = Bitmap.CreateBitmap(v1.Width, v1.Height, Bitmap.Config.Argb8888))
            {
                var canvas = new Canvas(screenshot);

                v1.Draw(canvas);

                using (var stream = new MemoryStream())
                {
                    // PNG is lossless, so the quality argument 0 does not reduce the output.
                    await screenshot.CompressAsync(Bitmap.CompressFormat.Png, 0, stream);
                    return stream.ToArray();
                }
            }
        }

        /// <summary>
        /// Returns (true, path) or (false, exception message); exceptions thrown by Capture happen
        /// before the try block and reach the caller.
        /// </summary>
        public async Task<(bool success, string messageOrPath)> CaptureAndSave(View view = null, string fileName = null)
        {
            var bytesOfImage = await Capture(view);
            var dir = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryPictures);
            // Slashes and colons are replaced so the date is valid in a file name; with a fixed
            // fileName an existing file is overwritten.
            string dateString = DateTime.Now.ToString("G").Replace("/", "-").Replace(":", "-");
            try
            {
                // A fileName of "scan" gives scan.png in Pictures; without one the name is
                // "Screenshot-" plus the cleaned date and ".png".
                var filePath = System.IO.Path.Combine(dir.AbsolutePath, string.IsNullOrEmpty(fileName) ? "Screenshot-" + dateString + ".png" : fileName + ".png");

                using (var sourceStream = File.Open(filePath, FileMode.Create))
                {
                    sourceStream.Seek(0, SeekOrigin.End);
                    await sourceStream.WriteAsync(bytesOfImage, 0, bytesOfImage.Length);
                }

                await Task.Delay(100);

                ContentValues values = new ContentValues();
                values.Put("_data", filePath);
                values.Put("mime_type", "image/png");
                // Inserting the path and MIME type into the media store lists the file as an image
                // for other apps.
                _Context.ContentResolver.Insert(MediaStore.Images.Media.ExternalContentUri, values);
                return (true, filePath);
            }
            catch (Exception ex)
            {
                return (false, ex.Message);
            }
        }
    }
}
