using System;
using Java.Interop;
using Android.Webkit;
using Java.Lang;

namespace Lorvobex.Controls.Android
{
    /// <summary>
    /// JavaScript Bridge.
    /// </summary>
    public class JSBridge : Java.Lang.Object
    {
        /// <summary>
        /// A weak reference keeps the object exposed to JavaScript from holding the renderer alive.
        /// </summary>
        private readonly WeakReference<ExtWebViewRenderer> _ExtWebViewRenderer;

        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="Lorvobex.Controls.Android.JSBridge"/> class.
        /// </summary>
        /// <param name="hybridRenderer">Hybrid renderer.</param>
        public JSBridge(ExtWebViewRenderer hybridRenderer)
        {
            this._ExtWebViewRenderer = new WeakReference<ExtWebViewRenderer>(hybridRenderer);
        }

        /// <summary>
        /// Invokes the action.
        /// </summary>
        /// <param name="data">Data.</param>
        [JavascriptInterface]
        [Export("invokeAction")]
        public void InvokeAction(string data)
        {
            // Calls from the page that arrive after the renderer is collected are silently
            // dropped.
            if (this._ExtWebViewRenderer != null && this._ExtWebViewRenderer.TryGetTarget(out var hybridRenderer))
            {
                // Runs on the WebView's JavaScript bridge thread, not the UI thread.
                hybridRenderer.ExtWebView.InvokeAction(data);
            }
        }
    }
}
