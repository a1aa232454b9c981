using Android.Content;
using Lorvobex.Controls.Android;

namespace Lorvobex.Controls.Android
{
    /// <summary>
    /// Handle URL loading.
    /// </summary>
    public static class HandleUrlLoading
    {
        /// <summary>
        /// Opens the with browser.
        /// </summary>
        /// <returns><c>true</c>, if with browser was opened, <c>false</c> otherwise.</returns>
        /// <param name="context">Context.</param>
        /// <param name="url">URL.</param>
        public static bool OpenWithBrowser(Context context, global::Android.Net.Uri url)
        {
            using (var intent = new Intent(Intent.ActionView))
            {
                intent.SetData(url);
                context.StartActivity(intent);
            }

            // Always true, so callers returning this from ShouldOverrideUrlLoading stop the
            // WebView from ever loading the link itself.
            return true;
        }
    }
}
