using System.Threading.Tasks;
using Lorvobex.Controls;
using Lorvobex.Controls.Android;
using Android.Content;
using Android.Webkit;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(ExtWebView), typeof(ExtWebViewRenderer))]
namespace Lorvobex.Controls.Android
{
    /// <summary>
    /// Ext web view renderer.
    /// </summary>
    public class ExtWebViewRenderer : WebViewRenderer
    {
        private readonly Context _Context;
        private const string _JavascriptFunction = "function invokeCSharpAction(data){jsBridge.invokeAction(data);}";
        private ExtWebView _XwebView;
        private global::Android.Webkit.WebView _WebView;

        // To detect redundant calls
        private bool _Disposed;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="Lorvobex.Controls.Android.ExtWebViewRenderer"/> class.
        /// </summary>
        /// <param name="context">Context.</param>
        public ExtWebViewRenderer(Context context) : base(context)
        {
            this._Context = context;
        }

        /// <summary>
        /// Gets the ext web view.
        /// </summary>
        /// <value>The ext web view.</value>
        public ExtWebView ExtWebView { get => this.Element as ExtWebView; }

        /// <summary>
        /// On the element changed.
        /// </summary>
        /// <param name="e">E.</param>
        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            _XwebView = e.NewElement as ExtWebView;
            Control.Settings.JavaScriptEnabled = true;
            Control.SetWebViewClient(new JavascriptWebViewClient(_Context, "javascript: " + _JavascriptFunction));
            Control.AddJavascriptInterface(new JSBridge(this), "jsBridge");

            if (_XwebView != null && _XwebView.IsAutoHeight)
            {
                _WebView = this.Control;
                _WebView.VerticalScrollBarEnabled = false;
                if (e.OldElement == null)
                {
                  _WebView.SetWebViewClient(new ExtendedWebViewClient(_Context) { Renderer = this });
                }
            }
        }

        /// <summary>
        /// Dispose the specified disposing.
        /// </summary>
        /// <param name = "disposing">If set to <c>true</c> disposing.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && !this._Disposed)
            {
                Control.RemoveJavascriptInterface("jsBridge");
                this.ExtWebView.Cleanup();
                this._Disposed = true;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The extended web view client.
        /// </summary>
        private class ExtendedWebViewClient : WebViewClient
        {
            private readonly Context _Context;

            internal ExtWebViewRenderer Renderer { get; set; }

            /// <summary>
            /// Initializes a new instance of the
            /// <see cref="Lorvobex.Controls.Android.ExtWebViewRenderer.ExtendedWebViewClient"/> class.
            /// </summary>
            /// <param name="context">Context.</param>
            public ExtendedWebViewClient(Context context)
            {
                this._Context = context;
            }

            /// <summary>
            /// Raises the page finished event.
            /// </summary>
            /// <param name="view">View.</param>
            /// <param name="url">URL.</param>
            public override async void OnPageFinished(global::Android.Webkit.WebView view, string url)
            {
                view.EvaluateJavascript(_JavascriptFunction, null);
                var xwebView = Renderer?.ExtWebView;
                if (xwebView != null)
                {
                    for (int i = 10; i > 0 && view.ContentHeight == 0; i--)
                    {
                        await Task.Delay(100);
                    }
                    xwebView.HeightRequest = view.ContentHeight;
                }
                base.OnPageFinished(view, url);
            }

            /// <summary>
            /// Shoulds the override URL loading.
            /// </summary>
            /// <returns>The override URL loading.</returns>
            /// <param name="view">View.</param>
            /// <param name="request">Request.</param>
            [System.Obsolete("deprecated", false)]
            public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, IWebResourceRequest request)
            {
                return HandleUrlLoading.OpenWithBrowser(this._Context, request.Url);
            }

            /// <summary>
            /// Shoulds the override URL loading.
            /// </summary>
            /// <returns>The override URL loading.</returns>
            /// <param name="view">View.</param>
            /// <param name="url">URL.</param>
            [System.Obsolete("deprecated", false)]
            public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView view, string url)
            {
                return HandleUrlLoading.OpenWithBrowser(this._Context, global::Android.Net.Uri.Parse(url));
            }
        }
    }
}
