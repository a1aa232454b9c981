using Android.Content;
using Android.Webkit;

namespace Lorvobex.Controls.Android
{
    /// <summary>
    /// Javascript web view client.
    /// </summary>
    public class JavascriptWebViewClient : WebViewClient
    {
        private readonly Context _Context;
        private readonly string _Javascript;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="Lorvobex.Controls.Android.JavascriptWebViewClient"/> class.
        /// </summary>
        /// <param name="context">Context.</param>
        /// <param name="javascript">Javascript.</param>
        public JavascriptWebViewClient(Context context, string javascript)
        {
            this._Context = context;
            // The script text is evaluated as given on each page load; it is not wrapped or
            // escaped.
            this._Javascript = javascript;
        }

        /// <summary>
        /// Raises the page finished event.
        /// </summary>
        /// <param name="view">View.</param>
        /// <param name="url">URL.</param>
        public override void OnPageFinished(global::Android.Webkit.WebView view, string url)
        {
            base.OnPageFinished(view, url);
            // Injects the script after every finished page load, including later navigations. The
            // null callback discards the script's result.
            view.EvaluateJavascript(this._Javascript, null);
        }

        /// <summary>
        /// Shoulds the override URL loading.
        /// </summary>
        /// <returns>The override URL loading.</returns>
        /// <param name="view">View.</param>
        /// <param name="request">Request.</param>
        public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, IWebResourceRequest request)
        {
            // Every link the page tries to open goes to an external app instead of this WebView.
            return HandleUrlLoading.OpenWithBrowser(this._Context, request.Url);
        }

        /// <summary>
        /// Shoulds the override URL loading.
        /// </summary>
        /// <returns><c>true</c>, if override URL loading was shoulded, <c>false</c> otherwise.</returns>
        /// <param name="view">View.</param>
        /// <param name="url">URL.</param>
        [System.Obsolete("deprecated", false)]
        public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, string url)
        {
            // Used on API levels that lack the request overload; its behaviour must stay the same
            // as the overload above.
            return HandleUrlLoading.OpenWithBrowser(this._Context, global::Android.Net.Uri.Parse(url));
        }
    }
}
